// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A planted sapling: the total hours at which it grows into a tree ("totalHoursTillGrowth" in its tree).</summary>
    public class BlockEntitySapling : BlockEntity
    {
        public double TotalHoursTillGrowth;

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetDouble("totalHoursTillGrowth", TotalHoursTillGrowth);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            TotalHoursTillGrowth = tree.GetDouble("totalHoursTillGrowth", TotalHoursTillGrowth);
        }
    }
}
