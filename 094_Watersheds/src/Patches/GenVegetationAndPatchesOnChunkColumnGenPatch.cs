using HarmonyLib;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;
using Vintagestory.ServerMods.NoObf;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;
using Watersheds.Config;

namespace Watersheds.Patches;

/// <summary>
/// Harmony patch for GenVegetationAndPatches.OnChunkColumnGen method
/// </summary>
[HarmonyPatch(typeof(GenVegetationAndPatches), "OnChunkColumnGen")]
public class GenVegetationAndPatchesOnChunkColumnGenPatch
{
    // Current chunk coordinates
    public static int CurrentChunkX { get; set; }
    public static int CurrentChunkZ { get; set; }

    /// <summary>
    /// Always lets the original method run; this prefix only records the chunk coordinates and
    /// raises forest density before the original reads the map.
    /// </summary>
    public static bool Prefix(GenVegetationAndPatches __instance, IChunkColumnGenerateRequest request)
    {
        if (WatershedsMod.DISABLE_WATERSHED_MODEL)
        {
            return true;
        }

        // Ensure config is loaded
        if (WatershedsConfigAccess.InstanceOrNull == null)
        {
            return true; // Let original method run
        }

        // Store current chunk coordinates
        CurrentChunkX = request.ChunkX;
        CurrentChunkZ = request.ChunkZ;

        // Modify forest generation for stream banks
        if (WatershedsConfigAccess.STREAMBANK_FOREST_BOOST_ENABLED)
        {
            // Forest values are raised in the shared region map, so the boost also carries over to
            // neighbouring chunks that read the same corner entries.
            ModifyForestMapForStreamBanks(request);
        }

        return true; // Let original method run
    }

    /// <summary>
    /// Modify the forest map to boost tree generation along stream banks
    /// </summary>
    private static void ModifyForestMapForStreamBanks(IChunkColumnGenerateRequest request)
    {
        // Access map chunk on chunk (0,0,0)
        var mapChunk = request.Chunks[0].MapChunk;
        
        if (mapChunk?.MapRegion?.ForestMap == null) 
        {
            return;
        }
        
        var forestMap = mapChunk.MapRegion.ForestMap;
        
        // Get region size info
        var api = WatershedsMod.Instance?.api as ICoreServerAPI;
        if (api == null) 
        {
            return; // Not on the server, skip
        }
        
        // Each chunk is 32 blocks wide, so this gives the region's width measured in chunks.
        int regionChunkSize = api.WorldManager.RegionSize / 32; // blocksize / 32
        // The modulo assumes chunk coordinates are not negative; a negative chunk coordinate would
        // produce a negative in-region offset.
        int chunkXInRegion = request.ChunkX % regionChunkSize;
        int chunkZInRegion = request.ChunkZ % regionChunkSize;
        
        // Access forest map sizing
        float forestBlocksPerChunk = (float)forestMap.InnerSize / regionChunkSize;
        int chunkForestFromX = (int)(chunkXInRegion * forestBlocksPerChunk);
        int chunkForestFromZ = (int)(chunkZInRegion * forestBlocksPerChunk);
        // The To indices fall one chunk step past the From indices, which relies on the forest
        // map's border padding (Size larger than InnerSize) to stay inside Data.
        int chunkForestToX = (int)(chunkXInRegion * forestBlocksPerChunk + forestBlocksPerChunk);
        int chunkForestToZ = (int)(chunkZInRegion * forestBlocksPerChunk + forestBlocksPerChunk);
        
        // Sample the four corners and calculate bank alpha for each
        float corner1Boost = CalculateForestBoostForCorner(request.ChunkX * 32, request.ChunkZ * 32); // Northwest
        // Each corner is sampled at the corresponding world block corner of the chunk, so adjacent
        // chunks sample the same shared points.
        float corner2Boost = CalculateForestBoostForCorner((request.ChunkX + 1) * 32, request.ChunkZ * 32); // Northeast  
        float corner3Boost = CalculateForestBoostForCorner(request.ChunkX * 32, (request.ChunkZ + 1) * 32); // Southwest
        float corner4Boost = CalculateForestBoostForCorner((request.ChunkX + 1) * 32, (request.ChunkZ + 1) * 32); // Southeast
        
        if (corner1Boost > 0 || corner2Boost > 0 || corner3Boost > 0 || corner4Boost > 0)
        {
            // Get current forest values at the four corners
            var corner1Index = chunkForestFromZ * forestMap.Size + chunkForestFromX;
            var corner2Index = chunkForestFromZ * forestMap.Size + chunkForestToX;
            var corner3Index = chunkForestToZ * forestMap.Size + chunkForestFromX;
            var corner4Index = chunkForestToZ * forestMap.Size + chunkForestToX;
            
            var currentForest1 = forestMap.Data[corner1Index];
            var currentForest2 = forestMap.Data[corner2Index];
            var currentForest3 = forestMap.Data[corner3Index];
            var currentForest4 = forestMap.Data[corner4Index];
            
            // Raise each corner to at least the bank boost as fraction of max forest density (0-255)
            forestMap.Data[corner1Index] = (int)Math.Clamp(Math.Max(currentForest1, corner1Boost * 255), 0, 255);
            forestMap.Data[corner2Index] = (int)Math.Clamp(Math.Max(currentForest2, corner2Boost * 255), 0, 255);
            forestMap.Data[corner3Index] = (int)Math.Clamp(Math.Max(currentForest3, corner3Boost * 255), 0, 255);
            forestMap.Data[corner4Index] = (int)Math.Clamp(Math.Max(currentForest4, corner4Boost * 255), 0, 255);
        }
    }

