using System;
using System.Linq;
using System.Threading;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.WorkCoordinator;

/// <summary>
/// Starts with one reference held by its creator; whoever drops the count to zero removes the
/// waiter from the dictionary.
/// </summary>
internal class ChunkCompletionWaiter : IDisposable
{
    private int _targetWorkUnit;
    private readonly ManualResetEventSlim _completionSignal;
    private int _refCount;
    public ChunkCompletionWaiter(int targetWorkUnit)
    {
        _targetWorkUnit = targetWorkUnit;
        _completionSignal = new ManualResetEventSlim(initialState: false);
        _refCount = 1;
    }

    public int TargetWorkUnit => Volatile.Read(ref _targetWorkUnit);

    /// <summary>
    /// Atomically raise the target to at least newTarget.
    /// Never lowers the target — keeps whichever is higher.
    /// </summary>
    public void UpdateTarget(int newTarget)
    {
        // Compare-and-swap loop: a racing raise makes the exchange fail, so the value is reread
        // and compared again. With target 5 and calls for 7 and 9 together, 9 wins.
        int current;
        do
        {
            current = Volatile.Read(ref _targetWorkUnit);
            if (newTarget <= current) return;
        } while (Interlocked.CompareExchange(ref _targetWorkUnit, newTarget, current) != current);
    }

    public void IncrementRef() => Interlocked.Increment(ref _refCount);

    /// <summary>Returns true when this was the last caller and the waiter should be removed from dictionary.</summary>
    public bool DecrementRef() => Interlocked.Decrement(ref _refCount) == 0;

    public void Signal()
    {
        try
        {
            _completionSignal.Set();
        } catch (ObjectDisposedException)
        {
            // If the ManualResetEventSlim is disposed, we can ignore this signal - no callers are waiting on it anymore.
        }
    }

    /// <summary>
    /// A timeout of -1 waits without limit; false means timed out or disposed.
    /// </summary>
    public bool Wait(int timeoutMs = -1)
    {
        try
        {
            return _completionSignal.Wait(timeoutMs);
        } catch (ObjectDisposedException)
        {
            // A dispose race could cause this, but no caller is waiting in that case, so report "not signalled".

            return false;
        }
    }

    public bool IsSet => _completionSignal.IsSet;
    public void Dispose() {
        // Signal and Wait catch ObjectDisposedException, so a call that races with this one
        // returns quietly instead of throwing.
        _completionSignal?.Dispose();
    }
}
