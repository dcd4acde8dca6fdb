// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>How a stack bakes, read from its collectible's "bakingProperties" attribute.</summary>
    public class BakingProperties
    {
        public float? Temp;
        public float LevelFrom;
        public float LevelTo;
        public float StartScaleY = 1;
        public float EndScaleY = 1;
        public string ResultCode;
        public string InitialCode;
        public bool LargeItem;

        /// <summary>The stack's baking properties, or null when its collectible has none.</summary>
        public static BakingProperties ReadFrom(ItemStack stack)
        {
            var attr = stack?.Collectible?.Attributes?["bakingProperties"];
            if (attr == null || !attr.Exists) return null;
            return attr.AsObject<BakingProperties>();
        }
    }
}
