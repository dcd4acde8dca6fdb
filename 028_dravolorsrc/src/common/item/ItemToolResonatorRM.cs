/*
 * Implements a held item that links pairs of block entities on the server. A first right-click
 * stores the clicked block's position and block code in the item stack's attributes. A second
 * click on another accepted block inside the configured range then joins an oculus or gateway core
 * with its pedestal, or an essence provider with a consumer, and writes the link into both block
 * entities. A second mode removes every link held by the clicked block, again clearing both ends.
 * OnHeldInteractStart arms a per-entity flag on the server and OnHeldInteractStop consumes it, so
 * each press performs at most one action, while the tooltip reads the same stack attributes on the
 * client and re-checks that the stored block still exists.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

// NOTES #1:
// RunBlockParticleSpawning instead of RunParticleSpawning so that this is centered on the block, instead of player position

namespace dravolor.src.common.item
{
    /// <summary>
    /// Item objects are shared by every stack of their item type, so the fields here hold only
    /// per-type data such as icons, the range multiplier and particles. Anything that belongs to
    /// one stack, such as the active mode or the saved first block, is kept in that stack's
    /// attributes instead.
    /// </summary>
    public class ItemToolResonatorRM : Item
    {
        /// <summary>
        /// Set only when the item loads on the client; on the server it stays null, which is what
        /// makes the cache delegate in OnLoaded skip loading icons.
        /// </summary>
        private ICoreClientAPI? capi;

        /// <summary>
        /// Filled in OnLoaded from the API's object cache under the key "ResonatorToolModes", so
        /// every item using this class on one side gets the same array. The index of each entry is
        /// the integer stored in the stack's "toolMode" attribute.
        /// </summary>
        private SkillItem[] ToolModes = null!;
        /// <summary>
        /// Key passed to TreeAttributeUtil.SetBlockPos and GetBlockPos for the stored first block;
        /// a first block counts as stored exactly when GetBlockPos under this key returns non-null.
        /// </summary>
        private const string SELECTEDBLOCK = "selectedblock";
        /// <summary>
        /// ClearSavedPositionAttributes removes these per-axis and dimension keys along with
        /// SELECTEDBLOCK, so no part of a stored position survives a clear.
        /// </summary>
        private const string SELECTEDBLOCKX = "selectedblockX";
        private const string SELECTEDBLOCKY = "selectedblockY";
        private const string SELECTEDBLOCKZ = "selectedblockZ";
        private const string SELECTEDBLOCKDIMENSION = "selectedblockDimension";
        /// <summary>
        /// Holds the block code string captured when the first block was saved. Both the tooltip
        /// and the connection step compare it with the block now at that position, so a block that
        /// was broken and replaced by another type is treated as gone.
        /// </summary>
        private const string SELECTEDBLOCKCODE = "selectedblockcode";
        /// <summary>
        /// Flag kept in the player's entity Attributes, not in the stack. OnHeldInteractStart sets
        /// it to false on the server and OnHeldInteractStop sets it to true before acting, so a
        /// second stop call for the same press returns without repeating the action.
        /// </summary>
        private const string RESONATORINTERACTIONHANDLED = "resonatorinteractionhandled";
        public int ToolMode { get; set; }
        /// <summary>
        /// Set to 3 in OnLoaded. Whenever the item code path contains "-temporal", the configured
        /// connection range is multiplied by it, both in the tooltip and in the distance check, so
        /// a configured range of 20 becomes 60.
        /// </summary>
        private int rangeMultiplier { get; set; }
        /// <summary>
        /// Name of the boolean watched attribute on the player that gates every use of the tool; a
        /// missing attribute is treated the same as false.
        /// </summary>
        protected string? IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        public static string NAME { get; } = "ItemToolResonatorRM";

        public ItemToolResonatorRM() : base() { }

        /// <summary>
        /// Runs once per item type on each side. It captures the client API when present, prepares
        /// the particle system, builds or fetches the shared tool mode array, and then sets the
        /// range multiplier.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            if (api is ICoreClientAPI)
            {
                this.capi = (api as ICoreClientAPI);
            }

            ParticleSystem.InitEntityParticles();

            Block      block    = this.api.World.GetBlock(new AssetLocation("dravolor:magicruneblock-normal"));
            ItemSlot   slot     = new DummySlot();
            slot.Itemstack      = new ItemStack(block, 1);
            // The delegate runs only when the cache has no entry yet. Later loads, such as another
            // variant of this item, receive the same array, including any icons built by whichever
            // load created it.
            ToolModes           = ObjectCacheUtil.GetOrCreate<SkillItem[]>(api, "ResonatorToolModes", delegate
                                {
                                    // Order matters: position 0 is connect, 1 is disconnect and 2
                                    // is view. These positions are the integers stored in
                                    // "toolMode" and tested by GetHeldInteractionHelp,
                                    // GetHeldItemInfo and OnHeldInteractStop.
                                    SkillItem[] toolmodes = new SkillItem[]
                                        {
                                            new SkillItem
                                            {
                                                // DESCRIPTION => Tool mode one
                                                Code = new AssetLocation("connect"),
                                                Description = "0 | TEST Description! <3",
                                                Name = Lang.Get("Connection"),
                                                Linebreak = false
                                            },
                                            new SkillItem
                                            {
                                                // DESCRIPTION => Tool mode two
                                                Code = new AssetLocation("disconnect"),
                                                Description = "0 | TEST Description! <3",
                                                Name = Lang.Get("Disconnect all"),
                                                Linebreak = false
                                            },
                                            new SkillItem
                                            {
                                                // DESCRIPTION => Tool mode three
                                                Code = new AssetLocation("view"),
                                                Description = "0 | TEST Description! <3",
                                                Name = Lang.Get("View connections"),
                                                Linebreak = false
                                            },
                                        };
                                    if (api is ICoreClientAPI)
                                    {
                                        this.capi = (api as ICoreClientAPI);
                                    }
                                    // On a dedicated server capi is null, so the SkillItems are
                                    // created without icons; their codes and names are still set.
                                    if (capi != null)
                                    {
                                        // Each icon is rasterised from its SVG at 48 by 48 pixels
                                        // with 5 pixels of padding.
                                        toolmodes[0].WithIcon(capi!, capi!.Gui.LoadSvgWithPadding(new AssetLocation("dravolor:textures/icons/resonator-connect.svg"), 48, 48, 5, new int?(-1)));
                                        // Marks the icon texture as not premultiplied, so the menu
                                        // blends its alpha as straight alpha.
                                        toolmodes[0].TexturePremultipliedAlpha = false;
                                        toolmodes[1].WithIcon(capi!, capi!.Gui.LoadSvgWithPadding(new AssetLocation("dravolor:textures/icons/resonator-disconnect.svg"), 48, 48, 5, new int?(-1)));
                                        toolmodes[1].TexturePremultipliedAlpha = false;
                                        toolmodes[2].WithIcon(capi!, capi!.Gui.LoadSvgWithPadding(new AssetLocation("dravolor:textures/icons/resonator-viewer.svg"), 48, 48, 5, new int?(-1)));
                                        toolmodes[2].TexturePremultipliedAlpha = false;
                                    }
                                    return toolmodes;
                                }
                                );

            ParticleSystem.InitEntityParticles();
            
            rangeMultiplier = 3;
        }

        /// <summary>
        /// Builds the hover text. On the client, a locked player sees only the locked message. An
        /// unlocked player sees the description, the range and the mode and, in connection mode,
        /// the saved block's name and position followed by a sneak-to-cancel hint. Every path ends
        /// by calling the base method, so the game's standard lines follow.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // First code part, used to build language keys. For a code such as
            // "toolresonator-temporal" this is "toolresonator", so both variants share the
            // tooltip-item-toolresonator keys.
            string            item                                                       = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string            toolmode                                                   = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // Locked => Creative detection
            if (world.Side.IsClient())
            {
                ICoreClientAPI theapiiclient = api as ICoreClientAPI;
                // GetBool defaults to false, so a player without the attribute also takes the
                // locked path.
                if (!theapiiclient!.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    // Locked
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            // Past the locked check, this branch runs on the client for an unlocked player. On the
            // server neither branch runs, and the tooltip gets only the closing blank line and the
            // base info.
            if (api.World.Side.IsClient())
            {
                ICoreClientAPI theapiiclient = api as ICoreClientAPI;
                if (theapiiclient!.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") &&
                        theapiiclient!.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    // Turns true once a saved block is shown, so the sneak-to-cancel hint is
                    // appended after the closing rule only when there is something to cancel.
                    bool      includecancellinetextbypass   = false;
                    // Plain English label passed as the argument of the mode line; a stored mode
                    // of 1 shows "Disconnect All" and every other value shows "Connection".
                    string    theresonatortoolmodestring    = "Connection";
                    if (inSlot.Itemstack.Attributes.GetInt("toolMode", 0) == 1)
                    {
                        theresonatortoolmodestring          = "Disconnect All";
                    }
                    // Description line from the item-specific key; the keys ending in -1 and -2
                    // carry the range and mode lines below.
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{item}"));
                    dsc.AppendLine("");
                    dsc.AppendLine("===============================");
                    // Same rule as the distance check in OnHeldInteractStop: with a configured
                    // range of 16, a "-temporal" code shows 16 * 3 = 48.
                    int connectionRange = DravoLor.config.ITEM_LEYLINERESONATOR_CONNECTIONRANGE;
                    if (Code.Path.Contains("-temporal"))
                    {
                        connectionRange = DravoLor.config.ITEM_LEYLINERESONATOR_CONNECTIONRANGE * rangeMultiplier;
                    }
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{item}-1", connectionRange));
                    dsc.AppendLine("===============================");
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{item}-2", theresonatortoolmodestring));
                    // Saved block details appear only in connection mode. SetToolMode clears any
                    // stored position on every mode change, so the other modes normally have none.
                    if (inSlot.Itemstack.Attributes.GetInt("toolMode", 0) == 0)
                    {
                        // Null when nothing is stored; the empty branch then leaves
                        // includecancellinetextbypass false, so no cancel hint is shown.
                        BlockPos theselectedsavedblockpos                           = GetSavedPosition(inSlot);
                        if (theselectedsavedblockpos == null)
                        {
                        }
                        else
                        {
                            // Shown coordinates are relative to the map centre. With MapSizeX
                            // 1024000 and a stored X of 512010, the line shows 512010 - 512000 =
                            // 10; Y is shown unchanged.
                            int thesavedblockxpos                                   = theselectedsavedblockpos.X - world.BlockAccessor.MapSizeX / 2;
                            int thesavedblockzpos                                   = theselectedsavedblockpos.Z - world.BlockAccessor.MapSizeZ / 2;
                            Block theselectedsavedblock                             = world.BlockAccessor.GetBlock(theselectedsavedblockpos);
                            BlockEntity? theselectedsavedblockentity                = world.BlockAccessor.GetBlockEntity(theselectedsavedblockpos);
                            string? theselectedsavedblockcodekeystring              = inSlot.Itemstack.Attributes.GetString(SELECTEDBLOCKCODE);
                            // True only when a code was saved and the block now at the position
                            // has exactly that code; a missing code key on the stack makes this
                            // false.
                            bool itsthesamesavedblockcodekey                        = theselectedsavedblock?.Code != null &&
                                                                                          theselectedsavedblockcodekeystring != null &&
                                                                                          theselectedsavedblock.Code.ToString() == theselectedsavedblockcodekeystring;
                            // The stored block counts as valid only when it is not block id 0,
                            // still has the saved code, and still has a block entity of one of the
                            // accepted types.
                            bool retrievedvalidstoredblock                          = theselectedsavedblock?.Id != 0 &&
                                                                                          itsthesamesavedblockcodekey &&
                                                                                          IsValidResonatorBlock(theselectedsavedblockentity);
                            if (retrievedvalidstoredblock == true)
                            {
                                // DESCRIPTION => Tooltip message
                                string theselectedsavedblockname                    = Lang.Get(theselectedsavedblock!.GetPlacedBlockName(world, theselectedsavedblockpos));
                                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-resonator-selectedblock-name", theselectedsavedblockname));
                            }
                            else
                            {
                                // DESCRIPTION => Tooltip error message
                                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-resonator-selectedblock-invalid"));
                                // On the invalid path the hint is appended here and the method
                                // returns early, so the position line below is skipped. The stale
                                // position stays stored until the player sneak-uses the tool or
                                // changes mode.
                                includecancellinetextbypass = true;
                                dsc.AppendLine("===============================");
                                if (includecancellinetextbypass == true)
                                {
                                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-toolresonator-sneakcancel"));
                                }

                                dsc.AppendLine("");
                                
                                // Go back
                                base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                                return;
                            }
                            // Arguments are the centre-relative X, the raw Y and the
                            // centre-relative Z computed above.
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-resonator-selectedblock-position", thesavedblockxpos, theselectedsavedblockpos.Y, thesavedblockzpos));
                            includecancellinetextbypass = true;
                        }

                    }
                    dsc.AppendLine("===============================");
                    if (includecancellinetextbypass == true)
                    {
                        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-toolresonator-sneakcancel"));
                    }
                }
                else
                {
                    dsc.AppendLine(Lang.Get($"dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }

            dsc.AppendLine("");
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        
        /// <summary>
        /// Returns the on-screen control hints for the stored mode, each placed before the base
        /// hints. Mode 0 lists right-click and sneak right-click, mode 1 lists a single entry with
        /// no mouse button, and any other value returns the base hints alone.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            string     item                       = inSlot.Itemstack.Collectible.FirstCodePart();
            string     toolmode                   = inSlot.Itemstack.Collectible.FirstCodePart(1);
            // Reads the raw attribute rather than the capped value from GetToolMode, so a stored 2
            // falls into the last branch.
            int        thetoolmodeint             = inSlot.Itemstack.Attributes.GetInt("toolMode", 0);
            if (thetoolmodeint == 0)
            {
                // DESCRIPTION => Held interaction text (test)
                return ArrayExtensions.Append<WorldInteraction>(
                            new WorldInteraction[]
                            {
                                new WorldInteraction
                                {
                                    ActionLangCode = "dravolor:heldinteraction-world-resonator-connection",
                                    MouseButton = EnumMouseButton.Right
                                },
                                new WorldInteraction
                                {
                                    ActionLangCode = "dravolor:heldinteraction-world-resonator-connection-sneak",
                                    HotKeyCode = "sneak",
                                    MouseButton = EnumMouseButton.Right
                                }
                            }, base.GetHeldInteractionHelp(inSlot));
            }
            else if (thetoolmodeint == 1)
            {
                // DESCRIPTION => Held interaction text (test)
                return ArrayExtensions.Append<WorldInteraction>(
                            new WorldInteraction[]
                            {
                                new WorldInteraction
                                {
                                    ActionLangCode = "dravolor:heldinteraction-world-resonator-disconnect",
                                    MouseButton = EnumMouseButton.None
                                }
                            }, base.GetHeldInteractionHelp(inSlot));
            }
            else
            {
                // Appending the base hints to an empty array yields just the base hints.
                return ArrayExtensions.Append<WorldInteraction>(
                            new WorldInteraction[0], base.GetHeldInteractionHelp(inSlot));
            }
            
        }
        
        /// <summary>
        /// Called on both sides at the start of a right-click. It acts only on the first event and
        /// gates on the magic unlock. It sets PreventDefaultAction in both branches, so the game's
        /// default right-click use of the held item does not run. The actual linking work happens
        /// later, in OnHeldInteractStop.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if (byEntity == null)
            {
                return;
            }
            // One hit only!
            if (!firstEvent)
            {
                return;
            }
            // Magic unlocked?
            if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) ||
                    (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
                        !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)))
            {
                RMUtilities.ServerToPlayerSendMessage(byEntity as EntityPlayer, "msg-world-thisisbeyondyourcomprehension");
                handling                                        = EnumHandHandling.PreventDefaultAction;
            }
            else
            {
                // Store for check in OnHeldInteractStop
                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    // Arms the flag for this press on the server only; the stop handler, which
                    // also runs only on the server, acts once and then sets it back to true.
                    byEntity.Attributes.SetBool(RESONATORINTERACTIONHANDLED, false);
                }
                handling                                            = EnumHandHandling.PreventDefaultAction;
            }
        }
        
        /// <summary>
        /// Returning false ends the hold on its first step, so the game moves straight on to
        /// OnHeldInteractStop instead of waiting for the button to be released. The null check
        /// leads to the same result.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
            {
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// Returning false refuses cancellation for every cancel reason and every entity type, so a
        /// started interaction runs on to OnHeldInteractStop.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            if (byEntity == null)
            {
                return false;
            }

            if (byEntity is EntityPlayer thecancelentityplayer)
            {
            }
            return false;
        }
        
        /// <summary>
        /// Performs the tool's action once per press, on the server only. Sneaking clears the saved
        /// block whatever the mode. Otherwise a targeted block is required: mode 0 runs the
        /// save-or-link sequence and mode 1 strips all links from the clicked block. Stored mode
        /// values above 1 match neither branch and do nothing.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
            {
                return;
            }
            if (byEntity.World.Side != EnumAppSide.Server)
            {
                return;
            }
            // Server-only section
            if (byEntity is EntityPlayer theentityplayer)
            {
                // Check if a server-side player already handled the magic interaction
                if (byEntity.Attributes.GetBool(RESONATORINTERACTIONHANDLED, true) == true)
                {
                    return;
                }
                
                // Set before any branch runs, including the early returns below, so every path
                // counts as handled.
                byEntity.Attributes.SetBool(RESONATORINTERACTIONHANDLED, true);
                // Sneak takes priority over the mode and needs no targeted block. It removes the
                // stored block and reports the removal, or does nothing when none is stored.
                if (theentityplayer.Controls.Sneak == true)
                {
                    // Input => Player sneak right-click to cancel
                    CancelSavedPosition(slot, theentityplayer);
                }
                else
                {
                    // With no block targeted, nothing is saved or linked, and only the base
                    // handler is called.
                    if (blockSel == null)
                    {
                        base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);
                        return;
                    }
                    int inventorytoolmodeint                    = slot.Itemstack.Attributes.GetInt("toolMode", 0);
                    if (inventorytoolmodeint == (0))
                    {
                        // TOOL MODE => Resonator "connection" mode
                        BlockPos         tempselectedblockpos           = blockSel.Position.Copy();
                        tempselectedblockpos.dimension                  = theentityplayer.Pos.Dimension;
                        BlockEntity?     tempselectedblockentity        = theentityplayer.World.BlockAccessor.GetBlockEntity(tempselectedblockpos);
                        // "Leyline resonator" item can only be used against these blocks
                        if (IsValidResonatorBlock(tempselectedblockentity) == false)
                        {
                            // A click on an empty or unaccepted block is ignored without a
                            // message, and any saved block stays stored.
                            return;
                        }
                        BlockPos         tempsavedblockpos              = GetSavedPosition(slot);
                        // No stored block yet, so this click becomes the first of the pair and is
                        // saved together with its block code.
                        if (tempsavedblockpos == null)
                        {
                            // PROCESS => No block is set; Save a valid block position!
                            SaveSelectedPosition(slot, theentityplayer, tempselectedblockpos);
                        }
                        else if (tempsavedblockpos.dimension != tempselectedblockpos.dimension)
                        {
                            // STATUS => Selected block is not in the same dimension as the previously saved block
                            RMUtilities.ServerToPlayerSendMessage(theentityplayer, "msg-world-selectedblockisindifferentdimension");
                            // A block in another dimension cannot be paired. The stored block is
                            // dropped without the removed-block message, since a message was just
                            // sent, and the player starts over.
                            RemoveSavedPosition(slot, theentityplayer, false);
                        }
                        else if (tempsavedblockpos.Equals(tempselectedblockpos))
                        {
                            // STATUS => Selected the same block again
                            RMUtilities.ServerToPlayerSendMessage(theentityplayer, "msg-world-sameselectedblock");
                        }
                        else
                        {
                            // Clicking the stored block again (the branch above) keeps it stored
                            // and only sends a message; from here on the two blocks differ and the
                            // range rule applies.
                            int connectionRange = DravoLor.config.ITEM_LEYLINERESONATOR_CONNECTIONRANGE;
                            if (Code.Path.Contains("-temporal"))
                            {
                                connectionRange *= rangeMultiplier;
                            }
                            
                            // DistanceTo gives the straight-line distance between the two
                            // positions, and the test uses >=, so a pair exactly at the range is
                            // refused. With range 20, blocks 20 apart along X fail and blocks 19
                            // apart pass. The saved block is kept after this refusal, so the
                            // player can pick a closer second block.
                            if (tempselectedblockpos.DistanceTo(tempsavedblockpos) >= connectionRange)
                            {
                                // STATUS => Selected block is too far away
                                RMUtilities.ServerToPlayerSendMessage(theentityplayer, "msg-world-selectedblockistoofaraway");
                            }
                            else
                            {
                                // Re-reads the stored block before linking, because it may have
                                // been broken or replaced since it was saved. The check needs the
                                // saved code to match and the block entity to be of an accepted
                                // type.
                                Block?       tempsavedblock                 = theentityplayer.World.BlockAccessor.GetBlock(tempsavedblockpos);
                                BlockEntity? tempsavedblockentity           = theentityplayer.World.BlockAccessor.GetBlockEntity(tempsavedblockpos);
                                string?      tempsavedblockcodekeystring    = slot.Itemstack.Attributes.GetString(SELECTEDBLOCKCODE);
                                bool         itsthesamesavedblockcodekey    = tempsavedblock?.Code != null && tempsavedblockcodekeystring != null && tempsavedblock.Code.ToString() == tempsavedblockcodekeystring;
                                bool         retrievedvalidstoredblock      = itsthesamesavedblockcodekey == true && IsValidResonatorBlock(tempsavedblockentity);
                                if (retrievedvalidstoredblock == true)
                                {
                                    // INPUT => "Second" selected block + "first" stored block
                                    // OUTPUT => "Leyline resonator" item can create connections!
                                    // NOTE => Handle tool mode actions!
                                    if (TryRunStationComponentConnection(theentityplayer, tempsavedblockentity!, tempselectedblockentity!) == true)
                                    {
                                        RemoveSavedPosition(slot, theentityplayer, false);
                                        slot.Itemstack.Collectible.DamageItem(theentityplayer.World, theentityplayer, slot, 1);
                                        RMHelpers.RunBlockParticleSpawning(theentityplayer.World, tempsavedblockpos.X, tempsavedblockpos.Y, tempsavedblockpos.Z, EParticleSpellEffects.toolresonatorconnect.ToString(), 3.0f);
                                        RMHelpers.RunBlockParticleSpawning(theentityplayer.World, tempselectedblockpos.X, tempselectedblockpos.Y, tempselectedblockpos.Z, EParticleSpellEffects.toolresonatorconnect.ToString(), 3.0f);
                                        return;
                                    }
                                    // INPUT => Continue!
                                    // OUTPUT => Resonator provider and resonator consumers, for the essence cycle
                                    bool attemptessencelinkvalid                = TryGetEssenceConnection(tempsavedblockentity!, tempselectedblockentity!, out BEMSEssenceProviderRM? attemptessenceprovider, out BEMSEssenceConsumerRM? attemptessenceconsumer);
                                    // Any failed essence pairing ends the attempt and clears the
                                    // stored block. Only provider-provider and consumer-consumer
                                    // pairs get a specific message; other mixes, such as a
                                    // pedestal with a provider, get only the removed-block
                                    // message.
                                    if (attemptessencelinkvalid == false)
                                    {
                                        // STATUS => Invalid resonator; same block entity type ("provider" to "consumer")
                                        if (tempsavedblockentity is BEMSEssenceProviderRM && tempselectedblockentity is BEMSEssenceProviderRM)
                                        {
                                            RMUtilities.ServerToPlayerSendMessage(theentityplayer, "tooltip-item-resonator-cannotconnectessenceproviders");
                                        }
                                        else if (tempsavedblockentity is BEMSEssenceConsumerRM && tempselectedblockentity is BEMSEssenceConsumerRM)
                                        {
                                            RMUtilities.ServerToPlayerSendMessage(theentityplayer, "tooltip-item-resonator-cannotconnectessenceconsumers");
                                        }
                                        else
                                        {
                                        }
                                        RemoveSavedPosition(slot, theentityplayer);
                                    }
                                    else
                                    {
                                        // Damage and particles happen only when the link is
                                        // actually made; when the consumer was already linked to
                                        // this provider, no durability is used.
                                        bool attemptessencelinkresult          = RunAttemptEssenceConnection(theentityplayer, attemptessenceprovider!, attemptessenceconsumer!);
                                        {
                                            if (attemptessencelinkresult == true)
                                            {
                                                slot.Itemstack.Collectible.DamageItem(theentityplayer.World, theentityplayer, slot, 1);
                                                RMHelpers.RunBlockParticleSpawning(theentityplayer.World, tempsavedblockpos.X, tempsavedblockpos.Y, tempsavedblockpos.Z, EParticleSpellEffects.toolresonatorconnect.ToString(), 3.0f);
                                                RMHelpers.RunBlockParticleSpawning(theentityplayer.World, tempselectedblockpos.X, tempselectedblockpos.Y, tempselectedblockpos.Z, EParticleSpellEffects.toolresonatorconnect.ToString(), 3.0f);
                                            }
                                        }
                                        // The stored block is cleared in both outcomes, silently,
                                        // because RunAttemptEssenceConnection has already messaged
                                        // the player.
                                        RemoveSavedPosition(slot, theentityplayer, false);
                                    }
                                }
                                else
                                {
                                    // STATUS => Stored block does not exist anymore
                                    RMUtilities.ServerToPlayerSendMessage(theentityplayer, "tooltip-item-resonator-savedleylineblocknolongerexists");
                                    // The stored block is stale, so it is cleared with the
                                    // removed-block message, which follows the no-longer-exists
                                    // message.
                                    RemoveSavedPosition(slot, theentityplayer);
                                }
                            }
                        }

                    }
                    else if (inventorytoolmodeint == (1))
                    {
                        // TOOL MODE => Resonator "disconnect" mode
                        BlockPos         tempselectedblockpos           = blockSel.Position.Copy();
                        BlockEntity?     tempselectedblockentity        = theentityplayer.World.BlockAccessor.GetBlockEntity(tempselectedblockpos);
                        if (tempselectedblockentity == null)
                        {
                            // Any block entity passes this check; types that hold no links are
                            // reported below as having none.
                            return;
                        }
                        bool               disconnectionprocessed           = false;
                        // Both removal helpers run without short-circuiting, and the outcome is
                        // true if either one removed anything.
                        if (TryDisconnectEssenceConnections(theentityplayer, tempselectedblockentity) == true)
                        {
                            disconnectionprocessed                          = true;
                        }
                        if (TryDisconnectStationComponentConnections(theentityplayer, tempselectedblockentity) == true)
                        {
                            disconnectionprocessed                          = true;
                        }
                        // One message covers both families: the removed-all message if either
                        // helper returned true, otherwise the no-connection message.
                        if (disconnectionprocessed == true)
                        {
                           RMUtilities.ServerToPlayerSendMessage(theentityplayer, "msg-world-allleylineconnectionshavebeenremoved");
                        }
                        else
                        {
                           RMUtilities.ServerToPlayerSendMessage(theentityplayer, "tooltip-item-resonator-noleylineconnectionstored");
                        }
                        // Disconnect particles play at the clicked block whether or not anything
                        // was removed.
                        RMHelpers.RunBlockParticleSpawning(api.World, tempselectedblockpos.X, tempselectedblockpos.Y, tempselectedblockpos.Z, EParticleSpellEffects.toolresonatordisconnect.ToString(), 3.0f);
                    }
                }
            }
        }
        
        /// <summary>
        /// Releases the SkillItems built in OnLoaded; the null test on the array covers an unload
        /// that happens before OnLoaded filled it.
        /// </summary>
        public override void OnUnloaded(ICoreAPI api)
        {
            for (int i = 0; ToolModes != null && i < ToolModes.Length; i++)
            {
                ToolModes[i]?.Dispose();
            }
        }
        
        /// <summary>
        /// For a real held stack only connect and disconnect are offered, so the view entry does
        /// not appear in the mode selector. The full three-entry array is returned only when the
        /// slot, or its stack, collectible or code, is missing.
        /// </summary>
        public override SkillItem[] GetToolModes(ItemSlot slot, IClientPlayer forPlayer, BlockSelection blockSel)
        {
            if (slot == null || slot.Itemstack == null || slot.Itemstack.Collectible == null || slot.Itemstack.Collectible.Code == (null))
            {
                return ToolModes;
            }
            else return new SkillItem[] { ToolModes[0], ToolModes[1] };
        }
        
        /// <summary>
        /// Reports the selected mode capped at 1. A stored 2 reads as 1, an unset attribute reads
        /// as 0, and a slot without a stack or code reads as 0.
        /// </summary>
        public override int GetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (slot == null || slot.Itemstack == null || slot.Itemstack.Collectible == null || slot.Itemstack.Collectible.Code == (null))
            {
                return 0;
            }
            else
            {
                int maxToolMode                             = 1;
                return Math.Min(maxToolMode, slot.Itemstack.Attributes.GetInt("toolMode", 0));
            }
        }

        /// <summary>
        /// Stores the chosen mode, capping it at 1 for every code except "toolresonator-temporal",
        /// which keeps the value as given. Any mode change, even to the mode already set, discards
        /// the saved first block. MarkDirty and the hotbar broadcast then push the changed
        /// attributes to the client.
        /// </summary>
        public override void SetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, int toolMode)
        {
            if (slot == null || slot.Itemstack == null || slot.Itemstack.Collectible == null || slot.Itemstack.Collectible.Code == (null))
            {
                return;
            }
            if (slot.Itemstack.Collectible.Code.Path != "toolresonator-temporal" && toolMode > 1)
            {
                toolMode                                    = 1;
            }
            slot.Itemstack.Attributes.SetInt("toolMode", toolMode);
            ClearSavedPositionAttributes(slot);
            slot.MarkDirty();
            byPlayer?.InventoryManager.BroadcastHotbarSlot();
        }

        private void SaveSelectedPosition(ItemSlot slotIn, EntityPlayer playerIn, BlockPos selectedposIn)
        {
            // Copies the position and stamps it with the player's dimension, so the saved position
            // never shares an object with the caller's.
            BlockPos     tempselectedblockpos     = selectedposIn.Copy();
            tempselectedblockpos.dimension        = playerIn.Pos.Dimension;
            TreeAttributeUtil.SetBlockPos(slotIn.Itemstack.Attributes, SELECTEDBLOCK, tempselectedblockpos);
            Block? theselectedblock               = playerIn.World.BlockAccessor.GetBlock(tempselectedblockpos);
            // A null code removes any earlier code key. This makes the later code comparison fail,
            // so the stored block reads as no longer existing.
            if (theselectedblock?.Code != null)
            {
                slotIn.Itemstack.Attributes.SetString(SELECTEDBLOCKCODE, theselectedblock.Code.ToString());
            }
            else
            {
                slotIn.Itemstack.Attributes.RemoveAttribute(SELECTEDBLOCKCODE);
            }
            // MarkDirty and the hotbar broadcast push the new attributes to the client, where the
            // tooltip reads them.
            slotIn.MarkDirty();
            playerIn.Player?.InventoryManager.BroadcastHotbarSlot();
            RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-savedandreadytolink");
        }
        
        /// <summary>
        /// Returns false, with no sync and no message, when nothing is stored. Callers pass false
        /// for sendMessageIn when they have just sent their own message, so the player gets one
        /// message per action.
        /// </summary>
        private bool RemoveSavedPosition(ItemSlot slotIn, EntityPlayer playerIn, bool sendMessageIn = true)
        {
            BlockPos     tempselectedblockpos     = GetSavedPosition(slotIn);
            if (tempselectedblockpos == null)
            {
                return false;
            }
            ClearSavedPositionAttributes(slotIn);
            slotIn.MarkDirty();
            playerIn?.Player?.InventoryManager.BroadcastHotbarSlot();
            if (sendMessageIn && playerIn != null)
            {
                RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-removedsavedblock");
            }
            return true;
        }
        
        /// <summary>
        /// Removes the stored position, the code and every related key, but neither marks the slot
        /// dirty nor broadcasts; RemoveSavedPosition and SetToolMode do that afterwards.
        /// </summary>
        private void ClearSavedPositionAttributes(ItemSlot slotIn)
        {
            if (slotIn?.Itemstack?.Attributes == null)
            {
                return;
            }
            ITreeAttribute tempselectedblockattributes       = slotIn.Itemstack.Attributes;
            tempselectedblockattributes.RemoveAttribute(SELECTEDBLOCK);
            tempselectedblockattributes.RemoveAttribute(SELECTEDBLOCKX);
            tempselectedblockattributes.RemoveAttribute(SELECTEDBLOCKY);
            tempselectedblockattributes.RemoveAttribute(SELECTEDBLOCKZ);
            tempselectedblockattributes.RemoveAttribute(SELECTEDBLOCKDIMENSION);
            // The lowercase form of the dimension key is removed as well as the
            // SELECTEDBLOCKDIMENSION form.
            tempselectedblockattributes.RemoveAttribute("selectedblockdimension");
            tempselectedblockattributes.RemoveAttribute(SELECTEDBLOCKCODE);
        }
        
        /// <summary>
        /// Returns the stored block position, or null when the slot has no stack or attributes, or
        /// when no position is stored under SELECTEDBLOCK.
        /// </summary>
        private BlockPos GetSavedPosition(ItemSlot slotIn)
        {
            if (slotIn?.Itemstack?.Attributes == null)
            {
                return null;
            }
            return TreeAttributeUtil.GetBlockPos(slotIn.Itemstack.Attributes, SELECTEDBLOCK, null);
        }
        
        /// <summary>
        /// Sneak-use path: the same as RemoveSavedPosition, including its removed-block message.
        /// </summary>
        private bool CancelSavedPosition(ItemSlot slotIn, EntityPlayer playerIn)
        {
            return RemoveSavedPosition(slotIn, playerIn);
        }
        
        /// <summary>
        /// Accepted targets for connection mode and for the tooltip's validity check: essence
        /// providers, essence consumers and the two pedestal types. A null block entity, or any
        /// type that is none of these and derives from none of them, gives false.
        /// </summary>
        private bool IsValidResonatorBlock(BlockEntity? blockEntityIn)
        {
            if (blockEntityIn == null)
            {
                return false;
            }
            if (blockEntityIn is BEMSEssenceProviderRM)
            {
                return true;
            }
            else if (blockEntityIn is BEMSEssenceConsumerRM)
            {
                return true;
            }
            else if (blockEntityIn is BlockEntityStationOculusPedestalRM)
            {
                return true;
            }
            else if (blockEntityIn is BlockEntityStationGatewayPedestalRM)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Both outputs are null on every false return. Pairs in different dimensions, and any pair
        /// with a pedestal on either side, are refused before the role tests. The provider-first
        /// order is then tried, followed by consumer-first. For example, a saved consumer with a
        /// selected provider fails the first test and passes the second, so providerOut becomes the
        /// selected block.
        /// </summary>
        private bool TryGetEssenceConnection(BlockEntity firstBlockEntityIn, BlockEntity secondBlockEntityIn, out BEMSEssenceProviderRM? providerOut, out BEMSEssenceConsumerRM? consumerOut)
        {
            providerOut                                 = null;
            consumerOut                                 = null;
            if (firstBlockEntityIn.Pos.dimension != secondBlockEntityIn.Pos.dimension)
            {
                // STATUS => Leyline resonator connection is happening inside two different dimensions
                return false;
            }
            if (firstBlockEntityIn is BlockEntityStationOculusPedestalRM || secondBlockEntityIn is BlockEntityStationOculusPedestalRM)
            {
                return false;
            }
            if (firstBlockEntityIn is BlockEntityStationGatewayPedestalRM || secondBlockEntityIn is BlockEntityStationGatewayPedestalRM)
            {
                return false;
            }
            var firstprovider                           = firstBlockEntityIn as BEMSEssenceProviderRM;
            if (firstprovider != null && secondBlockEntityIn is BEMSEssenceConsumerRM thesecondconsumer)
            {
                providerOut                             = firstprovider;
                consumerOut                             = thesecondconsumer;
                return true;
            }
            var secondprovider                          = secondBlockEntityIn as BEMSEssenceProviderRM;
            if (secondprovider != null && firstBlockEntityIn is BEMSEssenceConsumerRM thefirstconsumer)
            {
                providerOut                             = secondprovider;
                consumerOut                             = thefirstconsumer;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Links one consumer to one provider on the server. The consumer holds a single provider
        /// position and the provider holds a list of consumer positions. This method keeps both
        /// sides matching by first removing the consumer from any previous provider's list. It
        /// returns false only for missing arguments, the client side, or an existing link to the
        /// same provider.
        /// </summary>
        private bool RunAttemptEssenceConnection(EntityPlayer playerIn, BEMSEssenceProviderRM providerIn, BEMSEssenceConsumerRM consumerIn)
        {
            if (playerIn == null || providerIn == null || consumerIn == null)
            {
                return false;
            }
            if (playerIn.World.Side != EnumAppSide.Server)
            {
                return false;
            }

            Vec3i    theprovideraspos                                       = providerIn.Pos.AsVec3i;
            Vec3i    theconsumeraspos                                       = consumerIn.Pos.AsVec3i;
            // INPUT => "Provider" to "consumer'
            // OUTPUT => Display message that link already exists
            if (consumerIn.ConnectedEssenceProviderPos != null && consumerIn.ConnectedEssenceProviderPos == theprovideraspos)
            {
                RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-alreadylinkedtothisblock");
                return false;
            }

            // When a consumer moves, the old provider drops it from its list if that provider
            // still exists; if it has been removed, only the new link is written.
            if (consumerIn.ConnectedEssenceProviderPos != null)
            {
                BlockEntity? oldesssenceprovider                            = playerIn.World.BlockAccessor.GetBlockEntity(consumerIn.ConnectedEssenceProviderPos.AsBlockPos);
                BEMSEssenceProviderRM? oldessenceproviderentity             = oldesssenceprovider as BEMSEssenceProviderRM;
                if (oldessenceproviderentity != null)
                {
                    oldessenceproviderentity.RemoveConnectedConsumer(consumerIn.Pos);
                    oldessenceproviderentity.MarkDirty(true);
                }
            }

            // Both sides are written and both block entities are marked dirty, so the change is
            // saved and sent to clients.
            consumerIn.ConnectedEssenceProviderPos                          = theprovideraspos;
            bool addprovideresult                                           = providerIn.AddConnectedConsumer(consumerIn.Pos);

            consumerIn.MarkDirty(true);
            providerIn.MarkDirty(true);
            RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-leylineshavelinkedtheselectedblocks");
            return true;
        }
        
        /// <summary>
        /// Finds a core and a pedestal of the same family among the two block entities, in either
        /// click order. With the pedestal clicked first and the core second, the core comes from
        /// the second and the pedestal from the first. The oculus family is tried before the
        /// gateway family. Mixed families, two of the same role, or different dimensions return
        /// false, leaving the caller to try the essence path.
        /// </summary>
        private bool TryRunStationComponentConnection(EntityPlayer playerIn, BlockEntity firstBlockEntityIn, BlockEntity secondBlockEntityIn)
        {
            if (firstBlockEntityIn.Pos.dimension != secondBlockEntityIn.Pos.dimension)
            {
                return false;
            }
            BlockEntityStationOculusCoreRM? theresolvedstationocoreentity;
            BlockEntityStationOculusPedestalRM? theresolvedstationocpedestalentity;
            theresolvedstationocoreentity                   = firstBlockEntityIn as BlockEntityStationOculusCoreRM;
            theresolvedstationocpedestalentity              = firstBlockEntityIn as BlockEntityStationOculusPedestalRM;
            theresolvedstationocoreentity                   = theresolvedstationocoreentity ?? secondBlockEntityIn as BlockEntityStationOculusCoreRM;
            theresolvedstationocpedestalentity              = theresolvedstationocpedestalentity ?? secondBlockEntityIn as BlockEntityStationOculusPedestalRM;
            if (theresolvedstationocoreentity != null && theresolvedstationocpedestalentity != null)
            {
                RunAttemptConnectionOculusCoreToOculusPedestal(playerIn, theresolvedstationocoreentity, theresolvedstationocpedestalentity);
                return true;
            }
            BlockEntityStationGatewayCoreRM?  theresolvedstationgatewaycoreentity;
            BlockEntityStationGatewayPedestalRM? theresolvedstationgatewaypedestalentity;
            theresolvedstationgatewaycoreentity             = firstBlockEntityIn as BlockEntityStationGatewayCoreRM;
            theresolvedstationgatewaypedestalentity         = firstBlockEntityIn as BlockEntityStationGatewayPedestalRM;
            theresolvedstationgatewaycoreentity             = theresolvedstationgatewaycoreentity ?? secondBlockEntityIn as BlockEntityStationGatewayCoreRM;
            theresolvedstationgatewaypedestalentity         = theresolvedstationgatewaypedestalentity ?? secondBlockEntityIn as BlockEntityStationGatewayPedestalRM;
            if (theresolvedstationgatewaycoreentity != null && theresolvedstationgatewaypedestalentity != null)
            {
                RunAttemptConnectionGatewayCoreToGatewayPedestal(playerIn, theresolvedstationgatewaycoreentity, theresolvedstationgatewaypedestalentity);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Routes by type: a provider loses all its consumers, a consumer loses its provider, and
        /// any other block entity returns false.
        /// </summary>
        private bool TryDisconnectEssenceConnections(EntityPlayer playerIn, BlockEntity selectedBlockEntityIn)
        {
            if (playerIn == null || selectedBlockEntityIn == null)
            {
                return false;
            }
            var selectedprovidereentity = selectedBlockEntityIn as BEMSEssenceProviderRM;
            if (selectedprovidereentity != null)
            {
                return DisconnectAllConsumersFromProvider(playerIn, selectedprovidereentity);
            }
            var selectedconsumerentity = selectedBlockEntityIn as BEMSEssenceConsumerRM;
            if (selectedconsumerentity != null)
            {
                return DisconnectConsumerFromProvider(playerIn, selectedconsumerentity);
            }
            
            return false;
        }
        
        private bool DisconnectAllConsumersFromProvider(EntityPlayer playerIn, BEMSEssenceProviderRM providerIn)
        {
            if (playerIn == null || providerIn == null)
            {
                return false;
            }
            // INPUT => Provider block has no consumers connected to it
            if (providerIn.ConnectedEssenceConsumerPositions.Count == 0)
            {
                return false;
            }
            bool                      connectionremoved                   = false;
            // Iterates over a copy because RemoveConnectedConsumer changes the provider's list
            // during the loop.
            var                       consumerstoremove                   = new List<Vec3i>(providerIn.ConnectedEssenceConsumerPositions);
            foreach (Vec3i tempconsumerpositionaspos in consumerstoremove)
            {
                if (tempconsumerpositionaspos == null)
                {
                    continue;
                }
                BlockEntity? consumerentityblockentity                      = playerIn.World.BlockAccessor.GetBlockEntity(tempconsumerpositionaspos.AsBlockPos);
                BEMSEssenceConsumerRM? consumerentity                       = consumerentityblockentity as BEMSEssenceConsumerRM;
                if (consumerentity != null)
                {
                    // A consumer's link is cleared only when it still names this provider, so a
                    // consumer that has since been linked elsewhere keeps its newer link.
                    bool  consumerpointstothisprovider                      = consumerentity.ConnectedEssenceProviderPos != null &&
                                                                                  consumerentity.ConnectedEssenceProviderPos == providerIn.Pos.AsVec3i;
                    if (consumerpointstothisprovider == true)
                    {
                        // INPUT => Delete connection! (From consumer)
                        consumerentity.ConnectedEssenceProviderPos          = null;
                        consumerentity.MarkDirty(true);
                    }
                }
                // INPUT => Delete connection! (From provider)
                providerIn.RemoveConnectedConsumer(tempconsumerpositionaspos.AsBlockPos);
                connectionremoved                                   = true;
            }
            providerIn.MarkDirty(true);
            // True when at least one non-null entry was processed; an empty list returns false
            // earlier, without marking the provider dirty.
            return connectionremoved;
        }
        
        /// <summary>
        /// Breaks the consumer's single link from both ends. The consumer's side is cleared even
        /// when its provider no longer exists, and the result is true whenever a provider position
        /// was stored.
        /// </summary>
        private bool DisconnectConsumerFromProvider(EntityPlayer playerIn, BEMSEssenceConsumerRM consumerIn)
        {
            if (playerIn == null || consumerIn == null)
            {
                return false;
            }
            // INPUT => Consumer block, but has no provider
            if (consumerIn.ConnectedEssenceProviderPos == null)
            {
                return false;
            }

            BlockPos providerpos                                   = consumerIn.ConnectedEssenceProviderPos.AsBlockPos;
            BlockEntity? provideraspos                             = playerIn.World.BlockAccessor.GetBlockEntity(providerpos);
            BEMSEssenceProviderRM? provider                        = provideraspos as BEMSEssenceProviderRM;
            if (provider != null)
            {
                // INPUT => Delete connection! (From provider)
                provider.RemoveConnectedConsumer(consumerIn.Pos);
                provider.MarkDirty(true);
            }
            // INPUT => Delete connection! (From consumer)
            consumerIn.ConnectedEssenceProviderPos                  = null;
            consumerIn.MarkDirty(true);
            return true;
        }
        
        /// <summary>
        /// Dispatches on the four station types; the first matching type handles the call, and
        /// anything else returns false.
        /// </summary>
        private bool TryDisconnectStationComponentConnections(EntityPlayer playerIn, BlockEntity selectedBlockEntityIn)
        {
            BlockEntityStationOculusCoreRM? selectedstationocoreentity = selectedBlockEntityIn as BlockEntityStationOculusCoreRM;
            if (selectedstationocoreentity != null)
            {
                return DisconnectOculusCoreFromPedestal(playerIn, selectedstationocoreentity);
            }
            BlockEntityStationOculusPedestalRM? selectedstationocpedestalentity = selectedBlockEntityIn as BlockEntityStationOculusPedestalRM;
            if (selectedstationocpedestalentity != null)
            {
                return DisconnectOculusPedestalFromCore(playerIn, selectedstationocpedestalentity);
            }
            BlockEntityStationGatewayCoreRM? selectedstationgatewaycoreentity = selectedBlockEntityIn as BlockEntityStationGatewayCoreRM;
            if (selectedstationgatewaycoreentity != null)
            {
                return DisconnectGatewayCoreFromPedestal(playerIn, selectedstationgatewaycoreentity);
            }
            BlockEntityStationGatewayPedestalRM? selectedstationgatewaypedestalentity = selectedBlockEntityIn as BlockEntityStationGatewayPedestalRM;
            if (selectedstationgatewaypedestalentity != null)
            {
                return DisconnectGatewayPedestalFromCore(playerIn, selectedstationgatewaypedestalentity);
            }

            return false;
        }
        
        /// <summary>
        /// Clears the core's pedestal link and the pedestal's core link. The pedestal's meshes are
        /// cleared and then rebuilt after its link is removed, so its look follows the new state.
        /// The core's side is cleared even when no pedestal exists at the stored position.
        /// </summary>
        private bool DisconnectOculusCoreFromPedestal(EntityPlayer playerIn, BlockEntityStationOculusCoreRM coreIn)
        {
            if (coreIn.ConnectedOculusPedestalPos == null)
            {
                return false;
            }

            BlockPos pedestalpos                                = coreIn.ConnectedOculusPedestalPos.AsBlockPos;
            BlockEntity? pedestalblockentity                    = playerIn.World.BlockAccessor.GetBlockEntity(pedestalpos);
            BlockEntityStationOculusPedestalRM? pedestal        = pedestalblockentity as BlockEntityStationOculusPedestalRM;
            if (pedestal != null)
            {
                // Remove pedestal connection
                pedestal.ConnectedOculusCorePos                 = null;
                pedestal.ClearMeshData();
                pedestal.GenInventoryMesh();
                pedestal.GenInventoryCipherMesh();
                pedestal.MarkDirty(true);
            }
            coreIn.ConnectedOculusPedestalPos                   = null;
            coreIn.MarkDirty(true);
            
            return true;
        }
        
        /// <summary>
        /// Mirror of DisconnectOculusCoreFromPedestal, started from the pedestal. The core's side
        /// is cleared if the core still exists, then the pedestal's link is cleared and its meshes
        /// are rebuilt.
        /// </summary>
        private bool DisconnectOculusPedestalFromCore(EntityPlayer playerIn, BlockEntityStationOculusPedestalRM pedestalIn)
        {
            if (pedestalIn.ConnectedOculusCorePos == null)
            {
                return false;
            }

            BlockPos corepos                                    = pedestalIn.ConnectedOculusCorePos.AsBlockPos;
            BlockEntity? coreblockentity                        = playerIn.World.BlockAccessor.GetBlockEntity(corepos);
            BlockEntityStationOculusCoreRM? core                = coreblockentity as BlockEntityStationOculusCoreRM;
            if (core != null)
            {
                // Remove core connection
                core.ConnectedOculusPedestalPos                 = null;
                core.MarkDirty(true);
            }
            pedestalIn.ConnectedOculusCorePos                   = null;
            pedestalIn.ClearMeshData();
            pedestalIn.GenInventoryMesh();
            pedestalIn.GenInventoryCipherMesh();
            pedestalIn.MarkDirty(true);
            return true;
        }
        
        /// <summary>
        /// Gateway version of the core-side disconnect; unlike the oculus pedestal, the gateway
        /// pedestal gets no mesh rebuild.
        /// </summary>
        private bool DisconnectGatewayCoreFromPedestal(EntityPlayer playerIn, BlockEntityStationGatewayCoreRM coreIn)
        {
            if (coreIn.ConnectedGatewayPedestalPos == null)
            {
                return false;
            }

            BlockPos pedestalpos                                = coreIn.ConnectedGatewayPedestalPos.AsBlockPos;
            BlockEntity? pedestalblockentity                    = playerIn.World.BlockAccessor.GetBlockEntity(pedestalpos);
            BlockEntityStationGatewayPedestalRM? pedestal       = pedestalblockentity as BlockEntityStationGatewayPedestalRM;
            if (pedestal != null)
            {
                // Remove pedestal connection
                pedestal.ConnectedGatewayCorePos                = null;
                pedestal.MarkDirty(true);
            }
            coreIn.ConnectedGatewayPedestalPos                 = null;
            coreIn.MarkDirty(true);
            
            return true;
        }
        
        /// <summary>
        /// Gateway version of the pedestal-side disconnect, clearing the core's side first when the
        /// core still exists.
        /// </summary>
        private bool DisconnectGatewayPedestalFromCore(EntityPlayer playerIn, BlockEntityStationGatewayPedestalRM pedestalIn)
        {
            if (pedestalIn.ConnectedGatewayCorePos == null)
            {
                return false;
            }

            BlockPos corepos                                    = pedestalIn.ConnectedGatewayCorePos.AsBlockPos;
            BlockEntity? coreblockentity                        = playerIn.World.BlockAccessor.GetBlockEntity(corepos);
            BlockEntityStationGatewayCoreRM? core               = coreblockentity as BlockEntityStationGatewayCoreRM;
            if (core != null)
            {
                // Remove core connection
                core.ConnectedGatewayPedestalPos                = null;
                core.MarkDirty(true);
            }
            pedestalIn.ConnectedGatewayCorePos                  = null;
            pedestalIn.MarkDirty(true);
            
            return true;
        }
        
        /// <summary>
        /// Keeps links one-to-one before joining the pair. Example: core A is linked to pedestal P
        /// and core B to pedestal Q. Joining A with Q clears B's pedestal link (Q's old core) and
        /// P's core link (A's old pedestal), then sets A to Q and Q to A. Relinking a pair that is
        /// already joined clears A's link in the first step and then writes the same pair back. It
        /// always ends with the linked message.
        /// </summary>
        private void RunAttemptConnectionOculusCoreToOculusPedestal(EntityPlayer playerIn, BlockEntityStationOculusCoreRM beoculuscoreIn, BlockEntityStationOculusPedestalRM beoculuspedestalIn)
        {
            // Handle core changes
            if (beoculuspedestalIn.ConnectedOculusCorePos != null)
            {
                BlockEntity? pedestalcoreblockentity                                = playerIn.World.BlockAccessor.GetBlockEntity(beoculuspedestalIn.ConnectedOculusCorePos.AsBlockPos);
                BlockEntityStationOculusCoreRM? ocoreentitytoremove                 = pedestalcoreblockentity as BlockEntityStationOculusCoreRM;
                if (ocoreentitytoremove != null)
                {
                    ocoreentitytoremove.ConnectedOculusPedestalPos                  = null;
                    ocoreentitytoremove.MarkDirty(true);
                }
            }
            // Handle pedestal changes
            if (beoculuscoreIn.ConnectedOculusPedestalPos != null)
            {
                BlockEntity? corepedestalblockentity                                = playerIn.World.BlockAccessor.GetBlockEntity(beoculuscoreIn.ConnectedOculusPedestalPos.AsBlockPos);
                BlockEntityStationOculusPedestalRM? pedestalentitytoremove          = corepedestalblockentity as BlockEntityStationOculusPedestalRM;
                if (pedestalentitytoremove != null)
                {
                    pedestalentitytoremove.ConnectedOculusCorePos                   = null;
                    pedestalentitytoremove.MarkDirty(true);
                }
            }
            beoculuscoreIn.ConnectedOculusPedestalPos                               = beoculuspedestalIn.Pos.AsVec3i;
            beoculuspedestalIn.ConnectedOculusCorePos                               = beoculuscoreIn.Pos.AsVec3i;
            beoculuscoreIn.MarkDirty(true);
            beoculuspedestalIn.MarkDirty(true);
            RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-blocklinked-oculuscore");
        }
        
        /// <summary>
        /// Gateway version of the oculus pairing, with the same one-to-one clearing of each side's
        /// previous partner before both sides are written.
        /// </summary>
        private void RunAttemptConnectionGatewayCoreToGatewayPedestal(EntityPlayer playerIn, BlockEntityStationGatewayCoreRM begatewaycoreIn, BlockEntityStationGatewayPedestalRM begatewaypedestalIn)
        {
            // Handle core changes
            if (begatewaypedestalIn.ConnectedGatewayCorePos != null)
            {
                BlockEntity? pedestalcoreblockentity                                = playerIn.World.BlockAccessor.GetBlockEntity(begatewaypedestalIn.ConnectedGatewayCorePos.AsBlockPos);
                BlockEntityStationGatewayCoreRM? gcoreentitytoremove                = pedestalcoreblockentity as BlockEntityStationGatewayCoreRM;
                if (gcoreentitytoremove != null)
                {
                    gcoreentitytoremove.ConnectedGatewayPedestalPos                 = null;
                    gcoreentitytoremove.MarkDirty(true);
                }
            }
            // Handle pedestal changes
            if (begatewaycoreIn.ConnectedGatewayPedestalPos != null)
            {
                BlockEntity? corepedestalblockentity                                = playerIn.World.BlockAccessor.GetBlockEntity(begatewaycoreIn.ConnectedGatewayPedestalPos.AsBlockPos);
                BlockEntityStationGatewayPedestalRM? pedestalentitytoremove         = corepedestalblockentity as BlockEntityStationGatewayPedestalRM;
                if (pedestalentitytoremove != null)
                {
                    pedestalentitytoremove.ConnectedGatewayCorePos                  = null;
                    pedestalentitytoremove.MarkDirty(true);
                }
            }
            begatewaycoreIn.ConnectedGatewayPedestalPos                             = begatewaypedestalIn.Pos.AsVec3i;
            begatewaypedestalIn.ConnectedGatewayCorePos                             = begatewaycoreIn.Pos.AsVec3i;
            begatewaycoreIn.MarkDirty(true);
            begatewaypedestalIn.MarkDirty(true);
            RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-blocklinked-gatewaycore");
        }
        
        /// <summary>
        /// Shows the clicked block's links with viewer particles at each linked partner that still
        /// exists, then at the clicked block itself when at least one partner was shown. For a
        /// provider, a consumer counts only when its own link points back at this provider; for the
        /// other types only the partner's type is checked. Returns true when any partner was shown.
        /// </summary>
        private bool DisplayResonatorConnections(EntityPlayer playerIn, BlockEntity selectedBlockEntityIn)
        {
            if (playerIn == null || selectedBlockEntityIn == null)
            {
                return false;
            }

            bool    displayconnectionsuccess                                = false;
            var     tempselectedblockpos                                    = selectedBlockEntityIn.Pos.Copy();
            bool    renderdisplaysuccess                                    = false;
            var selectedvesselprovider = selectedBlockEntityIn as BEMSEssenceProviderRM;
            if (selectedvesselprovider != null)
            {
                // A consumer entry is skipped when it is null, when no consumer block entity is at
                // its position, or when that consumer now names another provider.
                foreach (Vec3i consumerpositionaspos in selectedvesselprovider.ConnectedEssenceConsumerPositions)
                {
                    if (consumerpositionaspos == null)
                    {
                        continue;
                    }
                    var     tempconsumerpos                                 = consumerpositionaspos.AsBlockPos;
                    BlockEntity? tempselectedconsumerentity                 = playerIn.World.BlockAccessor.GetBlockEntity(tempconsumerpos);
                    BEMSEssenceConsumerRM? tempconsumerentity               = tempselectedconsumerentity as BEMSEssenceConsumerRM;
                    if (tempconsumerentity == null)
                    {
                        continue;
                    }
                    bool    tempconnectedtoprovider                         = tempconsumerentity.ConnectedEssenceProviderPos != null &&
                                                                                  tempconsumerentity.ConnectedEssenceProviderPos == selectedvesselprovider.Pos.AsVec3i;
                    if (tempconnectedtoprovider == false)
                    {
                        continue;
                    }
                    // RENDER => Connection glow effect
                    RMHelpers.RunBlockParticleSpawning(playerIn.World, tempconsumerpos.X, tempconsumerpos.Y, tempconsumerpos.Z,
                            EParticleSpellEffects.toolresonatorviewer.ToString(), 10.0f);
                    renderdisplaysuccess                                    = true;
                    displayconnectionsuccess                                = true;
                }
            }
            var selectedvesselconsumer = selectedBlockEntityIn as BEMSEssenceConsumerRM;
            if (selectedvesselconsumer != null)
            {
                if (selectedvesselconsumer.ConnectedEssenceProviderPos != null)
                {
                    BlockPos tempconsumerpos                                = selectedvesselconsumer.ConnectedEssenceProviderPos.AsBlockPos;
                    BlockEntity? selectedproviderblockentity                = playerIn.World.BlockAccessor.GetBlockEntity(tempconsumerpos);
                    BEMSEssenceProviderRM? selectedproviderentity           = selectedproviderblockentity as BEMSEssenceProviderRM;
                    if (selectedproviderentity != null)
                    {
                        // The viewer particles pass 10.0f, where the connect and disconnect
                        // particles pass 3.0f.
                        RMHelpers.RunBlockParticleSpawning(playerIn.World, tempconsumerpos.X, tempconsumerpos.Y, tempconsumerpos.Z,
                                EParticleSpellEffects.toolresonatorviewer.ToString(), 10.0f);
                        renderdisplaysuccess                                = true;
                        displayconnectionsuccess                            = true;
                    }
                }
            }
            var selectedstationocoreentity = selectedBlockEntityIn as BlockEntityStationOculusCoreRM;
            if (selectedstationocoreentity != null)
            {
                if (selectedstationocoreentity.ConnectedOculusPedestalPos != null)
                {
                    BlockPos tempconsumerpos                                = selectedstationocoreentity.ConnectedOculusPedestalPos.AsBlockPos;
                    BlockEntity? pedestaloculusblockentity                  = playerIn.World.BlockAccessor.GetBlockEntity(tempconsumerpos);
                    BlockEntityStationOculusPedestalRM? pedestaloculusentity = pedestaloculusblockentity as BlockEntityStationOculusPedestalRM;
                    if (pedestaloculusentity != null)
                    {
                        RMHelpers.RunBlockParticleSpawning(playerIn.World, tempconsumerpos.X, tempconsumerpos.Y, tempconsumerpos.Z,
                                EParticleSpellEffects.toolresonatorviewer.ToString(), 10.0f);
                        renderdisplaysuccess                                = true;
                        displayconnectionsuccess                            = true;
                    }
                }
            }
            var selectedstationocpedestalentity = selectedBlockEntityIn as BlockEntityStationOculusPedestalRM;
            if (selectedstationocpedestalentity != null)
            {
                if (selectedstationocpedestalentity.ConnectedOculusCorePos != null)
                {
                    BlockPos tempconsumerpos                                = selectedstationocpedestalentity.ConnectedOculusCorePos.AsBlockPos;
                    BlockEntity? ocoreblockentity                           = playerIn.World.BlockAccessor.GetBlockEntity(tempconsumerpos);
                    BlockEntityStationOculusCoreRM? ocoreentity             = ocoreblockentity as BlockEntityStationOculusCoreRM;
                    if (ocoreentity != null)
                    {
                        RMHelpers.RunBlockParticleSpawning(playerIn.World, tempconsumerpos.X, tempconsumerpos.Y, tempconsumerpos.Z,
                                EParticleSpellEffects.toolresonatorviewer.ToString(), 10.0f);
                        renderdisplaysuccess                                = true;
                        displayconnectionsuccess                            = true;
                    }
                }
            }
            var selectedstationgatewaycoreentity = selectedBlockEntityIn as BlockEntityStationGatewayCoreRM;
            if (selectedstationgatewaycoreentity != null)
            {
                if (selectedstationgatewaycoreentity.ConnectedGatewayPedestalPos != null)
                {
                    BlockPos tempconsumerpos                                = selectedstationgatewaycoreentity.ConnectedGatewayPedestalPos.AsBlockPos;
                    BlockEntity? beportalpedestal                           = playerIn.World.BlockAccessor.GetBlockEntity(tempconsumerpos);
                    BlockEntityStationGatewayPedestalRM? beportalpedestalentity = beportalpedestal as BlockEntityStationGatewayPedestalRM;
                    if (beportalpedestalentity != null)
                    {
                        RMHelpers.RunBlockParticleSpawning(playerIn.World, tempconsumerpos.X, tempconsumerpos.Y, tempconsumerpos.Z,
                                EParticleSpellEffects.toolresonatorviewer.ToString(), 10.0f);
                        renderdisplaysuccess                                = true;
                        displayconnectionsuccess                            = true;
                    }
                }
            }            
            var selectedstationgatewaypedestalentity = selectedBlockEntityIn as BlockEntityStationGatewayPedestalRM;
            if (selectedstationgatewaypedestalentity != null)
            {
                if (selectedstationgatewaypedestalentity.ConnectedGatewayCorePos != null)
                {
                    BlockPos tempconsumerpos        = selectedstationgatewaypedestalentity.ConnectedGatewayCorePos.AsBlockPos;
                    BlockEntity? beportalcore       = playerIn.World.BlockAccessor.GetBlockEntity(tempconsumerpos);
                    BlockEntityStationGatewayCoreRM? beportalcoreentity = beportalcore as BlockEntityStationGatewayCoreRM;
                    if (beportalcoreentity != null)
                    {
                        RMHelpers.RunBlockParticleSpawning(playerIn.World, tempconsumerpos.X, tempconsumerpos.Y, tempconsumerpos.Z,
                                EParticleSpellEffects.toolresonatorviewer.ToString(), 10.0f);
                        renderdisplaysuccess                                = true;
                        displayconnectionsuccess                            = true;
                    }
                }
            }            
            if (renderdisplaysuccess == true)
            {
                // RENDER => Glow effect over the selected block
                RMHelpers.RunBlockParticleSpawning(playerIn.World, tempselectedblockpos.X, tempselectedblockpos.Y, tempselectedblockpos.Z,
                        EParticleSpellEffects.toolresonatorviewer.ToString(), 10.0f);
            }
            return displayconnectionsuccess;
        }
    }
    
}
