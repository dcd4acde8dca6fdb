/*
 * Implements a consumable spell scroll whose second dash-separated code part names the spell it
 * casts, looked up in the mod-wide spell dictionary. OnLoaded copies the spell's figures into the
 * item's fields and works out the scroll cast time. The tooltip re-reads those figures and shows
 * them, gated by the mages-only config switch. A right click runs OnHeldInteractStart, then
 * OnHeldInteractStep every tick, then OnHeldInteractStop or OnHeldInteractCancel; cast progress
 * lives in the player's watched attributes, while the recoil flag is held on the item per player.
 * A finished cast goes to the spell's OnCastStop and, on the server, wears the scroll down unless
 * creative mode or the Heart of Harmony armour piece exempts it, with maximum durability set per
 * spell tier from config.
 */
namespace dravolor.src.common.item.tool.spellcasting;

using System.Collections.Generic;

using System.Linq;

using System.Text;

using System;


using dravolor.src.system;

using dravolor.src.system.abstracts;

using dravolor.src.system.enums.spells;

using dravolor.src.system.spells;


using Vintagestory.API.Client;

using Vintagestory.API.Common;

using Vintagestory.API.Common.Entities;

using Vintagestory.API.Config;

using Vintagestory.API.Datastructures;

using Vintagestory.API.MathTools;

using Vintagestory.API.Util;

using Vintagestory.API;

public class ItemToolSpellScrollRM : ItemToolSpellcastingRM
{
    public static string NAME { get; } = "ItemToolSpellScrollRM";
    /// <summary>
    /// Spell key taken from the second dash-separated part of the item code. OnLoaded and
    /// OnHeldInteractStart both refresh it, and every dictionary lookup in the cast handlers uses
    /// it.
    /// </summary>
    public string SpellName { get; set; }
    public string LeftHandSlotElement { get; set; }
    /// <summary>
    /// Placeholder values that OnLoaded replaces from the spell dictionary; a scroll whose spell
    /// key is missing keeps these zeros and the none school.
    /// </summary>
    public ItemToolSpellScrollRM() : base()
    {
        SpellName = "nospell";
        School = ESpellSchool.none.ToString();
        ManaCost = 0;
        CastTime = 0;
        Duration = 0;
        Damage = 0;
        Stats = 0;
        Range = 0;
        EffectsOtherClosePlayers = false;
    }

    /// <summary>
    /// Runs after assets load on each side. The figures come from the dictionary entry keyed by the
    /// "type" variant, while the cast time is looked up separately by SpellName.
    /// </summary>
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // On the server the cast yields null, so capi is only usable in client-side code such as
        // the tooltip.
        capi = api as ICoreClientAPI;
        LeftHandSlotElement = EnumMagicElement.none.ToString();

        // A missing key leaves the constructor defaults in place instead of throwing.
        if (DravoLor.FullSpellDictionary.ContainsKey(Variant["type"]))
        {
            School = DravoLor.FullSpellDictionary[Variant["type"]].School;
            Duration = DravoLor.FullSpellDictionary[Variant["type"]].Duration;
            Damage = DravoLor.FullSpellDictionary[Variant["type"]].Damage;
            Stats = DravoLor.FullSpellDictionary[Variant["type"]].Stats;
            Range = DravoLor.FullSpellDictionary[Variant["type"]].Range;
            EffectsOtherClosePlayers = DravoLor.FullSpellDictionary[Variant["type"]].EffectsOtherClosePlayers;
        }

        SpellName = FirstCodePart(1);
        // A positive configured base cast time applies to every scroll whatever its spell; zero or
        // less falls through to the spell's own cast time scaled by tier.
        CastTime = DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIME;

