/*
 * Implements a spellcasting staff. Its tooltip shows the stats of the player's selected spell, and
 * holding the use button runs a cast through start, step, cancel and stop. OnHeldInteractStart
 * checks magic unlock, cooldown, silence, school attunement, spell slot, disabled spells and mana.
 * It then writes the cast timer, duration and casting state to the player's watched attributes and
 * hands off to the selected spell object. Stop either lets the spell finish or, in creation mode,
 * inscribes a scroll on the workstation below, spending mana and granting experience. The
 * duplication flag and the recoil flag are kept per player; both are set at start and read by
 * step, cancel and stop, so those calls rely on coming in that order.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using System;
using System.Collections.Generic;
using System.Linq;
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

namespace dravolor.src.common.item.tool.spellcasting
{
    /// <summary>
    /// Staff item whose cast flow reads the selected spell from DravoLor.FullSpellDictionary
    /// and passes each cast phase to that spell object. The game uses one item object for every
    /// stack of this staff type, so the instance fields written here are shared by all holders on
    /// the same side, and a cast's creation mode is kept per player instead.
    /// </summary>
    public class ItemToolStaffRM : ItemToolSpellcastingRM
    {
        /// <summary>
        /// Hides the base class's NAME with this class's own identifier string.
        /// </summary>
        public static new string NAME { get; } = "ItemToolStaffRM";

        /// <summary>
        /// Entity ids of players whose current cast is in duplication creation mode.
        /// </summary>
        private readonly HashSet<long> DuplicationCastPlayers = new HashSet<long>();


        public ItemToolStaffRM() : base()
        {

        }

        /// <summary>
        /// Sets per-staff defaults after the base has loaded. Nothing else in this class changes
        /// these values except the scroll flags, which are reset at each cast start.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // Holds the client API on the client; on the server the cast yields null, so code that
            // reads capi assumes the client side.
            this.capi = api as ICoreClientAPI;

            // Three soulbound mana cost tiers, rising from 70 to 160. They are kept on the base
            // class and are not read in this class.
            this.SoulboundManaCostTier1 = 70;
            this.SoulboundManaCostTier2 = 120;
            this.SoulboundManaCostTier3 = 160;

            // All four scroll triggers start armed. OnHeldInteractStart re-arms them on every new
            // use.
            this.TriggerSpellScroll1 = true;
            this.TriggerSpellScroll2 = true;
            this.TriggerSpellScroll3 = true;
            this.TriggerSpellScroll4 = true;

            // Durability points restored by one repair craft in OnCreatedByCrafting. For example,
            // 100 of 200 becomes 150.
            this.RepairCost = 50;

            // Prepares entity particle effects once, when the item loads.
            ParticleSystem.InitEntityParticles();

            // One modifier system per item object. It supplies the mana, cast time, duration,
            // damage and stat values used in both the tooltip and the cast.
            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
        }


        /// <summary>
        /// Builds the tooltip on the client from the player's watched attributes. It first shows
        /// the item's own description, then a block describing the currently selected spell, then
        /// the base class's text.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first two code parts form the description key. A code whose first parts are a
            // and b looks up dravolor:tooltip-item-a-b.
            string itemTierLang = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string itemTypeLang = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // Players who have not unlocked magic get only a cryptic line plus the base info. The
            // early return hides all spell details from them.
            if (world.Side.IsClient())
            {
                ICoreClientAPI capiShortcut = api as ICoreClientAPI;

                if (capiShortcut.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) != true)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    // Lang.Get of a single space adds a spacer line.
                    dsc.AppendLine(Lang.Get(" "));

                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

                    return;
                }
            }

            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemTierLang + "-" + itemTypeLang));
            dsc.AppendLine(Lang.Get(" "));

            dsc.AppendLine(Lang.Get("<font color=\"#eaa0ff\">Currently selected spell:</font>"));
            dsc.AppendLine(Lang.Get("==============================="));

            // Reads the selected spell from the client player. capi comes from OnLoaded, so this
            // part runs against the local player's entity.
            if (capi.World.Player.Entity != null)
            {
                EntityPlayer eplr = capi.World.Player.Entity;

                // Falls back to the nospell name when the player has never selected a spell.
                string spellSelector = eplr.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", ESpellNames.nospell.ToString());

                // Copies the spell's base values into the staff's fields, which the lines below
                // test. When the name is not in the dictionary, these fields keep whatever values
                // they last held.
                if (DravoLor.FullSpellDictionary.ContainsKey(spellSelector))
                {
                    Tier = DravoLor.FullSpellDictionary[spellSelector].Tier;
                    School = DravoLor.FullSpellDictionary[spellSelector].School;
                    EssenceType = DravoLor.FullSpellDictionary[spellSelector].EssenceType;
                    ManaCost = DravoLor.FullSpellDictionary[spellSelector].ManaCost;
                    CastTime = DravoLor.FullSpellDictionary[spellSelector].CastTime;
                    Duration = DravoLor.FullSpellDictionary[spellSelector].Duration;
                    Damage = DravoLor.FullSpellDictionary[spellSelector].Damage;
                    Stats = DravoLor.FullSpellDictionary[spellSelector].Stats;
                    Range = DravoLor.FullSpellDictionary[spellSelector].Range;
                    EffectsOtherClosePlayers = DravoLor.FullSpellDictionary[spellSelector].EffectsOtherClosePlayers;
                    HasElementalVariants = DravoLor.FullSpellDictionary[spellSelector].HasElementalVariants;
                }

                // The name and description keys are built from the spell name. For spell s, the
                // lookups are item-grimoire-s and spell-description-s.
                dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("Name:") + "</font> " + Lang.Get("dravolor:item-grimoire-" + spellSelector));

                dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + "</font> " + Lang.Get("dravolor:spell-description-" + spellSelector));


                // Mana Cost
                if (ManaCost > 0)
                {
                    // The two gift of the mage spells show their raw base cost. Every other spell
                    // shows its cost after the modifier system has applied the player's modifiers.
                    if (spellSelector.Equals(ESpellNames.giftofthemage1.ToString()) || spellSelector.Equals(ESpellNames.giftofthemage2.ToString()))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-manacost", ManaCost));
                    else
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-manacost", SpellcastingModifiersRM.GetModifiedManaCost(capi.World.Player.Entity, spellSelector, 1, "", "", "#")));
                }

                // Health Cost
                if (spellSelector.Contains("lifetap"))
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-healthcost", Damage));

                // Cast Time
                if (CastTime > 0)
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", SpellcastingModifiersRM.GetModifiedCastTime(capi.World.Player.Entity, spellSelector)));

                // Duration
                if (Duration > 0)
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-duration", SpellcastingModifiersRM.GetModifiedDuration(capi.World.Player.Entity, spellSelector)));

                // Damage
                if (Damage > 0 && !spellSelector.Contains("lifetap"))
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-damage", SpellcastingModifiersRM.GetModifiedDamage(capi.World.Player.Entity, spellSelector)));

                // Stats
                if (Stats > 0)
                {
                    // Picks the stat line by testing the selected spell name. The first
                    // substring match wins, so the order of these branches matters. Intellect and
                    // hydratefarmland multiply Stats by 100 and truncate, so 0.15 shows as 15.
                    // Befriendanimal, ignite, surfaceascent, growth, regeneration and barrier show
                    // Stats truncated to an int. Any other name falls through to the generic
                    // modified-stats line.
                    if (spellSelector.Contains("intellect"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-intellect", (int)(Stats * 100f)));
                    else if (spellSelector.Contains("befriendanimal"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-befriendanimal", (int)Stats));
                    else if (spellSelector.Contains("hydratefarmland"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-hydratefarmland", (int)(Stats * 100f)));
                    else if (spellSelector.Contains("fertilize"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-fertilize", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, spellSelector, 1, "+", "%", "#")));
                    else if (spellSelector.Contains("nourishingaura"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-nourishingaura", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, spellSelector, 100, "-", "%", "#")));
                    else if (spellSelector.Contains("flashheal"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-flashheal", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, spellSelector, 1, "+", "", "#.#")));
                    else if (spellSelector.Contains("ignite"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-ignite", (int)Stats));
                    else if (spellSelector.Contains("surfaceascent"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-surfaceascent", (int)Stats));
                    else if (spellSelector.Contains("growth"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-growth", (int)Stats));
                    else if (spellSelector.Contains("regeneration"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-regeneration", (int)Stats));
                    else if (spellSelector.Contains("barrier"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-barrier", (int)Stats));
                    else if (spellSelector.Contains("temperance"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-temperance", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, spellSelector, 1, "+", "", "#.#")));
                    else if (spellSelector.Contains("whisperingvoid"))
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-whisperingvoid"));
                    else
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, spellSelector, 100, "+", "%", "#")));
                }

                // Range
                if (Range > GlobalConstants.DefaultPickingRange || Range < GlobalConstants.DefaultPickingRange)
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-range", Range));

                // Affects close players
                if (EffectsOtherClosePlayers)
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers", 2));

                // The intellect spells add a spacer and an extra note about nearby players under
                // the spell block.
                if (spellSelector.Contains("intellect"))
                {
                    dsc.AppendLine(Lang.Get(" "));
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers-intellect"));
                }

                dsc.AppendLine(Lang.Get("==============================="));
            }

            // Closes the tooltip section with an empty line before the base class appends its own
            // info.
            dsc.AppendLine("");

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Chooses the on-screen control hints. Inert staffs advertise soulbinding with sneak and
        /// right click; all others advertise spell selection.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            string itemTierLang = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string itemTypeLang = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // Any code path containing -inert counts as an inert staff; the base hints are
            // appended after the staff's own hint in both cases.
            if (inSlot.Itemstack.Collectible.Code.Path.Contains("-inert"))
            {
                return new WorldInteraction[]{
                        new WorldInteraction()
                        {
                            ActionLangCode = "dravolor:heldinteraction-world-soulbinditem",
                            MouseButton = EnumMouseButton.Right,
                            HotKeyCode = "sneak"
                        },
                    }
                    .Append(base.GetHeldInteractionHelp(inSlot));
            }

            // The selection hint has no mouse button, so it shows the action without binding a
            // click to it.
            return new WorldInteraction[]{
                        new WorldInteraction()
                        {
                            ActionLangCode = "dravolor:heldinteraction-world-selectspell",
                            MouseButton = EnumMouseButton.None
                        },
                    }
                    .Append(base.GetHeldInteractionHelp(inSlot));
        }

        /// <summary>
        /// Starts a cast when the use button is first pressed. Each check below returns early, and
        /// some send the player a message. On success, the cast state is written to watched
        /// attributes and handling is set to PreventDefault.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // Only the first event of a press starts a cast, so holding the button does not
            // restart it every tick.
            if (!firstEvent) return;
            if (byEntity == null)
                return;

            // A client-side sprint use on an entity sub-box is sent to the server as a plain
            // held-item interaction, and no cast begins.
            if (TryForwardCompanionAttachInteraction(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling)) return;

            // Re-arms all four scroll triggers for this new use.
            TriggerSpellScroll1 = true;
            TriggerSpellScroll2 = true;
            TriggerSpellScroll3 = true;
            TriggerSpellScroll4 = true;

            // The condition is true whenever the unlock flag is missing or false. Locked players
            // get a message and the base behaviour.
            if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }
            // Sitting on the floor blocks casting silently and leaves handling unchanged.
            if (byEntity.Controls.FloorSitting) return;

            EntityPlayer eplr = byEntity as EntityPlayer;

            // Only players can cast; other entities get NotHandled so the engine can fall back to
            // default handling.
            if (eplr == null)
            {
                handling = EnumHandHandling.NotHandled;
                return;
            }

            // The global cooldown blocks a new cast without any message.
            if (StatusEffects.IsEffectActive(eplr, ESpellNames.globalcooldown.ToString()))
                return;

            // Silenced players are told so and get the base behaviour instead of a cast.
            if (StatusEffects.IsEffectActive(eplr, ESpellNames.silence.ToString()))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-youaresilenced");
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }

            IPlayer player = eplr.Player;
            IInventory characterInventory = player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName);
            // Index 7 of the character inventory is read as the attunement slot for the school
            // checks below.
            ItemSlot attunementSlot = characterInventory[7];

            // Evocation, alteration, incantation and conjuration each need a core in slot 7 whose
            // code path contains attunementcore-basic- or attunementcore-advanced- followed by
            // that school's name. Spells of any other school need no core. Because the test uses
            // Contains, longer paths that include the pattern also pass.
            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(eplr)].School.Equals(ESpellSchool.evocation.ToString()))
            {
                if (attunementSlot.Empty)
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheevocationspellschool");
                    return;
                }
                else if (!attunementSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-basic-" + ESpellSchool.evocation.ToString()) &&
                        !attunementSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-advanced-" + ESpellSchool.evocation.ToString()))
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheevocationspellschool");
                    return;
                }
            }

            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(eplr)].School.Equals(ESpellSchool.alteration.ToString()))
            {
                if (attunementSlot.Empty)
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtothealterationspellschool");
                    return;
                }
                else if (!attunementSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-basic-" + ESpellSchool.alteration.ToString()) &&
                        !attunementSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-advanced-" + ESpellSchool.alteration.ToString()))
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtothealterationspellschool");
                    return;
                }
            }

            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(eplr)].School.Equals(ESpellSchool.incantation.ToString()))
            {
                if (attunementSlot.Empty)
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheincantationspellschool");
                    return;
                }
                else if (!attunementSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-basic-" + ESpellSchool.incantation.ToString()) &&
                        !attunementSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-advanced-" + ESpellSchool.incantation.ToString()))
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheincantationspellschool");
                    return;
                }
            }

            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(eplr)].School.Equals(ESpellSchool.conjuration.ToString()))
            {
                if (attunementSlot.Empty)
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheconjurationspellschool");
                    return;
                }
                else if (!attunementSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-basic-" + ESpellSchool.conjuration.ToString()) &&
                        !attunementSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-advanced-" + ESpellSchool.conjuration.ToString()))
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheconjurationspellschool");
                    return;
                }
            }

            // Prism flags are recomputed for each cast, so a previous cast's mode never carries
            // over.
            IsInsideOfPrismOfEmanation = false;
            IsInsideOfPrismOfMagnification = false;
            DuplicationCastPlayers.Remove(eplr.EntityId);

            // Duplication mode needs the block at the player's own position to have a path with
            // both duplicationarray and -normal. The left hand must also hold an item whose path
            // is exactly toolscrollofbinding.
            if (api.World.BlockAccessor.GetBlock(eplr.Pos.AsBlockPos) != null)
            {
                if (api.World.BlockAccessor.GetBlock(eplr.Pos.AsBlockPos).Code.Path.Contains("duplicationarray") && api.World.BlockAccessor.GetBlock(eplr.Pos.AsBlockPos).Code.Path.Contains("-normal"))
                {
                    if (eplr.LeftHandItemSlot.Empty == false && eplr.LeftHandItemSlot.Itemstack.Collectible.Code.Path.Equals("toolscrollofbinding"))
                        DuplicationCastPlayers.Add(eplr.EntityId);
                }
            }

            // To negate duplication call above if its a non-augmentable spell.
            if (
                    DuplicationCastPlayers.Contains(eplr.EntityId) &&
                     (eplr.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.transmutation1.ToString()) ||
                      eplr.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.transmutation2.ToString()) ||
                      eplr.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.transmutation3.ToString()) ||
                      eplr.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.serenity1.ToString()) ||
                      eplr.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.serenity2.ToString()) ||
                      eplr.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.entropy1.ToString()) ||
                      eplr.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.lifetap.ToString()))
                )
            {
                // The spells listed above cannot be duplicated, so the cast goes ahead as an
                // ordinary one. The list is checked against the raw selected-name attribute.
                DuplicationCastPlayers.Remove(eplr.EntityId);
            }

            // Reached only by unlocked players, because of the earlier check. If the flag were
            // false here, execution would skip to the NotHandled at the end.
            if (eplr.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (eplr.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {
                    // Casting with nothing selected stops with a message and leaves handling
                    // unchanged.
                    if (GetSelectedSpellForCasting(byEntity as EntityPlayer).Equals(ESpellNames.nospell.ToString()))
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-nospellselected");
                        return;
                    }

                    // A false value in DisabledSpellStatusDictionary marks a disabled spell.
                    // Spells that are absent, or mapped to true, may be cast.
                    foreach (KeyValuePair<string, bool> status in DravoLor.DisabledSpellStatusDictionary)
                    {
                        if (GetSelectedSpellForCasting(eplr).Equals(status.Key))
                        {
                            if (!status.Value)
                            {
                                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisspellhasbeendisabled");
                                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                                return;
                            }
                        }
                    }

                    // Apprentice staffs accept only sanctum slots 0 and 1 for the selected spell.
                    // A missing slot attribute reads as 0, which passes.
                    if (Code.Path.Contains("-apprentice-") && !(eplr.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm") < 2))
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellslotnotavailableonthisstaff");
                        return;
                    }

                    // Magician staffs accept sanctum slots 0 to 3. Staffs whose code has neither
                    // tier marker get no slot limit.
                    if (Code.Path.Contains("-magician-") && !(eplr.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm") < 4))
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellslotnotavailableonthisstaff");
                        return;
                    }

                    // Mana is checked here before anything changes, and again on every step. If
                    // the player cannot pay at start, the cast never begins.
                    if (!CheckAvailableMana(eplr))
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-insufficientmana");
                        return;
                    }

                    // The modified cast time is used for ordinary casts. Creation mode replaces it
                    // with the configured scroll creation time.
                    float currentCastDurationTmp = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(eplr, GetSelectedSpellForCasting(eplr));

                    if (IsInsideOfPrismOfEmanation || IsInsideOfPrismOfMagnification || DuplicationCastPlayers.Contains(eplr.EntityId))
                        currentCastDurationTmp = DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME;

                    // Clamps to zero, so negative modifier results become an instant cast. Step
                    // then returns true at once whenever the duration is zero or less.
                    currentCastDurationTmp = Math.Max(currentCastDurationTmp, 0);

                    // Resets the timer, stores the duration and sets the casting flag, in that
                    // order. The natural-completion flag is cleared so a new cast never inherits
                    // the last cast's result.
                    SetCurrentCastTimer(eplr, 0);
                    SetCurrentCastDuration(eplr, currentCastDurationTmp);
                    SetCastingState(eplr, true);
                    eplr.WatchedAttributes.SetBool(CastNaturallyCompletedTextOnly, false);

                    // Only the server marks these paths dirty, which sends the new values to
                    // clients.
                    if (eplr.World.Side.IsServer())
                    {
                        eplr.WatchedAttributes.MarkPathDirty(CurrentSpellCastTimerTextOnly);
                        eplr.WatchedAttributes.MarkPathDirty(CurrentSpellCastDurationTextOnly);
                        eplr.WatchedAttributes.MarkPathDirty(IsCastingSpellTextOnly);
                        eplr.WatchedAttributes.MarkPathDirty(CastNaturallyCompletedTextOnly);
                    }

                    // An active recoil effect arms the flag. Step then fires the recoil once the
                    // button has been held for more than one second.
                    if (StatusEffects.IsEffectActive(eplr, ESpellNames.recoil.ToString()))
                    {
                        RecoilArmedPlayers.Add(eplr.EntityId);
                    }

                    // Starts the channeling visual, which every interrupt, cancel and stop path
                    // below turns off.
                    StartChannelingRing(eplr);

                    // The spell receives the three prism flags and the final cast duration, so its
                    // start logic follows the same mode and timing the staff uses.
                    DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byEntity as EntityPlayer)].OnCastStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling,
                                                                                                      IsInsideOfPrismOfEmanation,
                                                                                                      IsInsideOfPrismOfMagnification,
                                                                                                      DuplicationCastPlayers.Contains(eplr.EntityId),
                                                                                                      currentCastDurationTmp,
                                                                                                      GetSelectedSpellForCasting(byEntity as EntityPlayer));

                    // PreventDefault marks the use as taken over by the staff, so no default block
                    // or entity interaction runs.
                    handling = EnumHandHandling.PreventDefault;
                    return;
                }
            }

            // Reached only when the nested unlock checks fail.
            handling = EnumHandHandling.NotHandled;
        }

        /// <summary>
        /// Runs each tick while the button is held. Returning false ends the hold; returning true
        /// keeps the cast going and advances the cast timer.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
                return false;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer eplr = (EntityPlayer)byEntity;
                float currentCastDuration = GetCurrentCastDuration(eplr);
                bool eplrIsCasting = eplr.WatchedAttributes.GetBool(IsCastingSpellTextOnly, false);

                // With a zero duration, the step skips every check and keeps the hold alive; stop
                // then finds secondsUsed of at least 0 and completes the cast.
                if (currentCastDuration <= 0)
                    return true;

                // A cooldown, floor sitting or silence that begins mid-cast ends the hold and
                // turns off the ring, without a message.
                if (StatusEffects.IsEffectActive(eplr, ESpellNames.globalcooldown.ToString()))
                {
                    StopChannelingRing(eplr);
                    return false;
                }

                if (byEntity.Controls.FloorSitting)
                {
                    StopChannelingRing(eplr);
                    return false;
                }

                if (StatusEffects.IsEffectActive(eplr, ESpellNames.silence.ToString()))
                {
                    StopChannelingRing(eplr);
                    return false;
                }

                // Tests the raw selected-name attribute, so clearing the selection mid-cast
                // interrupts the cast.
                if (eplr.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.nospell.ToString()))
                {
                    StopChannelingRing(eplr);
                    RMUtilities.ServerToPlayerSendMessage(eplr, "msg-world-nospellselected");
                    return false;
                }

                string spellSelected = GetSelectedSpellForCasting(eplr);
                SpellBase spellInstance = DravoLor.FullSpellDictionary[spellSelected];


                // Spells that do not allow moving break on any move or jump input.
                if (spellInstance.MoveWhileCasting == false && (eplr.Controls.TriesToMove || eplr.Controls.Jump))
                {
                    StopChannelingRing(eplr);
                    RMUtilities.ServerToPlayerSendMessage(eplr, "msg-world-spellinterrupted");
                    return false;
                }

                // Creation spells
                if (IsInsideOfPrismOfEmanation || IsInsideOfPrismOfMagnification || DuplicationCastPlayers.Contains(eplr.EntityId))
                {
                    // Creation casts break on movement even for spells that allow moving, so the
                    // player must stay on the array.
                    if (eplr.Controls.TriesToMove || eplr.Controls.Jump)
                    {
                        StopChannelingRing(eplr);
                        RMUtilities.ServerToPlayerSendMessage(eplr, "msg-world-spellinterrupted");
                        return false;
                    }
                }

                // Mana is checked again every tick, so losing mana mid-cast ends the cast here.
                if (!CheckAvailableMana(eplr))
                {
                    StopChannelingRing(eplr);
                    return false;
                }

                // Recoil fires only after more than one second of holding. It deals 0.25 injury
                // damage from a point 0.25 blocks ahead and two blocks lower, with 1.5 knockback,
                // and ends the cast. The flag is cleared first, so recoil fires at most once per
                // cast.
                if (RecoilArmedPlayers.Contains(eplr.EntityId) && secondsUsed > 1.0f)
                {
                    EntityPos damagePos = eplr.Pos.AheadCopy(0.25);
                    RecoilArmedPlayers.Remove(eplr.EntityId);
                    eplr.ReceiveDamage(new DamageSource()
                    {
                        Source = EnumDamageSource.Block,
                        Type = EnumDamageType.Injury,
                        SourcePos = damagePos.XYZ.Add(new Vec3d(0, -2, 0)),
                        KnockbackStrength = 1.5f
                    }, 0.25f);

                    StopChannelingRing(eplr);
                    return false;
                }

                // Clamps the timer to the duration for display and state. With a duration of 2 and
                // 2.7 seconds held, the timer reads 2.
                SetCurrentCastTimer(eplr, Math.Min(secondsUsed, currentCastDuration));

                // The spell gets its step call only after every interrupt check has passed this
                // tick.
                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(eplr)].OnCastStep(secondsUsed, slot, byEntity, blockSel, entitySel, IsInsideOfPrismOfEmanation, IsInsideOfPrismOfMagnification, DuplicationCastPlayers.Contains(eplr.EntityId));

                // Re-runs the duplication test mid-cast, so stepping onto a normal array with a
                // binding scroll in hand switches the cast into creation mode. Later ticks then
                // apply the stricter movement rule.
                if (!DuplicationCastPlayers.Contains(eplr.EntityId))
                {
                    if (api.World.BlockAccessor.GetBlock(eplr.Pos.AsBlockPos) != null)
                    {
                        if (api.World.BlockAccessor.GetBlock(eplr.Pos.AsBlockPos).Code.Path.Contains("duplicationarray") && api.World.BlockAccessor.GetBlock(eplr.Pos.AsBlockPos).Code.Path.Contains("-normal"))
                        {
                            if (eplr.LeftHandItemSlot.Empty == false && eplr.LeftHandItemSlot.Itemstack.Collectible.Code.Path.Equals("toolscrollofbinding"))
                                DuplicationCastPlayers.Add(eplr.EntityId);
                        }
                    }
                }

                return true;
            }

            // Non-player entities never keep a hold going.
            return false;
        }

        /// <summary>
        /// Decides whether a use may end. Releasing the button counts as a finished cast and is
        /// always allowed. Other reasons undo the cast and notify the spell.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            if (byEntity == null)
                return false;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer eplr = (EntityPlayer)byEntity;

                string spellSelected = GetSelectedSpellForCasting(eplr);
                SpellBase spellInstance = DravoLor.FullSpellDictionary[spellSelected];

                float currentCastDuration = GetCurrentCastDuration(eplr);
                // Only ReleasedMouse counts as success. The handling for every other reason
                // follows below.
                bool successCast = cancelReason == EnumItemUseCancelReason.ReleasedMouse ? true : false;

                // For spells that allow moving, any reason other than the enum's zero value makes
                // the method return false, declining the cancel.
                if (spellInstance.MoveWhileCasting && cancelReason != 0)
                    return false;

                // Letting go before the duration is reached only adds a message, for example at
                // 1.5 seconds into a 3-second cast. Stop still decides that no effect happens.
                if (successCast && secondsUsed < currentCastDuration)
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcastingstopped");

                // A release is allowed without clearing anything here, because stop handles the
                // outcome.
                if (successCast)
                    return true;

                // The client tells the server that the cast was cancelled.
                if (eplr.World.Side.IsClient())
                    RMHelpers.SendPacketSpellCastCancelled(eplr.World, eplr);

                StopChannelingRing(eplr);

                // Restores the default picking range before the spell's own cancel logic runs.
                eplr.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byEntity as EntityPlayer)].OnCastCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason, IsInsideOfPrismOfEmanation, IsInsideOfPrismOfMagnification, DuplicationCastPlayers.Contains(eplr.EntityId));
            }

            // Non-player entities are always allowed to cancel.
            return true;
        }

        /// <summary>
        /// Finishes a use. It always turns off the ring, restores the picking range and clears the
        /// cast state. It then applies the spell only when the player held still as required and
        /// held for the full duration.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
                return;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer eplr = (EntityPlayer)byEntity;

                string spellSelected = GetSelectedSpellForCasting(eplr);
                SpellBase spellInstance = DravoLor.FullSpellDictionary[spellSelected];

                float currentCastDuration = GetCurrentCastDuration(eplr);
                // The movement state is captured before the cast state is cleared.
                bool isMoving = eplr.Controls.TriesToMove || eplr.Controls.Jump;

                StopChannelingRing(eplr);

                eplr.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;

                // The state is cleared before any early return, so every path below leaves the
                // player out of casting mode.
                ClearCurrentCastState(eplr);
                // A cast ended by forbidden movement has no effect and, because it returns here,
                // costs no mana or durability.
                if (spellInstance.MoveWhileCasting == false && isMoving)
                {
                    return;
                }

                // Releasing early also returns before any effect or wear. For example, 1.2 seconds
                // held against a 2-second duration does nothing.
                if (secondsUsed < currentCastDuration)
                {
                    return;
                }

                // Creation mode inscribes a scroll instead of casting. Everything in this branch
                // runs only on the server.
                if (IsInsideOfPrismOfEmanation || IsInsideOfPrismOfMagnification || DuplicationCastPlayers.Contains(eplr.EntityId))
                {
                    if (eplr.World.Side.IsServer())
                    {
                        // Plays a near lightning sound with a range of 16 and volume 0.5 at the
                        // player's position.
                        eplr.World.PlaySoundAt(new AssetLocation("game:sounds/weather/lightning-verynear.ogg"), eplr.Pos.X, eplr.Pos.Y, eplr.Pos.Z, null, false, 16, 0.5f);

                        RunCreateSpellcastingLacrima(eplr);

                        // Run a lightning strike with a chance to destroy the scroll. The tier of the destroyed scroll depends on the quality of the magic stone.
                        // We inform what tier the created spell scroll is so that the block can easily check the inventory on the block entity and try to destroy the scrolls.

                        BlockPos blockPosOfMagicStone = eplr.Pos.AsBlockPos.AddCopy(0, -1, 0);

                        // The workstation must be the block entity directly below the player's
                        // block. If there is none, no inscription roll, scroll use or grimoire
                        // damage happens.
                        BlockEntityStationMagitrixRM beSmcrm = (api.World.BlockAccessor.GetBlockEntity(blockPosOfMagicStone) as BlockEntityStationMagitrixRM);
                        
                        if (beSmcrm != null)
                        {
                            // These chances have the chance to be destroyed if the staff fails.
                            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(eplr)].Tier == 3 && beSmcrm.RunestoneTierCaps == 1)
                            {
                                // Rand.Next(1, 101) yields 1 to 100, so a value below 90 happens
                                // 89 times in 100. A tier 3 spell on a cap 1 stone triggers the
                                // negative effect with argument 2 89% of the time.
                                int getrandomvalue = api.World.Rand.Next(1, 101);

                                if (getrandomvalue < 90)
                                {
                                    beSmcrm.RunAttemptAtNegativeEffect(eplr, 2);
                                }
                            }
                            else if(DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(eplr)].Tier == 3 && beSmcrm.RunestoneTierCaps == 2)
                            {
                                // A tier 3 spell on a cap 2 stone uses a threshold of 50, which
                                // means a 49% chance of the effect with argument 1.
                                int getrandomvalue = api.World.Rand.Next(1, 101);

                                if (getrandomvalue < 50)
                                {
                                    beSmcrm.RunAttemptAtNegativeEffect(eplr, 1);
                                }
                            }
                            else if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(eplr)].Tier == 2 && beSmcrm.RunestoneTierCaps == 1)
                            {
                                // A tier 2 spell on a cap 1 stone also has a 49% chance. Every
                                // other tier and cap pair rolls nothing.
                                int getrandomvalue = api.World.Rand.Next(1, 101);

                                if (getrandomvalue < 50)
                                {
                                    beSmcrm.RunAttemptAtNegativeEffect(eplr, 1);
                                }
                            }

                            // Counts worn dravolor tier 3 armor pieces in inventory slots
                            // 12, 13 and 14 for head, body and legs. The count reaches 3 only with
                            // the full set.
                            int hasFullArmorType3 = 0;

                            if (eplr.HasBehavior<EntityBehaviorPlayerInventory>())
                            {
                                EntityBehaviorPlayerInventory behaviorInventory = eplr.GetBehavior<EntityBehaviorPlayerInventory>();

                                if (behaviorInventory != null)
                                {
                                    if (!behaviorInventory.Inventory[12].Empty && behaviorInventory.Inventory[12].Itemstack.Collectible.Code.Domain.Equals("dravolor") && behaviorInventory.Inventory[12].Itemstack.Collectible.Code.Path.Contains("armorhead-") && behaviorInventory.Inventory[12].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        hasFullArmorType3++;

                                    if (!behaviorInventory.Inventory[13].Empty && behaviorInventory.Inventory[13].Itemstack.Collectible.Code.Domain.Equals("dravolor") && behaviorInventory.Inventory[13].Itemstack.Collectible.Code.Path.Contains("armorbody-") && behaviorInventory.Inventory[13].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        hasFullArmorType3++;

                                    if (!behaviorInventory.Inventory[14].Empty && behaviorInventory.Inventory[14].Itemstack.Collectible.Code.Domain.Equals("dravolor") && behaviorInventory.Inventory[14].Itemstack.Collectible.Code.Path.Contains("armorlegs-") && behaviorInventory.Inventory[14].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        hasFullArmorType3++;
                                }
                            }

                            // Really really important, it is the one that conserves the Spell Scrolls so if they fail with the spell prismatic aren't destroyed.
                            if (hasFullArmorType3 < 3)
                            {
                                // Runs for any count below 3, passing the spell's tier. Wearing
                                // all three tier 3 pieces skips this call.
                                beSmcrm.RunCompleteScrollInscription(DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(eplr)].Tier);
                            }

                            // Runs whenever a workstation was found, whatever the roll or armor
                            // result.
                            DamageGrimoireFromSpellScroll(eplr);
                        }
                    }

                    if (eplr.World.Side.IsServer())
                    {
                        // Mana and experience are charged on the server for every completed
                        // creation cast, even when no workstation was found below.
                        int realSpellCost = SpellcastingModifiersRM.CalculateModifiedSpellAttributeManaCost(eplr, GetSelectedSpellForCasting(eplr));

                        // Subtracts the modified cost from current mana; for example, 200 mana and
                        // a cost of 70 leave 130. Marking the path dirty sends the new value to
                        // clients.
                        eplr.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", eplr.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm") - realSpellCost);
                        eplr.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");

                        // Experience toward the next mana level grows by the tier amount computed
                        // from the same modified cost.
                        eplr.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", eplr.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm") + SpellcastingModifiersRM.CalculateExpSpellTierAmount(eplr.World, realSpellCost));
                        eplr.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
                    }
                }
                else
                {
                    // Ordinary casts hand completion to the spell; this method deducts no mana
                    // itself on this path.
                    DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(eplr)].OnCastStop(secondsUsed, slot, byEntity, blockSel, entitySel, IsInsideOfPrismOfEmanation, IsInsideOfPrismOfMagnification, DuplicationCastPlayers.Contains(eplr.EntityId), 0f, false);
                }

                // Every completed cast, ordinary or creation, wears the staff on the server unless
                // the player is in creative mode.
                if (eplr.World.Side.IsServer())
                {
                    if (eplr.Player.WorldData.CurrentGameMode != EnumGameMode.Creative)
                    {
                        slot.Itemstack.Collectible.DamageItem(byEntity.World, byEntity, slot);
                        slot.MarkDirty();
                    }
                }
            }
        }

        /// <summary>
        /// A left click stops the two listed animations, restores the picking range and takes over
        /// the attack, so the staff does no default attack.
        /// </summary>
        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer eplr = (EntityPlayer)byEntity;
                byEntity.StopAnimation("sneakidle");
                byEntity.StopAnimation("petlarge");
                eplr.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
            }

            handling = EnumHandHandling.PreventDefault;
        }

        /// <summary>
        /// Repair recipes add RepairCost durability to the crafted staff, up to its maximum.
        /// </summary>
        public override void OnCreatedByCrafting(ItemSlot[] inSlots, ItemSlot outputSlot, IRecipeBase byRecipe)
        {
            // Dummy output slots are skipped, so the output stack is changed only for a real
            // craft.
            if (outputSlot is DummySlot) return;

            // Any recipe whose name path contains repair counts. A staff already at full
            // durability is left unchanged.
            if (byRecipe.Name.Path.Contains("repair"))
            {
                int remainingDur = outputSlot.Itemstack.Collectible.GetRemainingDurability(outputSlot.Itemstack);
                int maxDur = GetMaxDurability(outputSlot.Itemstack);

                if (remainingDur < maxDur)
                {
                    // With 50 repair and a maximum of 200, a staff at 120 goes to 170. A staff at
                    // 180 would pass 200, so it is set to exactly 200 instead.
                    if ((remainingDur + RepairCost) <= maxDur)
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", (RepairCost + outputSlot.Itemstack.Attributes.GetInt("durability", 0)));
                    }
                    else
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", maxDur);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a sprinting right click on an entity's sub-selection box to the server as a
        /// held-item interaction. Returning true makes OnHeldInteractStart stop before any casting
        /// logic.
        /// </summary>
        private bool TryForwardCompanionAttachInteraction(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // Forwarding happens only on the client, while sprinting, with an entity selected
            // whose selection box index is above 0. Any other case returns false and casting
            // proceeds.
            if (byEntity.World.Side != EnumAppSide.Client) return false;

            if (!byEntity.Controls.Sprint) return false;
            
            if (entitySel?.Entity == null) return false;

            if (!(entitySel.SelectionBoxIndex > 0)) return false;

            var capi = byEntity.World.Api as Vintagestory.API.Client.ICoreClientAPI;

            if (capi == null) return false;

            // Sends the selections and firstEvent with ReleasedMouse as the cancel reason, so the
            // server handles the click as a completed item use.
            capi.Network.SendHandInteraction(1, blockSel, entitySel, EnumHandInteract.HeldItemInteract, 0, firstEvent, EnumItemUseCancelReason.ReleasedMouse);

            return true;
        }
    }
}
