/*
 * Works out how many entries each cache may hold, from a memory budget and the stream-length
 * settings. Calculate takes 10% of the memory the GC reports as available. It gives 40% of that
 * budget to stream maps, 40% to chunk data and 15% to region maps. Each share becomes an entry
 * count through fixed per-entry size estimates, and each count is clamped to a fixed range.
 * EstimateWarmStreamMapBytes supplies the per-map stream map size. The results return in
 * CalculatedCacheSizes and are logged when a logger is given.
 */
using System;
using System.Runtime;
using Vintagestory.API.Common;

namespace Watersheds.Config
{
    public static class CacheSizeCalculator
    {
        /// <summary>
        /// The 256 MiB floor keeps the region map upper bound at 619 or more, since 15% of
        /// 268,435,456 is 40,265,318 and dividing by 65,000 gives 619. That stays above the 500
        /// lower bound, so the Math.Clamp on region maps never gets a minimum larger than its
        /// maximum.
        /// </summary>
        private const long MinMemoryBudgetBytes = 256L * 1024 * 1024;
        private const long MaxMemoryBudgetBytes = 4L * 1024 * 1024 * 1024;
        private const double MemoryBudgetPercent = 0.10;

        public const int MinStreamMapCache = 12;
        private const int MaxStreamMapCache = 500;
        
        private const int MinChunkCache = 5000;
        private const int MaxChunkCache = 200000;
        private const int EstimatedChunkSizeBytes = 5000;

        private const int EstimatedRegionMapSizeBytes = 65000;
        private const int MapTypesPerRegion = 5;

        private const int SmallChunkBlockSize = 32;
        private const int LargeChunkBlockSize = 64;

        /// <summary>
        /// These feed the warm-map model. A map is treated as eight elevation layers compressed
        /// 20:1, each with four 256×256 two-byte sub-chunks decompressed at once.
        /// </summary>
        private const int CompressedLayersPerStreamMap = 8;
        private const double LayerCompressionRatio = 20.0;
        private const int DecompressedSubChunksPerLayerWorkingSet = 4;
        private const int SubChunkSizePixels = 256;
        private const int BytesPerPixelUShort = 2;

        private const int SampleCacheEntriesPerMap = 4096;
        private const int BankPointsCacheEntriesPerMap = 1024;
        private const int EstimatedSampleEntryBytes = 128;
        private const int EstimatedBankPointEntryBytes = 80;

