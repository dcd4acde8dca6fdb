/*
 * Checks whether a smelted container holds molten lead, and declares the formed/dismantled
 * callbacks and state that a multiblock core exposes.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.GameContent;
using HarmonyLib;


namespace IndustrialStory.Patches
{
    internal static class MoltenLeadLitharge
    {
        public const float OxidationTemp = 950f;

        /// <summary>
        /// A null world, or contents without a collectible, gives false rather than an exception.
        /// </summary>
        public static bool IsMoltenLead(IWorldAccessor world, BlockSmeltedContainer smelted, ItemStack containerStack)
        {
            if (world == null) return false;
            var kv = smelted.GetContents(world, containerStack);
            var contents = kv.Key;
            if (contents?.Collectible == null) return false;

            // When a "metal" variant exists, it alone decides the result, so "tin" returns false
            // even if the code path mentions lead.
            if (contents.Collectible.Variant != null &&
                contents.Collectible.Variant.TryGetValue("metal", out var metalCode))
                return metalCode == "lead";

            // Used only without a metal variant; a substring match, so any path containing "lead"
            // counts.
            return contents.Collectible.Code?.Path?.Contains("lead") == true;
        }
    }
}

namespace IndustrialStory
{
    public interface IMultiblockCore
    {
        void OnMultiblockFormed();
        void OnMultiblockDismantled();
        bool IsFormed { get; }
    }
}
