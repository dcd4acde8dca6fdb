/*
 * Checks the watersheds mod end to end on a test host: start-up and the replacement map system,
 * chat commands, the well pulley, groundwater seepage, the terrain pass, erosion stripes and spawn
 * rules. Each test registers only the blocks and items it needs. It then drives the server through
 * events, commands, block interactions and timed ticks, and asserts on the world, block entities
 * or config values that result.
 */
using System;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;
using Watersheds;
using Watersheds.BlockEntities;
using Watersheds.Config;
using Watersheds.Groundwater;
using Watersheds.WorldGen;
using Watersheds.WorldGen.GenMapsReplacement;
using Xunit;

namespace Tests.P094
{
    [Collection("P094")]
    public class P094Tests
    {
        /// <summary>
        /// Starts the host with the small stream model config that every 094 test needs before the
        /// drainage model fixes its layout.
        /// </summary>
        static GameHost Start() => TestHost.Start(typeof(WatershedsMod), "094_Watersheds", P094StreamWorldTests.SmallStreamModel);

        [Fact]
        public void WatershedsStartsAndItsMapSystemAloneBuildsTheRegionMaps()
        {
            using var host = Start();
            var mod = WatershedsMod.Instance;
            Assert.NotNull(mod);
            // The GenMaps start patch lets only the replacement run; it built its generators at world-generator setup.
            var maps = host.Server.ModLoader.GetModSystem<WatershedsGenMaps>();
            Assert.Same(maps, mod.watershedsGenMaps);
            Assert.NotNull(mod.ClimateZoneGenerator);
            Assert.NotNull(mod.OceanDepthGenerator);
            // An unmodded GenMaps started on the server keeps a null sapi, which shows its start
            // was cut short.
            var plain = new GenMaps();
            plain.StartServerSide(host.Server);
            Assert.Null(plain.sapi);
        }

        [Fact]
        public void WatershedsCommandsAnswer()
        {
            using var host = Start();
            Assert.Contains("Stream map caches cleared", host.RunLine("/watersheds clearstreammaps"));
            // Sets key LowPassFilterBase in section StreamSound. The next line shows the static
            // accessor reads the new value at once.
            string answer = host.RunLine("/watersheds testconfigchange StreamSound LowPassFilterBase 0.75");
            Assert.Equal(0.75f, WatershedsConfigAccess.STREAM_SOUND_LOWPASS_BASE);
            Assert.Contains("Usage", host.RunLine("/watersheds testconfigchange"));
        }

