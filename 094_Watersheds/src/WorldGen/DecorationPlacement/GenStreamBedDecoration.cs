/*
 * Places streambed decorations during the vegetation pass of world generation, but only in chunk
 * columns that stream data marks as influenced. The decorations are loose boulders, loose stones
 * or flints, and aquatic plants. At world-gen init it scans the block registry to map each rock
 * block to matching loose boulder, stone and flint blocks, looks up aquatic plant section and top
 * blocks, and registers one DecorationType per kind it finds. For each column, OnChunkColumnGen
 * takes the strongest stream bed alpha from small and large streams and skips columns too far from
 * water or too high above it. It then reads climate and calls GenerateDecorationPatches, which
 * rolls each enabled type against its weight times alpha and grows patches around the column. The
 * random generator, the block accessor and the set of placed positions are fields shared by every
 * step, and the set is cleared for each chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Server;
using Vintagestory.ServerMods;
using static Watersheds.WorldGen.Mapping;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.Config;

namespace Watersheds.WorldGen.DecorationPlacement
{
    /// <summary>
    /// World generation system that owns the lookup tables built at init and the per-chunk state
    /// used while decorating a column; InitWorldGen must have run before any chunk column is
    /// processed, since chunk processing reads only what the caches filled in.
    /// </summary>
    public class GenStreamBedDecoration : ModStdWorldGen
    {
        /// <summary>
        /// Stored before the disable check in StartServerSide, so it is set even when no handlers
        /// are registered; InitWorldGen and the climate lookup read it later.
        /// </summary>
        private ICoreServerAPI api;
        /// <summary>
        /// Created in InitWorldGen and reseeded from the chunk coordinates at the start of each
        /// chunk, so every later draw for that chunk follows from that seed and from the order in
        /// which columns, types and attempts consume numbers.
        /// </summary>
        private LCGRandom rand;
        /// <summary>
        /// Assigned by OnWorldGenBlockAccessor and used for every block read and write and for
        /// reading neighbouring chunks' height maps.
        /// </summary>
        private IWorldGenBlockAccessor blockAccessor;
        
        // Block ID mappings
        private readonly Dictionary<string, DecorationType> decorationTypes = [];
        /// <summary>
        /// Holds the positions already decorated in the current chunk, keyed by the ground block's
        /// position rather than the block placed above it; it is cleared at the start of each
        /// chunk, so it only prevents repeats within one chunk's pass.
        /// </summary>
        private readonly HashSet<BlockPos> placedDecorations = [];
        /// <summary>
        /// Maps a rock block ID to every free loose boulder ID of the same rock material, so one of
        /// several boulder variants can be picked at random.
        /// </summary>
        private readonly Dictionary<int, int[]> rockToBoulderIds = [];
        /// <summary>
        /// Maps a rock block ID to a single loose stone ID; when several stone blocks share a
        /// material, the one seen last in the registry wins.
        /// </summary>
        private readonly Dictionary<int, int> rockToStoneId = [];
        /// <summary>
        /// Same shape as the stone table, built from loose flint blocks of the matching material.
        /// </summary>
        private readonly Dictionary<int, int> rockToFlintId = [];
        /// <summary>
        /// Granite boulder IDs when any exist, otherwise the first material group found, otherwise
        /// empty; when empty the boulder type is never registered.
        /// </summary>
        private int[] fallbackBoulderIds = [];
        /// <summary>
        /// A value of 0 means no stone block was found; 0 is used throughout this class as the
        /// no-block value, and TryPlaceDecoration refuses it.
        /// </summary>
        private int fallbackStoneId;
        /// <summary>
        /// Granite flint when present, else any flint, else 0; used when the rock under a column
        /// has no flint of its own material.
        /// </summary>
        private int fallbackFlintId;
        
        // Aquatic plant block IDs
        private int[] hornwortSectionIds = [];
        /// <summary>
        /// Top-block arrays hold at most one ID and are read only by name in TryPlaceAquaticPlant;
        /// the matching section arrays become the BlockIds of the registered types.
        /// </summary>
        private int[] hornwortTopIds = [];
        private int[] northernMilfoilSectionIds = [];
        private int[] northernMilfoilTopIds = [];
        private int[] spikedMilfoilSectionIds = [];
        private int[] spikedMilfoilTopIds = [];
        private int[] muskgrassSectionIds = [];
        private int[] muskgrassTopIds = [];
        private int[] featherMilfoilIds = [];
        private int[] waterCrowfootSectionIds = [];
        private int[] waterCrowfootTopIds = [];

        /// <summary>
        /// Ordering value the mod loader uses to sequence this system relative to other world
        /// generation systems.
        /// </summary>
        public override double ExecuteOrder() => 0.66;

        /// <summary>
        /// Decoration is placed only by the server, which runs world generation.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide side)
        {
            return side == EnumAppSide.Server;
        }

        /// <summary>
        /// Registers the init, vegetation-pass and block accessor handlers for the standard world
        /// type, but only when the watershed model is enabled and the engine's decoration pass is
        /// turned on.
        /// </summary>
        public override void StartServerSide(ICoreServerAPI api)
        {
            this.api = api;
            
            // Returning here leaves every handler unregistered, so none of the generation code in
            // this class ever runs.
            if (WatershedsMod.DISABLE_WATERSHED_MODEL) return;

            if (TerraGenConfig.DoDecorationPass)
            {
                // InitWorldGen fills the lookup tables that the chunk handler depends on.
                api.Event.InitWorldGenerator(InitWorldGen, "standard");
                // Running in the vegetation pass means terrain, rock and water already exist, so
                // height maps and top rock IDs can be read for each column.
                api.Event.ChunkColumnGeneration(OnChunkColumnGen, EnumWorldGenPass.Vegetation, "standard");
                // The accessor delivered here is the one every read and write in this class goes
                // through.
                api.Event.GetWorldgenBlockAccessor(OnWorldGenBlockAccessor);
            }
        }

        private void OnWorldGenBlockAccessor(IChunkProviderThread chunkProvider)
        {
            // Replaces the field with the accessor provided for the world generation thread.
            blockAccessor = chunkProvider.GetBlockAccessor(true);
        }

        /// <summary>
        /// Loads the shared world-gen config, seeds the generator, then builds the block tables;
        /// the caches must run here because decorationTypes is empty until they do.
        /// </summary>
        public void InitWorldGen()
        {
            // Loads the shared world generation settings before any table is built.
            LoadGlobalConfig(api);
            // Offsetting the world seed by a constant gives this generator a sequence different
            // from one seeded with the raw seed.
            rand = new LCGRandom(api.WorldManager.Seed + 43);
            
            // Cache block IDs and properties
            CacheBoulderBlockIds();
            // Runs after the boulder cache; each cache adds its own keys to decorationTypes, so
            // the order does not change which types exist.
            CacheStoneAndFlintBlockIds();
            // Aquatic plants are registered last and use exact block codes instead of scanning the
            // registry.
            CacheAquaticPlantBlockIds();
        }

        /// <summary>
        /// Cache free boulder block IDs with rock-to-boulder mapping
        /// </summary>
        private void CacheBoulderBlockIds()
        {
            // Groups free boulder IDs by material name so the rock pass can look them up by the
            // rock variant.
            Dictionary<string, List<int>> boulderMaterialIds = [];
            // Collects granite boulders separately so they can serve as the fallback set.
            List<int> graniteFreeIds = [];
            
            // First pass over every registered block picks out free loose boulders.
            foreach (Block block in api.World.Blocks)
            {
                // Registry slots can be null or have no code; both are skipped.
                if (block?.Code == null) continue;
                
                // A candidate must be a loose boulder, not a snow variant, not liquid, made of
                // stone, have at least one collision box and end in free.
                if (block.Code.Path.StartsWith("looseboulders-") && 
                    !block.Code.Path.Contains("snow") && 
                    !block.IsLiquid() && 
                    block.BlockMaterial == EnumBlockMaterial.Stone &&
                    block.CollisionBoxes?.Length > 0 &&
                    block.Code.Path.EndsWith("-free"))
                {
                    // For a code path such as looseboulders-granite-free, splitting on the hyphen
                    // gives three parts, and parts[1] is granite.
                    string[] parts = block.Code.Path.Split('-');
                    // Guards against a path with no hyphen, where parts[1] would not exist.
                    if (parts.Length >= 2)
                    {
                        // The material segment is later matched against the rock variant value of
                        // rock blocks.
                        string material = parts[1];
                        // Creates the list the first time a material is seen; later blocks of the
                        // same material are appended to it.
                        if (!boulderMaterialIds.TryGetValue(material, out var value))
                        {
                            value = ([]);
                            boulderMaterialIds[material] = value;
                        }

                        // Every matching variant is kept, so a material may map to several boulder
                        // IDs.
                        value.Add(block.BlockId);

                        // Track granite boulders for fallback
                        if (material == "granite")
                        {
                            // Granite IDs are also added to the main material list, so granite
                            // rock still maps to them normally.
                            graniteFreeIds.Add(block.BlockId);
                        }
                    }
                }
            }
            
            // Build rock-to-boulder mapping by analyzing rock variants
            foreach (Block block in api.World.Blocks)
            {
                // Second pass over the registry maps rock blocks to the boulder groups found
                // above.
                if (block?.Code == null) continue;
                
                // Only blocks whose code starts with rock- and carry a rock variant are
                // considered; the variant value is the material name.
                if (block.Code.Path.StartsWith("rock-") && block.Variant != null && 
                    block.Variant.TryGetValue("rock", out string rockType))
                {
                    // Map rocks to their appropriate boulder types
                    if (boulderMaterialIds.TryGetValue(rockType, out List<int>? value))
                    {
                        // Each rock block gets its own array built from that material's list;
                        // rocks with no boulder of their material get no entry.
                        rockToBoulderIds[block.BlockId] = value.ToArray();
                    }
                }
            }
            
            // Fallback to granite or first available material
            fallbackBoulderIds = graniteFreeIds.Count > 0 ? 
                graniteFreeIds.ToArray() : 
                (boulderMaterialIds.Count > 0 ? 
                    boulderMaterialIds.Values.First().ToArray() : 
                    []);
            
            // Update decoration type with cached IDs
            if (fallbackBoulderIds.Length > 0)
            {
                // The boulder type is registered only when a fallback set exists; its BlockIds
                // only get it past the empty-ID check, because GetDecorationBlockId picks boulders
                // solely from rockToBoulderIds, so columns whose rock has no matching boulder
                // receive none.
                decorationTypes["boulder"] = new DecorationType
                {
                    Name = "boulder",
                    BlockIds = fallbackBoulderIds,
                    Weight = WatershedsConfigAccess.STREAMBED_BOULDERS_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBED_BOULDERS_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBED_BOULDERS_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBED_BOULDERS_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBED_BOULDERS_PATCH_SPREAD_RADIUS,
                    MinTemp = WatershedsConfigAccess.STREAMBED_BOULDERS_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBED_BOULDERS_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBED_BOULDERS_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBED_BOULDERS_MAX_RAIN
                };
            }
        }

        /// <summary>
        /// Cache stone and flint block IDs with rock-to-stone and rock-to-flint mappings
        /// </summary>
        private void CacheStoneAndFlintBlockIds()
        {
            // Material name to one stone ID; a later block of the same material overwrites the
            // earlier one.
            Dictionary<string, int> stoneIds = [];
            // Material name to one flint ID, with the same overwrite rule.
            Dictionary<string, int> flintIds = [];
            
            // One pass collects both stones and flints, since each is identified by its code path
            // alone.
            foreach (Block block in api.World.Blocks)
            {
                // Snow variants are excluded for both stones and flints here.
                if (block?.Code == null || block.Code.Path.Contains("snow")) continue;
                
                // Cache free stones
                if (block.Code.Path.StartsWith("loosestones-") && 
                    !block.IsLiquid() && 
                    block.BlockMaterial == EnumBlockMaterial.Stone &&
                    block.Code.Path.EndsWith("-free"))
                {
                    // As with boulders, parts[1] of the code path is taken as the material name.
                    string[] parts = block.Code.Path.Split('-');
                    if (parts.Length >= 2)
                    {
                        string material = parts[1];
                        // Keyed by material so the rock pass can translate a rock variant straight
                        // into a stone ID.
                        stoneIds[material] = block.BlockId;
                        
                        // Track granite stones for fallback
                        if (material == "granite")
                        {
                            // If several granite stones exist, the last one seen becomes the
                            // fallback.
                            fallbackStoneId = block.BlockId;
                        }
                    }
                }
                
                // Cache free flints
                if (block.Code.Path.StartsWith("looseflints-") && 
                    !block.IsLiquid() && 
                    block.Code.Path.EndsWith("-free"))
                {
                    // Flints are not filtered by block material, unlike stones and boulders.
                    string[] parts = block.Code.Path.Split('-');
                    if (parts.Length >= 2)
                    {
                        string material = parts[1];
                        // Keyed by material, matching the stone table.
                        flintIds[material] = block.BlockId;
                        
                        // Track granite flints for fallback
                        if (material == "granite")
                        {
                            // If several granite flints exist, the last one seen becomes the
                            // fallback.
                            fallbackFlintId = block.BlockId;
                        }
                    }
                }
            }
            
            // Build rock-to-stone and rock-to-flint mappings
            foreach (Block block in api.World.Blocks)
            {
                // Second pass maps each rock block ID to the stone and flint of its material.
                if (block?.Code == null) continue;
                
                // Rock blocks are identified the same way as in the boulder cache.
                if (block.Code.Path.StartsWith("rock-") && block.Variant != null && 
                    block.Variant.TryGetValue("rock", out string rockType))
                {
                    // Map rocks to their corresponding decorations
                    if (stoneIds.TryGetValue(rockType, out int value))
                    {
                        // Rocks with no loose stone of their material get no entry and fall back
                        // to fallbackStoneId at placement time.
                        rockToStoneId[block.BlockId] = value;
                    }
                    // Reuses the same out variable; a failed lookup leaves no flint entry for this
                    // rock.
                    if (flintIds.TryGetValue(rockType, out value))
                    {
                        // Rocks missing here fall back to fallbackFlintId at placement time.
                        rockToFlintId[block.BlockId] = value;
                    }
                }
            }
            
            // Fallback for granite stones and flints
            if (fallbackStoneId == 0 && stoneIds.Count > 0)
            {
                // With no granite stone, uses whichever stone ID the dictionary enumerates first.
                fallbackStoneId = stoneIds.Values.First();
            }
            if (fallbackFlintId == 0 && flintIds.Count > 0)
            {
                // Same fallback rule for flint.
                fallbackFlintId = flintIds.Values.First();
            }
            
            // Update decoration types with both stone and flint cached IDs
            if (fallbackStoneId != 0)
            {
                // Registered only when some stone exists; BlockIds holds only the fallback, while
                // the real ID is chosen per rock in GetDecorationBlockId, which also decides
                // whether a stone becomes a flint using FlintConversionChance.
                decorationTypes["stone"] = new DecorationType
                {
                    Name = "stone",
                    BlockIds = [fallbackStoneId],
                    Weight = WatershedsConfigAccess.STREAMBED_STONES_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBED_STONES_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBED_STONES_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBED_STONES_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBED_STONES_PATCH_SPREAD_RADIUS,
                    MinTemp = WatershedsConfigAccess.STREAMBED_STONES_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBED_STONES_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBED_STONES_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBED_STONES_MAX_RAIN,
                    FlintConversionChance = WatershedsConfigAccess.STREAMBED_STONES_FLINT_CONVERSION_CHANCE
                };
            }
        }

        /// <summary>
        /// Main world generation method for streambed decoration placement
        /// </summary>
        private void OnChunkColumnGen(IChunkColumnGenerateRequest request)
        {
            // Early return if disabled
            if (WatershedsMod.Instance == null || WatershedsConfigAccess.InstanceOrNull == null) return;
            // The config is checked on every chunk, so changing this flag affects chunks generated
            // after the change.
            if (!WatershedsConfigAccess.STREAMBED_DECORATION_ENABLED) return;
            
            // Chunk coordinates are in chunk units, not blocks.
            int chunkX = request.ChunkX;
            // Paired with chunkX to seed the generator and to locate watershed data.
            int chunkZ = request.ChunkZ;
            
            // Get watershed chunks and check for influences
            SmallChunkMapCoordinate smallChunkMap = new(chunkX, chunkZ);
            // Integer division turns chunk coordinates into the map region that holds the climate
            // data for this chunk.
            MapCoordinate mapRegion = new(smallChunkMap.X / MagicNum.ChunkRegionSizeInChunks, smallChunkMap.Z / MagicNum.ChunkRegionSizeInChunks);
            // Obtains the small watershed chunk whose StreamsInfluencingThisChunk list is read
            // below; a null result just means no small-stream influence.
            var watershedChunk = WatershedsMod.Instance.watershedGeneration.EnsureSmallChunkToCeiling(smallChunkMap.X, smallChunkMap.Z);
            // Converts to the coarser grid on which large streams are tracked.
            LargeChunkMapCoordinate largeChunkMap = smallChunkMap.ToLargeChunkCoordinate();
            // Its LargeStreamsInfluencingThisChunk list supplies the large streams sampled per
            // column.
            var largeWatershedChunk = WatershedsMod.Instance.watershedGeneration.EnsureLargeChunkToCeiling(largeChunkMap.X, largeChunkMap.Z);

            // Check if this chunk has stream influences
            bool hasStreamInfluences = watershedChunk?.StreamsInfluencingThisChunk?.Value?.Count > 0;
            // The null-conditional chain makes missing chunks, lists or values count as no
            // influence.
            bool hasLargeStreamInfluences = largeWatershedChunk?.LargeStreamsInfluencingThisChunk?.Value?.Count > 0;
            
            // Skipping here avoids sampling all 32 by 32 columns when neither stream type reaches
            // this chunk.
            if (!hasStreamInfluences && !hasLargeStreamInfluences) return;
            
            // Signals the start of a column on the accessor before the region map is fetched and
            // any block is read or written.
            blockAccessor.BeginColumn();
            
            // Get climate data for temperature and rainfall
            var regionMap = ThreadSafeRegionCache.GetRegionMap(mapRegion, api.WorldManager.RegionSize, 2, TerraGenConfig.climateMapScale, WatershedsMod.Instance.ClimateZoneGenerator, "climate");
            
            // Clear placed decorations for this chunk
            placedDecorations.Clear();
            
            // Initialize RNG for this chunk
            rand.InitPositionSeed(chunkX, chunkZ);
            
            // Process each block column in the chunk
            for (int lx = 0; lx < GlobalConstants.ChunkSize; lx++)
            {
                // Columns are visited with x as the outer loop, and the generator was seeded just
                // before this loop, so each chunk consumes random numbers in this fixed column
                // order.
                for (int lz = 0; lz < GlobalConstants.ChunkSize; lz++)
                {
                    // Converts local to world block coordinates; chunk 3 with lx 5 gives 3 * 32 +
                    // 5 = 101.
                    int worldX = chunkX * GlobalConstants.ChunkSize + lx;
                    int worldZ = chunkZ * GlobalConstants.ChunkSize + lz;
                    
                    // Check if this position is influenced by streams
                    float streambedAlpha = 0f;
                    // Stays null when no sampled stream gives a nearest curve point, which turns
                    // off the height-above-water limit for this column.
                    WorldMapCoordinate? nearestStreamPoint = null;
                    
                    // Check small chunk streams
                    var nearestStreamPointResult = GetStreambedAlpha(worldX, worldZ, watershedChunk, largeWatershedChunk);
                    // The highest bed alpha among every small and large stream influencing this
                    // chunk.
                    streambedAlpha = nearestStreamPointResult.streambedAlpha;
                    // The nearest point on the stream curve, whose height map value is used as the
                    // water level.
                    nearestStreamPoint = nearestStreamPointResult.nearestStreamPoint;
                    
                    // Columns with alpha at or below 0.3 are skipped; above it, alpha also scales
                    // each type's chance of starting a patch.
                    if (streambedAlpha <= 0.3f) continue; // Not close enough to water
                    
                    // Get terrain height
                    int terrainY = request.Chunks[0].MapChunk.WorldGenTerrainHeightMap[lz * GlobalConstants.ChunkSize + lx];
                    // Both maps are stored row by row along z, so local column (lx 5, lz 2) is at
                    // index 2 * 32 + 5 = 69; the rock ID chooses which boulder, stone or flint
                    // material is used.
                    int rockBlockId = request.Chunks[0].MapChunk.TopRockIdMap[lz * GlobalConstants.ChunkSize + lx];
                    
                    // Get water height at nearest stream point
                    if (nearestStreamPoint != null)
                    {
                        // The same lookup is made again below to pass the water height into patch
                        // generation, so both places see the same value.
                        int waterY = GetWaterHeightAtNearestStreamPoint(nearestStreamPoint.Value);
                        // int.MaxValue means the chunk holding the stream point was not available,
                        // and then no height limit applies.
                        if (waterY != int.MaxValue)
                        {
                            int maxYForPlacement = waterY + WatershedsConfigAccess.STREAMBED_MAX_HEIGHT_ABOVE_WATER;
                            // With water at y 110 and a config allowance of 2, terrain above 112
                            // is skipped.
                            if (terrainY > maxYForPlacement) continue; // Skip if too high above water
                        }
                    }
                    
                    // Calculate climate conditions
                    int climateBlocksPerPixel = api.WorldManager.RegionSize / GlobalConstants.ChunkSize;
                    // Scales the region map's inner size to the chunk grid; if the division above
                    // gave 16 and InnerSize is 32, each chunk spans 2 map pixels.
                    float climateDivision = (float)regionMap.InnerSize / climateBlocksPerPixel;
                    // The chunk's position inside its region; with 16, chunk 37 is at 37 % 16 = 5.
                    int regionChunkX = chunkX % climateBlocksPerPixel;
                    // Same offset along z.
                    int regionChunkZ = chunkZ % climateBlocksPerPixel;
                    // Bilinear sample at the column's fractional pixel; with offset 5, span 2 and
                    // lx 16, x = 5 * 2 + 2 * 16 / 32 = 11.
                    int climate = regionMap.GetUnpaddedColorLerped(
                        regionChunkX * climateDivision + climateDivision * lx / GlobalConstants.ChunkSize,
                        regionChunkZ * climateDivision + climateDivision * lz / GlobalConstants.ChunkSize
                    );

                    // The packed climate value holds temperature in bits 16 to 23 and rainfall in
                    // bits 8 to 15; temperature is adjusted by the column's height relative to sea
                    // level.
                    float temp = Climate.GetScaledAdjustedTemperatureFloat((climate >> 16) & 0xff, terrainY - WatershedsMod.SeaLevel);
                    // Rainfall is adjusted for terrain height and divided by 255 to give a
                    // fraction, which is what each type's MinRain and MaxRain are compared
                    // against.
                    float rain = Climate.GetRainFall((climate >> 8) & 0xff, terrainY) / 255f;
                    
                    // Get water height at nearest stream point for decoration generation
                    int waterHeight = nearestStreamPoint != null ? GetWaterHeightAtNearestStreamPoint(nearestStreamPoint.Value) : int.MaxValue;
                    
                    // Generate decoration patches based on position
                    GenerateDecorationPatches(worldX, terrainY, worldZ, temp, rain, rockBlockId, streambedAlpha, waterHeight);
                }
            }
        }

        /// <summary>
        /// Get the maximum streambed alpha value and nearest stream point from nearby streams (checks both small and large streams)
        /// </summary>
        private static (float streambedAlpha, WorldMapCoordinate? nearestStreamPoint) GetStreambedAlpha(int worldX, int worldZ, 
            SmallWatershedChunk? watershedChunk, LargeWatershedChunk? largeWatershedChunk)
        {
            // Keeps the largest alpha seen across every stream map sampled for this column.
            float maxStreambedAlpha = 0f;
            // Updated only together with a new maximum, and only when that sample has a nearest
            // point.
            WorldMapCoordinate? nearestStreamPoint = null;
            // Wraps the column's world position for conversion into each stream map's pixel space.
            WorldMapCoordinate worldPos = new(worldX, worldZ);
            
            // Check small chunk streams
            if (watershedChunk?.StreamsInfluencingThisChunk?.Value != null)
            {
                // Each entry names the chunk whose stream map may reach this column.
                foreach (SmallChunkMapCoordinate streamChunk in watershedChunk.StreamsInfluencingThisChunk.Value)
                {
                    // Only maps already in the cache are used; a map not cached contributes
                    // nothing to this column.
                    var streamMap = WatershedsMod.Instance.watershedGeneration.chunkStorage.TryGetCachedStreamMap((streamChunk.X, streamChunk.Z));
                    if (streamMap != null)
                    {
                        // Returns no value when the position lies outside that map, and the map is
                        // then skipped.
                        var pixelCoord = streamMap.coordinateTransformer.WorldToPixelCoordinate(worldPos);
                        if (pixelCoord.HasValue)
                        {
                            var streamSample = streamMap.SampleAtPoint(pixelCoord.Value);
                            // A strictly larger alpha is required, so on ties the first stream
                            // sampled is kept.
                            if (streamSample.bedAlpha > maxStreambedAlpha)
                            {
                                maxStreambedAlpha = streamSample.bedAlpha;
                                // When the winning sample has no curve point, the previous nearest
                                // point stays, even though it came from a weaker stream.
                                if (streamSample.nearestPointOnCurveLine.HasValue)
                                {
                                    nearestStreamPoint = streamSample.nearestPointOnCurveLine.Value;
                                }
                            }
                        }
                    }
                }
            }
            
            // Check large chunk streams
            if (largeWatershedChunk?.LargeStreamsInfluencingThisChunk?.Value != null)
            {
                // Large streams are sampled after small ones and compete for the same maximum.
                foreach (LargeChunkMapCoordinate largeStreamChunk in largeWatershedChunk.LargeStreamsInfluencingThisChunk.Value)
                {
                    // Check if large chunk has valid stream system
                    var streamSystem = WatershedsMod.Instance.watershedGeneration.chunkStorage.GetLargeStreamSystem(largeStreamChunk);
                    // A stream system that exists but is not marked Valid is skipped; when no
                    // system is found the map is still looked up.
                    if (streamSystem != null && streamSystem.Validation.Status != Watersheds.WorldGen.StreamSystems.StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid)
                    {
                        continue; // Skip invalid large streams
                    }
                    
                    // Blocking on Result makes the generation thread wait until the large stream
                    // map is available.
                    var largeStreamMap = WatershedsMod.Instance.watershedGeneration.chunkStorage.GetCachedLargeStreamMapAsync((largeStreamChunk.X, largeStreamChunk.Z)).Result;
                    if (largeStreamMap != null)
                    {
                        // Same pixel mapping and bounds check as for small streams.
                        var pixelCoord = largeStreamMap.coordinateTransformer.WorldToPixelCoordinate(worldPos);
                        if (pixelCoord.HasValue)
                        {
                            // The sample gives both the bed alpha and the nearest point on the
                            // curve.
                            var streamSample = largeStreamMap.SampleAtPoint(pixelCoord.Value);
                            if (streamSample.bedAlpha > maxStreambedAlpha)
                            {
                                maxStreambedAlpha = streamSample.bedAlpha;
                                if (streamSample.nearestPointOnCurveLine.HasValue)
                                {
                                    // Same rule as for small streams: the point changes only with
                                    // a new maximum that carries a point.
                                    nearestStreamPoint = streamSample.nearestPointOnCurveLine.Value;
                                }
                            }
                        }
                    }
                }
            }
            
            // Returns alpha 0 and no point when nothing was sampled, which the caller's 0.3
            // threshold rejects.
            return (streambedAlpha: maxStreambedAlpha, nearestStreamPoint);
        }



        /// <summary>
        /// Get water height at the nearest stream point
        /// </summary>
        private int GetWaterHeightAtNearestStreamPoint(WorldMapCoordinate nearestStreamPoint)
        {
            // Calculate chunk coordinates from world coordinates
            int chunkX = nearestStreamPoint.X >> 5; // Divide by 32 (ChunkSize)
            // Shifting by 5 and masking with 31 give the chunk and in-chunk offset for 32-block
            // chunks; X 101 gives chunk 3, offset 5, and because the shift floors, negative
            // coordinates also resolve correctly.
            int chunkZ = nearestStreamPoint.Z >> 5; // Divide by 32 (ChunkSize)
            
            // Calculate block coordinates within the chunk
            int blockX = nearestStreamPoint.X & 31; // Modulo 32
            // The mask keeps the offset in 0 to 31 for negative coordinates as well.
            int blockZ = nearestStreamPoint.Z & 31; // Modulo 32
            
            // Get the water chunk and read the water height
            var waterChunk = blockAccessor.GetChunk(chunkX, 0, chunkZ);
            // The stream point may lie in a chunk the accessor cannot provide, in which case
            // callers drop the height limit.
            if (waterChunk?.MapChunk == null)
            {
                return int.MaxValue; // No water height available
            }
            
            int index = blockZ * GlobalConstants.ChunkSize + blockX;
            // The rain height map value at the stream point is used as the water surface height;
            // it is read from the chunk containing the stream point, which may not be the one
            // being decorated.
            return waterChunk.MapChunk.RainHeightMap[index];
        }

        /// <summary>
        /// Generate decoration patches based on position and conditions
        /// </summary>
        private void GenerateDecorationPatches(int centerX, int centerY, int centerZ, 
            float temp, float rainRel, int rockBlockId, float bedAlpha, int waterHeight)
        {
            // Every registered type is tried independently for each column, so one column can
            // start patches of several kinds.
            foreach (DecorationType decorationType in decorationTypes.Values)
            {
                // Disabled types still use their table entries but never roll.
                if (!decorationType.Enabled) continue;
                // Non-plant types with no IDs are skipped; aquatic types are let through, though
                // each registered one already has a section ID.
                if (decorationType.BlockIds.Length == 0 && !decorationType.IsAquaticPlant) continue;
                
                // Check climate conditions
                if (temp < decorationType.MinTemp || temp > decorationType.MaxTemp ||
                    rainRel < decorationType.MinRain || rainRel > decorationType.MaxRain)
                    continue;
                
                // Use streambed alpha to affect decoration weight
                float adjustedWeight = decorationType.Weight * bedAlpha;
                
                // Check if we should generate a patch
                if (rand.NextFloat() < adjustedWeight)
                {
                    // A random float is drawn for every type that passes the checks, whether or
                    // not a patch is made.
                    GenerateSingleDecorationPatch(centerX, centerY, centerZ, decorationType, rockBlockId, waterHeight);
                }
            }
        }

        /// <summary>
        /// Generate a single decoration patch with clustering
        /// </summary>
        private void GenerateSingleDecorationPatch(int centerX, int centerY, int centerZ, 
            DecorationType decorationType, int rockBlockId, int waterHeight)
        {
            // With MinPatchSize 2 and MaxPatchSize 5 the argument is 4, giving 0 to 3 and a size
            // of 2 to 5; this assumes MaxPatchSize is at least MinPatchSize.
            int patchSize = decorationType.MinPatchSize + rand.NextInt(decorationType.MaxPatchSize - decorationType.MinPatchSize + 1);
            
            // Counts successful placements, including the center.
            int placedCount = 0;
            int attempts = 0;
            // Patch size 3 allows 12 random tries; failed tries and duplicate positions all use
            // one up.
            int maxAttempts = patchSize * 4; // Prevent infinite loops
            
            // Place the center decoration
            if (decorationType.IsAquaticPlant)
            {
                // Try to place aquatic plant at center
                if (TryPlaceAquaticPlant(centerX, centerY, centerZ, decorationType))
                {
                    // The center is placed on the column's own terrain height.
                    placedCount++;
                    // Recorded at ground level so later attempts at the same ground position are
                    // skipped.
                    placedDecorations.Add(new BlockPos(centerX, centerY, centerZ));
                }
            }
            else
            {
                // Use rock-specific decoration ID
                int decorationId = GetDecorationBlockId(decorationType, rockBlockId);
                
                // A 0 ID from GetDecorationBlockId makes this return false, leaving the center
                // empty, though surrounding attempts still run.
                if (TryPlaceDecoration(centerX, centerY, centerZ, decorationId))
                {
                    placedCount++;
                    // Same ground-level key as for plants.
                    placedDecorations.Add(new BlockPos(centerX, centerY, centerZ));
                }
            }
            
            // Generate surrounding decorations
            while (placedCount < patchSize && attempts < maxAttempts)
            {
                // Counted before any skip, so every path through the loop uses up an attempt.
                attempts++;
                
                // Random position within patch spread radius
                int offsetX = rand.NextInt(decorationType.PatchSpreadRadius * 2 + 1) - decorationType.PatchSpreadRadius;
                // Offsets are uniform in minus R to plus R; with radius 2, NextInt(5) gives 0 to
                // 4, minus 2 gives -2 to 2, and offset (0, 0) lands on the center again.
                int offsetZ = rand.NextInt(decorationType.PatchSpreadRadius * 2 + 1) - decorationType.PatchSpreadRadius;
                
                int worldX = centerX + offsetX;
                int worldZ = centerZ + offsetZ;
                // Uses the center's height, so this first check only matches positions on the same
                // level as the center.
                BlockPos decorationPos = new(worldX, centerY, worldZ);
                
                // Skip if already placed
                if (placedDecorations.Contains(decorationPos)) continue;
                
                // Find ground level at this position
                int currentChunkX = worldX >> 5; // Divide by 32 (ChunkSize)
                // Same shift and mask as in the water height lookup, so the offset position may
                // fall in a neighbouring chunk.
                int currentChunkZ = worldZ >> 5; // Divide by 32 (ChunkSize)
                int blockX = worldX & 31; // Modulo 32
                int blockZ = worldZ & 31; // Modulo 32
                
                // A neighbour chunk the accessor cannot provide wastes the attempt.
                var currentChunk = blockAccessor.GetChunk(currentChunkX, 0, currentChunkZ);
                if (currentChunk?.MapChunk == null) continue;
                
                // The offset position is placed on its own terrain height, not the center's.
                int terrainY = currentChunk.MapChunk.WorldGenTerrainHeightMap[blockZ * GlobalConstants.ChunkSize + blockX];
                // Second duplicate check at the real ground height.
                if (placedDecorations.Contains(new BlockPos(worldX, terrainY, worldZ))) continue;
                
                // Check height constraint for surrounding decorations
                if (waterHeight != int.MaxValue)
                {
                    // The limit uses the water level found for the center column, not a water
                    // level at the offset position.
                    int maxYForPlacement = waterHeight + WatershedsConfigAccess.STREAMBED_MAX_HEIGHT_ABOVE_WATER;
                    // Offset columns that rise above the allowed height are skipped, using up an
                    // attempt.
                    if (terrainY > maxYForPlacement) continue; // Skip if too high above water
                }
                
                // Plants check for solid ground and water depth themselves.
                if (decorationType.IsAquaticPlant)
                {
                    // Try to place aquatic plant
                    if (TryPlaceAquaticPlant(worldX, terrainY, worldZ, decorationType))
                    {
                        // Counted only when the plant was actually written.
                        placedCount++;
                        placedDecorations.Add(new BlockPos(worldX, terrainY, worldZ));
                    }
                }
                else
                {
                    // Use rock-specific decoration ID
                    int decorationId = GetDecorationBlockId(decorationType, rockBlockId);
                    
                    // Needs solid ground and a replaceable block above, as in TryPlaceDecoration.
                    if (TryPlaceDecoration(worldX, terrainY, worldZ, decorationId))
                    {
                        placedCount++;
                        placedDecorations.Add(new BlockPos(worldX, terrainY, worldZ));
                    }
                }
            }
        }

        /// <summary>
        /// Get the appropriate decoration block ID based on rock type and decoration type
        /// </summary>
        private int GetDecorationBlockId(DecorationType decorationType, int rockBlockId)
        {
            // 0 is returned when nothing fits, which TryPlaceDecoration treats as no placement.
            int decorationId = 0;
            // Boulders have no fallback here, so a rock whose material has no boulders yields 0.
            if (decorationType.Name == "boulder")
            {
                // Use rock-specific boulder
                if (rockToBoulderIds.TryGetValue(rockBlockId, out int[]? boulderIds) && boulderIds.Length > 0)
                {
                    // Picks uniformly among the boulder variants of that rock's material.
                    decorationId = boulderIds[rand.NextInt(boulderIds.Length)];
                }
            }
            else if (decorationType.Name == "stone")
            {
                // Check if this decoration should convert to flint
                if (decorationType.FlintConversionChance > 0 && rand.NextDouble() <= decorationType.FlintConversionChance)
                {
                    // Use rock-specific flint
                    if (rockToFlintId.TryGetValue(rockBlockId, out int flintId))
                    {
                        // Reached after NextDouble() came in at or below FlintConversionChance; a
                        // chance of 0.25 turns about a quarter of stones into flint, and with a
                        // chance of 0 no random number is drawn at all.
                        decorationId = flintId;
                    }
                    // Fallback to any flint
                    if (decorationId == 0 && fallbackFlintId != 0)
                    {
                        // Used when the rock has no flint of its own material.
                        decorationId = fallbackFlintId;
                    }
                }
                else
                {
                    // Use rock-specific stone
                    if (rockToStoneId.TryGetValue(rockBlockId, out int stoneId))
                    {
                        // Normal case: the loose stone matching the rock's material.
                        decorationId = stoneId;
                    }
                    // Fallback to any stone
                    if (decorationId == 0 && fallbackStoneId != 0)
                    {
                        // Used when the rock has no stone of its own material; if no stone exists
                        // at all the result stays 0.
                        decorationId = fallbackStoneId;
                    }
                }
            }
            // Type names other than boulder and stone also reach here with 0.
            return decorationId;
        }

        /// <summary>
        /// Try to place a decoration at the specified position
        /// </summary>
        private bool TryPlaceDecoration(int x, int y, int z, int decorationBlockId)
        {
            // Rejects 0 before any block is read.
            if (decorationBlockId == 0) return false;
            // y is the ground height; the decoration goes one block above it.
            var block = blockAccessor.GetBlock(new BlockPos(x, y, z));
            // The target cell that the decoration would replace.
            var blockUp = blockAccessor.GetBlock(new BlockPos(x, y + 1, z));
            
            // Check if we can place here (not replacing another decoration and has solid ground below)
            if (block != null && blockUp != null && blockUp.Replaceable >= 6000 && block.SideSolid[BlockFacing.UP.Index])
            {
                // Writes only when the block above has a Replaceable value of at least 6000 and
                // the ground's top face is solid; otherwise nothing is changed.
                blockAccessor.SetBlock(decorationBlockId, new BlockPos(x, y + 1, z));
                return true;
            }
            
            // A false result lets the patch loop try another position.
            return false;
        }

        /// <summary>
        /// Try to place an aquatic plant at the specified position
        /// </summary>
        private bool TryPlaceAquaticPlant(int x, int y, int z, DecorationType decorationType)
        {
            // The plant stands on this block, and its top face must be solid.
            var block = blockAccessor.GetBlock(new BlockPos(x, y, z));
            if (block == null || !block.SideSolid[BlockFacing.UP.Index]) return false; // No solid ground
            
            // Check water depth
            int waterDepth = 0;
            
            // Counts consecutive water blocks above the ground, stopping at the first non-water
            // block or at MaxWaterDepth; ground at 60 with water at 61 to 63 and air at 64 gives
            // depth 3.
            for (int checkDepth = 1; checkDepth <= decorationType.MaxWaterDepth; checkDepth++)
            {
                var checkBlock = blockAccessor.GetBlock(new BlockPos(x, y + checkDepth, z));
                // Only blocks whose liquid code is water count toward the depth.
                if (checkBlock == null || checkBlock.LiquidCode != "water") break;
                waterDepth = checkDepth;
            }
            
            // The loop never counts past MaxWaterDepth, so water deeper than that still passes
            // with the capped depth; rejection here comes from a depth below MinWaterDepth.
            if (waterDepth < decorationType.MinWaterDepth || waterDepth > decorationType.MaxWaterDepth) return false;
            
            // Average 2 and variation 1 with a draw of 0.7 give 2.7, truncated to 2; the draw
            // happens for every plant type, including feather milfoil.
            int desiredHeight = (int)(decorationType.AverageHeight + rand.NextFloat() * decorationType.HeightVariation);
            // Keeps the plant within the counted water so its top stays submerged.
            desiredHeight = Math.Min(waterDepth, desiredHeight);
            // At least one block is always placed.
            desiredHeight = Math.Max(1, desiredHeight);
            
            // Handle Feather Milfoil differently - only section, no top, doesn't extend to surface
            if (decorationType.Name == "feathermilfoil")
            {
                // Needs at least three water blocks and writes a single block at y + 1, ignoring
                // the desired height.
                if (waterDepth >= 3 && decorationType.BlockIds.Length > 0)
                {
                    // The only ID in BlockIds for this type is the feather milfoil block.
                    blockAccessor.SetBlock(decorationType.BlockIds[0], new BlockPos(x, y + 1, z));
                    return true;
                }
                return false;
            }
            
            // Regular aquatic plants with section and top blocks
            int sectionId = decorationType.BlockIds.Length > 0 ? decorationType.BlockIds[0] : 0;
            
            // Get top block ID based on decoration type
            int topId = decorationType.Name switch
            {
                "hornwort" => hornwortTopIds.Length > 0 ? hornwortTopIds[0] : sectionId,
                "northernmilfoil" => northernMilfoilTopIds.Length > 0 ? northernMilfoilTopIds[0] : sectionId,
                "spikedmilfoil" => spikedMilfoilTopIds.Length > 0 ? spikedMilfoilTopIds[0] : sectionId,
                "muskgrass" => muskgrassTopIds.Length > 0 ? muskgrassTopIds[0] : sectionId,
                "watercrowfoot" => waterCrowfootTopIds.Length > 0 ? waterCrowfootTopIds[0] : sectionId,
                _ => sectionId
            };
            
            // The top ID was picked by name and falls back to the section ID when no top block was
            // found, so only a missing section ID stops placement here.
            if (sectionId == 0) return false; // No valid plant blocks
            
            // Place sections below the top block
            for (int heightPos = 1; heightPos < desiredHeight; heightPos++)
            {
                // With height 3 this writes sections at y + 1 and y + 2; with height 1 no sections
                // are written.
                blockAccessor.SetBlock(sectionId, new BlockPos(x, y + heightPos, z));
            }
            
            // Place top at the desired height
            if (topId != 0)
            {
                // The top sits at y + desiredHeight, directly above the last section.
                blockAccessor.SetBlock(topId, new BlockPos(x, y + desiredHeight, z));
            }
            else
            {
                // Used only when the top ID is 0.
                blockAccessor.SetBlock(sectionId, new BlockPos(x, y + desiredHeight, z));
            }
            
            // Blocks are written without checking the target cells, which the depth count already
            // found to be water.
            return true;
        }
        
        /// <summary>
        /// Cache aquatic plant block IDs for section and top blocks
        /// </summary>
        private void CacheAquaticPlantBlockIds()
        {
            // Hornwort blocks
            Block? hornwortSection = api.World.GetBlock(new AssetLocation("aquatic-hornwort-section"));
            // GetBlock returns null for a code not in the registry, and the matching array then
            // stays empty.
            Block? hornwortTop = api.World.GetBlock(new AssetLocation("aquatic-hornwort-top"));
            if (hornwortSection != null) hornwortSectionIds = [hornwortSection.BlockId];
            if (hornwortTop != null) hornwortTopIds = [hornwortTop.BlockId];
            
            // Northern Milfoil blocks
            Block? milfoilSection = api.World.GetBlock(new AssetLocation("aquatic-milfoilnorthern-section"));
            // Lookup by exact code for northern milfoil section and top blocks.
            Block? milfoilTop = api.World.GetBlock(new AssetLocation("aquatic-milfoilnorthern-top"));
            if (milfoilSection != null) northernMilfoilSectionIds = [milfoilSection.BlockId];
            if (milfoilTop != null) northernMilfoilTopIds = [milfoilTop.BlockId];
            
            // Spiked Milfoil blocks
            Block? spikedMilfoilSection = api.World.GetBlock(new AssetLocation("aquatic-milfoilspiked-section"));
            // Lookup by exact code for spiked milfoil section and top blocks.
            Block? spikedMilfoilTop = api.World.GetBlock(new AssetLocation("aquatic-milfoilspiked-top"));
            if (spikedMilfoilSection != null) spikedMilfoilSectionIds = [spikedMilfoilSection.BlockId];
            if (spikedMilfoilTop != null) spikedMilfoilTopIds = [spikedMilfoilTop.BlockId];
            
            // Muskgrass blocks
            Block? muskgrassSection = api.World.GetBlock(new AssetLocation("aquatic-muskgrass-section"));
            // Lookup by exact code for muskgrass section and top blocks.
            Block? muskgrassTop = api.World.GetBlock(new AssetLocation("aquatic-muskgrass-top"));
            if (muskgrassSection != null) muskgrassSectionIds = [muskgrassSection.BlockId];
            if (muskgrassTop != null) muskgrassTopIds = [muskgrassTop.BlockId];
            
            // Feather Milfoil block (only one block, no section/top variants)
            Block? featherMilfoil = api.World.GetBlock(new AssetLocation("aquaticplant-milfoilfeather"));
            // Feather milfoil is looked up under a different code prefix and has a single block
            // that is used directly.
            if (featherMilfoil != null) featherMilfoilIds = [featherMilfoil.BlockId];
            
            // Water Crowfoot blocks
            Block? waterCrowfootSection = api.World.GetBlock(new AssetLocation("aquatic-watercrowfoot-section"));
            // Lookup by exact code for water crowfoot section and top blocks.
            Block? waterCrowfootTop = api.World.GetBlock(new AssetLocation("aquatic-watercrowfoot-top"));
            if (waterCrowfootSection != null) waterCrowfootSectionIds = [waterCrowfootSection.BlockId];
            if (waterCrowfootTop != null) waterCrowfootTopIds = [waterCrowfootTop.BlockId];
            
            // Update decoration types with cached IDs
            if (hornwortSectionIds.Length > 0)
            {
                // Each plant type is registered only when its section block exists; the top block
                // is optional.
                decorationTypes["hornwort"] = new DecorationType
                {
                    Name = "hornwort",
                    BlockIds = hornwortSectionIds,
                    Weight = WatershedsConfigAccess.STREAMBED_HORNWORT_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBED_HORNWORT_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBED_HORNWORT_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBED_HORNWORT_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBED_HORNWORT_PATCH_SPREAD_RADIUS,
                    MinTemp = WatershedsConfigAccess.STREAMBED_HORNWORT_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBED_HORNWORT_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBED_HORNWORT_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBED_HORNWORT_MAX_RAIN,
                    IsAquaticPlant = true,
                    MinWaterDepth = WatershedsConfigAccess.STREAMBED_HORNWORT_MIN_WATER_DEPTH,
                    MaxWaterDepth = WatershedsConfigAccess.STREAMBED_HORNWORT_MAX_WATER_DEPTH,
                    AverageHeight = WatershedsConfigAccess.STREAMBED_HORNWORT_AVG_HEIGHT,
                    HeightVariation = WatershedsConfigAccess.STREAMBED_HORNWORT_HEIGHT_VAR
                };
            }
            
            // Same registration pattern, keyed northernmilfoil, matching the name switch in
            // TryPlaceAquaticPlant.
            if (northernMilfoilSectionIds.Length > 0)  
            {
                decorationTypes["northernmilfoil"] = new DecorationType
                {
                    Name = "northernmilfoil",
                    BlockIds = northernMilfoilSectionIds,
                    Weight = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_PATCH_SPREAD_RADIUS,
                    MinTemp = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_MAX_RAIN,
                    IsAquaticPlant = true,
                    MinWaterDepth = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_MIN_WATER_DEPTH,
                    MaxWaterDepth = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_MAX_WATER_DEPTH,
                    AverageHeight = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_AVG_HEIGHT,
                    HeightVariation = WatershedsConfigAccess.STREAMBED_NORTHERN_MILFOIL_HEIGHT_VAR
                };
            }
            
            // Registered under spikedmilfoil, matching the name switch.
            if (spikedMilfoilSectionIds.Length > 0)  
            {
                decorationTypes["spikedmilfoil"] = new DecorationType
                {
                    Name = "spikedmilfoil",
                    BlockIds = spikedMilfoilSectionIds,
                    Weight = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_PATCH_SPREAD_RADIUS,
                    MinTemp = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_MAX_RAIN,
                    IsAquaticPlant = true,
                    MinWaterDepth = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_MIN_WATER_DEPTH,
                    MaxWaterDepth = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_MAX_WATER_DEPTH,
                    AverageHeight = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_AVG_HEIGHT,
                    HeightVariation = WatershedsConfigAccess.STREAMBED_SPIKED_MILFOIL_HEIGHT_VAR
                };
            }
            
            // Registered under muskgrass, matching the name switch.
            if (muskgrassSectionIds.Length > 0)  
            {
                decorationTypes["muskgrass"] = new DecorationType
                {
                    Name = "muskgrass",
                    BlockIds = muskgrassSectionIds,
                    Weight = WatershedsConfigAccess.STREAMBED_MUSKGRASS_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBED_MUSKGRASS_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBED_MUSKGRASS_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBED_MUSKGRASS_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBED_MUSKGRASS_PATCH_SPREAD_RADIUS,
                    MinTemp = WatershedsConfigAccess.STREAMBED_MUSKGRASS_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBED_MUSKGRASS_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBED_MUSKGRASS_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBED_MUSKGRASS_MAX_RAIN,
                    IsAquaticPlant = true,
                    MinWaterDepth = WatershedsConfigAccess.STREAMBED_MUSKGRASS_MIN_WATER_DEPTH,
                    MaxWaterDepth = WatershedsConfigAccess.STREAMBED_MUSKGRASS_MAX_WATER_DEPTH,
                    AverageHeight = WatershedsConfigAccess.STREAMBED_MUSKGRASS_AVG_HEIGHT,
                    HeightVariation = WatershedsConfigAccess.STREAMBED_MUSKGRASS_HEIGHT_VAR
                };
            }
            
            // The name feathermilfoil sends this type down the single-block branch in
            // TryPlaceAquaticPlant.
            if (featherMilfoilIds.Length > 0)
            {
                decorationTypes["feathermilfoil"] = new DecorationType
                {
                    Name = "feathermilfoil",
                    BlockIds = featherMilfoilIds,
                    Weight = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_PATCH_SPREAD_RADIUS,
                    MinTemp = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_MAX_RAIN,
                    IsAquaticPlant = true,
                    MinWaterDepth = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_MIN_WATER_DEPTH,
                    MaxWaterDepth = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_MAX_WATER_DEPTH,
                    AverageHeight = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_AVG_HEIGHT,
                    HeightVariation = WatershedsConfigAccess.STREAMBED_FEATHER_MILFOIL_HEIGHT_VAR
                };
            }
            
            // Registered under watercrowfoot, matching the name switch.
            if (waterCrowfootSectionIds.Length > 0)  
            {
                decorationTypes["watercrowfoot"] = new DecorationType
                {
                    Name = "watercrowfoot",
                    BlockIds = waterCrowfootSectionIds,
                    Weight = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_WEIGHT,
                    Enabled = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_ENABLED,
                    MinPatchSize = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_MIN_PATCH_SIZE,
                    MaxPatchSize = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_MAX_PATCH_SIZE,
                    PatchSpreadRadius = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_PATCH_SPREAD_RADIUS,
                    MinTemp = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_MIN_TEMP,
                    MaxTemp = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_MAX_TEMP,
                    MinRain = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_MIN_RAIN,
                    MaxRain = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_MAX_RAIN,
                    IsAquaticPlant = true,
                    MinWaterDepth = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_MIN_WATER_DEPTH,
                    MaxWaterDepth = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_MAX_WATER_DEPTH,
                    AverageHeight = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_AVG_HEIGHT,
                    HeightVariation = WatershedsConfigAccess.STREAMBED_WATER_CROWFOOT_HEIGHT_VAR
                };
            }
        }

        /// <summary>
        /// Represents a decoration type with placement rules
        /// </summary>
        private class DecorationType
        {
            /// <summary>
            /// The name selects behaviour elsewhere: boulder and stone in GetDecorationBlockId,
            /// plant names in TryPlaceAquaticPlant.
            /// </summary>
            public string Name { get; set; } = "";
            /// <summary>
            /// For plants, element 0 is the section or single block; for boulders and stones it
            /// holds only fallback IDs used for the emptiness check.
            /// </summary>
            public int[] BlockIds { get; set; } = [];
            /// <summary>
            /// Multiplied by bed alpha before the roll, so a weight at or above 1 divided by alpha
            /// always succeeds.
            /// </summary>
            public float Weight { get; set; }
            public bool Enabled { get; set; }
            public int MinPatchSize { get; set; }
            public int MaxPatchSize { get; set; }
            /// <summary>
            /// Offsets range from minus this value to plus this value along each axis.
            /// </summary>
            public int PatchSpreadRadius { get; set; }
            public float MinTemp { get; set; }
            public float MaxTemp { get; set; }
            public float MinRain { get; set; }
            /// <summary>
            /// Compared against rainfall already divided by 255, so bounds are fractions.
            /// </summary>
            public float MaxRain { get; set; }
            public float FlintConversionChance { get; set; } // Chance to convert stones to flints
            
            // Aquatic plant properties
            public bool IsAquaticPlant { get; set; }
            /// <summary>
            /// Every registered plant type sets these four values from config; the defaults apply
            /// only to boulders and stones, which do not read them.
            /// </summary>
            public int MinWaterDepth { get; set; } = 1;
            public int MaxWaterDepth { get; set; } = 10;
            public float AverageHeight { get; set; } = 2.0f;
            public float HeightVariation { get; set; } = 1.0f;
        }

    }
}
