/*
 * Exercises two Watersheds behaviours on a test host that runs a server and a client side by side.
 * The first test builds the same well pulley, bucket and rock floor on both sides and hangs the
 * bucket on each. It then has only the server lower the bucket with Ctrl held, and checks what the
 * client's block entity shows. The second test feeds a hand-made ocean layer and uniform region
 * maps into the chunk column generator. It checks that the forest map a stream bank has already
 * raised is not changed by running the vegetation pass again.
 */
using System;
using System.Linq;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;
using Watersheds;
using Watersheds.BlockEntities;
using Watersheds.WorldGen.GenMapsReplacement;
using Xunit;

namespace Tests.P094
{
    [Collection("P094")]
    public class P094WellAndVegetationTests
    {
        [Fact]
        public void AWellPulleyOverSolidGroundHangsItsBucketOnTheClientAndKeepsItAtThePulley()
        {
            // SmallStreamModel is the host setup; the second test calls it inside its own setup
            // lambda before adding more.
            using var host = TestHost.Start(typeof(WatershedsMod), "094_Watersheds", P094StreamWorldTests.SmallStreamModel);
            var pos = new BlockPos(100, 120, 100);
            // The same pulley, bucket and rock on both sides; the rope is tied to the pulley on both.
            (Block pulley, Block bucket) Build(CoreAPIBase api)
            {
                var world = api.WorldImpl;
                // The block class is looked up in each side's registry, so server and client each
                // get their own instance of whatever class the mod registered under that name.
                var pulley = (Block)Activator.CreateInstance(api.Registered.GetBlockClass("BlockWellPulley"));
                pulley.Code = new AssetLocation("watersheds", "wellpulley");
                pulley.EntityClass = "WellPulley";
                // The pulley behaviour is attached by its full type name, so the block entity
                // created for this block at pos carries it.
                pulley.BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "Watersheds.BlockEntities.BEBehaviorPulley" } };
                world.AddBlock(pulley);
                var bucket = world.AddBlock(new BlockLiquidContainerBase { Code = new AssetLocation("game", "woodbucket") });
                // Default collision boxes make the block right below the pulley a solid cube,
                // which is the solid ground the test name speaks of.
                var floor = world.AddBlock(new Block { Code = new AssetLocation("game", "rock-granite"), CollisionBoxes = Block.DefaultCollisionSelectionBoxes });
                // Cloth system 1, pinned at the pulley's position, is the rope the setup comment
                // mentions.
                api.ModLoader.GetModSystem<ClothManager>().clothSystems[1] = new ClothSystem { ClothId = 1, PinnedTo = { pos.Copy() } };
                world.BlockAccessor.SetBlock(pulley.BlockId, pos);
                world.BlockAccessor.SetBlock(floor.BlockId, pos.DownCopy());
                return (pulley, bucket);
            }
            // Each side gets its own block registrations, so the item stacks below must use that
            // side's own bucket block.
            var (pulley, bucket) = Build(host.Server);
            var (clientPulley, clientBucket) = Build(host.Client);
            var player = host.Join("Tom");
            var sel = new BlockSelection { Position = pos, Face = BlockFacing.UP };

            // Both sides hang the bucket; the client builds the bucket's rope mesh for it.
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(bucket);
            // The first interaction with a bucket in hand hangs it, and it must report handled on
            // both sides.
            Assert.True(pulley.OnBlockInteractStart(host.Server.World, player, sel));
            var clientPlayer = host.Client.WorldImpl.Player;
            clientPlayer.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(clientBucket);
            Assert.True(clientPulley.OnBlockInteractStart(host.Client.World, clientPlayer, sel));
            // The later asserts read this client entity although the Ctrl interaction runs only on
            // the server, so they check state the server passed to the client.
            var clientBe = (BlockEntityWellPulley)host.Client.WorldImpl.BlockAccessor.GetBlockEntity(pos);
            Assert.False(clientBe.BucketSlot.Empty);

