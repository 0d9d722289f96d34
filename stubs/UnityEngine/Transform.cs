// Stand-in for the engine's transforms (UnityEngine): parent chains with position, z rotation and scale,
// centred rect transforms, and the screen-point helpers of one overlay canvas where world space is screen pixels.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => _parent;

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Matches direct children by name only, while Unity's Find also takes a slash-separated
        /// path.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => new Quaternion { z = WorldAngle };
            set => localRotation = new Quaternion { z = value.z - (_parent?.WorldAngle ?? 0f) };
        }

        private float WorldAngle => localRotation.z + (_parent?.WorldAngle ?? 0f);
        private Vector3 LossyScale => _parent is null ? localScale : Scale(localScale, _parent.LossyScale);

        /// <summary>
        /// The x and y angles are ignored, since a z angle is all the rotation stores.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation.z += zAngle;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var worldPosition = position;
            var angle = WorldAngle;
            var scale = LossyScale;
            Attach(newParent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = new Quaternion { z = angle };
                var parentScale = newParent?.LossyScale ?? Vector3.one;
                localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
            }
        }

        /// <summary>
        /// Moves this transform under another without touching its local values.
        /// </summary>
        internal void Attach(Transform newParent)
        {
            if (_parent is null)
            {
                Engine.roots.Remove(gameObject);
            }
            else
            {
                _parent.children.Remove(this);
            }
            _parent = newParent;
            if (newParent is null)
            {
                if (!destroyed)
                {
                    Engine.roots.Add(gameObject);
                }
            }
            else
            {
                newParent.children.Add(this);
            }
            Engine.Refresh(gameObject);
        }

        /// <summary>
        /// From this transform's own space to world space: scale, then rotate, then move, up the chain.
        /// </summary>
        internal Vector3 TransformPoint(Vector3 point)
        {
            var radians = localRotation.z * Mathf.Deg2Rad;
            var (sin, cos) = ((float)Math.Sin(radians), (float)Math.Cos(radians));
            var x = point.x * localScale.x;
            var y = point.y * localScale.y;
            var local = new Vector3(localPosition.x + x * cos - y * sin, localPosition.y + x * sin + y * cos, localPosition.z + point.z);
            return _parent is null ? local : _parent.TransformPoint(local);
        }

        internal Vector3 InverseTransformPoint(Vector3 world)
        {
            var point = (_parent is null ? world : _parent.InverseTransformPoint(world)) - localPosition;
            var radians = -localRotation.z * Mathf.Deg2Rad;
            var (sin, cos) = ((float)Math.Sin(radians), (float)Math.Cos(radians));
            return new Vector3(
                (point.x * cos - point.y * sin) / NonZero(localScale.x),
                (point.x * sin + point.y * cos) / NonZero(localScale.y),
                point.z);
        }

        private static float NonZero(float f) => f == 0f ? 1e-6f : f;
        private static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    /// <summary>
    /// Anchors and pivot sit at the centre, so anchoredPosition is localPosition's x and y and the rect is centred on it.
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal
        }

        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);

        /// <summary>
        /// Bottom-left, top-left, top-right, bottom-right, in world space.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y));
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            sizeDelta.x = size;
        }
    }

    /// <summary>
    /// One Screen Space Overlay canvas with scale factor 1: screen points are world points, cameras are null.
    /// </summary>
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;
    }
}
