/*
 * Builds the item class for spell grimoires: stats are loaded by spell type when the item loads,
 * and a tooltip is built from them for the player holding it. The spell type is the item's "type"
 * variant; OnLoaded looks it up in DravoLor.FullSpellDictionary, copies its values into the item's
 * properties and sets a repair cost by tier. GetHeldItemInfo reloads those values, lets attributes
 * on the held stack override them, and appends lines only once the player's magic-unlocked flag is
 * set. OnCreatedByCrafting adds durability when the output comes from a recipe whose name contains
 * "repair".
 */
using System.Text;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Util;

namespace dravolor.src.common.item
{
    /// <summary>
    /// One instance exists per grimoire item type, so the properties below are shared by every
    /// stack of that type, not stored per stack.
    /// </summary>
    public class ItemGrimoireRM:Item
    {
        public static string NAME { get; } = "ItemGrimoireRM";
        /// <summary>
        /// Holds the client API, or null when OnLoaded receives a server API and the cast fails;
        /// the tooltip code reads the local player through it.
        /// </summary>
        private ICoreClientAPI capi;
        /// <summary>
        /// Created in OnLoaded, so it is null until the item has loaded. The tooltip shows modified
        /// mana cost, cast time, duration, damage and stats through it, keyed by the spell name.
        /// </summary>
        public SpellcastingModifierSystemRM SpellcastingModifiersRM;
        /// <summary>
        /// School and EssenceType are stored as the enum names as strings, so the tooltip can
        /// capitalise them directly.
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
        /// Durability restored by one repair craft. It keeps the constructor's 5 unless OnLoaded
        /// finds a tier of 1 or more.
        /// </summary>
        private int RepairCost { get; set; }
        private int MaxDurabilityAmount { get; set; }

        /// <summary>
        /// Defaults apply to any variant the spell dictionary does not know: school and essence
        /// "none", every number zero, and both flags false.
        /// </summary>
        public ItemGrimoireRM()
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
            RepairCost = 5;
            MaxDurabilityAmount = 100;
        }

        /// <summary>
        /// Runs once per item type at load, after the base class has loaded, so Variant is
        /// available for the lookup.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            capi = api as ICoreClientAPI;
            // All eleven values come from a single dictionary entry; a missing key leaves every
            // constructor default in place.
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

            // Higher tiers get smaller repairs, checked from the top down so the first bound that
            // matches wins. Tier 4 or above gives 2, 3 gives 4, 2 gives 8 and 1 gives 16. Tier 0
            // or a negative tier keeps 5.
            if (Tier >= 4)
            {
                RepairCost = 2;
            }
            else if (Tier >= 3)
            {
                RepairCost = 4;
            }
            else if (Tier >= 2)
            {
                RepairCost = 8;
            }
            else if (Tier >= 1)
            {
                RepairCost = 16;
            }

