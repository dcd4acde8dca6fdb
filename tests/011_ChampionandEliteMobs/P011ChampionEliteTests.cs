using System;
using System.IO;
using System.Linq;
using System.Text;
using Champion_and_Elite_Mobs;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.Common;
using Xunit;

namespace Tests.P011
{
    /// <summary>Every elite here gets its rank and affixes set explicitly (command or TryConfigureEntityState), or the config makes the roll certain, so no assertion depends on a random pick.</summary>
    public class P011ChampionEliteTests
    {
        static readonly string[] Codes = { "drifter-normal", "drifter-deep", "wolf-male" };

        static GameHost Start(string config = null)
        {
            var host = TestHost.Start(typeof(ChampionEliteModSystem), "011_ChampionandEliteMobs", h =>
            {
                if (config != null)
                {
                    var dir = Path.Combine(h.DataPath, "ModConfig");
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(Path.Combine(dir, "championandelitemobs.json"), config);
                }
                foreach (var api in new CoreAPIBase[] { h.Server, h.Client })
                {
                    api.RegisterEntity("EntityAgent", typeof(EntityAgent));
                    foreach (var code in Codes) api.WorldImpl.EntityTypes.Add(new EntityProperties { Code = new AssetLocation("game", code), Class = "EntityAgent" });
                }
                foreach (var code in new[] { "gear-rusty", "gear-temporal" }) h.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game", code) });
            });
            host.Join("Admin").Entity.ServerPos.SetPos(512000, 70, 512000);
            host.Server.WorldImpl.Players[0].Entity.Pos.SetPos(512000, 70, 512000);
            return host;
        }

        static EntityAgent[] Mobs(GameHost host, string code) => host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityAgent>().Where(e => e.Code.Path == code).ToArray();

        static EntityAgent Spawn(GameHost host, string code, MonsterRank rank, params MonsterAffix[] affixes)
        {
            var e = (EntityAgent)host.Server.ClassRegistry.CreateEntity(host.Server.World.GetEntityType(new AssetLocation("game", code)));
            e.ServerPos.SetPos(512000, 70, 512010);
            if (rank != MonsterRank.None) Assert.True(ChampionEliteBehavior.TryConfigureEntityState(e, rank, 0, affixes));
            host.Server.World.SpawnEntity(e);
            return e;
        }

        [Fact]
        public void P011SpawnCommandMakesTheUniqueWithItsAffixesAndMinions()
        {
            using var host = Start();
            Assert.StartsWith("Spawned unique", host.RunLine("/cemspawn drifter-normal unique extra-fast, Stone Skin"));
            var elite = Mobs(host, "drifter-normal").Select(e => e.GetBehavior<ChampionEliteBehavior>()).Single(b => b.Rank == MonsterRank.Unique);
            Assert.Equal(new[] { MonsterAffix.ExtraFast, MonsterAffix.StoneSkin }, elite.Affixes);
            var info = new StringBuilder();
            elite.GetInfoText(info);
            Assert.Contains("Affixes:", info.ToString());
            Assert.Contains("- Stone Skin", info.ToString());

            host.Tick(200);
            Assert.Equal(ChampionEliteConfig.Active.UniqueMinionCount, Mobs(host, "drifter-normal").Count(e => e.GetBehavior<ChampionEliteBehavior>().Rank == MonsterRank.Minion));
            Assert.Contains("Unknown affix: sneaky", host.RunLine("/cemspawn drifter-normal champion sneaky"));
            Assert.Contains("not a vanilla rust", host.RunLine("/cemspawn wolf-male champion"));
        }

