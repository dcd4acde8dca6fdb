// Stand-in for the host game's API.
using System;
using System.Linq;

namespace Vintagestory.API.Datastructures
{
    /// <summary>A set of collectible tag names.</summary>
    public struct TagSet
    {
        private readonly string[] tags;
        public static readonly TagSet Empty = default;

        public TagSet(params string[] tags) { this.tags = tags?.Where(t => !string.IsNullOrEmpty(t)).Distinct().ToArray(); }

        public bool IsEmpty => tags == null || tags.Length == 0;

        public bool Overlaps(in TagSet other)
        {
            if (IsEmpty || other.IsEmpty) return false;
            foreach (var t in tags) if (Array.IndexOf(other.tags, t) >= 0) return true;
            return false;
        }

        /// <summary>Whether every tag of this set is in other.</summary>
        public bool IsFullyContainedIn(in TagSet other)
        {
            if (IsEmpty) return true;
            if (other.IsEmpty) return false;
            var o = other.tags;
            return tags.All(t => Array.IndexOf(o, t) >= 0);
        }
    }
}
