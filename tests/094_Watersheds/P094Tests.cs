using System;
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
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.GenMapsReplacement;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages;
using Xunit;

namespace Tests.P094
{
    [Collection("P094")]
    public class P094Tests
    {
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
            var plain = new GenMaps();
            plain.StartServerSide(host.Server);
            Assert.Null(plain.sapi);
        }

        [Fact]
        public void WatershedsCommandsAnswer()
        {
            using var host = Start();
            Assert.Contains("Stream map caches cleared", host.RunLine("/watersheds clearstreammaps"));
            string answer = host.RunLine("/watersheds testconfigchange StreamSound LowPassFilterBase 0.75");
            Assert.Equal(0.75f, WatershedsConfigAccess.STREAM_SOUND_LOWPASS_BASE);
            Assert.Contains("Usage", host.RunLine("/watersheds testconfigchange"));
        }

        [Fact]
        public void WellPulleyHangsABucketAndGivesItBack()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var pulley = (Block)Activator.CreateInstance(host.Server.Registered.GetBlockClass("BlockWellPulley"));
            pulley.Code = new AssetLocation("watersheds", "wellpulley");
            pulley.EntityClass = "WellPulley";
            world.AddBlock(pulley);
            var bucket = world.AddBlock(new BlockLiquidContainerBase { Code = new AssetLocation("game", "woodbucket") });
            var pos = new BlockPos(100, 120, 100);
            world.BlockAccessor.SetBlock(pulley.BlockId, pos);
            var be = (BlockEntityWellPulley)world.BlockAccessor.GetBlockEntity(pos);
            Assert.NotNull(be);

