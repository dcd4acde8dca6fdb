/*
 * Runs the cave-connecting mod system's terrain pass on hand-built chunk columns of solid rock and
 * checks what it carves. Column builds eight 32-block chunks over one shared map chunk. At
 * addresses a single block by reference, so tests can carve with it as well as read. Generate
 * fires the terrain-generation event through the host that Start created, and AirReachable
 * flood-fills air from a point to measure how far a cave was opened. Each test starts its own host
 * and disposes of it at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AllCavesAreConnected;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Xunit;

namespace Tests.P044
{
    public class P044Tests
    {
        /// <summary>
        /// Size is the chunk edge in blocks, Height the column height, and Rock the block id every
        /// column is filled with, so any 0 found later was carved.
        /// </summary>
        const int Size = 32, Height = 256, Rock = 1;

        static GameHost Start(Action<GameHost> beforeStart = null)
            => TestHost.Start(typeof(AllCavesAreConnectedModSystem), "044_AllCavesAreConnected", beforeStart);

        /// <summary>
        /// Every chunk shares one MapChunk whose terrain height map holds the same surface value in
        /// all 32 x 32 cells, and flooded also fills each chunk's fluid layer.
        /// </summary>
        static ChunkColumnGenerateRequest Column(int chunkX, int chunkZ, ushort surface, bool flooded = false)
        {
            var map = new MapChunk { WorldGenTerrainHeightMap = Enumerable.Repeat(surface, Size * Size).ToArray() };
            var chunks = new IServerChunk[Height / Size];
            for (int i = 0; i < chunks.Length; i++)
            {
                var c = new ServerChunk(Size, map);
                Array.Fill(c.DataImpl.Blocks, Rock);
                if (flooded) Array.Fill(c.DataImpl.Fluids, 2);
                chunks[i] = c;
            }
            return new ChunkColumnGenerateRequest { Chunks = chunks, ChunkX = chunkX, ChunkZ = chunkZ };
        }

        /// <summary>
        /// The chunk index is y / Size and the in-chunk index runs y, then z, then x: (x 3, y 70, z
        /// 2) lands in chunk 2 at (6 * 32 + 2) * 32 + 3 = 6211.
        /// </summary>
        static ref int At(ChunkColumnGenerateRequest r, int x, int y, int z)
            => ref ((ServerChunk)r.Chunks[y / Size]).DataImpl.Blocks[((y % Size) * Size + z) * Size + x];

        static void Generate(GameHost host, ChunkColumnGenerateRequest r)
            => host.Server.EventImpl.TriggerChunkColumnGeneration(r, EnumWorldGenPass.Terrain, "standard");

        /// <summary>
        /// Breadth-first search over the six face neighbours that are air (block id 0), kept inside
        /// this column by skipping x or z outside 0..31 and y outside 0..255. Returns the number of
        /// cells reached, the start included, and sets reachesEdge when any of them lies on a side
        /// face.
        /// </summary>
        static int AirReachable(ChunkColumnGenerateRequest r, int x, int y, int z, out bool reachesEdge)
        {
            var seen = new HashSet<(int, int, int)> { (x, y, z) };
            var queue = new Queue<(int x, int y, int z)>(seen);
            reachesEdge = false;
            while (queue.Count > 0)
            {
                var p = queue.Dequeue();
                reachesEdge |= p.x == 0 || p.x == Size - 1 || p.z == 0 || p.z == Size - 1;
                foreach (var n in new[] { (p.x + 1, p.y, p.z), (p.x - 1, p.y, p.z), (p.x, p.y + 1, p.z), (p.x, p.y - 1, p.z), (p.x, p.y, p.z + 1), (p.x, p.y, p.z - 1) })
                {
                    if (n.Item1 < 0 || n.Item1 >= Size || n.Item3 < 0 || n.Item3 >= Size || n.Item2 < 0 || n.Item2 >= Height) continue;
                    if (At(r, n.Item1, n.Item2, n.Item3) == 0 && seen.Add(n)) queue.Enqueue(n);
                }
            }
            return seen.Count;
        }

        [Fact]
        public void TerrainPassConnectsSealedCaveToTunnelNetworkBelowSurface()
        {
            using var host = Start();
            var column = Column(5, 7, 200);
            // Hollows a sealed 3 x 3 x 3 pocket of 27 air cells at y 60 to 62, far below the
            // surface at 200.
            for (int x = 14; x <= 16; x++) for (int y = 60; y <= 62; y++) for (int z = 14; z <= 16; z++) At(column, x, y, z) = 0;

            Generate(host, column);

            // More than 27 reachable cells means the pass joined the pocket to other air, and
            // reachesEdge shows that this air leads out to the column's side.
            Assert.True(AirReachable(column, 15, 61, 15, out bool reachesEdge) > 27);
            Assert.True(reachesEdge);
            // Every block from y 191 up must still be rock, so the carving stays below the
            // surface.
            for (int y = 191; y < Height; y++)
                for (int z = 0; z < Size; z++)
                    for (int x = 0; x < Size; x++) Assert.Equal(Rock, At(column, x, y, z));
            // Chunk 1 (y 32 to 63) holds the pocket and must be marked modified, while chunk 7 (y
            // 224 to 255) must not be.
            Assert.True(((ServerChunk)column.Chunks[1]).Modified);
            Assert.False(((ServerChunk)column.Chunks[7]).Modified);
        }

        [Fact]
        public void NeighbourColumnsMeetAtTheirSharedEdge()
        {
            using var host = Start();
            var west = Column(0, 0, 200);
            var east = Column(1, 0, 200);

            Generate(host, west);
            Generate(host, east);

            // The columns sit side by side on x, so west x 31 touches east x 0, and one pair of
            // cells that are air on both sides shows the tunnels line up across the border.
            bool meet = false;
            for (int y = 0; y < Height && !meet; y++)
                for (int z = 0; z < Size && !meet; z++) meet = At(west, Size - 1, y, z) == 0 && At(east, 0, y, z) == 0;
            Assert.True(meet);
        }

        [Fact]
        public void FluidFilledRockIsNeverCarved()
        {
            using var host = Start();
            var column = Column(3, 3, 200, flooded: true);

            Generate(host, column);

            // A fully flooded column must come back untouched, with no chunk marked modified and
            // every block still rock.
            Assert.All(column.Chunks, c => Assert.False(((ServerChunk)c).Modified));
            Assert.All(column.Chunks, c => Assert.All(((ServerChunk)c).DataImpl.Blocks, id => Assert.Equal(Rock, id)));
        }

        [Fact]
        public void StartStoresConfigHeldToUsableRanges()
        {
            // The config is stored before the mod starts, with values outside their range; after
            // start, 500 comes back as 64 and 0 as 1, while the flag passes through.
            using var host = Start(h => h.Server.StoreModConfig(new ConnectedCavesConfig { MaxDistanceToConnect = 500, MaxTunnelWidth = 0, EnableDebugLogging = true }, "ConnectedCavesConfig.json"));

            var stored = host.Server.LoadModConfig<ConnectedCavesConfig>("ConnectedCavesConfig.json");

            Assert.Equal(64, stored.MaxDistanceToConnect);
            Assert.Equal(1, stored.MaxTunnelWidth);
            Assert.True(stored.EnableDebugLogging);
        }
    }
}
