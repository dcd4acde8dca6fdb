/*
 * Tests that lightning impacts make the lightning spawn system place a dragon nest entity. Start
 * boots the host with the mod and replaces the world's random with a fixed one, so every chance
 * roll returns a value the test sets. Strike fires lightning impact end events at one position,
 * and Nests collects the loaded entities whose code is the nest. The tests show that a spawn
 * happens on the fourth strike, and that a failed roll or an unloaded chunk still uses up those
 * four strikes.
 */
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P020
{
    public class P020Tests
    {
        /// <summary>
        /// NextDouble always returns Value, so a roll can be changed in the middle of a test, as
        /// the failed-roll test does after its first four strikes.
        /// </summary>
        class P020FixedRandom : Random
        {
            public double Value;
            public override double NextDouble() => Value;
        }

        static readonly AssetLocation Nest = new AssetLocation("draconis:dragon-nest-weaver");

        static GameHost Start(double roll, out P020FixedRandom rand, Action<GameHost> beforeStart = null)
        {
            var host = TestHost.Start(typeof(LightningSpawnSystem), "020_Draconis", beforeStart);
            host.Server.WorldImpl.Rand = rand = new P020FixedRandom { Value = roll };
            return host;
        }

        static void Strike(GameHost host, int times, double x = 100.3, double y = 80, double z = 200.7)
        {
            var weather = host.Server.ModLoader.GetModSystem<WeatherSystemServer>();
            for (int i = 0; i < times; i++) weather.TriggerLightningImpactEnd(new Vec3d(x, y, z));
        }

        static Entity[] Nests(GameHost host) => host.Server.WorldImpl.LoadedEntities.Values.Where(e => e.Code == Nest).ToArray();

        [Fact]
        public void FourthStrikeInLoadedChunkSpawnsNestAboveImpact()
        {
            using var host = Start(0.0, out _);
            // 100 / 32 = 3 and 200 / 32 = 6, which is the chunk column that holds the default
            // strike position (100.3, 200.7).
            host.Server.WorldManager.LoadChunkColumn(100 / 32, 200 / 32);

            Strike(host, 3);
            Assert.Empty(Nests(host));
            Strike(host, 1);

            var nest = Assert.Single(Nests(host));
            // The nest sits at the centre of the struck block (100.5, 200.5), one block above the
            // impact height of 80.
            Assert.Equal(new Vec3d(100.5, 81, 200.5), nest.ServerPos.XYZ);
            Assert.Equal("EntityAgent", nest.Properties.Class);
        }

        [Fact]
        public void ChanceComesFromConfigAssetClampedToOne()
        {
            // The asset sets a chance of 7 and the roll is 0.99, so a spawn on the fourth strike
            // shows the chance is taken from the asset and is not used as an over-one value.
            using var host = Start(0.99, out var rand, h => h.Server.AssetsImpl.Add(new AssetLocation("draconis:config/weaverspawn-config.json"), Encoding.UTF8.GetBytes("{\"nestSpawnChance\": 7}")));
            host.Server.WorldManager.LoadChunkColumn(3, 6);

            Strike(host, 4);

            Assert.Single(Nests(host));
        }

        [Fact]
        public void FailedRollAndUnloadedChunkEachUseUpFourStrikes()
        {
            // A roll of 0.061 fails against the default chance, so these four strikes count but
            // spawn nothing. A roll of 0.0 on the next four still spawns nothing, because no chunk
            // is loaded yet.
            using var host = Start(0.061, out var rand);
            Strike(host, 4);
            rand.Value = 0.0;
            Strike(host, 4);
            Assert.Empty(Nests(host));

            // Column (3, 6) holds the strike position. The count starts again here, so three
            // strikes are not enough and the fourth one spawns.
            host.Server.WorldManager.LoadChunkColumn(3, 6);
            Strike(host, 3);
            Assert.Empty(Nests(host));
            Strike(host, 1);
            Assert.Single(Nests(host));
        }
    }
}
