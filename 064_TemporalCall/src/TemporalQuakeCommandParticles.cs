/*
 * Produces client-side dust for a tremor: scattered ground cells near a point each throw up one
 * block-tinted cube particle, and on soil or sand there is a rare chance of a quad particle as
 * well. Init builds two reusable particle templates and must run before Trigger, which otherwise
 * returns without doing anything. Trigger scans the ground per cell and, through SpawnOne, queues
 * delayed spawns in a shared list. A 10 ms tick listener, registered only while the queue has
 * entries, counts delays down, sends due entries through SpawnPending and unregisters itself once
 * the queue is empty. Dispose clears the listener, the queue and the templates.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace TemporalCall
{
    /// <summary>
    /// Client-side: ground particles for a tremor spawn as cube-model particles (thrown upward, tinted by the ground block),
    /// and a small rare subset on soil or sand spawn as quad-model particles.
    /// </summary>
    internal static class TemporalQuakeCommandParticles
    {
        /// <summary>
        /// Set by Init and nulled by Dispose; every entry point checks it first, so calls made
        /// outside an Init/Dispose pair do nothing.
        /// </summary>
        private static ICoreClientAPI? capi;
        /// <summary>
        /// One shared template whose Color, basePos and baseVelocity SpawnPending overwrites just
        /// before each spawn call, so its per-particle fields always hold the last queued entry's
        /// values.
        /// </summary>
        private static AdvancedParticleProperties? cubeProps;
        private static AdvancedParticleProperties? quadProps;
        /// <summary>Horizontal radius in blocks (square grid + extra jitter).</summary>
        private const int RadiusBlocks = 20;
        /// <summary>
        /// These bounds count ground cells that find terrain, not particles emitted.
        /// </summary>
        private const int CountMin = 260;
        private const int CountMax = 520;
        private const int BurstsPerCellMin = 1;
        private const int BurstsPerCellMax = 1;
        private const int QuantityPerBurstMin = 1;
        private const int QuantityPerBurstMax = 1;
        /// <summary>
        /// The scan covers startY down to startY - 48, which is 49 blocks in all.
        /// </summary>
        private const int MaxScanDown = 48;
        /// <summary>
        /// Caps random cell picks at target * 35, e.g. 260 * 35 = 9100, so the loop ends even when
        /// few cells have ground.
        /// </summary>
        private const int MaxAttemptsMul = 35;
        /// <summary>
        /// Spreads the base position by ±0.7 blocks around the cell centre.
        /// </summary>
        private const double BaseSpawnJitterXZ = 1.4;
        private const float PerParticleOffsetXZ = 0.65f;
        private const float PerParticleOffsetY = 0.06f;
        private const float BaseVelJitterXZ = 0.65f;
        private const float UpVelMin = 2.5f;
        private const float UpVelMax = 2f;
        private const int SpawnDelayMinMs = 0;
        /// <summary>
        /// Each queued spawn waits a random 0..900 ms, inclusive, so one burst rolls out over up to
        /// about a second.
        /// </summary>
        private const int SpawnDelayMaxMs = 900;
        /// <summary>
        /// Chance per resolved soil or sand cell, so roughly one cell in a hundred also gets quads.
        /// </summary>
        private const double QuadSpawnChance = 0.01;
        private const int QuadQuantityPerBurstMin = 1;
        private const int QuadQuantityPerBurstMax = 5;
        private const double QuadSpawnJitterXZ = 1d;
        private const float QuadBaseVelJitterXZ = 0.35f;
        private const float QuadUpVelMin = 2f;
        private const float QuadUpVelMax = 3.5f;
        private const float QuadGravity = 0.15f;
        private const float QuadLifeLength = 2f;
        private const float QuadSizeMin = 0.3f;
        private const float QuadSizeMax = 0.55f;
        /// <summary>
        /// Mixed into the seed so that repeated triggers with the same seed and centre still give
        /// different patterns; Dispose never resets it.
        /// </summary>
        private static int triggerCounter;
        /// <summary>
        /// Reused by every ground scan so no position object is created per probed block; only the
        /// final hit is copied into a new BlockPos.
        /// </summary>
        private static readonly BlockPos scanPos = new BlockPos(0, 0, 0);
        /// <summary>
        /// Holds spawns waiting for their delay; SpawnOne adds to it, OnSpawnTick drains it and
        /// Dispose clears it.
        /// </summary>
        private static readonly List<PendingSpawn> pendingSpawns = new List<PendingSpawn>(1024);
        /// <summary>
        /// Zero means no tick listener is registered; EnsureSpawnTick, OnSpawnTick and Dispose all
        /// rely on that.
        /// </summary>
        private static long spawnTickListenerId;

        /// <summary>
        /// A value type, so OnSpawnTick must write a changed copy back into the list for the
        /// reduced delay to persist.
        /// </summary>
        private struct PendingSpawn
        {
            public float DelayMs;
            public int Color;
            public double BaseX;
            public double BaseY;
            public double BaseZ;
            public float VelX;
            public float VelY;
            public float VelZ;
            public bool IsQuad;
        }

        public static void Init(ICoreClientAPI api)
        {
            // Calling Dispose first drops any listener and pending spawns left by an earlier Init,
            // so calling Init again does not leave two listeners running.
            Dispose();
            capi = api;
            const float QuantityMin = 1f;
            const float QuantityMax = 1f;
            // With min and max both 1 the average is 1 and the spread is 0, so each cube spawn
            // call emits exactly one particle.
            float quantityAvg = (QuantityMin + QuantityMax) * 0.5f;
            float quantityRange = (QuantityMax - QuantityMin) * 0.5f;

            // Color, basePos and baseVelocity are left unset here because SpawnPending fills them
            // for every queued entry.
            cubeProps = new AdvancedParticleProperties
            {
                HsvaColor = null,
                Color = -1,
                ParticleModel = EnumParticleModel.Cube,
                Quantity = NatFloat.createUniform(quantityAvg, quantityRange),
                LifeLength = NatFloat.createUniform(0.2f, 0f),
                GravityEffect = NatFloat.createUniform(1.5f, 0f),
                Size = NatFloat.createUniform(0.5f, QuadSizeMin),
                PosOffset = new[]
                {
                    NatFloat.createUniform(0f, PerParticleOffsetXZ),
                    NatFloat.createUniform(0f, PerParticleOffsetY),
                    NatFloat.createUniform(0f, PerParticleOffsetXZ)
                },
                Velocity = new[]
                {
                    NatFloat.createUniform(0f, 0f),
                    NatFloat.createUniform(0f, 0f),
                    NatFloat.createUniform(0f, 0f)
                },
                TerrainCollision = true,
                SelfPropelled = false,
                ColorByBlock = false,
                SwimOnLiquid = true
            };

            const float QuadQuantityMin = QuadQuantityPerBurstMin;
            const float QuadQuantityMax = QuadQuantityPerBurstMax;
            // Average 3 with spread 2 gives quad quantities from 1 to 5.
            float quadQuantityAvg = (QuadQuantityMin + QuadQuantityMax) * 0.5f;
            float quadQuantityRange = (QuadQuantityMax - QuadQuantityMin) * 0.5f;
            // Average 0.425 with spread 0.125 gives quad sizes from 0.3 to 0.55.
            float quadSizeAvg = (QuadSizeMin + QuadSizeMax) * 0.5f;
            float quadSizeRange = (QuadSizeMax - QuadSizeMin) * 0.5f;

            quadProps = new AdvancedParticleProperties
            {
                HsvaColor = null,
                Color = -1,
                ParticleModel = EnumParticleModel.Quad,
                Quantity = NatFloat.createUniform(quadQuantityAvg, quadQuantityRange),
                LifeLength = NatFloat.createUniform(QuadLifeLength, 0f),
                GravityEffect = NatFloat.createUniform(QuadGravity, 0f),
                Size = NatFloat.createUniform(quadSizeAvg, quadSizeRange),
                PosOffset = new[]
                {
                    NatFloat.createUniform(0f, PerParticleOffsetXZ),
                    NatFloat.createUniform(0f, PerParticleOffsetY),
                    NatFloat.createUniform(0f, PerParticleOffsetXZ)
                },
                Velocity = new[]
                {
                    NatFloat.createUniform(0f, 0f),
                    NatFloat.createUniform(0f, 0f),
                    NatFloat.createUniform(0f, 0f)
                },
                TerrainCollision = true,
                WindAffectednes = 3f,
                WindAffectednesAtPos = 1f,
                SelfPropelled = false,
                ColorByBlock = false,
                SwimOnLiquid = true
            };
        }

        /// <summary>Spawn particles for tremor trigger over a square ground grid (each cell picks ground on the client).</summary>
        public static void Trigger(int centerX, int centerY, int centerZ, int seed)
        {
            // Both fields are null before Init and after Dispose.
            if (capi == null || cubeProps == null)
            {
                return;
            }

            // Pre-increment gives the first trigger the value 1 and gives later triggers new
            // values.
            int tc = ++triggerCounter;
            int h = seed;
            h = h * 397 ^ centerX * 73856093;
            h = h * 397 ^ centerY * 19349663;
            h = h * 397 ^ centerZ * 83492791;
            h ^= tc * unchecked((int)0x9e3779b9);
            // Every random pick for this trigger comes from this one generator, so the same seed,
            // centre and counter reproduce the same layout.
            var rand = new Random(h);

            int target = rand.Next(CountMin, CountMax + 1); // 260..520 inclusive

            int spawned = 0;
            // Each cell is tried at most once per trigger, whether or not it found ground.
            var usedKeys = new HashSet<long>();

            int maxAttempts = target * MaxAttemptsMul;
            // The grid is 41 by 41 = 1681 cells, which is more than the largest target of 520, so
            // a full target can be reached when enough cells have ground.
            for (int attempt = 0; attempt < maxAttempts && spawned < target; attempt++)
            {
                int dx = rand.Next(-RadiusBlocks, RadiusBlocks + 1);
                int dz = rand.Next(-RadiusBlocks, RadiusBlocks + 1);
                int bx = centerX + dx;
                int bz = centerZ + dz;
                // The uint cast keeps a negative bz from sign-extending into the high half. For
                // example, bz = -1 fills only the low 32 bits with 0xFFFFFFFF, so bx stays intact
                // above it.
                long key = ((long)bx << 32) | (uint)bz;
                if (!usedKeys.Add(key))
                {
                    continue;
                }

                // Cells with no usable ground within the scan range still use up an attempt and a
                // used key.
                if (!TryResolveGroundBlock(bx, centerY, bz, out BlockPos groundPos, out Block? groundBlock))
                {
                    continue;
                }

                int perBlock = rand.Next(BurstsPerCellMin, BurstsPerCellMax + 1);
                for (int k = 0; k < perBlock; k++)
                {
                    SpawnOne(groundPos, groundBlock!, rand);
                }

                // The count rises once per resolved cell, not once per particle.
                spawned++;
            }
        }

        /// <summary>Scan downward for terrain; skips plants, liquids, loose stone, clutter and rubble.</summary>
        private static bool TryResolveGroundBlock(int x, int startY, int z, out BlockPos groundPos, out Block? groundBlock)
        {
            groundPos = null!;
            groundBlock = null;
            if (capi == null)
            {
                return false;
            }

            // X and Z stay fixed for the whole column; only Y changes in the loop.
            scanPos.X = x;
            scanPos.Z = z;
            for (int dy = 0; dy <= MaxScanDown; dy++)
            {
                int y = startY - dy;
                scanPos.Y = y;
                Block b = capi.World.BlockAccessor.GetBlock(scanPos);
                // Blocks with id 0 are passed over, so the scan falls through empty space until it
                // reaches something.
                if (b.Id == 0)
                {
                    continue;
                }

                // Filtered blocks are stepped through rather than ending the scan, so the ground
                // under grass, water, loose stones or clutter is found instead.
                if (IsPlantMaterial(b) || IsLiquidMaterial(b) || IsLooseStone(b) || IsClutterBlock(b))
                {
                    continue;
                }

                // A new position is returned because scanPos is overwritten by the next call.
                groundPos = new BlockPos(x, y, z);
                groundBlock = b;
                return true;
            }

            // Reached when all 49 probed blocks were empty or filtered.
            return false;
        }

        private static bool IsClutterBlock(Block block)
        {
            try
            {
                // A block with no code gets an empty path and so is never counted as clutter; any
                // exception also means not clutter.
                string code = block.Code?.Path ?? string.Empty;
                return code.IndexOf("clutter", StringComparison.OrdinalIgnoreCase) >= 0
                    || code.IndexOf("rubble", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsPlantMaterial(Block block)
        {
            try
            {
                // Matches on the enum's name text; on any exception the block is treated as ground
                // rather than plant.
                string m = block.BlockMaterial!.ToString();
                return m.Equals("Plant", StringComparison.OrdinalIgnoreCase)
                    || m.Equals("Leaves", StringComparison.OrdinalIgnoreCase)
                    || m.Equals("Leaf", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private static bool IsLiquidMaterial(Block block)
        {
            try
            {
                // Substring matching, so any material name containing Liquid or Water is skipped.
                string m = block.BlockMaterial!.ToString();
                return m.IndexOf("Liquid", StringComparison.OrdinalIgnoreCase) >= 0
                    || m.IndexOf("Water", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Loose stone / rock (path contains "loosestone").</summary>
        private static bool IsLooseStone(Block block)
        {
            try
            {
                string code = block.Code?.Path ?? string.Empty;
                return code.IndexOf("loosestone", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch
            {
                return false;
            }
        }

        private static void EnsureSpawnTick()
        {
            if (capi == null)
            {
                return;
            }

            // A listener is already running, and it will pick up the newly queued entries.
            if (spawnTickListenerId != 0)
            {
                return;
            }

            // Fires roughly every 10 ms; OnSpawnTick removes the listener itself once the queue is
            // empty.
            spawnTickListenerId = capi.Event.RegisterGameTickListener(OnSpawnTick, 10);
        }

        private static void OnSpawnTick(float dt)
        {
            if (capi == null || cubeProps == null)
            {
                return;
            }

            // Self-unregisters on the first tick that finds nothing queued, so an idle client
            // keeps no listener.
            if (pendingSpawns.Count == 0)
            {
                if (spawnTickListenerId != 0)
                {
                    capi.Event.UnregisterGameTickListener(spawnTickListenerId);
                    spawnTickListenerId = 0;
                }

                return;
            }

            float dtMs = dt * 1000f;
            // Walking backward means the swap-remove only pulls in an entry from an index this
            // tick has already visited, so no entry is skipped or counted down twice.
            for (int i = pendingSpawns.Count - 1; i >= 0; i--)
            {
                var ps = pendingSpawns[i];
                // Example: a 25 ms delay with 10 ms ticks becomes 15, then 5, then -5, so it
                // spawns on the third tick.
                ps.DelayMs -= dtMs;
                if (ps.DelayMs > 0f)
                {
                    // Writes the struct copy back; without it the reduced delay would be lost.
                    pendingSpawns[i] = ps;
                    continue;
                }

                SpawnPending(ps);
                // Swap-remove: order does not matter for one-shot particles.
                int last = pendingSpawns.Count - 1;
                if (i != last)
                {
                    pendingSpawns[i] = pendingSpawns[last];
                }

                pendingSpawns.RemoveAt(last);
            }
        }

        private static void SpawnPending(PendingSpawn ps)
        {
            if (capi == null || cubeProps == null)
            {
                return;
            }

            // The cube check above still applies to quad entries, so quads never spawn without the
            // cube template.
            AdvancedParticleProperties? props = ps.IsQuad ? quadProps : cubeProps;
            if (props == null)
            {
                return;
            }

            // All per-entry fields are written before the spawn call, so leftover values from the
            // previous entry never leak into this one.
            props.Color = ps.Color;
            props.basePos.X = ps.BaseX;
            props.basePos.Y = ps.BaseY;
            props.basePos.Z = ps.BaseZ;
            props.baseVelocity.X = ps.VelX;
            props.baseVelocity.Y = ps.VelY;
            props.baseVelocity.Z = ps.VelZ;
            capi.World.SpawnParticles(props);
        }

        private static void SpawnOne(BlockPos groundPos, Block groundBlock, Random rand)
        {
            if (capi == null || cubeProps == null)
            {
                return;
            }

            // Colour is taken from the ground block's down face, or its first texture, while quads
            // sample the top face.
            int cubeColor = GetBlockRgbaColorDown(groundBlock, groundPos);
            // Cell centre plus jitter, e.g. with NextDouble 0.9: X + 0.5 + 0.4 * 1.4 = X + 1.06.
            double baseX = groundPos.X + 0.5 + (rand.NextDouble() - 0.5) * BaseSpawnJitterXZ;
            // Just above the ground block's top face, so terrain collision does not trap the
            // particle inside the block.
            double cubeBaseY = groundPos.Y + 1.01;
            double baseZ = groundPos.Z + 0.5 + (rand.NextDouble() - 0.5) * BaseSpawnJitterXZ;
            // Interpolates from UpVelMin toward UpVelMax, so the upward speed lies between the two
            // values.
            float cubeVelY = UpVelMin + (float)rand.NextDouble() * (UpVelMax - UpVelMin);
            // Gives horizontal drift of ±0.325.
            float cubeVelX = (float)((rand.NextDouble() - 0.5) * BaseVelJitterXZ);
            float cubeVelZ = (float)((rand.NextDouble() - 0.5) * BaseVelJitterXZ);
            // The upper bound is exclusive in Random.Next, hence the +1 to include 900.
            int cubeDelayMs = rand.Next(SpawnDelayMinMs, SpawnDelayMaxMs + 1);
            pendingSpawns.Add(new PendingSpawn
            {
                DelayMs = cubeDelayMs,
                Color = cubeColor,
                BaseX = baseX,
                BaseY = cubeBaseY,
                BaseZ = baseZ,
                VelX = cubeVelX,
                VelY = cubeVelY,
                VelZ = cubeVelZ,
                IsQuad = false
            });

            // Quad particles only spawn on soil and sand.
            if (quadProps != null && IsQuadParticleMaterial(groundBlock) && rand.NextDouble() < QuadSpawnChance)
            {
                // Uses the up face through the block's own colour sampler, unlike the cube colour.
                int quadColor = GetBlockRgbaColorUp(groundBlock, groundPos);
                // Tighter spread than cubes: ±0.5 block around the centre, with drift of ±0.175.
                double quadBaseX = groundPos.X + 0.5 + (rand.NextDouble() - 0.5) * QuadSpawnJitterXZ;
                double quadBaseY = groundPos.Y + 1.03;
                double quadBaseZ = groundPos.Z + 0.5 + (rand.NextDouble() - 0.5) * QuadSpawnJitterXZ;
                float quadVelY = QuadUpVelMin + (float)rand.NextDouble() * (QuadUpVelMax - QuadUpVelMin);
                float quadVelX = (float)((rand.NextDouble() - 0.5) * QuadBaseVelJitterXZ);
                float quadVelZ = (float)((rand.NextDouble() - 0.5) * QuadBaseVelJitterXZ);
                int quadDelayMs = rand.Next(SpawnDelayMinMs, SpawnDelayMaxMs + 1);
                pendingSpawns.Add(new PendingSpawn
                {
                    DelayMs = quadDelayMs,
                    Color = quadColor,
                    BaseX = quadBaseX,
                    BaseY = quadBaseY,
                    BaseZ = quadBaseZ,
                    VelX = quadVelX,
                    VelY = quadVelY,
                    VelZ = quadVelZ,
                    IsQuad = true
                });
            }

            // Called after queuing so a listener exists to drain the new entries.
            EnsureSpawnTick();
        }

        private static bool IsQuadParticleMaterial(Block block)
            => block.BlockMaterial == EnumBlockMaterial.Soil || block.BlockMaterial == EnumBlockMaterial.Sand;

        /// <summary>Samples one random atlas color from the block's down face (or its first texture), applies climate/season color maps
        /// and forces an opaque alpha.</summary>
        private static int GetBlockRgbaColorDown(Block block, BlockPos pos)
        {
            // -1 has every bit set; it is the same value the templates start with.
            if (capi == null || block.Textures == null || block.Textures.Count == 0)
            {
                return -1;
            }

            Vintagestory.API.Client.CompositeTexture? ct = null;
            // If there is no down texture, the first entry in the dictionary's enumeration order
            // is used.
            if (!block.Textures.TryGetValue(BlockFacing.DOWN.Code, out ct))
            {
                foreach (var v in block.Textures.Values)
                {
                    ct = v;
                    break;
                }
            }

            if (ct?.Baked == null)
            {
                return -1;
            }

            // Picks a random pixel colour from the baked texture's region of the block atlas.
            int color = capi.BlockTextureAtlas.GetRandomColor(ct.Baked.TextureSubId);
            // The colour maps are applied only when the block has at least one resolved, with the
            // sample's world position passed in.
            if (block.ClimateColorMapResolved != null || block.SeasonColorMapResolved != null)
            {
                color = capi.World.ApplyColorMapOnRgba(
                    block.ClimateColorMapResolved,
                    block.SeasonColorMapResolved,
                    color,
                    pos.X,
                    pos.Y,
                    pos.Z,
                    true);
            }

            // Forces full alpha only when the alpha byte is zero, e.g. 0x00336699 becomes
            // 0xFF336699; any nonzero alpha is kept.
            if ((color & unchecked((int)0xFF000000)) == 0)
            {
                color |= unchecked((int)0xFF000000);
            }

            return color;
        }

        /// <summary>Top surface color sample via <see cref="Block.GetRandomColor(ICoreClientAPI, BlockPos, BlockFacing, int)"/> for UP.</summary>
        private static int GetBlockRgbaColorUp(Block block, BlockPos pos)
        {
            if (capi == null)
            {
                return -1;
            }

            // -1 is passed as the last argument of GetRandomColor.
            int color = block.GetRandomColor(capi, pos, BlockFacing.UP, -1);
            // Force opaque when the sampled color has zero alpha.
            if ((color & unchecked((int)0xFF000000)) == 0)
            {
                color |= unchecked((int)0xFF000000);
            }

            return color;
        }

        public static void Dispose()
        {
            // The listener can only be removed while the API reference is still held, so this runs
            // before capi is cleared.
            if (capi != null && spawnTickListenerId != 0)
            {
                capi.Event.UnregisterGameTickListener(spawnTickListenerId);
            }

            spawnTickListenerId = 0;
            // Queued spawns are dropped, not flushed, so particles still waiting are never shown.
            pendingSpawns.Clear();
            capi = null;
            cubeProps = null;
            quadProps = null;
        }
    }
}
