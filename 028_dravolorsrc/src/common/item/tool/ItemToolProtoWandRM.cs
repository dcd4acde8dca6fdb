/*
 * Implements a tiered casting wand whose hold-to-cast cycle runs through the held-interaction
 * hooks. OnHeldInteractStart validates the player and arms the cast. OnHeldInteractStep re-checks
 * each tick and may interrupt. OnHeldInteractStop either aborts an early release or completes the
 * cast, and OnHeldInteractCancel cleans up. Each stage that passes its checks forwards to the
 * matching callback of the spell that DravoLor.FullSpellDictionary holds under the name
 * GetSelectedSpellForCasting reads from the player's watched attributes. Per-player cast time and
 * recoil state sit in maps keyed by entity id, while tooltip text, repair crafting and client-only
 * particle shells around a ray-traced block round the class out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using dravolor.src.system.enums.spells;
using dravolor.src.system;
using dravolor.src.system.interfaces;
using dravolor.src.common.particle;
using dravolor.src.system.spells;

namespace dravolor.src.common.item.tool
{
    /// <summary>
    /// Vintage Story creates one collectible object per item type, so a single instance of this
    /// class serves every entity holding the wand. For that reason, per-player casting state is
    /// either keyed by entity id in the fields below or written to the holder's watched attributes,
    /// never kept in plain instance fields.
    /// </summary>
    public class ItemToolProtoWandRM : ItemSoulboundRM
    {
        public ParticleSystemRM ParticlesRM;
        public static string NAME { get; } = "ItemToolProtoWandRM";
        /// <summary>
        /// Supplies the modified mana cost that CheckAvailableManaBool compares against the
        /// player's mana. It is created in OnLoaded, so OnLoaded must have run before any mana
        /// check calls into it.
        /// </summary>
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;

        private ICoreClientAPI capi { get; set; }

        private GuiDialog dlg;

        private int SoulboundManaCostInert { get; set; }
        private int SoulboundManaCostTier1 { get; set; }
        private int SoulboundManaCostTier2 { get; set; }
        private int SoulboundManaCostTier3 { get; set; }
        public string LeftHandSlotElement { get; set; }
        private float BaseCastTime { get; set; }
        private int RepairCost { get; set; }
        /// <summary>
        /// Holds the cast time captured when each player starts a cast, keyed by entity id.
        /// GetBaseCastTime reads it so that OnHeldInteractStop and OnHeldInteractCancel compare
        /// elapsed time against the cast this player started, even if another holder started a
        /// different spell later. A new cast by the same player overwrites the entry.
        /// </summary>
        private Dictionary<long, float> castTimeByEntity = new Dictionary<long, float>();
        /// <summary>
        /// Entity ids whose cast began while the recoil debuff timer was above zero.
        /// OnHeldInteractStep removes an id when its penalty fires, and OnHeldInteractCancel
        /// removes it too, so an armed cast can be punished at most once.
        /// </summary>
        private HashSet<long> recoilArmedByEntity = new HashSet<long>();

        /// <summary>
        /// Keys into the entity's WatchedAttributes tree: a flag that gates every casting path and
        /// tooltip detail, and the integer mana pool that the mana check reads.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";

        /// <summary>
        /// Keys that hold the spell name currently selected for each wand tier.
        /// GetSelectedSpellForCasting reads the key matching the wand's code path and falls back to
        /// that tier's transmutation spell when the key is absent.
        /// </summary>
        protected string CastingToolCurrentlySelectedWandTier1SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier1-currentlyselectedspell-name_rm";
        protected string CastingToolCurrentlySelectedWandTier2SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier2-currentlyselectedspell-name_rm";
        protected string CastingToolCurrentlySelectedWandTier3SpellNameTextOnly { get; } = "entitybehavior-castingtoolwandtier3-currentlyselectedspell-name_rm";

        /// <summary>
        /// Keys for the elapsed-cast timer that the client writes each step, the boolean that marks
        /// an active cast, and the recoil debuff countdown that arms the recoil penalty at cast
        /// start.
        /// </summary>
        protected string CurrentSpellCastTimerTextOnly { get; } = "entitybehavior-currentspellcasttimer_rm";
        protected string IsCastingSpellTextOnly { get; } = "entitybehavior-iscastingspell_rm";
        protected string DebuffRecoilTimerTextOnly { get; } = "entitybehavior-debuff-recoil-timer_rm";

        private string RustMageClassName = "rustmage";
        private string WACharacterClassStringName = "characterClass";


        public ItemToolProtoWandRM() { }

        /// <summary>
        /// Runs once per item type on each side. On a server the cast to ICoreClientAPI yields
        /// null. The method sets fixed tier costs and the repair amount, then builds the particle
        /// and modifier helpers that the casting methods use later.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            this.capi = api as ICoreClientAPI;

            SoulboundManaCostInert = 10;
            SoulboundManaCostTier1 = 70;
            SoulboundManaCostTier2 = 120;
            SoulboundManaCostTier3 = 160;

            // Durability points restored by one repair craft in OnCreatedByCrafting, capped at the
            // item's maximum durability.
            RepairCost = 50;

            // Per-player cast time and recoil state are kept in maps keyed by entity id. This
            // field starts at 0 and then holds the last cast time started, which a player without
            // an entry of their own falls back on.
            BaseCastTime = 0;

            LeftHandSlotElement = EnumMagicElement.none.ToString();

            // InitEntityParticles is called right after construction, so the helper is ready
            // before any cast can use it.
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();

        }

        /// <summary>
        /// Builds tooltip text on the client only. On the server the method adds just the trailing
        /// blank line and the base information. Players whose unlock flag is missing or false see a
        /// single refusal line instead of spell details. The wand tier comes from the third
        /// dash-separated segment of the item code path. For that tier, each listed spell is looked
        /// up by name in FullSpellDictionary, and a name missing from the dictionary is skipped
        /// without output.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string itemcode01 = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string itemcode02 = inSlot.Itemstack.Collectible.FirstCodePart(2);

            string wandTier1SpellName = ESpellNames.transmutation1.ToString();

            if (api.World.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;

                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly) &&
                    capi.World.Player.Entity.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly, false))
                {
                    // The tooltip key is built from the first and third code segments, so each
                    // wand variant needs its own tooltip entry in the language file.
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemcode01 + "-" + itemcode02));
                    dsc.AppendLine(Lang.Get(" "));

                    // SPELL 01

                    if (itemcode02.Equals("tier1"))
                    {
                        wandTier1SpellName = ESpellNames.transmutation1.ToString();
                        if (DravoLor.FullSpellDictionary.ContainsKey(wandTier1SpellName))
                        {
                            SpellBase spellbase = DravoLor.FullSpellDictionary[wandTier1SpellName];
                            dsc.AppendLine("Spell: " + Lang.Get("dravolor:item-grimoire-" + spellbase.Id));
                            dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(spellbase.Description) + "</font>");
                            if (spellbase.ManaCost > 0)
                            {
                                dsc.AppendLine(Lang.Get("<font color=\"#99c9f9\">• Mana cost: </font>{0}", spellbase.ManaCost));
                            }
                            if (spellbase.CastTime > 0)
                            {
                                // The seconds suffix is appended after localisation, so the
                                // language entry must not add its own unit.
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", spellbase.CastTime) + "s");
                            }
                            if (spellbase.Damage > 0)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-damage", spellbase.Damage));
                            }
                        }
                    }

                    // SPELL 02 + 03

                    if (itemcode02.Equals("tier2"))
                    {
                        string wandTier2Spell1Name = ESpellNames.transmutation2.ToString();
                        if (DravoLor.FullSpellDictionary.ContainsKey(wandTier2Spell1Name))
                        {
                            SpellBase spellbase = DravoLor.FullSpellDictionary[wandTier2Spell1Name];
                            dsc.AppendLine("Spell: " + Lang.Get("dravolor:item-grimoire-" + spellbase.Id));
                            dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(spellbase.Description) + "</font>");
                            if (spellbase.ManaCost > 0)
                            {
                                dsc.AppendLine(Lang.Get("<font color=\"#99c9f9\">• Mana cost: </font>{0}", spellbase.ManaCost));
                            }
                            if (spellbase.CastTime > 0)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", spellbase.CastTime) + "s");
                            }
                            if (spellbase.Damage > 0)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-damage", spellbase.Damage));
                            }
                        }
                        dsc.AppendLine(" ");
                        string wandTier2Spell2Name = ESpellNames.serenity1.ToString();
                        if (DravoLor.FullSpellDictionary.ContainsKey(wandTier2Spell2Name))
                        {
                            SpellBase spellbase = DravoLor.FullSpellDictionary[wandTier2Spell2Name];
                            dsc.AppendLine("Spell: " + Lang.Get("dravolor:item-grimoire-" + spellbase.Id));
                            dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(spellbase.Description) + "</font>");
                            if (spellbase.ManaCost > 0)
                            {
                                dsc.AppendLine(Lang.Get("<font color=\"#99c9f9\">• Mana cost: </font>{0}", spellbase.ManaCost));
                            }
                            if (spellbase.CastTime > 0)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", spellbase.CastTime) + "s");
                            }
                        }
                    }

                    // SPELL 04 + 05 + 06

                    if (itemcode02.Equals("tier3"))
                    {
                        string wandTier3Spell1Name = ESpellNames.transmutation3.ToString();
                        if (DravoLor.FullSpellDictionary.ContainsKey(wandTier3Spell1Name))
                        {
                            SpellBase spellbase = DravoLor.FullSpellDictionary[wandTier3Spell1Name];
                            dsc.AppendLine("Spell: " + Lang.Get("dravolor:item-grimoire-" + spellbase.Id));
                            dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(spellbase.Description) + "</font>");
                            if (spellbase.ManaCost > 0)
                            {
                                dsc.AppendLine(Lang.Get("<font color=\"#99c9f9\">• Mana cost: </font>{0}", spellbase.ManaCost));
                            }
                            if (spellbase.CastTime > 0)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", spellbase.CastTime) + "s");
                            }
                            if (spellbase.Damage > 0)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-damage", spellbase.Damage));
                            }
                        }
                        dsc.AppendLine(" ");
                        string wandTier3Spell2Name = ESpellNames.serenity2.ToString();
                        if (DravoLor.FullSpellDictionary.ContainsKey(wandTier3Spell2Name))
                        {
                            SpellBase spellbase = DravoLor.FullSpellDictionary[wandTier3Spell2Name];
                            dsc.AppendLine("Spell: " + Lang.Get("dravolor:item-grimoire-" + spellbase.Id));
                            dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(spellbase.Description) + "</font>");
                            if (spellbase.ManaCost > 0)
                            {
                                dsc.AppendLine(Lang.Get("<font color=\"#99c9f9\">• Mana cost: </font>{0}", spellbase.ManaCost));
                            }
                            if (spellbase.CastTime > 0)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", spellbase.CastTime) + "s");
                            }
                        }
                        dsc.AppendLine(" ");
                        string wandTier3Spell3Name = ESpellNames.entropy1.ToString();
                        if (DravoLor.FullSpellDictionary.ContainsKey(wandTier3Spell3Name))
                        {
                            SpellBase spellbase = DravoLor.FullSpellDictionary[wandTier3Spell3Name];
                            dsc.AppendLine("Spell: " + Lang.Get("dravolor:item-grimoire-" + spellbase.Id));
                            dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + " " + Lang.Get(spellbase.Description) + "</font>");
                            if (spellbase.ManaCost > 0)
                            {
                                dsc.AppendLine(Lang.Get("<font color=\"#99c9f9\">• Mana cost: </font>{0}", spellbase.ManaCost));
                            }
                            if (spellbase.CastTime > 0)
                            {
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", spellbase.CastTime) + "s");
                            }
                        }
                    }
                }
                else
                {
                    // Shown instead of all spell details when magic is not unlocked for the local
                    // player.
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }

            // Runs on both sides, so the base text is always preceded by one spacer line.
            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        /// <summary>
        /// Returns a spell-selection hint with MouseButton None ahead of the base interaction help.
        /// Any code path containing "-stick", "-bamboostakes" or "-bone" gets only the base help.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            string itemcode01 = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string itemcode02 = inSlot.Itemstack.Collectible.FirstCodePart(1);

            if (inSlot.Itemstack.Collectible.Code.Path.Contains("-stick") ||
                inSlot.Itemstack.Collectible.Code.Path.Contains("-bamboostakes") ||
                inSlot.Itemstack.Collectible.Code.Path.Contains("-bone"))
            {
                return new WorldInteraction[] { }.Append(base.GetHeldInteractionHelp(inSlot));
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
        /// Entry point of a cast. The guards run in this order: first press, non-null entity,
        /// unlock flag, not floor sitting, player not silenced, no global cooldown, a spell
        /// selected, spell not disabled, enough mana. Only when all pass does it start animations,
        /// widen the picking range, record cast time and recoil state, and call the spell's
        /// OnCastStart. Early returns that do not set handling keep whatever value the base call
        /// left in it.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);

            // Calls with firstEvent false are ignored, so a cast is set up only once per press of
            // the button.
            if (!firstEvent)
            {
                return;
            }

            if (byEntity == null)
            {
                return;
            }


            // Refuses when the unlock flag is missing or set to false. The refusal text goes to
            // the player through RMHelpers.
            if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) ||
                (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }

            // Sitting on the floor blocks casting without a message.
            if (byEntity.Controls.FloorSitting)
            {
                return;
            }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // A silence timer above zero blocks the cast. The same timer is checked again each
                // step, so silencing a player mid-cast also ends the cast.
                if (player.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm", 0) > 0)
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-youaresilenced");
                    base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                    return;
                }

                // Only the presence of the global cooldown attribute is checked, not its value.
                // The return is silent and leaves handling as the base call set it.
                if (player.WatchedAttributes.HasAttribute(ESpellNames.globalcooldown.ToString()))
                {
                    return;
                }

                if (player.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
                {
                    if (player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                    {
                        EntityPlayer entityPlayer = byEntity as EntityPlayer;
                        // The sentinel name for "no spell" stops the cast before any dictionary
                        // lookup, so it never needs an entry in FullSpellDictionary.
                        if (GetSelectedSpellForCasting(entityPlayer).Equals(ESpellNames.nospell.ToString()))
                        {
                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-nospellselected");
                            return;
                        }

                        // DisabledSpellStatusDictionary maps spell names to an enabled flag. A
                        // matching entry whose value is false blocks the cast, while a spell with
                        // no entry counts as enabled.
                        var spellCheck = DravoLor.DisabledSpellStatusDictionary;
                        foreach (KeyValuePair<string, bool> element in spellCheck)
                        {
                            if (GetSelectedSpellForCasting(player).Equals(element.Key))
                            {
                                if (element.Value == false)
                                {
                                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisspellhasbeendisabled");
                                    base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                                    return;
                                }
                            }
                        }

                        // Uses the modified mana cost from SpellcastingModifiersRM. Equal mana and
                        // cost passes, so a player with 70 mana can start a spell costing exactly
                        // 70.
                        if (!CheckAvailableMana(player))
                        {
                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-insufficientmana");
                            return;
                        }

                        // Both animations are stopped again on every exit path: step
                        // interruptions, cancel, stop and attack start.
                        byEntity.StartAnimation("sneakidle");
                        byEntity.StartAnimation("petlarge");

                        // Widens the picking range to the spell's range plus a quarter block, so
                        // selections during the cast can reach the spell's target; a spell with
                        // Range 20 gives 20.25. Cancel, stop, attack start and most step
                        // interruptions restore GlobalConstants.DefaultPickingRange.
                        player.Player.WorldData.PickingRange = DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range + 0.25f;

                        // The dictionary indexer throws if the selected name is not a key, so
                        // every name stored in the selection attributes must be a registered
                        // spell. The cast time goes into both the shared field and this player's
                        // map entry.
                        BaseCastTime = DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].CastTime;
                        castTimeByEntity[player.EntityId] = BaseCastTime;

                        // Recoil is armed only when the debuff is already running at cast start; a
                        // debuff applied mid-cast does not arm it.
                        if (player.WatchedAttributes.GetInt(DebuffRecoilTimerTextOnly, 0) > 0)
                        {
                            recoilArmedByEntity.Add(player.EntityId);
                        }

                        // Passes the recorded cast time and the resolved spell name to the spell,
                        // along with three false flags.
                        DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byEntity as EntityPlayer)].OnCastStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling, false, false, false, BaseCastTime, GetSelectedSpellForCasting(byEntity as EntityPlayer));

                        // PreventDefault marks the use as handled, so the engine keeps calling
                        // OnHeldInteractStep and later Stop or Cancel for this use.
                        handling = EnumHandHandling.PreventDefault;
                        return;
                    }
                }
            }
            // Reached when the entity is not a player. NotHandled leaves the interaction to
            // default handling.
            handling = EnumHandHandling.NotHandled;
        }
        /// <summary>
        /// Called repeatedly while the button is held, with secondsUsed counting up from the press.
        /// Returning false ends the held use and returning true continues it. Each call
        /// re-validates silence, movement, mana and recoil before forwarding to the spell's
        /// OnCastStep, so a condition that changes mid-cast interrupts the cast on the next tick.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
            {
                return false;
            }

            if (!(byEntity is EntityPlayer))
            {
                return false;
            }
            EntityPlayer player = (EntityPlayer)byEntity;

            if (byEntity.Controls.FloorSitting)
            {
                return false;
            }

            // Marks the player as casting on the first step of a use; later steps see the flag
            // already set and skip the write.
            if (!player.WatchedAttributes.GetBool(IsCastingSpellTextOnly))
            {
                player.WatchedAttributes.SetBool(IsCastingSpellTextOnly, true);
            }

            
            // A silence landing mid-cast ends the use, restores the picking range and stops the
            // cast animations.
            if (player.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm", 0) > 0)
            {
                player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                byEntity.StopAnimation("sneakidle");
                byEntity.StopAnimation("petlarge");
                return false;
            }

            // Unless the spell's MoveWhileCasting allows it, any movement or jump input interrupts
            // the cast. The chat notice is sent only from the server side.
            if ((!DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].MoveWhileCasting) &&
                (player.Controls.TriesToMove || player.Controls.Jump))
            {
                byEntity.StopAnimation("sneakidle");
                byEntity.StopAnimation("petlarge");

                SendServerToPlayerMessage(player, "msg-world-spellinterrupted");
                return false;
            }

            // Mana is re-checked every tick against the modified cost, so spending mana elsewhere
            // during the cast interrupts it. CheckAvailableMana also sends the shortage notice
            // from the server.
            if (!CheckAvailableMana(player))
            {
                player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                byEntity.StopAnimation("sneakidle");
                byEntity.StopAnimation("petlarge");

                return false;
            }

            // Example: the recoil debuff was active at cast start; on the first tick after one
            // second has passed, the id is removed, the player takes 0.25 injury damage with
            // knockback 1.5 from a point two blocks below a spot a quarter block ahead of them,
            // and the cast is cancelled.
            if (recoilArmedByEntity.Contains(player.EntityId) && secondsUsed > 1f)
            {
                EntityPos epos = player.Pos.AheadCopy(0.25);

                recoilArmedByEntity.Remove(player.EntityId);

                player.ReceiveDamage(new DamageSource()
                {
                    Source = EnumDamageSource.Block,
                    Type = EnumDamageType.Injury,
                    SourcePos = epos.XYZ.Add(new Vec3d(0, -2, 0)),
                    KnockbackStrength = 1.5f,
                }, 0.25f);

                // Cancel is invoked directly with reason Death, so its cleanup and the spell's
                // OnCastCancel both run. The "spell casting stopped" notice, which requires
                // ReleasedMouse, is not sent.
                OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, EnumItemUseCancelReason.Death);

                return false;
            }

            // Only the client records the elapsed time. OnHeldInteractCancel reads this attribute
            // to decide whether the release came before the cast time was reached.
            if (player.World.Side.IsClient())
            {
                player.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, secondsUsed);
            }

            int r = 0, g = 0, b = 0, a = 0;

            if (GetSelectedSpellForCasting(player).Equals(ESpellNames.serenity1.ToString()))
            {
                g = 220 + api.World.Rand.Next(25);
                b = 200 + api.World.Rand.Next(25);
                a = 130 + api.World.Rand.Next(5);
                r = 220 + api.World.Rand.Next(35);
            }

            if (GetSelectedSpellForCasting(player).Equals(ESpellNames.serenity2.ToString()))
            {
                g = 220 + api.World.Rand.Next(25);
                b = 200 + api.World.Rand.Next(25);
                a = 130 + api.World.Rand.Next(5);
                r = 220 + api.World.Rand.Next(35);
            }

            if (GetSelectedSpellForCasting(player).Equals(ESpellNames.entropy1.ToString()))
            {
                g = 200 + api.World.Rand.Next(25);
                b = 200 + api.World.Rand.Next(25);
                a = 100 + api.World.Rand.Next(25);
                r = 220 + api.World.Rand.Next(35);
            }

            // The spell receives every tick that survives the checks above, with the same three
            // false flags used at cast start.
            DravoLor.FullSpellDictionary[GetSelectedSpellForCasting((EntityPlayer)byEntity)].OnCastStep(secondsUsed, slot, byEntity, blockSel, entitySel, false, false, false);

            return true;
        }
        /// <summary>
        /// Cleanup path for an interrupted use, such as releasing early, an engine cancel or the
        /// recoil penalty. It restores range, recoil state, animations and attributes before the
        /// spell's OnCastCancel runs. Returning true lets the cancellation go ahead; non-player
        /// entities return true without any cleanup.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            if (byEntity == null)
            {
                return false;
            }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                // Disarms recoil so a cancelled cast cannot carry the penalty into the player's
                // next cast.
                recoilArmedByEntity.Remove(player.EntityId);

                byEntity.StopAnimation("sneakidle");
                byEntity.StopAnimation("petlarge");

                player.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);

                float tempTimer = player.WatchedAttributes.GetFloat(CurrentSpellCastTimerTextOnly, 0);
                // Example: with a cast time of 2.0 s, releasing the mouse when the recorded timer
                // reads 1.2 s sends the "stopped" message, while a timer of 2.0 s or more, or any
                // other cancel reason, stays silent.
                if (cancelReason == EnumItemUseCancelReason.ReleasedMouse && tempTimer < GetBaseCastTime(player))
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcastingstopped");
                }

                // The timer is cleared before the spell's OnCastCancel runs, so the spell sees a
                // zero timer.
                player.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0);

                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].OnCastCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason, false, false, false);
            }

            return true;
        }
        /// <summary>
        /// Completion path after the button is released. An early release only resets state.
        /// Otherwise the method spawns the spell's particle shells on the client, resets the
        /// casting attributes and animations, calls the spell's OnCastStop, restores the picking
        /// range and, on the server, takes one point of durability from the wand.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
            {
                return;
            }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // guard for quick open close
                if (secondsUsed < GetBaseCastTime(player))
                {
                    player.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    player.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0);
                    byEntity.StopAnimation("sneakidle");
                    byEntity.StopAnimation("petlarge");
                    player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                    return;
                }

                int r = 0, g = 0, b = 0, a = 0;

                // Transmutation tier one builds a random colour, converts three of its channels to
                // HSV for the particle shells, and traces for an entity within the configured base
                // range. Shells of 30 and 60 particles at radii 0.9 and 0.85 appear only when the
                // trace finds no entity. On the server the spawn helpers return at once, so only
                // the trace runs there.
                if (GetSelectedSpellForCasting(player).Equals(ESpellNames.transmutation1.ToString()))
                {
                    g = 20 + api.World.Rand.Next(125);
                    b = 180 + api.World.Rand.Next(80);
                    a = 210 + api.World.Rand.Next(40);
                    r = 220 + api.World.Rand.Next(35);

                    int[] col = ColorUtil.RgbToHsvInts(g, b, a);

                    Entity targetEntity = RayTraceDestinationSelectedEntityAgent(player, DravoLor.configSpell.TRANSMUTATION1_BASE_RANGE);
                    if (targetEntity != null)
                    {
                        g = 180 + api.World.Rand.Next(50);
                        b = 0 + api.World.Rand.Next(1);
                        a = 20 + api.World.Rand.Next(40);
                        r = 220 + api.World.Rand.Next(35);
                    }
                    else
                    {
                        TrySpawnSphereSelectParticlesOuterShellTier1((EntityPlayer)byEntity, 30, true, col[0], col[1], col[2], r, 0.9f);
                        TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier1((EntityPlayer)byEntity, 60, true, col[0], col[1], col[2], r, 0.85f);
                    }
                }

                // Transmutation tier two uses the same colour and trace logic, but its shells are
                // larger: 100 particles at radius 1.85 and 350 stationary particles at 1.85, again
                // only when no entity is hit.
                if (GetSelectedSpellForCasting(player).Equals(ESpellNames.transmutation2.ToString()))
                {
                    g = 20 + api.World.Rand.Next(125);
                    b = 180 + api.World.Rand.Next(80);
                    a = 210 + api.World.Rand.Next(40);
                    r = 220 + api.World.Rand.Next(35);

                    int[] col = ColorUtil.RgbToHsvInts(g, b, a);

                    Entity targetEntity = RayTraceDestinationSelectedEntityAgent(player, DravoLor.configSpell.TRANSMUTATION1_BASE_RANGE);
                    if (targetEntity == null)
                    {
                        TrySpawnSphereSelectParticlesOuterShellTier2((EntityPlayer)byEntity, 100, true, col[0], col[1], col[2], r, 1.85f);
                        TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier2((EntityPlayer)byEntity, 350, true, col[0], col[1], col[2], r, 1.85f);
                    }
                }

                // Transmutation tier three spawns the largest shells, 150 particles at radius 2.95
                // and 500 stationary particles at 2.85, under the same no-entity condition.
                if (GetSelectedSpellForCasting(player).Equals(ESpellNames.transmutation3.ToString()))
                {
                    g = 20 + api.World.Rand.Next(125);
                    b = 180 + api.World.Rand.Next(80);
                    a = 210 + api.World.Rand.Next(40);
                    r = 220 + api.World.Rand.Next(35);

                    int[] col = ColorUtil.RgbToHsvInts(g, b, a);

                    Entity targetEntity = RayTraceDestinationSelectedEntityAgent(player, DravoLor.configSpell.TRANSMUTATION1_BASE_RANGE);
                    if (targetEntity == null)
                    {
                        TrySpawnSphereSelectParticlesOuterShellTier3((EntityPlayer)byEntity, 150, true, col[0], col[1], col[2], r, 2.95f);
                        TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier3((EntityPlayer)byEntity, 500, true, col[0], col[1], col[2], r, 2.85f);
                    }
                }

                // Both serenity spells spawn 250 particles in the stationary tier-three shell at
                // radius 1.75 around the traced block, without any entity trace.
                if (GetSelectedSpellForCasting(player).Equals(ESpellNames.serenity1.ToString()))
                {
                    g = 220 + api.World.Rand.Next(25);
                    b = 200 + api.World.Rand.Next(25);
                    a = 130 + api.World.Rand.Next(5);
                    r = 220 + api.World.Rand.Next(35);

                    int[] col = ColorUtil.RgbToHsvInts(g, b, a);
                    TrySpawnSphereSelectParticlesOuterShellStationaryTier3((EntityPlayer)byEntity, 250, true, col[0], col[1], col[2], r, 1.75f);
                }

                if (GetSelectedSpellForCasting(player).Equals(ESpellNames.serenity2.ToString()))
                {
                    g = 220 + api.World.Rand.Next(25);
                    b = 200 + api.World.Rand.Next(25);
                    a = 130 + api.World.Rand.Next(5);
                    r = 220 + api.World.Rand.Next(35);

                    int[] col = ColorUtil.RgbToHsvInts(g, b, a);
                    TrySpawnSphereSelectParticlesOuterShellStationaryTier3((EntityPlayer)byEntity, 250, true, col[0], col[1], col[2], r, 1.75f);
                }

                // Casting state is cleared before OnCastStop, so the spell's stop handler sees the
                // player as no longer casting.
                player.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                player.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0);

                byEntity.StopAnimation("sneakidle");
                byEntity.StopAnimation("petlarge");

                // The picking range is restored only after this call, so the range set at cast
                // start is still in effect while OnCastStop runs.
                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].OnCastStop(secondsUsed, slot, byEntity, blockSel, entitySel, false, false, false);

                player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;

                // Durability is changed only on the server, by one point per completed cast.
                // MarkDirty makes the changed stack sync to the client.
                if (byEntity.World.Side.IsServer())
                {
                    slot.Itemstack.Collectible.DamageItem(byEntity.World, byEntity, slot, 1, true);
                    slot.MarkDirty();
                }
            }
        }
        /// <summary>
        /// A left click while holding the wand clears the client cast timer, stops the cast
        /// animations and restores the default picking range for players.
        /// </summary>
        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                if (player.World.Side.IsClient())
                {
                    player.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0);
                }

                byEntity.StopAnimation("sneakidle");
                byEntity.StopAnimation("petlarge");

                player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;

                handling = EnumHandHandling.NotHandled;
            }

            handling = EnumHandHandling.Handled;
        }

        /// <summary>
        /// Returning false leaves ingredient consumption to the default crafting logic.
        /// </summary>
        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            return false;
        }

        /// <summary>
        /// The empty body overrides the base collection behaviour, so picking the wand up runs no
        /// base-class logic.
        /// </summary>
        public override void OnCollected(ItemStack stack, Entity entity)
        {
        }

        /// <summary>
        /// Handles repair crafts, identified by a recipe path containing "repair". DummySlot
        /// outputs are skipped so that preview crafts change nothing. Example with max 400 and
        /// RepairCost 50: remaining 380 gives 430, which exceeds the cap, so durability is set to
        /// 400; a stored durability of 200 becomes 250. An item already at full durability is left
        /// unchanged.
        /// </summary>
        public override void OnCreatedByCrafting(ItemSlot[] inSlots, ItemSlot outputSlot, IRecipeBase byRecipe)
        {
            if (outputSlot is DummySlot) return;

            if (byRecipe.Name.Path.Contains("repair"))
            {
                int dura = outputSlot.Itemstack.Collectible.GetRemainingDurability(outputSlot.Itemstack);
                int maxdura = GetMaxDurability(outputSlot.Itemstack);

                if (dura < maxdura)
                {
                    if ((dura + RepairCost) > maxdura)
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", maxdura);
                    }
                    else
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", RepairCost + outputSlot.Itemstack.Attributes.GetInt("durability", 0));
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the cast time recorded for this player at their last cast start, or the shared
        /// field when the player has no entry. Example: a player who started a 2.5 s spell gets 2.5
        /// even if another player has since started a 1 s spell.
        /// </summary>
        private float GetBaseCastTime(EntityPlayer player)
        {
            float castTime;
            return castTimeByEntity.TryGetValue(player.EntityId, out castTime) ? castTime : BaseCastTime;
        }

        /// <summary>
        /// Wraps CheckAvailableManaBool and adds a chat notice on failure; the notice is sent only
        /// from the server.
        /// </summary>
        private bool CheckAvailableMana(EntityPlayer byPlayer)
        {
            if (CheckAvailableManaBool(byPlayer) == true)
            {
                return true;
            }

            SendServerToPlayerMessage(byPlayer, "msg-world-insufficientmana");
            return false;
        }

        /// <summary>
        /// True only when the unlock flag exists and is true and the modified cost does not exceed
        /// current mana. Missing mana reads as 0. Example: with 70 mana, a cost of 70 passes and a
        /// cost of 71 fails.
        /// </summary>
        public bool CheckAvailableManaBool(EntityPlayer byPlayer)
        {
            if (byPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (byPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false) == true)
                {
                    int currentMana = byPlayer.WatchedAttributes.GetInt(CurrentManaTextOnly, 0);

                    // The cost is computed for the currently selected spell through
                    // SpellcastingModifiersRM, not taken from the tier cost fields.
                    int manaCost = SpellcastingModifiersRM.CalculateModifiedSpellAttributeManaCost(byPlayer, GetSelectedSpellForCasting(byPlayer));

                    if (manaCost > currentMana)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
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
        /// Resolves the spell name from the wand's code path. A path containing "-tier2" reads the
        /// tier-two selection attribute, with transmutation2 as the default when the attribute is
        /// absent. The checks run in order and a later match overwrites an earlier one. A path
        /// without any tier marker yields transmutation1.
        /// </summary>
        private string GetSelectedSpellForCasting(EntityPlayer byPlayer)
        {
            string spellname = ESpellNames.transmutation1.ToString();

            if (Code.Path.Contains("-tier1"))
            {
                spellname = byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedWandTier1SpellNameTextOnly, ESpellNames.transmutation1.ToString());
            }

            if (Code.Path.Contains("-tier2"))
            {
                spellname = byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedWandTier2SpellNameTextOnly, ESpellNames.transmutation2.ToString());
            }

            if (Code.Path.Contains("-tier3"))
            {
                spellname = byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedWandTier3SpellNameTextOnly, ESpellNames.transmutation3.ToString());
            }

            return spellname;
        }

        /// <summary>
        /// Sends a localised notification to the player's general chat, with "dravolor:" prefixed
        /// to the key. Calls made on the client do nothing.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                IServerPlayer targetEntitySendMessageTo = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;

                targetEntitySendMessageTo.SendMessage(GlobalConstants.GeneralChatGroup,
                    Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
            }
        }

        /// <summary>
        /// Returns the damage as coloured markup text. The blended generic damage stat is added to
        /// the blended stat for the spell's essence, matched by string, and the damage is
        /// multiplied by that sum minus one. Example: damage 10, generic 1.0 and light 1.2 give a
        /// sum of 2.2, so 10 × 1.2 = 12.0, shown in green. A result equal to the input is shown in
        /// the neutral colour and a lower one in orange.
        /// </summary>
        protected string ApplyDamageModifiers(EntityPlayer player, float damage)
        {
            float tempdamage = damage;

            float genericmodifierdamage = player.Stats.GetBlended("genericmodifierdamage");

            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                float lightattackdamage = player.Stats.GetBlended("lightattackdamagemodifier");
                genericmodifierdamage = genericmodifierdamage + lightattackdamage;
            }
            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                float neutralattackdamage = player.Stats.GetBlended("neutralattackdamagemodifier");
                genericmodifierdamage = genericmodifierdamage + neutralattackdamage;
            }
            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                float darkattackdamage = player.Stats.GetBlended("darkattackdamagemodifier");
                genericmodifierdamage = genericmodifierdamage + darkattackdamage;
            }

            tempdamage = tempdamage * (genericmodifierdamage - (1.0f));

            string colorbase = "<font color=\"#e4d9ca\">";
            if (tempdamage > damage)
            {
                colorbase = "<font color=\"#00ff9b\">";
            }
            if (tempdamage < damage)
            {
                colorbase = "<font color=\"#ff6a00\">";
            }

            // The value is formatted to one decimal place, so 12 is shown as "12.0".
            return colorbase + tempdamage.ToString("0.0") + "</font>";
        }

        /// <summary>
        /// Scales a duration with the same rule as the damage: the blended generic duration stat
        /// plus the stat for the spell's essence, minus one, multiplies maxduration. The result is
        /// coloured against the unscaled value and then formatted as compact time text. Example:
        /// maxduration 600 with a sum of 2.0 stays 600 seconds, shown as "10m" in the neutral
        /// colour.
        /// </summary>
        public string GetRemainingTime(EntityPlayer player, float maxduration)
        {
            float tempduration = maxduration;

            float genericmodifierdurationpositive = player.Stats.GetBlended("genericmodifierduration");
            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                float lightbuffdurationmodifier = player.Stats.GetBlended("lightbuffdurationmodifier");
                genericmodifierdurationpositive = genericmodifierdurationpositive + lightbuffdurationmodifier;
            }
            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                float neutralbuffdurationmodifier = player.Stats.GetBlended("neutralbuffdurationmodifier");
                genericmodifierdurationpositive = genericmodifierdurationpositive + neutralbuffdurationmodifier;
            }
            if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].EssenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                float darkbuffdurationmodifier = player.Stats.GetBlended("darkbuffdurationmodifier");
                genericmodifierdurationpositive = genericmodifierdurationpositive + darkbuffdurationmodifier;
            }

            tempduration = tempduration * (genericmodifierdurationpositive - (1.0f));

            string colorbase = "<font color=\"#e4d9ca\">";
            if (tempduration > maxduration)
            {
                colorbase = "<font color=\"#00ff9b\">";
            }
            if (tempduration < maxduration)
            {
                colorbase = "<font color=\"#ff6a00\">";
            }

            float milliseconds = tempduration * 1000f;
            // A zero or negative scaled duration short-circuits to "0s", so a sum of 1.0 or less
            // never builds a TimeSpan.
            if (milliseconds <= 0)
            {
                return colorbase + "0s" + "</font>";
            }
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(milliseconds);

            // Example: 36000 s or more shows two-digit hours such as "10h 00m 00s", and 3725 s
            // shows "1h 02m 05s".
            if (timeSpan.Hours > 9)
            {
                return colorbase + $"{timeSpan.Hours:D2}h {timeSpan.Minutes:D2}m {timeSpan.Seconds:D2}s" + "</font>";
            }
            else if (timeSpan.Hours > 0)
            {
                return colorbase + $"{timeSpan.Hours:D1}h {timeSpan.Minutes:D2}m {timeSpan.Seconds:D2}s" + "</font>";
            }
            else if (timeSpan.Minutes > 9)
            {
                if (timeSpan.Seconds > 0)
                {
                    return colorbase + $"{timeSpan.Minutes:D1}m {timeSpan.Seconds:D2}s" + "</font>";
                }
                else
                {
                    return colorbase + $"{timeSpan.Minutes:D1}m" + "</font>";
                }
            }
            else if (timeSpan.Minutes > 0)
            {
                if (timeSpan.Seconds > 0)
                {
                    return colorbase + $"{timeSpan.Minutes:D1}m {timeSpan.Seconds:D2}s" + "</font>";
                }
                else
                {
                    return colorbase + $"{timeSpan.Minutes:D1}m" + "</font>";
                }
            }
            else if (timeSpan.Seconds > 9)
            {
                return colorbase + $"{timeSpan.Seconds:D2}s" + "</font>";
            }
            else
            {
                return colorbase + $"{timeSpan.Seconds:D1}s" + "</font>";
            }
        }

        /// <summary>
        /// Casts a ray from the entity's eye along its pitch and yaw for maxDist. The result is the
        /// position of the selected block, or the point maxDist ahead when no block selection comes
        /// back, converted to a block position. The particle shells use this position as their
        /// centre.
        /// </summary>
        protected BlockPos RayTraceDestinationSelectedBlockPosition(Entity sourceentityIn, float maxDist)
        {
            Entity sourceEntity = sourceentityIn;

            sourceEntity.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceEntity.Pos.Pitch = sourceentityIn.Pos.Pitch;
            
            // The ray starts at eye height, the feet position plus LocalEyePos, so it matches what
            // the player is looking at.
            Vec3d start = sourceEntity.Pos.XYZ.Add(sourceEntity.LocalEyePos);
            float maxdist = maxDist;

            BlockSelection blockSel = new BlockSelection();
            EntitySelection entitySel = new EntitySelection();
            // Blocks in the Meta render pass are transparent to the ray. Entities count only if
            // they are alive, not the caster, and either interactable or carrying a
            // netCaughtItemCode attribute.
            sourceEntity.World.RayTraceForSelection(start, sourceEntity.Pos.Pitch, sourceEntity.Pos.Yaw, maxdist, ref blockSel, ref entitySel, (BlockPos pos, Block block) => block == null || block.RenderPass != EnumChunkRenderPass.Meta, e => e.Alive && (e.IsInteractable || e.Properties.Attributes?["netCaughtItemCode"].Exists == true) && e.EntityId != sourceEntity.EntityId);

            Vec3d end = start;
            // A hit block gives its corner coordinate, and the shells later add 0.5 on each axis
            // to centre on it.
            if (blockSel != null)
            {
                end = blockSel.Position.ToVec3d();
            }
            else
            {
                end = start.AheadCopy(maxDist, sourceEntity.Pos.Pitch, sourceEntity.Pos.Yaw);
            }

            return end.AsBlockPos;
        }

        /// <summary>
        /// Client-only effect that spawns maxloopIn particles on a sphere around the block the
        /// player is looking at, traced with the selected spell's range. Each particle gets a fresh
        /// random colour converted to HSV. When finishedIn is true the sphere uses radiusIn and
        /// particles fly outward from the centre at speed 11. When it is false the radius is a
        /// fixed 0.75 and the default spread velocities stay in place.
        /// </summary>
        private void TrySpawnSphereSelectParticlesOuterShellTier1(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {
            if (player.World.Side.IsServer())
            {
                return;
            }

            BlockPos selectionCenterPoint = RayTraceDestinationSelectedBlockPosition(
                player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);

            int r = rIn;
            int g = gIn;
            int b = bIn;
            int a = aIn;

            // Base look shared by every shell: quads without gravity that shrink quadratically and
            // fade linearly to invisible, survive in air and liquid, and live about 0.05 s unless
            // changed below. NatFloat.createUniform(avg, var) draws uniformly within avg ± var.
            AdvancedParticleProperties basicParticles = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[] { NatFloat.createUniform(r, 0), NatFloat.createUniform(g, 0), NatFloat.createUniform(b, 0), NatFloat.createUniform(a, 0) },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[] {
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
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // This is a reference to the same object, not a copy, so every change below also
            // changes basicParticles.
            AdvancedParticleProperties customParticles = basicParticles;

            // Raises the quantity drawn per SpawnParticles call to about 1.2, with the 0.1
            // variance set above.
            customParticles.Quantity.avg = (float)(3 * 0.4f);

            customParticles.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            customParticles.Velocity[1].avg = (float)((0.3 + 0.3 * player.World.Rand.NextDouble())) * 2;
            customParticles.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;

            customParticles.Velocity = new NatFloat[] {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };

            // Zero position variance places each particle exactly at basePos, which keeps them on
            // the sphere surface.
            customParticles.PosOffset[0].var = 0;
            customParticles.PosOffset[1].var = 0;
            customParticles.PosOffset[2].var = 0;

            Vec3d asVec3d = selectionCenterPoint.ToVec3d();

            // One SpawnParticles call per iteration. Each call uses the shared properties exactly
            // as mutated in that iteration.
            for (int i = 0; i < maxloopIn; i++)
            {
                r = 20 + api.World.Rand.Next(125);
                g = 180 + api.World.Rand.Next(80);
                b = 210 + api.World.Rand.Next(40);
                a = 220 + api.World.Rand.Next(35);

                // Alpha a is kept outside the HSV conversion and supplied as the fourth component.
                int[] col = ColorUtil.RgbToHsvInts(r, g, b);

                customParticles.HsvaColor = new NatFloat[] { NatFloat.createUniform(col[0], 0), NatFloat.createUniform(col[1], 0), NatFloat.createUniform(col[2], 0), NatFloat.createUniform(a, 0) };

                Vec3d selectionTarget = selectionCenterPoint.ToVec3d().Add(0.5, 0.5, 0.5);
                // Random components in the range -0.5 to 0.5, normalised to a unit direction, pick
                // the point on the sphere.
                Vec3f randomPointOnSphere = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
                float baseAxisLinePlotDistance = 0.75f;
                if (finishedIn == true)
                {
                    baseAxisLinePlotDistance = radiusIn;
                }
                // Example: with radius 0.9 and direction (0.6, 0.8, 0), the particle spawns at the
                // block centre plus (0.54, 0.72, 0).
                Vec3d spawnPos = selectionTarget.AddCopy(randomPointOnSphere.X * baseAxisLinePlotDistance, randomPointOnSphere.Y * baseAxisLinePlotDistance, randomPointOnSphere.Z * baseAxisLinePlotDistance);

                customParticles.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);
                // Unit vector from the spawn point back toward the centre; it is negated below, so
                // particles move away from the centre.
                Vec3f particleVectors = new Vec3f((float)(selectionTarget.X - spawnPos.X), (float)(selectionTarget.Y - spawnPos.Y), (float)(selectionTarget.Z - spawnPos.Z)).Normalize();

                if (finishedIn == true)
                {
                    float zoomStrength = 11;

                    Vec3f pullOut = particleVectors * zoomStrength;

                    // The 0.8 variance from the velocity arrays stays in place, so each axis gets
                    // up to ±0.8 of jitter around the directed speed.
                    customParticles.Velocity[0].avg = -pullOut.X;
                    customParticles.Velocity[1].avg = -pullOut.Y;
                    customParticles.Velocity[2].avg = -pullOut.Z;

                    // Life is lengthened to about 0.25 s with terrain collision off, so outward
                    // particles pass through blocks until they fade.
                    customParticles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);

                    customParticles.TerrainCollision = false;
                }

                player.World.SpawnParticles(customParticles);
            }
        }
        /// <summary>
        /// Same sphere shell as tier one, with larger particles of 0.75 ± 0.25, an outward speed of
        /// 35 when finished, and a shorter life of about 0.15 s.
        /// </summary>
        private void TrySpawnSphereSelectParticlesOuterShellTier2(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {
            if (player.World.Side.IsServer())
            {
                return;
            }

            BlockPos selectionCenterPoint = RayTraceDestinationSelectedBlockPosition(
                player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);

            int r = rIn;
            int g = gIn;
            int b = bIn;
            int a = aIn;

            AdvancedParticleProperties basicParticles = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[] { NatFloat.createUniform(r, 0), NatFloat.createUniform(g, 0), NatFloat.createUniform(b, 0), NatFloat.createUniform(a, 0) },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[] {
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
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            AdvancedParticleProperties customParticles = basicParticles;

            customParticles.Quantity.avg = (float)(3 * 0.4f);

            customParticles.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            customParticles.Velocity[1].avg = (float)((0.3 + 0.3 * player.World.Rand.NextDouble())) * 2;
            customParticles.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;

            customParticles.Velocity = new NatFloat[] {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };

            customParticles.PosOffset[0].var = 0;
            customParticles.PosOffset[1].var = 0;
            customParticles.PosOffset[2].var = 0;

            Vec3d asVec3d = selectionCenterPoint.ToVec3d();

            for (int i = 0; i < maxloopIn; i++)
            {
                r = 20 + api.World.Rand.Next(125);
                g = 180 + api.World.Rand.Next(80);
                b = 210 + api.World.Rand.Next(40);
                a = 220 + api.World.Rand.Next(35);

                int[] col = ColorUtil.RgbToHsvInts(r, g, b);

                customParticles.HsvaColor = new NatFloat[] { NatFloat.createUniform(col[0], 0), NatFloat.createUniform(col[1], 0), NatFloat.createUniform(col[2], 0), NatFloat.createUniform(a, 0) };

                Vec3d selectionTarget = selectionCenterPoint.ToVec3d().Add(0.5, 0.5, 0.5);
                Vec3f randomPointOnSphere = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
                float baseAxisLinePlotDistance = 0.75f;
                if (finishedIn == true)
                {
                    baseAxisLinePlotDistance = radiusIn;
                }
                Vec3d spawnPos = selectionTarget.AddCopy(randomPointOnSphere.X * baseAxisLinePlotDistance, randomPointOnSphere.Y * baseAxisLinePlotDistance, randomPointOnSphere.Z * baseAxisLinePlotDistance);

                customParticles.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);
                Vec3f particleVectors = new Vec3f((float)(selectionTarget.X - spawnPos.X), (float)(selectionTarget.Y - spawnPos.Y), (float)(selectionTarget.Z - spawnPos.Z)).Normalize();

                if (finishedIn == true)
                {
                    float zoomStrength = 35;

                    Vec3f pullOut = particleVectors * zoomStrength;

                    customParticles.Velocity[0].avg = -pullOut.X;
                    customParticles.Velocity[1].avg = -pullOut.Y;
                    customParticles.Velocity[2].avg = -pullOut.Z;

                    customParticles.LifeLength = NatFloat.createUniform(0.15f, 0.05f);

                    customParticles.TerrainCollision = false;
                }

                player.World.SpawnParticles(customParticles);
            }
        }
        /// <summary>
        /// Same sphere shell as tier two, but with the highest outward speed, 50, and the same life
        /// of about 0.15 s.
        /// </summary>
        private void TrySpawnSphereSelectParticlesOuterShellTier3(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {
            if (player.World.Side.IsServer())
            {
                return;
            }

            BlockPos selectionCenterPoint = RayTraceDestinationSelectedBlockPosition(
                player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);

            int r = rIn;
            int g = gIn;
            int b = bIn;
            int a = aIn;

            AdvancedParticleProperties basicParticles = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[] { NatFloat.createUniform(r, 0), NatFloat.createUniform(g, 0), NatFloat.createUniform(b, 0), NatFloat.createUniform(a, 0) },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[] {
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
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            AdvancedParticleProperties customParticles = basicParticles;

            customParticles.Quantity.avg = (float)(3 * 0.4f);

            customParticles.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            customParticles.Velocity[1].avg = (float)((0.3 + 0.3 * player.World.Rand.NextDouble())) * 2;
            customParticles.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;

            customParticles.Velocity = new NatFloat[] {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };

            customParticles.PosOffset[0].var = 0;
            customParticles.PosOffset[1].var = 0;
            customParticles.PosOffset[2].var = 0;

            Vec3d asVec3d = selectionCenterPoint.ToVec3d();

            for (int i = 0; i < maxloopIn; i++)
            {
                r = 20 + api.World.Rand.Next(125);
                g = 180 + api.World.Rand.Next(80);
                b = 210 + api.World.Rand.Next(40);
                a = 220 + api.World.Rand.Next(35);

                int[] col = ColorUtil.RgbToHsvInts(r, g, b);

                customParticles.HsvaColor = new NatFloat[] { NatFloat.createUniform(col[0], 0), NatFloat.createUniform(col[1], 0), NatFloat.createUniform(col[2], 0), NatFloat.createUniform(a, 0) };

                Vec3d selectionTarget = selectionCenterPoint.ToVec3d().Add(0.5, 0.5, 0.5);
                Vec3f randomPointOnSphere = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
                float baseAxisLinePlotDistance = 0.75f;
                if (finishedIn == true)
                {
                    baseAxisLinePlotDistance = radiusIn;
                }
                Vec3d spawnPos = selectionTarget.AddCopy(randomPointOnSphere.X * baseAxisLinePlotDistance, randomPointOnSphere.Y * baseAxisLinePlotDistance, randomPointOnSphere.Z * baseAxisLinePlotDistance);

                customParticles.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);
                Vec3f particleVectors = new Vec3f((float)(selectionTarget.X - spawnPos.X), (float)(selectionTarget.Y - spawnPos.Y), (float)(selectionTarget.Z - spawnPos.Z)).Normalize();

                if (finishedIn == true)
                {
                    float zoomStrength = 50;

                    Vec3f pullOut = particleVectors * zoomStrength;

                    customParticles.Velocity[0].avg = -pullOut.X;
                    customParticles.Velocity[1].avg = -pullOut.Y;
                    customParticles.Velocity[2].avg = -pullOut.Z;

                    customParticles.LifeLength = NatFloat.createUniform(0.15f, 0.05f);

                    customParticles.TerrainCollision = false;
                }

                player.World.SpawnParticles(customParticles);
            }
        }

        /// <summary>
        /// Variant used by the serenity spells. It does not recolour per particle, so every
        /// particle uses the HSV values passed in, and its velocity evolves quadratically with a
        /// base life of about 0.45 s. When finished, velocity is not negated, so particles move
        /// toward the centre at a random speed between 0 and 100 and live about 0.25 s.
        /// </summary>
        private void TrySpawnSphereSelectParticlesOuterShellStationaryTier3(EntityPlayer player, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {
            if (player.World.Side.IsServer())
            {
                return;
            }

            BlockPos selectionCenterPoint = RayTraceDestinationSelectedBlockPosition(
                player, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].Range);

            int r = rIn;
            int g = gIn;
            int b = bIn;
            int a = aIn;

            AdvancedParticleProperties basicParticles = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[] { NatFloat.createUniform(r, 0), NatFloat.createUniform(g, 0), NatFloat.createUniform(b, 0), NatFloat.createUniform(a, 0) },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[] {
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
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.45f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            AdvancedParticleProperties customParticles = basicParticles;

            customParticles.Quantity.avg = (float)(3 * 0.4f);

            customParticles.Velocity[0].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;
            customParticles.Velocity[1].avg = (float)((0.3 + 0.3 * player.World.Rand.NextDouble())) * 2;
            customParticles.Velocity[2].avg = (float)(player.World.Rand.NextDouble() - 0.5) / 4;

            customParticles.Velocity = new NatFloat[] {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };

            customParticles.PosOffset[0].var = 0;
            customParticles.PosOffset[1].var = 0;
            customParticles.PosOffset[2].var = 0;

            Vec3d asVec3d = selectionCenterPoint.ToVec3d();

           
            for (int i = 0; i < maxloopIn; i++)
            {
                // The centre is recomputed every iteration from the same traced position, so all
                // particles share one centre.
                Vec3d selectionTarget = selectionCenterPoint.ToVec3d().Add(0.5, 0.5, 0.5);
                Vec3f randomPointOnSphere = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
                float baseAxisLinePlotDistance = 0.75f;
                if (finishedIn == true)
                {
                    baseAxisLinePlotDistance = radiusIn;
                }
                Vec3d spawnPos = selectionTarget.AddCopy(randomPointOnSphere.X * baseAxisLinePlotDistance, randomPointOnSphere.Y * baseAxisLinePlotDistance, randomPointOnSphere.Z * baseAxisLinePlotDistance);

                customParticles.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);
                Vec3f particleVectors = new Vec3f((float)(selectionTarget.X - spawnPos.X), (float)(selectionTarget.Y - spawnPos.Y), (float)(selectionTarget.Z - spawnPos.Z)).Normalize();

                if (finishedIn == true)
                {
                    // A new random speed is drawn for each particle, so the inward burst spreads
                    // out over time rather than arriving together.
                    float zoomStrength = 100.0f * (float)api.World.Rand.NextDouble();

                    Vec3f pullOut = particleVectors * zoomStrength;

                    customParticles.Velocity[0].avg = pullOut.X;
                    customParticles.Velocity[1].avg = pullOut.Y;
                    customParticles.Velocity[2].avg = pullOut.Z;

                    customParticles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);

                    customParticles.TerrainCollision = false;
                }

                player.World.SpawnParticles(customParticles);
            }
        }

        /// <summary>
        /// Shell used alongside the transmutation shells. It takes a general Entity and casts it to
        /// EntityPlayer to look up the spell range. It recolours each particle at random and uses
        /// small 0.4 ± 0.15 particles. When finished, each particle moves toward the centre at 0.15
        /// times a random speed from 0 to 100, so 0 to 15.
        /// </summary>
        private void TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier1(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {
            if (entityIn.World.Side.IsServer())
            {
                return;
            }

            BlockPos selectionCenterPoint = RayTraceDestinationSelectedBlockPosition(
                entityIn, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(entityIn as EntityPlayer)].Range);

            int r = rIn;
            int g = gIn;
            int b = bIn;
            int a = aIn;

            AdvancedParticleProperties basicParticles = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[] { NatFloat.createUniform(r, 0), NatFloat.createUniform(g, 0), NatFloat.createUniform(b, 0), NatFloat.createUniform(a, 0) },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[] {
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
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.45f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            AdvancedParticleProperties customParticles = basicParticles;

            customParticles.Quantity.avg = (float)(3 * 0.4f);

            customParticles.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;
            customParticles.Velocity[1].avg = (float)((0.3 + 0.3 * entityIn.World.Rand.NextDouble())) * 2;
            customParticles.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;

            customParticles.Velocity = new NatFloat[] {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };

            customParticles.PosOffset[0].var = 0;
            customParticles.PosOffset[1].var = 0;
            customParticles.PosOffset[2].var = 0;

            Vec3d asVec3d = selectionCenterPoint.ToVec3d();

            for (int i = 0; i < maxloopIn; i++)
            {
                r = 20 + api.World.Rand.Next(125);
                g = 180 + api.World.Rand.Next(80);
                b = 210 + api.World.Rand.Next(40);
                a = 220 + api.World.Rand.Next(35);

                int[] col = ColorUtil.RgbToHsvInts(r, g, b);

                customParticles.HsvaColor = new NatFloat[] { NatFloat.createUniform(col[0], 0), NatFloat.createUniform(col[1], 0), NatFloat.createUniform(col[2], 0), NatFloat.createUniform(a, 0) };

                Vec3d selectionTarget = selectionCenterPoint.ToVec3d().Add(0.5, 0.5, 0.5);
                Vec3f randomPointOnSphere = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
                float baseAxisLinePlotDistance = 0.75f;
                if (finishedIn == true)
                {
                    baseAxisLinePlotDistance = radiusIn;
                }
                Vec3d spawnPos = selectionTarget.AddCopy(randomPointOnSphere.X * baseAxisLinePlotDistance, randomPointOnSphere.Y * baseAxisLinePlotDistance, randomPointOnSphere.Z * baseAxisLinePlotDistance);

                customParticles.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);
                Vec3f particleVectors = new Vec3f((float)(selectionTarget.X - spawnPos.X), (float)(selectionTarget.Y - spawnPos.Y), (float)(selectionTarget.Z - spawnPos.Z)).Normalize();

                if (finishedIn == true)
                {
                    float zoomStrength = 100.0f * (float)api.World.Rand.NextDouble();

                    Vec3f pullOut = particleVectors * zoomStrength;

                    // The positive sign keeps motion toward the centre. Example: a random factor
                    // of 0.6 gives a speed of 60 × 0.15 = 9 along the inward direction.
                    customParticles.Velocity[0].avg = pullOut.X * 0.15f;
                    customParticles.Velocity[1].avg = pullOut.Y * 0.15f;
                    customParticles.Velocity[2].avg = pullOut.Z * 0.15f;

                    customParticles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);

                    customParticles.TerrainCollision = false;
                }

                entityIn.World.SpawnParticles(customParticles);
            }
        }
        /// <summary>
        /// Identical in behaviour to the tier-one version of this shell. Callers tell them apart
        /// only by the particle counts and radii they pass.
        /// </summary>
        private void TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier2(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {
            if (entityIn.World.Side.IsServer())
            {
                return;
            }

            BlockPos selectionCenterPoint = RayTraceDestinationSelectedBlockPosition(
                entityIn, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(entityIn as EntityPlayer)].Range);

            int r = rIn;
            int g = gIn;
            int b = bIn;
            int a = aIn;

            AdvancedParticleProperties basicParticles = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[] { NatFloat.createUniform(r, 0), NatFloat.createUniform(g, 0), NatFloat.createUniform(b, 0), NatFloat.createUniform(a, 0) },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[] {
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
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.45f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            AdvancedParticleProperties customParticles = basicParticles;

            customParticles.Quantity.avg = (float)(3 * 0.4f);

            customParticles.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;
            customParticles.Velocity[1].avg = (float)((0.3 + 0.3 * entityIn.World.Rand.NextDouble())) * 2;
            customParticles.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;

            customParticles.Velocity = new NatFloat[] {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };

            customParticles.PosOffset[0].var = 0;
            customParticles.PosOffset[1].var = 0;
            customParticles.PosOffset[2].var = 0;

            Vec3d asVec3d = selectionCenterPoint.ToVec3d();

            for (int i = 0; i < maxloopIn; i++)
            {
                r = 20 + api.World.Rand.Next(125);
                g = 180 + api.World.Rand.Next(80);
                b = 210 + api.World.Rand.Next(40);
                a = 220 + api.World.Rand.Next(35);

                int[] col = ColorUtil.RgbToHsvInts(r, g, b);

                customParticles.HsvaColor = new NatFloat[] { NatFloat.createUniform(col[0], 0), NatFloat.createUniform(col[1], 0), NatFloat.createUniform(col[2], 0), NatFloat.createUniform(a, 0) };

                Vec3d selectionTarget = selectionCenterPoint.ToVec3d().Add(0.5, 0.5, 0.5);
                Vec3f randomPointOnSphere = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
                float baseAxisLinePlotDistance = 0.75f;
                if (finishedIn == true)
                {
                    baseAxisLinePlotDistance = radiusIn;
                }
                Vec3d spawnPos = selectionTarget.AddCopy(randomPointOnSphere.X * baseAxisLinePlotDistance, randomPointOnSphere.Y * baseAxisLinePlotDistance, randomPointOnSphere.Z * baseAxisLinePlotDistance);

                customParticles.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);
                Vec3f particleVectors = new Vec3f((float)(selectionTarget.X - spawnPos.X), (float)(selectionTarget.Y - spawnPos.Y), (float)(selectionTarget.Z - spawnPos.Z)).Normalize();

                if (finishedIn == true)
                {
                    float zoomStrength = 100.0f * (float)api.World.Rand.NextDouble();

                    Vec3f pullOut = particleVectors * zoomStrength;

                    customParticles.Velocity[0].avg = pullOut.X * 0.15f;
                    customParticles.Velocity[1].avg = pullOut.Y * 0.15f;
                    customParticles.Velocity[2].avg = pullOut.Z * 0.15f;

                    customParticles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);

                    customParticles.TerrainCollision = false;
                }

                entityIn.World.SpawnParticles(customParticles);
            }
        }
        /// <summary>
        /// Identical in behaviour to the tier-one and tier-two versions of this shell. The
        /// transmutation tier-three cast calls it with 500 particles at radius 2.85.
        /// </summary>
        private void TrySpawnSphereSelectParticlesOuterShellStationaryOutwardTier3(Entity entityIn, int maxloopIn, bool finishedIn, int rIn, int gIn, int bIn, int aIn, float radiusIn)
        {
            if (entityIn.World.Side.IsServer())
            {
                return;
            }

            BlockPos selectionCenterPoint = RayTraceDestinationSelectedBlockPosition(
                entityIn, DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(entityIn as EntityPlayer)].Range);

            int r = rIn;
            int g = gIn;
            int b = bIn;
            int a = aIn;

            AdvancedParticleProperties basicParticles = new AdvancedParticleProperties()
            {
                HsvaColor = new NatFloat[] { NatFloat.createUniform(r, 0), NatFloat.createUniform(g, 0), NatFloat.createUniform(b, 0), NatFloat.createUniform(a, 0) },
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[] {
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
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.45f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            AdvancedParticleProperties customParticles = basicParticles;

            customParticles.Quantity.avg = (float)(3 * 0.4f);

            customParticles.Velocity[0].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;
            customParticles.Velocity[1].avg = (float)((0.3 + 0.3 * entityIn.World.Rand.NextDouble())) * 2;
            customParticles.Velocity[2].avg = (float)(entityIn.World.Rand.NextDouble() - 0.5) / 4;

            customParticles.Velocity = new NatFloat[] {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };

            customParticles.PosOffset[0].var = 0;
            customParticles.PosOffset[1].var = 0;
            customParticles.PosOffset[2].var = 0;

            Vec3d asVec3d = selectionCenterPoint.ToVec3d();

            for (int i = 0; i < maxloopIn; i++)
            {
                r = 20 + api.World.Rand.Next(125);
                g = 180 + api.World.Rand.Next(80);
                b = 210 + api.World.Rand.Next(40);
                a = 220 + api.World.Rand.Next(35);

                int[] col = ColorUtil.RgbToHsvInts(r, g, b);

                customParticles.HsvaColor = new NatFloat[] { NatFloat.createUniform(col[0], 0), NatFloat.createUniform(col[1], 0), NatFloat.createUniform(col[2], 0), NatFloat.createUniform(a, 0) };

                Vec3d selectionTarget = selectionCenterPoint.ToVec3d().Add(0.5, 0.5, 0.5);
                Vec3f randomPointOnSphere = new Vec3f((float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5), (float)(api.World.Rand.NextDouble() - 0.5)).Normalize();
                float baseAxisLinePlotDistance = 0.75f;
                if (finishedIn == true)
                {
                    baseAxisLinePlotDistance = radiusIn;
                }
                Vec3d spawnPos = selectionTarget.AddCopy(randomPointOnSphere.X * baseAxisLinePlotDistance, randomPointOnSphere.Y * baseAxisLinePlotDistance, randomPointOnSphere.Z * baseAxisLinePlotDistance);

                customParticles.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);
                Vec3f particleVectors = new Vec3f((float)(selectionTarget.X - spawnPos.X), (float)(selectionTarget.Y - spawnPos.Y), (float)(selectionTarget.Z - spawnPos.Z)).Normalize();

                if (finishedIn == true)
                {
                    float zoomStrength = 100.0f * (float)api.World.Rand.NextDouble();

                    Vec3f pullOut = particleVectors * zoomStrength;

                    customParticles.Velocity[0].avg = pullOut.X * 0.15f;
                    customParticles.Velocity[1].avg = pullOut.Y * 0.15f;
                    customParticles.Velocity[2].avg = pullOut.Z * 0.15f;

                    customParticles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);

                    customParticles.TerrainCollision = false;
                }

                entityIn.World.SpawnParticles(customParticles);
            }
        }

        /// <summary>
        /// Casts the same eye-level ray as the block trace and returns the selected entity, or null
        /// when there is no entity selection. Unlike the block trace, its filter does not require
        /// the entity to be alive; it still excludes the caster and entities that are neither
        /// interactable nor carrying netCaughtItemCode.
        /// </summary>
        protected Entity RayTraceDestinationSelectedEntityAgent(Entity sourceentityIn, float maxDist)
        {
            Entity sourceEntity = sourceentityIn;
            sourceEntity.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceEntity.Pos.Pitch = sourceentityIn.Pos.Pitch;

            Vec3d start = sourceEntity.Pos.XYZ.Add(sourceEntity.LocalEyePos);
            float maxdist = maxDist;

            BlockSelection blockSel = new BlockSelection();
            EntitySelection entitySel = new EntitySelection();

            sourceEntity.World.RayTraceForSelection(start, sourceEntity.Pos.Pitch, sourceEntity.Pos.Yaw, maxdist, ref blockSel, ref entitySel, (BlockPos pos, Block block) => block == null || block.RenderPass != EnumChunkRenderPass.Meta, e => (e.IsInteractable || e.Properties.Attributes?["netCaughtItemCode"].Exists == true) && e.EntityId != sourceEntity.EntityId);

            Entity targetEntity = null;
            // Guards against a null selection so the method can return null instead of throwing.
            if (entitySel != null)
            {
                targetEntity = entitySel.Entity;
            }

            return targetEntity;
        }

        /// <summary>
        /// Static and therefore shared by every instance and caller, so a change to its fields
        /// affects all users. It holds one light-grey cube particle per spawn with zero position
        /// and velocity ranges.
        /// </summary>
        public static SimpleParticleProperties spiral = new SimpleParticleProperties(
                    1f, 1f, ColorUtil.ColorFromRgba(220, 220, 220, 255),
                    new Vec3d(), new Vec3d(), new Vec3f(), new Vec3f(),
                    1f, 1f, 1f, 1f, EnumParticleModel.Cube
                );

    }
}
