// Stand-in for the engine's UI system (UnityEngine.UI, UnityEngine.Events): graphics that take raycasts, images and buttons.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI element drawn on the canvas; RaycastAll finds it under a point while raycastTarget is set.
    /// </summary>
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public bool interactable = true;

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled)
            {
                onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Stacks its active children from the top of its rect down, each its own height apart plus spacing, before the canvas is drawn.
    /// </summary>
    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;

        private void OnEnable() => Canvas.willRenderCanvases += Arrange;

        private void OnDisable() => Canvas.willRenderCanvases -= Arrange;

        private void Arrange()
        {
            var y = ((RectTransform)transform).rect.height / 2f;
            foreach (var child in transform.children.OfType<RectTransform>().Where(c => c.gameObject.activeSelf))
            {
                child.anchoredPosition = new Vector2(0f, y - child.sizeDelta.y / 2f);
                y -= child.sizeDelta.y + spacing;
            }
        }
    }
}
