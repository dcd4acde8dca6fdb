/*
 * Awards 0.1 Tailoring XP each time a fly-shuttle loom's block entity runs WeaveInput on the
 * server, with a FibercraftMaster chance to give the rider one extra item like the loom's output.
 * Apply gets the block-entity type from its caller and patches its non-public WeaveInput, doing
 * nothing, without a log, if that method is absent. The loom's class is not referenced at compile
 * time, so the postfix reads its MountedBy field and OutputSlot property through reflection.
 */
using HarmonyLib;
using System;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using XLib.XLeveling;

namespace XSkillsTailoring;

/// <summary>
/// Patches the fly-shuttle loom block entity's WeaveInput to fire Tailoring XP
/// when a player completes a weave operation with a fly-shuttle loom.
/// </summary>
public static class FlyShuttleLoomPatch
{
    public static void Apply(Harmony harmony, Type blockEntityType)
    {
        // Postfix on WeaveInput: fires after each completed thread weave.
        // MountedBy is the entity currently using the loom.
        var method = blockEntityType.GetMethod("WeaveInput",
            BindingFlags.NonPublic | BindingFlags.Instance);
        if (method == null) return;

        var postfix = typeof(FlyShuttleLoomPatch).GetMethod(
            nameof(WeaveInputPostfix), BindingFlags.Static | BindingFlags.NonPublic);
        harmony.Patch(method, postfix: new HarmonyMethod(postfix));
    }

    private static void WeaveInputPostfix(object __instance)
    {
        var beType    = __instance.GetType();
        // MountedBy must be a public instance field holding an EntityAgent; otherwise this yields
        // null and the side check returns.
        var mountedBy = beType.GetField("MountedBy", BindingFlags.Public | BindingFlags.Instance)
                             ?.GetValue(__instance) as EntityAgent;
        if (mountedBy?.Api?.Side != EnumAppSide.Server) return;

        var player = (mountedBy as EntityPlayer)?.Player;
        if (player == null) return;

        var skill = TailoringXp.GetSkill(player);
        if (skill == null) return;

        skill.AddExperience(0.1f);
        mountedBy.Api.Logger.Debug("[XSkillsTailoring] Fly-shuttle loom XP: +{0} to {1}",
            0.1f, player.PlayerName);

        var tailoring = XSkillsTailoringModSystem.Tailoring;
        // A negative id means the ability is not registered; the XP above stays granted.
        if (tailoring == null || tailoring.FibercraftMasterId < 0) return;

        var fibercraftMaster = skill[tailoring.FibercraftMasterId];
        if (fibercraftMaster == null || fibercraftMaster.Tier <= 0) return;

        // Skill-dependent chance to also give the player one of the produced cloth.
        var roll        = mountedBy.World.Rand.NextDouble();
        var bonusChance = fibercraftMaster.SkillDependentFValue(0);
        if (roll < bonusChance)
        {
            var outputSlotProp = beType.GetProperty("OutputSlot",
                BindingFlags.Public | BindingFlags.Instance);
            // If the property is missing, a successful roll gives nothing.
            if (outputSlotProp == null) return;

            var outputSlot = outputSlotProp.GetValue(__instance) as ItemSlot;
            if (outputSlot?.Itemstack == null) return;

            // Cloning leaves the output slot's stack untouched; setting the size to 1 gives one
            // item, so a slot holding 3 cloth still yields 1.
            var rollStack = outputSlot.Itemstack.Clone();
            rollStack.StackSize = 1;
            // With no room in the inventory, the item drops at the player's position.
            if (!player.InventoryManager.TryGiveItemstack(rollStack))
                mountedBy.World.SpawnItemEntity(rollStack, player.Entity.Pos.XYZ);

            mountedBy.Api.Logger.Debug(
                "[XSkillsTailoring] FibercraftMaster (loom) triggered (roll {0:F3} < chance {1:F3}) for {2}",
                roll, bonusChance, player.PlayerName);
        }
        else
        {
            mountedBy.Api.Logger.Debug(
                "[XSkillsTailoring] FibercraftMaster (loom) missed (roll {0:F3} >= chance {1:F3}) for {2}",
                roll, bonusChance, player.PlayerName);
        }
    }
}
