/*
 * Changes how beehives apply the greenhouse bonus and edits their info text to match. The
 * transpiler rewrites TestHarvestable so the temperature local gets a fixed 20 instead of itself
 * plus 5. The postfix on GetBlockInfo replaces the localized bonus line with a copy whose "5"
 * characters read "X".
 */
using System;
using System.Collections.Generic;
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
class BeeHive
{
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(BlockEntityBeehive), "TestHarvestable")]
    internal static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var matcher = new CodeMatcher(instructions);
        matcher.MatchStartForward(
        CodeMatch.LoadsLocal(),
        CodeMatch.LoadsConstant(5d),
        new CodeMatch(OpCodes.Add),
        CodeMatch.StoresLocal()
        );

        // Only the first matching run is rewritten; if none is found the exception aborts this
        // transpiler.
        if (matcher.IsInvalid)
        {
            throw new Exception("BeeHive transpiler could not find a match, either base game code has changed or another mod has changed this logic");
        }

        // Ldloc -> Temperature
        // Ldc.R8 -> 5 (base game greenhouse temperature bonus)
        // Add
        // Stloc -> Temperature

        matcher.RemoveInstruction();  //remove ldloc instruction
        matcher.Instruction.operand = 20d;  //change to 20

        // With ldloc gone the cursor already rests on the constant, so one step reaches add.
        // Afterwards only ldc 20 and stloc remain, so a temperature of 12 becomes 20 instead of
        // 17.
        matcher.Advance(1);  //add
        matcher.RemoveInstruction();  //remove add instruction

        return matcher.InstructionEnumeration();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(BlockEntityBeehive), "GetBlockInfo")]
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
