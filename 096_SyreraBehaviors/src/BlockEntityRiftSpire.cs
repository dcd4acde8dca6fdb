/*
 * Runs a rift spire block entity that does server-side world effects and client-side visuals. On
 * the server a 100 ms tick first checks aging, which may replace the block. Otherwise the tick
 * drains temporal stability from nearby players, spawns a capped number of mobs, and at game-hour
 * intervals turns soil into devastated soil and plants devgrowth on it. On the client the spire
 * registers itself with the rift fog system through IRiftFogSource and sends rising particles as
 * an IRenderer. Settings come from the block's JSON attributes. Only the timers and spawned-mob
 * ids are saved. Breaking the block puts a rift spire marker back in its place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace SyreraBehaviors
{
    public class BlockEntityRiftSpire : BlockEntity, IRiftFogSource, IRenderer
    {
        private bool renderActive;
        private long tickListenerId;

        /// <summary>
        /// Radius, fog density, colour and particle density are read by the fog system through the
        /// explicit IRiftFogSource members below.
        /// </summary>
        public float Radius = 14f;
        public float FogDensity = 0.035f;
        /// <summary>
        /// The RGB components are in 0..1 and are scaled by 255 when the particle colour is built.
        /// </summary>
        public float[] FogColor = new float[] { 132f / 255f, 115f / 255f, 112f / 255f };
        public float ParticleDensity = 1f;

        /// <summary>
        /// Scales the quantity, lifetime, size and alpha of each particle burst.
        /// </summary>
        public float SpireIntensity = 1f;

        public float InstabilityRadius = 5f;
        public float InstabilityStrength = 0.8f;
        public float InstabilityMultiplier = 2f;
        public float InstabilityVerticalFactor = 0.1f;
        public float InstabilityVerticalMin = 5f;

        /// <summary>
        /// An empty array turns mob spawning off, because TrySpawnMobs returns at once.
        /// </summary>
        private AssetLocation[] spawnMobCodes = [];
        /// <summary>
        /// Rolled once per 100 ms server tick while under the cap. At 0.005 a roll succeeds on
        /// average once every 200 ticks, about 20 seconds.
        /// </summary>
        private double spawnChancePerTick = 0.005;
        private int maxSpawnedMobs = 3;
        public float MobSpawnRadius = 5f;
        private readonly CollisionTester collisionTester = new();
        /// <summary>
        /// Entity ids of mobs spawned by this spire, which count toward maxSpawnedMobs. The list is
        /// saved and pruned of dead or missing entities before each spawn check.
        /// </summary>
        private readonly List<long> spawnedMobIds = [];

        // Devastation growth
        private double devGrowthChancePerAttempt = 0.02;
        private int devGrowthAttemptsPerInterval = 1;
        private double devGrowthIntervalGameHours = 0.25;
        private float devGrowthRadius = 5f;
        private double lastDevGrowthHours = 0;
        /// <summary>
        /// Ids of every registered block whose code path starts with "devastatedsoil". It stays
        /// null when there are none, and then soil is no longer converted.
        /// </summary>
        private int[] devastatedSoilBlockIds;
        private static readonly string[] DevGrowthVariants = { "shard", "shrike", "thorns", "bush" };
        // ─── Aging ────────────────────────────────────────────────────────────────
        private double spawnTimeHours;
        /// <summary>
        /// Zero turns aging off, as does a missing convert target.
        /// </summary>
        private float ageHoursToConvert;
        private AssetLocation convertBlockLoc;
        private float ageFailureChance; // chance per aging cycle to reset instead of converting


        // ─── IRiftFogSource ──────────────────────────────────────────────────────
        ICoreAPI IRiftFogSource.Api => Api;
        BlockPos IRiftFogSource.Pos => Pos;
        float IRiftFogSource.Radius => Radius;
        float IRiftFogSource.FogDensity => FogDensity;
        float IRiftFogSource.ParticleDensity => ParticleDensity;
        float[] IRiftFogSource.FogColor => FogColor;

        // ─── IRenderer ───────────────────────────────────────────────────────────
        public double RenderOrder => 0.5;
        public int RenderRange => 40;

        private ICoreClientAPI capi;
        private float particleCounter;
        /// <summary>
        /// Seconds of frame time between particle bursts.
        /// </summary>
        private const float ParticleInterval = 0.35f;
        /// <summary>
        /// Set in Initialize, so OnRenderFrame does nothing before the block entity is set up.
        /// </summary>
        private bool started;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            started = true;

            // ─── Server ──────────────────────────────────────────
            if (api.Side == EnumAppSide.Server)
            {
                // This is set only when no value was loaded yet. MarkDirty marks the new value for
                // saving.
                if (spawnTimeHours <= 0) { spawnTimeHours = Api.World.Calendar.TotalHours; MarkDirty(); }
                // Starts the devastation-growth interval from the current time.
                lastDevGrowthHours = Api.World.Calendar.TotalHours;
                tickListenerId = api.Event.RegisterGameTickListener(OnServerTick, 100);

                var devList = new System.Collections.Generic.List<int>();
                // Searches the whole block registry once per initialize to collect the devastated
                // soil variants.
                foreach (var block in Api.World.Blocks)
                    if (block?.Code?.Path?.StartsWith("devastatedsoil") == true)
                        devList.Add(block.BlockId);
                devastatedSoilBlockIds = devList.Count > 0 ? devList.ToArray() : null;
            }

            // Runs on both sides: the client needs the fog and particle values, and the server
            // needs the aging, spawning, instability and growth settings.
            LoadAttributesFromBlock();

            // ─── Client ──────────────────────────────────────────
            if (api.Side == EnumAppSide.Client)
            {
                capi = api as ICoreClientAPI;

                // Register with the fog system if it is loaded
                try
                {
                    // Errors are caught, so a missing fog system only skips fog registration and
                    // does not stop initialization.
                    var sys = capi.ModLoader.GetModSystem<ModSystemSyreraBehaviors>(true);

                    sys?.RiftFogSystemInstance?.RegisterSpire(this);
                }
                catch { }

                // Registered under the name "spireparticles". OnBlockRemoved, OnBlockUnloaded and
                // Dispose unregister it.
                capi.Event.RegisterRenderer(this, EnumRenderStage.Before, "spireparticles");
                renderActive = true;
            }
        }

        public void OnRenderFrame(float dt, EnumRenderStage stage)
        {
            if (!renderActive || capi == null || !started) return;

            // Frame time adds up until 0.35 s has passed. Then one burst is sent and the counter
            // restarts at zero, dropping any leftover time.
            particleCounter += dt;
            if (particleCounter < ParticleInterval) return;
            particleCounter = 0f;

            // Uses the height of the first collision box, or 2 when the call gives null.
            float h = base.Block.GetCollisionBoxes(Api.World.BlockAccessor, Pos)?[0]?.YSize ?? 2f;
            // Particles start at 70% of that height over the centre of the block.
            var blockTop = Pos.ToVec3d().Add(0.5, h * 0.7, 0.5);

            // With intensity 1, each burst has 1 to 2 particles ((int)1.5 = 1 extra), a life of
            // 3.0, a size of 0.08–0.27 and an alpha of 80. They drift upward, fade quadratically
            // and ignore terrain.
            var particleProps = new SimpleParticleProperties
            {
                MinPos = blockTop.AddCopy(-0.4, 0, -0.4),
                AddPos = new Vec3d(0.8, 0.6, 0.8),
                MinVelocity = new Vec3f(-0.05f, 0.08f, -0.05f),
                AddVelocity = new Vec3f(0.10f, 0.12f, 0.10f),
                MinQuantity = 1f,
                AddQuantity = (int)(SpireIntensity * 1.5f),
                LifeLength = 2.2f + SpireIntensity * 0.8f,
                GravityEffect = -0.02f,
                MinSize = 0.08f,
                MaxSize = 0.22f + SpireIntensity * 0.05f,
                Color = ColorUtil.ToRgba(
                    (int)(50 + 30 * SpireIntensity),
                    (int)(FogColor[0] * 255),
                    (int)(FogColor[1] * 255),
                    (int)(FogColor[2] * 255)),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.9f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.2f),
                SelfPropelled = false,
                WithTerrainCollision = false
            };

            capi.World.SpawnParticles(particleProps);
        }


        /// <summary>
        /// Each section is optional, and every missing key keeps the field's current value.
        /// </summary>
        private void LoadAttributesFromBlock()
        {
            var attrs = Block?.Attributes;
            if (attrs == null) return;

            var riftFog = attrs["riftFog"];
            if (riftFog != null)
            {
                Radius = riftFog["radius"].AsFloat(Radius);
                FogDensity = riftFog["fogDensity"].AsFloat(FogDensity);

                var colArr = riftFog["fogColor"].AsArray<float>();
                // Arrays with fewer than three entries are ignored, and entries after the third
                // are dropped.
                if (colArr != null && colArr.Length >= 3)
                    FogColor = new[] { colArr[0], colArr[1], colArr[2] };

                ParticleDensity = riftFog["particleDensity"].AsFloat(ParticleDensity);
            }

            var spireParticles = attrs["spireParticles"];
            if (spireParticles != null)
            {
                SpireIntensity = spireParticles["intensity"].AsFloat(SpireIntensity);
            }

            var inst = attrs["instability"];
            if (inst != null)
            {
                InstabilityRadius = inst["radius"].AsFloat(InstabilityRadius);
                InstabilityStrength = inst["strength"].AsFloat(InstabilityStrength);
                InstabilityMultiplier = inst["multiplier"].AsFloat(InstabilityMultiplier);
                InstabilityVerticalFactor = inst["verticalFactor"].AsFloat(InstabilityVerticalFactor);
                InstabilityVerticalMin = inst["verticalLimitMin"].AsFloat(InstabilityVerticalMin);
            }

            var spawning = attrs["spawning"];
            if (spawning != null)
            {
                // If "entities" is missing or gives null, the existing list is kept.
                spawnMobCodes = spawning["entities"]?.AsObject<AssetLocation[]>() ?? spawnMobCodes;
                MobSpawnRadius = spawning["radius"].AsFloat(MobSpawnRadius);
                spawnChancePerTick = spawning["chancePerTick"].AsDouble(spawnChancePerTick);
                maxSpawnedMobs = spawning["maxActive"].AsInt(maxSpawnedMobs);
            }

            // An "aging" section takes priority. Without it, the flat keys are read, and these
            // default to 0, which turns aging off.
            var aging = attrs["aging"];
            if (aging != null)
            {
                ageHoursToConvert = aging["hoursToConvert"].AsFloat(ageHoursToConvert);
                ageFailureChance = aging["failureChance"].AsFloat(ageFailureChance);
                var to = aging["convertTo"]?.AsString();
                if (!string.IsNullOrEmpty(to)) convertBlockLoc = new AssetLocation(to);
            }
            else
            {
                // backward compatibility
                ageHoursToConvert = attrs["ageHoursToConvert"]?.AsFloat(0) ?? 0;
                ageFailureChance = attrs["ageFailureChance"]?.AsFloat(0) ?? 0;
                var to = attrs["convertBlock"]?.AsString();
                if (!string.IsNullOrEmpty(to)) convertBlockLoc = new AssetLocation(to);
            }

            var devGrowth = attrs["devastationGrowth"];
            if (devGrowth != null)
            {
                devGrowthChancePerAttempt = devGrowth["chancePerAttempt"].AsDouble(devGrowthChancePerAttempt);
                devGrowthAttemptsPerInterval = devGrowth["attemptsPerInterval"].AsInt(devGrowthAttemptsPerInterval);
                devGrowthIntervalGameHours = devGrowth["intervalGameHours"].AsDouble(devGrowthIntervalGameHours);
                devGrowthRadius = devGrowth["radius"].AsFloat(devGrowthRadius);
            }
        }

        private void OnServerTick(float dt)
        {
            // Aging runs first. Once the age is reached, the tick returns after the roll, so
            // instability, spawning and growth are skipped for that tick.
            if (ageHoursToConvert > 0 && convertBlockLoc != null)
            {
                // For example, spawned at hour 100 with hoursToConvert 48, the roll happens on
                // every tick from hour 148.
                if (Api.World.Calendar.TotalHours - spawnTimeHours >= ageHoursToConvert)
                {
                    if (Api.World.Rand.NextDouble() < ageFailureChance)
                    {
                        // A failed roll restarts the clock, so a full aging period must pass
                        // again.
                        spawnTimeHours = Api.World.Calendar.TotalHours;
                        MarkDirty();
                    }
                    else
                    {
                        ConvertToAgedBlock();
                    }
                    return;
                }
            }

            // Effects are centred half a block in and one block above the spire's base position.
            var center = Pos.ToVec3d().Add(0.5, 1.0, 0.5);

            ApplyInstability(center, dt);

            TrySpawnMobs(center);

            double now = Api.World.Calendar.TotalHours;
            // Elapsed game hours are checked, so the default 0.25 gives at most one growth cycle
            // per quarter game hour, however often the server ticks.
            if (now - lastDevGrowthHours >= devGrowthIntervalGameHours)
            {
                lastDevGrowthHours = now;
                TrySeedDevastationGrowth(center);
            }
        }

        /// <summary>
        /// Each attempt picks a random column in a disc around the centre and scans down for the
        /// first non-air block. A solid non-liquid block that is plain soil becomes devastated soil
        /// with no planting. Devastated soil gets a devgrowth block if the roll succeeds, and the
        /// first success ends the cycle.
        /// </summary>
        private void TrySeedDevastationGrowth(Vec3d center)
        {
            if (Api.Side != EnumAppSide.Server) return;
            IBlockAccessor ba = Api.World.BlockAccessor;

            for (int outer = 0; outer < devGrowthAttemptsPerInterval; outer++)
            {
                double angle = Api.World.Rand.NextDouble() * GameMath.TWOPI;
                // Taking the square root spreads the points evenly over the disc's area instead of
                // bunching them near the centre.
                double r = Math.Sqrt(Api.World.Rand.NextDouble()) * devGrowthRadius;
                int x = (int)Math.Round(center.X + Math.Cos(angle) * r);
                int z = (int)Math.Round(center.Z + Math.Sin(angle) * r);

                // The scan starts devGrowthRadius above the centre. With radius 5 it starts at
                // Pos.Y+6 and checks 11 blocks, down to Pos.Y-4.
                int y = (int)(center.Y + devGrowthRadius);
                var pos = new BlockPos(x, y, z);
                BlockPos plantPos = null;

                bool blocked = false;
                bool soilFound = false;

                // Phase 1: scan down the column
                for (int i = 0; i <= 2 * devGrowthRadius; i++)
                {
                    // Leaving the world ends the scan, and the attempt then fails because no soil
                    // was found.
                    if (!ba.IsValidPos(pos)) break;

                    Block b = ba.GetBlock(pos);
                    if (b == null || b.Id == 0)
                    {
                        pos.Y--;
                        continue;
                    }

                    // Hard blockers
                    if (b.BlockMaterial == EnumBlockMaterial.Liquid || b.BlockMaterial == EnumBlockMaterial.Lava)
                    {
                        blocked = true;
                        break;
                    }
                    if (b.Code?.Path == "muddygravel")
                    {
                        blocked = true;
                        break;
                    }
                    if (b.Code?.Path.StartsWith("sandwavy-") == true)
                    {
                        blocked = true;
                        break;
                    }

                    // Existing plant (replaceable)? Remember it as the planting spot
                    if (b.Replaceable >= 6000)
                    {
                        // Every replaceable block passed is recorded, so plantPos ends up as the
                        // lowest one directly above the solid block found.
                        plantPos = pos.Copy();
                        pos.Y--;
                        continue;
                    }

                    // Found top solid block
                    string bp = b.Code?.Path ?? "";

                    // Convert plain soil to devastated soil
                    if (b.BlockMaterial == EnumBlockMaterial.Soil && !bp.Contains("devastatedsoil"))
                    {
                        // The column is converted but not planted on this attempt, because
                        // soilFound stays false. Planting needs a later attempt to land on this
                        // column.
                        if (devastatedSoilBlockIds != null && devastatedSoilBlockIds.Length > 0)
                        {
                            int soilId = devastatedSoilBlockIds[Api.World.Rand.Next(devastatedSoilBlockIds.Length)];
                            ba.SetBlock(soilId, pos);
                            ba.MarkBlockDirty(pos);
                        }
                        break;
                    }

                    // If it's already devastated soil: try to plant
                    if (bp.Contains("devastatedsoil"))
                    {
                        // This is the only place soilFound is set. It means pos is the devastated
                        // soil block.
                        soilFound = true;
                    }
                    else
                    {
                        // Not soil and not covered by plant: nothing to plant on
                        break;
                    }

                    break;
                }

                if (blocked) continue;
                if (!soilFound) continue;

                // Place on top of soil, or on existing plant
                BlockPos target = plantPos ?? pos.UpCopy(); // plant position

                // Must be air-like at target
                Block existing = ba.GetBlock(target);
                // A recorded plantPos already passes this test. Above bare soil, the block over it
                // must be air or replaceable.
                if (existing == null || existing.Id == 0 || existing.Replaceable >= 6000)
                {
                    // Roll the growth chance for this attempt
                    if (Api.World.Rand.NextDouble() > devGrowthChancePerAttempt) continue;

                    // Pick a random devgrowth variant
                    string variant = DevGrowthVariants[Api.World.Rand.Next(DevGrowthVariants.Length)];
                    // The code is formed as, for example, "game:devgrowth-thorns". If a variant is
                    // not registered, the attempt is used up without placing anything.
                    var loc = new AssetLocation("game:devgrowth-" + variant);
                    Block growth = Api.World.GetBlock(loc);
                    if (growth != null)
                    {
                        ba.SetBlock(growth.BlockId, target);
                        ba.MarkBlockDirty(target);
                        // Returning ends the whole cycle, so any remaining attempts are skipped
                        // after one placement.
                        return; // one success per cycle
                    }
                }
            }
        }

        private void ApplyInstability(Vec3d center, float dt)
        {
            // Finds candidates by horizontal radius and a vertical range. The exact cylinder test
            // below then filters them.
            var nearbyPlayers = Api.World.GetPlayersAround(center, InstabilityRadius, Math.Max(InstabilityRadius, Math.Max(InstabilityVerticalMin, InstabilityRadius * InstabilityVerticalFactor)));
            foreach (var plr in nearbyPlayers)
            {
                var ePlayer = plr.Entity;
                if (ePlayer == null || !ePlayer.Alive) continue;

                // Players without the temporal stability behaviour are not affected.
                var stabBehavior = ePlayer.GetBehavior<EntityBehaviorTemporalStabilityAffected>();
                if (stabBehavior == null) continue;

                double dx = ePlayer.Pos.X - center.X;
                double dz = ePlayer.Pos.Z - center.Z;
                double horizDist = Math.Sqrt(dx * dx + dz * dz);

                // With the defaults, radius 5 × factor 0.1 = 0.5 is raised to the minimum of 5
                // blocks.
                double verticalLimit = Math.Max(InstabilityVerticalMin, InstabilityRadius * InstabilityVerticalFactor);
                double vDist = Math.Abs(ePlayer.Pos.Y - center.Y);

                if (horizDist > InstabilityRadius || vDist > verticalLimit) continue;

                double closeness = 1.0 - (horizDist / InstabilityRadius);
                // Closeness is 1 at the centre and 0 at the edge. With the defaults, the drain is
                // 1.6·dt at the centre and 0.8·dt at the edge, which is 0.16 and 0.08 per 100 ms
                // tick.
                double drain = InstabilityStrength * (1.0 + closeness * (InstabilityMultiplier - 1)) * dt;
                stabBehavior.OwnStability -= drain;
            }
        }

        private void CleanupSpawnedList()
        {
            // Going backwards keeps RemoveAt from moving entries that have not been checked yet.
            // Entities that are dead or can no longer be found free their slots.
            for (int i = spawnedMobIds.Count - 1; i >= 0; i--)
            {
                var ent = Api.World.GetEntityById(spawnedMobIds[i]);
                if (ent == null || !ent.Alive)
                {
                    spawnedMobIds.RemoveAt(i);
                }
            }
        }

        private void TrySpawnMobs(Vec3d center)
        {
            if (spawnMobCodes.Length == 0) return;

            CleanupSpawnedList();

            // The cap is checked before the chance roll, so a full spire does not use a roll.
            if (spawnedMobIds.Count >= maxSpawnedMobs) return;
            if (Api.World.Rand.NextDouble() > spawnChancePerTick) return;

            // The disc radius used for spawning is MobSpawnRadius itself.
            double squaredRadius = MobSpawnRadius;

            int attempts = 12;
            // After a successful spawn the loop continues until the cap is reached, so one
            // successful roll can spawn several mobs within the 12 tries.
            while (attempts-- > 0 && spawnedMobIds.Count < maxSpawnedMobs)
            {
                AssetLocation loc = spawnMobCodes[Api.World.Rand.Next(spawnMobCodes.Length)];
                EntityProperties type = Api.World.GetEntityType(loc);
                if (type == null) continue;

                double angle = Api.World.Rand.NextDouble() * GameMath.TWOPI;
                double r = Math.Sqrt(Api.World.Rand.NextDouble()) * squaredRadius;

                var spawnPos = new Vec3d(
                    center.X + Math.Cos(angle) * r,
                    center.Y + 4.0,
                    center.Z + Math.Sin(angle) * r
                );

                var blockPos = new BlockPos((int)spawnPos.X, (int)spawnPos.Y, (int)spawnPos.Z);
                IBlockAccessor ba = Api.World.BlockAccessor;

                // The block position and the exact spawn position drop together while the block
                // below is air.
                while (blockPos.Y > 0 && ba.GetBlock(blockPos.DownCopy()).Id == 0)
                {
                    blockPos.Y--;
                    spawnPos.Y--;
                }
                if (!ba.IsValidPos(blockPos)) continue;

                Block below = ba.GetBlock(blockPos.DownCopy());
                // Mobs never spawn over liquid.
                if (below == null || below.LiquidLevel > 0) continue;

                // The spawn box is grown by 0.1 on every side except the bottom, so a mob touching
                // the floor still counts as free.
                Cuboidf box = type.SpawnCollisionBox.OmniNotDownGrowBy(0.1f);
                if (collisionTester.IsColliding(this.Api.World.BlockAccessor, box, spawnPos, false))
                    continue;

                SpawnEntity(type, spawnPos);
            }
        }

        private void SpawnEntity(EntityProperties type, Vec3d p)
        {
            Entity entity = Api.World.ClassRegistry.CreateEntity(type);
            // The yaw is random, the server position is copied from the client position, and the
            // fall origin is set to the spawn point.
            entity.Pos.SetPosWithDimension(p);
            entity.Pos.SetYaw((float)Api.World.Rand.NextDouble() * GameMath.TWOPI);
            entity.ServerPos.SetFrom(entity.Pos);
            entity.PositionBeforeFalling.Set(p);
            // The "origin" attribute records that this spire spawned the entity.
            entity.Attributes.SetString("origin", "riftspire");

            Api.World.SpawnEntity(entity);
            // Recording the id is what makes this mob count toward maxSpawnedMobs.
            spawnedMobIds.Add(entity.EntityId);

            if (entity is EntityAgent agent) agent.HerdId = 0;
        }

        /// <summary>
        /// If the target block is not registered, nothing changes. The aging check then repeats on
        /// later ticks.
        /// </summary>
        private void ConvertToAgedBlock()
        {
            var block = Api.World.GetBlock(convertBlockLoc);
            if (block != null) Api.World.BlockAccessor.SetBlock(block.BlockId, Pos);
        }

        /// <summary>
        /// Only the timers and the spawned-mob ids are saved. Every other setting is read again
        /// from the block attributes.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetDouble("spawnTimeHours", spawnTimeHours);
            tree.SetDouble("lastDevGrowthHours", lastDevGrowthHours);
            tree["spawnedMobIds"] = new LongArrayAttribute(spawnedMobIds.ToArray());
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
        {
            base.FromTreeAttributes(tree, world);
            spawnTimeHours = tree.GetDouble("spawnTimeHours", spawnTimeHours);
            lastDevGrowthHours = tree.GetDouble("lastDevGrowthHours", lastDevGrowthHours);

            // The list is cleared first, so loading again does not duplicate ids.
            spawnedMobIds.Clear();
            if (tree["spawnedMobIds"] is LongArrayAttribute arr) spawnedMobIds.AddRange(arr.value);
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(byPlayer);

            // Server: once disturbed (broken), revert to the Rift Spire Marker
            if (Api.Side == EnumAppSide.Server)
            {
                var markerLoc = new AssetLocation("syrerabehaviors:riftspiremarker");
                var marker = Api.World.GetBlock(markerLoc);
                if (marker != null)
                {
                    var pos = Pos.Copy(); var api = Api;
                    // Pos and Api are copied into locals for the closure. The zero-delay callback
                    // places the marker after the current break handling instead of during it.
                    api.Event.RegisterCallback(_ => { api.World.BlockAccessor.SetBlock(marker.BlockId, pos); api.World.BlockAccessor.MarkBlockDirty(pos); }, 0);
                }
            }
        }

        public override void OnBlockRemoved()
        {
            // The client stops drawing particles here. Cleanup then handles the tick listener and
            // the fog registration on the matching side.
            if (Api?.Side == EnumAppSide.Client)
            {
                renderActive = false;
                capi?.Event.UnregisterRenderer(this, EnumRenderStage.Before);
            }
            Cleanup();
            base.OnBlockRemoved();
        }

        public override void OnBlockUnloaded()
        {
            if (Api?.Side == EnumAppSide.Client)
            {
                renderActive = false;
                capi?.Event.UnregisterRenderer(this, EnumRenderStage.Before);
            }
            Cleanup();
            base.OnBlockUnloaded();
        }

        private void Cleanup()
        {
            // Zeroing the id makes later calls to Cleanup skip unregistering the listener again.
            if (Api?.Side == EnumAppSide.Server && tickListenerId != 0)
            {
                Api.Event.UnregisterGameTickListener(tickListenerId);
                tickListenerId = 0;
            }

            if (Api?.Side == EnumAppSide.Client)
            {
                try
                {
                    var sys = (Api as ICoreClientAPI)?.ModLoader.GetModSystem<ModSystemSyreraBehaviors>(true);
                    // If the mod system is missing, this returns early with nothing to unregister.
                    if (sys == null) return;

                    sys.RiftFogSystemInstance?.UnregisterSpire(this);
                }
                catch { }
            }
        }

        /// <summary>
        /// Renderer teardown: unregisters from the render stage, drops the client API reference and
        /// runs the shared cleanup.
        /// </summary>
        public void Dispose()
        {
            capi?.Event.UnregisterRenderer(this, EnumRenderStage.Before);
            capi = null;
            Cleanup();
        }
    }
}
