/*
 * Shows a full-screen story dialog for a given location and item, and holds the player in place
 * while it is open. The location string picks both the background texture and a family of story
 * texts, and the item's path (the part after the colon) picks one text within that family. Opening
 * builds the composer first, then records the player's position and starts a 100 ms tick listener
 * that keeps writing that position back. Closing unregisters the listener, swaps sleep or sit
 * animations for idle, and disposes the background image; the AWAKEN button runs the same cleanup
 * before closing.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;

namespace Esoterica
{
    public class GuiDialogMansusAraneonStory : GuiDialog
    {
        private ICoreClientAPI capi;
        /// <summary>
        /// Matched case-insensitively in both GetBackgroundImageForLocation and GetStoryText, so
        /// "SpiderDoor" and "spiderdoor" give the same background and story family.
        /// </summary>
        private string location;
        /// <summary>
        /// Only its path is used for the story text; the domain before the colon is dropped.
        /// </summary>
        private AssetLocation chosenItem;
        /// <summary>
        /// Kept in a field rather than only handed to the composer so OnGuiClosed can dispose it.
        /// </summary>
        private GuiElementImage bgImage;
        /// <summary>
        /// Null means no tick listener is registered, either because the dialog has not opened or
        /// because the player entity was missing at open time.
        /// </summary>
        private long? movementPreventionListenerId;
        /// <summary>
        /// Captured once at open and never updated, so every tick pulls the player back to the same
        /// spot rather than to wherever they were on the previous tick.
        /// </summary>
        private double originalPlayerX, originalPlayerY, originalPlayerZ;

        /// <summary>
        /// No hotkey is bound to this dialog, so it can only be opened by code that constructs it
        /// and opens it.
        /// </summary>
        public override string ToggleKeyCombinationCode => null;

        /// <summary>
        /// Only stores its arguments; no GUI elements are built until OnGuiOpened runs SetupDialog.
        /// </summary>
        public GuiDialogMansusAraneonStory(ICoreClientAPI capi, string location, AssetLocation chosenItem) : base(capi)
        {
            this.capi = capi;
            this.location = location;
            this.chosenItem = chosenItem;
        }

        public override void OnGuiOpened()
        {
            // The composer is built before movement prevention starts, so the player is frozen
            // only once the dialog has content.
            base.OnGuiOpened();
            SetupDialog();

            // Prevent player movement during dialog
            StartMovementPrevention();
        }

        private void StartMovementPrevention()
        {
            var player = capi.World.Player;
            // With no player or no entity, nothing is stored and no listener is registered; the id
            // stays null and StopMovementPrevention then has nothing to undo.
            if (player?.Entity != null)
            {
                // Store original position
                originalPlayerX = player.Entity.Pos.X;
                originalPlayerY = player.Entity.Pos.Y;
                originalPlayerZ = player.Entity.Pos.Z;

                // Register a game-thread tick listener to continuously reset position
                movementPreventionListenerId = capi.Event.RegisterGameTickListener(_ => PreventPlayerMovement(), 100); // Check every 100ms
            }
        }

        private void StopMovementPrevention()
        {
            // Guarded on the id, so calling this when no listener exists, or calling it a second
            // time, does nothing.
            if (movementPreventionListenerId != null)
            {
                capi.World.Logger.Debug("Araneon story dialog: Stopping movement prevention timer");
                capi.Event.UnregisterGameTickListener(movementPreventionListenerId.Value);
                movementPreventionListenerId = null;
                capi.World.Logger.Debug("Araneon story dialog: Movement prevention timer stopped");
            }
        }

        private void PreventPlayerMovement()
        {
            // Any failure while resetting is logged at debug level and not thrown out of the tick
            // callback.
            try
            {
                var player = capi.World.Player;
                // Only the X, Y and Z coordinates are written back; the entity's facing is left as
                // it is.
                if (player?.Entity != null)
                {
                    // Reset to original position
                    player.Entity.Pos.X = originalPlayerX;
                    player.Entity.Pos.Y = originalPlayerY;
                    player.Entity.Pos.Z = originalPlayerZ;

                    // Prevent any animations that might cause movement
                    if (player.Entity.AnimManager != null)
                    {
                        try
                        {
                            // All three stops share one try, so if stopping "walk" throws, "run"
                            // and "move" are skipped for that tick; the position has already been
                            // reset by then.
                            player.Entity.AnimManager.StopAnimation("walk");
                            player.Entity.AnimManager.StopAnimation("run");
                            player.Entity.AnimManager.StopAnimation("move");
                        }
                        catch { } // Ignore animation errors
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
            // Cleanup order: the listener is stopped first so no further position resets run, then
            // animations are restored, then the image and composers are released.
            base.OnGuiClosed();

            // Stop movement prevention
            StopMovementPrevention();

            // Exit sleep state
            ExitSleepState();

            // Dispose resources
            bgImage?.Dispose();
            // Set to null so that a later close skips the dispose through the null-conditional
            // call.
            bgImage = null;

            // Removes the composer built in SetupDialog; the next OnGuiOpened rebuilds it from
            // scratch.
            ClearComposers();
        }

        private void SetupDialog()
        {
            // The layout is computed against a fixed 1920x1080 area, independent of the actual
            // window size.
            double screenWidth = 1920;
            double screenHeight = 1080;
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle);
            ElementBounds fullScreenBounds = ElementBounds.Fixed(0, 0, screenWidth, screenHeight);
            AssetLocation bgImageLocation = GetBackgroundImageForLocation();
            ElementBounds bgImageBounds = ElementBounds.Fill;
            // With the fixed size this is a 1840 by 960 text area starting at (50, 50).
            ElementBounds textBounds = ElementBounds.Fixed(50, 50, screenWidth - 80, screenHeight - 120);
            // The button is 120 wide and centred horizontally: 1920 / 2 - 60 = 900 for x, and 1080
            // - 60 = 1020 for y, leaving 20 units below its 40-unit height.
            ElementBounds buttonBounds = ElementBounds.Fixed(screenWidth / 2 - 60, screenHeight - 60, 120, 40);

            // Create background image element
            bgImage = new GuiElementImage(capi, bgImageBounds, bgImageLocation);

            // Get story text
            string storyText = GetStoryText();

            // 32-point white text, sized for reading over the full-screen background.
            CairoFont displayFont = CairoFont.WhiteDetailText().WithFontSize(32f);

            // The background image is added before the text inside the full-screen child group, so
            // the text is laid over it. The button comes after that group, under the key
            // "awakenButton".
            SingleComposer = capi.Gui
                .CreateCompo("mansusAraneonStoryDialog", dialogBounds)
                .AddDialogBG(fullScreenBounds, false)
                .BeginChildElements(fullScreenBounds)
                .AddStaticElement(bgImage)
                .AddStaticText(storyText, displayFont, textBounds)
                .EndChildElements()
                .AddSmallButton("AWAKEN", OnAwakenClicked, buttonBounds, EnumButtonStyle.Normal, "awakenButton")
                .Compose();
        }

        /// <summary>
        /// Any location other than the three named ones, including an empty string, falls back to
        /// the generic mansus.png background.
        /// </summary>
        private AssetLocation GetBackgroundImageForLocation()
        {
            // Return different background images based on the location
            switch (location.ToLower())
            {
                case "spiderdoor": return new AssetLocation("esoterica:textures/gui/mansus-spiderdoor.png");
                case "malleary": return new AssetLocation("esoterica:textures/gui/mansus-malleary.png");
                case "chamberofways": return new AssetLocation("esoterica:textures/gui/mansus-chamberofways.png");
                default: return new AssetLocation("esoterica:textures/gui/mansus.png");
            }
        }

        /// <summary>
        /// Example: an item "esoterica:lore2-moth2" splits on ':' into "esoterica" and
        /// "lore2-moth2", and index 1 gives "lore2-moth2". An item with the same path in a
        /// different domain matches the same case.
        /// </summary>
        private string GetStoryText()
        {
            // Extract just the item name from the full asset location
            string itemName = chosenItem.ToString().Split(':')[1];

            // Return different story texts based on the location
            switch (location.ToLower())
            {
                case "spiderdoor":
                    return GetSpiderDoorStory(itemName);
                case "malleary":
                    return GetMallearyStory(itemName);
                case "chamberofways":
                    return GetChamberOfWaysStory(itemName);
                default:
                    // Unknown locations show the raw item path, e.g. "You acquired: lore2-moth2".
                    return $"You acquired: {itemName}\n\nThe Mansus reveals its secrets...";
            }
        }

        /// <summary>
        /// Each case compares the full item path exactly. Lore and crystal items get fixed prose,
        /// while volume items have their path replaced inside the sentence.
        /// </summary>
        private string GetSpiderDoorStory(string itemName)
        {
            switch (itemName)
            {
                case "lore2-moth2":
                    return "The Spider Door is woven from silk and shadow, its threads glistening with impossible geometries. Moths cluster at its edges, their wings brushing against the web without catching. I watch as they dance through the strands, and understand: the web does not trap but guides, does not ensnare but illuminates paths. Each thread vibrates with potential journeys, each junction a choice unmade. The moths know the way through. They always have.";
                case "lore2-winter2":
                    return "Dreamed of the Spider Door again, but this time it was buried in frost. The web was stiff with ice, each thread glittering like glass. I could feel the cold sinking into me as I brushed it—so cold it burned. Still, the web moved when I touched it, creaking open just enough to let me through. On the other side, everything was white and still. I think the cold isn’t meant to keep me out, but to remind me how hard it is to move when the world forgets to change. I woke up shivering, half-believing I’d left something behind in that frozen place.";
                case "lore2-edge2":
                    return "The Spider Door's threads are sharp as razors, each strand honed to impossible fineness. I navigate the web carefully, feeling edges kiss my skin without cutting. The spider who wove this knows the nature of division: every path requires the severing of alternatives, every choice a blade that cuts away possibility. When I emerge on the far side, I understand that passage always demands sacrifice.";
                case "lore3-history3":
                    return "The Spider Door's web is ancient, its silk woven from moments long past. Each thread records a journey, each junction remembers a choice. I trace patterns in the weaving and read histories written in silk: those who passed through, those who turned back, those who remain tangled still in contemplation. The web forgets nothing. It archives every footfall, every touch, every hesitation.";
                case "crystaesoterica-moth":
                    return "Behind the Spider Door, secrets hang like dewdrops on silk. The web glistens with hidden knowledge, each thread encoded with whispers the spider has collected. I pluck a strand and it vibrates through the entire structure, releasing a cascade of understanding. The spider offers these freely to those who dare approach, but the web remembers all who take. When I depart, I leave behind the faint outline of my shape, woven into the pattern.";
                case "volume-mothblock":
                    // The Replace pattern equals the whole path, so the entire name becomes the
                    // descriptive phrase: "find a delicate volume on Vispine caught in the web".
                    return "You pass through the Spider Door and find " + itemName.Replace("volume-mothblock", "a delicate volume on Vispine") + " caught in the web, held in place by threads that vibrate faintly. It waits only for you.";
                case "volume-edgeblock":
                    // Same template as the moth volume, but with a different closing sentence.
                    return "You pass through the Spider Door and find " + itemName.Replace("volume-edgeblock", "a delicate volume on Sevrite") + " caught in the web, held in place by threads that vibrate faintly. You get a papercut removing it from the web.";
                default:
                    // For a name such as "volume-foo", only the "volume-" prefix is replaced. This
                    // gives "a delicate volume foo".
                    return $"You pass through the Spider Door and find {itemName.Replace("volume-", "a delicate volume ")} caught in the web, held in place by threads that vibrate faintly. It waits only for you.";
            }
        }

        /// <summary>
        /// Same scheme as the Spider Door: fixed texts for lore items and emberstone, and sentences
        /// built by Replace for volume items.
        /// </summary>
        private string GetMallearyStory(string itemName)
        {
            switch (itemName)
            {
                case "lore2-forge2":
                    return "The Malleary rings with the sound of hammers on anvils that exist only in potential. Here, the forge-work is conceptual: I watch as possibility is heated, shaped, tempered into actuality. The Smith works without form, all motion and intention, striking sparks that become stars. I am offered the hammer, and though I have never forged, my hands remember the rhythm. Strike, turn, strike again. All things can be remade. All things can be transformed.";
                case "lore2-edge2":
                    return "In the Malleary, I find weapons being unmade. Swords dissolve into the ore they were forged from, axes return to stone and wood. The Smith explains without words: creation and destruction are the same process, viewed from different moments. Every edge is temporary, every division provisional. I am shown a blade so sharp it cuts through certainty itself, and I understand that the sharpest edge is the one between what-is and what-could-be.";
                case "lore3-history3":
                    return "The Malleary's walls are lined with tools older than smithing, each marked with the fingerprints of forgotten makers. I read their histories in the wear patterns on handles, the notches on blades, the patina on metal. The Smith shows me a hammer that has shaped the Mansus itself, struck the hours into their forms, forged the very foundations of structure. I am permitted to lift it, and feel the weight of all that has been made.";
                case "emberstone":
                    return "In the Malleary's depths, secrets are forged like weapons—heated, hammered, honed to keenness. The Smith presents me with something half-formed, still glowing: a fire that will spark eternal. The hot stone remains by my side in the Wake.";
                case "volume-heartblock": // generic crafting note
                    // Replacing the full path turns "volume-heartblock" into the whole phrase
                    // about Cordant; the grail and forge cases below follow the same pattern.
                    return "You enter the Malleary and find " + itemName.Replace("volume-heartblock", "a shakily written note on the crafting of Cordant") + " resting on an anvil. The Smith nods once, and when you look again, the piece is yours to carry into the Wake.";
                case "volume-grailblock": // generic crafting note
                    return "You enter the Malleary and find " + itemName.Replace("volume-grailblock", "a bloody note on the crafting of Cuphrine") + " laid on an anvil. The Smith nods once, and when you look again, the piece is yours to carry into the Wake.";
                case "volume-forgeblock": // generic crafting note
                    return "You enter the Malleary and find " + itemName.Replace("volume-forgeblock", "a forged note on the crafting of Reforgon") + " laying on an anvil. The Smith nods once, and when you look again, the piece is yours to carry into the Wake.";
                default:
                    // Only a literal '*' in the path is replaced. A path without one, such as
                    // "volume-foo", is inserted unchanged: "find volume-foo cooling on the anvil".
                    return $"You enter the Malleary and find {itemName.Replace("*", "a forged note of the craft")} cooling on the anvil. The Smith nods once, and when you look again, the piece is yours to carry into the Wake.";
            }
        }

        /// <summary>
        /// Lore texts are fixed; the three volume cases each swap their full path for a different
        /// "Travelling at Night" volume number and a different closing image.
        /// </summary>
        private string GetChamberOfWaysStory(string itemName)
        {
            switch (itemName)
            {
                case "lore2-knock2":
                    return "The Chamber of Ways contains every door that might exist, arranged in architectures that defy geometry. Corridors fold back on themselves, staircases lead to their own beginnings, thresholds open to reveal further thresholds. I walk the impossible paths and learn: there is always another way, always another opening, always another route to any destination. The Chamber teaches that closure is temporary, that all locks eventually yield, that passage is inevitable.";
                case "lore2-lantern2":
                    return "In the Chamber of Ways, every path is illuminated differently. Some glow with fierce light, others with gentle luminance. I follow one particularly bright corridor and find it leads to understanding: each door reveals what lies beyond, each passage shows its destination. The Chamber offers clarity—not comfort, but truth. I see where each way leads, and the weight of that knowledge is both burden and gift.";
                case "lore2-grail2":
                    return "The Chamber of Ways fills with doors, each swung open into pools of dark blood. I step from one threshold to the next, the liquid swallowing echoes of my passage. Every door promises more, and I feel the weight of what I carry through each: the hunger, the offering, the cost. The chamber stretches endlessly, and I realize the path is mine alone to follow.";
                case "lore3-history3":
                    return "The Chamber of Ways preserves the memory of every journey ever taken through its halls. Ghostly footprints mark the floors, phantom hands have worn smooth the door handles, countless seekers have left their marks on these walls. I add my own to the palimpsest, knowing my path will be recorded alongside all who came before. The Chamber forgets nothing. Every choice is archived, every turning remembered.";
                case "volume-knockblock": // gentleman volume
                    // The whole "volume-knockblock" path becomes "a worn copy of Travelling at
                    // Night Vol. 5", so no raw item name appears in the text.
                    return "In the Chamber of Ways, you meet a man who speaks as if remembering your future. He leaves behind " + itemName.Replace("volume-knockblock", "a worn copy of Travelling at Night Vol. 5") + " and the scent of candle smoke. When you look again, he’s gone—and the door behind you isn’t the one you entered.";
                case "volume-winterblock": // gentleman volume
                    return "In the Chamber of Ways, you meet a man who speaks as if remembering your future. He leaves behind " + itemName.Replace("volume-winterblock", "a worn copy of Travelling at Night Vol. 8") + " and the chill of a fresh snowfall. When you look again, he’s gone—and the door behind you is frozen shut.";
                case "volume-lanternblock": // gentleman volume
                    return "In the Chamber of Ways, you meet a man who speaks as if remembering your future. He leaves behind " + itemName.Replace("volume-lanternblock", "a worn copy of Travelling at Night Vol. 6") + " and a subtle warmth. When you look again, he’s gone—and the door behind you is wide open and leaking light.";
                case "tuningcylinder-eso1":
                    // Fixed text; the tuning cylinder's name is never inserted into the sentence.
                    return "A strange, haunting sound followed me through the Chamber of Ways tonight—thin as a whistle, steady as breath. I kept turning corners, thinking it would fade, but it only grew clearer, like it wanted to be found. At the end of a narrow passage, the note finally resolved into a small tuning cylinder resting on the floor, humming to itself. When I picked it up, the sound stopped at once, as if it had reached its destination. I don’t know who sent it, or what it’s meant to tune, but it feels like it was waiting for me specifically.";
                default:
                    return $"In the Chamber of Ways, you meet a quiet man who speaks as if remembering your future. He leaves behind {itemName.Replace("volume-knockblock", "a worn copy of Travelling at Night")} and a scent of candle smoke. When you look again, he’s gone—and the door behind you isn’t the one you entered.";
            }
        }

        /// <summary>
        /// Runs the cleanup steps directly before closing and returns true to report the click as
        /// handled.
        /// </summary>
        private bool OnAwakenClicked()
        {
            // The log lines before and after let the debug log show whether the whole exit
            // sequence finished.
            capi.World.Logger.Debug("AWAKEN button clicked - starting exit process (Araneon path)");
            this.ExitSleepState();
            this.StopMovementPrevention();
            // Closing the dialog runs OnGuiClosed, which again calls ExitSleepState and
            // StopMovementPrevention. So clicking the button runs both twice. The second stop call
            // does nothing, because the listener id field is already null.
            this.TryClose();
            capi.World.Logger.Debug("AWAKEN process completed (Araneon path)");
            return true;
        }

        /// <summary>
        /// The "sit" stop is tried only when stopping "sleep" throws, not as an extra step after it
        /// succeeds. Starting "idle" is attempted separately in every case where AnimManager
        /// exists.
        /// </summary>
        private void ExitSleepState()
        {
            var player = capi.World.Player;
            // With no player, entity or animation manager, no animation calls are made, but the
            // final debug line is still written.
            if (player?.Entity?.AnimManager != null)
            {
                try
                {
                    // Stop the sleep animation
                    player.Entity.AnimManager.StopAnimation("sleep");
                    capi.World.Logger.Debug("Stopped sleep animation");
                }
                catch (System.Exception)
                {
                    try
                    {
                        // Try to stop sit animation as fallback
                        player.Entity.AnimManager.StopAnimation("sit");
                        capi.World.Logger.Debug("Stopped sit animation as fallback");
                    }
                    catch (System.Exception exSit)
                    {
                        // Only the sit failure's message is logged; the exception from stopping
                        // sleep is discarded.
                        capi.World.Logger.Debug($"Could not stop sleep/sit animation: {exSit.Message}");
                    }
                }

                try
                {
                    // Start idle animation to restore normal state
                    player.Entity.AnimManager.StartAnimation("idle");
                    capi.World.Logger.Debug("Started idle animation");
                }
                catch (System.Exception exIdle)
                {
                    // A failure to start idle is logged at debug level and does not stop the
                    // dialog from closing.
                    capi.World.Logger.Debug($"Could not start idle animation: {exIdle.Message}");
                }
            }

            // Logged on every call, so a click on AWAKEN produces this line twice, once directly
            // and once through OnGuiClosed.
            capi.World.Logger.Debug("Exiting dream realm sleep state for Mansus (Araneon path)");
        }

        public override bool PrefersUngrabbedMouse => false;
    }
}
