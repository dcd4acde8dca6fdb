/*
 * Adjusts how much satiety a player gets from food, based on their food preferences, by patching
 * EntityAgent.ReceiveSaturation and BlockMeal.Consume with Harmony. For plain food, the
 * ReceiveSaturation prefix works out which stack was eaten and scales the incoming saturation. It
 * also stores the accepted ingredient effects in its state so the postfix can satisfy cravings.
 * For meals, the Consume prefix normally replaces vanilla consumption and sends each ingredient's
 * share through ReceiveSaturation under a per-entity modifier-suppression scope, so the modifier
 * is not applied twice. When skill XP compatibility is active, vanilla Consume runs instead under
 * an acquired-taste suppression scope, and the postfix or finalizer rebuilds the results and
 * closes that scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace FoodPreferences.harmony;

/// <summary>
/// Harmony patches that intercept satiety gain and adjust it based on
/// the player's food preferences.
/// </summary>
[HarmonyLib.HarmonyPatch]
public static class FoodSatietyPatches
{
    /// <summary>
    /// Carries data from the ReceiveSaturation prefix to its postfix. Active is set only when at
    /// least one accepted ingredient effect was found for a player.
    /// </summary>
    public readonly record struct ReceiveSaturationState(
        bool Active,
        Vintagestory.API.Common.IPlayer Player,
        System.Collections.Generic.IReadOnlyList<FoodPreferenceIngredientEffect> AcceptedIngredientEffects);

    /// <summary>
    /// Snapshot taken before vanilla Consume runs on the skill XP compatibility path. The postfix
    /// compares against it afterwards, and the scope it holds must be disposed by either the
    /// postfix or the finalizer.
    /// </summary>
    public readonly record struct BlockMealCompatState(
        bool Active,
        Vintagestory.API.Common.IPlayer EatingPlayer,
        Vintagestory.API.Common.EntityAgent Entity,
        System.Collections.Generic.IReadOnlyList<FoodPreferenceNutritionAdjustment> Adjustments,
        float AdjustedSatietyPerServing,
        float RemainingServingsBefore,
        float SaturationBefore,
        ConsumptionSatietyContext.AcquiredTasteScope AcquiredTasteSuppression);

    [HarmonyLib.HarmonyPrefix]
    [HarmonyLib.HarmonyPatch(
        typeof(EntityAgent),
        "ReceiveSaturation",
        new[] { typeof(float), typeof(EnumFoodCategory), typeof(float), typeof(float) })]
    public static void ReceiveSaturationPrefix(
        EntityAgent __instance,
        ref float saturation,
        EnumFoodCategory foodCat,
        float saturationLossDelay,
        float nutritionGainMultiplier,
        ref ReceiveSaturationState __state)
    {
        // Starts inactive, so every early return below leaves the postfix with nothing to do.
        __state = default;
        var logger = __instance.World?.Logger;
        FoodPreferenceDebug.Log(logger, __instance.World, "[Food Preferences] ReceiveSaturation called: saturation={0}, foodCat={1}, entity={2}", saturation, foodCat, __instance.EntityId);
        // True while ApplyMealEffects is feeding already-adjusted meal satiety through here.
        // Scaling again would apply the preference modifier twice.
        if (ConsumptionSatietyContext.IsModifierSuppressed(__instance))
        {
            FoodPreferenceDebug.Log(logger, __instance.World, "[Food Preferences] Skipping stack modifier because meal adjustment is already applied for entity {0}", __instance.EntityId);
            return;
        }

        if (!FoodPreferencesModSystem.TryGetService(__instance.World, out var service))
        {
            return;
        }

        var slot = FoodConsumptionInference.ResolveConsumedStack(__instance);
        if (slot == null)
        {
            FoodPreferenceDebug.Log(logger, __instance.World, "[Food Preferences] No consumable stack inferred for entity {0}", __instance.EntityId);
            return;
        }

        FoodPreferenceDebug.Log(logger, __instance.World, "[Food Preferences] Consumable stack inferred for entity {0}, stack={1}", __instance.EntityId, slot.Collectible?.Code);
        var player = FoodPreferenceUtility.PlayerFromEntity(__instance);
        // Stacks excluded for compatibility get no modifier, no consumption record and no craving
        // effects.
        if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(slot, __instance.World))
        {
            return;
        }

        var hungerBehavior = __instance.GetBehavior<EntityBehaviorHunger>();
        // Consumption history is kept only for players. Non-player entities still go on to receive
        // the stack modifier below.
        if (player != null)
        {
            FoodConsumptionInference.TryRecordConsumption(__instance, slot, __instance.World, service, "ReceiveSaturation");
        }

        var modifier = service.GetStackModifier(player, slot, __instance.World);
        FoodPreferenceDebug.Log(logger, __instance.World, "[Food Preferences] Modifier value={0} for entity {1}", modifier, __instance.EntityId);
        // Example: modifier 0.25 gives multiplier 1.25, so incoming saturation of 200 becomes 250
        // granted.
        var multiplier = 1f + modifier;
        var grantedSaturation = saturation * multiplier;
        // Headroom left in the hunger bar. An entity without hunger behaviour gets 0 here, but the
        // acquired-taste block below requires hunger behaviour anyway.
        var missingSaturation = hungerBehavior == null
            ? 0f
            : Math.Max(0f, hungerBehavior.MaxSaturation - hungerBehavior.Saturation);
        // The grant is capped by headroom: max 1500, current 1400, granted 250 gives 100 actually
        // absorbed.
        var actualGrantedSaturation = Math.Min(missingSaturation, Math.Max(0f, grantedSaturation));
        // Unlike the value above, this is only clamped at zero and not capped by headroom. It
        // drives craving effects.
        var saturationStillMissing = Math.Max(0f, grantedSaturation);
        // Skipped during the skill XP compatibility path of BlockMeal.Consume, because that path's
        // postfix records acquired taste itself.
        if (player != null && hungerBehavior != null && !ConsumptionSatietyContext.IsAcquiredTasteSuppressed(__instance))
        {
            if (actualGrantedSaturation > 0f && multiplier > 0.0001f)
            {
                // Converts back to unmodified satiety: 100 absorbed / 1.25 = 80 base satiety that
                // counts toward acquired taste.
                var baseSatietyConsumed = actualGrantedSaturation / multiplier;
                if (baseSatietyConsumed > 0f)
                {
                    service.RecordAcquiredTasteFromSaturation(player, slot, __instance.World, baseSatietyConsumed);
                }
            }

            var acceptedEffects = new System.Collections.Generic.List<FoodPreferenceIngredientEffect>();
            if (FoodPreferenceUtility.HasIngredients(slot) && slot.Collectible != null)
            {
                var dummySlot = new DummySlot(slot);
                if (FoodPreferenceSatietyCalculator.TryGetMealSatietyDetails(slot.Collectible, dummySlot, __instance.World, player, service, out var mealDetails)
                    && mealDetails.AdjustedSatiety > 0f)
                {
                    // Fraction of one serving this grant represents, clamped to 0–1 before
                    // ingredient effects are scaled by it.
                    var servingFractionConsumed = GameMath.Clamp(saturationStillMissing / mealDetails.AdjustedSatiety, 0f, 1f);
                    acceptedEffects = FoodPreferenceSatietyCalculator.GetAcceptedIngredientEffects(mealDetails.Adjustments, servingFractionConsumed);
                }
            }
            else
            {
                // A single-ingredient food yields one effect, holding both its base (unmodified)
                // and granted satiety.
                var code = service.ResolveIngredientCode(player, FoodPreferenceUtility.IngredientCode(slot));
                if (!string.IsNullOrWhiteSpace(code) && saturationStillMissing > 0f)
                {
                    // Guards the division when the modifier has driven the multiplier to about
                    // zero.
                    var baseSatietyConsumed = multiplier > 0.0001f ? saturationStillMissing / multiplier : 0f;
                    acceptedEffects.Add(new FoodPreferenceIngredientEffect(code, slot.GetName(), baseSatietyConsumed, saturationStillMissing));
                }
            }

            if (acceptedEffects.Count > 0)
            {
                __state = new ReceiveSaturationState(true, player, acceptedEffects);
            }
        }

        // A modifier near zero leaves saturation untouched. State is already filled in, so
        // cravings are still satisfied in the postfix.
        if (Math.Abs(modifier) < 0.0001f)
        {
            return;
        }

        var original = saturation;
        // Because saturation is a ref parameter, the original method uses the scaled value.
        saturation *= 1f + modifier;
        FoodPreferenceDebug.Log(logger, __instance.World, "[Food Preferences] Applied satiety modifier: {0} -> {1} (modifier={2}, stack={3})", original, saturation, modifier, slot.Collectible?.Code);
    }

    [HarmonyLib.HarmonyPostfix]
    [HarmonyLib.HarmonyPatch(
        typeof(EntityAgent),
        "ReceiveSaturation",
        new[] { typeof(float), typeof(EnumFoodCategory), typeof(float), typeof(float) })]
    public static void ReceiveSaturationPostfix(
        EntityAgent __instance,
        ReceiveSaturationState __state)
    {
        // Runs only when the prefix found accepted ingredient effects for a player.
        if (!__state.Active || __state.Player == null || __state.AcceptedIngredientEffects == null)
        {
            return;
        }

        if (!FoodPreferencesModSystem.TryGetService(__instance.World, out var service))
        {
            return;
        }

        service.SatisfyCravingsFromAcceptedIngredients(__state.Player, __state.AcceptedIngredientEffects);
    }

    /// <summary>
    /// Returning false skips vanilla Consume. __result then supplies the servings left in the meal.
    /// </summary>
    [HarmonyLib.HarmonyPrefix]
    [HarmonyLib.HarmonyPatch(typeof(BlockMeal), nameof(BlockMeal.Consume))]
    public static bool BlockMealConsumePrefix(
        BlockMeal __instance,
        IWorldAccessor world,
        IPlayer eatingPlayer,
        ItemSlot inSlot,
        ItemStack[] contentStacks,
        float remainingServings,
        bool mulwithStackSize,
        ref BlockMealCompatState __state,
        ref float __result)
    {
        __state = default;
        if (!FoodPreferencesModSystem.TryGetService(world, out var service)
            || eatingPlayer?.Entity is not EntityAgent entity
            || inSlot?.Itemstack == null)
        {
            // If any precondition is missing, vanilla Consume runs unchanged and __state stays
            // inactive.
            return true;
        }

        var hungerBehavior = entity.GetBehavior<EntityBehaviorHunger>();
        if (hungerBehavior == null)
        {
            return true;
        }

        if (!FoodPreferenceSatietyCalculator.TryGetMealSatietyDetails(
            __instance,
            inSlot,
            world,
            eatingPlayer,
            service,
            out var details))
        {
            return true;
        }

        // A meal with no preference adjustments is left entirely to vanilla.
        if (details.Adjustments.Count == 0)
        {
            return true;
        }

        var baseSatietyPerServing = details.BaseSatiety;
        var adjustedSatietyPerServing = details.AdjustedSatiety;
        if (baseSatietyPerServing <= 0f || adjustedSatietyPerServing <= 0f)
        {
            return true;
        }

        // With skill XP compatibility, vanilla Consume is allowed to run, so its normal side
        // effects happen. Acquired-taste recording in the ReceiveSaturation prefix is suppressed
        // while it runs. A copy of the adjustments plus the pre-call servings and saturation let
        // the postfix rebuild what was eaten.
        if (FoodPreferencesModSystem.TryGetModSystem(world, out var modSystem) && modSystem.IsSkillXpCompatActive)
        {
            var acquiredTasteSuppression = ConsumptionSatietyContext.EnterAcquiredTasteSuppression(entity);
            __state = new BlockMealCompatState(
                true,
                eatingPlayer,
                entity,
                new System.Collections.Generic.List<FoodPreferenceNutritionAdjustment>(details.Adjustments),
                adjustedSatietyPerServing,
                Math.Max(0f, remainingServings),
                hungerBehavior.Saturation,
                acquiredTasteSuppression);
            FoodPreferenceDebug.Log(
                world,
                "[Food Preferences] Skill XP compatibility active: allowing vanilla BlockMeal.Consume for stack={0}",
                inSlot.Itemstack.Collectible?.Code);
            return true;
        }

        // Example: 300 missing, 400 adjusted satiety per serving, 2 servings left. Requested is
        // 800, actually granted is 300, the fraction is 0.75 and 1.25 servings remain.
        var missingBefore = Math.Max(0f, hungerBehavior.MaxSaturation - hungerBehavior.Saturation);
        var grantedRequested = adjustedSatietyPerServing * Math.Max(0f, remainingServings);
        var actualGranted = Math.Min(missingBefore, grantedRequested);
        var fractionConsumed = adjustedSatietyPerServing <= 0f
            ? 0f
            : GameMath.Clamp(actualGranted / adjustedSatietyPerServing, 0f, Math.Max(0f, remainingServings));

        // Delivers temperature, per-ingredient saturation, leftover items, health, acquired taste
        // and cravings for the consumed fraction.
        ApplyMealEffects(
            world,
            eatingPlayer,
            entity,
            inSlot,
            service,
            details.Adjustments,
            baseSatietyPerServing,
            fractionConsumed);
        // Remaining servings never drop below zero.
        __result = Math.Max(0f, remainingServings - Math.Max(0f, fractionConsumed));

        FoodPreferenceDebug.Log(
            world,
            "[Food Preferences] Meal serving adjustment: baseSatiety={0}, adjustedSatiety={1}, missingBefore={2}, actualGranted={3}, fractionConsumed={4}, remainingServings={5}, stack={6}",
            baseSatietyPerServing,
            adjustedSatietyPerServing,
            missingBefore,
            actualGranted,
            fractionConsumed,
            __result,
            inSlot.Itemstack.Collectible?.Code);
        return false;
    }

    [HarmonyLib.HarmonyPostfix]
    [HarmonyLib.HarmonyPatch(typeof(BlockMeal), nameof(BlockMeal.Consume))]
    public static void BlockMealConsumePostfix(
        IWorldAccessor world,
        ref float __result,
        BlockMealCompatState __state)
    {
        // Inactive unless the prefix took the skill XP compatibility path.
        if (!__state.Active)
        {
            return;
        }

        // Disposed before any early return, so the suppression scope never outlives this call.
        __state.AcquiredTasteSuppression.Dispose();

        if (!FoodPreferencesModSystem.TryGetService(world, out var service)
            || __state.Entity == null
            || __state.EatingPlayer == null
            || __state.Adjustments == null
            || __state.Adjustments.Count == 0)
        {
            return;
        }

        var hungerBehavior = __state.Entity.GetBehavior<EntityBehaviorHunger>();
        if (hungerBehavior == null || __state.AdjustedSatietyPerServing <= 0f)
        {
            return;
        }

        // Servings vanilla actually consumed, clamped to 0 and to the servings present before the
        // call.
        var consumedServings = GameMath.Clamp(
            __state.RemainingServingsBefore - __result,
            0f,
            __state.RemainingServingsBefore);
        if (consumedServings <= 0f)
        {
            return;
        }

        var grantedRequested = __state.AdjustedSatietyPerServing * consumedServings;
        // Uses the observed rise in saturation, capped by the adjusted amount vanilla should have
        // granted.
        var actualGranted = Math.Min(
            Math.Max(0f, hungerBehavior.Saturation - __state.SaturationBefore),
            Math.Max(0f, grantedRequested));
        // Cravings use the vanilla-consumed servings before any correction below.
        service.SatisfyCravingsFromAcceptedIngredients(
            __state.EatingPlayer,
            FoodPreferenceSatietyCalculator.GetAcceptedIngredientEffects(__state.Adjustments, consumedServings));

        if (actualGranted <= 0f)
        {
            return;
        }

        // Example: 400 per serving, 2 servings before, vanilla returns 0, and saturation rose by
        // 300. Consumed from saturation is 0.75, so 1.25 servings are kept instead of 0.
        var consumedFromSaturation = GameMath.Clamp(
            actualGranted / __state.AdjustedSatietyPerServing,
            0f,
            consumedServings);
        var correctedRemaining = Math.Max(0f, __state.RemainingServingsBefore - consumedFromSaturation);
        if (Math.Abs(correctedRemaining - __result) > 0.0001f)
        {
            __result = correctedRemaining;
            FoodPreferenceDebug.Log(
                world,
                "[Food Preferences] Skill XP compatibility serving correction applied: consumed={0}, remaining={1}",
                consumedFromSaturation,
                __result);
        }

        // Acquired taste is recorded from the corrected servings, not from vanilla's count.
        service.RecordAcquiredTasteForMeal(
            __state.EatingPlayer,
            __state.Adjustments,
            consumedFromSaturation);
    }

    /// <summary>
    /// Harmony skips postfixes when the original throws, so this is where the suppression scope is
    /// closed on exceptions. Returning __exception rethrows it unchanged.
    /// </summary>
    [HarmonyLib.HarmonyFinalizer]
    [HarmonyLib.HarmonyPatch(typeof(BlockMeal), nameof(BlockMeal.Consume))]
    public static Exception? BlockMealConsumeFinalizer(
        Exception? __exception,
        BlockMealCompatState __state)
    {
        if (__exception != null && __state.Active)
        {
            __state.AcquiredTasteSuppression.Dispose();
        }

        return __exception;
    }

    /// <summary>
    /// Replays a meal's effects for the eaten fraction by handling each ingredient's adjusted
    /// satiety separately.
    /// </summary>
    private static void ApplyMealEffects(
        IWorldAccessor world,
        IPlayer eatingPlayer,
        EntityAgent entity,
        ItemSlot inSlot,
        FoodPreferenceService service,
        IEnumerable<FoodPreferenceNutritionAdjustment> mealAdjustments,
        float baseSatietyPerServing,
        float servingFractionConsumed)
    {
        // Temperature scales with base satiety, not the preference-adjusted amount.
        ApplyMealTemperatureEffect(entity, inSlot, baseSatietyPerServing, servingFractionConsumed);

        var healthImpact = 0f;
        // Held until the method returns. It covers every nested ReceiveSaturation call, so their
        // prefixes skip the stack modifier already built into AdjustedSatiety.
        using var modifierSuppression = ConsumptionSatietyContext.EnterModifierSuppression(entity);
        foreach (var adjustment in mealAdjustments)
        {
            var eatenStack = adjustment.Nutrition;
            if (eatenStack == null)
            {
                continue;
            }

            var grantedSatiety = servingFractionConsumed * adjustment.AdjustedSatiety;
            // Example: fraction 0.5 gives min(1.3, 1.5) × 10 = 13. Granted satiety 140 adds 140/70
            // × 60 = 120. The loss delay is 133.
            var saturationLossDelay = Math.Min(1.3f, servingFractionConsumed * 3f) * 10f
                + grantedSatiety / 70f * 60f;

            entity.ReceiveSaturation(grantedSatiety, eatenStack.FoodCategory, saturationLossDelay, 1f);

            // A separate clone is given per ingredient. Anything that doesn't fit in the inventory
            // drops at the entity's position.
            if (eatenStack.EatenStack?.ResolvedItemstack != null
                && !eatingPlayer.InventoryManager.TryGiveItemstack(eatenStack.EatenStack.ResolvedItemstack.Clone(), true))
            {
                world.SpawnItemEntity(eatenStack.EatenStack.ResolvedItemstack.Clone(), entity.Pos.XYZ);
            }

            // Each ingredient's health value is scaled by the eaten fraction and summed, so
            // opposite signs can cancel out.
            healthImpact += servingFractionConsumed * eatenStack.Health;
        }

        service.RecordAcquiredTasteForMeal(eatingPlayer, mealAdjustments, servingFractionConsumed);
        service.SatisfyCravingsFromAcceptedIngredients(
            eatingPlayer,
            FoodPreferenceSatietyCalculator.GetAcceptedIngredientEffects(mealAdjustments, servingFractionConsumed));

        if (healthImpact == 0f)
        {
            return;
        }

        // A positive total heals and a negative one poisons, both by the absolute amount.
        entity.ReceiveDamage(new DamageSource
        {
            Source = EnumDamageSource.Internal,
            Type = healthImpact > 0f ? EnumDamageType.Heal : EnumDamageType.Poison
        }, Math.Abs(healthImpact));
    }

    private static void ApplyMealTemperatureEffect(
        EntityAgent entity,
        ItemSlot inSlot,
        float baseSatietyPerServing,
        float servingFractionConsumed)
    {
        // Falls back to 20 when the slot has no itemstack.
        var bowlTemperature = inSlot.Itemstack?.Collectible.GetTemperature(entity.World, inSlot.Itemstack) ?? 20f;
        var bodyTemperature = entity.GetBehavior<EntityBehaviorBodyTemperature>();
        // Only a bowl more than 10 degrees away from current body temperature has any effect.
        if (bodyTemperature == null || Math.Abs(bowlTemperature - bodyTemperature.CurBodyTemperature) <= 10f)
        {
            return;
        }

        // Example: bowl 60, body 37 gives 23/30 ≈ 0.77. With base 400 and fraction 1, that is
        // 400/80 × 0.77 ≈ 3.8 degrees, within the 0–5 clamp. Because the clamp's lower bound is 0,
        // a colder bowl leaves body temperature unchanged.
        var tempitude = Math.Min(1f, (bowlTemperature - bodyTemperature.CurBodyTemperature) / 30f);
        bodyTemperature.CurBodyTemperature += GameMath.Clamp(
            baseSatietyPerServing * servingFractionConsumed / 80f * tempitude,
            0f,
            5f);
    }
}
