/*
 * Drives the blood-trail mod through a test host. The server-side bleeding behavior decides when a
 * hit starts bleeding, applies bleed damage and ends the bleeding; the client-side behavior drops
 * the particle trail; and the server config file is loaded. Start can write the server config into
 * ModConfig before the mod loads, and SpawnWolf builds an entity with the bleeding behavior and 10
 * health. Tests deal damage through ReceiveDamage, advance time with host.Tick, and read the
 * bleeding flag from the watched attributes or catch the arguments of OnStartBleeding and
 * OnStopBleeding.
 */
using System;
using System.IO;
using System.Linq;
using BloodTrail;
using BloodTrail.src.Client;
using BloodTrail.src.Config;
using BloodTrail.src.Server;
using ConfigLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Xunit;

namespace Tests.P045
{
    public class P045BloodTrailTests
    {
        /// <summary>
        /// A null serverConfig leaves the file absent so the mod's defaults apply; otherwise the
        /// text is written as given, broken JSON included.
        /// </summary>
        static GameHost Start(string serverConfig = null) => TestHost.Start(typeof(BloodTrail.Core), "045_BloodTrail", h =>
        {
            if (serverConfig == null) return;
            var dir = Directory.CreateDirectory(Path.Combine(h.DataPath, "ModConfig")).FullName;
            File.WriteAllText(Path.Combine(dir, BloodTrail.Core.ConfigServerName), serverConfig);
        });

        /// <summary>A wolf on the server with the bleeding behavior (as its entity JSON would add it) and 10 health.</summary>
        static (EntityAgent wolf, EntityBleedingBehavior bleeding) SpawnWolf(GameHost host)
        {
            var wolf = new EntityAgent { Code = new AssetLocation("game:wolf-male") };
            // The behavior type is found in the server class registry under the name the mod
            // registered and is constructed with the wolf as its entity.
            var bleeding = (EntityBleedingBehavior)Activator.CreateInstance(host.Server.ClassRegistry.GetEntityBehaviorClass("EntityBleedingBehavior"), wolf);
            wolf.SidedProperties.Behaviors.Add(bleeding);
            // Health is kept in the "health" tree attribute under currenthealth, which the
            // bleed-damage test reads back.
            var health = new TreeAttribute();
            health.SetFloat("currenthealth", 10);
            wolf.WatchedAttributes["health"] = health;
            host.Server.WorldImpl.SpawnEntity(wolf);
            return (wolf, bleeding);
        }

