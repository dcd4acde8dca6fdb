// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A part of a fruit tree: its tree type and the state of its foliage ("treeType", "foliageState", "harvested" in its tree).</summary>
    public class BlockEntityFruitTreePart : BlockEntity
    {
        public string TreeType;
        public EnumFoliageState FoliageState;
        public bool Harvested;

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            if (TreeType != null) tree.SetString("treeType", TreeType);
            tree.SetInt("foliageState", (int)FoliageState);
            tree.SetBool("harvested", Harvested);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            TreeType = tree.GetString("treeType", TreeType);
            FoliageState = (EnumFoliageState)tree.GetInt("foliageState", (int)FoliageState);
            Harvested = tree.GetBool("harvested");
        }
    }
}
