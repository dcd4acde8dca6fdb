/*
 * Gives each thread four reusable lists per element type; GetCleared empties and returns the list
 * for a slot from 0 to 3.
 */
using System;
using System.Collections.Generic;

namespace Watersheds.Profiling;

public static class ThreadStaticLists<T>
{
    const int MaxSlots = 4;

    [ThreadStatic]
    static List<T>[] _lists;

    public static List<T> GetCleared(int slot)
    {
        _lists ??= new List<T>[MaxSlots];
        _lists[slot] ??= new List<T>(16);
        _lists[slot].Clear();
        return _lists[slot];
    }
}