    /// <summary>
    /// Calculate forest boost for a specific world corner
    /// </summary>
    private static float CalculateForestBoostForCorner(int worldX, int worldZ)
    {
        // Shifting right by 5 divides by the 32-block chunk width and rounds toward negative
        // infinity, so negative coordinates map correctly.
        var smallChunkCoord = new WorldGen.Coordinates.SmallChunkMapCoordinate(worldX >> 5, worldZ >> 5);
        var worldMapCoord = new WorldGen.Coordinates.WorldMapCoordinate(worldX, worldZ);
        
        var manager = WatershedsMod.Instance?.watershedGeneration;
        var smallChunk = manager?.chunkStorage?.GetSmall(smallChunkCoord);
        // Overlapping streams do not add together; the strongest single bank value wins.
        float maxBankBoost = 0f;
        
        if (smallChunk?.StreamsInfluencingThisChunk?.Value?.Count > 0)
        {
            foreach (var sourceCoord in smallChunk.StreamsInfluencingThisChunk.Value)
            {
                var streamMap = manager.chunkStorage.TryGetCachedStreamMap(sourceCoord);
                if (streamMap != null)
                {
                    var pixelCoord = streamMap.coordinateTransformer.WorldToPixelCoordinate(worldMapCoord);
                    if (pixelCoord.HasValue)
                    {
                        var sample = streamMap.SampleAtPoint(pixelCoord.Value);
                        // Bank values from small and large streams are scaled by the same
                        // multiplier and combined by taking the maximum.
                        float bankBoost = sample.bankAlpha * WatershedsConfigAccess.STREAMBANK_FOREST_BOOST_MULTIPLIER;
                        maxBankBoost = Math.Max(maxBankBoost, bankBoost);
                    }
                }
            }
        }
        
        // Add large stream influence
        var largeChunkCoord = smallChunkCoord.ToLargeChunkCoordinate();
        var largeChunk = manager?.chunkStorage?.GetLarge(largeChunkCoord);
        
        if (largeChunk?.LargeStreamsInfluencingThisChunk?.Value?.Count > 0)
        {
            foreach (var sourceCoord in largeChunk.LargeStreamsInfluencingThisChunk.Value)
            {
                var largeStreamMap = manager.chunkStorage.TryGetCachedLargeStreamMap(sourceCoord);
                if (largeStreamMap != null)
                {
                    var pixelCoord = largeStreamMap.coordinateTransformer.WorldToPixelCoordinate(worldMapCoord);
                    if (pixelCoord.HasValue)
                    {
                        var sample = largeStreamMap.SampleAtPoint(pixelCoord.Value);
                        float bankBoost = sample.bankAlpha * WatershedsConfigAccess.STREAMBANK_FOREST_BOOST_MULTIPLIER;
                        maxBankBoost = Math.Max(maxBankBoost, bankBoost);
                    }
                }
            }
        }
        
        return maxBankBoost;
    }

