/*
 * Hooks knitting-needle use by reflection and awards Tailoring XP when a knit finishes. It also
 * has a chance to refund one twine from the left hand. Apply must run at mod init to attach the
 * postfix. The postfix compares seconds held against a knit time read from the Knitting config,
 * falling back to 4 seconds. A separate DamageItem prefix lowers needle durability loss through
 * Needlewise.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using XLib.XLeveling;

namespace XSkillsTailoring;

/// <summary>
/// Patches Knitting's ItemKnittingNeedles.OnHeldInteractStop via Harmony at mod init.
/// Awards 0.4 Tailoring XP per completed loop (sitting or standing).
/// </summary>
public static class KnittingPatch
{
    public static void Apply(Harmony harmony, ICoreAPI api)
    {
        // The type is resolved by its assembly-qualified name, so it yields null and the patch is
        // skipped when that assembly is not loaded.
        var needlesType = Type.GetType("Knitting.Items.ItemKnittingNeedles, Knitting");
        if (needlesType is null)
        {
            api.Logger.Warning("[XSkillsTailoring] KnittingPatch: could not find ItemKnittingNeedles — knitting XP will not fire.");
            return;
        }

        var target = needlesType.GetMethod("OnHeldInteractStop",
            BindingFlags.Public | BindingFlags.Instance);

        if (target is null)
        {
            api.Logger.Warning("[XSkillsTailoring] KnittingPatch: could not find OnHeldInteractStop on ItemKnittingNeedles.");
            return;
        }

        // The postfix is private, so it is looked up with NonPublic; the null-forgiving operator
        // relies on the method existing in this class.
        var postfix = typeof(KnittingPatch).GetMethod(nameof(OnHeldInteractStopPostfix),
            BindingFlags.Static | BindingFlags.NonPublic)!;

        harmony.Patch(target, postfix: new HarmonyMethod(postfix));
        api.Logger.Notification("[XSkillsTailoring] Patched ItemKnittingNeedles.OnHeldInteractStop.");
    }

    private static void OnHeldInteractStopPostfix(float secondsUsed, ItemSlot needlesSlot, EntityAgent byEntity)
    {
        if (byEntity?.Api?.Side != EnumAppSide.Server) return;

        // Reflection to detect knit completion — required because Knitting is an optional soft-dependency.
        float knitTime = GetKnitTime(byEntity as EntityPlayer);
        // A release before the knit time counts as incomplete; with a standing knit time of 4,
        // stopping at 3.5 seconds awards nothing.
        if (secondsUsed < knitTime) return;

        var player = (byEntity as EntityPlayer)?.Player;
        if (player is null) return;

        var playerSkill = TailoringXp.GetSkill(player);
        if (playerSkill is null) return;

        // The amount is a fixed 0.4 per completed loop, and it is awarded before the Tailoring
        // check below, so XP does not depend on that check.
        float xp = 0.4f;
        playerSkill.AddExperience(xp, true);
        byEntity.Api.Logger.Debug("[XSkillsTailoring] Knitting XP awarded: {0} to {1}", xp, player.PlayerName);

        var tailoring = XSkillsTailoringModSystem.Tailoring;
        if (tailoring == null) return;

        // The left-hand slot is read as the twine source; only a twine item there can be
        // refunded.
        var twineStack = byEntity.LeftHandItemSlot;
        // Any item whose path contains "twine" qualifies. The refund is a one-item clone, and the
        // left-hand stack is not reduced here.
        if (twineStack is not null && !twineStack.Empty
            && twineStack.Itemstack.Collectible?.Code?.Path?.Contains("twine") == true)
        {
            var swiftFingers = playerSkill[tailoring.SwiftFingersId];
            if (swiftFingers is not null && swiftFingers.Tier > 0)
            {
                double roll = byEntity.World.Rand.NextDouble();
                double chance = swiftFingers.SkillDependentFValue(0);
                if (roll < chance)
                {
                    var refund = twineStack.Itemstack.Clone();
                    refund.StackSize = 1;
                    // When the inventory is full, the refund drops at the player's position.
                    if (!player.InventoryManager.TryGiveItemstack(refund, false))
                        byEntity.World.SpawnItemEntity(refund, player.Entity.Pos.XYZ);
                    byEntity.Api.Logger.Debug(
                        "[XSkillsTailoring] SwiftFingers triggered on knitting (roll {0:F3} < chance {1:F3})",
                        roll, chance);
                }
                else
                {
                    byEntity.Api.Logger.Debug(
                        "[XSkillsTailoring] SwiftFingers missed on knitting (roll {0:F3} >= chance {1:F3})",
                        roll, chance);
                }
            }
        }
    }

    /// <summary>
    /// Each lookup step falls back to 4.0 when a type, field or value is missing. The catch turns
    /// any reflection or cast failure into the same default.
    /// </summary>
    private static float GetKnitTime(EntityPlayer player)
    {
        try
        {
            var knittingType = Type.GetType("Knitting.KnittingModSystem, Knitting");
            if (knittingType is null) return 4.0f;

            var configField = knittingType.GetField("config", BindingFlags.Static | BindingFlags.Public);
            if (configField is null) return 4.0f;

            var config = configField.GetValue(null);
            if (config is null) return 4.0f;

            bool sitting = player?.Controls?.FloorSitting == true;
            // Floor-sitting players use the sitting knit time, and everyone else uses the standing
            // one.
            string prop = sitting ? "sittingKnitTime" : "standingKnitTime";

            var propField = config.GetType().GetField(prop, BindingFlags.Public | BindingFlags.Instance);
            return propField != null ? (float)propField.GetValue(config)! : 4.0f;
        }
        catch
        {
            return 4.0f;
        }
    }
}

/// <summary>
/// Needlewise ability: reduces durability loss on knitting needles.
/// Gates on Collectible.GetType().Name so Knitting stays an optional dependency.
/// </summary>
[HarmonyPatch(typeof(CollectibleObject), nameof(CollectibleObject.DamageItem))]
public static class KnittingNeedleDurabilityPatch
{
    [HarmonyPrefix]
    public static void Prefix(IWorldAccessor world, Entity byEntity, ItemSlot itemSlot, ref int amount)
    {
        if (byEntity?.Api?.Side != EnumAppSide.Server) return;

        // Check if this is a knitting needle by class name, without referencing Knitting's DLL.
        if (itemSlot?.Itemstack?.Collectible?.GetType().Name != "ItemKnittingNeedles") return;

        var tailoring = XSkillsTailoringModSystem.Tailoring;
        // A negative Needlewise id disables the reduction entirely.
        if (tailoring == null || tailoring.NeedlewiseId < 0) return;

        var player = (byEntity as EntityPlayer)?.Player;
        if (player is null) return;

        var playerSkill = TailoringXp.GetSkill(player);
        if (playerSkill is null) return;

        var ability = playerSkill[tailoring.NeedlewiseId];
        if (ability is null || ability.Tier <= 0) return;

        float reduction = ability.FValue(0, 0f);
        int before = amount;
        // The formula matches GridToolDurabilityPatch: for example, 5 damage with reduction 0.3
        // gives (int)3.5 = 3, and the result never drops below 1.
        int after = Math.Max(1, (int)(amount * (1f - reduction)));
        byEntity.Api.Logger.Debug(
            "[XSkillsTailoring] Needlewise (knitting): durability {0} -> {1} for {2}",
            before, after, player.PlayerName);
        amount = after;
    }
}
