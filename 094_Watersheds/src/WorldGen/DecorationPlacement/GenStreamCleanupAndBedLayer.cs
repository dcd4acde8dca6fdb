/*
 * Replaces the bed blocks under stream banks during the vegetation pass. It picks sand near coasts
 * and a lakebed block chosen from climate and rock elsewhere, and it sometimes seeds blue raw clay
 * patches beneath. InitWorldGen loads the lakebed layer config, the map height and two seeded
 * generators, and the block-accessor callback supplies the accessor, so both must run before
 * OnChunkColumnGen. For each column the cross-chunk spreader first finishes pending spreads, then
 * the small watershed chunk's stream bank tracker is drained, with each bed block rewritten
 * straight into unpacked server chunk data. Finally the collected bank positions go back to the
 * spreader for surface water.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.API.Datastructures;
using Vintagestory.Server;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.Water;
namespace Watersheds.WorldGen.DecorationPlacement
{
    public class GenStreamCleanupAndBedLayer : ModStdWorldGen
    {
        private ICoreServerAPI api = null!;
        /// <summary>
        /// Drives lakebed block selection in GetSuitable; kept apart from depositRand so clay rolls
        /// do not shift the lakebed sequence.
        /// </summary>
        private LCGRandom rand = null!;
        private int mapheight;
        private IWorldGenBlockAccessor blockAccessor = null!;
        private LakeBedLayerProperties? lakebedLayerConfig;
        /// <summary>
        /// Used only by GenerateStreambedClayDeposit, for the spawn, radius, thickness and
        /// per-block falloff rolls.
        /// </summary>
        private LCGRandom depositRand = null!;

        public override double ExecuteOrder()
        {
            // Sits after GenStreamWater (0.55) and before GenStreamFish (0.67) in mod-system
            // order.
            return 0.61;
        }

        public override bool ShouldLoad(EnumAppSide side)
        {
            return side == EnumAppSide.Server;
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            this.api = api;
            // With the watershed model disabled no handler is registered, so this pass never runs;
            // api is still stored.
            if (WatershedsMod.DISABLE_WATERSHED_MODEL)
                return;

            if (TerraGenConfig.DoDecorationPass)
            {
                api.Event.InitWorldGenerator(this.InitWorldGen, "standard");
                api.Event.ChunkColumnGeneration(this.OnChunkColumnGen, EnumWorldGenPass.Vegetation, "standard");
                api.Event.GetWorldgenBlockAccessor(this.OnWorldGenBlockAccessor);
            }
        }

        private void OnWorldGenBlockAccessor(IChunkProviderThread chunkProvider)
        {
            // Worldgen accessor used for chunk lookups and handed to the spreader calls;
            // BeginColumn is called on it once per column.
            blockAccessor = chunkProvider.GetBlockAccessor(true);
        }

        public void InitWorldGen()
        {
            base.LoadGlobalConfig(api);
            BlockLayerConfig blockLayerConfig = BlockLayerConfig.GetInstance(api);
            lakebedLayerConfig = blockLayerConfig.LakeBedLayer;

            mapheight = api.WorldManager.MapSizeY;

            // Both generators derive from the world seed with different offsets, so the same world
            // seed yields the same beds and deposits.
            rand = new LCGRandom(api.WorldManager.Seed - 12);
            depositRand = new LCGRandom(api.WorldManager.Seed + 99);
        }

        private void OnChunkColumnGen(IChunkColumnGenerateRequest request)
        {
            // Check if the mod and its config are available
            if (WatershedsMod.Instance is null || WatershedsConfigAccess.InstanceOrNull is null)
            {
                return;
            }

            int requestChunkX = request.ChunkX;
            int requestChunkZ = request.ChunkZ;
            SmallChunkMapCoordinate chunkCoordinate = new(
                requestChunkX, requestChunkZ);
            MapCoordinate regionCoord = new(
                chunkCoordinate.X / MagicNum.ChunkRegionSizeInChunks,
                chunkCoordinate.Z / MagicNum.ChunkRegionSizeInChunks);

            // Watershed data must have reached SmallFinalPreparation; a null result skips the
            // whole column, including surface spreading.
            SmallWatershedChunk? worldGenChunkData = WatershedsMod.Instance.watershedGeneration.EnsureSmallChunkAtStage(chunkCoordinate.X, chunkCoordinate.Z, GenerationStage.SmallFinalPreparation);
            if(worldGenChunkData == null) return;

            // Pending spreads from the spreader are applied before any bed block is rewritten.
            blockAccessor.BeginColumn();

            // Top rock ids for the column, indexed z * 32 + x, feed the lakebed choice.
            int[] topRockMap = request.Chunks[0].MapChunk.TopRockIdMap;
            
            // Process any pending cross-chunk spreads before cleanup
            WatershedsMod.Instance.watershedGeneration.CrossChunkWaterSpreading?.ProcessPendingSpreads(requestChunkX, requestChunkZ, blockAccessor);
            
            // Track all positions where water was spread for surface spreading
            var waterPositions = new List<BlockPos>();

            int ClimateWholeChunkScale = TerraGenConfig.climateMapScale;
            // Climate map for the chunk's region, padded by 2 and fetched through the region
            // cache; its corners are sampled per bank block below.
            IntDataMap2D climateMap = Mapping.ThreadSafeRegionCache.GetRegionMap(regionCoord, api.WorldManager.RegionSize, 2, ClimateWholeChunkScale, WatershedsMod.Instance.ClimateZoneGenerator, "climate");
            IntDataMap2D? oceanDepthCorner = null;
            float coastBilinearRatio = 0f;
            int coastCornerTopLeftY = 0;
            int coastCornerTopRightY = 0;
            int coastCornerBottomLeftY = 0;
            int coastCornerBottomRightY = 0;
            // When the coastal effect is off, oceanDepthCorner stays null and the corners stay
            // zero, which sends every block to the lakebed config and never blocks clay.
            if (WatershedsConfigAccess.ENABLE_COASTAL_MAP_EFFECT && WatershedsMod.Instance?.CoastalGenerator != null)
            {
                int coastalBlurRadius = WatershedsConfigAccess.COASTAL_MAP_BLUR_RADIUS;
                oceanDepthCorner = Mapping.ThreadSafeRegionCache.GetRegionMap(regionCoord, api.WorldManager.RegionSize, coastalBlurRadius, TerraGenConfig.oceanMapScale, WatershedsMod.Instance.CoastalGenerator, "coastal");

                int regionChunkSize = api.WorldManager.RegionSize / 32;
                // Map cells per chunk: RegionSize 512 gives 16 chunks per region, and an InnerSize
                // of 32 then gives a ratio of 2.
                coastBilinearRatio = (float)oceanDepthCorner.InnerSize / regionChunkSize;
                // Chunk's offset within its region; with 16 chunks per region, chunk X 35 sits at
                // offset 3.
                int chunkInRegionCoordX = requestChunkX % regionChunkSize;
                int chunkInRegionCoordZ = requestChunkZ % regionChunkSize;
                // The four corners bracket this chunk: offset 3 with ratio 2 samples cells 6 and 8
                // on each axis, later blended by the block's local position.
                coastCornerTopLeftY = oceanDepthCorner.GetUnpaddedInt((int)(chunkInRegionCoordX * coastBilinearRatio), (int)(chunkInRegionCoordZ * coastBilinearRatio));
                coastCornerTopRightY = oceanDepthCorner.GetUnpaddedInt((int)(chunkInRegionCoordX * coastBilinearRatio + coastBilinearRatio), (int)(chunkInRegionCoordZ * coastBilinearRatio));
                coastCornerBottomLeftY = oceanDepthCorner.GetUnpaddedInt((int)(chunkInRegionCoordX * coastBilinearRatio), (int)(chunkInRegionCoordZ * coastBilinearRatio + coastBilinearRatio));
                coastCornerBottomRightY = oceanDepthCorner.GetUnpaddedInt((int)(chunkInRegionCoordX * coastBilinearRatio + coastBilinearRatio), (int)(chunkInRegionCoordZ * coastBilinearRatio + coastBilinearRatio));
            }

            Block sandNormalBlock = api.World.GetBlock(new AssetLocation("sand-normal"));
            // Zero when the asset is missing, which turns off the coastal sand branch below.
            int sandNormalBlockId = sandNormalBlock?.BlockId ?? 0;

            // Track any stream banks that need cleanup
            while (worldGenChunkData.streamBankBlockTracker.TryGetNextStreamBankBlock(out StreamBankBlockInfo wetnessWHeight))
            {
                // Each tracker entry is consumed once; the loop ends when the tracker reports no
                // further block.
                int blockY = wetnessWHeight.LocalPositionInChunk.Y;

                // Bank blocks on the bottom or top layer of the map are skipped before they are
                // recorded for spreading.
                if (blockY <= 0) continue;
                if (blockY >= mapheight - 1) continue;

                int localChunkX = wetnessWHeight.LocalPositionInChunk.X;
                int localChunkZ = wetnessWHeight.LocalPositionInChunk.Z;

                // The world position is recorded before the later checks, so spreading still sees
                // a bank whose bed is left unchanged.
                waterPositions.Add(new BlockPos(requestChunkX * GlobalConstants.chunksize + localChunkX, blockY, requestChunkZ * GlobalConstants.chunksize + localChunkZ));

                // Update climate map bilinear corners
                int chunkYOfBlock = blockY / GlobalConstants.chunksize;
                // Vertical chunk holding the block and its layer within it; Y 110 gives chunk 3 at
                // depth 14.
                int chunkYDepth = GameMath.Mod(blockY, GlobalConstants.chunksize);

                // Same corner sampling as the coastal map, recomputed for every block although it
                // depends only on the chunk.
                int regionSideLength = api.WorldManager.RegionSize / GlobalConstants.chunksize;
                float climateBilinearRatio = (float)climateMap.InnerSize / regionSideLength;
                int chunkRegionOffsetX = requestChunkX % regionSideLength;
                int chunkRegionOffsetZ = requestChunkZ % regionSideLength;

                int climateCornerTopLeftY = climateMap.GetUnpaddedInt((int)(chunkRegionOffsetX * climateBilinearRatio), (int)(chunkRegionOffsetZ * climateBilinearRatio));
                int climateCornerTopRightY = climateMap.GetUnpaddedInt((int)(chunkRegionOffsetX * climateBilinearRatio + climateBilinearRatio), (int)(chunkRegionOffsetZ * climateBilinearRatio));
                int climateCornerBottomLeftY = climateMap.GetUnpaddedInt((int)(chunkRegionOffsetX * climateBilinearRatio), (int)(chunkRegionOffsetZ * climateBilinearRatio + climateBilinearRatio));
                int climateCornerBottomRightY = climateMap.GetUnpaddedInt((int)(chunkRegionOffsetX * climateBilinearRatio + climateBilinearRatio), (int)(chunkRegionOffsetZ * climateBilinearRatio + climateBilinearRatio));
                // The chunk is looked up through the worldgen accessor first, then through
                // WorldManager; if both fail the block is skipped.
                IServerChunk? serverChunk = blockAccessor.GetChunk(requestChunkX, chunkYOfBlock, requestChunkZ) as IServerChunk;
                if (serverChunk == null)
                {
                    serverChunk = api.WorldManager.GetChunk(requestChunkX, chunkYOfBlock, requestChunkZ);
                    if (serverChunk == null) continue;
                }
                // Data must be unpacked before the raw index reads and writes below.
                serverChunk.Unpack();
                int idx3D;
                // The index is (y * 32 + z) * 32 + x, and depth 0 reduces to z * 32 + x; depth 5,
                // z 2, x 7 gives 5191.
                if (chunkYDepth == 0)
                    idx3D = localChunkZ * 32 + localChunkX;
                else
                    idx3D = (chunkYDepth * 32 + localChunkZ) * 32 + localChunkX;
                // 32768 is 32 cubed, the block count of one chunk.
                if (idx3D < 0 || idx3D >= 32768)
                {
                    continue;
                }
                // The climate colour is blended between the four corners by the block's fractional
                // position inside the chunk.
                int color = GameMath.BiLerpRgbColor((float)localChunkX / GlobalConstants.chunksize, (float)localChunkZ / GlobalConstants.chunksize, climateCornerTopLeftY, climateCornerTopRightY, climateCornerBottomLeftY, climateCornerBottomRightY);
                // The red channel holds temperature, adjusted by height above sea level; the green
                // channel holds rainfall, scaled to 0-1 on the next line.
                float temperature = Climate.GetScaledAdjustedTemperatureFloat(color >> 16 & 0xFF, blockY - WatershedsMod.SeaLevel);
                float rain = (float)Climate.GetRainFall(color >> 8 & 0xFF, blockY) / 255f;
                Block block = api.World.Blocks[serverChunk!.Data.GetBlockIdUnsafe(idx3D)];

                bool wetted = wetnessWHeight.StreamMouthFade > 0.1;
                bool wettedAndIsSand = wetted && block.BlockMaterial == EnumBlockMaterial.Sand;

                // Sand at a bank whose StreamMouthFade is above 0.1 is left in place and also gets
                // no clay.
                if (wettedAndIsSand) continue;

                // Determine lakebed block, storing it as a variable for later use
                int blockId;
                // Coastal sand is only possible with a coastal map and a resolved sand-normal id.
                if (oceanDepthCorner != null && sandNormalBlockId != 0)
                {
                    float coastalValue = GameMath.BiLerp(
                        coastCornerTopLeftY, coastCornerTopRightY,
                        coastCornerBottomLeftY, coastCornerBottomRightY,
                        (float)localChunkX / GlobalConstants.chunksize,
                        (float)localChunkZ / GlobalConstants.chunksize);
                    // Normalised to 0-1: a blended value of 204 gives 0.8, which becomes sand
                    // whenever the threshold is 0.8 or lower.
                    float coastalNormalized = coastalValue / 255f;

                    if (coastalNormalized >= WatershedsConfigAccess.COASTAL_MAP_SAND_THRESHOLD)
                    {
                        blockId = sandNormalBlockId;
                    }
                    else
                    {
                        int rockIdAtBlock = topRockMap[localChunkZ * 32 + localChunkX];
                        // The lakebed config picks from temperature, rain, relative height (Y over
                        // map height) and the top rock id.
                        blockId = lakebedLayerConfig!.GetSuitable(temperature, rain, (float)blockY / mapheight, rand, rockIdAtBlock);
                    }
                }
                else
                {
                    int rockIdAtBlock = topRockMap[localChunkZ * 32 + localChunkX];
                    blockId = lakebedLayerConfig!.GetSuitable(temperature, rain, (float)blockY / mapheight, rand, rockIdAtBlock);
                }

                // An id of 0 means no suitable block was found, and the bed keeps its old block.
                if (blockId != 0)
                {
                    serverChunk.Data[idx3D] = blockId;
                    serverChunk.MarkModified();
                }

                // Only do streambed clay deposits if NOT in delta zone (sand threshold not met)
                if (oceanDepthCorner != null)
                {
                    // The coastal blend is repeated so that blocks at or above the sand threshold
                    // get no clay, even when sand-normal could not be resolved.
                    float coastalValueCheck = GameMath.BiLerp(
                        coastCornerTopLeftY, coastCornerTopRightY,
                        coastCornerBottomLeftY, coastCornerBottomRightY,
                        (float)localChunkX / GlobalConstants.chunksize,
                        (float)localChunkZ / GlobalConstants.chunksize);
                    float coastalNormalizedCheck = coastalValueCheck / 255f;
                    if (coastalNormalizedCheck >= WatershedsConfigAccess.COASTAL_MAP_SAND_THRESHOLD)
                    {
                        continue;
                    }
                }
                // The deposit can reach down into the chunk below the bank block.
                GenerateStreambedClayDeposit(requestChunkX, requestChunkZ, localChunkX, localChunkZ, blockY, serverChunk, chunkYOfBlock);
            }
            
            // Spread surface water to adjacent positions
            if (waterPositions.Count > 0)
            {
                // All recorded bank positions go to the spreader once the tracker has been fully
                // drained.
                WatershedsMod.Instance.watershedGeneration.CrossChunkWaterSpreading?.SpreadSurfaceWaterInChunk(
                    requestChunkX, requestChunkZ, waterPositions, blockAccessor);
            }
        }
        
        /// <summary>
        /// Places a roughly circular patch of blue raw clay centred on the local column (lx, lz)
        /// and reaching down from YPos. It replaces only soil or gravel and is clipped to the
        /// current chunk's horizontal bounds.
        /// </summary>
        private void GenerateStreambedClayDeposit(int chunkX, int chunkZ, int lx, int lz, int YPos, IServerChunk chunk, int chunkY)
        {
            if (!WatershedsConfigAccess.STREAMBED_CLAY_ENABLED)
                return;

            float spawnWeight = WatershedsConfigAccess.STREAMBED_CLAY_SPAWN_WEIGHT;
            // The spawn weight acts as a probability: 0.25 lets about one bank block in four start
            // a deposit.
            if (depositRand.NextFloat() >= spawnWeight)
                return;

            // Random radius between min and max
            int radiusRange = WatershedsConfigAccess.STREAMBED_CLAY_MAX_RADIUS - WatershedsConfigAccess.STREAMBED_CLAY_MIN_RADIUS + 1;
            // The radius is uniform over min..max inclusive; min 2 and max 4 give a range of 3 and
            // a radius of 2, 3 or 4.
            int radiusHorizontal = WatershedsConfigAccess.STREAMBED_CLAY_MIN_RADIUS + depositRand.NextInt(radiusRange);

            // Random thickness below the placement position
            int thicknessRange = WatershedsConfigAccess.STREAMBED_CLAY_MAX_THICKNESS - WatershedsConfigAccess.STREAMBED_CLAY_MIN_THICKNESS + 1;
            // Thickness counts blocks from YPos downward, including YPos itself.
            int thickness = WatershedsConfigAccess.STREAMBED_CLAY_MIN_THICKNESS + depositRand.NextInt(thicknessRange);

            // Get the block for the clay deposit (raw clay by default)
            Block clayBlock = api.World.GetBlock(new AssetLocation("rawclay-blue-none"));
            // No deposit is placed when the clay block asset is not registered.
            if (clayBlock == null) return;
            int clayBlockId = clayBlock.BlockId;

            // Generate a circular deposit with varying thickness
            for (int dx = -radiusHorizontal; dx <= radiusHorizontal; dx++)
            {
                for (int dz = -radiusHorizontal; dz <= radiusHorizontal; dz++)
                {
                    for (int y = 0; y < thickness; y++)
                    {
                        // Calculate actual world coordinates
                        int worldX = lx + dx;
                        // lx and lz are chunk-local, so worldX and worldZ are local too, which is
                        // why the check below compares them against the chunk size.
                        int worldZ = lz + dz;
                        int worldY = YPos - y;

                        // Check if coordinates are within current chunk
                        if (worldX < 0 || worldX >= GlobalConstants.chunksize || worldZ < 0 || worldZ >= GlobalConstants.chunksize) continue;

                        // Check if this is within the circular boundary
                        double distanceSquared = (dx * dx) + (dz * dz);
                        // Positions outside radius r are dropped (r 3 excludes dx 2, dz 3, since
                        // 13 > 9); inside, the chance to place is 1 - d²/r², so dx 1, dz 2 with r
                        // 3 gives about 0.44.
                        if (distanceSquared > radiusHorizontal * radiusHorizontal) continue;

                        // Deposits thin out towards the edge of the circle
                        float distanceFactor = 1.0f - (float)(distanceSquared / (radiusHorizontal * radiusHorizontal));

                        // Don't place clay if random check fails for this position
                        if (depositRand.NextFloat() > distanceFactor) continue;

                        // Calculate which chunk Y level this block belongs to
                        int blockChunkY = worldY / GlobalConstants.chunksize;
                        // GameMath.Mod keeps the in-chunk layer non-negative.
                        int localChunkY = GameMath.Mod(worldY, GlobalConstants.chunksize);

                        // Get the appropriate chunk
                        IServerChunk? targetChunk = (blockChunkY == chunkY) ? chunk : api.WorldManager.GetChunk(chunkX, blockChunkY, chunkZ);
                        // The source chunk is reused when the layer matches; any other vertical
                        // chunk comes from WorldManager, and Y at or below 0 is never written.
                        if (targetChunk == null || worldY <= 0) continue;
                        targetChunk.Unpack();

                        // Calculate block index
                        int idx3D = (localChunkY * GlobalConstants.chunksize * GlobalConstants.chunksize) + (worldZ * GlobalConstants.chunksize) + worldX;
                        // The index formula matches the one used in OnChunkColumnGen.
                        if (idx3D < 0 || idx3D >= GlobalConstants.chunksize * GlobalConstants.chunksize * GlobalConstants.chunksize) continue;

                        Block existingBlock = api.World.GetBlock(targetChunk.Data.GetBlockIdUnsafe(idx3D));
                        // Stone, sand, liquids and every other material keep their block.
                        EnumBlockMaterial material = existingBlock.BlockMaterial;
                        
                        // Only replace soil or gravel
                        if (material is EnumBlockMaterial.Soil or EnumBlockMaterial.Gravel)
                        {
                            targetChunk.Data[idx3D] = clayBlockId;
                            targetChunk.MarkModified();
                        }
                    }
                }
            }
        }
    }
}
