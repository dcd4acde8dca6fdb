/*
 * Exercises the SyreraBehaviors mod's blocks and entity behaviours on a test host that ticks a
 * server and a client. Helpers register blocks with JSON attributes, lay square floors around the
 * fixed point X, Y, Z, count placed blocks by code prefix, join players there and read their
 * temporal stability, and spawn entities carrying one named behaviour. Each test places a spire,
 * marker, rift ward or behaviour-carrying entity, advances time with Tick, and checks block
 * changes, stability values, spawned entities, fog modifiers, registered renderers or log lines.
 * Some cases repeat on the client to check that the behaviour leaves the client's world unchanged.
 */
using System.Linq;
using HarmonyLib;
using SyreraBehaviors;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P096
{
    public class P096SyreraBehaviorsTests
    {
        /// <summary>
        /// Every test builds around this point; blocks and players are placed relative to it.
        /// </summary>
        const int X = 512000, Y = 120, Z = 512000;

        /// <summary>
        /// before is passed to TestHost.Start; the first test uses it to set the configured chunk
        /// radius that the mod then changes.
        /// </summary>
        static GameHost Start(System.Action<GameHost> before = null) => TestHost.Start(typeof(ModSystemSyreraBehaviors), "096_SyreraBehaviors", before);

        static Block AddBlock(CoreAPIBase api, string code, string entityClass = null, string attributes = null, EnumBlockMaterial material = EnumBlockMaterial.Stone)
            => api.WorldImpl.AddBlock(new Block { Code = new AssetLocation(code), EntityClass = entityClass, Attributes = attributes == null ? null : JsonObject.FromJson(attributes), BlockMaterial = material });

        /// <summary>A square of the block at height y, r blocks out around (X, Z).</summary>
        static void Floor(CoreAPIBase api, Block block, int y, int r)
        {
            // Covers (2r + 1)² positions: r = 3 lays 49 blocks, r = 5 lays 121.
            for (int dx = -r; dx <= r; dx++)
                for (int dz = -r; dz <= r; dz++) api.World.BlockAccessor.SetBlock(block.BlockId, new BlockPos(X + dx, y, Z + dz));
        }

        /// <summary>
        /// Counts placed positions, so each block whose code path starts with the prefix counts
        /// once wherever it stands.
        /// </summary>
        static int Count(CoreAPIBase api, string pathStart) => api.WorldImpl.BlockAccessorImpl.BlockIds.Values.Count(id => api.World.GetBlock(id).Code.Path.StartsWith(pathStart));

        static EntityBehaviorTemporalStabilityAffected Stability(GameHost host, string name, double dy = 0)
        {
            var e = host.Join(name).Entity;
            // The feet land on the block corner X, Z, half a block off on each axis from the
            // centre of a block placed there.
            e.TeleportTo(new Vec3d(X, Y + dy, Z));
            return e.GetBehavior<EntityBehaviorTemporalStabilityAffected>();
        }

        [Fact]
        public void StartRaisesAndSavesChunkRadiusAndPatchesTheRiftWard()
        {
            var target = AccessTools.Method(typeof(BlockEntityRiftWard), "OnServerTick");
            // The before hook lowers the configured radius to 6.
            using (var host = Start(h => h.Server.ServerImpl.ConfigImpl.MaxChunkRadius = 6))
            {
                // Start raised it to 10 and flagged the config for saving.
                Assert.Equal(10, host.Server.ServerImpl.Config.MaxChunkRadius);
                Assert.True(host.Server.ServerImpl.ConfigDirty);
                Assert.Contains("syrera.behaviors.riftwardpatch", Harmony.GetPatchInfo(target).Owners);
                // The rift particle behaviour class is registered on the client only.
                Assert.Null(host.Server.ClassRegistry.GetEntityBehaviorClass("riftParticles"));
                Assert.Equal(typeof(BehaviorRiftParticles), host.Client.ClassRegistry.GetEntityBehaviorClass("riftParticles"));
            }
            // Once the host is disposed the mod's patch is gone; the null check covers a method
            // left with no patches at all.
            Assert.False(Harmony.GetPatchInfo(target)?.Owners.Contains("syrera.behaviors.riftwardpatch") == true);
            using (var host = Start())
            {
                // Without the hook the radius of 12, already above 10, is kept and nothing is
                // flagged for saving.
                Assert.Equal(12, host.Server.ServerImpl.Config.MaxChunkRadius);
                Assert.False(host.Server.ServerImpl.ConfigDirty);
            }
        }

        [Fact]
        public void RiftSpireDrainsStabilityOfPlayersInItsCylinderOnly()
        {
            using var host = Start();
            var near = Stability(host, "Near");
            // Seven blocks up is outside the spire's reach, so that player's stability stays at 1.
            var above = Stability(host, "Above", dy: 7);
            var spire = AddBlock(host.Server, "syrerabehaviors:riftspire", "BlockEntityRiftSpire", "{ instability: { radius: 5, strength: 1, multiplier: 2 } }");
            // The spire stands one block below the players' feet.
            host.Server.World.BlockAccessor.SetBlock(spire.BlockId, new BlockPos(X, Y - 1, Z));
            host.Tick(1000);

            // At 0.7 blocks from the centre the drain is strength * (1 + closeness) per second.
            double closeness = 1 - System.Math.Sqrt(0.5) / 5;
            // sqrt(0.5) ≈ 0.707 gives closeness ≈ 0.859, so one second drains about 1.859 and
            // stability ends near -0.859, checked to 2 decimals.
            Assert.Equal(1 - (1 + closeness), near.OwnStability, 2);
            Assert.Equal(1.0, above.OwnStability);
        }

        [Fact]
        public void CaveSpireDrainsStabilityToo()
        {
            using var host = Start();
            var near = Stability(host, "Near");
            var spire = AddBlock(host.Server, "syrerabehaviors:cavespire", "BlockEntityCaveSpire");
            host.Server.World.BlockAccessor.SetBlock(spire.BlockId, new BlockPos(X, Y - 1, Z));
            host.Tick(1000);
            // From a start of 1, ending below 0 means more than one unit drained in the second.
            Assert.True(near.OwnStability < 0);
        }

        [Fact]
        public void SpireAgesIntoItsConvertBlockUnlessTheRollFails()
        {
            using var host = Start();
            var mature = AddBlock(host.Server, "syrerabehaviors:riftspire-mature");
            // The two spires use the nested aging object and the flat ageHoursToConvert,
            // ageFailureChance and convertBlock keys, so both attribute shapes are read.
            var ages = AddBlock(host.Server, "syrerabehaviors:riftspire-a", "BlockEntityRiftSpire", "{ aging: { hoursToConvert: 0.01, failureChance: 0, convertTo: 'syrerabehaviors:riftspire-mature' } }");
            var fails = AddBlock(host.Server, "syrerabehaviors:riftspire-b", "BlockEntityRiftSpire", "{ ageHoursToConvert: 0.01, ageFailureChance: 1, convertBlock: 'syrerabehaviors:riftspire-mature' }");
            var ba = host.Server.World.BlockAccessor;
            ba.SetBlock(ages.BlockId, new BlockPos(X, Y, Z));
            // Placed 20 blocks apart; with failure chance 1 this spire must still be itself after
            // the ticks.
            ba.SetBlock(fails.BlockId, new BlockPos(X + 20, Y, Z));
            host.Tick(2000);

            // 0.01 game hours pass within the 2 s of ticks, and with failure chance 0 the first
            // spire has become the mature block.
            Assert.Equal(mature, ba.GetBlock(new BlockPos(X, Y, Z)));
            Assert.Equal(fails, ba.GetBlock(new BlockPos(X + 20, Y, Z)));
        }

        [Fact]
        public void SpireKeepsAtMostMaxActiveMobsAndReplacesTheDead()
        {
            using var host = Start();
            host.Server.WorldImpl.EntityTypes.Add(new EntityProperties { Code = new AssetLocation("game:drifter"), Class = "EntityAgent" });
            // An 11 x 11 soil floor under the spire gives spawns ground within the radius of 3.
            Floor(host.Server, AddBlock(host.Server, "game:soil-low-normal", material: EnumBlockMaterial.Soil), Y - 1, 5);
            var spire = AddBlock(host.Server, "syrerabehaviors:riftspire", "BlockEntityRiftSpire", "{ spawning: { entities: ['game:drifter'], chancePerTick: 1, maxActive: 2, radius: 3 } }");
            host.Server.World.BlockAccessor.SetBlock(spire.BlockId, new BlockPos(X, Y, Z));

            host.Tick(300);
            // Spawned mobs carry an origin attribute of "riftspire", which tells them apart from
            // the joined players.
            var mobs = host.Server.WorldImpl.LoadedEntities.Values.Where(e => e.Attributes.GetString("origin") == "riftspire").ToList();
            Assert.Equal(2, mobs.Count);
            // After one dies, further ticks spawn a replacement and the alive count returns to the
            // cap of 2.
            mobs[0].Die();
            host.Tick(300);
            Assert.Equal(2, host.Server.WorldImpl.LoadedEntities.Values.Count(e => e.Alive && e.Attributes.GetString("origin") == "riftspire"));
        }

        [Fact]
        public void SpireTurnsSoilDevastatedAndGrowsOneGrowthAnInterval()
        {
            using var host = Start();
            // A 7 x 7 soil floor one below the spire's level, wider than the growth radius of 2.
            Floor(host.Server, AddBlock(host.Server, "game:soil-low-normal", material: EnumBlockMaterial.Soil), Y - 1, 3);
            AddBlock(host.Server, "game:devastatedsoil-0", material: EnumBlockMaterial.Soil);
            foreach (var v in new[] { "shard", "shrike", "thorns", "bush" }) AddBlock(host.Server, "game:devgrowth-" + v, material: EnumBlockMaterial.Plant);
            // With chance 1 and 50 attempts an interval plenty of soil turns devastated; the
            // asserts still expect a single growth.
            var spire = AddBlock(host.Server, "syrerabehaviors:riftspire", "BlockEntityRiftSpire", "{ devastationGrowth: { chancePerAttempt: 1, attemptsPerInterval: 50, intervalGameHours: 0.01, radius: 2 } }");
            host.Server.World.BlockAccessor.SetBlock(spire.BlockId, new BlockPos(X, Y, Z));
            host.Tick(1500);

            Assert.True(Count(host.Server, "devastatedsoil") > 1);
            Assert.Equal(1, Count(host.Server, "devgrowth-"));
            // Single also proves there is exactly one growth position, and the block under it must
            // be devastated soil.
            var growth = host.Server.WorldImpl.BlockAccessorImpl.BlockIds.Single(kv => host.Server.World.GetBlock(kv.Value).Code.Path.StartsWith("devgrowth-")).Key;
            Assert.StartsWith("devastatedsoil", host.Server.World.BlockAccessor.GetBlock(growth.DownCopy()).Code.Path);
        }

        [Theory]
        [InlineData("riftspire", "BlockEntityRiftSpire", "BlockEntityRiftSpireMarker")]
        [InlineData("cavespire", "BlockEntityCaveSpire", "BlockEntityCaveSpireMarker")]
        public void BrokenSpireLeavesItsMarker(string code, string entityClass, string markerClass)
        {
            using var host = Start();
            var marker = AddBlock(host.Server, "syrerabehaviors:" + code + "marker", markerClass);
            var spire = AddBlock(host.Server, "syrerabehaviors:" + code, entityClass);
            var pos = new BlockPos(X, Y, Z);
            var ba = host.Server.World.BlockAccessor;
            ba.SetBlock(spire.BlockId, pos);
            // Breaking is triggered with a null player, straight through the block's own handler.
            spire.OnBlockBroken(host.Server.World, pos, null);
            host.Tick(50);

            Assert.Equal(marker, ba.GetBlock(pos));
            // Both the marker block and its block entity class must be in place after one tick.
            Assert.Equal(markerClass, ba.GetBlockEntity(pos)?.GetType().Name);
        }

        [Theory]
        [InlineData("BlockEntityRiftSpire")]
        [InlineData("BlockEntityCaveSpire")]
        public void SpireReachesItsVerticalMinimumAndSpawnsNoMobOnWater(string entityClass)
        {
            using var host = Start();
            var above = Stability(host, "Above", dy: 5);
            host.Server.WorldImpl.EntityTypes.Add(new EntityProperties { Code = new AssetLocation("game:drifter"), Class = "EntityAgent" });
            var water = AddBlock(host.Server, "game:water-still-7", material: EnumBlockMaterial.Liquid);
            water.LiquidLevel = 7;
            Floor(host.Server, water, Y - 1, 5);
            // The same code and JSON serve both entity classes: instability radius 2, and spawning
            // with chance 1 that would otherwise place drifters.
            var spire = AddBlock(host.Server, "syrerabehaviors:spire", entityClass, "{ instability: { radius: 2 }, spawning: { entities: ['game:drifter'], chancePerTick: 1, maxActive: 2, radius: 3 } }");
            host.Server.World.BlockAccessor.SetBlock(spire.BlockId, new BlockPos(X, Y, Z));
            // Water covers the floor and the block above the spire, leaving no dry ground within
            // the spawn radius.
            host.Server.World.BlockAccessor.SetBlock(water.BlockId, new BlockPos(X, Y + 1, Z));
            host.Tick(1000);

            // 4 blocks above the centre: beyond the radius of 2, within the vertical minimum of 5.
            Assert.True(above.OwnStability < 1);
            // Chance 1 and a second of ticks still produce no drifter while only water surrounds
            // the spire.
            Assert.DoesNotContain(host.Server.WorldImpl.LoadedEntities.Values, e => e.Code?.Path == "drifter");
        }

        [Theory]
        [InlineData("BlockEntityRiftSpireMarker", "riftRespawn")]
        [InlineData("BlockEntityCaveSpireMarker", "caveSpireRespawn")]
        public void MarkerRespawnsTheSpireOnNearbyGroundAndRemovesItself(string entityClass, string key)
        {
            using var host = Start();
            // A 7 x 7 soil floor one below the marker gives ground within the respawn radius of 2.
            Floor(host.Server, AddBlock(host.Server, "game:soil-low-normal", material: EnumBlockMaterial.Soil), Y - 1, 3);
            var young = AddBlock(host.Server, "wvalnetix:riftspire-juvenile1");
            // The respawn settings sit under a key that differs by marker class, so the key is
            // passed in with the class.
            var marker = AddBlock(host.Server, "syrerabehaviors:marker", entityClass, "{ " + key + ": { hours: 0.01, radius: 2, blockCode: 'wvalnetix:riftspire-juvenile1' } }");
            var pos = new BlockPos(X, Y, Z);
            var ba = host.Server.World.BlockAccessor;
            ba.SetBlock(marker.BlockId, pos);
            host.Tick(5000);

            // Block id 0 and no entity at the marker's position: the marker has removed itself.
            Assert.Equal(0, ba.GetBlock(pos).BlockId);
            Assert.Null(ba.GetBlockEntity(pos));
            // Single: exactly one juvenile spire was placed anywhere.
            var placed = host.Server.WorldImpl.BlockAccessorImpl.BlockIds.Where(kv => kv.Value == young.BlockId).Select(kv => kv.Key).Single();
            Assert.Equal(Y, placed.Y);
            // The new spire must sit on the soil's top at Y, at most one block off the marker on X
            // and Z.
            Assert.InRange(placed.X, X - 1, X + 1);
            Assert.InRange(placed.Z, Z - 1, Z + 1);
        }

        [Theory]
        [InlineData("BlockEntityRiftSpireMarker", "riftRespawn")]
        [InlineData("BlockEntityCaveSpireMarker", "caveSpireRespawn")]
        public void MarkerRetriesAMissingBlockHalfAnHourFromNowAfterALongPause(string entityClass, string key)
        {
            using var host = Start();
            // The block code names no registered block, so each respawn attempt logs a line
            // mentioning it.
            var marker = AddBlock(host.Server, "syrerabehaviors:marker", entityClass, "{ " + key + ": { hours: 0.01, blockCode: 'unknownspire' } }");
            host.Server.World.BlockAccessor.SetBlock(marker.BlockId, new BlockPos(X, Y, Z));
            host.Tick(4000);
            var log = host.Server.LoggerImpl.Lines;
            // Lines logged so far form the baseline.
            int before = log.Count(l => l.Contains("unknownspire"));
            // After the calendar jumps forward, 10 s of ticks must log exactly one more attempt.
            host.Server.WorldImpl.CalendarImpl.Add(10);
            host.Tick(10000);
            Assert.Equal(before + 1, log.Count(l => l.Contains("unknownspire")));
        }

        [Fact]
        public void MarkerWaitsWhileItsSpireBlockIsMissing()
        {
            using var host = Start();
            var marker = AddBlock(host.Server, "syrerabehaviors:riftspiremarker", "BlockEntityRiftSpireMarker", "{ riftRespawn: { hours: 0.01, blockCode: 'unknownspire' } }");
            var pos = new BlockPos(X, Y, Z);
            host.Server.World.BlockAccessor.SetBlock(marker.BlockId, pos);
            host.Tick(5000);
            // The marker keeps its block entity as long as its spire block cannot be found.
            Assert.IsType<BlockEntityRiftSpireMarker>(host.Server.World.BlockAccessor.GetBlockEntity(pos));
        }

        [Fact]
        public void ClientFogRisesOnlyWithinTheNearestSpiresRadius()
        {
            using var host = Start();
            var player = host.Join("P").Entity;
            var client = host.Client;
            // Added and placed on the client only, since the fog is read from the client's ambient
            // modifiers.
            var spire = AddBlock(client, "syrerabehaviors:riftspire", "BlockEntityRiftSpire", "{ riftFog: { radius: 10, fogDensity: 0.05, fogColor: [0.5, 0.2, 0.1] } }");
            // 30 blocks east is outside the radius of 10, so the modifier exists but with weight
            // 0.
            client.World.BlockAccessor.SetBlock(spire.BlockId, new BlockPos(X + 30, Y, Z));
            var centity = client.WorldImpl.Player.Entity;
            host.Tick(1000);
            var fog = client.Ambient.CurrentModifiers["syrera:rifts-globalfog"];
            Assert.Equal(0f, fog.FogDensity.Weight);

            // At X + 28 the player is about 2 blocks from the spire, well within its radius.
            centity.TeleportTo(new Vec3d(X + 28, Y, Z));
            host.Tick(1000);
            Assert.True(fog.FogDensity.Weight > 0.1f);
            // The configured RGB gains an alpha of 1.
            Assert.Equal(new[] { 0.5f, 0.2f, 0.1f, 1f }, fog.FogColor.Value);
        }

        [Fact]
        public void RiftWardCleansDevastationAroundIt()
        {
            using var host = Start();
            var api = host.Server;
            var devastated = AddBlock(api, "game:devastatedsoil-0", material: EnumBlockMaterial.Soil);
            var growth = AddBlock(api, "game:devgrowth-shard", material: EnumBlockMaterial.Plant);
            AddBlock(api, "game:soil-low-normal", material: EnumBlockMaterial.Soil);
            var ba = api.World.BlockAccessor;
            // A 129 x 129 square of devastated soil, with a growth on top of every column at an
            // even X offset.
            for (int dx = -64; dx <= 64; dx++)
                for (int dz = -64; dz <= 64; dz++)
                {
                    ba.SetBlock(devastated.BlockId, new BlockPos(X + dx, Y - 1, Z + dz));
                    if (dx % 2 == 0) ba.SetBlock(growth.BlockId, new BlockPos(X + dx, Y, Z + dz));
                }
            int growthBefore = Count(api, "devgrowth-");
            // A ward left off, 30 blocks up, restores no soil in a second of ticks.
            var idle = new BlockEntityRiftWard { Pos = new BlockPos(X, Y + 30, Z), Block = devastated };
            idle.Initialize(api);
            host.Tick(1000);
            Assert.Equal(0, Count(api, "soil-low-normal"));

            // Switched on, one block over; within a second it clears growths and restores soil,
            // with at most 50 changes in total.
            var ward = new BlockEntityRiftWard { Pos = new BlockPos(X, Y + 30, Z + 1), Block = devastated, On = true };
            ward.Initialize(api);
            host.Tick(1000);

            int cleared = growthBefore - Count(api, "devgrowth-");
            int restored = Count(api, "soil-low-normal");
            Assert.True(cleared > 0 && restored > 0 && cleared + restored <= 50);
            // Soil under a growth is not reached in the same pass; only the odd columns had bare soil.
            Assert.All(api.WorldImpl.BlockAccessorImpl.BlockIds.Where(kv => api.World.GetBlock(kv.Value).Code.Path == "soil-low-normal"), kv => Assert.NotEqual(0, (kv.Key.X - X) % 2));
        }

        static Entity Spawn(CoreAPIBase api, string behavior, string attributes, double dy = 0)
        {
            // Attributes are assigned before SpawnEntity; the missing-fields test expects its
            // exception to come out of this helper.
            var e = api.CreateEntity("EntityAgent", new AssetLocation("game:drifter-normal"), behavior);
            e.Properties.Attributes = JsonObject.FromJson(attributes);
            e.ServerPos.SetPos(X, Y + dy, Z);
            api.World.SpawnEntity(e);
            return e;
        }

        [Fact]
        public void InstabilityFieldDrainsPlayersWithinItsHeightBand()
        {
            using var host = Start();
            var near = Stability(host, "Near");
            var above = Stability(host, "Above", dy: 1);
            // Strength 0.8 times multiplier 2 is 1.6 per second at the centre, so one second gives
            // 1 - 1.6 = -0.6.
            Spawn(host.Server, "instabilityfield", "{ radius: 5, strength: 0.8, multiplier: 2, verticalScale: 0.1 }");
            host.Tick(1000);

            Assert.Equal(1 - 1.6, near.OwnStability, 3);
            // One block up with verticalScale 0.1 falls outside the field's height band.
            Assert.Equal(1.0, above.OwnStability);
        }

        [Fact]
        public void DebuffSpreadsItsLossOverItsDurationThenEnds()
        {
            using var host = Start();
            var stab = Stability(host, "P");
            var player = stab.entity;
            var debuff = (BehaviorTemporalInstabilityDebuff)host.Server.ClassRegistry.CreateEntityBehavior(player, "temporalInstabilityDebuff");
            debuff.Initialize(player.Properties, JsonObject.FromJson("{}"));
            player.AddBehavior(debuff);
            // A loss of 0.4 over 2 seconds is 0.2 per second: 0.8 after 1 s and 0.6 once it ends.
            debuff.ApplyDebuff(0.4f, 2f);

            host.Tick(1000);
            Assert.Equal(0.8, stab.OwnStability, 3);
            Assert.True(player.WatchedAttributes.GetBool("temporalDebuffActive"));
            host.Tick(1500);
            Assert.Equal(0.6, stab.OwnStability, 1);
            // At 2.5 s the duration has run out and the synced flag is cleared.
            Assert.False(player.WatchedAttributes.GetBool("temporalDebuffActive"));
        }

        [Fact]
        public void EntityFogFadesInNearThePlayerAndClearsAfterDespawn()
        {
            using var host = Start();
            host.Join("P");
            // Spawned on the client 2 blocks above the player, within the fog radius of 5.
            var e = Spawn(host.Client, "temporalfogvisuals", "{ radius: 5 }", dy: 2);
            host.Tick(1000);
            Assert.True(host.Client.Ambient.CurrentModifiers["temporalfogvisuals"].FogDensity.Weight > 0);

            host.Client.WorldImpl.DespawnEntity(e, new EntityDespawnData { Reason = EnumDespawnReason.Death });
            // 8 s after the despawn, both the ambient modifier and the renderer are gone.
            host.Tick(8000);
            Assert.False(host.Client.Ambient.CurrentModifiers.ContainsKey("temporalfogvisuals"));
            Assert.DoesNotContain(host.Client.EventImpl.Renderers, r => r.name == "temporalfogvisuals");
        }

        [Fact]
        public void AFarFogEntityNeitherClearsTheNearOnesFogNorFlashesOnDespawn()
        {
            using var host = Start();
            host.Join("P");
            var near = Spawn(host.Client, "temporalfogvisuals", "{ radius: 5 }", dy: 2);
            // 50 blocks up is outside the radius; its despawn must not bring the fog back once the
            // near one has cleared.
            var far = Spawn(host.Client, "temporalfogvisuals", "{ radius: 5 }", dy: 50);
            host.Tick(1000);
            Assert.True(host.Client.Ambient.CurrentModifiers.ContainsKey("temporalfogvisuals"));

            host.Client.WorldImpl.DespawnEntity(near, new EntityDespawnData { Reason = EnumDespawnReason.Death });
            host.Tick(8000);
            host.Client.WorldImpl.DespawnEntity(far, new EntityDespawnData { Reason = EnumDespawnReason.Death });
            // One short tick after the far entity despawns, no modifier has reappeared.
            host.Tick(100);
            Assert.False(host.Client.Ambient.CurrentModifiers.ContainsKey("temporalfogvisuals"));
        }

        [Fact]
        public void DebuffOnAPlayerWithoutStabilityClearsItsSyncedFlag()
        {
            using var host = Start();
            var player = host.Join("P").Entity;
            // With the stability behaviour removed, the debuff has nothing to drain, and its
            // synced flag must stay false.
            player.Behaviors.Remove(player.GetBehavior<EntityBehaviorTemporalStabilityAffected>());
            var debuff = (BehaviorTemporalInstabilityDebuff)host.Server.ClassRegistry.CreateEntityBehavior(player, "temporalInstabilityDebuff");
            debuff.Initialize(player.Properties, JsonObject.FromJson("{}"));
            player.AddBehavior(debuff);
            debuff.ApplyDebuff(0.4f, 2f);
            host.Tick(500);
            Assert.False(player.WatchedAttributes.GetBool("temporalDebuffActive"));
        }

        [Fact]
        public void BlightConvertsOneSoilBlockAnIntervalToItsByTypeTargets()
        {
            using var host = Start();
            var soil = AddBlock(host.Server, "game:soil-low-normal", material: EnumBlockMaterial.Soil);
            AddBlock(host.Server, "game:blight-a");
            AddBlock(host.Server, "game:blight-b");
            for (int dy = -1; dy <= 1; dy++) host.Server.World.BlockAccessor.SetBlock(soil.BlockId, new BlockPos(X, Y + dy, Z));
            // Radius 0 keeps it to the entity's own column; the result is a blight block rather
            // than stone, so the by-type map applies to this drifter entity, and exactly one of
            // the three soils converts.
            Spawn(host.Server, "blightsoil", "{ radius: 0, chance: 1, intervalGameHours: 0.01, convertTo: 'game:stone', convertToByType: { 'drifter-*': ['game:blight-*'] } }");
            host.Tick(1500);

            Assert.Equal(1, Count(host.Server, "blight-"));
            Assert.Equal(2, Count(host.Server, "soil-low-normal"));
        }

        [Fact]
        public void BlightLeavesTheClientsBlocksAlone()
        {
            using var host = Start();
            var soil = AddBlock(host.Client, "game:soil-low-normal", material: EnumBlockMaterial.Soil);
            AddBlock(host.Client, "game:blight-a");
            for (int dy = -1; dy <= 1; dy++) host.Client.World.BlockAccessor.SetBlock(soil.BlockId, new BlockPos(X, Y + dy, Z));
            // The same behaviour on a client entity leaves all three soil blocks in place.
            Spawn(host.Client, "blightsoil", "{ radius: 0, chance: 1, intervalGameHours: 0.01, convertTo: 'game:blight-a' }");
            host.Tick(1500);
            Assert.Equal(3, Count(host.Client, "soil-low-normal"));
        }

        [Fact]
        public void MobSpawningKeepsItsGangAtMaxMobs()
        {
            using var host = Start();
            host.Server.WorldImpl.EntityTypes.Add(new EntityProperties { Code = new AssetLocation("game:locust"), Class = "EntityAgent" });
            var ground = AddBlock(host.Server, "game:rock-granite");
            // Three 3 x 3 floors at Y - 2, Y and Y + 2 give spawn spots within range 1.
            for (int dy = -2; dy <= 2; dy += 2) Floor(host.Server, ground, Y + dy, 1);
            Spawn(host.Server, "mobspawning", "{ spawnRange: 1, spawnInterval: 500, maxMobs: 2, spawnMobs: ['game:locust'] }");
            // 5 s at one spawn per 500 ms could give ten, yet the count must stay at maxMobs 2.
            host.Tick(5000);

            Assert.Equal(2, host.Server.WorldImpl.LoadedEntities.Values.Count(e => e.Code?.Path == "locust"));
        }

        [Fact]
        public void MobSpawningStaysIdleOnTheClient()
        {
            using var host = Start();
            host.Client.WorldImpl.EntityTypes.Add(new EntityProperties { Code = new AssetLocation("game:locust"), Class = "EntityAgent" });
            Spawn(host.Client, "mobspawning", "{ spawnRange: 1, spawnInterval: 500, maxMobs: 2, spawnMobs: ['game:locust'] }");
            host.Tick(2000);
            Assert.DoesNotContain(host.Client.WorldImpl.LoadedEntities.Values, e => e.Code?.Path == "locust");
        }

        [Fact]
        public void MobSpawningWithoutItsRequiredFieldsFailsToInitialize()
        {
            using var host = Start();
            // Only spawnRange is given, and spawning the entity must throw.
            Assert.Throws<System.Exception>(() => Spawn(host.Server, "mobspawning", "{ spawnRange: 1 }"));
        }

        [Fact]
        public void RiftParticlesRenderOnTheClientUntilDisposed()
        {
            using var host = Start();
            // Within half a second the client registers a renderer named "riftparticles".
            var e = Spawn(host.Client, "riftParticles", "{ particleStrength: 9 }");
            host.Tick(500);
            Assert.Contains(host.Client.EventImpl.Renderers, r => r.name == "riftparticles");
            e.GetBehavior<BehaviorRiftParticles>().Dispose();
            // Dispose unregisters it at once, with no tick in between.
            Assert.DoesNotContain(host.Client.EventImpl.Renderers, r => r.name == "riftparticles");
        }

        [Fact]
        public void RiftParticlesStopWhenTheEntityDespawns()
        {
            using var host = Start();
            var e = Spawn(host.Client, "riftParticles", "{}");
            // A despawn for unloading removes the renderer too, again without a tick.
            host.Client.WorldImpl.DespawnEntity(e, new EntityDespawnData { Reason = EnumDespawnReason.Unload });
            Assert.DoesNotContain(host.Client.EventImpl.Renderers, r => r.name == "riftparticles");
        }
    }
}
