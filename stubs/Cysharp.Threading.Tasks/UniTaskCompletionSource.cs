// Stand-in for UniTask (Cysharp.Threading.Tasks): UniTaskCompletionSource, Task.AsUniTask and AttachExternalCancellation.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        private readonly UniTaskCore _core = new UniTaskCore();

        public UniTask Task => new UniTask(_core);

        // Runs the awaiting code on at once, inside this call; false if already completed.
        public bool TrySetResult() => _core.TrySetResult();
    }

    public static class UniTaskExtensions
    {
        // Tasks made inside this assembly (DOTween's AsyncWaitForCompletion) and the sources completed with them.
        private static readonly ConditionalWeakTable<Task, UniTaskCompletionSource> Linked =
            new ConditionalWeakTable<Task, UniTaskCompletionSource>();

        internal static void Link(Task task, UniTaskCompletionSource source) => Linked.AddOrUpdate(task, source);

        // Every Task the game awaits comes from DOTween's AsyncWaitForCompletion, linked to a source here.
        public static UniTask AsUniTask(this Task task)
        {
            if (Linked.TryGetValue(task, out var linked)) return linked.Task;
            if (task.IsCompletedSuccessfully) return UniTask.CompletedTask;
            throw new NotSupportedException("Only the tasks of DOTween's AsyncWaitForCompletion can be awaited.");
        }

        // Ends as the task ends, or with an OperationCanceledException as soon as the token is cancelled.
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
        {
            var core = new UniTaskCore();
            var registration = cancellationToken.Register(() => core.TrySetException(new OperationCanceledException(cancellationToken)));
            var awaiter = task.GetAwaiter();
            awaiter.OnCompleted(() =>
            {
                registration.Dispose();
                try
                {
                    awaiter.GetResult();
                    core.TrySetResult();
                }
                catch (Exception e)
                {
                    core.TrySetException(e);
                }
            });
            return new UniTask(core);
        }
    }
}
