/*
 * Holds the server's storage capacities and perish settings, and repairs them after loading.
 * EnsureDefaults first runs the version-gated migration, then stamps the current version. It then
 * replaces invalid or specific legacy perish values with defaults and raises every stack or
 * capacity count to at least 1. ProduceStoragePerishDefaults supplies the shared half-vessel
 * multiplier and helpers that turn a configured multiplier into a final rate by scaling the
 * storage-vessel vegetable rate.
 */
namespace AlteVik.Shared.Config
{
    internal static class ProduceStoragePerishDefaults
    {
        public const float StorageVesselVegetablePerishRate = 0.75f;
        public const float HalfVesselPerishMultiplier = 0.5f;
        /// <summary>
        /// 0.375 equals StorageVesselVegetablePerishRate × HalfVesselPerishMultiplier (0.75 × 0.5),
        /// the value ToFinalPerishRate(0.5) returns.
        /// </summary>
        public const float LegacyHalfVesselPerishMultiplier = 0.375f;

        /// <summary>
        /// Uses an absolute tolerance of 0.0001 rather than a relative one; any comparison
        /// involving NaN returns false.
        /// </summary>
        public static bool NearlyEquals(float a, float b)
        {
            return Math.Abs(a - b) < 0.0001f;
        }

        /// <summary>
        /// Returns the factor that turns currentMultiplier into targetMultiplier when multiplied by
        /// it, e.g. target 0.5 and current 0.75 give 0.667. A current value of zero, below zero or
        /// NaN fails the negated test, so the target itself is returned.
        /// </summary>
        public static float AsFinalTransitionMultiplier(float targetMultiplier, float currentMultiplier)
        {
            return !(currentMultiplier > 0f) ? targetMultiplier : targetMultiplier / currentMultiplier;
        }

        /// <summary>
        /// Scales the 0.75 base rate, e.g. a multiplier of 0.5 gives 0.375 and 2 gives 1.5.
        /// </summary>
        public static float ToFinalPerishRate(float storageVesselMultiplier)
        {
            return StorageVesselVegetablePerishRate * storageVesselMultiplier;
        }

        public static float GetMultiplierFromConfig(float configValue)
        {
            // The negated comparison sends zero, negatives and NaN to 0.5, so
            // ToFinalPerishRateFromConfig(0) is 0.75 × 0.5 = 0.375.
            return !(configValue > 0f) ? HalfVesselPerishMultiplier : configValue;
        }

        public static float ToFinalPerishRateFromConfig(float configValue)
        {
            return ToFinalPerishRate(GetMultiplierFromConfig(configValue));
        }
    }

    public sealed class AlteVikServerConfig
    {
        /// <summary>
        /// Written into ConfigVersion by EnsureDefaults once migrations have run, so
        /// ApplyConfigMigrations acts only on objects whose version is still below it.
        /// </summary>
        private const int CurrentConfigVersion = 1;
        public const int DefaultIngotDisplaySlotCapacity = 64;

        /// <summary>
        /// Starts at 0 when nothing sets it, which ApplyConfigMigrations treats as a config from
        /// before versioning.
        /// </summary>
        public int ConfigVersion { get; set; }
        public int IngotDisplaySlotCapacity { get; set; } = DefaultIngotDisplaySlotCapacity;
        public float CrockShelfPerishMultiplier { get; set; } = ProduceStoragePerishDefaults.HalfVesselPerishMultiplier;
        /// <summary>
        /// These two are rates rather than multipliers and may be zero; EnsureDefaults only
        /// replaces negative or NaN values here, while the multipliers must stay above zero.
        /// </summary>
        public float ChefsCounterPerishRate { get; set; } = 0.1f;
        public float ChefsCounterCellarPerishRate { get; set; } = 0.05f;
        public float ChefsCounterPerishMultiplier { get; set; } = 1f;
        public float ProduceRackPerishMultiplier { get; set; } = ProduceStoragePerishDefaults.HalfVesselPerishMultiplier;
        public float BakeryDisplayLadderPerishMultiplier { get; set; } = ProduceStoragePerishDefaults.HalfVesselPerishMultiplier;
        public float MushroomBasketsPerishMultiplier { get; set; } = ProduceStoragePerishDefaults.HalfVesselPerishMultiplier;
        public float ProduceBinPerishMultiplier { get; set; } = ProduceStoragePerishDefaults.HalfVesselPerishMultiplier;
        public float DeliDisplayPerishMultiplier { get; set; } = 1f;
        public float LargeBarrelPerishMultiplier { get; set; } = ProduceStoragePerishDefaults.HalfVesselPerishMultiplier;
        public int ProduceRackStoredStacks { get; set; } = 3;
        public int ProduceBinStoredStacks { get; set; } = 3;
        public int ProduceStallStoredStacks { get; set; } = 8;
        public int LittleThingsStoredStacks { get; set; } = 3;
        public int GemShelfSlotCapacity { get; set; } = 5;
        public int DrawerSlotStoredStacks { get; set; } = 1;
        public int StoneStorageCapacity { get; set; } = 25000;
        public int PowderJarSmallJarStoredStacks { get; set; } = 4;
        public int PowderJarLargeJarStoredStacks { get; set; } = 6;
        public int WorkbenchFirewoodSlotCapacity { get; set; } = 64;
        public int WorkbenchCoalStoredStacks { get; set; } = 3;
        public int TailorBenchFlaxFiberSlotCapacity { get; set; } = 320;
        public int TailorBenchTwineSlotCapacity { get; set; } = 320;
        public int BlockPaletMaxStoredBlocks { get; set; } = 700;
        public int FirewoodHolderCapacity { get; set; } = 686;