            // A new modifier system is made each time the item loads, replacing any earlier one.
            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
        }

        /// <summary>
        /// Grimoire lines are added before the base item info. If the player has no magic-unlocked
        /// attribute at all, only the base info is shown.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string code = inSlot.Itemstack.Collectible.FirstCodePart();
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                // The attribute exists but is false: a single "beyond comprehension" line replaces
                // all spell details.
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    // Reloads the dictionary values on each tooltip build. Without this, overrides
                    // from one stack's attributes below would stay on the shared item instance and
                    // show on the next stack shown.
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

                    // Each attribute on the stack, when present, replaces the matching value for
                    // this tooltip. Tier, school and essence type have no per-stack override.
                    if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-manacost_rm"))
                    {
                        ManaCost = inSlot.Itemstack.Attributes.GetInt("itemstack-attribute-grimoire-manacost_rm");
                    }
                    if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-casttime_rm"))
                    {
                        CastTime = inSlot.Itemstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm");
                    }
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
                    if (inSlot.Itemstack.Attributes.HasAttribute("itemstack-attribute-grimoire-haselementalvariants_rm"))
                    {
                        HasElementalVariants = inSlot.Itemstack.Attributes.GetBool("itemstack-attribute-grimoire-haselementalvariants_rm");
                    }

                    // The header, a blank line, then the spell description in light blue. The
                    // description key is built from the item's second code part.
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire"));
                    dsc.AppendLine(Lang.Get(" "));
                    // The second code part is the spell name. It drives the description key and
                    // the handbook link checks further down.
                    string text = inSlot.Itemstack.Collectible.FirstCodePart(1);
                    dsc.AppendLine("<font color=\"#99c9f9\">" + Lang.Get("dravolor:tooltip-item-grimoire-description") + " " + Lang.Get("dravolor:spell-description-" + text) + "</font>");
                    dsc.AppendLine(Lang.Get(" "));
                    // A tier of zero or less gets no tier line.
                    if (Tier > 0)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-magictier", Tier));
                    }

                    // EssenceType and School must not be empty here, since their first character
                    // is read directly before being upper-cased. For example "evocation" is shown
                    // as "Evocation".
                    string essenceTypeName = char.ToUpper(EssenceType[0]) + EssenceType.Substring(1);
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-essencetype", essenceTypeName));
                    string schoolName = char.ToUpper(School[0]) + School.Substring(1);
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-spellschool", schoolName));

                    dsc.AppendLine(Lang.Get(" "));

                    // The local ManaCost only decides whether a line appears. For most spells the
                    // number shown comes from the modifier system, not from this field.
                    if (ManaCost > 0)
                    {
                        // The two giftofthemage variants show the raw ManaCost, skipping any
                        // modification.
                        if (Variant["type"].Equals(ESpellNames.giftofthemage1.ToString()) ||
                            Variant["type"].Equals(ESpellNames.giftofthemage2.ToString()))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-manacost", ManaCost));
                        }
                        else
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-manacost", SpellcastingModifiersRM.GetModifiedManaCost(capi.World.Player.Entity, FirstCodePart(1), 1, "", "", "#")));
                        }
                    }

                    // Lifetap spells show their Damage value as a health cost instead of damage.
                    // The damage branch below excludes them, so the value appears only once.
                    if (inSlot.Itemstack.Collectible.LastCodePart().Contains("lifetap"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-healthcost", Damage));
                    }
                    // As with mana, the local CastTime, Duration and Damage only decide whether a
                    // line is shown. The value displayed is the modifier system's result for this
                    // spell name.
                    if (CastTime > 0)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-casttime", SpellcastingModifiersRM.GetModifiedCastTime(capi.World.Player.Entity, FirstCodePart(1))));
                    }
                    if (Duration > 0)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-duration", SpellcastingModifiersRM.GetModifiedDuration(capi.World.Player.Entity, FirstCodePart(1))));
                    }
                    if (Damage > 0 && !inSlot.Itemstack.Collectible.LastCodePart().Contains("lifetap"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-damage", SpellcastingModifiersRM.GetModifiedDamage(capi.World.Player.Entity, FirstCodePart(1))));
                    }
                    // The stats line depends on which substring the item's last code part
                    // contains. The checks run in order and the first match wins. Anything matched
                    // by none of them falls through to the generic line.
                    if (Stats > 0)
                    {
                        if (inSlot.Itemstack.Collectible.LastCodePart().Contains("intellect"))
                        {
                            // Intellect, and hydratefarmland below, show Stats as a whole
                            // percentage. For example 0.25 becomes (int)25.0, shown as 25.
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
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-fertilize", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1, "+", "%", "#")));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("nourishingaura"))
                        {
                            // Nourishingaura passes the same 100 and "%" as the generic branch,
                            // but with "-" in place of "+".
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
                            // Regeneration keeps up to two decimals. For example 1.5 is formatted
                            // as "1.5" and 2.0 as "2".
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
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-whisperingvoid"));
                        }
                        else if (inSlot.Itemstack.Collectible.LastCodePart().Contains("sacrifice"))
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats-sacrifice", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 1, "+", "mp", "#")));
                        }
                        else
                        {
                            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-stats", SpellcastingModifiersRM.GetModifiedStats(capi.World.Player.Entity, FirstCodePart(1), 100, "+", "%", "#")));
                        }
                    }
                    
                    // This compares by exact float value, so the range line appears for any range
                    // other than the default picking range, including zero.
                    if (Range > GlobalConstants.DefaultPickingRange || Range < GlobalConstants.DefaultPickingRange)
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-range", Range));
                    }

                    if (EffectsOtherClosePlayers)
                    {
                        // The count passed to the effects-other-players text is always 2.
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers",2));
                    }

                    // Intellect adds an extra note after a blank line. It does not depend on
                    // EffectsOtherClosePlayers.
                    if (inSlot.Itemstack.Collectible.LastCodePart().Contains("intellect"))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-grimoire-effectsothercloseplayers-intellect"));
                    }



                    // handbook info
                    if(text.Equals(ESpellNames.animateobject1.ToString()) || text.Equals(ESpellNames.animateobject2.ToString()))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine("Effects the following items:<br> • <a href=\"handbooksearch://summoned item\">Summoned items</a>");
                    }
                    // Every summoning spell shown here gets links to both Animate Object
                    // grimoires. The check above links the Animate Object spells to the
                    // summoned-item search.
                    if (text.Equals(ESpellNames.summonobjectbag1.ToString()) || text.Equals(ESpellNames.summonobjectfood1.ToString()) || text.Equals(ESpellNames.summonobjectfood2.ToString()) 
                        || text.Equals(ESpellNames.summonerssoul1.ToString()) || text.Equals(ESpellNames.summonerssoul2.ToString()) || text.Equals(ESpellNames.summonobjectknife1.ToString()) || text.Equals(ESpellNames.summonobjectknife2.ToString())
                        || text.Equals(ESpellNames.summonobjectpickaxe1.ToString()) || text.Equals(ESpellNames.summonobjectpickaxe2.ToString()) || text.Equals(ESpellNames.summonobjectaxe1.ToString()) || text.Equals(ESpellNames.summonobjectaxe2.ToString())
                        || text.Equals(ESpellNames.summonobjectshovel1.ToString()) || text.Equals(ESpellNames.summonobjectshovel2.ToString()) || text.Equals(ESpellNames.summonobjecthoe1.ToString()) || text.Equals(ESpellNames.summonobjecthoe2.ToString())
                        || text.Equals(ESpellNames.summonobjectsaw1.ToString()) || text.Equals(ESpellNames.summonobjectsaw2.ToString()) || text.Equals(ESpellNames.summonobjectweapon1.ToString()) || text.Equals(ESpellNames.summonobjectweapon2.ToString()) 
                        || text.Equals(ESpellNames.summonobjectweaponfire1.ToString()) || text.Equals(ESpellNames.summonobjectweaponwater1.ToString())|| text.Equals(ESpellNames.summonobjectweaponwind1.ToString())|| text.Equals(ESpellNames.summonobjectweaponearth1.ToString())
                        || text.Equals(ESpellNames.summonobjectweaponlightning1.ToString()) || text.Equals(ESpellNames.summonobjectweaponfrost1.ToString()) || text.Equals(ESpellNames.summonobjectweaponnature1.ToString())|| text.Equals(ESpellNames.summonobjectweaponarcane1.ToString())
                        || text.Equals(ESpellNames.summonobjectultimateweaponfire1.ToString()) || text.Equals(ESpellNames.summonobjectultimateweaponwater1.ToString()) || text.Equals(ESpellNames.summonobjectultimateweaponwind1.ToString())|| text.Equals(ESpellNames.summonobjectultimateweaponearth1.ToString())
                        || text.Equals(ESpellNames.summonobjectultimateweaponlightning1.ToString()) || text.Equals(ESpellNames.summonobjectultimateweaponfrost1.ToString()) || text.Equals(ESpellNames.summonobjectultimateweaponnature1.ToString()) || text.Equals(ESpellNames.summonobjectultimateweaponarcane1.ToString()))
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine("The resulting 'summoned object' item can be effected by:<br> • <a href=\"handbook://item-dravolor:grimoire-animateobject1\">Animate Object I</a><br> • <a href=\"handbook://item-dravolor:grimoire-animateobject2\">Animate Object II</a>");
                    }

                    // If any of the eight blended duration or damage modifiers on the player
                    // differs from the neutral 1, a note says the current attunement is changing
                    // this spell.
                    if (capi.World.Player.Entity.Stats.GetBlended("genericmodifierduration") != 1f || capi.World.Player.Entity.Stats.GetBlended("lightbuffdurationmodifier") != 1f
                    || capi.World.Player.Entity.Stats.GetBlended("neutralbuffdurationmodifier") != 1f || capi.World.Player.Entity.Stats.GetBlended("darkbuffdurationmodifier") != 1f
                    || capi.World.Player.Entity.Stats.GetBlended("genericmodifierdamage") != 1f || capi.World.Player.Entity.Stats.GetBlended("lightattackdamagemodifier") != 1f 
                    || capi.World.Player.Entity.Stats.GetBlended("neutralattackdamagemodifier") != 1f || capi.World.Player.Entity.Stats.GetBlended("darkattackdamagemodifier") != 1f)
                    {
                        dsc.AppendLine(Lang.Get(" "));
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-currentessenceattunementiseffectingthisspell"));
                    }
                    dsc.AppendLine(Lang.Get(" "));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                }
            }

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// The base handling runs first. Durability is then changed only for real crafts, since a
        /// DummySlot output returns early, and only for recipes whose name path contains "repair".
        /// </summary>
        public override void OnCreatedByCrafting(ItemSlot[] inSlots, ItemSlot outputSlot, IRecipeBase byRecipe)
        {
            base.OnCreatedByCrafting(inSlots, outputSlot, byRecipe);

            if (outputSlot is DummySlot)
            {
                return;
            }

            if (!byRecipe.Name.Path.Contains("repair"))
            {
                return;
            }

            // Nothing changes when the stack is already at or above max durability.
            int durability = outputSlot.Itemstack.Collectible.GetRemainingDurability(outputSlot.Itemstack);
            int max = GetMaxDurability(outputSlot.Itemstack);
            if (durability < max)
            {
                // The sum is compared with max first. For example at tier 1, 90 + 16 = 106 is more
                // than 100, so the else branch caps it at max. At tier 4, 90 + 2 = 92, so 2 is
                // added.
                int repairedDurability = durability + RepairCost;
                if (repairedDurability <= max)
                {
                    // This adds to the stored "durability" attribute rather than to the local durability. The two
                    // agree only while the attribute holds the remaining durability.
                    outputSlot.Itemstack.Attributes.SetInt("durability", RepairCost + outputSlot.Itemstack.Attributes.GetInt("durability"));
                }
                else
                {
                    // Sets the attribute straight to max, so a repair never goes past full
                    // durability.
                    outputSlot.Itemstack.Attributes.SetInt("durability", max);
                }
            }
        }

        public override string GetHeldItemName(ItemStack itemStack)
        {
            return base.GetHeldItemName(itemStack);
        }
    }
}
