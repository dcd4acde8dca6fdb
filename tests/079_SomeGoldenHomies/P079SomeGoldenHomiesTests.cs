/*
 * Checks how the somegoldenhomies mod, through Harmony, changes bee particles and harvest timing
 * in FromGoldenCombs brood pots and Langstroth boxes. Each test starts a host with the
 * FromGoldenCombs assembly added from the repo's stubs folder, builds pot or box subclasses that
 * set protected state directly, and calls their particle spawn. The static Bees.MinQuantity is set
 * to -1 first, so -1 afterwards means nothing spawned, and any other value is the activity level
 * the spawn used. Every test removes the mod's patches in finally, because Harmony patches are
 * process-wide and would reach the next test.
 */
using System.IO;
using FromGoldenCombs.BlockEntities;
using FromGoldenCombs.Util.Config;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P079
{
    /// <summary>
    /// Sets Api, Pos and the hive flags directly instead of calling Initialize, and exposes the
    /// protected start position and the spawn call.
    /// </summary>
    class P079Pot : BECeramicBroodPot
    {
        public P079Pot(ICoreAPI api, BlockPos pos, bool active, float activity) { Api = api; Pos = pos; isActiveHive = active; _activityLevel = activity; }
        public Vec3d Start => startPos;
        public void Spawn() => SpawnBeeParticles(0.3f);
    }

    /// <summary>
    /// Same pattern for a Langstroth box, always built active, so only its position and the time of
    /// day decide whether bees appear; HarvestBase exposes the harvest value the tests read after
    /// Spawn.
    /// </summary>
    class P079Box : BELangstrothStack
    {
        public P079Box(ICoreAPI api, BlockPos pos, float activity) { Api = api; Pos = pos; _isActiveHive = true; _activityLevel = activity; }
        public float HarvestBase => harvestBase;
        public void Spawn() => SpawnBeeParticles(0.3f);
    }

    public class P079SomeGoldenHomiesTests
    {
        /// <summary>
        /// Harmony owner id of the mod's patches, used both to check ownership and to unpatch.
        /// </summary>
        const string Id = "somegoldenhomies";

        /// <summary>Starts the part with the FromGoldenCombs stand-in loaded before it, as the start does; at noon.</summary>
        static GameHost Start()
        {
            var stub = Path.Combine(TestHost.RepoRoot, "stubs", "FromGoldenCombs");
            var host = TestHost.Start(typeof(SomeGoldenHomies.SomeGoldenHomiesModSystem), "079_SomeGoldenHomies",
                h => h.AddMod(typeof(BECeramicBroodPot).Assembly, stub));
            // Twelve total hours puts the calendar at noon, in daylight.
            host.Server.WorldImpl.CalendarImpl.TotalHoursValue = 12;
            // Spawning overwrites MinQuantity with the hive's activity, so -1 left in place means
            // no bees were spawned.
            BECeramicBroodPot.Bees.MinQuantity = -1;
            return host;
        }

        [Fact]
        public void P079BroodPotBeesMayStartBelowTheHive()
        {
            using var host = Start();
            try
            {
                // Confirms the spawn method is patched under this mod's id before relying on its
                // behavior.
                Assert.Contains(Id, Harmony.GetPatchInfo(AccessTools.Method(typeof(BECeramicBroodPot), "SpawnBeeParticles")).Owners);
                var pot = new P079Pot(host.Server, new BlockPos(3, 10, 3), true, 0.7f);
                pot.Spawn();
                Assert.Equal(0.7f, BECeramicBroodPot.Bees.MinQuantity);
                // Same instance, not an equal copy: the patched spawn hands the pot's own start
                // vector to the particle properties.
                Assert.Same(pot.Start, BECeramicBroodPot.Bees.MinPos);
                // At the pot's centre or up to a block below or above it, never on its top (y + 1) as the plug-in's own code does.
                Assert.True(pot.Start.Y >= 9 && pot.Start.Y < 11, "start y " + pot.Start.Y);
            }
            finally { new Harmony(Id).UnpatchAll(Id); }
        }

        [Fact]
        public void P079NoBeesAtNightOrFromAnIdleHive()
        {
            using var host = Start();
            var config = FGCServerConfig.Current;
            try
            {
                // An inactive pot at noon must leave -1.
                new P079Pot(host.Server, new BlockPos(3, 10, 3), false, 0.7f).Spawn();
                // Twenty-four total hours moves the calendar to midnight of the next day, so the
                // active pot is now refused by time of day.
                host.Server.WorldImpl.CalendarImpl.TotalHoursValue = 24;
                new P079Pot(host.Server, new BlockPos(3, 10, 3), true, 0.7f).Spawn();
                // The bottom Langstroth box spawns none at night, yet its harvest time follows the setting.
                var box = new P079Box(host.Server, new BlockPos(5, 5, 5), 0.4f);
                // Registering the box in the block accessor lets code that looks up its position
                // find it.
                host.Server.WorldImpl.BlockAccessorImpl.BlockEntities[box.Pos] = box;
                FGCServerConfig.Current = new FGCServerConfig { LangstrothDaysToHarvestIn30DayMonths = 20 };
                box.Spawn();
                Assert.Equal(-1, BECeramicBroodPot.Bees.MinQuantity);
                // Same formula as the other Langstroth test with 20 days: 20 * 9/30 * 24 = 144
                // hours, so the harvest base follows the config even when no bees spawn.
                Assert.Equal(144f, box.HarvestBase, 3);
            }
            finally { FGCServerConfig.Current = config; new Harmony(Id).UnpatchAll(Id); }
        }

        [Fact]
        public void P079OnlyTheBottomLangstrothBoxSpawnsBeesAndHarvestTimeFollowsTheConfig()
        {
            using var host = Start();
            var config = FGCServerConfig.Current;
            try
            {
                var bottom = new P079Box(host.Server, new BlockPos(5, 5, 5), 0.4f);
                // The top box sits one block above the bottom one; its activity 0.9 would show in
                // MinQuantity if it spawned.
                var top = new P079Box(host.Server, new BlockPos(5, 6, 5), 0.9f);
                host.Server.WorldImpl.BlockAccessorImpl.BlockEntities[bottom.Pos] = bottom;
                host.Server.WorldImpl.BlockAccessorImpl.BlockEntities[top.Pos] = top;
                FGCServerConfig.Current = new FGCServerConfig { LangstrothDaysToHarvestIn30DayMonths = 10 };

                top.Spawn();
                Assert.Equal(-1, BECeramicBroodPot.Bees.MinQuantity);
                // 10 days of a 30-day month in 9-day months of 24 hours: 10 * 9/30 * 24 hours.
                Assert.Equal(72f, top.HarvestBase, 3);

                bottom.Spawn();
                // 0.4 is the bottom box's own activity, so the spawn came from the bottom box.
                Assert.Equal(0.4f, BECeramicBroodPot.Bees.MinQuantity);
            }
            finally { FGCServerConfig.Current = config; new Harmony(Id).UnpatchAll(Id); }
        }
    }
}