        public static CalculatedCacheSizes Calculate(
            int maxStreamLength,
            int streamMapSizeMultiplier,
            int smallBlockColumnsPerPixel,
            int largeBlockColumnsPerPixel,
            ILogger? logger = null)
        {
            long availableMemory = GetAvailableMemory();
            // With 16 GiB available, 17,179,869,184 × 0.10 truncates to 1,717,986,918 bytes. That
            // is already inside the 256 MiB–4 GiB clamp.
            long memoryBudget = (long)(availableMemory * MemoryBudgetPercent);
            memoryBudget = Math.Clamp(memoryBudget, MinMemoryBudgetBytes, MaxMemoryBudgetBytes);

            // The Max keeps the dimension at least 1 when a setting is zero or negative. The pixel
            // span is twice that plus one: length 100 × multiplier 2 = 200, which gives 401.
            int streamMapDimension = Math.Max(1, maxStreamLength * streamMapSizeMultiplier);
            int streamMapDimensionPixels = streamMapDimension * 2 + 1;

            int smallColPerPx = Math.Max(1, smallBlockColumnsPerPixel);
            int largeColPerPx = Math.Max(1, largeBlockColumnsPerPixel);

            // The span is scaled by the chunk block size and divided by columns per pixel, in long
            // arithmetic. With 401 and 8 columns per pixel, the small map is 401 × 32 / 8 = 1,604
            // pixels across.
            long smallMapPixels = (long)streamMapDimensionPixels * SmallChunkBlockSize / smallColPerPx;
            long largeMapPixels = (long)streamMapDimensionPixels * LargeChunkBlockSize / largeColPerPx;

            long smallStreamMapBytes = EstimateWarmStreamMapBytes(smallMapPixels);
            long largeStreamMapBytes = EstimateWarmStreamMapBytes(largeMapPixels);

            // The stream map share is split in proportion to each map's warm size, and each part
            // is then divided by that same size. So both limits come out near streamMapBudget /
            // totalWarm, differing only by rounding, before the 12–500 clamp. totalWarm is never
            // zero because each estimate is at least 500,000.
            long streamMapBudget = (long)(memoryBudget * 0.40);
            long totalWarmSmall = smallStreamMapBytes;
            long totalWarmLarge = largeStreamMapBytes;
            long totalWarm = totalWarmSmall + totalWarmLarge;

            long smallCacheBytes = streamMapBudget * totalWarmSmall / totalWarm;
            long largeCacheBytes = streamMapBudget - smallCacheBytes;

            int smallStreamMapCacheLimit = (int)Math.Clamp(smallCacheBytes / smallStreamMapBytes, MinStreamMapCache, MaxStreamMapCache);
            int largeStreamMapCacheLimit = (int)Math.Clamp(largeCacheBytes / largeStreamMapBytes, MinStreamMapCache, MaxStreamMapCache);

            // In the 16 GiB example, 40% is 687,194,767 bytes, which at 5,000 bytes per chunk
            // allows 137,438 chunks.
            long chunkBudget = (long)(memoryBudget * 0.40);
            int estimatedChunksFromBudget = (int)(chunkBudget / EstimatedChunkSizeBytes);
            
            // Entries per unit of π·length² fall by one for every 20 of maxStreamLength, but never
            // below 2. Length 100 gives 5, and π × 100 × 100 × 5 truncates to 157,079.
            int chunkMemoryPerUnloaded = Math.Max(2, 10 - maxStreamLength / 20);
            int chunkMemoryCacheLimit = (int)(Math.PI * maxStreamLength * maxStreamLength * chunkMemoryPerUnloaded);
            chunkMemoryCacheLimit = Math.Max(estimatedChunksFromBudget, chunkMemoryCacheLimit);
            chunkMemoryCacheLimit = Math.Clamp(chunkMemoryCacheLimit, MinChunkCache, MaxChunkCache);

            // maxSafeChunks repeats the budget count, and the Min caps the limit at it, or at
            // 5,000 if the budget allows fewer. So the 16 GiB, length-100 case ends at 137,438,
            // not 157,079.
            int maxSafeChunks = (int)(chunkBudget / EstimatedChunkSizeBytes);
            chunkMemoryCacheLimit = Math.Min(chunkMemoryCacheLimit, Math.Max(maxSafeChunks, MinChunkCache));

            int chunkTypeCacheLimit = chunkMemoryCacheLimit;
            int chunkNeighbourCacheLimit = chunkMemoryCacheLimit;
            int drainAreaCacheLimit = chunkMemoryCacheLimit;

            int processedTributariesCacheLimit = Math.Clamp(maxStreamLength * 100, 1000, 50000);

            // For length 100, usage gives 800 × 5 map types × 3 = 12,000. The upper bound is
            // min(5,000, 257,698,037 / 65,000 = 3,964), so the limit is 3,964. The lower bound
            // reuses MaxStreamMapCache, which is 500.
            long regionMapBudget = (long)(memoryBudget * 0.15);
            int regionMapMasterCacheLimitByMemory = (int)(regionMapBudget / EstimatedRegionMapSizeBytes);
            int regionMapMasterCacheLimitByUsage = maxStreamLength * 8;
            int regionMapMasterCacheLimit = regionMapMasterCacheLimitByUsage * MapTypesPerRegion;
            regionMapMasterCacheLimit = Math.Clamp(
                regionMapMasterCacheLimit * 3,
                MaxStreamMapCache,
                Math.Min(5000, regionMapMasterCacheLimitByMemory));

            var result = new CalculatedCacheSizes
            {
                SmallStreamMapCacheLimit = smallStreamMapCacheLimit,
                LargeStreamMapCacheLimit = largeStreamMapCacheLimit,
                ChunkMemoryCacheLimit = chunkMemoryCacheLimit,
                ChunkTypeCacheLimit = chunkTypeCacheLimit,
                ChunkNeighbourCacheLimit = chunkNeighbourCacheLimit,
                DrainAreaCacheLimit = drainAreaCacheLimit,
                ProcessedTributariesCacheLimit = processedTributariesCacheLimit,
                RegionMapMasterCacheLimit = regionMapMasterCacheLimit,
                StreamMapSampleCacheLimit = SampleCacheEntriesPerMap,
                StreamMapBankPointsCacheLimit = BankPointsCacheEntriesPerMap,

                AvailableMemoryMB = availableMemory / (1024 * 1024),
                MemoryBudgetMB = memoryBudget / (1024 * 1024),
                EstimatedSmallStreamMapSizeMB = smallStreamMapBytes / (1024.0 * 1024),
                EstimatedLargeStreamMapSizeMB = largeStreamMapBytes / (1024.0 * 1024)
            };

            if (logger != null)
            {
                logger.Notification($"[Watersheds] Cache sizes calculated for MaxStreamLength={maxStreamLength}:");
                logger.Notification($"  Available RAM: {result.AvailableMemoryMB}MB, Budget: {result.MemoryBudgetMB}MB");
                logger.Notification($"  Small stream map ({smallMapPixels}x{smallMapPixels} px): cache={result.SmallStreamMapCacheLimit} × ~{result.EstimatedSmallStreamMapSizeMB:F1}MB warm");
                logger.Notification($"  Large stream map ({largeMapPixels}x{largeMapPixels} px): cache={result.LargeStreamMapCacheLimit} × ~{result.EstimatedLargeStreamMapSizeMB:F1}MB warm");
                logger.Notification($"  Chunk caches: {result.ChunkMemoryCacheLimit}");
                logger.Notification($"  Region map cache: {result.RegionMapMasterCacheLimit} (~{result.RegionMapMasterCacheLimit * EstimatedRegionMapSizeBytes / (1024*1024)}MB)");
            }

            return result;
        }

