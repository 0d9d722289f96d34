// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence, with their life cycle (start, ease, complete, kill).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object Target;
        internal float Duration;
        internal float Elapsed;
        internal Ease Ease = Ease.OutQuad;
        internal TweenCallback OnCompleteAction;
        internal bool Alive = true;
        internal bool Nested;
        private TaskCompletionSource _waitTask;
        private UniTaskCompletionSource _waitUniTask;

        public void Kill()
        {
            if (!Alive) return;
            Alive = false;
            KillChildren();
            Finish();
        }

        internal void Update(float deltaTime) => UpdateTo(Elapsed + deltaTime);

        // Moves the tween to the given time since its start; completes it when it reaches its end.
        internal void UpdateTo(float time)
        {
            if (!Alive) return;
            if (Target is UnityEngine.Object obj && obj == null)
            {
                Kill();
                return;
            }
            Elapsed = time;
            if (!Advance(time) || !Alive) return;
            Alive = false;
            try
            {
                OnCompleteAction?.Invoke();
            }
            finally
            {
                Finish();
            }
        }

        // Applies the value at the given time; returns true once the end is reached.
        internal abstract bool Advance(float time);

        internal virtual void KillChildren() { }

        internal int KillTarget(object target)
        {
            if (!Alive || Target != target) return 0;
            Kill();
            return 1;
        }

        // The Task is linked to a UniTaskCompletionSource so AsUniTask resumes without Task continuations.
        internal Task WaitForCompletion()
        {
            if (!Alive) return Task.CompletedTask;
            if (_waitTask == null)
            {
                _waitTask = new TaskCompletionSource();
                _waitUniTask = new UniTaskCompletionSource();
                UniTaskExtensions.Link(_waitTask.Task, _waitUniTask);
            }
            return _waitTask.Task;
        }

        private void Finish()
        {
            _waitTask?.TrySetResult();
            _waitUniTask?.TrySetResult();
        }
    }

    public sealed class Tweener : Tween
    {
        private readonly Action _begin;
        private readonly Action<float> _apply;
        private bool _started;

        // begin reads the start value; apply sets the value for an eased progress (1 = the end value).
        internal Tweener(object target, float duration, Action begin, Action<float> apply)
        {
            Target = target;
            Duration = duration;
            _begin = begin;
            _apply = apply;
        }

        internal override bool Advance(float time)
        {
            if (!_started)
            {
                _started = true;
                _begin();
            }
            var done = time >= Duration;
            _apply(done ? 1f : DOTween.Evaluate(Ease, time / Duration));
            return done;
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _children = new List<Tween>();
        private readonly List<float> _starts = new List<float>();
        private float _lastAppendStart;

        internal Sequence() { }

        public Sequence Append(Tween tween)
        {
            _lastAppendStart = Duration;
            return Add(tween, Duration);
        }

        public Sequence Join(Tween tween) => Add(tween, _lastAppendStart);

        private Sequence Add(Tween tween, float start)
        {
            DOTween.Adopt(tween);
            _children.Add(tween);
            _starts.Add(start);
            Duration = Math.Max(Duration, start + tween.Duration);
            return this;
        }

        /// <summary>
        /// The sequence's own Ease is never read here, so SetEase on a Sequence changes nothing,
        /// whereas DOTween applies a sequence's ease to its whole timeline.
        /// </summary>
        internal override bool Advance(float time)
        {
            var done = true;
            for (var i = 0; i < _children.Count; i++)
            {
                var child = _children[i];
                var local = time - _starts[i];
                if (child.Alive && local >= 0f) child.UpdateTo(local);
                if (child.Alive) done = false;
            }
            return done;
        }

        internal override void KillChildren()
        {
            foreach (var child in _children.ToArray())
            {
                child.Kill();
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.Ease = ease;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.OnCompleteAction = action;
            return tween;
        }

        public static Task AsyncWaitForCompletion(this Tween tween) => tween.WaitForCompletion();
    }
}
