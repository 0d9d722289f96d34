// Stand-in for UniTask (Cysharp.Threading.Tasks): the builders behind async UniTask and async UniTaskVoid methods.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        // Null until the method first waits (or fails before then); then the box that holds the state machine.
        private UniTaskCore _core;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => _core == null ? UniTask.CompletedTask : new UniTask(_core);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult() => _core?.TrySetResult();

        public void SetException(Exception exception)
        {
            _core ??= new UniTaskCore();
            _core.TrySetException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(StateMachineBox<TStateMachine>.Resume(ref _core, ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Resume(ref _core, ref stateMachine));
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private UniTaskCore _core;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult() { }

        // Nobody awaits a UniTaskVoid, so an exception that ends one is logged, never lost or rethrown;
        // a cancellation only ends it.
        public void SetException(Exception exception)
        {
            if (!(exception is OperationCanceledException)) Debug.LogException(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(StateMachineBox<TStateMachine>.Resume(ref _core, ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Resume(ref _core, ref stateMachine));
    }

    // Holds the one boxed copy of a (possibly struct) state machine; every await resumes that copy.
    internal sealed class StateMachineBox<TStateMachine> : UniTaskCore where TStateMachine : IAsyncStateMachine
    {
        private TStateMachine _stateMachine;
        private Action _moveNext;

        internal static Action Resume(ref UniTaskCore core, ref TStateMachine stateMachine)
        {
            if (core is StateMachineBox<TStateMachine> existing) return existing._moveNext;
            var box = new StateMachineBox<TStateMachine>();
            // Set before the copy, so the builder inside the boxed copy shares this box.
            core = box;
            box._stateMachine = stateMachine;
            box._moveNext = box.MoveNext;
            return box._moveNext;
        }

        private void MoveNext() => _stateMachine.MoveNext();
    }
}
