/*
 * Runs loop bodies one after another on the calling thread, through method shapes that match
 * Parallel.For and Parallel.ForEach. Async bodies are waited on synchronously before the next one
 * starts.
 */
using System.Threading.Tasks;

namespace Core;

public class NonParallel
{
    public static void For(int begin, int end, Action<int> func)
    {
        // The end is exclusive, and begin greater than or equal to end runs nothing.
        for (int i = begin; i < end; i++)
            func(i);
    }

    public static void For(int begin, int end, Func<int, Task> func)
    {
        // Each body's task is waited for before the next starts, and its exception is thrown here.
        for (int i = begin; i < end; i++)
            func(i).GetAwaiter().GetResult();
    }

    public static void ForEach<T>(IEnumerable<T> list, Action<T> func)
    {
        foreach (var item in list)
            func(item);
    }

    public static void ForEach<T>(IEnumerable<T> list, Func<T, Task> func)
    {
        foreach (var item in list)
            func(item).GetAwaiter().GetResult();
    }

    /// <summary>
    /// The po argument is ignored.
    /// </summary>
    public static void ForEach<T>(IEnumerable<T> list, object po, Action<T, CqNonParallelLoopState> func)
        => ForEach(list, func);

    public static void ForEach<T>(IEnumerable<T> list, Action<T, CqNonParallelLoopState> func)
    {
        var state = new CqNonParallelLoopState();

        foreach (var item in list)
        {
            func(item, state);

            // Both ShouldExitCurrentIteration and IsStopped end the whole loop; state.Inc runs
            // only for items where neither check did.
            if (state.ShouldExitCurrentIteration)
                break;

            if (state.IsStopped)
                return;

            state.Inc();
        }
    }
}
