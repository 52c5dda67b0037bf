/*
 * Async counterpart of a scoped start/end pair. Create awaits start before building the object, so
 * if start fails, no disposable is produced.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Core;

public class UsingAsync : IAsyncDisposable
{
    protected Func<ValueTask> _end;

    protected UsingAsync( Func<ValueTask> end )
    {
        this._end = end;
    }

    public static async ValueTask<UsingAsync> Create( Func<ValueTask> end ) => new( end );
    public static async ValueTask<UsingAsync> Create( Func<ValueTask> start, Func<ValueTask> end )
    {
        await start();
        return new( end );
    }

    public ValueTask DisposeAsync( )
    {
        // Swapping _end for null makes end run at most once, even with repeated or concurrent
        // disposal.
        var tryEnd = Interlocked.Exchange( ref _end, null );
        return tryEnd?.Invoke() ?? ValueTask.CompletedTask;
    }
}
