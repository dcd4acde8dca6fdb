/*
 * Adds client-side info text and kill rewards to creatures. When the local player's blended
 * clairvoyance stat exceeds 1, GetInfoText shows health in survival mode and then the creature's
 * elemental weaknesses, resistances and strengths. These are looked up by entity code path in the
 * static dictionaries of ModSystemElementalDamageModifiersRM. On death, unless the creature
 * suffocated in a devouring-void station, listed creature types roll one 1–99 value against a
 * per-type threshold to drop crystallized memories, and the threshold is doubled for players whose
 * magic-unlocked attribute is not true. Separately, a player kill gets a 1-in-200 roll that hands
 * off to RunAttemptToDropFamiliar, which picks a familiar variant matching the creature.
 */
namespace dravolor.src.common.entitybehavior;

using System;
using System.Linq;
using System.Text;
using dravolor.src.system.modsystems;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

public class EntityBehaviorElementalDamageModifiersRM : EntityBehavior
{
    /// <summary>
    /// PropertyName returns this value, so it is the code the engine uses to identify this
    /// behaviour.
    /// </summary>
    public static string NAME { get; } = "EntityBehaviorElementalDamageModifiersRM";
    /// <summary>
    /// Key of a bool in the killing player's WatchedAttributes; if the key is missing or false, the
    /// player counts as not having magic unlocked and drop thresholds are doubled.
    /// </summary>
    protected string IsMagicUnlockedTextOnly {get;} = "entitybehavior-player-ismagicunlocked_rm";
    public EntityBehaviorElementalDamageModifiersRM(Entity entity) : base(entity)
    {

    }
    public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
    {
        base.Initialize(properties, typeAttributes);
    }
    public override void GetInfoText(StringBuilder infotext)
    {
        base.GetInfoText(infotext);
        // Info text is built only on the client, because it depends on the local player's stats
        // and game mode.
        if (this.entity.Api.World.Side.IsServer())
        {
            return;
        }

        ICoreClientAPI ClientAPIIn = this.entity.Api as ICoreClientAPI;
        if (ClientAPIIn == null)
        {
            return;
        }
        else
        {
            // Reads the viewing player's blended clairvoyance stat; anything not above 1 hides all
            // extra lines, so only a positive boost unlocks the display.
            float NightSense = ClientAPIIn.World.Player.Entity.Stats.GetBlended("grantspassiveskillclairvoyance");
            if (NightSense <= 1)
            {
                return;
            }

            // May be null for entities without a health tree, in which case the health line is
            // simply skipped.
            ITreeAttribute HealthTree = this.entity.WatchedAttributes.GetTreeAttribute("health");
            // in survival mode, we dont received healt info, so we do that on our own
            if (ClientAPIIn.World.Player.WorldData.CurrentGameMode == EnumGameMode.Survival && HealthTree != null)
            {
                // Dead or zero-health creatures show a literal 0 instead of formatting the float.
                if (HealthTree.GetFloat("currenthealth", 0) <= 0)
                {
                    infotext.AppendLine(Lang.Get("dravolor:entityinfo-health", 0, HealthTree.GetFloat("maxhealth", 0).ToString("#")));
                }
                else
                {
                    // "#.##" keeps at most two decimals and "#" rounds max health to a whole
                    // number, e.g. 12.5 of 20 shows as "12.5" and "20".
                    infotext.AppendLine(Lang.Get("dravolor:entityinfo-health", HealthTree.GetFloat("currenthealth", 0).ToString("#.##"), HealthTree.GetFloat("maxhealth", 0).ToString("#")));
                }
            }

            StringBuilder MagicSB = new StringBuilder();
            // we append all of the element in order
            string strWeakness1 = "";
            string strWeakness2 = "";
            string strWeakness3 = "";
            if (ModSystemElementalDamageModifiersRM.ElementalWeaknessModifierDictionary1.ContainsKey(this.entity.Code.Path))
            {
                // The comparison uses the lower-cased enum name, so the dictionary's Element
                // strings are expected in lower case.
                if (!ModSystemElementalDamageModifiersRM.ElementalWeaknessModifierDictionary1[this.entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    strWeakness1 = ModSystemElementalDamageModifiersRM.ElementalWeaknessModifierDictionary1[this.entity.Code.Path].Element;
                    // Capitalises the first letter and adds a ", " separator so the three slots
                    // can simply be concatenated in order.
                    strWeakness1 = char.ToUpper(strWeakness1[0]) + strWeakness1.Substring(1) + ", ";
                }
            }
            if (ModSystemElementalDamageModifiersRM.ElementalWeaknessModifierDictionary2.ContainsKey(this.entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiersRM.ElementalWeaknessModifierDictionary2[this.entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    strWeakness2 = ModSystemElementalDamageModifiersRM.ElementalWeaknessModifierDictionary2[this.entity.Code.Path].Element;
                    strWeakness2 = char.ToUpper(strWeakness2[0]) + strWeakness2.Substring(1) + ", ";
                }
            }
            if (ModSystemElementalDamageModifiersRM.ElementalWeaknessModifierDictionary3.ContainsKey(this.entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiersRM.ElementalWeaknessModifierDictionary3[this.entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    strWeakness3 = ModSystemElementalDamageModifiersRM.ElementalWeaknessModifierDictionary3[this.entity.Code.Path].Element;
                    strWeakness3 = char.ToUpper(strWeakness3[0]) + strWeakness3.Substring(1) + ", ";
                }
            }

            // Example: fire in slot 1, nothing in slot 2 and water in slot 3 gives "Fire, Water,
            // ", and the trailing two characters are cut before display.
            string compiledWeakness = strWeakness1 + strWeakness2 + strWeakness3;
            if (!string.IsNullOrEmpty(compiledWeakness))
            {
                // All weaknesses share a single line, while resistances and strengths below get
                // one line per element.
                MagicSB.AppendLine(Lang.Get("dravolor:entityinfo-weakness", compiledWeakness.Substring(0, compiledWeakness.Length - 2)));
            }

            // we append all of the element in order
            string strResistance1 = "";
            string strResistance2 = "";
            string strResistance3 = "";
            // Resistances skip the joining step and append straight to MagicSB, one localised line
            // for each non-"none" slot, checked in slot order 1 to 3.
            if (ModSystemElementalDamageModifiersRM.ElementalResistanceModifierDictionary1.ContainsKey(this.entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiersRM.ElementalResistanceModifierDictionary1[this.entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    strResistance1 = ModSystemElementalDamageModifiersRM.ElementalResistanceModifierDictionary1[this.entity.Code.Path].Element;
                    MagicSB.AppendLine(Lang.Get("dravolor:entityinfo-resistance", char.ToUpper(strResistance1[0]) + strResistance1.Substring(1)));
                }
            }
            if (ModSystemElementalDamageModifiersRM.ElementalResistanceModifierDictionary2.ContainsKey(this.entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiersRM.ElementalResistanceModifierDictionary2[this.entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    strResistance2 = ModSystemElementalDamageModifiersRM.ElementalResistanceModifierDictionary2[this.entity.Code.Path].Element;
                    MagicSB.AppendLine(Lang.Get("dravolor:entityinfo-resistance", char.ToUpper(strResistance2[0]) + strResistance2.Substring(1)));
                }
            }
            if (ModSystemElementalDamageModifiersRM.ElementalResistanceModifierDictionary3.ContainsKey(this.entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiersRM.ElementalResistanceModifierDictionary3[this.entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    strResistance3 = ModSystemElementalDamageModifiersRM.ElementalResistanceModifierDictionary3[this.entity.Code.Path].Element;
                    MagicSB.AppendLine(Lang.Get("dravolor:entityinfo-resistance", char.ToUpper(strResistance3[0]) + strResistance3.Substring(1)));
                }
            }

            // we append all of the element in order
            string strStrength1 = "";
            string strStrength2 = "";
            string strStrength3 = "";
            // Strengths follow the same per-slot pattern as resistances, always after them, so the
            // shown order is weaknesses, resistances, strengths.
            if (ModSystemElementalDamageModifiersRM.ElementalStrengthModifierDictionary1.ContainsKey(this.entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiersRM.ElementalStrengthModifierDictionary1[this.entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    strStrength1 = ModSystemElementalDamageModifiersRM.ElementalStrengthModifierDictionary1[this.entity.Code.Path].Element;
                    MagicSB.AppendLine(Lang.Get("dravolor:entityinfo-strength", char.ToUpper(strStrength1[0]) + strStrength1.Substring(1)));
                }
            }
            if (ModSystemElementalDamageModifiersRM.ElementalStrengthModifierDictionary2.ContainsKey(this.entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiersRM.ElementalStrengthModifierDictionary2[this.entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    strStrength2 = ModSystemElementalDamageModifiersRM.ElementalStrengthModifierDictionary2[this.entity.Code.Path].Element;
                    MagicSB.AppendLine(Lang.Get("dravolor:entityinfo-strength", char.ToUpper(strStrength2[0]) + strStrength2.Substring(1)));
                }
            }
            if (ModSystemElementalDamageModifiersRM.ElementalStrengthModifierDictionary3.ContainsKey(this.entity.Code.Path))
            {
                if (!ModSystemElementalDamageModifiersRM.ElementalStrengthModifierDictionary3[this.entity.Code.Path].Element.Equals(EnumMagicElement.none.ToString().ToLower()))
                {
                    strStrength3 = ModSystemElementalDamageModifiersRM.ElementalStrengthModifierDictionary3[this.entity.Code.Path].Element;
                    MagicSB.AppendLine(Lang.Get("dravolor:entityinfo-strength", char.ToUpper(strStrength3[0]) + strStrength3.Substring(1)));
                }
            }

            // The blank separator line is added only when at least one elemental line exists, so
            // creatures with no entries add nothing after health.
            if (MagicSB.Length > 0)
            {
                infotext.AppendLine("");
                infotext.Append(MagicSB);
            }
        }
    }
    public override string PropertyName()
    {
        return NAME;
    }
    /// <summary>
    /// Passes damage through unchanged; no elemental modifier is applied here.
    /// </summary>
    public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
    {
        base.OnEntityReceiveDamage(damageSource, ref damage);
    }

    /// <summary>
    /// Ends in three stages: an early exit for devouring-void suffocation, the
    /// crystallized-memories roll for listed creature types, and the familiar roll for any player
    /// kill.
    /// </summary>
    public override void OnEntityDeath(DamageSource damageSourceForDeath)
    {
        // if cause of death is suffocation by a magicstationdevouringvoid-normal, we negate
        if (damageSourceForDeath != null)
        {
            if (damageSourceForDeath.Type == EnumDamageType.Suffocation)
            {
                if (damageSourceForDeath.SourceBlock != null)
                {
                    // Returning before base.OnEntityDeath also skips the base death handling and
                    // every drop roll below for creatures killed this way.
                    if (damageSourceForDeath.SourceBlock.Code.Path.Contains("magicstationdevouringvoid-normal-"))
                    {
                        return;
                    }
                }
            }
        }

        base.OnEntityDeath(damageSourceForDeath);
        if (damageSourceForDeath == null)
        {
            return;
        }

        Random randomDropChance1 = new Random();
        // Next(1, 100) excludes its upper bound, so both values fall in 1–99; only
        // RandomDropChance2 is compared against thresholds below.
        int randomDropChance = randomDropChance1.Next(1, 100);
        int RandomDropChance2 = randomDropChance1.Next(1, 100);       
        string this_enetity_code = this.entity.Code.Path;

        // Matches any code path containing one of the three prefixes; these creatures use the tier
        // thresholds further down.
        bool IsCriteria1Met = new[] { "drifter-", "shiver-", "bowtorn-" }.Any(this_enetity_code.Contains);
        bool IsCriteria2Met = this.entity.Code.Path.Contains("elementaldrone-");
        bool IsCriteria3Met = this.entity.Code.Path.Contains("elementalsentry-");
        bool IsCriteria4Met = this.entity.Code.Path.Contains("elementalravager-");
        // Creatures matching none of the four criteria skip straight to the familiar roll.
        if (IsCriteria1Met || IsCriteria2Met || IsCriteria3Met || IsCriteria4Met)
        {
            // This block rewards a player recorded as CauseEntity; the next block checks
            // SourceEntity with the same roll.
            if (damageSourceForDeath.CauseEntity != null && damageSourceForDeath.CauseEntity is EntityPlayer)
            {
                EntityPlayer AppliedChosenEntityPlayer = damageSourceForDeath.CauseEntity as EntityPlayer;
                if (AppliedChosenEntityPlayer != null)
                {
                    // Multiplier is 1 with magic unlocked and 2 otherwise, e.g. a sentry needs a
                    // roll of at most 3 (3 in 99) or at most 6 (6 in 99).
                    int MultipliedTimes = 1;
                    EntityPlayer playerPinned = (EntityPlayer)AppliedChosenEntityPlayer;
                    if (playerPinned.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && playerPinned.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == true)
                    {
                        MultipliedTimes = 1;
                    }
                    else
                    {
                        MultipliedTimes = 2;
                    }
                    // Elemental prefixes are tested before IsCriteria1Met, so a code path matching
                    // both uses the elemental threshold.
                    if (this_enetity_code.Contains("elementaldrone-"))
                    {
                        if (RandomDropChance2 <= 2 * MultipliedTimes)
                        {
                            DropItem();
                        }
                    }
                    else if (this_enetity_code.Contains("elementalsentry-"))
                    {
                        if (RandomDropChance2 <= 3 * MultipliedTimes)
                        {
                            DropItem();
                        }
                    }
                    else if (this_enetity_code.Contains("elementalravager-"))
                    {
                        if (RandomDropChance2 <= 5 * MultipliedTimes)
                        {
                            DropItem();
                        }
                    }
                    else if (IsCriteria1Met)
                    {
                        // Tiers are tested in this order and the first substring found wins, so a
                        // path containing both "-normal" and a later tier uses the "-normal"
                        // threshold.
                        if (this.entity.Code.Path.Contains("-normal"))
                        {
                            if (RandomDropChance2 <= 2 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                        else if (this.entity.Code.Path.Contains("-deep"))
                        {
                            if (RandomDropChance2 <= 3 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                        else if (this.entity.Code.Path.Contains("-tainted"))
                        {
                            if (RandomDropChance2 <= 4 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                        else if (this.entity.Code.Path.Contains("-corrupt"))
                        {
                            if (RandomDropChance2 <= 5 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                        else if (this.entity.Code.Path.Contains("-nightmare"))
                        {
                            if (RandomDropChance2 <= 6 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                        else if (this.entity.Code.Path.Contains("-double-headed"))
                        {
                            // The highest tier: 20 of 99 with magic unlocked, 40 of 99 without.
                            if (RandomDropChance2 <= 20 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                    }
                }
            }

            // Evaluated separately from the CauseEntity block, using the same RandomDropChance2
            // and the same thresholds.
            if (damageSourceForDeath.SourceEntity != null && damageSourceForDeath.SourceEntity is EntityPlayer && damageSourceForDeath.SourceEntity != damageSourceForDeath.CauseEntity)
            {
                EntityPlayer AppliedChosenEntityPlayer = damageSourceForDeath.SourceEntity as EntityPlayer;
                if (AppliedChosenEntityPlayer != null)
                {
                    int MultipliedTimes = 1;
                    EntityPlayer playerPinned = (EntityPlayer)AppliedChosenEntityPlayer;
                    if (playerPinned.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && playerPinned.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == true)
                    {
                        MultipliedTimes = 1;
                    }
                    else
                    {
                        MultipliedTimes = 2;
                    }
                    // Same threshold table as the CauseEntity block; both must be changed together
                    // to keep the odds consistent.
                    if (this_enetity_code.Contains("elementaldrone-"))
                    {
                        if (RandomDropChance2 <= 2 * MultipliedTimes)
                        {
                            DropItem();
                        }
                    }
                    else if (this_enetity_code.Contains("elementalsentry-"))
                    {
                        if (RandomDropChance2 <= 3 * MultipliedTimes)
                        {
                            DropItem();
                        }
                    }
                    else if (this_enetity_code.Contains("elementalravager-"))
                    {
                        if (RandomDropChance2 <= 5 * MultipliedTimes)
                        {
                            DropItem();
                        }
                    }
                    else if (IsCriteria1Met)
                    {
                        if (this.entity.Code.Path.Contains("-normal"))
                        {
                            if (RandomDropChance2 <= 2 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                        else if (this.entity.Code.Path.Contains("-deep"))
                        {
                            if (RandomDropChance2 <= 3 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                        else if (this.entity.Code.Path.Contains("-tainted"))
                        {
                            if (RandomDropChance2 <= 4 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                        else if (this.entity.Code.Path.Contains("-corrupt"))
                        {
                            if (RandomDropChance2 <= 5 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                        else if (this.entity.Code.Path.Contains("-nightmare"))
                        {
                            if (RandomDropChance2 <= 6 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                        else if (this.entity.Code.Path.Contains("-double-headed"))
                        {
                            if (RandomDropChance2 <= 20 * MultipliedTimes)
                            {
                                DropItem();
                            }
                        }
                    }
                }
            }
        }

        // Accepts either a player CauseEntity or a damage source of type Player, so kills the
        // elemental blocks ignore can still reach this roll.
        if ((damageSourceForDeath.CauseEntity != null && damageSourceForDeath.CauseEntity is EntityPlayer) || damageSourceForDeath.Source.Equals(EnumDamageSource.Player))
        {
            // World.Rand.Next(1, 201) yields 1–200 and only 1 passes, a 1-in-200 chance that
            // applies to every creature type, not just the listed ones.
            int RandFamiliars = this.entity.World.Rand.Next(1, 201);
            if (RandFamiliars <= 1)
            {
                RunAttemptToDropFamiliar();
            }
        }
    }

    /// <summary>
    /// Only defers to the base tick; this behaviour keeps no per-tick state.
    /// </summary>
    public override void OnGameTick(float deltaTime)
    {
        base.OnGameTick(deltaTime);
    }


    /// <summary>
    /// Spawns one crystallized memories item at the dead entity's position; callers decide whether
    /// the roll succeeded.
    /// </summary>
    protected void DropItem()
    {
        ItemStack ItemStackToSpawn = new ItemStack(this.entity.World.GetItem(new AssetLocation("dravolor:crystallizedmemories")), 1);
        this.entity.World.SpawnItemEntity(ItemStackToSpawn, this.entity.Pos.XYZ, null);
    }

    protected void RunAttemptToDropFamiliar()
    {
        // Next(1, 5) picks a variant number from 1 to 4, appended as the final "-N" suffix of the
        // familiar item code.
        int randomInt = this.entity.World.Rand.Next(1, 5);
        foreach (var CreatureEntry in DravoLor.NamesForUnlockedPets)
        {
            // Drops the last two characters of each key to get a stem; for a key ending in "-2"
            // this leaves the part before the dash.
            string ProcessedCreatureString = CreatureEntry.Key.Substring(0, CreatureEntry.Key.Length - 2);
            // Substring matching means the first entry whose stem appears anywhere in the code
            // path is used, and break stops further matches.
            if (this.entity.Code.Path.Contains(ProcessedCreatureString))
            {
                AttemptToDropFamiliar(ProcessedCreatureString + "-" + randomInt.ToString());
                break;
            }
        }
    }

    /// <summary>
    /// Builds the item code "dravolor:itementityfamiliar-" plus the stem and variant passed
    /// in, and spawns one at the entity's position.
    /// </summary>
    protected void AttemptToDropFamiliar(string creatureIn)
    {
        ItemStack AppliedStackToDrop = new ItemStack(this.entity.World.GetItem(new AssetLocation("dravolor:itementityfamiliar-" + creatureIn)), 1);
        if (AppliedStackToDrop != null)
        {
            this.entity.World.SpawnItemEntity(AppliedStackToDrop, this.entity.Pos.XYZ, null);
        }
    }
}