    /// <summary>
    /// Check if vegetation should be avoided at the given world position
    /// </summary>
    public static bool ShouldAvoidVegetation(int worldX, int worldZ)
    {
        var smallChunkCoord = new WorldGen.Coordinates.SmallChunkMapCoordinate(worldX >> 5, worldZ >> 5);
        
        var manager = WatershedsMod.Instance?.watershedGeneration;
        var smallChunk = manager?.chunkStorage?.GetSmall(smallChunkCoord);
        
        if (smallChunk?.StreamsInfluencingThisChunk?.Value?.Count > 0)
        {
            var worldMapCoord = new WorldGen.Coordinates.WorldMapCoordinate(worldX, worldZ);
            
            foreach (var sourceCoord in smallChunk.StreamsInfluencingThisChunk.Value)
            {
                var streamMap = manager.chunkStorage.TryGetCachedStreamMap(sourceCoord);
                if (streamMap != null)
                {
                    var pixelCoord = streamMap.coordinateTransformer.WorldToPixelCoordinate(worldMapCoord);
                    if (pixelCoord.HasValue)
                    {
                        var sample = streamMap.SampleAtPoint(pixelCoord.Value);
                        // Any nonzero bed coverage blocks vegetation, so plants are excluded even
                        // at the faint edge of a bed.
                        if (sample.bedAlpha > 0f)
                        {
                            return true; // Avoid vegetation near streams
                        }
                    }
                }
            }
        }
        
        // Check large stream map too
        var largeChunkCoord = smallChunkCoord.ToLargeChunkCoordinate();
        var largeChunk = manager?.chunkStorage?.GetLarge(largeChunkCoord);
        
        if (largeChunk?.LargeStreamsInfluencingThisChunk?.Value?.Count > 0)
        {
            var worldMapCoord = new WorldGen.Coordinates.WorldMapCoordinate(worldX, worldZ);
            
            foreach (var sourceCoord in largeChunk.LargeStreamsInfluencingThisChunk.Value)
            {
                var largeStreamMap = manager.chunkStorage.TryGetCachedLargeStreamMap(sourceCoord);
                if (largeStreamMap != null)
                {
                    var pixelCoord = largeStreamMap.coordinateTransformer.WorldToPixelCoordinate(worldMapCoord);
                    if (pixelCoord.HasValue)
                    {
                        var sample = largeStreamMap.SampleAtPoint(pixelCoord.Value);
                        if (sample.bedAlpha > 0f)
                        {
                            return true; // Avoid vegetation near large streams
                        }
                    }
                }
            }
        }
        
        return false;
    }
}

/// <summary>
/// Skipping GrowTree stops the whole tree from growing whenever its base column lies on a stream
/// bed.
/// </summary>
[HarmonyPatch(typeof(TreeGen), "GrowTree")]
public class TreeGenGrowTreePatch
{
    public static bool Prefix(TreeGen __instance, IBlockAccessor ba, BlockPos pos, TreeGenParams treeGenParams, IRandom random)
    {
        // Check if tree should be avoided at this position
        if (GenVegetationAndPatchesOnChunkColumnGenPatch.ShouldAvoidVegetation(pos.X, pos.Z))
        {
            return false; // Skip original method
        }
        return true; // Let original method run
    }
}

