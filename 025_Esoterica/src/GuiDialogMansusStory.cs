/*
 * Shows a full-screen dream dialog for a Mansus visit to the Wood, the Well or the Temple, and
 * pins the player to one spot until AWAKEN is pressed. The constructor only stores the location
 * and the chosen item. Opening builds the composer, with a background picked by location and a
 * story picked by location and item path, and then starts a 100 ms tick listener that writes the
 * saved position back and logs any drift it undoes. AWAKEN and OnGuiClosed share the teardown:
 * unregister the listener and swap sleep or sit for idle. Closing also disposes the image and
 * clears the composers.
 */
using System;
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace Esoterica
{
    public class GuiDialogMansusStory : GuiDialog
    {
        ICoreClientAPI capi;
        /// <summary>
        /// Location key, lowercased and matched against "wood", "well" and "temple" for both the
        /// image and the story. It must not be null, because ToLower is called on it directly.
        /// </summary>
        string location;
        AssetLocation chosenItem;
        /// <summary>
        /// Held in a field so that OnGuiClosed can dispose it and set it to null.
        /// </summary>
        GuiElementImage bgImage;
        /// <summary>
        /// Null means no listener is active. It is null before opening, after stopping, and when
        /// the player had no entity at open time.
        /// </summary>
        long? movementPreventionListenerId;
        /// <summary>
        /// Snapshot taken when the dialog opens. Each tick restores these values and measures drift
        /// against them.
        /// </summary>
        double originalPlayerX, originalPlayerY, originalPlayerZ;
        public override string ToggleKeyCombinationCode => null; // Prevent manual closing
        
        /// <summary>
        /// Only stores the arguments. Everything visible is created in OnGuiOpened.
        /// </summary>
        public GuiDialogMansusStory(ICoreClientAPI capi, string location, AssetLocation chosenItem) : base(capi)
        {
            this.capi = capi;
            this.location = location;
            this.chosenItem = chosenItem;
        }
        
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            // If SetupDialog throws, StartMovementPrevention is not reached, so no listener is
            // left running for a dialog that failed to build.
            SetupDialog();
            StartMovementPrevention();
        }
        
        private void StartMovementPrevention()
        {
            var player = capi.World.Player;
            // With no player entity, nothing is recorded or registered, and the player is not held
            // in place.
            if (player?.Entity != null)
            {
                originalPlayerX = player.Entity.Pos.X;
                originalPlayerY = player.Entity.Pos.Y;
                originalPlayerZ = player.Entity.Pos.Z;
                
                // A game tick listener runs the reset on the main thread. The reset catches
                // everything so that no exception escapes there.
                movementPreventionListenerId = capi.Event.RegisterGameTickListener(_ => PreventPlayerMovement(), 100);
            }
        }
        
        private void StopMovementPrevention()
        {
            if (movementPreventionListenerId != null)
            {
                capi.World.Logger.Debug("Story dialog: Stopping movement prevention timer");
                // After unregistering, the id is cleared so that a second stop takes the else
                // branch.
                capi.Event.UnregisterGameTickListener(movementPreventionListenerId.Value);
                movementPreventionListenerId = null;
                capi.World.Logger.Debug("Story dialog: Movement prevention timer stopped");
            }
            else
            {
                // Reached on the second teardown after AWAKEN, when OnGuiClosed runs once the
                // button has already stopped the listener, and also when no listener was ever
                // registered.
                capi.World.Logger.Debug("Story dialog: Movement prevention timer was already null");
            }
        }
        
        private void PreventPlayerMovement()
        {
            try
            {
                // Looked up on each tick, so a player that is gone makes the tick a no-op instead
                // of an error.
                var player = capi.World.Player;
                if (player?.Entity != null)
                {
                    // Check if player has moved and reset position if needed
                    var currentX = player.Entity.Pos.X;
                    var currentY = player.Entity.Pos.Y;
                    var currentZ = player.Entity.Pos.Z;
                    
                    // Force player to stay at the exact original position during dream realm
                    player.Entity.Pos.X = originalPlayerX;
                    player.Entity.Pos.Y = originalPlayerY;
                    player.Entity.Pos.Z = originalPlayerZ;
                    
                    // Debug: Log if player was moved
                    var deltaX = currentX - originalPlayerX;
                    var deltaY = currentY - originalPlayerY;
                    var deltaZ = currentZ - originalPlayerZ;
                    // Compares squared distance with 0.0001, that is a distance of 0.01. A drift
                    // of 0.02 on X alone gives 0.0004 and is logged, while 0.005 gives 0.000025
                    // and is not. Either way the position has already been reset.
                    if (deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ > 0.0001) // If moved by more than tiny amount
                    {
                        capi.World.Logger.Debug($"Prevented movement: was at ({currentX:F2}, {currentY:F2}, {currentZ:F2}), reset to ({originalPlayerX:F2}, {originalPlayerY:F2}, {originalPlayerZ:F2})");
                    }
                    
                    // Also stop any movement animations that might be playing
                    if (player.Entity.AnimManager != null)
                    {
                        try
                        {
                            // One try covers all three stops, so a throw on "walk" skips "run" and
                            // "move" for that tick, with no log entry.
                            player.Entity.AnimManager.StopAnimation("walk");
                            player.Entity.AnimManager.StopAnimation("run");
                            player.Entity.AnimManager.StopAnimation("move");
                        }
                        catch { }
                    }
                }
            }
            catch (Exception e)
            {
                // The listener is not removed on failure, so a failure that keeps happening is
                // logged once per tick.
                capi.World.Logger.Debug("Movement prevention failed: " + e.Message);
            }
        }
        
        public override void OnGuiClosed()
        {
            base.OnGuiClosed();
            // Removing the listener here covers closes that do not go through OnAwakenClicked.
            StopMovementPrevention();
            // Ensure proper sleep state cleanup
            ExitSleepState();
            // Dispose the background image to prevent memory leaks
            if (bgImage != null)
            {
                bgImage.Dispose();
                // Setting the field to null stops a repeated close from disposing the same image
                // again.
                bgImage = null;
            }
            // Discards the composer. Reopening runs SetupDialog again, with a new image element.
            ClearComposers();
        }
        
        private void SetupDialog()
        {
            // Use full HD dimensions as expected by the images
            double targetWidth = 1920;
            // The fixed bounds below all assume this 1920 by 1080 space.
            double targetHeight = 1080;
            // Center the dialog on screen
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            // Create background image bounds - MUST fill all the way to edges
            ElementBounds imageBounds = ElementBounds.Fixed(0, 0, targetWidth, targetHeight);
            // Determine which background image to use based on location
            AssetLocation imageLocation = GetBackgroundImageForLocation();
            
            // Fill sizes the image to its parent, the imageBounds box opened by
            // BeginChildElements.
            ElementBounds bgBounds = ElementBounds.Fill;
            
            // Story text bounds - maximize text space, position at top
            ElementBounds storyTextBounds = ElementBounds.Fixed(50, 50, targetWidth - 80, targetHeight - 120);
            
            // Awaken button bounds - positioned at bottom center
            ElementBounds awakenButtonBounds = ElementBounds.Fixed(targetWidth / 2 - 60, targetHeight - 60, 120, 40);
            
            // Create the background image
            bgImage = new GuiElementImage(capi, bgBounds, imageLocation);
            
            // Get the story text
            string storyText = GetStoryText();
            
            // Create font with medium text size
            CairoFont font = CairoFont.WhiteDetailText().WithFontSize(32f);
            
            // Create the dialog
            SingleComposer = capi.Gui.CreateCompo("mansusStoryDialog", dialogBounds)
                .AddDialogBG(imageBounds, false, 1f)
                .BeginChildElements(imageBounds)
                // Add the background image first (behind text)
                .AddStaticElement(bgImage)
                // Add the text with much larger font for readability
                .AddStaticText(storyText, font, storyTextBounds)
                .EndChildElements()
                // AWAKEN button at bottom center
                .AddSmallButton("AWAKEN", new ActionConsumable(OnAwakenClicked), awakenButtonBounds, EnumButtonStyle.Normal, "awakenButton")
                .Compose();
        }
        
        private AssetLocation GetBackgroundImageForLocation()
        {
            // Case-insensitive through ToLower, so "Well" selects mansus-well.png. Other values
            // fall back to mansus.png.
            switch (location.ToLower())
            {
                case "wood":
                    return new AssetLocation("esoterica:textures/gui/mansus-wood.png");
                case "well":
                    return new AssetLocation("esoterica:textures/gui/mansus-well.png");
                case "temple":
                    return new AssetLocation("esoterica:textures/gui/mansus-temple.png");
                default:
                    return new AssetLocation("esoterica:textures/gui/mansus.png");
            }
        }
        
        private string GetStoryText()
        {
            // Keeps the text after the first colon, so "esoterica:redhoneycomb" gives
            // "redhoneycomb". A string with no colon makes index 1 throw.
            string itemName = chosenItem.ToString().Split(':')[1];
            
            // Return different story based on location and item
            switch (location.ToLower())
            {
                case "wood":
                    return GetWoodStory(itemName);
                case "well":
                    return GetWellStory(itemName);
                case "temple":
                    return GetTempleStory(itemName);
                default:
                    // Unknown locations still get a text, naming the item path unchanged.
                    return "You acquired: " + itemName + "\n\nThe Mansus reveals its secrets...";
            }
        }
        
        private string GetWoodStory(string itemName)
        {
            // Handle specific items first before the generic case
            switch (itemName)
            {
                // Handle literary items from the Wood
                case "volume-easel":
                    return "I met a painter with scars like brushstrokes, their skin mapped in old accidents of color. They spoke of a river that runs through the Mansus, deep and slow, where hues gather like silt—vermillion, azurite, and stranger shades without name. From that current they drew their paints, and with trembling hands they showed me how to build a frame that might hold such impossible light. Before I woke, they pressed their notes into my palm, wet with dream-water and pigment both. I still smell the river when I open the pages.";

                case "lore-moth":
                    return "I dreamed of trunks so close together that the sky itself was pressed out, and between them drifted a restless cloud of wings. They pressed against my face and hands; I could not speak, I could not think, only feel the humming beat. In their song was meaning, though I did not understand it then. This morning the words still buzz behind my teeth, half-formed and luminous: the moths sing always of burning, always of night, always of fire that consumes.";
                
                case "lore-history":
                    return "Last night the Wood opened again, and I walked its root-woven paths. The trees sighed with a thousand hidden voices, and for a moment I feared I had walked in circles. But then I found the scars of marks on bark, A playful hand had carved sigils beneath moss, half-concealed, daring me to pry. With my nails I uncovered them, and with my fingertips I traced the secret into waking memory. By day, it already begins to fray—but I could set it down, if I willed.";
                    
                default:
                    // The "mothshears-" prefix becomes "shears carved of ", so "mothshears-x"
                    // reads "shears carved of x". Names without that prefix are inserted as they
                    // are.
                    return "In the wandering dark, I came upon her—laughing softly, and playing with " + itemName.Replace("mothshears-", "shears carved of ") + ", as if pruning air and shadow alike. She said nothing, but cut the silence into bright ribbons, scattering them at my feet. I think I asked her a question, though I cannot remember the words. She tilted her head, mischievous, as if she knew me already, and then she was gone. I returned with only the rumor of her smile, and the thought that one day, I might meet her again where the roots cross.";
            }
        }
        
        private string GetWellStory(string itemName)
        {
            // Handle Well-specific lore items first
            switch (itemName)
            {
                case "volume-alchemicatools":
                    return "I met an alchemist who drew their materials from the Well. Their manner was precise, but too practiced to be human. Perhaps it was wearing one, just long enough to pass on what it knew. They left me notes that seemed nonsense in the dream, yet on waking, they suggest an unfamiliar but plausible branch of science.";

                case "lore2-history2":
                    // This item also has a case under the Well, with its own text there, so the
                    // chosen text depends on location as well as item.
                    return "The Wood twists strangely near the Well. There, where the roots knot tightest, I saw where an implement had bitten deep into bark and left a wound. Beneath the cut, sigils of another history shone faintly, waiting for my touch. It is said the Velvet drops secrets as crumbs for those who dare, but I know her gaze lingers. I copied what I could, quickly, before she looked my way.";
                    
                case "lore-grail":
                    return "When I pressed near the Well, it rose in trembling surges, moss swelling and collapsing like lungs. The air thickened; I could smell damp earth and something sweet, almost narcotic. The moss clung to me, and I felt its breath pulse through my skin, racing my heart. Even now, I feel it whisper under my ribs.";
                
                case "redhoneycomb":
                    return "The Well in the Wood muttered last night, and from its mouth rose a cloud of bees, each the colour of clotting blood. Their wings droned like a funeral hymn. They swarmed about me, and in their teeth they carried honeycombs, slick and shining, dripping rivulets of crimson gold. I reached for one, and their stings slid into my skin like kisses. I tasted the comb, and the wax split to release warmth, wine, copper—something that might have been my own breath.\n\nThis morning I woke with my lips still sticky. Beside me lay a shard of comb.";
                    
                default:
                    // Unlike the other default branches, the path is inserted with no prefix
                    // replaced.
                    return "You pull the bucket from the well and inside you find " + itemName + ". When you awaken, you are still holding the item.";
            }
        }
        
        private string GetTempleStory(string itemName)
        {
            // Handle Temple-specific lore items first
            switch (itemName)
            {
                case "volume-reconciliarch":
                    return "I spoke with a scholar who claimed every truth casts its own shadow. They showed me how falsehood, properly balanced, can give truth a spine. Their experiments used flame—candles arranged in quiet geometry—to coax secrets into form. I woke with the scent of wax and the sense that some lies deserve to be made real.";

                case "lore-lantern":
                    return "I dreamed of the Temple, where the stone is scored by lightning older than storms. On its side I found a lantern, half-buried in the lichen. It held no flame, only the sound of voices when I touched it — voices warning me to forget. When I woke, I remembered the light of their warnings.";
                    
                case "lore-heart":
                    return "Beyond the wood’s living walls a shard of stone juts skyward, as if the earth itself once rose to flee. I touched its lichen-crusted flank, where forgotten signs have been scratched by storm and wanderer alike. Beneath my hand the air trembled, as if the stone carried a rhythm long stilled. It has passed, but the echo runs still in marrow and moss. The stone breathes, though its breath is shallow.";
                    
                case "lore-knock":
                    return "The jagged stone of the Temple opened to my hand like a rotten seam. I passed into a hollow where echoes pressed close. Here linger the first makers — not gods, not men, but the weight that shaped both. They are voices now, crumbling like shale in a riverbed: Wheel, Flint, Storm, and others unnamed. I felt the flaw in the stone, a weakness where memory seeps out into dream.";

                case "lore-gray":
                    return "I found my way to the Temple again, where the stone is warm from the Glory. There, in a hollow cleft, I saw a figure robed in gray, who beckoned me closer. She whispered secrets that defied reason, though they lingered in my brain even after awakening.";

                default:
                    // "redcandle-" becomes "a ritual candle colored ", so "redcandle-x" reads "a
                    // ritual candle colored x".
                    return "You visit the temple, hooded figures surround a reconciliarch and crown it with candles. When you awaken, you find " + itemName.Replace("redcandle-", "a ritual candle colored ") + " lying next to you.";
            }
        }
        
        /// <summary>
        /// Returns true to mark the click as handled. When TryClose closes the dialog, OnGuiClosed
        /// runs the same teardown again: the stop logs "already null", and ExitSleepState runs
        /// twice.
        /// </summary>
        private bool OnAwakenClicked()
        {
            capi.World.Logger.Debug("AWAKEN button clicked - starting exit process");
            
            // Exit sleep state
            ExitSleepState();
            
            // Stop movement prevention
            StopMovementPrevention();
            
            // Close the dialog with proper cleanup
            TryClose();
            
            capi.World.Logger.Debug("AWAKEN process completed");
            
            return true;
        }
        
        /// <summary>
        /// Tries "sleep" first, and falls back to "sit" only when that call throws. Idle is started
        /// either way, and each step catches its own exceptions.
        /// </summary>
        private void ExitSleepState()
        {
            var player = capi.World.Player;
            // If the player, entity or AnimManager is null, nothing is stopped or started, but the
            // final log line still runs.
            if (player?.Entity?.AnimManager != null)
            {
                try
                {
                    // Stop any sleep animations and restore to idle
                    player.Entity.AnimManager.StopAnimation("sleep");
                    capi.World.Logger.Debug("Stopped sleep animation");
                }
                catch (Exception)
                {
                    try
                    {
                        player.Entity.AnimManager.StopAnimation("sit");
                        capi.World.Logger.Debug("Stopped sit animation as fallback");
                    }
                    catch (Exception sitEx)
                    {
                        capi.World.Logger.Debug("Could not stop sleep/sit animation: " + sitEx.Message);
                    }
                }
                
                // Return to the idle animation
                try
                {
                    // Started even if neither stop call succeeded.
                    player.Entity.AnimManager.StartAnimation("idle");
                    capi.World.Logger.Debug("Started idle animation");
                }
                catch (Exception animEx)
                {
                    capi.World.Logger.Debug("Could not start idle animation: " + animEx.Message);
                }
            }
            
            capi.World.Logger.Debug("Exiting dream realm sleep state for Mansus");
        }
        
        /// <summary>
        /// Returns false, so the dialog does not request an ungrabbed mouse while it is open.
        /// </summary>
        public override bool PrefersUngrabbedMouse => false;
    }
}
