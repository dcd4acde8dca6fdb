// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A bloomery: whether it burns ("burning" in its tree).</summary>
    public class BlockEntityBloomery : BlockEntity
    {
        public bool IsBurning;

        /// <summary>Lights the bloomery.</summary>
        public void TryIgnite()
        {
            IsBurning = true;
            MarkDirty(true);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("burning", IsBurning ? 1 : 0);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            IsBurning = tree.GetInt("burning") > 0;
        }
    }
}
