/*
 * Implements a wand item that casts a single selected spell through Vintage Story's
 * held-interaction lifecycle. OnHeldInteractStart checks the holder: magic unlocked, not
 * floor-sitting, not silenced, no global cooldown and the spell not disabled. It then marks the
 * cast in watched attributes, sends casting particle packets and calls the spell's OnCastStart.
 * OnHeldInteractStep repeats these checks and the mana check while the button is held. Cancel and
 * Stop clear the casting state and restore reach, and OnCastStop and one point of wear follow only
 * a release at or after the cast time.
 */
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.spells;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using SpellBase = dravolor.src.system.abstracts.SpellBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

#nullable disable
namespace dravolor.src.common.item.tool.spellcasting
{
    /// <summary>
    /// Soulbound wand item; the spell it casts is held in a field on the item object, not in the
    /// item stack's attributes.
    /// </summary>
    public class ItemToolBasicWandRM : ItemSoulboundRM
    {
        public static string NAME { get; } = "ItemToolBasicWandRM";
        /// <summary>
        /// Client API, set in OnLoaded through an `as` cast, so it stays null when the item loads
        /// on the server.
        /// </summary>
        private GuiDialog dlg;
        private ICoreClientAPI capi { get; set; }
        public ParticleSystemRM ParticlesRM;
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;
        /// <summary>
        /// Watched-attribute key for the flag that gates all casting and the tooltip details; it is
        /// tested with HasAttribute before GetBool.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// Watched-attribute key for the player's current mana, which CheckAvailableManaBool reads
        /// with GetInt.
        /// </summary>
        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
        protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm";
        /// <summary>
        /// Watched-attribute key for the elapsed cast time; Start sets it to 0, every Step writes
        /// secondsUsed to it, and Cancel, Stop and attack clear it to 0.
        /// </summary>
        protected string CurrentSpellCastTimerTextOnly { get; } = "entitybehavior-currentspellcasttimer_rm";
        /// <summary>
        /// Watched-attribute key for the is-casting flag; Start and Step set it to true, and every
        /// exit path sets it back to false.
        /// </summary>
        protected string IsCastingSpellTextOnly { get; } = "entitybehavior-iscastingspell_rm";
        private string RustMageClassName = "rustmage";
        private string WACharacterClassStringName = "characterClass";
        /// <summary>
        /// Soulbound mana costs per tier, assigned in OnLoaded (10, 70, 120, 160).
        /// </summary>
        private int SoulboundManaCostInert { get; set; }
        private int SoulboundManaCostTier1 { get; set; }
        private int SoulboundManaCostTier2 { get; set; }
        private int SoulboundManaCostTier3 { get; set; }
        /// <summary>
        /// Element tracked for the left-hand slot; OnLoaded sets it to none, and a completed cast
        /// in OnHeldInteractStop resets it to none.
        /// </summary>
        public string LeftHandSlotElement { get; set; } = null;
        /// <summary>
        /// Key into DravoLor.FullSpellDictionary for the spell this wand casts; OnLoaded replaces
        /// this initial value with magiciansbrick0.
        /// </summary>
        private string SpellToCast = ESpellNames.transmutation1.ToString();
        public ItemToolBasicWandRM()
        {
        }
        /// <summary>
        /// Sets the fixed per-item configuration once the item type loads: soulbound costs, the
        /// spell key, the element and fresh particle and modifier systems.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            SoulboundManaCostInert = 10;
            SoulboundManaCostTier1 = 70;
            SoulboundManaCostTier2 = 120;
            SoulboundManaCostTier3 = 160;
            SpellToCast = ESpellNames.magiciansbrick0.ToString();
            LeftHandSlotElement = EnumMagicElement.none.ToString();
            ParticlesRM = new ParticleSystemRM();
            // Particles are initialised here, so any use of ParticlesRM must come after OnLoaded
            // has run.
            ParticlesRM.InitEntityParticles();
            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
        }
        /// <summary>
        /// Builds the tooltip from the item code's parts. The first part picks the tooltip lang
        /// keys, and the third part is the spell key used to look up description, cast time and
        /// damage. Players without unlocked magic see only a single "beyond comprehension" line.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string _baseObject = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string _soulboundBase = inSlot.Itemstack.Collectible.FirstCodePart(1);
            string _spell = inSlot.Itemstack.Collectible.FirstCodePart(2);

