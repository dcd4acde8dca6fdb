/*
 * Implements a tiered wand item that reads its tier from its item code and casts the player's
 * selected spell through a timed hold. GetHeldItemInfo lists each tier's spells from
 * DravoLor.FullSpellDictionary. OnHeldInteractStart gates a cast, writes the timer, duration
 * and casting flag into the player's watched attributes, then calls the spell's OnCastStart.
 * OnHeldInteractStep rechecks the gates every tick and forwards to OnCastStep, and
 * OnHeldInteractCancel and OnHeldInteractStop clear that state. Only a hold that reaches the
 * stored duration gets OnCastStop, client-side particles at the aimed block and one point of wear.
 * The recoil flag is kept on this item object per player entity id, not on the stack, so Start
 * arms it for that player and Step or Stop consume it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

using dravolor.src.system;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;

namespace dravolor.src.common.item.tool.spellcasting;

/// <summary>
/// Wand whose tier (tier1, tier2 or tier3) comes from its item code and decides both the tooltip
/// contents and which watched attribute holds the selected spell. Costs, the repair amount and the
/// modifier helper are assigned in OnLoaded rather than at construction.
/// </summary>
public class ItemToolProtoWandRM : ItemToolSpellcastingRM
{
    protected string CurrentManaTextOnly {get; } = "entitybehavior-resource-currentmana_rm";
    /// <summary>
    /// Watched-attribute keys, one per wand tier, under which the player's chosen spell name is
    /// stored. GetSelectedSpellForCasting reads the key matching this wand's tier and falls back to
    /// that tier's transmutation spell when the key is absent.
    /// </summary>
    protected string CastingToolCurrentlySelectedWandTier1SpellNameTextOnly {get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm";
    protected string CastingToolCurrentlySelectedWandTier2SpellNameTextOnly {get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm";
    protected string CastingToolCurrentlySelectedWandTier3SpellNameTextOnly {get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm";
    public static string NAME { get; } = "ItemToolProtoWandRM";
    /// <summary>
    /// Per-tier soulbound mana costs. They hold zero until OnLoaded assigns the fixed values 10,
    /// 70, 120 and 160.
    /// </summary>
    int SoulboundManaCostInert { get; set; }
    int SoulboundManaCostTier1 { get; set; }
    int SoulboundManaCostTier2 { get; set; }
    int SoulboundManaCostTier3 { get; set; }
    /// <summary>
    /// Element name for the left-hand slot, stored as the string form of an EnumMagicElement value;
    /// OnLoaded sets it to the none element.
    /// </summary>
    public string LeftHandSlotElement { get; set; }
    /// <summary>
    /// Static particle template shared by every instance of this class, so a change to its fields
    /// is seen by all wands. It starts as opaque light grey cubes with zero position and velocity
    /// vectors.
    /// </summary>
    public static SimpleParticleProperties spiral = new(
        1, 1,
        ColorUtil.ColorFromRgba(220, 220, 220, 255),
        new Vec3d(), // min pos
        new Vec3d(), // max pos
        new Vec3f(),
        new Vec3f(),
        1f,
        1f,
        1f,// size evolve
        1f, EnumParticleModel.Cube
        );
    /// <summary>
    /// Empty constructor: every setting is assigned in OnLoaded, so values read before the item is
    /// loaded are still the type defaults.
    /// </summary>
    public ItemToolProtoWandRM()
    {
    }

    /// <summary>
    /// Runs when the item is loaded on a side. base.OnLoaded is called first, so the inherited
    /// setup exists before this class assigns its costs, repair amount and modifier helper.
    /// </summary>
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // The cast yields null on the server, because only the client is given an ICoreClientAPI,
        // so anything using capi has to run client-side.
        capi = api as ICoreClientAPI;
        
        SoulboundManaCostInert = 10;
        SoulboundManaCostTier1 = 70;
        SoulboundManaCostTier2 = 120;
        SoulboundManaCostTier3 = 160;
        // Durability restored by one repair craft. OnCreatedByCrafting adds this amount and caps
        // the sum at the maximum durability.
        RepairCost = 50;
        LeftHandSlotElement = EnumMagicElement.none.ToString();

        ParticleSystem.InitEntityParticles();
        // Fresh modifier helper. OnHeldInteractStart calls it to derive the adjusted cast time, so
        // it has to exist before the first cast.
        SpellcastingModifiersRM = new();
    }
    /// <summary>
    /// Builds the tooltip text. On the client, a player whose magic is not unlocked gets a refusal
    /// line and the base info only. An unlocked player gets the wand's description and then, for
    /// its tier, each spell's name, description and nonzero stats from FullSpellDictionary. On the
    /// server neither client block runs, so only the trailing spacer and the base info are added.
    /// </summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string firstPart = inSlot.Itemstack.Collectible.FirstCodePart(0);
        // Third dash-separated part of the code path, compared below against tier1, tier2 and
        // tier3. Any other value prints no spell section.
        string secondPart = inSlot.Itemstack.Collectible.FirstCodePart(2);
        string firstSpell = ESpellNames.transmutation1.ToString();

        // Early exit for players without magic unlocked, read through a literal attribute key. The
        // base info is still appended before returning, so the standard tooltip lines remain.
        if (world.Side.IsClient())
        {
            if (!(((ICoreClientAPI)api).World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false)))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                // A single space passed through Lang.Get serves as a blank spacer line between
                // sections.
                dsc.AppendLine(Lang.Get(" "));
                base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                return;
            }
        }

        if (api.World.Side.IsClient())
        {
            // Requires the unlock attribute to both exist and be true. A missing attribute reads
            // as locked and falls to the else branch, which prints the same refusal message.
            if (((ICoreClientAPI)api).World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && ((ICoreClientAPI)api).World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                // Wand description key built from code parts 0 and 2. For a code path such as
                // a-b-tier2 this looks up dravolor:tooltip-item-a-tier2.
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{firstPart}-{secondPart}"));
                dsc.AppendLine(Lang.Get(" "));

                
                // Tier 1 shows only transmutation1. A spell block is skipped entirely when its
                // name is not a key in FullSpellDictionary. The mana, cast time and damage lines
                // appear only for values above zero, so a spell with zero cost shows no cost line
                // at all.
                if (secondPart.Equals("tier1"))
                {
                    string firstSpellName = ESpellNames.transmutation1.ToString();
                    if (DravoLor.FullSpellDictionary.ContainsKey(firstSpellName))
                    {
                        SpellBase firstSpellBase = DravoLor.FullSpellDictionary[firstSpellName];
                        dsc.AppendLine($"Spell: " + Lang.Get($"dravolor:item-grimoire-{firstSpellBase.Id}"));
                        dsc.AppendLine($"<font color=\"#99c9f9\">" + Lang.Get($"dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(firstSpellBase.Description) + "</font>");
                        if (firstSpellBase.ManaCost > 0)
                        {
                            // Unlike the neighbouring lines, the cost text and its colour markup
                            // are written inline with the cost already interpolated, not taken
                            // from a named language entry.
                            dsc.AppendLine(Lang.Get($"<font color=\"#99c9f9\">• Mana cost: </font>{firstSpellBase.ManaCost}"));
                        }
                        if (firstSpellBase.CastTime > 0)
                        {
                            // The cast time is passed as a format argument to the language entry,
                            // and a literal s for seconds is appended after it.
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-grimoire-casttime", firstSpellBase.CastTime) + "s");
                        }
                        if (firstSpellBase.Damage > 0)
                        {
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-grimoire-damage", firstSpellBase.Damage));
                        }
                    }
                }
                // Tier 2 lists transmutation2 and then serenity1 after a spacer. The serenity
                // block has no damage line, so its damage is never shown even when it is above
                // zero.
                if (secondPart.Equals("tier2"))
                {
                    string secondSpellName = ESpellNames.transmutation2.ToString();
                    if (DravoLor.FullSpellDictionary.ContainsKey(secondSpellName))
                    {
                        SpellBase secondSpellBase = DravoLor.FullSpellDictionary[secondSpellName];
                        dsc.AppendLine($"Spell: " + Lang.Get($"dravolor:item-grimoire-{secondSpellBase.Id}"));
                        dsc.AppendLine($"<font color=\"#99c9f9\">" + Lang.Get($"dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(secondSpellBase.Description) + "</font>");
                        if (secondSpellBase.ManaCost > 0)
                        {
                            dsc.AppendLine(Lang.Get($"<font color=\"#99c9f9\">• Mana cost: </font>{secondSpellBase.ManaCost}"));
                        }
                        if (secondSpellBase.CastTime > 0)
                        {
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-grimoire-casttime", secondSpellBase.CastTime) + "s");
                        }
                        if (secondSpellBase.Damage > 0)
                        {
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-grimoire-damage", secondSpellBase.Damage));
                        }
                    }
                    dsc.AppendLine($" ");
                    string prismEmanationSpellName = ESpellNames.serenity1.ToString();
                    if (DravoLor.FullSpellDictionary.ContainsKey(prismEmanationSpellName))
                    {
                        SpellBase basePrismEmanationSpell = DravoLor.FullSpellDictionary[prismEmanationSpellName];
                        dsc.AppendLine($"Spell: " + Lang.Get($"dravolor:item-grimoire-{basePrismEmanationSpell.Id}"));
                        dsc.AppendLine($"<font color=\"#99c9f9\">" + Lang.Get($"dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(basePrismEmanationSpell.Description) + "</font>");
                        if (basePrismEmanationSpell.ManaCost > 0)
                        {
                            dsc.AppendLine(Lang.Get($"<font color=\"#99c9f9\">• Mana cost: </font>{basePrismEmanationSpell.ManaCost}"));
                        }
                        if (basePrismEmanationSpell.CastTime > 0)
                        {
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-grimoire-casttime", basePrismEmanationSpell.CastTime) + "s");
                        }
                    }
                }
                // Tier 3 lists transmutation3, serenity2 and entropy1, separated by spacers. Only
                // the first of the three prints a damage line.
                if (secondPart.Equals("tier3"))
                {
                    string thirdSpellName = ESpellNames.transmutation3.ToString();
                    if (DravoLor.FullSpellDictionary.ContainsKey(thirdSpellName))
                    {
                        SpellBase thirdSpellBase = DravoLor.FullSpellDictionary[thirdSpellName];
                        dsc.AppendLine($"Spell: " + Lang.Get($"dravolor:item-grimoire-{thirdSpellBase.Id}"));
                        dsc.AppendLine($"<font color=\"#99c9f9\">" + Lang.Get($"dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(thirdSpellBase.Description) + "</font>");
                        if (thirdSpellBase.ManaCost > 0)
                        {
                            dsc.AppendLine(Lang.Get($"<font color=\"#99c9f9\">• Mana cost: </font>{thirdSpellBase.ManaCost}"));
                        }
                        if (thirdSpellBase.CastTime > 0)
                        {
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-grimoire-casttime", thirdSpellBase.CastTime) + "s");
                        }
                        if (thirdSpellBase.Damage > 0)
                        {
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-grimoire-damage", thirdSpellBase.Damage));
                        }
                    }
                    dsc.AppendLine($" ");
                    string prismEmanationSpellName = ESpellNames.serenity2.ToString();
                    if (DravoLor.FullSpellDictionary.ContainsKey(prismEmanationSpellName))
                    {
                        SpellBase basePrismEmanationSpell = DravoLor.FullSpellDictionary[prismEmanationSpellName];
                        dsc.AppendLine($"Spell: " + Lang.Get($"dravolor:item-grimoire-{basePrismEmanationSpell.Id}"));
                        dsc.AppendLine($"<font color=\"#99c9f9\">" + Lang.Get($"dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(basePrismEmanationSpell.Description) + "</font>");
                        if (basePrismEmanationSpell.ManaCost > 0)
                        {
                            dsc.AppendLine(Lang.Get($"<font color=\"#99c9f9\">• Mana cost: </font>{basePrismEmanationSpell.ManaCost}"));
                        }
                        if (basePrismEmanationSpell.CastTime > 0)
                        {
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-grimoire-casttime", basePrismEmanationSpell.CastTime) + "s");
                        }
                    }
                    dsc.AppendLine($" ");
                    string lightningBoltSpellName = ESpellNames.entropy1.ToString();
                    if (DravoLor.FullSpellDictionary.ContainsKey(lightningBoltSpellName))
                    {
                        SpellBase firstSpellBase = DravoLor.FullSpellDictionary[lightningBoltSpellName];
                        dsc.AppendLine($"Spell: " + Lang.Get($"dravolor:item-grimoire-{firstSpellBase.Id}"));
                        dsc.AppendLine($"<font color=\"#99c9f9\">" + Lang.Get($"dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(firstSpellBase.Description) + "</font>");
                        if (firstSpellBase.ManaCost > 0)
                        {
                            dsc.AppendLine(Lang.Get($"<font color=\"#99c9f9\">• Mana cost: </font>{firstSpellBase.ManaCost}"));
                        }
                        if (firstSpellBase.CastTime > 0)
                        {
                            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-grimoire-casttime", firstSpellBase.CastTime) + "s");
                        }
                    }
                }

            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
        }
        // Runs on both sides and for every tier, so the base tooltip always follows a spacer line.
        dsc.AppendLine(Lang.Get(" "));
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    /// <summary>
    /// Adds a select-spell hint, bound to no mouse button, ahead of the base interactions. Stacks
    /// whose code path contains -stick, -bamboostakes or -bone get only the base help.
    /// </summary>
    public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
    {
        string firstPart = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string secondPart = inSlot.Itemstack.Collectible.FirstCodePart(1);

        if (inSlot.Itemstack.Collectible.Code.Path.Contains("-stick") || inSlot.Itemstack.Collectible.Code.Path.Contains("-bamboostakes") || inSlot.Itemstack.Collectible.Code.Path.Contains("-bone"))
        {
            // An empty array with the base help appended, so these variants show the base
            // interactions unchanged.
            return new WorldInteraction[0].Append(base.GetHeldInteractionHelp(inSlot));
        }
            

        return new WorldInteraction[]
        {
            new WorldInteraction
            {
                ActionLangCode = "dravolor:heldinteraction-world-selectspell",
                MouseButton = EnumMouseButton.None
            }
        }.Append(base.GetHeldInteractionHelp(inSlot));
    }
    /// <summary>
    /// Begins a cast. The gates run in a fixed order: first event only, a non-null entity, magic
    /// unlocked, not floor sitting, a player, no global cooldown, not silenced, a spell selected,
    /// that spell not disabled, and enough mana. Only after all of them pass are the cast
    /// attributes written and the spell's OnCastStart called. Every early return leaves handling as
    /// the base handler set it.
    /// </summary>
    public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        // The base handler runs before any gate, so its effect happens even when the cast is then
        // refused.
        base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);

        // Only the first event of a hold starts a cast; later events repeat no checks and send no
        // messages.
        if (!firstEvent) return;
        if (byEntity == null) return;

        // True when the unlock attribute is missing or false, so a player without the attribute is
        // treated as locked.
        if (!(byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly)) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !(byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))))
        {
            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
            base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            return;
        }

        if (byEntity.Controls.FloorSitting) return;

        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;

            // An active global cooldown rejects the cast silently, unlike silence below, which
            // tells the player.
            if (StatusEffects.IsEffectActive(player, ESpellNames.globalcooldown.ToString()))
            {
                return;
            }
            if (StatusEffects.IsEffectActive(player, ESpellNames.silence.ToString()))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-youaresilenced");
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }

            if (player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                {
                    // GetSelectedSpellForCasting also returns nospell for a wand whose code path
                    // has no tier, so such a wand always stops here with the no-spell message.
                    if (GetSelectedSpellForCasting((EntityPlayer)byEntity).Equals(ESpellNames.nospell.ToString()))
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-nospellselected");
                        return;
                    }

                    // A spell is blocked only when it appears in DisabledSpellStatusDictionary
                    // with the value false. Spells missing from the dictionary, or mapped to true,
                    // pass.
                    foreach (KeyValuePair<string, bool> kvp in DravoLor.DisabledSpellStatusDictionary)
                    {
                        if (GetSelectedSpellForCasting(player).Equals(kvp.Key))
                        {
                            if (!(kvp.Value))
                            {
                                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisspellhasbeendisabled");
                                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                                return;
                            }
                        }
                    }

                    // Mana is checked here and again on every step, so mana lost during the hold
                    // also ends the cast.
                    if (CheckAvailableMana(player) == false)
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-insufficientmana");
                        return;
                    }

                    // Cast time after the caster's modifiers, clamped at zero so that a reduction
                    // larger than the base time cannot go negative. For example, an adjusted value
                    // of -0.3 becomes 0, and OnHeldInteractStep then returns false on its first
                    // call because the duration is not above zero.
                    float adjustedCastTime = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(player, GetSelectedSpellForCasting(player));
                    adjustedCastTime = Math.Max(adjustedCastTime, 0);

                    // Resets the timer and stores the new duration and casting flag before the
                    // spell starts. The spell's OnCastStart and any reader of these attributes
                    // therefore see this cast's values.
                    SetCurrentCastTimer(player, 0f);
                    SetCurrentCastDuration(player, adjustedCastTime);
                    SetCastingState(player, true);
                    player.WatchedAttributes.SetBool(CastNaturallyCompletedTextOnly, false);
                    // On the server, the four paths are marked dirty so the changed watched
                    // attributes are sent to clients.
                    if (player.World.Side.IsServer())
                    {
                        player.WatchedAttributes.MarkPathDirty(CurrentSpellCastTimerTextOnly);
                        player.WatchedAttributes.MarkPathDirty(CurrentSpellCastDurationTextOnly);
                        player.WatchedAttributes.MarkPathDirty(IsCastingSpellTextOnly);
                        player.WatchedAttributes.MarkPathDirty(CastNaturallyCompletedTextOnly);
                    }

                    // An active recoil effect arms the recoil flag for this player. OnHeldInteractStep
                    // fires the recoil hit once the hold passes one second.
                    if (StatusEffects.IsEffectActive(player, ESpellNames.recoil.ToString()))
                    {
                        RecoilArmedPlayers.Add(player.EntityId);
                    }

                    StartChannelingRing(player);
                    // The selected name indexes FullSpellDictionary directly, so it must be a key
                    // there. The spell receives three false flags, the adjusted cast time and its
                    // own name.
                    DravoLor.FullSpellDictionary[GetSelectedSpellForCasting((EntityPlayer)byEntity)].OnCastStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling, false, false, false, adjustedCastTime, GetSelectedSpellForCasting((EntityPlayer)byEntity));

                    // PreventDefault marks the interaction as handled by this item, so the hold
                    // continues with OnHeldInteractStep calls.
                    handling = EnumHandHandling.PreventDefault;                
                    return;
                }
            }
        }
        // Reached for entities that are not players, which never start a cast.
        handling = EnumHandHandling.NotHandled;
    }
    /// <summary>
    /// Called each tick during the hold; returning true keeps the cast going and false ends it.
    /// Every interrupt path stops the channeling ring before returning. The timer is advanced and
    /// the spell stepped only after all checks pass.
    /// </summary>
    public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null) return false;

        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;

            float currentcastduration = GetCurrentCastDuration(player);
            bool currentcastingstate = player.WatchedAttributes.GetBool(IsCastingSpellTextOnly, false);

            // No stored duration, or one clamped to zero, ends the hold at once.
            if (currentcastduration <= 0) return false;

            // Cooldown, floor sitting and silence are rechecked every tick, because any of them
            // can begin after the cast started.
            if (StatusEffects.IsEffectActive(player, ESpellNames.globalcooldown.ToString()))
            {
                StopChannelingRing(player);
                return false;
            }

            if (byEntity.Controls.FloorSitting)
            {
                StopChannelingRing(player);
                return false;
            }
            if (StatusEffects.IsEffectActive(player, ESpellNames.silence.ToString()))
            {
                StopChannelingRing(player);
                return false;
            }

            string currentspell = GetSelectedSpellForCasting(player);
            SpellBase spell = DravoLor.FullSpellDictionary[currentspell];
            // Spells flagged MoveWhileCasting ignore movement. For any other spell, movement or
            // jump input interrupts the cast and tells the player.
            if (spell.MoveWhileCasting == false && (player.Controls.TriesToMove || player.Controls.Jump))
            {
                StopChannelingRing(player);
                RMUtilities.ServerToPlayerSendMessage(player, "msg-world-spellinterrupted");
                return false;
            }
            if (CheckAvailableMana(player) == false)
            {
                StopChannelingRing(player);
                return false;
            }
            
            // Recoil strikes only after more than one second of holding. The flag is cleared
            // before the damage so that one arming gives one hit. The damage source sits a quarter
            // block ahead of and two blocks below the player, with knockback 1.5, and 0.25 damage
            // is dealt before the hold ends.
            if (RecoilArmedPlayers.Contains(player.EntityId) && secondsUsed > 1f)
            {
                EntityPos aheadpos = player.Pos.AheadCopy(0.25f);
                DamageSource recoilsource = new() {
                    Source = EnumDamageSource.Block,
                    Type = EnumDamageType.Injury,
                    SourcePos = aheadpos.XYZ.Add(0, -2, 0),
                    KnockbackStrength = 1.5f
                };
                RecoilArmedPlayers.Remove(player.EntityId);
                player.ReceiveDamage(recoilsource, 0.25f);
                StopChannelingRing(player);
                return false;
            }

            // The stored timer is capped at the duration. With a 2.5 second duration and 3.1
            // seconds held, 2.5 is stored. The hold itself continues past the duration, and the
            // spell completes in OnHeldInteractStop.
            SetCurrentCastTimer(player, Math.Min(secondsUsed, currentcastduration));
            // The spell's step runs every tick, including after the duration has been reached.
            DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].OnCastStep(secondsUsed, slot, byEntity, blockSel, entitySel, false, false, false);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Decides whether a hold may be cancelled, returning true to allow it. A mouse release returns
    /// straight away, without the cleanup in the else branch; OnHeldInteractStop clears the cast
    /// state and decides whether the spell completes. Any other cancel reason runs the full cancel
    /// path here.
    /// </summary>
    public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
    {
        if (byEntity == null) return false;

        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;
            string spellname = GetSelectedSpellForCasting(player);
            SpellBase spell = DravoLor.FullSpellDictionary[spellname];
            float currentcastduration = GetCurrentCastDuration(player);
            var IsCastCanceledByPlayer = cancelReason == EnumItemUseCancelReason.ReleasedMouse;
            // Spells that allow movement refuse cancellation for every reason except releasing the
            // mouse.
            if (spell.MoveWhileCasting == true && cancelReason != EnumItemUseCancelReason.ReleasedMouse) return false;

            // A release before the stored duration tells the player the cast was stopped. A
            // release at or after it sends no message, since OnHeldInteractStop may then complete
            // the cast.
            if (IsCastCanceledByPlayer == true && secondsUsed < currentcastduration)
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcastingstopped");
            }
            if (IsCastCanceledByPlayer)
            {
                return true;
            }
            else
            {
                // Only the client sends the cancel packet, carrying the player.
                if (player.World.Side.IsClient())
                {
                    RMHelpers.SendPacketSpellCastCancelled(player.World, player);
                }

                StopChannelingRing(player);
                
                // The picking range is reset to the game default on every ending path: here, in
                // OnHeldInteractStop and in OnHeldAttackStart.
                player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                // Start, step and stop pass false for the three flags, but cancel forwards the
                // inherited IsInsideOfPrism values instead.
                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].OnCastCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason, IsInsideOfPrismOfEmanation, IsInsideOfPrismOfMagnification, IsInsideOfPrismOfDuplication);
                return true;
            }
        }
        return true;
    }
    /// <summary>
    /// Ends a hold. Cleanup always runs first: ring, picking range, cast state and recoil flag.
    /// A caster moving with a spell that forbids it, or a release before the duration, then
    /// returns with no cast. Otherwise the spell completes, with particles, OnCastStop and item
    /// wear.
    /// </summary>
    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null) return;

        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;
            string spellname = GetSelectedSpellForCasting(player);
            SpellBase spell = DravoLor.FullSpellDictionary[spellname];
            float currentcastduration = GetCurrentCastDuration(player);
            // Movement input sampled at release time, used below to deny completion to spells that
            // forbid movement.
            bool checkCanPlayerMove = player.Controls.TriesToMove || player.Controls.Jump;
            StopChannelingRing(player);
            player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
            // The cast state is cleared before the outcome is chosen; the duration needed below
            // was read into a local first.
            ClearCurrentCastState(player);

            // For a 2.0 second duration: moving at release gives no cast for a spell that forbids
            // movement, and standing still while releasing at 1.4 seconds also gives no cast.
            // Releasing at 2.3 seconds completes it.
            if ((spell.MoveWhileCasting == false && (checkCanPlayerMove)) || secondsUsed < currentcastduration)
            {
                return;
            }
            else
            {
                string spellSelectedName = GetSelectedSpellForCasting(player);

                //Vars for affecting clients spell selection color/'element'
                int r = 0;
                int g = 0;
                int b = 0;
                int a = 0;
                // Transmutation colours are rolled at random for each cast and converted to HSV
                // for the particle helpers.
                if (GetSelectedSpellForCasting(player).Equals(ESpellNames.transmutation1.ToString()))
                {
                    r = 20 + api.World.Rand.Next(125);
                    g = 180 + api.World.Rand.Next(80);
                    b = 210 + api.World.Rand.Next(40);
                    a = 220 + api.World.Rand.Next(35);
                    int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
                    // Particles are drawn only when the trace finds no entity within
                    // TRANSMUTATION1_BASE_RANGE along the view. With an entity in line, the colour
                    // values are rolled again and no particles are spawned here.
                    Entity preview = RayTraceDestinationSelectedEntityAgent(player, DravoLor.configSpell.TRANSMUTATION1_BASE_RANGE);

                    if (preview != null)
                    {
                        r = 180 + api.World.Rand.Next(50);
                        g = api.World.Rand.Next(1);
                        b = 20 + api.World.Rand.Next(40);
                        a = 220 + api.World.Rand.Next(35);
                    }
                    else
                    {
                        // Tier 1 visual: 30 particles on a shell of radius 0.9 and 60 on a shell
                        // of radius 0.85 around the aimed block.
                        TrySpawnSphereSelectParticlesOuterShellTier1(player, 30, true, hsv[0], hsv[1], hsv[2], a, 0.9f);
                        TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier1(player, 60, true, hsv[0], hsv[1], hsv[2], a, 0.85f);
                    }
                }
                if (GetSelectedSpellForCasting(player).Equals(ESpellNames.transmutation2.ToString()))
                {
                    r = 20 + api.World.Rand.Next(125);
                    g = 180 + api.World.Rand.Next(80);
                    b = 210 + api.World.Rand.Next(40);
                    a = 220 + api.World.Rand.Next(35);
                    int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
                    Entity preview = RayTraceDestinationSelectedEntityAgent(player, DravoLor.configSpell.TRANSMUTATION1_BASE_RANGE);

                    if (preview == null)
                    {
                        // Tier 2 visual: 100 and 350 particles on shells of radius 1.85, drawn
                        // only when no entity is found.
                        TrySpawnSphereSelectParticlesOuterShellTier2(player, 100, true, hsv[0], hsv[1], hsv[2], a, 1.85f);
                        TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier2(player, 350, true, hsv[0], hsv[1], hsv[2], a, 1.85f);
                    }
                }
                if (GetSelectedSpellForCasting(player).Equals(ESpellNames.transmutation3.ToString()))
                {
                    r = 20 + api.World.Rand.Next(125);
                    g = 180 + api.World.Rand.Next(80);
                    b = 210 + api.World.Rand.Next(40);
                    a = 220 + api.World.Rand.Next(35);
                    int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
                    Entity preview = RayTraceDestinationSelectedEntityAgent(player, DravoLor.configSpell.TRANSMUTATION1_BASE_RANGE);

                    if (preview == null)
                    {
                        // Tier 3 visual: 150 particles at radius 2.95 and 500 at 2.85, the largest
                        // shells of the three tiers.
                        TrySpawnSphereSelectParticlesOuterShellTier3(player, 150, true, hsv[0], hsv[1], hsv[2], a, 2.95f);
                        TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier3(player, 500, true, hsv[0], hsv[1], hsv[2], a, 2.85f);
                    }
                }
                // Both serenity spells draw 250 particles at radius 1.75 without any entity check.
                // Unlike transmutation, the colour passed in is kept for every particle.
                if (GetSelectedSpellForCasting(player).Equals(ESpellNames.serenity1.ToString()))
                {
                    r = 220 + api.World.Rand.Next(25);
                    g = 200 + api.World.Rand.Next(25);
                    b = 130 + api.World.Rand.Next(5);
                    a = 220 + api.World.Rand.Next(35);
                    int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

                    TrySpawnSphereSelectParticlesOuterShellStationaryTier3(player, 250, true, hsv[0], hsv[1], hsv[2], a, 1.75f);
                }
                if (GetSelectedSpellForCasting(player).Equals(ESpellNames.serenity2.ToString()))
                {
                    r = 220 + api.World.Rand.Next(25);
                    g = 200 + api.World.Rand.Next(25);
                    b = 130 + api.World.Rand.Next(5);
                    a = 220 + api.World.Rand.Next(35);
                    int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

                    TrySpawnSphereSelectParticlesOuterShellStationaryTier3(player, 250, true, hsv[0], hsv[1], hsv[2], a, 1.75f);
                }

                // Completion reaches the spell with false flags, zero and false. The particle
                // helpers above exit early on the server, so only the client draws them.
                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].OnCastStop(secondsUsed, slot, byEntity, blockSel, entitySel, false, false, false, 0, false);

                // Wear is applied on the server only and skipped in creative mode: one durability
                // point per completed cast. The slot is then marked dirty so the change is synced.
                if (player.World.Side.IsServer())
                {
                    if (player.Player.WorldData.CurrentGameMode != EnumGameMode.Creative)
                    {
                        slot.Itemstack.Collectible.DamageItem(byEntity.World, byEntity, slot, 1, true);
                        slot.MarkDirty();
                    }
                }
                return;
            }
        }
    }
    ///<remarks>
    /// Overriding this + virtual from collectable to avoid *spamming* behaviors,
    /// and to 'optionally' choose a 'OnHeldInteractStart->selectedspell' instead
    ///</remarks>
    public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
    {
        // For players, stops the sneakidle and petlarge animations and resets the picking range.
        // Handling is set to PreventDefault for every entity, so the default attack never runs
        // with this item.
        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;

            byEntity.StopAnimation("sneakidle");
            byEntity.StopAnimation("petlarge");
            player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
        }
        handling = EnumHandHandling.PreventDefault;
        return;
    }
    /// <summary>
    /// Returning false leaves ingredient consumption to the standard grid-crafting logic.
    /// </summary>
    public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
    {
        return false;
    }
    /// <summary>
    /// Empty override: nothing runs when this item is picked up, not even the base handler.
    /// </summary>
    public override void OnCollected(ItemStack stack, Entity entity)
    {
    }
    /// <summary>
    /// Adjusts durability after crafting. Preview output in a DummySlot is left alone, and only
    /// recipes whose name path contains repair change anything. RepairCost is then added, capped at
    /// the maximum. With a maximum of 300, durability 280 becomes 300 because 330 would exceed it,
    /// and durability 100 becomes 150.
    /// </summary>
    public override void OnCreatedByCrafting(ItemSlot[] inSlots, ItemSlot outputSlot, IRecipeBase byRecipe)
    {
        if (outputSlot is DummySlot)
        {
            return;
        }

        if (byRecipe.Name.Path.Contains("repair"))
        {
            int currentdurability = outputSlot.Itemstack.Collectible.GetRemainingDurability(outputSlot.Itemstack);
            int maxdurability = GetMaxDurability(outputSlot.Itemstack);
            if (currentdurability < maxdurability)
            {
                // When the sum would pass the maximum, the stored value is set to the maximum. A
                // stack already at full durability fails the check above and is not changed.
                if (currentdurability + RepairCost > maxdurability)
                {
                    outputSlot.Itemstack.Attributes.SetInt("durability", maxdurability);
                }
                else
                {
                    // Adds RepairCost to the stored durability attribute, which was just reported
                    // as below the maximum.
                    outputSlot.Itemstack.Attributes.SetInt("durability", RepairCost + outputSlot.Itemstack.Attributes.GetInt("durability", 0));
                }
            }
        }
    }

    /// <summary>
    /// Returns colour-marked text for the damage after the caster's stat modifiers. The blended
    /// generic modifier plus the stat for the spell's essence (light, neutral or dark, of which at
    /// most one matches) is reduced by one and multiplied by the damage. With damage 4 and a summed
    /// modifier of 2.5, 4 × 1.5 gives 6.0, shown in green because it exceeds 4. A result below the
    /// input is orange, and an equal one keeps the neutral colour.
    /// </summary>
    protected string ApplyDamageModifiers(EntityPlayer player, float damage)
    {
        float newDamage = damage;

        float genericDamageModifier = player.Stats.GetBlended("genericmodifierdamage");
        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.light.ToString()))
        {
            float valueLight = player.Stats.GetBlended("lightattackdamagemodifier");
            genericDamageModifier += valueLight;
        }
        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
        {
            float valueneutral = player.Stats.GetBlended("neutralattackdamagemodifier");
            genericDamageModifier += valueneutral;
        }
        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
        {
            float valuedark = player.Stats.GetBlended("darkattackdamagemodifier");
            genericDamageModifier += valuedark;
        }

        newDamage = newDamage * (genericDamageModifier - 1);
        string damageUpdateMessage = "<font color=\"#e4d9ca\">";
        if (newDamage > damage)
        {
            damageUpdateMessage = "<font color=\"#00ff9b\">";
        }
        if (newDamage < damage)
        {
            damageUpdateMessage = "<font color=\"#ff6a00\">";
        }
        // Formatted to one decimal place and closed with the font tag opened above.
        damageUpdateMessage = damageUpdateMessage + $"{newDamage.ToString("0.0")}" + "</font>";
        return damageUpdateMessage;
    }
    /// <summary>
    /// Uses the same modifier scheme as ApplyDamageModifiers but with the duration stats, then
    /// formats the result as hours, minutes and seconds inside the chosen colour tag. A result at
    /// or below zero gives 0s. For maxduration 100 and a summed modifier of 2.0, 100 × 1.0 is 100
    /// seconds. That prints as 1m 40s in the neutral colour, since it equals the input.
    /// </summary>
    public string GetRemainingTime(EntityPlayer player, float maxduration)
    {
        float newDuration = maxduration;

        float genericDurationModifier = player.Stats.GetBlended("genericmodifierduration");
        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.light.ToString()))
        {
            float valueLight = player.Stats.GetBlended("lightbuffdurationmodifier");
            genericDurationModifier += valueLight;
        }
        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
        {
            float valueneutral = player.Stats.GetBlended("neutralbuffdurationmodifier");
            genericDurationModifier += valueneutral;
        }
        if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
        {
            float valuedark = player.Stats.GetBlended("darkbuffdurationmodifier");
            genericDurationModifier += valuedark;
        }

        newDuration = newDuration * (genericDurationModifier - 1);
        string durationUpdateMessage = "<font color=\"#e4d9ca\">";
        if (newDuration > maxduration)
        {
            durationUpdateMessage = "<font color=\"#00ff9b\">";
        }
        if (newDuration < maxduration)
        {
            durationUpdateMessage = "<font color=\"#ff6a00\">";
        }

        float ms = newDuration * 1000;
        if (ms <= 0)
        {
            return durationUpdateMessage + "0s</font>";
        }

        // Hours, Minutes and Seconds are TimeSpan components, so whole days are not shown and
        // milliseconds are dropped; 90.6 seconds prints as 1m 30s.
        TimeSpan t  = TimeSpan.FromMilliseconds(ms);
        if (t.Hours > 9)
        {
            // From ten hours up, hours are padded to two digits; below that they use one digit.
            // Minutes and seconds always use two digits once hours are shown.
            return durationUpdateMessage + $"{t.Hours:D2}h {t.Minutes:D2}m {t.Seconds:D2}s</font>";
        }
        else if (t.Hours > 0)
        {
            return durationUpdateMessage + $"{t.Hours:D1}h {t.Minutes:D2}m {t.Seconds:D2}s</font>";
        }
        else if (t.Minutes > 9)
        {
            if (t.Seconds > 0)
            {
                return durationUpdateMessage + $"{t.Minutes:D1}m {t.Seconds:D2}s</font>";
            }
            else
            {
                return durationUpdateMessage + $"{t.Minutes:D1}m</font>";
            }
        }
        else if (t.Minutes > 0)
        {
            if (t.Seconds > 0)
            {
                return durationUpdateMessage + $"{t.Minutes:D1}m {t.Seconds:D2}s</font>";
            }
            else
            {
                return durationUpdateMessage + $"{t.Minutes:D1}m</font>";
            }
        }
        else if (t.Seconds > 9)
        {
            // Under a minute only seconds are shown, for example 7s or 42s.
            return durationUpdateMessage + $"{t.Seconds:D2}s</font>";
        }
        else
        {
            return durationUpdateMessage + $"{t.Seconds:D1}s</font>";
        }
    }
    /// <summary>
    /// Finds the block the entity is aiming at within maxDist, starting at its eye position and
    /// following its pitch and yaw. If the trace hits no block, the point maxDist ahead along the
    /// view is used instead. A position is therefore always returned, possibly one in open air.
    /// </summary>
    protected BlockPos RayTraceDestinationSelectedBlockPosition(Entity sourceentityIn, float maxDist)
    {
        sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
        sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;
        Vec3d view = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
        var maxdist = maxDist;
        BlockSelection blockSel = new BlockSelection();
        EntitySelection entitySel = new EntitySelection();
        // Blocks in the Meta render pass are rejected by the filter, so the trace passes through
        // them. A null block is accepted.
        BlockFilter bf = (BlockPos bp, Block b) =>
        {
            if (b != null)
            {
                if (b.RenderPass == EnumChunkRenderPass.Meta)
                {
                    return false;
                }
            }

            return true;
        };
        // Excludes dead entities, the caster itself, and non-interactable entities unless their
        // properties carry a netCaughtItemCode attribute.
        EntityFilter ef = (Entity e) => {
            if (e.Alive == false || (!e.IsInteractable && e.Properties.Attributes?["netCaughtItemCode"].Exists != true) || e.EntityId == sourceentityIn.EntityId)
            {
                return false;
            }
            return true;
        };
        sourceentityIn.World.RayTraceForSelection(view, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, maxdist, ref blockSel, ref entitySel, bf, ef);
        
        Vec3d finalhit = view;
        // A null block selection after the trace is taken to mean that no block was hit.
        if (blockSel != null)
        {
            finalhit = blockSel.Position.ToVec3d();
        }
        else
        {
            finalhit = view.AheadCopy(maxDist, sourceentityIn.Pos.Pitch, (double)sourceentityIn.Pos.Yaw);
        }
        // The particle helpers centre their shells on this block by adding 0.5 on each axis.
        return finalhit.AsBlockPos;
    }
    /// <summary>
    /// Client-only particle burst for tier 1 transmutation. Each of maxloopIn particles is placed
    /// on a shell of radius radiusIn (0.75 when finishedIn is false) around the centre of the aimed
    /// block. When finished, each is given a speed of 11 directly away from the centre and a life
    /// of about a quarter second, so the shell bursts outward.
    /// </summary>
    private void TrySpawnSphereSelectParticlesOuterShellTier1(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        // The server spawns nothing, so calls made from server-side code have no visible effect.
        if (player.World.Side.IsServer()) return;
        
        // The target distance is the selected spell's Range from FullSpellDictionary.
        BlockPos targetblockpos = RayTraceDestinationSelectedBlockPosition(player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);
        var r = rIn; 
        var g = gIn; 
        var b = bIn; 
        var a = aIn;
        AdvancedParticleProperties particle = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(r, 0),
                NatFloat.createUniform(g, 0),
                NatFloat.createUniform(b, 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f)
            },
            Size = NatFloat.createUniform(0.5f, 0.15f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 250,
            GravityEffect = NatFloat.createUniform(0, 0),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        particle.Quantity.avg = 1.2f;
        particle.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
        particle.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble())*2;
        particle.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;

        // This velocity spread replaces the array set up above: each axis averages -0.4 with
        // variation 0.8. The finished branch overwrites the averages for each particle.
        particle.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        // Zero position variation places each particle exactly at basePos.
        particle.PosOffset[0].var = 0f;
        particle.PosOffset[1].var = 0f;
        particle.PosOffset[2].var = 0f;

        Vec3d targetblockposvec3 = targetblockpos.ToVec3d();
        for (int i = 0; i < maxloopIn; i++)
        {
            // The colour is rolled again for each particle, so the colour passed in only seeds the
            // initial template and every particle gets its own HSV value.
            r = 20 + api.World.Rand.Next(125); 
            g = 180 + api.World.Rand.Next(80); 
            b = 210 + api.World.Rand.Next(40); 
            a = 220 + api.World.Rand.Next(35);

            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
            particle.HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsv[0], 0),
                NatFloat.createUniform(hsv[1], 0),
                NatFloat.createUniform(hsv[2], 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            };

            Vec3d target = targetblockpos.ToVec3d().Add(0.5, 0.5, 0.5);
            // A random direction from three values in [-0.5, 0.5), scaled to unit length, so the
            // particle lands exactly radius units from the centre.
            Vec3f randomoffset = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
            float radius = 0.75f;
            if (finishedIn)
            {
                radius = radiusIn;
            }
            Vec3d origin = target.AddCopy(randomoffset.X * radius, randomoffset.Y * radius, randomoffset.Z * radius);
            particle.basePos.Set(origin.X, origin.Y, origin.Z);
            // Unit vector from the particle toward the centre; the finished branch negates it, so
            // the motion points outward. For a particle at the centre plus (0, 0.9, 0), the
            // velocity average becomes (0, 11, 0).
            Vec3f velocity = new Vec3f((float)(target.X - origin.X), (float)(target.Y - origin.Y), (float)(target.Z - origin.Z)).Normalize();
            if (finishedIn == true)
            {
                float velmultiplier = 11f;
                Vec3f velocity2 = velocity * velmultiplier;
                particle.Velocity[0].avg = -velocity2.X;
                particle.Velocity[1].avg = -velocity2.Y;
                particle.Velocity[2].avg = -velocity2.Z;
                particle.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                // Terrain collision is off, so the burst passes through the blocks around the
                // target.
                particle.TerrainCollision = false;
            }
            // The same property object is reused and mutated for every spawn, so each call takes
            // the values set in this iteration.
            player.World.SpawnParticles(particle);
        }
    }
    /// <summary>
    /// Tier 2 version of the outward burst: larger particles, an outward speed of 35 and a life of
    /// about 0.15 seconds.
    /// </summary>
    private void TrySpawnSphereSelectParticlesOuterShellTier2(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        if (player.World.Side.IsServer()) return;
        
        BlockPos targetblockpos = RayTraceDestinationSelectedBlockPosition(player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);
        var r = rIn; 
        var g = gIn; 
        var b = bIn; 
        var a = aIn;
        AdvancedParticleProperties particle = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(r, 0),
                NatFloat.createUniform(g, 0),
                NatFloat.createUniform(b, 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f)
            },
            Size = NatFloat.createUniform(0.75f, 0.25f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 250,
            GravityEffect = NatFloat.createUniform(0, 0),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        particle.Quantity.avg = 1.2f;
        particle.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
        particle.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble())*2;
        particle.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;

        particle.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        particle.PosOffset[0].var = 0f;
        particle.PosOffset[1].var = 0f;
        particle.PosOffset[2].var = 0f;

        Vec3d targetblockposvec3 = targetblockpos.ToVec3d();
        for (int i = 0; i < maxloopIn; i++)
        {
            r = 20 + api.World.Rand.Next(125); 
            g = 180 + api.World.Rand.Next(80); 
            b = 210 + api.World.Rand.Next(40); 
            a = 220 + api.World.Rand.Next(35);

            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
            particle.HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsv[0], 0),
                NatFloat.createUniform(hsv[1], 0),
                NatFloat.createUniform(hsv[2], 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            };

            Vec3d target = targetblockpos.ToVec3d().Add(0.5, 0.5, 0.5);
            Vec3f randomoffset = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
            float radius = 0.75f;
            if (finishedIn)
            {
                radius = radiusIn;
            }
            Vec3d origin = target.AddCopy(randomoffset.X * radius, randomoffset.Y * radius, randomoffset.Z * radius);
            particle.basePos.Set(origin.X, origin.Y, origin.Z);
            Vec3f velocity = new Vec3f((float)(target.X - origin.X), (float)(target.Y - origin.Y), (float)(target.Z - origin.Z)).Normalize();
            if (finishedIn == true)
            {
                float velmultiplier = 35f;
                Vec3f velocity2 = velocity * velmultiplier;
                particle.Velocity[0].avg = -velocity2.X;
                particle.Velocity[1].avg = -velocity2.Y;
                particle.Velocity[2].avg = -velocity2.Z;
                particle.LifeLength = NatFloat.createUniform(0.15f, 0.05f);
                particle.TerrainCollision = false;
            }
            player.World.SpawnParticles(particle);
        }
    }
    /// <summary>
    /// Tier 3 version of the outward burst: the same particle size as tier 2, an outward speed of
    /// 50 and a life of about 0.15 seconds.
    /// </summary>
    private void TrySpawnSphereSelectParticlesOuterShellTier3(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        if (player.World.Side.IsServer()) return;
        
        BlockPos targetblockpos = RayTraceDestinationSelectedBlockPosition(player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);
        var r = rIn; 
        var g = gIn; 
        var b = bIn; 
        var a = aIn;
        AdvancedParticleProperties particle = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(r, 0),
                NatFloat.createUniform(g, 0),
                NatFloat.createUniform(b, 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f)
            },
            Size = NatFloat.createUniform(0.75f, 0.25f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 250,
            GravityEffect = NatFloat.createUniform(0, 0),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        particle.Quantity.avg = 1.2f;
        particle.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
        particle.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble())*2;
        particle.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;

        particle.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        particle.PosOffset[0].var = 0f;
        particle.PosOffset[1].var = 0f;
        particle.PosOffset[2].var = 0f;

        Vec3d targetblockposvec3 = targetblockpos.ToVec3d();
        for (int i = 0; i < maxloopIn; i++)
        {
            r = 20 + api.World.Rand.Next(125); 
            g = 180 + api.World.Rand.Next(80); 
            b = 210 + api.World.Rand.Next(40); 
            a = 220 + api.World.Rand.Next(35);

            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
            particle.HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsv[0], 0),
                NatFloat.createUniform(hsv[1], 0),
                NatFloat.createUniform(hsv[2], 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            };

            Vec3d target = targetblockpos.ToVec3d().Add(0.5, 0.5, 0.5);
            Vec3f randomoffset = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
            float radius = 0.75f;
            if (finishedIn)
            {
                radius = radiusIn;
            }
            Vec3d origin = target.AddCopy(randomoffset.X * radius, randomoffset.Y * radius, randomoffset.Z * radius);
            particle.basePos.Set(origin.X, origin.Y, origin.Z);
            Vec3f velocity = new Vec3f((float)(target.X - origin.X), (float)(target.Y - origin.Y), (float)(target.Z - origin.Z)).Normalize();
            if (finishedIn == true)
            {
                float velmultiplier = 50f;
                Vec3f velocity2 = velocity * velmultiplier;
                particle.Velocity[0].avg = -velocity2.X;
                particle.Velocity[1].avg = -velocity2.Y;
                particle.Velocity[2].avg = -velocity2.Z;
                particle.LifeLength = NatFloat.createUniform(0.15f, 0.05f);
                particle.TerrainCollision = false;
            }
            player.World.SpawnParticles(particle);
        }
    }
    /// <summary>
    /// Shell of particles that move inward toward the block centre at a random speed below 100. The
    /// passed colour is kept for every particle, because no colour is rolled in the loop.
    /// </summary>
    private void TrySpawnSphereSelectParticlesOuterShellStationaryTier3(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        if (player.World.Side.IsServer()) return;
        
        BlockPos targetblockpos = RayTraceDestinationSelectedBlockPosition(player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);
        var r = rIn; 
        var g = gIn; 
        var b = bIn; 
        var a = aIn;
        AdvancedParticleProperties particle = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(r, 0),
                NatFloat.createUniform(g, 0),
                NatFloat.createUniform(b, 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.75f, 0.25f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 250,
            GravityEffect = NatFloat.createUniform(0, 0),
            LifeLength = NatFloat.createUniform(0.45f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        particle.Quantity.avg = 1.2f;
        particle.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
        particle.Velocity[1].avg = (float)(0.3 + 0.3 * player.World.Rand.NextDouble())*2;
        particle.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;

        particle.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        particle.PosOffset[0].var = 0f;
        particle.PosOffset[1].var = 0f;
        particle.PosOffset[2].var = 0f;

        Vec3d targetblockposvec3 = targetblockpos.ToVec3d();
        for (int i = 0; i < maxloopIn; i++)
        {
            Vec3d target = targetblockpos.ToVec3d().Add(0.5, 0.5, 0.5);
            Vec3f randomoffset = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
            float radius = 0.75f;
            if (finishedIn)
            {
                radius = radiusIn;
            }
            Vec3d origin = target.AddCopy(randomoffset.X * radius, randomoffset.Y * radius, randomoffset.Z * radius);
            particle.basePos.Set(origin.X, origin.Y, origin.Z);
            Vec3f velocity = new Vec3f((float)(target.X - origin.X), (float)(target.Y - origin.Y), (float)(target.Z - origin.Z)).Normalize();
            if (finishedIn == true)
            {
                // The multiplier is random for each particle in [0, 100), and the direction is not
                // negated, so these particles travel toward the centre, unlike the tier bursts
                // above.
                float velmultiplier = 100 * (float)api.World.Rand.NextDouble();
                Vec3f velocity2 = velocity * velmultiplier;
                particle.Velocity[0].avg = velocity2.X;
                particle.Velocity[1].avg = velocity2.Y;
                particle.Velocity[2].avg = velocity2.Z;
                particle.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                particle.TerrainCollision = false;
            }
            player.World.SpawnParticles(particle);
        }
    }
    /// <summary>
    /// Inward-moving shell for tier 1. The unit vector toward the centre is scaled by a random
    /// value below 100 and then by 0.15, giving speeds below 15. The particles are small and their
    /// colour is rolled for each one.
    /// </summary>
    private void TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier1(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        if (entityIn.World.Side.IsServer()) return;
        
        // Takes a general Entity and casts it to EntityPlayer for the spell lookup. A non-player
        // gives null, which GetSelectedSpellForCasting maps to nospell.
        BlockPos targetblockpos = RayTraceDestinationSelectedBlockPosition(entityIn, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(entityIn as EntityPlayer)].Range);
        var r = rIn; 
        var g = gIn; 
        var b = bIn; 
        var a = aIn;
        AdvancedParticleProperties particle = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(r, 0),
                NatFloat.createUniform(g, 0),
                NatFloat.createUniform(b, 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.4f, 0.15f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 250,
            GravityEffect = NatFloat.createUniform(0, 0),
            LifeLength = NatFloat.createUniform(0.45f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        particle.Quantity.avg = 1.2f;
        particle.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;
        particle.Velocity[1].avg = (float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble())*2;
        particle.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;

        particle.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        particle.PosOffset[0].var = 0f;
        particle.PosOffset[1].var = 0f;
        particle.PosOffset[2].var = 0f;

        Vec3d targetblockposvec3 = targetblockpos.ToVec3d();
        for (int i = 0; i < maxloopIn; i++)
        {
            r = 20 + api.World.Rand.Next(125); 
            g = 180 + api.World.Rand.Next(80); 
            b = 210 + api.World.Rand.Next(40); 
            a = 220 + api.World.Rand.Next(35);

            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
            particle.HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsv[0], 0),
                NatFloat.createUniform(hsv[1], 0),
                NatFloat.createUniform(hsv[2], 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            };

            Vec3d target = targetblockpos.ToVec3d().Add(0.5, 0.5, 0.5);
            Vec3f randomoffset = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
            float radius = 0.75f;
            if (finishedIn)
            {
                radius = radiusIn;
            }
            Vec3d origin = target.AddCopy(randomoffset.X * radius, randomoffset.Y * radius, randomoffset.Z * radius);
            particle.basePos.Set(origin.X, origin.Y, origin.Z);
            Vec3f velocity = new Vec3f((float)(target.X - origin.X), (float)(target.Y - origin.Y), (float)(target.Z - origin.Z)).Normalize();
            if (finishedIn == true)
            {
                float velmultiplier = 100 * (float)api.World.Rand.NextDouble();
                Vec3f velocity2 = velocity * velmultiplier;
                particle.Velocity[0].avg = velocity2.X * 0.15f;
                particle.Velocity[1].avg = velocity2.Y * 0.15f;
                particle.Velocity[2].avg = velocity2.Z * 0.15f;
                particle.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                particle.TerrainCollision = false;
            }
            entityIn.World.SpawnParticles(particle);
        }
    }
    /// <summary>
    /// Same body as the tier 1 inward shell; only the count and radius passed by OnHeldInteractStop
    /// differ (350 particles at 1.85).
    /// </summary>
    private void TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier2(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        if (entityIn.World.Side.IsServer()) return;
        
        BlockPos targetblockpos = RayTraceDestinationSelectedBlockPosition(entityIn, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(entityIn as EntityPlayer)].Range);
        var r = rIn; 
        var g = gIn; 
        var b = bIn; 
        var a = aIn;
        AdvancedParticleProperties particle = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(r, 0),
                NatFloat.createUniform(g, 0),
                NatFloat.createUniform(b, 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.4f, 0.15f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 250,
            GravityEffect = NatFloat.createUniform(0, 0),
            LifeLength = NatFloat.createUniform(0.45f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        particle.Quantity.avg = 1.2f;
        particle.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;
        particle.Velocity[1].avg = (float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble())*2;
        particle.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;

        particle.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        particle.PosOffset[0].var = 0f;
        particle.PosOffset[1].var = 0f;
        particle.PosOffset[2].var = 0f;

        Vec3d targetblockposvec3 = targetblockpos.ToVec3d();
        for (int i = 0; i < maxloopIn; i++)
        {
            r = 20 + api.World.Rand.Next(125); 
            g = 180 + api.World.Rand.Next(80); 
            b = 210 + api.World.Rand.Next(40); 
            a = 220 + api.World.Rand.Next(35);

            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
            particle.HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsv[0], 0),
                NatFloat.createUniform(hsv[1], 0),
                NatFloat.createUniform(hsv[2], 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            };

            Vec3d target = targetblockpos.ToVec3d().Add(0.5, 0.5, 0.5);
            Vec3f randomoffset = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
            float radius = 0.75f;
            if (finishedIn)
            {
                radius = radiusIn;
            }
            Vec3d origin = target.AddCopy(randomoffset.X * radius, randomoffset.Y * radius, randomoffset.Z * radius);
            particle.basePos.Set(origin.X, origin.Y, origin.Z);
            Vec3f velocity = new Vec3f((float)(target.X - origin.X), (float)(target.Y - origin.Y), (float)(target.Z - origin.Z)).Normalize();
            if (finishedIn == true)
            {
                float velmultiplier = 100 * (float)api.World.Rand.NextDouble();
                Vec3f velocity2 = velocity * velmultiplier;
                particle.Velocity[0].avg = velocity2.X * 0.15f;
                particle.Velocity[1].avg = velocity2.Y * 0.15f;
                particle.Velocity[2].avg = velocity2.Z * 0.15f;
                particle.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                particle.TerrainCollision = false;
            }
            entityIn.World.SpawnParticles(particle);
        }
    }
    /// <summary>
    /// Same body as the tier 1 and tier 2 inward shells; OnHeldInteractStop calls it with 500
    /// particles at radius 2.85.
    /// </summary>
    private void TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier3(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
    {
        if (entityIn.World.Side.IsServer()) return;
        
        BlockPos targetblockpos = RayTraceDestinationSelectedBlockPosition(entityIn, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(entityIn as EntityPlayer)].Range);
        var r = rIn; 
        var g = gIn; 
        var b = bIn; 
        var a = aIn;
        AdvancedParticleProperties particle = new AdvancedParticleProperties
        {
            HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(r, 0),
                NatFloat.createUniform(g, 0),
                NatFloat.createUniform(b, 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            },
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]
            {
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.4f, 0.15f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
            VertexFlags = 250,
            GravityEffect = NatFloat.createUniform(0, 0),
            LifeLength = NatFloat.createUniform(0.45f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        particle.Quantity.avg = 1.2f;
        particle.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;
        particle.Velocity[1].avg = (float)(0.3 + 0.3 * entityIn.World.Rand.NextDouble())*2;
        particle.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;

        particle.Velocity = new NatFloat[]
        {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        particle.PosOffset[0].var = 0f;
        particle.PosOffset[1].var = 0f;
        particle.PosOffset[2].var = 0f;

        Vec3d targetblockposvec3 = targetblockpos.ToVec3d();
        for (int i = 0; i < maxloopIn; i++)
        {
            r = 20 + api.World.Rand.Next(125); 
            g = 180 + api.World.Rand.Next(80); 
            b = 210 + api.World.Rand.Next(40); 
            a = 220 + api.World.Rand.Next(35);

            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
            particle.HsvaColor = new NatFloat[]
            {
                NatFloat.createUniform(hsv[0], 0),
                NatFloat.createUniform(hsv[1], 0),
                NatFloat.createUniform(hsv[2], 0),
                NatFloat.createUniform(a, 0)//alpha/translucency
            };

            Vec3d target = targetblockpos.ToVec3d().Add(0.5, 0.5, 0.5);
            Vec3f randomoffset = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
            float radius = 0.75f;
            if (finishedIn)
            {
                radius = radiusIn;
            }
            Vec3d origin = target.AddCopy(randomoffset.X * radius, randomoffset.Y * radius, randomoffset.Z * radius);
            particle.basePos.Set(origin.X, origin.Y, origin.Z);
            Vec3f velocity = new Vec3f((float)(target.X - origin.X), (float)(target.Y - origin.Y), (float)(target.Z - origin.Z)).Normalize();
            if (finishedIn == true)
            {
                float velmultiplier = 100 * (float)api.World.Rand.NextDouble();
                Vec3f velocity2 = velocity * velmultiplier;
                particle.Velocity[0].avg = velocity2.X * 0.15f;
                particle.Velocity[1].avg = velocity2.Y * 0.15f;
                particle.Velocity[2].avg = velocity2.Z * 0.15f;
                particle.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                particle.TerrainCollision = false;
            }
            entityIn.World.SpawnParticles(particle);
        }
    }
    /// <summary>
    /// Returns the entity selected by a trace along the view within maxDist, or null when the trace
    /// selects none. OnHeldInteractStop uses it to skip the transmutation particles when an entity
    /// is in line.
    /// </summary>
    protected Entity RayTraceDestinationSelectedEntityAgent(Entity sourceentityIn, float maxDist)
    {
        sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
        sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;
        Vec3d view = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
        var maxdist = maxDist;
        BlockSelection blockSel = new BlockSelection();
        EntitySelection entitySel = new EntitySelection();
        BlockFilter bf = (BlockPos bp, Block b) =>
        {
            if (b != null)
            {
                if (b.RenderPass == EnumChunkRenderPass.Meta)
                {
                    return false;
                }
            }

            return true;
        };
        EntityFilter ef = (Entity e) => {
            // Because && binds tighter than ||, this excludes the caster and any non-interactable
            // entity without a netCaughtItemCode attribute. Unlike the block trace's filter, it
            // does not exclude dead entities.
            if (!e.IsInteractable && e.Properties.Attributes?["netCaughtItemCode"].Exists != true || e.EntityId == sourceentityIn.EntityId)
            {
                return false;
            }
            return true;
        };
        sourceentityIn.World.RayTraceForSelection(view, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, maxdist, ref blockSel, ref entitySel, bf, ef);
        
        Entity finalhit = null;
        // A null entity selection yields null; otherwise the selected entity is returned.
        if (entitySel != null)
        {
            finalhit = entitySel.Entity;
        }

        return finalhit;
    }
    /// <summary>
    /// Maps this wand's tier to the watched attribute holding the chosen spell, checking the code
    /// path for -tier1, -tier2 and -tier3 in that order. When no spell is stored, it defaults to
    /// that tier's transmutation spell. A null player, or a code path with no tier, gives nospell,
    /// which OnHeldInteractStart rejects.
    /// </summary>
    protected override string GetSelectedSpellForCasting(EntityPlayer byPlayer)
    {
        if (byPlayer == null)
        {
            return ESpellNames.nospell.ToString();
        }
        if (Code.Path.Contains("-tier1"))
        {
            return byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedWandTier1SpellNameTextOnly, ESpellNames.transmutation1.ToString());
        }
        if (Code.Path.Contains("-tier2"))
        {
            return byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedWandTier2SpellNameTextOnly, ESpellNames.transmutation2.ToString());
        }
        if (Code.Path.Contains("-tier3"))
        {
            return byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedWandTier3SpellNameTextOnly, ESpellNames.transmutation3.ToString());
        }
        return ESpellNames.nospell.ToString();
    }
}
