/*
 * A Harmony postfix on CharacterSystem's trait text appends a status line while the local player
 * has an active food craving reward. It reads the client API from the instance's capi field by
 * reflection, then looks up the preference service and the active reward. The reward text comes
 * from the bonus amounts in an active config, and the remaining time from the reward's expiry and
 * the world calendar. The patched result string is extended in place, with a newline separator
 * only when needed.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace FoodPreferences.harmony
{
    [HarmonyPatch]
    public static class FoodTraitsTabPatches
    {
        /// <summary>
        /// Extends the native character traits tab with a live status line for an active
        /// food craving bonus.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(CharacterSystem), "getClassTraitText")]
        public static void CharacterTraitsTextPostfix(CharacterSystem __instance, ref string __result)
        {
            // The field is looked up by name on each call. If it is missing, or holds no client
            // API, the null-propagating chain reaches the return below and __result is unchanged.
            FieldInfo capiField = AccessTools.Field(typeof(CharacterSystem), "capi");
            ICoreClientAPI capi = capiField?.GetValue(__instance) as ICoreClientAPI;
            IClientWorldAccessor world = capi?.World;
            IClientPlayer player = world?.Player;
            if (world is null || player is null)
            {
                return;
            }

            // The `is not { } reward` pattern also matches a null reward, so a player without an
            // active craving leaves the text untouched.
            if (!FoodPreferencesModSystem.TryGetService(world, out FoodPreferenceService service) ||
                service.GetActiveFoodCravingReward(player) is not { } reward)
            {
                return;
            }

            string rewardText = GetRewardText(reward.Type);
            // Remaining hours are clamped at zero, so a reward past its expiry shows no time left.
            // For example, expiry 130.5 at a current total of 120 gives 10.5 hours. A missing
            // calendar counts the current time as 0 and a day as 24 hours.
            double hoursRemaining = Math.Max(0d, reward.ExpiresTotalHours - (world.Calendar?.TotalHours ?? 0d));
            float hoursPerDay = world.Calendar?.HoursPerDay ?? 24f;
            string durationText = FoodPreferenceFormatting.FormatInGameDuration((float)hoursRemaining, hoursPerDay);
            string statusLine = Lang.Get("foodpreferences:traits.cravingbonusline", rewardText, durationText);

            // A separator is added only when existing text is non-blank and lacks a trailing
            // newline. A blank result receives the status line directly.
            if (!string.IsNullOrWhiteSpace(__result) && !__result.EndsWith('\n'))
            {
                __result += "\n";
            }

            __result += statusLine;
        }

        private static string GetRewardText(FoodCravingRewardType rewardType)
        {
            // The displayed amount comes from the active config, not from the reward record, so it
            // matches the configured bonus values.
            FoodPreferencesConfig config = FoodPreferencesModSystem.GetAnyActiveConfig();

            // Each reward type uses its own language key and either satiety or percent formatting.
            // The hunger drain reduction has any leading '+' trimmed, and values outside the enum
            // fall back to an unknown-reward text.
            return rewardType switch
            {
                FoodCravingRewardType.Health => Lang.Get(
                    "foodpreferences:reward.health",
                    FoodPreferenceFormatting.FormatSatiety(config.FoodCravingHealthBonus)),
                FoodCravingRewardType.ToolSpeed => Lang.Get(
                    "foodpreferences:reward.toolspeed",
                    FoodPreferenceFormatting.FormatPercent(config.FoodCravingToolSpeedBonus)),
                FoodCravingRewardType.TemporalStability => Lang.Get(
                    "foodpreferences:reward.temporalstability",
                    FoodPreferenceFormatting.FormatSatiety(config.FoodCravingTemporalStabilityBonus)),
                FoodCravingRewardType.HungerDrain => Lang.Get(
                    "foodpreferences:reward.hungerdrain",
                    FoodPreferenceFormatting.FormatPercent(config.FoodCravingHungerDrainReduction).TrimStart('+')),
                FoodCravingRewardType.HealingEffectiveness => Lang.Get(
                    "foodpreferences:reward.healingeffectiveness",
                    FoodPreferenceFormatting.FormatPercent(config.FoodCravingHealingEffectivenessBonus)),
                _ => Lang.Get("foodpreferences:reward.unknown")
            };
        }
    }
}
