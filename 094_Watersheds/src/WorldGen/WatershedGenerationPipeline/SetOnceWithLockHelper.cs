using System;
using System.Runtime.CompilerServices;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;

// Sets a field once and only once, locking per owning instance.
public static class SetOnceWithLockHelper
{
    /// <summary>
    /// ConditionalWeakTable ties each lock object to its owner's lifetime, so an entry goes away
    /// with the owner and never keeps it alive.
    /// </summary>
    private static readonly ConditionalWeakTable<object, object> _locks = new();
    
    /// <summary>
    /// A null value leaves the field unset, so a later call can still set it.
    /// </summary>
    public static void SetOnce<T>(object instance, ref T? field, T value) where T : class
    {
        var lockObj = _locks.GetOrCreateValue(instance);
        
        // Every set-once field of one instance shares this lock, so the null check and the write
        // cannot interleave.
        lock (lockObj)
        {
            if (field != null)
                throw new InvalidOperationException($"{typeof(T).Name} can only be set once");
            
            field = value;
        }
    }

    /// <summary>
    /// Attempts to set a field value once, returning success/failure instead of throwing.
    /// </summary>
    /// <typeparam name="T">The type of the field, must be a reference type</typeparam>
    /// <param name="instance">The instance containing the field (used for locking)</param>
    /// <param name="field">Reference to the field to set</param>
    /// <param name="value">The value to assign</param>
    /// <returns>True if the value was set, false if already set</returns>
    public static bool TrySetOnce<T>(object instance, ref T? field, T value) where T : class
    {
        var lockObj = _locks.GetOrCreateValue(instance);
        
        lock (lockObj)
        {
            if (field != null)
                return false;
            
            field = value;
            return true;
        }
    }
}
