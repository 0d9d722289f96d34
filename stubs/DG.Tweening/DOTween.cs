// Stand-in for DOTween (DG.Tweening): the tween registry, driven by the engine stand-in's frame clock, and the eases.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        InQuad,
        OutQuad,
        InOutQuad,
        OutCubic,
        InExpo,
        OutExpo,
        InOutExpo,
        OutBack
    }

    public enum PathType
    {
        CatmullRom
    }

    public enum PathMode
    {
        Full3D
    }

    public static class DOTween
    {
        // Tweens that run on their own; tweens inside a sequence are driven by it instead.
        private static readonly List<Tween> Live = new List<Tween>();

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            Live.Add(sequence);
            return sequence;
        }

        public static int Kill(object target)
        {
            var count = 0;
            foreach (var tween in Live.ToArray())
            {
                count += tween.KillTarget(target);
            }
            return count;
        }

        internal static void Add(Tween tween) => Live.Add(tween);

        internal static void Adopt(Tween tween)
        {
            tween.Nested = true;
            Live.Remove(tween);
        }

        // Called by the engine stand-in once a frame: advances every live tween by deltaTime.
        internal static void Step(float deltaTime)
        {
            // Tweens made during this step (in OnComplete or in a resumed await) start next frame.
            foreach (var tween in Live.ToArray())
            {
                if (!tween.Alive || tween.Nested) continue;
                try
                {
                    tween.Update(deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    tween.Kill();
                }
            }
            Live.RemoveAll(t => !t.Alive);
        }

        // Called by Engine.Reset: drops every tween without completing it.
        internal static void Clear() => Live.Clear();

        internal static float Evaluate(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.InQuad:
                    return p * p;
                case Ease.InOutQuad:
                    return p < 0.5f ? 2f * p * p : 1f - 2f * (1f - p) * (1f - p);
                case Ease.OutCubic:
                    return 1f - (1f - p) * (1f - p) * (1f - p);
                case Ease.InExpo:
                    return p <= 0f ? 0f : (float)Math.Pow(2, 10 * p - 10);
                case Ease.OutExpo:
                    return p >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * p);
                case Ease.InOutExpo:
                    if (p <= 0f || p >= 1f) return p <= 0f ? 0f : 1f;
                    return p < 0.5f
                        ? (float)Math.Pow(2, 20 * p - 10) / 2f
                        : 1f - (float)Math.Pow(2, 10 - 20 * p) / 2f;
                case Ease.OutBack:
                    const float s = 1.70158f;
                    var q = p - 1f;
                    return 1f + (s + 1f) * q * q * q + s * q * q;
                default:
                    return 1f - (1f - p) * (1f - p);
            }
        }
    }
}
