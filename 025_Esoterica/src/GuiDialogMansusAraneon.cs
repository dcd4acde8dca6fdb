/*
 * Shows the Mansus picture with three Araneon place buttons: the spider door, the malleary and the
 * chamber of ways. While it is open, it keeps the local player in a sleep or sit pose and returns
 * them to their opening position every 100 ms. A click draws a random message ID from that place's
 * pool, sends it with the place name over the "mansusinteract" channel, opens a
 * GuiDialogMansusAraneonStory with the same ID and closes this dialog. Closing unregisters the
 * tick listener, ends the pose only if no place was chosen, disposes the background image and
 * clears the composers.
 */
using System;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using System.Net.Mail;
using System.Net.Mime;
using Vintagestory.API.Datastructures;

namespace Esoterica
{
    public class GuiDialogMansusAraneon : GuiDialog
    {
        private ICoreClientAPI capi;
        /// <summary>
        /// Made anew in every SetupDialog call and released on close.
        /// </summary>
        private GuiElementImage bgImage;
        
        // Movement prevention variables
        private double originalPlayerX, originalPlayerY, originalPlayerZ;
        /// <summary>
        /// Holds the tick listener handle while a listener is active, and is null otherwise.
        /// </summary>
        private long? movementPreventionListenerId;
        /// <summary>
        /// Reset on each open and set just before a click closes the dialog; in OnGuiClosed it
        /// decides whether this dialog ends the pose or leaves it to the story dialog.
        /// </summary>
        private bool locationChosen;
        
        /// <summary>
        /// No hotkey toggles this dialog, so code has to open it.
        /// </summary>
        public override string ToggleKeyCombinationCode => null;
        
        public GuiDialogMansusAraneon(ICoreClientAPI capi) : base(capi)
        {
            this.capi = capi;
        }
        
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            // Reset before setup so that a choice from a previous opening can't carry over into
            // this one.
            locationChosen = false;
            SetupDialog();
            EnterSleepState();
            // Started after the pose, so the recorded position is where the player stood at
            // opening.
            StartMovementPrevention();
        }
        
        private void SetupDialog()
        {
            // Removes composers from any previous build before composing again.
            ClearComposers();
            
            double w = 1920;
            double h = 1080;

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            ElementBounds bgBounds = ElementBounds.Fixed(0, 0, w, h);
            
            // Define button bounds - centered on image content (fixed size, won't resize with text)
            ElementBounds spiderDoorButtonBounds = ElementBounds.Fixed(1090, 633, 200, 40);
            // These buttons are 200 wide, so the malleary button spans x 1179 to 1379 and y 372 to
            // 412 in the 1920 by 1080 layout.
            ElementBounds mallearyButtonBounds = ElementBounds.Fixed(1179, 372, 200, 40);
            ElementBounds chamberButtonBounds = ElementBounds.Fixed(814, 405, 200, 40);
            
            // Background image
            bgImage = new GuiElementImage(capi, ElementBounds.Fill, new AssetLocation("esoterica:textures/gui/mansus.png"));
            
            // Uses its own composer key, and the buttons come after EndChildElements, so they
            // aren't children of the background bounds.
            SingleComposer = capi.Gui.CreateCompo("mansusAraneonDialog", dialogBounds)
                .AddDialogBG(bgBounds, false, 1)
                .BeginChildElements(bgBounds)
                .AddStaticElement(bgImage)
                .EndChildElements()
                .AddSmallButton("THE SPIDER DOOR", OnSpiderDoorClicked, spiderDoorButtonBounds, EnumButtonStyle.Normal, "spiderDoorButton")
                .AddSmallButton("THE MALLEARY", OnMallearyClicked, mallearyButtonBounds, EnumButtonStyle.Normal, "mallearyButton")
                .AddSmallButton("CHAMBER OF WAYS", OnChamberClicked, chamberButtonBounds, EnumButtonStyle.Normal, "chamberButton")

                .Compose();
        }
        
        /// <summary>
        /// Handlers return true to mark the click as handled; the place string each one passes also
        /// selects the pool below.
        /// </summary>
        private bool OnSpiderDoorClicked()
        {
            ShowStoryDialog("spiderdoor");
            return true;
        }
        
        private bool OnMallearyClicked()
        {
            ShowStoryDialog("malleary");
            return true;
        }
        
        private bool OnChamberClicked()
        {
            ShowStoryDialog("chamberofways");
            return true;
        }
        