        /// <summary>
        /// The squared pixel count at 2 bytes each is divided by 20, then 524,288 bytes of
        /// decompressed sub-chunks are added, and the total is multiplied by 8 layers. Finally
        /// 524,288 bytes of samples and 81,920 bytes of bank points are added. For 1,604 px:
        /// 2,572,816 px gives 5,145,632 bytes, which compresses to 257,281; adding 524,288 gives
        /// 781,569; times 8 gives 6,252,552; adding 606,208 gives 6,858,760.
        /// </summary>
        private static long EstimateWarmStreamMapBytes(long dimensionPixels)
        {
            long mapPixels = dimensionPixels * dimensionPixels;

            long elevationPixels = mapPixels * BytesPerPixelUShort;
            long elevationBytes = (long)(elevationPixels / LayerCompressionRatio);

            long decompressedSubChunkSize = (long)SubChunkSizePixels * SubChunkSizePixels * BytesPerPixelUShort * DecompressedSubChunksPerLayerWorkingSet;
            long decompressedLayerSize = elevationBytes + decompressedSubChunkSize;
            long decompressedLayersSize = decompressedLayerSize * CompressedLayersPerStreamMap;

            long sampleCacheBytes = (long)SampleCacheEntriesPerMap * EstimatedSampleEntryBytes;
            long bankPointsCacheBytes = (long)BankPointsCacheEntriesPerMap * EstimatedBankPointEntryBytes;

            long total = decompressedLayersSize + sampleCacheBytes + bankPointsCacheBytes;

            return Math.Max(total, 500_000);
        }

        /// <summary>
        /// If the GC query throws, the method assumes 4 GiB, which gives a 429,496,729-byte budget.
        /// </summary>
        private static long GetAvailableMemory()
        {
            try
            {
                GCMemoryInfo gcInfo = GC.GetGCMemoryInfo();
                return gcInfo.TotalAvailableMemoryBytes;
            }
            catch
            {
                return MaxMemoryBudgetBytes;
            }
        }
    }

    public struct CalculatedCacheSizes
    {
        public int SmallStreamMapCacheLimit;
        public int LargeStreamMapCacheLimit;
        public int ChunkMemoryCacheLimit;
        public int ChunkTypeCacheLimit;
        public int ChunkNeighbourCacheLimit;
        public int DrainAreaCacheLimit;
        public int ProcessedTributariesCacheLimit;
        public int RegionMapMasterCacheLimit;

        public int StreamMapSampleCacheLimit;
        public int StreamMapBankPointsCacheLimit;

        public long AvailableMemoryMB;
        public long MemoryBudgetMB;
        public double EstimatedSmallStreamMapSizeMB;
        public double EstimatedLargeStreamMapSizeMB;

        public readonly string GetSummary()
        {
            return $"StreamMap(small={SmallStreamMapCacheLimit}, large={LargeStreamMapCacheLimit}), " +
                   $"Chunks={ChunkMemoryCacheLimit}, " +
                   $"Budget={MemoryBudgetMB}MB of {AvailableMemoryMB}MB available";
        }
    }
}
