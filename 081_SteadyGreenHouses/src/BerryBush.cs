/*
 * Applies the same fixed-temperature rule to berry bushes. The transpiler rewrites the first
 * "local plus 5, stored to a local" run in CheckGrow so that it stores 20. The postfix on
 * GetBlockInfo swaps the localized greenhouse bonus line for a copy whose "5" characters become
 * "X".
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
class BerryBush
{
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(BlockEntityBerryBush), "CheckGrow")]
    internal static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var matcher = new CodeMatcher(instructions);
        matcher.MatchStartForward(
        CodeMatch.LoadsLocal(),
        CodeMatch.LoadsConstant(5d),
        new CodeMatch(OpCodes.Add),
        CodeMatch.StoresLocal()
        );

        // Without this, a missing match would leave growth on the plus-5 rule with no sign of
        // failure.
        if (matcher.IsInvalid)
        {
            throw new Exception("BerryBush transpiler could not find a match, either base game code has changed or another mod has changed this logic");
        }

        // Ldloc -> Temperature
        // Ldc.R8 -> 5 (base game greenhouse temperature bonus)
        // Add
        // Stloc -> Temperature

        matcher.RemoveInstruction();  //remove ldloc instruction
        matcher.Instruction.operand = 20d;  //change to 20

        // The cursor moves from the constant to add. Dropping add leaves ldc 20 then stloc, so the
        // growth check sees 20 whatever the outside temperature is.
        matcher.Advance(1);  //add
        matcher.RemoveInstruction();

        return matcher.InstructionEnumeration();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(BlockEntityBerryBush), "GetBlockInfo")]
    private static void Postfix(StringBuilder sb)
    {
        string greenhouseBonus = Lang.Get("greenhousetempbonus");
        string greenhouseBonusX = greenhouseBonus.Replace("5", "X");

        if (sb.ToString().Contains(greenhouseBonus))
        {
            sb.Replace(greenhouseBonus, greenhouseBonusX);
        }
    }
}