        /// <summary>
        /// The pools are rebuilt on every call. lore3-history3 appears in all three pools and
        /// lore2-edge2 in two, so those IDs can come from more than one place. Within each pool the
        /// entries are distinct, giving 1 in 7 per ID at the spider door and the malleary and 1 in
        /// 8 in the chamber.
        /// </summary>
        private void ShowStoryDialog(string source)
        {
            // Message ID pools for each source (Araneon path)
            AssetLocation[] spiderDoorMessages = { 
                new AssetLocation("esoterica:volume-mothblock"), 
                new AssetLocation("esoterica:volume-edgeblock"),
                new AssetLocation("esoterica:lore2-moth2"),
                new AssetLocation("esoterica:lore2-winter2"), 
                new AssetLocation("esoterica:lore3-history3"), 
                new AssetLocation("esoterica:lore2-edge2"),
                new AssetLocation("esoterica:crystaesoterica-moth")
            };
            
            AssetLocation[] mallearyMessages = { 
                new AssetLocation("esoterica:volume-forgeblock"), 
                new AssetLocation("esoterica:volume-grailblock"), 
                new AssetLocation("esoterica:volume-heartblock"),
                new AssetLocation("esoterica:lore2-forge2"),
                new AssetLocation("esoterica:lore2-edge2"),
                new AssetLocation("esoterica:lore3-history3"),
                new AssetLocation("esoterica:emberstone")
            };
            
            AssetLocation[] chamberOfWaysMessages = { 
                new AssetLocation("esoterica:volume-knockblock"), 
                new AssetLocation("esoterica:volume-winterblock"),
                new AssetLocation("esoterica:volume-lanternblock"),
                new AssetLocation("esoterica:lore2-knock2"),
                new AssetLocation("esoterica:lore2-lantern2"),
                new AssetLocation("esoterica:lore3-history3"),
                new AssetLocation("esoterica:lore2-grail2"),
                new AssetLocation("esoterica:tuningcylinder-eso1")
            };
            
            // Pick random message based on source
            AssetLocation[] messages = source == "spiderdoor" ? spiderDoorMessages : 
                                      source == "malleary" ? mallearyMessages : chamberOfWaysMessages;
            // Any source that isn't spiderdoor or malleary uses the chamber pool, and
            // Rand.Next(length) yields an index from 0 to length minus 1.
            AssetLocation messageId = messages[capi.World.Rand.Next(messages.Length)];
            
            // Send packet to the server
            var packet = new MansusInteractPacket(source, messageId);
            // Sent before the story dialog opens, carrying the same place and ID that it displays.
            capi.Network.GetChannel("mansusinteract").SendPacket(packet);
            
            // Open story dialog with specific message
            var storyDialog = new GuiDialogMansusAraneonStory(capi, source, messageId);
            storyDialog.TryOpen();
            // Set before TryClose, because closing runs OnGuiClosed, which checks it; if it were
            // set afterwards, the sleep pose would be stopped under the story dialog.
            locationChosen = true;
            TryClose(); // Close the main Mansus dialog
        }
        
        /// <summary>
        /// Both StartAnimation results are checked. A false return from sleep or sit becomes an
        /// exception, so a sleep failure leads to sit, and a sit failure leads to the debug message
        /// with its reason.
        /// </summary>
        private void EnterSleepState()
        {
            // Make the player sleep while in the dream realm
            if (capi.World.Player?.Entity?.AnimManager != null)
            {
                try
                {
                    if (!capi.World.Player.Entity.AnimManager.StartAnimation("sleep"))
                    {
                        throw new Exception("sleep animation not found");
                    }
                    capi.World.Logger.Debug("Started sleep animation");
                }
                catch (Exception)
                {
                    // Fallback to sitting if sleep animation doesn't exist
                    try
                    {
                        if (!capi.World.Player.Entity.AnimManager.StartAnimation("sit"))
                        {
                            throw new Exception("sit animation not found");
                        }
                        capi.World.Logger.Debug("Started sit animation as fallback");
                    }
                    catch (Exception ex2)
                    {
                        capi.World.Logger.Debug("Could not start sleep or sit animation: " + ex2.Message);
                    }
                }
            }
            
            // Logged in every case, including when the player has no entity.
            capi.World.Logger.Debug("Entering dream realm sleep state for Mansus (Araneon path)");
        }
        
        /// <summary>
        /// Without a player entity, no coordinates are stored and the listener id stays null.
        /// </summary>
        private void StartMovementPrevention()
        {
            var player = capi.World.Player;
            if (player?.Entity != null)
            {
                // Store original position
                originalPlayerX = player.Entity.Pos.X;
                originalPlayerY = player.Entity.Pos.Y;
                originalPlayerZ = player.Entity.Pos.Z;
                
                // Register a game-thread tick listener to constantly reset player position
                movementPreventionListenerId = capi.Event.RegisterGameTickListener(_ => PreventPlayerMovement(), 100); // Check every 100ms
            }
        }
        
        /// <summary>
        /// Nulling after unregistering makes a repeated call a silent no-op.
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
        /// Runs on each 100 ms tick and writes back the stored X, Y and Z, so movement between
        /// ticks is undone; rotation isn't touched. Errors while stopping walk, run or move are
        /// dropped silently, while other errors are logged and the next tick retries.
        /// </summary>
        private void PreventPlayerMovement()
        {
            try
            {
                var player = capi.World.Player;
                if (player?.Entity != null)
                {
                    // Reset player position to original position
                    player.Entity.Pos.X = originalPlayerX;
                    player.Entity.Pos.Y = originalPlayerY;
                    player.Entity.Pos.Z = originalPlayerZ;
                    
                    // Stop any walking/movement animations
                    if (player.Entity.AnimManager != null)
                    {
                        try
                        {
                            player.Entity.AnimManager.StopAnimation("walk");
                            player.Entity.AnimManager.StopAnimation("run");
                            player.Entity.AnimManager.StopAnimation("move");
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                capi.World.Logger.Debug("Movement prevention failed: " + ex.Message);
            }
        }
        
        public override void OnGuiClosed()
        {
            base.OnGuiClosed();
            // Stopped before anything else so that no further tick moves the player after the
            // dialog closes.
            StopMovementPrevention();
            // A chosen place hands the sleep pose to the story dialog, which ends it on close.
            if (!locationChosen)
            {
                // Each call is null-conditional, so a missing player, entity or animation manager
                // simply skips the stop.
                capi.World.Player?.Entity?.AnimManager?.StopAnimation("sleep");
                capi.World.Player?.Entity?.AnimManager?.StopAnimation("sit");
            }
            
            // Clean up background image
            if (bgImage != null)
            {
                // Nulling after disposal means a repeated close won't dispose it again, and the
                // next open makes a new image.
                bgImage.Dispose();
                bgImage = null;
            }
            
            // Releases the composer built in SetupDialog.
            ClearComposers();
        }
    }
}
