/*
 * Holds the mod's settings for preference tiers, acquired taste, cravings and craving rewards,
 * with defaults set in field initializers. GetModifier maps a tier to its configured nutrition
 * multiplier. Sanitize repairs a loaded instance in place: it resets NaN, infinite or out-of-range
 * numbers to defaults or clamps them, and reduces the command access mode to one of three known
 * strings. The value ranges described below hold only after Sanitize has run.
 */
using System;

namespace FoodPreferences
{
    public sealed class FoodPreferencesConfig
    {
        /// <summary>
        /// NormalizeCommandAccessMode compares trimmed, lowercased input against these constants,
        /// so they must stay lowercase to match.
        /// </summary>
        public const string CommandAccessAllPlayers = "allplayers";
        public const string CommandAccessModerators = "moderators";
        public const string CommandAccessAdminsOnly = "adminsonly";

        /// <summary>
        /// Kept as free text, so a config file can hold any string; Sanitize turns unknown values
        /// into allplayers.
        /// </summary>
        public string CommandAccessMode = CommandAccessAllPlayers;
        /// <summary>
        /// Sanitize rewrites this text every time, so edits to it in a config file do not survive
        /// sanitizing.
        /// </summary>
        public string CommandAccessModeDescription = "Controls who can use /foodprefs commands. Allowed values: 'allplayers' (any player who can chat), 'moderators' (players with controlserver privilege), 'adminsonly' (players with root/admin privilege).";
        public bool EnableDebugLogging;
        public bool EnableHydrateOrDiedrateCompatibility = true;
        public bool ExcludeWaterLiquidsFromPreferences = true;
        public bool ApplyFoodPreferenceToHydration = true;

        /// <summary>
        /// Sanitize restores these defaults only for NaN or infinity, so zero or negative modifiers
        /// are kept as written.
        /// </summary>
        public float FavoriteNutritionModifier = FoodPreferenceTier.Favorite.DefaultModifier();
        public float LikedNutritionModifier = FoodPreferenceTier.Liked.DefaultModifier();
        public float DislikedNutritionModifier = FoodPreferenceTier.Disliked.DefaultModifier();
        public float HatedNutritionModifier = FoodPreferenceTier.Hated.DefaultModifier();

        public bool EnableAcquiredTaste = true;
        /// <summary>
        /// Sanitize requires both values to be positive and finite; otherwise it restores 12780 and
        /// 9540.
        /// </summary>
        public float HatedToDislikedSaturation = 12780f;
        public float DislikedToNeutralSaturation = 9540f;
        public float AcquiredTasteWindowHours = 30f;
        /// <summary>
        /// Must lie in (0, 1]: 0 or 1.5 resets to 0.10, while exactly 1 is kept.
        /// </summary>
        public float AcquiredTasteWindowProgressRatio = 0.10f;

        public bool EnableFoodCravings = true;
        /// <summary>
        /// Sanitize clamps this to 0 or 1, so 3 becomes 1 and -2 becomes 0.
        /// </summary>
        public int CravingsPerInGameWeek = 1;
        /// <summary>
        /// A non-positive value resets to 14; a positive one is clamped to [0.25, 365], so 0.1
        /// becomes 0.25 and 500 becomes 365.
        /// </summary>
        public float CravingDurationInGameDays = 14f;

        public bool EnableFoodCravingRewards = true;
        public float FoodCravingRewardBaseDurationDays = 1f;
        public float FoodCravingRewardDurationBonusPerFood = 0.0334f;
        public int FoodCravingRewardDurationBonusFoodCap = 30;
        public float FoodCravingRewardMaxDurationDays = 2f;
        public float FoodCravingHealthBonus = 1.5f;
        public float FoodCravingToolSpeedBonus = 0.075f;
        public float FoodCravingTemporalStabilityBonus = 10f;
        public float FoodCravingHungerDrainReduction = 0.10f;
        public float FoodCravingHealingEffectivenessBonus = 0.10f;

        /// <summary>
        /// Neutral, and any tier not listed, gets Neutral's built-in default, which cannot be
        /// configured.
        /// </summary>
        public float GetModifier(FoodPreferenceTier tier)
        {
            return tier switch
            {
                FoodPreferenceTier.Favorite => FavoriteNutritionModifier,
                FoodPreferenceTier.Liked => LikedNutritionModifier,
                FoodPreferenceTier.Disliked => DislikedNutritionModifier,
                FoodPreferenceTier.Hated => HatedNutritionModifier,
                _ => FoodPreferenceTier.Neutral.DefaultModifier(),
            };
        }

