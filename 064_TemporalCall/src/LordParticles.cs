/*
 * Spawns two particle effects on the client at bones of a Thunderlord: a breath cloud around the
 * "head" bone every 10 ms and single steam puffs from a chosen bone every 100 ms. Init must run
 * first; it stores the client API and builds both property sets, and the Start methods return
 * silently until it has. Each effect runs on its own game tick listener whose id doubles as its
 * on/off state, and each tick asks ThunderlordPatch.TryGetBoneWorldPosition for the bone's world
 * position. Dispose stops both listeners and clears the state, so a later Init starts fresh.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace TemporalCall
{
    internal static class LordParticles
    {
        /// <summary>
        /// Set by Init and cleared by Dispose; the ticks and Stop methods check it before use.
        /// </summary>
        static ICoreClientAPI capi;

        /// <summary>
        /// Scratch bounds shared by both tick handlers; each handler rewrites them before reading,
        /// and only minPos feeds the spawn base.
        /// </summary>
        static readonly Vec3d minPos = new Vec3d();
        static readonly Vec3d maxPos = new Vec3d();
        static readonly Vec3f minVel = new Vec3f();
        static readonly Vec3f maxVel = new Vec3f();

        /// <summary>
        /// Filled in by Init; OnSteamTick copies steamMinVel into the puff's base velocity.
        /// </summary>
        static readonly Vec3f steamMinVel = new Vec3f();
        static readonly Vec3f steamMaxVel = new Vec3f();
        
        /// <summary>
        /// Zero means no breath listener is registered, and StartBreath will not register while it
        /// is non-zero.
        /// </summary>
        static long tickListenerId;

        static long steamTickListenerId;

        // One pulse every 10 ms.
        const int BreathTickIntervalMs = 10;
        const float ParticleQuantity = 1f;
        const float ParticleLifeLength = 1f;
        const float ParticleGravityEffect = 0f;
        const float ParticleScale = 40;
        /// <summary>
        /// OnTick sets the spawn base this far below the head on each axis, and the breath props
        /// add a per-axis offset averaging the same amount, which centres the cloud on the head.
        /// </summary>
        const double SpawnSpread = 3; // +/- to spawn area, in m offset XYZ...

        // Steam puffs off a Thunderlord bone, one every SteamTickIntervalMs.
        const int SteamTickIntervalMs = 100;
        const float SteamParticleQuantity = 1f;
        const float SteamParticleLifeLength = 0.25f;
        const float SteamParticleGravityEffect = 0f;
        const float SteamParticleScale = 40f;
        /// <summary>
        /// Zero makes minPos in OnSteamTick equal the bone position itself.
        /// </summary>
        const double SteamSpawnSpread = 0; // m offset XYZ (0 = from the bone)
        // Outward (X/Z) and upward (Y) steam speed bounds.
        const float SteamOutwardSpeedXZ = 0.9f;
        const float SteamOutwardSpeedYMin = 0.05f;
        const float SteamOutwardSpeedYMax = 0.25f;
        /// <summary>
        /// steamProps holds the breath set used by OnTick; steamBurstProps holds the steam puff set
        /// used by OnSteamTick.
        /// </summary>
        static AdvancedParticleProperties steamProps;
        static AdvancedParticleProperties steamBurstProps;
        /// <summary>
        /// Read by OnSteamTick on each tick, so changing it redirects a running steam listener
        /// without re-registering.
        /// </summary>
        static string steamBoneName;

        public static void Init(ICoreClientAPI api)
        {
            if (api == null)
            {
                throw new ArgumentNullException(nameof(api));
            }

            // Disposing first unregisters any listeners made through a previous API before capi is
            // replaced, so calling Init twice leaves no listener running on the old one.
            Dispose();

            capi = api;

            // === Breath props ===
            var pBreath = new AdvancedParticleProperties();
            pBreath.HsvaColor = null;
            pBreath.Color = unchecked((int)0xCCB0B0B0);
            pBreath.ParticleModel = EnumParticleModel.Quad;
            pBreath.TerrainCollision = false;
            pBreath.SelfPropelled = false;
            pBreath.ColorByBlock = false;
            pBreath.Quantity = NatFloat.createUniform(ParticleQuantity, 0);
            pBreath.LifeLength = NatFloat.createUniform(ParticleLifeLength, 0);
            pBreath.GravityEffect = NatFloat.createUniform(ParticleGravityEffect, 0);
            pBreath.Size = NatFloat.createUniform(ParticleScale, 0);
            // Each axis gets the same offset distribution; OnTick's base of head minus SpawnSpread
            // turns it into a spread around the head rather than to one side.
            pBreath.PosOffset = new NatFloat[]
            {
                NatFloat.createUniform((float)SpawnSpread, (float)SpawnSpread), //For symmetry, we gotta go any (at random) direction in a sphere.
                NatFloat.createUniform((float)SpawnSpread, (float)SpawnSpread), //The spawn will get shifted to the actual head later because
                NatFloat.createUniform((float)SpawnSpread, (float)SpawnSpread)  //THEN we know the bone position before we spawn...
            };
            pBreath.Velocity = new NatFloat[]
            {
                NatFloat.createUniform(0, 0),
                NatFloat.createUniform(0, 0),
                NatFloat.createUniform(0, 0)
            };
            pBreath.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -204);
            pBreath.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 36);
            // The breath set goes into steamProps, which StartBreath checks and OnTick spawns
            // from.
            steamProps = pBreath;

            // === Steam props ===
            // Same as the breath, with a different color, lifetime and outward velocity.
            var pSteam = new AdvancedParticleProperties();
            pSteam.HsvaColor = null;
            pSteam.Color = unchecked((int)0xCC5A5A5A);
            pSteam.ParticleModel = EnumParticleModel.Quad;
            pSteam.TerrainCollision = false;
            pSteam.SelfPropelled = false;
            pSteam.ColorByBlock = false;
            pSteam.Quantity = NatFloat.createUniform(SteamParticleQuantity, 0);
            pSteam.LifeLength = NatFloat.createUniform(SteamParticleLifeLength, 0);
            pSteam.GravityEffect = NatFloat.createUniform(SteamParticleGravityEffect, 0);
            pSteam.Size = NatFloat.createUniform(SteamParticleScale, 0);
            pSteam.PosOffset = new NatFloat[]
            {
                NatFloat.createUniform(0, 0),
                NatFloat.createUniform(0, 0),
                NatFloat.createUniform(0, 0)
            };
            // These per-particle velocities add to the base velocity that OnSteamTick sets from
            // steamMinVel on each tick.
            pSteam.Velocity = new NatFloat[]
            {
                NatFloat.createUniform(SteamOutwardSpeedXZ, SteamOutwardSpeedXZ),
                NatFloat.createUniform(0.1f, 0.1f),
                NatFloat.createUniform(SteamOutwardSpeedXZ, SteamOutwardSpeedXZ)
            };
            pSteam.OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -204);
            pSteam.SizeEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, 36);
            steamBurstProps = pSteam;

            // X and Z bounds mirror each other while Y stays positive so puffs rise; OnSteamTick
            // copies steamMinVel, giving a base velocity of (-0.9, 0.05, -0.9).
            steamMinVel.X = 0 - SteamOutwardSpeedXZ; steamMinVel.Y = SteamOutwardSpeedYMin; steamMinVel.Z = 0f - SteamOutwardSpeedXZ;
            steamMaxVel.X = SteamOutwardSpeedXZ; steamMaxVel.Y = SteamOutwardSpeedYMax; steamMaxVel.Z = SteamOutwardSpeedXZ;
        }

        public static void StartBreath()
        {
            // Before Init, or after Dispose, there is nothing to spawn with, so the call does
            // nothing.
            if (capi == null || steamProps == null)
            {
                return;
            }

            // Don't double-register.
            if (tickListenerId != 0)
            {
                return;
            }

            ICoreClientAPI origin = capi;
            // Fires every 10 ms of game time until StopBreath unregisters it by this id.
            tickListenerId = capi.World.RegisterGameTickListener((float dt) => OnTick(dt), BreathTickIntervalMs);
        }

        public static void StopBreath()
        {
            if (capi != null && tickListenerId != 0)
            {
                capi.World.UnregisterGameTickListener(tickListenerId);
            }
            // Reset even without an API so StartBreath can register again after the next Init.
            tickListenerId = 0;
        }

        // Convenience overload — anchors the steam at the Thunderlord's head.
        public static void StartSteam()
        {
            StartSteamAtBone("head");
        }

        // Start steam being released from an arbitrary bone.
        public static void StartSteamAtBone(string boneName)
        {
            if (capi == null || steamBurstProps == null)
            {
                return;
            }

            // Update the active emission bone.
            if (string.IsNullOrEmpty(boneName))
            {
                // A null or empty bone leaves the current bone and any running listener unchanged.
                return;
            }
            steamBoneName = boneName;

            // Don't double-register — the running listener picks up the new bone.
            if (steamTickListenerId != 0)
            {
                // The running listener reads steamBoneName on its next tick.
                return;
            }

            ICoreClientAPI origin = capi;
            steamTickListenerId = capi.World.RegisterGameTickListener((float dt) => OnSteamTick(dt), SteamTickIntervalMs);
        }

        public static void StopSteam()
        {
            if (capi != null && steamTickListenerId != 0)
            {
                capi.World.UnregisterGameTickListener(steamTickListenerId);
            }
            steamTickListenerId = 0;
            // Clearing the bone makes OnSteamTick return early if it still fires.
            steamBoneName = null;
        }

        // Clean up on leaving the world...
        public static void Dispose()
        {
            // Both Stop calls come before capi is cleared because they need the API to unregister.
            StopBreath();
            StopSteam();
            capi = null;
            steamProps = null;
            steamBurstProps = null;
        }


        static void OnTick(float dt)
        {
            if (capi == null)
            {
                return;
            }
            if (steamProps == null)
            {
                return;
            }

            Vec3d headPos;
            // When no head position is reported, this tick spawns nothing and the listener keeps
            // running.
            if (!ThunderlordPatch.TryGetBoneWorldPosition("head", out headPos))
            {
                return;
            }

            // For a head at (100, 70, 100) this gives minPos (97, 67, 97) and maxPos (103, 73,
            // 103).
            minPos.X = headPos.X - SpawnSpread;
            minPos.Y = headPos.Y - SpawnSpread;
            minPos.Z = headPos.Z - SpawnSpread;
            maxPos.X = headPos.X + SpawnSpread;
            maxPos.Y = headPos.Y + SpawnSpread;
            maxPos.Z = headPos.Z + SpawnSpread;

            steamProps.basePos.X = minPos.X; steamProps.basePos.Y = minPos.Y; steamProps.basePos.Z = minPos.Z;
            steamProps.baseVelocity.X = minVel.X; steamProps.baseVelocity.Y = minVel.Y; steamProps.baseVelocity.Z = minVel.Z;

            // One spawn call per 10 ms tick, each with a quantity of 1.
            capi.World.SpawnParticles(steamProps);
        }


        static void OnSteamTick(float dt)
        {
            if (capi == null)
            {
                return;
            }
            if (steamBurstProps == null)
            {
                return;
            }
            // Copied once so the empty check and the bone lookup use the same name.
            string activeBoneName = steamBoneName;
            if (string.IsNullOrEmpty(activeBoneName))
            {
                return;
            }

            Vec3d bonePos;
            // An unknown bone or a missing position just skips this puff; the listener keeps
            // running.
            if (!ThunderlordPatch.TryGetBoneWorldPosition(activeBoneName, out bonePos))
            {
                return;
            }

            minPos.X = bonePos.X - SteamSpawnSpread + 0;
            minPos.Y = bonePos.Y - SteamSpawnSpread + 0;
            minPos.Z = bonePos.Z - SteamSpawnSpread + 0;
            maxPos.X = bonePos.X + SteamSpawnSpread + 0;
            maxPos.Y = bonePos.Y + SteamSpawnSpread + 0;
            maxPos.Z = bonePos.Z + SteamSpawnSpread + 0;

            // Place the puff at the bone and send it out at the minimum steam velocity.
            steamBurstProps.basePos.X = minPos.X; steamBurstProps.basePos.Y = minPos.Y; steamBurstProps.basePos.Z = minPos.Z;

            // Every puff starts from (-0.9, 0.05, -0.9) plus the per-particle velocity from the
            // steam props.
            steamBurstProps.baseVelocity.X = steamMinVel.X; steamBurstProps.baseVelocity.Y = steamMinVel.Y; steamBurstProps.baseVelocity.Z = steamMinVel.Z;

            // One puff per 100 ms tick, lasting a quarter of a second.
            capi.World.SpawnParticles(steamBurstProps);
        }
    }
}
