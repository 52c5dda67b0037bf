/*
 * Provides awaitable mutual exclusion on a single-slot SemaphoreSlim. LockAsync or TryLock takes
 * the slot and returns a Releaser whose Dispose gives it back, so callers wrap the critical
 * section in using or await using. The lock is not reentrant, so a holder that asks again waits on
 * itself.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Core;

/// <summary>
/// 非同期ロック（await対応）。usingで解放できます。
/// </summary>
public sealed class AsyncLock
{
    /// <summary>
    /// Initial and maximum count of 1 allow one holder at a time.
    /// </summary>
    private readonly SemaphoreSlim _sem = new SemaphoreSlim(1, 1);

    /// <summary>
    /// ロックを非同期取得する（CancellationToken でキャンセル可能）
    /// </summary>
    public async ValueTask<Releaser> LockAsync(
        CancellationToken ct = default,
        bool configureAwait = false)
    {
        // On cancellation WaitAsync throws before any Releaser exists, so there is nothing to
        // release.
        await _sem.WaitAsync(ct).ConfigureAwait(configureAwait);
        return new Releaser(_sem);
    }

    /// <summary>
    /// ロックの取得を試みる（すぐ入れたらロックオブジェクトを返す）
    /// </summary>
    public bool TryLock(out Releaser releaser)
    {
        // A zero timeout returns at once instead of blocking.
        if (_sem.Wait(0))
        {
            releaser = new Releaser(_sem);
            return true;
        }
        // A default Releaser holds no semaphore, so disposing it unconditionally does nothing.
        releaser = default;
        return false;
    }

    public readonly struct Releaser : IDisposable, IAsyncDisposable
    {
        private readonly SemaphoreSlim _toRelease;

        internal Releaser(SemaphoreSlim toRelease)
        {
            _toRelease = toRelease;
        }

        public void Dispose()
        {
            // Dispose once per acquisition, because with a maximum count of 1 a second Release
            // throws SemaphoreFullException.
            _toRelease?.Release();
        }

        // using await 用
        public ValueTask DisposeAsync()
        {
            // SemaphoreSlim.Release は即時。非同期で待つ必要無しなので同期Releaseで十分
            Dispose();
            // default is an already-completed ValueTask.
            return default;
        }
    }
}
