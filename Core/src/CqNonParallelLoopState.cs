namespace Core;

/// <summary>
/// Loop state handed to the body of NonParallel.ForEach: the body asks the loop to stop after the
/// current item.
/// </summary>
public class CqNonParallelLoopState
{
    /// <summary>How many items the loop has finished and gone past.</summary>
    public long Iteration { get; private set; }

    public bool IsStopped { get; private set; }

    public bool ShouldExitCurrentIteration { get; private set; }

    public void Stop() => IsStopped = true;

    internal void Inc() => Iteration++;
}
