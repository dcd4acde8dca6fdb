// Stand-in for the host game's API.
using System;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// Farmland soil; its info tells of the greenhouse bonus when it lies in one. It keeps the N, P and K nutrients
    /// (indexed by EnumSoilNutrient) and the fertility it started with, stored as "n", "p", "k" in its tree.
    /// </summary>
    public class BlockEntitySoilNutrition : BlockEntity
    {
        public bool Greenhouse;
        public float[] Nutrients = new float[3];
        public float[] OriginalFertility = new float[3];

        /// <summary>Takes amount of one nutrient from the soil, not below zero.</summary>
        public void ConsumeNutrients(EnumSoilNutrient nutrient, float amount)
        {
            Nutrients[(int)nutrient] = Math.Max(0, Nutrients[(int)nutrient] - amount);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            if (Greenhouse) dsc.AppendLine(Lang.Get("greenhousetempbonus"));
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("n", Nutrients[0]);
            tree.SetFloat("p", Nutrients[1]);
            tree.SetFloat("k", Nutrients[2]);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            Nutrients[0] = tree.GetFloat("n", Nutrients[0]);
            Nutrients[1] = tree.GetFloat("p", Nutrients[1]);
            Nutrients[2] = tree.GetFloat("k", Nutrients[2]);
        }
    }
}
