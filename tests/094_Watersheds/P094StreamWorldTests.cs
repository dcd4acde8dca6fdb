using System;
using System.Diagnostics;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.ServerMods;
using Watersheds;
using Watersheds.WorldGen.GenMapsReplacement;
using Xunit;
using Xunit.Abstractions;

namespace Tests.P094
{
    [Collection("P094")]
    public class P094StreamWorldTests
    {
        readonly ITestOutputHelper output;
        public P094StreamWorldTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>An ocean map: full ocean outside a rectangle of land, given in ocean-map cells.</summary>
        class P094IslandOcean : MapLayerBase
        {
            readonly int x0, z0, x1, z1;
            public P094IslandOcean(int x0, int z0, int x1, int z1) : base(0) { this.x0 = x0; this.z0 = z0; this.x1 = x1; this.z1 = z1; }
            public override int[] GenLayer(int xCoord, int zCoord, int sizeX, int sizeZ)
            {
                var r = new int[sizeX * sizeZ];
                for (int z = 0; z < sizeZ; z++) for (int x = 0; x < sizeX; x++)
                {
                    int cx = xCoord + x, cz = zCoord + z;
                    if (Environment.GetEnvironmentVariable("P_A") is string a)
                        r[z * sizeX + x] = cx < x0 ? 255 : Math.Max(0, int.Parse(a) - int.Parse(Environment.GetEnvironmentVariable("P_S")) * (cx - x0));
                    else
                    r[z * sizeX + x] = cx >= x0 && cx < x1 && cz >= z0 && cz < z1 ? 0 : 255;
                }
                return r;
            }
        }

