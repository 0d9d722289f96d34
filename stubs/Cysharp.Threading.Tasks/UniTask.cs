// Stand-in for UniTask (Cysharp.Threading.Tasks): the awaitable, game-time Delay and WhenAll, all on one thread.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        // Pending delays in the order they were made.
        private static readonly List<(double Due, long Order, UniTaskCore Core)> Delays =
            new List<(double Due, long Order, UniTaskCore Core)>();
        private static long _nextOrder;

        private readonly UniTaskCore _core;

        internal UniTask(UniTaskCore core) => _core = core;

        public static UniTask CompletedTask => default;

        public Awaiter GetAwaiter() => new Awaiter(_core);

        // Runs on without being awaited; an exception that ends it is logged, never lost.
        public void Forget()
        {
            var awaiter = GetAwaiter();
            awaiter.OnCompleted(() =>
            {
                try
                {
                    awaiter.GetResult();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
        }

        // Completes in game time, from the engine stand-in's clock, never the wall clock.
        public static UniTask Delay(int millisecondsDelay)
        {
            var core = new UniTaskCore();
            Delays.Add((Engine.Time + millisecondsDelay / 1000.0, _nextOrder++, core));
            return new UniTask(core);
        }

        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            var list = new List<UniTask>(tasks);
            if (list.Count == 0) return CompletedTask;
            var core = new UniTaskCore();
            var left = list.Count;
            Exception error = null;
            foreach (var task in list)
            {
                var awaiter = task.GetAwaiter();
                awaiter.OnCompleted(() =>
                {
                    try
                    {
                        awaiter.GetResult();
                    }
                    catch (Exception e)
                    {
                        error ??= e;
                    }
                    if (--left > 0) return;
                    if (error != null) core.TrySetException(error);
                    else core.TrySetResult();
                });
            }
            return new UniTask(core);
        }

        // Called by the engine stand-in once a frame: completes, earliest due first, every delay that is
        // due. Delays made while this runs wait for the next frame, so a Delay(0) loop cannot spin here.
        internal static void Step()
        {
            var made = _nextOrder;
            while (true)
            {
                var next = -1;
                for (var i = 0; i < Delays.Count; i++)
                {
                    var delay = Delays[i];
                    if (delay.Order >= made || delay.Due > Engine.Time) continue;
                    if (next < 0 || delay.Due < Delays[next].Due) next = i;
                }
                if (next < 0) return;
                var core = Delays[next].Core;
                Delays.RemoveAt(next);
                try
                {
                    core.TrySetResult();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // Called by Engine.Reset: drops every pending delay without completing it.
        internal static void Clear() => Delays.Clear();

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskCore _core;

            internal Awaiter(UniTaskCore core) => _core = core;

            public bool IsCompleted => _core == null || _core.IsCompleted;

            public void GetResult() => _core?.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (_core == null) continuation();
                else _core.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    // The shared state behind a UniTask: continuations run synchronously on the thread that completes it.
    internal class UniTaskCore
    {
        private Action _continuations;
        private ExceptionDispatchInfo _error;

        internal bool IsCompleted { get; private set; }

        internal void GetResult()
        {
            if (!IsCompleted) throw new InvalidOperationException("The UniTask has not completed yet.");
            _error?.Throw();
        }

        internal void OnCompleted(Action continuation)
        {
            if (IsCompleted) continuation();
            else _continuations += continuation;
        }

        internal bool TrySetResult() => Complete(null);

        internal bool TrySetException(Exception exception) => Complete(ExceptionDispatchInfo.Capture(exception));

        private bool Complete(ExceptionDispatchInfo error)
        {
            if (IsCompleted) return false;
            IsCompleted = true;
            _error = error;
            var continuations = _continuations;
            _continuations = null;
            continuations?.Invoke();
            return true;
        }
    }
}
