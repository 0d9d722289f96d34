// Stand-in for DOTween (DG.Tweening): the DO... shortcuts the game calls on transforms, images and canvas groups.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            var from = Vector2.zero;
            return Make(target, duration, () => from = target.anchoredPosition,
                e => target.anchoredPosition = Lerp(from, endValue, e));
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            var from = 0f;
            return Make(target, duration, () => from = target.anchoredPosition.x, e =>
            {
                var position = target.anchoredPosition;
                position.x = Lerp(from, endValue, e);
                target.anchoredPosition = position;
            });
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            var from = 0f;
            return Make(target, duration, () => from = target.color.a, e =>
            {
                var color = target.color;
                color.a = Lerp(from, endValue, e);
                target.color = color;
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            var from = 0f;
            return Make(target, duration, () => from = target.alpha, e => target.alpha = Lerp(from, endValue, e));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var from = Vector3.zero;
            return Make(target, duration, () => from = target.localScale,
                e => target.localScale = Lerp(from, endValue, e));
        }

        // Scale swings along punch, vibrato times, decaying to nothing; backswings are scaled by elasticity.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            var from = Vector3.zero;
            return Make(target, duration, () => from = target.localScale, e =>
            {
                var wave = (float)Math.Sin(e * vibrato * 2 * Math.PI);
                if (wave < 0f) wave *= elasticity;
                target.localScale = from + punch * (wave * (1f - e));
            });
        }

        // The local position jumps to a new random offset vibrato times, its size decaying from strength
        // to nothing (randomness is not modelled).
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false)
        {
            var from = Vector3.zero;
            var shake = -1;
            var offset = Vector3.zero;
            return Make(target, duration, () => from = target.localPosition, e =>
            {
                var index = (int)(e * Math.Max(1, vibrato));
                if (index != shake)
                {
                    shake = index;
                    offset = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0f);
                }
                var size = strength * (1f - e);
                // snapping is never read here, so the position is not rounded, whereas DOTween
                // rounds the shaken position to whole values when snapping is true.
                target.localPosition = from + offset * size;
            });
        }

        // Follows the path from the position at the tween's start through each waypoint; time is spread
        // by segment length (repeated points are dropped, so a zero-length segment takes no time).
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            Vector3[] points = null;
            float[] reach = null;
            return Make(target, duration, () =>
            {
                var list = new List<Vector3> { target.position };
                foreach (var point in path)
                {
                    if (Distance(point, list[list.Count - 1]) > 1e-5f) list.Add(point);
                }
                points = list.ToArray();
                reach = new float[points.Length];
                var steps = Math.Max(1, resolution);
                for (var i = 1; i < points.Length; i++)
                {
                    var length = 0f;
                    for (var k = 1; k <= steps; k++)
                    {
                        length += Distance(PathPoint(points, i - 1, (k - 1f) / steps), PathPoint(points, i - 1, (float)k / steps));
                    }
                    reach[i] = reach[i - 1] + length;
                }
            }, e =>
            {
                if (e >= 1f)
                {
                    if (path.Length > 0) target.position = path[path.Length - 1];
                    return;
                }
                if (points.Length < 2) return;
                var distance = Math.Max(0f, e) * reach[reach.Length - 1];
                var segment = 1;
                while (segment < reach.Length - 1 && distance > reach[segment]) segment++;
                var t = (distance - reach[segment - 1]) / (reach[segment] - reach[segment - 1]);
                target.position = PathPoint(points, segment - 1, t);
            });
        }

        private static Tweener Make(object target, float duration, Action begin, Action<float> apply)
        {
            var tween = new Tweener(target, duration, begin, apply);
            DOTween.Add(tween);
            return tween;
        }

        // Exact at both ends: e = 1 gives b, e = 0 gives a.
        private static float Lerp(float a, float b, float e) => a * (1f - e) + b * e;

        private static Vector3 Lerp(Vector3 a, Vector3 b, float e)
            => new Vector3(Lerp(a.x, b.x, e), Lerp(a.y, b.y, e), Lerp(a.z, b.z, e));

        private static float Distance(Vector3 a, Vector3 b)
        {
            var d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        // Point t (0..1) along segment i, between points[i] and points[i + 1], on a Catmull-Rom curve.
        private static Vector3 PathPoint(Vector3[] points, int i, float t)
        {
            var p1 = points[i];
            var p2 = points[i + 1];
            var p0 = i > 0 ? points[i - 1] : p1;
            var p3 = i + 2 < points.Length ? points[i + 2] : p2;
            var t2 = t * t;
            var t3 = t2 * t;
            return (p1 * 2f
                    + (p2 - p0) * t
                    + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * t2
                    + (p1 * 3f - p0 - p2 * 3f + p3) * t3) * 0.5f;
        }
    }
}
