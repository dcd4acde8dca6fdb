using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Esoterica;

namespace Esoterica
{
    /// <summary>
    /// Mansus hub screen offering three paths. Opening it puts the player to sleep and pins them in
    /// place; choosing a path hands off to the story dialog, which is responsible for waking them.
    /// </summary>
    public class GuiDialogMansusStagDoor : GuiDialog
    {
        private ICoreClientAPI capi;
        private GuiElementImage bgImage;
        private long? movementPreventionListenerId;
        private double originalPlayerX;
        private double originalPlayerY;
        private double originalPlayerZ;
        private bool pathChosen;

        /// <summary>
        /// No hotkey, so this screen opens only through code.
        /// </summary>
        public override string ToggleKeyCombinationCode => null;

        public GuiDialogMansusStagDoor(ICoreClientAPI capi) : base(capi)
        {
            this.capi = capi;
        }

        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            pathChosen = false;
            SetupDialog();
            EnterSleepState();
            StartMovementPrevention();
        }

        private void SetupDialog()
        {
            // Clearing first keeps a reopen from stacking a second composer on the old one.
            ClearComposers();
            
            double w = 1920;
            double h = 1080;

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            ElementBounds bgBounds = ElementBounds.Fixed(0, 0, w, h);
            
            // "Stag Door" button in the 9th room
            ElementBounds stagDoorBounds = ElementBounds.Fixed(171, 555, 200, 40);
            
            // "The Ascent" button in the 13th room (red room)
            ElementBounds ascentBounds = ElementBounds.Fixed(470, 610, 200, 40);
            
            // "Painted River" button in the 20th room (blue room)
            ElementBounds paintedRiverBounds = ElementBounds.Fixed(430, 770, 200, 40);
            
            // Background image that fills the entire screen
            ElementBounds backgroundImageBounds = ElementBounds.Fill;
            bgImage = new GuiElementImage(capi, backgroundImageBounds, new AssetLocation("esoterica:textures/gui/mansus.png"));

            SingleComposer = capi.Gui.CreateCompo("mansusStagDoorDialog", dialogBounds)
                .AddDialogBG(bgBounds, false, 1f)
                .BeginChildElements(bgBounds)
                    // Add the background image first so it appears behind everything
                    .AddStaticElement(bgImage)
                .EndChildElements()
                // "Stag Door" button for Stag Door path - positioned in 9th room
                .AddSmallButton("THE STAG DOOR", new ActionConsumable(OnStagDoorClicked), stagDoorBounds, EnumButtonStyle.Normal, "stagDoorButton")
                // "The Ascent" button for Ascent path - positioned in 13th room
                .AddSmallButton("THE ASCENT", new ActionConsumable(OnAscentClicked), ascentBounds, EnumButtonStyle.Normal, "ascentButton")
                // "Painted River" button for Painted River path - positioned in 20th room
                .AddSmallButton("PAINTED RIVER", new ActionConsumable(OnPaintedRiverClicked), paintedRiverBounds, EnumButtonStyle.Normal, "paintedRiverButton")
                .Compose();
        }

        private bool OnStagDoorClicked()
        {
            ShowStoryDialog("stagdoor");
            return true;
        }
        
        private bool OnAscentClicked()
        {
            ShowStoryDialog("ascent");
            return true;
        }
        
        private bool OnPaintedRiverClicked()
        {
            ShowStoryDialog("paintedriver");
            return true;
        }

