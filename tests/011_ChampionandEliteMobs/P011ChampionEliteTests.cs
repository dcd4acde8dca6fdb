/*
 * Tests the champion and elite mob system on a server host with one admin player at y 70. Start
 * optionally writes the mod's JSON config before the host starts and registers the two gear items
 * used in drops. Spawn creates a mob from its entity type and lets a setup callback add
 * behaviours. It then places the mob ten blocks along +Z from the player and, unless the rank is
 * None, fixes rank and affixes through TryConfigureEntityState before spawning. Tests drive the
 * /cemspawn and /cemstresstest commands, direct damage and death calls and host ticks. They read
 * back rank, affixes, health, stats, collision size, AI tasks, light and dropped items.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Champion_and_Elite_Mobs;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P011
{
    /// <summary>Every elite here gets its rank and affixes set explicitly (command or TryConfigureEntityState), or the config makes the roll certain, so no assertion depends on a random pick.</summary>
    public class P011ChampionEliteTests
    {
        static GameHost Start(string config = null)
        {
            // A given config is written to the file the mod reads, before the host starts.
            var host = TestHost.Start(typeof(ChampionEliteModSystem), "011_ChampionandEliteMobs", h =>
            {
                if (config != null)
                {
                    var dir = Path.Combine(h.DataPath, "ModConfig");
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(Path.Combine(dir, "championandelitemobs.json"), config);
                }
                // The gear items are registered on the server so unique and treasure loot can drop
                // them.
                foreach (var code in new[] { "gear-rusty", "gear-temporal" }) h.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game", code) });
            });
            // Admin is the first and only player, so later code reaches it as Players[0]; both its
            // ServerPos and Pos are set.
            host.Join("Admin").Entity.ServerPos.SetPos(512000, 70, 512000);
            host.Server.WorldImpl.Players[0].Entity.Pos.SetPos(512000, 70, 512000);
            return host;
        }

        /// <summary>
        /// Matches on code path only, so drifter-normal and drifter-deep are counted apart.
        /// </summary>
        static EntityAgent[] Mobs(GameHost host, string code) => host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityAgent>().Where(e => e.Code.Path == code).ToArray();

        static EntityAgent Spawn(GameHost host, string code, MonsterRank rank, params MonsterAffix[] affixes) => Spawn(host, code, null, rank, affixes);

        /// <summary>The setup gives the mob its behaviours before it spawns.</summary>
        static EntityAgent Spawn(GameHost host, string code, Action<EntityAgent> setup, MonsterRank rank, params MonsterAffix[] affixes)
        {
            // Built from the registered type but not yet in the world, so setup and rank
            // configuration happen before the spawn.
            var e = (EntityAgent)host.Server.ClassRegistry.CreateEntity(host.Server.World.GetEntityType(new AssetLocation("game", code)));
            setup?.Invoke(e);
            // Ten blocks along +Z from the player at Z 512000.
            e.ServerPos.SetPos(512000, 70, 512010);
            // Rank None skips configuration and leaves the mod's own roll to decide at spawn; any
            // other rank must be accepted or the test fails here.
            if (rank != MonsterRank.None) Assert.True(ChampionEliteBehavior.TryConfigureEntityState(e, rank, 0, affixes));
            host.Server.World.SpawnEntity(e);
            return e;
        }

        [Fact]
        public void P011SpawnCommandMakesTheUniqueWithItsAffixesAndMinions()
        {
            using var host = Start();
            // The affix list is comma separated and takes both a hyphenated lower-case name and a
            // spaced title.
            Assert.StartsWith("Spawned unique", host.RunLine("/cemspawn drifter-normal unique extra-fast, Stone Skin"));
            var unique = Mobs(host, "drifter-normal").Single(e => e.GetBehavior<ChampionEliteBehavior>().Rank == MonsterRank.Unique);
            var elite = unique.GetBehavior<ChampionEliteBehavior>();
            // Affixes keep the order they were named in.
            Assert.Equal(new[] { MonsterAffix.ExtraFast, MonsterAffix.StoneSkin }, elite.Affixes);
            // The drifter type's health gets the unique's flat bonus; its task AI is there to be steered.
            Assert.Equal(10f + ChampionEliteConfig.Active.UniqueFlatHealthBonus, unique.GetBehavior<Vintagestory.GameContent.EntityBehaviorHealth>().MaxHealth);
            Assert.NotEmpty(unique.GetBehavior<Vintagestory.GameContent.EntityBehaviorTaskAI>().TaskManager.AllTasks);
            var info = new StringBuilder();
            elite.GetInfoText(info);
            Assert.Contains("Affixes:", info.ToString());
            Assert.Contains("- Stone Skin", info.ToString());

            // After 200 ms of ticks the minion count matches the configured count for a unique.
            host.Tick(200);
            Assert.Equal(ChampionEliteConfig.Active.UniqueMinionCount, Mobs(host, "drifter-normal").Count(e => e.GetBehavior<ChampionEliteBehavior>().Rank == MonsterRank.Minion));
            // An unknown affix and a mob type outside the drifters are both answered with a
            // message instead of a spawn.
            Assert.Contains("Unknown affix: sneaky", host.RunLine("/cemspawn drifter-normal champion sneaky"));
            Assert.Contains("not a vanilla rust", host.RunLine("/cemspawn wolf-male champion"));
        }

        [Fact]
        public void P011CertainChampionRollGivesOneAffixAndSkipsNonRustMobs()
        {
            // Champion chance 1 with the other chances 0 makes every eligible spawn a champion.
            using var host = Start("{ \"ChampionChance\": 1.0, \"UniqueChance\": 0.0, \"TreasureChance\": 0.0 }");
            var drifter = Spawn(host, "drifter-normal", MonsterRank.None);
            var wolf = Spawn(host, "wolf-male", MonsterRank.None);
            var behavior = drifter.GetBehavior<ChampionEliteBehavior>();
            Assert.Equal(MonsterRank.Champion, behavior.Rank);
            // A rolled champion gets exactly one affix.
            Assert.Single(behavior.Affixes);
            // The wolf stays unranked even under a certain roll.
            Assert.Equal(MonsterRank.None, wolf.GetBehavior<ChampionEliteBehavior>().Rank);
            // The config file on disk still holds the ChampionChance key after start.
            Assert.Contains("ChampionChance", File.ReadAllText(Path.Combine(host.DataPath, "ModConfig", "championandelitemobs.json")));
        }

        [Fact]
        public void P011AffixesScaleDamageBothWays()
        {
            using var host = Start();
            var strong = Spawn(host, "drifter-normal", MonsterRank.Champion, MonsterAffix.ExtraStrong);
            var stone = Spawn(host, "drifter-deep", MonsterRank.Champion, MonsterAffix.StoneSkin);
            var wolf = Spawn(host, "wolf-male", MonsterRank.None);

            // ExtraStrong scales the attacker's damage: 10 becomes 13.3 on the wolf, read from its
            // onHurt attribute.
            wolf.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = strong, Type = EnumDamageType.BluntAttack }, 10f);
            Assert.Equal(13.3f, wolf.WatchedAttributes.GetFloat("onHurt"), 3);
            // StoneSkin on the target halves incoming damage, heat included: 10 becomes 5.
            stone.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = wolf, Type = EnumDamageType.Heat }, 10f);
            Assert.Equal(5f, stone.WatchedAttributes.GetFloat("onHurt"), 3);

            var knock = Spawn(host, "drifter-normal", MonsterRank.Champion, MonsterAffix.Knockback);
            var hit = new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = knock, Type = EnumDamageType.BluntAttack };
            host.Tick(500); // past the wolf's post-hit immunity
            wolf.ReceiveDamage(hit, 2f);
            // The Knockback affix writes a strength of 5 into the DamageSource the caller passed.
            Assert.Equal(5f, hit.KnockbackStrength);
        }

        static float Health(Entity e) => e.GetBehavior<EntityBehaviorHealth>().Health;

        /// <summary>
        /// Entity-sourced damage, blunt unless another type is given.
        /// </summary>
        static DamageSource Hit(Entity by, EnumDamageType type = EnumDamageType.BluntAttack) => new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = by, Type = type };

        [Fact]
        public void P011DefiantResistsWeaponsOnlyAndGiantismGrowsOnceWithMoreHealth()
        {
            using var host = Start();
            var wolf = Spawn(host, "wolf-male", MonsterRank.None);
            var defiant = Spawn(host, "drifter-normal", MonsterRank.Champion, MonsterAffix.Defiant);
            // Defiant cuts a 3-point blunt hit to 2.
            defiant.ReceiveDamage(Hit(wolf), 3f);
            Assert.Equal(2f, defiant.WatchedAttributes.GetFloat("onHurt"), 3);
            host.Tick(500);
            // A fire hit of 3 lands in full, so only weapon damage types are resisted.
            defiant.ReceiveDamage(Hit(wolf, EnumDamageType.Fire), 3f);
            Assert.Equal(3f, defiant.WatchedAttributes.GetFloat("onHurt"), 3);

            // Champion (4) and Giantism (4) add to the drifter type's 10 health, once; the size doubles, however many ticks pass.
            var giant = Spawn(host, "drifter-normal", MonsterRank.Champion, MonsterAffix.Giantism);
            // Ticking 500 ms shows the growth and bonus are applied once, not on each tick.
            host.Tick(500);
            // Current health equals the new maximum, so the bonus is granted as health, not only
            // as capacity.
            Assert.Equal(18f, giant.GetBehavior<EntityBehaviorHealth>().MaxHealth);
            Assert.Equal(18f, Health(giant));
            // The base width from the type's properties; the live box is twice that.
            float size = giant.Properties.CollisionBoxSize.X;
            Assert.Equal(2 * size, giant.CollisionBox.XSize, 3);
            // Touch distance is the base width plus 1.0 in total, so it does not double with the
            // box.
            Assert.Equal(size + 0.3 + 0.7, giant.touchDistance, 3);
        }

        [Fact]
        public void P011TemporalBurnDrainsPlayersOnlyAndRustRotWearsHealthDownOverTime()
        {
            // Small rust rot values keep the whole effect inside the two seconds ticked below.
            using var host = Start("{ \"RustRotTotalDamage\": 2, \"RustRotDurationSeconds\": 1, \"RustRotTicksPerDuration\": 4 }");
            var burner = Spawn(host, "drifter-normal", MonsterRank.Champion, MonsterAffix.TemporalBurn);
            var player = host.Server.WorldImpl.Players[0].Entity;
            var stability = player.GetBehavior<EntityBehaviorTemporalStabilityAffected>();
            player.ReceiveDamage(Hit(burner), 0.2f);
            // Temporal burn drains stability by 1.5 times the damage actually taken, as recorded
            // in onHurt, from a starting stability of 1.
            Assert.Equal(1 - 1.5 * player.WatchedAttributes.GetFloat("onHurt"), stability.OwnStability, 3);
            var wolf = Spawn(host, "wolf-male", MonsterRank.None);
            var wolfStability = new EntityBehaviorTemporalStabilityAffected(wolf);
            wolf.AddBehavior(wolfStability);
            // The wolf takes the hit, yet its stability stays at 1.0 with the behaviour added, so
            // the drain applies to players only.
            Assert.True(wolf.ReceiveDamage(Hit(burner), 0.2f));
            Assert.Equal(1.0, wolfStability.OwnStability);

            var rotter = Spawn(host, "drifter-normal", MonsterRank.Champion, MonsterAffix.RustRot);
            var prey = Spawn(host, "wolf-male", MonsterRank.None);
            prey.ReceiveDamage(Hit(rotter), 2f);
            // The wolf type's 12 health: the hit, then the first of four ticks of 0.5 every 250 ms.
            Assert.Equal(12f - 2f - 0.5f, Health(prey), 3);
            host.Tick(2000);
            // After two seconds the rot has ended at its configured total: 12 - 2 from the hit - 2
            // from the rot = 8.
            Assert.Equal(8f, Health(prey), 3);
        }

        [Fact]
        public void P011TreasureDrifterFleesPlayersAndDropsItsTreasureTables()
        {
            using var host = Start();
            // Items from the treasure loot tables, alongside the gears added in Start.
            foreach (var code in new[] { "seeds-cabbage", "flaxtwine" }) host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game", code) });
            EntityBehaviorTaskAI ai = null;
            // Flee, melee and seek tasks are added before spawn to show how treasure rank rewrites
            // them.
            var treasure = Spawn(host, "drifter-deep", e =>
            {
                e.AddBehavior(ai = new EntityBehaviorTaskAI(e));
                ai.TaskManager.AddTask(new AiTaskFleeEntity(e, JsonObject.FromJson("{priority:1.5}"), null));
                ai.TaskManager.AddTask(new AiTaskMeleeAttack(e, JsonObject.FromJson("{priority:2}"), null));
                ai.TaskManager.AddTask(new AiTaskSeekEntity(e, JsonObject.FromJson("{priority:1.8}"), null));
            }, MonsterRank.Treasure);

            // Without AI tasks to lean on, it steers away by itself.
            var plain = Spawn(host, "drifter-deep", e => e.AddBehavior(new EntityBehaviorTaskAI(e)), MonsterRank.Treasure);

            host.Tick(100);
            // Treasure adds 12 to the type's 10 health.
            Assert.Equal(10f + 12f, treasure.GetBehavior<EntityBehaviorHealth>().MaxHealth);
            // Only one task remains, at priority 99.
            Assert.Equal(99f, Assert.Single(ai.TaskManager.AllTasks).Priority);
            // The player stands 10 blocks north: it heads south.
            Assert.True(plain.Controls.Forward);
            // The mob stands at Z 512010 and the player at 512000, so its walk vector points
            // toward larger Z with no X part.
            Assert.True(plain.Controls.WalkVector.Z > 0);
            Assert.Equal(0, plain.Controls.WalkVector.X, 6);

            // A death caused by a player rolls the treasure tables; each total is summed over
            // every dropped stack of that item.
            treasure.Die(EnumDespawnReason.Death, new DamageSource { Source = EnumDamageSource.Player });
            var drops = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().GroupBy(i => i.Itemstack.Collectible.Code.Path).ToDictionary(g => g.Key, g => g.Sum(i => i.Itemstack.StackSize));
            Assert.InRange(drops["seeds-cabbage"], 5, 15);
            Assert.InRange(drops["flaxtwine"], 8, 20);
            Assert.InRange(drops["gear-rusty"], 8, 20);
            Assert.InRange(drops["gear-temporal"], 1, 2);
        }

        [Fact]
        public void P011SpawnCommandIsRefusedToPlayersWithoutControlServer()
        {
            using var host = Start();
            var guest = host.Join("Guest");
            // RunServerLine runs as the given player; without the controlserver privilege both
            // commands reply with a permission message.
            Assert.Contains("You do not have permission", host.RunServerLine("/cemspawn drifter-normal champion", guest));
            Assert.Contains("You do not have permission", host.RunServerLine("/cemstresstest", guest));
            // The refused spawn leaves no drifter behind.
            Assert.Empty(Mobs(host, "drifter-normal"));
        }

        [Fact]
        public void P011ExtraFastRaisesWalkSpeed()
        {
            using var host = Start();
            var fast = Spawn(host, "drifter-normal", MonsterRank.Champion, MonsterAffix.ExtraFast);
            host.Tick(100);
            // After one tick of behaviour the blended walk speed is 1.5.
            Assert.Equal(1.5f, fast.Stats.GetBlended("walkspeed"), 3);
        }

        [Fact]
        public void P011SplittingUniqueDropsGearsAndSplitsOnDeath()
        {
            using var host = Start();
            var unique = Spawn(host, "drifter-normal", MonsterRank.Unique, MonsterAffix.Splitting);
            // Counted before the death, so the three extra drifters afterwards are the split
            // offspring.
            int before = Mobs(host, "drifter-normal").Length;
            unique.Die(EnumDespawnReason.Death, new DamageSource { Source = EnumDamageSource.Player });
            var drops = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Select(i => i.Itemstack.Collectible.Code.Path).ToList();
            // A unique's death drops both gear kinds.
            Assert.Contains("gear-rusty", drops);
            Assert.Contains("gear-temporal", drops);
            Assert.Equal(before + 3, Mobs(host, "drifter-normal").Length);
        }

        [Fact]
        public void P011SplitOffspringOfAUniqueKilledByDamageGetAThirdOfItsMaxHealth()
        {
            using var host = Start();
            var unique = Spawn(host, "drifter-normal", MonsterRank.Unique, MonsterAffix.Splitting);
            float parentMax = unique.GetBehavior<EntityBehaviorHealth>().MaxHealth;
            var before = Mobs(host, "drifter-normal");
            // The unique dies through damage here instead of a direct Die call, and offspring
            // still appear.
            unique.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Player, Type = EnumDamageType.BluntAttack }, 1000);

            // New mobs are those missing from the list taken before the hit.
            var offspring = Mobs(host, "drifter-normal").Except(before).ToArray();
            Assert.NotEmpty(offspring);
            // Each child's current health is 0.33 times the parent's maximum.
            Assert.All(offspring, o => Assert.Equal(parentMax * 0.33f, o.GetBehavior<EntityBehaviorHealth>().Health, 3));
        }

        [Fact]
        public void P011TreasureDrifterNeedsDepthAndGlows()
        {
            using var host = Start();
            // Run at the admin's y 70, the spawn passes the depth check.
            Assert.StartsWith("Spawned treasure", host.RunLine("/cemspawn drifter-deep treasure"));
            var treasure = Mobs(host, "drifter-deep").Single();
            host.Tick(200);
            // After 200 ms of ticks the treasure mob carries this light value.
            Assert.Equal(new byte[] { 11, 4, 8 }, treasure.LightHsv);

            // With the player raised to y 100 the same command refuses to spawn.
            host.Server.WorldImpl.Players[0].Entity.Pos.Y = 100;
            Assert.Contains("below sea level", host.RunLine("/cemspawn drifter-deep treasure"));
        }

        [Fact]
        public void P011StressTestSpawnsOneEliteEveryThreeSeconds()
        {
            using var host = Start();
            // The stress test spawns its first elite, a unique drifter-normal, at once, and no
            // deep drifter yet.
            host.RunLine("/cemstresstest");
            Assert.Contains(Mobs(host, "drifter-normal"), e => e.GetBehavior<ChampionEliteBehavior>().Rank == MonsterRank.Unique);
            Assert.Empty(Mobs(host, "drifter-deep"));
            // After just over three seconds exactly one deep drifter has been added, as a
            // champion.
            host.Tick(3100);
            Assert.Equal(MonsterRank.Champion, Mobs(host, "drifter-deep").Single().GetBehavior<ChampionEliteBehavior>().Rank);
        }
    }
}
