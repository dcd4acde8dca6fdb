using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Watersheds.WorldGen.Storage;

/// <summary>
/// Set semantics on top of ConcurrentDictionary keys. The byte value is always a placeholder of 0.
/// </summary>
public class ConcurrentHashSet<T> : IEnumerable<T>
{
    private readonly ConcurrentDictionary<T, byte> _dictionary;

    public ConcurrentHashSet()
    {
        _dictionary = new ConcurrentDictionary<T, byte>();
    }

    public ConcurrentHashSet(IEnumerable<T> collection)
    {
        // Duplicate items in the source collection make the ConcurrentDictionary constructor
        // throw.
        _dictionary = new ConcurrentDictionary<T, byte>(collection.Select(x => new KeyValuePair<T, byte>(x, 0)));
    }

    /// <summary>
    /// Removes an item from the set.
    /// </summary>
    /// <param name="item">The item to remove.</param>
    /// <returns>True if successful, otherwise false.</returns>
    public bool Remove(T item) => _dictionary.TryRemove(item, out _);

    /// <summary>
    /// Checks if an item exists in the set.
    /// </summary>
    /// <param name="item">The item to search for.</param>
    /// <returns>True if the item exists in the set, otherwise false.</returns>
    public bool Contains(T item) => _dictionary.ContainsKey(item);

    /// <summary>
    /// Removes all items from the set
    /// </summary>
    public void Clear() => _dictionary.Clear();

    /// <summary>
    /// Gets the total count of items in the set.
    /// </summary>
    public int Count => _dictionary.Count;

    /// <summary>
    /// Returns the items from the set.
    /// </summary>
    public IEnumerator<T> GetEnumerator() => _dictionary.Keys.GetEnumerator();
    /// <summary>
    /// Enumerates a snapshot of the keys taken from the ConcurrentDictionary's Keys property.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Tries to add an item to the set.
    /// </summary>
    /// <param name="item">The item to add.</param>
    /// <returns>True if the item was added, false if it already exists.</returns>
    public bool TryAdd(T item)
    {
        return _dictionary.TryAdd(item, 0);
    }

    /// <summary>
    /// Gets a snapshot of the items in the set as a new list.
    /// </summary>
    /// <returns></returns>
    public ICollection<T> ToList()
    {
        // Keys is copied once, so its Count and its contents agree even if other threads mutate
        // the set afterwards.
        var keys = _dictionary.Keys;
        int count = keys.Count;
        var list = new List<T>(count);
        // SetCount sizes the list up front so the span can be filled directly without Add.
        CollectionsMarshal.SetCount(list, count);

        var span = CollectionsMarshal.AsSpan(list);
        int index = 0;
        foreach (var key in keys)
        {
            span[index++] = key;
        }
        return list;
    }

    /// <summary>
    /// Checks if the set is empty.
    /// </summary>
    public bool IsEmpty => _dictionary.IsEmpty;
}