        [Fact]
        public void P011CertainChampionRollGivesOneAffixAndSkipsNonRustMobs()
        {
            using var host = Start("{ \"ChampionChance\": 1.0, \"UniqueChance\": 0.0, \"TreasureChance\": 0.0 }");
            var drifter = Spawn(host, "drifter-normal", MonsterRank.None);
            var wolf = Spawn(host, "wolf-male", MonsterRank.None);
            var behavior = drifter.GetBehavior<ChampionEliteBehavior>();
            Assert.Equal(MonsterRank.Champion, behavior.Rank);
            Assert.Single(behavior.Affixes);
            Assert.Equal(MonsterRank.None, wolf.GetBehavior<ChampionEliteBehavior>().Rank);
            Assert.Contains("ChampionChance", File.ReadAllText(Path.Combine(host.DataPath, "ModConfig", "championandelitemobs.json")));
        }

        [Fact]
        public void P011AffixesScaleDamageBothWays()
        {
            using var host = Start();
            var strong = Spawn(host, "drifter-normal", MonsterRank.Champion, MonsterAffix.ExtraStrong);
            var stone = Spawn(host, "drifter-deep", MonsterRank.Champion, MonsterAffix.StoneSkin);
            var wolf = Spawn(host, "wolf-male", MonsterRank.None);

            wolf.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = strong, Type = EnumDamageType.BluntAttack }, 10f);
            Assert.Equal(13.3f, wolf.WatchedAttributes.GetFloat("onHurt"), 3);
            stone.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = wolf, Type = EnumDamageType.Heat }, 10f);
            Assert.Equal(5f, stone.WatchedAttributes.GetFloat("onHurt"), 3);

            var knock = Spawn(host, "drifter-normal", MonsterRank.Champion, MonsterAffix.Knockback);
            var hit = new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = knock, Type = EnumDamageType.BluntAttack };
            wolf.ReceiveDamage(hit, 2f);
            Assert.Equal(5f, hit.KnockbackStrength);
        }

        [Fact]
        public void P011ExtraFastRaisesWalkSpeed()
        {
            using var host = Start();
            var fast = Spawn(host, "drifter-normal", MonsterRank.Champion, MonsterAffix.ExtraFast);
            host.Tick(100);
            Assert.Equal(1.5f, fast.Stats.GetBlended("walkspeed"), 3);
        }

        [Fact]
        public void P011SplittingUniqueDropsGearsAndSplitsOnDeath()
        {
            using var host = Start();
            var unique = Spawn(host, "drifter-normal", MonsterRank.Unique, MonsterAffix.Splitting);
            int before = Mobs(host, "drifter-normal").Length;
            unique.Die(EnumDespawnReason.Death, new DamageSource { Source = EnumDamageSource.Player });
            var drops = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Select(i => i.Itemstack.Collectible.Code.Path).ToList();
            Assert.Contains("gear-rusty", drops);
            Assert.Contains("gear-temporal", drops);
            Assert.Equal(before + 3, Mobs(host, "drifter-normal").Length);
        }

        [Fact]
        public void P011TreasureDrifterNeedsDepthAndGlows()
        {
            using var host = Start();
            Assert.StartsWith("Spawned treasure", host.RunLine("/cemspawn drifter-deep treasure"));
            var treasure = Mobs(host, "drifter-deep").Single();
            host.Tick(200);
            Assert.Equal(new byte[] { 11, 4, 8 }, treasure.LightHsv);

            host.Server.WorldImpl.Players[0].Entity.Pos.Y = 100;
            Assert.Contains("below sea level", host.RunLine("/cemspawn drifter-deep treasure"));
        }

        [Fact]
        public void P011StressTestSpawnsOneEliteEveryThreeSeconds()
        {
            using var host = Start();
            host.RunLine("/cemstresstest");
            Assert.Contains(Mobs(host, "drifter-normal"), e => e.GetBehavior<ChampionEliteBehavior>().Rank == MonsterRank.Unique);
            Assert.Empty(Mobs(host, "drifter-deep"));
            host.Tick(3100);
            Assert.Equal(MonsterRank.Champion, Mobs(host, "drifter-deep").Single().GetBehavior<ChampionEliteBehavior>().Rank);
        }
    }
}
