/*
 * Awards Tailoring XP and a skill-based bonus output when a drop spindle spin ends on the server,
 * and reduces the durability drop spindles lose. Apply looks up ItemDropSpindle by name at runtime
 * and attaches a postfix to its OnHeldInteractStop, logging a warning and patching nothing if the
 * type or method is absent. The postfix gives 0.15 XP for a long enough spin with spinnable
 * material in the off hand. When enough spins have built up and FibercraftMaster is learned, it
 * then rolls for an extra stack of the spindle's output. SpindleDurabilityPatch is a separate
 * prefix on CollectibleObject.DamageItem that scales the damage by Spindlewise, never below 1.
 */
using HarmonyLib;
using System;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using XLib.XLeveling;

namespace XSkillsTailoring;

/// <summary>
/// Postfixes ItemDropSpindle.OnHeldInteractStop to award Tailoring XP when a player finishes
/// a spin with spinnable material in the off hand, with a FibercraftMaster chance of bonus output.
/// </summary>
public static class DropSpindlePatch
{
    // Spins shorter than this (less a small tolerance) award nothing.
    private const float SPIN_ANIMATION_TIME = 2.0f;

    public static void Apply(Harmony harmony, ICoreAPI api)
    {
        // Type.GetType with an assembly-qualified name returns null, without throwing, when that
        // assembly is not loaded, so a missing spinning mod only skips this patch.
        var t = Type.GetType("SpinningWheel.Items.ItemDropSpindle, SpinningWheel");
        if (t == null)
        {
            api.Logger.Warning("[XSkillsTailoring] DropSpindlePatch: could not find ItemDropSpindle.");
            return;
        }
        var method = t.GetMethod("OnHeldInteractStop", BindingFlags.Instance | BindingFlags.Public);
        if (method == null)
        {
            api.Logger.Warning("[XSkillsTailoring] DropSpindlePatch: could not find OnHeldInteractStop.");
            return;
        }
        var postfix = typeof(DropSpindlePatch).GetMethod(
            nameof(OnHeldInteractStopPostfix), BindingFlags.Static | BindingFlags.NonPublic);
        harmony.Patch(method, null, new HarmonyMethod(postfix));
        api.Logger.Notification("[XSkillsTailoring] Patched ItemDropSpindle.OnHeldInteractStop.");
    }

    private static void OnHeldInteractStopPostfix(object __instance, float secondsUsed, ItemSlot slot,
        EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity?.Api?.Side != EnumAppSide.Server) return;
        // The cutoff is 2.0 − 0.1 = 1.9 seconds: a 1.95 s hold passes, a 1.85 s hold returns with
        // no XP.
        if (secondsUsed < SPIN_ANIMATION_TIME - 0.1f) return;

        var player = (byEntity as EntityPlayer)?.Player;
        if (player == null) return;

        var leftSlot = byEntity.LeftHandItemSlot;
        if (leftSlot == null || leftSlot.Empty) return;
        // Comparing with true makes a null anywhere in the chain count as "no spinningProps".
        if (leftSlot.Itemstack?.ItemAttributes?.KeyExists("spinningProps") != true) return;

        var tailoringSkill = TailoringXp.GetSkill(player);
        if (tailoringSkill == null) return;

        tailoringSkill.AddExperience(0.15f);
        byEntity.Api.Logger.Debug("[XSkillsTailoring] Drop spindle XP: +{0} to {1}",
            0.15f, player.PlayerName);

        var tailoring = XSkillsTailoringModSystem.Tailoring;
        // A negative id means the ability is not registered; the XP above has already been granted
        // either way.
        if (tailoring == null || tailoring.FibercraftMasterId < 0) return;

        // The instance is typed object because the spindle's class is unknown at compile time; the
        // cast exposes its Attributes.
        if (__instance is not CollectibleObject collObj) return;

        // Without a spinsPerCompletion attribute, 2 spins are needed. The spins count is read
        // after the original method has run.
        var spinsNeeded = collObj.Attributes?["spinsPerCompletion"]?.AsInt(2) ??
                          2;
        var spins       = slot.Itemstack?.Attributes?.GetInt("spins", 0) ?? 0;
        if (spins < spinsNeeded) return;

        var outputType = slot.Itemstack?.Attributes?.GetString("outputType", null);
        if (string.IsNullOrEmpty(outputType)) return;

        // Itemstack is non-null here because outputType was read from it above.
        var outputQuantity = slot.Itemstack.Attributes.GetInt("outputQuantity", 1);

        var fibercraftMaster = tailoringSkill[tailoring.FibercraftMasterId];
        if (fibercraftMaster == null || fibercraftMaster.Tier <= 0) return;

        // NextDouble gives a value in [0, 1); with a bonus chance of 0.25, a roll of 0.10 grants
        // the bonus and 0.30 misses.
        var roll    = byEntity.World.Rand.NextDouble();
        var bonusChance = fibercraftMaster.SkillDependentFValue(0);
        if (roll < bonusChance)
        {
            var outputItem = byEntity.World.GetItem(new AssetLocation(outputType));
            if (outputItem != null)
            {
                var bonusStack = new ItemStack(outputItem, outputQuantity);
                // A full inventory drops the bonus at the player's position instead of losing it.
                if (!player.InventoryManager.TryGiveItemstack(bonusStack))
                    byEntity.World.SpawnItemEntity(bonusStack, player.Entity.Pos.XYZ);
                byEntity.Api.Logger.Debug(
                    "[XSkillsTailoring] FibercraftMaster (drop spindle) triggered (roll {0:F3} < chance {1:F3}) for {2}",
                    roll, bonusChance, player.PlayerName);
            }
        }
        else
        {
            byEntity.Api.Logger.Debug(
                "[XSkillsTailoring] FibercraftMaster (drop spindle) missed (roll {0:F3} >= chance {1:F3}) for {2}",
                roll, bonusChance, player.PlayerName);
        }
    }
}

/// <summary>
/// Spindlewise (Tailoring) — reduces the durability the drop spindle loses.
/// </summary>
[HarmonyPatch(typeof(CollectibleObject), "DamageItem")]
public static class SpindleDurabilityPatch
{
    [HarmonyPrefix]
    public static void Prefix(IWorldAccessor world, Entity byEntity, ItemSlot itemSlot, ref int amount)
    {
        // Only the server changes the amount; client calls keep the full damage.
        if (byEntity?.Api?.Side != EnumAppSide.Server) return;

        // Match by class name so no hard reference to the drop spindle's mod is needed
        if (itemSlot?.Itemstack?.Collectible?.GetType().Name != "ItemDropSpindle") return;

        var tailoring = XSkillsTailoringModSystem.Tailoring;
        if (tailoring == null) return;

        var player = (byEntity as EntityPlayer)?.Player;
        if (player == null) return;

        var skill = TailoringXp.GetSkill(player);
        if (skill == null) return;

        var spindlewise = skill[tailoring.SpindlewiseId];
        if (spindlewise == null || spindlewise.Tier <= 0) return;

        var multiplier = spindlewise.FValue(0, 0f);
        // Truncation then a floor of 1: amount 4 with multiplier 0.3 gives 2.8, stored as 2;
        // amount 1 with multiplier 0.5 gives 0, clamped to 1.
        var newAmount  = Math.Max(1, (int)(amount * (1f - multiplier)));
        byEntity.Api.Logger.Debug(
            "[XSkillsTailoring] Spindlewise (IF drop spindle): durability {0} -> {1} for {2}",
            amount, newAmount, player.PlayerName);
        amount = newAmount;
    }
}
