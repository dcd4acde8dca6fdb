/*
 * Runs a spire block that acts as a rift fog source, emits ash particles on the client, and on the
 * server drains nearby players' stability, spawns mobs and eventually turns into another block.
 * Initialize stamps a spawn time the first time, registers a 100 ms server tick and loads tuning
 * from the block's attributes. On the client it also registers with the mod's rift fog system and
 * as a renderer. Each server tick checks aging first, which either converts the block or resets
 * its clock and returns; otherwise it applies instability and tries to spawn mobs. Spawn time and
 * spawned mob ids are saved in tree attributes, and removal, unload or Dispose undo the
 * registrations.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
namespace SyreraBehaviors
{
    public class BlockEntityCaveSpire : BlockEntity, IRiftFogSource, IRenderer, IDisposable
    {
        /// <summary>
        /// These public defaults are overwritten by any matching values in the block's attributes.
        /// </summary>
        public float Radius = 14f;
        public float FogDensity = 0.035f;
        public float[] FogColor = new float[] { 132/255f, 115/255f, 112/255f }; // Light ash overlay
        public float ParticleDensity = 1.0f;
        public float SpireIntensity = 1f;
        public float InstabilityRadius = 5f;
        public float InstabilityStrength = 0.8f;
        public float InstabilityMultiplier = 2.0f;
        public float InstabilityVerticalFactor = 0.1f;
        public float InstabilityVerticalMin = 5f;

        private bool renderActive = false;
        private long tickListenerId;
        /// <summary>
        /// An empty list turns mob spawning off.
        /// </summary>
        private AssetLocation[] spawnMobCodes = Array.Empty<AssetLocation>();
        /// <summary>
        /// Chance checked once per 100 ms server tick.
        /// </summary>
        private double spawnChancePerTick = 0.005;
        private int maxSpawnedMobs = 3;
        public float MobSpawnRadius = 5f;
        private readonly CollisionTester collisionTester = new CollisionTester();
        /// <summary>
        /// Ids of mobs this spire spawned; dead or missing ones are pruned before each spawn check
        /// and the rest count against maxSpawnedMobs.
        /// </summary>
        private readonly List<long> spawnedMobIds = new List<long>();
        /// <summary>
        /// World calendar hours when the spire was first initialized or last failed an aging roll;
        /// zero means not yet set.
        /// </summary>
        private double spawnTimeHours;
        /// <summary>
        /// Zero turns aging off.
        /// </summary>
        private float ageHoursToConvert;
        private AssetLocation convertBlockLoc;
        private float ageFailureChance;
        #region IRiftFogSource implementation
        /// <summary>
        /// Explicit interface members expose the public fields to the fog system.
        /// </summary>
        ICoreAPI IRiftFogSource.Api => Api;
        BlockPos IRiftFogSource.Pos => Pos;
        float IRiftFogSource.Radius => Radius;
        float IRiftFogSource.FogDensity => FogDensity;
        float IRiftFogSource.ParticleDensity => ParticleDensity;
        float[] IRiftFogSource.FogColor => FogColor;

        public double RenderOrder => 0.5;
        public int RenderRange => 40;
        #endregion

        private ICoreClientAPI capi;
        private float particleCounter;
        private const float ParticleInterval = 0.35f;
        /// <summary>
        /// Set in Initialize; the renderer ignores frames until then.
        /// </summary>
        private bool started;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            started = true;

            if (api.Side == EnumAppSide.Server)
            {
                // The clock is only set while it is still zero, so an existing value is kept.
                if (spawnTimeHours <= 0) { spawnTimeHours = Api.World.Calendar.TotalHours; MarkDirty(); }
                tickListenerId = api.Event.RegisterGameTickListener(OnServerTick, 100);
            }

            LoadAttributesFromBlock();
            if (api.Side == EnumAppSide.Client)
            {
                capi = api as ICoreClientAPI;
                // Any exception is swallowed, so a missing fog system does not stop the rest of
                // client setup.
                try { capi.ModLoader.GetModSystem<ModSystemSyreraBehaviors>()?.RiftFogSystemInstance?.RegisterSpire(this); } catch { }
                capi.Event.RegisterRenderer(this, EnumRenderStage.Before, "spireparticles");
                renderActive = true;
            }
        }

        public void OnRenderFrame(float dt, EnumRenderStage stage)
        {
            if (!renderActive || capi == null || !started) return;
            particleCounter += dt;
            // Throttles bursts to one per 0.35 seconds; the counter is reset to zero, so leftover
            // time is dropped.
            if (particleCounter < ParticleInterval) return;
            particleCounter = 0;

            // Uses the first collision box's height, or 2 when the box lookup yields null.
            float yModel = Block.GetCollisionBoxes(Api.World.BlockAccessor, Pos)?[0]?.YSize ?? 2f;
            // For example, a box height of 2 puts the origin 1.4 blocks up, centred on the block.
            Vec3d origin = Pos.ToVec3d().Add(0.5, yModel * 0.7, 0.5);

            var props = new SimpleParticleProperties
            {
                MinPos = origin.AddCopy(-0.4, 0, -0.4),
                AddPos = new Vec3d(0.8, 0.6, 0.8),
                MinVelocity = new Vec3f(-0.05f, 0.08f, -0.05f),
                AddVelocity = new Vec3f(0.10f, 0.12f, 0.10f),
                MinQuantity = 1,
                AddQuantity = (int)(SpireIntensity * 1.5f),
                LifeLength = 2.2f + SpireIntensity * 0.8f,
                GravityEffect = -0.02f,
                MinSize = 0.08f,
                MaxSize = 0.22f + SpireIntensity * 0.05f,
                Color = ColorUtil.ToRgba((int)(50 + 30 * SpireIntensity), (int)(FogColor[0] * 255), (int)(FogColor[1] * 255), (int)(FogColor[2] * 255)),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.9f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.2f),
                SelfPropelled = false,
                WithTerrainCollision = false
            };
            capi.World.SpawnParticles(props);
        }

        /// <summary>
        /// Each section is optional, and a missing key keeps the current value. Aging settings come
        /// from a nested aging object when present; otherwise flat keys are read, and those default
        /// to zero.
        /// </summary>
        private void LoadAttributesFromBlock()
        {
            var attrs = Block?.Attributes;
            if (attrs == null) return;

            var rf = attrs["riftFog"];
            if (rf != null)
            {
                Radius = rf["radius"].AsFloat(Radius);
                FogDensity = rf["fogDensity"].AsFloat(FogDensity);
                var col = rf["fogColor"].AsArray<float>();
                // A colour with fewer than three entries is ignored, and entries past the third
                // are dropped.
                if (col != null && col.Length >= 3) FogColor = new float[] { col[0], col[1], col[2] };
                ParticleDensity = rf["particleDensity"].AsFloat(ParticleDensity);
            }

            var spire = attrs["spireParticles"];
            if (spire != null) SpireIntensity = spire["intensity"].AsFloat(SpireIntensity);

            var instability = attrs["instability"];
            if (instability != null)
            {
                InstabilityRadius = instability["radius"].AsFloat(InstabilityRadius);
                InstabilityStrength = instability["strength"].AsFloat(InstabilityStrength);
                InstabilityMultiplier = instability["multiplier"].AsFloat(InstabilityMultiplier);
                InstabilityVerticalFactor = instability["verticalFactor"].AsFloat(InstabilityVerticalFactor);
                InstabilityVerticalMin = instability["verticalLimitMin"].AsFloat(InstabilityVerticalMin);
            }

            var spawnDef = attrs["spawning"];
            if (spawnDef != null)
            {
                // If the entities list is missing, the previous list is kept.
                spawnMobCodes = spawnDef["entities"]?.AsObject<AssetLocation[]>() ?? spawnMobCodes;
                MobSpawnRadius = spawnDef["radius"].AsFloat(MobSpawnRadius);
                spawnChancePerTick = spawnDef["chancePerTick"].AsDouble(spawnChancePerTick);
                maxSpawnedMobs = spawnDef["maxActive"].AsInt(maxSpawnedMobs);
            }

            var aging = attrs["aging"];
            if (aging != null)
            {
                ageHoursToConvert = aging["hoursToConvert"].AsFloat(ageHoursToConvert);
                ageFailureChance = aging["failureChance"].AsFloat(ageFailureChance);
                string conv = aging["convertTo"].AsString(null);
                if (!string.IsNullOrEmpty(conv)) convertBlockLoc = new AssetLocation(conv);
            }
            else
            {
                ageHoursToConvert = attrs["ageHoursToConvert"]?.AsFloat(0f) ?? 0f;
                ageFailureChance = attrs["ageFailureChance"]?.AsFloat(0f) ?? 0f;
                string conv = attrs["convertBlock"]?.AsString(null);
                if (!string.IsNullOrEmpty(conv)) convertBlockLoc = new AssetLocation(conv);
            }
        }

        // ---------------- Server ----------------
        private void OnServerTick(float dt)
        {
            // For example, a 24-hour age with spawn time 100 is due at hour 124. A failed roll
            // restarts the clock, so the next try is a full period later.
            if (ageHoursToConvert > 0 && convertBlockLoc != null && Api.World.Calendar.TotalHours - spawnTimeHours >= ageHoursToConvert)
            {
                if (Api.World.Rand.NextDouble() < ageFailureChance) { spawnTimeHours = Api.World.Calendar.TotalHours; MarkDirty(); return; }
                // If the target block is not found, nothing changes and the check repeats on the
                // next tick.
                ConvertToAgedBlock(); return;
            }
            // Centre is one block above the middle of the spire's block.
            var center = Pos.ToVec3d().Add(0.5,1,0.5);
            ApplyInstability(center, dt);
            TrySpawnMobs(center);
        }

        private void ApplyInstability(Vec3d center, float dt)
        {
            // The vertical search uses the larger of the radius and the vertical limit; each
            // player is then checked exactly below.
            foreach (var player in Api.World.GetPlayersAround(center, InstabilityRadius, Math.Max(InstabilityRadius, Math.Max(InstabilityVerticalMin, InstabilityRadius * InstabilityVerticalFactor))))
            {
                var ePlayer = player.Entity;
                if (ePlayer == null || !ePlayer.Alive) continue;
                var stabilityBehavior = ePlayer.GetBehavior<EntityBehaviorTemporalStabilityAffected>();
                if (stabilityBehavior == null) continue;
                double dx = ePlayer.Pos.X - center.X;
                double dz = ePlayer.Pos.Z - center.Z;
                double horizDist = Math.Sqrt(dx * dx + dz * dz);
                // For example, radius 5 and factor 0.1 give 0.5, raised to the minimum of 5.
                double vertLimit = Math.Max(InstabilityVerticalMin, InstabilityRadius * InstabilityVerticalFactor);
                double dy = Math.Abs(ePlayer.Pos.Y - center.Y);
                if (horizDist > InstabilityRadius || dy > vertLimit) continue;
                // Proximity is 1 at the centre and 0 at the edge. With strength 0.8, multiplier 2
                // and a player halfway out, the drain is 0.8 * 1.5 = 1.2 per second, or 0.12 on a
                // 0.1-second tick.
                double proximity = 1 - (horizDist / InstabilityRadius);
                double effective = InstabilityStrength * (1 + proximity * (InstabilityMultiplier - 1)) * dt;
                stabilityBehavior.OwnStability -= effective;
            }
        }

        private void CleanupSpawnedList()
        {
            // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
            for (int i = spawnedMobIds.Count - 1; i >= 0; i--)
            {
                var e = Api.World.GetEntityById(spawnedMobIds[i]);
                if (e == null || !e.Alive) spawnedMobIds.RemoveAt(i);
            }
        }

        private void TrySpawnMobs(Vec3d center)
        {
            if (spawnMobCodes.Length == 0) return;
            CleanupSpawnedList();
            if (spawnedMobIds.Count >= maxSpawnedMobs) return;
            // Proceeds when the roll is at or below the chance; 0.005 per 100 ms tick averages
            // about one spawn event per 20 seconds.
            if (Api.World.Rand.NextDouble() > spawnChancePerTick) return;
            int attempts = 12;
            // One successful roll can spawn several mobs, up to the cap, within 12 placement
            // attempts.
            while (attempts-- > 0 && spawnedMobIds.Count < maxSpawnedMobs)
            {
                var type = Api.World.GetEntityType(spawnMobCodes[Api.World.Rand.Next(spawnMobCodes.Length)]);
                if (type == null) continue;
                double angle = Api.World.Rand.NextDouble() * GameMath.TWOPI;
                // The square root spreads points evenly over the disc's area instead of bunching
                // them near the centre.
                double r = Math.Sqrt(Api.World.Rand.NextDouble()) * MobSpawnRadius;
                // Starts four blocks above the centre and then drops down to the first non-air
                // block.
                var pos = new Vec3d(center.X + Math.Cos(angle) * r, center.Y + 4, center.Z + Math.Sin(angle) * r);
                var blockPos = new BlockPos((int)pos.X, (int)pos.Y, (int)pos.Z);
                var acc = Api.World.BlockAccessor;
                // Moves the block position and the spawn position down together while the block
                // below has id 0.
                while (blockPos.Y > 0 && acc.GetBlock(blockPos.DownCopy()).Id == 0) { blockPos.Y--; pos.Y--; }
                if (!acc.IsValidPos(blockPos)) continue;
                var block = acc.GetBlock(blockPos.DownCopy());
                // Spots resting on liquid are rejected.
                if (block == null || block.LiquidLevel > 0) continue;
                // Grows the spawn box by 0.1 on every side except the bottom, so any nearby wall
                // or ceiling rejects the spot.
                var collider = type.SpawnCollisionBox.OmniNotDownGrowBy(0.1f);
                if (collisionTester.IsColliding(acc, collider, pos, false)) continue;
                SpawnEntity(type, pos);
            }
        }

        private void SpawnEntity(EntityProperties type, Vec3d p)
        {
            var entity = Api.World.ClassRegistry.CreateEntity(type);
            entity.Pos.SetPosWithDimension(p);
            entity.Pos.SetYaw((float)Api.World.Rand.NextDouble() * GameMath.TWOPI);
            // Server position and fall start are set to match the spawn point.
            entity.ServerPos.SetFrom(entity.Pos);
            entity.PositionBeforeFalling.Set(p);
            entity.Attributes.SetString("origin", "cavespire");
            Api.World.SpawnEntity(entity);
            // Recorded so the mob counts toward maxSpawnedMobs until it dies or disappears.
            spawnedMobIds.Add(entity.EntityId);
            if (entity is EntityAgent ea) ea.HerdId = 0;
        }

        private void ConvertToAgedBlock()
        {
            var block = Api.World.GetBlock(convertBlockLoc);
            if (block != null)
                Api.World.BlockAccessor.SetBlock(block.BlockId, Pos);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetDouble("spawnTimeHours", spawnTimeHours);
            // Saving the ids keeps the mob cap in force after a reload.
            tree["spawnedMobIds"] = new LongArrayAttribute(spawnedMobIds.ToArray());
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
        {
            base.FromTreeAttributes(tree, world);
            spawnTimeHours = tree.GetDouble("spawnTimeHours", spawnTimeHours);
            // The list is cleared before loading so repeated loads do not duplicate ids.
            spawnedMobIds.Clear(); if (tree["spawnedMobIds"] is LongArrayAttribute arr) spawnedMobIds.AddRange(arr.value);
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(byPlayer);
            
            if (Api.Side == EnumAppSide.Server)
            {
                // Restore the marker block at this exact position
                var markerBlockLoc = new AssetLocation("syrerabehaviors:cavespiremarker");
                var markerBlock = Api.World.GetBlock(markerBlockLoc);
                if (markerBlock != null)
                {
                    var pos = Pos.Copy(); var api = Api;
                    // Deferred to a zero-delay callback with pos and api captured as locals, so
                    // the marker is placed after the break has been handled.
                    api.Event.RegisterCallback(_ => { api.World.BlockAccessor.SetBlock(markerBlock.BlockId, pos); api.World.BlockAccessor.MarkBlockDirty(pos); }, 0);
                }
            }
        }

        public override void OnBlockRemoved()
        {
            // Rendering stops on the client before the shared cleanup runs.
            if (Api?.Side == EnumAppSide.Client) { renderActive = false; capi?.Event.UnregisterRenderer(this, EnumRenderStage.Before); }
            Cleanup(); base.OnBlockRemoved();
        }

        public override void OnBlockUnloaded()
        {
            if (Api?.Side == EnumAppSide.Client) { renderActive = false; capi?.Event.UnregisterRenderer(this, EnumRenderStage.Before); }
            Cleanup(); base.OnBlockUnloaded();
        }

        private void Cleanup()
        {
            // The id is zeroed so a second cleanup does not unregister the listener again.
            if (Api?.Side == EnumAppSide.Server) { if (tickListenerId != 0) { Api.Event.UnregisterGameTickListener(tickListenerId); tickListenerId = 0; } }
            if (Api?.Side == EnumAppSide.Client) { try { (Api as ICoreClientAPI)?.ModLoader.GetModSystem<ModSystemSyreraBehaviors>()?.RiftFogSystemInstance?.UnregisterSpire(this); } catch { } }
        }

        public void Dispose()
        {
            // Clearing capi after unregistering keeps later render calls returning at the null
            // check.
            capi?.Event.UnregisterRenderer(this, EnumRenderStage.Before); capi = null; Cleanup();
        }
    }
}
