/*
 * Overrides the fruit tree root's greenhouse bonus result with 20 after the original method runs,
 * whatever that method computed.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace SteadyGreenHouses.ModPatches
{
    [HarmonyPatch]
    class FruitTree : ModSystem
    {
        [HarmonyPatch(typeof(FruitTreeRootBH), "applyGreenhouseTempBonus")]
        public class MyPostfixPatch
        {
            static void Postfix(ref float __result)
            {
                __result = 20f;
            }
        }
    }
}