            // Ctrl held over rock right below: the server puts the bucket in the water state at the top, and the client shows it there.
            player.Entity.Controls.CtrlKey = true;
            Assert.True(pulley.OnBlockInteractStart(host.Server.World, player, sel));
            Assert.Equal(WellPulleyAnimState.InWater, clientBe.AnimationState);
            // The private depth factor of 0 means the bucket is drawn at the pulley rather than
            // down the shaft.
            Assert.Equal(0f, Traverse.Create(clientBe).Field<float>("currentBucketDepthFactor").Value);
        }

        /// <summary>Sea west of chunk X 16, land rising eastwards from it (one cell per chunk).</summary>
        class CoastOcean : MapLayerBase
        {
            public CoastOcean() : base(0) { }
            /// <summary>
            /// A cell's absolute chunk X is xCoord + i % sizeX; below 16 it gets 255, otherwise 120
            /// minus 15 per chunk past 16, clamped at 0: chunk 17 gives 105, chunk 24 and beyond
            /// give 0.
            /// </summary>
            public override int[] GenLayer(int xCoord, int zCoord, int sizeX, int sizeZ)
                => Enumerable.Range(0, sizeX * sizeZ).Select(i => xCoord + i % sizeX < 16 ? 255 : Math.Max(0, 120 - 15 * (xCoord + i % sizeX - 16))).ToArray();
        }

        [Fact]
        public void RegeneratingAStreamBankColumnsVegetationAddsNoMoreForestToItsCorners()
        {
            // A rainy coast of 32 x 32 chunks; the column east of the shore at chunk 17, 16 has a stream bank.
            using var host = TestHost.Start(typeof(WatershedsMod), "094_Watersheds", h =>
            {
                P094StreamWorldTests.SmallStreamModel(h);
                // 1024 blocks a side is the 32 x 32 chunks of 32 blocks named in the setup
                // comment.
                h.Server.WorldManagerImpl.MapSizeX = h.Server.WorldManagerImpl.MapSizeZ = 1024;
                // Liquid code "water" goes only to the two codes containing "water-"; rock, mantle
                // and ice get none.
                foreach (var code in new[] { "rock-granite", "water-still-7", "saltwater-still-7", "mantle", "lakeice" })
                    h.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game", code), LiquidCode = code.Contains("water-") ? "water" : null });
            });
            host.Server.WorldImpl.BlockAccessorImpl.Climate.WorldgenRainfall = 0.6f;
            host.Server.ModLoader.GetModSystem<WatershedsGenMaps>().oceanGen = new CoastOcean();
            // 18 x 18 cells with one cell of padding on each side leave a 16 x 16 inner area;
            // every cell holds the same value.
            IntDataMap2D Filled(int value) => new IntDataMap2D { Data = Enumerable.Repeat(value, 18 * 18).ToArray(), Size = 18, TopLeftPadding = 1, BottomRightPadding = 1 };
            var forestMap = Filled(0x80);
            // 1024 entries per height and rock map are one per block column of a 32 x 32 column.
            var map = new MapChunk { RainHeightMap = new ushort[1024], WorldGenTerrainHeightMap = new ushort[1024], TopRockIdMap = new int[1024],
                MapRegion = new MapRegion { ClimateMap = Filled(0x80_80_80), ForestMap = forestMap, BeachMap = Filled(0), BiomeMap = Filled(0) } };
            // Eight chunks of 32 share the one map chunk; chunk X 17 is the first column east of
            // the shore at 16, where the ocean layer gives 105.
            var request = new ChunkColumnGenerateRequest { Chunks = Enumerable.Range(0, 8).Select(_ => (IServerChunk)new ServerChunk(32, map)).ToArray(), ChunkX = 17, ChunkZ = 16 };
            // The three passes run in world-gen order, so vegetation sees what terrain and terrain
            // features wrote.
            foreach (var pass in new[] { EnumWorldGenPass.Terrain, EnumWorldGenPass.TerrainFeatures, EnumWorldGenPass.Vegetation })
                host.Server.EventImpl.TriggerChunkColumnGeneration(request, pass, "standard");

            // The bank raised the forest of the column's corners; the column's vegetation pass again leaves it as it was.
            var forest = forestMap.Data;
            Assert.Contains(forest, v => v > 0x80);
            // ToArray takes a copy; forest still refers to the live array the repeated pass would
            // change.
            var once = forest.ToArray();
            host.Server.EventImpl.TriggerChunkColumnGeneration(request, EnumWorldGenPass.Vegetation, "standard");
            Assert.Equal(once, forest);
        }
    }
}
