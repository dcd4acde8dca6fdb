/*
 * Checks the cave generator's terrain pass on hand-built chunk columns of solid granite or gravel.
 * Start registers the two block types and keeps their ids in statics. Column uses those ids to
 * fill eight 32-block chunks under a flat height map. Generate fires the terrain pass with the
 * "standard" world type, and Blocks flattens a column so tests can count air blocks (id 0) or
 * compare two runs.
 */
using System;
using System.Linq;
using SyreraCaves;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.ServerMods;
using Xunit;

namespace Tests.P066
{
    public class P066Tests
    {
        const int Size = 32, Height = 256;

        /// <summary>
        /// These ids are reassigned by every Start, so Column has to be called after the Start of
        /// the host in use.
        /// </summary>
        static int rock, gravel;

        static GameHost Start(Action<GameHost> beforeStart = null)
        {
            var host = TestHost.Start(typeof(ModSystemSyreraCaves), "066_SyreraCaves", beforeStart);
            rock = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), BlockMaterial = EnumBlockMaterial.Stone }).BlockId;
            gravel = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:muddygravel"), BlockMaterial = EnumBlockMaterial.Gravel }).BlockId;
            return host;
        }

        static ChunkColumnGenerateRequest Column(int chunkX, int chunkZ, ushort surface, int fill = -1)
        {
            // Every position in the 32 by 32 height map gets the same surface height.
            var map = new MapChunk { WorldGenTerrainHeightMap = Enumerable.Repeat(surface, Size * Size).ToArray() };
            // 256 / 32 gives 8 chunks stacked in each column.
            var chunks = new IServerChunk[Height / Size];
            for (int i = 0; i < chunks.Length; i++)
            {
                var c = new ServerChunk(Size, map);
                // A negative fill means granite; any other value is used as the block id for every
                // block.
                Array.Fill(c.DataImpl.Blocks, fill < 0 ? rock : fill);
                chunks[i] = c;
            }
            return new ChunkColumnGenerateRequest { Chunks = chunks, ChunkX = chunkX, ChunkZ = chunkZ };
        }

        static int[] Blocks(ChunkColumnGenerateRequest r) => r.Chunks.SelectMany(c => ((ServerChunk)c).DataImpl.Blocks).ToArray();

        static void Generate(GameHost host, ChunkColumnGenerateRequest r)
            => host.Server.EventImpl.TriggerChunkColumnGeneration(r, EnumWorldGenPass.Terrain, "standard");

        [Fact]
        public void TerrainPassCarvesRepeatableFractureCavesWithDefaultLayers()
        {
            using var host = Start();
            var first = Column(10, 20, 180);
            var again = Column(10, 20, 180);

            Generate(host, first);
            Generate(host, again);

            var config = host.Server.LoadModConfig<SyreraCavesConfig>("SyreraCaves.json");
            Assert.Equal(new[] { "PrimaryFracture", "SecondaryFracture", "TertiaryFracture" }, config.FractureLayers.Select(l => l.Name));
            int air = Blocks(first).Count(id => id == 0);
            // At least 1000 air blocks, and at most half of 32*32*256 = 262144, which is 131072.
            Assert.InRange(air, 1000, Size * Size * Height / 2);
            // Two identical columns generated at the same chunk coordinates must come out block
            // for block the same.
            Assert.Equal(Blocks(first), Blocks(again));
            Assert.All(first.Chunks, c => Assert.True(((ServerChunk)c).Modified));
        }

        [Fact]
        public void StoredConfigScalesVanillaCavesAndNoLayersCarveNothing()
        {
            double vanilla;
            // A scaling of 1 records the unscaled vanilla cave density, which the loop below
            // compares against.
            using (Start(h => h.Server.StoreModConfig(new SyreraCavesConfig { VanillaCaveScaling = 1 }, "SyreraCaves.json")))
                vanilla = TerraGenConfig.CavesPerChunkColumn;
            // A later start in the same process scales the vanilla density again, not the scaled one.
            for (int i = 0; i < 2; i++)
            {
                // The loop runs twice to show that a second start scales the recorded vanilla
                // value again and does not compound the scaling. The stored config sets only the
                // scaling, and the column must contain no air afterwards.
                using var host = Start(h => h.Server.StoreModConfig(new SyreraCavesConfig { VanillaCaveScaling = 0.5 }, "SyreraCaves.json"));
                var column = Column(1, 1, 180);

                Generate(host, column);

                Assert.Equal(vanilla * 0.5, TerraGenConfig.CavesPerChunkColumn);
                Assert.DoesNotContain(0, Blocks(column));
            }
        }

        [Fact]
        public void OceanFloorAndRiverBankGravelStayUncarved()
        {
            using var host = Start();
            // The first column has its surface at 95, and the second is filled entirely with
            // gravel; neither may gain any air.
            var ocean = Column(10, 20, 95);
            var bank = Column(10, 21, 180, fill: gravel);

            Generate(host, ocean);
            Generate(host, bank);

            Assert.DoesNotContain(0, Blocks(ocean));
            Assert.DoesNotContain(0, Blocks(bank));
        }
    }
}
