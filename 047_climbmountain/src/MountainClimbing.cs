using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace climbmountain
{
    /// <summary>
    /// Client-side cling-in-place state. While active we pin the player's position to an anchor every tick.
    /// If the player was falling when the climb started, the anchor slides down with an exponentially
    /// decaying speed until it settles or hits an obstruction.
    /// </summary>
    internal static class MountainClimbing
    {
        /// <summary>
        /// Reused and mutated in place, never reallocated. GetAnchor still returns the last anchor
        /// after Stop, because nothing clears it.
        /// </summary>
        private static readonly Vec3d anchor = new Vec3d();

        private static bool active;
        private static long listenerId;
        private static ICoreClientAPI capiRef;
        private static IPlayer owner;

        // Slide ease: a falling player is not stopped outright; the anchor slides down with a
        // decaying speed while the camera shakes, then the player stays pinned in place.
        private static bool sliding;
        private static double slideV;
        private const double SlideTauSeconds = 0.55;
        private const double SlideStopSpeed = 0.2;
        private const double SlideVCap = 10.0;

        // Most-recent downward motion magnitude reported from outside. Used at climb start in place
        // of the observed motion when it is fresh and larger.
        private static double lastDownSpeed;
        private static long lastDownMs;
        private const int SlideSampleFreshMs = 150;
        private const double DownTriggerMin = 0.05;

        public static bool IsActive => active;
        public static bool IsSliding => sliding;

        /// <summary>Records the player's downward motion magnitude at the given time.</summary>
        public static void ReportLastDownSpeed(double v, long ms)
        {
            // Keep only the peak within the freshness window — we want the worst sample (a real falling speed).
            if (v >= lastDownSpeed || (ms - lastDownMs) > SlideSampleFreshMs)
            {
                // Peak-hold: a smaller sample is kept only once the stored one is older than
                // SlideSampleFreshMs. A larger sample always replaces it. Example: samples of 0.4
                // at 1000 ms and 0.1 at 1100 ms keep 0.4; a sample of 0.1 at 1200 ms replaces it.
                lastDownSpeed = v;
                lastDownMs = ms;
            }
        }

        public static void Start(ICoreClientAPI capi, IPlayer player)
        {
            // Start is a no-op while active, so there is only ever one tick listener and one
            // MouseDown hook.
            if (active) return;
            if (player?.Entity == null) return;

            // Vanilla ledge-climb: if the game is already in climb mode, let vanilla handle the climb-up
            // and don't compete with it.
            EntityPlayer ent = player.Entity;
            EntityControls ctrls = ent.Controls;
            if (ctrls != null && ctrls.IsClimbing) return;

            // catchledge engagement → don't compete with it.
            if (IsCatchLedgeEngaged(player)) return;

            // Crawl & Dive is crawling → don't compete with it.
            if (player.Entity.WatchedAttributes?.GetBool("crawlanddive:crawling") == true) return;

            // Everything below assumes these three fields are set; Stop clears them together.
            active = true;
            capiRef = capi;
            owner = player;

            // Tell the server (and other clients) we're cling-climbing this player.
            player.Entity.WatchedAttributes?.SetBool(ClimbAttrKey, true);
            ClimbMountainNetworking.SendClimbState(capi, true);

            // Anchor begins at current position
            anchor.Set(player.Entity.Pos.X, player.Entity.Pos.Y, player.Entity.Pos.Z);
            capi.World.AddCameraShake(0.15f);
            InitSlideFromCurrentVelocity(player.Entity);

            // Block left/right-click interaction while clinging.
            if (!mouseHooked)
            {
                capi.Event.MouseDown += OnMouseDownWhileClimbing;
                mouseHooked = true;
            }

            // An interval of 0 runs the listener on every client tick. Each check below calls
            // Stop, which unregisters this listener.
            listenerId = capi.Event.RegisterGameTickListener((float dt) =>
            {
                EntityPlayer ep = owner?.Entity;
                if (ep == null) { Stop(capi); return; }
                // Auto-stop if server cleared the attribute
                if (ep.WatchedAttributes?.GetBool(ClimbAttrKey) != true) { Stop(capi); return; }
                // If catchledge engaged while we were clinging, back off
                if (IsCatchLedgeEngaged(owner)) { Stop(capi); return; }
                // If Crawl & Dive kicked in (e.g. player tried to crawl while clinging), back off
                if (ep.WatchedAttributes?.GetBool("crawlanddive:crawling") == true) { Stop(capi); return; }
                // User turned away from the mountain → end the climb.
                if (!StillFacingMountain(capi, owner)) { Stop(capi); return; }

                // AdvanceSlide runs before the pin so this tick's pin already uses the lowered
                // anchor.
                if (sliding)
                {
                    AdvanceSlide(capi, dt);
                    // Keep the camera shake going for the whole slide window.
                    capi.World.SetCameraShake(0.1f);
                }

                // Pin to current anchor
                ep.Pos.X = anchor.X; ep.Pos.Y = anchor.Y; ep.Pos.Z = anchor.Z;
                // Motion is zeroed on both Pos and ServerPos so a leftover velocity can't move the
                // player off the anchor between pins.
                ep.Pos.Motion.X = 0; ep.Pos.Motion.Y = 0; ep.Pos.Motion.Z = 0;
                ep.ServerPos.X = anchor.X; ep.ServerPos.Y = anchor.Y; ep.ServerPos.Z = anchor.Z;
                ep.ServerPos.Motion.X = 0; ep.ServerPos.Motion.Y = 0; ep.ServerPos.Motion.Z = 0;
            }, 0, 0);
        }

        /// <summary>
        /// Set the anchor without clearing active state. Ignored while not climbing.
        /// </summary>
        public static void SetAnchor(double x, double y, double z)
        {
            if (!active) return;
            anchor.Set(x, y, z);
        }

        public static void GetAnchor(out double x, out double y, out double z)
        {
            x = anchor.X; y = anchor.Y; z = anchor.Z;
        }

        public static void Stop(ICoreClientAPI capi)
        {
            if (!active) return;
            // Any exception from unregistering is swallowed so the rest of the teardown still
            // runs.
            try { capi.Event.UnregisterGameTickListener(listenerId); } catch { }
            if (mouseHooked && capiRef != null)
            {
                capiRef.Event.MouseDown -= OnMouseDownWhileClimbing;
                mouseHooked = false;
            }
            // Clear replicated climb state so the server stops tracking us.
            EntityPlayer ep = owner?.Entity;
            if (ep != null)
            {
                ep.WatchedAttributes?.SetBool(ClimbAttrKey, false);
            }
            // The false state is sent even when the entity is already gone, so the server is told
            // either way.
            ClimbMountainNetworking.SendClimbState(capi, false);
            sliding = false;
            slideV = 0;
            // The down-speed buffer is reset so the next Start can't use a sample recorded during
            // this climb.
            lastDownSpeed = 0;
            lastDownMs = 0;
            active = false;
            owner = null;
            capiRef = null;
        }

        /// <summary>
        /// Last-ditch teardown for abnormal session end, so cling state can't leak across
        /// disposal/reload cycles. Idempotent; API calls are guarded since the event bus may
        /// already be torn down.
        /// </summary>
        public static void Shutdown()
        {
            ICoreClientAPI capi = capiRef;
            if (capi != null)
            {
                try { capi.Event.UnregisterGameTickListener(listenerId); } catch { }
                if (mouseHooked)
                {
                    try { capi.Event.MouseDown -= OnMouseDownWhileClimbing; } catch { }
                    mouseHooked = false;
                }
            }
            // Direct attribute clear without Stop() — we don't touch the network here.
            EntityPlayer ep = owner?.Entity;
            if (ep != null) ep.WatchedAttributes?.SetBool(ClimbAttrKey, false);
            sliding = false;
            slideV = 0;
            lastDownSpeed = 0;
            lastDownMs = 0;
            active = false;
            owner = null;
            capiRef = null;
        }

        /// <summary>
        /// Detects "user turned around" or "fell off": first checks the 1×2 column directly in front
        /// of the player, then falls back to a 2×2 window on either side of that column.
        /// Stop anytime neither has climbable terrain.
        /// </summary>
        private static bool StillFacingMountain(ICoreClientAPI capi, IPlayer player)
        {
            if (player?.Entity == null) return false;
            EntityPlayer ent = player.Entity;

            // Yaw is snapped to one of the four horizontal facings, so exactly one of dx and dz is
            // nonzero (±1).
            BlockFacing facing = BlockFacing.HorizontalFromYaw(ent.SidedPos.Yaw);
            int dx = facing.Normali.X;
            int dz = facing.Normali.Z;

            // This is the facing rotated 90°, i.e. the axis along the wall face.
            int perpX = dz;
            int perpZ = -dx;

            // Position gate along the facing axis.
            double rawYaw = Math.Abs(dx) == 1 ? ent.Pos.X : ent.Pos.Z;
            double frac = rawYaw - Math.Floor(rawYaw);
            // This is how far the player sits from the wall-side edge of their block along the
            // facing axis. Example: facing +X at x = 10.7 gives 1 − 0.7 = 0.3, which passes. At x
            // = 10.2 it gives 0.8, which fails. Facing −X uses frac itself.
            double yawErr = (dx + dz) > 0 ? (1.0 - frac) : frac;
            if (yawErr > 0.5) return false;

            // This is the block column one step ahead of the player's own block on the facing
            // axis.
            int px = (int)Math.Floor(ent.Pos.X) + dx;
            int pz = (int)Math.Floor(ent.Pos.Z) + dz;
            int eyeY = (int)Math.Floor(ent.Pos.Y);
            IBlockAccessor ba = capi.World.BlockAccessor;

            // Central check: both blocks of the column in front must be solid and climbable.
            bool centralClimbable = true;
            for (int dy = 0; dy < 2; dy++)
            {
                Block b = ba.GetBlock(new BlockPos(px, eyeY + dy, pz));
                bool solid = b != null && b.Id != 0 && b.CollisionBoxes != null && b.CollisionBoxes.Length > 0;
                if (!solid || !ClimbMountainConfigSync.IsClimbableMaterial(b.BlockMaterial))
                {
                    centralClimbable = false;
                    break;
                }
            }
            if (centralClimbable) return true;

            // Lateral fallback: scan a 2×2 window to either side of the front column.
            for (int depth = -2; depth <= 1; depth += 3)
            {
                bool allClimbable = true;
                for (int j = 0; j < 2 && allClimbable; j++)
                {
                    for (int k = 0; k < 2 && allClimbable; k++)
                    {
                        int sx = px + perpX * (depth + k);
                        int sy = eyeY + j;
                        int sz = pz + perpZ * (depth + k);
                        BlockPos bp = new BlockPos(sx, sy, sz);
                        Block b = ba.GetBlock(bp);
                        if (b == null || !ClimbMountainConfigSync.IsClimbableMaterial(b.BlockMaterial))
                        {
                            allClimbable = false;
                        }
                    }
                }
                if (allClimbable) return true;
            }
            return false;
        }

        private static bool IsCatchLedgeEngaged(IPlayer player)
        {
            EntityPlayer ent = player?.Entity;
            if (ent == null) return false;
            SyncedTreeAttribute attrs = ent.WatchedAttributes;
            bool hanging = attrs.GetBool("catchledge:hanging");
            bool grabbing = attrs.GetBool("catchledge:grabbing") || attrs.GetBool("catchledge:grab");
            return hanging || grabbing;
        }

        /// <summary>
        /// Runs once at climb start. Captures the player's downward velocity and starts the
        /// slide ease. Sets <c>sliding = false</c> if the player isn't falling fast enough,
        /// so the climb just pins at the anchor without starting a slide.
        /// </summary>
        private static void InitSlideFromCurrentVelocity(Entity e)
        {
            // Falling speed: peak of the observed motion.Y values (negative when falling).
            double cur = 0;
            if (e.SidedPos != null) cur = e.SidedPos.Motion.Y;
            // Motion.Y is negative when falling, so each reading is negated. The largest is taken
            // and clamped to 0. Example: readings −0.3, −0.1 and 0 give a peak of 0.3; a rising
            // player gives 0.
            double peak = Math.Max(0,
                                   Math.Max(-cur,
                                   Math.Max(-e.Pos.Motion.Y, -e.ServerPos.Motion.Y)));

            // A peak below DownTriggerMin means no slide: the climb just pins in place.
            if (peak < DownTriggerMin)
            {
                sliding = false;
                slideV = 0;
                lastDownSpeed = 0; lastDownMs = 0;
                return;
            }

            // A fresh, larger buffered sample replaces the observed peak.
            ICoreClientAPI capi = capiRef;
            // Without a client API, nowMs is 0, so a stored sample counts as fresh only if its
            // time is within 150 ms of zero.
            long nowMs = capi?.World?.ElapsedMilliseconds ?? 0;
            bool buffered = (nowMs - lastDownMs) <= SlideSampleFreshMs && lastDownSpeed > peak;
            if (buffered) peak = lastDownSpeed;

            // Consume the buffer so a single push can't trigger two climbs.
            lastDownSpeed = 0; lastDownMs = 0;

            sliding = true;
            // The cap bounds the total slide. With the decay below, the distance can't exceed
            // slideV × SlideTauSeconds, which is at most 10 × 0.55 = 5.5 blocks.
            slideV = Math.Min(peak, SlideVCap);
        }

        /// <summary>
        /// Per-tick slide ease. Decays slideV exponentially and moves the anchor down by the
        /// distance covered during the tick.
        /// </summary>
        private static void AdvanceSlide(ICoreClientAPI capi, float dt)
        {
            if (dt <= 0) return;

            // drop is the exact distance covered while speed decays over dt: v0·τ·(1 − e^(−dt/τ)).
            // Example: v0 = 1 and dt = 0.05 give e ≈ 0.913 and a drop of ≈ 0.048. From v0 = 1 the
            // slide ends at 0.2 after τ·ln5 ≈ 0.89 s.
            double eFactor = Math.Exp(-dt / SlideTauSeconds);
            double prevV = slideV;
            slideV *= eFactor;
            // Stop sliding as soon as the space below is blocked.
            double drop = prevV * SlideTauSeconds * (1.0 - eFactor);
            if (drop > 0)
            {
                // Down-only slide.
                double newAnchorY = anchor.Y - drop;
                // Only the two blocks at the new anchor are tested. When they are blocked, the
                // anchor stays where it was and sliding ends for good.
                if (!IsSpaceFree(capi, anchor.X, newAnchorY, anchor.Z))
                {
                    sliding = false; slideV = 0; return;
                }
                anchor.Y = newAnchorY;
            }

            // The slide also ends once the speed decays to SlideStopSpeed; the player then stays
            // pinned at the last anchor.
            if (slideV <= SlideStopSpeed) { sliding = false; slideV = 0; }
        }

        private static bool IsSpaceFree(ICoreClientAPI capi, double x, double y, double z)
        {
            int bx = (int)Math.Floor(x);
            int by = (int)Math.Floor(y);
            int bz = (int)Math.Floor(z);
            IBlockAccessor ba = capi.World.BlockAccessor;
            Block feet = ba.GetBlock(new BlockPos(bx, by, bz));
            Block head = ba.GetBlock(new BlockPos(bx, by + 1, bz));
            // A missing block, air, or a block with no collision boxes counts as free.
            bool feetFree = feet == null || feet.Id == 0 || feet.CollisionBoxes == null || feet.CollisionBoxes.Length == 0;
            bool headFree = head == null || head.Id == 0 || head.CollisionBoxes == null || head.CollisionBoxes.Length == 0;
            return feetFree && headFree;
        }

        // ---------- Block-interaction guard ----------

        private const long BlockWarnCooldownMs = 1500;
        private static long lastBlockWarnMs;
        private static bool mouseHooked;

        private static void OnMouseDownWhileClimbing(MouseEvent e)
        {
            // Clicks already handled elsewhere are left alone.
            if (!active || e.Handled || capiRef == null) return;
            if (e.Button != EnumMouseButton.Right && e.Button != EnumMouseButton.Left) return;
            // Clicks over dialogs or the hotbar pass through so UI stays usable while clinging.
            if (MouseOverDialogOrHotbar(capiRef)) return;
            // Swallow world clicks while clinging and show a rate-limited error message.
            e.Handled = true;
            long now = capiRef.World.ElapsedMilliseconds;
            // The click is swallowed every time; only the message is limited to one per
            // BlockWarnCooldownMs (1.5 s).
            if (now - lastBlockWarnMs > BlockWarnCooldownMs)
            {
                lastBlockWarnMs = now;
                // The source falls back from the held item, to the owner, to the local player.
                object errSource = (object)owner?.InventoryManager?.ActiveHotbarSlot?.Itemstack?.Collectible
                                ?? owner
                                ?? capiRef.World.Player;
                capiRef.TriggerIngameError(errSource, "mountain-nointeract", "can't interact while climbing");
            }
        }

        // Clicks on open dialogs, or on HUD dialogs with "Hotbar"/"Toolbar" in their debug name,
        // are let through.
        private static bool MouseOverDialogOrHotbar(ICoreClientAPI capi)
        {
            if (capi.Gui?.OpenedGuis == null) return false;
            int mx = capi.Input.MouseX;
            int my = capi.Input.MouseY;
            for (int i = 0; i < capi.Gui.OpenedGuis.Count; i++)
            {
                GuiDialog dlg = capi.Gui.OpenedGuis[i];
                if (dlg == null || !dlg.IsOpened()) continue;

                bool isHotbarHud = dlg.DialogType == EnumDialogType.HUD &&
                                   ((dlg.DebugName?.IndexOf("Hotbar", StringComparison.OrdinalIgnoreCase) >= 0) ||
                                    (dlg.DebugName?.IndexOf("Toolbar", StringComparison.OrdinalIgnoreCase) >= 0));
                // HUD elements other than the hotbar or toolbar never let a click through.
                if (dlg.DialogType != EnumDialogType.Dialog && !isHotbarHud) continue;

                // A dialog capturing raw mouse input takes the click wherever the cursor is.
                if (dlg.CaptureRawMouse()) return true;
                foreach (GuiComposer c in dlg.Composers.Values)
                {
                    if (c != null && c.Bounds.PointInside(mx, my)) return true;
                }
            }
            return false;
        }

        private const string ClimbAttrKey = "climbmountain:climbing";
    }
}
