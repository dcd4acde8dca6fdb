/*
 * Keeps each player's food state in one "foodpreferences" tree under the player entity's watched
 * attributes and turns it into satiety modifiers for single foods and for meals. That state covers
 * generated taste tiers, discovery flags, consumption counts, acquired-taste progress, cravings
 * and the active craving reward. Tiers are generated once per player from a seeded shuffle of
 * directly nutritious, non-meal collectibles, then read back through code normalization with
 * fallback to cooked counterparts. Eating flows from RecordConsumption or
 * RecordIngredientConsumption through DiscoverAndLog, which counts and marks discovery, into
 * UpdateCravingsForPlayer, which expires, rolls and rewards cravings per time window. Writers read
 * the root tree, edit a subtree, and store the root back through CommitRootTreeUpdate; the
 * optional ForagersGamble integration is detected and queried by reflection to hide food identity
 * and nutrition.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace FoodPreferences
{
    /// <summary>
    /// Apart from the config, a lazily built candidate list and static reflection caches, the
    /// service holds no per-player state; everything per player is read from and written to the
    /// entity's watched attributes, so one instance can serve every player of the world it was
    /// built for.
    /// </summary>
    public sealed class FoodPreferenceService
    {
        /// <summary>
        /// Root key of the tree that contains every subtree named below; ResetPreferences strips
        /// most children but keeps the root itself and its reset counter.
        /// </summary>
        private const string RootTreeKey = "foodpreferences";
        private const string PreferencesTreeKey = "preferences";
        private const string DiscoveredTreeKey = "discovered";
        private const string ConsumptionCountsTreeKey = "consumptionCounts";
        private const string AcquiredTasteCountsTreeKey = "acquiredTasteProgress";
        /// <summary>
        /// Older key for acquired-taste totals, read only when the current key is absent and
        /// removed by ApplyAcquiredTasteProgress whenever it commits, so totals move to the current
        /// key on the first progress write.
        /// </summary>
        private const string LegacyAcquiredTasteCountsTreeKey = "acquiredTasteCounts";
        private const string AcquiredTasteWindowProgressTreeKey = "acquiredTasteWindowProgress";
        private const string AcquiredTasteWindowIndexTreeKey = "acquiredTasteWindowIndex";
        /// <summary>
        /// Counter bumped by ResetPreferences and mixed into the generation seed, so each reset
        /// gives the same player in the same world a different but reproducible set of tiers.
        /// </summary>
        private const string ResetVersionTreeKey = "resetVersion";
        private const string CravingsTreeKey = "cravings";
        private const string ActiveCravingsTreeKey = "active";
        /// <summary>
        /// Index of the last craving roll window processed; when absent it reads as int.MinValue,
        /// which UpdateCravingsForPlayer treats as a first visit and uses to set a baseline instead
        /// of rolling a backlog.
        /// </summary>
        private const string LastCravingRollWindowTreeKey = "lastCravingRollWindow";
        private const string CravingCodeTreeKey = "code";
        private const string CravingFoodGroupTreeKey = "foodGroup";
        private const string CravingCreatedTotalHoursTreeKey = "createdTotalHours";
        private const string CravingExpiresTotalHoursTreeKey = "expiresTotalHours";
        private const string LastRewardTypeTreeKey = "lastRewardType";
        private const string ActiveRewardTreeKey = "activeReward";
        private const string RewardTypeTreeKey = "type";
        private const string RewardStartedTotalHoursTreeKey = "startedTotalHours";
        private const string RewardExpiresTotalHoursTreeKey = "expiresTotalHours";
        private const string RewardDurationHoursTreeKey = "durationHours";
        private const string RewardAppliedOnceTreeKey = "appliedOnce";
        private const string RewardEffectsAppliedTreeKey = "effectsApplied";
        /// <summary>
        /// Stat source name that is still removed next to the four per-reward sources below, so
        /// modifiers written under it are cleared whenever reward modifiers are cleared.
        /// </summary>
        private const string LegacyCravingRewardStatSource = "foodpreferences-cravingreward";
        private const string CravingHealthStatSource = "foodpreferences:craving-health";
        private const string CravingToolSpeedStatSource = "foodpreferences:craving-toolspeed";
        private const string CravingHungerStatSource = "foodpreferences:craving-hunger";
        private const string CravingHealingStatSource = "foodpreferences:craving-healing";
        /// <summary>
        /// TryRollCraving refuses to add a craving once this many stored cravings are readable and
        /// unexpired.
        /// </summary>
        private const int MaxActiveCravings = 5;
        private const int InGameDaysPerWeek = 7;
        /// <summary>
        /// Upper bound on roll attempts in one update; 200 elapsed windows still give at most 64
        /// attempts, and with at most five active cravings most of those attempts add nothing.
        /// </summary>
        private const int MaxCravingRollCatchUp = 64;
        /// <summary>
        /// Reward length is 24 hours plus 0.6 hours per discovered food, capped at 48 hours; the 24
        /// also serves as the fallback day length in GetHoursPerInGameDay.
        /// </summary>
        private const float RewardDurationBaseHours = 24f;
        private const float RewardDurationHoursPerUndiscoveredFood = 0.6f;
        private const float RewardDurationMaxHours = 48f;
        /// <summary>
        /// When the constructor says ForagersGamble is loaded, MarkDiscovered needs at least three
        /// recorded consumptions of a food before flagging it discovered.
        /// </summary>
        private const int ForagersGambleDiscoveryThreshold = 3;
        private const string ForagersGambleRootTreeKey = "foragersGamble";
        private const string ForagersGambleKnownFoodsTreeKey = "knownFoods";
        private const string ForagersGambleKnowledgeProgressTreeKey = "knowledgeProgress";
        /// <summary>
        /// Tier split used by GeneratePreferences: up to five Favorite, up to five Hated, 55
        /// percent of the rest Neutral, and what is left shared between Liked and Disliked.
        /// </summary>
        private const int FavoriteTargetCount = 5;
        private const int HatedTargetCount = 5;
        private const float NeutralRatio = 0.55f;
        private readonly ICoreAPI api;
        private readonly FoodPreferencesConfig config;
        private readonly bool isForagersGambleLoaded;
        /// <summary>
        /// Sorted generation candidates, built on first use under ingredientCacheLock and returned
        /// as is by later calls for the life of this service.
        /// </summary>
        private List<string>? ingredientCodeCache;
        /// <summary>
        /// Reflection results into ForagersGamble are looked up once per process; the tried flags
        /// stop repeat lookups even when the lookup found nothing.
        /// </summary>
        private static bool triedResolveForagersGambleIsKnownMethod;
        private static MethodInfo? foragersGambleIsKnownMethod;
        private static bool triedResolveForagersGambleConfigProperties;
        private static PropertyInfo? foragersGambleConfigInstanceProperty;
        private static PropertyInfo? foragersGambleConfigMainProperty;
        private static PropertyInfo? foragersGambleConfigHideNutritionInfoProperty;
        private readonly object ingredientCacheLock = new();
        /// <summary>
        /// Used when the constructor receives a null config, so settings reads do not need null
        /// checks.
        /// </summary>
        private static readonly FoodPreferencesConfig DefaultConfig = new();

        /// <summary>
        /// isForagersGambleLoaded drives the three-consumption discovery rule in MarkDiscovered
        /// directly, whereas IsForagersGambleCompatibilityEnabled also looks at other signals.
        /// </summary>
        public FoodPreferenceService(ICoreAPI api, FoodPreferencesConfig config, bool isForagersGambleLoaded)
        {
            this.api = api;
            this.config = config ?? DefaultConfig;
            this.isForagersGambleLoaded = isForagersGambleLoaded;
        }

        /// <summary>
        /// Reference comparison: a service built for one world instance reports false for any other
        /// world object, even one with equal contents.
        /// </summary>
        public bool IsBoundToWorld(IWorldAccessor world)
        {
            return ReferenceEquals(api.World, world);
        }

        /// <summary>
        /// Existing preferences are only re-normalized unless forceRegenerate is set. Generation
        /// seeds from the player UID, world seed and resetVersion, so the same three inputs and the
        /// same candidate list reproduce the same tiers.
        /// </summary>
        public void EnsurePreferences(IServerPlayer player, bool forceRegenerate = false, int resetVersion = 0)
        {
            if (player.Entity == null) return;
            if (HasPreferences(player) && !forceRegenerate)
            {
                // Rewrites stored keys only when normalizing them changes something, merging keys
                // that collide by keeping the stronger tier.
                NormalizeStoredPreferences(player.Entity.WatchedAttributes);
                return;
            }

            var ingredientCodes = GetBaseIngredientCodes();
            // With no candidates nothing is saved, so HasPreferences stays false and every tier
            // lookup returns Neutral.
            if (ingredientCodes.Count == 0) return;

            var preferences = GeneratePreferences(ingredientCodes, player.PlayerUID, api.World.Seed, resetVersion);
            SavePreferences(player.Entity.WatchedAttributes, preferences);
        }

        public bool HasPreferences(IPlayer player)
        {
            return GetPreferencesTree(player) != null;
        }

        /// <summary>
        /// Returns a new ordinal dictionary with normalized keys, merging stored keys that
        /// normalize alike via MergeTier; an absent tree gives an empty dictionary rather than
        /// null.
        /// </summary>
        public Dictionary<string, FoodPreferenceTier> GetPreferences(IPlayer player)
        {
            var tree = GetPreferencesTree(player);
            return tree == null
                ? new Dictionary<string, FoodPreferenceTier>(StringComparer.Ordinal)
                : ReadPreferencesFromTree(tree, true);
        }

        /// <summary>
        /// Resolves through ResolvePreferenceCode without the raw-fish-first rule used for meal
        /// ingredients, so a code with its own tier keeps it and a code without one borrows the
        /// tier of its first cooked variant that has one. Blank code, missing tree or unknown code
        /// give Neutral.
        /// </summary>
        public FoodPreferenceTier GetTier(IPlayer player, string ingredientCode)
        {
            if (string.IsNullOrWhiteSpace(ingredientCode)) return FoodPreferenceTier.Neutral;

            var tree = GetPreferencesTree(player);
            if (tree == null) return FoodPreferenceTier.Neutral;

            var normalizedCode = FoodPreferenceUtility.NormalizeFoodCode(ingredientCode);
            var resolvedCode = ResolvePreferenceCode(tree, normalizedCode);
            if (TryGetTierFromTree(tree, resolvedCode, out var tier))
            {
                return tier;
            }

            return FoodPreferenceTier.Neutral;
        }

        /// <summary>
        /// Maps a tier to its configured fractional satiety change; all modifier methods below end
        /// here.
        /// </summary>
        public float GetTierModifier(FoodPreferenceTier tier)
        {
            return config.GetModifier(tier);
        }

        public float GetIngredientModifier(IPlayer player, string ingredientCode)
        {
            return GetTierModifier(GetTier(player, ingredientCode));
        }

        /// <summary>
        /// Resolves with the meal-ingredient rules first, so raw fish takes its cooked
        /// counterpart's tier when one exists; the result is the single configured tier modifier
        /// for the resolved code.
        /// </summary>
        public float GetIngredientTotalModifier(IPlayer player, string ingredientCode)
        {
            var resolvedCode = ResolveIngredientCode(player, ingredientCode);
            float totalModifier = GetIngredientModifier(player, resolvedCode!);
            return totalModifier;
        }

        /// <summary>
        /// Excluded stacks and null stacks give 0, meaning no satiety change. Stacks with
        /// ingredients first try the full meal calculation; if that yields nothing the stack's own
        /// code is scored as a single food, exactly as for stacks without ingredients.
        /// </summary>
        public float GetStackModifier(IPlayer player, ItemStack stack, IWorldAccessor world)
        {
            if (stack == null) return 0f;
            if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(stack, world)) return 0f;

            if (FoodPreferenceUtility.HasIngredients(stack))
            {
                var mealModifier = GetMealModifier(player, stack, world);
                if (mealModifier.HasValue)
                {
                    return mealModifier.Value;
                }

                return GetIngredientTotalModifier(player, FoodPreferenceUtility.IngredientCode(stack));
            }

            return GetIngredientTotalModifier(player, FoodPreferenceUtility.IngredientCode(stack));
        }

        /// <summary>
        /// The stack is wrapped in a DummySlot because the satiety calculator works from a slot;
        /// any exception during the calculation becomes null, which sends GetStackModifier to the
        /// single-food fallback.
        /// </summary>
        public float? GetMealModifier(IPlayer player, ItemStack mealStack, IWorldAccessor world)
        {
            if (mealStack?.Collectible == null) return null;

            var mealBlock = new DummySlot(mealStack);
            try
            {
                if (FoodPreferenceSatietyCalculator.TryGetMealSatietyInfo(
                    mealStack.Collectible,
                    mealBlock,
                    world,
                    player,
                    this,
                    out var satietyInfo))
                {
                    return satietyInfo.Modifier;
                }
            }
            catch
            {
                return null;
            }

            return null;
        }

        public float GetMealModifier(IPlayer player, IEnumerable<ItemStack> ingredients)
        {
            return GetMealModifier(player, ingredients, null);
        }
        /// <summary>
        /// Computes a satiety-weighted average modifier: each ingredient's weight is its satiety
        /// (or stack size), its adjusted weight applies its tier modifier, and the result is
        /// adjusted total over base total minus one. Example: weights 2 and 3 with modifiers +0.2
        /// and -0.1 give (2.4 + 2.7) / 5 - 1 = 0.02. Empty input or a zero total weight returns 0.
        /// </summary>
        public float GetMealModifier(IPlayer player, IEnumerable<ItemStack> ingredients, IWorldAccessor? world)
        {
            // Fetched once so each ingredient resolves against the same tree; a missing tree still
            // lets codes resolve to their normalized form.
            var tree = GetPreferencesTree(player);
            float totalBase = 0f;
            float totalAdjusted = 0f;

            foreach (var ingredient in ingredients)
            {
                var code = ResolveMealIngredientCode(
                    tree,
                    FoodPreferenceUtility.IngredientCode(ingredient));
                if (string.IsNullOrWhiteSpace(code)) continue;

                float baseSatiety = GetIngredientContributionWeight(ingredient, world);
                if (baseSatiety <= 0f) continue;

                totalBase += baseSatiety;
                // Excluded ingredients still add their unmodified weight to both totals, so they
                // dilute the other ingredients' effect instead of dropping out; this check runs
                // only when a world is given.
                if (world != null && HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(ingredient, world))
                {
                    totalAdjusted += baseSatiety;
                    continue;
                }

                totalAdjusted += ApplyIngredientModifier(baseSatiety, GetIngredientTotalModifier(player, code));
            }

            if (totalBase <= 0f) return 0f;

            return (totalAdjusted / totalBase) - 1f;
        }

        /// <summary>
        /// Prefers the satiety reported by BlockMeal's ingredient nutrition lookup; without a
        /// world, without positive satiety, or on an exception it falls back to the stack size with
        /// a floor of 1, so a zero-size stack still weighs 1.
        /// </summary>
        private static float GetIngredientContributionWeight(ItemStack ingredient, IWorldAccessor? world)
        {
            if (world != null)
            {
                try
                {
                    var nutritionProperties = BlockMeal.GetIngredientStackNutritionProperties(world, ingredient, null);
                    if (nutritionProperties != null && nutritionProperties.Satiety > 0f)
                    {
                        return nutritionProperties.Satiety;
                    }
                }
                catch
                {
                    return Math.Max(1, ingredient.StackSize);
                }
            }

            return Math.Max(1, ingredient.StackSize);
        }

        /// <summary>
        /// Get the modifier for a single meal ingredient.
        /// </summary>
        public float GetMealIngredientModifier(IPlayer player, string ingredientCode)
        {
            // Uses meal resolution, so a raw fish code takes the tier of a cooked counterpart that
            // has one before its own.
            return GetTierModifier(GetMealIngredientTier(player, ingredientCode));
        }

        /// <summary>
        /// Helper for calculating adjusted saturation for a single nutrition contribution.
        /// </summary>
        public static float ApplyIngredientModifier(float baseSatiety, float modifier)
        {
            return baseSatiety * (1f + modifier);
        }

        public bool IsAcquiredTasteEnabled()
        {
            return GetActiveConfig().EnableAcquiredTaste;
        }

        public bool IsFoodCravingsEnabled()
        {
            return GetActiveConfig().EnableFoodCravings;
        }

        public bool IsFoodCravingRewardsEnabled()
        {
            return GetActiveConfig().EnableFoodCravingRewards;
        }

        /// <summary>
        /// Only the two negative tiers are eligible; ApplyAcquiredTasteProgress deletes stored
        /// progress for foods in any other tier.
        /// </summary>
        public bool CanGainAcquiredTaste(FoodPreferenceTier tier)
        {
            return tier == FoodPreferenceTier.Disliked || tier == FoodPreferenceTier.Hated;
        }

        public float GetAcquiredTasteThreshold(FoodPreferenceTier tier)
        {
            var activeConfig = GetActiveConfig();
            return GetAcquiredTasteThresholdForTier(activeConfig, tier);
        }

        /// <summary>
        /// Reads the lifetime total from the current tree or, when that is absent, the legacy one,
        /// trying the resolved code, then the normalized code, then any key that normalizes to
        /// either; stored negatives read as 0 and a missing entry as 0.
        /// </summary>
        public float GetAcquiredTasteCount(IPlayer player, string ingredientCode)
        {
            if (string.IsNullOrWhiteSpace(ingredientCode)) return 0f;

            var countsTree = GetAcquiredTasteCountsTree(player);
            if (countsTree == null) return 0f;

            var preferenceTree = GetPreferencesTree(player);
            var normalized = FoodPreferenceUtility.NormalizeFoodCode(ingredientCode);
            var resolved = ResolveMealIngredientCode(preferenceTree, normalized) ?? normalized;
            return GetIngredientFloatValue(countsTree, resolved, normalized, 0f);
        }

        /// <summary>
        /// Returns default values when the feature is off, the tier cannot progress, the code is
        /// blank or the tier's threshold is zero. Window progress counts only when its stored
        /// window index equals the current one, so progress from an earlier window reads as 0 here
        /// without being rewritten. Totals are clamped to the threshold and window values to the
        /// window cap for display.
        /// </summary>
        public AcquiredTasteProgressInfo GetAcquiredTasteProgressInfo(IPlayer player, string ingredientCode, FoodPreferenceTier tier)
        {
            if (!IsAcquiredTasteEnabled() || !CanGainAcquiredTaste(tier) || string.IsNullOrWhiteSpace(ingredientCode))
            {
                return default;
            }

            var activeConfig = GetActiveConfig();
            var threshold = GetAcquiredTasteThresholdForTier(activeConfig, tier);
            if (threshold <= 0f) return default;

            var windowHours = GetAcquiredTasteWindowHours(activeConfig);
            var windowCap = GetAcquiredTasteWindowCap(activeConfig, threshold);
            var totalHours = GetCurrentInGameHours();
            var currentWindowIndex = GetCurrentAcquiredTasteWindowIndex(activeConfig, totalHours);
            // Time left until the current acquired-taste window ends and a fresh window cap
            // becomes available.
            var windowRefreshHoursRemaining = GetWindowRefreshHoursRemaining(activeConfig, currentWindowIndex, totalHours);
            var preferenceTree = GetPreferencesTree(player);
            var normalized = FoodPreferenceUtility.NormalizeFoodCode(ingredientCode);
            var resolved = ResolveMealIngredientCode(preferenceTree, normalized) ?? normalized;

            float total = 0f;
            var countsTree = GetAcquiredTasteCountsTree(player);
            if (countsTree != null)
            {
                total = GetIngredientFloatValue(countsTree, resolved, normalized, 0f);
            }

            float windowValue = 0f;
            var windowProgressTree = GetAcquiredTasteWindowProgressTree(player);
            var windowIndexTree = GetAcquiredTasteWindowIndexTree(player);
            if (windowProgressTree != null && windowIndexTree != null)
            {
                int windowIndex = GetIngredientIntValue(windowIndexTree, resolved, normalized, int.MinValue);
                if (windowIndex == currentWindowIndex)
                {
                    windowValue = GetIngredientFloatValue(windowProgressTree, resolved, normalized, 0f);
                }
            }

            return new AcquiredTasteProgressInfo(
                Math.Clamp(total, 0f, threshold),
                threshold,
                Math.Clamp(windowValue, 0f, windowCap),
                windowCap,
                windowHours,
                windowRefreshHoursRemaining);
        }

        /// <summary>
        /// acceptedBaseSaturation is the unmodified saturation the player actually took in. A
        /// single food credits all of it to one code; a meal turns it into the fraction of the
        /// serving eaten and spreads that over its ingredients by their base satiety.
        /// </summary>
        public void RecordAcquiredTasteFromSaturation(IPlayer player, ItemStack consumedStack, IWorldAccessor world, float acceptedBaseSaturation)
        {
            if (consumedStack == null || acceptedBaseSaturation <= 0f) return;
            if (!TryGetAcquiredTasteConfig(out var activeConfig)) return;
            if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(consumedStack, world)) return;

            if (!FoodPreferenceUtility.HasIngredients(consumedStack))
            {
                RecordAcquiredTasteForIngredient(
                    player,
                    FoodPreferenceUtility.IngredientCode(consumedStack),
                    acceptedBaseSaturation);
                return;
            }

            // Meal handling needs the collectible to compute per-ingredient satiety details;
            // without it nothing is recorded.
            if (consumedStack.Collectible == null) return;

            var mealBlock = new DummySlot(consumedStack);
            if (!FoodPreferenceSatietyCalculator.TryGetMealSatietyDetails(
                consumedStack.Collectible,
                mealBlock,
                world,
                player,
                this,
                out var details))
            {
                return;
            }

            // A meal with no base satiety or no ingredient adjustments gives nothing to
            // distribute, and dividing by zero base is avoided.
            if (details.BaseSatiety <= 0f || details.Adjustments.Count == 0) return;

            // Example: a meal whose base satiety is 12 with 3 accepted gives a fraction of 0.25;
            // accepting more than the base clamps to a whole serving.
            var servingFractionConsumed = Math.Clamp(acceptedBaseSaturation / details.BaseSatiety, 0f, 1f);
            if (servingFractionConsumed <= 0f) return;

            RecordAcquiredTasteForMeal(
                player,
                details.Adjustments,
                servingFractionConsumed);
        }

        /// <summary>
        /// Groups the consumed base satiety by resolved code before applying progress, so an
        /// ingredient that appears in several adjustments is credited once with the summed amount.
        /// Adjustments marked as not counting for preferences, excluded ingredients and blank codes
        /// are skipped.
        /// </summary>
        public void RecordAcquiredTasteForMeal(
            IPlayer player,
            IEnumerable<FoodPreferenceNutritionAdjustment> adjustments,
            float servingFractionConsumed)
        {
            if (servingFractionConsumed <= 0f) return;
            if (!TryGetAcquiredTasteConfig(out var activeConfig)) return;

            var tree = GetPreferencesTree(player);
            // Progress is tied to stored tiers, so a player without a preferences tree gains
            // nothing.
            if (tree == null) return;

            var consumedSaturationByCode = new Dictionary<string, float>(StringComparer.Ordinal);
            foreach (var adjustment in adjustments)
            {
                var ingredient = adjustment.Ingredient;
                if (ingredient == null) continue;
                if (!adjustment.CountsForPreferences) continue;
                if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(ingredient, api.World)) continue;

                var code = ResolveMealIngredientCode(
                    tree,
                    FoodPreferenceUtility.IngredientCode(ingredient));
                if (string.IsNullOrWhiteSpace(code)) continue;

                // Negative base satiety is treated as 0 before scaling by the eaten fraction; e.g.
                // base 4 at fraction 0.25 credits 1.
                var baseSatiety = Math.Max(0f, adjustment.BaseSatiety) * servingFractionConsumed;
                if (baseSatiety <= 0f) continue;

                if (consumedSaturationByCode.TryGetValue(code, out var existing))
                {
                    consumedSaturationByCode[code] = existing + baseSatiety;
                }
                else
                {
                    consumedSaturationByCode[code] = baseSatiety;
                }
            }

            ApplyAcquiredTasteProgress(player, consumedSaturationByCode, activeConfig);
        }

        /// <summary>
        /// Record a consumed stack in the player's discovery and miss/hit tracking.
        /// </summary>
        public void RecordConsumption(IPlayer player, ItemStack consumedStack, IWorldAccessor world)
        {
            if (consumedStack == null) return;
            if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(consumedStack, world)) return;

            if (FoodPreferenceUtility.HasIngredients(consumedStack))
            {
                var ingredients = FoodPreferenceUtility.ReadIngredients(consumedStack, world);
                if (ingredients.Count > 0)
                {
                    RecordIngredientConsumption(player, ingredients);
                    return;
                }
            }

            DiscoverAndLog(player, FoodPreferenceUtility.IngredientCode(consumedStack), consumedStack);
            if (player is IServerPlayer serverPlayer)
            {
                UpdateCravingsForPlayer(serverPlayer);
            }
        }

        /// <summary>
        /// Record discovery/tracking for a meal's ingredients.
        /// </summary>
        public void RecordIngredientConsumption(IPlayer player, IEnumerable<ItemStack> ingredients)
        {
            var tree = GetPreferencesTree(player);
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var ingredient in ingredients)
            {
                if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(ingredient, api.World)) continue;

                var code = ResolveMealIngredientCode(
                    tree,
                    FoodPreferenceUtility.IngredientCode(ingredient));
                if (string.IsNullOrWhiteSpace(code)) continue;
                // Deduplication is on the resolved code, so a raw and a cooked form that resolve
                // to the same key are counted once.
                if (!seen.Add(code)) continue;

                DiscoverAndLog(player, code, ingredient);
            }

            // Cravings are updated after discovery so newly discovered foods can already be
            // candidates in this update.
            if (player is IServerPlayer serverPlayer)
            {
                UpdateCravingsForPlayer(serverPlayer);
            }
        }

        /// <summary>
        /// Resolves without the meal rule, then checks the resolved code and, if different, the
        /// normalized code, each also against stored keys that normalize to the same text. When a
        /// raw code has no tier but a cooked variant does, the cooked variant's discovery flag
        /// answers for it.
        /// </summary>
        public bool IsDiscovered(IPlayer player, string ingredientCode)
        {
            if (string.IsNullOrWhiteSpace(ingredientCode)) return false;

            var normalizedCode = FoodPreferenceUtility.NormalizeFoodCode(ingredientCode);
            var resolvedPreferenceCode = ResolvePreferenceCode(GetPreferencesTree(player), normalizedCode);
            var tree = GetDiscoveredTree(player);
            if (tree == null) return false;

            if (IsDiscoveredInTree(tree, resolvedPreferenceCode)) return true;
            if (!string.Equals(resolvedPreferenceCode, normalizedCode, StringComparison.Ordinal)
                && IsDiscoveredInTree(tree, normalizedCode)) return true;
            return false;
        }

        /// <summary>
        /// Excluded and blank codes are ignored, so an empty or fully excluded list returns true.
        /// Codes are resolved with meal rules here and resolved again inside IsDiscovered.
        /// </summary>
        public bool AreAllIngredientsDiscovered(IPlayer player, IEnumerable<ItemStack> ingredients)
        {
            var tree = GetPreferencesTree(player);
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var ingredient in ingredients)
            {
                if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(ingredient, api.World)) continue;

                var code = ResolveMealIngredientCode(
                    tree,
                    FoodPreferenceUtility.IngredientCode(ingredient));
                if (string.IsNullOrWhiteSpace(code)) continue;
                if (!seen.Add(code)) continue;
                if (!IsDiscovered(player, code)) return false;
            }

            return true;
        }

        /// <summary>
        /// Hides nutrition when compatibility is detected and at least one relevant food preference
        /// is still undiscovered; a missing player, stack, collectible or world turns hiding off.
        /// </summary>
        public bool ShouldHideNutritionForForagersGamble(IPlayer player, ItemStack stack, IWorldAccessor world)
        {
            if (!IsForagersGambleCompatibilityEnabled || player == null || stack?.Collectible == null || world == null)
            {
                return false;
            }

            return !AreFoodPreferencesDiscoveredForStack(player, stack, world);
        }

        public bool ShouldSuppressFoodPreferenceSatietyTooltip(IPlayer player, ItemStack stack, IWorldAccessor world)
        {
            return ShouldHideNutritionForForagersGamble(player, stack, world);
        }

        /// <summary>
        /// Either condition hides the food: ForagersGamble reporting a relevant part unknown, or
        /// this service's own discovery being incomplete for the stack.
        /// </summary>
        public bool ShouldHideFoodIdentityForForagersGamble(IPlayer player, ItemStack stack, IWorldAccessor world)
        {
            if (!IsForagersGambleCompatibilityEnabled || player == null || stack?.Collectible == null || world == null)
            {
                return false;
            }

            return IsHiddenByForagersGamble(player, stack, world) || !AreFoodPreferencesDiscoveredForStack(player, stack, world);
        }

        /// <summary>
        /// True when the constructor flag, the mod system's static flag, or either type found by
        /// name in a loaded assembly says so; when both flags are false each read scans the loaded
        /// assemblies.
        /// </summary>
        public bool IsForagersGambleCompatibilityEnabled =>
            isForagersGambleLoaded ||
            FoodPreferencesModSystem.IsForagersGambleLoaded ||
            FindForagersGambleType("ForagersGamble.ForagersGambleModSystem") != null ||
            FindForagersGambleType("ForagersGamble.Knowledge") != null;

        /// <summary>
        /// Missing tree, blank code or a code without any matching tier entry all give Neutral.
        /// </summary>
        public FoodPreferenceTier GetMealIngredientTier(IPlayer player, string ingredientCode)
        {
            if (string.IsNullOrWhiteSpace(ingredientCode)) return FoodPreferenceTier.Neutral;
            var tree = GetPreferencesTree(player);
            if (tree == null) return FoodPreferenceTier.Neutral;

            var resolvedCode = ResolveMealIngredientCode(tree, ingredientCode);
            if (string.IsNullOrWhiteSpace(resolvedCode)) return FoodPreferenceTier.Neutral;
            return TryGetTierFromTree(tree, resolvedCode, out var tier) ? tier : FoodPreferenceTier.Neutral;
        }

        /// <summary>
        /// Lists only foods that are discovered, resolve to a collectible, are not excluded and are
        /// not hidden by ForagersGamble, sorted case-insensitively by display name with a fresh
        /// one-item stack each. BuildCravingCandidates draws its candidates from this list.
        /// </summary>
        public List<FoodPreferenceListEntry> GetListEntries(IPlayer player, IWorldAccessor world)
        {
            var entries = new List<FoodPreferenceListEntry>();
            var preferences = GetPreferences(player);

            foreach (var pref in preferences)
            {
                if (!IsDiscovered(player, pref.Key)) continue;
                var collectible = FoodPreferenceUtility.ResolveCollectible(world, pref.Key);
                if (collectible == null) continue;

                var stack = new ItemStack(collectible, 1);
                if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(stack, world)) continue;
                if (ShouldHideFoodIdentityForForagersGamble(player, stack, world)) continue;
                entries.Add(new FoodPreferenceListEntry(pref.Key, pref.Value, stack, stack.GetName()));
            }

            entries.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            return entries;
        }

        public string? ResolveIngredientCode(IPlayer player, string ingredientCode)
        {
            if (string.IsNullOrWhiteSpace(ingredientCode)) return null;
            return ResolveMealIngredientCode(GetPreferencesTree(player), ingredientCode);
        }

        /// <summary>
        /// Returns the entries TryReadCravingEntry accepts at this moment; expired, unreadable,
        /// hidden or newly disliked entries are left out of the result but stay stored until
        /// RemoveExpiredCravings or a satisfying meal deletes them.
        /// </summary>
        public IReadOnlyList<FoodCravingEntry> GetActiveCravings(IPlayer player, IWorldAccessor world)
        {
            if (!IsFoodCravingsEnabled())
            {
                return Array.Empty<FoodCravingEntry>();
            }

            var activeTree = GetActiveCravingsTree(player);
            if (activeTree == null) return Array.Empty<FoodCravingEntry>();
            return ReadActiveCravings(activeTree, world, GetCurrentInGameHours(), player);
        }

        public bool HasActiveCraving(IPlayer player, string normalizedIngredientCode)
        {
            return TryGetCraving(player, normalizedIngredientCode) != null;
        }

        /// <summary>
        /// Tries the entry stored under the resolved request code first, then scans every entry and
        /// compares its stored code, so a craving stored under a different key is still found.
        /// </summary>
        public FoodCravingEntry? TryGetCraving(IPlayer player, string normalizedIngredientCode)
        {
            if (!IsFoodCravingsEnabled())
            {
                return null;
            }

            var activeTree = GetActiveCravingsTree(player);
            if (activeTree == null || string.IsNullOrWhiteSpace(normalizedIngredientCode))
            {
                return null;
            }

            var resolvedRequestCode = ResolveIngredientCode(player, normalizedIngredientCode);
            if (string.IsNullOrWhiteSpace(resolvedRequestCode))
            {
                return null;
            }

            var currentHours = GetCurrentInGameHours();
            if (TryReadCravingEntry(activeTree, resolvedRequestCode, api.World, currentHours, player, out var craving))
            {
                return craving;
            }

            foreach (var key in activeTree)
            {
                if (!TryReadCravingEntry(activeTree, key.Key, api.World, currentHours, player, out var entry))
                {
                    continue;
                }

                if (string.Equals(entry.Code, resolvedRequestCode, StringComparison.Ordinal))
                {
                    return entry;
                }
            }

            return null;
        }

        public float GetCravingBonus(IPlayer player, string normalizedIngredientCode)
        {
            return 0f;
        }

        /// <summary>
        /// A stored reward that is expired or unreadable gives null here but is only removed by
        /// ExpireFoodCravingReward or UpdateCravingsForPlayer.
        /// </summary>
        public FoodCravingRewardInfo? GetActiveFoodCravingReward(IPlayer player)
        {
            if (!IsFoodCravingRewardsEnabled())
            {
                return null;
            }

            var rewardTree = GetActiveRewardTree(player);
            if (rewardTree == null)
            {
                return null;
            }

            return TryReadActiveReward(rewardTree, GetCurrentInGameHours(), out var reward) ? reward : null;
        }

        /// <summary>
        /// Counts true flags in the discovered tree; false or non-bool entries are skipped, and a
        /// missing tree gives 0.
        /// </summary>
        public int GetFoodCravingRewardDurationFoodCount(IPlayer player)
        {
            var discoveredTree = GetDiscoveredTree(player);
            if (discoveredTree == null)
            {
                return 0;
            }

            int discoveredCount = 0;
            foreach (var entry in discoveredTree)
            {
                if (entry.Value is BoolAttribute boolAttribute && boolAttribute.value)
                {
                    discoveredCount++;
                }
            }

            return discoveredCount;
        }

        /// <summary>
        /// Example: 10 discovered foods give 24 + 10 × 0.6 = 30 hours, which at 24 hours per day is
        /// 1.25 days; the 48-hour cap is reached at 40 discovered foods.
        /// </summary>
        public float GetFoodCravingRewardDurationDays(IPlayer player)
        {
            var discoveredCount = Math.Max(0, GetFoodCravingRewardDurationFoodCount(player));
            var durationHours = Math.Min(
                RewardDurationMaxHours,
                RewardDurationBaseHours + (discoveredCount * RewardDurationHoursPerUndiscoveredFood));
            return durationHours / GetHoursPerInGameDay();
        }

        /// <summary>
        /// Writes back only when something expired, so calling this with nothing to remove leaves
        /// the watched attributes untouched.
        /// </summary>
        public void ExpireCravings(IPlayer player)
        {
            var watchedAttributes = player?.Entity?.WatchedAttributes;
            if (watchedAttributes == null) return;

            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey) as TreeAttribute;
            if (rootTree == null) return;

            var cravingsTree = rootTree.GetTreeAttribute(CravingsTreeKey) as TreeAttribute;
            var activeTree = cravingsTree?.GetTreeAttribute(ActiveCravingsTreeKey) as TreeAttribute;
            if (activeTree == null) return;

            var currentHours = GetCurrentInGameHours();
            if (!RemoveExpiredCravings(activeTree, currentHours)) return;

            // Each edited child is set back on its parent up to the root before the commit,
            // because the edits were made on trees read out of the watched attributes.
            cravingsTree!.SetAttribute(ActiveCravingsTreeKey, activeTree);
            rootTree.SetAttribute(CravingsTreeKey, cravingsTree);
            CommitRootTreeUpdate(watchedAttributes, rootTree);
        }

        /// <summary>
        /// Leaves a valid reward alone; an expired or unparsable reward has its stat modifiers
        /// removed and its subtree deleted.
        /// </summary>
        public void ExpireFoodCravingReward(IPlayer player)
        {
            var watchedAttributes = player?.Entity?.WatchedAttributes;
            if (player?.Entity?.World == null || watchedAttributes == null) return;

            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey) as TreeAttribute;
            var cravingsTree = rootTree?.GetTreeAttribute(CravingsTreeKey) as TreeAttribute;
            var rewardTree = cravingsTree?.GetTreeAttribute(ActiveRewardTreeKey) as TreeAttribute;
            if (rootTree == null || cravingsTree == null || rewardTree == null) return;

            if (TryReadActiveReward(rewardTree, GetCurrentInGameHours(), out _)) return;

            ClearCravingRewardEffects(player);
            cravingsTree.RemoveAttribute(ActiveRewardTreeKey);
            rootTree.SetAttribute(CravingsTreeKey, cravingsTree);
            CommitRootTreeUpdate(watchedAttributes, rootTree);
        }

        /// <summary>
        /// Server side only. In one pass it drops expired cravings, reconciles the stored reward
        /// with the config and clock, then makes one roll attempt for each roll window passed since
        /// the last update. Edits go into local trees and are committed once at the end, and only
        /// when something changed.
        /// </summary>
        public void UpdateCravingsForPlayer(IServerPlayer player)
        {
            if (player == null) return;
            if ((api.Side & EnumAppSide.Server) == 0 || api.World == null) return;

            var watchedAttributes = player.Entity?.WatchedAttributes;
            if (player.Entity?.World == null || watchedAttributes == null) return;

            var activeConfig = GetActiveConfig();
            var currentHours = GetCurrentInGameHours();
            var currentWindow = GetCurrentCravingRollWindow(activeConfig, currentHours);
            // Missing levels are created empty here and reach the watched attributes only if a
            // commit happens below.
            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey) as TreeAttribute ?? new TreeAttribute();
            var cravingsTree = rootTree.GetTreeAttribute(CravingsTreeKey) as TreeAttribute ?? new TreeAttribute();
            var activeTree = cravingsTree.GetTreeAttribute(ActiveCravingsTreeKey) as TreeAttribute ?? new TreeAttribute();
            var rewardTree = cravingsTree.GetTreeAttribute(ActiveRewardTreeKey) as TreeAttribute;
            var changed = RemoveExpiredCravings(activeTree, currentHours);
            var lastRollWindow = cravingsTree.GetInt(LastCravingRollWindowTreeKey, int.MinValue);

            // With rewards disabled in config, a stored reward is removed together with its stat
            // modifiers.
            if (!IsFoodCravingRewardsEnabled())
            {
                if (rewardTree != null)
                {
                    ClearCravingRewardEffects(player);
                    cravingsTree.RemoveAttribute(ActiveRewardTreeKey);
                    changed = true;
                }
            }
            else if (rewardTree != null)
            {
                if (!TryReadActiveReward(rewardTree, currentHours, out var reward))
                {
                    ClearCravingRewardEffects(player);
                    cravingsTree.RemoveAttribute(ActiveRewardTreeKey);
                    changed = true;
                }
                else
                {
                    bool rewardChanged = false;
                    // Effects are reapplied when an earlier attempt did not succeed, e.g. when the
                    // entity had no world at that moment.
                    if (!reward.EffectsApplied && ApplyRewardEffects(player, reward))
                    {
                        reward = reward with { EffectsApplied = true };
                        rewardChanged = true;
                    }

                    // Temporal stability is a one-time boost; AppliedOnce is set only when the
                    // boost changed the value, so a player at full stability keeps retrying on
                    // later updates until the reward expires.
                    if (reward.Type == FoodCravingRewardType.TemporalStability && !reward.AppliedOnce)
                    {
                        if (ApplyTemporalStabilityReward(player, activeConfig))
                        {
                            reward = reward with { AppliedOnce = true };
                            rewardChanged = true;
                        }
                    }

                    if (rewardChanged)
                    {
                        cravingsTree.SetAttribute(ActiveRewardTreeKey, CreateRewardTree(reward));
                        changed = true;
                    }
                }
            }

            // First update for this player: the current window becomes the baseline and nothing is
            // rolled, so world time that passed before the player was tracked produces no backlog.
            // Expirations and reward changes from above are committed with it.
            if (lastRollWindow == int.MinValue)
            {
                cravingsTree.SetInt(LastCravingRollWindowTreeKey, currentWindow);
                cravingsTree.SetAttribute(ActiveCravingsTreeKey, activeTree);
                rootTree.SetAttribute(CravingsTreeKey, cravingsTree);
                CommitRootTreeUpdate(watchedAttributes, rootTree);
                return;
            }

            if (activeConfig.CravingsPerInGameWeek > 0
                && activeConfig.EnableFoodCravings)
            {
                // Example: last window 10 and current window 13 roll windows 11, 12 and 13; if the
                // clock went backwards the count is 0. Each roll's random pick is seeded by its
                // own window index.
                var rollCount = Math.Max(0, currentWindow - lastRollWindow);
                rollCount = Math.Min(MaxCravingRollCatchUp, rollCount);
                for (var offset = 1; offset <= rollCount; offset++)
                {
                    var rollWindow = lastRollWindow + offset;
                    changed |= TryRollCraving(player, activeTree, rollWindow, currentHours, activeConfig);
                }
            }

            // Stored even when cravings are disabled, so turning them back on does not replay the
            // windows passed in between.
            if (currentWindow != lastRollWindow)
            {
                cravingsTree.SetInt(LastCravingRollWindowTreeKey, currentWindow);
                changed = true;
            }

            if (!changed) return;

            cravingsTree.SetAttribute(ActiveCravingsTreeKey, activeTree);
            rootTree.SetAttribute(CravingsTreeKey, cravingsTree);
            CommitRootTreeUpdate(watchedAttributes, rootTree);
        }

        /// <summary>
        /// Collects codes of ingredients the player accepted with positive adjusted satiety, in
        /// both normalized and resolved form, and removes active cravings matching any of them.
        /// After committing, a server player with rewards enabled gets at most one reward for the
        /// meal.
        /// </summary>
        public void SatisfyCravingsFromAcceptedIngredients(
            IPlayer player,
            IEnumerable<FoodPreferenceIngredientEffect> acceptedIngredientEffects)
        {
            if (!IsFoodCravingsEnabled())
            {
                return;
            }

            var watchedAttributes = player?.Entity?.WatchedAttributes;
            if (watchedAttributes == null) return;

            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey) as TreeAttribute;
            var cravingsTree = rootTree?.GetTreeAttribute(CravingsTreeKey) as TreeAttribute;
            var activeTree = cravingsTree?.GetTreeAttribute(ActiveCravingsTreeKey) as TreeAttribute;
            // Nothing to satisfy when the player has no stored cravings.
            if (rootTree == null || cravingsTree == null || activeTree == null || activeTree.Count == 0) return;

            var preferenceTree = rootTree.GetTreeAttribute(PreferencesTreeKey);
            var acceptedCodes = new HashSet<string>(StringComparer.Ordinal);

            foreach (var effect in acceptedIngredientEffects)
            {
                if (effect.AdjustedSatiety <= 0f || string.IsNullOrWhiteSpace(effect.Key)) continue;
                if (HydrateOrDiedrateCompatibility.ShouldExcludeCodeFromFoodPreferences(effect.Key, api.World)) continue;

                var normalizedCode = FoodPreferenceUtility.NormalizeFoodCode(effect.Key);
                if (!string.IsNullOrWhiteSpace(normalizedCode))
                {
                    acceptedCodes.Add(normalizedCode);
                }

                // Adding the resolved form too lets a raw ingredient satisfy a craving stored
                // under the cooked code its tier resolves to, since cravings are stored under
                // resolved codes.
                var resolvedCode = ResolveMealIngredientCode(preferenceTree, effect.Key);
                if (!string.IsNullOrWhiteSpace(resolvedCode))
                {
                    acceptedCodes.Add(resolvedCode);
                }
            }

            if (acceptedCodes.Count == 0) return;

            var fulfilledCodes = new List<string>();
            foreach (var code in acceptedCodes)
            {
                if (RemoveCravingByCode(activeTree, code))
                {
                    fulfilledCodes.Add(code);
                }
            }

            if (fulfilledCodes.Count == 0) return;

            cravingsTree.SetAttribute(ActiveCravingsTreeKey, activeTree);
            rootTree.SetAttribute(CravingsTreeKey, cravingsTree);
            CommitRootTreeUpdate(watchedAttributes, rootTree);

            if (player is not IServerPlayer serverPlayer || !IsFoodCravingRewardsEnabled())
            {
                return;
            }

            var shouldRollReward = false;
            // The first fulfilled code that no longer has a matching active craving triggers one
            // reward, however many cravings the meal fulfilled.
            foreach (var fulfilledCode in fulfilledCodes)
            {
                if (HasActiveCraving(player, fulfilledCode)) continue;
                var rewardType = RollFoodCravingReward(player);
                ApplyFoodCravingReward(serverPlayer, rewardType);
                shouldRollReward = true;
                break;
            }

            if (!shouldRollReward) return;
        }

        /// <summary>
        /// Picks uniformly among reward types, leaving out the last one granted when more than one
        /// type exists, so the same type does not come twice in a row. Uses the world's shared
        /// random source rather than a seeded one.
        /// </summary>
        public FoodCravingRewardType RollFoodCravingReward(IPlayer player)
        {
            var allRewards = Enum.GetValues<FoodCravingRewardType>().ToList();
            if (allRewards.Count == 0) return FoodCravingRewardType.Health;

            var lastReward = GetLastRewardType(player);
            if (lastReward.HasValue && allRewards.Count > 1)
            {
                allRewards.Remove(lastReward.Value);
            }

            var random = api.World.Rand;
            return allRewards[random.Next(allRewards.Count)];
        }

        /// <summary>
        /// Builds a reward from the current time and the discovered-food duration, replaces any
        /// active reward after clearing its modifiers, applies the effects and records the type so
        /// the next roll skips it. Rewards other than temporal stability start with AppliedOnce
        /// true, since only temporal stability has a one-time part.
        /// </summary>
        public void ApplyFoodCravingReward(IServerPlayer player, FoodCravingRewardType rewardType)
        {
            if (player == null || !IsFoodCravingRewardsEnabled() || (api.Side & EnumAppSide.Server) == 0 || api.World == null)
            {
                return;
            }

            var watchedAttributes = player.Entity?.WatchedAttributes;
            if (player.Entity?.World == null || watchedAttributes == null)
            {
                return;
            }

            var activeConfig = GetActiveConfig();
            var rewardDurationDays = GetFoodCravingRewardDurationDays(player);
            // Converts back to hours; with a normal calendar this equals the capped hour figure
            // computed in GetFoodCravingRewardDurationDays.
            var rewardDurationHours = rewardDurationDays * GetHoursPerInGameDay();
            var startedTotalHours = GetCurrentInGameHours();
            var reward = new FoodCravingRewardInfo(
                rewardType,
                startedTotalHours,
                startedTotalHours + rewardDurationHours,
                rewardDurationHours,
                rewardType != FoodCravingRewardType.TemporalStability,
                false);

            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey) as TreeAttribute ?? new TreeAttribute();
            var cravingsTree = rootTree.GetTreeAttribute(CravingsTreeKey) as TreeAttribute ?? new TreeAttribute();
            // Only the old modifiers are cleared here; the old reward subtree is overwritten
            // further down.
            if (cravingsTree.GetTreeAttribute(ActiveRewardTreeKey) is TreeAttribute)
            {
                ClearCravingRewardEffects(player);
            }

            if (rewardType == FoodCravingRewardType.TemporalStability && !reward.AppliedOnce)
            {
                if (ApplyTemporalStabilityReward(player, activeConfig))
                {
                    reward = reward with { AppliedOnce = true };
                }
            }

            // EffectsApplied stays false when the entity cannot take effects now, so
            // UpdateCravingsForPlayer retries later.
            if (ApplyRewardEffects(player, reward))
            {
                reward = reward with { EffectsApplied = true };
            }
            cravingsTree.SetString(LastRewardTypeTreeKey, rewardType.ToString());
            cravingsTree.SetAttribute(ActiveRewardTreeKey, CreateRewardTree(reward));
            rootTree.SetAttribute(CravingsTreeKey, cravingsTree);
            CommitRootTreeUpdate(watchedAttributes, rootTree);
        }

        /// <summary>
        /// Decodes stored tier integers; any other stored value, including 0, becomes Neutral.
        /// </summary>
        private static FoodPreferenceTier TierFromInt(int rawValue)
        {
            return rawValue switch
            {
                2 => FoodPreferenceTier.Favorite,
                1 => FoodPreferenceTier.Liked,
                -1 => FoodPreferenceTier.Disliked,
                -2 => FoodPreferenceTier.Hated,
                _ => FoodPreferenceTier.Neutral
            };
        }

        /// <summary>
        /// Adds at most one craving per call. It fails when five readable cravings are active or no
        /// candidate remains; candidates skip foods and food groups already craved, so active
        /// cravings differ in group. Expiry counts from the current time, not from the start of the
        /// rolled window.
        /// </summary>
        private bool TryRollCraving(IServerPlayer player, TreeAttribute activeTree, int rollWindow, double currentHours, FoodPreferencesConfig activeConfig)
        {
            var activeCravings = ReadActiveCravings(activeTree, api.World, currentHours, player);
            if (activeCravings.Count >= MaxActiveCravings) return false;

            var activeCodes = new HashSet<string>(activeCravings.Select(entry => entry.Code), StringComparer.Ordinal);
            var activeGroups = new HashSet<FoodCravingGroup>(activeCravings.Select(entry => entry.FoodGroup));
            var candidates = BuildCravingCandidates(player, activeCodes, activeGroups);
            if (candidates.Count == 0) return false;

            // Seeded by player UID, world seed and roll window, so the same window and the same
            // candidate list give the same pick.
            var random = new Random(BuildCravingSeed(player.PlayerUID, api.World.Seed, rollWindow));
            var candidate = candidates[random.Next(candidates.Count)];
            // Craving length in days has a floor of 0.01; e.g. 2 days at 24 hours per day expire
            // 48 hours after now.
            var cravingDurationHours = Math.Max(0.01f, activeConfig.CravingDurationInGameDays);
            var expiresTotalHours = currentHours + (cravingDurationHours * GetHoursPerInGameDay());
            var cravingTree = new TreeAttribute();
            cravingTree.SetString(CravingCodeTreeKey, candidate.Code);
            cravingTree.SetString(CravingFoodGroupTreeKey, candidate.Group.ToString());
            cravingTree.SetDouble(CravingCreatedTotalHoursTreeKey, currentHours);
            cravingTree.SetDouble(CravingExpiresTotalHoursTreeKey, expiresTotalHours);
            // Stored under the resolved code, which TryGetCraving looks up first.
            activeTree.SetAttribute(candidate.Code, cravingTree);
            return true;
        }

        /// <summary>
        /// Candidates come from the player's visible, discovered foods; Hated and Disliked foods,
        /// foods already craved, foods outside the five mapped groups and groups already craved are
        /// skipped.
        /// </summary>
        private List<FoodCravingCandidate> BuildCravingCandidates(
            IPlayer player,
            HashSet<string> activeCodes,
            HashSet<FoodCravingGroup> activeGroups)
        {
            var candidates = new List<FoodCravingCandidate>();
            foreach (var entry in GetListEntries(player, api.World))
            {
                if (entry.Tier == FoodPreferenceTier.Hated
                    || entry.Tier == FoodPreferenceTier.Disliked)
                {
                    continue;
                }

                var resolvedCode = ResolveIngredientCode(player, entry.Code);
                if (string.IsNullOrWhiteSpace(resolvedCode) || activeCodes.Contains(resolvedCode)) continue;
                if (!TryGetFoodGroup(entry.Stack, api.World, out var foodGroup)) continue;
                if (activeGroups.Contains(foodGroup)) continue;

                candidates.Add(new FoodCravingCandidate(resolvedCode, foodGroup, entry.Tier, entry.Name));
            }

            return candidates;
        }

        /// <summary>
        /// Arithmetic wraps on overflow inside unchecked; changing any factor changes the craving
        /// picks of every player.
        /// </summary>
        private static int BuildCravingSeed(string playerUid, int worldSeed, int rollWindow)
        {
            unchecked
            {
                var seed = worldSeed * 1315423911;
                seed ^= StableStringHash(playerUid);
                seed ^= rollWindow * 265443576;
                return seed;
            }
        }

        /// <summary>
        /// Splits the in-game week into CravingsPerInGameWeek equal windows, at least one per week,
        /// and returns the index of the window containing the time. Example: 24-hour days and 2
        /// cravings a week give 84-hour windows, so hour 200 falls in window 2. Non-finite or
        /// non-positive time gives window 0, and results beyond int range are clamped.
        /// </summary>
        private int GetCurrentCravingRollWindow(FoodPreferencesConfig activeConfig, double? totalInGameHours = null)
        {
            var cravingsPerWeek = Math.Max(1, activeConfig.CravingsPerInGameWeek);
            var weekHours = InGameDaysPerWeek * GetHoursPerInGameDay();
            var windowHours = Math.Max(0.01f, weekHours / cravingsPerWeek);
            var currentHours = totalInGameHours ?? GetCurrentInGameHours();
            if (double.IsNaN(currentHours) || double.IsInfinity(currentHours) || currentHours <= 0)
            {
                return 0;
            }

            var raw = Math.Floor(currentHours / windowHours);
            if (raw <= int.MinValue) return int.MinValue;
            if (raw >= int.MaxValue) return int.MaxValue;
            return (int)raw;
        }

        /// <summary>
        /// Maps the nutrition category to a craving group; excluded stacks, missing nutrition, a
        /// throwing lookup or any other category return false, and the out value of Fruit then
        /// carries no meaning.
        /// </summary>
        private static bool TryGetFoodGroup(ItemStack stack, IWorldAccessor world, out FoodCravingGroup foodGroup)
        {
            foodGroup = FoodCravingGroup.Fruit;
            if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(stack, world))
            {
                return false;
            }

            FoodNutritionProperties? nutrition;
            try
            {
                nutrition = stack.Collectible?.GetNutritionProperties(world, stack, null);
            }
            catch
            {
                return false;
            }

            if (nutrition == null) return false;

            foodGroup = nutrition.FoodCategory switch
            {
                EnumFoodCategory.Fruit => FoodCravingGroup.Fruit,
                EnumFoodCategory.Vegetable => FoodCravingGroup.Vegetable,
                EnumFoodCategory.Grain => FoodCravingGroup.Grain,
                EnumFoodCategory.Protein => FoodCravingGroup.Protein,
                EnumFoodCategory.Dairy => FoodCravingGroup.Dairy,
                _ => FoodCravingGroup.Fruit
            };

            return nutrition.FoodCategory is EnumFoodCategory.Fruit
                or EnumFoodCategory.Vegetable
                or EnumFoodCategory.Grain
                or EnumFoodCategory.Protein
                or EnumFoodCategory.Dairy;
        }

        /// <summary>
        /// Returns the readable, unexpired cravings sorted case-insensitively by display name;
        /// TryRollCraving counts these against the five-craving limit.
        /// </summary>
        private List<FoodCravingEntry> ReadActiveCravings(ITreeAttribute activeTree, IWorldAccessor world, double currentHours, IPlayer player)
        {
            var craving = new List<FoodCravingEntry>();
            foreach (var entry in activeTree)
            {
                if (!TryReadCravingEntry(activeTree, entry.Key, world, currentHours, player, out var cravingEntry)) continue;
                craving.Add(cravingEntry);
            }

            craving.Sort((left, right) => string.Compare(left.Name, right.Name, StringComparison.OrdinalIgnoreCase));
            return craving;
        }

        /// <summary>
        /// Validates a stored craving against the current world and player: it must be unexpired,
        /// have a parseable group, resolve to a collectible that is neither excluded nor hidden,
        /// still map to a food group and not have become Hated or Disliked. The stored group text
        /// only has to parse; the returned group comes from current nutrition data.
        /// </summary>
        private bool TryReadCravingEntry(
            ITreeAttribute activeTree,
            string key,
            IWorldAccessor world,
            double currentHours,
            IPlayer player,
            out FoodCravingEntry craving)
        {
            craving = default;
            var cravingTree = activeTree.GetTreeAttribute(key);
            if (cravingTree == null)
            {
                return false;
            }

            var code = cravingTree.GetString(CravingCodeTreeKey);
            // Entries without a stored code fall back to their tree key.
            if (string.IsNullOrWhiteSpace(code))
            {
                code = key;
            }

            code = FoodPreferenceUtility.NormalizeFoodCode(code);
            var createdTotalHours = cravingTree.GetDouble(CravingCreatedTotalHoursTreeKey, 0d);
            var expiresTotalHours = cravingTree.GetDouble(CravingExpiresTotalHoursTreeKey, 0d);
            // A missing expiry reads as 0, so such an entry counts as expired.
            if (expiresTotalHours <= currentHours)
            {
                return false;
            }

            var foodGroupText = cravingTree.GetString(CravingFoodGroupTreeKey);
            if (!Enum.TryParse<FoodCravingGroup>(foodGroupText, true, out var groupFromTree))
            {
                return false;
            }

            var collectible = FoodPreferenceUtility.ResolveCollectible(world, code);
            if (collectible == null)
            {
                return false;
            }

            var stack = new ItemStack(collectible, 1);
            if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(stack, world))
            {
                return false;
            }
            if (ShouldHideFoodIdentityForForagersGamble(player, stack, world))
            {
                return false;
            }

            var foodGroup = groupFromTree;
            if (!TryGetFoodGroup(stack, world, out var currentGroup))
            {
                return false;
            }

            foodGroup = currentGroup;

            var tier = GetTier(player, code);
            if (tier == FoodPreferenceTier.Hated
                || tier == FoodPreferenceTier.Disliked)
            {
                return false;
            }

            craving = new FoodCravingEntry(
                code,
                stack.GetName(),
                foodGroup,
                tier,
                createdTotalHours,
                expiresTotalHours,
                stack);
            return true;
        }

        /// <summary>
        /// Matches the key equal to the normalized code plus any entry whose stored code normalizes
        /// to it, collecting keys during the scan and removing them afterwards so the tree is not
        /// modified while it is enumerated.
        /// </summary>
        private static bool RemoveCravingByCode(TreeAttribute activeTree, string code)
        {
            var normalized = FoodPreferenceUtility.NormalizeFoodCode(code);
            var removed = false;
            var candidateCodes = new List<string>();
            if (activeTree.HasAttribute(normalized))
            {
                candidateCodes.Add(normalized);
            }

            foreach (var key in activeTree)
            {
                var cravingTree = activeTree.GetTreeAttribute(key.Key);
                if (cravingTree == null) continue;

                var storedCode = cravingTree.GetString(CravingCodeTreeKey, key.Key);
                if (!string.Equals(FoodPreferenceUtility.NormalizeFoodCode(storedCode), normalized, StringComparison.Ordinal))
                {
                    continue;
                }

                if (!candidateCodes.Contains(key.Key, StringComparer.Ordinal))
                {
                    candidateCodes.Add(key.Key);
                }
            }

            if (candidateCodes.Count == 0)
            {
                return removed;
            }

            foreach (var key in candidateCodes)
            {
                activeTree.RemoveAttribute(key);
            }

            removed = true;
            return removed;
        }

        /// <summary>
        /// Entries that are not trees and entries at or past their expiry are removed; the return
        /// value lets callers skip committing when nothing changed.
        /// </summary>
        private static bool RemoveExpiredCravings(TreeAttribute activeTree, double currentHours)
        {
            var expired = new List<string>();
            foreach (var key in activeTree)
            {
                var cravingTree = activeTree.GetTreeAttribute(key.Key);
                if (cravingTree == null)
                {
                    expired.Add(key.Key);
                    continue;
                }

                var expiresTotalHours = cravingTree.GetDouble(CravingExpiresTotalHoursTreeKey, 0d);
                if (expiresTotalHours <= currentHours) expired.Add(key.Key);
            }

            if (expired.Count == 0) return false;
            foreach (var key in expired)
            {
                activeTree.RemoveAttribute(key);
            }

            return true;
        }

        /// <summary>
        /// Returns null when nothing was recorded or the stored text no longer parses as a reward
        /// type.
        /// </summary>
        private FoodCravingRewardType? GetLastRewardType(IPlayer player)
        {
            var watchedAttributes = player?.Entity?.WatchedAttributes;
            if (watchedAttributes == null) return null;
            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey);
            var cravingsTree = rootTree?.GetTreeAttribute(CravingsTreeKey);
            var lastRewardText = cravingsTree?.GetString(LastRewardTypeTreeKey);
            if (string.IsNullOrWhiteSpace(lastRewardText)) return null;
            return Enum.TryParse<FoodCravingRewardType>(lastRewardText, true, out var rewardType)
                ? rewardType
                : null;
        }

        /// <summary>
        /// Rejects unparsable types, non-positive durations and expired rewards. A missing stored
        /// duration is rebuilt as expiry minus start. AppliedOnce defaults to true for types other
        /// than temporal stability, matching how ApplyFoodCravingReward creates them.
        /// </summary>
        private static bool TryReadActiveReward(
            ITreeAttribute rewardTree,
            double currentHours,
            out FoodCravingRewardInfo reward)
        {
            reward = default;

            var rewardTypeText = rewardTree.GetString(RewardTypeTreeKey);
            if (string.IsNullOrWhiteSpace(rewardTypeText)
                || !Enum.TryParse<FoodCravingRewardType>(rewardTypeText, true, out var rewardType))
            {
                return false;
            }

            var startedTotalHours = rewardTree.GetDouble(RewardStartedTotalHoursTreeKey, 0d);
            var expiresTotalHours = rewardTree.GetDouble(RewardExpiresTotalHoursTreeKey, 0d);
            var durationHours = rewardTree.GetDouble(RewardDurationHoursTreeKey, 0d);
            if (durationHours <= 0 && expiresTotalHours > startedTotalHours)
            {
                durationHours = expiresTotalHours - startedTotalHours;
            }

            if (durationHours <= 0 || expiresTotalHours <= currentHours)
            {
                return false;
            }

            reward = new FoodCravingRewardInfo(
                rewardType,
                startedTotalHours,
                expiresTotalHours,
                durationHours,
                rewardTree.GetBool(RewardAppliedOnceTreeKey, rewardType != FoodCravingRewardType.TemporalStability),
                rewardTree.GetBool(RewardEffectsAppliedTreeKey));
            return true;
        }

        /// <summary>
        /// Writes exactly the fields TryReadActiveReward reads, under the same keys, so a reward
        /// round-trips through storage.
        /// </summary>
        private static TreeAttribute CreateRewardTree(FoodCravingRewardInfo reward)
        {
            var rewardTree = new TreeAttribute();
            rewardTree.SetString(RewardTypeTreeKey, reward.Type.ToString());
            rewardTree.SetDouble(RewardStartedTotalHoursTreeKey, reward.StartedTotalHours);
            rewardTree.SetDouble(RewardExpiresTotalHoursTreeKey, reward.ExpiresTotalHours);
            rewardTree.SetDouble(RewardDurationHoursTreeKey, reward.DurationHours);
            rewardTree.SetBool(RewardAppliedOnceTreeKey, reward.AppliedOnce);
            rewardTree.SetBool(RewardEffectsAppliedTreeKey, reward.EffectsApplied);
            return rewardTree;
        }

        /// <summary>
        /// Removes reward stat modifiers and marks the health behavior dirty so the max health
        /// change is recomputed.
        /// </summary>
        private void ClearCravingRewardEffects(IPlayer player)
        {
            var entity = player?.Entity;
            if (entity?.World == null || entity.WatchedAttributes == null) return;

            ClearCravingRewardStatModifiers(entity);
            entity.GetBehavior<EntityBehaviorHealth>()?.MarkDirty();
        }

        /// <summary>
        /// Removes the four reward stats under both the current per-reward sources and the legacy
        /// shared source, whatever reward is active, so switching rewards leaves no leftover
        /// modifier.
        /// </summary>
        private static void ClearCravingRewardStatModifiers(Entity entity)
        {
            entity.Stats
                .Remove("maxhealthExtraPoints", CravingHealthStatSource)
                .Remove("miningSpeedMul", CravingToolSpeedStatSource)
                .Remove("hungerrate", CravingHungerStatSource)
                .Remove("healingeffectivness", CravingHealingStatSource)
                .Remove("maxhealthExtraPoints", LegacyCravingRewardStatSource)
                .Remove("miningSpeedMul", LegacyCravingRewardStatSource)
                .Remove("hungerrate", LegacyCravingRewardStatSource)
                .Remove("healingeffectivness", LegacyCravingRewardStatSource);
        }

        /// <summary>
        /// Clears all reward modifiers first, then sets the one matching the reward type; temporal
        /// stability sets no stat and still returns true, its boost being handled by
        /// ApplyTemporalStabilityReward. Hunger drain is applied as a negative hungerrate modifier.
        /// </summary>
        private bool ApplyRewardEffects(IPlayer player, FoodCravingRewardInfo reward)
        {
            var entity = player?.Entity;
            if (!IsFoodCravingRewardsEnabled() || entity?.World == null || entity.WatchedAttributes == null)
            {
                return false;
            }

            var activeConfig = GetActiveConfig();
            var stats = entity.Stats;
            ClearCravingRewardStatModifiers(entity);

            switch (reward.Type)
            {
                case FoodCravingRewardType.Health:
                    stats.Set("maxhealthExtraPoints", CravingHealthStatSource, activeConfig.FoodCravingHealthBonus, true);
                    // Logs a warning instead of failing when the health behavior is missing, since
                    // the max health modifier is still set but cannot be recomputed through the
                    // behavior.
                    if (entity.GetBehavior<EntityBehaviorHealth>() == null)
                    {
                        api.Logger.Warning(
                            "[Food Preferences] Cannot mark health dirty for player {0} ({1}) while applying reward {2}: EntityBehaviorHealth missing.",
                            player?.PlayerName ?? "<unknown>",
                            player?.PlayerUID ?? "<unknown>",
                            reward.Type);
                    }
                    break;
                case FoodCravingRewardType.ToolSpeed:
                    stats.Set("miningSpeedMul", CravingToolSpeedStatSource, activeConfig.FoodCravingToolSpeedBonus, true);
                    break;
                case FoodCravingRewardType.HungerDrain:
                    stats.Set("hungerrate", CravingHungerStatSource, -activeConfig.FoodCravingHungerDrainReduction, true);
                    break;
                case FoodCravingRewardType.HealingEffectiveness:
                    stats.Set("healingeffectivness", CravingHealingStatSource, activeConfig.FoodCravingHealingEffectivenessBonus, true);
                    break;
                case FoodCravingRewardType.TemporalStability:
                    break;
            }

            entity.GetBehavior<EntityBehaviorHealth>()?.MarkDirty();
            return true;
        }

        /// <summary>
        /// Treats the stored value as a fraction when it is at most 1 and as a percentage above
        /// that, converts the configured bonus to match and clamps at full. Example: 0.80 with a
        /// bonus of 10 becomes 0.90, and 95 with 10 becomes 100. Returns false when the value would
        /// not change, such as at full stability, with a zero bonus or with the attribute absent,
        /// which reads as 1.
        /// </summary>
        private bool ApplyTemporalStabilityReward(IPlayer player, FoodPreferencesConfig activeConfig)
        {
            var entity = player?.Entity;
            if (entity?.World == null || entity.WatchedAttributes == null)
            {
                return false;
            }

            var watchedAttributes = entity.WatchedAttributes;
            var currentValue = watchedAttributes.GetDouble("temporalStability", 1d);
            var valueIsFraction = currentValue <= 1.0001;
            var fullValue = valueIsFraction ? 1d : 100d;
            var configuredBonus = valueIsFraction
                ? activeConfig.FoodCravingTemporalStabilityBonus / 100d
                : activeConfig.FoodCravingTemporalStabilityBonus;
            configuredBonus = Math.Max(0d, configuredBonus);

            var newValue = Math.Min(fullValue, currentValue + configuredBonus);
            if (Math.Abs(newValue - currentValue) <= 0.000001)
            {
                return false;
            }

            watchedAttributes.SetDouble("temporalStability", newValue);
            return true;
        }

        /// <summary>
        /// Read-only accessors: each returns null when any level of the path is missing, so callers
        /// treat absent data as empty.
        /// </summary>
        private ITreeAttribute? GetPreferencesTree(IPlayer player)
        {
            var watchedAttributes = player?.Entity?.WatchedAttributes;
            return watchedAttributes?.GetTreeAttribute(RootTreeKey)?.GetTreeAttribute(PreferencesTreeKey);
        }

        private ITreeAttribute? GetDiscoveredTree(IPlayer player)
        {
            var watchedAttributes = player?.Entity?.WatchedAttributes;
            return watchedAttributes?.GetTreeAttribute(RootTreeKey)?.GetTreeAttribute(DiscoveredTreeKey);
        }

        private ITreeAttribute? GetActiveCravingsTree(IPlayer player)
        {
            var watchedAttributes = player?.Entity?.WatchedAttributes;
            return watchedAttributes?.GetTreeAttribute(RootTreeKey)?.GetTreeAttribute(CravingsTreeKey)?.GetTreeAttribute(ActiveCravingsTreeKey);
        }

        private ITreeAttribute? GetActiveRewardTree(IPlayer player)
        {
            var watchedAttributes = player?.Entity?.WatchedAttributes;
            return watchedAttributes?.GetTreeAttribute(RootTreeKey)?.GetTreeAttribute(CravingsTreeKey)?.GetTreeAttribute(ActiveRewardTreeKey);
        }

        /// <summary>
        /// Prefers the current totals tree and falls back to the legacy one, matching what
        /// ApplyAcquiredTasteProgress reads before it migrates.
        /// </summary>
        private ITreeAttribute? GetAcquiredTasteCountsTree(IPlayer player)
        {
            var rootTree = player?.Entity?.WatchedAttributes?.GetTreeAttribute(RootTreeKey);
            var activeTree = rootTree?.GetTreeAttribute(AcquiredTasteCountsTreeKey);
            return activeTree ?? rootTree?.GetTreeAttribute(LegacyAcquiredTasteCountsTreeKey);
        }

        private ITreeAttribute? GetAcquiredTasteWindowProgressTree(IPlayer player)
        {
            var watchedAttributes = player?.Entity?.WatchedAttributes;
            return watchedAttributes?.GetTreeAttribute(RootTreeKey)?.GetTreeAttribute(AcquiredTasteWindowProgressTreeKey);
        }

        private ITreeAttribute? GetAcquiredTasteWindowIndexTree(IPlayer player)
        {
            var watchedAttributes = player?.Entity?.WatchedAttributes;
            return watchedAttributes?.GetTreeAttribute(RootTreeKey)?.GetTreeAttribute(AcquiredTasteWindowIndexTreeKey);
        }

        private bool IsForagersGambleDisplayGatingActive(IPlayer player, ItemStack? stack, IWorldAccessor world)
        {
            if (!isForagersGambleLoaded || player?.Entity == null || stack?.Collectible == null || world == null)
            {
                return false;
            }

            var worldData = player.WorldData;
            return worldData == null || worldData.CurrentGameMode == EnumGameMode.Survival;
        }

        /// <summary>
        /// For stacks with readable ingredients, hidden when any non-excluded ingredient is
        /// unknown; a stack whose ingredient list reads empty, or whose reading throws, is checked
        /// as a whole.
        /// </summary>
        private bool IsHiddenByForagersGamble(IPlayer player, ItemStack? stack, IWorldAccessor world)
        {
            if (player == null || stack == null) return false;

            try
            {
                var ingredients = FoodPreferenceUtility.ReadIngredients(stack, world);
                if (ingredients.Count > 0)
                {
                    foreach (var ingredient in ingredients)
                    {
                        if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(ingredient, world))
                        {
                            continue;
                        }

                        if (IsStackUnknownToForagersGamble(player, ingredient))
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }
            catch
            {
                return IsStackUnknownToForagersGamble(player, stack);
            }

            return IsStackUnknownToForagersGamble(player, stack);
        }

        /// <summary>
        /// Meals need every relevant ingredient discovered; other stacks, and meals whose
        /// ingredients cannot be read, are checked by their own code.
        /// </summary>
        private bool AreFoodPreferencesDiscoveredForStack(IPlayer player, ItemStack? stack, IWorldAccessor world)
        {
            if (player == null || stack?.Collectible == null)
            {
                return false;
            }

            try
            {
                var ingredients = FoodPreferenceUtility.ReadIngredients(stack, world);
                if (ingredients.Count > 0)
                {
                    return AreAllIngredientsDiscovered(player, ingredients);
                }
            }
            catch
            {
                return IsDiscovered(player, FoodPreferenceUtility.IngredientCode(stack));
            }

            return IsDiscovered(player, FoodPreferenceUtility.IngredientCode(stack));
        }

        /// <summary>
        /// Asks ForagersGamble first; when no answer is available from reflection or stored
        /// attributes, falls back to this service's own discovery flags.
        /// </summary>
        private bool IsStackUnknownToForagersGamble(IPlayer player, ItemStack? stack)
        {
            if (player?.Entity == null || stack?.Collectible == null) return false;

            var knowledgeStack = GetForagersGambleKnowledgeStack(stack);
            if (TryGetForagersGambleKnown(player, knowledgeStack, out var known))
            {
                return !known;
            }

            return !IsDiscovered(player, FoodPreferenceUtility.IngredientCode(knowledgeStack));
        }

        /// <summary>
        /// For liquid containers the content stack stands for the food; an empty container stands
        /// for itself.
        /// </summary>
        private static ItemStack GetForagersGambleKnowledgeStack(ItemStack stack)
        {
            if (stack.Collectible is BlockLiquidContainerBase liquidContainer)
            {
                return liquidContainer.GetContent(stack) ?? stack;
            }

            return stack;
        }

        /// <summary>
        /// Tries the reflected IsKnown method for every code before looking at stored attributes,
        /// so a working method's answer takes precedence.
        /// </summary>
        private bool TryGetForagersGambleKnown(IPlayer player, ItemStack stack, out bool known)
        {
            foreach (var code in GetForagersGambleKnowledgeCodes(stack))
            {
                if (TryGetForagersGambleKnownByReflection(player, code, out known))
                {
                    return true;
                }
            }

            foreach (var code in GetForagersGambleKnowledgeCodes(stack))
            {
                if (TryGetForagersGambleKnownFromAttributes(player, code, out known))
                {
                    return true;
                }
            }

            known = false;
            return false;
        }

        /// <summary>
        /// Yields the full collectible code, then the normalized ingredient code when it differs
        /// ignoring case, so both spellings can be asked about.
        /// </summary>
        private static IEnumerable<string> GetForagersGambleKnowledgeCodes(ItemStack stack)
        {
            var rawCode = stack.Collectible?.Code?.ToString();
            if (!string.IsNullOrWhiteSpace(rawCode))
            {
                yield return rawCode;
            }

            var normalizedCode = FoodPreferenceUtility.IngredientCode(stack);
            if (!string.IsNullOrWhiteSpace(normalizedCode)
                && !string.Equals(rawCode, normalizedCode, StringComparison.OrdinalIgnoreCase))
            {
                yield return normalizedCode;
            }
        }

        /// <summary>
        /// Any exception, missing method or non-bool return counts as no answer, not as unknown.
        /// </summary>
        private static bool TryGetForagersGambleKnownByReflection(IPlayer player, string code, out bool known)
        {
            known = false;

            try
            {
                var method = GetForagersGambleIsKnownMethod();
                if (method == null)
                {
                    return false;
                }

                var value = method.Invoke(null, [player.Entity, code]);
                if (value is not bool boolValue)
                {
                    return false;
                }

                known = boolValue;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Known when the code is in the knownFoods string array, ignoring case, or its
        /// knowledgeProgress value is at least 0.9999. Once the knowledge tree exists the call
        /// counts as answered, with known set to false when neither check matches; only a missing
        /// tree or an exception give no answer.
        /// </summary>
        private static bool TryGetForagersGambleKnownFromAttributes(IPlayer player, string code, out bool known)
        {
            known = false;

            try
            {
                var knowledgeTree = player.Entity?.WatchedAttributes?.GetTreeAttribute(ForagersGambleRootTreeKey);
                if (knowledgeTree == null)
                {
                    return false;
                }

                if (knowledgeTree[ForagersGambleKnownFoodsTreeKey] is StringArrayAttribute knownFoodsAttribute
                    && knownFoodsAttribute.value != null)
                {
                    foreach (var knownCode in knownFoodsAttribute.value)
                    {
                        if (string.Equals(knownCode, code, StringComparison.OrdinalIgnoreCase))
                        {
                            known = true;
                            return true;
                        }
                    }
                }

                if (knowledgeTree.GetTreeAttribute(ForagersGambleKnowledgeProgressTreeKey)
                    is { } progressTree
                    && progressTree.GetFloat(code, 0f) >= 0.9999f)
                {
                    known = true;
                    return true;
                }

                known = false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsForagersGambleHideNutritionEnabled()
        {
            try
            {
                EnsureForagersGambleConfigProperties();

                var instance = foragersGambleConfigInstanceProperty?.GetValue(null);
                var main = instance == null ? null : foragersGambleConfigMainProperty?.GetValue(instance);
                var value = main == null ? null : foragersGambleConfigHideNutritionInfoProperty?.GetValue(main);

                return value is not bool hideNutritionInfo || hideNutritionInfo;
            }
            catch
            {
                // Safer default: if we can't read the setting, hide until discovered.
                return true;
            }
        }

        /// <summary>
        /// Looks up a public IsKnown(EntityAgent, string) on the Knowledge type; the outcome, found
        /// or not, is cached for the rest of the process.
        /// </summary>
        private static MethodInfo? GetForagersGambleIsKnownMethod()
        {
            if (triedResolveForagersGambleIsKnownMethod)
            {
                return foragersGambleIsKnownMethod;
            }

            triedResolveForagersGambleIsKnownMethod = true;
            var knowledgeType = FindForagersGambleType("ForagersGamble.Knowledge");
            foragersGambleIsKnownMethod = knowledgeType?.GetMethod(
                "IsKnown",
                [typeof(EntityAgent), typeof(string)]);
            return foragersGambleIsKnownMethod;
        }

        private static void EnsureForagersGambleConfigProperties()
        {
            if (triedResolveForagersGambleConfigProperties)
            {
                return;
            }

            triedResolveForagersGambleConfigProperties = true;
            var modConfigType = FindForagersGambleType("ForagersGamble.Config.ModConfig");
            foragersGambleConfigInstanceProperty = modConfigType?.GetProperty("Instance");
            var instance = foragersGambleConfigInstanceProperty?.GetValue(null);
            var instanceType = instance?.GetType();
            foragersGambleConfigMainProperty = instanceType?.GetProperty("Main");
            var main = instance == null ? null : foragersGambleConfigMainProperty?.GetValue(instance);
            foragersGambleConfigHideNutritionInfoProperty = main?.GetType().GetProperty("HideNutritionInfo");
        }

        /// <summary>
        /// Returns the first match in assembly load order within the current AppDomain; a missing
        /// type gives null rather than an exception.
        /// </summary>
        private static Type? FindForagersGambleType(string typeName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(typeName, false);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }

        /// <summary>
        /// Counts every consumption, then marks discovery; only the call that first discovers a
        /// code sends a chat notice with its tier and modifier. The name comes from the eaten stack
        /// only when both its ingredient code and its collectible code equal the resolved code,
        /// otherwise from resolving that code, or the code itself when no collectible matches.
        /// </summary>
        private void DiscoverAndLog(IPlayer player, string ingredientCode, ItemStack ingredientStack)
        {
            if (string.IsNullOrWhiteSpace(ingredientCode)) return;
            // Both the stack and the code are checked because the code passed in may differ from
            // the stack's own.
            if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(ingredientStack, api.World)
                || HydrateOrDiedrateCompatibility.ShouldExcludeCodeFromFoodPreferences(ingredientCode, api.World))
            {
                return;
            }

            var normalized = FoodPreferenceUtility.NormalizeFoodCode(ingredientCode);
            var resolved = ResolvePreferenceCode(GetPreferencesTree(player), normalized);
            // The count is recorded before discovery because MarkDiscovered needs it for the
            // ForagersGamble rule; with that rule the third consumption of a food is the one that
            // discovers it.
            var consumptionCount = RecordConsumptionCount(player, resolved);
            var changed = MarkDiscovered(player, resolved, consumptionCount);
            if (!changed) return;
            if (player is not IServerPlayer serverPlayer) return;

            var tier = GetTier(player, resolved);
            var ingredientTiedToResolved = FoodPreferenceUtility.IngredientCode(ingredientStack);
            var stackCode = FoodPreferenceUtility.NormalizeFoodCode(ingredientStack?.Collectible?.Code?.ToShortString() ?? string.Empty);
            var ingredientName = string.Equals(ingredientTiedToResolved, resolved, StringComparison.Ordinal)
                                 && string.Equals(stackCode, resolved, StringComparison.Ordinal)
                ? ingredientStack?.GetName()
                : null;
            if (string.IsNullOrWhiteSpace(ingredientName))
            {
                var collectible = FoodPreferenceUtility.ResolveCollectible(api.World, resolved);
                ingredientName = collectible != null ? new ItemStack(collectible, 1).GetName() : resolved;
            }
            var message = $"Food preference discovered: {ingredientName} is {tier.DisplayName()} ({FoodPreferenceFormatting.FormatPercent(GetTierModifier(tier))}).";
            serverPlayer.SendMessage(GlobalConstants.InfoLogChatGroup, message, EnumChatType.Notification);
        }

        /// <summary>
        /// Increments and commits at once, returning the new count, so the first consumption
        /// returns 1; a player without watched attributes or a blank code gives 0 and records
        /// nothing.
        /// </summary>
        private static int RecordConsumptionCount(IPlayer player, string ingredientCode)
        {
            var watchedAttributes = player?.Entity?.WatchedAttributes;
            if (watchedAttributes == null || string.IsNullOrWhiteSpace(ingredientCode)) return 0;

            var normalized = FoodPreferenceUtility.NormalizeFoodCode(ingredientCode);
            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey) as TreeAttribute ?? new TreeAttribute();
            var countsTree = rootTree.GetTreeAttribute(ConsumptionCountsTreeKey) as TreeAttribute ?? new TreeAttribute();
            var count = GetIngredientIntValue(countsTree, normalized, normalized, 0) + 1;
            countsTree.SetInt(normalized, count);
            rootTree.SetAttribute(ConsumptionCountsTreeKey, countsTree);
            CommitRootTreeUpdate(watchedAttributes, rootTree);
            return count;
        }

        /// <summary>
        /// Returns true only when the flag goes from unset to set, which is what limits
        /// DiscoverAndLog's notice to once per food.
        /// </summary>
        private bool MarkDiscovered(IPlayer player, string ingredientCode, int consumptionCount)
        {
            var watchedAttributes = player?.Entity?.WatchedAttributes;
            if (watchedAttributes == null || string.IsNullOrWhiteSpace(ingredientCode)) return false;

            var normalized = FoodPreferenceUtility.NormalizeFoodCode(ingredientCode);
            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey) as TreeAttribute ?? new TreeAttribute();
            var discoveredTree = rootTree.GetTreeAttribute(DiscoveredTreeKey) as TreeAttribute ?? new TreeAttribute();
            if (discoveredTree.GetBool(normalized)) return false;
            if (isForagersGambleLoaded && consumptionCount < ForagersGambleDiscoveryThreshold) return false;

            discoveredTree.SetBool(normalized, true);
            rootTree.SetBool("initialized", true);
            rootTree.SetAttribute(DiscoveredTreeKey, discoveredTree);
            CommitRootTreeUpdate(watchedAttributes, rootTree);
            return true;
        }

        /// <summary>
        /// Direct key lookup first, with int.MinValue as the not-found sentinel; otherwise scans
        /// for an int entry whose key normalizes to the code, so keys stored in un-normalized form
        /// still match.
        /// </summary>
        private static bool TryGetTierFromTree(ITreeAttribute preferenceTree, string normalizedCode, out FoodPreferenceTier tier)
        {
            var rawValue = preferenceTree.GetInt(normalizedCode, int.MinValue);
            if (rawValue != int.MinValue)
            {
                tier = TierFromInt(rawValue);
                return true;
            }

            foreach (var entry in preferenceTree)
            {
                if (entry.Value is not IntAttribute attr) continue;
                if (!string.Equals(FoodPreferenceUtility.NormalizeFoodCode(entry.Key), normalizedCode, StringComparison.Ordinal)) continue;

                tier = TierFromInt(attr.value);
                return true;
            }

            tier = FoodPreferenceTier.Neutral;
            return false;
        }

        /// <summary>
        /// Same two-step lookup as TryGetTierFromTree, counting only bool entries that are true.
        /// </summary>
        private static bool IsDiscoveredInTree(ITreeAttribute discoveredTree, string normalizedCode)
        {
            if (discoveredTree.GetBool(normalizedCode)) return true;

            foreach (var entry in discoveredTree)
            {
                if (entry.Value is not BoolAttribute attr || !attr.value) continue;
                if (!string.Equals(FoodPreferenceUtility.NormalizeFoodCode(entry.Key), normalizedCode, StringComparison.Ordinal)) continue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses which stored key answers for a code. With the meal flag, raw fish codes try
        /// cooked variants first; otherwise the code itself wins when it has a tier, then the first
        /// cooked variant that has one. With no match, or no tree, the normalized code comes back
        /// unchanged, so callers still get a usable key.
        /// </summary>
        private static string ResolvePreferenceCode(
            ITreeAttribute? preferenceTree,
            string code,
            bool preferCookedCounterpartForRawFishInMeals = false)
        {
            var normalized = FoodPreferenceUtility.NormalizeFoodCode(code);
            if (preferenceTree == null || string.IsNullOrWhiteSpace(normalized))
            {
                return normalized;
            }

            if (preferCookedCounterpartForRawFishInMeals && IsRawFishIngredientCode(normalized))
            {
                foreach (var candidate in GetCookedPreferenceCandidates(normalized))
                {
                    if (TryGetTierFromTree(preferenceTree, candidate, out _))
                    {
                        return candidate;
                    }
                }
            }

            if (TryGetTierFromTree(preferenceTree, normalized, out _))
            {
                return normalized;
            }

            foreach (var candidate in GetCookedPreferenceCandidates(normalized))
            {
                if (TryGetTierFromTree(preferenceTree, candidate, out _))
                {
                    return candidate;
                }
            }

            return normalized;
        }

        /// <summary>
        /// Blank input gives null, which callers treat as an ingredient to skip.
        /// </summary>
        private static string? ResolveMealIngredientCode(ITreeAttribute? preferenceTree, string ingredientCode)
        {
            if (string.IsNullOrWhiteSpace(ingredientCode)) return null;
            return ResolvePreferenceCode(preferenceTree, ingredientCode, preferCookedCounterpartForRawFishInMeals: true);
        }

        /// <summary>
        /// Looks only at the part after the first colon, which must contain "fish" and not
        /// "cooked"; "game:fish-raw" matches, "game:fish-cooked" does not.
        /// </summary>
        private static bool IsRawFishIngredientCode(string normalizedCode)
        {
            var separatorIndex = normalizedCode.IndexOf(':');
            var path = separatorIndex < 0 ? normalizedCode : normalizedCode[(separatorIndex + 1)..];
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            return path.Contains("fish", StringComparison.Ordinal)
                && !path.Contains("cooked", StringComparison.Ordinal);
        }

        /// <summary>
        /// Builds the whole list before yielding, deduplicated in insertion order and keeping the
        /// domain prefix when there is one. Example: "game:fish-raw" yields game:fish-cooked,
        /// game:fish-raw-cooked and game:cooked-fish-raw, tried in that order by
        /// ResolvePreferenceCode. A blank path yields nothing.
        /// </summary>
        private static IEnumerable<string> GetCookedPreferenceCandidates(string normalizedCode)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var separatorIndex = normalizedCode.IndexOf(':');
            var domain = separatorIndex >= 0 ? normalizedCode[..separatorIndex] : string.Empty;
            var path = separatorIndex >= 0 ? normalizedCode[(separatorIndex + 1)..] : normalizedCode;
            if (string.IsNullOrWhiteSpace(path))
            {
                yield break;
            }

            var candidates = new List<string>();
            void AddCandidate(string candidatePath)
            {
                if (string.IsNullOrWhiteSpace(candidatePath)) return;
                var candidate = separatorIndex >= 0
                    ? $"{domain}:{candidatePath}"
                    : candidatePath;
                if (seen.Add(candidate))
                {
                    candidates.Add(candidate);
                }
            }

            if (path.EndsWith("-raw", StringComparison.Ordinal))
            {
                AddCandidate(path[..^4] + "-cooked");
            }

            if (path.Contains("-raw-", StringComparison.Ordinal))
            {
                AddCandidate(path.Replace("-raw-", "-cooked-", StringComparison.Ordinal));
            }

            if (path.StartsWith("raw-", StringComparison.Ordinal))
            {
                AddCandidate("cooked-" + path[4..]);
            }

            if (!path.EndsWith("-cooked", StringComparison.Ordinal))
            {
                AddCandidate(path + "-cooked");
            }

            if (!path.StartsWith("cooked-", StringComparison.Ordinal))
            {
                AddCandidate("cooked-" + path);
            }

            foreach (var candidate in candidates)
            {
                yield return candidate;
            }
        }

        /// <summary>
        /// Normalizes keys and merges collisions by the stronger tier before writing, then replaces
        /// the whole preferences subtree; tiers are stored as the enum's integer value and read
        /// back through TierFromInt.
        /// </summary>
        private static void SavePreferences(TreeAttribute watchedAttributes, Dictionary<string, FoodPreferenceTier> preferences)
        {
            var normalizedPreferences = new Dictionary<string, FoodPreferenceTier>(StringComparer.Ordinal);
            foreach (var entry in preferences)
            {
                var normalizedCode = FoodPreferenceUtility.NormalizeFoodCode(entry.Key);
                if (normalizedPreferences.TryGetValue(normalizedCode, out var existingTier))
                {
                    normalizedPreferences[normalizedCode] = MergeTier(existingTier, entry.Value);
                }
                else
                {
                    normalizedPreferences[normalizedCode] = entry.Value;
                }
            }

            var preferenceTree = new TreeAttribute();
            foreach (var entry in normalizedPreferences)
            {
                preferenceTree.SetInt(entry.Key, (int)entry.Value);
            }

            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey) as TreeAttribute ?? new TreeAttribute();
            rootTree.SetBool("initialized", true);
            rootTree.SetAttribute(PreferencesTreeKey, preferenceTree);
            CommitRootTreeUpdate(watchedAttributes, rootTree);
        }

        /// <summary>
        /// Candidates are collectibles that are not meal blocks, not excluded, and report nutrition
        /// without ingredients. Codes are normalized, deduplicated and sorted ordinally so the
        /// seeded shuffle sees the same input order whatever order collectibles are registered in.
        /// </summary>
        private List<string> GetBaseIngredientCodes()
        {
            lock (ingredientCacheLock)
            {
                if (ingredientCodeCache != null) return ingredientCodeCache;

                var ingredientCodes = new HashSet<string>(StringComparer.Ordinal);
                foreach (var collectible in api.World.Collectibles)
                {
                    if (collectible?.Code == null) continue;
                    if (IsMealCollectible(collectible)) continue;

                    var stack = new ItemStack(collectible, 1);
                    if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(stack, api.World)) continue;
                    if (!HasDirectNutrition(collectible, stack)) continue;

                    var normalizedCode = FoodPreferenceUtility.NormalizeFoodCode(collectible.Code.ToShortString());
                    ingredientCodes.Add(normalizedCode);
                }

                ingredientCodeCache = ingredientCodes.OrderBy(code => code, StringComparer.Ordinal).ToList();
                return ingredientCodeCache;
            }
        }

        /// <summary>
        /// A lookup that throws counts as no nutrition rather than stopping the scan.
        /// </summary>
        private bool HasDirectNutrition(CollectibleObject collectible, ItemStack stack)
        {
            try
            {
                var direct = collectible.GetNutritionProperties(api.World, stack, null);
                return direct != null && !FoodPreferenceUtility.HasIngredients(stack);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Bumps the reset counter, clears preferences, discovery, counts, acquired-taste data and
        /// cravings along with reward modifiers, commits, then regenerates with the new counter so
        /// the player gets a different but reproducible set.
        /// </summary>
        public void ResetPreferences(IServerPlayer player)
        {
            if (player.Entity == null) return;

            var watchedAttributes = player.Entity.WatchedAttributes;
            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey) as TreeAttribute ?? new TreeAttribute();
            var currentReset = rootTree.GetInt(ResetVersionTreeKey, 0);
            var nextReset = currentReset + 1;
            rootTree.SetInt(ResetVersionTreeKey, nextReset);
            rootTree.RemoveAttribute(PreferencesTreeKey);
            rootTree.RemoveAttribute(DiscoveredTreeKey);
            rootTree.RemoveAttribute(ConsumptionCountsTreeKey);
            rootTree.RemoveAttribute(AcquiredTasteCountsTreeKey);
            rootTree.RemoveAttribute(LegacyAcquiredTasteCountsTreeKey);
            rootTree.RemoveAttribute(AcquiredTasteWindowProgressTreeKey);
            rootTree.RemoveAttribute(AcquiredTasteWindowIndexTreeKey);
            // Modifiers are removed before the cravings tree that records the reward is deleted,
            // since nothing else would clear them afterwards.
            ClearCravingRewardEffects(player);
            rootTree.RemoveAttribute(CravingsTreeKey);
            CommitRootTreeUpdate(watchedAttributes, rootTree);
            EnsurePreferences(player, true, nextReset);
        }

        /// <summary>
        /// Detected by the runtime type's full name containing that text, ignoring case; a subclass
        /// with another name does not match.
        /// </summary>
        private static bool IsMealCollectible(CollectibleObject collectible)
        {
            var typeName = collectible.GetType().FullName ?? collectible.GetType().Name;
            return typeName.Contains("GameContent.BlockMeal", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shuffles the candidates with a seeded random source and hands out tiers in slices.
        /// Example with 50 codes: 5 Favorite, 5 Hated, 40 remaining, 22 Neutral, and the other 18
        /// split 9 Liked and 9 Disliked. With 8 codes: 5 Favorite, 3 Hated and nothing left; with
        /// an odd remainder Disliked gets the extra one.
        /// </summary>
        private static Dictionary<string, FoodPreferenceTier> GeneratePreferences(
            IReadOnlyList<string> ingredientCodes,
            string playerUid,
            int worldSeed,
            int resetVersion = 0)
        {
            var all = ingredientCodes.ToList();
            var random = new Random(BuildSeed(playerUid, worldSeed, resetVersion));
            Shuffle(all, random);

            var result = new Dictionary<string, FoodPreferenceTier>(ingredientCodes.Count, StringComparer.Ordinal);
            var favoriteCount = Math.Min(FavoriteTargetCount, all.Count);
            var hatedCount = Math.Min(HatedTargetCount, Math.Max(0, all.Count - favoriteCount));
            var remaining = all.Count - favoriteCount - hatedCount;
            var neutralCount = Math.Clamp((int)Math.Round(remaining * NeutralRatio), 0, remaining);
            var remainder = remaining - neutralCount;
            var likedCount = remainder / 2;
            var dislikedCount = remainder - likedCount;

            var index = 0;
            for (var i = 0; i < favoriteCount; i++) result[all[index++]] = FoodPreferenceTier.Favorite;
            for (var i = 0; i < hatedCount; i++) result[all[index++]] = FoodPreferenceTier.Hated;
            for (var i = 0; i < neutralCount; i++) result[all[index++]] = FoodPreferenceTier.Neutral;
            for (var i = 0; i < likedCount; i++) result[all[index++]] = FoodPreferenceTier.Liked;
            for (var i = 0; i < dislikedCount; i++) result[all[index++]] = FoodPreferenceTier.Disliked;

            return result;
        }

        /// <summary>
        /// Arithmetic wraps on overflow inside unchecked; a reset version of 0 leaves the seed
        /// equal to the first three steps alone.
        /// </summary>
        private static int BuildSeed(string playerUid, int worldSeed, int resetVersion = 0)
        {
            unchecked
            {
                var seed = worldSeed * 486187739;
                seed ^= StableStringHash(playerUid);
                seed ^= 1260231513;
                seed ^= resetVersion * 31337;
                return seed;
            }
        }

        /// <summary>
        /// Hashes by xoring each UTF-16 character in and multiplying, with wrap-around. Unlike
        /// string.GetHashCode, which .NET randomizes per process, this gives the same value on
        /// every run, keeping generated tiers and craving picks reproducible.
        /// </summary>
        private static int StableStringHash(string value)
        {
            unchecked
            {
                var hash = unchecked((int)2166136261);
                foreach (var c in value)
                {
                    hash ^= c;
                    hash *= 16777619;
                }

                return hash;
            }
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: each position from the end swaps with a random position
        /// at or before it, so the same seed and input order give the same result.
        /// </summary>
        private static void Shuffle<T>(IList<T> values, Random random)
        {
            for (int i = values.Count - 1; i > 0; i--)
            {
                var j = random.Next(i + 1);
                (values[i], values[j]) = (values[j], values[i]);
            }
        }

        /// <summary>
        /// Compares the map read with raw keys against the one read with normalized keys and
        /// rewrites only when they differ, so an already normalized tree causes no write.
        /// </summary>
        private void NormalizeStoredPreferences(TreeAttribute watchedAttributes)
        {
            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey) as TreeAttribute;
            if (rootTree == null) return;

            var preferenceTree = rootTree.GetTreeAttribute(PreferencesTreeKey);
            if (preferenceTree == null) return;

            var storedPreferences = ReadPreferencesFromTree(preferenceTree, normalizeKeys: false);
            var normalizedPreferences = ReadPreferencesFromTree(preferenceTree, normalizeKeys: true);

            if (MapsAreEquivalent(storedPreferences, normalizedPreferences)) return;
            SavePreferences(watchedAttributes, normalizedPreferences);
        }

        /// <summary>
        /// Visits entries in ordinal key order so that, when keys collide after normalization with
        /// equally strong tiers, the kept tier does not depend on the tree's own ordering; non-int
        /// entries are ignored.
        /// </summary>
        private static Dictionary<string, FoodPreferenceTier> ReadPreferencesFromTree(ITreeAttribute tree, bool normalizeKeys)
        {
            var preferences = new Dictionary<string, FoodPreferenceTier>(StringComparer.Ordinal);
            var entries = tree.OrderBy(entry => entry.Key, StringComparer.Ordinal).ToList();
            foreach (var entry in entries)
            {
                if (entry.Value is not IntAttribute attr) continue;
                var key = normalizeKeys ? FoodPreferenceUtility.NormalizeFoodCode(entry.Key) : entry.Key;
                var tier = TierFromInt(attr.value);
                if (preferences.TryGetValue(key, out var existingTier))
                {
                    preferences[key] = MergeTier(existingTier, tier);
                }
                else
                {
                    preferences[key] = tier;
                }
            }

            return preferences;
        }

        /// <summary>
        /// Same keys with the same tiers; order does not matter.
        /// </summary>
        private static bool MapsAreEquivalent(
            Dictionary<string, FoodPreferenceTier> left,
            Dictionary<string, FoodPreferenceTier> right)
        {
            if (left.Count != right.Count) return false;

            foreach (var pair in left)
            {
                if (!right.TryGetValue(pair.Key, out var otherValue)) return false;
                if (otherValue != pair.Value) return false;
            }

            return true;
        }

        /// <summary>
        /// The tier with the larger absolute integer value wins; on a tie, such as 2 against -2,
        /// the existing tier is kept.
        /// </summary>
        private static FoodPreferenceTier MergeTier(FoodPreferenceTier existingTier, FoodPreferenceTier incomingTier)
        {
            var existingMagnitude = Math.Abs((int)existingTier);
            var incomingMagnitude = Math.Abs((int)incomingTier);
            if (incomingMagnitude > existingMagnitude) return incomingTier;
            if (incomingMagnitude < existingMagnitude) return existingTier;
            return existingTier;
        }

        /// <summary>
        /// Wraps a single food into a one-entry map so single foods and meals share
        /// ApplyAcquiredTasteProgress; no preferences tree or a blank code means nothing is
        /// recorded.
        /// </summary>
        private void RecordAcquiredTasteForIngredient(
            IPlayer player,
            string ingredientCode,
            float consumedBaseSaturation)
        {
            if (consumedBaseSaturation <= 0f) return;

            var preferenceTree = GetPreferencesTree(player);
            if (preferenceTree == null) return;

            var resolved = ResolveMealIngredientCode(preferenceTree, ingredientCode);
            if (string.IsNullOrWhiteSpace(resolved)) return;

            var consumedByCode = new Dictionary<string, float>(StringComparer.Ordinal)
            {
                [resolved] = consumedBaseSaturation
            };

            ApplyAcquiredTasteProgress(player, consumedByCode, GetActiveConfig());
        }

        /// <summary>
        /// For each code, foods not Hated or Disliked, or with a zero threshold, have their
        /// progress entries deleted. Otherwise the lifetime total and the current-window total grow
        /// by the consumed amount, limited by what remains of the window cap. Reaching the
        /// threshold moves the tier up one step, notifies the player and resets or deletes
        /// progress. The root is committed once at the end, also moving legacy totals to the
        /// current key.
        /// </summary>
        private void ApplyAcquiredTasteProgress(
            IPlayer player,
            Dictionary<string, float> consumedSaturationByCode,
            FoodPreferencesConfig activeConfig)
        {
            if (consumedSaturationByCode.Count == 0) return;
            if (!TryGetAcquiredTasteConfig(out _)) return;

            var watchedAttributes = player?.Entity?.WatchedAttributes;
            if (watchedAttributes == null) return;

            var rootTree = watchedAttributes.GetTreeAttribute(RootTreeKey) as TreeAttribute ?? new TreeAttribute();
            var preferenceTree = rootTree.GetTreeAttribute(PreferencesTreeKey) as TreeAttribute;
            if (preferenceTree == null) return;

            var countsTree = rootTree.GetTreeAttribute(AcquiredTasteCountsTreeKey) as TreeAttribute
                ?? rootTree.GetTreeAttribute(LegacyAcquiredTasteCountsTreeKey) as TreeAttribute
                ?? new TreeAttribute();
            var windowProgressTree = rootTree.GetTreeAttribute(AcquiredTasteWindowProgressTreeKey) as TreeAttribute
                ?? new TreeAttribute();
            var windowIndexTree = rootTree.GetTreeAttribute(AcquiredTasteWindowIndexTreeKey) as TreeAttribute
                ?? new TreeAttribute();
            var totalHours = GetCurrentInGameHours();
            var currentWindowIndex = GetCurrentAcquiredTasteWindowIndex(activeConfig, totalHours);
            var changed = false;

            foreach (var entry in consumedSaturationByCode)
            {
                var consumedSaturation = entry.Value;
                if (consumedSaturation <= 0f) continue;

                // Re-resolved against the stored tree because callers may pass normalized or
                // unresolved keys.
                var code = ResolveMealIngredientCode(preferenceTree, entry.Key);
                if (string.IsNullOrWhiteSpace(code)) continue;
                var normalized = FoodPreferenceUtility.NormalizeFoodCode(entry.Key);

                if (!TryGetTierFromTree(preferenceTree, code, out var tier)
                    || tier is not (FoodPreferenceTier.Hated or FoodPreferenceTier.Disliked))
                {
                    changed |= RemoveIngredientEntries(countsTree, code, normalized);
                    changed |= RemoveIngredientEntries(windowProgressTree, code, normalized);
                    changed |= RemoveIngredientEntries(windowIndexTree, code, normalized);
                    continue;
                }

                var threshold = GetAcquiredTasteThresholdForTier(activeConfig, tier);
                if (threshold <= 0f)
                {
                    changed |= RemoveIngredientEntries(countsTree, code, normalized);
                    changed |= RemoveIngredientEntries(windowProgressTree, code, normalized);
                    changed |= RemoveIngredientEntries(windowIndexTree, code, normalized);
                    continue;
                }

                var previous = GetIngredientFloatValue(countsTree, code, normalized, 0f);
                int previousWindowIndex = GetIngredientIntValue(windowIndexTree, code, normalized, int.MinValue);
                // Progress stored for an older window does not count; a window change alone marks
                // the data changed so the new index is saved.
                float previousWindowValue = previousWindowIndex == currentWindowIndex
                    ? GetIngredientFloatValue(windowProgressTree, code, normalized, 0f)
                    : 0f;

                if (previousWindowIndex != currentWindowIndex)
                {
                    previousWindowIndex = currentWindowIndex;
                    changed = true;
                }

                var windowCap = GetAcquiredTasteWindowCap(activeConfig, threshold);
                var windowRemaining = Math.Max(0f, windowCap - previousWindowValue);

                // Example: threshold 10 and ratio 0.25 give a cap of 2.5; eating 4 in one window
                // adds 2.5, eating more in that window adds nothing, and the next window allows
                // another 2.5, so four windows are needed to reach 10.
                float saturationForNextStep = Math.Min(consumedSaturation, windowRemaining);
                if (saturationForNextStep > 0f)
                {
                    previous += saturationForNextStep;
                    previousWindowValue += saturationForNextStep;
                    changed = true;
                }

                // Any overshoot is discarded: a Hated food upgraded to Disliked restarts at 0 in
                // the current window, and a Disliked food upgraded to Neutral has its progress
                // deleted.
                if (previous >= threshold)
                {
                    var improvedTier = tier == FoodPreferenceTier.Hated
                        ? FoodPreferenceTier.Disliked
                        : FoodPreferenceTier.Neutral;
                    preferenceTree.SetInt(code, (int)improvedTier);
                    NotifyAcquiredTasteUpgrade(player, code, tier, improvedTier);
                    changed = true;

                    if (CanGainAcquiredTaste(improvedTier))
                    {
                        countsTree.SetFloat(code, 0f);
                        windowProgressTree.SetFloat(code, 0f);
                        windowIndexTree.SetInt(code, currentWindowIndex);
                        changed = true;
                    }
                    else
                    {
                        changed |= RemoveIngredientEntries(countsTree, code, normalized);
                        changed |= RemoveIngredientEntries(windowProgressTree, code, normalized);
                        changed |= RemoveIngredientEntries(windowIndexTree, code, normalized);
                    }

                    continue;
                }

                // Values are clamped to the threshold and window cap before storing, so stored
                // progress stays within range.
                countsTree.SetFloat(code, Math.Clamp(previous, 0f, threshold));
                windowProgressTree.SetFloat(code, Math.Clamp(previousWindowValue, 0f, windowCap));
                windowIndexTree.SetInt(code, previousWindowIndex);
                changed = true;
            }

            if (!changed) return;

            rootTree.SetAttribute(PreferencesTreeKey, preferenceTree);
            rootTree.SetAttribute(AcquiredTasteCountsTreeKey, countsTree);
            // The totals now live under the current key, so the legacy copy is removed to stop it
            // being read as a fallback.
            rootTree.RemoveAttribute(LegacyAcquiredTasteCountsTreeKey);
            rootTree.SetAttribute(AcquiredTasteWindowProgressTreeKey, windowProgressTree);
            rootTree.SetAttribute(AcquiredTasteWindowIndexTreeKey, windowIndexTree);
            CommitRootTreeUpdate(watchedAttributes, rootTree);
        }

        private void NotifyAcquiredTasteUpgrade(
            IPlayer player,
            string ingredientCode,
            FoodPreferenceTier previousTier,
            FoodPreferenceTier nextTier)
        {
            if (player is not IServerPlayer serverPlayer) return;

            var ingredientName = ResolveIngredientDisplayName(ingredientCode);
            var message =
                $"Acquired taste improved: {ingredientName} changed from {previousTier.DisplayName()} to {nextTier.DisplayName()}.";
            serverPlayer.SendMessage(GlobalConstants.InfoLogChatGroup, message, EnumChatType.Notification);
        }

        private string ResolveIngredientDisplayName(string ingredientCode)
        {
            var collectible = FoodPreferenceUtility.ResolveCollectible(api.World, ingredientCode);
            if (collectible == null) return ingredientCode;
            return new ItemStack(collectible, 1).GetName();
        }

        /// <summary>
        /// Removes the exact resolved and normalized keys plus any key that normalizes to either,
        /// collecting during the scan and deleting afterwards; returns whether anything was
        /// removed.
        /// </summary>
        private static bool RemoveIngredientEntries(ITreeAttribute tree, string resolvedCode, string normalizedCode)
        {
            bool removed = false;

            var candidates = new List<string>();
            if (tree.HasAttribute(resolvedCode))
            {
                candidates.Add(resolvedCode);
            }

            if (!string.Equals(resolvedCode, normalizedCode, StringComparison.Ordinal)
                && tree.HasAttribute(normalizedCode))
            {
                candidates.Add(normalizedCode);
            }

            foreach (var entry in tree)
            {
                var candidate = FoodPreferenceUtility.NormalizeFoodCode(entry.Key);
                if (!string.Equals(candidate, resolvedCode, StringComparison.Ordinal)
                    && !string.Equals(candidate, normalizedCode, StringComparison.Ordinal))
                {
                    continue;
                }

                if (!candidates.Contains(entry.Key, StringComparer.Ordinal))
                {
                    candidates.Add(entry.Key);
                }
            }

            foreach (var key in candidates)
            {
                if (!tree.HasAttribute(key)) continue;
                tree.RemoveAttribute(key);
                removed = true;
            }

            return removed;
        }

        /// <summary>
        /// NaN is the not-found sentinel; tries the resolved key, then the normalized key, then any
        /// float entry whose key normalizes to either, and reads stored negatives as 0.
        /// </summary>
        private static float GetIngredientFloatValue(ITreeAttribute tree, string resolvedCode, string normalizedCode, float defaultValue)
        {
            float value = tree.GetFloat(resolvedCode, float.NaN);
            if (!float.IsNaN(value)) return Math.Max(0f, value);

            if (!string.Equals(resolvedCode, normalizedCode, StringComparison.Ordinal))
            {
                value = tree.GetFloat(normalizedCode, float.NaN);
                if (!float.IsNaN(value)) return Math.Max(0f, value);
            }

            foreach (var entry in tree)
            {
                if (entry.Value is not FloatAttribute attr) continue;
                var candidate = FoodPreferenceUtility.NormalizeFoodCode(entry.Key);
                if (!string.Equals(candidate, resolvedCode, StringComparison.Ordinal)
                    && !string.Equals(candidate, normalizedCode, StringComparison.Ordinal))
                {
                    continue;
                }

                return Math.Max(0f, attr.value);
            }

            return defaultValue;
        }

        /// <summary>
        /// Same lookup order as GetIngredientFloatValue with int.MinValue as the sentinel, so a
        /// stored int.MinValue reads as absent and falls through to the default.
        /// </summary>
        private static int GetIngredientIntValue(ITreeAttribute tree, string resolvedCode, string normalizedCode, int defaultValue)
        {
            int value = tree.GetInt(resolvedCode, int.MinValue);
            if (value != int.MinValue) return value;

            if (!string.Equals(resolvedCode, normalizedCode, StringComparison.Ordinal))
            {
                value = tree.GetInt(normalizedCode, int.MinValue);
                if (value != int.MinValue) return value;
            }

            foreach (var entry in tree)
            {
                if (entry.Value is not IntAttribute attr) continue;
                var candidate = FoodPreferenceUtility.NormalizeFoodCode(entry.Key);
                if (!string.Equals(candidate, resolvedCode, StringComparison.Ordinal)
                    && !string.Equals(candidate, normalizedCode, StringComparison.Ordinal))
                {
                    continue;
                }

                return attr.value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Every write path ends here: the edited root is set back under its key on the entity's
        /// watched attributes.
        /// </summary>
        private static void CommitRootTreeUpdate(
            TreeAttribute watchedAttributes,
            TreeAttribute rootTree)
        {
            watchedAttributes.SetAttribute(RootTreeKey, rootTree);
        }

        private bool TryGetAcquiredTasteConfig(out FoodPreferencesConfig config)
        {
            config = GetActiveConfig();
            return config.EnableAcquiredTaste;
        }

        /// <summary>
        /// A zero or negative configured threshold disables progress for that tier; positive values
        /// are floored at 0.01, and tiers other than Hated and Disliked give 0.
        /// </summary>
        private static float GetAcquiredTasteThresholdForTier(FoodPreferencesConfig config, FoodPreferenceTier tier)
        {
            var threshold = tier switch
            {
                FoodPreferenceTier.Hated => config.HatedToDislikedSaturation,
                FoodPreferenceTier.Disliked => config.DislikedToNeutralSaturation,
                _ => 0f
            };
            if (threshold <= 0f) return 0f;
            return Math.Max(0.01f, threshold);
        }

        private static float GetAcquiredTasteWindowHours(FoodPreferencesConfig config)
        {
            // Floored at 0.01 hours so window index arithmetic never divides by zero.
            return Math.Max(0.01f, config.AcquiredTasteWindowHours);
        }

        /// <summary>
        /// Clamped to the range 0.0001 to 1, so a ratio of 1 allows a whole threshold to be earned
        /// within one window.
        /// </summary>
        private static float GetAcquiredTasteWindowProgressRatio(FoodPreferencesConfig config)
        {
            return Math.Clamp(config.AcquiredTasteWindowProgressRatio, 0.0001f, 1f);
        }

        /// <summary>
        /// Cap is the threshold times the ratio, floored at 0.01; e.g. threshold 8 and ratio 0.5
        /// give 4.
        /// </summary>
        private static float GetAcquiredTasteWindowCap(FoodPreferencesConfig config, float threshold)
        {
            if (threshold <= 0f) return 0f;
            return Math.Max(0.01f, threshold * GetAcquiredTasteWindowProgressRatio(config));
        }

        /// <summary>
        /// Example: 12-hour windows put hour 30 in window 2; non-finite or non-positive time gives
        /// window 0 and out-of-range results are clamped to int limits.
        /// </summary>
        private int GetCurrentAcquiredTasteWindowIndex(
            FoodPreferencesConfig config,
            double? totalInGameHours = null)
        {
            var windowHours = GetAcquiredTasteWindowHours(config);
            var currentHours = totalInGameHours ?? GetCurrentInGameHours();
            if (double.IsNaN(currentHours) || double.IsInfinity(currentHours) || currentHours <= 0)
            {
                return 0;
            }

            var raw = Math.Floor(currentHours / windowHours);
            if (raw <= int.MinValue) return int.MinValue;
            if (raw >= int.MaxValue) return int.MaxValue;
            return (int)raw;
        }

        /// <summary>
        /// A missing calendar, NaN, infinite or negative hours all become 0, which the window index
        /// methods map to window 0.
        /// </summary>
        private double GetCurrentInGameHours()
        {
            var hours = api.World?.Calendar?.TotalHours ?? 0;
            return double.IsNaN(hours) || double.IsInfinity(hours) || hours < 0 ? 0 : hours;
        }

        /// <summary>
        /// Falls back to 24 when the calendar is missing or reports a non-finite or non-positive
        /// day length.
        /// </summary>
        private float GetHoursPerInGameDay()
        {
            var hoursPerDay = api.World?.Calendar?.HoursPerDay ?? RewardDurationBaseHours;
            if (float.IsNaN(hoursPerDay) || float.IsInfinity(hoursPerDay) || hoursPerDay <= 0f)
            {
                return RewardDurationBaseHours;
            }

            return hoursPerDay;
        }

        /// <summary>
        /// Example: 12-hour windows at index 2 and hour 30 give (3 × 12) − 30 = 6 hours left; a
        /// time already past the window's end gives 0.
        /// </summary>
        private static float GetWindowRefreshHoursRemaining(
            FoodPreferencesConfig config,
            int currentWindowIndex,
            double totalInGameHours)
        {
            if (double.IsNaN(totalInGameHours) || double.IsInfinity(totalInGameHours))
            {
                return 0f;
            }

            var windowHours = GetAcquiredTasteWindowHours(config);
            var nextRefreshHours = (currentWindowIndex + 1d) * windowHours;
            var remaining = Math.Max(0, nextRefreshHours - totalInGameHours);
            return (float)remaining;
        }

        /// <summary>
        /// Single access point for settings: the config given at construction, or the shared
        /// defaults when that was null.
        /// </summary>
        private FoodPreferencesConfig GetActiveConfig()
        {
            return config;
        }
    }
}
