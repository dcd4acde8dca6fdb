using HarmonyLib;
using System;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.ServerMods;

namespace Watersheds.Patches
{
    /// <summary>
    /// Harmony patch to modify sediment layer selection for watershed beds
    /// </summary>
    [HarmonyPatch(typeof(LakeBedLayerProperties), "GetSuitable")]
    public class LakeBedLayerPropertiesGetSuitablePatch
    {
        /// <summary>
        /// Replaces the original selection whenever BlockCodeByMin holds entries; the first entry
        /// that passes Suitable decides the block, and zero is returned when none passes.
        /// </summary>
        public static bool Prefix(LakeBedLayerProperties __instance, float temp, float rainRel, float yRel, LCGRandom rand, int rockBlockId, ref int __result)
        {
            // Get the BlockCodeByMin field
            var blockCodeByMinField = typeof(LakeBedLayerProperties).GetField("BlockCodeByMin", BindingFlags.Public | BindingFlags.Instance);
            if (blockCodeByMinField == null)
            {
                return true; // Let original method run
            }

            // Get the array of BlockLayerSelection objects
            var selectionsList = blockCodeByMinField.GetValue(__instance) as dynamic[];
            if (selectionsList == null || selectionsList.Length == 0)
            {
                return true; // Let original method run
            }

            // Apply vertical adjustment to the first selection before selection
            float verticalAmount = 0.5f;
            int patchThickness = 20;
            
            double curveExponent = 7;
        
            // Apply the vertical adjustment
            selectionsList[0].MaxY = verticalAmount;
            // The change is written into the shared first entry, so it remains in place for later
            // calls on the same instance, and each call overwrites it again.
            var field = ((Type)selectionsList[0].GetType()).GetField("transSize", BindingFlags.NonPublic | BindingFlags.Instance);
            // The transition size grows with yRel along a steep curve: with yRel 0.25, normalized
            // is 0.5, 0.5^7 is about 0.0078, times 20 truncates to 0; yRel 0.5 or higher gives the
            // full 20.
            float normalized = Math.Min(yRel / verticalAmount, 1f);
            float curved = (float)Math.Pow(normalized, curveExponent);
            int transSize = (int)(curved * patchThickness);
            // If the entry has no private transSize field, only MaxY is changed.
            field?.SetValue(selectionsList[0], transSize);

            // Loop through selections and call Suitable on each
            for (int i = 0; i < selectionsList.Length; i++)
            {
                if (selectionsList[i].Suitable(temp, rainRel, yRel, rand))
                {
                    __result = selectionsList[i].GetBlockForMotherRock(rockBlockId);
                    return false; // Skip original method
                }
            }

            // Zero is returned when no entry is suitable, and the original method is skipped in
            // that case too.
            __result = 0;
            return false; // Skip original method
        }
    }
}
