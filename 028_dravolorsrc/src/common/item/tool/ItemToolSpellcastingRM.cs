/*
 * Gives a held spellcasting item the shared checks and effects that casting needs, and keeps all
 * per-player casting state in the player's watched attributes rather than on the item. The spell
 * name stored in the selected-spell attribute drives everything: the mana check, scroll creation,
 * grimoire wear and the channeling ring lookup all start from it. Grimoire wear finds the player's
 * bound sanctum from three stored coordinates, damages the first matching grimoire in its first
 * five slots, and clears the matching memorized and selected spell attributes when that grimoire
 * is used up. Starting the ring sets the casting flag and timer, plays two animations and, on the
 * server, starts a renderer whose code is kept in a field. Stopping reads that field to turn off
 * the same renderer on both sides. The interaction overrides only pass through to the base item.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.abstracts;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.modsystems;
using dravolor.src.system.spells;
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.item.tool
{
	/// <summary>
	/// Base item for spellcasting tools. It holds per-tool spell numbers and protected helpers for
	/// mana checks, grimoire wear, scroll creation and channeling visuals, so derived types decide
	/// when each helper runs. None of its helpers keep per-player data on the item: they read and
	/// write the player's WatchedAttributes, which the game syncs to clients, so the same helpers
	/// work for any player holding the tool.
	/// </summary>
	public class ItemToolSpellcastingRM : Item
    {
	    //common variable(s)

	    //get
	    protected ICoreClientAPI capi { get; set; }

	    //add
	    public ItemToolSpellcastingRM() : base()
	    {
	    }

	    //textonly
	    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
	    /// <summary>
	    /// Key of the watched string attribute holding the selected spell's name.
	    /// GetSelectedSpellForCasting reads it, and DamageGrimoireFromSpellScroll also reads it
	    /// directly for its grimoire name checks.
	    /// </summary>
	    protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm";
	    /// <summary>
	    /// Key of the watched float for the cast timer. SetCurrentCastTimer clamps every value
	    /// written here to zero or more, and both StartChannelingRing and ClearCurrentCastState
	    /// reset it to 0.
	    /// </summary>
	    protected string CurrentSpellCastTimerTextOnly { get; } = "entitybehavior-currentspellcasttimer_rm";
	    /// <summary>
	    /// Key of the watched bool that marks a player as casting. It is set true by
	    /// StartChannelingRing and false by ClearCurrentCastState, through SetCastingState.
	    /// </summary>
	    protected string IsCastingSpellTextOnly { get; } = "entitybehavior-iscastingspell_rm";
	    /// <summary>
	    /// Key of the watched float for the current cast duration. It is read with a default of 0,
	    /// so a player who never had it set reads as 0.
	    /// </summary>
	    protected string CurrentSpellCastDurationTextOnly { get; } = "entitybehavior-currentspellcastduration_rm";
	    protected string CastNaturallyCompletedTextOnly { get { return "castNaturallyCompleted"; } }

	    //int
	    protected int Tier { get; set; }
	    /// <summary>
	    /// Per-tool spell numbers for derived types. CheckAvailableManaBool does not take its cost
	    /// from ManaCost; it asks SpellcastingModifiersRM for the modified cost of the selected
	    /// spell.
	    /// </summary>
	    protected int ManaCost { get; set; }
	    /// <summary>
	    /// OnLoaded fixes the three soulbound costs at 70, 120 and 160, so the cost rises with the
	    /// tier number.
	    /// </summary>
	    protected int SoulboundManaCostTier1 { get; set; }
	    protected int SoulboundManaCostTier2 { get; set; }
	    protected int SoulboundManaCostTier3 { get; set; }
	    /// <summary>
	    /// OnLoaded sets this to 50 for every tool of this type.
	    /// </summary>
	    protected int RepairCost { get; set; }

	    //float
	    protected float CastTime { get; set; }
	    /// <summary>
	    /// Duration, damage, stats and range mirror the per-player values kept under the
	    /// currently-selected-spell attribute keys, which RunCreateSpellcastingLacrima copies onto
	    /// a new scroll.
	    /// </summary>
	    protected float Duration { get; set; }
	    protected float Damage { get; set; }
	    protected float Stats { get; set; }
	    protected float Range { get; set; }

	    //bool
	    protected bool EffectsOtherClosePlayers { get; set; }
	    /// <summary>
	    /// GetChannelingRingRenderer reads EffectsOtherClosePlayers, EssenceType and School from
	    /// the spell's FullSpellDictionary entry, not from these properties, so changing them here
	    /// does not change which ring appears.
	    /// </summary>
	    protected bool HasElementalVariants { get; set; }
	    protected bool IsInsideOfPrismOfEmanation { get; set; }
	    protected bool IsInsideOfPrismOfMagnification { get; set; }
	    protected bool IsInsideOfPrismOfDuplication { get; set; }
	    /// <summary>
	    /// The four scroll trigger flags all start true in OnLoaded.
	    /// </summary>
	    protected bool TriggerSpellScroll1 { get; set; }
	    protected bool TriggerSpellScroll2 { get; set; }
	    protected bool TriggerSpellScroll3 { get; set; }
	    protected bool TriggerSpellScroll4 { get; set; }

	    //string
	    protected string School { get; set; }
	    protected string EssenceType { get; set; }

	    //classes
	    protected SpellcastingModifierSystemRM SpellcastingModifiersRM;
	    /// <summary>
	    /// Built with the item instance; OnLoaded calls InitEntityParticles on it once, before any
	    /// casting helper runs.
	    /// </summary>
	    protected readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();
	    protected readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();

	    //enum
	    private readonly Dictionary<long, string> ActiveChannelingRendererCodes = new Dictionary<long, string>();
	    /// <summary>
	    /// Entity ids of players whose current cast has recoil armed, kept per player.
	    /// StopChannelingRing disarms it.
	    /// </summary>
	    protected readonly HashSet<long> RecoilArmedPlayers = new HashSet<long>();

        /// <summary>
        /// Runs once when the item type loads, on both sides. capi is filled only when the api is
        /// the client api; on the server the cast yields null. All fixed defaults for the tool are
        /// set here.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // The 'as' cast gives null on the server, so code that uses capi must first check that
            // it is on the client.
            capi = api as ICoreClientAPI;

            // Soulbound costs per tier: 70 for tier 1, 120 for tier 2 and 160 for tier 3.
            SoulboundManaCostTier1 = 70;
            SoulboundManaCostTier2 = 120;
            SoulboundManaCostTier3 = 160;

            TriggerSpellScroll1 = true;
            TriggerSpellScroll2 = true;
            TriggerSpellScroll3 = true;
            TriggerSpellScroll4 = true;

            RepairCost = 50;

            // Particles are set up once per item type load, not on each cast.
            ParticleSystem.InitEntityParticles();

			// Created last; the mana check depends on it being present before any player uses the
			// tool.
			SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
        }

        /// <summary>
        /// Adds nothing beyond the base item's tooltip text.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Casting interaction is not handled in this class; the start, step, cancel and stop hooks
        /// all return or apply whatever the base item does.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
        }

        /// <summary>
        /// Returns the base result, so the hold continues or ends exactly as for a plain item.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            return base.OnHeldInteractStep(secondsUsed, slot, byEntity, blockSel, entitySel);
        }

        /// <summary>
        /// Returns the base result, which decides whether the cancel is allowed.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            return base.OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason);
        }


        /// <summary>
        /// Adds nothing after the base stop handling; StopChannelingRing is not called from here.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);
        }
        
        /// <summary>
        /// Same test as CheckAvailableManaBool, but on failure it also sends the insufficient-mana
        /// message to the player. Use the Bool form where no message should be shown.
        /// </summary>
        protected bool CheckAvailableMana(EntityPlayer byPlayer)
        {
            if (CheckAvailableManaBool(byPlayer))
            {
                return true;
            }
            else
            {
                // Sent for every failed check, including a player whose magic is locked or who
                // lacks the unlock attribute, because the Bool form returns only false and not the
                // reason.
                RMUtilities.ServerToPlayerSendMessage(byPlayer, "msg-world-insufficientmana");
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the unlock attribute exists, its value is true, and the modified
        /// cost of the selected spell is no more than the player's current mana. Every other path
        /// returns false; mana itself is only read here, never spent.
        /// </summary>
        protected bool CheckAvailableManaBool(EntityPlayer byPlayer)
        {
            // A player without the unlock attribute is treated as locked and fails the check.
            if (byPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (byPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    // Mana defaults to 0 when the attribute is absent, so such a player passes
                    // only when the modified cost is 0 or less.
                    int currentmana = byPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);

					// The cost comes from the modifier system for the spell name from
					// GetSelectedSpellForCasting, so an override of that method changes which
					// spell is priced.
					int senslotrequiredmanacost = SpellcastingModifiersRM.CalculateModifiedSpellAttributeManaCost(byPlayer, GetSelectedSpellForCasting(byPlayer));

                    // Equal values pass: a modified cost of 30 with 30 mana returns true, while a
                    // cost of 31 with 30 mana returns false.
                    if (senslotrequiredmanacost <= currentmana)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Virtual so a derived tool can pick the spell another way; the default returns the
        /// selected-name attribute as stored. DamageGrimoireFromSpellScroll also reads that
        /// attribute directly for its name checks, so an override here changes only some of its
        /// lookups.
        /// </summary>
        protected virtual string GetSelectedSpellForCasting(EntityPlayer byPlayer)
        {
            string selectedspellname = byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly);

            return selectedspellname;
        }

        /// <summary>
        /// Wears the grimoire that backs the selected spell in the player's bound sanctum. Sanctum
        /// slots 0 to 4 are checked in order, and the first slot whose grimoire matches is damaged;
        /// slots 0 to 3 return right after damaging, so at most one grimoire is worn per call. When
        /// wear will use the grimoire up, SendMessageGrimoireDestroyed runs before DamageItem.
        /// </summary>
        protected void DamageGrimoireFromSpellScroll(EntityPlayer playerIn)
        {
            if (playerIn is not null)
            {
                EntityPlayer playerIn2 = playerIn;
                // All three sanctum coordinates must exist; a player who was never bound to a
                // sanctum is left untouched.
                if (playerIn2.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posx_rm") 
                    && playerIn2.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posy_rm") 
                    && playerIn2.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posz_rm"))
                {
                    // Nothing happens when the block entity at the stored position is not a
                    // sanctum, for example after the sanctum was removed and something else now
                    // stands there.
                    if (playerIn2.World.BlockAccessor.GetBlockEntity(new BlockPos(playerIn2.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posx_rm"),
                        playerIn2.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posy_rm"),
                        playerIn2.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posz_rm"))) is BlockEntityStationSanctumRM blockentitystationsanctumrm)
                    {
                        string spellname = playerIn2.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly);
                        // A wear of 15 is used when the spell is missing from FullSpellDictionary
                        // or its tier is not 1, 2 or 3. Otherwise the config value for tiers 1, 2
                        // or 3 replaces it.
                        int durabilitycost = 15;
                        if (DravoLor.FullSpellDictionary.ContainsKey(spellname))
                        {
                            if (DravoLor.FullSpellDictionary[spellname].Tier == 1)
                            {
                                durabilitycost = DravoLor.config.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER1;
                            }
                            else if (DravoLor.FullSpellDictionary[spellname].Tier == 2)
                            {
                                durabilitycost = DravoLor.config.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER2;
                            }
                            else if (DravoLor.FullSpellDictionary[spellname].Tier == 3)
                            {
                                durabilitycost = DravoLor.config.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER3;
                            }
                        }

                        if (blockentitystationsanctumrm is not null)
                        {
                            //slot 1
                            if (!blockentitystationsanctumrm.inv[0].Empty)
                            {
                                int slotid = 0;
                                ItemStack tosendstack = blockentitystationsanctumrm.inv[slotid].Itemstack;

                                // A grimoire is a candidate only when its item code part at index
                                // 1 equals the selected spell name.
                                if (playerIn2.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(tosendstack.Collectible.FirstCodePart(1)))
                                {
                                    // With more than one attribute, the grimoire's own stored mana
                                    // cost and cast time must equal the player's selected values.
                                    // With one attribute or none, the base cost and cast time from
                                    // FullSpellDictionary are compared in their place.
                                    if (tosendstack.Attributes.Count > 1)
                                    {
                                        // Cast time is compared as an exact float, so 2.5 matches
                                        // only 2.5. When the player lacks the selected-spell
                                        // attributes, the defaults 1 and 1f are compared instead.
                                        if (tosendstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm") == playerIn2.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1)
                                            && tosendstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm") == playerIn2.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                        {
                                            // Checked before wear is applied: with durability 15
                                            // and a wear of 15, the destroyed message and the
                                            // slot-clear packet go out, then DamageItem takes the
                                            // 15. A stack with no durability attribute is read as
                                            // 100.
                                            if (tosendstack.Attributes.GetInt("durability",100) <= durabilitycost)
                                            {
                                                //send destroyed and empty message
                                                SendMessageGrimoireDestroyed(playerIn, tosendstack, slotid);
                                            }

                                            // DamageItem is given the sanctum's own slot, so the
                                            // wear lands on the stored grimoire and not on
                                            // anything the player is holding.
                                            tosendstack.Item.DamageItem(playerIn2.World, playerIn2, blockentitystationsanctumrm.inv[slotid], durabilitycost); //durability here
                                            // Stops after the first worn grimoire, so later slots
                                            // holding the same spell are not touched.
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Base cost and cast time from FullSpellDictionary, looked
                                        // up by the selected spell name, must equal the player's
                                        // selected values for this slot to be worn.
                                        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(playerIn2)].ManaCost == playerIn2.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1) 
                                            && DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(playerIn2)].CastTime == playerIn2.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                        {
                                            if (tosendstack.Attributes.GetInt("durability", 100) <= durabilitycost)
                                            {
                                                //send destroyed and empty message
                                                SendMessageGrimoireDestroyed(playerIn, tosendstack, slotid);
                                            }

                                            tosendstack.Item.DamageItem(playerIn2.World, playerIn2, blockentitystationsanctumrm.inv[slotid], durabilitycost); //durability here
                                            return;
                                        }
                                    }
                                }
                            }

                            //slot 2
                            if (!blockentitystationsanctumrm.inv[1].Empty)
                            {
                                int slotid = 1;
                                ItemStack tosendstack = blockentitystationsanctumrm.inv[slotid].Itemstack;

                                if (playerIn2.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(tosendstack.Collectible.FirstCodePart(1)))
                                {
                                    if (tosendstack.Attributes.Count > 1)
                                    {
                                        if (tosendstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm") == playerIn2.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1)
                                                    && tosendstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm") == playerIn2.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                        {
                                            if (tosendstack.Attributes.GetInt("durability", 100) <= durabilitycost)
                                            {
                                                //send destroyed and empty message
                                                SendMessageGrimoireDestroyed(playerIn, tosendstack, slotid);
                                            }

                                            tosendstack.Item.DamageItem(playerIn2.World, playerIn2, blockentitystationsanctumrm.inv[slotid], durabilitycost); //durability here
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(playerIn2)].ManaCost == playerIn2.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1)
                                                    && DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(playerIn2)].CastTime == playerIn2.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                        {
                                            if (tosendstack.Attributes.GetInt("durability", 100) <= durabilitycost)
                                            {
                                                //send destroyed and empty message
                                                SendMessageGrimoireDestroyed(playerIn, tosendstack, slotid);
                                            }

                                            tosendstack.Item.DamageItem(playerIn2.World, playerIn2, blockentitystationsanctumrm.inv[slotid], durabilitycost); //durability here
                                            return;
                                        }
                                    }
                                }
                            }

                            //slot 3
                            if (!blockentitystationsanctumrm.inv[2].Empty)
                            {
                                int slotid = 2;
                                ItemStack tosendstack = blockentitystationsanctumrm.inv[slotid].Itemstack;

                                if (playerIn2.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(tosendstack.Collectible.FirstCodePart(1)))
                                {
                                    if (tosendstack.Attributes.Count > 1)
                                    {
                                        if (tosendstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm") == playerIn2.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1)
                                                    && tosendstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm") == playerIn2.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                        {
                                            if (tosendstack.Attributes.GetInt("durability", 100) <= durabilitycost)
                                            {
                                                //send destroyed and empty message
                                                SendMessageGrimoireDestroyed(playerIn, tosendstack, slotid);
                                            }

                                            tosendstack.Item.DamageItem(playerIn2.World, playerIn2, blockentitystationsanctumrm.inv[slotid], durabilitycost); //durability here
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(playerIn2)].ManaCost == playerIn2.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1)
                                                    && DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(playerIn2)].CastTime == playerIn2.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                        {
                                            if (tosendstack.Attributes.GetInt("durability", 100) <= durabilitycost)
                                            {
                                                //send destroyed and empty message
                                                SendMessageGrimoireDestroyed(playerIn, tosendstack, slotid);
                                            }

                                            tosendstack.Item.DamageItem(playerIn2.World, playerIn2, blockentitystationsanctumrm.inv[slotid], durabilitycost); //durability here
                                            return;
                                        }
                                    }
                                }
                            }

                            //slot 4
                            if (!blockentitystationsanctumrm.inv[3].Empty)
                            {
                                int slotid = 3;
                                ItemStack tosendstack = blockentitystationsanctumrm.inv[slotid].Itemstack;

                                if (playerIn2.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(tosendstack.Collectible.FirstCodePart(1)))
                                {
                                    if (tosendstack.Attributes.Count > 1)
                                    {
                                        if (tosendstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm") == playerIn2.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1)
                                                    && tosendstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm") == playerIn2.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                        {
                                            if (tosendstack.Attributes.GetInt("durability", 100) <= durabilitycost)
                                            {
                                                //send destroyed and empty message
                                                SendMessageGrimoireDestroyed(playerIn, tosendstack, slotid);
                                            }

                                            tosendstack.Item.DamageItem(playerIn2.World, playerIn2, blockentitystationsanctumrm.inv[slotid], durabilitycost); //durability here
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(playerIn2)].ManaCost == playerIn2.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1)
                                                    && DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(playerIn2)].CastTime == playerIn2.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                        {
                                            if (tosendstack.Attributes.GetInt("durability", 100) <= durabilitycost)
                                            {
                                                //send destroyed and empty message
                                                SendMessageGrimoireDestroyed(playerIn, tosendstack, slotid);
                                            }

                                            tosendstack.Item.DamageItem(playerIn2.World, playerIn2, blockentitystationsanctumrm.inv[slotid], durabilitycost); //durability here
                                            return;
                                        }
                                    }
                                }
                            }

                            //slot 5
                            if (!blockentitystationsanctumrm.inv[4].Empty)
                            {
                                int slotid = 4;
                                ItemStack tosendstack = blockentitystationsanctumrm.inv[slotid].Itemstack;

                                if (playerIn2.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(tosendstack.Collectible.FirstCodePart(1)))
                                {
                                    if (tosendstack.Attributes.Count > 1)
                                    {
                                        if (tosendstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm") == playerIn2.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1)
                                                    && tosendstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm") == playerIn2.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                        {
                                            if (tosendstack.Attributes.GetInt("durability", 100) <= durabilitycost)
                                            {
                                                //send destroyed and empty message
                                                SendMessageGrimoireDestroyed(playerIn, tosendstack, slotid);
                                            }

                                            // Same wear as in the other slots, applied to slot
                                            // index 4.
                                            tosendstack.Item.DamageItem(playerIn2.World, playerIn2, blockentitystationsanctumrm.inv[slotid], durabilitycost); //durability here
                                        }
                                    }
                                    else
                                    {
                                        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(playerIn2)].ManaCost == playerIn2.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1)
                                                    && DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(playerIn2)].CastTime == playerIn2.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                        {
                                            if (tosendstack.Attributes.GetInt("durability", 100) <= durabilitycost)
                                            {
                                                //send destroyed and empty message
                                                SendMessageGrimoireDestroyed(playerIn, tosendstack, slotid);
                                            }

                                            tosendstack.Item.DamageItem(playerIn2.World, playerIn2, blockentitystationsanctumrm.inv[slotid], durabilitycost); //durability here
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tells the player the grimoire was destroyed, sends a packet to empty the sanctum slot,
        /// and wipes the memorized spell for that slot. Slot index n maps to the attribute prefix
        /// for slot n+1, so index 2 clears the slot3 keys. The caller runs this before DamageItem,
        /// so the stack still exists here and its code parts can be read.
        /// </summary>
        protected void SendMessageGrimoireDestroyed(EntityPlayer playerIn, ItemStack grimoiretosocketIn, int slotIn)
        {
            RMUtilities.ServerToPlayerSendMessage(playerIn, "msg-world-grimoirewasdestroyed");

            // The packet carries the grimoire's code part at index 1, the slot index, and the
            // sanctum coordinates from the player's bound position, so it targets the same sanctum
            // that was searched.
            RMHelpers.SendPacketBlockSanctumGrimoireSlotEmptyDeleteSpellInfo(playerIn.World,
                                                                grimoiretosocketIn.Collectible.FirstCodePart(1), //send grimoiretosocket
                                                                slotIn, //slot info
                                                                playerIn.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posx_rm"), //3 pos
                                                                playerIn.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posy_rm"),
                                                                playerIn.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posz_rm"));


            //clear the selected spell and the memorized slot of the removed grimoire
            if (slotIn == 0)
            {
                // The selected spell is reset only when its name equals the grimoire's last code
                // part; a selection of any other spell is kept.
                if (playerIn.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(grimoiretosocketIn.Collectible.LastCodePart()))
                {
                    // The selected spell is reset to the name 'nospell', with its sanctum slot,
                    // mana cost and every float value set to 0.
                    playerIn.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                }

                // The memorized entry for this slot is cleared whether or not it was the selected
                // spell.
                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", "nospell");
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm", 0);
            }
            if(slotIn == 1)
            {
                if (playerIn.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(grimoiretosocketIn.Collectible.LastCodePart()))
                {
                    playerIn.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                }

                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm", "nospell");
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot2-range_rm", 0);
            }
            if(slotIn == 2)
            {
                if (playerIn.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(grimoiretosocketIn.Collectible.LastCodePart()))
                {
                    playerIn.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                }

                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot3-name_rm", "nospell");
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot3-range_rm", 0);
            }
            if(slotIn == 3)
            {
                if (playerIn.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(grimoiretosocketIn.Collectible.LastCodePart()))
                {
                    playerIn.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                }

                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot4-name_rm", "nospell");
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot4-range_rm", 0);
            }
            if(slotIn == 4)
            {
                if (playerIn.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(grimoiretosocketIn.Collectible.LastCodePart()))
                {
                    playerIn.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                }

                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot5-name_rm", "nospell");
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot5-range_rm", 0);
            }
            // Index 5 clears the slot6 keys, following the same n+1 mapping as the other slots.
            if(slotIn == 5)
            {
                if (playerIn.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm").Equals(grimoiretosocketIn.Collectible.LastCodePart()))
                {
                    playerIn.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", "nospell");
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm", 0);
                    playerIn.WatchedAttributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", 0);
                    playerIn.WatchedAttributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", 0);
                }

                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot6-name_rm", "nospell");
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot6-range_rm", 0);
            }
            // Runs after every Set call above, so all cleared values are marked for sync to
            // clients together.
            playerIn.WatchedAttributes.MarkAllDirty();
        }

        /// <summary>
        /// Builds a one-item spell scroll for the selected spell and copies the player's selected
        /// duration, damage, stats, effect and range onto it. The scroll's mana cost is fixed at 0
        /// and its cast time at 4, and the creator's name is recorded on the stack. The attribute
        /// keys match the player's selected-spell keys, so the values carry over under the same
        /// names.
        /// </summary>
        protected void RunCreateSpellcastingLacrima(EntityPlayer playerIn)
        {
            // The item code is 'dravolor:toolspellscroll-' followed by the selected name; a
            // spell named serenity1 gives 'dravolor:toolspellscroll-serenity1'.
            ItemStack createdspellbroochstack = new ItemStack(playerIn.World.GetItem(new AssetLocation("dravolor:toolspellscroll-" + GetSelectedSpellForCasting(playerIn))), 1);
            createdspellbroochstack.Attributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", GetSelectedSpellForCasting(playerIn));
            // Mana cost 0 and cast time 4 are fixed here and are not copied from the player.
            createdspellbroochstack.Attributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
            createdspellbroochstack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 4);
            createdspellbroochstack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", playerIn.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm"));
            createdspellbroochstack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", playerIn.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm"));
            createdspellbroochstack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", playerIn.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm"));
            createdspellbroochstack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", playerIn.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm"));
            createdspellbroochstack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", playerIn.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm"));
            // The creator is stored by the player's display name as returned by GetName.
            createdspellbroochstack.Attributes.SetString("itemstack-attribute-spellscroll-playercreator_rm", playerIn.GetName());

            // The scroll replaces whatever the left hand holds, and only when that slot holds
            // something; with an empty left hand the stack is built but never placed.
            if (!playerIn.LeftHandItemSlot.Empty)
            {
                playerIn.LeftHandItemSlot.Itemstack = createdspellbroochstack;
                // Marks the slot dirty so the swapped stack is synced.
                playerIn.LeftHandItemSlot.MarkDirty();
            }

            // The sound plays only on the server, so it is sent once to players within the
            // 16-block range, at volume 1 and without random pitch.
            if (playerIn.World.Side == EnumAppSide.Server)
            {
                playerIn.World.PlaySoundAt(new AssetLocation("sounds/tool/reinforce"), playerIn.Pos.XYZ.X, playerIn.Pos.XYZ.Y, playerIn.Pos.XYZ.Z, null, false, 16f, 1f);
            }
        }

        /// <summary>
        /// Marks the player as casting with the timer at 0, starts two animations and, on the
        /// server, starts the ring renderer chosen for the selected spell. It is meant to be paired
        /// with StopChannelingRing, which reads the renderer code stored for that player to turn off
        /// the same renderer.
        /// </summary>
        protected void StartChannelingRing(EntityPlayer playerIn)
        {
            // A null player or world makes the call do nothing.
            if (playerIn == null || playerIn.World == null) return;

            // The flag and timer are set before the renderer check, so a spell with no ring still
            // counts as casting.
            SetCastingState(playerIn, true);
            SetCurrentCastTimer(playerIn, 0f);

            // These two animations are the ones StopChannelingRing stops; keep both lists
            // matching.
            playerIn.StartAnimation("sneakidle");
            playerIn.StartAnimation("petlarge");

            EnumCustomMagicRenderers attackingCustomMagicRenderer = GetChannelingRingRenderer(playerIn);
            // When no ring fits, the method returns early and no renderer code is stored for the
            // player.
            if (attackingCustomMagicRenderer == EnumCustomMagicRenderers.none)
            {
                return;
            }

            // Stored per player so that StopChannelingRing can turn off this exact renderer.
            string activeChannelingRendererCode = attackingCustomMagicRenderer.ToString();
            ActiveChannelingRendererCodes[playerIn.EntityId] = activeChannelingRendererCode;

            // The ring is given 3600 seconds, one hour; ending it earlier is left to
            // StopChannelingRing.
            float channelingDurationSeconds = 3600f;

            // Only the server starts the renderer here; on the client this method only sets state
            // and animations.
            if (playerIn.World.Side.IsServer())
            {
                RMHelpers.TryRunCustomMagicRenderers(
                    playerIn.World,
                    playerIn.EntityId,
                    true,
                    channelingDurationSeconds,
                    activeChannelingRendererCode,
                    GetSelectedSpellForCasting(playerIn)
                );
            }
        }

        /// <summary>
        /// Undoes StartChannelingRing. It clears the casting flag, timer and duration, resets the
        /// picking range and stops the animations. It then turns off the renderer on the server and
        /// stops the spellcasting effect on the client, and finally resets the stored renderer
        /// code and disarms the player's recoil.
        /// </summary>
        protected void StopChannelingRing(EntityPlayer playerIn)
        {
            if (playerIn == null || playerIn.World == null) return;

            string activeRendererCode = ActiveChannelingRendererCodes.TryGetValue(playerIn.EntityId, out string storedRendererCode) ? storedRendererCode : EnumCustomMagicRenderers.none.ToString();

            // Zeroes the flag, timer and duration together.
            ClearCurrentCastState(playerIn);

            // Skipped when the entity has no player or no world data.
            if (playerIn.Player?.WorldData != null)
            {
                // The picking range goes back to the game's default whether or not it was changed
                // during the cast.
                playerIn.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
            }

            playerIn.StopAnimation("sneakidle");
            playerIn.StopAnimation("petlarge");

            // server: turn off the channeling renderer started by StartChannelingRing
            if (playerIn.World.Side.IsServer())
            {
                // Passes false with a duration of 0, plus the stored renderer code and the
                // currently selected spell.
                RMHelpers.TryRunCustomMagicRenderers(
                    playerIn.World,
                    playerIn.EntityId,
                    false,
                    0f,
                    activeRendererCode,
                    GetSelectedSpellForCasting(playerIn)
                );
            }

            // client: stop the spellcasting effect attached to this entity
            if (playerIn.World.Side.IsClient())
            {
                // The null-conditional call skips the stop when the mod system is not found.
                var modsystemespellcastingeffectsrm = api.ModLoader.GetModSystem<ModSystemSpellCastingEffectsRM>(true);
                modsystemespellcastingeffectsrm?.StopEffect(
                    playerIn.EntityId,
                    activeRendererCode,
                    GetSelectedSpellForCasting(playerIn)
                );
            }

            // Reset only after both stop calls, so they still receive the active code.
            ActiveChannelingRendererCodes.Remove(playerIn.EntityId);
            RecoilArmedPlayers.Remove(playerIn.EntityId);
        }

        /// <summary>
        /// Picks the channeling ring for the selected spell. Named special spells get a fixed ring.
        /// Any other spell gets a ring name built from the spell's area or single-target kind, its
        /// essence type and its school, tried first with the school and then without. The result is
        /// none when nothing fits.
        /// </summary>
        protected EnumCustomMagicRenderers GetChannelingRingRenderer(EntityPlayer playerIn)
        {
            if (playerIn is null)
            {
                return EnumCustomMagicRenderers.none;
            }

            string selectedSpellName = GetSelectedSpellForCasting(playerIn);
            // Empty, whitespace-only or missing names get no ring.
            if (string.IsNullOrWhiteSpace(selectedSpellName))
            {
                return EnumCustomMagicRenderers.none;
            }

            // Names not in FullSpellDictionary get no ring, even names listed below, because this
            // check runs first.
            if (!DravoLor.FullSpellDictionary.TryGetValue(selectedSpellName, out SpellBase selectedSpell))
            {
                return EnumCustomMagicRenderers.none;
            }

            // Spells with their own channeling rings are matched by name
            // before any element-based lookup.
            if (selectedSpellName.Equals(ESpellNames.transmutation1.ToString()))
            {
                return EnumCustomMagicRenderers.channelingringtransmutation1;
            }
            if (selectedSpellName.Equals(ESpellNames.transmutation2.ToString()))
            {
                return EnumCustomMagicRenderers.channelingringtransmutation2;
            }
            if (selectedSpellName.Equals(ESpellNames.transmutation3.ToString()))
            {
                return EnumCustomMagicRenderers.channelingringtransmutation3;
            }
            if (selectedSpellName.Equals(ESpellNames.serenity1.ToString()))
            {
                return EnumCustomMagicRenderers.channelingringserenity1;
            }
            if (selectedSpellName.Equals(ESpellNames.serenity2.ToString()))
            {
                return EnumCustomMagicRenderers.channelingringserenity2;
            }
            if (selectedSpellName.Equals(ESpellNames.entropy1.ToString()))
            {
                return EnumCustomMagicRenderers.channelingringentropy1;
            }
            if (selectedSpellName.Equals(ESpellNames.summoncompanion1.ToString()))
            {
                return EnumCustomMagicRenderers.channelingringsummoncompanion1;
            }
            if (selectedSpellName.Equals(ESpellNames.recallcompanion1.ToString()))
            {
                return EnumCustomMagicRenderers.channelingringrecallcompanion1;
            }
            if (selectedSpellName.Equals(ESpellNames.dismisscompanion1.ToString()))
            {
                return EnumCustomMagicRenderers.channelingringdismisscompanion1;
            }
            if (selectedSpellName.Equals(ESpellNames.unbindcompanionvessel1.ToString()))
            {
                return EnumCustomMagicRenderers.channelingringunbindcompanionvessel1;
            }

            // Area spells use 'areaofeffect' and all others use 'singletarget'.
            string effectPrefix = selectedSpell.EffectsOtherClosePlayers ? "areaofeffect" : "singletarget";
            string elementToken = selectedSpell.EssenceType?.ToLowerInvariant();
            string schoolToken = selectedSpell.School?.ToLowerInvariant();

            // A spell with no essence type gets no ring. A missing school only drops the school
            // part, because concatenating a null string adds nothing.
            if (string.IsNullOrWhiteSpace(elementToken))
            {
                return EnumCustomMagicRenderers.none;
            }

            // school-qualified ring name first
            string ringNameWithSchool = "channelingring" + effectPrefix + elementToken + schoolToken + "1";
            // TryParse ignores case here, so the lowercased tokens still match enum names written
            // in any case.
            if (Enum.TryParse(ringNameWithSchool, true, out EnumCustomMagicRenderers ritualVariant))
            {
                return ritualVariant;
            }

            // otherwise the ring name without the school
            string ringNameGeneric = "channelingring" + effectPrefix + elementToken + "1";
            if (Enum.TryParse(ringNameGeneric, true, out EnumCustomMagicRenderers genericVariant))
            {
                return genericVariant;
            }

            return EnumCustomMagicRenderers.none;
        }

        /// <summary>
        /// Returns 0 when the player is null or the duration attribute is absent.
        /// </summary>
        protected float GetCurrentCastDuration(EntityPlayer playerIn)
        {
            if (playerIn == null) return 0f;
            return playerIn.WatchedAttributes.GetFloat(CurrentSpellCastDurationTextOnly, 0f);
        }

        /// <summary>
        /// Negative durations are stored as 0, so -2 becomes 0 while 3.5 stays 3.5.
        /// </summary>
        protected void SetCurrentCastDuration(EntityPlayer playerIn, float durationIn)
        {
            if (playerIn == null) return;
            playerIn.WatchedAttributes.SetFloat(CurrentSpellCastDurationTextOnly, Math.Max(durationIn, 0f));
        }

        /// <summary>
        /// Clamps the same way: a negative timer is stored as 0.
        /// </summary>
        protected void SetCurrentCastTimer(EntityPlayer playerIn, float timerIn)
        {
            if (playerIn == null) return;
            playerIn.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, Math.Max(timerIn, 0f));
        }

        /// <summary>
        /// Writes the casting flag that StartChannelingRing sets and ClearCurrentCastState clears.
        /// </summary>
        protected void SetCastingState(EntityPlayer playerIn, bool isCastingIn)
        {
            if (playerIn == null) return;
            playerIn.WatchedAttributes.SetBool(IsCastingSpellTextOnly, isCastingIn);
        }

        /// <summary>
        /// Resets all three casting attributes. StartChannelingRing sets only the flag and timer,
        /// so a duration written with SetCurrentCastDuration is cleared only here.
        /// </summary>
        protected void ClearCurrentCastState(EntityPlayer playerIn)
        {
            if (playerIn == null) return;

            SetCastingState(playerIn, false);
            SetCurrentCastTimer(playerIn, 0f);
            SetCurrentCastDuration(playerIn, 0f);
        }
    }
}