/// <summary>
/// Harmony patch for Block.TryPlaceBlockForWorldGen method
/// </summary>
[HarmonyPatch(typeof(Block), "TryPlaceBlockForWorldGen")]
public class BlockTryPlaceBlockForWorldGenPatch
{
    /// <summary>
    /// Only blocks with plant material are filtered, so other patch blocks such as stones can still
    /// be placed on stream beds.
    /// </summary>
    public static bool Prefix(Block __instance, IBlockAccessor blockAccessor, BlockPos pos, BlockFacing onBlockFace, IRandom worldgenRandom, BlockPatchAttributes attributes)
    {
        // Check if this is a plant block
        if (__instance.BlockMaterial == EnumBlockMaterial.Plant && GenVegetationAndPatchesOnChunkColumnGenPatch.ShouldAvoidVegetation(pos.X, pos.Z))
        {
            return false; // Skip original method
        }
        return true; // Let original method run
    }
}

/// <summary>
/// Harmony patch for Block.TryPlaceBlockForWorldGenUnderwater method
/// </summary>
[HarmonyPatch(typeof(Block), "TryPlaceBlockForWorldGenUnderwater")]
public class BlockTryPlaceBlockForWorldGenUnderwaterPatch
{
    public static bool Prefix(Block __instance, IBlockAccessor blockAccessor, BlockPos pos, BlockFacing onBlockFace, IRandom worldgenRandom, int minWaterDepth, int maxWaterDepth, BlockPatchAttributes attributes)
    {
        // Check if this is a plant block
        if (__instance.BlockMaterial == EnumBlockMaterial.Plant && GenVegetationAndPatchesOnChunkColumnGenPatch.ShouldAvoidVegetation(pos.X, pos.Z))
        {
            return false; // Skip original method
        }
        return true; // Let original method run
    }
}

/// <summary>
/// Harmony patch for BlockPatch.Generate method
/// </summary>
[HarmonyPatch(typeof(BlockPatch), "Generate")]
public class BlockPatchGeneratePatch
{
    /// <summary>
    /// The whole patch is skipped based on its origin column alone, even though it may spread
    /// outside the bed.
    /// </summary>
    public static bool Prefix(BlockPatch __instance, IBlockAccessor blockAccessor, IRandom rnd, int posX, int posY, int posZ, int firstBlockId)
    {
        // Check if plants should be avoided at this position
        if (GenVegetationAndPatchesOnChunkColumnGenPatch.ShouldAvoidVegetation(posX, posZ))
        {
            return false; // Skip original method
        }
        return true; // Let original method run
    }
}

[HarmonyPatch(typeof(BlockBamboo), "GrowTree")]
public class BlockBambooGrowTreePatch
{
    public static bool Prefix(BlockBamboo __instance, IBlockAccessor blockAccessor, BlockPos pos, TreeGenParams treegenParams, IRandom random)
    {
        // Check if bamboo should be avoided at this position
        if (GenVegetationAndPatchesOnChunkColumnGenPatch.ShouldAvoidVegetation(pos.X, pos.Z))
        {
            return false; // Skip original method
        }
        return true; // Let original method run
    }
}

[HarmonyPatch(typeof(BlockFernTree), "GrowTree")]
public class BlockFernTreeGrowTreePatch
{
    public static bool Prefix(BlockFernTree __instance, IBlockAccessor blockAccessor, BlockPos pos, TreeGenParams treeGenParams, IRandom rand)
    {
        // Check if tree should be avoided at this position
        if (GenVegetationAndPatchesOnChunkColumnGenPatch.ShouldAvoidVegetation(pos.X, pos.Z))
        {
            return false; // Skip original method
        }
        return true; // Let original method run
    }
}
