/*
 * Tests the healing springs mod by placing a hot-water block at Spring during start-up, optionally
 * writing healingsprings.yaml first, then joining players in or above it. A P056DamageLog
 * behaviour on each player records what ReceiveDamage delivers, so heals show up as Heal entries
 * with their amounts. The tests check heal timing, the written and upgraded config, and whether
 * bucket pickup turns the block's filled stack into boiling water.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P056
{
    /// <summary>Records what the player entity receives through ReceiveDamage.</summary>
    class P056DamageLog : EntityBehavior
    {
        /// <summary>
        /// Each entry is the damage type and the amount as the behaviour receives them.
        /// </summary>
        public readonly List<(EnumDamageType type, float amount)> Hits = new List<(EnumDamageType, float)>();
        public P056DamageLog(Entity entity) : base(entity) { }
        public override string PropertyName() => "p056damagelog";
        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage) => Hits.Add((damageSource.Type, damage));
    }

    public class P056HealingSpringsTests
    {
        const string Part = "056_HealingSprings";
        static readonly BlockPos Spring = new BlockPos(10, 5, 10);

        /// <summary>
        /// The filled stack starts as plain waterportion. With pickup on, the mod is expected to
        /// change it to boilingwaterportion.
        /// </summary>
        static Block HotWater(string code = "game:boilingwater-still-7") => new Block
        {
            Code = new AssetLocation(code),
            Attributes = new JsonObject(JToken.Parse("{ waterTightContainerProps: { whenFilled: { stack: { type: 'item', code: 'waterportion' } } } }"))
        };

        static GameHost StartWith(string config, Block block)
        {
            // Config and block are set up in the start callback so both are in place before the
            // mod loads.
            return TestHost.Start(typeof(HealingSprings.HealingSprings), Part, host =>
            {
                if (config != null)
                {
                    Directory.CreateDirectory(GamePaths.ModConfig);
                    File.WriteAllText(Path.Combine(GamePaths.ModConfig, "healingsprings.yaml"), config);
                }
                host.Server.WorldImpl.AddBlock(block);
                host.Server.WorldImpl.BlockAccessor.SetBlock(block.BlockId, Spring);
            });
        }

        static P056DamageLog JoinAt(GameHost host, string name, BlockPos pos)
        {
            var player = host.Join(name);
            // Players stand 0.1 above the block's floor at its centre, inside the water block. The
            // damage log is attached after joining.
            player.Entity.TeleportTo(new Vec3d(pos.X + 0.5, pos.Y + 0.1, pos.Z + 0.5));
            var log = new P056DamageLog(player.Entity);
            player.Entity.AddBehavior(log);
            return log;
        }

        [Fact]
        public void PlayerInHotSpringIsHealedOncePerIntervalAfterAFullWait()
        {
            var block = HotWater();
            using var host = StartWith(null, block);
            var bather = JoinAt(host, "Bather", Spring);
            // The walker stands one block higher, outside the spring, and receives nothing.
            var walker = JoinAt(host, "Walker", Spring.UpCopy());

            // Default interval 1.5 s, ticks every 750 ms: the first tick only starts the clock.
            host.Tick(1500);
            Assert.Empty(bather.Hits);
            // After 3000 ms there were ticks at 750, 1500, 2250 and 3000. The clock starts at the
            // first, and the single heal of 0.1 comes 1.5 s later.
            host.Tick(1500);
            Assert.Equal(new[] { (EnumDamageType.Heal, 0.1f) }, bather.Hits);
            Assert.Empty(walker.Hits);
        }

        [Fact]
        public void DefaultConfigIsWrittenAndBucketsPickUpHotWater()
        {
            var block = HotWater();
            using var host = StartWith(null, block);

            var config = File.ReadAllText(Path.Combine(GamePaths.ModConfig, "healingsprings.yaml"));
            // With no file present, a version 2 config with pickup on is written, and the block's
            // bucket stack becomes boilingwaterportion.
            Assert.StartsWith("version: 2", config);
            Assert.Contains("can-pickup: true", config);
            Assert.Equal("boilingwaterportion", block.Attributes["waterTightContainerProps"]["whenFilled"]["stack"]["code"].AsString());
        }

        [Fact]
        public void OldConfigIsUpgradedOnceAndItsSettingsAreRead()
        {
            var block = HotWater();
            // A version 1 file with a comma decimal and a trailing comment. It is rewritten as
            // version 2 with one can-pickup line, and "0,5" is read as 0.5.
            using var host = StartWith("version: 1\nenabled: true\nheal-amount: 0,5 # comma decimal\nheal-interval-seconds: 0.2\n", block);
            var lines = File.ReadAllLines(Path.Combine(GamePaths.ModConfig, "healingsprings.yaml"));
            Assert.Equal("version: 2", lines[0]);
            Assert.Single(lines, l => l.StartsWith("can-pickup: true"));

            // 0.2 s interval: ticks every 100 ms, first heal 200 ms after the first tick.
            var bather = JoinAt(host, "Bather", Spring);
            // Ticks come at 100, 200 and 300 ms: the clock starts at 100 and the heal lands at
            // 300, giving one heal of 0.5.
            host.Tick(300);
            Assert.Equal(new[] { (EnumDamageType.Heal, 0.5f) }, bather.Hits);
        }

        [Fact]
        public void DisabledHealingAndPickupOffChangeNothing()
        {
            var block = HotWater();
            // Healing and pickup are both off, so five seconds give no heal and the bucket stack
            // stays waterportion.
            using var host = StartWith("version: 2\nenabled: false\ncan-pickup: false\n", block);
            var bather = JoinAt(host, "Bather", Spring);
            host.Tick(5000);
            Assert.Empty(bather.Hits);
            Assert.Equal("waterportion", block.Attributes["waterTightContainerProps"]["whenFilled"]["stack"]["code"].AsString());
        }

        [Fact]
        public void LeavingTheSpringRestartsTheWait()
        {
            var block = HotWater();
            using var host = StartWith(null, block);
            var bather = JoinAt(host, "Bather", Spring);
            host.Tick(1500);
            // Moving away for one 750 ms tick resets the wait. Back in the spring, 1500 ms holds
            // only the restart tick and one more 750 ms later, short of 1.5 s.
            bather.entity.TeleportTo(new Vec3d(0.5, 50, 0.5));
            host.Tick(750);
            bather.entity.TeleportTo(new Vec3d(Spring.X + 0.5, Spring.Y, Spring.Z + 0.5));
            host.Tick(1500);
            Assert.Empty(bather.Hits);
        }
    }
}
