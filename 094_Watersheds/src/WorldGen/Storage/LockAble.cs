/*
 * Gives derived classes helpers that run a delegate while holding a caller-supplied lock object,
 * returning its result if any. The self-typed parameter lets overloads hand the derived instance
 * to the delegate.
 */
using System;

namespace Watersheds.WorldGen.Storage;

public abstract class LockAble<TSelf> where TSelf : LockAble<TSelf>
{
    protected TResult WithLock<TResult>(object _Lock, Func<TResult> action)
    {
        lock (_Lock)
        {
            return action.Invoke();
        }
    }

    protected TResult WithLock<TResult>(object _Lock, Func<TSelf, TResult> action)
    {
        lock (_Lock)
        {
            return action.Invoke((TSelf)this);
        }
    }

    protected void WithLock(object _Lock, Action action)
    {
        lock (_Lock)
        {
            action.Invoke();
        }
    }

    protected void WithLock(object _Lock, Action<TSelf> action)
    {
        lock (_Lock)
        {
            action.Invoke((TSelf)this);
        }
    }
}
