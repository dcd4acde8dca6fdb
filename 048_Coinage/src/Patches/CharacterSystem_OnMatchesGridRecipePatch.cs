/*
 * Harmony postfix that can only turn a matched grid recipe into a non-match. When the output is in
 * the coinage domain and the config requires permission, the match holds only if the player may
 * create coins. A missing mod system or config leaves the result unchanged.
 */
using Coinage.Extensions;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace Coinage.Patches
{
    [HarmonyPatch(typeof(CharacterSystem))]
    class CharacterSystem_OnMatchesGridRecipePatch
    {
        [HarmonyPatch("Event_MatchesGridRecipe")]
        [HarmonyPostfix]
        public static void OnMatchesGridRecipePatch(IPlayer player, GridRecipe recipe, ItemSlot[] ingredients, int gridWidth, ref bool __result)
        {
            if (__result == false)
                return;
            if (recipe.Output.Code.Domain.Equals("coinage"))
            {
                if (CoinageModSystem.StaticSelf?.Config?.RequireCreateCoinPermissionToCraftCoinageItems == true)
                {
                    __result = CoinageModSystem.StaticSelf.CanPlayerCreateCoin(player);
                }
            }
        }
    }
}
