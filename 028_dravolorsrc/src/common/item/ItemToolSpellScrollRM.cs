using System.Collections.Generic;
using System.Text;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.item;

/// <summary>
/// Spell scroll item. One instance is shared by every stack of this item type, so the fields below
/// (SpellName, CastTime, Stats and the rest) are per item type, not per stack. A casting or tooltip
/// call overwrites them, and later calls see the new values; the modified cast time that cancel and
/// stop compare against is also kept per player.
/// </summary>
public class ItemToolSpellScrollRM : Item
{
  //vars
  public static string NAME => "ItemToolSpellScrollRM";
  private ICoreClientAPI capi;
  protected string CurrentSpellCastTimerTextOnly { get; } = "entitybehavior-currentspellcasttimer_rm";
  protected string IsCastingSpellTextOnly { get; } = "entitybehavior-iscastingspell_rm";
  protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

    #region MECHANICS

    //Constructor
    public ItemToolSpellScrollRM()
    {
        // Placeholder values until OnLoaded runs. A scroll whose variant type is not in
        // FullSpellDictionary keeps these for School, Duration, Damage, Stats and Range.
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

    //When the item gets loaded
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        capi = api as ICoreClientAPI;

        // Always reset to "none" on load. Nothing else in this class assigns it.
        LeftHandSlotElement = EnumMagicElement.none.ToString();
        //define spell vars
        if (DravoLor.FullSpellDictionary.ContainsKey(Variant["type"]))
        {
            School = DravoLor.FullSpellDictionary[Variant["type"]].School;
            Duration = DravoLor.FullSpellDictionary[Variant["type"]].Duration;
            Damage = DravoLor.FullSpellDictionary[Variant["type"]].Damage;
            Stats = DravoLor.FullSpellDictionary[Variant["type"]].Stats;
            Range = DravoLor.FullSpellDictionary[Variant["type"]].Range;
            EffectsOtherClosePlayers = DravoLor.FullSpellDictionary[Variant["type"]].EffectsOtherClosePlayers;
        }
        // This reads the second code part, while the block above looks up Variant["type"]. The
        // lookups below use SpellName, so they only find a spell when that code part is also a
        // dictionary key.
        SpellName = FirstCodePart(1);

        //cast time config
        // If the spell is missing from the dictionary here, CastTime keeps the non-positive config
        // value. A zero or negative CastTime lets any hold length pass the "s < CastTime" checks
        // in OnHeldInteractStop. A tier other than 1, 2 or 3 keeps the unscaled spell cast time.
        CastTime = GetBaseCastTime();

        //load spell particle systems (server and client)
        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();
        //load spell modifiers
        SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
    }


    #endregion

