/*
 * Harmony patches on base game classes. A reverse patch exposes the textured-clothing behavior's
 * OnTesselation as a callable method. A transpiler makes its skin reload skip slots that the
 * vanity system does not render. Prefixes force the player's own gear to render while the
 * character creation dialog is open.
 */
namespace Vanity.Patch.VintageStory;

using global::System.Collections.Generic;
using global::System.Reflection.Emit;
using global::System.Runtime.CompilerServices;
using HarmonyLib;
using Vanity.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using CodeInstructionExtensions = Vanity.Util.CodeInstructionExtensions;

[HarmonyPatch(typeof(EntityBehaviorTexturedClothing))]
static class EntityBehaviorTexturedClothingPatch
{
    /// <summary>
    /// The reverse patch swaps this body for the IL of the original OnTesselation when patching
    /// runs, so callers run that implementation on the given instance. NoInlining stops the JIT
    /// from inlining the body before the swap.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [HarmonyPatch(nameof(OnTesselation))]
    [HarmonyReversePatch(HarmonyReversePatchType.Original)]
    public static void OnTesselation(EntityBehaviorTexturedClothing instance, ref Shape? entityShape, string? shapePathForLogging, ref bool shapeIsCloned, ref string[]? willDeleteElements)
    {
        ((EntityBehavior)instance).OnTesselation(ref entityShape!, shapePathForLogging, ref shapeIsCloned, ref willDeleteElements);
    }

    /// <summary>
    /// Treats a slot the vanity system will not render like an empty one: after the null check on
    /// the item stack, the reload also branches out of the if block when ShouldRenderSlot returns
    /// false.
    /// </summary>
    [HarmonyTranspiler]
    [HarmonyPatch(nameof(reloadSkin))]
    static IEnumerable<CodeInstruction> reloadSkin(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        // The inserted sequence pushes the entity and the inventory slot, consumes both in the
        // call, and pops the bool with the branch, so the stack is the same before and after it.
        var matcher = new CodeMatcher(instructions, generator);

        // slotIndex++;
        matcher.MatchStartForward(
            // Ldelem
            new CodeMatch(OpCodes.Ldelem_I4),
            // Stloc
            new CodeMatch(ci => ci.IsStloc())
        );

        // Figure out actual local index for `slotIndex++`
        var slotIndexLocal = matcher.InstructionAt(1).LocalIndex();

        // Advance to after `slotIndex++` so that it's recognized as defined.
        matcher.Advance(2);

        // The search starts only after the index store, so the guarded check is the first
        // ItemStack local tested against null from that point on.
        matcher.MatchStartForward(
            // Ldloc itemstack
            new CodeMatch(ci => ci.IsLdloc<ItemStack>()),
            // Brfalse
            new CodeMatch(ci => ci.opcode == OpCodes.Brfalse || ci.opcode == OpCodes.Brfalse_S)
        );

        // Extract and copy the label used for failing the if check.
        var outOfIfBlockLabel = (Label)matcher.InstructionAt(1).operand;

        // Set position after `if`.
        matcher.Advance(2);

        // Insert additional render check
        // EntityBehaviorContainerPatch.ShouldRenderSlot(entity, container.Inventory[slotIndex]))
        matcher.Insert(
            CodeInstructionExtensions.LoadThis(),
            CodeInstructionExtensions.LoadField<EntityBehavior>("entity"),

            CodeInstructionExtensions.LoadThis(),
            CodeInstructionExtensions.CallPropertyGetter<EntityBehaviorContainer>("Inventory"),
            CodeInstruction.LoadLocal(slotIndexLocal),
            CodeInstructionExtensions.CallPropertyGetter<InventoryBase>("Item"),

            CodeInstruction.Call(() => EntityBehaviorContainerPatch.ShouldRenderSlot(default!, default!)),

            new CodeInstruction(OpCodes.Brfalse, outOfIfBlockLabel)
        );

        return matcher.InstructionEnumeration();
    }
}

/// <summary>
/// Prefixes run before the dialog's own open and close handlers, so own gear is forced visible for
/// as long as the character creation dialog is open and hidden slots do not vanish while the
/// character is edited.
/// </summary>
[HarmonyPatch(typeof(GuiDialogCreateCharacter))]
static class GuiDialogCreateCharacterPatch
{
    [HarmonyPrefix]
    [HarmonyPatch("OnGuiOpened")]
    private static void OnGuiOpened() => VanitySystem.Client.ForceRenderOwnGear = true;

    [HarmonyPrefix]
    [HarmonyPatch("OnGuiClosed")]
    private static void OnGuiClosed() => VanitySystem.Client.ForceRenderOwnGear = false;
}
