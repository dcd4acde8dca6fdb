/*
 * Tests that the SteadyGreenHouses mod makes berry bushes, beehives, fast-forward growth, fruit
 * tree roots and soil info treat a greenhouse as a steady 20 °C whatever the outdoor climate. Each
 * test sets the outdoor temperature, builds one entity with the Greenhouse field set and one
 * without, and compares their progress.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P081
{
    public class P081SteadyGreenHousesTests
    {
        static GameHost Start(float outdoorTemperature)
        {
            var host = TestHost.Start(typeof(SteadyGreenHouses.SteadyGreenHouses), "081_SteadyGreenHouses");
            // The climate temperature on the host's block accessor is the outdoor value the
            // entities read.
            host.Server.WorldImpl.BlockAccessorImpl.Climate.Temperature = outdoorTemperature;
            return host;
        }

        static T Place<T>(GameHost host, T be, bool greenhouse) where T : BlockEntity
        {
            be.Pos = new BlockPos(10, 100, 10);
            // Set by reflection on a public field named Greenhouse, so this works for any block
            // entity type with that field; for a type without it GetField returns null and the
            // call throws.
            typeof(T).GetField("Greenhouse").SetValue(be, greenhouse);
            // Initialize runs after Pos and Greenhouse are set, so the entity starts with both.
            be.Initialize(host.Server);
            return be;
        }

        [Theory]
        [InlineData(-10f)]
        [InlineData(40f)]
        public void BerryBushInGreenhouseGrowsAtSteady20(float outdoor)
        {
            using var host = Start(outdoor);
            var inside = Place(host, new BlockEntityBerryBush(), true);
            var outside = Place(host, new BlockEntityBerryBush(), false);

            host.Tick(2000);

            Assert.Equal(1, inside.Stage);
            Assert.Equal(0, outside.Stage);
        }

        [Fact]
        public void BeehiveInGreenhouseIsHarvestableAtSteady20()
        {
            // At 0 °C outside, the outdoor hive does not become harvestable in the same 2000 ms.
            using var host = Start(0);
            var inside = Place(host, new BlockEntityBeehive(), true);
            var outside = Place(host, new BlockEntityBeehive(), false);

            host.Tick(2000);

            Assert.True(inside.Harvestable);
            Assert.False(outside.Harvestable);
        }

        [Fact]
        public void FastForwardGrowthInGreenhouseCountsAtSteady20()
        {
            using var host = Start(-10);
            var inside = Place(host, new BlockEntityFastForwardGrowth(), true);
            var outside = Place(host, new BlockEntityFastForwardGrowth(), false);

            // Update(6) offers six hours; inside all six count at 20 °C, outside at -10 °C none
            // do.
            inside.Update(6);
            outside.Update(6);

            Assert.Equal(6, inside.GrownHours);
            Assert.Equal(0, outside.GrownHours);
        }

        [Fact]
        public void FruitTreeInGreenhouseGrowsAtSteady20()
        {
            using var host = Start(-10);
            var root = new FruitTreeRootBH(new BlockEntitySoilNutrition { Pos = new BlockPos(10, 100, 10) }) { Greenhouse = true };
            root.Initialize(host.Server, null);

            // Exactly 20 at -10 °C outside: the greenhouse value replaces the climate reading
            // rather than adding an offset to it.
            Assert.Equal(20f, root.GetGrowthTemperature());
        }

        [Fact]
        public void GreenhouseInfoLinesShowXInsteadOf5()
        {
            using var host = Start(10);
            // The +5 bonus text is put in place so the test can see the mod turn the 5 into X.
            Lang.Translations["greenhousetempbonus"] = "Greenhouse: +5°C";
            try
            {
                // The same line check runs for a bush, a hive and a soil nutrition entity, all
                // built with Greenhouse set.
                foreach (BlockEntity be in new BlockEntity[] { Place(host, new BlockEntityBerryBush(), true), Place(host, new BlockEntityBeehive(), true), Place(host, new BlockEntitySoilNutrition(), true) })
                {
                    var sb = new StringBuilder();
                    be.GetBlockInfo(null, sb);
                    Assert.Contains("Greenhouse: +X°C", sb.ToString());
                }
            }
            finally { Lang.Translations.Remove("greenhousetempbonus"); }
        }
    }
}
