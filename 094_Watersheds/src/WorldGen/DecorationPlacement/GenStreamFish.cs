using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.API.Datastructures;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.Patches;
using Watersheds.WorldGen.Water;
namespace Watersheds.WorldGen.DecorationPlacement
{
    /// <summary>
    /// Spawns freshwater fish entities in flowing water during chunk generation.
    /// Distribution is weighted by stream width - narrower streams have higher spawn chances.
    /// </summary>
    public class GenStreamFish : ModStdWorldGen
    {
        private ICoreServerAPI api = null!;
        private Random rand = null!;
        private IWorldGenBlockAccessor blockAccessor = null!;
        private List<StreamFishType> streamFishTypes = null!;

        /// <summary>
        /// Climate and realm mask are worked out once per type, not once per spawn.
        /// </summary>
        private readonly struct StreamFishType
        {
            public StreamFishType(EntityProperties properties, ClimateSpawnCondition? climate, int realmMask)
            {
                Properties = properties;
                Climate = climate;
                RealmMask = realmMask;
            }

            public EntityProperties Properties { get; }
            public ClimateSpawnCondition? Climate { get; }
            public int RealmMask { get; }
        }

        public override double ExecuteOrder()
        {
            return 0.67; // After GenStreamWater and GenStreamCleanupAndBedLayer
        }

        public override bool ShouldLoad(EnumAppSide side)
        {
            return side == EnumAppSide.Server;
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            this.api = api;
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
            blockAccessor = chunkProvider.GetBlockAccessor(true);
        }

        private void InitWorldGen()
        {
            base.LoadGlobalConfig(api);

            // A separate seeded generator keeps fish rolls from disturbing other worldgen
            // sequences.
            rand = new Random(api.WorldManager.Seed + 8472);

            streamFishTypes = new List<StreamFishType>();
            foreach (EntityProperties entityType in api.World.EntityTypes)
            {
                // Only freshwater fish entities are used; marine types are never picked here.
                if (entityType.Class != "EntityFish")
                    continue;

                if (!entityType.Code.Path.StartsWith("fish-freshwater-"))
                    continue;

                streamFishTypes.Add(new StreamFishType(entityType, ResolveClimateCondition(entityType), BiomesCompatibility.GetEntityRealmMask(entityType)));
            }
        }

