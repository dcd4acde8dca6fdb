/*
 * Holds the add-on's shared lookup tables as static fields of one partial ModSystem class, so
 * every instance and every other part of the class reads and writes the same objects. Four tables
 * map each ESpellNames value to a SpellResearchDefinition that names its school and the concepts
 * it needs. UnderstandingPrerequisites links each concept to the concepts it depends on, so the
 * full need behind a spell is its listed concepts plus everything reachable through those links.
 * SpellBuffStats gives signed stat values per spell, keyed by name strings. The spell, recipe,
 * meditation, pet-name and gateway stores all start empty and hold content only after later
 * writes.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.magicsystem;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.spells;
using SpellBase = dravolor.src.system.abstracts.SpellBase;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
        // Disabled spells dictionary
        public static Dictionary<string, bool> DisabledSpellStatusDictionary = new Dictionary<string, bool>() {
        };

        // full spell dictionary
        public static Dictionary<string, SpellBase> FullSpellDictionary = new Dictionary<string, SpellBase>() {
        };

        // Subspell dictionary
        public static Dictionary<string, SpellBase> SubSpellDictionaryTier1Light = new Dictionary<string, SpellBase>() { };
        /// <summary>
        /// There are nine parallel stores, one for each pairing of tier 1, 2 or 3 with Light,
        /// Neutral or Dark. Each maps a string key to a SpellBase and is empty when the class is
        /// first initialized. The key type is string and no comparer is passed, so lookups use the
        /// default ordinal, case-sensitive comparison: "Fireball1" and "fireball1" are different
        /// keys. Nothing in these fields ties a tier or alignment to the entries they hold. That
        /// sorting depends entirely on which dictionary a writer chooses.
        /// </summary>
        public static Dictionary<string, SpellBase> SubSpellDictionaryTier1Neutral = new Dictionary<string, SpellBase>() { };
        /// <summary>
        /// To find a spell identified by an ESpellNames value, the caller has to turn the enum into
        /// a string the same way it was turned when stored. ESpellNames.fireball1.ToString() yields
        /// "fireball1", the member name, and SpellBuffStats builds its keys with the same
        /// conversion. Renaming an enum member therefore changes every key built from it through
        /// ToString, while a key written out as a literal keeps the old spelling.
        /// </summary>
        public static Dictionary<string, SpellBase> SubSpellDictionaryTier1Dark = new Dictionary<string, SpellBase>() { };

        /// <summary>
        /// Each of these stores is its own Dictionary object, separate from FullSpellDictionary and
        /// from the other tiers. Putting an entry into one does not put it into any other, and
        /// removing it from one leaves the others unchanged. A rule such as "a tiered entry must
        /// also appear in the full dictionary" or "an entry belongs to exactly one tier" has to be
        /// kept by the code that writes to them. These declarations enforce nothing of the kind.
        /// </summary>
        public static Dictionary<string, SpellBase> SubSpellDictionaryTier2Light = new Dictionary<string, SpellBase>() { };
        /// <summary>
        /// Writes behave differently depending on the call used. Add throws ArgumentException when
        /// the key is already present. Assignment through the indexer replaces the earlier
        /// SpellBase under that key without notice. TryAdd returns false and keeps the existing
        /// value. The choice decides whether a second registration under the same name fails
        /// loudly, overwrites the first, or is ignored.
        /// </summary>
        public static Dictionary<string, SpellBase> SubSpellDictionaryTier2Neutral = new Dictionary<string, SpellBase>() { };
        /// <summary>
        /// These fields are static but not readonly, so the reference itself can be replaced. Code
        /// that reads the field after a reassignment sees the new dictionary. Code that kept a
        /// reference to the old one goes on reading and writing that old object, and the two then
        /// drift apart. Clearing the existing dictionary in place keeps every holder pointed at the
        /// same object.
        /// </summary>
        public static Dictionary<string, SpellBase> SubSpellDictionaryTier2Dark = new Dictionary<string, SpellBase>() { };

        /// <summary>
        /// Adding a new key to a dictionary while a foreach over that same dictionary is running
        /// makes the enumerator throw InvalidOperationException on its next step. Code that has to
        /// add tier 3 entries during a scan should gather them first, for example into a list, and
        /// write them after the loop ends.
        /// </summary>
        public static Dictionary<string, SpellBase> SubSpellDictionaryTier3Light = new Dictionary<string, SpellBase>() { };
        /// <summary>
        /// Every one of these stores has Count zero until something writes to it. For an absent
        /// key, including any key on an empty dictionary, the indexer throws KeyNotFoundException.
        /// TryGetValue instead returns false and sets its out value to null, the default for this
        /// reference-typed value. A caller that may run before the stores are filled needs the Try
        /// form or a ContainsKey check.
        /// </summary>
        public static Dictionary<string, SpellBase> SubSpellDictionaryTier3Neutral = new Dictionary<string, SpellBase>() { };
        /// <summary>
        /// Add, the indexer and TryGetValue all reject a null key with ArgumentNullException, so a
        /// spell name must be non-null before it is used here. A null SpellBase value, by contrast,
        /// is accepted and stored like any other value. A successful lookup therefore does not by
        /// itself prove that a usable spell object came back.
        /// </summary>
        public static Dictionary<string, SpellBase> SubSpellDictionaryTier3Dark = new Dictionary<string, SpellBase>() { };

        // Recipes
        public static Dictionary<string, OculusRecipes> OculusRecipes = new Dictionary<string, OculusRecipes>();
        /// <summary>
        /// This field has exactly the name of its element type, and the same holds for
        /// OculusRecipes and ThaumicFoundryRecipes. In expressions inside this class, including its
        /// other partial parts, the bare name binds to the static field, so
        /// ArclightFurnaceRecipes.Count is the dictionary's count. The type's own static members
        /// can then be reached only through a namespace-qualified name. In type positions, such as
        /// the generic argument on this line, the same name still resolves to the type.
        /// </summary>
        public static Dictionary<string, ArclightFurnaceRecipes> ArclightFurnaceRecipes = new Dictionary<string, ArclightFurnaceRecipes>();
        /// <summary>
        /// Like the other recipe stores, this one starts with no entries and no preset capacity and
        /// grows as entries are written. Its string keys compare ordinally and case-sensitively. Of
        /// the stores that follow, MeditationInsightResearch maps strings to ints, and an unseen
        /// key is absent rather than zero, so reading it through the indexer throws instead of
        /// yielding 0. FullGatewayDictionary is keyed by BlockPos objects, and a lookup relies on
        /// the hash computed when the key was inserted. A position object must not be changed while
        /// it serves as a key.
        /// </summary>
        public static Dictionary<string, ThaumicFoundryRecipes> ThaumicFoundryRecipes = new Dictionary<string, ThaumicFoundryRecipes>();

        // Misc
        public static Dictionary<string, int> MeditationInsightResearch = new Dictionary<string, int>();

        // Pet options dict
        public static Dictionary<string, string> NamesForUnlockedPets = new Dictionary<string, string>();

        // Gateway inventories by position
        public static Dictionary<BlockPos, InventoryGeneric> FullGatewayDictionary = new Dictionary<BlockPos, InventoryGeneric>();

        // Magical research dictionaries
        public static Dictionary<ESpellNames, SpellResearchDefinition> EvocationResearchDefinitions = new()
        {
            { ESpellNames.temporaltouch1, new(ESpellNames.temporaltouch1, ESpellSchool.Evocation, [EMagicalUnderstanding.Temporal, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.temporaltouch2, new(ESpellNames.temporaltouch2, ESpellSchool.Evocation, [EMagicalUnderstanding.Temporal, EMagicalUnderstanding.Emanation, EMagicalUnderstanding.Force]) },
            { ESpellNames.temporaltouch3, new(ESpellNames.temporaltouch3, ESpellSchool.Evocation, [EMagicalUnderstanding.TemporalMastery, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.firetouch1, new(ESpellNames.firetouch1, ESpellSchool.Evocation, [EMagicalUnderstanding.Fire, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.firetouch2, new(ESpellNames.firetouch2, ESpellSchool.Evocation, [EMagicalUnderstanding.Fire, EMagicalUnderstanding.Emanation, EMagicalUnderstanding.Force]) },
            { ESpellNames.firetouch3, new(ESpellNames.firetouch3, ESpellSchool.Evocation, [EMagicalUnderstanding.FireMastery, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.watertouch1, new(ESpellNames.watertouch1, ESpellSchool.Evocation, [EMagicalUnderstanding.Water, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.watertouch2, new(ESpellNames.watertouch2, ESpellSchool.Evocation, [EMagicalUnderstanding.Water, EMagicalUnderstanding.Emanation, EMagicalUnderstanding.Force]) },
            { ESpellNames.watertouch3, new(ESpellNames.watertouch3, ESpellSchool.Evocation, [EMagicalUnderstanding.WaterMastery, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.windtouch1, new(ESpellNames.windtouch1, ESpellSchool.Evocation, [EMagicalUnderstanding.Wind, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.windtouch2, new(ESpellNames.windtouch2, ESpellSchool.Evocation, [EMagicalUnderstanding.Wind, EMagicalUnderstanding.Emanation, EMagicalUnderstanding.Force]) },
            { ESpellNames.windtouch3, new(ESpellNames.windtouch3, ESpellSchool.Evocation, [EMagicalUnderstanding.WindMastery, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.earthtouch1, new(ESpellNames.earthtouch1, ESpellSchool.Evocation, [EMagicalUnderstanding.Earth, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.earthtouch2, new(ESpellNames.earthtouch2, ESpellSchool.Evocation, [EMagicalUnderstanding.Earth, EMagicalUnderstanding.Emanation, EMagicalUnderstanding.Force]) },
            { ESpellNames.earthtouch3, new(ESpellNames.earthtouch3, ESpellSchool.Evocation, [EMagicalUnderstanding.EarthMastery, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.lightningtouch1, new(ESpellNames.lightningtouch1, ESpellSchool.Evocation, [EMagicalUnderstanding.Lightning, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.lightningtouch2, new(ESpellNames.lightningtouch2, ESpellSchool.Evocation, [EMagicalUnderstanding.Lightning, EMagicalUnderstanding.Emanation, EMagicalUnderstanding.Force]) },
            { ESpellNames.lightningtouch3, new(ESpellNames.lightningtouch3, ESpellSchool.Evocation, [EMagicalUnderstanding.LightningMastery, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.frosttouch1, new(ESpellNames.frosttouch1, ESpellSchool.Evocation, [EMagicalUnderstanding.Frost, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.frosttouch2, new(ESpellNames.frosttouch2, ESpellSchool.Evocation, [EMagicalUnderstanding.Frost, EMagicalUnderstanding.Emanation, EMagicalUnderstanding.Force]) },
            { ESpellNames.frosttouch3, new(ESpellNames.frosttouch3, ESpellSchool.Evocation, [EMagicalUnderstanding.FrostMastery, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.naturetouch1, new(ESpellNames.naturetouch1, ESpellSchool.Evocation, [EMagicalUnderstanding.Nature, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.naturetouch2, new(ESpellNames.naturetouch2, ESpellSchool.Evocation, [EMagicalUnderstanding.Nature, EMagicalUnderstanding.Emanation, EMagicalUnderstanding.Force]) },
            { ESpellNames.naturetouch3, new(ESpellNames.naturetouch3, ESpellSchool.Evocation, [EMagicalUnderstanding.NatureMastery, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.arcanetouch1, new(ESpellNames.arcanetouch1, ESpellSchool.Evocation, [EMagicalUnderstanding.Arcane, EMagicalUnderstanding.Emanation]) },
            { ESpellNames.arcanetouch2, new(ESpellNames.arcanetouch2, ESpellSchool.Evocation, [EMagicalUnderstanding.Arcane, EMagicalUnderstanding.Emanation, EMagicalUnderstanding.Force]) },
            { ESpellNames.arcanetouch3, new(ESpellNames.arcanetouch3, ESpellSchool.Evocation, [EMagicalUnderstanding.ArcaneMastery, EMagicalUnderstanding.Emanation]) },

            { ESpellNames.ignite1, new(ESpellNames.ignite1, ESpellSchool.Evocation, [EMagicalUnderstanding.Fire, EMagicalUnderstanding.Combustion]) },
            { ESpellNames.ignite2, new(ESpellNames.ignite2, ESpellSchool.Evocation, [EMagicalUnderstanding.Fire, EMagicalUnderstanding.Combustion, EMagicalUnderstanding.Force]) },
            { ESpellNames.ignite3, new(ESpellNames.ignite3, ESpellSchool.Evocation, [EMagicalUnderstanding.FireMastery, EMagicalUnderstanding.Combustion]) },
            { ESpellNames.corpseexplosion1, new(ESpellNames.corpseexplosion1, ESpellSchool.Evocation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Death, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.corpseexplosion2, new(ESpellNames.corpseexplosion2, ESpellSchool.Evocation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Death, EMagicalUnderstanding.Expansion, EMagicalUnderstanding.Transformation, EMagicalUnderstanding.Force]) },
            { ESpellNames.daze1, new(ESpellNames.daze1, ESpellSchool.Evocation, [EMagicalUnderstanding.Mind, EMagicalUnderstanding.Force]) },
            { ESpellNames.delirium1, new(ESpellNames.delirium1, ESpellSchool.Evocation, [EMagicalUnderstanding.Mind, EMagicalUnderstanding.Force, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.fear1, new(ESpellNames.fear1, ESpellSchool.Evocation, [EMagicalUnderstanding.Mind, EMagicalUnderstanding.Death, EMagicalUnderstanding.Force]) },
            { ESpellNames.terror1, new(ESpellNames.terror1, ESpellSchool.Evocation, [EMagicalUnderstanding.Mind, EMagicalUnderstanding.Death, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.root1, new(ESpellNames.root1, ESpellSchool.Evocation, [EMagicalUnderstanding.Motion, EMagicalUnderstanding.Binding]) },
            { ESpellNames.immobilize1, new(ESpellNames.immobilize1, ESpellSchool.Evocation, [EMagicalUnderstanding.Motion, EMagicalUnderstanding.Binding, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.shockwave1, new(ESpellNames.shockwave1, ESpellSchool.Evocation, [EMagicalUnderstanding.Motion, EMagicalUnderstanding.Force, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.slow1, new(ESpellNames.slow1, ESpellSchool.Evocation, [EMagicalUnderstanding.Motion, EMagicalUnderstanding.Binding]) },
            { ESpellNames.spikeshield1, new(ESpellNames.spikeshield1, ESpellSchool.Evocation, [EMagicalUnderstanding.Protection, EMagicalUnderstanding.Force]) },
            { ESpellNames.spikeshield2, new(ESpellNames.spikeshield2, ESpellSchool.Evocation, [EMagicalUnderstanding.Protection, EMagicalUnderstanding.Force, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.gravitywell1, new(ESpellNames.gravitywell1, ESpellSchool.Evocation, [EMagicalUnderstanding.Gravity, EMagicalUnderstanding.Concentration]) },

            { ESpellNames.cataclysm1, new(ESpellNames.cataclysm1, ESpellSchool.Evocation, [EMagicalUnderstanding.ElementalMastery, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.rustnova1, new(ESpellNames.rustnova1, ESpellSchool.Evocation, [EMagicalUnderstanding.Temporal, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.rustnova2, new(ESpellNames.rustnova2, ESpellSchool.Evocation, [EMagicalUnderstanding.TemporalMastery, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.incinerate1, new(ESpellNames.incinerate1, ESpellSchool.Evocation, [EMagicalUnderstanding.Fire, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.incinerate2, new(ESpellNames.incinerate2, ESpellSchool.Evocation, [EMagicalUnderstanding.FireMastery, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.tidalwave1, new(ESpellNames.tidalwave1, ESpellSchool.Evocation, [EMagicalUnderstanding.Water, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.tidalwave2, new(ESpellNames.tidalwave2, ESpellSchool.Evocation, [EMagicalUnderstanding.WaterMastery, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.whirlwind1, new(ESpellNames.whirlwind1, ESpellSchool.Evocation, [EMagicalUnderstanding.Wind, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.whirlwind2, new(ESpellNames.whirlwind2, ESpellSchool.Evocation, [EMagicalUnderstanding.WindMastery, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.rockslide1, new(ESpellNames.rockslide1, ESpellSchool.Evocation, [EMagicalUnderstanding.Earth, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.rockslide2, new(ESpellNames.rockslide2, ESpellSchool.Evocation, [EMagicalUnderstanding.EarthMastery, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.electrocute1, new(ESpellNames.electrocute1, ESpellSchool.Evocation, [EMagicalUnderstanding.Lightning, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.electrocute2, new(ESpellNames.electrocute2, ESpellSchool.Evocation, [EMagicalUnderstanding.LightningMastery, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.icestrike1, new(ESpellNames.icestrike1, ESpellSchool.Evocation, [EMagicalUnderstanding.Frost, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.icestrike2, new(ESpellNames.icestrike2, ESpellSchool.Evocation, [EMagicalUnderstanding.FrostMastery, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.verdantsurge1, new(ESpellNames.verdantsurge1, ESpellSchool.Evocation, [EMagicalUnderstanding.Nature, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.verdantsurge2, new(ESpellNames.verdantsurge2, ESpellSchool.Evocation, [EMagicalUnderstanding.NatureMastery, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.arcaneexplosion1, new(ESpellNames.arcaneexplosion1, ESpellSchool.Evocation, [EMagicalUnderstanding.Arcane, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.arcaneexplosion2, new(ESpellNames.arcaneexplosion2, ESpellSchool.Evocation, [EMagicalUnderstanding.ArcaneMastery, EMagicalUnderstanding.Expansion]) },

            { ESpellNames.rustorb1, new(ESpellNames.rustorb1, ESpellSchool.Evocation, [EMagicalUnderstanding.Temporal, EMagicalUnderstanding.Projection]) },
            { ESpellNames.rustorb2, new(ESpellNames.rustorb2, ESpellSchool.Evocation, [EMagicalUnderstanding.TemporalMastery, EMagicalUnderstanding.Projection]) },
            { ESpellNames.fireball1, new(ESpellNames.fireball1, ESpellSchool.Evocation, [EMagicalUnderstanding.Fire, EMagicalUnderstanding.Projection]) },
            { ESpellNames.fireball2, new(ESpellNames.fireball2, ESpellSchool.Evocation, [EMagicalUnderstanding.FireMastery, EMagicalUnderstanding.Projection]) },
            { ESpellNames.aquaburst1, new(ESpellNames.aquaburst1, ESpellSchool.Evocation, [EMagicalUnderstanding.Water, EMagicalUnderstanding.Projection]) },
            { ESpellNames.aquaburst2, new(ESpellNames.aquaburst2, ESpellSchool.Evocation, [EMagicalUnderstanding.WaterMastery, EMagicalUnderstanding.Projection]) },
            { ESpellNames.aeroblast1, new(ESpellNames.aeroblast1, ESpellSchool.Evocation, [EMagicalUnderstanding.Wind, EMagicalUnderstanding.Projection]) },
            { ESpellNames.aeroblast2, new(ESpellNames.aeroblast2, ESpellSchool.Evocation, [EMagicalUnderstanding.WindMastery, EMagicalUnderstanding.Projection]) },
            { ESpellNames.stonefist1, new(ESpellNames.stonefist1, ESpellSchool.Evocation, [EMagicalUnderstanding.Earth, EMagicalUnderstanding.Projection]) },
            { ESpellNames.stonefist2, new(ESpellNames.stonefist2, ESpellSchool.Evocation, [EMagicalUnderstanding.EarthMastery, EMagicalUnderstanding.Projection]) },
            { ESpellNames.thunderbolt1, new(ESpellNames.thunderbolt1, ESpellSchool.Evocation, [EMagicalUnderstanding.Lightning, EMagicalUnderstanding.Projection]) },
            { ESpellNames.thunderbolt2, new(ESpellNames.thunderbolt2, ESpellSchool.Evocation, [EMagicalUnderstanding.LightningMastery, EMagicalUnderstanding.Projection]) },
            { ESpellNames.coldsnap1, new(ESpellNames.coldsnap1, ESpellSchool.Evocation, [EMagicalUnderstanding.Frost, EMagicalUnderstanding.Projection]) },
            { ESpellNames.coldsnap2, new(ESpellNames.coldsnap2, ESpellSchool.Evocation, [EMagicalUnderstanding.FrostMastery, EMagicalUnderstanding.Projection]) },
            { ESpellNames.wealdburst1, new(ESpellNames.wealdburst1, ESpellSchool.Evocation, [EMagicalUnderstanding.Nature, EMagicalUnderstanding.Projection]) },
            { ESpellNames.wealdburst2, new(ESpellNames.wealdburst2, ESpellSchool.Evocation, [EMagicalUnderstanding.NatureMastery, EMagicalUnderstanding.Projection]) },
            { ESpellNames.shadowbolt1, new(ESpellNames.shadowbolt1, ESpellSchool.Evocation, [EMagicalUnderstanding.Arcane, EMagicalUnderstanding.Projection]) },
            { ESpellNames.shadowbolt2, new(ESpellNames.shadowbolt2, ESpellSchool.Evocation, [EMagicalUnderstanding.ArcaneMastery, EMagicalUnderstanding.Projection]) },
            { ESpellNames.voidpulse1, new(ESpellNames.voidpulse1, ESpellSchool.Evocation, [EMagicalUnderstanding.TemporalMastery, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.inferno1, new(ESpellNames.inferno1, ESpellSchool.Evocation, [EMagicalUnderstanding.FireMastery, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.torrent1, new(ESpellNames.torrent1, ESpellSchool.Evocation, [EMagicalUnderstanding.WaterMastery, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.cyclone1, new(ESpellNames.cyclone1, ESpellSchool.Evocation, [EMagicalUnderstanding.WindMastery, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.earthquake1, new(ESpellNames.earthquake1, ESpellSchool.Evocation, [EMagicalUnderstanding.EarthMastery, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.staticshock1, new(ESpellNames.staticshock1, ESpellSchool.Evocation, [EMagicalUnderstanding.LightningMastery, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.frostbite1, new(ESpellNames.frostbite1, ESpellSchool.Evocation, [EMagicalUnderstanding.FrostMastery, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.sylvanwrath1, new(ESpellNames.sylvanwrath1, ESpellSchool.Evocation, [EMagicalUnderstanding.NatureMastery, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.arcanesurge1, new(ESpellNames.arcanesurge1, ESpellSchool.Evocation, [EMagicalUnderstanding.ArcaneMastery, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Expansion]) },
        };

        /// <summary>
        /// Alteration entries have the same shape as the Evocation table above. Each key is an
        /// ESpellNames value that the definition's first argument repeats, so the key and that
        /// argument must be changed together. Lists vary in length: reap1 needs only Harvest, while
        /// swiftness2 names five concepts. The listed concepts are only the direct requirements.
        /// For growth1, which lists Life and Growth, Life brings Body and Restoration, Body brings
        /// Animal, and Growth brings Harvest, so six concepts stand behind it. Nothing here stops
        /// one spell name from appearing in two school tables.
        /// </summary>
        public static Dictionary<ESpellNames, SpellResearchDefinition> AlterationResearchDefinitions = new()
        {
            { ESpellNames.befriendanimal1, new(ESpellNames.befriendanimal1, ESpellSchool.Alteration, [EMagicalUnderstanding.Animal, EMagicalUnderstanding.Mind]) },
            { ESpellNames.befriendanimal2, new(ESpellNames.befriendanimal2, ESpellSchool.Alteration, [EMagicalUnderstanding.Animal, EMagicalUnderstanding.Mind, EMagicalUnderstanding.Binding]) },
            { ESpellNames.befriendanimal3, new(ESpellNames.befriendanimal3, ESpellSchool.Alteration, [EMagicalUnderstanding.Animal, EMagicalUnderstanding.Mind, EMagicalUnderstanding.Life]) },
            { ESpellNames.dig1, new(ESpellNames.dig1, ESpellSchool.Alteration, [EMagicalUnderstanding.Earth, EMagicalUnderstanding.Transformation]) },
            { ESpellNames.dig2, new(ESpellNames.dig2, ESpellSchool.Alteration, [EMagicalUnderstanding.Earth, EMagicalUnderstanding.Force, EMagicalUnderstanding.Transformation]) },
            { ESpellNames.dig3, new(ESpellNames.dig3, ESpellSchool.Alteration, [EMagicalUnderstanding.EarthMastery, EMagicalUnderstanding.Transformation]) },
            { ESpellNames.fertilize1, new(ESpellNames.fertilize1, ESpellSchool.Alteration, [EMagicalUnderstanding.Nature, EMagicalUnderstanding.Sustenance]) },
            { ESpellNames.fertilize2, new(ESpellNames.fertilize2, ESpellSchool.Alteration, [EMagicalUnderstanding.Nature, EMagicalUnderstanding.Decay, EMagicalUnderstanding.Sustenance]) },
            { ESpellNames.fertilize3, new(ESpellNames.fertilize3, ESpellSchool.Alteration, [EMagicalUnderstanding.NatureMastery, EMagicalUnderstanding.Decay, EMagicalUnderstanding.Sustenance]) },
            { ESpellNames.growth1, new(ESpellNames.growth1, ESpellSchool.Alteration, [EMagicalUnderstanding.Life, EMagicalUnderstanding.Growth]) },
            { ESpellNames.growth2, new(ESpellNames.growth2, ESpellSchool.Alteration, [EMagicalUnderstanding.Nature, EMagicalUnderstanding.Life, EMagicalUnderstanding.Growth]) },
            { ESpellNames.growth3, new(ESpellNames.growth3, ESpellSchool.Alteration, [EMagicalUnderstanding.NatureMastery, EMagicalUnderstanding.Life, EMagicalUnderstanding.Growth]) },
            { ESpellNames.hydration1, new(ESpellNames.hydration1, ESpellSchool.Alteration, [EMagicalUnderstanding.Water, EMagicalUnderstanding.Sustenance]) },
            { ESpellNames.reap1, new(ESpellNames.reap1, ESpellSchool.Alteration, [EMagicalUnderstanding.Harvest]) },
            { ESpellNames.reap2, new(ESpellNames.reap2, ESpellSchool.Alteration, [EMagicalUnderstanding.Nature, EMagicalUnderstanding.Harvest]) },
            { ESpellNames.reap3, new(ESpellNames.reap3, ESpellSchool.Alteration, [EMagicalUnderstanding.NatureMastery, EMagicalUnderstanding.Harvest]) },
            { ESpellNames.mendobject1, new(ESpellNames.mendobject1, ESpellSchool.Alteration, [EMagicalUnderstanding.Repair, EMagicalUnderstanding.Transformation]) },
            { ESpellNames.preservation1, new(ESpellNames.preservation1, ESpellSchool.Alteration, [EMagicalUnderstanding.Preservation, EMagicalUnderstanding.Sustenance]) },
            { ESpellNames.agility1, new(ESpellNames.agility1, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Direction]) },
            { ESpellNames.agility2, new(ESpellNames.agility2, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Direction, EMagicalUnderstanding.Motion]) },
            { ESpellNames.breed1, new(ESpellNames.breed1, ESpellSchool.Alteration, [EMagicalUnderstanding.Animal, EMagicalUnderstanding.Life]) },
            { ESpellNames.butcher1, new(ESpellNames.butcher1, ESpellSchool.Alteration, [EMagicalUnderstanding.Animal, EMagicalUnderstanding.Harvest]) },
            { ESpellNames.butcher2, new(ESpellNames.butcher2, ESpellSchool.Alteration, [EMagicalUnderstanding.Animal, EMagicalUnderstanding.Harvest, EMagicalUnderstanding.Fortune]) },
            { ESpellNames.equilibrium1, new(ESpellNames.equilibrium1, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Fire, EMagicalUnderstanding.Frost]) },
            { ESpellNames.equilibrium2, new(ESpellNames.equilibrium2, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Fire, EMagicalUnderstanding.Frost, EMagicalUnderstanding.Preservation]) },
            { ESpellNames.excavation1, new(ESpellNames.excavation1, ESpellSchool.Alteration, [EMagicalUnderstanding.Earth, EMagicalUnderstanding.Body, EMagicalUnderstanding.Motion]) },
            { ESpellNames.excavation2, new(ESpellNames.excavation2, ESpellSchool.Alteration, [EMagicalUnderstanding.Earth, EMagicalUnderstanding.Body, EMagicalUnderstanding.Motion, EMagicalUnderstanding.Transformation]) },
            { ESpellNames.flashheal1, new(ESpellNames.flashheal1, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Life]) },
            { ESpellNames.flashheal2, new(ESpellNames.flashheal2, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Life, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.regeneration1, new(ESpellNames.regeneration1, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Restoration]) },
            { ESpellNames.regeneration2, new(ESpellNames.regeneration2, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Restoration, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.healingsurge1, new(ESpellNames.healingsurge1, ESpellSchool.Alteration, [EMagicalUnderstanding.Life, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Force, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.revive1, new(ESpellNames.revive1, ESpellSchool.Alteration, [EMagicalUnderstanding.Life, EMagicalUnderstanding.Death, EMagicalUnderstanding.Animation]) },
            { ESpellNames.intellect1, new(ESpellNames.intellect1, ESpellSchool.Alteration, [EMagicalUnderstanding.Mind, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.intellect2, new(ESpellNames.intellect2, ESpellSchool.Alteration, [EMagicalUnderstanding.Mind, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Preservation, EMagicalUnderstanding.Space]) },
            { ESpellNames.judgement1, new(ESpellNames.judgement1, ESpellSchool.Alteration, [EMagicalUnderstanding.Illumination, EMagicalUnderstanding.Projection]) },
            { ESpellNames.judgement2, new(ESpellNames.judgement2, ESpellSchool.Alteration, [EMagicalUnderstanding.Illumination, EMagicalUnderstanding.Projection, EMagicalUnderstanding.Force, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.nightvision1, new(ESpellNames.nightvision1, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Illumination, EMagicalUnderstanding.Mechanism]) },
            { ESpellNames.nourishingaura1, new(ESpellNames.nourishingaura1, ESpellSchool.Alteration, [EMagicalUnderstanding.Sustenance, EMagicalUnderstanding.Body]) },
            { ESpellNames.nourishingaura2, new(ESpellNames.nourishingaura2, ESpellSchool.Alteration, [EMagicalUnderstanding.Sustenance, EMagicalUnderstanding.Body, EMagicalUnderstanding.Mind]) },
            { ESpellNames.plunder1, new(ESpellNames.plunder1, ESpellSchool.Alteration, [EMagicalUnderstanding.Duplication, EMagicalUnderstanding.Harvest]) },
            { ESpellNames.plunder2, new(ESpellNames.plunder2, ESpellSchool.Alteration, [EMagicalUnderstanding.Duplication, EMagicalUnderstanding.Harvest, EMagicalUnderstanding.Fortune]) },
            { ESpellNames.prosperity1, new(ESpellNames.prosperity1, ESpellSchool.Alteration, [EMagicalUnderstanding.EarthMastery, EMagicalUnderstanding.Transformation, EMagicalUnderstanding.Fortune]) },
            { ESpellNames.rapidshot1, new(ESpellNames.rapidshot1, ESpellSchool.Alteration, [EMagicalUnderstanding.Weapon, EMagicalUnderstanding.Motion]) },
            { ESpellNames.rapidshot2, new(ESpellNames.rapidshot2, ESpellSchool.Alteration, [EMagicalUnderstanding.Weapon, EMagicalUnderstanding.Motion, EMagicalUnderstanding.Force]) },
            { ESpellNames.silentsteps1, new(ESpellNames.silentsteps1, ESpellSchool.Alteration, [EMagicalUnderstanding.Concealment, EMagicalUnderstanding.Body]) },
            { ESpellNames.silentsteps2, new(ESpellNames.silentsteps2, ESpellSchool.Alteration, [EMagicalUnderstanding.Concealment, EMagicalUnderstanding.Body, EMagicalUnderstanding.Motion]) },
            { ESpellNames.stoneskin1, new(ESpellNames.stoneskin1, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Protection, EMagicalUnderstanding.Earth]) },
            { ESpellNames.stoneskin2, new(ESpellNames.stoneskin2, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Protection, EMagicalUnderstanding.EarthMastery, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.strengthen1, new(ESpellNames.strengthen1, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Force]) },
            { ESpellNames.strengthen2, new(ESpellNames.strengthen2, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Force, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.swiftness1, new(ESpellNames.swiftness1, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Motion]) },
            { ESpellNames.swiftness2, new(ESpellNames.swiftness2, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Motion, EMagicalUnderstanding.Force, EMagicalUnderstanding.Concentration, EMagicalUnderstanding.Space]) },
            { ESpellNames.temperance1, new(ESpellNames.temperance1, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Life, EMagicalUnderstanding.Transformation, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.tinkerer1, new(ESpellNames.tinkerer1, ESpellSchool.Alteration, [EMagicalUnderstanding.Mechanism, EMagicalUnderstanding.Repair]) },
            { ESpellNames.tinkerer2, new(ESpellNames.tinkerer2, ESpellSchool.Alteration, [EMagicalUnderstanding.Mechanism, EMagicalUnderstanding.Repair, EMagicalUnderstanding.Mind, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.polymorph1, new(ESpellNames.polymorph1, ESpellSchool.Alteration, [EMagicalUnderstanding.Animal, EMagicalUnderstanding.Transformation, EMagicalUnderstanding.Preservation]) },
            { ESpellNames.soaringleap1, new(ESpellNames.soaringleap1, ESpellSchool.Alteration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Force, EMagicalUnderstanding.Motion, EMagicalUnderstanding.Space]) },
            { ESpellNames.arcanesight1, new(ESpellNames.arcanesight1, ESpellSchool.Alteration, [EMagicalUnderstanding.ArcaneMastery, EMagicalUnderstanding.Mind, EMagicalUnderstanding.Space]) },
        };

        /// <summary>
        /// This table holds the Incantation spells, keyed by ESpellNames like the other research
        /// tables. A collection initializer adds its entries through Dictionary.Add. Listing the
        /// same key twice in any of these tables therefore throws ArgumentException while the
        /// static fields are being set up. That error surfaces as a TypeInitializationException the
        /// first time the class is touched. truenorth1 depends on Direction alone, which has no
        /// entry in UnderstandingPrerequisites and so has nothing behind it. telekinesis3 lists
        /// Direction, Motion, Force and Concentration, and Concentration adds Projection and
        /// Emanation, giving six concepts in all.
        /// </summary>
        public static Dictionary<ESpellNames, SpellResearchDefinition> IncantationResearchDefinitions = new()
        {
            { ESpellNames.telekinesis1, new(ESpellNames.telekinesis1, ESpellSchool.Incantation, [EMagicalUnderstanding.Direction, EMagicalUnderstanding.Motion]) },
            { ESpellNames.telekinesis2, new(ESpellNames.telekinesis2, ESpellSchool.Incantation, [EMagicalUnderstanding.Direction, EMagicalUnderstanding.Motion, EMagicalUnderstanding.Force]) },
            { ESpellNames.telekinesis3, new(ESpellNames.telekinesis3, ESpellSchool.Incantation, [EMagicalUnderstanding.Direction, EMagicalUnderstanding.Motion, EMagicalUnderstanding.Force, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.truenorth1, new(ESpellNames.truenorth1, ESpellSchool.Incantation, [EMagicalUnderstanding.Direction]) },
            { ESpellNames.detectrift1, new(ESpellNames.detectrift1, ESpellSchool.Incantation, [EMagicalUnderstanding.Direction, EMagicalUnderstanding.Temporal, EMagicalUnderstanding.Body]) },
            { ESpellNames.prise1, new(ESpellNames.prise1, ESpellSchool.Incantation, [EMagicalUnderstanding.Mechanism, EMagicalUnderstanding.Transference, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.bindaffinity1, new(ESpellNames.bindaffinity1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Space, EMagicalUnderstanding.Binding]) },
            { ESpellNames.blink1, new(ESpellNames.blink1, ESpellSchool.Incantation, [EMagicalUnderstanding.Space, EMagicalUnderstanding.Transference]) },
            { ESpellNames.dispel1, new(ESpellNames.dispel1, ESpellSchool.Incantation, [EMagicalUnderstanding.Transformation, EMagicalUnderstanding.Restoration, EMagicalUnderstanding.Decay]) },
            { ESpellNames.dispel2, new(ESpellNames.dispel2, ESpellSchool.Incantation, [EMagicalUnderstanding.Transformation, EMagicalUnderstanding.Restoration, EMagicalUnderstanding.Decay, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.endlessbreath1, new(ESpellNames.endlessbreath1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.WaterMastery, EMagicalUnderstanding.Preservation]) },
            { ESpellNames.featherfall1, new(ESpellNames.featherfall1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Gravity, EMagicalUnderstanding.Protection]) },
            { ESpellNames.giftofthemage1, new(ESpellNames.giftofthemage1, ESpellSchool.Incantation, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Transference, EMagicalUnderstanding.Arcane]) },
            { ESpellNames.giftofthemage2, new(ESpellNames.giftofthemage2, ESpellSchool.Incantation, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Transference, EMagicalUnderstanding.ArcaneMastery, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.lavawalking1, new(ESpellNames.lavawalking1, ESpellSchool.Incantation, [EMagicalUnderstanding.FireMastery, EMagicalUnderstanding.Protection, EMagicalUnderstanding.Motion]) },
            { ESpellNames.markofthezephyr1, new(ESpellNames.markofthezephyr1, ESpellSchool.Incantation, [EMagicalUnderstanding.WindMastery, EMagicalUnderstanding.Motion]) },
            { ESpellNames.resistelements1, new(ESpellNames.resistelements1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistelements2, new(ESpellNames.resistelements2, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Protection, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.resistfire1, new(ESpellNames.resistfire1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Fire, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistfire2, new(ESpellNames.resistfire2, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.FireMastery, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistwater1, new(ESpellNames.resistwater1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Water, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistwater2, new(ESpellNames.resistwater2, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.WaterMastery, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistwind1, new(ESpellNames.resistwind1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Wind, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistwind2, new(ESpellNames.resistwind2, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.WindMastery, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistearth1, new(ESpellNames.resistearth1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Earth, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistearth2, new(ESpellNames.resistearth2, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.EarthMastery, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistlightning1, new(ESpellNames.resistlightning1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Lightning, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistlightning2, new(ESpellNames.resistlightning2, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.LightningMastery, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistfrost1, new(ESpellNames.resistfrost1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Frost, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistfrost2, new(ESpellNames.resistfrost2, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.FrostMastery, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistnature1, new(ESpellNames.resistnature1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Nature, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistnature2, new(ESpellNames.resistnature2, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.NatureMastery, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistarcane1, new(ESpellNames.resistarcane1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Arcane, EMagicalUnderstanding.Protection]) },
            { ESpellNames.resistarcane2, new(ESpellNames.resistarcane2, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.ArcaneMastery, EMagicalUnderstanding.Protection]) },
            { ESpellNames.siphon1, new(ESpellNames.siphon1, ESpellSchool.Incantation, [EMagicalUnderstanding.Temporal, EMagicalUnderstanding.Transference]) },
            { ESpellNames.siphon2, new(ESpellNames.siphon2, ESpellSchool.Incantation, [EMagicalUnderstanding.Temporal, EMagicalUnderstanding.Transference, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.shadowstep1, new(ESpellNames.shadowstep1, ESpellSchool.Incantation, [EMagicalUnderstanding.Space, EMagicalUnderstanding.Transference, EMagicalUnderstanding.Concealment]) },
            { ESpellNames.surfaceascent1, new(ESpellNames.surfaceascent1, ESpellSchool.Incantation, [EMagicalUnderstanding.Space, EMagicalUnderstanding.Direction, EMagicalUnderstanding.Transference]) },
            { ESpellNames.surfaceascent2, new(ESpellNames.surfaceascent2, ESpellSchool.Incantation, [EMagicalUnderstanding.Space, EMagicalUnderstanding.Direction, EMagicalUnderstanding.Transference, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.temporalfunnel1, new(ESpellNames.temporalfunnel1, ESpellSchool.Incantation, [EMagicalUnderstanding.Temporal, EMagicalUnderstanding.Emanation, EMagicalUnderstanding.Transference]) },
            { ESpellNames.temporalfunnel2, new(ESpellNames.temporalfunnel2, ESpellSchool.Incantation, [EMagicalUnderstanding.Temporal, EMagicalUnderstanding.Emanation, EMagicalUnderstanding.Transference, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.waterwalking1, new(ESpellNames.waterwalking1, ESpellSchool.Incantation, [EMagicalUnderstanding.WaterMastery, EMagicalUnderstanding.Protection, EMagicalUnderstanding.Motion]) },
            { ESpellNames.fly1, new(ESpellNames.fly1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Motion, EMagicalUnderstanding.Gravity, EMagicalUnderstanding.Space]) },
            { ESpellNames.riftwalker1, new(ESpellNames.riftwalker1, ESpellSchool.Incantation, [EMagicalUnderstanding.Space, EMagicalUnderstanding.Transference]) },
            { ESpellNames.sacrifice1, new(ESpellNames.sacrifice1, ESpellSchool.Incantation, [EMagicalUnderstanding.Death, EMagicalUnderstanding.Transference, EMagicalUnderstanding.ArcaneMastery]) },
            { ESpellNames.tiderunner1, new(ESpellNames.tiderunner1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.WaterMastery, EMagicalUnderstanding.Motion]) },
            { ESpellNames.wallstrider1, new(ESpellNames.wallstrider1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Motion, EMagicalUnderstanding.Gravity]) },
            { ESpellNames.whisperingvoid1, new(ESpellNames.whisperingvoid1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Mind, EMagicalUnderstanding.Binding, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.wraithwalk1, new(ESpellNames.wraithwalk1, ESpellSchool.Incantation, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Motion, EMagicalUnderstanding.Gravity, EMagicalUnderstanding.Space, EMagicalUnderstanding.Concealment]) },
        };

        /// <summary>
        /// This table holds the Conjuration spells. Summons pair Manifestation with at least one
        /// more concept, and the second level usually adds Concentration or swaps an element for
        /// its Mastery form. The elemental weapon rows differ only in the element.
        /// summonobjectweaponfire1 lists Manifestation, Weapon and Fire, and because Weapon needs
        /// Mechanism, its full set is four concepts. summonobjectultimateweaponfire1 replaces Fire
        /// with FireMastery, which needs Fire, so its full set grows to five. A Mastery concept
        /// used here brings in its base concept only if UnderstandingPrerequisites has an entry for
        /// it.
        /// </summary>
        public static Dictionary<ESpellNames, SpellResearchDefinition> ConjurationResearchDefinitions = new()
        {
            { ESpellNames.barrier1, new(ESpellNames.barrier1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Protection]) },
            { ESpellNames.barrier2, new(ESpellNames.barrier2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Protection, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.corpseswap1, new(ESpellNames.corpseswap1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Death, EMagicalUnderstanding.Transference]) },
            { ESpellNames.runeofexplosion1, new(ESpellNames.runeofexplosion1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Force, EMagicalUnderstanding.Expansion]) },
            { ESpellNames.runeofexplosion2, new(ESpellNames.runeofexplosion2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Force, EMagicalUnderstanding.Expansion, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.summoncorpse1, new(ESpellNames.summoncorpse1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Death, EMagicalUnderstanding.Transference]) },
            { ESpellNames.summonlight1, new(ESpellNames.summonlight1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Projection, EMagicalUnderstanding.Illumination]) },
            { ESpellNames.summonlight2, new(ESpellNames.summonlight2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Projection, EMagicalUnderstanding.Illumination, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.summonobjectaxe1, new(ESpellNames.summonobjectaxe1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Nature]) },
            { ESpellNames.summonobjectaxe2, new(ESpellNames.summonobjectaxe2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.NatureMastery, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.summonobjectbag1, new(ESpellNames.summonobjectbag1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Space]) },
            { ESpellNames.summonobjectfood1, new(ESpellNames.summonobjectfood1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Sustenance]) },
            { ESpellNames.summonobjectfood2, new(ESpellNames.summonobjectfood2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Sustenance, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.summonobjecthoe1, new(ESpellNames.summonobjecthoe1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Harvest]) },
            { ESpellNames.summonobjecthoe2, new(ESpellNames.summonobjecthoe2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Harvest, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.summonobjectknife1, new(ESpellNames.summonobjectknife1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Mechanism]) },
            { ESpellNames.summonobjectknife2, new(ESpellNames.summonobjectknife2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Mechanism, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.summonobjectpickaxe1, new(ESpellNames.summonobjectpickaxe1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Earth]) },
            { ESpellNames.summonobjectpickaxe2, new(ESpellNames.summonobjectpickaxe2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.EarthMastery, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.summonobjectsaw1, new(ESpellNames.summonobjectsaw1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Mechanism, EMagicalUnderstanding.Nature]) },
            { ESpellNames.summonobjectsaw2, new(ESpellNames.summonobjectsaw2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Mechanism, EMagicalUnderstanding.NatureMastery, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.summonobjectshovel1, new(ESpellNames.summonobjectshovel1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Harvest, EMagicalUnderstanding.Earth]) },
            { ESpellNames.summonobjectshovel2, new(ESpellNames.summonobjectshovel2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Harvest, EMagicalUnderstanding.EarthMastery, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.summonobjectweapon1, new(ESpellNames.summonobjectweapon1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon]) },
            { ESpellNames.summonobjectweapon2, new(ESpellNames.summonobjectweapon2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.Concentration]) },
            { ESpellNames.summonobjectarrow1, new(ESpellNames.summonobjectarrow1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Wind]) },
            { ESpellNames.summonobjectweaponfire1, new(ESpellNames.summonobjectweaponfire1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.Fire]) },
            { ESpellNames.summonobjectweaponwater1, new(ESpellNames.summonobjectweaponwater1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.Water]) },
            { ESpellNames.summonobjectweaponwind1, new(ESpellNames.summonobjectweaponwind1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.Wind]) },
            { ESpellNames.summonobjectweaponearth1, new(ESpellNames.summonobjectweaponearth1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.Earth]) },
            { ESpellNames.summonobjectweaponlightning1, new(ESpellNames.summonobjectweaponlightning1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.Lightning]) },
            { ESpellNames.summonobjectweaponfrost1, new(ESpellNames.summonobjectweaponfrost1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.Frost]) },
            { ESpellNames.summonobjectweaponnature1, new(ESpellNames.summonobjectweaponnature1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.Nature]) },
            { ESpellNames.summonobjectweaponarcane1, new(ESpellNames.summonobjectweaponarcane1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.Arcane]) },
            { ESpellNames.summonobjectultimateweaponfire1, new(ESpellNames.summonobjectultimateweaponfire1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.FireMastery]) },
            { ESpellNames.summonobjectultimateweaponwater1, new(ESpellNames.summonobjectultimateweaponwater1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.WaterMastery]) },
            { ESpellNames.summonobjectultimateweaponwind1, new(ESpellNames.summonobjectultimateweaponwind1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.WindMastery]) },
            { ESpellNames.summonobjectultimateweaponearth1, new(ESpellNames.summonobjectultimateweaponearth1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.EarthMastery]) },
            { ESpellNames.summonobjectultimateweaponlightning1, new(ESpellNames.summonobjectultimateweaponlightning1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.LightningMastery]) },
            { ESpellNames.summonobjectultimateweaponfrost1, new(ESpellNames.summonobjectultimateweaponfrost1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.FrostMastery]) },
            { ESpellNames.summonobjectultimateweaponnature1, new(ESpellNames.summonobjectultimateweaponnature1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.NatureMastery]) },
            { ESpellNames.summonobjectultimateweaponarcane1, new(ESpellNames.summonobjectultimateweaponarcane1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Weapon, EMagicalUnderstanding.ArcaneMastery]) },
            { ESpellNames.summonerssoul1, new(ESpellNames.summonerssoul1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Restoration]) },
            { ESpellNames.summonerssoul2, new(ESpellNames.summonerssoul2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Restoration, EMagicalUnderstanding.Life]) },
            { ESpellNames.animateobject1, new(ESpellNames.animateobject1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Animation]) },
            { ESpellNames.animateobject2, new(ESpellNames.animateobject2, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Animation, EMagicalUnderstanding.Life]) },
            { ESpellNames.duplicate1, new(ESpellNames.duplicate1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Duplication]) },
            { ESpellNames.summonportal1, new(ESpellNames.summonportal1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Space, EMagicalUnderstanding.Transference]) },
            { ESpellNames.summonvoidvault1, new(ESpellNames.summonvoidvault1, ESpellSchool.Conjuration, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Space, EMagicalUnderstanding.Binding]) },
        };

        /// <summary>
        /// This table maps a concept to the concepts it directly depends on. A concept with no
        /// entry, such as Emanation, Direction, Animal or Manifestation, has no prerequisites.
        /// Looking one up through the indexer throws KeyNotFoundException, so TryGetValue is needed
        /// to tell "no prerequisites" apart from an error. As written, the links contain no cycle
        /// and chains are at most three links deep. For example, Fortune leads to Mind, then Body,
        /// then Animal, and also to TemporalMastery and then Temporal. ElementalMastery pulls in
        /// nine Mastery concepts plus their nine bases, so cataclysm1 needs twenty-two concepts in
        /// all.
        /// </summary>
        public static Dictionary<EMagicalUnderstanding, EMagicalUnderstanding[]> UnderstandingPrerequisites = new()
        {
            { EMagicalUnderstanding.TemporalMastery, [EMagicalUnderstanding.Temporal] },
            { EMagicalUnderstanding.FireMastery, [EMagicalUnderstanding.Fire] },
            { EMagicalUnderstanding.WaterMastery, [EMagicalUnderstanding.Water] },
            { EMagicalUnderstanding.WindMastery, [EMagicalUnderstanding.Wind] },
            { EMagicalUnderstanding.EarthMastery, [EMagicalUnderstanding.Earth] },
            { EMagicalUnderstanding.LightningMastery, [EMagicalUnderstanding.Lightning] },
            { EMagicalUnderstanding.FrostMastery, [EMagicalUnderstanding.Frost] },
            { EMagicalUnderstanding.NatureMastery, [EMagicalUnderstanding.Nature] },
            { EMagicalUnderstanding.ArcaneMastery, [EMagicalUnderstanding.Arcane] },
            {
                EMagicalUnderstanding.ElementalMastery,
                [
                    EMagicalUnderstanding.TemporalMastery,
                    EMagicalUnderstanding.FireMastery,
                    EMagicalUnderstanding.WaterMastery,
                    EMagicalUnderstanding.WindMastery,
                    EMagicalUnderstanding.EarthMastery,
                    EMagicalUnderstanding.LightningMastery,
                    EMagicalUnderstanding.FrostMastery,
                    EMagicalUnderstanding.NatureMastery,
                    EMagicalUnderstanding.ArcaneMastery
                ]
            },
            { EMagicalUnderstanding.Combustion, [EMagicalUnderstanding.Fire] },
            { EMagicalUnderstanding.Concentration, [EMagicalUnderstanding.Projection] },
            { EMagicalUnderstanding.Expansion, [EMagicalUnderstanding.Projection] },
            { EMagicalUnderstanding.Projection, [EMagicalUnderstanding.Emanation] },
            { EMagicalUnderstanding.Motion, [EMagicalUnderstanding.Direction] },
            { EMagicalUnderstanding.Force, [EMagicalUnderstanding.Motion] },
            { EMagicalUnderstanding.Space, [EMagicalUnderstanding.Direction, EMagicalUnderstanding.Motion, EMagicalUnderstanding.Gravity] },
            { EMagicalUnderstanding.Growth, [EMagicalUnderstanding.Harvest] },
            { EMagicalUnderstanding.Body, [EMagicalUnderstanding.Animal] },
            { EMagicalUnderstanding.Mind, [EMagicalUnderstanding.Body] },
            { EMagicalUnderstanding.Life, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Restoration] },
            { EMagicalUnderstanding.Death, [EMagicalUnderstanding.Body, EMagicalUnderstanding.Decay] },
            { EMagicalUnderstanding.Protection, [EMagicalUnderstanding.Body] },
            { EMagicalUnderstanding.Animation, [EMagicalUnderstanding.Manifestation, EMagicalUnderstanding.Life] },
            { EMagicalUnderstanding.Duplication, [EMagicalUnderstanding.Transformation, EMagicalUnderstanding.Manifestation] },
            { EMagicalUnderstanding.Preservation, [EMagicalUnderstanding.Decay, EMagicalUnderstanding.Transformation] },
            { EMagicalUnderstanding.Transference, [EMagicalUnderstanding.Motion] },
            { EMagicalUnderstanding.Weapon, [EMagicalUnderstanding.Mechanism] },
            { EMagicalUnderstanding.Repair, [EMagicalUnderstanding.Mechanism] },
            { EMagicalUnderstanding.Fortune, [EMagicalUnderstanding.Mind, EMagicalUnderstanding.TemporalMastery] },
        };

        /// <summary>
        /// This table maps a spell-name string to stat-name strings paired with float values. Spell
        /// keys come from ESpellNames ToString, so agility1 is stored under "agility1". Stat keys
        /// come from EPlayerStats member names, except intellect's two literal keys, which any
        /// reader must spell exactly the same way. Only some Alteration spells appear here. A spell
        /// without an entry, such as flashheal1, makes the indexer throw KeyNotFoundException.
        /// Values are signed: agility gives armorDurabilityLoss -1, while swiftness gives walkspeed
        /// 1. Most second-level entries repeat the stats and values of the first level.
        /// </summary>
        public static Dictionary<string, Dictionary<string, float>> SpellBuffStats = new()
        {
            { ESpellNames.agility1.ToString(), new()
                {
                    { EPlayerStats.armorDurabilityLoss.ToString(), -1 },
                    { EPlayerStats.armorWalkSpeedAffectedness.ToString(), -1 },
                }
            },
            { ESpellNames.agility2.ToString(), new()
                {
                    { EPlayerStats.armorDurabilityLoss.ToString(), -1 },
                    { EPlayerStats.armorWalkSpeedAffectedness.ToString(), -1 },
                }
            },
            { ESpellNames.intellect1.ToString(), new()
                {
                    { "genericmodifierdamage", 1 },
                    { "genericmodifierduration", 1 },
                }
            },
            { ESpellNames.intellect2.ToString(), new()
                {
                    { "genericmodifierdamage", 1 },
                    { "genericmodifierduration", 1 },
                }
            },
            { ESpellNames.nourishingaura1.ToString(), new()
                {
                    { EPlayerStats.hungerrate.ToString(), -1 },
                }
            },
            { ESpellNames.nourishingaura2.ToString(), new()
                {
                    { EPlayerStats.hungerrate.ToString(), -1 },
                }
            },
            { ESpellNames.plunder1.ToString(), new()
                {
                    { EPlayerStats.forageDropRate.ToString(), 1 },
                    { EPlayerStats.wildCropDropRate.ToString(), 1 },
                    { EPlayerStats.vesselContentsDropRate.ToString(), 1 },
                }
            },
            { ESpellNames.plunder2.ToString(), new()
                {
                    { EPlayerStats.forageDropRate.ToString(), 1 },
                    { EPlayerStats.wildCropDropRate.ToString(), 1 },
                    { EPlayerStats.vesselContentsDropRate.ToString(), 1 },
                }
            },
            { ESpellNames.rapidshot1.ToString(), new()
                {
                    { EPlayerStats.bowDrawingStrength.ToString(), 1 },
                    { EPlayerStats.rangedWeaponsDamage.ToString(), 1 },
                    { EPlayerStats.rangedWeaponsSpeed.ToString(), 1 },
                    { EPlayerStats.rangedWeaponsAcc.ToString(), 1 },
                }
            },
            { ESpellNames.rapidshot2.ToString(), new()
                {
                    { EPlayerStats.bowDrawingStrength.ToString(), 1 },
                    { EPlayerStats.rangedWeaponsDamage.ToString(), 1 },
                    { EPlayerStats.rangedWeaponsSpeed.ToString(), 1 },
                    { EPlayerStats.rangedWeaponsAcc.ToString(), 1 },
                }
            },
            { ESpellNames.silentsteps1.ToString(), new()
                {
                    { EPlayerStats.animalSeekingRange.ToString(), -1 },
                }
            },
            { ESpellNames.silentsteps2.ToString(), new()
                {
                    { EPlayerStats.animalSeekingRange.ToString(), -1 },
                }
            },
            { ESpellNames.strengthen1.ToString(), new()
                {
                    { EPlayerStats.meleeWeaponsDamage.ToString(), 1 },
                }
            },
            { ESpellNames.strengthen2.ToString(), new()
                {
                    { EPlayerStats.meleeWeaponsDamage.ToString(), 1 },
                }
            },
            { ESpellNames.swiftness1.ToString(), new()
                {
                    { EPlayerStats.walkspeed.ToString(), 1 },
                }
            },
            { ESpellNames.swiftness2.ToString(), new()
                {
                    { EPlayerStats.walkspeed.ToString(), 1 },
                }
            },
            { ESpellNames.tinkerer1.ToString(), new()
                {
                    { EPlayerStats.mechanicalsDamage.ToString(), 1 },
                    { EPlayerStats.temporalGearTLRepairCost.ToString(), 0 },
                }
            },
            { ESpellNames.tinkerer2.ToString(), new()
                {
                    { EPlayerStats.mechanicalsDamage.ToString(), 1 },
                    { EPlayerStats.temporalGearTLRepairCost.ToString(), -1 },
                }
            },
            { ESpellNames.butcher1.ToString(), new()
                {
                    { EPlayerStats.animalLootDropRate.ToString(), 1 },
                    { EPlayerStats.animalHarvestingTime.ToString(), -1 },
                }
            },
            { ESpellNames.butcher2.ToString(), new()
                {
                    { EPlayerStats.animalLootDropRate.ToString(), 1 },
                    { EPlayerStats.animalHarvestingTime.ToString(), -1 },
                }
            },
            { ESpellNames.excavation1.ToString(), new()
                {
                    { EPlayerStats.miningSpeedMul.ToString(), 1 },
                }
            },
            { ESpellNames.excavation2.ToString(), new()
                {
                    { EPlayerStats.miningSpeedMul.ToString(), 1 },
                }
            },
            { ESpellNames.prosperity1.ToString(), new()
                {
                    { EPlayerStats.oreDropRate.ToString(), 1 },
                }
            },
            { ESpellNames.temperance1.ToString(), new()
                {
                    { EPlayerStats.maxhealthExtraPoints.ToString(), 1 },
                }
            },
        };
    }
}
