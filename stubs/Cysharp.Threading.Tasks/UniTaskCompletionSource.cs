// Stand-in for UniTask (Cysharp.Threading.Tasks): UniTaskCompletionSource and Task.AsUniTask.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        private readonly UniTaskCore _core = new UniTaskCore();

        public UniTask Task => new UniTask(_core);

        // Runs the awaiting code on at once, inside this call; false if already completed.
        public bool TrySetResult() => _core.TrySetResult();

        internal bool TrySetException(Exception exception) => _core.TrySetException(exception);
    }

    public static class UniTaskExtensions
    {
        // Tasks made inside this assembly (DOTween's AsyncWaitForCompletion) and the sources completed with them.
        private static readonly ConditionalWeakTable<Task, UniTaskCompletionSource> Linked =
            new ConditionalWeakTable<Task, UniTaskCompletionSource>();

        internal static void Link(Task task, UniTaskCompletionSource source) => Linked.AddOrUpdate(task, source);

        public static UniTask AsUniTask(this Task task)
        {
            if (task.IsCompletedSuccessfully) return UniTask.CompletedTask;
            if (!task.IsCompleted && Linked.TryGetValue(task, out var linked)) return linked.Task;
            var source = new UniTaskCompletionSource();
            if (task.IsCompleted) Complete(source, task);
            else task.ConfigureAwait(false).GetAwaiter().OnCompleted(() => Complete(source, task));
            return source.Task;
        }

        // Only for foreign tasks: their continuation may run on another thread.
        private static void Complete(UniTaskCompletionSource source, Task task)
        {
            if (task.IsFaulted) source.TrySetException(task.Exception.InnerException ?? task.Exception);
            else if (task.IsCanceled) source.TrySetException(new TaskCanceledException(task));
            else source.TrySetResult();
        }
    }
}
