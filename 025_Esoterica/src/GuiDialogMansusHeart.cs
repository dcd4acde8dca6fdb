/*
 * Builds the full-screen place picker shown after the heart item is used: a 1920×1080 background
 * image with three place buttons. Opening it clears the choice flag, composes the layout, puts the
 * player's entity into a sleep or sit pose, and starts a 100 ms tick listener that pins the
 * client-side position captured at open. A click draws a random story asset from that place's
 * weighted list, sends the place and story on the "mansusinteract" channel, opens the story dialog
 * and closes this one. Closing stops the pin listener and frees the image, and it ends the pose
 * only when no place was chosen.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Esoterica
{
    public class GuiDialogMansusHeart : GuiDialog
    {
        /// <summary>
        /// Client API passed in at construction; used for GUI composition, the world's random
        /// source, networking, tick events and logging.
        /// </summary>
        private ICoreClientAPI capi;
        private GuiElementImage bgImage;
        /// <summary>
        /// World position of the player's entity, captured when the dialog opens;
        /// PreventPlayerMovement writes these values back on every tick.
        /// </summary>
        private double originalPlayerX, originalPlayerY, originalPlayerZ;
        /// <summary>
        /// Id of the 100 ms tick listener, or null when none is registered; StopMovementPrevention
        /// checks for null to decide whether there is anything to unregister.
        /// </summary>
        private long? movementPreventionListenerId;
        /// <summary>
        /// Set when a place button is clicked, just before the dialog closes. OnGuiClosed reads it
        /// and leaves the sleep pose running for the story dialog. It is reset to false on every
        /// open.
        /// </summary>
        private bool locationChosen;

        /// <summary>
        /// Null means no key binding toggles this dialog, so it opens only through TryOpen calls
        /// from code.
        /// </summary>
        public override string ToggleKeyCombinationCode
        {
            get { return null; }
        }

        public GuiDialogMansusHeart(ICoreClientAPI capi) : base(capi)
        {
            this.capi = capi;
        }

        /// <summary>
        /// Each open starts fresh. The flag is cleared so a choice from an earlier session cannot
        /// stop OnGuiClosed from ending the pose; then the layout is rebuilt, the pose started and
        /// the position pinned.
        /// </summary>
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            locationChosen = false;
            SetupDialog();
            EnterSleepState();
            StartMovementPrevention();
        }

        private void SetupDialog()
        {
            // Clear any existing composers first
            ClearComposers();

            // The background area is fixed at 1920×1080 pixels whatever the screen size. The
            // button bounds below are absolute coordinates inside it; for example, the first
            // button spans x 623–823 and y 686–726.
            double dialogWidth = 1920;
            double dialogHeight = 1080;

            // Autosized bounds let the dialog size itself to its children and centre on screen.
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle);

            ElementBounds textureBounds = ElementBounds.Fixed(0, 0, dialogWidth, dialogHeight);

            // THE WHITE DOOR 
            ElementBounds whiteDoorBounds = ElementBounds.Fixed(623, 686, 200, 40);

            // THE SAGES LODGE
            ElementBounds sagesLodgeBounds = ElementBounds.Fixed(1084, 851, 200, 40);

            // ORCHARD OF LIGHTS 
            ElementBounds orchardBounds = ElementBounds.Fixed(291, 968, 200, 40);  // x, y, width, height

            // The image fills its parent, which is the fixed 1920×1080 area opened by
            // BeginChildElements.
            ElementBounds imageBounds = ElementBounds.Fill;

            // Kept in a field so OnGuiClosed can dispose of it.
            bgImage = new GuiElementImage(capi, imageBounds, new AssetLocation("esoterica:textures/gui/mansus.png"));

            // The image sits inside the fixed child area. The three buttons are added to the
            // dialog with their own fixed bounds, and each handler passes its place code to
            // ShowStoryDialog.
            SingleComposer = capi.Gui.CreateCompo("mansusHeartDialog", dialogBounds)
                .AddDialogBG(textureBounds)
                .BeginChildElements(textureBounds)
                .AddStaticElement(bgImage)
                .EndChildElements()
                .AddSmallButton("THE WHITE DOOR", OnWhiteDoorClicked, whiteDoorBounds, EnumButtonStyle.Normal, "whiteDoorButton")
                .AddSmallButton("THE SAGES LODGE", OnSagesLodgeClicked, sagesLodgeBounds, EnumButtonStyle.Normal, "sagesLodgeButton")
                .AddSmallButton("ORCHARD OF LIGHTS", OnOrchardClicked, orchardBounds, EnumButtonStyle.Normal, "orchardButton")
                .Compose();
        }

        /// <summary>
        /// Each handler returns true to mark the click as handled.
        /// </summary>
        private bool OnWhiteDoorClicked()
        {
            ShowStoryDialog("whitedoor");
            return true;
        }

        private bool OnSagesLodgeClicked()
        {
            ShowStoryDialog("sageslodge");
            return true;
        }

        private bool OnOrchardClicked()
        {
            ShowStoryDialog("orchard");
            return true;
        }

        /// <summary>
        /// Maps a place code to its story list and draws one entry. It then tells the server, opens
        /// the story dialog and closes this one. Repeated entries in the lists weight the draw.
        /// </summary>
        private void ShowStoryDialog(string source)
        {
            // This list has 14 entries, nine of them the same asset. That asset is drawn with
            // chance 9/14, and each of the other five with 1/14.
            AssetLocation[] whiteDoorStories = {
                new AssetLocation("esoterica:wolfstone-chalk"),
                new AssetLocation("esoterica:wolfstone-chalk"),
                new AssetLocation("esoterica:wolfstone-chalk"),
                new AssetLocation("esoterica:wolfstone-chalk"),
                new AssetLocation("esoterica:wolfstone-chalk"),
                new AssetLocation("esoterica:wolfstone-chalk"),
                new AssetLocation("esoterica:wolfstone-chalk"),
                new AssetLocation("esoterica:wolfstone-chalk"),
                new AssetLocation("esoterica:wolfstone-chalk"),
                new AssetLocation("esoterica:lore-heart"),
                new AssetLocation("esoterica:lore-lantern"),
                new AssetLocation("esoterica:lore2-history2"),
                new AssetLocation("esoterica:lore-winter"),
                new AssetLocation("esoterica:lore-forge")
            };

            // This list has 19 entries: twelve single assets at 1/19 each, and one asset repeated
            // seven times for 7/19.
            AssetLocation[] sagesLodgeStories = {
                new AssetLocation("esoterica:lore-heart"),
                new AssetLocation("esoterica:lore-lantern"),
                new AssetLocation("esoterica:lore-history"),
                new AssetLocation("esoterica:lore2-history2"),
                new AssetLocation("esoterica:salts-heart"),
                new AssetLocation("esoterica:salts-lantern"),
                new AssetLocation("esoterica:salts-grail"),
                new AssetLocation("esoterica:salts-moth"),
                new AssetLocation("esoterica:salts-forge"),
                new AssetLocation("esoterica:salts-knock"),
                new AssetLocation("esoterica:salts-winter"),
                new AssetLocation("esoterica:salts-edge"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray")
            };

            // This list has 18 entries: twelve single assets at 1/18 each, and one asset repeated
            // six times for 6/18, one in three.
            AssetLocation[] orchardStories = {
                new AssetLocation("esoterica:lore-heart"),
                new AssetLocation("esoterica:lore-forge"),
                new AssetLocation("esoterica:lore-lantern"),
                new AssetLocation("esoterica:lore2-history2"),
                new AssetLocation("esoterica:salts-heart"),
                new AssetLocation("esoterica:salts-lantern"),
                new AssetLocation("esoterica:salts-grail"),
                new AssetLocation("esoterica:salts-moth"),
                new AssetLocation("esoterica:salts-forge"),
                new AssetLocation("esoterica:salts-knock"),
                new AssetLocation("esoterica:salts-winter"),
                new AssetLocation("esoterica:salts-edge"),
                new AssetLocation("esoterica:glowfruit-raw"),
                new AssetLocation("esoterica:glowfruit-raw"),
                new AssetLocation("esoterica:glowfruit-raw"),
                new AssetLocation("esoterica:glowfruit-raw"),
                new AssetLocation("esoterica:glowfruit-raw"),
                new AssetLocation("esoterica:glowfruit-raw")
            };

            // Any code other than "whitedoor" or "sageslodge" falls through to the orchard list.
            AssetLocation[] storyOptions = source == "whitedoor" ? whiteDoorStories :
                                          source == "sageslodge" ? sagesLodgeStories : orchardStories;

            // Rand.Next(n) returns 0 to n-1, so each list slot is equally likely. For the white
            // door, Next(14) results 0 through 8 all give the repeated asset.
            AssetLocation story = storyOptions[capi.World.Rand.Next(storyOptions.Length)];

            // Send packet to server with both source and story file
            MansusInteractPacket packet = new MansusInteractPacket(source, story);
            // The draw is made here on the client, and the packet carries both the place code and
            // the chosen asset.
            capi.Network.GetChannel("mansusinteract").SendPacket(packet);

            // Opened before this dialog closes, with the same place and story.
            new GuiDialogMansusHeartStory(capi, source, story).TryOpen();
            // Must be set before TryClose, because the close path reads it to decide whether to
            // end the sleep pose.
            locationChosen = true;
            TryClose();
        }

        /// <summary>
        /// StartAnimation is wrapped in try blocks so that an entity without the animation cannot
        /// stop the dialog from opening. The sit pose is tried if sleep throws or is not found.
        /// </summary>
        private void EnterSleepState()
        {
            // Start sleep animation to induce sleep
            var player = capi.World.Player;
            // When the player, entity or animation manager is missing, nothing is started and only
            // the final log line runs.
            if (player?.Entity?.AnimManager != null)
            {
                try
                {
                    // Try sleep first, fallback to sit if sleep doesn't exist
                    if (!player.Entity.AnimManager.StartAnimation("sleep"))
                    {
                        // A false return is turned into an exception, so a missing sleep animation
                        // and a throwing one both reach the sit fallback below.
                        throw new Exception("sleep animation not found");
                    }
                    capi.World.Logger.Debug("Started sleep animation");
                }
                catch (Exception)
                {
                    // If sit also throws, the dialog still opens and only a debug line is logged.
                    try
                    {
                        player.Entity.AnimManager.StartAnimation("sit");
                        capi.World.Logger.Debug("Started sit animation as fallback");
                    }
                    catch (Exception ex)
                    {
                        capi.World.Logger.Debug("Could not start sleep or sit animation: " + ex.Message);
                    }
                }
            }

            capi.World.Logger.Debug("Entering dream realm sleep state for Mansus (Heart path)");
        }
        private void StartMovementPrevention()
        {
            var player = capi.World.Player;
            // Without an entity nothing is captured and no listener is registered, so the id stays
            // null and closing only logs that fact.
            if (player?.Entity != null)
            {
                // Captured once per open. The listener registered below calls
                // PreventPlayerMovement every 100 ms, holding the player here until the dialog
                // closes.
                originalPlayerX = player.Entity.Pos.X;
                originalPlayerY = player.Entity.Pos.Y;
                originalPlayerZ = player.Entity.Pos.Z;

                // Start timed movement prevention on a game-thread tick listener
                movementPreventionListenerId = capi.Event.RegisterGameTickListener(_ => PreventPlayerMovement(), 100); // Check every 0.1 seconds
            }
        }

        /// <summary>
        /// Unregisters the listener and clears the id, so a repeated call finds null and only logs.
        /// </summary>
        private void StopMovementPrevention()
        {
            if (movementPreventionListenerId != null)
            {
                capi.World.Logger.Debug("Stopping movement prevention timer");
                // Until this runs, the listener keeps resetting the position every 100 ms, even
                // after the dialog is gone.
                capi.Event.UnregisterGameTickListener(movementPreventionListenerId.Value);
                movementPreventionListenerId = null;
                capi.World.Logger.Debug("Movement prevention timer stopped");
            }
            else
            {
                capi.World.Logger.Debug("Movement prevention timer was already null");
            }
        }

        /// <summary>
        /// Each call snaps the client-side position back to where the player stood when the dialog
        /// opened, about 10 times a second, and stops the movement animations. It catches all
        /// exceptions so that none escapes into the game's tick loop.
        /// </summary>
        private void PreventPlayerMovement()
        {
            try
            {
                var player = capi.World.Player;
                // Writes the three saved coordinates straight into Pos, overriding any movement
                // the client applied since the last tick.
                if (player?.Entity != null)
                {
                    // Keep player in the same position
                    player.Entity.Pos.X = originalPlayerX;
                    player.Entity.Pos.Y = originalPlayerY;
                    player.Entity.Pos.Z = originalPlayerZ;

                    // Stop walking animations
                    if (player.Entity.AnimManager != null)
                    {
                        try
                        {
                            // Any exception from these calls is swallowed, so the position reset
                            // above still stands for this tick.
                            player.Entity.AnimManager.StopAnimation("walk");
                            player.Entity.AnimManager.StopAnimation("run");
                            player.Entity.AnimManager.StopAnimation("move");
                        }
                        catch
                        {
                            // Ignore animation errors
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Ignore any errors to prevent crashing the client
                capi.World.Logger.Debug("Movement prevention failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Stopping the timer here releases the player. Once it is unregistered and set to null, a
        /// second close only logs that it is already gone.
        /// </summary>
        public override void OnGuiClosed()
        {
            base.OnGuiClosed();

            // Releases the player on every close, whether or not a place was chosen.
            StopMovementPrevention();

            // A chosen place hands the sleep pose to the story dialog, which ends it on close.
            var player = capi.World.Player;
            // With no place chosen, the dialog was dismissed without a story, so both possible
            // poses are stopped; EnterSleepState does not record which one it started.
            if (!locationChosen && player?.Entity?.AnimManager != null)
            {
                player.Entity.AnimManager.StopAnimation("sleep");
                player.Entity.AnimManager.StopAnimation("sit");
            }

            // Dispose of the image element
            if (bgImage != null)
            {
                // Set to null so a second close does not dispose of it again; SetupDialog creates
                // a fresh one on the next open.
                bgImage.Dispose();
                bgImage = null;
            }

            // Clear composers to prevent any lingering references
            ClearComposers();
        }
    }
}
