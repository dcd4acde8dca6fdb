/*
 * Turns one spell cipher item per spell variant into a tooltip, a sneak-and-hold reset action and
 * a grimoire recipe preview. The constructor fills a table of grimoire recipes keyed by essence
 * and tier, such as "light-tier1". OnLoaded then copies the spell's stats from
 * DravoLor.FullSpellDictionary, using the variant's "type" value as the key. GetHeldItemInfo reads
 * those stats and the recipe table to build a localized description. While the player holds sneak,
 * OnHeldInteractStart, OnHeldInteractStep and OnHeldInteractStop run a five second use that swaps
 * the cipher for the blank cipher of the same tier and essence.
 */
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.recipes.oculus.grimoire;
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace dravolor.src.common.item.spell
{
    /// <summary>
    /// Held spell cipher item. Each instance stands for one spell variant, and its public stat
    /// properties only hold real values after OnLoaded has found that variant in the spell
    /// dictionary.
    /// </summary>
    public class ItemSpellCipherRM : Item
    {
        /// <summary>
        /// Static type name exposed as "ItemSpellCipherRM", kept separate from the item's asset
        /// code.
        /// </summary>
        public static string NAME { get; } = "ItemSpellCipherRM";

        /// <summary>
        /// Client API saved in OnLoaded through an "as" cast. GetHeldItemInfo reads the local
        /// player's watched attributes through it.
        /// </summary>
        private ICoreClientAPI capi;

        /// <summary>
        /// Spell stats copied from the spell dictionary entry. School and EssenceType hold enum
        /// member names as strings and are compared against ESpellSchool and ESpellEssenceType
        /// names in GetHeldItemInfo.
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

        /// <summary>
        /// Particle helper built and initialised in OnLoaded. OnHeldInteractStep draws from it only
        /// on the client side.
        /// </summary>
        public ParticleSystemRM ParticlesRM;

        /// <summary>
        /// Key of the watched player attribute that gates all magic text and the reset action. It
        /// is the same constant that GetHeldItemInfo reads directly.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = RMBehaviors.PLAYER_ISMAGICUNLOCKEDTEXTONLY;

        /// <summary>
        /// Grimoire recipes keyed by lowercased essence plus "-tier" plus tier number. The
        /// initializer runs before the constructor body, so RecipeList can add entries to it
        /// straight away.
        /// </summary>
        public IDictionary<string, OculusRecipes> OculusRecipes = new Dictionary<string, OculusRecipes>();

        /// <summary>
        /// Sets neutral defaults: school and essence are the names of the enums' none members, and
        /// every number is zero. A variant that is missing from the spell dictionary keeps these
        /// values after OnLoaded.
        /// </summary>
        public ItemSpellCipherRM()
        {
            School = ESpellSchool.none.ToString();
            EssenceType = ESpellEssenceType.none.ToString();
            Tier = 0;
            ManaCost = 0;
            CastTime = 0;
            Duration = 0;
            Damage = 0;
            Stats = 0;
            Range = 0;
            EffectsOtherClosePlayers = false;
            HasElementalVariants = false;

            // The recipe table is filled per item instance at construction, before OnLoaded, so
            // tooltips can read it at any later time.
            RecipeList();
        }

        /// <summary>
        /// Runs once the item is loaded. It sets up particles and copies every stat from the spell
        /// dictionary entry whose key is this item's "type" variant.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // On the server this cast yields null, because only the client API implements
            // ICoreClientAPI.
            capi = api as ICoreClientAPI;

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            // Lookup is by the "type" variant, for example "fireball1". Without a match all eleven
            // stats keep their constructor defaults, so Tier stays 0 and EssenceType stays the
            // none name.
            if (DravoLor.FullSpellDictionary.ContainsKey(Variant["type"]))
            {
                Tier = DravoLor.FullSpellDictionary[Variant["type"]].Tier;
                School = DravoLor.FullSpellDictionary[Variant["type"]].School;
                EssenceType = DravoLor.FullSpellDictionary[Variant["type"]].EssenceType;
                ManaCost = DravoLor.FullSpellDictionary[Variant["type"]].ManaCost;
                CastTime = DravoLor.FullSpellDictionary[Variant["type"]].CastTime;
                Duration = DravoLor.FullSpellDictionary[Variant["type"]].Duration;
                Damage = DravoLor.FullSpellDictionary[Variant["type"]].Damage;
                Stats = DravoLor.FullSpellDictionary[Variant["type"]].Stats;
                Range = DravoLor.FullSpellDictionary[Variant["type"]].Range;
                EffectsOtherClosePlayers = DravoLor.FullSpellDictionary[Variant["type"]].EffectsOtherClosePlayers;
                HasElementalVariants = DravoLor.FullSpellDictionary[Variant["type"]].HasElementalVariants;
            }
        }

        /// <summary>
        /// Adds one help entry, sneak plus right mouse button for resetting the cipher. The base
        /// item's entries are appended after it.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            string typenamecodePart = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string typevariantcodePart = inSlot.Itemstack.Collectible.FirstCodePart(1);

            return new WorldInteraction[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "dravolor:heldinteraction-world-resetbacktoscroll",
                    HotKeyCode = "sneak",
                    MouseButton = EnumMouseButton.Right
                }
            }.Append(base.GetHeldInteractionHelp(inSlot));
        }

        /// <summary>
        /// Builds the tooltip in three stages. First it picks a label from tier, essence and
        /// school. Then it lets the spell type override that label. Last, and only for players with
        /// magic unlocked, it adds the tier requirement, essence cost, ingredient list and a
        /// grimoire link.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string typenamecodePart = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string typevariantcodePart = inSlot.Itemstack.Collectible.FirstCodePart(1);
            // Holds the chosen label. It stays empty if Tier is outside 1 to 3, or if a tier 1
            // spell has a school other than general.
            string essencetypetranslatedInNeutralLightOrDark = "";
            string spelltypetranslatedAsTouch = "";

            // Tier 1 simple spellcipher (logic to display the template special text for neutral, light or dark tier1 simple spell and determine what it is supposed to output as a display).
            if (Tier == 1)
            {
                // The three essence checks exclude each other, so at most one of them sets the
                // label for a tier.
                if (EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-neutralspellcipher");
                    }
                }
                if (EssenceType.Equals(ESpellEssenceType.light.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-lightspellcipher");
                    }
                }
                if (EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-darkspellcipher");
                    }
                }
            }
            // Tier 2 intermediate spellcipher (logic to display the template special text for neutral, light or dark tier2 intermediate spell and determine what it is supposed to output as a display).
            if (Tier == 2)
            {
                // Unlike tier 1, tiers 2 and 3 also cover non-general schools, using the "-2"
                // language key with School passed as the format argument.
                if (EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-planarspellcipher");
                    }
                    else
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-planarspellcipher-2", School);
                    }
                }
                if (EssenceType.Equals(ESpellEssenceType.light.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-aetherspellcipher");
                    }
                    else
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-aetherspellcipher-2", School);
                    }
                }
                if (EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-umbralspellcipher");
                    }
                    else
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-umbralspellcipher-2", School);
                    }
                }
            }
            // Tier 3 advanced spellcipher (logic to display the template special text for neutral, light or dark tier3 advanced spell and determine what it is supposed to output as a display).
            if (Tier == 3)
            {
                if (EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-mysticspellcipher");
                    }
                    else
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-mysticspellcipher-2", School);
                    }
                }
                if (EssenceType.Equals(ESpellEssenceType.light.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-radiantspellcipher");
                    }
                    else
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-radiantspellcipher-2", School);
                    }
                }
                if (EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-tenebralspellcipher");
                    }
                    else
                    {
                        essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:tooltip-item-spellcipher-tenebralspellcipher-2", School);
                    }
                }
            }
            #region LOGIC FOR EACH TOUCH TIERED SCROLL/SPELL.
            // Default wording wraps the tier label in the "completeorigin" key. Every spell-type
            // match below replaces it with the "completeorigin-2" key around a family-specific
            // label.
            spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin", essencetypetranslatedInNeutralLightOrDark);
            // Spell type is this item's variant, not the stack in the slot, so every stack of this
            // item gets the same text.
            string spellType = Variant["type"];
            // Tier 1 touch spells of all eight elements share one label. The neutral temporaltouch
            // variants are not in this list, so they keep the tier-based label.
            if (spellType.Equals(ESpellNames.firetouch1.ToString()) || spellType.Equals(ESpellNames.watertouch1.ToString()) || spellType.Equals(ESpellNames.windtouch1.ToString()) || spellType.Equals(ESpellNames.earthtouch1.ToString()) || spellType.Equals(ESpellNames.lightningtouch1.ToString()) || spellType.Equals(ESpellNames.frosttouch1.ToString()) || spellType.Equals(ESpellNames.naturetouch1.ToString()) || spellType.Equals(ESpellNames.arcanetouch1.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-temporaltouch1");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            if (spellType.Equals(ESpellNames.firetouch2.ToString()) || spellType.Equals(ESpellNames.watertouch2.ToString()) || spellType.Equals(ESpellNames.windtouch2.ToString()) || spellType.Equals(ESpellNames.earthtouch2.ToString()) || spellType.Equals(ESpellNames.lightningtouch2.ToString()) || spellType.Equals(ESpellNames.frosttouch2.ToString()) || spellType.Equals(ESpellNames.naturetouch2.ToString()) || spellType.Equals(ESpellNames.arcanetouch2.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-temporaltouch2");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            if (spellType.Equals(ESpellNames.firetouch3.ToString()) || spellType.Equals(ESpellNames.watertouch3.ToString()) || spellType.Equals(ESpellNames.windtouch3.ToString()) || spellType.Equals(ESpellNames.earthtouch3.ToString()) || spellType.Equals(ESpellNames.lightningtouch3.ToString()) || spellType.Equals(ESpellNames.frosttouch3.ToString()) || spellType.Equals(ESpellNames.naturetouch3.ToString()) || spellType.Equals(ESpellNames.arcanetouch3.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-temporaltouch3");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            #endregion
            #region LOGIC FOR EACH BASIC TIERED SCROLL/SPELL.
            // The spell families from here on each match one group of eight elemental variants. A
            // spell that belongs to none of them keeps whatever the touch checks or tier checks
            // produced.
            if (spellType.Equals(ESpellNames.fireball1.ToString()) || spellType.Equals(ESpellNames.aquaburst1.ToString()) || spellType.Equals(ESpellNames.aeroblast1.ToString()) || spellType.Equals(ESpellNames.stonefist1.ToString()) || spellType.Equals(ESpellNames.thunderbolt1.ToString()) || spellType.Equals(ESpellNames.coldsnap1.ToString()) || spellType.Equals(ESpellNames.wealdburst1.ToString()) || spellType.Equals(ESpellNames.shadowbolt1.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-rustorb1");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            if (spellType.Equals(ESpellNames.fireball2.ToString()) || spellType.Equals(ESpellNames.aquaburst2.ToString()) || spellType.Equals(ESpellNames.aeroblast2.ToString()) || spellType.Equals(ESpellNames.stonefist2.ToString()) || spellType.Equals(ESpellNames.thunderbolt2.ToString()) || spellType.Equals(ESpellNames.coldsnap2.ToString()) || spellType.Equals(ESpellNames.wealdburst2.ToString()) || spellType.Equals(ESpellNames.shadowbolt2.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-rustorb2");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            if (spellType.Equals(ESpellNames.incinerate1.ToString()) || spellType.Equals(ESpellNames.tidalwave1.ToString()) || spellType.Equals(ESpellNames.whirlwind1.ToString()) || spellType.Equals(ESpellNames.rockslide1.ToString()) || spellType.Equals(ESpellNames.electrocute1.ToString()) || spellType.Equals(ESpellNames.icestrike1.ToString()) || spellType.Equals(ESpellNames.verdantsurge1.ToString()) || spellType.Equals(ESpellNames.arcaneexplosion1.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-rustnova1");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            if (spellType.Equals(ESpellNames.incinerate2.ToString()) || spellType.Equals(ESpellNames.tidalwave2.ToString()) || spellType.Equals(ESpellNames.whirlwind2.ToString()) || spellType.Equals(ESpellNames.rockslide2.ToString()) || spellType.Equals(ESpellNames.electrocute2.ToString()) || spellType.Equals(ESpellNames.icestrike2.ToString()) || spellType.Equals(ESpellNames.verdantsurge2.ToString()) || spellType.Equals(ESpellNames.arcaneexplosion2.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-rustnova2");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            if (spellType.Equals(ESpellNames.inferno1.ToString()) || spellType.Equals(ESpellNames.torrent1.ToString()) || spellType.Equals(ESpellNames.cyclone1.ToString()) || spellType.Equals(ESpellNames.earthquake1.ToString()) || spellType.Equals(ESpellNames.staticshock1.ToString()) || spellType.Equals(ESpellNames.frostbite1.ToString()) || spellType.Equals(ESpellNames.sylvanwrath1.ToString()) || spellType.Equals(ESpellNames.arcanesurge1.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-voidpulse1");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            if (spellType.Equals(ESpellNames.resistfire1.ToString()) || spellType.Equals(ESpellNames.resistwater1.ToString()) || spellType.Equals(ESpellNames.resistwind1.ToString()) || spellType.Equals(ESpellNames.resistearth1.ToString()) || spellType.Equals(ESpellNames.resistlightning1.ToString()) || spellType.Equals(ESpellNames.resistfrost1.ToString()) || spellType.Equals(ESpellNames.resistnature1.ToString()) || spellType.Equals(ESpellNames.resistarcane1.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-resistelements1");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            if (spellType.Equals(ESpellNames.resistfire2.ToString()) || spellType.Equals(ESpellNames.resistwater2.ToString()) || spellType.Equals(ESpellNames.resistwind2.ToString()) || spellType.Equals(ESpellNames.resistearth2.ToString()) || spellType.Equals(ESpellNames.resistlightning2.ToString()) || spellType.Equals(ESpellNames.resistfrost2.ToString()) || spellType.Equals(ESpellNames.resistnature2.ToString()) || spellType.Equals(ESpellNames.resistarcane2.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-resistelements2");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            // The ultimate weapon group below is labelled with the summonobjectweapon2 key, so
            // both weapon summon families share one key prefix.
            if (spellType.Equals(ESpellNames.summonobjectweaponfire1.ToString()) || spellType.Equals(ESpellNames.summonobjectweaponwater1.ToString()) || spellType.Equals(ESpellNames.summonobjectweaponwind1.ToString()) || spellType.Equals(ESpellNames.summonobjectweaponearth1.ToString()) || spellType.Equals(ESpellNames.summonobjectweaponlightning1.ToString()) || spellType.Equals(ESpellNames.summonobjectweaponfrost1.ToString()) || spellType.Equals(ESpellNames.summonobjectweaponnature1.ToString()) || spellType.Equals(ESpellNames.summonobjectweaponarcane1.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-summonobjectweapon1");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            if (spellType.Equals(ESpellNames.summonobjectultimateweaponfire1.ToString()) || spellType.Equals(ESpellNames.summonobjectultimateweaponwater1.ToString()) || spellType.Equals(ESpellNames.summonobjectultimateweaponwind1.ToString()) || spellType.Equals(ESpellNames.summonobjectultimateweaponearth1.ToString()) || spellType.Equals(ESpellNames.summonobjectultimateweaponlightning1.ToString()) || spellType.Equals(ESpellNames.summonobjectultimateweaponfrost1.ToString()) || spellType.Equals(ESpellNames.summonobjectultimateweaponnature1.ToString()) || spellType.Equals(ESpellNames.summonobjectultimateweaponarcane1.ToString()))
            {
                essencetypetranslatedInNeutralLightOrDark = Lang.Get("dravolor:item-spellcipher-summonobjectweapon2");
                spelltypetranslatedAsTouch = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", essencetypetranslatedInNeutralLightOrDark);
            }
            #endregion
            
            // The first tooltip line's key is built from the item's first code part, for example
            // "dravolor:tooltip-item-spellcipher-1", with the chosen label as its argument.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + typenamecodePart + "-1", spelltypetranslatedAsTouch));

            // The recipe details show only when the attribute is both present and true. A missing
            // or false attribute gives the same "beyond your comprehension" line instead.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(RMBehaviors.PLAYER_ISMAGICUNLOCKEDTEXTONLY))
            {
                if (capi.World.Player.Entity.WatchedAttributes.GetBool(RMBehaviors.PLAYER_ISMAGICUNLOCKEDTEXTONLY, false) == true)
                {
                    // Blank ciphers have "empty-" in their code path, such as the
                    // "spellcipherempty-tier2-light-none" stacks that the reset creates, so they
                    // show no recipe section.
                    if (!Code.Path.Contains("empty-"))
                    {
                        dsc.AppendLine(" ");
                        dsc.AppendLine("||========||========||========||");
                        dsc.AppendLine(" ");
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-spellcipher-requirestier") + " " + Tier + " " + Lang.Get("dravolor:tooltip-item-spellcipher-orhigherrunestones"));
                        dsc.AppendLine(" ");

                        string getessencetype = "Any";
                        // Capitalises only the first letter, so "light" becomes "Light".
                        // EssenceType must be non-empty; its default is the none member's name.
                        getessencetype = char.ToUpper(EssenceType[0]) + EssenceType.Substring(1);
                        // Falls back to the light tier 1 recipe when the variant is not in the
                        // spell dictionary.
                        string getrecipeessencetype = "light-tier1";
                        if (DravoLor.FullSpellDictionary.ContainsKey(typevariantcodePart))
                        {
                            // Builds the recipe key from the dictionary entry. For example,
                            // essence "Dark" at tier 2 gives "dark-tier2", one of the nine keys
                            // that RecipeList adds.
                            getrecipeessencetype = DravoLor.FullSpellDictionary[typevariantcodePart].EssenceType.ToLower() + "-tier" + DravoLor.FullSpellDictionary[typevariantcodePart].Tier;
                        }
                        // The lookup uses the indexer, so the key built above must be one of the
                        // keys that RecipeList added.
                        var availablerecipes = OculusRecipes[getrecipeessencetype];
                        // Essence cost comes from config by Tier. It starts as the tier 1 amount,
                        // which also covers tier 0 or any tier above 3.
                        var availablerecipecost = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1;
                        if (Tier == 2)
                        {
                            availablerecipecost = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2;
                        }
                        if (Tier == 3)
                        {
                            availablerecipecost = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3;
                        }
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-spellcipher-cost") + " <font color=\"#03fcd3\">" + availablerecipecost.ToString() + " (" + getessencetype + " " + Lang.Get("dravolor:tooltip-item-spellcipher-essence") + ")</font>");
                        dsc.AppendLine(" ");
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-spellcipher-ingredients"));

                        // Walks every slot of ESynthesisRecipeSlot in the enum's value order.
                        // Slots the recipe does not fill are skipped, and so are items the world
                        // cannot resolve.
                        foreach (ESynthesisRecipeSlot itemSlot in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                        {
                            if (availablerecipes.IngredientItems.ContainsKey(itemSlot.ToString()))
                            {
                                AssetLocation item = availablerecipes.IngredientItems[itemSlot.ToString()];
                                // The amount is read from IngredientAmounts by the same slot name,
                                // so both recipe tables must share keys for every filled slot.
                                int quantity = availablerecipes.IngredientAmounts[itemSlot.ToString()];

                                if (world.GetItem(item) != null)
                                {
                                    // Builds a stack only to get the localized item name. The
                                    // count shown is that stack's StackSize, which equals the
                                    // recipe quantity.
                                    dsc.AppendLine("<font color=\"#03fcd3\">- " + new ItemStack(world.GetItem(item), quantity).GetName() + " x" + new ItemStack(world.GetItem(item), quantity).StackSize + "</font>");
                                }
                            }
                        }

                        // The output grimoire code mirrors the spell type. For example,
                        // "firetouch1" resolves "dravolor:grimoire-firetouch1", and if that item
                        // is not registered the output line is left out.
                        var getGrimoire = world.GetItem(new AssetLocation("dravolor:grimoire-" + spellType));
                        if (getGrimoire != null)
                        {
                            var getoutputcreated = new ItemStack(getGrimoire, 1);
                            if (getoutputcreated != null)
                            {
                                // Wraps the grimoire name in a handbook link whose target is
                                // "item-" followed by the full grimoire code.
                                string hyperlinkoutputname = "<a href=\"handbook://item-" + "dravolor:grimoire-" + spellType + "\">" + getoutputcreated.GetName() + "</a>";
                                dsc.AppendLine(" ");
                                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-spellcipher-output", hyperlinkoutputname));
                            }
                        }
                    }
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
            dsc.AppendLine(Lang.Get(" "));

            // The base item's info is appended after all of this item's own lines.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        
        /// <summary>
        /// Starts the reset use. It claims the interaction only when the player has magic unlocked
        /// and is sneaking; every other case returns NotHandled.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            // Only the first event of a press is acted on, so repeated start calls during one hold
            // change nothing.
            if (!firstEvent)
            {
                return;
            }
            if (byEntity == null)
            {
                return;
            }
            if (byEntity is EntityPlayer)
            {
                // WHEN A SPELL CIPHER IS LOADED ANY INFORMATION CHECK:
                EntityPlayer playerSelf = byEntity as EntityPlayer;
                if (playerSelf.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && playerSelf.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false) == true)
                {
                    if (playerSelf.Controls.Sneak == true)
                    {
                        // PreventDefault claims the interaction for this item, which keeps the use
                        // going into OnHeldInteractStep.
                        handHandling = EnumHandHandling.PreventDefault;
                        return;
                    }
                    else
                    {
                        // SEND PLAYER MESSAGE, MUST STAY SNEAKING TO USE SPELL CIPHER.
                        RMHelpers.SendPacketPlayerMessage(playerSelf.World, "msg-world-sneaktouse");
                    }
                }
            }
            handHandling = EnumHandHandling.NotHandled;
        }

        /// <summary>
        /// Runs on each tick of the held use. It returns true to keep going and false to end the
        /// use, which leads to OnHeldInteractStop being called with the elapsed secondsUsed.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
            {
                return false;
            }
            if (byEntity is EntityPlayer)
            {
                // WHEN A SPELL CIPHER IS LOADED EXISTING INFORMATION CHECK:
                EntityPlayer playerSelf = (EntityPlayer)byEntity;
                ItemSlot mainHandItemSlot = byEntity.LeftHandItemSlot;

                // Moving or jumping ends the use at once. OnHeldInteractStop then sees secondsUsed
                // below 5 and leaves the cipher alone.
                if (playerSelf.Controls.TriesToMove == true || playerSelf.Controls.Jump == true)
                {
                    SendServerToPlayerMessage(playerSelf, "msg-world-useinterrupted");
                    return false;
                }

                if (playerSelf.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && playerSelf.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false) == true)
                {
                    if (playerSelf.Controls.Sneak == true)
                    {
                        // Particles are spawned only on the client, since the server renders
                        // nothing.
                        if (playerSelf.World.Side == EnumAppSide.Client)
                        {
                            ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4);
                        }
                        // Returns true up to five seconds. At 5 or more the method falls through
                        // to false, which ends the use with secondsUsed high enough for the reset.
                        if (secondsUsed < 5)
                        {
                            return true;
                        }
                    }
                    else // if not sneaking then relay error message.
                    {
                        // Letting go of sneak during the use sends a message and returns false,
                        // which ends the use early.
                        SendServerToPlayerMessage(playerSelf, "msg-world-staysneakingtouse");
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false in every case, with or without an entity.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            if (byEntity == null)
                return false;

            return false;
        }

        /// <summary>
        /// Completes the reset. Once secondsUsed is at least 5, it puts the blank cipher that
        /// matches the spell's tier and essence in the right hand.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
            {
                return;
            }
            if (byEntity is EntityPlayer playerSelf)
            {
                // WHEN A SPELL CIPHER IS LOADED EXISTING INFORMATION CHECK:
                if (playerSelf.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && playerSelf.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false) == true)
                {
                    // Ends that stopped before five seconds, including those cut short by
                    // movement, jumping or letting go of sneak, leave the item unchanged.
                    if (secondsUsed < 5) // do nothing if below 5 seconds
                    {
                        return;
                    }
                    // replace the spell cipher with empty version.
                    // check if it matches.
                    if (DravoLor.FullSpellDictionary.ContainsKey(FirstCodePart(1)))
                    {
                        // Builds the blank item's code from the spell's own tier and essence, e.g.
                        // tier 2 light gives "dravolor:spellcipherempty-tier2-light-none".
                        // The essence is lowercased because asset codes are lowercase while the
                        // dictionary may hold mixed case. The looked-up key is this item's second
                        // code part, not the stack in the slot, so the result depends only on
                        // which cipher variant this item is.
                        ItemStack replacementItemStack = new ItemStack(playerSelf.World.GetItem(new AssetLocation("dravolor:spellcipherempty-tier" + DravoLor.FullSpellDictionary[FirstCodePart(1)].Tier + "-" + DravoLor.FullSpellDictionary[FirstCodePart(1)].EssenceType.ToLower() + "-none")), 1);
                        // SendServerToPlayerMessage only sends on the server, so the client run of
                        // this method swaps the stack silently.
                        SendServerToPlayerMessage(playerSelf, "msg-world-cipherhasbeenreset");
                        playerSelf.RightHandItemSlot.Itemstack = replacementItemStack;
                        // Marks the slot dirty after writing the new stack so the change is
                        // synced.
                        playerSelf.RightHandItemSlot.MarkDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Sends a localized chat notification, prefixing the key with "dravolor:". It acts only on
        /// the server side and does nothing on the client.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                // Looks the player up by UID and casts to IServerPlayer, which holds on the server
                // side this method is limited to.
                var sPlayer = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
                sPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
            }
        }

        /// <summary>
        /// Fills the recipe table with nine entries, one for each of the neutral, dark and light
        /// essences at tiers 1 to 3. Each recipe object is built with the name of one spell from
        /// its group.
        /// </summary>
        public void RecipeList()
        {
            #region NEUTRAL (VARIANTS)PATH-NAMES.
            AddRecipeToDictionary("neutral-tier1", new RecipeOculusGrimoireTier1Neutral(ESpellNames.temporaltouch1.ToString()));

            AddRecipeToDictionary("neutral-tier2", new RecipeOculusGrimoireTier2Neutral(ESpellNames.temporaltouch2.ToString()));

            AddRecipeToDictionary("neutral-tier3", new RecipeOculusGrimoireTier3Neutral(ESpellNames.temporaltouch3.ToString()));
            #endregion
            #region DARK (VARIANTS)PATH-NAMES.
            AddRecipeToDictionary("dark-tier1", new RecipeOculusGrimoireTier1Dark(ESpellNames.windtouch1.ToString()));

            AddRecipeToDictionary("dark-tier2", new RecipeOculusGrimoireTier2Dark(ESpellNames.windtouch2.ToString()));

            AddRecipeToDictionary("dark-tier3", new RecipeOculusGrimoireTier3Dark(ESpellNames.windtouch3.ToString()));
            #endregion
            #region LIGHT (VARIANTS)PATH-NAMES.
            AddRecipeToDictionary("light-tier1", new RecipeOculusGrimoireTier1Light(ESpellNames.firetouch1.ToString()));

            AddRecipeToDictionary("light-tier2", new RecipeOculusGrimoireTier2Light(ESpellNames.firetouch2.ToString()));

            AddRecipeToDictionary("light-tier3", new RecipeOculusGrimoireTier3Light(ESpellNames.firetouch3.ToString()));
            #endregion
        }

        /// <summary>
        /// Adds a recipe under its key unless that key is already present, so the first recipe
        /// added for a key is the one kept.
        /// </summary>
        public void AddRecipeToDictionary(string recipenameIn, OculusRecipes recipesIn)
        {
            if (OculusRecipes != null)
            {
                if (!OculusRecipes.ContainsKey(recipenameIn))
                {
                    OculusRecipes.Add(recipenameIn, recipesIn);
                }
            }
        }

        /// <summary>
        /// Formats a duration given in seconds as compact text. The player argument plays no part
        /// in the result.
        /// </summary>
        public string GetRemainingTime(EntityPlayer player, float maxduration)
        {
            var MaxCastTime = maxduration;

            // Converts seconds to milliseconds for TimeSpan, so 90 seconds becomes 90000 ms.
            var getMaxCasttimeIntoMilliseconds = MaxCastTime * 1000;

            // Zero or negative durations give "0s" without building a TimeSpan.
            if (getMaxCasttimeIntoMilliseconds <= 0)
                return "0s";

            // Convert milliseconds into a TimeSpan

            TimeSpan time = TimeSpan.FromMilliseconds(getMaxCasttimeIntoMilliseconds);

            // Format based on time components

            if (time.Hours > 9)
                return $"{time.Hours:D2}h {time.Minutes:D2}m {time.Seconds:D2}s"; // Uses all three: hours, minutes, seconds

            else if (time.Hours > 0)
                return $"{time.Hours:D1}h {time.Minutes:D2}m {time.Seconds:D2}s"; // Still shows hours

            else if (time.Minutes > 9)
            {
                // Both minute branches format the same way. For example, 90 seconds is 1m 30s and
                // prints "1m 30s", while exactly 600 seconds prints "10m".
                if (time.Seconds > 0)
                    return $"{time.Minutes:D1}m {time.Seconds:D2}s"; // If more than 9 minute and seconds non-zero, only show minutes and seconds
                else
                    return $"{time.Minutes:D1}m"; // If seconds are zero, only show minutes
            }
            else if (time.Minutes > 0)
            {
                // Seconds are padded to two digits after minutes, so 65 seconds prints "1m 05s".
                if (time.Seconds > 0)
                    return $"{time.Minutes:D1}m {time.Seconds:D2}s"; // If minutes less than 9, but seconds non-zero, show minutes and seconds
                else
                    return $"{time.Minutes:D1}m"; // If seconds are zero, only show minutes
            }
            else if (time.Seconds > 9)
                return $"{time.Seconds:D2}s"; // Show only seconds if less than 1 minute and more than 9

            else
                return $"{time.Seconds:D1}s"; // Show only seconds if less than 1 minute and less than 10 seconds
        }

    }
}
