/*
 * Rewrites the IL of BlockBeehive.OnBlockBroken so the entity spawn call is guarded by a smoke
 * check. The transpiler finds the first sequence of ldarg.1, an ldloc variant and callvirt
 * SpawnEntity. It inserts a call to SmokerUtil.IsSmokeActiveFor in front of that sequence and
 * branches past the spawn when the call returns true.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping
{
    // Hives normally spawn beemobs on break. While smoke is active for the hive
    // (checked via SmokerUtil), that spawn is skipped.
    [HarmonyPatch(typeof(BlockBeehive), "OnBlockBroken")]
    public static class Patch_BlockBeehive_OnBlockBroken_SmokerSuppress_Transpiler
    {
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions,
            ILGenerator il)
        {
            var list = new List<CodeInstruction>(instructions);
            // Stops two short of the end so the three-instruction window stays in range. Only the
            // first match is rewritten, and with no match the IL is returned unchanged.
            for (int i = 0; i < list.Count - 2; i++)
            {
                bool isArg1 = list[i].opcode == OpCodes.Ldarg_1;
                bool isLdLoc = list[i + 1].opcode.Name.StartsWith("ldloc");
                bool isSpawnEntity = list[i + 2].opcode == OpCodes.Callvirt
                                     && list[i + 2].operand is MethodInfo m
                                     && m.Name == "SpawnEntity";
                if (isArg1 && isLdLoc && isSpawnEntity)
                {
                    var skip = il.DefineLabel();
                    // The label marks the instruction right after the SpawnEntity call, so the
                    // branch skips the loaded argument, the loaded local and the call itself.
                    list[i + 3].labels.Add(skip);

                    var newInstructions = new List<CodeInstruction>
                    {
                        new CodeInstruction(OpCodes.Ldarg_1),
                        new CodeInstruction(OpCodes.Ldarg_2),
                        new CodeInstruction(OpCodes.Ldarg_3),
                        new CodeInstruction(OpCodes.Ldc_I4_2),
                        new CodeInstruction(OpCodes.Call, AccessTools.Method(
                            typeof(SmokerUtil), nameof(SmokerUtil.IsSmokeActiveFor))),
                        new CodeInstruction(OpCodes.Brtrue, skip),
                    };
                    list.InsertRange(i, newInstructions);
                    break;
                }
            }

            return list;
        }
    }
}
