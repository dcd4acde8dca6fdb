/*
 * Shows a full-screen dream dialog that tells the story of one Mansus visit, at the Stag Door, the
 * Ascent or the Painted River, and holds the player in place until AWAKEN is pressed. The
 * constructor only stores the location and the chosen item. Opening the dialog builds the
 * composer, with an image chosen by location and a story chosen by location and item path, and
 * then starts a 100 ms tick listener that writes the saved position back onto the entity. The
 * button and OnGuiClosed share the teardown: unregister the listener and swap the sleep or sit
 * animation for idle. Closing also disposes the image and clears the composers.
 */
using System;
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace Esoterica
{
    public class GuiDialogMansusStagDoorStory : GuiDialog
    {
        ICoreClientAPI capi;
        /// <summary>
        /// Mansus location key. It is lowercased and compared against "stagdoor", "ascent" and
        /// "paintedriver" to pick both the image and the story. A null value throws at the first
        /// ToLower call.
        /// </summary>
        string location;
        /// <summary>
        /// Only the string form of this asset location is used, to pick the story and to fill in
        /// the generic texts.
        /// </summary>
        AssetLocation chosenItem;
        /// <summary>
        /// Kept in a field as well as in the composer, so that OnGuiClosed can dispose it and then
        /// set it to null.
        /// </summary>
        GuiElementImage bgImage;
        /// <summary>
        /// Null means no listener is registered. It stays null when the player has no entity at
        /// open time, and it is reset to null after unregistering, so a second stop call does
        /// nothing.
        /// </summary>
        long? movementPreventionListenerId;
        /// <summary>
        /// Captured once when the dialog opens. Every tick copies these values back onto the
        /// entity's position.
        /// </summary>
        double originalPlayerX, originalPlayerY, originalPlayerZ;
        public override string ToggleKeyCombinationCode => null; // Prevent manual closing
        
        /// <summary>
        /// Stores the arguments only. The image, text and listener are created later, in
        /// OnGuiOpened.
        /// </summary>
        public GuiDialogMansusStagDoorStory(ICoreClientAPI capi, string location, AssetLocation chosenItem) : base(capi)
        {
            this.capi = capi;
            this.location = location;
            this.chosenItem = chosenItem;
        }
        
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            // SetupDialog runs first, so if building the composer throws, StartMovementPrevention
            // is never reached and no listener is registered.
            SetupDialog();
            StartMovementPrevention();
        }
        
        private void StartMovementPrevention()
        {
            var player = capi.World.Player;
            // Without a player entity the method registers nothing, and the dialog stays open
            // without freezing anyone.
            if (player?.Entity != null)
            {
                // The three doubles are copied by value, so later movement of the entity cannot
                // change the saved spot.
                originalPlayerX = player.Entity.Pos.X;
                originalPlayerY = player.Entity.Pos.Y;
                originalPlayerZ = player.Entity.Pos.Z;
                
                // A game tick listener runs PreventPlayerMovement on the main thread until it is
                // unregistered.
                movementPreventionListenerId = capi.Event.RegisterGameTickListener(_ => PreventPlayerMovement(), 100);
            }
        }
        
        private void StopMovementPrevention()
        {
            if (movementPreventionListenerId != null)
            {
                capi.World.Logger.Debug("Stag Door story dialog: Stopping movement prevention timer");
                // The id is cleared right after unregistering, so the same teardown reached again
                // through OnGuiClosed skips this block.
                capi.Event.UnregisterGameTickListener(movementPreventionListenerId.Value);
                movementPreventionListenerId = null;
                capi.World.Logger.Debug("Stag Door story dialog: Movement prevention timer stopped");
            }
        }
        
        /// <summary>
        /// Runs on every timer tick. Any exception is caught and logged, so that none escapes into
        /// the game's tick loop.
        /// </summary>
        private void PreventPlayerMovement()
        {
            try
            {
                // The player is fetched again on each tick rather than cached, so a player or
                // entity that has become null simply makes the tick do nothing.
                var player = capi.World.Player;
                if (player?.Entity != null)
                {
                    // Force player to stay at the exact original position during dream realm
                    player.Entity.Pos.X = originalPlayerX;
                    // All three coordinates are overwritten without any comparison. Drift built up
                    // between two ticks, roughly 100 ms of movement, is undone on the next one.
                    player.Entity.Pos.Y = originalPlayerY;
                    player.Entity.Pos.Z = originalPlayerZ;
                    
                    // Also stop any movement animations that might be playing
                    if (player.Entity.AnimManager != null)
                    {
                        try
                        {
                            // The three stops share one try block, so if "walk" throws, "run" and
                            // "move" are skipped for that tick. The error is dropped without a
                            // log, and the position written above stays reset.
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
                // Only the message is logged, at debug level, and the listener stays registered,
                // so a failure that keeps happening is logged again on every tick.
                capi.World.Logger.Debug("Movement prevention failed: " + e.Message);
            }
        }
        
        public override void OnGuiClosed()
        {
            base.OnGuiClosed();
            // Stopping the listener here as well means it is removed however the dialog gets
            // closed, not only through the AWAKEN button.
            StopMovementPrevention();
            // Ensure proper sleep state cleanup
            ExitSleepState();
            // Dispose the background image to prevent memory leaks
            if (bgImage != null)
            {
                bgImage.Dispose();
                // Nulling the field after Dispose makes a repeated close skip this block instead
                // of disposing twice.
                bgImage = null;
            }
            // Drops the composer built in SetupDialog. The next open calls SetupDialog again and
            // builds a fresh composer and image.
            ClearComposers();
        }
        
        private void SetupDialog()
        {
            // Use full HD dimensions as expected by the images
            double targetWidth = 1920;
            // Every fixed bound below is laid out in this 1920 by 1080 space.
            double targetHeight = 1080;
            // Center the dialog on screen
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            // Create background image bounds - MUST fill all the way to edges
            ElementBounds imageBounds = ElementBounds.Fixed(0, 0, targetWidth, targetHeight);
            // Determine which background image to use based on location
            AssetLocation imageLocation = GetBackgroundImageForLocation();
            
            // Fill makes the image take the whole parent box given by
            // BeginChildElements(imageBounds), that is the full 1920 by 1080 area.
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
            SingleComposer = capi.Gui.CreateCompo("mansusStagDoorStoryDialog", dialogBounds)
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
        
        /// <summary>
        /// Lowercasing makes the match case-insensitive, so "StagDoor" still selects
        /// mansus-stagdoor.png. Any location not listed falls back to the generic mansus.png.
        /// </summary>
        private AssetLocation GetBackgroundImageForLocation()
        {
            switch (location.ToLower())
            {
                case "stagdoor":
                    return new AssetLocation("esoterica:textures/gui/mansus-stagdoor.png");
                case "ascent":
                    return new AssetLocation("esoterica:textures/gui/mansus-ascent.png");
                case "paintedriver":
                    return new AssetLocation("esoterica:textures/gui/mansus-paintedriver.png");
                default:
                    return new AssetLocation("esoterica:textures/gui/mansus.png");
            }
        }
        
        private string GetStoryText()
        {
            // Takes the part after the first colon: "esoterica:lore-edge" gives "lore-edge".
            // Anything after a second colon is dropped, and a string with no colon makes index 1
            // throw.
            string itemName = chosenItem.ToString().Split(':')[1];
            
            // Return different story based on location and item
            switch (location.ToLower())
            {
                case "stagdoor":
                    return GetStagDoorStory(itemName);
                case "ascent":
                    return GetAscentStory(itemName);
                case "paintedriver":
                    return GetPaintedRiverStory(itemName);
                default:
                    // An unknown location still produces text, naming the item path as it stands.
                    return "You acquired: " + itemName + "\n\nThe Mansus reveals its secrets...";
            }
        }
        
        private string GetStagDoorStory(string itemName)
        {
            // Handle Stag Door-specific literary items first
            switch (itemName)
            {
                case "volume-study":
                    return "I dreamt of Ghirbi at the threshold. He watched while I learned to unmake a word and write it new. He warned me that every sentence leaves a scar. I woke with the book beside me, its ink still wet.";
                    
                case "volume-araneon":
                    return "There was a woman on the web-road tonight. She said she had gone too far to turn back. Ghirbi didn’t stop her, or me. The threads led past his gaze. I woke with a book in my arms and a throbbing in my head.";

                // Stag Door lore items
                case "lore-edge":
                    return "The Stag Door stands before me, antlers branching into geometries that hurt to perceive. I trace a path between the tines, and my fingers come away knowing the weight of division. The door opens not inward but sideways—slicing reality like a knife through silk. On the other side, I taste copper and comprehend: all things can be parted, all bonds severed, all certainties cut clean.";
                    
                case "lore-moth":
                    return "Moths cluster thick upon the Stag Door's surface, their wings inscribed with marks that shift and change. They part as I approach, revealing wood beneath that is not wood but compressed darkness. I step through and the moths follow, their wings beating against my skin, each touch a small forgetting. I emerge changed, unable to recall what I was before, knowing only that transformation is the only constancy.";
                    
                case "lore-winter":
                    return "Frost grows thick upon the Stag Door, rime patterns spreading like neural pathways across its surface. When I touch it, the cold burns through me—not destructive but clarifying. The door opens to reveal a passage of absolute stillness. Here, entropy reigns. Here, all passion freezes into perfect understanding. I walk through and feel the warmth drain from my core, replaced by the cold certainty of endings.";
                    
                case "lore-knock":
                    return "The Stag Door is locked, has always been locked, will always be locked. But I know the secret: there is no lock that cannot be opened, no barrier that cannot be breached. I whisper the words that unmake fastening, that unravel binding, that dissolve closure itself. The door does not open—it ceases to be closed. I step through the non-space where it stood and understand that all divisions are illusions.";
                    
                case "lore2-history2":
                    return "The Stag Door remembers. Its wood is carved with histories—not human histories but the Mansus's own recollections. I read the rings like pages: the first ascending, the first descending, the first who tried to remain. The door opens to show me not a place but a time, a moment repeated infinitely. I step through and become part of its memory, another mark upon its surface for future seekers to decipher.";
                    
                default:
                    // Items without their own case get a generic story. A "crystaesoterica-"
                    // prefix is replaced with "an aura of ", so "crystaesoterica-moth" reads "an
                    // aura of moth". Names without the prefix are inserted unchanged.
                    return "You pass through the Stag Door and find " + itemName.Replace("crystaesoterica-", "an aura of ") + " and a crystalline passage on the other side. The antlers point the way forward, and you break a piece off the wall to make a door back to the Wake. When you awaken, that stolen piece of the Mansus awakens with you.";
            }
        }
        
        private string GetAscentStory(string itemName)
        {
            // Handle Ascent-specific lore items first
            switch (itemName)
            {
                // "lore-edge" and "lore2-history2" also have cases under the other locations, so
                // the same item gets a different text depending on where it was found.
                case "lore-edge":
                    return "The Ascent cuts upward through the Mansus like a wound through flesh. Each step is a severance—from gravity, from certainty, from the comfortable weight of ignorance. My feet bleed on edges I cannot see. The higher I climb, the sharper everything becomes. At last I understand: to ascend is to be refined, reduced, whittled down to an edge so keen it can cut through truth itself.";
                    
                case "lore-lantern":
                    return "The Ascent blazes with impossible light, each step illuminated by radiance that should blind but instead clarifies. I climb toward the source and feel my shadows burning away—not painfully but absolutely. The higher I rise, the more I am revealed, until there is nothing left but pure perception. I become transparent, translucent, transcendent. When I return, I carry the afterburn of that brightness, seeing what others cannot.";
                    
                case "lore-forge":
                    return "The Ascent is forged from molten possibility, each step cooling just before I take it. I climb through heat that should consume but instead transforms. The higher I rise, the more I feel myself melted down, impurities burning away, leaving only essential form. At the summit, I am reforged into something harder, sharper, more purposeful. The descent teaches me that all things, including the self, are malleable under sufficient pressure.";
                    
                case "lore-gray":
                    return "The Ascent fades to gray as I climb, color leaching from the world with each step upward. Not loss but simplification—the removal of distraction, the stripping away of unnecessary complexity. At the heights, everything is reduced to fundamental forms: light and dark, up and down, known and unknown. I find what I sought in this place of essential truths, wrapped in gray silk that feels like forgotten wisdom against my skin.";
                    
                case "lore2-history2":
                    return "The Ascent spirals through layers of time, each step taking me further from my own history. I pass through moments that never were, that might have been, that will never be. The stairs remember every foot that climbed them, every hand that grasped the rail. At the top, I find records written in stone and starlight—chronicles of ascensions past and future. I copy what I can onto paper that should not exist, in ink that hasn't been invented.";
                    
                default:
                    // The same prefix becomes "a trial of " here, so "crystaesoterica-moth" reads
                    // "a trial of moth".
                    return "You climb the Ascent and at its peak discover " + itemName.Replace("crystaesoterica-", "a trial of ") + " waiting among the clouds. The climb has changed you in ways you'll only understand later, but when you awaken those principles have manifested physically in the wake.";
            }
        }
        
        private string GetPaintedRiverStory(string itemName)
        {
            // Handle Painted River-specific lore items first
            switch (itemName)
            {
                case "watchmirror-cracked":
                    return "I met a figure by the still river. Their face was hidden, but light bent toward them. They offered me a mirror already broken, saying it had once caught the Glory and lived. Its pieces showed me as I was, and as I might be. When I woke, I held the frame, but no reflection remained.";
                case "lore-moth":
                    return "The Painted River flows with colors that have no names, pigments mixed from transformation itself. I step into its current and feel myself begin to change—not physically but essentially. The river washes away certainty, identity, all the fixed points I used to navigate by. Moths emerge from the water like bubbles, their wings wet with rainbow oil. When I emerge on the far shore, I am not who entered.";
                    
                case "lore-heart":
                    return "The Painted River pulses with life, each ripple a heartbeat, each eddy a circulation of vital force. I wade into its current and feel the rhythm synchronize with my own pulse. The water is warm, blood-warm, and it carries the scent of copper and flowers. Something flows into me with each breath—not water but vitality, persistence, the stubborn refusal of life to cease. I emerge dripping, more alive than before, each heartbeat a small victory against stillness.";
                    
                case "lore-grail":
                    return "The Painted River runs red and gold, wine and honey mixing in impossible suspension. I taste it—one taste, one sip—and am immediately drunk on its richness. The river promises satisfaction but delivers hunger, offers fulfillment but grants only desire. I drink deep and know thirst that cannot be quenched. Each swallow reveals new appetites I never knew I possessed. When I stagger from its banks, I am transformed by want, made hollow and yearning.";
                    
                case "lore2-history2":
                    return "The Painted River flows backward and forward simultaneously, carrying memories like driftwood on its surface. I see histories I never lived floating past: might-have-beens and never-weres, all rendered in vivid pigment. I reach down and pull one from the current—a moment crystallized in paint and possibility. The river does not forget. It collects stories the way banks collect silt, layering them in sediment of centuries. I carry away what I can, though the paint runs and the story changes with each retelling.";
                    
                default:
                    // The replacement text and the following " aspect" wrap the remainder, so
                    // "crystaesoterica-moth" reads "a beautiful gemstone of the moth aspect".
                    return "You navigate the Painted River and fish " + itemName.Replace("crystaesoterica-", "a beautiful gemstone of the ") + " aspect from its colorful depths. The river's pigments have stained your hands in ways that won't wash away easily within the Mansus. You bear no such marks upon returning to the Wake, but a strange crystalline formation has begun to take shape in your hands.";
            }
        }
        
        /// <summary>
        /// Returns true so the button treats the click as handled. If TryClose closes the dialog,
        /// OnGuiClosed repeats both steps: the listener stop is then a no-op, but ExitSleepState
        /// runs a second time.
        /// </summary>
        private bool OnAwakenClicked()
        {
            capi.World.Logger.Debug("AWAKEN button clicked - starting exit process (Stag Door path)");
            
            // Exit sleep state
            ExitSleepState();
            
            // Stop movement prevention
            StopMovementPrevention();
            
            // Close the dialog with proper cleanup
            TryClose();
            
            capi.World.Logger.Debug("AWAKEN process completed (Stag Door path)");
            
            return true;
        }
        
        /// <summary>
        /// Stops "sleep", and only if that call throws does it try "sit". Idle is started in either
        /// case, and each step has its own catch, so one failure does not skip the next step.
        /// </summary>
        private void ExitSleepState()
        {
            var player = capi.World.Player;
            // With no player, entity or AnimManager, no animation is touched, but the closing log
            // line below is still written.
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
                    // Runs even when both stop calls have failed.
                    player.Entity.AnimManager.StartAnimation("idle");
                    capi.World.Logger.Debug("Started idle animation");
                }
                catch (Exception animEx)
                {
                    capi.World.Logger.Debug("Could not start idle animation: " + animEx.Message);
                }
            }
            
            capi.World.Logger.Debug("Exiting dream realm sleep state for Mansus (Stag Door path)");
        }
        
        /// <summary>
        /// False, so this dialog does not ask for the mouse to be ungrabbed while it is open.
        /// </summary>
        public override bool PrefersUngrabbedMouse => false;
    }
}
