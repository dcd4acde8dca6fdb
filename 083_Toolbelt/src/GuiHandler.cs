using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Toolbelt
{
    /// <summary>
    /// Client-side owner of the slot HUD and the toolbelt inventory it opens; all public calls do
    /// nothing once disposed.
    /// </summary>
    public sealed class GuiHandler : IDisposable
    {
        private const string DialogName = "toolbelt-slots-dialog";

        private const string ToolbeltInvClassName = "toolbelt";

        // Show at most 4 slots
        private const int MaxVisibleSlots = 4;

        private const string WatchedKeySlotCount = "toolbelt-qslots";

        private readonly ICoreClientAPI capi;
        private bool disposed;

        private SlotsDialog dialog;
        private ToolbeltInventory toolbeltInventory;
        private readonly ToolbeltClientConfig clientConfig;

        public bool IsOpen => dialog != null && dialog.IsOpened();

        public GuiHandler(ICoreClientAPI capi) : this(capi, ToolbeltClientConfig.LoadOrCreate(capi))
        {
        }

        public GuiHandler(ICoreClientAPI capi, ToolbeltClientConfig clientConfig)
        {
            this.capi = capi;
            this.clientConfig = clientConfig ?? new ToolbeltClientConfig();
        }

        public void Toggle()
        {
            if (disposed) return;
            if (IsOpen) Hide();
            else Show();
        }

        /// <summary>
        /// Result is always in 0..4: a negative synced value gives 0, and a value such as 7 is cut
        /// to 4.
        /// </summary>
        private int GetServerVisibleSlotsForLocalPlayer()
        {
            // Read the server-authored WatchedAttributes, which is synced to the client.
            // This avoids using the clamped IInventory.Count for visibility.
            var player = capi.World?.Player;
            if (player?.Entity?.WatchedAttributes == null) return 0;

            int count = player.Entity.WatchedAttributes.GetInt(WatchedKeySlotCount, 0);
            if (count < 0) count = 0;
            if (count > MaxVisibleSlots) count = MaxVisibleSlots;
            return count;
        }

        public void Show()
        {
            if (disposed) return;

            var player = capi.World?.Player;
            if (player?.InventoryManager == null) return;

            // Visibility follows the synced count rather than the inventory size, which always
            // holds four slots here.
            int desiredCount = GetServerVisibleSlotsForLocalPlayer();
            if (desiredCount <= 0)
            {
                // No belt (or 0 slots) => hide.
                Hide();
                return;
            }

            // Only operate on the server-owned toolbelt inventory (never player.inventory).
            var inv = player.InventoryManager.GetOwnInventory(ToolbeltInvClassName) as ToolbeltInventory;
            // A placeholder built here is opened at once so the grid has a registered inventory to
            // click into.
            if (inv == null)
            {
                // Fallback: if the client doesn't currently have it, open a placeholder instance.
                // This can happen briefly during connect/join.
                string ownerUid = player.PlayerUID ?? "client";
                toolbeltInventory = new ToolbeltInventory(ownerUid, capi, MaxVisibleSlots);
                player.InventoryManager.OpenInventory(toolbeltInventory);
                inv = toolbeltInventory;
            }
            else
            {
                toolbeltInventory = inv;
            }

            // Ensure client inventory matches expected max slots (grid uses indices).
            toolbeltInventory.EnsureSlotCount(MaxVisibleSlots);

            // Opening registers the inventory on the client and causes the server to open/load it.
            // Without this, clicking slots can do nothing (inventory not fully opened).
            if (!toolbeltInventory.HasOpened(player))
            {
                player.InventoryManager.OpenInventory(toolbeltInventory);
            }
            inv = toolbeltInventory;

            if (inv == null) return;

            // Visible slots are 0..min(count, 4)
            int shown = Math.Min(desiredCount, inv.Count);
            if (shown <= 0) return;

            var visibleSlots = new int[shown];
            for (int i = 0; i < shown; i++) visibleSlots[i] = i;

            // One dialog is reused across toggles; Build clears and recomposes it each time.
            if (dialog == null) dialog = new SlotsDialog(capi, clientConfig);
            dialog.Build(inv, visibleSlots);
            // Either follow the player or stay near the hotbar, as configured.
            if (clientConfig.FollowPlayerSlots)
            {
                dialog.SetPlayerAnchor();
            }
            else
            {
                dialog.SetScreenAnchor();
            }
            dialog.TryOpen(false);
        }

        /// <summary>
        /// Closes the dialog before the inventory so the grid is gone before its inventory is
        /// closed.
        /// </summary>
        public void Hide()
        {
            if (disposed) return;

            if (dialog != null && dialog.IsOpened())
                dialog.TryClose();

            // Fully close the toolbelt client inventory when hiding.
            var player = capi.World?.Player;
            if (player?.InventoryManager != null && toolbeltInventory != null && toolbeltInventory.HasOpened(player))
            {
                player.InventoryManager.CloseInventory(toolbeltInventory);
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;

            // Try to close the dialog, but guard against null API objects
            // that may have been captured from a previous game session.
            if (dialog != null)
            {
                // TryClose is wrapped because the API objects it touches may already be stale;
                // Dispose and nulling still run if it throws.
                try
                {
                    dialog.TryClose();
                }
                catch
                {
                    // Swallow — the API context may already be stale.
                }
                dialog.Dispose();
                dialog = null;
            }

            // Mirror Show(): the toolbelt inventory is opened via
            // capi.World.Player.InventoryManager.OpenInventory(...).
            // Always close the local instance explicitly to avoid a hung,
            // corrupt inventory across reconnects / mod reloads.
            var player = capi.World?.Player;
            if (player?.InventoryManager != null &&
                toolbeltInventory != null &&
                toolbeltInventory.HasOpened(player))
            {
                player.InventoryManager.CloseInventory(toolbeltInventory);
            }
            // Cleared even when the close above was skipped, so a later Show looks the inventory
            // up again.
            toolbeltInventory = null;
        }

        // -----------------------------
        // Dialog
        // -----------------------------
        private sealed class SlotsDialog : GuiDialog
        {
            private BlockSelection anchorBlockSele;
            private ElementBounds[] slotBounds;
            private int[] slotIndices;
            private IInventory builtInventory;
            private int lastVisibleCount;
            private readonly ToolbeltClientConfig config;

            /// <summary>
            /// No toggle key of its own; GuiHandler opens and closes it.
            /// </summary>
            public override string ToggleKeyCombinationCode => null;
            public override EnumDialogType DialogType => EnumDialogType.HUD;
            /// <summary>
            /// Not focusable, so the HUD does not take keyboard focus from the game.
            /// </summary>
            public override bool Focusable => false;

            public SlotsDialog(ICoreClientAPI capi) : this(capi, new ToolbeltClientConfig()) { }

            public SlotsDialog(ICoreClientAPI capi, ToolbeltClientConfig config) : base(capi)
            {
                this.config = config ?? new ToolbeltClientConfig();
            }

            public void SetWorldAnchor(BlockSelection blockSelection)
            {
                anchorMode = AnchorMode.BlockSelection;
                anchorBlockSele = blockSelection?.Clone();
            }

            public void SetPlayerAnchor()
            {
                anchorMode = AnchorMode.Player;
                anchorBlockSele = null;
            }

            public void SetScreenAnchor()
            {
                anchorMode = AnchorMode.None;
                anchorBlockSele = null;
            }

            /// <summary>
            /// Used as the grid's send action; null entries in an array are skipped.
            /// </summary>
            private void SendPacketToServer(object packetOrPackets)
            {
                if (packetOrPackets == null) return;

                // GuiElementItemSlotGrid may call the action with either:
                // - a single object
                // - an array (object[]) of objects
                // We MUST send each object individually.
                if (packetOrPackets is object[] arr)
                {
                    for (int i = 0; i < arr.Length; i++)
                    {
                        var packet = arr[i];
                        if (packet == null) continue;
                        capi.Network.SendPacketClient(packet);
                    }
                }
                else
                {
                    capi.Network.SendPacketClient(packetOrPackets);
                }
            }

            // Size/position the dialog from the slot bounds so the dialog
            // covers only the slots, with no content padding around them.
            private void TightenDialogBoundsToSlots()
            {
                // Does nothing until Build has composed the dialog and produced at least one slot
                // bound.
                if (SingleComposer == null || slotBounds == null || slotBounds.Length == 0) return;

                double minX = double.MaxValue, minY = double.MaxValue;
                double maxX = double.MinValue, maxY = double.MinValue;
                bool any = false;

                for (int i = 0; i < slotBounds.Length; i++)
                {
                    var b = slotBounds[i];
                    if (b == null) continue;

                    double left = b.absX;
                    double top = b.absY;
                    double right = left + b.OuterWidth;
                    double bottom = top + b.OuterHeight;

                    // Slots whose bounds are not yet computed give NaN and are left out of the
                    // box.
                    if (double.IsNaN(left) || double.IsNaN(top) || double.IsNaN(right) || double.IsNaN(bottom)) continue;
                    any = true;
                    if (left < minX) minX = left;
                    if (top < minY) minY = top;
                    if (right > maxX) maxX = right;
                    if (bottom > maxY) maxY = bottom;
                }

                if (!any) return;

                // Pad the bounds by 2 pixels on each side.
                minX -= 2;
                minY -= 2;
                maxX += 2;
                maxY += 2;
                // Dialog bounds are pinned in absolute pixels; offsets, margins and padding are
                // zeroed so no alignment moves the box away from the slots.
                if (maxX < minX || maxY < minY) return;

                var dialogBounds = SingleComposer.Bounds;
                dialogBounds.Alignment = EnumDialogArea.None;
                dialogBounds.fixedOffsetX = 0;
                dialogBounds.fixedOffsetY = 0;
                dialogBounds.absFixedX = minX;
                dialogBounds.absFixedY = minY;
                dialogBounds.absInnerWidth = maxX - minX;
                dialogBounds.absInnerHeight = maxY - minY;
                dialogBounds.absMarginX = 0;
                dialogBounds.absMarginY = 0;
                dialogBounds.absPaddingX = 0;
                dialogBounds.absPaddingY = 0;
                dialogBounds.absOffsetX = 0;
                dialogBounds.absOffsetY = 0;
            }

            /// <summary>
            /// Same 0..4 clamp as GuiHandler, read every frame so changes to the belt count show up
            /// without reopening.
            /// </summary>
            private int GetServerVisibleSlotsNow()
            {
                var player = capi.World?.Player;
                if (player?.Entity?.WatchedAttributes == null) return 0;
                int count = player.Entity.WatchedAttributes.GetInt(WatchedKeySlotCount, 0);
                if (count < 0) count = 0;
                if (count > MaxVisibleSlots) count = MaxVisibleSlots;
                return count;
            }

            private void RebuildForVisibleCount(int desiredCount)
            {
                if (builtInventory == null) return;
                // A count of zero closes the HUD instead of building an empty grid.
                if (desiredCount <= 0)
                {
                    TryClose();
                    return;
                }

                var visibleSlots = new int[desiredCount];
                for (int i = 0; i < desiredCount; i++) visibleSlots[i] = i;
                Build(builtInventory, visibleSlots);
            }

            private AnchorMode anchorMode = AnchorMode.None;
            /// <summary>
            /// With 0.5 the anchor point sits at mid-height of the block.
            /// </summary>
            private const double floatyDialogPosition = .5; // Where (0-1) of block (vertically), to put the grid
            /// <summary>
            /// With 0.75 the grid's bottom quarter hangs below the projected point.
            /// </summary>
            private const double floatyDialogAlign = .75; // How high (0.5 -> 1) half way to 100% up the grid it should be

            private const double playerAnchorHeight = .9;   // How high above the player center to place the slot row
            private const double orbitForwardNear = 0.05;  // distance ahead of the body for the outermost slots
            private const double orbitForwardFar  = 0.1;   // distance ahead of the body for the inner slots
            private const double orbitSideWide    = 0.40;  // lateral distance of the outermost slots
            private const double orbitSideNarrow  = 0.22;  // lateral distance at the edge of the inner band
            // Fraction of the slot index range treated as the inner band.
            private const double innerBandNorm = 1.0 / 3.0;

            // Flat placement like the hotbar:
            // - slots live on the same Y as the hotbar
            // - nudged up by a configurable gap in pixels
            private const double hotbarDialogHeightPx = 80;
            private const double hotbarRenderYOffsetPx = 15;
            // How many unscaled GUI pixels the toolbelt row should float above the hotbar.
            private const double toolbeltGapAboveHotbarPx = 50;
            // Unscaled GUI-pixel offsets for the horizontal/vertical slot placement.
            private const double toolbeltScreenOffsetXPx = 0;
            private const double toolbeltScreenOffsetYPx = 0;

            private void PositionSlotsScreenAboveHotbar()
            {
                if (slotBounds == null || slotBounds.Length == 0) return;

                double screenW = capi.Render.FrameWidth;
                double screenH = capi.Render.FrameHeight;

                // Flat, hotbar-style placement:
                // Use the same hotbar Y as the native hotbar and
                // float the row upward by a configurable gap.

                double hotbarTop = screenH - GuiElement.scaled(hotbarDialogHeightPx) + GuiElement.scaled(hotbarRenderYOffsetPx);

                // Compute total row width from the first slot's outer dimensions.
                double slotSize = slotBounds[0].OuterWidth;
                double slotHeight = slotBounds[0].OuterHeight;
                double pad = GuiElement.scaled(GuiElementItemSlotGridBase.unscaledSlotPadding);

                int count = slotBounds.Length;
                // Row width is n slots plus n-1 gaps; slot size is taken from the first slot, so
                // all slots are assumed to be equal.
                double totalSlotsWidth = count * slotSize + (count - 1) * pad;

                // Center the row horizontally on the screen.
                double baseX = screenW / 2 - totalSlotsWidth / 2 + GuiElement.scaled(toolbeltScreenOffsetXPx);

                // Start from the hotbar's top and move up by the configured gap.
                // Fall back to the default gap when the configured value is not a finite number.
                double rawGap = toolbeltGapAboveHotbarPx;
                if (config != null)
                {
                    rawGap = config.ToolbeltGapAboveHotbarPx;
                    if (double.IsNaN(rawGap) || double.IsInfinity(rawGap))
                    {
                        rawGap = toolbeltGapAboveHotbarPx;
                    }
                }

                double gapPx = rawGap;
                // The configured gap is in unscaled pixels and is scaled here like the other
                // offsets.
                double baseY = (hotbarTop - slotHeight - GuiElement.scaled(gapPx)) + GuiElement.scaled(toolbeltScreenOffsetYPx);

                for (int i = 0; i < count; i++)
                {
                    var b = slotBounds[i];
                    b.Alignment = EnumDialogArea.None;
                    b.fixedOffsetX = 0;
                    b.fixedOffsetY = 0;

                    b.absFixedX = baseX + i * (slotSize + pad);
                    b.absFixedY = baseY;

                    b.absMarginX = 0;
                    b.absMarginY = 0;
                }
            }

            public void Build(IInventory inventory, int[] visibleSlots)
            {
                // Old composers are dropped first so a rebuild after a count change leaves no
                // stale grids behind.
                ClearComposers();

                builtInventory = inventory;
                // visibleSlots must not be null; the loop below reads its Length without a check.
                lastVisibleCount = visibleSlots != null ? visibleSlots.Length : 0;

                var dialogBounds = ElementBounds
                    .Fixed(0, 0, 1, 1)
                    .WithParent(capi.Gui.WindowBounds);

                var compo = capi.Gui.CreateCompo(DialogName, dialogBounds);

                // Cache for per-frame repositioning in OnRenderGUI.
                slotIndices = visibleSlots;

                double slotSize = GuiElementPassiveItemSlot.unscaledSlotSize;
                double pad = GuiElementItemSlotGridBase.unscaledSlotPadding;

                slotBounds = new ElementBounds[visibleSlots.Length];

                for (int i = 0; i < visibleSlots.Length; i++)
                {
                    // Keep each slot at a fixed logical (unscaled GUI pixel) size,
                    // and let VS scale it by GuiScale.
                    var b = ElementBounds.Fixed(10 + i * (slotSize + pad), 10, slotSize, slotSize)
                        .WithParent(capi.Gui.WindowBounds);
                    slotBounds[i] = b;

                    // Each grid covers exactly one inventory index, so slots can be placed on
                    // their own instead of in a fixed row.
                    var thisSlot = new int[] { visibleSlots[i] };

                    var grid = new GuiElementItemSlotGrid(
                        capi,
                        inventory,
                        SendPacketToServer,
                        1,
                        thisSlot,
                        b
                    );

                    // Disable the grid's keyboard-highlight outline.
                    grid.KeyboardControlEnabled = false;
                    // Every visible slot accepts clicks; what a click may do is decided by the
                    // inventory and the server.
                    grid.CanClickSlot = _ => true;

                    compo.AddInteractiveElement(grid, "toolbelt-slot-grid-" + i);
                }

                // Bounds are computed during Compose, so tightening must run after it to read real
                // absX and absY.
                compo.Compose(false);
                SingleComposer = compo;

                // Apply tight fixed bounds right after compose.
                TightenDialogBoundsToSlots();
            }

            public override void OnRenderGUI(float deltaTime)
            {
                // Pick up server belt-count changes (rebuild + reposition handles it).
                int desired = GetServerVisibleSlotsNow();
                if (desired != lastVisibleCount)
                {
                    // A drop to zero closes the dialog inside this call, but the rest of this
                    // frame still renders.
                    RebuildForVisibleCount(desired);
                    lastVisibleCount = desired;
                }

                if (SingleComposer != null)
                {
                    // Screen Y from the projection counts upward from the bottom, so it is flipped
                    // with FrameHeight minus Y.
                    if (anchorMode == AnchorMode.BlockSelection && anchorBlockSele?.Position != null)
                    {
                        // Anchor the dialog in *world space*:
                        Vec3d pos = new Vec3d(anchorBlockSele.Position.X + 0.5, anchorBlockSele.Position.Y + floatyDialogPosition, anchorBlockSele.Position.Z + 0.5);
                        Vec3d cameraPos = MatrixToolsd.Project(
                            pos,
                            capi.Render.PerspectiveProjectionMat,
                            capi.Render.PerspectiveViewMat,
                            capi.Render.FrameWidth,
                            capi.Render.FrameHeight
                        );

                        // Only reposition when the anchor is in front of the camera
                        if (cameraPos.Z >= 0)
                        {
                            SingleComposer.Bounds.Alignment = EnumDialogArea.None;
                            SingleComposer.Bounds.fixedOffsetX = 0;
                            SingleComposer.Bounds.fixedOffsetY = 0;
                            // keep the composer centered horizontally on the block
                            SingleComposer.Bounds.absFixedX = cameraPos.X - SingleComposer.Bounds.OuterWidth / 2;
                            // then lift it up by a fraction of its own height
                            SingleComposer.Bounds.absFixedY = capi.Render.FrameHeight - cameraPos.Y - SingleComposer.Bounds.OuterHeight * floatyDialogAlign;
                            SingleComposer.Bounds.absMarginX = 0;
                            SingleComposer.Bounds.absMarginY = 0;
                        }

                        // Tightening runs every frame so the dialog box keeps covering the slots
                        // as they move.
                        TightenDialogBoundsToSlots();
                    }
                    else if (anchorMode == AnchorMode.Player)
                    {
                        // Player-anchored layout: spread the slots in an arc around the torso.
                        if (slotBounds != null && slotIndices != null)
                        {
                            var playerEnt = capi.World?.Player?.Entity;
                            if (playerEnt?.Pos != null)
                            {
                                double baseX = playerEnt.Pos.X;
                                double baseY = playerEnt.Pos.Y + playerAnchorHeight;
                                double baseZ = playerEnt.Pos.Z;

                                double yaw = playerEnt.Pos.Yaw;

                                double sinYaw = Math.Sin(yaw);
                                double cosYaw = Math.Cos(yaw);

                                // Forward is (sin yaw, cos yaw) and right is (cos yaw, -sin yaw);
                                // the two are perpendicular in the XZ plane.
                                double forwardX = sinYaw;
                                double forwardZ = cosYaw;

                                double rightX = cosYaw;
                                double rightZ = -sinYaw;

                                int total = slotBounds.Length;
                                for (int i = 0; i < total; i++)
                                {
                                    double u;
                                    if (total <= 1)
                                        u = 0.0;
                                    else
                                        u = ((double)i / (total - 1)) * 2.0 - 1.0; // -1..+1

                                    double mag = Math.Abs(u);      // 0..1
                                    double sign = (u < 0 ? -1.0 : u > 0 ? 1.0 : 0.0);

                                    double forwardAmount;
                                    double sideAmount;
                                    double innerBand = innerBandNorm;
                                    // Clamped so the inner band never has zero width, which would
                                    // divide by zero below.
                                    if (innerBand < 0.0001) innerBand = 0.0001;
                                    if (innerBand > 1.0) innerBand = 1.0;

                                    // Inner band: side offset grows from 0 to 0.22 at a constant
                                    // 0.1 forward. Outer band: side goes 0.22 to 0.40 while
                                    // forward shrinks 0.1 to 0.05.
                                    if (mag <= innerBand)
                                    {
                                        // Inner band: close to the body, in front of the chest.
                                        forwardAmount = orbitForwardFar;
                                        double local = mag / innerBand;   // 0 at center, 1 at outer edge
                                        if (local > 1.0) local = 1.0;
                                        sideAmount = orbitSideNarrow * local;
                                    }
                                    else
                                    {
                                        // Outer band: move outward to the sides and closer to the body.
                                        double local = (mag - innerBand) / (1.0 - innerBand); // 0..1 over the outer band
                                        if (local < 0.0) local = 0.0;
                                        if (local > 1.0) local = 1.0;

                                        forwardAmount = orbitForwardFar + (orbitForwardNear - orbitForwardFar) * local;
                                        sideAmount = orbitSideNarrow + (orbitSideWide - orbitSideNarrow) * local;
                                    }

                                    double side = sign * sideAmount;

                                    // World point around torso at chosen height.
                                    double px = baseX + forwardX * forwardAmount + rightX * side;
                                    double py = baseY;
                                    double pz = baseZ + forwardZ * forwardAmount + rightZ * side;

                                    Vec3d cameraPos = MatrixToolsd.Project(
                                        new Vec3d(px, py, pz),
                                        capi.Render.PerspectiveProjectionMat,
                                        capi.Render.PerspectiveViewMat,
                                        capi.Render.FrameWidth,
                                        capi.Render.FrameHeight
                                    );

                                    // A slot behind the camera keeps last frame's position instead
                                    // of being hidden.
                                    if (cameraPos.Z < 0)
                                    {
                                        // Behind the camera; skip updating this slot this frame.
                                        continue;
                                    }

                                    var b = slotBounds[i];
                                    b.Alignment = EnumDialogArea.None;
                                    b.fixedOffsetX = 0;
                                    b.fixedOffsetY = 0;

                                    // Position so that orbit point is near the slot's center.
                                    b.absFixedX = cameraPos.X - b.OuterWidth / 2;
                                    b.absFixedY = capi.Render.FrameHeight - cameraPos.Y - b.OuterHeight / 2;
                                    b.absMarginX = 0;
                                    b.absMarginY = 0;
                                }

                                TightenDialogBoundsToSlots();
                            }
                        }
                    }
                    else if (anchorMode == AnchorMode.None)
                    {
                        // Flat, hotbar-style layout:
                        // Position the belt slots horizontally centered, near the native hotbar's Y.
                        PositionSlotsScreenAboveHotbar();
                        TightenDialogBoundsToSlots();
                    }
                }

                base.OnRenderGUI(deltaTime);
            }

            private enum AnchorMode
            {
                None,
                BlockSelection,
                Player,
            }
        }
    }
}
