/*
 * Exercises the chunk LOD mod from end to end. The server turns loaded chunk columns into a height
 * grid and a colour and sends them to the player's client in ChunkLodBatch messages on the mod
 * channel, where the renderer keeps them and builds meshes. LoadColumn loads a column on the
 * server, gives it flat terrain and rain height maps, and raises the column-loaded event through
 * which the server learns of it. Tests join a player, tick, and read the result from the
 * ChunkLodRenderer or from a replaced client channel handler. Other tests cover rescans of changed
 * columns, the range and enable settings, and ChunkLodDB used directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ChunkLod;
using ChunkLod.Client;
using ChunkLod.MidLod;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P046
{
    public class P046ChunkLodTests
    {
        // The stand-in host spawns players at 512000, 120, 512000: chunk column 16000, 16000.
        const int Cx = 16000, Cz = 16000;

        /// <summary>
        /// The client config file, when given, is written into ModConfig before the mods start.
        /// </summary>
        static GameHost Start(string clientConfig = null) => TestHost.Start(typeof(ChunkLodModSystem), "046_ChunkLod", h =>
        {
            if (clientConfig == null) return;
            var dir = Directory.CreateDirectory(Path.Combine(h.DataPath, "ModConfig")).FullName;
            File.WriteAllText(Path.Combine(dir, ChunkLodSystem.ConfigFile), clientConfig);
        });

        /// <summary>
        /// Single fails the test if the client registered no ChunkLodRenderer or more than one.
        /// </summary>
        static ChunkLodRenderer Renderer(GameHost host) => host.Client.EventImpl.Renderers.Select(r => r.renderer).OfType<ChunkLodRenderer>().Single();

        /// <summary>Loads a column whose terrain lies 6 blocks under sea level (110), flat at world-gen height 104.</summary>
        static MapChunk LoadColumn(GameHost host, int cx, int cz)
        {
            // Both height maps are set to 104 in all 1024 cells, so the column reads as flat
            // unless a test edits a cell.
            host.Server.WorldManagerImpl.LoadChunkColumn(cx, cz);
            var mc = (MapChunk)host.Server.WorldManager.GetMapChunk(cx, cz);
            mc.WorldGenTerrainHeightMap = Enumerable.Repeat((ushort)104, 32 * 32).ToArray();
            mc.RainHeightMap = Enumerable.Repeat((ushort)104, 32 * 32).ToArray();
            // The loaded event carries a single ServerChunk built on this map chunk.
            host.Server.EventImpl.TriggerChunkColumnLoaded(new Vec2i(cx, cz), new IWorldChunk[] { new ServerChunk(32, mc) });
            return mc;
        }

        [Fact]
        public void JoiningPlayerGetsLoadedColumnsAsLodMeshes()
        {
            using var host = Start();
            LoadColumn(host, Cx, Cz);
            LoadColumn(host, Cx + 3, Cz - 2);
            host.Join("walker");
            // 1100 ms of ticks let the server push both loaded columns to the joined player.
            host.Tick(1100);

            var renderer = Renderer(host);
            Assert.Equal(2, renderer.ChunkCount);
            Assert.True(renderer.HasChunk(Cx + 3, Cz - 2));

            // Water 6 blocks deep, no forest: the colour the server sends is (66, 102, 185).
            var mesh = renderer.BuildMesh(new ChunkLodPacket { QuadHeights = Enumerable.Repeat((ushort)104, 1024).ToArray(), ColorR = 66, ColorG = 102, ColorB = 185 });
            Assert.Equal(9 * 9, mesh.VerticesCount);
            Assert.Equal(8 * 8 * 6, mesh.IndicesCount);
            Assert.Equal(104f, mesh.xyz[1]);
            // A .db file named after the savegame identifier must exist under ChunkLod in the data
            // path.
            Assert.True(File.Exists(Path.Combine(host.DataPath, "ChunkLod", host.Server.World.SavegameIdentifier + ".db")));
        }

        [Fact]
        public void ServerColoursShallowWaterByDepth()
        {
            using var host = Start();
            LoadColumn(host, Cx, Cz);
            // got stays null until the replaced client handler receives the next batch the server
            // sends.
            ChunkLodBatch got = null;
            host.Join("walker");
            ((Vintagestory.API.Client.ICoreClientAPI)host.Client).Network.GetChannel(ChunkLodModSystem.MOD_CHANNEL_NAME).SetMessageHandler<ChunkLodBatch>(b => got = b);
            host.Tick(1100);

            // Only one column was loaded, so the batch holds one packet, coloured for shallow
            // water with every height at 104.
            var packet = Assert.Single(got.Chunks);
            Assert.Equal((66, 102, 185), (packet.ColorR, packet.ColorG, packet.ColorB));
            Assert.All(packet.QuadHeights, h => Assert.Equal(104, h));
        }

        [Fact]
        public void RescanFindsABuiltUpColumnAndPushesItWhileTreesAreSkipped()
        {
            using var host = Start();
            var mc = LoadColumn(host, Cx, Cz);
            host.Join("walker");
            host.Tick(1100);

            var world = host.Server.WorldImpl;
            // Stone goes at y 150 in cell 0 and an oak log at y 130 in cell 1, and the rain height
            // map is raised to match, so the rescan sees both.
            var stone = world.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), BlockMaterial = EnumBlockMaterial.Stone });
            var log = world.AddBlock(new Block { Code = new AssetLocation("game:log-oak"), BlockMaterial = EnumBlockMaterial.Wood });
            int x0 = Cx * 32, z0 = Cz * 32;
            world.BlockAccessor.SetBlock(stone.BlockId, new BlockPos(x0, 150, z0));
            world.BlockAccessor.SetBlock(log.BlockId, new BlockPos(x0 + 1, 130, z0));
            mc.RainHeightMap[0] = 150;
            mc.RainHeightMap[1] = 130;

            ChunkLodBatch got = null;
            ((Vintagestory.API.Client.ICoreClientAPI)host.Client).Network.GetChannel(ChunkLodModSystem.MOD_CHANNEL_NAME).SetMessageHandler<ChunkLodBatch>(b => got = b);
            // The rescan is scheduled every 10 minutes (first after 20) and drained by the next 7-second tick.
            host.Tick(1207000);

            var packet = Assert.Single(got.Chunks);
            // Cell 0 follows the stone up to 150, while cell 1 stays at the terrain height of 104
            // because the wood block is not taken as surface.
            Assert.Equal(150, packet.QuadHeights[0]);
            Assert.Equal(104, packet.QuadHeights[1]);
        }

        [Fact]
        public void MovingOutOfRangeUnloadsAndADisabledClientDropsChunks()
        {
            // With MaxViewDistance 256, a column 2 chunks (64 blocks) away is in range; moving the
            // player 1000 blocks west takes it out of range, and the client holds nothing after 9
            // s.
            using (var host = Start("{ \"Enabled\": true, \"MaxViewDistance\": 256 }"))
            {
                LoadColumn(host, Cx + 2, Cz);
                var player = host.Join("walker");
                host.Tick(1100);
                Assert.True(Renderer(host).HasChunk(Cx + 2, Cz));

                player.Entity.Pos.SetPos(512000 - 1000, 120, 512000);
                host.Tick(9000);
                Assert.Equal(0, Renderer(host).ChunkCount);
            }
            // With Enabled false the client holds no columns even after 11 s.
            using (var host = Start("{ \"Enabled\": false }"))
            {
                LoadColumn(host, Cx, Cz);
                host.Join("walker");
                host.Tick(11000);
                Assert.Equal(0, Renderer(host).ChunkCount);
            }
        }

        [Fact]
        public void TurningLodOffAndOnAgainSendsTheColumnsLoadedMeanwhile()
        {
            using var host = Start();
            LoadColumn(host, Cx, Cz);
            host.Join("walker");
            host.Tick(1100);
            // The client part of the mod system holds the config, and SendConfig passes the
            // changed Enabled flag to the server.
            var lod = host.Client.ModLoader.GetModSystem<ChunkLodModSystem>().Client;
            lod.Config.Enabled = false;
            lod.SendConfig();
            // The column loaded while LOD is off must still reach the renderer once LOD is
            // switched back on.
            LoadColumn(host, Cx + 2, Cz);
            host.Tick(7000);

            lod.Config.Enabled = true;
            lod.SendConfig();
            host.Tick(7000);
            Assert.True(Renderer(host).HasChunk(Cx + 2, Cz));
        }

        [Fact]
        public void DirtyColumnIsRescannedAfterItSettlesAndResent()
        {
            using var host = Start();
            var mc = LoadColumn(host, Cx, Cz);
            host.Join("walker");
            host.Tick(1100);
            var stone = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), BlockMaterial = EnumBlockMaterial.Stone });
            host.Server.World.BlockAccessor.SetBlock(stone.BlockId, new BlockPos(Cx * 32, 140, Cz * 32));
            mc.RainHeightMap[0] = 140;
            ChunkLodBatch got = null;
            ((Vintagestory.API.Client.ICoreClientAPI)host.Client).Network.GetChannel(ChunkLodModSystem.MOD_CHANNEL_NAME).SetMessageHandler<ChunkLodBatch>(b => got = b);
            // Reflection reaches the server's private dirtyChunks map, which records the time of
            // the last edit for each column key.
            var server = typeof(ChunkLodModSystem).GetField("chunkLodServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Server.ModLoader.GetModSystem<ChunkLodModSystem>());
            var dirty = (Dictionary<long, DateTime>)typeof(ChunkLodServer).GetField("dirtyChunks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            // A NewlyLoaded dirty event adds no entry; only MarkedDirty records the column.
            host.Server.EventImpl.TriggerChunkDirty(new Vec3i(Cx, 3, Cz), null, EnumChunkDirtyReason.NewlyLoaded);
            Assert.Empty(dirty);
            host.Server.EventImpl.TriggerChunkDirty(new Vec3i(Cx, 3, Cz), null, EnumChunkDirtyReason.MarkedDirty);
            // The column waits until edits have stopped for 10 s of wall clock; the test dates the edit back past that.
            dirty[Assert.Single(dirty.Keys)] = DateTime.UtcNow.AddMinutes(-1);
            // 17 s of ticks let the server rescan the settled column, clear its entry and resend
            // cell 0 at the new height of 140.
            host.Tick(17000);
            Assert.Empty(dirty);
            Assert.Equal(140, Assert.Single(got.Chunks).QuadHeights[0]);
        }

        [Fact]
        public void DatabaseRoundTripsCompressedHeightsAndColours()
        {
            using var host = Start();
            var path = Path.Combine(host.DataPath, "p046.db");
            using var db = new ChunkLodDB(host.Server.Logger);
            string err = null;
            Assert.True(db.OpenOrCreate(path, ref err, true, true, false));
            // Heights for chunk 5 cycle through 100 to 106 over all 1024 cells.
            var heights = Enumerable.Range(0, 1024).Select(i => (ushort)(100 + i % 7)).ToArray();
            db.InsertChunkHeights(5, heights);
            db.InsertChunkHeights(6, new ushort[] { 0x1234, 7 });
            db.InsertChunkColor(5, 1, 2, 3);

            Assert.Equal(heights, db.GetChunkHeights(5));
            // An unknown key reads back as null and is left out of the batch lookup, so three keys
            // give two entries.
            Assert.Null(db.GetChunkHeights(99));
            // The 4-byte blob of chunk 6 is stored raw and still read back in the batch lookup.
            var all = db.GetAllChunkHeights(new long[] { 5, 6, 99 });
            Assert.Equal(new ushort[] { 0x1234, 7 }, all[6]);
            Assert.Equal(2, all.Count);
            Assert.Equal(((byte)1, (byte)2, (byte)3), db.GetChunkColor(5));
            // Only chunk 5 has a colour, so the batch colour lookup returns a single entry.
            Assert.Single(db.GetAllChunkColors(new long[] { 5, 6 }));
        }
    }
}
