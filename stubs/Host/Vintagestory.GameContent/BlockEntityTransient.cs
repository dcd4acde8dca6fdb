// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The block's "transientProps": after InGameHours it turns into ConvertTo.</summary>
    public class TransientProperties
    {
        public string ConvertFrom;
        public string ConvertTo;
        public float InGameHours = 24;
    }

    /// <summary>A block entity whose block turns into another one (its subclasses decide when).</summary>
    public class BlockEntityTransient : BlockEntity
    {
        /// <summary>How often (ms) the transition is checked.</summary>
        protected int CheckIntervalMs = 2000;
        /// <summary>Replaces the block with the block of code toCode (in the block's domain unless it names one).</summary>
        public virtual void tryTransition(string toCode)
        {
            var block = Api?.World.GetBlock(AssetLocation.Create(toCode, Block?.Code?.Domain ?? "game"));
            if (block == null) return;
            Api.World.BlockAccessor.SetBlock(block.BlockId, Pos);
        }
    }
}
