/*
 * Implements a held tool that links, unlinks and shows leyline connections between station blocks,
 * using three tool modes stored as the stack's "toolMode" attribute. A click is only claimed when
 * the holder's watched flag named by IsMagicUnlockedTextOnly is true. The actual work runs when
 * the hold ends, in OnHeldInteractStop, which branches on the mode and on the type of the clicked
 * block. Connecting takes two clicks: the first stores a block position in the stack's
 * "selectedblock" attribute, where the all-zero position means nothing is selected, and the second
 * hands the pair to a RunAttemptConnection method, then clears the selection and damages the tool.
 * Each link is a pair of positions stored on both block entities, and each RunAttemptConnection
 * method clears the back-references held by the old partners of both ends before writing the new
 * pair; all changes go out through MarkDirty(true) and RMHelpers particle and message packets.
 */
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.item
{
    #region ItemToolResonatorRM(string NAME)
    /// <summary>
    /// One item object serves every stack of this item code, so the fields below are shared by all
    /// those stacks. The mode and the pending first click live in each stack's attributes instead,
    /// so two resonators in different slots keep separate selections and separate modes.
    /// </summary>
    public class ItemToolResonatorRM : Item
    {
        public static string NAME { get; } = "ItemToolResonatorRM";
        #region  IsMagicUnlcokedTextOnly(string protected)
        /// <summary>
        /// Key of a boolean in the player entity's watched attributes. The tooltip, the use gate in
        /// OnHeldInteractStart and nothing else in this class read it, and in both places a missing
        /// key is treated exactly like a stored false.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        #endregion
        /// <summary>
        /// Client API captured inside the tool-mode factory in OnLoaded, only when that factory
        /// runs with a client api; on the server it stays null.
        /// </summary>
        private ICoreClientAPI capi;
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// The three mode entries taken from the shared object cache. The index in this array is
        /// the number stored as "toolMode", so the order connect, disconnect, view must match the
        /// numbers OnHeldInteractStop and GetHeldItemInfo compare against (0, 1 and 2).
        /// </summary>
        private SkillItem[] ToolModes;
        public int ToolMode { get; set; }
        /// <summary>
        /// Factor applied to the configured connection range when the item code path contains
        /// "-temporal". It is set in OnLoaded and read by both the tooltip and the distance check,
        /// so the range the player reads and the range the code enforces agree.
        /// </summary>
        private int rangeMultiplier { get; set; }
        #region public ItemToolResonatorRM() : base()
        public ItemToolResonatorRM() : base()
        {
        }
        #endregion

        #region public override void OnLoaded(ICoreAPI api)
        /// <summary>
        /// Runs once per load of this item. It fills ToolModes, builds a particle system and sets
        /// the range factor; GetToolModes, GetToolMode and OnUnloaded all read ToolModes, so they
        /// depend on this having run first.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            Block resonatorboxBlock = this.api.World.GetBlock(new AssetLocation("dravolor:magicruneblock-normal"));
            ItemSlot resonatorboxSlot = new DummySlot
            {
                Itemstack = new ItemStack(resonatorboxBlock, 1)
            };

            // ObjectCacheUtil keeps the array in the api's object cache under the
            // "ResonatorToolModes" key. The factory delegate therefore runs only for the first
            // item of this class loaded with that api; every later load, for example another
            // variant of the resonator, receives the very same array, icons included.
            ToolModes = ObjectCacheUtil.GetOrCreate(api, "ResonatorToolModes", delegate
            {
                // Array positions become the stored mode numbers: the tool-mode dialog reports the
                // picked entry's index, and SetToolMode writes that index into "toolMode".
                SkillItem[] obj = new SkillItem[3];
                // Each entry gets an asset code, a description and a display name passed through
                // Lang.Get; the codes are not compared anywhere in this class, only the array
                // positions matter.
                obj[0] = new SkillItem
                {
                    Code = new AssetLocation("connect"),
                    Description = "0 | TEST Description! <3",
                    Name = Lang.Get("Connection"),
                    Linebreak = false,
                };

                obj[1] = new SkillItem
                {
                    Code = new AssetLocation("disconnect"),
                    Description = "0 | TEST Description! <3",
                    Name = Lang.Get("Disconnect all"),
                    Linebreak = false,
                };

                obj[2] = new SkillItem
                {
                    Code = new AssetLocation("view"),
                    Description = "0 | TEST Description! <3",
                    Name = Lang.Get("View connections"),
                    Linebreak = false,
                };

                // Icons need the client GUI, so the client api is captured here; when this factory
                // runs on the server, capi stays null and the entries are returned without icons.
                if (api is ICoreClientAPI)
                {
                    capi = api as ICoreClientAPI;
                }
                if (capi != null)
                {
                    // LoadSvgWithPadding rasterises each SVG icon at 48 by 48 with a padding of 5
                    // and attaches it with WithIcon; TexturePremultipliedAlpha is set to false on
                    // each entry right after its icon is attached.
                    obj[0].WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("dravolor:textures/icons/resonator-connect.svg"), 48, 48, 5, -1));
                    obj[0].TexturePremultipliedAlpha = false;
                    obj[1].WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("dravolor:textures/icons/resonator-disconnect.svg"), 48, 48, 5, -1));
                    obj[1].TexturePremultipliedAlpha = false;
                    obj[2].WithIcon(capi, capi.Gui.LoadSvgWithPadding(new AssetLocation("dravolor:textures/icons/resonator-viewer.svg"), 48, 48, 5, -1));
                    obj[2].TexturePremultipliedAlpha = false;
                }
                return obj;
            });
            // A new particle system is created and set up with InitEntityParticles on every load;
            // unlike the mode array it does not come from the shared cache.
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
            // Set on every load, outside the cached factory, so each item object has the factor
            // even when its mode array came from the cache. Example: a configured range of 20
            // becomes 60 for a temporal variant and stays 20 for any other.
            rangeMultiplier = 3;
        }
        #endregion
        #region public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        /// <summary>
        /// Builds the hover tooltip. Only on the client, and only when the player's flag is true,
        /// does it add the description, the effective range and the current mode; with the flag
        /// missing or false a single refusal line replaces them. The server adds only the blank
        /// line and the base info.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // First part of the item code path before the first dash; it selects the language keys
            // below, so every variant that shares that first part, temporal or not, shares the
            // same tooltip texts.
            string countString = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string typeString = inSlot.Itemstack.Collectible.FirstCodePart(1);
            // Label defaults to the connect text, which also covers a missing attribute and any
            // stored number other than 1 or 2; a stored 5, for example, still shows "Connection".
            string toolMode1 = "Connection";
            if (api.World.Side.IsClient())
            {
                // The local player only exists on the client, which is why this whole block sits
                // behind the side check above.
                var capi = api as ICoreClientAPI;
                // HasAttribute plus GetBool with default false means a player with no flag at all
                // and a player with the flag set to false both get the refusal line instead of the
                // details.
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {
                    if (inSlot.Itemstack.Attributes.GetInt("toolMode", 0) == 1)
                    {
                        toolMode1 = "Disconnect All";
                    }
                    if (inSlot.Itemstack.Attributes.GetInt("toolMode", 0) == 2)
                    {
                        toolMode1 = "View Connections";
                    }

                    // Three localised lines keyed off the first code part: the base description,
                    // the range passed as the format argument of the "-1" key, and the mode label
                    // passed to the "-2" key, separated by blank lines.
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{countString}"));
                    dsc.AppendLine("");
                    // Range is computed exactly as in the connect branch of OnHeldInteractStop, so
                    // the number shown is the limit enforced there.
                    var connectionRange = DravoLor.config.ITEM_LEYLINERESONATOR_CONNECTIONRANGE;
                    if (Code.Path.Contains("-temporal"))
                    {
                        connectionRange = DravoLor.config.ITEM_LEYLINERESONATOR_CONNECTIONRANGE * this.rangeMultiplier;
                    }
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{countString}-1", connectionRange));
                    dsc.AppendLine("");
                    dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{countString}-2", toolMode1));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }
            // The trailing blank line and the base info are added on both sides and in both
            // branches, after the item-specific lines.
            dsc.AppendLine("");
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        #endregion


        #region public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        /// <summary>
        /// Only decides whether this item takes the click. Linking, unlinking and viewing all
        /// happen later, in OnHeldInteractStop; this method just checks the player flag and sets
        /// the handling value.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // Later events of the same press return at once, so the flag check and any refusal
            // message happen only once per press.
            if (!firstEvent)
            {
                return;
            }

            #region (sth.) if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly)...
            // Both halves of the condition reduce to "flag missing or false". In that case the
            // player receives the refusal message, the base item behaviour runs with the same
            // arguments, and handling is left as the base sets it.
            if (
                (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly)) ||
                (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == false)
                )
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }
            #endregion

            // PreventDefaultAction marks the click as handled by this item and suppresses the
            // default action, so the step and stop callbacks for this press come to this item.
            handling = EnumHandHandling.PreventDefaultAction;
        }
        #endregion

        #region public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        /// <summary>
        /// Returning false ends the hold after its first step, so OnHeldInteractStop is reached
        /// almost at once and each click counts as one action regardless of how long the button is
        /// held.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity is null) { return false; }
            return false;
        }
        #endregion
        #region public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        /// <summary>
        /// Returning false turns down the cancel request for the hold; no state is changed here.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            if (byEntity is null) { return false; }
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;
            }
            return false;
        }
        #endregion
        #region public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        /// <summary>
        /// Entry point for all three modes. Only player entities are handled. Sneaking clears the
        /// pending selection whatever the mode, a click with no block selected falls back to the
        /// base item, and otherwise the stack's "toolMode" picks the connect, disconnect or view
        /// branch, each of which looks up the block and the block entity at the clicked position
        /// itself.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity is null) { return; }
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;
                // Sneak clears selected block
                #region if (byEntityPlayer.Controls.Sneak)
                if (byEntityPlayer.Controls.Sneak)
                {
                    // Clears only the stored first click; no station link is touched, and
                    // returning here keeps the mode branches from acting on the same click.
                    RemoveSavedPosition(slot, byEntityPlayer);
                    return;
                }
                #endregion

                // A click at nothing, with no block selected, passes to the base item and does
                // nothing else.
                if (blockSel is null)
                {
                    base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);
                }
                else
                {

                    #region Resonator Modes
                    // CONNECTION MODE =================================
                    int toolMode = slot.Itemstack.Attributes.GetInt("toolMode", 0);
                    // Connect mode. A missing attribute reads as 0, so a fresh stack starts here.
                    // Numbers other than 0, 1 and 2 match none of the three branches and the click
                    // has no effect.
                    if (toolMode == 0)
                    {
                        BlockPos pos = blockSel.Position;
                        // Block type at the clicked position decides which branch below runs; each
                        // branch fetches the matching block entity separately.
                        Block activeBlock = api.World.BlockAccessor.GetBlock(pos);
                        // Stored first click, or the all-zero position when there is none.
                        // SetToolMode removes the key and RemoveSavedPosition writes zeros, and
                        // both read back here as zero through the default value.
                        BlockPos savedvalue = TreeAttributeUtil.GetBlockPos(slot.Itemstack.Attributes, "selectedblock", new BlockPos(0, 0, 0, 0));

                        //______________________
                        if (savedvalue == new BlockPos(0, 0, 0, 0))
                        {
                            // First click: only the nine station block types can be stored.
                            // Clicking anything else leaves the selection empty and sends no
                            // message.
                            if (
                                (activeBlock is BlockStationObeliskRM) ||
                                (activeBlock is BlockStationCelestialPrismRM) ||
                                (activeBlock is BlockStationDevouringVoidRM) ||
                                (activeBlock is BlockStationArclightFurnaceRM) ||
                                (activeBlock is BlockStationOculusPedestalRM) ||
                                (activeBlock is BlockStationOculusCoreRM) ||
                                (activeBlock is BlockStationGatewayPedestalRM) ||
                                (activeBlock is BlockStationGatewayCoreRM) ||
                                (activeBlock is BlockStationEssenceNexusRM)
                                )
                            {
                                // Stores the position and tells the player it is ready to link;
                                // nothing is linked until the second click.
                                SaveSelectedPosition(slot, byEntityPlayer, pos);
                            }
                        }
                        //______________________
                        else
                        {
                            // Type of the block now standing at the stored position. If that block
                            // was broken or replaced since the first click, none of the type tests
                            // below match it and the clicked-block branch falls through to
                            // clearing the selection.
                            Block savedActiveBlock = api.World.BlockAccessor.GetBlock(savedvalue);
                            // Clicking the stored block a second time is refused with a message
                            // and the selection is kept, so the player can still pick the partner.
                            if (savedvalue == pos)
                            {
                                RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-sameselectedblock");
                            }
                            else
                            {
                                // Same range rule as the tooltip: the configured value, multiplied
                                // by rangeMultiplier when this item's code path contains
                                // "-temporal".
                                var connectionRange = DravoLor.config.ITEM_LEYLINERESONATOR_CONNECTIONRANGE;
                                if (Code.Path.Contains("-temporal"))
                                {
                                    connectionRange = DravoLor.config.ITEM_LEYLINERESONATOR_CONNECTIONRANGE * this.rangeMultiplier;
                                }
                                // Equal to the limit already counts as too far. Example with a
                                // configured range of 20 on a temporal variant: the limit is 60, a
                                // pair 59.5 apart is allowed and a pair exactly 60 apart is
                                // refused. After a refusal the selection stays stored.
                                if (pos.DistanceTo(savedvalue) >= connectionRange)
                                {
                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-selectedblockistoofaraway");
                                }
                                else
                                {
                                    // Clicked block is a provider, here an obelisk, so the stored
                                    // block must be a consumer: furnace, oculus core or gateway
                                    // core. The consumer branches further down call the same
                                    // RunAttemptConnection methods with the two entities swapped,
                                    // so the click order does not matter. A clicked block that is
                                    // no station type matches no branch at all, and the selection
                                    // is kept.
                                    if (activeBlock is BlockStationObeliskRM)
                                    {
                                        // If no obelisk block entity is found at the clicked
                                        // position, the inner checks are skipped and the selection
                                        // is cleared at the end of this branch.
                                        var beobelisk = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationObeliskRM;
                                        if (beobelisk != null)
                                        {
                                            // Duplicate test from the clicked side: when this
                                            // obelisk's station pointer already equals the stored
                                            // position the player is told, and the early return
                                            // keeps the selection and spares the tool any damage.
                                            if (beobelisk.LeylineBlockPosConnectedStation1 != null)
                                            {
                                                if (beobelisk.LeylineBlockPosConnectedStation1 == savedvalue.AsVec3i)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-alreadylinkedtothisblock");
                                                    return;
                                                }
                                            }
                                            // Each consumer test ends in a return whether or not
                                            // its block entity was found, so at most one pair is
                                            // attempted per click. Only a found entity leads to a
                                            // link, a cleared selection and one use of durability.
                                            if (savedActiveBlock is BlockStationArclightFurnaceRM)
                                            {
                                                var bearclightfurnace = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationArclightFurnaceRM;
                                                if (bearclightfurnace != null)
                                                {
                                                    // The link is made first; RunAttemptConnection sends
                                                    // its own particles and the linked message, and the
                                                    // two calls after it then clear the selection and
                                                    // wear the tool.
                                                    RunAttemptConnectionObeliskToArclightFurnace(byEntityPlayer, beobelisk, bearclightfurnace);
                                                    // Clearing the selection also sends the
                                                    // removed-block message, so a successful link
                                                    // produces two chat lines, the linked one first.
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    // DamageItem is called on the stack's own
                                                    // collectible with the player and slot, once per
                                                    // successful link.
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                // Returns even when no furnace entity stood at the
                                                // stored position, so in that case the selection is
                                                // kept for another try.
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationOculusCoreRM)
                                            {
                                                var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationOculusCoreRM;
                                                if (beoculuscore != null)
                                                {
                                                    RunAttemptConnectionObeliskToOculusCore(byEntityPlayer, beobelisk, beoculuscore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationGatewayCoreRM)
                                            {
                                                var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationGatewayCoreRM;
                                                if (begatewaycore != null)
                                                {
                                                    RunAttemptConnectionObeliskToGatewayCore(byEntityPlayer, beobelisk, begatewaycore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                        }
                                        // Reached when the obelisk entity was missing or the
                                        // stored block is not a consumer type, for example a
                                        // second provider or a pedestal; the selection is dropped
                                        // and the player gets the removed message.
                                        RemoveSavedPosition(slot, byEntityPlayer);
                                        return;
                                    }
                                    //_________________________
                                    if (activeBlock is BlockStationCelestialPrismRM)
                                    {
                                        // Celestial prism as the clicked provider: the same
                                        // duplicate test, the same three consumer types and the
                                        // same outcomes as the obelisk branch, with the prism
                                        // passed as the provider.
                                        var becelestialprism = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationCelestialPrismRM;
                                        if (becelestialprism != null)
                                        {
                                            if (becelestialprism.LeylineBlockPosConnectedStation1 != null)
                                            {
                                                if (becelestialprism.LeylineBlockPosConnectedStation1 == savedvalue.AsVec3i)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-alreadylinkedtothisblock");
                                                    return;
                                                }
                                            }
                                            // Prism with a stored furnace uses the
                                            // prism-to-furnace method; the gateway and oculus
                                            // variants follow the same pattern below.
                                            if (savedActiveBlock is BlockStationArclightFurnaceRM)
                                            {
                                                var bearclightfurnace = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationArclightFurnaceRM;
                                                if (bearclightfurnace != null)
                                                {
                                                    RunAttemptConnectionCelestialPrismToArclightFurnace(byEntityPlayer, becelestialprism, bearclightfurnace);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationOculusCoreRM)
                                            {
                                                var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationOculusCoreRM;
                                                if (beoculuscore != null)
                                                {
                                                    RunAttemptConnectionCelestialPrismToOculusCore(byEntityPlayer, becelestialprism, beoculuscore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationGatewayCoreRM)
                                            {
                                                var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationGatewayCoreRM;
                                                if (begatewaycore != null)
                                                {
                                                    RunAttemptConnectionCelestialPrismToGatewayCore(byEntityPlayer, becelestialprism, begatewaycore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                        }
                                        // A missing prism entity or a stored type that no provider
                                        // can pair with ends here with the selection cleared.
                                        RemoveSavedPosition(slot, byEntityPlayer);
                                        return;
                                    }
                                    //_________________________
                                    if (activeBlock is BlockStationDevouringVoidRM)
                                    {
                                        // Devouring void as the clicked provider, identical in
                                        // shape to the obelisk and prism branches.
                                        var bedevouringvoid = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationDevouringVoidRM;
                                        if (bedevouringvoid != null)
                                        {
                                            if (bedevouringvoid.LeylineBlockPosConnectedStation1 != null)
                                            {
                                                if (bedevouringvoid.LeylineBlockPosConnectedStation1 == savedvalue.AsVec3i)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-alreadylinkedtothisblock");
                                                    return;
                                                }
                                            }
                                            if (savedActiveBlock is BlockStationArclightFurnaceRM)
                                            {
                                                var bearclightfurnace = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationArclightFurnaceRM;
                                                if (bearclightfurnace != null)
                                                {
                                                    RunAttemptConnectionDevouringVoidToArclightFurnace(byEntityPlayer, bedevouringvoid, bearclightfurnace);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationOculusCoreRM)
                                            {
                                                var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationOculusCoreRM;
                                                if (beoculuscore != null)
                                                {
                                                    RunAttemptConnectionDevouringVoidToOculusCore(byEntityPlayer, bedevouringvoid, beoculuscore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationGatewayCoreRM)
                                            {
                                                var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationGatewayCoreRM;
                                                if (begatewaycore != null)
                                                {
                                                    RunAttemptConnectionDevouringVoidToGatewayCore(byEntityPlayer, bedevouringvoid, begatewaycore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                        }
                                        // Mismatched stored type or missing void entity: selection
                                        // cleared, no link, no damage.
                                        RemoveSavedPosition(slot, byEntityPlayer);
                                        return;
                                    }
                                    //_________________________
                                    if (activeBlock is BlockStationEssenceNexusRM)
                                    {
                                        // Essence nexus as the clicked provider, the last of the
                                        // four provider types, again with the same three consumer
                                        // choices.
                                        var beessencenexus = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationEssenceNexusRM;
                                        if (beessencenexus != null)
                                        {
                                            if (beessencenexus.LeylineBlockPosConnectedStation1 != null)
                                            {
                                                if (beessencenexus.LeylineBlockPosConnectedStation1 == savedvalue.AsVec3i)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-alreadylinkedtothisblock");
                                                    return;
                                                }
                                            }
                                            if (savedActiveBlock is BlockStationArclightFurnaceRM)
                                            {
                                                var bearclightfurnace = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationArclightFurnaceRM;
                                                if (bearclightfurnace != null)
                                                {
                                                    RunAttemptConnectionEssenceNexusToArclightFurnace(byEntityPlayer, beessencenexus, bearclightfurnace);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationOculusCoreRM)
                                            {
                                                var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationOculusCoreRM;
                                                if (beoculuscore != null)
                                                {
                                                    RunAttemptConnectionEssenceNexusToOculusCore(byEntityPlayer, beessencenexus, beoculuscore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationGatewayCoreRM)
                                            {
                                                var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationGatewayCoreRM;
                                                if (begatewaycore != null)
                                                {
                                                    RunAttemptConnectionEssenceNexusToGatewayCore(byEntityPlayer, beessencenexus, begatewaycore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                        }
                                        // Mismatched stored type or missing nexus entity:
                                        // selection cleared, no link, no damage.
                                        RemoveSavedPosition(slot, byEntityPlayer);
                                        return;
                                    }
                                    //_________________________
                                    if (activeBlock is BlockStationArclightFurnaceRM)
                                    {
                                        // Furnace as the clicked block: the roles swap, so the
                                        // stored block must be one of the four providers. The
                                        // duplicate test reads the furnace's provider pointer, and
                                        // each provider type calls its provider-to-furnace method
                                        // with the provider first.
                                        var bearclightfurnace = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationArclightFurnaceRM;
                                        if (bearclightfurnace != null)
                                        {
                                            // A furnace has only the provider slot, so this is its
                                            // whole duplicate check.
                                            if (bearclightfurnace.ConnectedEssenceProviderPos != null)
                                            {
                                                if (bearclightfurnace.ConnectedEssenceProviderPos == savedvalue.AsVec3i)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-alreadylinkedtothisblock");
                                                    return;
                                                }
                                            }
                                            if (savedActiveBlock is BlockStationObeliskRM)
                                            {
                                                var beobelisk = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationObeliskRM;
                                                if (beobelisk != null)
                                                {
                                                    RunAttemptConnectionObeliskToArclightFurnace(byEntityPlayer, beobelisk, bearclightfurnace);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationCelestialPrismRM)
                                            {
                                                var becelestialprism = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationCelestialPrismRM;
                                                if (becelestialprism != null)
                                                {
                                                    RunAttemptConnectionCelestialPrismToArclightFurnace(byEntityPlayer, becelestialprism, bearclightfurnace);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationDevouringVoidRM)
                                            {
                                                var bedevouringvoid = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationDevouringVoidRM;
                                                if (bedevouringvoid != null)
                                                {
                                                    RunAttemptConnectionDevouringVoidToArclightFurnace(byEntityPlayer, bedevouringvoid, bearclightfurnace);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationEssenceNexusRM)
                                            {
                                                var beessencenexus = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationEssenceNexusRM;
                                                if (beessencenexus != null)
                                                {
                                                    RunAttemptConnectionEssenceNexusToArclightFurnace(byEntityPlayer, beessencenexus, bearclightfurnace);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                        }
                                        // Missing furnace entity, or a stored core, pedestal or
                                        // second furnace: selection cleared, no link.
                                        RemoveSavedPosition(slot, byEntityPlayer);
                                        return;
                                    }
                                    //_________________________
                                    if (activeBlock is BlockStationOculusCoreRM)
                                    {
                                        // Oculus core has two link slots, a provider and a
                                        // pedestal. The duplicate test checks both, and the stored
                                        // block may be any of the four providers or an oculus
                                        // pedestal.
                                        var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationOculusCoreRM;
                                        if (beoculuscore != null)
                                        {
                                            if (beoculuscore.ConnectedEssenceProviderPos != null)
                                            {
                                                if (beoculuscore.ConnectedEssenceProviderPos == savedvalue.AsVec3i)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-alreadylinkedtothisblock");
                                                    return;
                                                }
                                            }
                                            // Second slot: a stored oculus pedestal that is
                                            // already this core's pedestal is refused in the same
                                            // way as a duplicate provider.
                                            if (beoculuscore.ConnectedOculusPedestalPos != null)
                                            {
                                                if (beoculuscore.ConnectedOculusPedestalPos == savedvalue.AsVec3i)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-alreadylinkedtothisblock");
                                                    return;
                                                }
                                            }
                                            if (savedActiveBlock is BlockStationObeliskRM)
                                            {
                                                var beobelisk = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationObeliskRM;
                                                if (beobelisk != null)
                                                {
                                                    RunAttemptConnectionObeliskToOculusCore(byEntityPlayer, beobelisk, beoculuscore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationCelestialPrismRM)
                                            {
                                                var becelestialprism = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationCelestialPrismRM;
                                                if (becelestialprism != null)
                                                {
                                                    RunAttemptConnectionCelestialPrismToOculusCore(byEntityPlayer, becelestialprism, beoculuscore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationDevouringVoidRM)
                                            {
                                                var bedevouringvoid = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationDevouringVoidRM;
                                                if (bedevouringvoid != null)
                                                {
                                                    RunAttemptConnectionDevouringVoidToOculusCore(byEntityPlayer, bedevouringvoid, beoculuscore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            // Pedestal pairing uses the core-to-pedestal method
                                            // with the core passed first, whichever of the two was
                                            // clicked first.
                                            if (savedActiveBlock is BlockStationOculusPedestalRM)
                                            {
                                                var beoculuspedestal = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationOculusPedestalRM;
                                                if (beoculuspedestal != null)
                                                {
                                                    RunAttemptConnectionOculusCoreToOculusPedestal(byEntityPlayer, beoculuscore, beoculuspedestal);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationEssenceNexusRM)
                                            {
                                                var beessencenexus = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationEssenceNexusRM;
                                                if (beessencenexus != null)
                                                {
                                                    RunAttemptConnectionEssenceNexusToOculusCore(byEntityPlayer, beessencenexus, beoculuscore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                        }
                                        // Reached for a missing core entity or a stored type a
                                        // core cannot pair with, such as a furnace, a gateway part
                                        // or another oculus core.
                                        RemoveSavedPosition(slot, byEntityPlayer);
                                        return;
                                    }
                                    //_________________________
                                    if (activeBlock is BlockStationGatewayCoreRM)
                                    {
                                        // Gateway core mirrors the oculus core: a provider slot
                                        // and a gateway pedestal slot, both checked for
                                        // duplicates, and five stored types it can pair with.
                                        var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationGatewayCoreRM;
                                        if (begatewaycore != null)
                                        {
                                            if (begatewaycore.ConnectedEssenceProviderPos != null)
                                            {
                                                if (begatewaycore.ConnectedEssenceProviderPos == savedvalue.AsVec3i)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-alreadylinkedtothisblock");
                                                    return;
                                                }
                                            }
                                            // Second slot: an already linked gateway pedestal at
                                            // the stored position is refused.
                                            if (begatewaycore.ConnectedGatewayPedestalPos != null)
                                            {
                                                if (begatewaycore.ConnectedGatewayPedestalPos == savedvalue.AsVec3i)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-alreadylinkedtothisblock");
                                                    return;
                                                }
                                            }
                                            if (savedActiveBlock is BlockStationObeliskRM)
                                            {
                                                var beobelisk = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationObeliskRM;
                                                if (beobelisk != null)
                                                {
                                                    RunAttemptConnectionObeliskToGatewayCore(byEntityPlayer, beobelisk, begatewaycore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationCelestialPrismRM)
                                            {
                                                var becelestialprism = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationCelestialPrismRM;
                                                if (becelestialprism != null)
                                                {
                                                    RunAttemptConnectionCelestialPrismToGatewayCore(byEntityPlayer, becelestialprism, begatewaycore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationDevouringVoidRM)
                                            {
                                                var bedevouringvoid = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationDevouringVoidRM;
                                                if (bedevouringvoid != null)
                                                {
                                                    RunAttemptConnectionDevouringVoidToGatewayCore(byEntityPlayer, bedevouringvoid, begatewaycore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            // Gateway pedestal pairing uses the core-to-pedestal
                                            // method with the core first, as in the oculus case.
                                            if (savedActiveBlock is BlockStationGatewayPedestalRM)
                                            {
                                                var begatewaypedestal = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationGatewayPedestalRM;
                                                if (begatewaypedestal != null)
                                                {
                                                    RunAttemptConnectionGatewayCoreToGatewayPedestal(byEntityPlayer, begatewaycore, begatewaypedestal);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                            if (savedActiveBlock is BlockStationEssenceNexusRM)
                                            {
                                                var beessencenexus = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationEssenceNexusRM;
                                                if (beessencenexus != null)
                                                {
                                                    RunAttemptConnectionEssenceNexusToGatewayCore(byEntityPlayer, beessencenexus, begatewaycore);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                        }
                                        // Missing gateway core entity or an unpairable stored
                                        // type: selection cleared, no link.
                                        RemoveSavedPosition(slot, byEntityPlayer);
                                        return;
                                    }
                                    //_________________________
                                    if (activeBlock is BlockStationOculusPedestalRM)
                                    {
                                        // Oculus pedestal pairs only with an oculus core; every
                                        // other stored type falls through and clears the
                                        // selection.
                                        var beoculuspedestal = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationOculusPedestalRM;
                                        if (beoculuspedestal != null)
                                        {
                                            // Duplicate test on the pedestal's single core slot.
                                            if (beoculuspedestal.ConnectedOculusCorePos != null)
                                            {
                                                if (beoculuspedestal.ConnectedOculusCorePos == savedvalue.AsVec3i)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-alreadylinkedtothisblock");
                                                    return;
                                                }
                                            }
                                            if (savedActiveBlock is BlockStationOculusCoreRM)
                                            {
                                                var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationOculusCoreRM;
                                                if (beoculuscore != null)
                                                {
                                                    RunAttemptConnectionOculusCoreToOculusPedestal(byEntityPlayer, beoculuscore, beoculuspedestal);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                        }
                                        // Missing pedestal entity or a stored block that is not an
                                        // oculus core: selection cleared.
                                        RemoveSavedPosition(slot, byEntityPlayer);
                                        return;
                                    }
                                    //_________________________
                                    if (activeBlock is BlockStationGatewayPedestalRM)
                                    {
                                        // Gateway pedestal pairs only with a gateway core, in the
                                        // same way as the oculus pedestal.
                                        var begatewaypedestal = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationGatewayPedestalRM;
                                        if (begatewaypedestal != null)
                                        {
                                            if (begatewaypedestal.ConnectedGatewayCorePos != null)
                                            {
                                                if (begatewaypedestal.ConnectedGatewayCorePos == savedvalue.AsVec3i)
                                                {
                                                    RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-alreadylinkedtothisblock");
                                                    return;
                                                }
                                            }
                                            if (savedActiveBlock is BlockStationGatewayCoreRM)
                                            {
                                                var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(savedvalue) as BlockEntityStationGatewayCoreRM;
                                                if (begatewaycore != null)
                                                {
                                                    RunAttemptConnectionGatewayCoreToGatewayPedestal(byEntityPlayer, begatewaycore, begatewaypedestal);
                                                    RemoveSavedPosition(slot, byEntityPlayer);
                                                    slot.Itemstack.Collectible.DamageItem(byEntityPlayer.World, byEntityPlayer, slot);
                                                }
                                                return;
                                            }
                                        }
                                        // Missing pedestal entity or a stored block that is not a
                                        // gateway core: selection cleared.
                                        RemoveSavedPosition(slot, byEntityPlayer);
                                        return;
                                    }
                                }
                            }
                        }
                        //______________________
                    }

                    // DISCONNECT MODE =========================
                    if (toolMode == 1)
                    {
                        // Disconnect mode: removes every link of the clicked station in one click,
                        // on both ends. Each partner position is looked up once per possible
                        // partner type, and only the cast that matches the entity actually there
                        // does anything. No selection is involved and the tool takes no damage.
                        BlockPos pos = blockSel.Position;
                        Block activeBlock = api.World.BlockAccessor.GetBlock(pos);
                        // For any non-null block the effect at the clicked position and the
                        // all-removed message at the end are sent, even when the block is no
                        // station and nothing was unlinked.
                        if (activeBlock != null)
                        {
                            // Provider side: the single station pointer can name a furnace, an
                            // oculus core or a gateway core, so all three casts are tried at that
                            // position and the matching one has its provider pointer cleared.
                            if (activeBlock is BlockStationObeliskRM)
                            {
                                var beobelisk = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationObeliskRM;
                                if (beobelisk != null)
                                {
                                    if (beobelisk.LeylineBlockPosConnectedStation1 != null)
                                    {
                                        // The disconnect effect plays at the partner position
                                        // before the lookup, so it shows even when no entity is
                                        // found there.
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, beobelisk.LeylineBlockPosConnectedStation1.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                                        var bearclightfurnace = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beobelisk.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationArclightFurnaceRM;
                                        if (bearclightfurnace != null)
                                        {
                                            //SET CONNECTION TO null
                                            bearclightfurnace.ConnectedEssenceProviderPos = null;
                                            // MarkDirty(true) on the partner saves its nulled
                                            // pointer and asks clients to redraw it.
                                            bearclightfurnace.MarkDirty(true);
                                        }
                                        var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beobelisk.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationOculusCoreRM;
                                        if (beoculuscore != null)
                                        {
                                            //SET CONNECTION TO null
                                            beoculuscore.ConnectedEssenceProviderPos = null;
                                            beoculuscore.MarkDirty(true);
                                        }
                                        // A gateway core that loses its provider also triggers the
                                        // gateway list sync, which is sent only when this runs on
                                        // the client side.
                                        var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beobelisk.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationGatewayCoreRM;
                                        if (begatewaycore != null)
                                        {
                                            //SET CONNECTION TO null
                                            begatewaycore.ConnectedEssenceProviderPos = null;
                                            begatewaycore.MarkDirty(true);
                                            if (api.World.Side.IsClient())
                                            {
                                                RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(api.World);
                                            }
                                        }
                                    }
                                    // The obelisk's own pointer is nulled whether or not the
                                    // partner was found, so a pointer to a broken or replaced
                                    // block is cleared as well.
                                    beobelisk.LeylineBlockPosConnectedStation1 = null;
                                    beobelisk.MarkDirty(true);
                                }
                            }
                            //___________________________

                            if (activeBlock is BlockStationCelestialPrismRM)
                            {
                                // Prism branch, same steps as the obelisk: clear whichever
                                // consumer type the pointer names, then null the prism's own
                                // pointer.
                                var becelestialprism = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationCelestialPrismRM;
                                if (becelestialprism != null)
                                {
                                    if (becelestialprism.LeylineBlockPosConnectedStation1 != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, becelestialprism.LeylineBlockPosConnectedStation1.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                                        var bearclightfurnace = byEntityPlayer.World.BlockAccessor.GetBlockEntity(becelestialprism.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationArclightFurnaceRM;
                                        if (bearclightfurnace != null)
                                        {
                                            //SET CONNECTION TO null
                                            bearclightfurnace.ConnectedEssenceProviderPos = null;
                                            bearclightfurnace.MarkDirty(true);
                                        }
                                        var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(becelestialprism.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationOculusCoreRM;
                                        if (beoculuscore != null)
                                        {
                                            //SET CONNECTION TO null
                                            beoculuscore.ConnectedEssenceProviderPos = null;
                                            beoculuscore.MarkDirty(true);
                                        }
                                        var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(becelestialprism.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationGatewayCoreRM;
                                        if (begatewaycore != null)
                                        {
                                            //SET CONNECTION TO null
                                            begatewaycore.ConnectedEssenceProviderPos = null;
                                            begatewaycore.MarkDirty(true);
                                            if (api.World.Side.IsClient())
                                            {
                                                RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(api.World);
                                            }
                                        }
                                    }
                                    // Own pointer cleared after the partner, partner found or not.
                                    becelestialprism.LeylineBlockPosConnectedStation1 = null;
                                    becelestialprism.MarkDirty(true);
                                }
                            }
                            //___________________________

                            if (activeBlock is BlockStationDevouringVoidRM)
                            {
                                // Devouring void branch, same steps as the obelisk.
                                var bedevouringvoid = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationDevouringVoidRM;
                                if (bedevouringvoid != null)
                                {
                                    if (bedevouringvoid.LeylineBlockPosConnectedStation1 != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, bedevouringvoid.LeylineBlockPosConnectedStation1.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                                        var bearclightfurnace = byEntityPlayer.World.BlockAccessor.GetBlockEntity(bedevouringvoid.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationArclightFurnaceRM;
                                        if (bearclightfurnace != null)
                                        {
                                            //SET CONNECTION TO null
                                            bearclightfurnace.ConnectedEssenceProviderPos = null;
                                            bearclightfurnace.MarkDirty(true);
                                        }
                                        var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(bedevouringvoid.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationOculusCoreRM;
                                        if (beoculuscore != null)
                                        {
                                            //SET CONNECTION TO null
                                            beoculuscore.ConnectedEssenceProviderPos = null;
                                            beoculuscore.MarkDirty(true);
                                        }
                                        var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(bedevouringvoid.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationGatewayCoreRM;
                                        if (begatewaycore != null)
                                        {
                                            //SET CONNECTION TO null
                                            begatewaycore.ConnectedEssenceProviderPos = null;
                                            begatewaycore.MarkDirty(true);
                                            if (api.World.Side.IsClient())
                                            {
                                                RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(api.World);
                                            }
                                        }
                                    }
                                    // Own pointer cleared after the partner, partner found or not.
                                    bedevouringvoid.LeylineBlockPosConnectedStation1 = null;
                                    bedevouringvoid.MarkDirty(true);
                                }
                            }
                            //___________________________
                            if (activeBlock is BlockStationEssenceNexusRM)
                            {
                                // Essence nexus branch, same steps as the obelisk.
                                var beessencenexus = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationEssenceNexusRM;
                                if (beessencenexus != null)
                                {
                                    if (beessencenexus.LeylineBlockPosConnectedStation1 != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, beessencenexus.LeylineBlockPosConnectedStation1.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                                        var bearclightfurnace = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beessencenexus.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationArclightFurnaceRM;
                                        if (bearclightfurnace != null)
                                        {
                                            //SET CONNECTION TO null
                                            bearclightfurnace.ConnectedEssenceProviderPos = null;
                                            bearclightfurnace.MarkDirty(true);
                                        }
                                        var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beessencenexus.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationOculusCoreRM;
                                        if (beoculuscore != null)
                                        {
                                            //SET CONNECTION TO null
                                            beoculuscore.ConnectedEssenceProviderPos = null;
                                            beoculuscore.MarkDirty(true);
                                        }
                                        var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beessencenexus.LeylineBlockPosConnectedStation1.AsBlockPos) as BlockEntityStationGatewayCoreRM;
                                        if (begatewaycore != null)
                                        {
                                            //SET CONNECTION TO null
                                            begatewaycore.ConnectedEssenceProviderPos = null;
                                            begatewaycore.MarkDirty(true);
                                            if (api.World.Side.IsClient())
                                            {
                                                RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(api.World);
                                            }
                                        }
                                    }
                                    // Own pointer cleared after the partner, partner found or not.
                                    beessencenexus.LeylineBlockPosConnectedStation1 = null;
                                    beessencenexus.MarkDirty(true);
                                }
                            }
                            //___________________________
                            if (activeBlock is BlockStationArclightFurnaceRM)
                            {
                                // Consumer side: the furnace's provider pointer may name any of
                                // the four provider types, so each is tried at that position and
                                // the matching one has its station pointer nulled.
                                var bearclightfurnace = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationArclightFurnaceRM;
                                if (bearclightfurnace != null)
                                {
                                    if (bearclightfurnace.ConnectedEssenceProviderPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, bearclightfurnace.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                                        var beobelisk = byEntityPlayer.World.BlockAccessor.GetBlockEntity(bearclightfurnace.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;
                                        if (beobelisk != null)
                                        {
                                            //SET CONNECTION TO null
                                            beobelisk.LeylineBlockPosConnectedStation1 = null;
                                            beobelisk.MarkDirty(true);
                                        }
                                        var becelestialprism = byEntityPlayer.World.BlockAccessor.GetBlockEntity(bearclightfurnace.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;
                                        if (becelestialprism != null)
                                        {
                                            //SET CONNECTION TO null
                                            becelestialprism.LeylineBlockPosConnectedStation1 = null;
                                            becelestialprism.MarkDirty(true);
                                        }
                                        var bedevouringvoid = byEntityPlayer.World.BlockAccessor.GetBlockEntity(bearclightfurnace.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;
                                        if (bedevouringvoid != null)
                                        {
                                            //SET CONNECTION TO null
                                            bedevouringvoid.LeylineBlockPosConnectedStation1 = null;
                                            bedevouringvoid.MarkDirty(true);
                                        }
                                        var beessencenexus = byEntityPlayer.World.BlockAccessor.GetBlockEntity(bearclightfurnace.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                                        if (beessencenexus != null)
                                        {
                                            //SET CONNECTION TO null
                                            beessencenexus.LeylineBlockPosConnectedStation1 = null;
                                            beessencenexus.MarkDirty(true);
                                        }
                                    }
                                    // The furnace's own provider pointer is cleared last,
                                    // regardless of what was found.
                                    bearclightfurnace.ConnectedEssenceProviderPos = null;
                                    bearclightfurnace.MarkDirty(true);
                                }
                            }
                            //___________________________
                            if (activeBlock is BlockStationOculusCoreRM)
                            {
                                // Oculus core clears both of its slots. The provider side is
                                // handled as for the furnace; the pedestal side also makes the
                                // pedestal rebuild its meshes after it loses the core.
                                var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationOculusCoreRM;
                                if (beoculuscore != null)
                                {
                                    if (beoculuscore.ConnectedEssenceProviderPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, beoculuscore.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                                        var beobelisk = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beoculuscore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;
                                        if (beobelisk != null)
                                        {
                                            //SET CONNECTION TO null
                                            beobelisk.LeylineBlockPosConnectedStation1 = null;
                                            beobelisk.MarkDirty(true);
                                        }
                                        var becelestialprism = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beoculuscore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;
                                        if (becelestialprism != null)
                                        {
                                            //SET CONNECTION TO null
                                            becelestialprism.LeylineBlockPosConnectedStation1 = null;
                                            becelestialprism.MarkDirty(true);
                                        }
                                        var bedevouringvoid = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beoculuscore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;
                                        if (bedevouringvoid != null)
                                        {
                                            //SET CONNECTION TO null
                                            bedevouringvoid.LeylineBlockPosConnectedStation1 = null;
                                            bedevouringvoid.MarkDirty(true);
                                        }
                                        var beessencenexus = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beoculuscore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                                        if (beessencenexus != null)
                                        {
                                            //SET CONNECTION TO null
                                            beessencenexus.LeylineBlockPosConnectedStation1 = null;
                                            beessencenexus.MarkDirty(true);
                                        }
                                    }
                                    if (beoculuscore.ConnectedOculusPedestalPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, beoculuscore.ConnectedOculusPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                                        var beoculuspedestal = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beoculuscore.ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
                                        if (beoculuspedestal != null)
                                        {
                                            //SET CONNECTION TO null
                                            beoculuspedestal.ConnectedOculusCorePos = null;
                                            // The pedestal's mesh data is cleared and its
                                            // inventory and cipher meshes regenerated before
                                            // MarkDirty, so the redraw it triggers uses the new
                                            // meshes.
                                            beoculuspedestal.ClearMeshData();
                                            beoculuspedestal.GenInventoryMesh();
                                            beoculuspedestal.GenInventoryCipherMesh();
                                            beoculuspedestal.MarkDirty(true);
                                        }
                                    }
                                    // Both slots are nulled even when neither partner entity was
                                    // found.
                                    beoculuscore.ConnectedOculusPedestalPos = null;
                                    beoculuscore.ConnectedEssenceProviderPos = null;
                                    beoculuscore.MarkDirty(true);
                                }
                            }
                            //___________________________
                            if (activeBlock is BlockStationOculusPedestalRM)
                            {
                                // Pedestal side: only the core's pedestal slot is cleared, so the
                                // core keeps its provider link.
                                var beoculuspedestal = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationOculusPedestalRM;
                                if (beoculuspedestal != null)
                                {
                                    if (beoculuspedestal.ConnectedOculusCorePos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, beoculuspedestal.ConnectedOculusCorePos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                                        var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(beoculuspedestal.ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
                                        if (beoculuscore != null)
                                        {
                                            //SET CONNECTION TO null
                                            beoculuscore.ConnectedOculusPedestalPos = null;
                                            beoculuscore.MarkDirty(true);
                                        }
                                    }
                                    // The pedestal's own core pointer is cleared whether or not
                                    // the core was found, and its mesh data is cleared too.
                                    beoculuspedestal.ConnectedOculusCorePos = null;
                                    beoculuspedestal.MarkDirty(true);
                                    beoculuspedestal.ClearMeshData();
                                }
                            }
                            //___________________________
                            if (activeBlock is BlockStationGatewayCoreRM)
                            {
                                // Gateway core clears its provider slot like the furnace and its
                                // pedestal slot like the oculus core, without any mesh work.
                                var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationGatewayCoreRM;
                                if (begatewaycore != null)
                                {
                                    if (begatewaycore.ConnectedEssenceProviderPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, begatewaycore.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                                        var beobelisk = byEntityPlayer.World.BlockAccessor.GetBlockEntity(begatewaycore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;
                                        if (beobelisk != null)
                                        {
                                            //SET CONNECTION TO null
                                            beobelisk.LeylineBlockPosConnectedStation1 = null;
                                            beobelisk.MarkDirty(true);
                                        }
                                        var becelestialprism = byEntityPlayer.World.BlockAccessor.GetBlockEntity(begatewaycore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;
                                        if (becelestialprism != null)
                                        {
                                            //SET CONNECTION TO null
                                            becelestialprism.LeylineBlockPosConnectedStation1 = null;
                                            becelestialprism.MarkDirty(true);
                                        }
                                        var bedevouringvoid = byEntityPlayer.World.BlockAccessor.GetBlockEntity(begatewaycore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;
                                        if (bedevouringvoid != null)
                                        {
                                            //SET CONNECTION TO null
                                            bedevouringvoid.LeylineBlockPosConnectedStation1 = null;
                                            bedevouringvoid.MarkDirty(true);
                                        }
                                        var beessencenexus = byEntityPlayer.World.BlockAccessor.GetBlockEntity(begatewaycore.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                                        if (beessencenexus != null)
                                        {
                                            //SET CONNECTION TO null
                                            beessencenexus.LeylineBlockPosConnectedStation1 = null;
                                            beessencenexus.MarkDirty(true);
                                        }
                                    }
                                    if (begatewaycore.ConnectedGatewayPedestalPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, begatewaycore.ConnectedGatewayPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                                        var begatewaypedestal = byEntityPlayer.World.BlockAccessor.GetBlockEntity(begatewaycore.ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
                                        if (begatewaypedestal != null)
                                        {
                                            //SET CONNECTION TO null
                                            begatewaypedestal.ConnectedGatewayCorePos = null;
                                            begatewaypedestal.MarkDirty(true);
                                        }
                                    }
                                    // Both slots are nulled after the partners are handled, found
                                    // or not.
                                    begatewaycore.ConnectedGatewayPedestalPos = null;
                                    begatewaycore.ConnectedEssenceProviderPos = null;
                                    begatewaycore.MarkDirty(true);
                                    // The gateway list sync follows the core's change and is sent
                                    // only from the client side.
                                    if (api.World.Side.IsClient())
                                    {
                                        RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(api.World);
                                    }
                                }
                            }
                            //___________________________
                            if (activeBlock is BlockStationGatewayPedestalRM)
                            {
                                // Gateway pedestal side: only the core's pedestal slot is cleared,
                                // the core's provider link stays.
                                var begatewaypedestal = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationGatewayPedestalRM;
                                if (begatewaypedestal != null)
                                {
                                    if (begatewaypedestal.ConnectedGatewayCorePos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, begatewaypedestal.ConnectedGatewayCorePos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                                        var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(begatewaypedestal.ConnectedGatewayCorePos.AsBlockPos) as BlockEntityStationGatewayCoreRM;
                                        if (begatewaycore != null)
                                        {
                                            //SET CONNECTION TO null
                                            begatewaycore.ConnectedGatewayPedestalPos = null;
                                            begatewaycore.MarkDirty(true);
                                        }
                                    }
                                    begatewaypedestal.ConnectedGatewayCorePos = null;
                                    begatewaypedestal.MarkDirty(true);
                                    // As with the core, the gateway list sync is sent only from
                                    // the client side.
                                    if (api.World.Side.IsClient())
                                    {
                                        RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(api.World);
                                    }
                                }
                            }
                            // These two sends run for every non-null clicked block, after
                            // whichever branch matched.
                            RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                            RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionshavebeenremoved");
                        }
                    }

                    // VIEWER MODE =========================
                    if (toolMode == 2)
                    {
                        // View mode changes nothing. For each link slot that is set, a viewer
                        // effect plays at the partner and at the clicked block and a message is
                        // sent; with no link only the nothing-to-display message goes out. Unlike
                        // disconnect, a block that is no station gets no effect and no message.
                        BlockPos pos = blockSel.Position;
                        Block activeBlock = api.World.BlockAccessor.GetBlock(pos);
                        if (activeBlock != null)
                        {
                            // Providers have one slot, so exactly one of the two messages below is
                            // sent.
                            if (activeBlock is BlockStationObeliskRM)
                            {
                                var beobelisk = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationObeliskRM;
                                if (beobelisk != null)
                                {
                                    if (beobelisk.LeylineBlockPosConnectedStation1 != null)
                                    {
                                        // The effects at the partner and at the clicked block use
                                        // the viewer effect and a larger number argument than the
                                        // 3f used for connect and disconnect effects.
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, beobelisk.LeylineBlockPosConnectedStation1.AsBlockPos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());

                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionarebeingdisplayed");
                                    }
                                    if (beobelisk.LeylineBlockPosConnectedStation1 == null)
                                    {
                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-noleylineconnectionstodisplay");
                                    }
                                }
                            }
                            //___________________________
                            if (activeBlock is BlockStationCelestialPrismRM)
                            {
                                // Prism branch: one slot, same display rule as the obelisk.
                                var becelestialprism = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationCelestialPrismRM;
                                if (becelestialprism != null)
                                {
                                    if (becelestialprism.LeylineBlockPosConnectedStation1 != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, becelestialprism.LeylineBlockPosConnectedStation1.AsBlockPos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());

                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionarebeingdisplayed");
                                    }
                                    if (becelestialprism.LeylineBlockPosConnectedStation1 == null)
                                    {
                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-noleylineconnectionstodisplay");
                                    }
                                }
                            }
                            //___________________________
                            if (activeBlock is BlockStationDevouringVoidRM)
                            {
                                // Devouring void branch: one slot, same display rule.
                                var bedevouringvoid = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationDevouringVoidRM;
                                if (bedevouringvoid != null)
                                {
                                    if (bedevouringvoid.LeylineBlockPosConnectedStation1 != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, bedevouringvoid.LeylineBlockPosConnectedStation1.AsBlockPos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());

                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionarebeingdisplayed");
                                    }
                                    if (bedevouringvoid.LeylineBlockPosConnectedStation1 == null)
                                    {
                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-noleylineconnectionstodisplay");
                                    }
                                }
                            }
                            //___________________________

                            if (activeBlock is BlockStationEssenceNexusRM)
                            {
                                // Essence nexus branch: one slot, same display rule.
                                var beessencenexus = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationEssenceNexusRM;
                                if (beessencenexus != null)
                                {
                                    if (beessencenexus.LeylineBlockPosConnectedStation1 != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, beessencenexus.LeylineBlockPosConnectedStation1.AsBlockPos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());

                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionarebeingdisplayed");
                                    }
                                    if (beessencenexus.LeylineBlockPosConnectedStation1 == null)
                                    {
                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-noleylineconnectionstodisplay");
                                    }
                                }
                            }
                            //___________________________

                            if (activeBlock is BlockStationArclightFurnaceRM)
                            {
                                // Furnace shows its provider link; it also has a single slot, so
                                // one of the two messages is sent.
                                var bearclightfurnace = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationArclightFurnaceRM;
                                if (bearclightfurnace != null)
                                {
                                    if (bearclightfurnace.ConnectedEssenceProviderPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, bearclightfurnace.ConnectedEssenceProviderPos.AsBlockPos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());

                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionarebeingdisplayed");
                                    }
                                    if (bearclightfurnace.ConnectedEssenceProviderPos == null)
                                    {
                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-noleylineconnectionstodisplay");
                                    }
                                    if (bearclightfurnace.ConnectedEssenceProviderPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                    }
                                }
                            }
                            //___________________________

                            if (activeBlock is BlockStationOculusCoreRM)
                            {
                                // Cores test each slot separately, so with both links set the
                                // displaying message is sent once per slot, and the nothing
                                // message only when both slots are null.
                                var beoculuscore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationOculusCoreRM;
                                if (beoculuscore != null)
                                {
                                    if (beoculuscore.ConnectedEssenceProviderPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, beoculuscore.ConnectedEssenceProviderPos.AsBlockPos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());

                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionarebeingdisplayed");
                                    }
                                    if (beoculuscore.ConnectedOculusPedestalPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, beoculuscore.ConnectedOculusPedestalPos.AsBlockPos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());

                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionarebeingdisplayed");
                                    }
                                    if (beoculuscore.ConnectedEssenceProviderPos == null && beoculuscore.ConnectedOculusPedestalPos == null)
                                    {
                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-noleylineconnectionstodisplay");
                                    }
                                    if (beoculuscore.ConnectedEssenceProviderPos != null || beoculuscore.ConnectedOculusPedestalPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                    }
                                }
                            }
                            //___________________________

                            if (activeBlock is BlockStationOculusPedestalRM)
                            {
                                // Oculus pedestal shows its one core link.
                                var beoculuspedestal = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationOculusPedestalRM;
                                if (beoculuspedestal != null)
                                {
                                    if (beoculuspedestal.ConnectedOculusCorePos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, beoculuspedestal.ConnectedOculusCorePos.AsBlockPos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());

                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionarebeingdisplayed");
                                    }
                                    if (beoculuspedestal.ConnectedOculusCorePos == null)
                                    {
                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-noleylineconnectionstodisplay");
                                    }
                                }
                            }
                            //___________________________

                            if (activeBlock is BlockStationGatewayCoreRM)
                            {
                                // Gateway core: same per-slot rule as the oculus core, with the
                                // provider and the gateway pedestal.
                                var begatewaycore = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationGatewayCoreRM;
                                if (begatewaycore != null)
                                {
                                    if (begatewaycore.ConnectedEssenceProviderPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, begatewaycore.ConnectedEssenceProviderPos.AsBlockPos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());

                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionarebeingdisplayed");
                                    }
                                    if (begatewaycore.ConnectedGatewayPedestalPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, begatewaycore.ConnectedGatewayPedestalPos.AsBlockPos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());

                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionarebeingdisplayed");
                                    }
                                    if (begatewaycore.ConnectedEssenceProviderPos == null && begatewaycore.ConnectedGatewayPedestalPos == null)
                                    {
                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-noleylineconnectionstodisplay");
                                    }
                                    if (begatewaycore.ConnectedEssenceProviderPos != null || begatewaycore.ConnectedGatewayPedestalPos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                    }
                                }
                            }
                            //___________________________

                            if (activeBlock is BlockStationGatewayPedestalRM)
                            {
                                // Gateway pedestal shows its one core link.
                                var begatewaypedestal = byEntityPlayer.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationGatewayPedestalRM;
                                if (begatewaypedestal != null)
                                {
                                    if (begatewaypedestal.ConnectedGatewayCorePos != null)
                                    {
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, begatewaypedestal.ConnectedGatewayCorePos.AsBlockPos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());
                                        RMHelpers.SendPacketSpellEffectBlockPos(byEntityPlayer.World, pos, 15f, EParticleSpellEffects.toolresonatorviewer.ToString());

                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-allleylineconnectionarebeingdisplayed");
                                    }
                                    if (begatewaypedestal.ConnectedGatewayCorePos == null)
                                    {
                                        RMHelpers.SendPacketPlayerMessage(byEntityPlayer.World, "msg-world-noleylineconnectionstodisplay");
                                    }
                                }
                            }
                        }
                    }
                    #endregion Resonator Modes
                }

            }
            else
            {
                // A non-player entity holding the item ends here without any effect.
                return;
            }
        }
        #endregion public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)


        #region public override void OnUnloaded(ICoreAPI api)
        /// <summary>
        /// Disposes every non-null mode entry; the null test in the loop condition covers an item
        /// whose ToolModes was never filled.
        /// </summary>
        public override void OnUnloaded(ICoreAPI api)
        {
            for (int i = 0; ToolModes != null && i < ToolModes.Length; i++)
            {
                if (ToolModes[i] != null)
                {
                    ToolModes[i].Dispose();
                }
            }
        }
        #endregion

        #region public override SkillItem[] GetToolModes(ItemSlot slot, IClientPlayer forPlayer, BlockSelection blockSel)
        /// <summary>
        /// Returns the same cached array for every stack and player; the slot, player and selection
        /// are not consulted.
        /// </summary>
        public override SkillItem[] GetToolModes(ItemSlot slot, IClientPlayer forPlayer, BlockSelection blockSel)
        {
            return ToolModes;
        }
        #endregion

        #region public override int GetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        /// <summary>
        /// Clamps the stored number to the last index: a stored 5 gives 2, a missing attribute
        /// gives 0, and a negative number passes through unchanged. ToolModes must already be
        /// filled by OnLoaded.
        /// </summary>
        public override int GetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            return Math.Min(ToolModes.Length - 1, slot.Itemstack.Attributes.GetInt("toolMode"));
        }
        #endregion

        #region public override void SetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, int toolMode)
        /// <summary>
        /// Called with the index of the picked mode. Switching modes always discards a pending
        /// first click, so a half-made connect selection never carries into disconnect or view
        /// mode.
        /// </summary>
        public override void SetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, int toolMode)
        {
            //**CONNECT MODE = 0
            //**DISCONNECT MODE = 1
            //**VIEWER MODE = 2
            slot.Itemstack.Attributes.SetInt("toolMode", toolMode);
            // Removing the key alone would already read as no selection, because
            // OnHeldInteractStop falls back to the zero position.
            slot.Itemstack.Attributes.RemoveAttribute("selectedblock");//Removes start location
            int prevToolMode = this.ToolMode;
            // The stored renderVariant is read here, before any branch below writes a new one; -1
            // is returned when the stack has none yet.
            int renderVariant = slot.Itemstack.Attributes.GetInt("renderVariant", -1);

            // RemoveSavedPosition then writes the zero position back, sends the removed message,
            // marks the slot dirty and broadcasts it, so the player sees that message on every
            // mode change, even with nothing selected.
            RemoveSavedPosition(slot, byPlayer.Entity);

            // CONNECTION MODE =================================
            #region CONNECTION MODE
            if (ToolMode == 0)
            {
                slot.Itemstack.Attributes.SetInt("renderVariant", 0);
                if (renderVariant != prevToolMode)
                {
                    EntityPlayer player = byPlayer.Entity;
                    if (player != null)
                    {
                        // Marking the slot dirty and broadcasting the hotbar slot sends the
                        // changed stack attributes on; the broadcast is skipped when the entity
                        // has no Player.
                        slot.MarkDirty();
                        player.Player?.InventoryManager.BroadcastHotbarSlot();
                    }
                }
            }
            #endregion
            #region DISCONNECT MODE
            if (ToolMode == 1)
            {
                slot.Itemstack.Attributes.SetInt("renderVariant", 1);
                if (renderVariant != prevToolMode)
                {
                    EntityPlayer player = byPlayer.Entity;
                    if (player != null)
                    {
                        slot.MarkDirty();
                        player.Player?.InventoryManager.BroadcastHotbarSlot();
                    }
                }
            }
            #endregion
            #region VIEWER MODE
            if (ToolMode == 2)
            {
                slot.Itemstack.Attributes.SetInt("renderVariant", 2);
                if (renderVariant != prevToolMode)
                {
                    EntityPlayer player = byPlayer.Entity;
                    if (player != null)
                    {
                        slot.MarkDirty();
                        player.Player?.InventoryManager.BroadcastHotbarSlot();
                    }
                }
            }
            #endregion
        }
        #endregion setting toolMode


        #region private void SaveSelectedPosition ???????????????????????????
        /// <summary>
        /// Stores the first click of a connect pair. The position is kept in the stack attributes,
        /// so it travels with the item; the slot is marked dirty and the hotbar slot broadcast so
        /// the changed stack is sent on, the broadcast being skipped when the entity has no Player.
        /// </summary>
        private void SaveSelectedPosition(ItemSlot slotIn, EntityPlayer playerIn, BlockPos selectedposIn)
        {
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-savedandreadytolink");
            TreeAttributeUtil.SetBlockPos(slotIn.Itemstack.Attributes, "selectedblock", selectedposIn);
            slotIn.MarkDirty();
            playerIn.Player?.InventoryManager.BroadcastHotbarSlot();
        }
        #endregion save position

        #region private void RemoveSavedPosition ???????????????????????
        /// <summary>
        /// Clears the selection by writing the all-zero position instead of removing the key;
        /// OnHeldInteractStop treats that value as nothing selected. Its message is sent on every
        /// call, including after a successful link and on each mode change.
        /// </summary>
        private void RemoveSavedPosition(ItemSlot slotIn, EntityPlayer playerIn)
        {
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-removedsavedblock");
            TreeAttributeUtil.SetBlockPos(slotIn.Itemstack.Attributes, "selectedblock", new BlockPos(0, 0, 0, 0));
            slotIn.MarkDirty();
            playerIn.Player?.InventoryManager.BroadcastHotbarSlot();
        }
        #endregion remove position


        #region private void RunAttemptConnection????????????????????????????
        /// <summary>
        /// Links one provider and one consumer as a strict pair. Worked case: obelisk A points at
        /// furnace F1, and furnace F2 points at prism P. Linking A with F2 first nulls F1's
        /// provider, then nulls P's station pointer, and only then sets A and F2 to point at each
        /// other, so neither F1 nor P keeps a pointer to a station that has moved on.
        /// </summary>
        private void RunAttemptConnectionObeliskToArclightFurnace(EntityPlayer playerIn, BlockEntityStationObeliskRM beobeliskIn, BlockEntityStationArclightFurnaceRM bearclightfurnaceIn)
        {
            // The provider's previous partner is looked up as any consumer type, so an old furnace,
            // oculus core or gateway core partner loses its reference.
            if (beobeliskIn.LeylineBlockPosConnectedStation1 != null)
            {
                // If the position now holds something that does not cast to BEMSEssenceConsumerRM,
                // the cast yields null and nothing is cleared there.
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(beobeliskIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            // The furnace's previous provider may be of several types, so each is tried at the
            // same position.
            if (bearclightfurnaceIn.ConnectedEssenceProviderPos != null)
            {
                // This effect plays at the old provider's position before any lookup; the matching
                // typed lookup below then plays another one at the same spot.
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                var grabbedbeobelisk = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;
                if (grabbedbeobelisk != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbeobelisk.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbeobelisk.LeylineBlockPosConnectedStation1 = null;
                    grabbedbeobelisk.MarkDirty(true);
                }
                var grabbedbecelestialprism = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;
                if (grabbedbecelestialprism != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbecelestialprism.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbecelestialprism.LeylineBlockPosConnectedStation1 = null;
                    grabbedbecelestialprism.MarkDirty(true);
                }
                var grabbedbedevouringvoid = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;
                if (grabbedbedevouringvoid != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbedevouringvoid.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbedevouringvoid.LeylineBlockPosConnectedStation1 = null;
                    grabbedbedevouringvoid.MarkDirty(true);
                }
                var grabbedbeessencenexus = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                if (grabbedbeessencenexus != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbeessencenexus.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbeessencenexus.LeylineBlockPosConnectedStation1 = null;
                    grabbedbeessencenexus.MarkDirty(true);
                }
            }
            // The new pointers are written only after both old links are gone; each side stores
            // the other's position as a Vec3i.
            bearclightfurnaceIn.ConnectedEssenceProviderPos = beobeliskIn.Pos.AsVec3i;
            beobeliskIn.LeylineBlockPosConnectedStation1 = bearclightfurnaceIn.Pos.AsVec3i;
            // MarkDirty(true) on both ends saves the new pointers and asks clients to redraw both
            // blocks.
            bearclightfurnaceIn.MarkDirty(true);
            beobeliskIn.MarkDirty(true);

            // Connect effects at both ends and the linked message close the exchange; clearing the
            // selection and damaging the tool are left to the caller.
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bearclightfurnaceIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beobeliskIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-leylineshavelinkedtheselectedblocks");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        /// <summary>
        /// Same order as the furnace link: old consumer cleared, old provider cleared, new pair
        /// written. The core's old provider is found through one BEMSEssenceProviderRM cast instead
        /// of typed lookups, and a linked oculus pedestal is marked dirty at the end.
        /// </summary>
        private void RunAttemptConnectionObeliskToOculusCore(EntityPlayer playerIn, BlockEntityStationObeliskRM beobeliskIn, BlockEntityStationOculusCoreRM beoculuscoreIn)
        {
            // The old consumer is cleared whatever its type, a previous furnace or gateway
            // partner included.
            if (beobeliskIn.LeylineBlockPosConnectedStation1 != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(beobeliskIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            // The core's previous provider is cleared whatever its type, so no prism, void or
            // nexus keeps its pointer to this core.
            if (beoculuscoreIn.ConnectedEssenceProviderPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                // One cast covers whichever provider type the core pointed at before.
                var beobeliskToBeDisconnected = playerIn.World.BlockAccessor.GetBlockEntity(beoculuscoreIn.ConnectedEssenceProviderPos.AsBlockPos) as BEMSEssenceProviderRM;
                if (beobeliskToBeDisconnected != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beobeliskToBeDisconnected.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    beobeliskToBeDisconnected.LeylineBlockPosConnectedStation1 = null;
                    beobeliskToBeDisconnected.MarkDirty(true);
                }
            }
            // Cross-link written after both clean-ups; the core's pedestal slot is left untouched.
            beoculuscoreIn.ConnectedEssenceProviderPos = beobeliskIn.Pos.AsVec3i;
            beobeliskIn.LeylineBlockPosConnectedStation1 = beoculuscoreIn.Pos.AsVec3i;

            beoculuscoreIn.MarkDirty(true);
            beobeliskIn.MarkDirty(true);
            //______________________
            if (beoculuscoreIn.ConnectedOculusPedestalPos != null)
            {
                // The core's pedestal keeps its link; it only gets a connect effect and
                // MarkDirty(true), so it is saved and redrawn after the core's provider changed.
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.ConnectedOculusPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(beoculuscoreIn.ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
                if (grabbedbe != null)
                {
                    grabbedbe.MarkDirty(true);
                }
            }
            //______________________
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beobeliskIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-blocklinked-oculuscore");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        /// <summary>
        /// Like the oculus-core link, with the gateway pedestal in place of the oculus pedestal,
        /// plus a gateway list sync after the new pair is written.
        /// </summary>
        private void RunAttemptConnectionObeliskToGatewayCore(EntityPlayer playerIn, BlockEntityStationObeliskRM beobeliskIn, BlockEntityStationGatewayCoreRM begatewaycoreIn)
        {
            if (beobeliskIn.LeylineBlockPosConnectedStation1 != null)
            {
                // Any consumer type the obelisk pointed at loses its provider pointer, including a
                // furnace or an oculus core.
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(beobeliskIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            if (begatewaycoreIn.ConnectedEssenceProviderPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                // One provider cast covers whichever provider type the gateway core pointed at.
                var beobeliskToBeDisconnected = playerIn.World.BlockAccessor.GetBlockEntity(begatewaycoreIn.ConnectedEssenceProviderPos.AsBlockPos) as BEMSEssenceProviderRM;
                if (beobeliskToBeDisconnected != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beobeliskToBeDisconnected.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    beobeliskToBeDisconnected.LeylineBlockPosConnectedStation1 = null;
                    beobeliskToBeDisconnected.MarkDirty(true);
                }
            }
            // Cross-link written after both clean-ups; the gateway pedestal slot is left as it
            // was.
            begatewaycoreIn.ConnectedEssenceProviderPos = beobeliskIn.Pos.AsVec3i;
            beobeliskIn.LeylineBlockPosConnectedStation1 = begatewaycoreIn.Pos.AsVec3i;

            begatewaycoreIn.MarkDirty(true);
            beobeliskIn.MarkDirty(true);
            //______________________
            if (begatewaycoreIn.ConnectedGatewayPedestalPos != null)
            {
                // Linked gateway pedestal gets a connect effect and is marked dirty with redraw,
                // its own link unchanged.
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.ConnectedGatewayPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(begatewaycoreIn.ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
                if (grabbedbe != null)
                {
                    grabbedbe.MarkDirty(true);
                }
            }
            //______________________
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beobeliskIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            // The gateway list sync is sent only when this runs on the client side; on the server
            // this step is skipped.
            if (api.World.Side.IsClient())
            {
                RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(api.World);
            }
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-blocklinked-gatewaycore");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        /// <summary>
        /// This and the following RunAttemptConnection methods repeat the same steps with another
        /// provider type. Only the provider field and the order in which the old provider's types
        /// are tried differ.
        /// </summary>
        private void RunAttemptConnectionCelestialPrismToArclightFurnace(EntityPlayer playerIn, BlockEntityStationCelestialPrismRM becelestialprismIn, BlockEntityStationArclightFurnaceRM bearclightfurnaceIn)
        {
            // Step one: the consumer the prism pointed at, of any type, loses its provider
            // pointer.
            if (becelestialprismIn.LeylineBlockPosConnectedStation1 != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(becelestialprismIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            // Step two: the furnace's old provider is tried as obelisk, prism, void and nexus at
            // the same position, and the matching entity has its station pointer nulled.
            if (bearclightfurnaceIn.ConnectedEssenceProviderPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                var grabbedbeobelisk = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;
                if (grabbedbeobelisk != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbeobelisk.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbeobelisk.LeylineBlockPosConnectedStation1 = null;
                    grabbedbeobelisk.MarkDirty(true);
                }
                var grabbedbecelestialprism = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;
                if (grabbedbecelestialprism != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbecelestialprism.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbecelestialprism.LeylineBlockPosConnectedStation1 = null;
                    grabbedbecelestialprism.MarkDirty(true);
                }
                var grabbedbedevouringvoid = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;
                if (grabbedbedevouringvoid != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbedevouringvoid.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbedevouringvoid.LeylineBlockPosConnectedStation1 = null;
                    grabbedbedevouringvoid.MarkDirty(true);
                }
                var grabbedbeessencenexus = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                if (grabbedbeessencenexus != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbeessencenexus.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbeessencenexus.LeylineBlockPosConnectedStation1 = null;
                    grabbedbeessencenexus.MarkDirty(true);
                }
            }
            // Step three: cross-link and mark both ends dirty; the effects and the linked message
            // follow.
            bearclightfurnaceIn.ConnectedEssenceProviderPos = becelestialprismIn.Pos.AsVec3i;
            becelestialprismIn.LeylineBlockPosConnectedStation1 = bearclightfurnaceIn.Pos.AsVec3i;
            bearclightfurnaceIn.MarkDirty(true);
            becelestialprismIn.MarkDirty(true);

            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bearclightfurnaceIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, becelestialprismIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-leylineshavelinkedtheselectedblocks");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        private void RunAttemptConnectionCelestialPrismToOculusCore(EntityPlayer playerIn, BlockEntityStationCelestialPrismRM becelestialprismIn, BlockEntityStationOculusCoreRM beoculuscoreIn)
        {
            // Prism-to-oculus-core link, same steps as the obelisk version: old consumer cleared,
            // old provider cleared through one provider cast, new pair written, pedestal marked
            // dirty.
            if (becelestialprismIn.LeylineBlockPosConnectedStation1 != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(becelestialprismIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            if (beoculuscoreIn.ConnectedEssenceProviderPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                // Whichever provider the core pointed at before loses its station pointer.
                var becelestialprismToBeDisconnected = playerIn.World.BlockAccessor.GetBlockEntity(beoculuscoreIn.ConnectedEssenceProviderPos.AsBlockPos) as BEMSEssenceProviderRM;
                if (becelestialprismToBeDisconnected != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, becelestialprismToBeDisconnected.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    becelestialprismToBeDisconnected.LeylineBlockPosConnectedStation1 = null;
                    becelestialprismToBeDisconnected.MarkDirty(true);
                }
            }
            // Cross-link after both clean-ups; the core's pedestal slot stays as it was.
            beoculuscoreIn.ConnectedEssenceProviderPos = becelestialprismIn.Pos.AsVec3i;
            becelestialprismIn.LeylineBlockPosConnectedStation1 = beoculuscoreIn.Pos.AsVec3i;

            beoculuscoreIn.MarkDirty(true);
            becelestialprismIn.MarkDirty(true);
            //______________________
            if (beoculuscoreIn.ConnectedOculusPedestalPos != null)
            {
                // The linked oculus pedestal is marked dirty with redraw after the core's provider
                // changed.
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.ConnectedOculusPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(beoculuscoreIn.ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
                if (grabbedbe != null)
                {
                    grabbedbe.MarkDirty(true);
                }
            }
            //______________________
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, becelestialprismIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-blocklinked-oculuscore");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        private void RunAttemptConnectionCelestialPrismToGatewayCore(EntityPlayer playerIn, BlockEntityStationCelestialPrismRM becelestialprismIn, BlockEntityStationGatewayCoreRM begatewaycoreIn)
        {
            // Prism-to-gateway-core link, same steps as the obelisk version including the
            // client-side gateway list sync.
            if (becelestialprismIn.LeylineBlockPosConnectedStation1 != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(becelestialprismIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            if (begatewaycoreIn.ConnectedEssenceProviderPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                // Whichever provider the gateway core pointed at before loses its station pointer.
                var becelestialprismToBeDisconnected = playerIn.World.BlockAccessor.GetBlockEntity(begatewaycoreIn.ConnectedEssenceProviderPos.AsBlockPos) as BEMSEssenceProviderRM;
                if (becelestialprismToBeDisconnected != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, becelestialprismToBeDisconnected.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    becelestialprismToBeDisconnected.LeylineBlockPosConnectedStation1 = null;
                    becelestialprismToBeDisconnected.MarkDirty(true);
                }
            }
            // Cross-link after both clean-ups; the gateway pedestal slot is not touched.
            begatewaycoreIn.ConnectedEssenceProviderPos = becelestialprismIn.Pos.AsVec3i;
            becelestialprismIn.LeylineBlockPosConnectedStation1 = begatewaycoreIn.Pos.AsVec3i;

            begatewaycoreIn.MarkDirty(true);
            becelestialprismIn.MarkDirty(true);
            //______________________
            if (begatewaycoreIn.ConnectedGatewayPedestalPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.ConnectedGatewayPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(begatewaycoreIn.ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
                if (grabbedbe != null)
                {
                    grabbedbe.MarkDirty(true);
                }
            }
            //______________________
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, becelestialprismIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            // Gateway list sync, client side only, after the new pair is in place.
            if (api.World.Side.IsClient())
            {
                RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(api.World);
            }
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-blocklinked-gatewaycore");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        private void RunAttemptConnectionDevouringVoidToArclightFurnace(EntityPlayer playerIn, BlockEntityStationDevouringVoidRM bedevouringvoidIn, BlockEntityStationArclightFurnaceRM bearclightfurnaceIn)
        {
            // Devouring-void-to-furnace link: old consumer cleared, then the furnace's old
            // provider tried as each of the four provider types, then the new pair written.
            if (bedevouringvoidIn.LeylineBlockPosConnectedStation1 != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(bedevouringvoidIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            // The furnace's old provider is tried in the order obelisk, prism, void, nexus.
            if (bearclightfurnaceIn.ConnectedEssenceProviderPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                var grabbedbeobelisk = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;
                if (grabbedbeobelisk != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbeobelisk.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbeobelisk.LeylineBlockPosConnectedStation1 = null;
                    grabbedbeobelisk.MarkDirty(true);
                }
                var grabbedbecelestialprism = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;
                if (grabbedbecelestialprism != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbecelestialprism.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbecelestialprism.LeylineBlockPosConnectedStation1 = null;
                    grabbedbecelestialprism.MarkDirty(true);
                }
                var grabbedbedevouringvoid = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;
                if (grabbedbedevouringvoid != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbedevouringvoid.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbedevouringvoid.LeylineBlockPosConnectedStation1 = null;
                    grabbedbedevouringvoid.MarkDirty(true);
                }
                var grabbedbeessencenexus = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                if (grabbedbeessencenexus != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbeessencenexus.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbeessencenexus.LeylineBlockPosConnectedStation1 = null;
                    grabbedbeessencenexus.MarkDirty(true);
                }
            }
            // Cross-link after both clean-ups, then both ends marked dirty with redraw.
            bearclightfurnaceIn.ConnectedEssenceProviderPos = bedevouringvoidIn.Pos.AsVec3i;
            bedevouringvoidIn.LeylineBlockPosConnectedStation1 = bearclightfurnaceIn.Pos.AsVec3i;

            bearclightfurnaceIn.MarkDirty(true);
            bedevouringvoidIn.MarkDirty(true);

            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bearclightfurnaceIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bedevouringvoidIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-leylineshavelinkedtheselectedblocks");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        private void RunAttemptConnectionDevouringVoidToOculusCore(EntityPlayer playerIn, BlockEntityStationDevouringVoidRM bedevouringvoidIn, BlockEntityStationOculusCoreRM beoculuscoreIn)
        {
            // Devouring-void-to-oculus-core link, same steps as the obelisk version.
            if (bedevouringvoidIn.LeylineBlockPosConnectedStation1 != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(bedevouringvoidIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            if (beoculuscoreIn.ConnectedEssenceProviderPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                // One provider cast covers whichever provider the core pointed at before.
                var bedevouringvoidToBeDisconnected = playerIn.World.BlockAccessor.GetBlockEntity(beoculuscoreIn.ConnectedEssenceProviderPos.AsBlockPos) as BEMSEssenceProviderRM;
                if (bedevouringvoidToBeDisconnected != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bedevouringvoidToBeDisconnected.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    bedevouringvoidToBeDisconnected.LeylineBlockPosConnectedStation1 = null;
                    bedevouringvoidToBeDisconnected.MarkDirty(true);
                }
            }
            // Cross-link after both clean-ups; the pedestal slot is left alone.
            beoculuscoreIn.ConnectedEssenceProviderPos = bedevouringvoidIn.Pos.AsVec3i;
            bedevouringvoidIn.LeylineBlockPosConnectedStation1 = beoculuscoreIn.Pos.AsVec3i;

            beoculuscoreIn.MarkDirty(true);
            bedevouringvoidIn.MarkDirty(true);
            //______________________
            if (beoculuscoreIn.ConnectedOculusPedestalPos != null)
            {
                // Linked oculus pedestal marked dirty with redraw after the provider change.
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.ConnectedOculusPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(beoculuscoreIn.ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
                if (grabbedbe != null)
                {
                    grabbedbe.MarkDirty(true);
                }
            }
            //______________________
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bedevouringvoidIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-blocklinked-oculuscore");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        private void RunAttemptConnectionDevouringVoidToGatewayCore(EntityPlayer playerIn, BlockEntityStationDevouringVoidRM bedevouringvoidIn, BlockEntityStationGatewayCoreRM begatewaycoreIn)
        {
            // Devouring-void-to-gateway-core link, same steps as the obelisk version including the
            // client-side sync.
            if (bedevouringvoidIn.LeylineBlockPosConnectedStation1 != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(bedevouringvoidIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            if (begatewaycoreIn.ConnectedEssenceProviderPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                // One provider cast covers whichever provider the gateway core pointed at before.
                var bedevouringvoidToBeDisconnected = playerIn.World.BlockAccessor.GetBlockEntity(begatewaycoreIn.ConnectedEssenceProviderPos.AsBlockPos) as BEMSEssenceProviderRM;
                if (bedevouringvoidToBeDisconnected != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bedevouringvoidToBeDisconnected.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    bedevouringvoidToBeDisconnected.LeylineBlockPosConnectedStation1 = null;
                    bedevouringvoidToBeDisconnected.MarkDirty(true);
                }
            }
            // Cross-link after both clean-ups; the gateway pedestal slot is left alone.
            begatewaycoreIn.ConnectedEssenceProviderPos = bedevouringvoidIn.Pos.AsVec3i;
            bedevouringvoidIn.LeylineBlockPosConnectedStation1 = begatewaycoreIn.Pos.AsVec3i;

            begatewaycoreIn.MarkDirty(true);
            bedevouringvoidIn.MarkDirty(true);
            //______________________
            if (begatewaycoreIn.ConnectedGatewayPedestalPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.ConnectedGatewayPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(begatewaycoreIn.ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
                if (grabbedbe != null)
                {
                    grabbedbe.MarkDirty(true);
                }
            }
            //______________________
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bedevouringvoidIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            // Gateway list sync, client side only.
            if (api.World.Side.IsClient())
            {
                RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(api.World);
            }
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-blocklinked-gatewaycore");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        /// <summary>
        /// For the essence nexus, the furnace's old provider is tried as nexus, prism, void and
        /// then obelisk.
        /// </summary>
        private void RunAttemptConnectionEssenceNexusToArclightFurnace(EntityPlayer playerIn, BlockEntityStationEssenceNexusRM beessencenexusIn, BlockEntityStationArclightFurnaceRM bearclightfurnaceIn)
        {
            // Step one: the consumer the nexus pointed at, of any type, loses its provider
            // pointer.
            if (beessencenexusIn.LeylineBlockPosConnectedStation1 != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(beessencenexusIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            // Step two: the furnace's old provider is cleared through typed lookups in the order
            // the summary gives; each cast that matches nulls its station pointer.
            if (bearclightfurnaceIn.ConnectedEssenceProviderPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                var grabbedbeessencenexus = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationEssenceNexusRM;
                if (grabbedbeessencenexus != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbeessencenexus.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbeessencenexus.LeylineBlockPosConnectedStation1 = null;
                    grabbedbeessencenexus.MarkDirty(true);
                }
                var grabbedbecelestialprism = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationCelestialPrismRM;
                if (grabbedbecelestialprism != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbecelestialprism.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbecelestialprism.LeylineBlockPosConnectedStation1 = null;
                    grabbedbecelestialprism.MarkDirty(true);
                }
                var grabbedbedevouringvoid = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationDevouringVoidRM;
                if (grabbedbedevouringvoid != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbedevouringvoid.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbedevouringvoid.LeylineBlockPosConnectedStation1 = null;
                    grabbedbedevouringvoid.MarkDirty(true);
                }
                var grabbedbeobelisk = playerIn.World.BlockAccessor.GetBlockEntity(bearclightfurnaceIn.ConnectedEssenceProviderPos.AsBlockPos) as BlockEntityStationObeliskRM;
                if (grabbedbeobelisk != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbeobelisk.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbeobelisk.LeylineBlockPosConnectedStation1 = null;
                    grabbedbeobelisk.MarkDirty(true);
                }
            }
            // Step three: cross-link and mark both ends dirty with redraw.
            bearclightfurnaceIn.ConnectedEssenceProviderPos = beessencenexusIn.Pos.AsVec3i;
            beessencenexusIn.LeylineBlockPosConnectedStation1 = bearclightfurnaceIn.Pos.AsVec3i;
            bearclightfurnaceIn.MarkDirty(true);
            beessencenexusIn.MarkDirty(true);

            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, bearclightfurnaceIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beessencenexusIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-leylineshavelinkedtheselectedblocks");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        private void RunAttemptConnectionEssenceNexusToOculusCore(EntityPlayer playerIn, BlockEntityStationEssenceNexusRM beessencenexusIn, BlockEntityStationOculusCoreRM beoculuscoreIn)
        {
            // Essence-nexus-to-oculus-core link, same steps as the obelisk version.
            if (beessencenexusIn.LeylineBlockPosConnectedStation1 != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(beessencenexusIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            if (beoculuscoreIn.ConnectedEssenceProviderPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                // One provider cast covers whichever provider the core pointed at before.
                var beessencenexusToBeDisconnected = playerIn.World.BlockAccessor.GetBlockEntity(beoculuscoreIn.ConnectedEssenceProviderPos.AsBlockPos) as BEMSEssenceProviderRM;
                if (beessencenexusToBeDisconnected != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beessencenexusToBeDisconnected.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    beessencenexusToBeDisconnected.LeylineBlockPosConnectedStation1 = null;
                    beessencenexusToBeDisconnected.MarkDirty(true);
                }
            }
            // Cross-link after both clean-ups; the pedestal slot is left alone.
            beoculuscoreIn.ConnectedEssenceProviderPos = beessencenexusIn.Pos.AsVec3i;
            beessencenexusIn.LeylineBlockPosConnectedStation1 = beoculuscoreIn.Pos.AsVec3i;

            beoculuscoreIn.MarkDirty(true);
            beessencenexusIn.MarkDirty(true);
            //______________________
            if (beoculuscoreIn.ConnectedOculusPedestalPos != null)
            {
                // Linked oculus pedestal marked dirty with redraw after the provider change.
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.ConnectedOculusPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(beoculuscoreIn.ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
                if (grabbedbe != null)
                {
                    grabbedbe.MarkDirty(true);
                }
            }
            //______________________
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beessencenexusIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-blocklinked-oculuscore");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        private void RunAttemptConnectionEssenceNexusToGatewayCore(EntityPlayer playerIn, BlockEntityStationEssenceNexusRM beessencenexusIn, BlockEntityStationGatewayCoreRM begatewaycoreIn)
        {
            // Essence-nexus-to-gateway-core link, same steps as the obelisk version including the
            // client-side sync.
            if (beessencenexusIn.LeylineBlockPosConnectedStation1 != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(beessencenexusIn.LeylineBlockPosConnectedStation1.AsBlockPos) as BEMSEssenceConsumerRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedEssenceProviderPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            if (begatewaycoreIn.ConnectedEssenceProviderPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.ConnectedEssenceProviderPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                // One provider cast covers whichever provider the gateway core pointed at before.
                var beessencenexusToBeDisconnected = playerIn.World.BlockAccessor.GetBlockEntity(begatewaycoreIn.ConnectedEssenceProviderPos.AsBlockPos) as BEMSEssenceProviderRM;
                if (beessencenexusToBeDisconnected != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beessencenexusToBeDisconnected.Pos, 3f, EParticleSpellEffects.toolresonatordisconnect.ToString());
                    //SET CONNECTION TO null
                    beessencenexusToBeDisconnected.LeylineBlockPosConnectedStation1 = null;
                    beessencenexusToBeDisconnected.MarkDirty(true);
                }
            }
            // Cross-link after both clean-ups; the gateway pedestal slot is left alone.
            begatewaycoreIn.ConnectedEssenceProviderPos = beessencenexusIn.Pos.AsVec3i;
            beessencenexusIn.LeylineBlockPosConnectedStation1 = begatewaycoreIn.Pos.AsVec3i;

            begatewaycoreIn.MarkDirty(true);
            beessencenexusIn.MarkDirty(true);
            //______________________
            if (begatewaycoreIn.ConnectedGatewayPedestalPos != null)
            {
                RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.ConnectedGatewayPedestalPos.AsBlockPos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(begatewaycoreIn.ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
                if (grabbedbe != null)
                {
                    grabbedbe.MarkDirty(true);
                }
            }
            //______________________
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beessencenexusIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            // Gateway list sync, client side only.
            if (api.World.Side.IsClient())
            {
                RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(api.World);
            }
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-blocklinked-gatewaycore");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        /// <summary>
        /// Pairs a core and a pedestal one-to-one without touching the core's provider link. Worked
        /// case: core C1 is linked to pedestal P1 and pedestal P2 to core C2; linking C1 with P2
        /// first nulls C2's pedestal slot, then P1's core slot, and only then points C1 and P2 at
        /// each other. The old partners get the viewer effect, not the disconnect effect.
        /// </summary>
        private void RunAttemptConnectionOculusCoreToOculusPedestal(EntityPlayer playerIn, BlockEntityStationOculusCoreRM beoculuscoreIn, BlockEntityStationOculusPedestalRM beoculuspedestalIn)
        {
            // The pedestal's previous core, if one is found there, loses its pedestal slot.
            if (beoculuspedestalIn.ConnectedOculusCorePos != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(beoculuspedestalIn.ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatorviewer.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedOculusPedestalPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            // The core's previous pedestal, if one is found there, loses its core slot.
            if (beoculuscoreIn.ConnectedOculusPedestalPos != null)
            {
                var beoculuspedestalToBeDisconnected = playerIn.World.BlockAccessor.GetBlockEntity(beoculuscoreIn.ConnectedOculusPedestalPos.AsBlockPos) as BlockEntityStationOculusPedestalRM;
                if (beoculuspedestalToBeDisconnected != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuspedestalToBeDisconnected.Pos, 3f, EParticleSpellEffects.toolresonatorviewer.ToString());
                    //SET CONNECTION TO null
                    beoculuspedestalToBeDisconnected.ConnectedOculusCorePos = null;
                    beoculuspedestalToBeDisconnected.MarkDirty(true);
                }
            }
            // Cross-link written after both old partners have been released, then both ends marked
            // dirty with redraw.
            beoculuscoreIn.ConnectedOculusPedestalPos = beoculuspedestalIn.Pos.AsVec3i;
            beoculuspedestalIn.ConnectedOculusCorePos = beoculuscoreIn.Pos.AsVec3i;

            beoculuscoreIn.MarkDirty(true);
            beoculuspedestalIn.MarkDirty(true);

            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuscoreIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, beoculuspedestalIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-blocklinked-oculuscore");
        }
        #endregion attempt connection
        #region private void RunAttemptConnection????????????????????????????
        /// <summary>
        /// Same pairing rule as the oculus version for a gateway core and a gateway pedestal, with
        /// a client-side gateway list sync once the new pair is written.
        /// </summary>
        private void RunAttemptConnectionGatewayCoreToGatewayPedestal(EntityPlayer playerIn, BlockEntityStationGatewayCoreRM begatewaycoreIn, BlockEntityStationGatewayPedestalRM begatewaypedestalIn)
        {
            // The pedestal's previous gateway core, if found, loses its pedestal slot.
            if (begatewaypedestalIn.ConnectedGatewayCorePos != null)
            {
                var grabbedbe = playerIn.World.BlockAccessor.GetBlockEntity(begatewaypedestalIn.ConnectedGatewayCorePos.AsBlockPos) as BlockEntityStationGatewayCoreRM;
                if (grabbedbe != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, grabbedbe.Pos, 3f, EParticleSpellEffects.toolresonatorviewer.ToString());
                    //SET CONNECTION TO null
                    grabbedbe.ConnectedGatewayPedestalPos = null;
                    grabbedbe.MarkDirty(true);
                }
            }
            // The core's previous gateway pedestal, if found, loses its core slot.
            if (begatewaycoreIn.ConnectedGatewayPedestalPos != null)
            {
                var begatewaypedestalToBeDisconnected = playerIn.World.BlockAccessor.GetBlockEntity(begatewaycoreIn.ConnectedGatewayPedestalPos.AsBlockPos) as BlockEntityStationGatewayPedestalRM;
                if (begatewaypedestalToBeDisconnected != null)
                {
                    RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaypedestalToBeDisconnected.Pos, 3f, EParticleSpellEffects.toolresonatorviewer.ToString());
                    //SET CONNECTION TO null
                    begatewaypedestalToBeDisconnected.ConnectedGatewayCorePos = null;
                    begatewaypedestalToBeDisconnected.MarkDirty(true);
                }
            }
            // Cross-link written after both old partners have been released; the core's provider
            // slot is not touched.
            begatewaycoreIn.ConnectedGatewayPedestalPos = begatewaypedestalIn.Pos.AsVec3i;
            begatewaypedestalIn.ConnectedGatewayCorePos = begatewaycoreIn.Pos.AsVec3i;

            begatewaycoreIn.MarkDirty(true);
            begatewaypedestalIn.MarkDirty(true);

            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaycoreIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            RMHelpers.SendPacketSpellEffectBlockPos(playerIn.World, begatewaypedestalIn.Pos, 3f, EParticleSpellEffects.toolresonatorconnect.ToString());
            // Gateway list sync, client side only, after the new pair is in place.
            if (api.World.Side.IsClient())
            {
                RMHelpers.SendPacketClientPlayerGatewayListSyncToPlayers(api.World);
            }
            RMHelpers.SendPacketPlayerMessage(playerIn.World, "msg-world-blocklinked-gatewaycore");
        }
        #endregion attempt connection


        #region private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        /// <summary>
        /// Only the server side sends anything here. On a client the call does nothing. The message
        /// text is looked up under the dravolor language domain.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                // The server player is resolved from the entity's PlayerUID through the world.
                var serverPlayer = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
                // The text goes to the general chat group as a notification, so it appears in the
                // player's chat rather than as a tooltip.
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get($"dravolor:{messageIn}"), EnumChatType.Notification);
            }
        }
        #endregion send message to player


    }
    #endregion ItemToolResonatorRM
}
