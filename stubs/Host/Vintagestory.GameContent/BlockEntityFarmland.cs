// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A farmland block's soil: its nutrients (see BlockEntitySoilNutrition) and its moisture (0..1), "moistureLevel" in its tree.</summary>
    public class BlockEntityFarmland : BlockEntitySoilNutrition
    {
        public float MoistureLevel;

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("moistureLevel", MoistureLevel);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            MoistureLevel = tree.GetFloat("moistureLevel", MoistureLevel);
        }
    }
}
