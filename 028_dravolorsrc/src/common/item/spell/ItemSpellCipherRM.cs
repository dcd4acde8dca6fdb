/*
 * Defines a held item that describes a spell cipher in its tooltip and lets a player who has
 * unlocked magic turn it back into an empty cipher. Construction fills a recipe table keyed by
 * essence and tier. Loading copies the spell's tier, school, essence and stats from the mod's
 * spell dictionary, found through the item's type variant. The tooltip reads those copied values,
 * picks an origin label, looks up the recipe for the cipher's essence and tier, and lists cost,
 * ingredients and the resulting grimoire. The reset is a held interaction: start accepts only a
 * sneaking, unlocked player, each step keeps it going for five seconds, and stop swaps the
 * right-hand stack for an empty cipher.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using System.Text;
using dravolor;
using Vintagestory.API.Common.Entities;
using System.Collections.Generic;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using dravolor.src.common.particle;
using dravolor.src.system.interfaces;

namespace dravolor.src.common.item.spell
{
    /// <summary>
    /// One instance serves every variant of this item code, so the spell properties below are per
    /// variant and are filled in once at load time, not per stack.
    /// </summary>
    public class ItemSpellCipherRM : Item
    {
        /// <summary>
        /// Name string equal to the class name, exposed as a static so the class can be referred to
        /// by name without hard-coding the text.
        /// </summary>
        public static string NAME { get; } = nameof(ItemSpellCipherRM);

        /// <summary>
        /// Holds the client API when the item loads on the client; the `as` cast leaves it null on
        /// the server side.
        /// </summary>
        private ICoreClientAPI capi;

        // variables
        public string School { get; set; }
        /// <summary>
        /// These properties start at neutral defaults in the constructor and are overwritten in
        /// OnLoaded only when the variant's type is a key in the spell dictionary; otherwise they
        /// keep those defaults, for example Tier stays 0.
        /// </summary>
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
        /// Key of the boolean on the player's watched attributes that marks magic as unlocked;
        /// every gate in this class reads it, and the tooltip also spells the same key out as a
        /// literal.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        #region Items
        // Particles
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        // Oculus Recipes
        public IDictionary<string, OculusRecipes> OculusRecipes = new Dictionary<string, OculusRecipes> { };
        #endregion

        /// <summary>
        /// Sets every spell property to its neutral default before any lookup, then registers the
        /// fixed recipe set, so OculusRecipes is already filled when the tooltip first needs it.
        /// </summary>
        public ItemSpellCipherRM() : base()
        {
            // Variables
            School = ESpellSchool.none.ToString();
            // School and EssenceType hold enum names as strings; the tooltip compares them against
            // other enum names with Equals, so they must keep the same spelling and case as those
            // names.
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

            // Recipes
            RecipeList();
        }

        /// <summary>
        /// Runs once per item type when it loads, and is where the variant's stats are bound to
        /// this instance.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            // The base load runs first, so Variant and Code are available for the dictionary
            // lookup below.
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;

            // The particle system is prepared here so that the interaction steps can spawn use
            // particles later.
            ParticleSystem.InitEntityParticles();

            #region Variables
            // The lookup key is the "type" variant of the item code. When the key is absent, every
            // property keeps its constructor default and the tooltip falls back to those values.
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
            #endregion
        }

        #region Interactions
        #region World Interaction
        /// <summary>
        /// Advertises the reset action as sneak plus right mouse button and puts it ahead of any
        /// hints the base item supplies.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            string type = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string spelltype = inSlot.Itemstack.Collectible.FirstCodePart(1);

            return new WorldInteraction[]
            {
                new WorldInteraction()
                {
                    ActionLangCode = "dravolor:heldinteraction-world-resetbacktoscroll",
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCode = "sneak"
                }
            }.Append(base.GetHeldInteractionHelp(inSlot));
        }
        #endregion World Interaction

        #region Information
        /// <summary>
        /// Builds the tooltip in three layers: a gate for players without magic, an origin line,
        /// and, for non-empty ciphers, a framed block with tier, school, cost, ingredients and
        /// output.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string type = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string spelltype = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // The gate runs only on the client, where the local player's watched attributes can be
            // read.
            if (world.Side.IsClient())
            {
                ICoreClientAPI clientAPI = api as ICoreClientAPI;

                // Show if the player doesn't have Magic Unlocked
                if (clientAPI.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) is false)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo); // Any additional information from the base classes
                    return;
                }
            }
            #region Local variables
            // origin holds the plain label and origincolor the formatted line built from it. Both
            // start empty, so a tier, essence or school combination that matches no branch below
            // yields an empty origin.
            string origincolor = "";
            string origin = "";
            #endregion
            #region Essence Type
            // Tier 1 sets an origin only for the general school; a tier 1 cipher of any other
            // school keeps the empty origin.
            if (Tier is 1)
            {
                if (EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-neutralspellcipher");
                    }
                }
                if (EssenceType.Equals(ESpellEssenceType.light.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-lightspellcipher");
                    }
                }
                if (EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    { 
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-darkspellcipher");
                    }
                }

            }
            // From tier 2 on, a non-general school uses the "-2" language key and passes School as
            // its argument, so the school name shows inside the label.
            if (Tier is 2)
            {
                if (EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-planarspellcipher");
                    }
                    else
                    {
                        // Example: Tier 2, essence "neutral", School "fire" gives the planar "-2"
                        // label filled with "fire".
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-planarspellcipher-2", School);
                    }
                }
                if (EssenceType.Equals(ESpellEssenceType.light.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-aetherspellcipher");
                    }
                    else
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-aetherspellcipher-2", School);
                    }
                }
                if (EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-umbralspellcipher");
                    }
                    else
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-umbralspellcipher-2", School);
                    }
                }
            }
            if (Tier is 3)
            {
                if (EssenceType.Equals(ESpellEssenceType.neutral.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-mysticspellcipher");
                    }
                    else
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-mysticspellcipher-2", School);
                    }

                }
                if (EssenceType.Equals(ESpellEssenceType.light.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-radiantspellcipher");
                    }
                    else
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-radiantspellcipher-2", School);
                    }
                }
                if (EssenceType.Equals(ESpellEssenceType.dark.ToString()))
                {
                    if (School.Equals(ESpellSchool.general.ToString()))
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-tenebralspellcipher");
                    }
                    else
                    {
                        origin = Lang.Get("dravolor:tooltip-item-spellcipher-tenebralspellcipher-2", School);
                    }
                }
            }
            #endregion
            #region Spelllist
            // Wraps the essence-based origin in the standard origin line; the switch below
            // replaces it for spell families that have their own name.
            origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin", origin);
            string spellvariant = Variant["type"];
            // Each case matches the elemental variants of one spell family at one rank and names
            // the family instead of the essence. For example "aquaburst2" falls into the rustorb2
            // case. A variant that matches no case keeps the essence-based line from above.
            switch (spellvariant)
            {
                case var firetouch1 when
                firetouch1.Equals(ESpellNames.firetouch1.ToString()) ||
                firetouch1.Equals(ESpellNames.watertouch1.ToString()) ||
                firetouch1.Equals(ESpellNames.windtouch1.ToString()) ||
                firetouch1.Equals(ESpellNames.earthtouch1.ToString()) ||
                firetouch1.Equals(ESpellNames.lightningtouch1.ToString()) ||
                firetouch1.Equals(ESpellNames.frosttouch1.ToString()) ||
                firetouch1.Equals(ESpellNames.naturetouch1.ToString()) ||
                firetouch1.Equals(ESpellNames.arcanetouch1.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-temporaltouch1");
                    // Family names use the "-2" origin format rather than the one used for the
                    // essence-based label.
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;
                case var firetouch2 when
                firetouch2.Equals(ESpellNames.firetouch2.ToString()) ||
                firetouch2.Equals(ESpellNames.watertouch2.ToString()) ||
                firetouch2.Equals(ESpellNames.windtouch2.ToString()) ||
                firetouch2.Equals(ESpellNames.earthtouch2.ToString()) ||
                firetouch2.Equals(ESpellNames.lightningtouch2.ToString()) ||
                firetouch2.Equals(ESpellNames.frosttouch2.ToString()) ||
                firetouch2.Equals(ESpellNames.naturetouch2.ToString()) ||
                firetouch2.Equals(ESpellNames.arcanetouch2.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-temporaltouch2");
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;
                case var firetouch3 when
                firetouch3.Equals(ESpellNames.firetouch3.ToString()) ||
                firetouch3.Equals(ESpellNames.watertouch3.ToString()) ||
                firetouch3.Equals(ESpellNames.windtouch3.ToString()) ||
                firetouch3.Equals(ESpellNames.earthtouch3.ToString()) ||
                firetouch3.Equals(ESpellNames.lightningtouch3.ToString()) ||
                firetouch3.Equals(ESpellNames.frosttouch3.ToString()) ||
                firetouch3.Equals(ESpellNames.naturetouch3.ToString()) ||
                firetouch3.Equals(ESpellNames.arcanetouch3.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-temporaltouch3");
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;

                case var fireball1 when
                fireball1.Equals(ESpellNames.fireball1.ToString()) ||
                fireball1.Equals(ESpellNames.aquaburst1.ToString()) ||
                fireball1.Equals(ESpellNames.aeroblast1.ToString()) ||
                fireball1.Equals(ESpellNames.stonefist1.ToString()) ||
                fireball1.Equals(ESpellNames.thunderbolt1.ToString()) ||
                fireball1.Equals(ESpellNames.coldsnap1.ToString()) ||
                fireball1.Equals(ESpellNames.wealdburst1.ToString()) ||
                fireball1.Equals(ESpellNames.shadowbolt1.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-rustorb1");
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;
                case var fireball2 when
                fireball2.Equals(ESpellNames.fireball2.ToString()) ||
                fireball2.Equals(ESpellNames.aquaburst2.ToString()) ||
                fireball2.Equals(ESpellNames.aeroblast2.ToString()) ||
                fireball2.Equals(ESpellNames.stonefist2.ToString()) ||
                fireball2.Equals(ESpellNames.thunderbolt2.ToString()) ||
                fireball2.Equals(ESpellNames.coldsnap2.ToString()) ||
                fireball2.Equals(ESpellNames.wealdburst2.ToString()) ||
                fireball2.Equals(ESpellNames.shadowbolt2.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-rustorb2");
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;

                case var nova1 when
                nova1.Equals(ESpellNames.incinerate1.ToString()) ||
                nova1.Equals(ESpellNames.tidalwave1.ToString()) ||
                nova1.Equals(ESpellNames.whirlwind1.ToString()) ||
                nova1.Equals(ESpellNames.rockslide1.ToString()) ||
                nova1.Equals(ESpellNames.electrocute1.ToString()) ||
                nova1.Equals(ESpellNames.icestrike1.ToString()) ||
                nova1.Equals(ESpellNames.verdantsurge1.ToString()) ||
                nova1.Equals(ESpellNames.arcaneexplosion1.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-rustnova1");
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;
                case var nova2 when
                nova2.Equals(ESpellNames.incinerate2.ToString()) ||
                nova2.Equals(ESpellNames.tidalwave2.ToString()) ||
                nova2.Equals(ESpellNames.whirlwind2.ToString()) ||
                nova2.Equals(ESpellNames.rockslide2.ToString()) ||
                nova2.Equals(ESpellNames.electrocute2.ToString()) ||
                nova2.Equals(ESpellNames.icestrike2.ToString()) ||
                nova2.Equals(ESpellNames.verdantsurge2.ToString()) ||
                nova2.Equals(ESpellNames.arcaneexplosion2.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-rustnova2");
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;

                case var pulse1 when
                pulse1.Equals(ESpellNames.inferno1.ToString()) ||
                pulse1.Equals(ESpellNames.torrent1.ToString()) ||
                pulse1.Equals(ESpellNames.cyclone1.ToString()) ||
                pulse1.Equals(ESpellNames.earthquake1.ToString()) ||
                pulse1.Equals(ESpellNames.staticshock1.ToString()) ||
                pulse1.Equals(ESpellNames.frostbite1.ToString()) ||
                pulse1.Equals(ESpellNames.sylvanwrath1.ToString()) ||
                pulse1.Equals(ESpellNames.arcanesurge1.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-voidpulse1");
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;

                case var resistelements1 when
                resistelements1.Equals(ESpellNames.resistfire1.ToString()) ||
                resistelements1.Equals(ESpellNames.resistwater1.ToString()) ||
                resistelements1.Equals(ESpellNames.resistwind1.ToString()) ||
                resistelements1.Equals(ESpellNames.resistearth1.ToString()) ||
                resistelements1.Equals(ESpellNames.resistlightning1.ToString()) ||
                resistelements1.Equals(ESpellNames.resistfrost1.ToString()) ||
                resistelements1.Equals(ESpellNames.resistnature1.ToString()) ||
                resistelements1.Equals(ESpellNames.resistarcane1.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-resistelements1");
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;
                case var resistelements2 when
                resistelements2.Equals(ESpellNames.resistfire2.ToString()) ||
                resistelements2.Equals(ESpellNames.resistwater2.ToString()) ||
                resistelements2.Equals(ESpellNames.resistwind2.ToString()) ||
                resistelements2.Equals(ESpellNames.resistearth2.ToString()) ||
                resistelements2.Equals(ESpellNames.resistlightning2.ToString()) ||
                resistelements2.Equals(ESpellNames.resistfrost2.ToString()) ||
                resistelements2.Equals(ESpellNames.resistnature2.ToString()) ||
                resistelements2.Equals(ESpellNames.resistarcane2.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-resistelements2");
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;

                case var summonobjectweapon1 when
                summonobjectweapon1.Equals(ESpellNames.summonobjectweaponfire1.ToString()) ||
                summonobjectweapon1.Equals(ESpellNames.summonobjectweaponwater1.ToString()) ||
                summonobjectweapon1.Equals(ESpellNames.summonobjectweaponwind1.ToString()) ||
                summonobjectweapon1.Equals(ESpellNames.summonobjectweaponearth1.ToString()) ||
                summonobjectweapon1.Equals(ESpellNames.summonobjectweaponlightning1.ToString()) ||
                summonobjectweapon1.Equals(ESpellNames.summonobjectweaponfrost1.ToString()) ||
                summonobjectweapon1.Equals(ESpellNames.summonobjectweaponnature1.ToString()) ||
                summonobjectweapon1.Equals(ESpellNames.summonobjectweaponarcane1.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-summonobjectweapon1");
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;
                // This case uses the "summonobjectultimateweapon" names at rank 1 and labels them
                // as the second summon weapon family.
                case var summonobjectweapon2 when
                summonobjectweapon2.Equals(ESpellNames.summonobjectultimateweaponfire1.ToString()) ||
                summonobjectweapon2.Equals(ESpellNames.summonobjectultimateweaponwater1.ToString()) ||
                summonobjectweapon2.Equals(ESpellNames.summonobjectultimateweaponwind1.ToString()) ||
                summonobjectweapon2.Equals(ESpellNames.summonobjectultimateweaponearth1.ToString()) ||
                summonobjectweapon2.Equals(ESpellNames.summonobjectultimateweaponlightning1.ToString()) ||
                summonobjectweapon2.Equals(ESpellNames.summonobjectultimateweaponfrost1.ToString()) ||
                summonobjectweapon2.Equals(ESpellNames.summonobjectultimateweaponnature1.ToString()) ||
                summonobjectweapon2.Equals(ESpellNames.summonobjectultimateweaponarcane1.ToString()):
                    origin = Lang.Get("dravolor:item-spellcipher-summonobjectweapon2");
                    origincolor = Lang.Get("dravolor:tooltip-item-spellcipher-completeorigin-2", origin);
                    break;
            }
            #endregion
            // The first tooltip line's language key is built from the first code part. For
            // example, a first part of "spellcipher" gives
            // "dravolor:tooltip-item-spellcipher-1", with the origin line as its argument.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + type + "-1", origincolor));
            IPlayer player = capi.World.Player;
            // Both the presence of the attribute and its true value are required; either failing
            // shows the "beyond comprehension" line instead of the recipe block.
            if (player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                if (player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    var origincode = Code.Path;
                    // Codes containing "empty-", such as the "spellcipherempty-..." items created
                    // by the reset, skip the recipe block and show only the origin line.
                    if (!origincode.Contains("empty-"))
                    {
                        dsc.AppendLine(" ");
                        dsc.AppendLine("===============================");
                        // Prints the required tier taken from Tier, so a variant missing from the
                        // spell dictionary shows 0 here.
                        dsc.AppendLine($"{Lang.Get("dravolor:tooltip-item-spellcipher-requirestier")} {Tier} {Lang.Get("dravolor:tooltip-item-spellcipher-orhigherrunestones")}");
                        dsc.AppendLine(" ");

                        #region Recipe Formatting
                        string school;
                        // Capitalises only the first character for display, for example "fire"
                        // becomes "Fire"; School needs at least one character for this line to
                        // work.
                        school = char.ToUpper(School[0]) + School.Substring(1);
                        dsc.AppendLine($"{Lang.Get("dravolor:tooltip-item-spellcipher-school", $"<font color=\"#03fcd3\">{school}</font>")}");

                        string essence;
                        essence = "Any";
                        // The displayed essence is the capitalised EssenceType, for example "dark"
                        // becomes "Dark".
                        essence = char.ToUpper(EssenceType[0]) + EssenceType.Substring(1);

                        // The recipe key takes the form "<essence>-tier<n>" and is rebuilt from
                        // the second code part's dictionary entry. For example, essence "Dark"
                        // with Tier 2 becomes "dark-tier2". When that part is not a dictionary
                        // key, the "light-tier1" default is used.
                        string recipeKey = "light-tier1";
                        if (DravoLor.FullSpellDictionary.ContainsKey(spelltype))
                        {
                            recipeKey = DravoLor.FullSpellDictionary[spelltype].EssenceType.ToLower() + "-tier" + DravoLor.FullSpellDictionary[spelltype].Tier.ToString();
                        }

                        // The key has to be one of the nine that RecipeList registers. Dictionary
                        // indexing has no fallback for a missing key and throws.
                        var recipenaming = OculusRecipes[recipeKey];
                        // The essence cost is read from config by Tier. Tier 1 and any tier other
                        // than 2 or 3, including the default 0, use the tier 1 amount.
                        int itemcost = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1;
                        if (Tier == 2)
                        {
                            itemcost = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2;
                        }
                        if (Tier == 3)
                        {
                            itemcost = DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3;
                        }

                        dsc.AppendLine($"{Lang.Get("dravolor:tooltip-item-spellcipher-cost")} <font color=\"#03fcd3\">{itemcost} ({essence} {Lang.Get("dravolor:tooltip-item-spellcipher-essence")})</font>");


                        dsc.AppendLine($" ");
                        dsc.AppendLine($"{Lang.Get("dravolor:tooltip-item-spellcipher-ingredients")}");
                        // Walks the recipe slot enum in declaration order, so ingredients are
                        // listed in slot order and slots absent from the recipe are skipped.
                        foreach (ESynthesisRecipeSlot slot in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                        {
                            if (recipenaming.IngredientItems.ContainsKey(slot.ToString()))
                            {
                                var ingredientBlockAsset = recipenaming.IngredientItems[slot.ToString()];
                                // The amount is read with the same slot key, so a recipe that
                                // lists an ingredient item for a slot must also give an amount for
                                // it.
                                int ingredientsize = recipenaming.IngredientAmounts[slot.ToString()];

                                if (ingredientBlockAsset != null)
                                {
                                    // A code is tried as an item first and as a block second. If
                                    // it resolves to neither, the ingredient line is left out
                                    // without any message.
                                    CollectibleObject ingredientBlock = api.World.GetItem(ingredientBlockAsset); // Try to find in items first
                                    if (ingredientBlock == null)
                                    {
                                        ingredientBlock = api.World.GetBlock(ingredientBlockAsset);
                                    }

                                    if (ingredientBlock != null)
                                    {
                                        // A stack of the recipe amount supplies both the localised
                                        // name and the count shown after "x". The handbook link is
                                        // built from the stack's class name and its collectible
                                        // code.
                                        var ingredientNameAndIcon = new ItemStack(ingredientBlock, ingredientsize);
                                        var ingredientName = Lang.Get($"<a href=\"handbook://{ingredientNameAndIcon.Class.Name()}-{ingredientNameAndIcon.Collectible.Code}\">{ingredientNameAndIcon.GetName()}</a>");
                                        dsc.AppendLine($"• {ingredientName} x{ingredientNameAndIcon.StackSize}");
                                    }
                                }
                            }
                        }

                        // The output is the grimoire whose code ends in the type variant, for
                        // example "dravolor:grimoire-fireball1". If no such item exists, the
                        // output line and the closing separator are both omitted.
                        var outputnamingby = world.GetItem(new AssetLocation($"dravolor:grimoire-{spellvariant}"));
                        if (outputnamingby != null)
                        {
                            var outputNameAndIcon = new ItemStack(outputnamingby, 1);
                            if (outputNameAndIcon != null)
                            {
                                var namingoutput = $"<a href=\"handbook://item-dravolor:grimoire-{spellvariant}\">{outputNameAndIcon.GetName()}</a>";
                                dsc.AppendLine(" ");
                                dsc.AppendLine($"{Lang.Get("dravolor:tooltip-item-spellcipher-output", namingoutput)}");
                                dsc.AppendLine("===============================");
                            }
                        }
                        #endregion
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
            // A blank line separates these details from whatever the base item appends after them.
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo); // Any additional information from the base classes
        }
        #endregion Information

        #region Hand events
        /// <summary>
        /// Only the first event of a press is considered; repeat events return without changing
        /// handHandling.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            if (!firstEvent)
            {
                return;
            }
            #region Null Parts
            if (byEntity == null) return;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = byEntity as EntityPlayer;

                // Check if the player has magic unlocked
                if (entityplayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && entityplayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    // A sneaking, unlocked player gets PreventDefault, which claims the press for
                    // this item so that the step and stop callbacks handle the timed reset.
                    if (entityplayer.Controls.Sneak)
                    {
                        handHandling = EnumHandHandling.PreventDefault;
                        return;
                    }
                    else
                    {
                        // An unlocked player who is not sneaking is told to sneak, and the press
                        // is left to default handling.
                        dravolor.src.system.RMHelpers.SendPacketPlayerMessage(entityplayer.World, "msg-world-sneaktouse");
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }
                }
            }
            // Non-player entities and players without magic fall through to here and are never
            // claimed.
            handHandling = EnumHandHandling.NotHandled;
            return;
        }
        #endregion
        #endregion

        #region Step the interaction
        /// <summary>
        /// Returning true keeps the hold going and returning false ends it. The hold therefore
        /// lasts until five seconds have passed or one of the checks below fails, and stop then
        /// decides from secondsUsed whether the reset happens.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            #region Null Parts
            if (byEntity == null) return false;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;
                ItemSlot inSlot = byEntity.LeftHandItemSlot;
                ItemStack itemstack = inSlot?.Itemstack;
                CollectibleObject collectibleObject = inSlot?.Itemstack?.Collectible;


                // Moving or jumping aborts the hold at once with a message, whatever the player's
                // sneak or unlock state.
                if (entityplayer.Controls.TriesToMove || entityplayer.Controls.Jump)
                {
                    RMUtilities.ServerToPlayerSendMessage(entityplayer, "msg-world-useinterrupted");
                    return false;
                }
                if (entityplayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && entityplayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    // Letting go of sneak during the hold ends it with a reminder, so stop sees
                    // less than five seconds and does nothing.
                    if (!entityplayer.Controls.Sneak)
                    {
                        RMUtilities.ServerToPlayerSendMessage(entityplayer, "msg-world-staysneakingtouse");
                        return false;
                    }
                    else
                    {
                        if (entityplayer.World.Side == EnumAppSide.Client)
                        {
                            // Use particles are spawned only on the client, once per step for as
                            // long as the hold lasts.
                            ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4);
                        }

                        // Steps continue while under five seconds; the first step at or past 5.0
                        // returns false, which ends the hold with secondsUsed at least 5.
                        if (secondsUsed < 5f)
                        {
                            return true;
                        }
                    }
                }
                // Players without magic never keep a hold going past its first step.
                return false;
            }
            #endregion
            return false;
        }
        #endregion

        #region Cancel the interaction
        /// <summary>
        /// Returns false for every input and does no other work. Aborting the hold early is handled
        /// by the checks in the step callback.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            #region Null Parts
            if (byEntity == null) return false;

            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;
                #endregion
            }
            return false;
        }
        #endregion


        #region End the interaction
        /// <summary>
        /// Completes the reset. It repeats the unlock check and needs at least five seconds held,
        /// so holds that the step callback cut short end here with no change.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null)
            {
                return;
            }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;
                #region Conditions
                if (entityplayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && entityplayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
                {
                    if (secondsUsed < 5f)
                    {
                        return;
                    }
                    // The second code part must be a spell dictionary key, because the empty
                    // cipher's tier and essence are read from that entry.
                    if (DravoLor.FullSpellDictionary.ContainsKey(FirstCodePart(1)))
                    {
                        // Builds the empty cipher code from tier and lower-case essence. For
                        // example, Tier 2 with essence "Dark" gives
                        // "dravolor:spellcipherempty-tier2-dark-none", and the new stack
                        // holds a single item.
                        var spellcipher = new ItemStack(entityplayer.World.GetItem(new AssetLocation($"dravolor:spellcipherempty-tier{DravoLor.FullSpellDictionary[FirstCodePart(1)].Tier}-{DravoLor.FullSpellDictionary[FirstCodePart(1)].EssenceType.ToLower()}-none")), 1);
                        RMUtilities.ServerToPlayerSendMessage(entityplayer, "msg-world-cipherhasbeenreset");
                        // The whole right-hand stack is replaced by the single empty cipher.
                        // MarkDirty then flags the slot so that the change is synchronised.
                        entityplayer.RightHandItemSlot.Itemstack = spellcipher;
                        entityplayer.RightHandItemSlot.MarkDirty();
                    }
                }
                #endregion
            }
        }
        #endregion
        #endregion

        #region recipelist
        /// <summary>
        /// Registers one recipe for each essence and tier pair, nine in all, using keys shaped like
        /// "neutral-tier1". The tooltip builds its lookup keys in the same shape, so the two must
        /// stay in step.
        /// </summary>
        public void RecipeList() // List all of the possible recipes here
        {
            AddRecipeToDictionary("neutral-tier1", new dravolor.src.system.recipes.oculus.grimoire.RecipeOculusGrimoireTier1Neutral(ESpellNames.temporaltouch1.ToString()));
            AddRecipeToDictionary("neutral-tier2", new dravolor.src.system.recipes.oculus.grimoire.RecipeOculusGrimoireTier2Neutral(ESpellNames.temporaltouch2.ToString()));
            AddRecipeToDictionary("neutral-tier3", new dravolor.src.system.recipes.oculus.grimoire.RecipeOculusGrimoireTier3Neutral(ESpellNames.temporaltouch3.ToString()));

            AddRecipeToDictionary("dark-tier1", new dravolor.src.system.recipes.oculus.grimoire.RecipeOculusGrimoireTier1Dark(ESpellNames.windtouch1.ToString()));
            AddRecipeToDictionary("dark-tier2", new dravolor.src.system.recipes.oculus.grimoire.RecipeOculusGrimoireTier2Dark(ESpellNames.windtouch2.ToString()));
            AddRecipeToDictionary("dark-tier3", new dravolor.src.system.recipes.oculus.grimoire.RecipeOculusGrimoireTier3Dark(ESpellNames.windtouch3.ToString()));

            AddRecipeToDictionary("light-tier1", new dravolor.src.system.recipes.oculus.grimoire.RecipeOculusGrimoireTier1Light(ESpellNames.firetouch1.ToString()));
            AddRecipeToDictionary("light-tier2", new dravolor.src.system.recipes.oculus.grimoire.RecipeOculusGrimoireTier2Light(ESpellNames.firetouch2.ToString()));
            AddRecipeToDictionary("light-tier3", new dravolor.src.system.recipes.oculus.grimoire.RecipeOculusGrimoireTier3Light(ESpellNames.firetouch3.ToString()));
        }

        /// <summary>
        /// The first recipe registered under a name wins, and later duplicates are ignored. When
        /// the dictionary is null, nothing is added.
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

        #endregion

        #region additional functions
        /// <summary>
        /// Formats a duration given in seconds as a short text. Only the hours, minutes and seconds
        /// components of the TimeSpan are used, so whole days drop out; for example, 90000 seconds
        /// gives "1h 00m 00s".
        /// </summary>
        public string GetRemainingTime(EntityPlayer player, float maxduration)
        {
            // Retrieve the max duration from the scroll
            float maxDuration = maxduration; // Max duration retrieved from the scroll

            // Convert maxDuration from seconds to milliseconds
            float maxDurationInMilliseconds = maxDuration * 1000;

            // Check if the scroll's duration is active
            if (maxDurationInMilliseconds <= 0)
            {
                // Zero or negative durations all give "0s".
                return "0s"; // Return 0s if the duration is not active or showing an invalid time
            }

            // Convert the remaining time to a formatted string
            TimeSpan t = TimeSpan.FromMilliseconds(maxDurationInMilliseconds);

            if (t.Hours > 9) // 10 hours and up
            {
                // Ten hours or more prints a padded hour field, for example 45000 seconds gives
                // "12h 30m 00s".
                return $"{t.Hours:D2}h {t.Minutes:D2}m {t.Seconds:D2}s";
            }
            else if (t.Hours > 0)
            {
                // One to nine hours prints the hour without padding, for example 3725 seconds
                // gives "1h 02m 05s".
                return $"{t.Hours:D1}h {t.Minutes:D2}m {t.Seconds:D2}s";
            }
            else if (t.Minutes > 9) // 10 minutes and up
            {
                if (t.Seconds > 0)
                {
                    return $"{t.Minutes:D1}m {t.Seconds:D2}s";
                }
                else
                {
                    // Whole minutes drop the seconds field, for example 600 seconds gives "10m".
                    return $"{t.Minutes:D1}m";
                }
            }
            else if (t.Minutes > 0)
            {
                if (t.Seconds > 0)
                {
                    // For example, 65 seconds gives "1m 05s"; the ten-minute branch above produces
                    // the same layout.
                    return $"{t.Minutes:D1}m {t.Seconds:D2}s";
                }
                else
                {
                    return $"{t.Minutes:D1}m";
                }
            }
            else if (t.Seconds > 9) // 10 seconds and up
            {
                // Under a minute, only seconds are shown, for example 42 seconds gives "42s" and 7
                // seconds gives "7s".
                return $"{t.Seconds:D2}s";
            }
            else
            {
                return $"{t.Seconds:D1}s";
            }
        }
    }
    #endregion
}