            var player = host.Join("Tom");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(bucket);
            Assert.True(be.TryHandleBucketInteraction(player));
            Assert.True(hand.Empty);
            Assert.Equal(bucket, be.BucketSlot.Itemstack.Collectible);
            // A second container cannot be hung while one hangs.
            hand.Itemstack = new ItemStack(bucket);
            Assert.False(be.TryHandleBucketInteraction(player));
            hand.Itemstack = null;
            Assert.True(be.TryHandleBucketInteraction(player));
            Assert.Equal(bucket, hand.Itemstack.Collectible);
            Assert.True(be.BucketSlot.Empty);
        }

        [Fact]
        public void GroundwaterSeepsIntoAHoleInsideTheStoredZone()
        {
            using var host = Start();
            var sapi = host.Server;
            var world = host.Server.WorldImpl;
            var soil = world.AddBlock(new Block { Code = new AssetLocation("game", "soil-medium-none") });
            soil.BlockBehaviors = new BlockBehavior[] { new BlockBehaviorGroundwaterDetector(soil) };

            var map = new MapChunk();
            var chunks = Enumerable.Range(0, 8).Select(_ => (IServerChunk)new ServerChunk(32, map)).ToArray();
            host.Server.EventImpl.WorldgenBlockAccessor.Columns[(3, 3)] = new ChunkColumnGenerateRequest { Chunks = chunks, ChunkX = 3, ChunkZ = 3 };
            var data = new GroundwaterColumnData(32);
            Array.Fill(data.SurfaceY, 100);
            Array.Fill(data.GroundwaterDepth, (byte)7);
            chunks[0].SetModdata("watershedGroundwater", SerializerUtil.Serialize(data));

            // Surface 100 with stored depth 7: the zone is Y 94 to 98.
            Assert.True(BlockBehaviorGroundwaterDetector.IsInGroundwaterZone(sapi, new BlockPos(100, 98, 100)));
            Assert.True(BlockBehaviorGroundwaterDetector.IsInGroundwaterZone(sapi, new BlockPos(100, 94, 100)));
            Assert.False(BlockBehaviorGroundwaterDetector.IsInGroundwaterZone(sapi, new BlockPos(100, 93, 100)));
            Assert.False(BlockBehaviorGroundwaterDetector.IsInGroundwaterZone(sapi, new BlockPos(100, 99, 100)));
            Assert.False(BlockBehaviorGroundwaterDetector.IsInGroundwaterZone(sapi, new BlockPos(200, 96, 200)));

            // Breaking a porous block inside the zone makes a connected wall beside it seep; after the drip time the hole fills.
            var waterBlock = world.AddBlock(new Block { Code = new AssetLocation("game", "water-still-7"), LiquidCode = "water" });
            for (int x = 90; x <= 110; x++) for (int z = 90; z <= 110; z++) world.BlockAccessor.SetBlock(soil.BlockId, new BlockPos(x, 96, z));
            var hole = new BlockPos(100, 96, 100);
            world.BlockAccessor.SetBlock(0, hole);
            var handling = EnumHandling.PassThrough;
            WatershedsConfigAccess.Instance.StreambedFeatures.Groundwater.Enabled = true;
            WatershedsConfigAccess.Instance.StreambedFeatures.Groundwater.DripTimeSeconds = 2;
            soil.BlockBehaviors[0].OnBlockBroken(world, hole, null, 1, ref handling);
            var seeping = BlockFacing.HORIZONTALS.Select(f => world.BlockAccessor.GetBlockEntity(hole.AddCopy(f))).OfType<BlockEntityGroundwater>().Single();
            Assert.Equal(hole, seeping.TargetWaterPos);
            host.Tick(1000);
            Assert.Equal(0, world.BlockAccessor.GetBlock(hole).BlockId);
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
            IntDataMap2D Filled(int value) { var m = new IntDataMap2D { Data = new int[18 * 18], Size = 18, TopLeftPadding = 1, BottomRightPadding = 1 }; Array.Fill(m.Data, value); return m; }
            var region = new MapRegion { ClimateMap = Filled(0x80_80_80), ForestMap = Filled(0x80), BeachMap = Filled(0), BiomeMap = Filled(0) };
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
        public void SeaCreaturesMayNotSpawnInStreamWaterButFreshwaterFishMay()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var water = world.AddBlock(new Block { Code = new AssetLocation("game", "water-still-7"), EntityClass = "StreamWater" });
            var stream = new BlockPos(50, 110, 50);
            world.BlockAccessor.SetBlock(water.BlockId, stream);
            Assert.IsType<BlockEntityStreamWater>(world.BlockAccessor.GetBlockEntity(stream));

            bool MaySpawn(string code, EnumHabitat habitat, BlockPos pos)
            {
                var props = new Vintagestory.API.Common.Entities.EntityProperties { Code = new AssetLocation("game", code), Habitat = habitat };
                return host.Server.EventImpl.TriggerTrySpawnEntity(world.BlockAccessor, ref props, pos.ToVec3d().Add(0.5, 0, 0.5), 0);
            }
            Assert.False(MaySpawn("fish-saltwater-tuna", EnumHabitat.Sea, stream));
            Assert.True(MaySpawn("fish-freshwater-trout", EnumHabitat.Underwater, stream));
            Assert.True(MaySpawn("fish-saltwater-tuna", EnumHabitat.Sea, new BlockPos(60, 110, 60)));
            Assert.True(MaySpawn("wolf-male", EnumHabitat.Land, stream));
        }

        [Fact]
        public void SlopeAnglesFollowTheFlowDirectionConvention()
        {
            // A slope running downhill towards +Z (south) must have the angle the flow code gives south.
            var polar = Mapping.CardinalVectorToDegreesPolarVector(new Vec2d(0, 3));
            Assert.Equal(3, polar.Length, 6);
            Assert.Equal(WaterFlowCommon.GetAngleForDirection(CardinalDirection.SOUTH), polar.Angle, 6);
            Assert.Equal(WaterFlowCommon.GetAngleForDirection(CardinalDirection.WEST), Mapping.CardinalVectorToDegreesPolarVector(new Vec2d(-1, 0)).Angle, 6);
            var back = Mapping.SlopeToCardinalVector(new Slope(3, polar.Angle, 0));
            Assert.Equal(0, back.X, 6);
            Assert.Equal(3, back.Y, 6);
            Assert.Equal(20, Mapping.GetDifferenceBetweenDegreeAngles(350, 10), 6);
            // The adjustment turns the short way round and never past the target.
            Assert.Equal(355, Mapping.AdjustAngle(10, 340, 1, 15), 6);
            Assert.Equal(340, Mapping.AdjustAngle(350, 340, 1, 40), 6);
        }

        [Fact]
        public void ChunkCoordinatesNestSmallChunksInLargeOnes()
        {
            var small = new WorldMapCoordinate(-1, 65).ToSmallChunkCoordinate();
            Assert.Equal(new SmallChunkMapCoordinate(-1, 2), small);
            var large = small.ToLargeChunkCoordinate();
            Assert.Equal(new LargeChunkMapCoordinate(-1, 1), large);
            Assert.Contains(small, large.GetContainedSmallChunks());
            Assert.Equal(large.GetSmallChunkByQuadrant(small.GetQuadrantInLargeChunk()), small);
        }
    }
}
