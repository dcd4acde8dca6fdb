/*
 * A server-side spawner lets an entity periodically spawn mobs from a configured list near itself,
 * tracking the ones it spawned and capping how many are alive. Initialize decides per variant
 * whether it is enabled, resolves required integers and the mob list (throwing when they are
 * missing), and registers a tick listener at the spawn interval. Each OnTick prunes dead members
 * from gang, picks one or two spawns and calls TrySpawn, which uses FindSpawnPosition.
 * OnEntityDespawn unregisters the listener and clears the tracked list.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace SyreraBehaviors
{

    public class BehaviorMobSpawning : EntityBehavior
    {
        int spawnRange;
        int spawnIntervalMs;
        int maxMobs;
        AssetLocation[] spawnMobs;

        /// <summary>
        /// One tick in four tries to spawn two mobs instead of one.
        /// </summary>
        private const float DoubleSpawnChance = 0.25f;

        ICoreServerAPI sapi;
        System.Random rand;
        long tickListenerId;
        bool enabled;

        /// <summary>
        /// Mobs spawned by this entity; OnTick prunes dead entries before comparing the count with
        /// maxMobs.
        /// </summary>
        readonly List<Entity> gang = new();

        public BehaviorMobSpawning(Entity entity) : base(entity) { }

        public override string PropertyName() => "mobspawning";

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);

            // sapi is null on the client, so no tick listener is registered there.
            sapi = entity.Api as ICoreServerAPI;
            rand = entity.World.Rand;

            // Per-type tables are keyed by the full code including its domain, matched exactly
            // with no wildcards.
            string variant = entity.Code.ToString();

            // Enabled by type
            if (attributes["enabledByType"]?.Exists == true)
            {
                var table = attributes["enabledByType"]
                    .AsObject<Dictionary<string, bool>>();

                // The local enabled shadows the field; a variant missing from the table counts as
                // enabled.
                if (table != null && table.TryGetValue(variant, out bool enabled))
                    this.enabled = enabled;
                else
                    this.enabled = true; // default true if missing
            }
            else
            {
                enabled = true;
            }

            if (!enabled) return; // Entirely off for this type

            // resolve required fields
            spawnRange = ResolveInt(attributes, "spawnRange", "spawnRangeByType", variant);
            // Interval in milliseconds, passed straight to RegisterGameTickListener.
            spawnIntervalMs = ResolveInt(attributes, "spawnInterval", "spawnIntervalByType", variant);
            maxMobs = ResolveInt(attributes, "maxMobs", "maxMobsByType", variant);

            // resolve spawnMobs array
            spawnMobs = ResolveAssetList(attributes, "spawnMobs", "spawnMobsByType", variant);

            // start tick
            if (sapi != null) tickListenerId = entity.Api.Event.RegisterGameTickListener(OnTick, spawnIntervalMs);
        }

        /// <summary>
        /// Prefers the variant's entry in the ByType table, falls back to the base key, and
        /// otherwise throws, which aborts Initialize.
        /// </summary>
        private int ResolveInt(JsonObject attributes, string baseKey, string byTypeKey, string variantKey)
        {
            // per-type override preferred
            if (attributes[byTypeKey]?.Exists == true)
            {
                var table = attributes[byTypeKey]
                    .AsObject<Dictionary<string, int>>();
                if (table != null && table.TryGetValue(variantKey, out int v))
                    return v;
            }

            // base value MUST exist
            if (attributes[baseKey]?.Exists == true)
                return attributes[baseKey].AsInt();

            throw new System.Exception(
                $"MobSpawning behavior missing required field '{baseKey}' (or '{byTypeKey}' for variant '{variantKey}') on entity {entity.Code}"
            );
        }

        /// <summary>
        /// Same lookup order as ResolveInt, converting each string into an AssetLocation.
        /// </summary>
        private AssetLocation[] ResolveAssetList(JsonObject attributes, string baseKey, string byTypeKey, string variantKey)
        {
            // per-type override preferred
            if (attributes[byTypeKey]?.Exists == true)
            {
                var table = attributes[byTypeKey]
                    .AsObject<Dictionary<string, string[]>>();
                if (table != null && table.TryGetValue(variantKey, out string[] arr))
                    return System.Array.ConvertAll(arr, v => new AssetLocation(v));
            }

            // base list MUST exist
            if (attributes[baseKey]?.Exists == true)
            {
                return System.Array.ConvertAll(
                    attributes[baseKey].AsArray<string>(),
                    v => new AssetLocation(v)
                );
            }

            throw new System.Exception(
                $"MobSpawning behavior missing required field '{baseKey}' (or '{byTypeKey}' for variant '{variantKey}') on entity {entity.Code}"
            );
        }

        void OnTick(float dt)
        {
            
            // Returns early if the spawner entity is dead or the mob list is empty.
            if (!enabled || !entity.Alive) return;
            if (spawnMobs == null || spawnMobs.Length == 0) return;

            // Remove dead gang members
            gang.RemoveAll(e => e == null || !e.Alive);

            // Don't exceed maxMobs
            if (gang.Count >= maxMobs) return;

            // Decide how many to spawn at once
            int toSpawn = 1;
            // Example: maxMobs 3 with 2 alive gives min(2, 3 − 2) = 1 spawn even when two were
            // rolled.
            if (rand.NextDouble() < DoubleSpawnChance)
                toSpawn = 2;

            // Make sure we don't go over maxMobs
            toSpawn = System.Math.Min(toSpawn, maxMobs - gang.Count);

            // TrySpawn can fail silently, so fewer mobs may appear; the next interval tries again.
            for (int i = 0; i < toSpawn; i++)
            {
                TrySpawn();
            }
        }

        void TrySpawn()
        {
            // Each listed code has an equal chance.
            AssetLocation code = spawnMobs[rand.Next(spawnMobs.Length)];
            var type = sapi.World.GetEntityType(code);
            // An unregistered entity code skips this spawn without error.
            if (type == null) return;

            Vec3d pos = FindSpawnPosition();
            if (pos == null) return;

            Entity spawned = sapi.World.ClassRegistry.CreateEntity(type);
            spawned.Pos.SetPos(pos);
            // The server position is copied from Pos so both start at the chosen spot.
            spawned.ServerPos.SetFrom(spawned.Pos);

            sapi.World.SpawnEntity(spawned);
            gang.Add(spawned); // Track spawned mob
        }

        /// <summary>
        /// Makes up to 20 random tries within spawnRange horizontally and −2..2 vertically. It
        /// needs a non-air block (id 0 is air) with air directly above, and returns the middle of
        /// that headroom block or null.
        /// </summary>
        Vec3d FindSpawnPosition()
        {
            var origin = entity.Pos.AsBlockPos;

            for (int attempts = 0; attempts < 20; attempts++)
            {
                int x = rand.Next(-spawnRange, spawnRange + 1);
                int z = rand.Next(-spawnRange, spawnRange + 1);
                int y = rand.Next(-2, 3);

                BlockPos p = origin.AddCopy(x, y, z);
                Block block = entity.World.BlockAccessor.GetBlock(p);
                if (block == null || block.Id == 0) continue;

                // 1-block headroom
                BlockPos above = p.UpCopy(1);
                Block aboveBlock = entity.World.BlockAccessor.GetBlock(above);
                if (aboveBlock == null || aboveBlock.Id != 0) continue;

                // The 0.5 offsets center the mob on the block's X/Z.
                return above.ToVec3d().Add(0.5, 0, 0.5);
            }

            return null;
        }

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            // An id of 0 means no listener was registered, for example on the client or when
            // disabled.
            if (tickListenerId != 0)
            {
                entity.Api.Event.UnregisterGameTickListener(tickListenerId);
                tickListenerId = 0;
            }

            gang.Clear();

            base.OnEntityDespawn(despawn);
        }
    }
}
