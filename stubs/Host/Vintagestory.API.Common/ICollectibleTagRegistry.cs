// Stand-in for the host game's API.
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    /// <summary>Turns tag names into tag sets.</summary>
    public interface ICollectibleTagRegistry
    {
        /// <summary>Sets tagSet to the named tags; false (tagSet unchanged) when a name is empty.</summary>
        bool TryCreateTagSet(ref TagSet tagSet, string[] tags);
        /// <summary>The named tags that are valid; empty names are logged.</summary>
        bool TryCreateTagSetAndLogIssues(out TagSet tagSet, string[] tags);
    }
}
