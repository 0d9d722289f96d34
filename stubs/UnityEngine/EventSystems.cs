// Stand-in for the engine's event system (UnityEngine.EventSystems): UI raycasts, and the input module that turns the
// host's pointer presses, moves and releases into pointer events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here; Unity's BaseEventData keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>
        /// Position is the only data carried, while Unity's PointerEventData also holds the button,
        /// press position, delta, raycast results and more.
        /// </summary>
        public Vector2 position { get; set; }
    }

    /// <summary>
    /// Only three fields here, while Unity's RaycastResult also carries distance, depth, sorting
    /// data and a normal, and its module is a raycaster, not the Canvas that RaycastAll puts in it.
    /// </summary>
    public struct RaycastResult
    {
        public GameObject gameObject;
        public Component module;
        public Vector3 worldPosition;
    }

    public class EventSystem : MonoBehaviour
    {
        private GameObject _pressed;
        private GameObject _dragged;
        private GameObject _hovered;
        private Vector2 _pointer;

        public static EventSystem current { get; set; }

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }

        /// <summary>
        /// Every active graphic with raycastTarget whose rect holds the point and whose raycast filters, on it and
        /// up its parents, agree; topmost first, where later in the hierarchy lies on top.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var graphics = new List<Graphic>();
            foreach (var root in Engine.Roots)
            {
                CollectGraphics(root.transform, graphics);
            }
            for (var i = graphics.Count - 1; i >= 0; i--)
            {
                var canvas = graphics[i].GetComponentInParent<Canvas>();
                if (canvas != null && Hits(graphics[i], eventData.position))
                {
                    raycastResults.Add(new RaycastResult { gameObject = graphics[i].gameObject, module = canvas, worldPosition = eventData.position });
                }
            }
        }

        private static void CollectGraphics(Transform t, List<Graphic> found)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            var graphic = t.GetComponent<Graphic>();
            if (graphic != null && graphic.raycastTarget && graphic.isActiveAndEnabled)
            {
                found.Add(graphic);
            }
            foreach (var child in t.children)
            {
                CollectGraphics(child, found);
            }
        }

        private static bool Hits(Graphic graphic, Vector2 point)
        {
            var rectTransform = graphic.rectTransform;
            if (rectTransform == null || !rectTransform.rect.Contains(rectTransform.InverseTransformPoint(point)))
            {
                return false;
            }
            for (var t = graphic.transform; t is not null; t = t.parent)
            {
                foreach (var filter in t.gameObject.components.OfType<ICanvasRaycastFilter>())
                {
                    if ((filter is not Behaviour behaviour || behaviour.isActiveAndEnabled) && !filter.IsRaycastLocationValid(point, null))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The press goes to the nearest down handler from the topmost hit up its parents, or else to its click handler.
        /// </summary>
        public void Press(Vector2 position)
        {
            Move(position);
            var hit = TopHit(position);
            _pressed = ExecuteHierarchy<IPointerDownHandler>(hit, position, (h, e) => h.OnPointerDown(e)) ?? Handler<IPointerClickHandler>(hit);
            // The drag target is fixed at the press and gets OnDrag on every later Move. Unity's
            // input module instead waits for a drag threshold and also sends begin and end drag
            // events.
            _dragged = Handler<IDragHandler>(hit);
        }

        /// <summary>
        /// Sends exit and enter as the object under the pointer changes, and drags to the handler found at the press.
        /// </summary>
        public void Move(Vector2 position)
        {
            _pointer = position;
            var hit = TopHit(position);
            var before = Chain(_hovered);
            var after = Chain(hit);
            foreach (var go in before.Except(after))
            {
                Execute<IPointerExitHandler>(go, position, (h, e) => h.OnPointerExit(e));
            }
            foreach (var go in after.Except(before))
            {
                Execute<IPointerEnterHandler>(go, position, (h, e) => h.OnPointerEnter(e));
            }
            _hovered = hit;
            if (_dragged != null)
            {
                Execute<IDragHandler>(_dragged, position, (h, e) => h.OnDrag(e));
            }
        }

        /// <summary>
        /// The release goes to the pressed object, and a click follows when it ends over that same click handler.
        /// </summary>
        public void Release(Vector2 position)
        {
            if (position.x != _pointer.x || position.y != _pointer.y)
            {
                Move(position);
            }
            var pressed = _pressed;
            _pressed = null;
            _dragged = null;
            if (pressed == null)
            {
                return;
            }
            Execute<IPointerUpHandler>(pressed, position, (h, e) => h.OnPointerUp(e));
            if (Handler<IPointerClickHandler>(TopHit(position)) == pressed)
            {
                Execute<IPointerClickHandler>(pressed, position, (h, e) => h.OnPointerClick(e));
            }
        }

        public void Click(Vector2 position)
        {
            Press(position);
            Release(position);
        }

        private GameObject TopHit(Vector2 position)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = position }, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        private static List<GameObject> Chain(GameObject go)
        {
            var chain = new List<GameObject>();
            for (var t = go == null ? null : go.transform; t is not null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            return chain;
        }

        private static IEnumerable<T> Handlers<T>(GameObject go) =>
            go == null ? Enumerable.Empty<T>() : go.components.OfType<T>().Where(h => h is not Behaviour b || b.isActiveAndEnabled).ToList();

        private static GameObject Handler<T>(GameObject go)
        {
            for (var t = go == null ? null : go.transform; t is not null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Any())
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// A handler that throws stops the rest, and the exception reaches the caller, whereas
        /// Unity's ExecuteEvents logs it and goes on. Each handler here also gets its own new event
        /// data.
        /// </summary>
        private bool Execute<T>(GameObject go, Vector2 position, Action<T, PointerEventData> send)
        {
            var handlers = Handlers<T>(go).ToList();
            foreach (var handler in handlers)
            {
                send(handler, new PointerEventData(this) { position = position });
            }
            return handlers.Count > 0;
        }

        private GameObject ExecuteHierarchy<T>(GameObject go, Vector2 position, Action<T, PointerEventData> send)
        {
            var target = Handler<T>(go);
            Execute(target, position, send);
            return target;
        }
    }
}
