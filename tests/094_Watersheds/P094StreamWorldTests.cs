using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Vintagestory.GameContent.Mechanics;
using Vintagestory.ServerMods;
using Watersheds;
using Watersheds.WorldGen;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.GenMapsReplacement;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.StreamSystems.StreamMapping;
using Watersheds.WorldGen.Water;
using Watersheds.WorldGen.WatershedGenerationPipeline;
using Xunit;

namespace Tests.P094
{
    [Collection("P094")]
    public class P094StreamWorldTests
    {
        /// <summary>
        /// The part's config for a small stream model: streams of up to 4 chunks, 2 flow iterations,
        /// 1 conflict restart. The drainage model fixes its work-unit layout from these once per
        /// process (a world needs a restart after a change), so every 094 test starts with them.
        /// </summary>
        internal static void SmallStreamModel(GameHost host)
        {
            var folder = Path.Combine(host.DataPath, "ModConfig", "Watersheds");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "StreamGenerationConfig.json"), "{ \"MaxStreamLength\": 4, \"MinStreamLength\": 3 }");
            File.WriteAllText(Path.Combine(folder, "FlowSimulationConfig.json"), "{ \"FlowStageIterationsPerChunk\": 2 }");
            File.WriteAllText(Path.Combine(folder, "StreamPathingConfig.json"), "{ \"StreamConflictChainDepth\": 1 }");
        }

        /// <summary>An ocean map: open ocean west of the coast cell, the oceanicity falling off eastwards so that the land rises from the shore.</summary>
        class P094CoastOcean : MapLayerBase
        {
            readonly int coastX;
            public P094CoastOcean(int coastX) : base(0) { this.coastX = coastX; }

            public override int[] GenLayer(int xCoord, int zCoord, int sizeX, int sizeZ)
            {
                var cells = new int[sizeX * sizeZ];
                for (int z = 0; z < sizeZ; z++)
                    for (int x = 0; x < sizeX; x++)
                        cells[z * sizeX + x] = xCoord + x < coastX ? 255 : Math.Max(0, 120 - 15 * (xCoord + x - coastX));
                return cells;
            }
        }

        /// <summary>
        /// A rainy world of 32 x 32 chunks (streams start at least 3 stream lengths from the map's edge)
        /// with the sea west of chunk X 16 (the ocean map has one cell per chunk), gravel lake and stream
        /// beds, driftwood on every bank column that the climate allows instead of one in a thousand,
        /// and a freshwater fish that generation puts in every stream water block with water above it.
        /// </summary>
        static GameHost StartCoastWorld()
        {
            var host = TestHost.Start(typeof(WatershedsMod), "094_Watersheds", h =>
            {
                SmallStreamModel(h);
                File.WriteAllText(Path.Combine(h.DataPath, "ModConfig", "Watersheds", "StreamBankDecorationConfig.json"), "{ \"DriftwoodConfig\": { \"SpawnWeight\": 1 } }");
                File.WriteAllText(Path.Combine(h.DataPath, "ModConfig", "Watersheds", "ExtraFeaturesConfig.json"), "{ \"StreamFishSpawn\": { \"ChunkGenBaseSpawnChance\": 1 } }");
                h.Server.WorldManagerImpl.MapSizeX = h.Server.WorldManagerImpl.MapSizeZ = 1024;
                foreach (var code in new[] { "rock-granite", "water-still-7", "saltwater-still-7", "mantle", "lakeice", "gravel-granite", "loosestones-granite-free", "flotsam-driftwood-1", "tallgrass-medium-free" })
                    h.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game", code), LiquidCode = code.Contains("water-") ? "water" : null, Replaceable = code.Contains("water-") ? 6000 : 0,
                        BlockMaterial = code.Contains("water-") ? EnumBlockMaterial.Liquid : code.StartsWith("loose") ? EnumBlockMaterial.Stone : code.StartsWith("tallgrass") ? EnumBlockMaterial.Plant : EnumBlockMaterial.Wood });
                h.Server.RegisterEntity("EntityFish", typeof(EntityAgent));
                h.Server.WorldImpl.EntityTypes.Add(new EntityProperties { Code = new AssetLocation("game", "fish-freshwater-trout"), Class = "EntityFish" });
                BlockLayerConfig.GetInstance(h.Server).LakeBedLayer.BlockCodeByMin = new[] { new BlockLayerCodeByMin { BlockId = h.Server.WorldImpl.GetBlock(new AssetLocation("game", "gravel-granite")).BlockId } };
            });
            host.Server.WorldImpl.BlockAccessorImpl.Climate.WorldgenRainfall = 0.6f;
            host.Server.ModLoader.GetModSystem<WatershedsGenMaps>().oceanGen = new P094CoastOcean(16);
            return host;
        }

        /// <summary>Generates the column at chunk 17, 16, just east of the coast: its terrain, features and vegetation passes.</summary>
        static ChunkColumnGenerateRequest GenerateCoastColumn(GameHost host)
        {
            IntDataMap2D Filled(int value) { var m = new IntDataMap2D { Data = new int[18 * 18], Size = 18, TopLeftPadding = 1, BottomRightPadding = 1 }; Array.Fill(m.Data, value); return m; }
            var map = new MapChunk { RainHeightMap = new ushort[1024], WorldGenTerrainHeightMap = new ushort[1024], TopRockIdMap = new int[1024], MapRegion = new MapRegion { ClimateMap = Filled(0x80_80_80), ForestMap = Filled(0x80), BeachMap = Filled(0), BiomeMap = Filled(0) } };
            var request = new ChunkColumnGenerateRequest { Chunks = Enumerable.Range(0, 8).Select(_ => (IServerChunk)new ServerChunk(32, map)).ToArray(), ChunkX = 17, ChunkZ = 16 };
            foreach (var pass in new[] { EnumWorldGenPass.Terrain, EnumWorldGenPass.TerrainFeatures, EnumWorldGenPass.Vegetation })
                host.Server.EventImpl.TriggerChunkColumnGeneration(request, pass, "standard");
            return request;
        }

        static List<StreamWaterEntry> StreamWater(IChunkColumnGenerateRequest request) => SerializerUtil.Deserialize<StreamWaterChunkData>(request.Chunks[0].GetModdata("watersheds:streamwater")).StreamWaterList;

        [Fact]
        public void ARainyCoastGrowsAStreamWhoseWaterBankAndBedAreGeneratedAndWhoseWaterRunsToTheSea()
        {
            using var host = StartCoastWorld();
            var world = host.Server.WorldImpl;
            var request = GenerateCoastColumn(host);
            var chunks = request.Chunks.Cast<ServerChunk>().ToArray();

            // The drainage model ran to its last stage, and a stream runs by the column.
            var storage = WatershedsMod.Instance.watershedGeneration.chunkStorage;
            var small = storage.GetSmall((17, 16));
            Assert.Equal(GenerationStage.SmallFinalPreparation, small.LastCompletedStageGroup);
            Assert.True((small.StreamsInfluencingThisChunk.Value?.Count ?? 0) + (storage.GetLarge((8, 8)).LargeStreamsInfluencingThisChunk.Value?.Count ?? 0) > 0);
            // Its water was placed in the column and recorded for the later passes; it is pushed west, to the sea.
            var water = StreamWater(request);
            Assert.NotEmpty(water);
            Assert.All(water, e => Assert.True(world.GetBlock(chunks[e.WorldY / 32].DataImpl.Fluids[((e.WorldY % 32) * 32 + e.LocalZ) * 32 + e.LocalX]).IsLiquid()));
            Assert.True(water.Sum(e => e.PushX) < -Math.Abs(water.Sum(e => e.PushZ)));
            // Fish were put in the water where water lies above it.
            var fish = world.LoadedEntities.Values.Where(e => e.Code.Path == "fish-freshwater-trout").ToList();
            Assert.NotEmpty(fish);
            Assert.All(fish, f => Assert.Contains(water, e => 17 * 32 + e.LocalX == (int)f.Pos.X && e.WorldY == (int)f.Pos.Y && 16 * 32 + e.LocalZ == (int)f.Pos.Z));
            // The bed got its gravel layer and loose stones, the bank driftwood.
            int Placed(string code) { int blockId = world.GetBlock(new AssetLocation("game", code)).BlockId; return chunks.Sum(c => c.DataImpl.Blocks.Count(id => id == blockId)); }
            Assert.True(Placed("gravel-granite") > 0);
            Assert.True(Placed("loosestones-granite-free") > 0);
            Assert.True(Placed("flotsam-driftwood-1") > 0);
        }

        [Fact]
        public void WorldGenerationPlantsNoVegetationOnAStreamBedButPlacesStonesThere()
        {
            using var host = StartCoastWorld();
            var world = host.Server.WorldImpl;
            var request = GenerateCoastColumn(host);
            var top = StreamWater(request).OrderByDescending(e => e.WorldY).First();
            var above = new BlockPos(17 * 32 + top.LocalX, top.WorldY + 1, 16 * 32 + top.LocalZ);
            var accessor = host.Server.EventImpl.WorldgenBlockAccessor;
            var rand = new LCGRandom(1);
            Assert.False(world.GetBlock(new AssetLocation("game", "tallgrass-medium-free")).TryPlaceBlockForWorldGen(accessor, above, BlockFacing.UP, rand));
            Assert.Equal(0, accessor.GetBlockId(above));
            Assert.True(world.GetBlock(new AssetLocation("game", "loosestones-granite-free")).TryPlaceBlockForWorldGen(accessor, above, BlockFacing.UP, rand));
        }

        [Fact]
        public void WgenRegenGeneratesTheColumnsAroundThePlayerAnew()
        {
            using var host = StartCoastWorld();
            var world = host.Server.WorldImpl;
            var request = GenerateCoastColumn(host);
            var water = StreamWater(request);
            var admin = host.Join(host.AdminName);
            admin.Entity.ServerPos.SetPos(17 * 32 + 5, 150, 16 * 32 + 5);
            // A dug-out block comes back.
            var at = new BlockPos(17 * 32 + 5, 1, 16 * 32 + 5);
            int rock = host.Server.EventImpl.WorldgenBlockAccessor.GetBlockId(at);
            Assert.NotEqual(0, rock);
            host.Server.EventImpl.WorldgenBlockAccessor.SetBlock(0, at);

            Assert.Equal("Regenerated 1 chunk columns", host.RunLine("/wgen regen 0"));
            var again = host.Server.EventImpl.WorldgenBlockAccessor.Columns[(17, 16)];
            Assert.Equal(rock, host.Server.EventImpl.WorldgenBlockAccessor.GetBlockId(at));
            Assert.Equal(water.Count, StreamWater(again).Count);
            // The next regeneration may run: the first one finished.
            Assert.Equal("Regenerated 1 chunk columns", host.RunLine("/wgen regen 0"));
        }

        class P094WheelBlockEntity : BlockEntity { }

        [Fact]
        public void StreamWaterUnderAWaterWheelTurnsIt()
        {
            using var host = TestHost.Start(typeof(WatershedsMod), "094_Watersheds", SmallStreamModel);
            // Stream water flowing east along the row under a wheel at X 100, Y 110, Z 100, as its column's moddata records it.
            var entries = Enumerable.Range(99, 3).Select(x => new StreamWaterEntry((byte)(x % 32), 109, 100 % 32, 1, 0, 0, 1)).ToList();
            var column = new ServerChunk(32, new MapChunk());
            column.SetModdata(StreamWaterCache.MODDATA_KEY, SerializerUtil.Serialize(new StreamWaterChunkData { StreamWaterList = entries }));
            host.Server.EventImpl.TriggerChunkColumnLoaded(new Vec2i(3, 3), new IWorldChunk[] { column });

            float FlowRate(BlockPos pos)
            {
                var wheel = new BEBehaviorMPWaterWheel(new P094WheelBlockEntity { Pos = pos, Api = host.Server }) { Api = host.Server };
                AccessTools.Method(typeof(BEBehaviorMPWaterWheel), "CheckWater").Invoke(wheel, null);
                return Traverse.Create(wheel).Field<float>("flowRate").Value;
            }
            Assert.True(FlowRate(new BlockPos(100, 110, 100)) > 0);
            // A wheel away from the stream stays still.
            Assert.Equal(0, FlowRate(new BlockPos(100, 110, 120)));
        }

        [Fact]
        public void StreamSoundsFadeWithTheListenersDistanceAndOtherSoundsKeepTheirVolume()
        {
            using var host = TestHost.Start(typeof(WatershedsMod), "094_Watersheds", SmallStreamModel);
            host.Join("Tom");
            host.Client.WorldImpl.Player.Entity.Pos.SetPos(100, 110, 100);
            AmbientSound Sound(string asset, int x) => new AmbientSound { AssetLoc = asset, Sound = new LoadedSound(new SoundParams()), BoundingBoxes = { new Cuboidi(x, 110, 100, x + 1, 111, 101) } };
            var near = Sound("watersheds:sounds/creek", 102);
            var faded = Sound("watersheds:sounds/creek", 108);
            var wind = Sound("game:sounds/weather/wind", 108);
            new SystemPlayerSounds(host.Client.Game).OnAmbientSoundScan(new List<AmbientSound> { near, faded, wind });
            // Full volume within 4 blocks, none beyond 12: 8 blocks away is halfway down the curve. Other sounds are left alone.
            Assert.Equal(1f, near.VolumeMul);
            Assert.Equal(0.5f, faded.VolumeMul, 3);
            Assert.Equal(1f, wind.VolumeMul);
        }

        [Fact]
        public void AMainStreamCandidateIsScoredForTheChunkItIsApproachedFrom()
        {
            using var host = StartCoastWorld();
            GenerateCoastColumn(host);
            var generation = WatershedsMod.Instance.watershedGeneration;
            var pathing = new Watersheds.WorldGen.WatershedGenerationPipeline.PathingStages.Small.SmallMainStreamPathingGeneration { watershedGeneration = generation };
            var candidate = Enumerable.Range(10, 14).Select(x => new SmallChunkMapCoordinate(x, 16)).First(c => generation.chunkStorage.GetSmall((c.X, c.Z))?.WaterFlowData?.CurrentLastFlowStage.Magnitude > 0);
            // At the last lookahead level the score is the candidate's flow, weighted 1.25 when the
            // step leads away from the drain (here far west) and 1 when it leads towards it.
            var drain = new SmallChunkMapCoordinate(candidate.X - 10, candidate.Z);
            double Score(int fromX) => (double)AccessTools.Method(pathing.GetType(), "EvaluatePathWithLookahead").Invoke(pathing,
                new object[] { new SmallChunkMapCoordinate(fromX, candidate.Z), candidate, drain, null, 1, Watersheds.Config.WatershedsConfigAccess.PATHING_LOOKAHEAD_DEPTH - 1, new HashSet<SmallChunkMapCoordinate>() });
            double away = Score(candidate.X - 1);
            Assert.Equal(away / 1.25, Score(candidate.X + 1), 6);
        }

        [Fact]
        public void AfterThreeFailedTributariesOnOneSideTheNextIsTriedOnTheOtherSide()
        {
            var generation = Traverse.Create(Activator.CreateInstance(typeof(WatershedsMod).Assembly.GetType("Watersheds.WorldGen.WatershedGenerationPipeline.TributaryStages.Small.SmallTributaryStreamGeneration"), true));
            // Fresh stage data picks its side from the stream length (left for 10), and so does
            // data whose last tributary was made on the right.
            var fresh = (TributaryStreamStageData)Activator.CreateInstance(typeof(TributaryStreamStageData), true);
            var afterRight = (TributaryStreamStageData)Activator.CreateInstance(typeof(TributaryStreamStageData), true);
            afterRight.UseFreeSideSelection = false;
            afterRight.LastUsedSideInt = 2;
            foreach (var data in new[] { fresh, afterRight })
            {
                TributarySide Pick() => generation.Method("DetermineTributarySide", data, 10).GetValue<TributarySide>();
                Assert.Equal(TributarySide.Left, Pick());
                for (int i = 0; i < 3; i++)
                    generation.Method("HandleTributaryCreationFailure", data, Pick()).GetValue();
                Assert.Equal(TributarySide.Right, Pick());
            }
        }

        [Fact]
        public void AStreamMapComesBackFromTheSqliteStoreAsItWasMade()
        {
            using var host = StartCoastWorld();
            var generation = WatershedsMod.Instance.watershedGeneration;
            var storage = generation.chunkStorage;
            var drain = generation.EnsureLargeChunkToCeiling(8, 8).LargeStreamsInfluencingThisChunk.Value.First();
            var made = storage.TryGetCachedLargeStreamMap((drain.X, drain.Z));
            // The map is written to the store in the background once it is made.
            byte[] stored = null;
            for (int i = 0; i < 300 && (stored = storage.StreamMapDatabase.RetrieveLarge((drain.X, drain.Z))) == null; i++) System.Threading.Thread.Sleep(10);
            Assert.NotNull(stored);
            var read = (LargeStreamMap)typeof(WatershedsMod).Assembly.GetType("Watersheds.WorldGen.Storage.StreamMapDiskConverter").GetMethod("DeserializeLarge").Invoke(null, new object[] { stored });
            int inBed = 0;
            for (int x = 8 * 64; x < 9 * 64; x += 4)
                for (int z = 8 * 64; z < 9 * 64; z += 4)
                {
                    var pixel = made.coordinateTransformer.WorldToPixelCoordinate(new WorldMapCoordinate(x, z));
                    Assert.Equal(pixel, read.coordinateTransformer.WorldToPixelCoordinate(new WorldMapCoordinate(x, z)));
                    if (pixel == null) continue;
                    StreamMapSample a = made.SampleAtPoint(pixel.Value), b = read.SampleAtPoint(pixel.Value);
                    Assert.Equal((a.bedAlpha, a.bankAlpha, a.valleyAlpha, a.totalHeightDisplacement), (b.bedAlpha, b.bankAlpha, b.valleyAlpha, b.totalHeightDisplacement));
                    if (a.bedAlpha > 0) inBed++;
                }
            Assert.True(inBed > 0);
        }
    }
}
