/*
 * Client-side dive. Start checks config, cooldown, hanging and activity, switches to the dive
 * collision dimension, plays the dive animation, clears sprint, stores the facing direction and
 * lifts vertical motion to at least the configured impulse. Landing is caught both by an OnImpact
 * handler and by a tick poll that waits for the jump's peak; both go through CompleteLanding,
 * which awaitingLanding limits to one run per dive. Landing enters crawl, pushes forward and
 * starts a decaying slide that throws dust. Hanging or feet in liquid, checked on each poll and
 * slide tick, cancel the dive.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;                 
using Vintagestory.API.Common.Entities;         
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace CrawlAndDive
{
    internal sealed class Dive
    {
        private readonly ICoreClientAPI capi;
        private readonly Animations animations;
        private readonly Crawl crawl;

        /// <summary>
        /// Per-tick multiplier on slideSpeed. From the default 0.4 the speed drops below SlideMin
        /// after 24 ticks (0.4 × 0.88^24 ≈ 0.019).
        /// </summary>
        private const double SlideDecay = 0.88;
        private const double SlideMin = 0.02;
        /// <summary>
        /// Dust spawns only while slideSpeed exceeds this. From 0.4 that covers the first three
        /// slide ticks (0.352, 0.310, 0.273) but not the fourth (0.240).
        /// </summary>
        private const double ParticlesStopAt = 0.25;

        /// <summary>
        /// Player whose OnImpact is subscribed; the poll, completion and cancel paths also act on
        /// this entity.
        /// </summary>
        private EntityPlayer hookedPlayer;
        private bool awaitingLanding;
        /// <summary>
        /// Tick listener ids, with 0 meaning none is registered; the Stop methods rely on that.
        /// </summary>
        private long landingPollId;
        /// <summary>
        /// Set once vertical motion stops rising, so ground contact at take-off is not read as a
        /// landing.
        /// </summary>
        private bool peaked;
        private long slideTickId;
        /// <summary>
        /// Unit vector of the yaw captured at Start, used for the landing push, the slide and the
        /// dust direction.
        /// </summary>
        private double dirX, dirZ;
        private double slideSpeed;
        private long nextDiveAllowedMs;

        private readonly AssetLocation diveLandSoundLoc =
            new AssetLocation("crawlanddive", "sounds/sliding");

        public Dive(ICoreClientAPI api, Animations animations, Crawl crawl)
        {
            capi = api; this.animations = animations; this.crawl = crawl;
        }

        public void Start()
        {
            if (Configs.DisableDive) return; // dive disabled
            if (awaitingLanding) return;

            // simple spam gate
            var now = capi.World?.ElapsedMilliseconds ?? 0;
            // Cooldown gate: a Start at 10000 ms sets the next allowed time to 11500 ms, and
            // earlier taps are dropped.
            if (now < nextDiveAllowedMs) return;

            // local control surface
            var epl = capi.World?.Player?.Entity;
            if (epl is null) return;

            // cancel if hanging
            if (EnvironmentGuard.IsPlayerHanging(capi))
            {
                capi.TriggerIngameError(this, "cad_dive_hanging", "you cannot dive while hanging.");
                return;
            }

            // cancel if busy (flying/gliding/swimming/sitting/mounted/sneaking)
            if (EnvironmentGuard.IsBlockedByActivity(capi, epl, out var errKey, out var errTxt))
            {
                capi.TriggerIngameError(this, errKey, errTxt);
                return;
            }

            // start dive collision
            PlayerDims.Activate(epl, (int)CrawlAndDiveMod.DimensionIDs.Dive);

            // trigger the dive animation (client + network send)
            animations.OnDiveEnter(epl);

            // small cooldown so you can't spam
            nextDiveAllowedMs = (capi.World?.ElapsedMilliseconds ?? 0) + 1500;

            // no sprint during dive
            var e = epl as EntityAgent;                     // Controls are on EntityAgent
            e.Controls.Sprint = false;
            e.ServerControls.Sprint = false;
            var yaw = epl.SidedPos.Yaw;
            // Example: yaw 0 gives direction (0, 1) and yaw π/2 gives (1, 0), a unit vector in the
            // horizontal plane.
            dirX = Math.Sin(yaw);
            dirZ = Math.Cos(yaw);

            // Starting value for the slide decay, taken at dive start.
            slideSpeed = Configs.SlideSpeed;

            // “pounce”
            if (epl.Pos.Motion.Y < Configs.UpwardImpulse)
                epl.Pos.Motion.Y = Configs.UpwardImpulse;

            // Drops any subscription left from an earlier dive, so OnImpactLanded is attached only
            // once.
            UnhookImpact();
            HookImpact(epl);
            StartLandingPoll(epl);

            // While this is true, further Start calls return immediately.
            awaitingLanding = true;
        }

        private void HookImpact(EntityPlayer epl)
        {
            hookedPlayer = epl;
            hookedPlayer.OnImpact += OnImpactLanded;
        }

        private void UnhookImpact()
        {
            if (hookedPlayer is not null)
            {
                hookedPlayer.OnImpact -= OnImpactLanded;
                hookedPlayer = null;
            }
        }

        private void StartLandingPoll(EntityPlayer epl)
        {
            // peaked is reset, and any previous poll is unregistered, before the new listener
            // starts.
            peaked = false;
            StopLandingPoll();

            landingPollId = capi.Event.RegisterGameTickListener(_ =>
            {
                var e = hookedPlayer;
                if (e is null) { StopLandingPoll(); return; }
                if (CancelIfHanging()) return;
                if (CancelIfInWater()) return;

                if (!peaked)
                {
                    // The pounce raised Motion.Y above zero, so a value of zero or below means the
                    // rise has ended.
                    if (e.Pos.Motion.Y <= 0) peaked = true;
                }
                else
                {
                    if (e.OnGround) CompleteLanding();
                }
            }, 0);
        }

        private void StopLandingPoll()
        {
            if (landingPollId != 0)
            {
                capi.Event.UnregisterGameTickListener(landingPollId);
                landingPollId = 0;
            }
        }

        private void OnImpactLanded(double _impact)
        {
            // guard: only finish if no longer falling
            var e = hookedPlayer;
            // Impacts while still airborne are ignored; the tick poll still catches the landing
            // later.
            if (e is null || !e.OnGround) return;

            CompleteLanding();
        }

        private void CompleteLanding()
        {
            // Keeps the impact handler and the poll from both completing the same dive.
            if (!awaitingLanding) return;

            var e = hookedPlayer;

            // Landing into liquid cancels instead, skipping the crawl and the slide.
            if (CancelIfInWater()) return;

            if (e is not null)
            {
                // end dive animation + network send
                animations.OnDiveExit(e);

                var agent = e as EntityAgent;
                agent.Controls.Sprint = false;
                agent.ServerControls.Sprint = false;

                capi.World.AddCameraShake(0.4f);
                capi.World.PlaySoundAt(diveLandSoundLoc, capi.World.Player, capi.World.Player, false, 32, 1f);

                // Enters crawl, if not already crawling, before the dive dimension is released.
                crawl.EnterFromDive();
                PlayerDims.Deactivate(e, (int)CrawlAndDiveMod.DimensionIDs.Dive);
                // Push along the stored facing: with SlideSpeed 0.4 and direction (0, 1), Motion.Z
                // grows by 0.4.
                e.Pos.Motion.X += dirX * Configs.SlideSpeed;
                e.Pos.Motion.Z += dirZ * Configs.SlideSpeed;
                StartSlide(e);
            }

            awaitingLanding = false;
            StopLandingPoll();
            UnhookImpact();
        }

        private void StartSlide(EntityPlayer e)
        {
            // Replaces any running slide and tops up forward speed once right away.
            StopSlide();
            ApplySlideDelta(e);

            slideTickId = capi.Event.RegisterGameTickListener(_ =>
            {
                if (e is null) { StopSlide(); return; }
                // Hanging, feet in liquid or leaving the ground each end the slide at once.
                if (CancelIfHanging()) { StopSlide(); return; }
                if (CancelIfInWater()) { StopSlide(); return; }
                if (!e.OnGround) { StopSlide(); return; }

                slideSpeed *= SlideDecay;
                if (slideSpeed < SlideMin) { StopSlide(); return; }

                ApplySlideDelta(e);

                if (slideSpeed > ParticlesStopAt)
                    SpawnSlideParticles(e);
            }, 0);
        }

        private void ApplySlideDelta(EntityPlayer e)
        {
            // Projection of the horizontal motion onto the dive direction.
            double forwardVel = e.Pos.Motion.X * dirX + e.Pos.Motion.Z * dirZ;
            double add = slideSpeed - forwardVel;
            // Only tops up. With forward speed 0.1 and slideSpeed 0.3, 0.2 is added; if the player
            // is already faster, motion is left alone, so the slide never brakes.
            if (add > 0)
            {
                e.Pos.Motion.X += dirX * add;
                e.Pos.Motion.Z += dirZ * add;
            }
        }

        private void SpawnSlideParticles(EntityPlayer e)
        {
            double x = e.SidedPos.X;
            double y = e.SidedPos.Y + 0.02;
            double z = e.SidedPos.Z;

            // Samples the block 0.1 below the feet so the dust takes on that surface's colour.
            var blockBelow = new BlockPos(
                (int)Math.Floor(e.SidedPos.X),
                (int)Math.Floor(e.SidedPos.Y - 0.10),
                (int)Math.Floor(e.SidedPos.Z),
                e.SidedPos.Dimension
            );

            var blk = capi.World.BlockAccessor.GetBlock(blockBelow);
            int surfColor = blk?.GetRandomColor(capi, blockBelow, BlockFacing.UP, -1) ?? -1;
            // 0 and -1 from the colour lookup both become -1. The next line sets the top byte to
            // FF and keeps the low 24 colour bits.
            if (surfColor == 0 || surfColor == -1) surfColor = -1;
            surfColor = (surfColor & 0x00FFFFFF) | unchecked((int)0xFF000000);

            var vel   = new Vec3f(
                            (float)(-dirX * 1.8),  // mostly opposite movement dir
                            (float)(3.0),           // a little upward
                            (float)(-dirZ * 1.8)   // mostly opposite movement dir
                           );
            var velAdd = new Vec3f(0.35f, 0.15f, 0.35f);

            var minPos = new Vec3d(x - 0.25, y - 0.02, z - 0.25);
            var addPos = new Vec3d(0.5, 0.06, 0.5);

            var props = new SimpleParticleProperties
            {
                MinQuantity = 1, AddQuantity = 3,
                MinPos = minPos, AddPos = addPos,
                MinVelocity = vel, AddVelocity = velAdd,
                LifeLength = 0.35f, addLifeLength = 0.2f,
                GravityEffect = 1f,
                MinSize = 0.5f, MaxSize = 2f,
                ParticleModel = EnumParticleModel.Cube,
                WithTerrainCollision = true,
                Color = surfColor,
                ClimateColorMap = null, SeasonColorMap = null,
                SelfPropelled = false, WindAffectednes = 0f, Bounciness = 0f,
            };

            capi.World.SpawnParticles(props, null);
        }

        /// <summary>
        /// Ends the dive animation and dimension and drops all landing tracking. It does not stop
        /// the slide itself; the slide tick calls StopSlide right after.
        /// </summary>
        private bool CancelIfHanging()
        {
            if (!EnvironmentGuard.IsPlayerHanging(capi)) return false;

            var e = hookedPlayer;
            if (e is not null)
            {
                animations.OnDiveExit(e);
                PlayerDims.Deactivate(e, (int)CrawlAndDiveMod.DimensionIDs.Dive);
            }

            awaitingLanding = false;
            StopLandingPoll();
            UnhookImpact();
            return true;
        }

        /// <summary>
        /// Unlike CancelIfHanging, this also stops the slide.
        /// </summary>
        private bool CancelIfInWater()
        {
            var e = hookedPlayer;
            if (e is null) return false;
            if (!e.FeetInLiquid) return false;

            animations.OnDiveExit(e);
            PlayerDims.Deactivate(e, (int)CrawlAndDiveMod.DimensionIDs.Dive);
            awaitingLanding = false;
            StopLandingPoll();
            UnhookImpact();
            StopSlide();
            return true;
        }

        private void StopSlide()
        {
            if (slideTickId != 0)
            {
                capi.Event.UnregisterGameTickListener(slideTickId);
                slideTickId = 0;
            }
        }

        /// <summary>
        /// Ends the dive animation only while a player is hooked, then unregisters both listeners
        /// and the impact handler.
        /// </summary>
        public void Dispose()
        {
            if (hookedPlayer is not null)
                animations.OnDiveExit(hookedPlayer);

            awaitingLanding = false;
            StopLandingPoll();
            UnhookImpact();
            StopSlide();
        }
    }
}
