/*
 * Rewrites BlockEntityFastForwardGrowth.Update so the climate condition's Temperature field is set
 * to a fixed 20 where the game adds 5 to it. The match covers the whole read-modify-write on that
 * field. Everything except the object load, the constant and the store is removed.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

[HarmonyPatch]
class FastForward
{
    //DANGER ZONE!

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(BlockEntityFastForwardGrowth), "Update")]
    internal static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var matcher = new CodeMatcher(instructions);
        var temperatureField = AccessTools.Field(typeof(ClimateCondition), "Temperature");
        matcher.MatchStartForward(
            CodeMatch.LoadsLocal(),
            new CodeMatch(OpCodes.Dup),
            CodeMatch.LoadsField(temperatureField),
            CodeMatch.LoadsConstant(5d),
            new CodeMatch(OpCodes.Add),
            CodeMatch.StoresField(temperatureField));


        if (matcher.IsInvalid)
        {
            throw new Exception("FastForward transpiler could not find a match, either base game code has changed or another mod has changed this logic");
        }

        // Ldloc -> ClimateCondition
        // Dup
        // Ldfld -> Temperature
        // Ldc.R8 -> 5 (base game greenhouse temperature bonus)
        // Add
        // Stfld -> Temperature

        matcher.Advance(1);  //dup
        // Dup and ldfld only read the old Temperature for the sum. The stfld still needs the
        // ClimateCondition reference, so the leading ldloc stays.
        matcher.RemoveInstruction();  //remove dup instruction
        matcher.RemoveInstruction();  //remove ldfld instruction
        matcher.Instruction.operand = 20f;  //change ldc.r8 5 to 20
        matcher.Advance(1);  //add
        // What remains is ldloc, ldc, stfld, which amounts to Temperature = 20.
        matcher.RemoveInstruction();  //remove add instruction

        return matcher.InstructionEnumeration();
    }
}