            // The detailed tooltip needs the local player's watched attributes, so it is built on
            // the client only; the server side adds just the trailing blank line and the base
            // info.
            if (api.World.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;

                if(capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    //---Wood Material Knowledge Check---//
                    if (Code.Path.Contains("-wood-"))
                    {
                        dsc.AppendLine(Lang.Get(DravoLor.modid + ":tooltip-item-" + _baseObject + "-wood-2"));
                    }

                    //---Bone/Ivory Material Knowledge Check---//
                    if (Code.Path.Contains("-bone-"))
                    {
                        dsc.AppendLine(Lang.Get(DravoLor.modid + ":" + "tooltip-item-" + _baseObject + "-bone-2"));
                    }

                    //---Stone Material Knowledge Check---//
                    if (Code.Path.Contains("-stone-"))
                    {
                        dsc.AppendLine(Lang.Get(DravoLor.modid + ":" + "tooltip-item-" + _baseObject + "-stone-2"));
                    }

                    // Lang.Get on a single space gives a blank spacer line in the tooltip.
                    dsc.AppendLine(Lang.Get(" "));

                    // The third code part must be a key in FullSpellDictionary, because the
                    // tooltip reads the spell's Description, CastTime and Damage from this entry.
                    SpellBase spell = DravoLor.FullSpellDictionary[_spell];

                    dsc.AppendLine(Lang.Get(DravoLor.modid + ":item-grimoire-" + _spell));
                    dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get(DravoLor.modid + ":" + "tooltip-item-grimoire-description") + " " + Lang.Get(spell.Description) + "</font>");
                    dsc.AppendLine(Lang.Get(" "));

                    // The cast-time line appears only for spells with a positive CastTime, and is
                    // shown in seconds.
                    if (spell.CastTime > 0)
                    {
                        dsc.AppendLine(Lang.Get(DravoLor.modid + ":" + "tooltip-item-grimoire-casttime", spell.CastTime) + "s");
                    }
                    // The damage line is skipped for zero-damage spells and for items whose last
                    // code part contains "lifetap". Otherwise it shows the damage after
                    // ApplyDamageModifiers, as a colored string.
                    if (spell.Damage > 0 && !inSlot.Itemstack.Collectible.LastCodePart(0).Contains("lifetap"))
                    {
                        dsc.AppendLine(Lang.Get(DravoLor.modid + ":" + "tooltip-item-grimoire-damage", new object[1] { ApplyDamageModifiers(capi.World.Player.Entity, spell.Damage) }));
                    }
                }
                else
                {
                    dsc.AppendLine(Lang.Get(DravoLor.modid + ":msg-world-thisisbeyondyourcomprehension"));
                }
            }
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        /// <summary>
        /// For items whose code path contains "-inert", adds a sneak + right-click soulbind hint in
        /// front of the base interactions. Other items get only the base interactions, appended to
        /// an empty array.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            string _baseObject = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string _soulboundBase = inSlot.Itemstack.Collectible.FirstCodePart(1);

            if (inSlot.Itemstack.Collectible.Code.Path.Contains("-inert"))
            {
                return ArrayExtensions.Append(new WorldInteraction[1]
                {
                    new() { ActionLangCode = DravoLor.modid + ":heldinteraction-world-soulbinditem", HotKeyCode = "sneak", MouseButton = EnumMouseButton.Right }
                }, base.GetHeldInteractionHelp(inSlot));
            }

            return ArrayExtensions.Append(new WorldInteraction[0], base.GetHeldInteractionHelp(inSlot));
        }
        /// <summary>
        /// Starts a cast on the first right-click event. Each failed check returns before any
        /// casting state is written. On success the spell's OnCastStart runs and handling becomes
        /// PreventDefault, which keeps the interaction alive so Step, Cancel and Stop follow.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);

            // Repeated start events for the same press are ignored, so the setup below runs once
            // per press.
            if (!firstEvent)
            {
                return;
            }

            if (byEntity == null)
            {
                return;
            }

            // True when the magic flag is missing or set to false; the player gets a message and
            // the cast does not start.
            if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }
            // Floor-sitting players return here with handling left as the base call set it.
            if (byEntity.Controls.FloorSitting)
            {
                return;
            }
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                // A positive silence timer blocks the cast; a missing timer attribute reads as 0.
                if (byPlayer.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm", 0) > 0)
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-youaresilenced");
                    base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                    return;
                }
                // Only the presence of the global cooldown attribute is tested, not its value, so
                // the attribute must be removed for casting to resume.
                if (byPlayer.WatchedAttributes.HasAttribute(ESpellNames.globalcooldown.ToString()))
                {
                    return;
                }
                if (byPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
                {
                    if (byPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                    {
                        // An entry whose key matches SpellToCast with a false value marks the
                        // spell as disabled. A spell with no entry in the dictionary is treated as
                        // enabled.
                        foreach (KeyValuePair<string, bool> kvp in DravoLor.DisabledSpellStatusDictionary)
                        {
                            if (this.SpellToCast.Equals(kvp.Key))
                            {
                                if (!kvp.Value)
                                {
                                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisspellhasbeendisabled");
                                    base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                                    return;
                                }
                            }
                        }

                        // Marks the cast as running with a zeroed timer before the spell's own
                        // start hook, so watched-attribute readers see a fresh cast.
                        byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, true);
                        byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0.0f);
                        byEntity.StartAnimation("sneakidle");
                        byEntity.StartAnimation("petlarge");
                        float castTime = DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].CastTime;
                        // MagicElement stays empty for an element that is empty, none, unknown or
                        // rust; for any other element it holds the element name in lower case.
                        string MagicElement = "";
                        string _spell = GetSelectedSpellForCasting(byPlayer);
                        if (!DravoLor.FullSpellDictionary[_spell].Element.Equals("")
                            && !DravoLor.FullSpellDictionary[_spell].Element.Equals(EnumMagicElement.none.ToString())
                            && !DravoLor.FullSpellDictionary[_spell].Element.Equals(EnumMagicElement.unknown.ToString())
                            && !DravoLor.FullSpellDictionary[_spell].Element.Equals(EnumMagicElement.rust.ToString()))
                        {
                            MagicElement = DravoLor.FullSpellDictionary[_spell].Element.ToLower();
                        }

                        // When mana is short, CheckAvailableMana sends the message and the
                        // particles are skipped, but the cast still starts below; the first Step
                        // fails the same check and ends it.
                        if (CheckAvailableMana(byPlayer))
                        {
                            // Spells that affect nearby players get the AOE particle packet,
                            // others the generic one. Either effect lasts 1.5 times the cast time,
                            // so a 2 s cast shows 3 s of particles.
                            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byEntity as EntityPlayer)].EffectsOtherClosePlayers)
                            {
                                RMHelpers.SendPacketSpellEffectEntityPosCastingAOESpell(byPlayer.World, byPlayer.Pos, byPlayer.EntityId, castTime * 1.5f, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byEntity as EntityPlayer)].RunParticlesCasting, true, "", DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byEntity as EntityPlayer)].EssenceType);
                            }
                            else
                            {
                                RMHelpers.SendPacketSpellEffectEntityPosCastingGenericSpell(byPlayer.World, byPlayer.Pos, byPlayer.EntityId, castTime * 1.5f, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byEntity as EntityPlayer)].RunParticlesCasting, true, "", DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byEntity as EntityPlayer)].EssenceType);
                            }
                        }
                        // On the client, the picking range is widened to the spell's Range plus
                        // 0.5 so targets at the spell's reach can be selected. Cancel, Stop and
                        // attack reset it to GlobalConstants.DefaultPickingRange.
                        if (byEntity.World.Side.IsClient())
                        {
                            byPlayer.Player.WorldData.PickingRange = DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byEntity as EntityPlayer)].Range + 0.5f;
                        }
                        DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byEntity as EntityPlayer)].OnCastStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling, false, false, false);
                        handling = EnumHandHandling.PreventDefault;
                        return;
                    }
                }
            }

            // Reached by non-player entities, or by a player whose magic attribute is missing, so
            // the interaction is not handled.
            handling = EnumHandHandling.NotHandled;
        }
        /// <summary>
        /// Runs while the button is held. Returning false ends the interaction, which happens when
        /// the holder sits, is silenced, hits a global cooldown, moves or jumps during a spell that
        /// forbids it, or runs out of mana. Otherwise it publishes the elapsed time and forwards to
        /// the spell's OnCastStep.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
            {
                return false;
            }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                if (byEntity.Controls.FloorSitting)
                {
                    return false;
                }

                // Puts the casting flag back if something cleared it between ticks.
                if (!byPlayer.WatchedAttributes.GetBool(IsCastingSpellTextOnly))
                {
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, true);
                }
                // Silence and global cooldown during a cast clear the flag, zero the timer and
                // stop the animations before ending the use.
                if (byPlayer.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm", 0) > 0)
                {
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0.0f);
                    StopAllAnimation(byEntity);
                    return false;
                }
                if (byPlayer.WatchedAttributes.HasAttribute(ESpellNames.globalcooldown.ToString()))
                {
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0.0f);
                    StopAllAnimation(byEntity);
                    return false;
                }

                // Animations are restarted every tick, so they keep playing for the whole cast.
                byEntity.StartAnimation("sneakidle");
                byEntity.StartAnimation("petlarge");
                // Movement input or a jump interrupts a spell with MoveWhileCasting false. The
                // spell-interrupted message is only sent when this runs on the server.
                if (!DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].MoveWhileCasting && (byPlayer.Controls.TriesToMove || byPlayer.Controls.Jump))
                {
                    StopAllAnimation(byEntity);
                    SendServerToPlayerMessage(byPlayer, "msg-world-spellinterrupted");
                    return false;
                }

                // Mana is checked on every tick, not only at start, so mana that drops mid-cast
                // stops the cast.
                if (!CheckAvailableMana(byPlayer))
                {
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0.0f);
                    StopAllAnimation(byEntity);
                    return false;
                }

                if (!byPlayer.WatchedAttributes.GetBool(IsCastingSpellTextOnly))
                {
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, true);
                }
                // The timer attribute follows secondsUsed, so it rises from 0 toward the cast time
                // while the button is held.
                byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, secondsUsed);

                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].OnCastStep(secondsUsed, slot, byEntity, blockSel, entitySel, false, false, false);
                float castTime = DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].CastTime;

                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears reach, the casting flag, the timer and the animations, then forwards to the
        /// spell's OnCastCancel. Returning true lets the cancel go ahead.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            if (byEntity == null)
            {
                return false;
            }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;

                byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0.0f);
                StopAllAnimation(byEntity);

                float castTime = DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].CastTime;

                // The "casting stopped" message is sent only for a mouse release before the cast
                // time; a release at or after the cast time, or any other cancel reason, sends
                // nothing.
                if (cancelReason == EnumItemUseCancelReason.ReleasedMouse && secondsUsed < castTime)
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcastingstopped");
                }
                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].OnCastCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason, false, false, false);
            }

            return true;
        }
        /// <summary>
        /// Ends a cast. The spell's OnCastStop and the durability loss only run when the button was
        /// held for at least the spell's cast time, checked with the spell key from
        /// GetSelectedSpellForCasting.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
            {
                return;
            }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                ItemSlot leftHandItemSlot = byPlayer.LeftHandItemSlot;

                // Sitting down ends the cast without the spell effect; unlike the early-release
                // path, this path does not restore the picking range.
                if (byEntity.Controls.FloorSitting)
                {
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0.0f);
                    StopAllAnimation(byEntity);
                    return;
                }

                float castTime = DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].CastTime;

                byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0.0f);

                // Releasing before the cast time ends with the state cleared but no spell effect
                // and no wear. Animations are stopped and reach is restored on this path.
                if (secondsUsed < castTime)
                {
                    StopAllAnimation(byEntity);
                    byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                    return;
                }

                byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0.0f);
                StopAllAnimation(byEntity);
                // A completed cast puts the left-hand element back to none before the spell's stop
                // hook runs.
                LeftHandSlotElement = EnumMagicElement.none.ToString();
                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].OnCastStop(secondsUsed, slot, byEntity, blockSel, entitySel, false, false, false, 0);
                byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0.0f);

                // Wear is applied on the server only: one durability point per completed cast, and
                // the slot is marked dirty so the change syncs.
                if (byEntity.World.Side.IsServer())
                {
                    slot.Itemstack.Collectible.DamageItem(byEntity.World, byEntity, slot, 1, true);
                    slot.MarkDirty();
                }
            }
        }
        /// <summary>
        /// An attack while holding the wand clears the casting flag, the timer, the animations and
        /// the widened picking range.
        /// </summary>
        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0.0f);
                StopAllAnimation(byEntity);

                byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;

                handling = EnumHandHandling.NotHandled;
            }

            handling = EnumHandHandling.Handled;
        }
        /// <summary>
        /// Returns false for every recipe without touching the ingredient slots.
        /// </summary>
        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            return false;
        }

        /// <summary>
        /// Empty override: nothing runs when a stack of this item is collected, including the base
        /// pickup behavior.
        /// </summary>
        public override void OnCollected(ItemStack stack, Entity entity)
        {
        }

        /// <summary>
        /// Wraps CheckAvailableManaBool and, on failure, sends the insufficient-mana chat message.
        /// The message is sent only on the server, because SendServerToPlayerMessage does nothing
        /// on the client.
        /// </summary>
        private bool CheckAvailableMana(EntityPlayer byPlayer)
        {
            if (CheckAvailableManaBool(byPlayer))
            {
                return true;
            }

            SendServerToPlayerMessage(byPlayer, "msg-world-insufficientmana");
            return false;
        }

        /// <summary>
        /// Compares current mana with a spell's ManaCost: transmutation1 while sneaking, otherwise
        /// the spell keyed by this item's last code part. Example: with 50 mana, a cost of 40
        /// passes and a cost of 60 fails. A missing mana attribute reads as 0, and a player without
        /// the magic flag always fails.
        /// </summary>
        public bool CheckAvailableManaBool(EntityPlayer byPlayer)
        {
            if (byPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (byPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    int currentMana = byPlayer.WatchedAttributes.GetInt(CurrentManaTextOnly);

                    if (byPlayer.Controls.Sneak)
                    {
                        return (DravoLor.FullSpellDictionary[ESpellNames.transmutation1.ToString()].ManaCost <= currentMana) ? true : false;
                    }
                    else
                    {
                        // Needs the item's last code part to be a FullSpellDictionary key; it is
                        // not tied to SpellToCast.
                        return (DravoLor.FullSpellDictionary[LastCodePart(0)].ManaCost <= currentMana) ? true : false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Ignores the player argument and always returns this item's SpellToCast field.
        /// </summary>
        private string GetSelectedSpellForCasting(EntityPlayer byPlayer)
        {
            return this.SpellToCast;
        }

        /// <summary>
        /// Sends a localized notification to the player's general chat. It does nothing on the
        /// client, and on the server it relies on PlayerByUid returning an IServerPlayer.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverPlayer = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get(DravoLor.modid + ":" + messageIn), EnumChatType.Notification);
            }
        }
        /// <summary>
        /// Scales damage by the blended generic damage stat plus the stat for the selected spell's
        /// essence type (light, neutral or dark), minus 1. Example: blended values of 1.0 and 1.2
        /// give 2.2 - 1 = 1.2, so 10 damage becomes "12.0" in green. A lower result is shown in
        /// orange, and an unchanged one in the neutral color.
        /// </summary>
        protected string ApplyDamageModifiers(EntityPlayer player, float damage)
        {
            float final =  damage;
            float modifiertotal = player.Stats.GetBlended("genericmodifierdamage");

            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                float modifierspellpower = player.Stats.GetBlended("lightattackdamagemodifier");

                modifiertotal += modifierspellpower;
            }

            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                float modifierspellpower = player.Stats.GetBlended("neutralattackdamagemodifier");

                modifiertotal += modifierspellpower;
            }

            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                float modifierspellpower = player.Stats.GetBlended("darkattackdamagemodifier");

                modifiertotal += modifierspellpower;
            }

            // When the essence type is none of the three listed, only the generic stat counts: a
            // generic value of 1.0 gives a factor of 0, and the shown damage is 0.0.
            final *= modifiertotal - 1f;

            string rundamagestring = "<font color=\"#e4d9ca\">";

            // The color is picked by comparing the scaled value to the input: above means green,
            // below means orange, equal keeps the neutral color.
            if(final > damage)
            {
                rundamagestring = "<font color=\"#00ff9b\">";
            }
            if(final < damage)
            {
                rundamagestring = "<font color=\"#ff6a00\">";
            }

            // Formats to one decimal place inside a font tag that the tooltip renders as colored
            // text.
            return rundamagestring + final.ToString("0.0") + "</font>";
        }
        /// <summary>
        /// Scales a duration in seconds with the blended generic duration stat plus the
        /// essence-specific buff-duration stat, minus 1. The result is color-coded like
        /// ApplyDamageModifiers and formatted as a compact h/m/s string.
        /// </summary>
        public string GetRemainingTime(EntityPlayer player, float maxduration)
        {
            float final = maxduration;

            float modifiertotal = player.Stats.GetBlended("genericmodifierduration");

            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                float modifierspellpower = player.Stats.GetBlended("lightbuffdurationmodifier");

                modifiertotal += modifierspellpower;
            }

            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                float modifierspellpower = player.Stats.GetBlended("neutralbuffdurationmodifier");

                modifiertotal += modifierspellpower;
            }

            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                float modifierspellpower = player.Stats.GetBlended("darkbuffdurationmodifier");

                modifiertotal += modifierspellpower;
            }

            final *= modifiertotal - 1f;

            string rundurationstring = "<font color=\"#e4d9ca\">";

            if(final > maxduration)
            {
                rundurationstring = "<font color=\"#00ff9b\">";
            }
            if(final < maxduration)
            {
                rundurationstring = "<font color=\"#ff6a00\">";
            }

            // Zero or negative results are swapped for 1 second here so the TimeSpan is always
            // built from a positive value, but the branch below still prints "0s" for them.
            TimeSpan chosenTime = TimeSpan.FromMilliseconds(((float.IsNegative(final) || final == 0f) ? 1 : final) * 1000);
            if (final > 0.0f)
            {
                // Formats, checked in order: ten or more hours gives two-digit hours, one to nine
                // hours gives one digit, and the minute forms drop "00s" when seconds are zero.
                // Example: 90 s becomes "1m 30s", and 45 s becomes "45s".
                if (chosenTime.Hours > 9)
                {
                    return $"" + rundurationstring + $"{chosenTime.Hours:D2}h {chosenTime.Minutes:D2}m {chosenTime.Seconds:D2}s</font>";
                }
                if (chosenTime.Hours > 0)
                {
                    return $"" + rundurationstring + $"{chosenTime.Hours:D1}h {chosenTime.Minutes:D2}m {chosenTime.Seconds:D2}s</font>";
                }
                if (chosenTime.Minutes > 9)
                {
                    if (chosenTime.Seconds > 0)
                    {
                        return $"" + rundurationstring + $"{chosenTime.Minutes:D1}m {chosenTime.Seconds:D2}s</font>";
                    }
                    else
                    {
                        return $"" + rundurationstring + $"{chosenTime.Minutes:D1}m</font>";
                    }
                }
                if (chosenTime.Minutes > 0)
                {
                    if (chosenTime.Seconds > 0)
                    {
                        return $"" + rundurationstring + $"{chosenTime.Minutes:D1}m {chosenTime.Seconds:D2}s</font>";
                    }
                    else
                    {
                        return $"" + rundurationstring + $"{chosenTime.Minutes:D1}m</font>";
                    }
                }
                // Seconds of ten or more use two digits, and smaller values use a single digit, so
                // 7 s prints as "7s".
                if (chosenTime.Seconds > 9)
                {
                    return $"" + rundurationstring + $"{chosenTime.Seconds:D2}s</font>";
                }

                return $"" + rundurationstring + $"{chosenTime.Seconds:D1}s</font>";
            }
            else
            {
                return $"" + rundurationstring + $"0s</font>";
            }
        }
        /// <summary>
        /// Stops the four animations the wand may start or that aiming uses, and sets the entity's
        /// aiming attributes to not aiming, with aimingCancel set to 1.
        /// </summary>
        protected void StopAllAnimation(EntityAgent byEntity)
        {
            byEntity.StopAnimation("sneakidle");
            byEntity.StopAnimation("petlarge");
            byEntity.StopAnimation("throw");
            byEntity.StopAnimation("aim");

            byEntity.Attributes.SetInt("aiming", 0);
            byEntity.Attributes.SetInt("aimingCancel", 1);
        }
    }
}
