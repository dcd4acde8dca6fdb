/*
 * Holds the mod's tunable values as settable properties with defaults. Newtonsoft can fill them
 * from JSON, and any key missing from the file keeps the default shown here.
 */
namespace ExpandedBeekeeping
{
    public class ModConfig
    {
        /// <summary>
        /// Has no initializer, so it defaults to 0.
        /// </summary>
        public float MinActiveTemperature { get; set; }

        public double EmptyToWaxHours { get; set; } = 24;
        public double WaxToHoneyHours { get; set; } = 48;
        public double ProductionVariance { get; set; } = 0.2;

        public double BroodHoursEmpty { get; set; } = 72;
        public double BroodHoursWax { get; set; } = 36;
        public float TemperatureBonus { get; set; } = 5;

        public int HiveSourceRadius { get; set; } = 10;

        public int FlowerScanRadius { get; set; } = 8;
        public int FlowerScanMinY { get; set; } = -7;
        public int FlowerScanMaxY { get; set; } = 4;

        public int ColonySmallFlowerThreshold { get; set; } = 6;
        public int ColonyLargeFlowerThreshold { get; set; } = 13;

        public double SwarmCooldownHours { get; set; } = 48;
        public float SwarmSpeedFactor { get; set; } = 0.5f;

        public int MaxBeemobsNearBroodBox { get; set; } = 3;

        /// <summary>
        /// Compared with &gt;= against the number of beemobs within PlayerBeeCapRadius of the
        /// player. With the default of 1, hive spawns stop once a single beemob is near that
        /// player.
        /// </summary>
        public int MaxBeemobsNearPlayer { get; set; } = 1;
        /// <summary>
        /// Used as both the horizontal and the vertical search range around a hive's center when
        /// picking the player a hive spawns bees for.
        /// </summary>
        public float BeePlayerDetectionRange { get; set; } = 2f;
        /// <summary>
        /// Together with BeeSpawnMaxCooldownMs, bounds the random delay after a hive spawn or smoke
        /// check. The maximum is inclusive because one is added before Rand.Next.
        /// </summary>
        public int BeeSpawnMinCooldownMs { get; set; } = 15000;
        public int BeeSpawnMaxCooldownMs { get; set; } = 30000;
        public int SkepBreakSpawnCooldownMs { get; set; } = 1500;
        public float PlayerBeeCapRadius { get; set; } = 10f;

        // Smoker
        public double SmokerBurnHours { get; set; } = 1;
        public float SmokerIgniteSeconds { get; set; } = 1f;
        public int SmokerBlockRadius { get; set; } = 2;

        // Harvest yields and hold time
        public float HarvestHoldSeconds { get; set; } = 1f;
        public int HoneyHarvestAmount { get; set; } = 2;
        public int WaxHarvestAmount { get; set; } = 1;
        public int BroodHarvestAmount { get; set; } = 1;

        // Beekeeper's suit: max fractional reduction when all 7 slots are worn
        // (1.0 = full immunity). Reduction scales linearly with slots worn:
        // (wornCount/7) * this value.
        public float BeekeeperSuitMaxDamageReduction { get; set; } = 1f;

        public bool BeekeeperVeilSuppressesAggro { get; set; } = true;
    }
}