        if (CastTime <= 0)
        {
            if (DravoLor.FullSpellDictionary.ContainsKey(SpellName))
            {
                CastTime = DravoLor.FullSpellDictionary[SpellName].CastTime;

                // Tier scaling example: a tier 2 spell with a 3 second cast time and a tier 2
                // modifier of 0.5 gives 1.5 seconds. Tiers other than 1, 2 or 3 keep the unscaled
                // time. GetConfiguredScrollCastTime repeats this rule, and that method is what the
                // cast and the unrestricted tooltip use.
                if (DravoLor.FullSpellDictionary[SpellName].Tier == 1)
                {
                    CastTime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER;
                }
                else if (DravoLor.FullSpellDictionary[SpellName].Tier == 2)
                {
                    CastTime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER;
                }
                else if (DravoLor.FullSpellDictionary[SpellName].Tier == 3)
                {
                    CastTime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER;
                }
            }
        }
        // Creating the modifier system here means the tooltip and the cast start find
        // SpellcastingModifiersRM ready when they call it.
        ParticleSystem.InitEntityParticles();
        SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
    }

    /// <summary>
    /// Builds the tooltip on the client and reads capi.World.Player, so it relies on the client API
    /// stored in OnLoaded. The first line uses a lang key built from the code's first part; for
    /// example, a code starting with toolspellscroll gives tooltip-item-toolspellscroll-1.
    /// </summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string debugSpType = inSlot.Itemstack.Collectible.FirstCodePart();
        string debugSpell = inSlot.Itemstack.Collectible.FirstCodePart(1);

        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + debugSpType + "-1"));

        dsc.AppendLine(" ");

        // When scrolls are open to everyone, the full details always show. When they are
        // restricted to mages, the else branch shows them only to players whose magic-unlocked
        // watched attribute is true.
        if (!DravoLor.config.ITEMSPELLSCROLL_RESTRICTEDTOMAGES)
        {
            // These writes go to the item's own fields, which every stack of this item code
            // shares, so they are refreshed on each tooltip draw. CastTime is overwritten here
            // with the raw spell value, while the cast time line below computes its figure through
            // GetConfiguredScrollCastTime instead.
            if (DravoLor.FullSpellDictionary.ContainsKey(Variant["type"]))
            {
                School = DravoLor.FullSpellDictionary[Variant["type"]].School;
                ManaCost = DravoLor.FullSpellDictionary[Variant["type"]].ManaCost;
                CastTime = DravoLor.FullSpellDictionary[Variant["type"]].CastTime;
                Duration = DravoLor.FullSpellDictionary[Variant["type"]].Duration;
                Damage = DravoLor.FullSpellDictionary[Variant["type"]].Damage;
                Stats = DravoLor.FullSpellDictionary[Variant["type"]].Stats;
                Range = DravoLor.FullSpellDictionary[Variant["type"]].Range;
                EffectsOtherClosePlayers = DravoLor.FullSpellDictionary[Variant["type"]].EffectsOtherClosePlayers;
            }

            // Stack attributes, when present, override the dictionary figures, so a single stack
            // can carry its own duration, damage, stats, range and nearby-players flag. Absent
            // attributes keep the dictionary values.
            if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-duration_rm"))
            {
                Duration = inSlot.Itemstack.Attributes.GetFloat("itemstack-attribute-grimoire-duration_rm", 0f);
            }

            if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-damage_rm"))
            {
                Damage = inSlot.Itemstack.Attributes.GetFloat("itemstack-attribute-grimoire-damage_rm", 0f);
            }

            if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-stats_rm"))
            {
                Stats = inSlot.Itemstack.Attributes.GetFloat("itemstack-attribute-grimoire-stats_rm", 0f);
            }

            if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-range_rm"))
            {
                Range = inSlot.Itemstack.Attributes.GetFloat("itemstack-attribute-grimoire-range_rm", 0f);
            }

            if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-effectsothercloseplayers_rm"))
            {
                EffectsOtherClosePlayers = inSlot.Itemstack.Attributes.GetBool("itemstack-attribute-grimoire-effectsothercloseplayers_rm", false);
            }

            // The description text comes from a lang key built from the spell key, wrapped in a
            // colour tag.
            dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + " " + Lang.Get("dravolor:spell-description-" + debugSpell) + "</font>");
            dsc.AppendLine(Lang.Get(" "));
            // Upper-cases only the first letter, so school fire is shown as Fire.
            string capitalizedSchool = char.ToUpper(School[0]) + School.Substring(1);
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-spellscroll-school", " <font color=\"#03fcd3\">" + capitalizedSchool + "</font>"));

            // For lifetap spells Damage is shown as a health cost, and the damage line below skips
            // them so the value is not printed twice.
            if (inSlot.Itemstack.Collectible.LastCodePart().Contains("lifetap"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-healthcost", Damage));
            }

            // Shows the scroll's base time before player modifiers, which is the same value
            // OnHeldInteractStart feeds into the cast time modifiers.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", GetConfiguredScrollCastTime()) + "s");

            // The duration and damage lines show values passed through the viewing player's
            // spellcasting modifiers, so they can differ from the raw fields. A zero field hides
            // the line entirely.
            if (Duration > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-duration", SpellcastingModifiersRM.GetModifiedDuration(capi.World.Player.Entity, FirstCodePart(1))));
            }

            if (Damage > 0 && !inSlot.Itemstack.Collectible.LastCodePart().Contains("lifetap"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-damage", SpellcastingModifiersRM.GetModifiedDamage(capi.World.Player.Entity, FirstCodePart(1))));
            }

            // The stat line is formatted per spell by matching substrings of the code's last part
            // in order, and the first match wins, so a code containing two of these words takes
            // the earlier branch. Fractional stats such as intellect and hydratefarmland are
            // scaled by 100 and truncated, so 0.15 shows as 15. The GetModifiedStats calls pass a
            // multiplier, a sign prefix, a suffix and a number format to the modifier system.
            if (Stats > 0)
            {
                if (inSlot.Itemstack.Collectible.LastCodePart().Contains("intellect"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-intellect", ((int)(Stats * 100))));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("befriendanimal"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-befriendanimal", (int)Stats));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("hydratefarmland"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-hydratefarmland", (int)(Stats * 100)));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("fertilize"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-fertilize", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1, "+", "%", "#")));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("nourishingaura"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-nourishingaura", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 100, "-", "%", "#")));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("flashheal"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-flashheal", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1, "+", "", "#.#")));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("ignite"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-ignite", (int)Stats));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("surfaceascent"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-surfaceascent", (int)Stats));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("growth"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-growth", (int)Stats));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("regeneration"))
                {
                    // Keeps up to two decimals, so 1.5 shows as 1.5 and 2 shows as 2.
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-regeneration", Stats.ToString("0.##")));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("barrier"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-barrier", (int)Stats));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("temperance"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-temperance", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1, "+", "", "#.#")));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("whisperingvoid"))
                {
                    // This lang key takes no argument, so no stat value is printed for this spell.
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-whisperingvoid"));
                }
                else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("sacrifice"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-sacrifice", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1, "+", "mp", "#")));
                }
                else
                {
                    // Any spell not matched above shows its modified stat with multiplier 100, a
                    // plus sign and a percent suffix.
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 100, "+", "%", "#")));
                }
            }

            // Range appears only when it differs from the default picking range, in either
            // direction; a range equal to the default is left off.
            if (Range > GlobalConstants.DefaultPickingRange || Range < GlobalConstants.DefaultPickingRange)
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-range", Range));
            }

            // The nearby-players line needs both the spell's flag and the viewer's magic-unlocked
            // attribute, even though this branch is open to everyone.
            if (EffectsOtherClosePlayers && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers", 4));
            }

            if (inSlot.Itemstack.Collectible.LastCodePart().Contains("intellect"))
            {
                dsc.AppendLine(Lang.Get(" "));
                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers-intellect"));
            }

            // Animate object scrolls link to a handbook search for the items they act on.
            if (debugSpell.Equals(ESpellNames.animateobject1.ToString()) || debugSpell.Equals(ESpellNames.animateobject2.ToString()))
            {
                dsc.AppendLine(Lang.Get(" "));
                dsc.AppendLine("Effects the following items:<br> • <a href=\"handbooksearch://summoned item\">Summoned items</a>");
            }

            // Summoning spells get a pointer to the animate object scrolls that act on their
            // result. A spell key added to this list also has to be added to the matching list in
            // the restricted branch, or the two tooltips will differ.
            if (debugSpell.Equals(ESpellNames.summonobjectbag1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectfood1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectfood2.ToString())

                || debugSpell.Equals(ESpellNames.summonerssoul1.ToString())
                || debugSpell.Equals(ESpellNames.summonerssoul2.ToString())

                || debugSpell.Equals(ESpellNames.summonobjectknife1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectknife2.ToString())

                || debugSpell.Equals(ESpellNames.summonobjectpickaxe1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectpickaxe2.ToString())

                || debugSpell.Equals(ESpellNames.summonobjectaxe1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectaxe2.ToString())

                || debugSpell.Equals(ESpellNames.summonobjectshovel1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectshovel2.ToString())

                || debugSpell.Equals(ESpellNames.summonobjecthoe1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjecthoe2.ToString())

                || debugSpell.Equals(ESpellNames.summonobjectsaw1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectsaw2.ToString())

                || debugSpell.Equals(ESpellNames.summonobjectweapon1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectweapon2.ToString())

                || debugSpell.Equals(ESpellNames.summonobjectweaponfire1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectweaponwater1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectweaponwind1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectweaponearth1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectweaponlightning1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectweaponfrost1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectweaponnature1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectweaponarcane1.ToString())

                || debugSpell.Equals(ESpellNames.summonobjectultimateweaponfire1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectultimateweaponwater1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectultimateweaponwind1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectultimateweaponearth1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectultimateweaponlightning1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectultimateweaponfrost1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectultimateweaponnature1.ToString())
                || debugSpell.Equals(ESpellNames.summonobjectultimateweaponarcane1.ToString()))
            {
                dsc.AppendLine(Lang.Get(" "));
                dsc.AppendLine("The resulting 'summoned object' item can be effected by:<br> • <a href=\"handbook://item-dravolor:grimoire-animateobject1\">Animate Object I</a><br> • <a href=\"handbook://item-dravolor:grimoire-animateobject2\">Animate Object II</a>");
            }

            dsc.AppendLine("");

            // The creator name is read from the stack; stacks without that attribute show no
            // creator line.
            if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-spellscroll-playercreator_rm"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-toolspellscroll-createdby", inSlot.Itemstack.Attributes.GetString("itemstack-attribute-spellscroll-playercreator_rm")));
                dsc.AppendLine(Lang.Get(" "));
            }
        }
        else
        {
            // In the restricted branch, a missing attribute and a false value both end in the same
            // refusal text, and no spell details are revealed.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                // This branch does not refresh the fields from the dictionary or from stack
                // attributes, so it shows whatever the fields already hold and prints the CastTime
                // field directly. It has no whisperingvoid or sacrifice cases, so those spells
                // fall to the generic stats line here.
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + " " + Lang.Get("dravolor:spell-description-" + debugSpell) + "</font>");

                    if (inSlot.Itemstack.Collectible.LastCodePart().Contains("lifetap"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-healthcost", Damage));
                    }

                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", CastTime) + "s");

                    if (Duration > 0)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-duration", SpellcastingModifiersRM.GetModifiedDuration(capi.World.Player.Entity, FirstCodePart(1))));
                    }

                    if (Damage > 0 && !inSlot.Itemstack.Collectible.LastCodePart().Contains("lifetap"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-damage", SpellcastingModifiersRM.GetModifiedDamage(capi.World.Player.Entity, FirstCodePart(1))));
                    }

                    if (Stats > 0)
                    {
                        if (inSlot.Itemstack.Collectible.LastCodePart().Contains("intellect"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-intellect", ((int)(Stats * 100))));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("befriendanimal"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-befriendanimal", (int)Stats));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("hydratefarmland"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-hydratefarmland", (int)(Stats * 100)));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("fertilize"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-fertilize", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1, "+", "%", "#")));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("nourishingaura"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-nourishingaura", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 100, "-", "%", "#")));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("flashheal"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-flashheal", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1, "+", "", "#.#")));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("ignite"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-ignite", (int)Stats));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("surfaceascent"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-surfaceascent", (int)Stats));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("growth"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-growth", (int)Stats));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("regeneration"))
                        {
                            // Here regeneration is truncated to a whole number, so 1.5 shows as 1.
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-regeneration", (int)Stats));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("barrier"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-barrier", (int)Stats));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("temperance"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-temperance", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1, "+", "", "#.#")));
                        }
                        else
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 100, "+", "%", "#")));
                        }
                    }

                    if (Range > GlobalConstants.DefaultPickingRange || Range < GlobalConstants.DefaultPickingRange)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-range", Range));
                    }

                    if (EffectsOtherClosePlayers && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers", 4));
                    }

                    if (inSlot.Itemstack.Collectible.LastCodePart().Contains("intellect"))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers-intellect"));
                    }

                    if (debugSpell.Equals(ESpellNames.animateobject1.ToString()) || debugSpell.Equals(ESpellNames.animateobject2.ToString()))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine("Effects the following items:<br> • <a href=\"handbooksearch://summoned item\">Summoned items</a>");
                    }

                    if (debugSpell.Equals(ESpellNames.summonobjectbag1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectfood1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectfood2.ToString())

                        || debugSpell.Equals(ESpellNames.summonerssoul1.ToString())
                        || debugSpell.Equals(ESpellNames.summonerssoul2.ToString())

                        || debugSpell.Equals(ESpellNames.summonobjectknife1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectknife2.ToString())

                        || debugSpell.Equals(ESpellNames.summonobjectpickaxe1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectpickaxe2.ToString())

                        || debugSpell.Equals(ESpellNames.summonobjectaxe1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectaxe2.ToString())

                        || debugSpell.Equals(ESpellNames.summonobjectshovel1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectshovel2.ToString())

                        || debugSpell.Equals(ESpellNames.summonobjecthoe1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjecthoe2.ToString())

                        || debugSpell.Equals(ESpellNames.summonobjectsaw1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectsaw2.ToString())

                        || debugSpell.Equals(ESpellNames.summonobjectweapon1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectweapon2.ToString())

                        || debugSpell.Equals(ESpellNames.summonobjectweaponfire1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectweaponwater1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectweaponwind1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectweaponearth1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectweaponlightning1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectweaponfrost1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectweaponnature1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectweaponarcane1.ToString())

                        || debugSpell.Equals(ESpellNames.summonobjectultimateweaponfire1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectultimateweaponwater1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectultimateweaponwind1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectultimateweaponearth1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectultimateweaponlightning1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectultimateweaponfrost1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectultimateweaponnature1.ToString())
                        || debugSpell.Equals(ESpellNames.summonobjectultimateweaponarcane1.ToString()))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine("The resulting 'summoned object' item can be effected by:<br> • <a href=\"handbook://item-dravolor:grimoire-animateobject1\">Animate Object I</a><br> • <a href=\"handbook://item-dravolor:grimoire-animateobject2\">Animate Object II</a>");
                    }

                    dsc.AppendLine("");

                    if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-spellscroll-playercreator_rm"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-toolspellscroll-createdby", inSlot.Itemstack.Attributes.GetString("itemstack-attribute-spellscroll-playercreator_rm")));
                        dsc.AppendLine(Lang.Get(" "));
                    }
                }
                else
                {
                    // The player has not unlocked magic, so only the refusal text is shown.
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                }
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                dsc.AppendLine(Lang.Get(" "));
            }
        }

        // The base class's lines are appended after the spell details.
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    /// <summary>
    /// Inert scrolls, recognised by -inert in the code path, advertise sneak plus right click to
    /// soulbind. All other scrolls show a select-spell hint with no mouse button. In both cases the
    /// scroll's hint comes before whatever the base class returns.
    /// </summary>
    public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
    {
        string debugSpType = inSlot.Itemstack.Collectible.FirstCodePart();
        string debugSpell = inSlot.Itemstack.Collectible.FirstCodePart(1);

        if (inSlot.Itemstack.Collectible.Code.Path.Contains("-inert"))
        {
            return ArrayExtensions.Append(new WorldInteraction[] {
                new WorldInteraction()
                {
                    ActionLangCode = "dravolor:heldinteraction-world-soulbinditem",
                    HotKeyCode = "sneak",
                    MouseButton = EnumMouseButton.Right
                }
            }, base.GetHeldInteractionHelp(inSlot));
        }

        return ArrayExtensions.Append(new WorldInteraction[] {
            new WorldInteraction()
            {
                ActionLangCode = "dravolor:heldinteraction-world-selectspell",
                MouseButton = EnumMouseButton.None
            }
        }, base.GetHeldInteractionHelp(inSlot));
    }

    /// <summary>
    /// Starts a cast on right click. The base handler always runs first, and the refusal paths call
    /// it again before returning. Only the first event of a hold is processed and non-players get
    /// NotHandled. A successful start ends with PreventDefault, so the engine keeps calling
    /// OnHeldInteractStep and later Stop or Cancel.
    /// </summary>
    public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);

        if (!firstEvent)
        {
            return;
        }

        if (byEntity == null)
        {
            return;
        }

        if (DravoLor.config.ITEMSPELLSCROLL_RESTRICTEDTOMAGES)
        {
            // Refuses when the attribute is missing or false, so any player without a true value
            // gets the same message and no cast state is touched.
            if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }
        }

        // Sitting on the floor blocks the cast silently, as does an active global cooldown below.
        if (byEntity.Controls.FloorSitting)
        {
            return;
        }

        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;

            if (StatusEffects.IsEffectActive(player, ESpellNames.globalcooldown.ToString()))
            {
                return;
            }

            // Silence sends a message and ends the start without changing any cast state.
            if (StatusEffects.IsEffectActive(player, ESpellNames.silence.ToString()))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-youaresilenced");
                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            }
            else
            {
                // Refreshed from the item code before every cast, because the later handlers index
                // the dictionary with it. An unknown key returns NotHandled before anything is set
                // up.
                SpellName = FirstCodePart(1);

                if (!DravoLor.FullSpellDictionary.ContainsKey(SpellName))
                {
                    handling = EnumHandHandling.NotHandled;
                    return;
                }

                // A false value in the disabled-status dictionary means the spell is switched off.
                // A true value or no entry lets the cast continue, and the first false match sends
                // the message and returns.
                foreach (KeyValuePair<string, bool> checkdata in DravoLor.DisabledSpellStatusDictionary)
                {
                    if (SpellName.Equals(checkdata.Key))
                    {
                        if (!checkdata.Value)
                        {
                            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisspellhasbeendisabled");
                            base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                            return;
                        }
                    }
                }

                // The scroll time is passed through the player's cast time modifiers and then
                // clamped at zero. For example, a 2 second scroll time that modifiers reduce to
                // -0.3 becomes 0, and a zero duration makes OnHeldInteractStep return true at once
                // without timing or calling the spell's step.
                float castDuration = GetConfiguredScrollCastTime();
                float modifiedCastDuration = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(player, castDuration);
                modifiedCastDuration = Math.Max(modifiedCastDuration, 0);

                // The timer, duration and casting flag are reset before the spell is told, so
                // readers see timer 0, the new duration and casting true together. The
                // natural-completion flag is cleared for the new cast.
                SetCurrentCastTimer(player, 0);
                SetCurrentCastDuration(player, modifiedCastDuration);
                SetCastingState(player, true);

                player.WatchedAttributes.SetBool(CastNaturallyCompletedTextOnly, false);

                // Only the server marks these paths dirty, which pushes the watched attributes to
                // clients; on the client these writes stay local.
                if (player.World.Side.IsServer())
                {
                    player.WatchedAttributes.MarkPathDirty(CurrentSpellCastTimerTextOnly);
                    player.WatchedAttributes.MarkPathDirty(CurrentSpellCastDurationTextOnly);
                    player.WatchedAttributes.MarkPathDirty(IsCastingSpellTextOnly);
                    player.WatchedAttributes.MarkPathDirty(CastNaturallyCompletedTextOnly);
                }

                // An active recoil effect arms the recoil flag for this player, which
                // OnHeldInteractStep fires once more than a second has passed.
                if (StatusEffects.IsEffectActive(player, ESpellNames.recoil.ToString()))
                {
                    RecoilArmedPlayers.Add(player.EntityId);
                }

                StartChannelingRing(player);

                // Passes the prism flags and the final modified duration to the spell. handling is
                // then set to PreventDefault whatever the spell did with it.
                DravoLor.FullSpellDictionary[SpellName].OnCastStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling, IsInsideOfPrismOfEmanation, IsInsideOfPrismOfMagnification, IsInsideOfPrismOfDuplication, modifiedCastDuration, SpellName);
                handling = EnumHandHandling.PreventDefault;
            }
        }
        else
        {
            handling = EnumHandHandling.NotHandled;
        }
    }

    /// <summary>
    /// Called every tick while the button is held: returning true keeps the hold going, and
    /// returning false ends it. The checks run in order: zero duration, global cooldown, floor
    /// sitting, silence, movement, then recoil. Each interrupting check also stops the channeling
    /// ring.
    /// </summary>
    public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null)
        {
            return false;
        }

        if (slot.Itemstack == null)
        {
            return false;
        }

        // Only items whose path contains toolspellscroll- keep casting, so a slot that now holds
        // another item ends the hold.
        if (!slot.Itemstack.Collectible.Code.Path.Contains("toolspellscroll-"))
        {
            return false;
        }

        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;
            // Reads the duration stored by OnHeldInteractStart rather than recomputing it, so the
            // modifiers applied at start hold for the whole cast.
            float CALCULATED_CASTTIME = GetCurrentCastDuration(player);
            bool isCasting = player.WatchedAttributes.GetBool(IsCastingSpellTextOnly, false);

            if (CALCULATED_CASTTIME <= 0f)
            {
                return true;
            }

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

            // Indexing relies on SpellName being present, which OnHeldInteractStart checked before
            // it let the hold begin.
            SpellBase SPELL = DravoLor.FullSpellDictionary[SpellName];

            // Spells without MoveWhileCasting are interrupted by any movement input or a jump, and
            // the player is sent an interruption message.
            if (!SPELL.MoveWhileCasting && (player.Controls.TriesToMove || player.Controls.Jump))
            {
                StopChannelingRing(player);
                RMUtilities.ServerToPlayerSendMessage(player, "msg-world-spellinterrupted");
                return false;
            }

            // Recoil fires once, after more than one second of holding. The flag is cleared first,
            // then the player takes 0.25 injury damage with 1.5 knockback from a point a quarter
            // block ahead and two blocks down, and the cast ends.
            if (RecoilArmedPlayers.Contains(player.EntityId) && secondsUsed > 1)
            {
                EntityPos e_inFrontOf1M = player.Pos.AheadCopy(.25f);
                RecoilArmedPlayers.Remove(player.EntityId);
                player.ReceiveDamage(new DamageSource()
                {
                    Source = EnumDamageSource.Block,
                    Type = EnumDamageType.Injury,
                    SourcePos = e_inFrontOf1M.XYZ.Add(0, -2, 0),
                    KnockbackStrength = 1.50F
                }, 0.25F);
                StopChannelingRing(player);
                return false;
            }

            // The stored timer is capped at the duration, so 3.4 seconds held on a 2 second cast
            // stores 2. Holding past the duration keeps returning true until release.
            SetCurrentCastTimer(player, Math.Min(secondsUsed, CALCULATED_CASTTIME));

            if (DravoLor.FullSpellDictionary.ContainsKey(SpellName))
            {
                // The three trailing flags are always false here, whereas OnCastStart and
                // OnCastCancel receive the item's IsInsideOfPrism values.
                DravoLor.FullSpellDictionary[SpellName].OnCastStep(secondsUsed, slot, byEntity, blockSel, entitySel, false, false, false);
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Decides whether the engine may cancel the hold; returning false keeps the cast running.
    /// Reasons other than a mouse release are refused for spells that allow moving while casting.
    /// For every other case the cancel is allowed.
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
            SpellBase SPELL = DravoLor.FullSpellDictionary[SpellName];
            bool hasNaturalCast = player.WatchedAttributes.GetBool(CastNaturallyCompletedTextOnly, false);
            float CALCULATED_CASTTIME = GetCurrentCastDuration(player);
            bool isCancelFromAction = cancelReason == EnumItemUseCancelReason.ReleasedMouse;

            if (SPELL.MoveWhileCasting && cancelReason != EnumItemUseCancelReason.ReleasedMouse)
            {
                return false;
            }

            // An early release, for example at 1.2 seconds of a 2 second cast, only sends a
            // stopped message.
            if (isCancelFromAction == true && secondsUsed < CALCULATED_CASTTIME)
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcastingstopped");
            }

            // A mouse release returns here, before the cleanup below, so the ring, picking range,
            // recoil flag and the spell's OnCastCancel are not handled by this method in that
            // case.
            if (isCancelFromAction == true)
            {
                return true;
            }

            // Only the client sends the cancellation packet, so the server hears about cancels
            // that start on the client.
            if (player.World.Side.IsClient())
            {
                RMHelpers.SendPacketSpellCastCancelled(player.World, player);
            }

            StopChannelingRing(player);

            // Puts the picking range back to the default so a range changed during the cast does
            // not persist.
            player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;

            DravoLor.FullSpellDictionary[SpellName].OnCastCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason, IsInsideOfPrismOfEmanation, IsInsideOfPrismOfMagnification, IsInsideOfPrismOfDuplication);
        }
        return true;
    }

    /// <summary>
    /// Runs when the hold ends normally. The ring, picking range, watched cast state and recoil flag
    /// are always cleaned up before any outcome is chosen, so every later exit leaves the player
    /// not casting.
    /// </summary>
    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null)
        {
            return;
        }

        if (slot.Empty)
        {
            return;
        }

        if (slot.Itemstack == null)
        {
            return;
        }

        // The stack must still be this scroll's spell: its path must contain a dash followed by
        // SpellName, otherwise nothing is cleaned up or cast.
        if (!slot.Itemstack.Collectible.Code.Path.Contains("-" + SpellName))
        {
            return;
        }

        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;
            SpellBase SPELL = DravoLor.FullSpellDictionary[SpellName];
            bool hasNaturalCast = player.WatchedAttributes.GetBool(CastNaturallyCompletedTextOnly, false);
            float CALCULATED_CASTTIME = GetCurrentCastDuration(player);
            bool cancelMovementTypeOthen = player.Controls.TriesToMove || player.Controls.Jump;

            StopChannelingRing(player);

            player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;

            ClearCurrentCastState(player);

            // Movement input at release, for a spell that cannot move while casting, discards the
            // cast with no effect and no wear. The single & evaluates both sides and gives the
            // same result as && here.
            if (!SPELL.MoveWhileCasting & cancelMovementTypeOthen)
            {
                return;
            }

            bool hasToolRenewalMode = player.Player.WorldData.CurrentGameMode == EnumGameMode.Creative;
            bool hasHarmonyArm = HasHeartOfHarmonyEquipped(player);

            // Creative mode or the Heart of Harmony armour exempts the scroll from wear.
            bool PreventDamageUsageForSpell = hasToolRenewalMode || hasHarmonyArm;

            // The else branch runs when an exemption applies or the full stored duration was held.
            // For example, releasing at 1.5 of 2 seconds in survival without the armour fizzles,
            // with no spell effect and no wear.
            if (!PreventDamageUsageForSpell && secondsUsed < CALCULATED_CASTTIME)
            {
                return;
            }
            else
            {
                if (hasToolRenewalMode)
                {
                    // The final argument is true only in creative mode; casting with the Heart of
                    // Harmony passes false.
                    DravoLor.FullSpellDictionary[SpellName].OnCastStop(secondsUsed, slot, byEntity, blockSel, entitySel, true, false, false, 0, true);
                }
                else
                {
                    DravoLor.FullSpellDictionary[SpellName].OnCastStop(secondsUsed, slot, byEntity, blockSel, entitySel, true, false, false, 0, false);
                }

                // Wear is applied only on the server, with one DamageItem call per successful
                // non-exempt cast, and MarkDirty syncs the slot to the client. A maximum
                // durability of 1 therefore means the scroll breaks after a single cast.
                if (player.World.Side.IsServer())
                {
                    if (!PreventDamageUsageForSpell)
                    {
                        slot.Itemstack.Collectible.DamageItem(byEntity.World, byEntity, slot);
                        slot.MarkDirty();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A left click while holding the scroll stops the sneak-idle and pet animations and resets the
    /// picking range. PreventDefault stops the normal attack action.
    /// </summary>
    public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
    {
        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = (EntityPlayer)byEntity;
            byEntity.StopAnimation("sneakidle");
            byEntity.StopAnimation("petlarge");
            player.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
        }

        handling = EnumHandHandling.PreventDefault;
    }

    /// <summary>
    /// Chooses the maximum durability from config by the spell's tier. Tiers outside 1 to 3 and
    /// unknown spells get 1, so those scrolls last one cast. The tier comes from this item's code,
    /// not from the itemstack argument.
    /// </summary>
    public override int GetMaxDurability(ItemStack itemstack)
    {
        if (DravoLor.FullSpellDictionary.ContainsKey(FirstCodePart(1)))
        {
            if (DravoLor.FullSpellDictionary[FirstCodePart(1)].Tier == 1)
            {
                return DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1;
            }
            else if (DravoLor.FullSpellDictionary[FirstCodePart(1)].Tier == 2)
            {
                return DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2;
            }
            else if (DravoLor.FullSpellDictionary[FirstCodePart(1)].Tier == 3)
            {
                return DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3;
            }
            else
            {
                return 1;
            }
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Looks only at character inventory slot id 10 for an item whose code path is exactly
    /// armorarm-heartofharmony; the same item in any other slot does not count. Empty slots and
    /// stacks without a code are skipped.
    /// </summary>
    private bool HasHeartOfHarmonyEquipped(EntityPlayer player)
    {
        if (player == null)
        {
            return false;
        }

        IInventory characterInventory = player.Player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName);

        foreach (ItemSlot itemSlot in characterInventory)
        {
            if (itemSlot.Empty || itemSlot.Itemstack?.Collectible?.Code == null)
            {
                continue;
            }

            int slotId = characterInventory.GetSlotId(itemSlot);
            if (slotId != 10)
            {
                continue;
            }

            if (itemSlot.Itemstack.Collectible.Code.Path.Equals("armorarm-heartofharmony"))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the scroll's base cast time before player modifiers. The spell check comes first, so
    /// an unknown spell gives 0 even when a base time is configured. A positive configured base,
    /// such as 2.5, is returned for every spell. Otherwise the result is the spell's time times its
    /// tier modifier, never below 0; for example, spell time 4 with a tier 1 modifier of 0.75 gives
    /// 3.
    /// </summary>
    private float GetConfiguredScrollCastTime()
    {
        SpellBase spell;

        if (!DravoLor.FullSpellDictionary.TryGetValue(SpellName, out spell))
        {
            return 0f;
        }

        float configuredCastTime = DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIME;
        if (configuredCastTime > 0f)
        {
            return configuredCastTime;
        }

        float castTime = spell.CastTime;

        if (spell.Tier == 1)
        {
            castTime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER;
        }
        else if (spell.Tier == 2)
        {
            castTime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER;
        }
        else if (spell.Tier == 3)
        {
            castTime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER;
        }

        return Math.Max(castTime, 0f);
    }

    /// <summary>
    /// A scroll always casts its own fixed spell, so the spell selected for casting is SpellName
    /// and never a player choice.
    /// </summary>
    protected override string GetSelectedSpellForCasting(EntityPlayer byPlayer)
    {
        return SpellName;
    }
}