        [Fact]
        public void AWellPulleyWithItsRopeFillsTheHungBucketFromTheWaterBelowWhileCtrlIsHeld()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var pulley = (Block)Activator.CreateInstance(host.Server.Registered.GetBlockClass("BlockWellPulley"));
            pulley.Code = new AssetLocation("watersheds", "wellpulley");
            pulley.EntityClass = "WellPulley";
            pulley.BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "Watersheds.BlockEntities.BEBehaviorPulley" } };
            world.AddBlock(pulley);
            var bucket = world.AddBlock(new BlockLiquidContainerBase { Code = new AssetLocation("game", "woodbucket") });
            // At 100 items per litre, the 1000 items expected at the end are 10 litres.
            var portion = world.AddItem(new Item { Code = new AssetLocation("game", "waterportion"), Attributes = new Vintagestory.API.Datastructures.JsonObject(Newtonsoft.Json.Linq.JToken.Parse("{ waterTightContainerProps: { itemsPerLitre: 100 } }")) });
            var water = world.AddBlock(new Block { Code = new AssetLocation("game", "water-still-7"), LiquidCode = "water" });
            var floor = world.AddBlock(new Block { Code = new AssetLocation("game", "rock-granite"), CollisionBoxes = Block.DefaultCollisionSelectionBoxes });
            // The well: water in the fluid layer 3 blocks below the pulley, rock under it; the rope is tied to the pulley.
            var pos = new BlockPos(100, 120, 100);
            world.BlockAccessor.SetBlock(pulley.BlockId, pos);
            world.BlockAccessor.SetBlock(water.BlockId, pos.DownCopy(3), BlockLayersAccess.Fluid);
            world.BlockAccessor.SetBlock(floor.BlockId, pos.DownCopy(4));
            // Registers cloth system 1, pinned at the pulley's position, straight in the
            // ClothManager so the pulley finds its rope.
            host.Server.ModLoader.GetModSystem<ClothManager>().clothSystems[1] = new ClothSystem { ClothId = 1, PinnedTo = { pos.Copy() } };
            var be = (BlockEntityWellPulley)world.BlockAccessor.GetBlockEntity(pos);

            var player = host.Join("Tom");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            var sel = new BlockSelection { Position = pos, Face = BlockFacing.UP };
            hand.Itemstack = new ItemStack(bucket);
            // Without Ctrl, the first interaction takes the bucket from the hand and hangs it on
            // the pulley.
            Assert.True(pulley.OnBlockInteractStart(world, player, sel));
            Assert.True(hand.Empty);

            // Ctrl held: the bucket goes down to the water, fills and comes back up.
            player.Entity.Controls.CtrlKey = true;
            Assert.True(pulley.OnBlockInteractStart(world, player, sel));
            // Runs at most 60 frames of 50 ms, 3 seconds in all. The frame < 3 term always runs
            // the first two frames, so the loop cannot end on the Idle state from before the
            // bucket starts moving.
            for (int frame = 1; frame <= 60 && (frame < 3 || be.AnimationState != WellPulleyAnimState.Idle); frame++)
            {
                host.Tick(50);
                // The elapsed seconds passed in, frame * 0.05, match the 50 ms each tick advances.
                Assert.True(pulley.OnBlockInteractStep(frame * 0.05f, world, player, sel));
            }
            pulley.OnBlockInteractStop(3, world, player, sel);
            Assert.Equal(WellPulleyAnimState.Idle, be.AnimationState);

            player.Entity.Controls.CtrlKey = false;
            // Without Ctrl held, interacting again hands the filled bucket back.
            Assert.True(pulley.OnBlockInteractStart(world, player, sel));
            Assert.Same(bucket, hand.Itemstack.Collectible);
            var content = bucket.GetContent(hand.Itemstack);
            Assert.Same(portion, content.Collectible);
            Assert.Equal(1000, content.StackSize);
        }

        [Fact]
        public void BreakingPorousRockInsideTheStoredGroundwaterZoneMakesAWallSeepUntilTheHoleFills()
        {
            // Groundwater on (2 s drip) and limestone in the world before the start: the start gives it the detector.
            using var host = TestHost.Start(typeof(WatershedsMod), "094_Watersheds", h =>
            {
                P094StreamWorldTests.SmallStreamModel(h);
                // Turns groundwater on with a 2 second drip, which the tick timings below are set
                // against.
                File.WriteAllText(Path.Combine(h.DataPath, "ModConfig", "Watersheds", "ExtraFeaturesConfig.json"), "{ \"Groundwater\": { \"Enabled\": true, \"DripTimeSeconds\": 2 } }");
                h.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game", "rock-limestone") });
            });
            var sapi = host.Server;
            var world = host.Server.WorldImpl;
            var rock = world.GetBlock(new AssetLocation("game", "rock-limestone"));
            var waterBlock = world.AddBlock(new Block { Code = new AssetLocation("game", "water-still-7"), LiquidCode = "water" });

            // The column's stored groundwater data: surface 100 with depth 7, so the zone is Y 94 to 98.
            var chunks = Enumerable.Range(0, 8).Select(_ => (IServerChunk)new ServerChunk(32, new MapChunk())).ToArray();
            host.Server.EventImpl.WorldgenBlockAccessor.Columns[(3, 3)] = new ChunkColumnGenerateRequest { Chunks = chunks, ChunkX = 3, ChunkZ = 3 };
            var data = new GroundwaterColumnData(32);
            Array.Fill(data.SurfaceY, 100);
            Array.Fill(data.GroundwaterDepth, (byte)7);
            // The column data goes in the moddata of the column's bottom chunk, and the detector
            // reads it from there.
            chunks[0].SetModdata("watershedGroundwater", SerializerUtil.Serialize(data));
            // Tests both edges of the zone: Y 94 lies inside it, while 93 lies just below and 99
            // just above.
            Assert.True(BlockBehaviorGroundwaterDetector.IsInGroundwaterZone(sapi, new BlockPos(100, 94, 100)));
            Assert.False(BlockBehaviorGroundwaterDetector.IsInGroundwaterZone(sapi, new BlockPos(100, 93, 100)));
            Assert.False(BlockBehaviorGroundwaterDetector.IsInGroundwaterZone(sapi, new BlockPos(100, 99, 100)));

            // A 21 by 21 layer of limestone at Y 96 lies inside the zone, so every horizontal
            // neighbour of the hole is porous rock.
            for (int x = 90; x <= 110; x++) for (int z = 90; z <= 110; z++) world.BlockAccessor.SetBlock(rock.BlockId, new BlockPos(x, 96, z));
            var hole = new BlockPos(100, 96, 100);
            var player = host.Join("Tom");
            world.BlockAccessor.BreakBlock(hole, player);
            // Single requires that exactly one of the four horizontal neighbours holds a seeping
            // groundwater entity.
            var seeping = BlockFacing.HORIZONTALS.Select(f => world.BlockAccessor.GetBlockEntity(hole.AddCopy(f))).OfType<BlockEntityGroundwater>().Single();
            Assert.Equal(hole, seeping.TargetWaterPos);
            // After 1 second, less than the 2 second drip, the hole is still air.
            host.Tick(1000);
            Assert.Equal(0, world.BlockAccessor.GetBlock(hole).BlockId);
            // After 2.5 seconds in all, past the drip time, the hole holds water.
            host.Tick(1500);
            Assert.Equal(waterBlock.BlockId, world.BlockAccessor.GetBlock(hole).BlockId);
        }

        [Fact]
        public void TerrainPassShapesAGeneratedColumn()
        {
            using var host = TestHost.Start(typeof(WatershedsMod), "094_Watersheds", h =>
            {
                P094StreamWorldTests.SmallStreamModel(h);
                foreach (var code in new[] { "rock-granite", "water-still-7", "saltwater-still-7", "mantle", "lakeice" })
                    h.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game", code) });
            });
            int rock = host.Server.WorldImpl.GetBlock(new AssetLocation("game", "rock-granite")).BlockId;
            // Each map is 18 by 18: 16 cells plus one cell of padding on each side, all filled
            // with one value.
            IntDataMap2D Filled(int value) { var m = new IntDataMap2D { Data = new int[18 * 18], Size = 18, TopLeftPadding = 1, BottomRightPadding = 1 }; Array.Fill(m.Data, value); return m; }
            var region = new MapRegion { ClimateMap = Filled(0x80_80_80), ForestMap = Filled(0x80), BeachMap = Filled(0), BiomeMap = Filled(0) };
            // Each map has 1024 entries, one for each of the 32 * 32 block columns of a chunk.
            var map = new MapChunk { RainHeightMap = new ushort[1024], WorldGenTerrainHeightMap = new ushort[1024], TopRockIdMap = new int[1024], MapRegion = region };
            var chunks = Enumerable.Range(0, 8).Select(_ => (IServerChunk)new ServerChunk(32, map)).ToArray();
            var request = new ChunkColumnGenerateRequest { Chunks = chunks, ChunkX = 16000, ChunkZ = 16000 };
            host.Server.EventImpl.TriggerChunkColumnGeneration(request, EnumWorldGenPass.Terrain, "standard");
            // Every column has rock up to its height and air or water above it, and the heights vary.
            int At(int x, int y, int z) => ((ServerChunk)chunks[y / 32]).DataImpl.Blocks[((y % 32) * 32 + z) * 32 + x];
            int top = map.WorldGenTerrainHeightMap[0];
            Assert.InRange(top, 2, 250);
            Assert.Equal(rock, At(0, top, 0));
            Assert.NotEqual(rock, At(0, top + 1, 0));
            Assert.True(map.WorldGenTerrainHeightMap.Distinct().Count() > 1);
        }

        [Fact]
        public void ErosionStripesKeepTheirGullySlopeWhereTheHeightLiesBeyondHalf()
        {
            // Height and slope come out of one remap of their length m to 2m - 1, so the height before
            // the remap is found from them. Where it lies beyond 0.5, the gully's own length does too,
            // and its slope must not be flattened to zero.
            int checkedPoints = 0;
            // Samples a 40 by 40 grid with a step of 0.25, offset by 0.1 and 0.05 so no point
            // falls on a whole number.
            for (int i = 0; i < 40; i++)
                for (int j = 0; j < 40; j++)
                {
                    var stripe = Watersheds.WorldGen.Terrain.Erosion.ErosionStripeGenerator.Evaluate(i * 0.25f + 0.1f, j * 0.25f + 0.05f, 1f, 0f);
                    // Takes the length of the remapped (height, slopeX, slopeZ) vector as it comes
                    // out of Evaluate.
                    float length = MathF.Sqrt(stripe.CosineHeight * stripe.CosineHeight + stripe.SineSlopeX * stripe.SineSlopeX + stripe.SineSlopeZ * stripe.SineSlopeZ);
                    // Undoes the remap: a length of 2m - 1 gives back m = length / 2 + 0.5, and
                    // scales the height to it. Zero lengths are skipped to avoid dividing by zero.
                    // The 0.55 bound keeps points near 0.5 out of the check.
                    if (length == 0 || MathF.Abs(stripe.CosineHeight * (length / 2 + 0.5f) / length) <= 0.55f)
                        continue;
                    checkedPoints++;
                    Assert.NotEqual(0f, stripe.GullySlopeX);
                }
            // Needing more than 100 checked points keeps the test from passing with no point
            // checked.
            Assert.True(checkedPoints > 100);
        }

        [Fact]
        public void SeaCreaturesMayNotSpawnInStreamWaterButFreshwaterFishMay()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            // The StreamWater entity class makes placing this block create a
            // BlockEntityStreamWater, which the next lines check.
            var water = world.AddBlock(new Block { Code = new AssetLocation("game", "water-still-7"), EntityClass = "StreamWater" });
            var stream = new BlockPos(50, 110, 50);
            world.BlockAccessor.SetBlock(water.BlockId, stream);
            Assert.IsType<BlockEntityStreamWater>(world.BlockAccessor.GetBlockEntity(stream));

            bool MaySpawn(string code, EnumHabitat habitat, BlockPos pos)
            {
                var props = new Vintagestory.API.Common.Entities.EntityProperties { Code = new AssetLocation("game", code), Habitat = habitat };
                // Asks the spawn event at the horizontal centre of the block, offset 0.5 on X and
                // Z.
                return host.Server.EventImpl.TriggerTrySpawnEntity(world.BlockAccessor, ref props, pos.ToVec3d().Add(0.5, 0, 0.5), 0);
            }
            Assert.False(MaySpawn("fish-saltwater-tuna", EnumHabitat.Sea, stream));
            Assert.True(MaySpawn("fish-freshwater-trout", EnumHabitat.Underwater, stream));
            // The same sea creature may spawn at a spot where no stream water was placed.
            Assert.True(MaySpawn("fish-saltwater-tuna", EnumHabitat.Sea, new BlockPos(60, 110, 60)));
            Assert.True(MaySpawn("wolf-male", EnumHabitat.Land, stream));
        }
    }
}