        private void OnChunkColumnGen(IChunkColumnGenerateRequest request)
        {
            // Check if the mod and its config are available
            var watershedMod = WatershedsMod.Instance;
            if (watershedMod is null || WatershedsConfigAccess.InstanceOrNull is null)
            {
                return;
            }

            int requestChunkX = request.ChunkX;
            int requestChunkZ = request.ChunkZ;

            if (streamFishTypes.Count == 0 || !WatershedsConfigAccess.STREAM_FISH_SPAWN_ENABLED)
            {
                return;
            }

            // Read stream positions from chunk modData
            byte[]? chunkData = request.Chunks[0]?.GetModdata("watersheds:streamwater");

            if (chunkData is null)
            {
                return;
            }

            StreamWaterChunkData? streamWaterStored;
            try
            {
                // Data that cannot be read is treated as no streams rather than failing the
                // column.
                streamWaterStored = SerializerUtil.Deserialize<StreamWaterChunkData>(chunkData);
            }
            catch
            {
                return;
            }
            
            if (streamWaterStored?.StreamWaterList is null || streamWaterStored.StreamWaterList.Count == 0)
            {
                return;
            }

            blockAccessor.BeginColumn();

            int chunkRealmMask = BiomesCompatibility.GetChunkRealmMask(request.Chunks[0]?.MapChunk);

            // Get climate info for biome-filtered spawning
            IntDataMap2D? climateMap = request.Chunks[0]?.MapChunk?.MapRegion?.ClimateMap;
            bool climateAvailable = climateMap is not null;
            // A fixed reference height for all entries, so temperature does not change with each
            // entry's own Y.
            int spawnReferenceY = (int)(TerraGenConfig.seaLevel * 0.09);

            // Sample climate value from region ClimateMap (bilinear interpolation like stream cleanup)
            int climateCornerTopLeftY = 0, climateCornerTopRightY = 0, climateCornerBottomLeftY = 0, climateCornerBottomRightY = 0;
            if (climateAvailable)
            {
                // Chunks per region side for 32-block chunks; the corners are found as in the
                // bed-layer step.
                int regionSideLength = api.WorldManager.RegionSize / 32;
                int chunkOffsetX = requestChunkX % regionSideLength;
                int chunkOffsetZ = requestChunkZ % regionSideLength;
                float climateRatio = (float)climateMap!.InnerSize / regionSideLength;
                climateCornerTopLeftY = climateMap!.GetUnpaddedInt((int)(chunkOffsetX * climateRatio), (int)(chunkOffsetZ * climateRatio));
                climateCornerTopRightY = climateMap!.GetUnpaddedInt((int)(chunkOffsetX * climateRatio + climateRatio), (int)(chunkOffsetZ * climateRatio));
                climateCornerBottomLeftY = climateMap!.GetUnpaddedInt((int)(chunkOffsetX * climateRatio), (int)(chunkOffsetZ * climateRatio + climateRatio));
                climateCornerBottomRightY = climateMap!.GetUnpaddedInt((int)(chunkOffsetX * climateRatio + climateRatio), (int)(chunkOffsetZ * climateRatio + climateRatio));
            }

            int chunkBlockX = requestChunkX * GlobalConstants.chunksize;
            int chunkBlockZ = requestChunkZ * GlobalConstants.chunksize;

            var spawnPosition = new BlockPos(0); // Reused across iterations to avoid allocation
            foreach (StreamWaterEntry entry in streamWaterStored.StreamWaterList)
            {
                spawnPosition.X = chunkBlockX + entry.LocalX;
                spawnPosition.Y = entry.WorldY;
                spawnPosition.Z = chunkBlockZ + entry.LocalZ;

                // Calculate spawn chance based on stream width
                float spawnChance = CalculateSpawnChance(entry.StreamWidth);

                // Random roll against spawn chance
                if (rand.NextDouble() >= spawnChance)
                    continue;

                // Sample climate values at this position
                float temp = 0f, rain = 0f;
                if (climateAvailable)
                {
                    float u = entry.LocalX / 32f, v = entry.LocalZ / 32f;
                    int color = GameMath.BiLerpRgbColor(u, v, climateCornerTopLeftY, climateCornerTopRightY, climateCornerBottomLeftY, climateCornerBottomRightY);
                    temp = Vintagestory.API.Common.Climate.GetScaledAdjustedTemperatureFloat(color >> 16 & 0xFF, spawnReferenceY);
                    // Raw map rainfall scaled to 0..1, with no height adjustment, to match the
                    // type bounds.
                    rain = (color >> 8 & 0xFF) / 255f;
                }

                TrySpawnFish(spawnPosition, avgTemp: temp, avgRain: rain, filterByClimate: climateAvailable, chunkRealmMask: chunkRealmMask);
            }
        }

        /// <summary>
        /// Calculates spawn chance based on stream width.
        /// Narrower streams (smaller WidthFactor) have higher spawn chance.
        /// </summary>
        /// <param name="widthFactor">WidthFactor of the stream at this position.</param>
        /// <returns>Spawn chance between 0.0 and 1.0</returns>
        private static float CalculateSpawnChance(float widthFactor)
        {
            // Width factor 0.25 with base 0.01 and bonus 0.04 gives 0.01 + 0.75 * 0.04 = 0.04.
            float inverseWidth = 1.0f - widthFactor;

            float baseChance = WatershedsConfigAccess.STREAM_FISH_CHUNKGEN_BASE_SPAWN_CHANCE;
            float widthBonus = inverseWidth * WatershedsConfigAccess.STREAM_FISH_CHUNKGEN_NARROW_STREAM_BONUS;

            return baseChance + widthBonus;
        }

