/*
 * Shows a full-screen story panel for one location and one item. The location picks the background
 * image, the location and item together pick a passage of text, and an AWAKEN button closes the
 * panel. Opening builds the composer and then freezes the player: a game tick listener snaps them
 * back to the position held at opening every 100 ms. Closing, through AWAKEN or any other way,
 * unregisters that listener. It then stops the sleep animation (or sit, if that fails), starts
 * idle, disposes the background image and clears the composers.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Esoterica
{
    /// <summary>
    /// There is no toggle hotkey, so the dialog appears only when code constructs and opens it. Its
    /// state lasts one open-close cycle: the hold position and listener id are set on opening, and
    /// the listener and image are released on closing.
    /// </summary>
    public class GuiDialogMansusPeacockDoorStory : GuiDialog
    {
        /// <summary>
        /// Stored so that every helper here can reach the client world, events, GUI and logger.
        /// </summary>
        private ICoreClientAPI capi;
        /// <summary>
        /// Compared case-insensitively against peacockdoor, wormmuseum and redchurch; any other
        /// value gets the generic image and text. ToLower is called on it, so it must not be null
        /// when the dialog opens.
        /// </summary>
        private string location;
        /// <summary>
        /// Only its path part is used, to choose the story passage and to name the item in fallback
        /// text.
        /// </summary>
        private AssetLocation chosenItem;
        /// <summary>
        /// Held in a field so the image created during setup can be disposed when the dialog
        /// closes.
        /// </summary>
        private GuiElementImage bgImage;
        /// <summary>
        /// Null means no tick listener is registered: before opening, after stopping, or when the
        /// player had no entity at opening.
        /// </summary>
        private long? movementPreventionListenerId;
        /// <summary>
        /// The three coordinates are captured once when the dialog opens and written back to the
        /// player on every tick until the listener is stopped.
        /// </summary>
        private double originalPlayerX;
        private double originalPlayerY;
        private double originalPlayerZ;

        /// <summary>
        /// Null means no key binding opens or closes this dialog.
        /// </summary>
        public override string ToggleKeyCombinationCode => null;

        /// <summary>
        /// Arguments are stored as given; the image path and story text are derived from them only
        /// when the dialog opens.
        /// </summary>
        public GuiDialogMansusPeacockDoorStory(ICoreClientAPI capi, string location, AssetLocation chosenItem) : base(capi)
        {
            this.capi = capi;
            this.location = location;
            this.chosenItem = chosenItem;
        }

        public override void OnGuiOpened()
        {
            // SetupDialog runs on every opening, so a reopened dialog gets a fresh image and
            // composer after the previous close disposed and cleared them.
            base.OnGuiOpened();
            SetupDialog();
            // The hold starts last, after the composer exists, and lasts until
            // StopMovementPrevention removes its listener.
            StartMovementPrevention();
        }

        private void StartMovementPrevention()
        {
            // Store original player position
            var player = capi.World.Player;
            // With no player entity, no timer is created and the player can move freely; the stop
            // routine tolerates the null listener id.
            if (player?.Entity != null)
            {
                // Read once here and never refreshed, so the player keeps returning to the spot
                // where they stood when the dialog opened.
                originalPlayerX = player.Entity.Pos.X;
                originalPlayerY = player.Entity.Pos.Y;
                originalPlayerZ = player.Entity.Pos.Z;
                
                // Start a game-thread tick listener to prevent movement. Every 100 ms the player is
                // snapped back, so any drift lasts at most about a tenth of a second.
                movementPreventionListenerId = capi.Event.RegisterGameTickListener(_ => PreventPlayerMovement(), 100); // Check every 100ms
            }
        }
        
        private void StopMovementPrevention()
        {
            // A null id means either nothing was registered for this opening or the listener was
            // already removed.
            if (movementPreventionListenerId != null)
            {
                // The listener id is set to null after unregistering so a second call, from both
                // Awaken and OnGuiClosed, does nothing.
                capi.World.Logger.Debug("Peacock Door story dialog: Stopping movement prevention timer");
                // Without this call the listener would keep snapping the player back after the
                // dialog is gone, since nothing else removes it.
                capi.Event.UnregisterGameTickListener(movementPreventionListenerId.Value);
                movementPreventionListenerId = null;
                // Logged after the id is cleared, so the message marks a completed stop.
                capi.World.Logger.Debug("Peacock Door story dialog: Movement prevention timer stopped");
            }
        }
        
        /// <summary>
        /// Any exception is logged and swallowed, so that none escapes into the game's tick loop
        /// or stops the hold.
        /// </summary>
        private void PreventPlayerMovement()
        {
            try
            {
                // The player is looked up again on each tick rather than cached, so if the player
                // or entity becomes null the tick simply does nothing.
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
                            // Stops are issued on every tick whether or not these animations are
                            // playing. A failure in one skips the remaining stops for that tick
                            // only, and the next tick tries all three again.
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
                // Only the message is logged, at debug level, and the listener stays registered,
                // so a failure that keeps recurring is logged once per tick.
                capi.World.Logger.Debug("Movement prevention failed: " + ex.Message);
            }
        }


        public override void OnGuiClosed()
        {
            // Closing runs in a fixed order: release the hold, wake the player, then free the
            // image and composers.
            base.OnGuiClosed();
            
            // Stop movement prevention first
            StopMovementPrevention();
            
            // Exit sleep
            ExitSleepState();
            
            // The image is null if setup never ran, and it is nulled after disposal, so a second
            // close does not dispose it twice.
            if (bgImage != null)
            {
                // Disposing releases the image's resources; clearing the field lets the next setup
                // create a new element without touching the disposed one.
                bgImage.Dispose();
                bgImage = null;
            }

            // After this the dialog has nothing left to draw, so the next opening must rebuild
            // everything, which OnGuiOpened does through SetupDialog.
            ClearComposers();
        }

        private void SetupDialog()
        {
            // Layout is worked in a fixed 1920 by 1080 space, independent of the actual window
            // size; every bounds below is measured from its top-left corner.
            double w = 1920;
            double h = 1080;

            // The outer bounds size themselves to their contents and sit centred on screen, so the
            // 1920 by 1080 background decides the dialog's size.
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            ElementBounds bgBounds = ElementBounds.Fixed(0, 0, w, h);
            // Resolved before the image element is built, because the element takes the asset
            // location in its constructor.
            AssetLocation backgroundImage = GetBackgroundImageForLocation();
            
            // Full-screen background image
            ElementBounds backgroundImageBounds = ElementBounds.Fill;
            // Fill makes the image cover the whole of its parent, which is the 1920 by 1080
            // background bounds it is placed inside.
            bgImage = new GuiElementImage(capi, backgroundImageBounds, backgroundImage);

            // Story text in center
            ElementBounds textBounds = ElementBounds.Fixed(50, 50, w - 80, h - 120);
            // The text box above starts at (50, 50) and measures 1840 by 960 (w - 80, h - 120),
            // leaving 30 to the right and 70 below before the canvas edge.
            string storyText = GetStoryText();
            
            // White detail text enlarged to size 32, which suits the fixed 1920-wide canvas rather
            // than the real screen width.
            CairoFont storyFont = CairoFont.WhiteDetailText().WithFontSize(32);

            // AWAKEN button at bottom center
            ElementBounds buttonBounds = ElementBounds.Fixed(w / 2 - 60, h - 60, 120, 40);

            // The image and text are children of the background bounds; the AWAKEN button is added
            // after them. With w / 2 - 60 = 900 and a width of 120, the button spans 900 to 1020,
            // centred on 960. Its top at h - 60 = 1020 puts its bottom 20 above the canvas edge.
            SingleComposer = capi.Gui.CreateCompo("mansusPeacockDoorStoryDialog", dialogBounds)
                .AddDialogBG(bgBounds, false, 1f)
                .BeginChildElements(bgBounds)
                    .AddStaticElement(bgImage)
                    .AddStaticText(storyText, storyFont, textBounds)
                .EndChildElements()
                .AddSmallButton("AWAKEN", new ActionConsumable(OnAwakenClicked), buttonBounds, EnumButtonStyle.Normal, "awakenButton")
                .Compose();
        }

        private AssetLocation GetBackgroundImageForLocation()
        {
            // Matching is case-insensitive, so RedChurch and redchurch both give the red church
            // image; unknown locations fall back to the general Mansus image.
            switch (location.ToLower())
            {
                case "peacockdoor":
                    return new AssetLocation("esoterica:textures/gui/mansus-peacockdoor.png"); 
                case "wormmuseum":
                    return new AssetLocation("esoterica:textures/gui/mansus-wormmuseum.png"); 
                case "redchurch":
                    return new AssetLocation("esoterica:textures/gui/mansus-redchurch.png"); 
                default:
                    return new AssetLocation("esoterica:textures/gui/mansus.png");
            }
        }

        /// <summary>
        /// An AssetLocation's string form is domain:path, so the part after the colon is the path:
        /// esoterica:lore3-lantern3 gives lore3-lantern3, which the location's story method then
        /// matches.
        /// </summary>
        private string GetStoryText()
        {
            // Extract item name without namespace
            string itemName = chosenItem.ToString().Split(':')[1];
            
            // Use location to determine theme and tone
            switch (location.ToLower())
            {
                case "peacockdoor":
                    // Each location method receives only the bare path, never the domain.
                    return GetPeacockDoorStory(itemName);
                case "wormmuseum":
                    return GetWormMuseumStory(itemName);
                case "redchurch":
                    return GetRedChurchStory(itemName);
                default:
                    // A location without its own story method still names the item, using the same
                    // colon-split path.
                    return $"You acquired: {itemName}\n\nThe Mansus reveals its secrets...";
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the item path; an item with no scripted passage
        /// gets the closing template with its path inserted.
        /// </summary>
        private string GetPeacockDoorStory(string itemName)
        {
            switch (itemName)
            {
                case "lore3-lantern3":
                    return "The Peacock Door blazes with colors that do not exist in waking light. Each feather burns with its own impossible hue, and together they form patterns that sear understanding directly into the mind. I cannot look away. To gaze upon it is to see too much, to comprehend too clearly. The door opens not to my touch but to my attention—it recognizes those who have learned to bear illumination. Beyond lies a gallery of brightness, where every surface reflects truths I am not ready to know.";

                case "lore3-forge3":
                    return "The Peacock Door is wrought, not grown. Each feather is hammered metal, beaten into beauty through countless strikes. I hear the echoes of its making—the rhythm of anvil-song that shaped splendor from raw material. When I touch it, the door is warm, as if fresh from the forge. It opens to reveal chambers where beauty is manufactured, where aesthetics are refined like ore into ingots. I understand: all loveliness is labor, all grace is craft.";

                // frangiclave also appears under the red church, where it has a different passage.
                case "frangiclave":
                    return "The Peacock Door has no lock, yet it remains the most difficult threshold to cross. Its beauty is barrier enough—who dares disturb such perfection? But I know the secret: the door wishes to be opened, yearns for it. Beauty exists to be beheld, splendor to be shared. I knock once, a simple gesture of acknowledgment, and the door responds with joy. It swings wide, eager to reveal what lies beyond. All doors, even those of impossible beauty, exist to be crossed.";
                case "volume-proporticant":
                    return "The Peacock Door gleamed like it was freshly cut from crystal—each feather sharp enough to slice thought itself. I wasn’t alone this time. The Baldomerian was there, or something wearing her face, notebook in hand. She said she’d been studying the Door for years-we spoke of how it never opens, how its gifts come only to those who stop trying. Before I left, she pressed a slim book into my hands—The Measure of Histories. I still had it when I woke. Its pages smell faintly of earth and dust.";

                // lore4-history4 has a separate passage under each of the three locations, so the
                // location alone decides which one is shown.
                case "lore4-history4":
                    return "The Peacock Door remembers every eye that has beheld it, every hand that has traced its patterns. The feathers record histories in their iridescence—stories written in light and color. I study them and see chronicles of those who came before: the Names who first admired it, the Hours who shaped its beauty, the mortals who stood transfixed. The door is archive and artwork both, preserving memory in every gleaming plume. When I pass through, I add my own moment to its collection, becoming another story told in light.";

                default:
                    return $"You stand before the Peacock Door and discover {itemName} reflected in its magnificent plumage. The door acknowledges your presence with a shimmer of impossible colors.";
            }
        }

        /// <summary>
        /// Same scheme as the Peacock Door method: exact path cases first, then a template that
        /// inserts the item path.
        /// </summary>
        private string GetWormMuseumStory(string itemName)
        {
            switch (itemName)
            {
                case "lore3-winter3":
                    return "The Worm Museum is silent, preserved in eternal stillness. Here, endings are curated, displayed behind glass like artifacts. I walk corridors lined with last moments: the final breath of stars, the closing words of forgotten languages, the ultimate heartbeat of extinct species. Everything here has ceased, and in cessation found permanence. The cold preserves what warmth would corrupt. I touch a display case and feel the chill seep through—not painful but clarifying. To end is not to vanish, but to be catalogued, remembered, held in ice forever.";

                case "lore3-moth3":
                    return "In the Worm Museum, nothing remains as it was. Exhibits shift when unwatched, rearrange themselves according to logic that changes with observation. I see a display of chrysalises, each containing something that was and will be but currently is not. The moths that tend this place drift between transformations, neither caterpillar nor butterfly but the aching space between. They whisper that the museum documents not things but becomings, not states but transitions. When I leave, I cannot recall what I saw—only that I was changed by seeing it.";

                case "lore4-history4":
                    return "The Worm Museum contains every history that never happened, carefully preserved in formaldehyde and hope. I walk past might-have-beens in glass cases: the dynasty that almost rose, the discovery that was nearly made, the love that could have endured. The Worm curates these lost possibilities with meticulous care, ensuring that even unrealized futures are remembered. I find a display of my own choices—the paths not taken, carefully mounted and labeled. The museum suggests that all histories, even the ones we didn't live, deserve preservation.";

                // Matched on the path bieddesblade exactly; any other spelling falls through to
                // the template.
                case "bieddesblade":
                    return "The Worm Museum's deepest chambers are restricted, accessible only to those who know what not to ask. I find my way there anyway, drawn by curiosity that borders on compulsion. Behind unmarked doors lie exhibits too dangerous, too secret, too sacred for casual viewing. Knowledge is stored here like toxic waste—necessary to preserve but deadly to handle carelessly. I take a blade from one display that looks as if nobody has dared gaze at it in centuries. When I return to the Wake, I remain unblemished but the knife is by my side. ";

                default:
                    return $"You wander the Worm Museum's halls and find {itemName} carefully displayed behind glass. The placard beneath it is written in symbols you almost recognize.";
            }
        }

        /// <summary>
        /// Same scheme again; the red church shares lore4-history4 and frangiclave with the Peacock
        /// Door but tells each one differently.
        /// </summary>
        private string GetRedChurchStory(string itemName)
        {
            switch (itemName)
            {
                case "lore3-heart3":
                    return "The Red Church pulses. Its walls are membrane, its pillars are bone, its floor beats with systemic rhythm. This is not metaphor—the building lives, and to enter is to be swallowed into living architecture. I walk corridors that contract and expand with breath-like regularity, past altars that weep crimson offerings. The congregation here worships persistence, celebrates the stubborn refusal to cease. Each heartbeat is a prayer, each breath a hymn. I kneel at the blood-slick altar and feel my own heart synchronize with the building's rhythm. We drum together against the silence.";

                case "lore3-grail3":
                    return "The Red Church offers communion, but not the gentle kind. The wine here is too rich, too real—it tastes of copper and flowers and desire barely restrained. I drink deep and feel hunger awaken in my belly, appetites I never knew I possessed. The other congregants smile knowingly. Here, want is worship, craving is prayer. The church feeds us but never fills us, offers satisfaction that only breeds further need. I leave with my cup still half-full, unable to stop drinking, unable to be sated.";

                case "lore-edge":
                    return "The Red Church's pews are divided. Blade-sharp lines cut through the congregation, separating the worthy from the wanting, the chosen from the cast-out. Every ceremony here requires sacrifice—not of life but of connection, the severing of bonds that bind. I watch as congregants come forward to offer up their loves, their loyalties, their lingering attachments. The priest's knife gleams as it cuts, cleanly and without mercy. When my turn comes, I step forward, knowing that to worship here is to embrace division, to celebrate the clean cut that parts one thing from another.";

                case "frangiclave":
                    return "Dreamt of the Red Church again—the halls echoing like a heartbeat, the air thick with wine and whispers. They say the Red Grail only opens to something that can wound the world itself, and they guard it like it’s the last drop of meaning left. But last night, for a breath, their watch faltered. I don’t know if it was luck or calling, but I slipped past their robes and candles and lifted the Frangiclave from its stand. It throbbed warm in my hands. I ran until everything dissolved into the Wake. I still feel it pulsing, even now.";

                case "lore4-history4":
                    return "The Red Church's archives run deep beneath its sanctuary. I descend spiraling stairs into libraries of flesh and scripture, where histories are written in blood on vellum made from skin. The texts here document the church's long existence: the first congregation, the original sacraments, the Names who once knelt at these altars. Some records are so old they've begun to decay, words bleeding together into illegibility. I copy what I can onto ordinary paper, but the ink runs red, and the words pulse with remembered rhythm.";

                default:
                    return $"You enter the Red Church and find {itemName} placed upon the altar. The congregation bows as you take it, their approval warm as blood.";
            }
        }

        /// <summary>
        /// Returns true so the click counts as handled. It wakes the player and drops the hold
        /// before closing; OnGuiClosed then repeats both steps. There the second stop finds a null
        /// id and does nothing, and the animation calls simply run again.
        /// </summary>
        private bool OnAwakenClicked()
        {
            capi.World.Logger.Debug("AWAKEN button clicked - starting exit process (Peacock Door path)");
            
            // Exit sleep and stop animations
            ExitSleepState();
            
            StopMovementPrevention();
            TryClose();
            capi.World.Logger.Debug("AWAKEN process completed (Peacock Door path)");
            return true;
        }
        
        /// <summary>
        /// Sit is stopped only when stopping sleep throws, not when sleep merely was not playing.
        /// Idle is started in either case, and each failure is logged at debug level instead of
        /// being thrown.
        /// </summary>
        private void ExitSleepState()
        {
            var player = capi.World.Player;
            // With no player entity or animation manager, no animation is touched, but the exit
            // message below is still logged.
            if (player?.Entity?.AnimManager != null)
            {
                try
                {
                    // Stop the sleep animation
                    player.Entity.AnimManager.StopAnimation("sleep");
                    capi.World.Logger.Debug("Stopped sleep animation");
                }
                catch (Exception)
                {
                    // Try to stop sit animation as fallback
                    try
                    {
                        player.Entity.AnimManager.StopAnimation("sit");
                        capi.World.Logger.Debug("Stopped sit animation as fallback");
                    }
                    catch (Exception ex2)
                    {
                        capi.World.Logger.Debug("Could not stop sleep/sit animation: " + ex2.Message);
                    }
                }
                
                try
                {
                    // Start normal idle animation to return to standing position
                    player.Entity.AnimManager.StartAnimation("idle");
                    capi.World.Logger.Debug("Started idle animation");
                }
                catch (Exception ex)
                {
                    capi.World.Logger.Debug("Could not start idle animation: " + ex.Message);
                }
            }

            // Logged on every call, including the repeat made during close after AWAKEN, so two
            // such lines can appear for one exit.
            capi.World.Logger.Debug("Exiting dream realm sleep state for Mansus (Peacock Door path)");
        }

        public override bool PrefersUngrabbedMouse
        {
            get { return false; }
        }
    }
}