    //informational tooltip
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {

        //item and spell names
        string itemName = inSlot.Itemstack.Collectible.FirstCodePart();
        // The spell part of the item code picks the localized description key below.
        string spellName = inSlot.Itemstack.Collectible.FirstCodePart(1);
        //item description - some custom descriptions
        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemName + "-1"));
        //gap between item name and spell description enables styling
        dsc.AppendLine(" ");

        // When scrolls are not restricted, every player sees full details. When they are
        // restricted, only players whose unlock flag is true do.
        if (!DravoLor.config.ITEMSPELLSCROLL_RESTRICTEDTOMAGES) //if the config does not restrict scrolls to mages
        {
            //set vars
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

            //customizable spell variables
            if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-duration_rm"))
            {
                Duration = inSlot.Itemstack.Attributes.GetFloat("itemstack-attribute-grimoire-duration_rm");
            }
            if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-damage_rm"))
            {
                Damage = inSlot.Itemstack.Attributes.GetFloat("itemstack-attribute-grimoire-damage_rm");
            }
            if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-stats_rm"))
            {
                Stats = inSlot.Itemstack.Attributes.GetFloat("itemstack-attribute-grimoire-stats_rm");
            }
            if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-range_rm"))
            {
                Range = inSlot.Itemstack.Attributes.GetFloat("itemstack-attribute-grimoire-range_rm");
            }
            if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-effectsothercloseplayers_rm"))
            {
                EffectsOtherClosePlayers = inSlot.Itemstack.Attributes.GetBool("itemstack-attribute-grimoire-effectsothercloseplayers_rm");
            }

            //spell description
            dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + " " + Lang.Get("dravolor:spell-description-" + spellName) + "</font>");
                    ////gap
                    dsc.AppendLine(Lang.Get(" ")); 
                    ////lifetap conditional 
                    if (inSlot.Itemstack.Collectible.LastCodePart().Contains("lifetap"))
                    {
                        // Lifetap shows Damage as a health cost, which is why the damage line
                        // below skips it.
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-healthcost", Damage));
                    } 
                    ////casting time
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", CastTime) + "s");
                    ////if duration, it needs to say
                    if (Duration > 0)
                    {
                        // Both the duration and damage lines show the modifier system's value for
                        // the viewing player, not the raw Duration or Damage checked in the
                        // condition.
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-duration", SpellcastingModifiersRM.GetModifiedDuration(capi.World.Player.Entity, FirstCodePart(1))));
                    } 
                    ////damage
                    if (Damage > 0 && !inSlot.Itemstack.Collectible.LastCodePart().Contains("lifetap"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-damage", SpellcastingModifiersRM.GetModifiedDamage(capi.World.Player.Entity, FirstCodePart(1))));
                    } 
                    ////enhancement
                    if (Stats > 0)
                    {
                        // Matching uses Contains on the last code part, so the order of this chain
                        // matters. The first substring that matches wins.
                        if (inSlot.Itemstack.Collectible.LastCodePart().Contains("intellect"))
                        {
                            // Stats is a fraction here. For example, 0.25 is shown as 25. The cast
                            // to int truncates, so 0.255 also shows as 25.
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-intellect", (int)(Stats * 100)));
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
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-fertilize", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1f, "+", "%", "#")));
                        } 
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("nourishingaura"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-nourishingaura", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 100f, "-", "%", "#")));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("flashheal"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-flashheal", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1f, "+", "", "#.#")));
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
                            // The unrestricted branch shows regeneration with up to two decimals,
                            // while the restricted branch below truncates it to an int.
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-regeneration", Stats.ToString("0.##")));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("barrier"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-barrier", (int)Stats));
                        } 
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("temperance"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-temperance", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1f, "+", "", "#.#")));
                        } 
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("whisperingvoid"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-whisperingvoid"));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("sacrifice"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-sacrifice", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1f, "+", "mp", "#")));
                        }
                        else
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 100f, "+", "%", "#")));
                        }
                    } 
                    ////range - if it differs from the normal picking range
                    if (Range > GlobalConstants.DefaultPickingRange || Range < GlobalConstants.DefaultPickingRange)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-range", Range));
                    } 
                    ////if effected other players is possible, says so
                    if (EffectsOtherClosePlayers && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers", 4));
                    }
                    if (inSlot.Itemstack.Collectible.LastCodePart().Contains("intellect"))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers-intellect"));
                    }
                    ////animated / awaked items
                    if (spellName.Equals(ESpellNames.animateobject1.ToString()) || spellName.Equals(ESpellNames.animateobject2.ToString()))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine("Effects the following items:<br>"
                         + " • <a href=\"handbooksearch://summoned item\">Summoned items</a>");
                    }
                    if (spellName.Equals(ESpellNames.summonobjectbag1.ToString()) || spellName.Equals(ESpellNames.summonobjectfood1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectfood2.ToString()) || spellName.Equals(ESpellNames.summonerssoul1.ToString())
                     || spellName.Equals(ESpellNames.summonerssoul2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectknife1.ToString()) || spellName.Equals(ESpellNames.summonobjectknife2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectpickaxe1.ToString()) || spellName.Equals(ESpellNames.summonobjectpickaxe2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectaxe1.ToString()) || spellName.Equals(ESpellNames.summonobjectaxe2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectshovel1.ToString()) || spellName.Equals(ESpellNames.summonobjectshovel2.ToString())
                     || spellName.Equals(ESpellNames.summonobjecthoe1.ToString()) || spellName.Equals(ESpellNames.summonobjecthoe2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectsaw1.ToString()) || spellName.Equals(ESpellNames.summonobjectsaw2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectweapon1.ToString()) || spellName.Equals(ESpellNames.summonobjectweapon2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectweaponfire1.ToString()) || spellName.Equals(ESpellNames.summonobjectweaponwater1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectweaponwind1.ToString()) || spellName.Equals(ESpellNames.summonobjectweaponearth1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectweaponlightning1.ToString()) || spellName.Equals(ESpellNames.summonobjectweaponfrost1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectweaponnature1.ToString()) || spellName.Equals(ESpellNames.summonobjectweaponarcane1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectultimateweaponfire1.ToString()) || spellName.Equals(ESpellNames.summonobjectultimateweaponwater1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectultimateweaponwind1.ToString()) || spellName.Equals(ESpellNames.summonobjectultimateweaponearth1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectultimateweaponlightning1.ToString()) || spellName.Equals(ESpellNames.summonobjectultimateweaponfrost1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectultimateweaponnature1.ToString()) || spellName.Equals(ESpellNames.summonobjectultimateweaponarcane1.ToString()))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine("The resulting 'summoned object' item can be effected by:<br>"
                         + " • <a href=\"handbook://item-dravolor:grimoire-animateobject1\">Animate Object I</a><br>"
                         + " • <a href=\"handbook://item-dravolor:grimoire-animateobject2\">Animate Object II</a>");
                    }
                    dsc.AppendLine("");

                    // The creator name is stored on the stack as an attribute and shown as given.
                    if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-spellscroll-playercreator_rm"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-toolspellscroll-createdby", inSlot.Itemstack.Attributes.GetString("itemstack-attribute-spellscroll-playercreator_rm")));
                        dsc.AppendLine(Lang.Get(" "));
                    }
        } 
        else //if magic is restricted and in use
        {
            //check if magic is unlocked 
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm",false))
                {
            // Unlike the unrestricted branch, this branch does not reload fields from the
            // dictionary or per-stack attributes. It shows whatever the last tooltip or cast left
            // in the shared fields.
            dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + " " + Lang.Get("dravolor:spell-description-" + spellName) + "</font>");
                    ////lifetap conditional 
                    if (inSlot.Itemstack.Collectible.LastCodePart().Contains("lifetap"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-healthcost", Damage));
                    } 
                    ////casting time
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", CastTime) + "s");
                    ////if duration, it needs to say
                    if (Duration > 0)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-duration", SpellcastingModifiersRM.GetModifiedDuration(capi.World.Player.Entity, FirstCodePart(1))));
                    } 
                    ////damage
                    if (Damage > 0 && !inSlot.Itemstack.Collectible.LastCodePart().Contains("lifetap"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-damage", SpellcastingModifiersRM.GetModifiedDamage(capi.World.Player.Entity, FirstCodePart(1))));
                    } 
                    ////enhancement
                    if (Stats > 0)
                    {
                        if (inSlot.Itemstack.Collectible.LastCodePart().Contains("intellect"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-intellect", (int)(Stats * 100)));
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
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-fertilize", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1f, "+", "%", "#")));
                        } 
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("nourishingaura"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-nourishingaura", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 100f, "-", "%", "#")));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("flashheal"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-flashheal", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1f, "+", "", "#.#")));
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
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-regeneration", (int)Stats));
                        } 
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("barrier"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-barrier", (int)Stats));
                        } 
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("temperance"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-temperance", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1f, "+", "", "#.#")));
                        } 
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("whisperingvoid"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-whisperingvoid"));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("sacrifice"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-sacrifice", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1f, "+", "mp", "#")));
                        }
                        else
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 100f, "+", "%", "#")));
                        }
                    } 
                    ////range - if it differs from the normal picking range
                    if (Range > GlobalConstants.DefaultPickingRange || Range < GlobalConstants.DefaultPickingRange)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-range", Range));
                    } 
                    ////if effected other players is possible, says so
                    if (EffectsOtherClosePlayers && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers", 4));
                    }
                    if (inSlot.Itemstack.Collectible.LastCodePart().Contains("intellect"))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers-intellect"));
                    }
                    ////animated / awaked items
                    if (spellName.Equals(ESpellNames.animateobject1.ToString()) || spellName.Equals(ESpellNames.animateobject2.ToString()))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine("Effects the following items:<br>"
                         + " • <a href=\"handbooksearch://summoned item\">Summoned items</a>");
                    }
                    if (spellName.Equals(ESpellNames.summonobjectbag1.ToString()) || spellName.Equals(ESpellNames.summonobjectfood1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectfood2.ToString()) || spellName.Equals(ESpellNames.summonerssoul1.ToString())
                     || spellName.Equals(ESpellNames.summonerssoul2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectknife1.ToString()) || spellName.Equals(ESpellNames.summonobjectknife2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectpickaxe1.ToString()) || spellName.Equals(ESpellNames.summonobjectpickaxe2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectaxe1.ToString()) || spellName.Equals(ESpellNames.summonobjectaxe2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectshovel1.ToString()) || spellName.Equals(ESpellNames.summonobjectshovel2.ToString())
                     || spellName.Equals(ESpellNames.summonobjecthoe1.ToString()) || spellName.Equals(ESpellNames.summonobjecthoe2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectsaw1.ToString()) || spellName.Equals(ESpellNames.summonobjectsaw2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectweapon1.ToString()) || spellName.Equals(ESpellNames.summonobjectweapon2.ToString())
                     || spellName.Equals(ESpellNames.summonobjectweaponfire1.ToString()) || spellName.Equals(ESpellNames.summonobjectweaponwater1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectweaponwind1.ToString()) || spellName.Equals(ESpellNames.summonobjectweaponearth1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectweaponlightning1.ToString()) || spellName.Equals(ESpellNames.summonobjectweaponfrost1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectweaponnature1.ToString()) || spellName.Equals(ESpellNames.summonobjectweaponarcane1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectultimateweaponfire1.ToString()) || spellName.Equals(ESpellNames.summonobjectultimateweaponwater1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectultimateweaponwind1.ToString()) || spellName.Equals(ESpellNames.summonobjectultimateweaponearth1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectultimateweaponlightning1.ToString()) || spellName.Equals(ESpellNames.summonobjectultimateweaponfrost1.ToString())
                     || spellName.Equals(ESpellNames.summonobjectultimateweaponnature1.ToString()) || spellName.Equals(ESpellNames.summonobjectultimateweaponarcane1.ToString()))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine("The resulting 'summoned object' item can be effected by:<br>"
                         + " • <a href=\"handbook://item-dravolor:grimoire-animateobject1\">Animate Object I</a><br>"
                         + " • <a href=\"handbook://item-dravolor:grimoire-animateobject2\">Animate Object II</a>");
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
                  //magic not unlocked
                  dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                  dsc.AppendLine(Lang.Get(" "));
                }
            } 
            else 
            {
              //no watchedattributes for the unlock!!!
              dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
              dsc.AppendLine(Lang.Get(" "));
            }
        } 
        //base tooltips 
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    #region MECHANICS


    /// <summary>
    /// Starts a cast. It checks, in order: mage restriction, sitting, silence, global cooldown and
    /// disabled spells. Then it sets the casting flags, animations, picking range and particles,
    /// and sets PreventDefault so the step, stop and cancel callbacks follow.
    /// </summary>
    public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {

        // Base handling runs first on every call, and some early exits below call it again.
        base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);

        //first check to see if player has magic (and therefore the capability to use something like a spell)
        if (firstEvent && byEntity != null)
        {
            //spell knowledge restriction checks now
            if (DravoLor.config.ITEMSPELLSCROLL_RESTRICTEDTOMAGES)
            {
                // The second half repeats the HasAttribute test, so this is true when the flag is
                // missing or false.
                if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (
                    byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly)
                ))
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                    base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                    return;
                }
            }

            //you cannot cast spells while sitting
            if (byEntity.Controls.FloorSitting) { return; }

            //trigger OnCastStart only for players
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;

                //silence timer (if greater than 0, no go)
                if (byEntityPlayer.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm", 0) > 0)
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-youaresilenced");
                    base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                }
                else
                {

                    //global cooldown only applies to players
                    if (byEntityPlayer.WatchedAttributes.HasAttribute(ESpellNames.globalcooldown.ToString()))
                    {
                        // The presence of the attribute alone blocks casting, whatever its value.
                        return;
                    }

                    //set the spell 
                    SpellName = FirstCodePart(1);

                    //check to make sure the spell isn't disabled
                    foreach (KeyValuePair<string, bool> element in DravoLor.DisabledSpellStatusDictionary)
                    {
                        if (SpellName.Equals(element.Key))
                        {
                            // The dictionary's value is true for enabled spells, so only an
                            // explicit false blocks the cast. A spell absent from this dictionary
                            // is allowed.
                            if (!element.Value)
                            {
                                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisspellhasbeendisabled");
                                base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                                return;
                            }
                        }
                    }

                    //set the casting flag to true for the player
                    byEntityPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, true);
                    //start the spell cast timer
                    byEntityPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0);

                    //play casting animations (e.g., "I'm using this magic thing!")
                    byEntity.StartAnimation("sneakidle");
                    byEntity.StartAnimation("petlarge");

                    //on the client, set the picking range to the spell's range
                    if (byEntityPlayer.World.Side.IsClient())
                    {
                      byEntityPlayer.Player.WorldData.PickingRange = DravoLor.FullSpellDictionary[SpellName].Range + 0.5f;
                    } 

                    //trigger the onCastStart for the associated spell
                    DravoLor.FullSpellDictionary[SpellName].OnCastStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);

                    //set the spell particles on the client (and, if there are more than 1 player in the area and other players can be effected by the spell, start them for them too!)
                    if (EffectsOtherClosePlayers)
                    {
                    // The particle lifetime is CastTime × 1.5. For example, a 2 s cast gives 3 s
                    // of particles, so they outlast a full cast. CastTime here is whatever the
                    // shared field last held.
                    RMHelpers.SendPacketSpellEffectEntityPosCastingAOESpell
                    (
                        byEntityPlayer.World, 
                        byEntityPlayer.Pos, 
                        byEntityPlayer.EntityId, 
                        CastTime * 1.5f,
                        DravoLor.FullSpellDictionary[FirstCodePart(1)].RunParticlesCasting,
                        true,
                        "", //no skill item available for this
                        DravoLor.FullSpellDictionary[FirstCodePart(1)].EssenceType
                    );
                    } 
                    else 
                    {
                    RMHelpers.SendPacketSpellEffectEntityPosCastingGenericSpell
                    (
                        byEntityPlayer.World, 
                        byEntityPlayer.Pos, 
                        byEntityPlayer.EntityId, 
                        CastTime * 1.5f,
                        DravoLor.FullSpellDictionary[FirstCodePart(1)].RunParticlesCasting,
                        true,
                        "", //no skill item available for this
                        DravoLor.FullSpellDictionary[FirstCodePart(1)].EssenceType
                    );
                    }

                    //lastly, start interaction so we can attempt to cast the spell (this forces the step and cancel)
                    handling = EnumHandHandling.PreventDefault;
                }
            }
            else
            {
                //if neither, default the interaction
                handling = EnumHandHandling.NotHandled;
            }
        }
    }

    //will continue until player has stopped holding button (or the spell cast time is completed)
    public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        // Returning false from the step ends the interaction. Every early return here ends the
        // cast.
        if (byEntity == null) return false;

        //return if itemslot is null
        if (slot.Itemstack == null) return false;

        //do nothing if the item path isn't a spell scroll
        if (!slot.Itemstack.Collectible.Code.Path.Contains("toolspellscroll-")) { return false; }

        //only players can cast
        if (byEntity is EntityPlayer)
        {
            EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;
            //safety check makes sure that if for some reason the player cancels the spell cast prematurely and the entitybehavior doesn't register, we can call the step again
            if (!byEntityPlayer.WatchedAttributes.GetBool(IsCastingSpellTextOnly,false))
            {
            byEntityPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, true);
            }

            //silence timer (if greater than 0, no go)
            if (byEntityPlayer.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm", 0) > 0)
            {
                // A silence or cooldown that begins mid-cast aborts it here, with full state
                // reset. No message is sent.
                byEntityPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                byEntityPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                byEntityPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0);
                byEntity.StopAnimation("sneakidle");
                byEntity.StopAnimation("petlarge");

                return false;
            }

            //global cooldown only applies to players
            if (byEntityPlayer.WatchedAttributes.HasAttribute(ESpellNames.globalcooldown.ToString()))
            {
                byEntityPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
                byEntityPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                byEntityPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0);
                byEntity.StopAnimation("sneakidle");
                byEntity.StopAnimation("petlarge");

                return false;
            }

            //keep casting animations going while casting (because it's the step method)
            byEntity.StartAnimation("sneakidle");
            byEntity.StartAnimation("petlarge");

            //if the spell cannot be cast while moving, stop the cast
            if (!DravoLor.FullSpellDictionary[SpellName].MoveWhileCasting && (byEntityPlayer.Controls.TriesToMove || byEntityPlayer.Controls.Jump))
            {
                //reset picking range back to normal (because this can let you mine from further away)
                byEntityPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;

                //stop casting animations (e.g., "I'm using this magic thing!")
                byEntity.StopAnimation("sneakidle");
                byEntity.StopAnimation("petlarge");

                //send spell interrupt message
                SendServerToPlayerMessage(byEntityPlayer, "msg-world-spellinterrupted");

                return false;
            }

            //calculate modified castime based on modifiers (only once per step event and both server and client use it)
            CastTime = SpellcastingModifiersRM.CalculateModifiedSpellAttributeCastTime(byEntityPlayer, GetBaseCastTime());
            CastTimes[byEntityPlayer.EntityId] = CastTime;

            //grab the seconds used
            float s = secondsUsed;

            //sets the cast timer on the clients (so it doesn't affect the server and interfere)
            if (byEntityPlayer.World.Side.IsClient()) { byEntityPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, s); }

            if (DravoLor.FullSpellDictionary.ContainsKey(SpellName))
            {
                DravoLor.FullSpellDictionary[SpellName].OnCastStep(secondsUsed, slot, byEntity, blockSel, entitySel);
            }
            // Returning true keeps the hold going. The cast only completes when the engine calls
            // OnHeldInteractStop.
            return true;
        } 
        else 
        {
            return false;
        }
    }

    //will cancel the cast if the player moves too far away from the original starting point, or stops before the cast is done
    public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
    {
        if (byEntity == null) return false;

        //trigger OnCastCancel only for players
        if (byEntity is EntityPlayer)
        {
            EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;

            //reset picking range back to normal (because this can let you mine from further away)
            byEntityPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;

            //stop the spell cast timer, reset values for spellcast
            byEntityPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
            byEntityPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0);

            //stop animations (e.g., "I'm using this magic thing!")
            byEntity.StopAnimation("sneakidle");
            byEntity.StopAnimation("petlarge");

            //spell cast cancel message if not done and player manually cancelled
            float s = secondsUsed;

            // The message is sent only when the player releases early. Other cancel reasons, and
            // releases after CastTime, are silent.
            if (cancelReason == EnumItemUseCancelReason.ReleasedMouse && s < CastTimes.GetValueOrDefault(byEntityPlayer.EntityId, CastTime))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-spellcastingstopped");
            } 

            //trigger the onCaseCancel for the associated spell
            DravoLor.FullSpellDictionary[SpellName].OnCastCancel(s, slot, byEntity, blockSel, entitySel, cancelReason);
        }
        return true;
    }

    //will activate the spell if the player waits for it to finish casting and it takes away the spell cast cost too
    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        //do nothing without an entity
        if (byEntity == null) { return; }

        //do nothing if the itemslot is empty (we're not holding a spell item)
        if (slot.Empty) { return; }

        //return if itemslot is null
        if (slot.Itemstack == null) return;

        //do nothing if the held item is not the spell item being cast
        if (!slot.Itemstack.Collectible.Code.Path.Contains("-" + SpellName)) { return; }

        //the server obviously starts the spell, but because the client can "move ahead" in its own code while the server is behind, we need to also start the spell's effects on the clients
        if (byEntity is EntityPlayer)
        {
            EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;

            //if sitting, stop the spell...
            if (byEntity.Controls.FloorSitting)
            {
                //stop the spell cast from continuing
                byEntityPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
                byEntityPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0);

                //might not be necessary, but never hurts to be safe with stopping the animations!
                byEntity.StopAnimation("sneakidle");
                byEntity.StopAnimation("petlarge");
            } 
            else //else, spell stop and such
            {

            //stop the spell cast from continuing
            byEntityPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
            byEntityPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0);

            //stop casting animations (e.g., "I'm using this magic thing!")
            byEntity.StopAnimation("sneakidle");
            byEntity.StopAnimation("petlarge");

            //cache the seconds used (mostly for readability)
            float s = secondsUsed;

            //do not cast the spell if the step ended the cast (silenced, global cooldown or moving)
            if (byEntityPlayer.WatchedAttributes.GetInt("entitybehavior-debuff-silence-timer_rm", 0) > 0
                || byEntityPlayer.WatchedAttributes.HasAttribute(ESpellNames.globalcooldown.ToString())
                || (!DravoLor.FullSpellDictionary[SpellName].MoveWhileCasting && (byEntityPlayer.Controls.TriesToMove || byEntityPlayer.Controls.Jump)))
            {
                return;
            }

            //do not cast the spell if the cast time is not up yet (client and server)
            if (byEntity.World.Side.IsClient())
            {
                if (s < CastTimes.GetValueOrDefault(byEntityPlayer.EntityId, CastTime))
                {
                    return;
                } 
            }
            else
            {
                if (secondsUsed < CastTimes.GetValueOrDefault(byEntityPlayer.EntityId, CastTime))
                {
                    return;
                } 
            }

            //trigger the onCaseStop for the associated spell
            DravoLor.FullSpellDictionary[SpellName].OnCastStop(secondsUsed, slot, byEntity, blockSel, entitySel, true, false, false, 0f);

            //reset picking range back to normal (because this can let you mine from further away)
            byEntityPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;

            //this makes it so that the item spell scroll is consumed unless in creative mode
            if (byEntityPlayer.Player.WorldData.CurrentGameMode != EnumGameMode.Creative)
            {
              slot.Itemstack.Collectible.DamageItem(byEntity.World, byEntity, slot);
              // MarkDirty makes the changed durability sync to the slot.
              slot.MarkDirty();
            }
            }
        }
    }

    //we use this to prevent the player from being able to break blocks when holding spell scrolls
    public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
    {
        if (byEntity is EntityPlayer)
        {
            EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;

            //cause the cast to end
            byEntityPlayer.WatchedAttributes.SetBool(IsCastingSpellTextOnly, false);
            byEntityPlayer.WatchedAttributes.SetFloat(CurrentSpellCastTimerTextOnly, 0);
            byEntity.StopAnimation("sneakidle");
            byEntity.StopAnimation("petlarge");

            //reset picking range back to normal (because this can let you mine from further away)
            byEntityPlayer.Player.WorldData.PickingRange = GlobalConstants.DefaultPickingRange;
        }

    //prevent regular handling
        handling = EnumHandHandling.PreventDefault;
    }
    #endregion
    /// <summary>
    /// Maximum uses per scroll by spell tier from config. An unknown spell or a tier outside 1–3
    /// gives 1 use. This reads the item type's code, not the passed stack's.
    /// </summary>
    public override int GetMaxDurability(ItemStack itemstack)
    {
      //change the max durability of the item to match the spell cast count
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
      } else {
        return 1;
      }
    }

    //base cast time: the config value, or the spell's tier-scaled cast time when the config value is not positive
    private float GetBaseCastTime()
    {
        float castTime = DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIME;
        if (castTime <= 0 && DravoLor.FullSpellDictionary.ContainsKey(SpellName))
        {
            castTime = DravoLor.FullSpellDictionary[SpellName].CastTime;
            if (DravoLor.FullSpellDictionary[SpellName].Tier == 1)
            {
                castTime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER1_MODIFIER;
            }
            else if (DravoLor.FullSpellDictionary[SpellName].Tier == 2)
            {
                castTime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER2_MODIFIER;
            }
            else if (DravoLor.FullSpellDictionary[SpellName].Tier == 3)
            {
                castTime *= DravoLor.config.ITEMSPELLSCROLL_BASE_CASTTIMETIER3_MODIFIER;
            }
        }
        return castTime;
    }

    //this is used for simple player message (but began to be used more than once, so extracted it)
    private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
    {
        // This runs only on the server, because only the server can send chat to a specific
        // player. Calls made on the client do nothing.
        if (byEntityIn.World.Side == EnumAppSide.Server)
        {
            // The "as" cast gives null if the lookup does not return an IServerPlayer. SendMessage
            // is then called on that null.
            var serverPlayerMessage = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
            serverPlayerMessage.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
        }
    }


    //spell school item
    public string School { get; set; }
    //spell name item
    public string SpellName { get; set; }
    //mana cost to cast spell
    public int ManaCost { get; set; } 
    //cast time of spell
    public float CastTime { get; set; } 
    //modified cast time of each player's current cast, by entity id
    private readonly Dictionary<long, float> CastTimes = new Dictionary<long, float>();
    //duration of item
    public float Duration { get; set; } 
    //damage of item
    public float Damage { get; set; } 
    //stats of item (depending on what spell is cast)
    public float Stats { get; set; } 
    //range of spell casting
    public float Range { get; set; } 
    //effects other close players
    public bool EffectsOtherClosePlayers { get; set; } 
    //spellcasting and spell particles for spells
    public SpellcastingModifierSystemRM SpellcastingModifiersRM;
    public ParticleSystemRM ParticlesRM;
    //magic element of the left hand slot
    public string LeftHandSlotElement { get; set; }
}