        /// <summary>
        /// Attempts to spawn a fish at the specified water position.
        /// </summary>
        /// <param name="pos">Position of the water block.</param>
        /// <param name="avgTemp">Temperature (deg C) at the position. Only used when filterByClimate is true.</param>
        /// <param name="avgRain">Rain (0-1) at the position. Only used when filterByClimate is true.</param>
        /// <param name="filterByClimate">False when no climate map is available - fall back to water-only spawns.</param>
        private void TrySpawnFish(BlockPos pos, float avgTemp, float avgRain, bool filterByClimate, int chunkRealmMask)
        {
            // Check block above is also liquid - prevents spawning in too shallow water
            BlockPos aboveWater = pos.UpCopy();
            Block blockAbove = blockAccessor.GetBlock(aboveWater);
            if (blockAbove.BlockMaterial != EnumBlockMaterial.Liquid)
                return;

            EntityProperties? selectedFishType = SelectFish(avgTemp, avgRain, filterByClimate, chunkRealmMask);
            if (selectedFishType is null)
                return;

            // Centred in the block so the fish does not start on a block edge.
            var spawnPos = new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5);
            Entity? fish = CreateEntity(selectedFishType, spawnPos);

            if (fish is not null)
            {
                blockAccessor.AddEntity(fish);
            }
        }

        /// <summary>
        /// Picks one entry from the pre-collected pool with equal probability among eligible entries.
        /// When filterByClimate is false (no climate data) every realm-allowed entry is eligible.
        /// Reservoir sampling (O(n), no allocation).
        /// </summary>
        private EntityProperties? SelectFish(float avgTemp, float avgRain, bool filterByClimate, int chunkRealmMask)
        {
            EntityProperties? selected = null;
            int eligibleCount = 0;
            foreach (StreamFishType entry in streamFishTypes)
            {
                if (!BiomesCompatibility.IsRealmAllowed(chunkRealmMask, entry.RealmMask))
                    continue;

                if (filterByClimate && !ClimateMatches(entry.Climate, avgTemp, avgRain))
                    continue;

                eligibleCount++;
                // The k-th eligible entry replaces the choice with chance 1/k, so each of n
                // entries ends up with 1/n.
                if (rand.Next(eligibleCount) == 0)
                    selected = entry.Properties;
            }
            return selected;
        }

        /// <summary>
        /// Returns true when the climate lies within the type's temperature and rain bounds,
        /// or when the type has no climate requirements.
        /// </summary>
        private static bool ClimateMatches(ClimateSpawnCondition? climate, float temp, float rain)
        {
            return climate is null
                || (climate.MinTemp <= temp && climate.MaxTemp >= temp && climate.MinRain <= rain && climate.MaxRain >= rain);
        }

        /// <summary>
        /// Resolves the climate condition for filtering. Prefers the general Climate condition,
        /// then Worldgen, then Runtime.
        /// </summary>
        private static ClimateSpawnCondition? ResolveClimateCondition(EntityProperties type)
        {
            SpawnConditions? spawnConditions = type.Server?.SpawnConditions;
            if (spawnConditions is null) return null;

            // Only the first condition that is present is used; they are never merged.
            return spawnConditions.Climate ?? spawnConditions.Worldgen ?? spawnConditions.Runtime;
        }

        private Entity? CreateEntity(EntityProperties entityType, Vec3d position)
        {
            // Use ClassRegistry to create entity
            Entity? entity = api.ClassRegistry.CreateEntity(entityType);
            
            if (entity is not null)
            {
                entity.Pos.SetPos(position);
                entity.PositionBeforeFalling.Set(position);
                // Marks the entity as spawned during world generation.
                entity.Attributes.SetString("origin", "worldgen");
            }
            
            return entity;
        }
    }
}