        [Fact]
        public void P094Probe()
        {
            var sw = Stopwatch.StartNew();
            int size = int.Parse(Environment.GetEnvironmentVariable("P_SIZE") ?? "1024");
            using var host = TestHost.Start(typeof(WatershedsMod), "094_Watersheds", h =>
            {
                h.Server.WorldManagerImpl.MapSizeX = h.Server.WorldManagerImpl.MapSizeZ = size;
                if (Environment.GetEnvironmentVariable("P_CFG") is string cfg)
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(h.DataPath, "ModConfig", "Watersheds"));
                    System.IO.File.WriteAllText(System.IO.Path.Combine(h.DataPath, "ModConfig", "Watersheds", "StreamGenerationConfig.json"), cfg);
                }
                foreach (var code in new[] { "rock-granite", "water-still-7", "saltwater-still-7", "mantle", "lakeice", "sand-normal", "gravel-granite",
                    "tallplant-coopersreed-land-normal-free", "tallplant-papyrus-land-normal-free", "tallplant-tule-land-normal-free", "tallplant-brownsedge-land-normal-free",
                    "loosestones-granite-free", "looseflints-granite-free", "flotsam-driftwood-1", "aquatic-hornwort-section", "aquatic-hornwort-top", "aquaticplant-milfoilfeather" })
                    h.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game", code), LiquidCode = code.Contains("water-") ? "water" : null,
                        BlockMaterial = code.StartsWith("loose") || code.StartsWith("rock") ? EnumBlockMaterial.Stone : code.StartsWith("sand") ? EnumBlockMaterial.Sand : code.StartsWith("gravel") ? EnumBlockMaterial.Gravel : EnumBlockMaterial.Plant });
            });
            output.WriteLine($"start {sw.ElapsedMilliseconds}");
            host.Server.WorldImpl.BlockAccessorImpl.Climate.WorldgenRainfall = float.Parse(Environment.GetEnvironmentVariable("P_RAIN") ?? "0.6", System.Globalization.CultureInfo.InvariantCulture);
            var maps = host.Server.ModLoader.GetModSystem<WatershedsGenMaps>();
            int X0 = int.Parse(Environment.GetEnvironmentVariable("P_X0") ?? "15995"), W = int.Parse(Environment.GetEnvironmentVariable("P_W") ?? "12");
            maps.oceanGen = new P094IslandOcean(X0, X0, X0 + W, X0 + W);
            int tx = int.Parse(Environment.GetEnvironmentVariable("P_TX") ?? "16000"), tz = int.Parse(Environment.GetEnvironmentVariable("P_TZ") ?? "16000");
            var wg = WatershedsMod.Instance.watershedGeneration;
            if (Environment.GetEnvironmentVariable("P_NOLOOP") == null) for (int cz = tz - 1; cz <= tz + 1; cz++) for (int cx = tx - 1; cx <= tx + 1; cx++)
            {
                var t = Stopwatch.StartNew();
                var c = wg.EnsureSmallChunkToCeiling(cx, cz);
                output.WriteLine($"{cx},{cz}: {c?.Type} {c?.LastCompletedStageGroup} streams={c?.StreamsInfluencingThisChunk.Value?.Count} water={c?.streamWaterPositionTracker.IsEmpty} {t.ElapsedMilliseconds}ms");
            }
            output.WriteLine($"total {sw.ElapsedMilliseconds}");
            for (int cz = int.Parse(Environment.GetEnvironmentVariable("P_MZ") ?? "0"); cz < int.Parse(Environment.GetEnvironmentVariable("P_MZ") ?? "0") + 16; cz++)
            {
                var line = new System.Text.StringBuilder();
                for (int cx = X0 - 3; cx < X0 + 13; cx++)
                {
                    var c = wg.chunkStorage.GetSmall((cx, cz));
                    var sl = c?.SlopeSampleData?.SlopeSampleFlowStage.Slope;
                    line.Append(c == null ? "   ----   " : $"{(c.Type == Watersheds.WorldGen.WatershedChunks.ChunkType.LAND ? "L" : "D")}{sl.Height,3}{(int)sl.Magnitude,4}{(c.SlopeSampleData.IsTerrainTooRoughForStreams ? "R" : " ")}{(c.StreamsInfluencingThisChunk.Value?.Count > 0 ? "S" : " ")}");
                }
                output.WriteLine(line.ToString());
            }
            for (int cz = int.Parse(Environment.GetEnvironmentVariable("P_MZ") ?? "0"); cz < int.Parse(Environment.GetEnvironmentVariable("P_MZ") ?? "0") + 16; cz++)
            {
                var c = wg.chunkStorage.GetSmall((X0 - 1, cz));
                var pd = c?.MainStreamPathingData;
                var st = pd?.DrainChunkStream;
                output.WriteLine($"drain {X0 - 1},{cz}: pd={pd != null} area={pd?.IsDrainAreaLargeEnoughForStream} it={pd?.CurrentPathingIterationIndex} len={st?.MainStreamChunkCoordinatesContainer.Count} valid={st?.Validation.Status}");
                var n = wg.chunkStorage.GetSmall((X0, cz));
                var fs = n?.WaterFlowData?.CurrentLastFlowStage;
                output.WriteLine($"   coast {X0},{cz}: angle={fs?.Slope.DegreesAngle:F0} mag={fs?.Slope.Magnitude:F2} flow={fs?.Magnitude:F2} h={fs?.Slope.Height}");
            }
            int gx = int.Parse(Environment.GetEnvironmentVariable("P_GX") ?? "17"), gz = int.Parse(Environment.GetEnvironmentVariable("P_GZ") ?? "18");
            IntDataMap2D Filled(int value) { var m = new IntDataMap2D { Data = new int[18 * 18], Size = 18, TopLeftPadding = 1, BottomRightPadding = 1 }; Array.Fill(m.Data, value); return m; }
            var region = new MapRegion { ClimateMap = Filled(0x80_80_80), ForestMap = Filled(0x80), BeachMap = Filled(0), BiomeMap = Filled(0) };
            var reqs = new System.Collections.Generic.Dictionary<(int, int), ChunkColumnGenerateRequest>();
            for (int x = gx - int.Parse(Environment.GetEnvironmentVariable("P_R") ?? "1"); x <= gx + int.Parse(Environment.GetEnvironmentVariable("P_R") ?? "1"); x++) for (int z = gz - int.Parse(Environment.GetEnvironmentVariable("P_R") ?? "1"); z <= gz + int.Parse(Environment.GetEnvironmentVariable("P_R") ?? "1"); z++)
            {
                var map = new MapChunk { RainHeightMap = new ushort[1024], WorldGenTerrainHeightMap = new ushort[1024], TopRockIdMap = new int[1024], MapRegion = region };
                reqs[(x, z)] = new ChunkColumnGenerateRequest { Chunks = Enumerable.Range(0, 8).Select(_ => (IServerChunk)new ServerChunk(32, map)).ToArray(), ChunkX = x, ChunkZ = z };
            }
            var tg = Stopwatch.StartNew();
            foreach (var pass in new[] { EnumWorldGenPass.Terrain, EnumWorldGenPass.TerrainFeatures, EnumWorldGenPass.Vegetation })
                foreach (var r in reqs.Values) { var t1 = Stopwatch.StartNew(); host.Server.EventImpl.TriggerChunkColumnGeneration(r, pass, "standard"); output.WriteLine($"  {pass} {r.ChunkX},{r.ChunkZ} {t1.ElapsedMilliseconds}ms"); }
            output.WriteLine($"passes {tg.ElapsedMilliseconds}ms");
            var counts = new System.Collections.Generic.Dictionary<string, int>();
            foreach (var c in reqs[(gx, gz)].Chunks) foreach (var id in ((ServerChunk)c).DataImpl.Blocks) { var code = host.Server.WorldImpl.GetBlock(id)?.Code?.Path ?? "?" + id; counts.TryGetValue(code, out int n0); counts[code] = n0 + 1; }
            output.WriteLine(string.Join(", ", counts.Select(kv => kv.Key + "=" + kv.Value)));
            foreach (var rq in reqs.Values) { var cc = new System.Collections.Generic.Dictionary<string, int>(); foreach (var c in rq.Chunks) foreach (var id in ((ServerChunk)c).DataImpl.Blocks.Concat(((ServerChunk)c).DataImpl.Fluids)) { var code = host.Server.WorldImpl.GetBlock(id)?.Code?.Path ?? "?" + id; cc.TryGetValue(code, out int n1); cc[code] = n1 + 1; } output.WriteLine($"col {rq.ChunkX},{rq.ChunkZ}: md={rq.Chunks[0].GetModdata("watersheds:streamwater")?.Length} " + string.Join(", ", cc.Where(kv => kv.Key != "air" && kv.Key != "rock-granite" && kv.Key != "mantle").Select(kv => kv.Key + "=" + kv.Value))); }
            var sc = wg.chunkStorage.GetSmall((gx, gz)); var lc = wg.chunkStorage.GetLarge((gx / 2, gz / 2));
            output.WriteLine($"small streams={sc?.StreamsInfluencingThisChunk.Value?.Count} large={lc?.LargeStreamsInfluencingThisChunk.Value?.Count} moddata={reqs[(gx, gz)].Chunks[0].GetModdata("watersheds:streamwater")?.Length}");
            for (int lx = 5; lx <= 10; lx++) for (int lz = 3; lz <= 12; lz++)
            {
                var st = wg.chunkStorage.GetLarge((lx, lz))?.LargeMainStreamPathingData?.DrainChunkStream;
                if (st != null) output.WriteLine($"large stream {lx},{lz}: {st.Validation.Status} " + string.Join(" ", st.MainStreamChunkCoordinatesContainer.GetOrderedCoordinates().Select(c => c.X + "/" + c.Z)));
            }
            var db = System.IO.Directory.GetFiles(host.DataPath, "*.sqlite", System.IO.SearchOption.AllDirectories).First();
            using var con = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + db);
            con.Open();
            using var cmd = new Microsoft.Data.Sqlite.SqliteCommand("SELECT ChunkScale, COUNT(*), MIN(X), MAX(X), MIN(Z), MAX(Z), SUM(LENGTH(ChunkData)) FROM ChunkData GROUP BY ChunkScale", con);
            using var rd = cmd.ExecuteReader();
            while (rd.Read()) output.WriteLine($"{rd[0]} n={rd[1]} x={rd[2]}..{rd[3]} z={rd[4]}..{rd[5]} bytes={rd[6]}");
        }
    }
}
