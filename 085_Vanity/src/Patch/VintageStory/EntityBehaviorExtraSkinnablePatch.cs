/*
 * Rewrites the IL of the skinnable behaviour's tessellation so that a gear slot that passes its
 * emptiness check is also tested against the vanity visibility rule. It finds the first point
 * where an ItemSlot local is loaded, its Empty getter is called and the result is branched on when
 * true. After that branch it inserts a call that jumps to the same target when the slot should not
 * be drawn. A hidden slot is thereby handled exactly as if it were empty.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using Vanity.Data;
using Vanity.Util;
using CodeInstructionExtensions = Vanity.Util.CodeInstructionExtensions;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace Vanity.Patch.VintageStory {

    [HarmonyPatch(typeof(EntityBehaviorExtraSkinnable))]
    internal static class EntityBehaviorExtraSkinnablePatch {

        [HarmonyTranspiler]
        [HarmonyPatch(nameof(EntityBehaviorExtraSkinnable.OnTesselation))]
        private static IEnumerable<CodeInstruction> OnTesselation (IEnumerable<CodeInstruction> instructions, ILGenerator generator) {
            return InjectShouldRenderGear(instructions, generator);
        }

        public static IEnumerable<CodeInstruction> InjectShouldRenderGear (IEnumerable<CodeInstruction> instructions, ILGenerator generator) {
            // The pattern is a load of an ItemSlot local, a callvirt of its Empty getter, then a
            // brtrue in either form. The matcher stops on the load instruction.
            CodeMatcher matcher = new CodeMatcher(instructions, generator)
                .MatchStartForward(
                    new CodeMatch(ci => ci.IsLdloc<ItemSlot>()),
                    new CodeMatch(CodeInstructionExtensions.CallPropertyGetter<ItemSlot>(nameof(ItemSlot.Empty))),
                    new CodeMatch(ci => ci.opcode == OpCodes.Brtrue || ci.opcode == OpCodes.Brtrue_S));
            // Copies the matched load instruction, without its labels, so the same slot local can be
            // pushed again as the check's argument.
            CodeInstruction previous = matcher.Instruction.Clone();
            // Offset 2 is the brtrue, and its operand is the label taken for empty slots.
            Label emptyBranch = (Label)matcher.InstructionAt(2).operand;
            // Advance(3) moves past the branch. The inserted code pushes this.entity and the slot,
            // calls ShouldRenderSlot and, on false, jumps to the empty-slot label. It consumes
            // every value it pushes, so the stack is unchanged afterwards.
            return matcher
                .Advance(3)
                .Insert(CodeInstructionExtensions.LoadThis(),
                        CodeInstructionExtensions.LoadField<EntityBehavior>(nameof(EntityBehavior.entity)),
                        previous,
                        CodeInstruction.Call(() => EntityBehaviorContainerPatch.ShouldRenderSlot(default!, default!)),
                        new CodeInstruction(OpCodes.Brfalse, emptyBranch))
                .InstructionEnumeration();
        }
    }
}
