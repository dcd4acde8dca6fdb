/*
 * Shows a full-screen story page after a Mansus visit, choosing a background image and a passage
 * of text from the location string and the chosen item's path. While the page is open, the player
 * is pinned in place. On open, the composer is built first, and then the current position is
 * recorded and a 100 ms tick listener starts that snaps the entity back to it. The AWAKEN button
 * ends the sleep pose, stops the listener and closes the dialog. The close handler then repeats
 * both of those steps, finds the listener id already cleared, disposes the background image and
 * drops the composer.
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
    /// Full-screen page that shows the passage for one location and item, with an AWAKEN button
    /// that returns the player to the normal state.
    /// </summary>
    public class GuiDialogMansusHeartStory : GuiDialog
    {
        /// <summary>
        /// Client API kept for the world, events, logger and GUI factory used throughout the
        /// dialog.
        /// </summary>
        private ICoreClientAPI capi;
        /// <summary>
        /// Location key, matched case-insensitively against "whitedoor", "sageslodge" and "orchard"
        /// to pick both the image and the story set.
        /// </summary>
        private string location;
        /// <summary>
        /// Item whose path (the part after the colon) selects the passage within a location's set.
        /// </summary>
        private AssetLocation chosenItem;
        /// <summary>
        /// Kept in a field so the close handler can dispose the image element that the composer was
        /// given.
        /// </summary>
        private GuiElementImage bgImage;
        /// <summary>
        /// Null whenever no listener is registered, which lets StopMovementPrevention run any
        /// number of times and act only once.
        /// </summary>
        private long? movementPreventionListenerId;
        /// <summary>
        /// Position captured once at open; every tick writes these values back into the entity.
        /// </summary>
        private double originalPlayerX, originalPlayerY, originalPlayerZ;

        /// <summary>
        /// With no key combination tied to it, the dialog opens only when code calls TryOpen on it.
        /// </summary>
        public override string ToggleKeyCombinationCode => null;

        /// <summary>
        /// Only stores its arguments; the image and text are chosen later, when the dialog opens.
        /// </summary>
        public GuiDialogMansusHeartStory(ICoreClientAPI capi, string location, AssetLocation chosenItem) : base(capi)
        {
            this.capi = capi;
            this.location = location;
            this.chosenItem = chosenItem;
        }

        /// <summary>
        /// The layout is built before movement is frozen, so the recorded position is wherever the
        /// player stands when the page appears.
        /// </summary>
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            // Reads location and chosenItem, so both must be set by the constructor before the
            // dialog opens.
            SetupDialog();
            StartMovementPrevention();
        }

        /// <summary>
        /// Does nothing when the player entity is missing. The listener id is then null, and
        /// closing the dialog only logs that state.
        /// </summary>
        private void StartMovementPrevention()
        {
            if (capi.World.Player?.Entity != null)
            {
                // Store the original position
                originalPlayerX = capi.World.Player.Entity.Pos.X;
                // All three axes are captured, so vertical movement such as falling or jumping is
                // undone as well.
                originalPlayerY = capi.World.Player.Entity.Pos.Y;
                originalPlayerZ = capi.World.Player.Entity.Pos.Z;

                // A game tick listener runs PreventPlayerMovement on the game thread.
                movementPreventionListenerId = capi.Event.RegisterGameTickListener(_ => PreventPlayerMovement(), 100); // 10 times per second
            }
        }

        /// <summary>
        /// Unregisters the tick listener if one is active; on any later call it only logs that
        /// nothing was running.
        /// </summary>
        private void StopMovementPrevention()
        {
            if (movementPreventionListenerId != null)
            {
                capi.World.Logger.Debug("Heart story dialog: Stopping movement prevention timer");
                // The id is cleared right after unregistering so the close handler, which runs
                // after AWAKEN has already stopped the timer, does not unregister it twice.
                capi.Event.UnregisterGameTickListener(movementPreventionListenerId.Value);
                movementPreventionListenerId = null;
                capi.World.Logger.Debug("Heart story dialog: Movement prevention timer stopped");
            }
            else
            {
                capi.World.Logger.Debug("Heart story dialog: Movement prevention timer was already null");
            }
        }

        /// <summary>
        /// Snaps the entity back to the stored coordinates on every tick. Anything thrown here is
        /// logged rather than raised, so that no exception escapes into the game's tick loop.
        /// </summary>
        private void PreventPlayerMovement()
        {
            // Covers the whole tick body, so a missing entity or a failing position write is
            // logged and the listener keeps firing on the next tick.
            try
            {
                if (capi.World.Player?.Entity != null)
                {
                    // Force player back to original position
                    var beforeX = capi.World.Player.Entity.Pos.X;
                    var beforeY = capi.World.Player.Entity.Pos.Y;
                    var beforeZ = capi.World.Player.Entity.Pos.Z;
                    
                    // The position is overwritten directly on the client entity every 100 ms, so
                    // any drift between ticks lasts at most one interval before it is pulled back.
                    capi.World.Player.Entity.Pos.X = originalPlayerX;
                    capi.World.Player.Entity.Pos.Y = originalPlayerY;
                    capi.World.Player.Entity.Pos.Z = originalPlayerZ;
                    
                    // Only log if there was significant movement that was prevented
                    var deltaX = beforeX - originalPlayerX;
                    var deltaY = beforeY - originalPlayerY;
                    var deltaZ = beforeZ - originalPlayerZ;
                    // Uses the squared distance, which avoids a square root. For example, a drift
                    // of 0.02 on X alone gives 0.0004, which is logged, while 0.005 gives
                    // 0.000025, which is not.
                    var totalDelta = deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ;
                    
                    // The threshold of 0.0001 equals a straight-line drift of 0.01 blocks; at or
                    // below that, the reset still happens but nothing is logged.
                    if (totalDelta > 0.0001) // Only log significant movement (distance squared > 0.0001)
                    {
                        capi.World.Logger.Debug($"Prevented movement: was at ({beforeX:F2}, {beforeY:F2}, {beforeZ:F2}), reset to ({originalPlayerX:F2}, {originalPlayerY:F2}, {originalPlayerZ:F2})");
                    }
                    
                    // Continuously ensure player animation is stopped
                    if (capi.World.Player.Entity.AnimManager != null)
                    {
                        try
                        {
                            // The three stop calls share one try, so if "walk" throws, "run" and
                            // "move" are skipped on that tick and tried again on the next.
                            capi.World.Player.Entity.AnimManager.StopAnimation("walk");
                            capi.World.Player.Entity.AnimManager.StopAnimation("run");
                            capi.World.Player.Entity.AnimManager.StopAnimation("move");
                        }
                        catch { /* Ignore if animations can't be stopped */ }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged at debug level with only the message, so a repeated failure shows up as
                // one line per tick.
                capi.World.Logger.Debug($"Movement prevention failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Stops the timer before touching animations, so the tick loop can no longer stop walk
        /// animations once the idle animation has started.
        /// </summary>
        public override void OnGuiClosed()
        {
            base.OnGuiClosed();
            StopMovementPrevention();
            
            // Restore player from sleep state
            ExitSleepState();
            
            // Clean up gui element
            if (bgImage != null)
            {
                // Disposed and then nulled, so a repeated close does not dispose the same element
                // twice.
                bgImage.Dispose();
                bgImage = null;
            }
            // Drops the composer; SetupDialog rebuilds it from scratch whenever the dialog is
            // opened again.
            ClearComposers();
        }

        /// <summary>
        /// Builds a single composer: a background, then the image and the story text as children of
        /// the 1920×1080 area, then the AWAKEN button.
        /// </summary>
        private void SetupDialog()
        {
            // Set up fixed dimensions (1920x1080)
            double dialogWidth = 1920;
            double dialogHeight = 1080;

            // The dialog sizes itself to its contents and is centred on screen, so the fixed
            // 1920×1080 child area sets its actual size.
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            // Origin of the layout: text and image positions below are offsets inside this area.
            ElementBounds bgBounds = ElementBounds.Fixed(0, 0, dialogWidth, dialogHeight);
            
            // Use specific background image based on location
            AssetLocation backgroundImage = GetBackgroundImageForLocation();
            // Fill stretches the image over its parent, the 1920×1080 background area, whatever
            // the texture's own size.
            ElementBounds imageBounds = ElementBounds.Fill;
            
            // Story text area inset from the dialog edges
            ElementBounds textBounds = ElementBounds.Fixed(50, 50, dialogWidth - 80, dialogHeight - 120);
            
            // 'AWAKEN' button positioned at bottom center
            ElementBounds fadeButtonBounds = ElementBounds.Fixed(dialogWidth / 2 - 60, dialogHeight - 60, 120, 40);

            // Create background image element
            bgImage = new GuiElementImage(capi, imageBounds, backgroundImage);

            // Get the story text for this location and item
            string storyText = GetStoryText();

            // Create CairoFont for large text without background
            var textFont = CairoFont.WhiteDetailText().WithFontSize(32f);

            // The image and text sit inside the child block of bgBounds, while the button is added
            // after EndChildElements at the dialog level. The key "awakenButton" names it within
            // this composer.
            SingleComposer = capi.Gui.CreateCompo("mansusHeartStoryDialog", dialogBounds)
                .AddDialogBG(bgBounds, false)
                .BeginChildElements(bgBounds)
                .AddStaticElement(bgImage)
                .AddStaticText(storyText, textFont, textBounds)
                .EndChildElements()
                .AddSmallButton("AWAKEN", OnAwakenClicked, fadeButtonBounds, key: "awakenButton")
                .Compose();
        }

        /// <summary>
        /// Matches the lower-cased location, so "Orchard" and "orchard" give the same image. Any
        /// other value falls back to the general Mansus background.
        /// </summary>
        private AssetLocation GetBackgroundImageForLocation()
        {
            switch (location.ToLower())
            {
                case "whitedoor":
                    return new AssetLocation("esoterica:textures/gui/mansus-whitedoor.png");
                case "sageslodge":
                    return new AssetLocation("esoterica:textures/gui/mansus-sageslodge.png");
                case "orchard":
                    return new AssetLocation("esoterica:textures/gui/mansus-orchard.png");
                default:
                    return new AssetLocation("esoterica:textures/gui/mansus.png");
            }
        }

        private string GetStoryText()
        {
            // An AssetLocation prints as domain:path, so "esoterica:lore-heart" gives
            // "lore-heart", which the story methods then match exactly.
            var itemName = chosenItem.ToString().Split(':')[1]; // Remove mod prefix

            // Picks the story set by location. An unknown location gets a short generic line that
            // names the item path.
            switch (location.ToLower())
            {
                case "whitedoor":
                    return GetWhiteDoorStory(itemName);
                case "sageslodge":
                    return GetSagesLodgeStory(itemName);
                case "orchard":
                    return GetOrchardStory(itemName);
                default:
                    return "You acquired: " + itemName + "\n\nThe Mansus reveals its secrets...";
            }
        }

        /// <summary>
        /// Matches the full item path. Any path not listed gets the vagabond passage, which does
        /// not mention the item at all.
        /// </summary>
        private string GetWhiteDoorStory(string itemName)
        {
            switch (itemName)
            {
                case "lore-heart":
                    return "The White Door stands before me, unmarked and silent. I press my hand to its surface, and feel the pulse beneath—steady, ancient, undeniable. It beats in time with my own heart, or perhaps my heart has learned to beat in time with it. When I push, the door does not open. It breathes me through, like a lung drawing air. On the other side, the rhythm continues, deeper now, echoing through bone and stone alike.";
                case "lore-lantern":
                    return "Beyond the White Door, light pools in impossible corners, gathering where shadow should reign. I reach toward it, and my fingers burn cold—not with pain, but with clarity. The light reveals what was always there: the threads between moments, the seams in certainty, the cracks where truth leaks through. When I return, I carry its afterimage behind my eyes, a brightness that refuses to fade.";
                case "lore-winter":
                    return "The White Door opens to winter's embrace. Here, stillness is not absence but presence—the pause between heartbeats, the hush before dawn. Frost climbs the threshold in patterns that spell names I almost recognize. The cold does not bite; it whispers. It tells me of endings that are also beginnings, of sleep that deepens into understanding. When I step back through, my breath mists white, even in summer's heat.";
                case "lore-forge":
                    return "Through the White Door, I smell iron and intention. The air shimmers with heat that has no source, and in the wavering I glimpse the Forge—not a place but a principle, the force that shapes possibility into form. My hands remember work I have never done, calluses I have never earned. The Door closes behind me, and I return with the knowledge that all things can be unmade, remade, transformed. Even doors.";
                case "lore2-history2":
                    return "The White Door remembers. Its surface is scored with marks invisible to waking eyes—sigils carved by those who came before, seeking passage between what-is and what-might-be. I trace them with trembling fingers, and histories flood through me: of the door's first opening, of the threshold's guardians, of the price paid by those who lingered too long in the spaces between. I pull my hand away, but the knowledge remains, branded into memory.";
                case "wolfstone-chalk":
                    return "In the Mansus it falls like ash, though colder than any frost. The White Door lies half-buried beneath its drifting veil. Silent figures move among the mounds, gathering the powder in slow, deliberate handfuls, as if fulfilling some ancient rite of hoarding. When I wake, a trace of the Wolf-Snow clings to my skin—biting, bright, and unwilling to melt.";
                default:
                    return "You pass through the White Door and encounter a vagabond who speaks of the secret sovereignties of thresholds. You converse for what feels like hours, until the shade presses into your hands a great frame—too vast to bear beyond this place. The shadow explains that you cannot bring the frame back from the Mansus, but the unseen door will follow you into the Wake.";
            }
        }

        /// <summary>
        /// Matches the item path; unlisted items fall to a sentence built from the path itself.
        /// </summary>
        private string GetSagesLodgeStory(string itemName)
        {
            switch (itemName)
            {
                case "lore-heart":
                    return "Within the Sages' Lodge, seven voices speak in harmony, though I see no speakers. They discuss the nature of persistence—how the heart continues, how the drum beats on, how the dance outlasts the dancers. One voice asks: 'What endures when flesh fails?' Another answers: 'The rhythm that flesh learned to follow.' I listen, and understand that I am both question and answer, pulse and echo.";
                case "lore-lantern":
                    return "The Lodge is lit by lanterns that cast no shadows—or perhaps they cast only shadows, and what I perceive as light is absence defined. The Sages sit in counsel, their faces obscured by brilliance, discussing illumination's price. 'To see clearly,' one murmurs, 'is to be seen clearly in turn.' I try to retreat into darkness, but here, in this place, there is no darkness left to hide in.";
                case "lore-history":
                    return "I visit the lodge and the air hums with the weight of unspoken years. The shelves are filled with books whose titles shift when I blink. I open one, and its pages are blank—until faint lines begin to surface, half-formed, as if remembering themselves. I read what I can, though the words change as I do. When I close it, I am no wiser, only older in some quiet way.";
                case "lore2-history2":
                    return "In the Sages' Lodge, time moves strangely. The walls are lined with books that write themselves, recording histories that haven't happened yet. I open one at random and read of my own arrival, written in a hand I will one day learn. 'They came seeking knowledge,' the text says, 'and left having been known.' The ink is still wet. I close the book carefully, but my fingerprints remain on the page.";
                case "lore-gray":
                    return "The Sages offer me a scroll, bound in silk the color of forgotten things. When I unroll it, the writing shifts and changes, responding to my gaze. Secrets unfold like origami in reverse—complex words simplifying into pure understanding. But with each revelation, I feel something slip away, some small certainty I once held. The Sages smile. 'Knowledge,' they say, 'is always an exchange.' I roll up the scroll and take it with me, wondering what I have traded.";
                default:
                    // Replace changes every "salts-" in the path. For example, "salts-x" becomes
                    // "a powder with the essence of x", while a path without it is inserted
                    // unchanged.
                    return "The Sages welcome you to their Lodge and present you with " + itemName.Replace("salts-", "a powder with the essence of ") + ". They nod knowingly, as if your arrival was long expected.";
            }
        }

        /// <summary>
        /// Matches the item path; unlisted items fall to the seed passage built from the path.
        /// </summary>
        private string GetOrchardStory(string itemName)
        {
            switch (itemName)
            {
                case "glowfruit-raw":
                    return "The forbidden fruit of the Orchard of Lights glimmers softly in the half-dream air, ripened by no sun the Wake has ever known. Its skin is cool, its glow patient, its scent unbearably sweet. Few who pluck it manage to return with it intact, for the Mansus is jealous of its gifts. Yet in rare moments, one may awaken still holding it—its light dimmed but unspent, a taste of dream made flesh.";
                case "lore-heart":
                    return "The Orchard of Lights grows fruit that glows from within. Each apple pulses gently, keeping time with rhythms older than orchards, older than light. I pluck one from a low branch, and it warms my palm like a living coal. When I bite, sweetness floods through me, and for a moment I feel every heartbeat in the Mansus—the slow drum of sleeping Hours, the rapid flutter of dreams, the steady march of those who tend this garden. The fruit's light spreads through my veins, and I understand: to consume is to be consumed, to nourish is to be nourished.";
                case "lore-forge":
                    return "Among the luminous trees, I find branches that burn without being consumed. The bark is warm to touch, shot through with veins of molten gold. Where light-fruit fell and rotted, new metals grow from the soil—iron saplings, copper roots, bronze blossoms. I break off a twig that glows like a brand, and it cools in my hand into something harder, stranger. The Orchard reshapes itself constantly, trees becoming tools, tools becoming trees. Nothing here is fixed. Everything waits to be transformed.";
                case "lore-lantern":
                    return "The Orchard blazes so bright I should be blinded, but instead I see more clearly than ever before. The light reveals the spaces between the trees—vast distances compressed into intimate nearness. I watch as fruit ripens in seconds, falling to earth where it splits open to release seeds of pure radiance. These seeds drift upward like inverse rain, and where they touch the sky they become stars. Or perhaps they always were stars, and the Orchard merely reminds them. I reach for one, and it burns my palm with cold illumination. When I wake, the brand remains.";
                case "lore2-history2":
                    return "The trees in this Orchard remember. Their rings record not years but events—each circle marking a significant transformation, a moment when the Mansus shifted and remade itself. I press my ear to the bark of the eldest tree and hear whispered chronicles: the first light, the first shadow, the first door. The tree's roots dig deep into history, drawing sustenance from what-was to feed what-will-be. A fruit drops into my hands, and when I examine it closely, I see my own reflection in its glowing skin—not as I am, but as I might become.";
                default:
                    // For example, "salts-x" reads "You awaken to find residue containing traces
                    // of x essence clutched inside your hands."
                    return "You wander the Orchard of Lights and pluck a fruit of an unusual color. You devour the fruit and all that remains are glowing seeds you spit into the palm of your hand. You awaken to find " + itemName.Replace("salts-", "residue containing traces of ") + " essence clutched inside your hands.";
            }
        }

        /// <summary>
        /// Ends the sleep pose and the movement lock before asking the dialog to close. The close
        /// handler then runs both steps again; the listener is already cleared by then, so that
        /// step only logs. Returning true marks the click as handled.
        /// </summary>
        private bool OnAwakenClicked()
        {
            capi.World.Logger.Debug("AWAKEN button clicked - starting exit process (Heart path)");
            
            // Restore player from sleep state
            ExitSleepState();
            
            // Stop movement prevention immediately
            StopMovementPrevention();
            
            // Triggers OnGuiClosed, which disposes the image and clears the composer, so nothing
            // in this dialog should be used after this call.
            TryClose();
            
            capi.World.Logger.Debug("AWAKEN process completed (Heart path)");
            return true;
        }

        /// <summary>
        /// Stops "sleep" and tries "sit" only if that call throws. It then starts "idle" whatever
        /// happened before. With no player, entity or animation manager, it only writes the final
        /// log line.
        /// </summary>
        private void ExitSleepState()
        {
            var player = capi.World.Player;
            if (player?.Entity?.AnimManager != null)
            {
                try
                {
                    // The result of StopAnimation is not checked, so a sit pose stays unless
                    // stopping "sleep" throws.
                    player.Entity.AnimManager.StopAnimation("sleep");
                    capi.World.Logger.Debug("Stopped sleep animation");
                }
                catch (Exception)
                {
                    // If sleep animation fails, try sit as final fallback
                    try
                    {
                        player.Entity.AnimManager.StopAnimation("sit");
                        capi.World.Logger.Debug("Stopped sit animation as fallback");
                    }
                    catch (Exception ex2)
                    {
                        capi.World.Logger.Debug($"Could not stop sleep/sit animation: {ex2.Message}");
                    }
                }
                
                // Restart idle animation to return to normal player state
                try
                {
                    // Started in its own try, so a failure to stop the sleep or sit pose does not
                    // block the return to idle.
                    player.Entity.AnimManager.StartAnimation("idle");
                    capi.World.Logger.Debug("Started idle animation");
                }
                catch (Exception ex)
                {
                    capi.World.Logger.Debug($"Could not start idle animation: {ex.Message}");
                }
            }
            
            capi.World.Logger.Debug("Exiting dream realm sleep state for Mansus (Heart path)");
        }

        /// <summary>
        /// False means the dialog does not ask for the mouse to be released from the game view
        /// while it is open.
        /// </summary>
        public override bool PrefersUngrabbedMouse => false;
    }
}
