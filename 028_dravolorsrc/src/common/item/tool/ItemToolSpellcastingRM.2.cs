/*
 * Runs a spellcasting staff through the game's held-interaction cycle. A right-click start checks
 * the player and the selected spell. Each held tick keeps the cast going or interrupts it, and a
 * stop or cancel finishes or aborts it. Each phase calls the matching hook on the spell object
 * found in DravoLor.FullSpellDictionary under the selected spell name. The selected spell, mana,
 * cooldown, silence and recoil values live in the player's WatchedAttributes, while the shared
 * item instance keeps per-player sets and a cast-time dictionary keyed by entity id, plus
 * instance-wide pulse flags re-armed at each start. Standing on a duplication array with a scroll
 * of binding in the left hand turns the cast into scroll creation: the left-hand stack becomes a
 * spell scroll, a magitrix station below may inscribe it and wear a grimoire in the bound sanctum,
 * and the server charges mana and grants experience.
 */
using dravolor.src.client.gui;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.particle;
using dravolor.src.common.system;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using System.Runtime.CompilerServices;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.CommandAbbr;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.common.item.tool
{
    /// <summary>
    /// A soulbound staff that casts the player's selected spell, checking unlock state, silence,
    /// school attunement, cooldown, sanctum slot and mana. On a duplication array with a scroll of
    /// binding it inscribes a spell scroll instead. The item instance is shared, so the
    /// duplication flag, cast time and recoil flag of a cast are kept per player.
    /// </summary>
    public class ItemToolSpellcastingRM : ItemSoulboundRM
    {
        /// <summary>
        /// Static read-only name string holding the same text as the class name.
        /// </summary>
        public static string NAME { get; } = "ItemToolSpellcastingRM";
        /// <summary>
        /// Keys for per-player values stored in the casting player's WatchedAttributes. Because
        /// every player entity has its own attribute tree, the selection, casting flag, timer and
        /// recoil state of one player stay apart from another's even though the item instance is
        /// shared.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm";
        protected string CurrentSpellCastTimerTextOnly { get; } = "entitybehavior-currentspellcasttimer_rm";
        protected string IsCastingSpellTextOnly { get; } = "entitybehavior-iscastingspell_rm";
        protected string DebuffRecoilTimerTextOnly { get; } = "entitybehavior-debuff-recoil-timer_rm";
        /// <summary>
        /// Particle helper built and initialised in OnLoaded.
        /// </summary>
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// Supplies the modified cast time, mana cost, experience amount and tooltip figures used
        /// throughout; built once in OnLoaded, so every handler below uses the same instance.
        /// </summary>
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;
        /// <summary>
        /// Client API taken in OnLoaded; the as-cast leaves it null when the item loads on the
        /// server side.
        /// </summary>
        private ICoreClientAPI capi { get; set; }
        //1.0f = one full second to cast the spell
        private float BaseCastTime { get; set; }
        /// <summary>
        /// Spell figures that GetHeldItemInfo copies from the dictionary entry of the selected
        /// spell, then uses to choose which tooltip lines to print. They are instance fields, so
        /// they hold the figures of the last spell any tooltip call looked up.
        /// </summary>
        public string School { get; set; }
        public string EssenceType { get; set; }
        public int Tier { get; set; }
        public int ManaCost { get; set; }
        public float CastTime { get; set; }
        public float Duration { get; set; }
        public float Damage { get; set; }
        public float Stats { get; set; }
        public float Range { get; set; }
        public bool EffectsOtherClosePlayers { get; set; }
        public bool HasElementalVariants { get; set; }

        private int SoulboundManaCostTier1 { get; set; }
        private int SoulboundManaCostTier2 { get; set; }
        private int SoulboundManaCostTier3 { get; set; }

        /// <summary>
        /// Passed into every spell hook as the first two array arguments, next to whether the
        /// player is in DuplicationCastPlayers.
        /// </summary>
        private bool IsInsideOfPrismOfEmanation { get; set; }
        private bool IsInsideOfPrismOfMagnification { get; set; }
        /// <summary>
        /// Entity ids of players whose current cast creates a spell scroll. Keying by id lets the
        /// single shared item instance track several players at once. Membership is cleared at each
        /// start, added when the array and scroll test passes at start or during a step, and read
        /// by step, cancel and stop.
        /// </summary>
        private readonly HashSet<long> DuplicationCastPlayers = new HashSet<long>();
        /// <summary>
        /// Cast time chosen at start for each player's current cast. Cancel and stop read it to
        /// tell a finished cast from an early release. GetValueOrDefault returns 0 for a player
        /// with no entry, so a stop for such a player passes the time test.
        /// </summary>
        private readonly Dictionary<long, float> BaseCastTimes = new Dictionary<long, float>();

        /// <summary>
        /// Make each of the four particle pulses of a scroll cast fire once. They are instance
        /// fields rather than per-player entries: set true in OnLoaded and at each cast start, and
        /// set false as each pulse fires.
        /// </summary>
        private bool TriggerSpellScroll1 { get; set; }
        private bool TriggerSpellScroll2 { get; set; }
        private bool TriggerSpellScroll3 { get; set; }
        private bool TriggerSpellScroll4 { get; set; }
        /// <summary>
        /// Players who began a cast while their recoil debuff timer was above zero. The first step
        /// past one second removes the id and applies the recoil. The normal cancel path also
        /// removes it.
        /// </summary>
        private readonly HashSet<long> RecoilArmedPlayers = new HashSet<long>();
        /// <summary>
        /// Durability restored by one repair craft, set to 50 in OnLoaded.
        /// </summary>
        private int RepairCost { get; set; }
        public ItemToolSpellcastingRM()
        {
        }
        /// <summary>
        /// Runs when the item type loads and sets every piece of instance state the handlers depend
        /// on: the client API, the fixed cost values, the four pulse flags, the repair amount and a
        /// zero base cast time. It also builds the particle and modifier helpers, so both exist
        /// before any held interaction calls into them.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // On the server this cast yields null, so capi is usable only where the client side
            // calls in.
            capi = api as ICoreClientAPI;

            SoulboundManaCostTier1 = 70;
            SoulboundManaCostTier2 = 120;
            SoulboundManaCostTier3 = 160;

            TriggerSpellScroll1 = true;
            TriggerSpellScroll2 = true;
            TriggerSpellScroll3 = true;
            TriggerSpellScroll4 = true;

            RepairCost = 50;

            // Starts at 0 and is overwritten at each cast start with the modified or creation cast
            // time.
            BaseCastTime = 0;
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
        }
        /// <summary>
        /// Builds the held-item tooltip for the selected spell of the client's own player. It looks
        /// the spell up in the dictionary and copies its figures into the instance fields. It then
        /// prints a name and description line, plus one line for each figure above zero. Most
        /// figures go through the modifier system with the player entity. Lines that need special
        /// wording are chosen by substring tests on the spell name.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string firstCodePart = inSlot.Itemstack.Collectible.FirstCodePart();
            string secondCodePart = inSlot.Itemstack.Collectible.FirstCodePart(1);
            // The first line's key is built from the first two code parts: an item code a-b-c
            // gives the key dravolor:tooltip-item-a-b.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + firstCodePart + "-" + secondCodePart));
            dsc.AppendLine(Lang.Get(" "));
            dsc.AppendLine(Lang.Get("<font color=\"#eaa0ff\">Currently selected spell:</font>"));
            dsc.AppendLine(Lang.Get("==============================="));

            if (capi.World.Player.Entity != null)
            {
                // The figures come from the client's own player entity, so the tooltip shows that
                // player's selection whichever stack is being described.
                EntityPlayer capiPlayerEntity = capi.World.Player.Entity;
                // Falls back to the nospell name when the player has no selection attribute, so
                // the name and description lines still have a key to look up.
                string currentSelectedSpellName = capiPlayerEntity.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly, ESpellNames.nospell.ToString());

                // When the name is not a dictionary key, the instance figures keep their previous
                // values and the lines below print those.
                if (DravoLor.FullSpellDictionary.ContainsKey(currentSelectedSpellName))
                {
                    Tier = DravoLor.FullSpellDictionary[currentSelectedSpellName].Tier;
                    School = DravoLor.FullSpellDictionary[currentSelectedSpellName].School;
                    EssenceType = DravoLor.FullSpellDictionary[currentSelectedSpellName].EssenceType;
                    ManaCost = DravoLor.FullSpellDictionary[currentSelectedSpellName].ManaCost;
                    CastTime = DravoLor.FullSpellDictionary[currentSelectedSpellName].CastTime;
                    Duration = DravoLor.FullSpellDictionary[currentSelectedSpellName].Duration;
                    Damage = DravoLor.FullSpellDictionary[currentSelectedSpellName].Damage;
                    Stats = DravoLor.FullSpellDictionary[currentSelectedSpellName].Stats;
                    Range = DravoLor.FullSpellDictionary[currentSelectedSpellName].Range;
                    EffectsOtherClosePlayers = DravoLor.FullSpellDictionary[currentSelectedSpellName].EffectsOtherClosePlayers;
                    HasElementalVariants = DravoLor.FullSpellDictionary[currentSelectedSpellName].HasElementalVariants;
                }

                dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("Name:") + "</font> " + Lang.Get("dravolor:item-grimoire-" + currentSelectedSpellName));
                dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + "</font> " + Lang.Get("dravolor:spell-description-" + currentSelectedSpellName));
                dsc.AppendLine(Lang.Get(" "));

                // The mana line appears only when the dictionary cost is above zero.
                if (ManaCost > 0)
                {
                    // The two gift-of-the-mage spells print the raw dictionary cost. Every other
                    // spell prints what GetModifiedManaCost returns for this player with the
                    // arguments shown.
                    if (currentSelectedSpellName.Equals(ESpellNames.giftofthemage1.ToString()) || currentSelectedSpellName.Equals(ESpellNames.giftofthemage2.ToString()))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-manacost", ManaCost));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-manacost", SpellcastingModifiersRM.GetModifiedManaCost(capi.World.Player.Entity, currentSelectedSpellName, 1, "", "", "#")));
                    }
                } 
                // The lifetap branch and the damage line below both test the selected spell.
                // Lifetap shows Damage as a health cost instead of
                // as damage.
                if(currentSelectedSpellName.Contains("lifetap"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-healthcost", Damage));
                }
                // Cast time, duration and damage each print a modified value, and each appears
                // only when its base dictionary figure is above zero.
                if (CastTime > 0)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", SpellcastingModifiersRM.GetModifiedCastTime(capi.World.Player.Entity, currentSelectedSpellName)));
                }
                if (Duration > 0)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-duration", SpellcastingModifiersRM.GetModifiedDuration(capi.World.Player.Entity, currentSelectedSpellName)));
                }
                if (Damage > 0 && !currentSelectedSpellName.Contains("lifetap"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-damage", SpellcastingModifiersRM.GetModifiedDamage(capi.World.Player.Entity, currentSelectedSpellName)));
                }
                // The stats wording is chosen by the first matching substring, so the order of the
                // branches matters: a name that contains both intellect and another listed word
                // uses the intellect wording. Fractional figures become whole percentages by
                // multiplying by 100 and truncating, so a Stats of 0.25 prints 25.
                if (Stats > 0)
                {
                    if(currentSelectedSpellName.Contains("intellect"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-intellect", (int)(Stats * 100)));
                    }
                    else if (currentSelectedSpellName.Contains("befriendanimal"))
                    {
                        // befriendanimal, ignite, surfaceascent, growth, regeneration and barrier
                        // print Stats truncated toward zero, so 3.7 prints 3.
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-befriendanimal", (int)Stats));
                    }
                    else if (currentSelectedSpellName.Contains("hydratefarmland"))
                    {
                        // hydratefarmland uses the same times-100 truncation as intellect.
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-hydratefarmland", (int)(Stats * 100)));
                    }
                    else if (currentSelectedSpellName.Contains("fertilize"))
                    {
                        // fertilize, nourishingaura, flashheal, temperance and the final fallback
                        // print GetModifiedStats, each with its own numeric and string arguments.
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-fertilize", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, currentSelectedSpellName, 1, "+", "%", "#")));
                    }
                    else if (currentSelectedSpellName.Contains("nourishingaura"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-nourishingaura", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, currentSelectedSpellName, 100, "-", "%", "#")));
                    }
                    else if (currentSelectedSpellName.Contains("flashheal"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-flashheal", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, currentSelectedSpellName, 1, "+", "", "#.#")));
                    }
                    else if (currentSelectedSpellName.Contains("ignite"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-ignite", (int)Stats));
                    }
                    else if (currentSelectedSpellName.Contains("surfaceascent"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-surfaceascent", (int)Stats));
                    }
                    else if (currentSelectedSpellName.Contains("growth"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-growth", (int)Stats));
                    }
                    else if (currentSelectedSpellName.Contains("regeneration"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-regeneration", (int)Stats));
                    }
                    else if (currentSelectedSpellName.Contains("barrier"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-barrier", (int)Stats));
                    }
                    else if (currentSelectedSpellName.Contains("temperance"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-temperance", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, currentSelectedSpellName, 1, "+", "", "#.#")));
                    }
                    else if (currentSelectedSpellName.Contains("whisperingvoid"))
                    {
                        // whisperingvoid prints a fixed line with no figure.
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-whisperingvoid"));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, currentSelectedSpellName, 100, "+", "%", "#")));
                    }
                }
                // The range line appears only when Range differs from the default picking range. A
                // Range equal to the default adds no line.
                if (Range > GlobalConstants.DefaultPickingRange || Range < GlobalConstants.DefaultPickingRange)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-range", Range));
                }
                if (EffectsOtherClosePlayers)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers", 2));
                }
                // Intellect spells add an extra note after the others, set off by a blank line.
                if(currentSelectedSpellName.Contains("intellect"))
                {
                    dsc.AppendLine(Lang.Get(" "));
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers-intellect"));
                }
                dsc.AppendLine(Lang.Get("==============================="));
            }
            dsc.AppendLine("");
            // Base tooltip text is appended after the spell block, and also when the player entity
            // is null.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        /// <summary>
        /// Chooses the hint by item code. A path containing -inert shows the sneak plus right-click
        /// soulbind hint; any other path shows the select-spell hint with no mouse button. Either
        /// hint comes before the hints returned by the base class.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            string firstCodePart = inSlot.Itemstack.Collectible.FirstCodePart();
            string secondCodePart = inSlot.Itemstack.Collectible.FirstCodePart(1);
            if (inSlot.Itemstack.Collectible.Code.Path.Contains("-inert"))
            {
                return ArrayExtensions.Append(new WorldInteraction[]
                {
                    new WorldInteraction()
                    {
                        ActionLangCode = "dravolor:heldinteraction-world-soulbinditem",
                        HotKeyCode = "sneak",
                        MouseButton = EnumMouseButton.Right
                    }

                }, base.GetHeldInteractionHelp(inSlot));
            }
            else
            {
                return ArrayExtensions.Append(new WorldInteraction[]
                {
                    new WorldInteraction()
                    {
                        ActionLangCode = "dravolor:heldinteraction-world-selectspell",
                        MouseButton = EnumMouseButton.None
                    }

                }, base.GetHeldInteractionHelp(inSlot));
            }
        }
        /// <summary>
        /// Checks and begins a cast on the first event of a right-click hold. The checks run in
        /// this order: magic unlocked, not floor sitting, not silenced, school attunement, no
        /// global cooldown, scroll-creation mode, a selected spell, not disabled, sanctum slot
        /// allowed by the staff grade, and enough mana. The first failing check returns, most with
        /// a message. A passing cast stores this player's cast time, starts the animations, and
        /// hands off to the spell's OnCastStart with handling set to PreventDefault.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // The base handler runs first, so each early return below leaves handling as the base
            // set it. A non-player entity that passes the unlock check reaches the NotHandled line
            // at the end instead.
            base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            // Only the first event of a hold starts a cast; later events return at once.
            if (!firstEvent) { return; }
            if (byEntity == null) { return; }
            // The four pulse flags are re-armed before any check, so even a refused attempt resets
            // them for the next scroll cast.
            TriggerSpellScroll1 = true;
            TriggerSpellScroll2 = true;
            TriggerSpellScroll3 = true;
            TriggerSpellScroll4 = true;

            // A missing unlock attribute and one set to false give the same refusal. Both paths
            // call the base handler a second time before returning.
            if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }
            else if (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (!byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                    base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                    return;
                }
            }

            // Floor sitting returns without a message, after the unlock check and before the
            // others.
            if (byEntity.Controls.FloorSitting) { return; }

            if (byEntity is EntityPlayer)
            {
                // Casting to EntityPlayer gives access to the game player, its inventories and its
                // world data for the later steps.
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                // A silence timer above zero refuses the cast. The same test in the step handler
                // stops a cast that is already under way.
                if (byPlayer.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm") > 0)
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-youaresilenced");
                    base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                    return;
                }

                IPlayer player = byPlayer.Player;
                // Index 7 of the character inventory is held as mantleSlot; the school checks
                // below read its item.
                IInventory playerinv = player.InventoryManager.GetOwnInventory("character");
                ItemSlot mantleSlot = playerinv[7];

                // Each school check looks up the selected spell's dictionary entry. For evocation,
                // alteration, incantation and conjuration, mantleSlot must hold an item whose path
                // contains attunementcore-basic- or attunementcore-advanced- followed by that
                // school name. An empty slot and a wrong core give the same message. A spell of
                // any other school passes all four checks untouched. The dictionary is indexed
                // directly, so the selected name has to be a key there.
                if(DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].School.Equals(ESpellSchool.evocation.ToString()))
                {
                    if(mantleSlot.Empty)
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheevocationspellschool");
                        // School refusals return without the second base call made by the unlock
                        // and silence refusals.
                        return;
                    }    
                    else
                    {
                        if(!mantleSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-basic-" + ESpellSchool.evocation.ToString()) && !mantleSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-advanced-" + ESpellSchool.evocation.ToString()))
                        {
                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheevocationspellschool");
                            return;
                        }
                    }
                }
                // Same test as the evocation block, for alteration cores.
                if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].School.Equals(ESpellSchool.alteration.ToString()))
                {
                    if (mantleSlot.Empty)
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtothealterationspellschool");
                        return;
                    }
                    else
                    {
                        if (!mantleSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-basic-" + ESpellSchool.alteration.ToString()) && !mantleSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-advanced-" + ESpellSchool.alteration.ToString()))
                        {
                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtothealterationspellschool");
                            return;
                        }
                    }
                }
                // Same test again, for incantation cores.
                if(DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].School.Equals(ESpellSchool.incantation.ToString()))
                {
                    if (mantleSlot.Empty)
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheincantationspellschool");
                        return;
                    }
                    else
                    {
                        if (!mantleSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-basic-" + ESpellSchool.incantation.ToString()) && !mantleSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-advanced-" + ESpellSchool.incantation.ToString()))
                        {
                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheincantationspellschool");
                            return;
                        }
                    }
                }
                // Same test again, for conjuration cores.
                if(DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].School.Equals(ESpellSchool.conjuration.ToString()))
                {
                    if (mantleSlot.Empty)
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheconjurationspellschool");
                        return;
                    }
                    else
                    {
                        if (!mantleSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-basic-" + ESpellSchool.conjuration.ToString()) && !mantleSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-advanced-" + ESpellSchool.conjuration.ToString()))
                        {
                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-mustbeattunedtotheconjurationspellschool");
                            return;
                        }
                    }
                }

                // An active global cooldown ends the attempt without a message. Only the presence
                // of the attribute is tested, not its value.
                if (byPlayer.WatchedAttributes.HasAttribute(ESpellNames.globalcooldown.ToString()))
                {
                    return;
                }

                // All three array flags are cleared per cast, the duplication flag for this player.
                // Only the duplication flag is ever set to true anywhere here.
                IsInsideOfPrismOfEmanation = false;
                IsInsideOfPrismOfMagnification = false;
                DuplicationCastPlayers.Remove(byPlayer.EntityId);

                //Evaluating if player's position will return a non-empty block, such that it is the standard duplication array
                if (api.World.BlockAccessor.GetBlock(byPlayer.Pos.AsBlockPos) != null)
                {
                    // The block at the player's feet qualifies when its path contains both
                    // duplicationarray and -normal. The left hand must then hold an item whose
                    // path is exactly toolscrollofbinding. Passing both puts this player alone
                    // into scroll mode for the cast.
                    if (api.World.BlockAccessor.GetBlock(byPlayer.Pos.AsBlockPos).Code.Path.Contains("duplicationarray") && api.World.BlockAccessor.GetBlock(byPlayer.Pos.AsBlockPos).Code.Path.Contains("-normal"))
                    {
                        if (!(byEntity as EntityAgent).LeftHandItemSlot.Empty && (byEntity as EntityAgent).LeftHandItemSlot.Itemstack.Collectible.Code.Path.Equals("toolscrollofbinding"))
                        {
                            DuplicationCastPlayers.Add(byPlayer.EntityId);
                        }
                    }
                }

                //Preventing spell scrolls and grimoires from interfering with eachother
                if(DuplicationCastPlayers.Contains(byPlayer.EntityId))
                {
                    // Transmutation1 to 3 and lifetap are taken back out of scroll mode here, so
                    // on the array they cast as normal spells.
                    if(byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.transmutation1.ToString()) ||
                        byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.transmutation2.ToString()) ||
                        byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.transmutation3.ToString()) ||
                        byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.lifetap.ToString()))
                    {
                        DuplicationCastPlayers.Remove(byPlayer.EntityId);
                    }
                }

                if (byPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
                {
                    if (byPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                    {
                        // The nospell test comes after the school and cooldown checks, which have
                        // already looked the name up.
                        if (GetSelectedSpellForCasting((EntityPlayer)byEntity).Equals(ESpellNames.nospell.ToString()))
                        {
                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-nospellselected");
                            return;
                        }

                        // The whole disabled-status table is scanned. An entry whose key equals
                        // the selected spell and whose value is false blocks the cast with a
                        // message and a second base call. A spell with no entry, or with a true
                        // entry, passes.
                        foreach(KeyValuePair<string, bool> spellEntry in DravoLor.DisabledSpellStatusDictionary)
                        {
                            if (GetSelectedSpellForCasting(byPlayer).Equals(spellEntry.Key))
                            {
                                if(!spellEntry.Value)
                                {
                                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisspellhasbeendisabled");
                                    base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                                    return;
                                }
                            }
                        }

                        // The staff's own code limits which sanctum slot the selected spell may
                        // come from. An apprentice staff refuses slot 2 and above, so it accepts
                        // slots 0 and 1. A magician staff refuses 4 and above, so it accepts 0 to
                        // 3. A staff path containing neither word has no limit here.
                        if (Code.Path.Contains("-apprentice-"))
                        {
                            if (byPlayer.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm") >= 2)
                            {
                                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellslotnotavailableonthisstaff");
                                return;
                            }
                        }
                        if (Code.Path.Contains("-magician-"))
                        {
                            if (byPlayer.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm") >= 4)
                            {
                                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellslotnotavailableonthisstaff");
                                return;
                            }
                        }

                        // CheckAvailableMana sends its own notice from the server side, and this
                        // line also sends the packet message. The cast ends before any animation
                        // starts.
                        if (!CheckAvailableMana(byPlayer))
                        {
                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-insufficientmana");
                            return;
                        }

                        // Only the client resets the timer attribute here, before the first step
                        // writes elapsed time into it.
                        if (byPlayer.World.Side.IsClient())
                        {
                            byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0f);
                        }
                        // Both animations run for the whole hold. They are stopped by each
                        // interruption path, by the stop handler, and by cancels that go through.
                        byEntity.StartAnimation("sneakidle");
                        byEntity.StartAnimation("petlarge");

                        //This base cast time is overidden later in the spell if it is respective of certain conditions (e.g. duplication array spell scrolls)
                        BaseCastTime = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(byPlayer, GetSelectedSpellForCasting(byPlayer));

                        //Spell Scroll Component Check (In this case, it alters the Cast Time)
                        if (IsInsideOfPrismOfEmanation || IsInsideOfPrismOfMagnification || DuplicationCastPlayers.Contains(byPlayer.EntityId))
                        {
                            // In scroll mode the modified cast time is replaced by the creation
                            // cast time from the config, whatever the spell.
                            BaseCastTime = DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME;
                        }
                        // Stored per entity id because BaseCastTime is one field on a shared item.
                        // Cancel and stop read this entry rather than the field.
                        BaseCastTimes[byPlayer.EntityId] = BaseCastTime;

                        // A recoil timer above zero at start arms recoil for this cast. The step
                        // handler applies it once the hold passes one second.
                        if(byPlayer.WatchedAttributes.GetInt(DebuffRecoilTimerTextOnly, 0) > 0)
                        {
                            if(!RecoilArmedPlayers.Contains(byPlayer.EntityId))
                            {
                                RecoilArmedPlayers.Add(byPlayer.EntityId); 
                            }
                        }

                        if (byPlayer.World.Side.IsClient())
                        {
                            // The client widens its picking range to the spell's range plus half a
                            // block, so a spell with Range 20 can target up to 20.5 blocks away.
                            // The interruption, cancel and stop paths below set it back to the
                            // default.
                            byPlayer.Player.WorldData.PickingRange = DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].Range + 0.5f;
                        }
                        // The spell receives both array flags, this player's scroll-mode state and
                        // the cast time just chosen, so its start logic sees the same values the
                        // staff checks later.
                        DravoLor.FullSpellDictionary[GetSelectedSpellForCasting((EntityPlayer)byEntity)].OnCastStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling, IsInsideOfPrismOfEmanation, IsInsideOfPrismOfMagnification, DuplicationCastPlayers.Contains(byPlayer.EntityId), BaseCastTime, GetSelectedSpellForCasting((EntityPlayer)byEntity));
                        // PreventDefault is set only for a cast that started. The early returns
                        // keep whatever the base call set.
                        handling = EnumHandHandling.PreventDefault;
                        return;
                    } 
                }
            }
            // Reached by a non-player entity that passes the unlock check.
            handling = EnumHandHandling.NotHandled;
        }

        /// <summary>
        /// Runs on each tick while the button is held and decides whether the cast goes on. It
        /// marks the player as casting. It then ends the hold on silence, a global cooldown, a
        /// nospell selection, movement the spell does not allow, too little mana, or armed recoil
        /// after one second. Otherwise it writes the elapsed time on the client, passes the tick to
        /// the spell's OnCastStep and, in scroll mode, fires particle pulses until the creation
        /// cast time is reached. Returning true keeps the hold going; false ends it.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null) { return false; }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                // Floor sitting ends the hold before the casting flag is set.
                if (byEntity.Controls.FloorSitting) { return false; }

                // The flag is written only when it is not already true, so later ticks leave the
                // watched attribute unchanged.
                if (!byPlayer.WatchedAttributes.GetBool(IsCastingSpellTextOnly, false))
                {
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, true);
                }

                //Case if player is silenced mid-cast
                if (byPlayer.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm") > 0)
                {
                    // Each interruption path clears the casting flag and timer, restores the
                    // default picking range and stops both animations before returning false.
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0f);
                    byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                    byEntity.StopAnimation("sneakidle");
                    byEntity.StopAnimation("petlarge");
                    return false;
                }

                // A global cooldown that appears mid-cast ends the cast without a message, like
                // the start check.
                if (byPlayer.WatchedAttributes.HasAttribute(ESpellNames.globalcooldown.ToString()))
                {
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0f);
                    byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                    byEntity.StopAnimation("sneakidle");
                    byEntity.StopAnimation("petlarge");
                    return false;
                }

                //Case if player somehow has NoSpell selected while in the act of casting (not enough time to select a new spell)
                if (byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(ESpellNames.nospell.ToString()))
                {
                    // A selection cleared mid-hold, for example reset to nospell when a destroyed
                    // grimoire is reported, ends the cast with a message.
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0f);
                    byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                    byEntity.StopAnimation("sneakidle");
                    byEntity.StopAnimation("petlarge");
                    // The notice is sent from the server; on the client SendServerToPlayerMessage
                    // does nothing.
                    SendServerToPlayerMessage(byPlayer, "msg-world-nospellselected");
                    return false;
                }

                //Case if player attempts to move or change position while in the act of casting
                if (DravoLor.FullSpellDictionary[byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly)].MoveWhileCasting == false && (byPlayer.Controls.TriesToMove || byPlayer.Controls.Jump))
                {
                    // Only spells whose MoveWhileCasting is false are interrupted here by walking
                    // or jumping.
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0f);
                    byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                    byEntity.StopAnimation("sneakidle");
                    byEntity.StopAnimation("petlarge");
                    SendServerToPlayerMessage(byPlayer, "msg-world-spellinterrupted");
                    return false;
                }
                else
                {
                    // In scroll mode movement interrupts the cast even when the spell allows
                    // moving. This path stops the animations, resets the picking range and sends
                    // the notice.
                    if (IsInsideOfPrismOfEmanation || IsInsideOfPrismOfMagnification || DuplicationCastPlayers.Contains(byPlayer.EntityId))
                    {
                        if (byPlayer.Controls.TriesToMove || byPlayer.Controls.Jump)
                        {
                            byEntity.StopAnimation("sneakidle");
                            byEntity.StopAnimation("petlarge");
                            byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                            SendServerToPlayerMessage(byPlayer, "msg-world-spellinterrupted");
                            return false;
                        }
                    }
                }

                // Mana is checked on every tick, so mana that drops below the cost mid-cast ends
                // it. The notice comes from CheckAvailableMana on the server.
                if (!CheckAvailableMana(byPlayer))
                {
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0f);
                    byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                    byEntity.StopAnimation("sneakidle");
                    byEntity.StopAnimation("petlarge");
                    return false;
                }

                float adjustedSecondsForCastTime = secondsUsed;

                //Recoil Debuff
                if(RecoilArmedPlayers.Contains(byPlayer.EntityId) && secondsUsed > 1f)
                {
                    // The damage source sits a quarter block ahead of the player and two blocks
                    // below. Knockback is 0.5 × 3 = 1.5 and the hit deals 0.25. The id is removed
                    // first so recoil fires once per armed cast, then the cast is cancelled with
                    // the Death reason.
                    EntityPos damageIndicatedEntityPos = byPlayer.Pos.AheadCopy(0.25);
                    RecoilArmedPlayers.Remove(byPlayer.EntityId);
                    byPlayer.ReceiveDamage(new DamageSource()
                    {
                        Source = EnumDamageSource.Block,
                        Type = EnumDamageType.Injury,
                        SourcePos = damageIndicatedEntityPos.XYZ.Add(0, -2, 0),
                        KnockbackStrength = 0.5f * 3
                    }, 0.25f);
                    // Goes through this class's own cancel handler, which resets the normal cast
                    // state and calls the spell's OnCastCancel.
                    OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, EnumItemUseCancelReason.Death);
                    return false;
                }

                // Only the client writes the elapsed time into the timer attribute each tick.
                if (byPlayer.World.Side.IsClient())
                {
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, adjustedSecondsForCastTime);
                }
                // The spell's step hook runs on each tick that gets this far, before the
                // scroll-mode branch, so normal and scroll casts both reach it.
                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].OnCastStep(adjustedSecondsForCastTime, slot, byEntity, blockSel, entitySel, IsInsideOfPrismOfEmanation, IsInsideOfPrismOfMagnification, DuplicationCastPlayers.Contains(byPlayer.EntityId));

                //Evaluating if player's position will return a non-empty block, such that it is the standard duplication array
                if (!DuplicationCastPlayers.Contains(byPlayer.EntityId))
                {
                    // The array test repeats each tick while the player is not in scroll mode.
                    // Stepping onto the array with the scroll after the start therefore switches
                    // the cast to scroll creation partway through the hold.
                    if (api.World.BlockAccessor.GetBlock(byPlayer.Pos.AsBlockPos) != null)
                    {
                        if (api.World.BlockAccessor.GetBlock(byPlayer.Pos.AsBlockPos).Code.Path.Contains("duplicationarray") && api.World.BlockAccessor.GetBlock(byPlayer.Pos.AsBlockPos).Code.Path.Contains("-normal"))
                        {
                            if (!(byEntity as EntityAgent).LeftHandItemSlot.Empty && (byEntity as EntityAgent).LeftHandItemSlot.Itemstack.Collectible.Code.Path.Equals("toolscrollofbinding"))
                            {
                                DuplicationCastPlayers.Add(byPlayer.EntityId);
                            }
                        }
                    }
                }

                if (IsInsideOfPrismOfEmanation || IsInsideOfPrismOfMagnification || DuplicationCastPlayers.Contains(byPlayer.EntityId))
                {
                    // The four pulses fire at 0, 25%, 50% and 75% of the creation cast time. With
                    // a creation time of 8 seconds they fire at 0, 2, 4 and 6 seconds, with effect
                    // durations of 8 × 0.25 × 1.5 = 3, then 3, 6 and 9. Each flag turns false as
                    // its pulse fires, so each pulse fires once per start.
                    if(TriggerSpellScroll1)
                    {
                        //Particle Cloud effect
                        RMHelpers.SendPacketSpellEffectEntityPos(byPlayer.World, byPlayer.Pos, byPlayer.EntityId, (DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME * 0.25f) * 1.5f, "castingspellscroll1", true);
                        TriggerSpellScroll1 = false;
                    }
                    if (TriggerSpellScroll2 && secondsUsed >= DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME * 0.25f)
                    {
                        //Particle Cloud effect
                        RMHelpers.SendPacketSpellEffectEntityPos(byPlayer.World, byPlayer.Pos, byPlayer.EntityId, (DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME * 0.25f) * 1.5f, "castingspellscroll2", true);
                        TriggerSpellScroll2 = false;
                    }
                    if (TriggerSpellScroll3 && secondsUsed >= DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME * 0.5f)
                    {
                        //Particle Cloud effect
                        RMHelpers.SendPacketSpellEffectEntityPos(byPlayer.World, byPlayer.Pos, byPlayer.EntityId, (DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME * 0.5f) * 1.5f, "castingspellscroll3", true);
                        TriggerSpellScroll3 = false;
                    }
                    if (TriggerSpellScroll4 && secondsUsed >= DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME * 0.75f)
                    {
                        //Particle Cloud effect
                        RMHelpers.SendPacketSpellEffectEntityPos(byPlayer.World, byPlayer.Pos, byPlayer.EntityId, (DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME * 0.75f) * 1.5f, "castingspellscroll2", true);
                        TriggerSpellScroll4 = false;
                    }


                    // Scroll mode keeps the hold going until secondsUsed reaches the creation
                    // time, then falls through to return false, which ends the hold.
                    if (secondsUsed < DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME) { return true; }
                }
                else
                {
                    // A normal cast that passes every check above keeps returning true. It lasts
                    // until the player lets go, and the stop handler then compares the held time
                    // with the stored cast time.
                    return true;
                }
            }
                // Reached by a non-player entity, and in scroll mode once the creation time has
                // passed.
                return false;
        }

        /// <summary>
        /// Handles a cancelled hold. In scroll mode it allows the cancel only when the player is
        /// moving or jumping, and otherwise returns false to refuse it. For any other cast it
        /// resets picking range, recoil arming, casting flag, timer and animations, reports an
        /// early mouse release and calls the spell's OnCastCancel.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot,
           EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
           EnumItemUseCancelReason cancelReason)
        {
            if(byEntity == null) { return false; }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                if (IsInsideOfPrismOfEmanation || IsInsideOfPrismOfMagnification || DuplicationCastPlayers.Contains(byPlayer.EntityId))
                {
                    // Moving or jumping allows the cancel and sends the interrupted notice.
                    // Standing still returns false, so the scroll cast keeps running.
                    if (byPlayer.Controls.TriesToMove || byPlayer.Controls.Jump)
                    {
                        byEntity?.StopAnimation("sneakidle");
                        byEntity?.StopAnimation("petlarge");
                        SendServerToPlayerMessage(byPlayer, "msg-world-spellinterrupted");
                        return true;
                    }
                    return false;
                }
                // This reset runs only for casts not in scroll mode.
                byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                RecoilArmedPlayers.Remove(byPlayer.EntityId);
                byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0f);
                byEntity?.StopAnimation("sneakidle");
                byEntity?.StopAnimation("petlarge");
                float adjustedSecondsForCastTime = secondsUsed;
                if (cancelReason == EnumItemUseCancelReason.ReleasedMouse)
                {
                    // A release before the stored cast time shows the stopped message. With a
                    // stored time of 2 seconds, a release at 1.5 seconds shows it, while other
                    // cancel reasons show nothing.
                    if(adjustedSecondsForCastTime < BaseCastTimes.GetValueOrDefault(byPlayer.EntityId))
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcastingstopped");
                    }
                }
                // The spell's cancel hook runs for every reason, including the Death reason used
                // by recoil.
                DravoLor.FullSpellDictionary[GetSelectedSpellForCasting((EntityPlayer)byEntity)].OnCastCancel(adjustedSecondsForCastTime, slot, byEntity, blockSel, entitySel, cancelReason, IsInsideOfPrismOfEmanation, IsInsideOfPrismOfMagnification, DuplicationCastPlayers.Contains(byPlayer.EntityId));
            }
            // Reached by non-player entities and by normal casts; both allow the cancel.
            return true;
        }

        /// <summary>
        /// Finishes a hold when the button is released or the step handler ends it. Floor sitting
        /// clears the cast state without any effect. Otherwise the held time must reach a set
        /// length: the stored cast time for a normal cast, or the creation time less three seconds
        /// in scroll mode; a shorter hold returns early. A long enough normal cast calls the
        /// spell's OnCastStop. A scroll cast makes the scroll and, on the server, charges mana and
        /// grants experience. Both then restore the picking range and wear the staff.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot,
            EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null) { return; }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                float adjustedSecondsForCastTime = secondsUsed;

                // Animations stop first on every stop, including the early returns below.
                byEntity?.StopAnimation("sneakidle");
                byEntity?.StopAnimation("petlarge");

                // Floor sitting skips the cast effect, the picking range reset and staff wear.
                if (byEntity.Controls.FloorSitting)
                {
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    // Floor sitting clears the flag and timer here because it skips the shared
                    // reset below.
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0f);
                    byEntity?.StopAnimation("sneakidle");
                    byEntity?.StopAnimation("petlarge");
                }
                else
                {
                    if (IsInsideOfPrismOfEmanation || IsInsideOfPrismOfMagnification || DuplicationCastPlayers.Contains(byPlayer.EntityId))
                    {
                        // Scroll casts go on once secondsUsed is at least the creation time minus
                        // 3. With a creation time of 8, a stop at 4.9 seconds returns with no
                        // scroll, while one at 5 goes on.
                        if (secondsUsed < DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME - 3) { return; }
                    }
                    else
                    {
                        if (byEntity.World.Side.IsClient())
                        {
                            // The client compares against the cast time it stored for this player,
                            // and the server compares secondsUsed. Both sides are set from the same
                            // modifier call in OnHeldInteractStart. A stop before that time returns
                            // without resetting the casting flag and timer.
                            if (adjustedSecondsForCastTime < BaseCastTimes.GetValueOrDefault(byPlayer.EntityId)) { return; }
                        }
                        else
                        {
                            if (secondsUsed < BaseCastTimes.GetValueOrDefault(byPlayer.EntityId)) { return; }
                        }
                    }
                    // Once past the time checks, the casting flag and timer are cleared before any
                    // effect runs.
                    byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                    byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0f);
                    byEntity?.StopAnimation("sneakidle");
                    byEntity?.StopAnimation("petlarge");

                    //Spell Scroll Component Check
                    if (IsInsideOfPrismOfEmanation || IsInsideOfPrismOfMagnification || DuplicationCastPlayers.Contains(byPlayer.EntityId))
                    {
                        // Scroll creation runs only on the server; the client reaches only the
                        // shared reset at the end.
                        if (byPlayer.World.Side.IsServer())
                        {
                            // Played at the player's position with range 16 and volume 0.5.
                            byPlayer.World.PlaySoundAt(new AssetLocation("game:sounds/weather/lightning-verynear.ogg"), byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, false, 16f, 0.5f);
                            // The scroll is made before the station and grimoire handling, so it
                            // replaces the left-hand stack whether or not a magitrix is below.
                            RunCreateSpellcastingLacrima(byPlayer);

                            //Logic Behind Imbued Runestones Changing Behavior Of Scrolls
                            BlockPos runestonePos = byPlayer.Pos.AsBlockPos.AddCopy(0, -1, 0);
                            // Only a magitrix station in the block directly below the player adds
                            // the runestone risk, the inscription and grimoire wear. Without one
                            // the scroll is still made, and the mana charge below still applies.
                            if (api.World.BlockAccessor.GetBlockEntity(runestonePos) is BlockEntityStationMagitrixRM magitrix)
                            {
                                // Rand.Next(1, 101) yields 1 to 100, so random < 90 holds for 89
                                // of the 100 values and random < 50 for 49. A tier-3 spell on a
                                // tier cap of 1 has an 89% chance of the negative effect with
                                // argument 2. Tier 3 on cap 2, or tier 2 on cap 1, has a 49%
                                // chance with argument 1. Any other pairing rolls nothing.
                                if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].Tier == 3 && magitrix.RunestoneTierCaps == 1)
                                {
                                    int random = api.World.Rand.Next(1, 101);
                                    if (random < 90) { magitrix.RunAttemptAtNegativeEffect(byPlayer, 2); }
                                }
                                else if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].Tier == 3 && magitrix.RunestoneTierCaps == 2)
                                {
                                    int random = api.World.Rand.Next(1, 101);
                                    if (random < 50) { magitrix.RunAttemptAtNegativeEffect(byPlayer, 1); }
                                }
                                else if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].Tier == 2 && magitrix.RunestoneTierCaps == 1)
                                {
                                    int random = api.World.Rand.Next(1, 101);
                                    if (random < 50) { magitrix.RunAttemptAtNegativeEffect(byPlayer, 1); }
                                }


                                // Counts dravolor tier-3 armor in a fixed list of player inventory
                                // slots. Each slot adds one when its item is in the dravolor
                                // domain and its path contains both the tested piece prefix and
                                // -tier3. Tier-3 pieces in slots 12 and 13, for example, give a
                                // count of 2.
                                int addition = 0;
                                if (byEntity.HasBehavior<EntityBehaviorPlayerInventory>())
                                {
                                    // The inventory behavior is fetched only after HasBehavior
                                    // reports it, and is still null-checked before use.
                                    EntityBehaviorPlayerInventory? bh3 = byEntity.GetBehavior<EntityBehaviorPlayerInventory>();
                                    if (bh3 != null)
                                    {
                                        // Slots 12, 13 and 14 test for head, body and legs pieces,
                                        // in that order.
                                        if (bh3.Inventory[12] is not null && !bh3.Inventory[12].Empty && bh3.Inventory[12].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[12].Itemstack.Collectible.Code.Path.Contains("armorhead-") && bh3.Inventory[12].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[13] is not null && !bh3.Inventory[13].Empty && bh3.Inventory[13].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[13].Itemstack.Collectible.Code.Path.Contains("armorbody-") && bh3.Inventory[13].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[14] is not null && !bh3.Inventory[14].Empty && bh3.Inventory[14].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[14].Itemstack.Collectible.Code.Path.Contains("armorlegs-") && bh3.Inventory[14].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                    }

                                    if (bh3 != null)
                                    {
                                        // The other slots are checked in groups. Slots 31 to 33,
                                        // 23 to 25 and 15 to 17 test for head pieces. Slots 34 to
                                        // 36, 26 to 28 and 18 to 20 test for body pieces. Slots
                                        // 37, 38, 29, 30, 21 and 22 test for legs pieces. Every
                                        // slot is null-checked and empty-checked before its code
                                        // is read.
                                        if (bh3.Inventory[31] is not null && !bh3.Inventory[31].Empty && bh3.Inventory[31].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                             && bh3.Inventory[31].Itemstack.Collectible.Code.Path.Contains("armorhead-") && bh3.Inventory[31].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[32] is not null && !bh3.Inventory[32].Empty && bh3.Inventory[32].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[32].Itemstack.Collectible.Code.Path.Contains("armorhead-") && bh3.Inventory[32].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[33] is not null && !bh3.Inventory[33].Empty && bh3.Inventory[33].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[33].Itemstack.Collectible.Code.Path.Contains("armorhead-") && bh3.Inventory[33].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }

                                        if (bh3.Inventory[23] is not null && !bh3.Inventory[23].Empty && bh3.Inventory[23].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[23].Itemstack.Collectible.Code.Path.Contains("armorhead-") && bh3.Inventory[23].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[24] is not null && !bh3.Inventory[24].Empty && bh3.Inventory[24].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[24].Itemstack.Collectible.Code.Path.Contains("armorhead-") && bh3.Inventory[24].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[25] is not null && !bh3.Inventory[25].Empty && bh3.Inventory[25].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[25].Itemstack.Collectible.Code.Path.Contains("armorhead-") && bh3.Inventory[25].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }

                                        if (bh3.Inventory[15] is not null && !bh3.Inventory[15].Empty && bh3.Inventory[15].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[15].Itemstack.Collectible.Code.Path.Contains("armorhead-") && bh3.Inventory[15].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[16] is not null && !bh3.Inventory[16].Empty && bh3.Inventory[16].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[16].Itemstack.Collectible.Code.Path.Contains("armorhead-") && bh3.Inventory[16].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[17] is not null && !bh3.Inventory[17].Empty && bh3.Inventory[17].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[17].Itemstack.Collectible.Code.Path.Contains("armorhead-") && bh3.Inventory[17].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }

                                        if (bh3.Inventory[34] is not null && !bh3.Inventory[34].Empty && bh3.Inventory[34].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[34].Itemstack.Collectible.Code.Path.Contains("armorbody-") && bh3.Inventory[34].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[35] is not null && !bh3.Inventory[35].Empty && bh3.Inventory[35].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[35].Itemstack.Collectible.Code.Path.Contains("armorbody-") && bh3.Inventory[35].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[36] is not null && !bh3.Inventory[36].Empty && bh3.Inventory[36].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[36].Itemstack.Collectible.Code.Path.Contains("armorbody-") && bh3.Inventory[36].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }

                                        if (bh3.Inventory[26] is not null && !bh3.Inventory[26].Empty && bh3.Inventory[26].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[26].Itemstack.Collectible.Code.Path.Contains("armorbody-") && bh3.Inventory[26].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[27] is not null && !bh3.Inventory[27].Empty && bh3.Inventory[27].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[27].Itemstack.Collectible.Code.Path.Contains("armorbody-") && bh3.Inventory[27].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[28] is not null && !bh3.Inventory[28].Empty && bh3.Inventory[28].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[28].Itemstack.Collectible.Code.Path.Contains("armorbody-") && bh3.Inventory[28].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }

                                        if (bh3.Inventory[18] is not null && !bh3.Inventory[18].Empty && bh3.Inventory[18].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[18].Itemstack.Collectible.Code.Path.Contains("armorbody-") && bh3.Inventory[18].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[19] is not null && !bh3.Inventory[19].Empty && bh3.Inventory[19].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[19].Itemstack.Collectible.Code.Path.Contains("armorbody-") && bh3.Inventory[19].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[20] is not null && !bh3.Inventory[20].Empty && bh3.Inventory[20].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[20].Itemstack.Collectible.Code.Path.Contains("armorbody-") && bh3.Inventory[20].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }

                                        if (bh3.Inventory[37] is not null && !bh3.Inventory[37].Empty && bh3.Inventory[37].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[37].Itemstack.Collectible.Code.Path.Contains("armorlegs-") && bh3.Inventory[37].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[38] is not null && !bh3.Inventory[38].Empty && bh3.Inventory[38].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[38].Itemstack.Collectible.Code.Path.Contains("armorlegs-") && bh3.Inventory[38].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }

                                        if (bh3.Inventory[29] is not null && !bh3.Inventory[29].Empty && bh3.Inventory[29].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[29].Itemstack.Collectible.Code.Path.Contains("armorlegs-") && bh3.Inventory[29].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[30] is not null && !bh3.Inventory[30].Empty && bh3.Inventory[30].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[30].Itemstack.Collectible.Code.Path.Contains("armorlegs-") && bh3.Inventory[30].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }

                                        if (bh3.Inventory[21] is not null && !bh3.Inventory[21].Empty && bh3.Inventory[21].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[21].Itemstack.Collectible.Code.Path.Contains("armorlegs-") && bh3.Inventory[21].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                        if (bh3.Inventory[22] is not null && !bh3.Inventory[22].Empty && bh3.Inventory[22].Itemstack.Collectible.Code.Domain.Equals("dravolor")
                                            && bh3.Inventory[22].Itemstack.Collectible.Code.Path.Contains("armorlegs-") && bh3.Inventory[22].Itemstack.Collectible.Code.Path.Contains("-tier3"))
                                        {
                                            addition = addition + 1;
                                        }
                                    }
                                }

                                // The count covers dravolor "-tier3" armor pieces found in
                                // the listed inventory slots. With fewer than 3 found, the
                                // magitrix finishes the scroll inscription. With 3 or more,
                                // RunCompleteScrollInscription is skipped, while the grimoire
                                // damage, mana cost and experience below still apply.
                                if (addition < 3)
                                {
                                    magitrix.RunCompleteScrollInscription(DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(byPlayer)].Tier);
                                }
                                // Grimoire wear runs whether or not the inscription was skipped.
                                DamageGrimoireFromSpellScroll(byPlayer);
                            }
                        }
                        if (byPlayer.World.Side.IsServer())
                        {
                            // Mana is charged at the modified cost of the selected spell: with 200
                            // mana and a cost of 70 the player keeps 130.
                            int calculatedManaCost = SpellcastingModifiersRM.CalculateModifiedSpellAttributeManaCost(byPlayer, GetSelectedSpellForCasting(byPlayer));
                            byPlayer.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", byPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0) - calculatedManaCost);
                            // MarkPathDirty flags the changed attribute so its new value is sent
                            // to clients.
                            byPlayer.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");

                            // Experience toward the next max-mana level grows by
                            // CalculateExpSpellTierAmount of the same modified cost.
                            byPlayer.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm",
                                byPlayer.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0f) + SpellcastingModifiersRM.CalculateExpSpellTierAmount(byPlayer.World, calculatedManaCost));
                            byPlayer.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
                        }
                    } 
                    else
                    {
                        // A normal cast passes the release to the spell's stop hook with the held
                        // time and a final argument of 0.
                        DravoLor.FullSpellDictionary[GetSelectedSpellForCasting((EntityPlayer)byEntity)].OnCastStop(adjustedSecondsForCastTime, slot, byEntity, blockSel, entitySel, IsInsideOfPrismOfEmanation, IsInsideOfPrismOfMagnification, DuplicationCastPlayers.Contains(byPlayer.EntityId), 0f);
                    }
                    // Both kinds of finished cast restore the picking range and wear the staff
                    // through DamageItem with its default amount, then mark the slot dirty.
                    byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                    slot.Itemstack.Collectible.DamageItem(byEntity.World, byEntity, slot);
                    slot.MarkDirty();
                }
            }
        }

        /// <summary>
        /// A left click clears the casting flag, timer, animations and picking range.
        /// PreventDefault keeps the default attack from running.
        /// </summary>
        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                byPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                byPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0f);
                byEntity?.StopAnimation("sneakidle");
                byEntity?.StopAnimation("petlarge");
                byPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
            }
            // handling is set on every left click, whether or not the entity is a player.
            handling = EnumHandHandling.PreventDefault;
        }

        /// <summary>
        /// Adds RepairCost durability when the recipe's path contains repair. DummySlot outputs are
        /// skipped, so no durability is written to them. With a full durability of 100, a staff at
        /// 30 goes to 80; one at 70 would pass 100, so it is set to exactly 100; one already at 100
        /// is left alone.
        /// </summary>
        public override void OnCreatedByCrafting(ItemSlot[] inSlots, ItemSlot outputSlot, IRecipeBase byRecipe)
        {
            if (outputSlot is DummySlot) { return; }

            if (byRecipe.Name.Path.Contains("repair"))
            {
                int currentDurability = outputSlot.Itemstack.Collectible.GetRemainingDurability(outputSlot.Itemstack);
                int fullDurability = GetMaxDurability(outputSlot.Itemstack);
                if (currentDurability < fullDurability)
                {
                    if (!(currentDurability + RepairCost > fullDurability))
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", RepairCost + outputSlot.Itemstack.Attributes.GetInt("durability", 0));
                    }
                    else
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", fullDurability);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps CheckAvailableManaBool and sends the insufficient-mana notice when it fails. The
        /// notice reaches chat only when called on the server side.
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
        /// True only when magic is unlocked and the modified cost of the selected spell is no more
        /// than current mana. With 70 mana, a cost of 70 passes and a cost of 71 fails. A missing
        /// current-mana attribute counts as 0.
        /// </summary>
        public bool CheckAvailableManaBool(EntityPlayer byPlayer)
        {
            if (byPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
            {
                if (byPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    int currentMana = byPlayer.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm", 0);
                    if (!(SpellcastingModifiersRM.CalculateModifiedSpellAttributeManaCost(byPlayer, GetSelectedSpellForCasting(byPlayer)) > currentMana))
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
        /// Reads the selected spell name from the player's watched attributes at call time, with
        /// nothing cached, so a change to the selection is seen by the next call.
        /// </summary>
        private string GetSelectedSpellForCasting(EntityPlayer byPlayer)
        {
            string selectedSpell = byPlayer.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly);
            return selectedSpell;
        }
        /// <summary>
        /// Sends a localized notification to the player's general chat on the server. On the client
        /// it does nothing, so callers can run on either side.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                // The uid lookup is cast to IServerPlayer, which fits the server side tested
                // above.
                IServerPlayer serverPlayer = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
            }
        }
        /// <summary>
        /// Wears the grimoire in the player's bound sanctum that matches the selected spell. The
        /// sanctum position comes from three watched attributes; if any is missing, or no sanctum
        /// entity stands there, nothing happens. Sanctum slots 0 to 4 are tried in order. A
        /// grimoire matches when its second code part equals the selected spell name and its cost
        /// and cast time equal the player's selected values.
        /// </summary>
        private void DamageGrimoireFromSpellScroll(EntityPlayer playerIn)
        {
            if (playerIn != null)
            {
                EntityPlayer player = playerIn;
                if (player.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posx_rm") &&
                    player.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posy_rm") &&
                    player.WatchedAttributes.HasAttribute("entityplayer-watchedattributes-sanctumbound-posz_rm"))
                {
                    // The as-cast gives null when the block entity at that position is not a
                    // sanctum, and the null check below then skips all wear.
                    BlockEntityStationSanctumRM? bEntitySanctum = player.World.BlockAccessor.GetBlockEntity(new BlockPos(player.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posx_rm"), player.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posy_rm"), player.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posz_rm"))) as BlockEntityStationSanctumRM;
                    string spellSelected = player.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly);
                    // Wear defaults to 15 and is replaced by the config amount for a spell of tier
                    // 1, 2 or 3. A spell missing from the dictionary, or of another tier, keeps
                    // 15.
                    int durabilityToRemove = 15;
                    if (DravoLor.FullSpellDictionary.ContainsKey(spellSelected))
                    {
                        if (DravoLor.FullSpellDictionary[spellSelected].Tier == 1) { durabilityToRemove = DravoLor.config.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER1; }
                        else if (DravoLor.FullSpellDictionary[spellSelected].Tier == 2) { durabilityToRemove = DravoLor.config.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER2; }
                        else if (DravoLor.FullSpellDictionary[spellSelected].Tier == 3) { durabilityToRemove = DravoLor.config.ITEMSPELLSCROLL_COST_GRIMOIREDURABILITY_TIER3; }
                    }
                    if (bEntitySanctum != null)
                    {

                        // Each slot is read only when it holds an item.
                        if (!bEntitySanctum.inv[0].Empty)
                        {
                            int slotIdx = 0;
                            ItemStack targetItemStack = bEntitySanctum.inv[slotIdx].Itemstack;
                            // The grimoire's second code part must equal the selected spell name;
                            // a grimoire for another spell is passed over.
                            if (player.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(targetItemStack.Collectible.FirstCodePart(1)))
                            {
                                // A grimoire with more than one stack attribute is compared on its
                                // own stored mana cost and cast time. One with at most one
                                // attribute is compared on the dictionary's base figures. Both
                                // compare against the player's selected values, which default to 1
                                // when missing.
                                if (targetItemStack.Attributes.Count > 1)
                                {
                                    if (targetItemStack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm") == player.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1) && targetItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm") == player.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                    {
                                        // A durability at or below the wear is reported as
                                        // destroyed before the damage applies. A grimoire at 20
                                        // with a wear of 25 is reported; one at 30 is not. A
                                        // missing durability reads as 100.
                                        if (targetItemStack.Attributes.GetInt("durability", 100) <= durabilityToRemove)
                                        {
                                            SendMessageGrimoireDestroyed(playerIn, targetItemStack, slotIdx);
                                        }
                                        // DamageItem takes the sanctum slot, so the wear lands on
                                        // the stack inside the sanctum inventory.
                                        bEntitySanctum.inv[slotIdx].Itemstack.Item.DamageItem(player.World, player, bEntitySanctum.inv[slotIdx], durabilityToRemove);
                                        // The first matching slot is the only one worn.
                                        return;
                                    }
                                }
                                else
                                {
                                    // In this case the dictionary cost and cast time are compared,
                                    // not values stored on the grimoire.
                                    if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].ManaCost == player.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1) && DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].CastTime == player.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                    {
                                        if (targetItemStack.Attributes.GetInt("durability", 100) <= durabilityToRemove)
                                        {
                                            SendMessageGrimoireDestroyed(playerIn, targetItemStack, slotIdx);
                                        }
                                        bEntitySanctum.inv[slotIdx].Itemstack.Item.DamageItem(player.World, player, bEntitySanctum.inv[slotIdx], durabilityToRemove);
                                        return;
                                    }
                                } 
                            }
                        }
                        // Slots 1 to 4 repeat the slot-0 test with their own index.
                        if (!bEntitySanctum.inv[1].Empty)
                        {
                            int slotIdx = 1;
                            ItemStack targetItemStack = bEntitySanctum.inv[slotIdx].Itemstack;
                            if (player.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(targetItemStack.Collectible.FirstCodePart(1)))
                            {
                                if (targetItemStack.Attributes.Count > 1)
                                {
                                    if (targetItemStack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm") == player.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1) && targetItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm") == player.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                    {
                                        if (targetItemStack.Attributes.GetInt("durability", 100) <= durabilityToRemove)
                                        {
                                            SendMessageGrimoireDestroyed(playerIn, targetItemStack, slotIdx);
                                        }
                                        bEntitySanctum.inv[slotIdx].Itemstack.Item.DamageItem(player.World, player, bEntitySanctum.inv[slotIdx], durabilityToRemove);
                                        return;
                                    }
                                }
                                else
                                {
                                    if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].ManaCost == player.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1) && DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].CastTime == player.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                    {
                                        if (targetItemStack.Attributes.GetInt("durability", 100) <= durabilityToRemove)
                                        {
                                            SendMessageGrimoireDestroyed(playerIn, targetItemStack, slotIdx);
                                        }
                                        bEntitySanctum.inv[slotIdx].Itemstack.Item.DamageItem(player.World, player, bEntitySanctum.inv[slotIdx], durabilityToRemove);
                                        return;
                                    }
                                } 
                            }
                        }
                        if (!bEntitySanctum.inv[2].Empty)
                        {
                            int slotIdx = 2;
                            ItemStack targetItemStack = bEntitySanctum.inv[slotIdx].Itemstack;
                            if (player.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(targetItemStack.Collectible.FirstCodePart(1)))
                            {
                                if (targetItemStack.Attributes.Count > 1)
                                {
                                    if (targetItemStack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm") == player.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1) && targetItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm") == player.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                    {
                                        if (targetItemStack.Attributes.GetInt("durability", 100) <= durabilityToRemove)
                                        {
                                            SendMessageGrimoireDestroyed(playerIn, targetItemStack, slotIdx);
                                        }
                                        bEntitySanctum.inv[slotIdx].Itemstack.Item.DamageItem(player.World, player, bEntitySanctum.inv[slotIdx], durabilityToRemove);
                                        return;
                                    }
                                }
                                else
                                {
                                    if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].ManaCost == player.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1) && DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].CastTime == player.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                    {
                                        if (targetItemStack.Attributes.GetInt("durability", 100) <= durabilityToRemove)
                                        {
                                            SendMessageGrimoireDestroyed(playerIn, targetItemStack, slotIdx);
                                        }
                                        bEntitySanctum.inv[slotIdx].Itemstack.Item.DamageItem(player.World, player, bEntitySanctum.inv[slotIdx], durabilityToRemove);
                                        return;
                                    }
                                } 
                            }
                        }
                        if (!bEntitySanctum.inv[3].Empty)
                        {
                            int slotIdx = 3;
                            ItemStack targetItemStack = bEntitySanctum.inv[slotIdx].Itemstack;
                            if (player.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(targetItemStack.Collectible.FirstCodePart(1)))
                            {
                                if (targetItemStack.Attributes.Count > 1)
                                {
                                    if (targetItemStack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm") == player.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1) && targetItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm") == player.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                    {
                                        if (targetItemStack.Attributes.GetInt("durability", 100) <= durabilityToRemove)
                                        {
                                            SendMessageGrimoireDestroyed(playerIn, targetItemStack, slotIdx);
                                        }
                                        bEntitySanctum.inv[slotIdx].Itemstack.Item.DamageItem(player.World, player, bEntitySanctum.inv[slotIdx], durabilityToRemove);
                                        return;
                                    }
                                }
                                else
                                {
                                    if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].ManaCost == player.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1) && DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].CastTime == player.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                    {
                                        if (targetItemStack.Attributes.GetInt("durability", 100) <= durabilityToRemove)
                                        {
                                            SendMessageGrimoireDestroyed(playerIn, targetItemStack, slotIdx);
                                        }
                                        bEntitySanctum.inv[slotIdx].Itemstack.Item.DamageItem(player.World, player, bEntitySanctum.inv[slotIdx], durabilityToRemove);
                                        return;
                                    }
                                } 
                            }
                        }
                        if (!bEntitySanctum.inv[4].Empty)
                        {
                            int slotIdx = 4;
                            ItemStack targetItemStack = bEntitySanctum.inv[slotIdx].Itemstack;
                            if (player.WatchedAttributes.GetString(CastingToolCurrentlySelectedSpellNameTextOnly).Equals(targetItemStack.Collectible.FirstCodePart(1)))
                            {
                                if (targetItemStack.Attributes.Count > 1)
                                {
                                    if (targetItemStack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm") == player.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1) && targetItemStack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm") == player.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                    {
                                        if (targetItemStack.Attributes.GetInt("durability", 100) <= durabilityToRemove)
                                        {
                                            SendMessageGrimoireDestroyed(playerIn, targetItemStack, slotIdx);
                                        }
                                        bEntitySanctum.inv[slotIdx].Itemstack.Item.DamageItem(player.World, player, bEntitySanctum.inv[slotIdx], durabilityToRemove);
                                    }
                                }
                                else
                                {
                                    if (DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].ManaCost == player.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 1) && DravoLor.FullSpellDictionary[GetSelectedSpellForCasting(player)].CastTime == player.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 1f))
                                    {
                                        if (targetItemStack.Attributes.GetInt("durability", 100) <= durabilityToRemove)
                                        {
                                            SendMessageGrimoireDestroyed(playerIn, targetItemStack, slotIdx);
                                        }
                                        bEntitySanctum.inv[slotIdx].Itemstack.Item.DamageItem(player.World, player, bEntitySanctum.inv[slotIdx], durabilityToRemove);
                                    }
                                } 
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tells the player the grimoire was destroyed, sends the sanctum a packet to empty that
        /// slot, and clears the player's memorized spell for that sanctum slot. Sanctum index n
        /// maps to memorized attribute slot n + 1, so index 0 clears slot1 and index 4 clears
        /// slot5. If the selected spell equals the grimoire's last code part, the selection is also
        /// reset to nospell with zeroed figures.
        /// </summary>
        protected void SendMessageGrimoireDestroyed(EntityPlayer playerIn, ItemStack grimoiretosocketIn, int slotIn)
        {
            SendServerToPlayerMessage(playerIn, "msg-world-grimoirewasdestroyed");
            // The packet carries the grimoire's second code part, the slot index and the stored
            // sanctum coordinates.
            RMHelpers.SendPacketBlockSanctumGrimoireSlotEmptyDeleteSpellInfo(playerIn.World, grimoiretosocketIn.Collectible.FirstCodePart(1), slotIn,
                playerIn.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posx_rm"), playerIn.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posy_rm"), playerIn.WatchedAttributes.GetInt("entityplayer-watchedattributes-sanctumbound-posz_rm"));

            if (slotIn == 0)
            {
                // The selected spell is compared with the grimoire's last code part here.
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
                // The memorized slot is cleared whether or not it held the selected spell.
                playerIn.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot1-name_rm", "nospell");
                playerIn.WatchedAttributes.SetInt("entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-duration_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-damage_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-stats_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-effect_rm", 0);
                playerIn.WatchedAttributes.SetFloat("entitybehavior-memorizedspellfromsanctum-slot1-range_rm", 0);
            }
            // Indices 1 to 5 repeat the same reset with memorized slots 2 to 6.
            if (slotIn == 1)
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
            if (slotIn == 2)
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
            if (slotIn == 3)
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
            if (slotIn == 4)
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
            if (slotIn == 5)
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
            // MarkAllDirty flags every reset watched attribute for syncing in one call.
            playerIn.WatchedAttributes.MarkAllDirty();
        }
        /// <summary>
        /// Builds a spell scroll for the selected spell with the code dravolor:toolspellscroll-
        /// followed by the spell name. It stores on the scroll the duration, damage, stats, effect
        /// and range from the player's selected-spell attributes. Mana cost is stored as 0 and cast
        /// time as 4 whatever the spell, and the creator's name is recorded.
        /// </summary>
        private void RunCreateSpellcastingLacrima(EntityPlayer playerIn)
        {
            // GetItem is given this code built from the selected name, so the name has to match a
            // spell scroll item.
            ItemStack lacrimaStack = new ItemStack(playerIn.World.GetItem(new AssetLocation("dravolor:toolspellscroll-" + GetSelectedSpellForCasting(playerIn))));
            lacrimaStack.Attributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", GetSelectedSpellForCasting(playerIn));
            lacrimaStack.Attributes.SetInt("entitybehavior-castingtool-currentlyselectedspell-manacost_rm", 0);
            lacrimaStack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-casttime_rm", 4f);
            // These figures are copied from the player's watched selection at creation time, not
            // from the dictionary.
            lacrimaStack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm", playerIn.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-duration_rm"));
            lacrimaStack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm", playerIn.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-damage_rm"));
            lacrimaStack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm", playerIn.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-stats_rm"));
            lacrimaStack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm", playerIn.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-effect_rm"));
            lacrimaStack.Attributes.SetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm", playerIn.WatchedAttributes.GetFloat("entitybehavior-castingtool-currentlyselectedspell-range_rm"));
            lacrimaStack.Attributes.SetString("itemstack-attribute-spellscroll-playercreator_rm", playerIn.GetName());
            // The new single-item stack replaces the whole left-hand stack, and only when that
            // slot is not empty.
            if (!playerIn.LeftHandItemSlot.Empty)
            {
                playerIn.LeftHandItemSlot.Itemstack = lacrimaStack;
                playerIn.LeftHandItemSlot.MarkDirty();
            }

            // The sound plays only on the server, at the player's position with range 16 and
            // volume 1.
            if (playerIn.World.Side == EnumAppSide.Server)
            {
                playerIn.World.PlaySoundAt(new AssetLocation("sounds/tool/reinforce"), playerIn.Pos.XYZ.X, playerIn.Pos.XYZ.Y, playerIn.Pos.XYZ.Z, null, false, 16f, 1f);
            }
        }
    }
}
