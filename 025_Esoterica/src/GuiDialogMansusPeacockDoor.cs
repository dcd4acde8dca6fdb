/*
 * Offers a menu of three Mansus locations over a full-screen image, with the player put into a
 * sleep pose and pinned in place while it is open. Opening resets the locationChosen flag, builds
 * the buttons, starts the "sleep" animation (or "sit" if that fails) and begins a 100 ms tick
 * listener that writes the recorded position back. A button picks one of four items at random for
 * its location, sends a MansusInteractPacket on the "mansusinteract" channel, opens
 * GuiDialogMansusPeacockDoorStory with the same location and item, sets the flag and closes. On
 * close, the sleep and sit animations are stopped only when the flag is unset, so the pose carries
 * on into the story page when a location was picked.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Common.Entities;

namespace Esoterica
{
    /// <summary>
    /// Location menu in which each button leads to a story page and a server message.
    /// </summary>
    public class GuiDialogMansusPeacockDoor : GuiDialog
    {
        private ICoreClientAPI capi;
        private GuiElementImage bgImage;
        /// <summary>
        /// Position recorded at open and rewritten on every tick of the listener.
        /// </summary>
        private double originalPlayerX, originalPlayerY, originalPlayerZ;
        private long? movementPreventionListenerId;
        /// <summary>
        /// Tells the close handler whether a location was picked, which decides whether the sleep
        /// pose is kept.
        /// </summary>
        private bool locationChosen;

        /// <summary>
        /// No key combination opens or closes this dialog; it is opened from code.
        /// </summary>
        public override string ToggleKeyCombinationCode => null;

        public GuiDialogMansusPeacockDoor(ICoreClientAPI capi) : base(capi)
        {
            this.capi = capi;
        }

        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            // Reset on every open, so an earlier choice does not keep the pose after a later
            // cancelled visit.
            locationChosen = false;
            SetupDialog();
            EnterSleepState();
            StartMovementPrevention();
        }

        private void SetupDialog()
        {
            // Clear any existing composers first
            ClearComposers();

            // Set up fixed dimensions (1920x1080)
            double dialogWidth = 1920;
            double dialogHeight = 1080;

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            ElementBounds bgBounds = ElementBounds.Fixed(0, 0, dialogWidth, dialogHeight);
            
            // Button positions over the background image
            ElementBounds peacockDoorButtonBounds = ElementBounds.Fixed(512 , 304, 200, 40); // For peacock door button
            ElementBounds wormMuseumButtonBounds = ElementBounds.Fixed(300, 380, 200, 40); // For worm museum button
            ElementBounds redChurchButtonBounds = ElementBounds.Fixed(609, 524, 200, 40); // For red church button
            ElementBounds fillImageBounds = ElementBounds.Fill;
            
            // Create background image element
            bgImage = new GuiElementImage(capi, fillImageBounds, new AssetLocation("esoterica:textures/gui/mansus.png"));

            SingleComposer = capi.Gui.CreateCompo("mansusPeacockDoorDialog", dialogBounds)
                .AddDialogBG(bgBounds, false, 1f)
                .BeginChildElements(bgBounds)
                    .AddStaticElement(bgImage)
                .EndChildElements()
                .AddSmallButton("THE PEACOCK DOOR", OnPeacockDoorClicked, peacockDoorButtonBounds, key: "peacockDoorButton")
                .AddSmallButton("THE WORM MUSEUM", OnWormMuseumClicked, wormMuseumButtonBounds, key: "wormMuseumButton")
                .AddSmallButton("THE RED CHURCH", OnRedChurchClicked, redChurchButtonBounds, key: "redChurchButton")
                .Compose();
        }

        /// <summary>
        /// Each handler passes its location key to ShowStoryDialog and returns true to mark the
        /// click as handled.
        /// </summary>
        private bool OnPeacockDoorClicked()
        {
            ShowStoryDialog("peacockdoor");
            return true;
        }

        private bool OnWormMuseumClicked()
        {
            ShowStoryDialog("wormmuseum");
            return true;
        }

        private bool OnRedChurchClicked()
        {
            ShowStoryDialog("redchurch");
            return true;
        }

        private void ShowStoryDialog(string source)
        {
            // Each list holds four items, and "esoterica:lore4-history4" appears in all three
            // lists.
            AssetLocation[] backdoorItems = new AssetLocation[] { 
                new AssetLocation("esoterica:lore3-lantern3"),
                new AssetLocation("esoterica:lore3-forge3"), 
                new AssetLocation("esoterica:lore4-history4"),
                new AssetLocation("esoterica:volume-proporticant")
            };
            
            AssetLocation[] moonItems = new AssetLocation[] { 
                new AssetLocation("esoterica:lore3-winter3"),
                new AssetLocation("esoterica:lore3-moth3"), 
                new AssetLocation("esoterica:lore4-history4"),
                new AssetLocation("esoterica:bieddesblade")
            };
            
            AssetLocation[] frontdoorItems = new AssetLocation[] { 
                new AssetLocation("esoterica:lore3-heart3"),
                new AssetLocation("esoterica:lore3-grail3"), 
                new AssetLocation("esoterica:lore4-history4"),
                new AssetLocation("esoterica:frangiclave")
            };

            // Select random item from the appropriate array
            AssetLocation[] selectedItems = source == "peacockdoor" ? backdoorItems : 
                                           source == "wormmuseum" ? moonItems : 
                                           frontdoorItems;
            // Next(4) returns 0 to 3, so each of the four items has a one-in-four chance.
            var randomIndex = capi.World.Rand.Next(selectedItems.Length);
            var chosenItem = selectedItems[randomIndex];
            
            // Always show a story - no "Nothing" case
            MansusInteractPacket packet = new MansusInteractPacket(source, chosenItem);
            capi.Network.GetChannel("mansusinteract").SendPacket(packet);
            
            // Open the story dialog
            var storyDialog = new GuiDialogMansusPeacockDoorStory(capi, source, chosenItem);
            storyDialog.TryOpen();
            
            // Set before TryClose, because the close handler reads it to decide whether to stop
            // the sleep pose.
            locationChosen = true;
            TryClose();
        }

        /// <summary>
        /// Falls back to "sit" when "sleep" throws or is not found.
        /// </summary>
        private void EnterSleepState()
        {
            var player = capi.World.Player;
            if (player?.Entity?.AnimManager != null)
            {
                // Try to play "sleep" animation first, not "sit"
                try
                {
                    // StartAnimation reports a missing animation by returning false; turning that
                    // into an exception sends both cases to the single "sit" fallback.
                    if (!player.Entity.AnimManager.StartAnimation("sleep"))
                    {
                        throw new Exception("sleep animation not found");
                    }
                    capi.World.Logger.Debug("Started sleep animation");
                }
                catch (Exception)
                {
                    // If sleep animation fails, try sit as fallback but log it
                    try
                    {
                        // The return value is not checked here, so a missing "sit" animation still
                        // logs as started.
                        player.Entity.AnimManager.StartAnimation("sit");
                        capi.World.Logger.Debug("Started sit animation as fallback");
                    }
                    catch (Exception ex2)
                    {
                        capi.World.Logger.Debug("Could not start sleep or sit animation: " + ex2.Message);
                    }
                }
            }
            
            capi.World.Logger.Debug("Entering dream realm sleep state for Mansus (Peacock Door path)");
        }

        /// <summary>
        /// Records the current position and registers a listener that restores it every 100 ms; the
        /// id is kept for unregistering on close.
        /// </summary>
        private void StartMovementPrevention()
        {
            var player = capi.World.Player;
            if (player?.Entity != null)
            {
                originalPlayerX = player.Entity.Pos.X;
                originalPlayerY = player.Entity.Pos.Y;
                originalPlayerZ = player.Entity.Pos.Z;
                
                movementPreventionListenerId = capi.Event.RegisterGameTickListener(_ => PreventPlayerMovement(), 100);
            }
        }

        /// <summary>
        /// Does nothing and writes no log when no listener is active, so the close handler can call
        /// it unconditionally.
        /// </summary>
        private void StopMovementPrevention()
        {
            if (movementPreventionListenerId != null)
            {
                capi.World.Logger.Debug("Stopping movement prevention timer");
                capi.Event.UnregisterGameTickListener(movementPreventionListenerId.Value);
                movementPreventionListenerId = null;
                capi.World.Logger.Debug("Movement prevention timer stopped");
            }
        }

        /// <summary>
        /// Run by a game tick listener, so the position is written from the game thread. Errors
        /// are logged so the timer keeps firing.
        /// </summary>
        private void PreventPlayerMovement()
        {
            try
            {
                var player = capi.World.Player;
                if (player?.Entity != null)
                {
                    // All three axes are written back every tick, which undoes both horizontal and
                    // vertical movement.
                    player.Entity.Pos.X = originalPlayerX;
                    player.Entity.Pos.Y = originalPlayerY;
                    player.Entity.Pos.Z = originalPlayerZ;
                    
                    // Continuously ensure player animation is stopped
                    if (player.Entity.AnimManager != null)
                    {
                        // Stop movement animations if any exist
                        try
                        {
                            // All three stops share one try, so a throw on one skips the rest
                            // until the next tick.
                            player.Entity.AnimManager.StopAnimation("walk");
                            player.Entity.AnimManager.StopAnimation("run");
                            player.Entity.AnimManager.StopAnimation("move");
                        }
                        catch { /* Ignore if animations can't be stopped */ }
                    }
                }
            }
            catch (Exception ex)
            {
                capi.World.Logger.Debug($"Movement prevention failed: {ex.Message}");
            }
        }

        public override void OnGuiClosed()
        {
            base.OnGuiClosed();
            StopMovementPrevention();
            
            // When a location was chosen, the sleep or sit animation is left running for the story
            // page.
            if (!locationChosen && capi.World.Player?.Entity?.AnimManager != null)
            {
                capi.World.Player.Entity.AnimManager.StopAnimation("sleep");
                capi.World.Player.Entity.AnimManager.StopAnimation("sit");
            }
            
            // Clean up gui element
            if (bgImage != null)
            {
                // Disposed and then nulled, so repeated closes do not dispose it twice.
                bgImage.Dispose();
                bgImage = null;
            }
            ClearComposers();
        }
    }
}