        public void EnsureDefaults()
        {
            // Must run before the next two lines: stamping the version first would disable the
            // migration, and the migration's test expects the capacity before the Math.Max clamp.
            ApplyConfigMigrations();
            IngotDisplaySlotCapacity = Math.Max(1, IngotDisplaySlotCapacity);
            ConfigVersion = CurrentConfigVersion;
            // Zero, negative, or (within 0.0001) the 0.75 vessel rate are all reset to 0.5.
            if (CrockShelfPerishMultiplier <= 0f || ProduceStoragePerishDefaults.NearlyEquals(CrockShelfPerishMultiplier, ProduceStoragePerishDefaults.StorageVesselVegetablePerishRate))
            {
                CrockShelfPerishMultiplier = ProduceStoragePerishDefaults.HalfVesselPerishMultiplier;
            }
            ChefsCounterPerishRate = EnsureNonNegative(ChefsCounterPerishRate, 0.1f);
            ChefsCounterCellarPerishRate = EnsureNonNegative(ChefsCounterCellarPerishRate, 0.05f);
            ChefsCounterPerishMultiplier = EnsurePositive(ChefsCounterPerishMultiplier, 1f);
            ProduceRackPerishMultiplier = EnsureProduceStoragePerishMultiplier(ProduceRackPerishMultiplier);
            BakeryDisplayLadderPerishMultiplier = EnsureProduceStoragePerishMultiplier(BakeryDisplayLadderPerishMultiplier);
            MushroomBasketsPerishMultiplier = EnsureProduceStoragePerishMultiplier(MushroomBasketsPerishMultiplier);
            ProduceBinPerishMultiplier = EnsureProduceStoragePerishMultiplier(ProduceBinPerishMultiplier);
            // The Deli display and large barrel go through EnsurePositive, so unlike the four
            // produce multipliers above they keep a configured 0.375.
            DeliDisplayPerishMultiplier = EnsurePositive(DeliDisplayPerishMultiplier, 1f);
            LargeBarrelPerishMultiplier = EnsurePositive(LargeBarrelPerishMultiplier, ProduceStoragePerishDefaults.HalfVesselPerishMultiplier);
            // Counts get a floor of 1 and no upper bound, so a configured 0 becomes 1.
            ProduceRackStoredStacks = Math.Max(1, ProduceRackStoredStacks);
            ProduceBinStoredStacks = Math.Max(1, ProduceBinStoredStacks);
            ProduceStallStoredStacks = Math.Max(1, ProduceStallStoredStacks);
            LittleThingsStoredStacks = Math.Max(1, LittleThingsStoredStacks);
            GemShelfSlotCapacity = Math.Max(1, GemShelfSlotCapacity);
            DrawerSlotStoredStacks = Math.Max(1, DrawerSlotStoredStacks);
            StoneStorageCapacity = Math.Max(1, StoneStorageCapacity);
            PowderJarSmallJarStoredStacks = Math.Max(1, PowderJarSmallJarStoredStacks);
            PowderJarLargeJarStoredStacks = Math.Max(1, PowderJarLargeJarStoredStacks);
            WorkbenchFirewoodSlotCapacity = Math.Max(1, WorkbenchFirewoodSlotCapacity);
            WorkbenchCoalStoredStacks = Math.Max(1, WorkbenchCoalStoredStacks);
            TailorBenchFlaxFiberSlotCapacity = Math.Max(1, TailorBenchFlaxFiberSlotCapacity);
            TailorBenchTwineSlotCapacity = Math.Max(1, TailorBenchTwineSlotCapacity);
            BlockPaletMaxStoredBlocks = Math.Max(1, BlockPaletMaxStoredBlocks);
            FirewoodHolderCapacity = Math.Max(1, FirewoodHolderCapacity);
        }

        /// <summary>
        /// Example: version 0 with capacity 1 or less becomes 64, version 0 with capacity 10 is
        /// kept, and version 1 with capacity 1 is left for the clamp in EnsureDefaults.
        /// </summary>
        private void ApplyConfigMigrations()
        {
            // Heuristic one-time migration for configs written before configVersion existed.
            // Treat old low values as vanilla/unset so they migrate to the larger default.
            if (ConfigVersion < 1 && IngotDisplaySlotCapacity <= 1)
            {
                IngotDisplaySlotCapacity = DefaultIngotDisplaySlotCapacity;
            }
        }

        private static float EnsurePositive(float value, float fallback)
        {
            // The negated comparison makes NaN fall back as well as zero and negatives.
            return !(value > 0f) ? fallback : value;
        }

        private static float EnsureProduceStoragePerishMultiplier(float value)
        {
            // Zero, negative, or (within 0.0001) the legacy 0.375 are reset to 0.5; any other
            // value, e.g. 0.8, is kept.
            return value <= 0f || ProduceStoragePerishDefaults.NearlyEquals(value, ProduceStoragePerishDefaults.LegacyHalfVesselPerishMultiplier)
                ? ProduceStoragePerishDefaults.HalfVesselPerishMultiplier
                : value;
        }

        private static float EnsureNonNegative(float value, float fallback)
        {
            // Zero is kept; only NaN and negative values take the fallback.
            return float.IsNaN(value) || value < 0f ? fallback : value;
        }
    }
}
