/*
 * Postfix on the soil nutrition block's GetBlockInfo. It replaces the localized greenhouse bonus
 * line with a copy whose "5" characters become "X", matching the fixed greenhouse temperature the
 * other patches apply.
 */
using System;
using System.Reflection.Emit;
using System.Text;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

[HarmonyPatch]
class SoilNut
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(BlockEntitySoilNutrition), "GetBlockInfo")]
    private static void Postfix(StringBuilder dsc)
    {
        string greenhouseBonus = Lang.Get("greenhousetempbonus");
        string greenhouseBonusX = greenhouseBonus.Replace("5", "X");

        if (dsc.ToString().Contains(greenhouseBonus))
        {
            dsc.Replace(greenhouseBonus, greenhouseBonusX);
        }
    }
}
