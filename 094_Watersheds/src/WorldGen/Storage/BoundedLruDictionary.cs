/*
 * Keeps a bounded key-value cache split into a power-of-two number of shards, each with its own
 * lock, dictionary and recency list. A key's hash picks its shard, and each operation locks only
 * that shard. Reads and writes move the entry to the front of the list. When a shard is over its
 * limit, Set drops entries from the back and reports them to the optional callback.
 */
using System.Collections.Generic;

namespace Watersheds.WorldGen.Storage;

/// <summary>
/// Sharded bounded LRU dictionary with least-recently-used eviction.
/// </summary>
/// <typeparam name="TKey">Dictionary key type</typeparam>
/// <typeparam name="TValue">Dictionary value type</typeparam>
internal sealed class BoundedLruDictionary<TKey, TValue> where TKey : System.IEquatable<TKey>
{
    private readonly Shard[] shards;
    private readonly int shardMask;
    /// <summary>
    /// Per-shard limit from integer division, at least 1: a total of 100 over 32 shards gives 3
    /// each, so the whole dictionary holds at most 96; a total of 10 gives 1 each, up to 32.
    /// </summary>
    private readonly int shardCapacity;
    /// <summary>
    /// Runs only for entries dropped by capacity in Set, while the shard lock is held; Remove and
    /// Clear never call it.
    /// </summary>
    private readonly System.Action<TKey, TValue> onCapacityEviction;

    public BoundedLruDictionary(int totalCapacity, int shardCount = 32, System.Action<TKey, TValue> onCapacityEviction = null)
    {
        if (totalCapacity <= 0)
        {
            throw new System.ArgumentOutOfRangeException(nameof(totalCapacity));
        }

        // x & (x - 1) clears the lowest set bit, so it is zero only for powers of two: 32 & 31 =
        // 0, but 24 & 23 = 16.
        if (shardCount <= 0 || (shardCount & (shardCount - 1)) != 0)
        {
            throw new System.ArgumentException("Shard count must be a positive power of two.", nameof(shardCount));
        }

        shards = new Shard[shardCount];
        shardMask = shardCount - 1;
        shardCapacity = System.Math.Max(1, totalCapacity / shardCount);
        this.onCapacityEviction = onCapacityEviction;

        int initialShardCapacity = System.Math.Max(4, shardCapacity / 4);

        for (int shardIndex = 0; shardIndex < shardCount; shardIndex++)
        {
            shards[shardIndex] = new Shard(initialShardCapacity);
        }
    }

    private Shard GetShard(TKey key)
    {
        // The mask also clears the sign bit, so a negative hash still picks a valid shard: with 32
        // shards, -1 & 31 = 31.
        return shards[key.GetHashCode() & shardMask];
    }

    /// <summary>
    /// Retrieves a value from the shard and updates its recency.
    /// </summary>
    public bool TryGetValue(TKey key, out TValue value)
    {
        Shard shard = GetShard(key);

        lock (shard.Gate)
        {
            if (shard.Map.TryGetValue(key, out LinkedListNode<KeyValuePair<TKey, TValue>> node))
            {
                shard.Recency.Remove(node);
                shard.Recency.AddFirst(node);
                value = node.Value.Value;
                return true;
            }
        }

        value = default;
        return false;
    }

    /// <summary>
    /// Adds or updates a key-value pair, triggering automatic shard eviction if capacity is exceeded.
    /// </summary>
    public void Set(TKey key, TValue value)
    {
        Shard shard = GetShard(key);

        lock (shard.Gate)
        {
            if (shard.Map.TryGetValue(key, out LinkedListNode<KeyValuePair<TKey, TValue>> existingNode))
            {
                // Overwriting an existing key keeps the count unchanged, so no eviction is needed.
                existingNode.Value = new KeyValuePair<TKey, TValue>(key, value);
                shard.Recency.Remove(existingNode);
                shard.Recency.AddFirst(existingNode);
                return;
            }

            LinkedListNode<KeyValuePair<TKey, TValue>> newNode = new(new KeyValuePair<TKey, TValue>(key, value));
            shard.Recency.AddFirst(newNode);
            shard.Map.Add(key, newNode);

            // The new node sits at the front, so the back holds the least recently used entry;
            // with a limit of 3, a fourth insert drops one tail entry.
            while (shard.Map.Count > shardCapacity)
            {
                LinkedListNode<KeyValuePair<TKey, TValue>> evicted = shard.Recency.Last;
                shard.Recency.RemoveLast();
                shard.Map.Remove(evicted.Value.Key);

                onCapacityEviction?.Invoke(evicted.Value.Key, evicted.Value.Value);
            }
        }
    }

    /// <summary>
    /// Removes a key from the shard manually.
    /// </summary>
    public bool Remove(TKey key)
    {
        Shard shard = GetShard(key);

        lock (shard.Gate)
        {
            if (!shard.Map.TryGetValue(key, out LinkedListNode<KeyValuePair<TKey, TValue>> node))
            {
                return false;
            }

            shard.Recency.Remove(node);
            return shard.Map.Remove(key);
        }
    }

    public bool ContainsKey(TKey key)
    {
        Shard shard = GetShard(key);

        lock (shard.Gate)
        {
            return shard.Map.ContainsKey(key);
        }
    }

    public void Clear()
    {
        // Shards are locked one at a time, so other threads may refill already-cleared shards
        // before the loop ends.
        for (int shardIndex = 0; shardIndex < shards.Length; shardIndex++)
        {
            Shard shard = shards[shardIndex];
            lock (shard.Gate)
            {
                shard.Map.Clear();
                shard.Recency.Clear();
            }
        }
    }

    /// <summary>
    /// Map finds a key's node in constant time. Recency orders nodes from newest at the front to
    /// oldest at the back. Gate is the lock taken before either is touched.
    /// </summary>
    private sealed class Shard
    {
        public readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> Map;
        public readonly LinkedList<KeyValuePair<TKey, TValue>> Recency;
        public readonly object Gate;

        public Shard(int capacity)
        {
            Map = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(capacity);
            Recency = new LinkedList<KeyValuePair<TKey, TValue>>();
            Gate = new object();
        }
    }
}
