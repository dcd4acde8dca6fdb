// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.Common
{
    /// <summary>Every non-empty tag name is valid.</summary>
    public class CollectibleTagRegistry : ICollectibleTagRegistry
    {
        readonly ILogger logger;
        public CollectibleTagRegistry(ILogger logger) { this.logger = logger; }

        public bool TryCreateTagSet(ref TagSet tagSet, string[] tags)
        {
            if (tags == null || tags.Any(string.IsNullOrWhiteSpace)) return false;
            tagSet = new TagSet(tags);
            return true;
        }

        public bool TryCreateTagSetAndLogIssues(out TagSet tagSet, string[] tags)
        {
            var bad = tags?.Where(string.IsNullOrWhiteSpace).Count() ?? 0;
            if (bad > 0) logger?.Warning("{0} empty tag name(s) ignored", bad);
            tagSet = new TagSet(tags?.Where(t => !string.IsNullOrWhiteSpace(t)).ToArray());
            return bad == 0;
        }
    }
}
