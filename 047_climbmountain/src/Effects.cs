using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace climbmountain
{
    /// <summary>
    /// Dust and looping slide sound shown while the player slides or is moved down by hand on the
    /// wall. All state is static and cleared in Shutdown.
    /// </summary>
    internal static class Effects
    {
        private static ICoreClientAPI capi;
        private static bool registered = false;
        private static long tickId = 0;
        private static long lastSpawnMs = 0;
        private const int SpawnIntervalMs = 40;

        // forward offset inside the player's 1x1 footprint
        private const float ForwardOffset = 0.35f;

        // vertical center at mid-height; player height ~1.8
        private const float VerticalCenter = 0.90f;

        // horizontal span across the player's column on the free axis
        private const float SideSpan = 0.50f;

        // small randomness
        private const float JitterXY = 0.06f;

        // Sliding loop audio
        private static ILoadedSound slidingSound = null;
        private static bool wasSliding = false;

        // Track last anchor Y for detecting vertical motion
        private static bool havePrevAnchor = false;
        private static double prevAy = 0.0;
        private static long prevMs = 0;
        private static double peakDownSpeed = 0.0;

        // derive manual downward movement even when IsSliding is false
        private static bool manualDownNow = false;
        private static bool wasDownEffect = false;

        // local anchor-Y sampler for downward flag
        private static double lastAyForDownFlag = 0.0;
        private static long lastMsForDownFlag = 0;
        private static bool haveDownSample = false;
        private static bool audioManualMode = false;
        private static bool audioAllowAutoSeedPeak = true;

        // small threshold to avoid noise (anchors move in small steps)
        private const double ManualDownDetectThresh = 0.05; // blocks per second

        public static void Init(ICoreClientAPI api)
        {
            if (registered) return;
            capi = api;
            tickId = api.Event.RegisterGameTickListener(new Action<float>(OnTick), 0, 0);
            registered = true;
        }

        public static void Shutdown()
        {
            var c = capi;
            if (c != null && registered)
            {
                try { c.Event.UnregisterGameTickListener(tickId); } catch { }
            }
            // Short fade so the loop is not cut off with a click when the mod unloads.
            SafeStopAndDisposeSlidingSound(0.05f);
            registered = false;
            capi = null;
            lastSpawnMs = 0;
            wasSliding = false;
            havePrevAnchor = false;
            prevAy = 0.0;
            prevMs = 0L;
            peakDownSpeed = 0.0;
            manualDownNow = false;
            wasDownEffect = false;
            haveDownSample = false;
            audioManualMode = false;
            audioAllowAutoSeedPeak = true;
        }

        private static void OnTick(float dt)
        {
            var c = capi;
            if (c == null) return;

            // ---- derive manual downward movement from anchor Y changes ----
            manualDownNow = false;
            long nowG = c.World.ElapsedMilliseconds;

            if (MountainClimbing.IsActive)
            {
                MountainClimbing.GetAnchor(out double ax2, out double ay2, out double az2);

                if (haveDownSample)
                {
                    // Floored at 0.1 ms so two samples in the same millisecond cannot divide by
                    // zero.
                    double dts = Math.Max(0.0001, (nowG - lastMsForDownFlag) / 1000.0);
                    // Only downward speed counts; climbing up clamps to 0.
                    double speedDown = Math.Max(0.0, (lastAyForDownFlag - ay2) / dts);
                    // DOWN if anchor is decreasing and we are NOT in the "sliding" state
                    manualDownNow = (!MountainClimbing.IsSliding) && (speedDown > ManualDownDetectThresh);
                }

                lastAyForDownFlag = ay2;
                lastMsForDownFlag = nowG;
                haveDownSample = true;
            }
            else
            {
                // reset when not climbing
                haveDownSample = false;
                manualDownNow = false;
            }

            // ---- sliding loop control ----
            HandleSlidingAudio(c);

            // ---- particle spawns only when sliding OR manual-down down ----
            if (!MountainClimbing.IsActive || (!MountainClimbing.IsSliding && !manualDownNow)) return;

            var player = c.World.Player;
            var ep = player?.Entity;
            if (ep == null) return;

            long now = c.World.ElapsedMilliseconds;
            // Limits dust spawning to about 25 bursts per second however fast frames come.
            if (now - lastSpawnMs < SpawnIntervalMs) return;
            lastSpawnMs = now;

            // facing (horizontal)
            BlockFacing dir = BlockFacing.HorizontalFromYaw(ep.SidedPos.Yaw);
            int fx = dir.Normali.X, fz = dir.Normali.Z;
            // Right is derived by rotating the facing normal, same as in Controls.
            int lx = fz, lz = -fx;

            // anchor & color from the block in front of the player (prefer the upper block)
            MountainClimbing.GetAnchor(out double ax, out double ay, out double az);
            int fx2 = (int)Math.Floor(ax) + fx;
            int fy2 = (int)Math.Floor(ay);
            int fz2 = (int)Math.Floor(az) + fz;

            var ba = c.World.BlockAccessor;
            Block feet = ba.GetBlock(new BlockPos(fx2, fy2 + 1, fz2));
            Block head = ba.GetBlock(new BlockPos(fx2, fy2, fz2)); // we are in same XZ column

            // Colour comes from the upper block in front of the player, or the lower one when the
            // upper is air; nothing spawns with both air.
            Block sourceBlock = (feet != null && feet.Id != 0 ? feet : head != null && head.Id != 0 ? head : null);
            if (sourceBlock == null) return;

            // Forces full alpha so the sampled colour is never transparent.
            int clr = sourceBlock.GetRandomColor(c, new ItemStack(sourceBlock)) | unchecked((int)0xFF000000);

            // left/right across the player's 1x1 column (using 0.5 span)
            double side = ((c.World.Rand.NextDouble() * 2.0 - 1.0) * SideSpan);

            // bias forward so dust is centered under the hand
            double px = ax + (fx * ForwardOffset);
            double py = ay + VerticalCenter;
            double pz = az + (fz * ForwardOffset);

            // small jitter
            double jx = ((c.World.Rand.NextDouble() * 2.0 - 1.0) * JitterXY);
            double jy = ((c.World.Rand.NextDouble() * 2.0 - 1.0) * JitterXY);
            double jz = ((c.World.Rand.NextDouble() * 2.0 - 1.0) * JitterXY);

            Vec3d pos = new Vec3d(
                px + (lx * side) + jx,
                py + jy,
                pz + (lz * side) + jz
            );

            SimpleParticleProperties props = new SimpleParticleProperties(
                2f, 10f,
                clr,
                pos,
                new Vec3d(pos.X + 0.125, pos.Y + 0.8, pos.Z + 0.125),
                new Vec3f(-fx * 0.02f, -0.03f, -fz * 0.02f),   // subtle backflow
                new Vec3f(-fx * JitterXY, -0.06f, -fz * JitterXY),
                1f, 0.0f,
                0.2f,
                1f,
                EnumParticleModel.Quad)
            {
                WithTerrainCollision = false,
                WindAffectednes = 0f,
                LightEmission = 0,
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEARREDUCE, 255)
            };

            c.World.SpawnParticles(props, null);
        }

        // audio control: include manualDown and ramp up by level vs peak --
        // called in OnTick before sliding/manual-only gate
          private static void HandleSlidingAudio(ICoreClientAPI c)
          {
              bool doEffect = MountainClimbing.IsActive && (MountainClimbing.IsSliding || manualDownNow);

            // Rising edge: a fresh sound and fresh speed tracking, so an old peak does not dampen
            // the new slide.
            if (doEffect && !wasDownEffect)
            {
                bool manualOnlyStart = !MountainClimbing.IsSliding && manualDownNow;
                StartSlidingSound(c, manualOnlyStart);
                havePrevAnchor = false;
                prevAy = 0.0;
                prevMs = c.World.ElapsedMilliseconds;
                audioAllowAutoSeedPeak = !manualOnlyStart;
                // A manual start uses a fixed peak of 1 block per second, so volume is speed over
                // 1, capped at full.
                peakDownSpeed = manualOnlyStart ? 1.0 : 0.0; // manual starts with a fixed peak
            }

            if (doEffect)
            {
                UpdateSlidingSound(c);
            }

            if (!doEffect && wasDownEffect)
            {
                // Falling edge: fade out and forget the peak.
                SafeStopAndDisposeSlidingSound(0.15f);
                havePrevAnchor = false;
                peakDownSpeed = 0.0;
            }

            wasDownEffect = doEffect;
            wasSliding = doEffect;
        }

        // convenience overload: non-manual start
        private static void StartSlidingSound(ICoreClientAPI c)
        {
            StartSlidingSound(c, false);
        }

        private static void StartSlidingSound(ICoreClientAPI c, bool manualMode)
        {
            // Any earlier loop is dropped at once so two loops never play together.
            SafeStopAndDisposeSlidingSound(0.0f);

            // load the looping sliding sound from the mod's assets
            var loc = new AssetLocation("climbmountain", "sounds/sliding");
            var @params = new SoundParams(loc)
            {
                ShouldLoop = true,
                DisposeOnFinish = false,
                // manual mode starts silent; volume is driven by speed each tick
                Volume = manualMode ? 0f : 1f,
                SoundType = EnumSoundType.Sound,
                ReferenceDistance = 3f,
                Range = 16f
            };

            slidingSound = c.World.LoadSound(@params);

            if (slidingSound != null)
            {
                // position near the player’s hand / sliding effect,
                // so distance attenuation & L/R panning track correctly.
                MountainClimbing.GetAnchor(out double ax, out double ay, out double az);
                var ep = c.World.Player?.Entity;
                if (ep != null)
                {
                    BlockFacing dir = BlockFacing.HorizontalFromYaw(ep.SidedPos.Yaw);
                    int fx = dir.Normali.X, fz = dir.Normali.Z;

                    float px = (float)(ax + (fx * ForwardOffset));
                    float py = (float)(ay + VerticalCenter);
                    float pz = (float)(az + (fz * ForwardOffset));

                    slidingSound.SetPosition(px, py, pz);
                }

                audioManualMode = manualMode;
                slidingSound.SetLooping(true);
                slidingSound.Start();
            }
        }

          private static void UpdateSlidingSound(ICoreClientAPI c)
          {
              var s = slidingSound;
              // Nothing to update after the handle was cleared or disposed by a fade.
              if (s == null || s.IsDisposed) return;

              // keep it planted at the square under the hand
              var ep = c.World.Player?.Entity;
              MountainClimbing.GetAnchor(out double ax, out double ay, out double az);
              if (ep != null)
              {
                BlockFacing dir = BlockFacing.HorizontalFromYaw(ep.SidedPos.Yaw);
                int fx = dir.Normali.X, fz = dir.Normali.Z;

                float px = (float)(ax + (fx * ForwardOffset));
                float py = (float)(ay + VerticalCenter);
                float pz = (float)(az + (fz * ForwardOffset));

                s.SetPosition(px, py, pz);
            }

            // --- Level-based volume: speed / peak (normalized 0..1) ---
            long now = c.World.ElapsedMilliseconds;
            double dt = Math.Max(0.0001, (now - prevMs) / 1000.0);

            // The first frame after a start has no previous Y, so only a baseline volume is set.
            if (!havePrevAnchor)
            {
                prevAy = ay;
                havePrevAnchor = true;
                prevMs = now;

                  // start at a reasonable baseline
                  if (audioManualMode)
                  {
                      s.SetVolume(0.0f);
                  }
                  else
                  {
                      s.SetVolume(1.0f);
                  }
              }
              else
              {
                double speedDown = Math.Max(0.0, (prevAy - ay) / dt); // + downward, anchors are Y blocks/sec

                prevAy = ay;
                prevMs = now;

                  // track peak
                  if (peakDownSpeed < 0.001)
                
                  {
                    // Sliding seeds the peak from the first measured speed, floored at 0.001 to
                    // keep the division finite.
                    peakDownSpeed = audioAllowAutoSeedPeak ? Math.Max(0.001, speedDown) : 1.0;
                }                    // avoid div-by-zero, seed small floor

                if (speedDown > peakDownSpeed) peakDownSpeed = speedDown;

                  // normalized level 0..1
                  double level = (speedDown <= 0.0) ? 0.0 : Math.Min(1.0, speedDown / peakDownSpeed);

                  // map to volume; silent when not moving down
                  s.SetVolume((float)level);
              }
          }

          // helper – stop & fully dispose sliding audio
        private static void SafeStopAndDisposeSlidingSound(float fadeSeconds)
        {
            var s = slidingSound;
            if (s == null) return;

            try
            {
                // smooth fade-out only if requested; otherwise hard stop+dispose
                if (fadeSeconds > 0f)
                {
                    // With a fade, stop and dispose run in the fade callback; the handle is
                    // cleared at once, so a new sound can start meanwhile.
                    s.FadeOut(fadeSeconds, self =>
                    {
                        try { self.Stop(); } catch { }
                        try { self.Dispose(); } catch { }
                    });
                }
                else
                {
                    try { s.Stop(); } catch { }
                    try { s.Dispose(); } catch { }
                }
            }
            catch { /* swallow */ }
            finally
            {
                // always clear the handle
                slidingSound = null;
            }
        }
    }
}
