/*
 * Shows a full-screen Mansus picture with three place buttons. While it is open, it holds the
 * local player in a sleep or sit pose and snaps them back to where they stood every 100 ms.
 * Opening resets the choice flag, builds the GUI, starts the pose, and then records the position
 * and registers the tick listener. A button click draws a random message ID from that place's
 * pool, sends it with the place name on the "mansusinteract" channel, opens a GuiDialogMansusStory
 * with the same ID and closes this dialog. Closing unregisters the listener, ends the pose only
 * when no place was chosen, and disposes the image.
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
    public class GuiDialogMansus : GuiDialog
    {
        private ICoreClientAPI capi;
        /// <summary>
        /// Rebuilt on every open, then disposed and nulled on close, so the null check there keeps
        /// a second close from disposing it twice.
        /// </summary>
        private GuiElementImage bgImage;
        
        // Movement prevention variables
        private double originalPlayerX, originalPlayerY, originalPlayerZ;
        /// <summary>
        /// Handle returned by RegisterGameTickListener; null means no listener is running, which
        /// StopMovementPrevention tests before unregistering.
        /// </summary>
        private long? movementPreventionListenerId;
        /// <summary>
        /// Set only by ShowStoryDialog just before it closes the dialog, and reset on each open;
        /// OnGuiClosed reads it to decide whether to end the pose.
        /// </summary>
        private bool locationChosen;
        
        /// <summary>
        /// With no key combination bound, the player can't toggle this dialog by hotkey, so it has
        /// to be opened from code with TryOpen.
        /// </summary>
        public override string ToggleKeyCombinationCode => null;
        
        public GuiDialogMansus(ICoreClientAPI capi) : base(capi)
        {
            this.capi = capi;
        }
        
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            // Cleared before anything else so that a choice made during an earlier opening can't
            // stop the close handler from ending this opening's pose.
            locationChosen = false;
            SetupDialog();
            EnterSleepState();
            // Runs last, so the position it records is the one the player had at the moment the
            // dialog opened.
            StartMovementPrevention();

        }
        
        private void SetupDialog()
        {
            // Drops any composer left from an earlier build so that reopening doesn't stack a
            // second one.
            ClearComposers();
            
            // The background is laid out in a fixed 1920 by 1080 space regardless of screen size,
            // and the button bounds below are pixel positions in that same space.
            double w = 1920;
            double h = 1080;

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            ElementBounds bgBounds = ElementBounds.Fixed(0, 0, w, h);
            
            // Define button bounds - centered on image content
            ElementBounds woodButtonBounds = ElementBounds.Fixed(1370, 985, 120, 40);
            // Each button is 120 by 40, so the well button covers x 1673 to 1793 and y 681 to 721
            // of that layout.
            ElementBounds wellButtonBounds = ElementBounds.Fixed(1673, 681, 120, 40);
            ElementBounds templeButtonBounds = ElementBounds.Fixed(1790, 810, 120, 40);
            
            // Background image
            bgImage = new GuiElementImage(capi, ElementBounds.Fill, new AssetLocation("esoterica:textures/gui/mansus.png"));
            
            // The image is a child of the background bounds, while the buttons are added after
            // EndChildElements and so are not children of them; each button gets its own handler
            // and a unique key.
            SingleComposer = capi.Gui.CreateCompo("mansusDialog", dialogBounds)
                .AddDialogBG(bgBounds, false, 1)
                .BeginChildElements(bgBounds)
                .AddStaticElement(bgImage)
                .EndChildElements()
                .AddSmallButton("THE WOOD", OnWoodClicked, woodButtonBounds, EnumButtonStyle.Normal, "woodButton")
                .AddSmallButton("THE WELL", OnWellClicked, wellButtonBounds, EnumButtonStyle.Normal, "wellButton")
                .AddSmallButton("THE TEMPLE", OnTempleClicked, templeButtonBounds, EnumButtonStyle.Normal, "templeButton")

                .Compose();
        }
        

        
        /// <summary>
        /// Each handler returns true to mark the click as handled; the three differ only in the
        /// place name passed on, which selects the message pool and is sent to the server.
        /// </summary>
        private bool OnWoodClicked()
        {
            ShowStoryDialog("wood");
            return true;
        }
        
        private bool OnWellClicked()
        {
            ShowStoryDialog("well");
            return true;
        }
        
        private bool OnTempleClicked()
        {
            ShowStoryDialog("temple");
            return true;
        }
        
        /// <summary>
        /// Builds the three pools afresh on every call, and repeated entries weight the draw. The
        /// well pool has 11 entries, 8 of them redhoneycomb, so that ID comes up 8 times in 11. The
        /// temple pool has 18 entries with lore-gray 6 times, a one-in-three chance, and each
        /// redcandle colour at 1 in 18.
        /// </summary>
        private void ShowStoryDialog(string source)
        {
            // Message ID pools for each source
            AssetLocation[] woodMessages = { 
                new AssetLocation("esoterica:volume-easel"), 
                new AssetLocation("esoterica:lore-moth"), 
                new AssetLocation("esoterica:lore-history"), 
                new AssetLocation("esoterica:mothshears-andesite"),
                new AssetLocation("esoterica:mothshears-granite"),
                new AssetLocation("esoterica:mothshears-peridotite"),
                new AssetLocation("esoterica:mothshears-basalt"),
                new AssetLocation("esoterica:mothshears-slate"),
                new AssetLocation("esoterica:mothshears-phyllite"),
                new AssetLocation("esoterica:mothshears-shale"),
                new AssetLocation("esoterica:mothshears-chert")
            };
            
            AssetLocation[] wellMessages = { 
                new AssetLocation("esoterica:volume-alchemicatools"), 
                new AssetLocation("esoterica:lore2-history2"), 
                new AssetLocation("esoterica:lore-grail"), 
                new AssetLocation("esoterica:redhoneycomb"),
                new AssetLocation("esoterica:redhoneycomb"),
                new AssetLocation("esoterica:redhoneycomb"),
                new AssetLocation("esoterica:redhoneycomb"),
                new AssetLocation("esoterica:redhoneycomb"),
                new AssetLocation("esoterica:redhoneycomb"),
                new AssetLocation("esoterica:redhoneycomb"),
                new AssetLocation("esoterica:redhoneycomb")
            };
            
            AssetLocation[] templeMessages = { 
                new AssetLocation("esoterica:volume-reconciliarch"), 
                new AssetLocation("esoterica:lore-lantern"), 
                new AssetLocation("esoterica:lore-heart"), 
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:redcandle-red"),
                new AssetLocation("esoterica:redcandle-green"),
                new AssetLocation("esoterica:redcandle-gray"),
                new AssetLocation("esoterica:redcandle-blue"),
                new AssetLocation("esoterica:redcandle-purple"),
                new AssetLocation("esoterica:redcandle-yellow"),
                new AssetLocation("esoterica:redcandle-orange"),
                new AssetLocation("esoterica:redcandle-pink"),
                new AssetLocation("esoterica:lore-knock")
            };
            
            // Pick random message based on source
            AssetLocation[] messages = source == "wood" ? woodMessages : 
                                      source == "well" ? wellMessages : templeMessages;
            // Rand.Next(n) returns 0 to n-1, so every index is valid. Any source other than wood
            // or well falls through to the temple pool. For example, wood has 11 distinct entries,
            // giving each ID a 1 in 11 chance.
            AssetLocation messageId = messages[capi.World.Rand.Next(messages.Length)];
            
            // Send packet to the server
            var packet = new MansusInteractPacket(source, messageId);
            // The server receives the same place and ID that the story dialog is given, so both
            // work from one draw.
            capi.Network.GetChannel("mansusinteract").SendPacket(packet);
            
            // Open story dialog with specific message
            var storyDialog = new GuiDialogMansusStory(capi, source, messageId);
            storyDialog.TryOpen();
            // Must be set before TryClose, because closing runs OnGuiClosed, which checks this
            // flag and would otherwise stop the pose the story dialog keeps.
            locationChosen = true;
            TryClose(); // Close the main Mansus dialog
        }
        
        /// <summary>
        /// Tries sleep first. A false return from StartAnimation is turned into an exception so it
        /// reaches the same sit fallback as a thrown error. The result of the sit attempt isn't
        /// checked, so only an exception from it leads to the failure log.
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
                        capi.World.Player.Entity.AnimManager.StartAnimation("sit");
                        capi.World.Logger.Debug("Started sit animation as fallback");
                    }
                    catch (Exception ex2)
                    {
                        capi.World.Logger.Debug("Could not start sleep or sit animation: " + ex2.Message);
                    }
                }
            }
            
            // Logged whether or not the player had an entity and whether or not any pose started.
            capi.World.Logger.Debug("Entering dream realm sleep state for Mansus");
        }
        
        /// <summary>
        /// If the player has no entity, nothing is recorded and no listener is registered, leaving
        /// the id null so that closing has nothing to unregister.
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
        /// Unregister and null are done in that order so that a second close finds null and only
        /// logs.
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
            else
            {
                capi.World.Logger.Debug("Movement prevention timer was already null");
            }
        }
        
        /// <summary>
        /// Called from the tick listener. Between ticks the player can move for up to 100 ms before
        /// being snapped back to the stored coordinates; only position is reset, not rotation.
        /// Failures while stopping animations are swallowed silently by the inner catch, while any
        /// other failure is logged and the next tick tries again.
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
            // Stopped first so that no tick rewrites the position after the dialog has gone.
            StopMovementPrevention();
            
            // A chosen place hands the sleep pose to the story dialog, which ends it on close.
            if (!locationChosen && capi.World.Player?.Entity?.AnimManager != null)
            {
                capi.World.Player.Entity.AnimManager.StopAnimation("sleep");
                capi.World.Player.Entity.AnimManager.StopAnimation("sit");
            }
            

            
            // Clean up background image
            if (bgImage != null)
            {
                // Disposed and nulled so that a later close with no reopen finds nothing to
                // dispose, and the next open builds a fresh image.
                bgImage.Dispose();
                bgImage = null;
            }
            
            // Pairs with the clear at the start of SetupDialog, so no composer is held while the
            // dialog is closed.
            ClearComposers();
        }
    }
}