        /// <summary>
        /// Any source other than "stagdoor" or "ascent" falls through to the Painted River pool.
        /// </summary>
        private void ShowStoryDialog(string source)
        {
            // Define items for Stag Door path
            AssetLocation[] stagDoorItems = new AssetLocation[]
            {
                new AssetLocation("esoterica:crystaesoterica-forge"),
                new AssetLocation("esoterica:crystaesoterica-knock"),
                new AssetLocation("esoterica:lore-edge"),
                new AssetLocation("esoterica:lore-moth"),
                new AssetLocation("esoterica:lore2-history2"),
                new AssetLocation("esoterica:lore-winter"),
                new AssetLocation("esoterica:lore-knock"),
                new AssetLocation("esoterica:volume-study"),
                new AssetLocation("esoterica:volume-araneon")
            };
            
            // Define items for Ascent path
            AssetLocation[] ascentItems = new AssetLocation[]
            {
                new AssetLocation("esoterica:crystaesoterica-edge"),
                new AssetLocation("esoterica:crystaesoterica-grail"),
                new AssetLocation("esoterica:crystaesoterica-winter"),
                new AssetLocation("esoterica:lore-edge"),
                new AssetLocation("esoterica:lore-lantern"),
                new AssetLocation("esoterica:lore2-history2"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-gray"),
                new AssetLocation("esoterica:lore-forge")
            };
            
            // Define items for Painted River path
            AssetLocation[] paintedRiverItems = new AssetLocation[]
            {
                new AssetLocation("esoterica:watchmirror-cracked"),
                new AssetLocation("esoterica:crystaesoterica-lantern"),
                new AssetLocation("esoterica:crystaesoterica-moth"),
                new AssetLocation("esoterica:crystaesoterica-heart"),
                new AssetLocation("esoterica:lore-moth"),
                new AssetLocation("esoterica:lore-heart"),
                new AssetLocation("esoterica:lore-grail"),
                new AssetLocation("esoterica:lore2-history2")
            };
            
            // Select items based on the source
            AssetLocation[] selectedItems = source == "stagdoor" ? stagDoorItems : 
                                          source == "ascent" ? ascentItems : 
                                          paintedRiverItems;
            
            // Select random item from the appropriate array
            AssetLocation chosenItem = selectedItems[capi.World.Rand.Next(selectedItems.Length)];
            
            // Send the choice to the server
            MansusInteractPacket packet = new MansusInteractPacket(source, chosenItem);
            // The server is told which item was drawn here on the client, so the server does not
            // roll its own reward.
            capi.Network.GetChannel("mansusinteract").SendPacket(packet);
            
            // Show story dialog
            var storyDialog = new GuiDialogMansusStagDoorStory(capi, source, chosenItem);
            // The story dialog is opened before this one closes. Sleep is not ended here, only the
            // position hold, and the story dialog brings its own hold and wakes the player when it
            // closes.
            storyDialog.TryOpen();
            
            // Close this dialog
            pathChosen = true;
            TryClose();
        }

        private void EnterSleepState()
        {
            // Use vanilla sleep animation system
            var player = capi.World.Player;
            // Sit is tried when starting sleep throws or finds no such animation.
            if (player?.Entity?.AnimManager != null)
            {
                try
                {
                    // Start the sleep animation directly
                    if (!player.Entity.AnimManager.StartAnimation("sleep"))
                    {
                        throw new Exception("sleep animation not found");
                    }
                    capi.World.Logger.Debug("Started sleep animation");
                }
                catch (Exception)
                {
                    // Fallback: try to start sit animation as an alternative
                    try
                    {
                        player.Entity.AnimManager.StartAnimation("sit");
                        capi.World.Logger.Debug("Started sit animation as fallback");
                    }
                    catch (Exception ex2)
                    {
                        capi.World.Logger.Debug("Could not start sleep or sit animation: " + ex2.Message);
                    }
                }
            }
            
            capi.World.Logger.Debug("Entering dream realm sleep state for Mansus (Stag Door path)");
        }

        private void StartMovementPrevention()
        {
            // Store original player position
            var player = capi.World.Player;
            if (player?.Entity != null)
            {
                originalPlayerX = player.Entity.Pos.X;
                originalPlayerY = player.Entity.Pos.Y;
                originalPlayerZ = player.Entity.Pos.Z;
                
                // Start a game-thread tick listener to prevent movement
                movementPreventionListenerId = capi.Event.RegisterGameTickListener(_ => PreventPlayerMovement(), 100); // Check every 100ms
            }
        }

        private void StopMovementPrevention()
        {
            if (movementPreventionListenerId != null)
            {
                capi.World.Logger.Debug("Stopping movement prevention timer");
                capi.Event.UnregisterGameTickListener(movementPreventionListenerId.Value);
                // Nulling the id keeps repeated stops harmless.
                movementPreventionListenerId = null;
                capi.World.Logger.Debug("Movement prevention timer stopped");
            }
        }
        
        private void PreventPlayerMovement()
        {
            try
            {
                var player = capi.World.Player;
                if (player?.Entity != null)
                {
                    // Reset player position to original
                    player.Entity.Pos.X = originalPlayerX;
                    player.Entity.Pos.Y = originalPlayerY;
                    player.Entity.Pos.Z = originalPlayerZ;
                    
                    // Also try to stop any movement animations
                    if (player.Entity.AnimManager != null)
                    {
                        try
                        {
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
                capi.World.Logger.Debug("Movement prevention failed: " + ex.Message);
            }
        }

        public override void OnGuiClosed()
        {
            // When a path is chosen the story dialog ends the sleep animation.
            // Closing it by other means, such as Escape, wakes the player here.
            base.OnGuiClosed();

            if (!pathChosen)
            {
                var player = capi.World.Player;
                if (player?.Entity?.AnimManager != null)
                {
                    player.Entity.AnimManager.StopAnimation("sleep");
                    player.Entity.AnimManager.StopAnimation("sit");
                }
            }
            
            // Stop movement prevention first
            StopMovementPrevention();
            
            if (bgImage != null)
            {
                bgImage.Dispose();
                bgImage = null;
            }

            ClearComposers();
        }
    }
}