        /// <summary>
        /// Order matters: the base reward duration is repaired before the max duration is compared
        /// against it.
        /// </summary>
        public void Sanitize()
        {
            CommandAccessModeDescription = "Controls who can use /foodprefs commands. Allowed values: 'allplayers' (any player who can chat), 'moderators' (players with controlserver privilege), 'adminsonly' (players with root/admin privilege).";
            CommandAccessMode = NormalizeCommandAccessMode(CommandAccessMode);

            // The four tier modifiers are checked only for finiteness, not sign or range.
            if (float.IsNaN(FavoriteNutritionModifier) || float.IsInfinity(FavoriteNutritionModifier))
            {
                FavoriteNutritionModifier = FoodPreferenceTier.Favorite.DefaultModifier();
            }

            if (float.IsNaN(LikedNutritionModifier) || float.IsInfinity(LikedNutritionModifier))
            {
                LikedNutritionModifier = FoodPreferenceTier.Liked.DefaultModifier();
            }

            if (float.IsNaN(DislikedNutritionModifier) || float.IsInfinity(DislikedNutritionModifier))
            {
                DislikedNutritionModifier = FoodPreferenceTier.Disliked.DefaultModifier();
            }

            if (float.IsNaN(HatedNutritionModifier) || float.IsInfinity(HatedNutritionModifier))
            {
                HatedNutritionModifier = FoodPreferenceTier.Hated.DefaultModifier();
            }

            if (float.IsNaN(HatedToDislikedSaturation) || float.IsInfinity(HatedToDislikedSaturation) || HatedToDislikedSaturation <= 0f)
            {
                HatedToDislikedSaturation = 12780f;
            }

            if (float.IsNaN(DislikedToNeutralSaturation) || float.IsInfinity(DislikedToNeutralSaturation) || DislikedToNeutralSaturation <= 0f)
            {
                DislikedToNeutralSaturation = 9540f;
            }

            if (float.IsNaN(AcquiredTasteWindowHours) || float.IsInfinity(AcquiredTasteWindowHours) || AcquiredTasteWindowHours <= 0f)
            {
                AcquiredTasteWindowHours = 30f;
            }

            if (float.IsNaN(AcquiredTasteWindowProgressRatio) || float.IsInfinity(AcquiredTasteWindowProgressRatio) || AcquiredTasteWindowProgressRatio <= 0f || AcquiredTasteWindowProgressRatio > 1f)
            {
                AcquiredTasteWindowProgressRatio = 0.10f;
            }

            // Zero is allowed and kept.
            CravingsPerInGameWeek = Math.Clamp(CravingsPerInGameWeek, 0, 1);

            if (float.IsNaN(CravingDurationInGameDays) || float.IsInfinity(CravingDurationInGameDays) || CravingDurationInGameDays <= 0f)
            {
                CravingDurationInGameDays = 14f;
            }
            else
            {
                CravingDurationInGameDays = Math.Clamp(CravingDurationInGameDays, 0.25f, 365f);
            }

            if (float.IsNaN(FoodCravingRewardBaseDurationDays) || float.IsInfinity(FoodCravingRewardBaseDurationDays) || FoodCravingRewardBaseDurationDays <= 0f)
            {
                FoodCravingRewardBaseDurationDays = 1f;
            }

            // Unlike the durations, bonus fields accept zero and reset only when negative, NaN or
            // infinite.
            if (float.IsNaN(FoodCravingRewardDurationBonusPerFood) || float.IsInfinity(FoodCravingRewardDurationBonusPerFood) || FoodCravingRewardDurationBonusPerFood < 0f)
            {
                FoodCravingRewardDurationBonusPerFood = 0.0334f;
            }

            // A negative cap becomes 0; there is no upper bound.
            FoodCravingRewardDurationBonusFoodCap = Math.Max(0, FoodCravingRewardDurationBonusFoodCap);

            // The base has already been repaired above, so this compares against a valid value.
            // For example, base 3 with max 2 gives max(2, 3) = 3, and base 1 with max 0.5 gives 2.
            if (float.IsNaN(FoodCravingRewardMaxDurationDays) || float.IsInfinity(FoodCravingRewardMaxDurationDays) || FoodCravingRewardMaxDurationDays < FoodCravingRewardBaseDurationDays)
            {
                FoodCravingRewardMaxDurationDays = Math.Max(2f, FoodCravingRewardBaseDurationDays);
            }

            if (float.IsNaN(FoodCravingHealthBonus) || float.IsInfinity(FoodCravingHealthBonus) || FoodCravingHealthBonus < 0f)
            {
                FoodCravingHealthBonus = 1.5f;
            }

            if (float.IsNaN(FoodCravingToolSpeedBonus) || float.IsInfinity(FoodCravingToolSpeedBonus) || FoodCravingToolSpeedBonus < 0f)
            {
                FoodCravingToolSpeedBonus = 0.075f;
            }

            if (float.IsNaN(FoodCravingTemporalStabilityBonus) || float.IsInfinity(FoodCravingTemporalStabilityBonus) || FoodCravingTemporalStabilityBonus < 0f)
            {
                FoodCravingTemporalStabilityBonus = 10f;
            }

            // Unlike the other bonuses, an out-of-range finite value is clamped rather than reset:
            // -0.3 becomes 0 and 1.2 becomes 1.
            if (float.IsNaN(FoodCravingHungerDrainReduction) || float.IsInfinity(FoodCravingHungerDrainReduction))
            {
                FoodCravingHungerDrainReduction = 0.10f;
            }
            else
            {
                FoodCravingHungerDrainReduction = Math.Clamp(FoodCravingHungerDrainReduction, 0f, 1f);
            }

            if (float.IsNaN(FoodCravingHealingEffectivenessBonus) || float.IsInfinity(FoodCravingHealingEffectivenessBonus) || FoodCravingHealingEffectivenessBonus < 0f)
            {
                FoodCravingHealingEffectivenessBonus = 0.10f;
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only input, and any unrecognized value, fall back to
        /// allplayers. Matching ignores case and surrounding spaces, so " Moderators " becomes
        /// moderators.
        /// </summary>
        private static string NormalizeCommandAccessMode(string? mode)
        {
            if (string.IsNullOrWhiteSpace(mode))
            {
                return CommandAccessAllPlayers;
            }

            return mode.Trim().ToLowerInvariant() switch
            {
                CommandAccessAllPlayers => CommandAccessAllPlayers,
                CommandAccessModerators => CommandAccessModerators,
                CommandAccessAdminsOnly => CommandAccessAdminsOnly,
                _ => CommandAccessAllPlayers,
            };
        }
    }
}