        [Fact]
        public void PlayerHitAboveThresholdStartsBleedingOtherHitsDoNot()
        {
            using var host = Start();
            var player = host.Join("hunter");
            var (wolf, bleeding) = SpawnWolf(host);
            BleedingEventArgs started = null;
            bleeding.OnStartBleeding += (_, e) => started = e;

            // Neither of these two hits may start bleeding: the first has no player behind it, and
            // the second comes from the player but deals only 1.
            wolf.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = new EntityAgent() }, 5);
            host.Tick(600); // past the post-hit immunity
            wolf.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Player, SourceEntity = player.Entity }, 1);
            Assert.False(wolf.WatchedAttributes.GetBool(EntityBleedingBehavior.WA_isBleeding));
            Assert.Null(started);

            // An arrow: the player is the cause, not the source.
            host.Tick(600);
            // A hit of 1.5 whose CauseEntity is the player does start it, and the captured event
            // names the wolf.
            wolf.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = new EntityAgent(), CauseEntity = player.Entity }, 1.5f);
            Assert.True(wolf.WatchedAttributes.GetBool(EntityBleedingBehavior.WA_isBleeding));
            Assert.Same(wolf, started.Entity);
        }

        [Fact]
        public void BleedDamageLowersHealthOncePerBleedTick()
        {
            // Player origin is switched off so that a fall can start bleeding, with 0.5 damage
            // every 1.0 s.
            using var host = Start("{ \"CausedByPlayer\": false, \"BleedDamageEnabled\": true, \"BleedDamageTick\": 1.0, \"BleedDamage\": 0.5 }");
            var (wolf, _) = SpawnWolf(host);
            wolf.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Fall }, 2);

            // 2050 ms covers two full bleed ticks, so health is 10 - 2 (the fall) - 2 x 0.5 = 7,
            // compared to 3 decimals.
            host.Tick(2050);
            float hp = wolf.WatchedAttributes.GetTreeAttribute("health").GetFloat("currenthealth");
            Assert.Equal(10f - 2f - 2 * 0.5f, hp, 3);
        }

        [Fact]
        public void BleedingStopsAtTheTimerOnlyOnceItsDurationHasPassed()
        {
            // Chance 100 makes the fall start bleeding every time, and the duration of 1 is
            // counted from bleedingStartTime.
            using var host = Start("{ \"CausedByPlayer\": false, \"BleedingChance\": 100, \"BleedingDuration\": 1 }");
            var (wolf, bleeding) = SpawnWolf(host);
            BleedingEventArgs stopped = null;
            bleeding.OnStopBleeding += (_, e) => stopped = e;
            wolf.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Fall }, 2);
            // The duration is measured on the wall clock from the start; the test dates the start.
            var start = typeof(EntityBleedingBehavior).GetField("bleedingStartTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // A start time one minute in the future means no duration has passed, so bleeding must
            // go on through the 1050 ms tick.
            start.SetValue(bleeding, (long?)DateTimeOffset.UtcNow.AddMinutes(1).ToUnixTimeMilliseconds());
            host.Tick(1050);
            Assert.True(wolf.WatchedAttributes.GetBool(EntityBleedingBehavior.WA_isBleeding));
            Assert.Null(stopped);

            // A start 5 s in the past puts the 1 s duration behind it, and StopTime is expected at
            // start plus duration, t0 + 1000, not at the moment of the tick.
            long t0 = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 5000;
            start.SetValue(bleeding, (long?)t0);
            host.Tick(1000);
            Assert.False(wolf.WatchedAttributes.GetBool(EntityBleedingBehavior.WA_isBleeding));
            Assert.Equal(t0 + 1000, stopped.StopTime);
        }

        [Fact]
        public void ClientDropsBloodWhileTheFlagIsSetAndWashesItAwayInRain()
        {
            using var host = Start();
            var world = host.Client.WorldImpl;
            // The particle behavior comes from the client class registry, and the wolf is placed
            // at 100.5, 60, 100.5.
            var wolf = new EntityAgent { Code = new AssetLocation("game:wolf-male") };
            wolf.SidedProperties.Behaviors.Add((EntityBehavior)Activator.CreateInstance(host.Client.ClassRegistry.GetEntityBehaviorClass("EntityBleedingBehaviorParticles"), wolf));
            wolf.ServerPos.SetPos(100.5, 60, 100.5);
            world.SpawnEntity(wolf);

            // While the flag is unset nothing spawns; once it is set, 400 ms give 5 spawns, with
            // life length taken from the client config.
            host.Tick(400);
            Assert.Equal(0, world.ParticleSpawnCount);

            wolf.WatchedAttributes.SetBool(EntityBleedingBehavior.WA_isBleeding, true);
            host.Tick(400);
            Assert.Equal(5, world.ParticleSpawnCount);
            var drops = (SimpleParticleProperties)world.LastParticles;
            Assert.Equal(unchecked((int)0xffff0000), drops.Color);
            Assert.Equal(BloodTrail.Core.ConfigClient.BloodDuration, drops.LifeLength);

            // Rainfall 1 switches the particle life length to the under-rain value within 80 ms.
            world.BlockAccessorImpl.Climate.Rainfall = 1;
            host.Tick(80);
            Assert.Equal(BloodTrail.Core.ConfigClient.BloodDurationUnderRain, ((SimpleParticleProperties)world.LastParticles).LifeLength);

            // Dead: the trail goes on for BleedDurationAfterDeath (3 s), then stops.
            wolf.Alive = false;
            // 3200 ms take the dead wolf past its after-death span, so the following 800 ms add no
            // spawns.
            host.Tick(3200);
            int count = world.ParticleSpawnCount;
            host.Tick(800);
            Assert.Equal(count, world.ParticleSpawnCount);
        }

        [Fact]
        public void ConfigFileKeepsItsValuesAndABrokenOneIsLeftAsItIsWhileDefaultsApply()
        {
            // BleedingChance 250 comes back as 100, and the file is rewritten to hold the keys it
            // lacked.
            using (var host = Start("{ \"BleedingDuration\": 20, \"BleedingChance\": 250 }"))
            {
                Assert.Equal(20, BloodTrail.Core.ConfigServer.BleedingDuration);
                Assert.Equal(100, BloodTrail.Core.ConfigServer.BleedingChance);
                // The rewrite adds the settings the file lacked.
                Assert.Contains("BleedDamageTick", File.ReadAllText(Path.Combine(host.DataPath, "ModConfig", BloodTrail.Core.ConfigServerName)));
            }
            // JSON that can't be parsed leaves the file unchanged, and BleedingDuration falls back
            // to 13.
            using (var host = Start("{ \"BleedingDuration\": \"not a number\" "))
            {
                Assert.Equal(13, BloodTrail.Core.ConfigServer.BleedingDuration);
                Assert.Equal("{ \"BleedingDuration\": \"not a number\" ", File.ReadAllText(Path.Combine(host.DataPath, "ModConfig", BloodTrail.Core.ConfigServerName)));
            }
        }

        [Fact]
        public void StartRegistersTheServerAndClientPagesWithConfigLib()
        {
            // Drawing the pages needs ImGui's native library, which needs a newer C library than this
            // machine has; the pages are checked to be in place.
            using var host = Start();
            // Both pages are registered on the client's ConfigLib system under these codes, server
            // page first.
            var pages = host.Client.ModLoader.GetModSystem<ConfigLibModSystem>().CustomConfigs.ToList();
            Assert.Equal(new[] { "bloodtrail:bloodtrail-server", "bloodtrail:bloodtrail-client" }, pages);
        }
    }
}
