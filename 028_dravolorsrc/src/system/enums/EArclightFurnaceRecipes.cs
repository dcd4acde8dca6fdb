/*
 * Lists the arclight furnace recipes as one enum whose values are implicit, so each member's
 * number is its position counted from zero. The enum holds no behaviour. Any code that stores,
 * sends or compares these as integers depends on the declaration order staying fixed, and any
 * lookup by name depends on the exact lowercase spelling.
 */
namespace dravolor.src.system.enums
{
    /// <summary>
    /// The values run from 0 with no gaps. none is 0, stoneandesite is 1 and stonebauxite is 14, so
    /// the fourteen stone entries form one contiguous range.
    /// </summary>
    public enum EArclightFurnaceRecipes
    {
        /// <summary>
        /// none takes the default value 0, so a field of this type that was never assigned reads as
        /// none rather than as a real recipe.
        /// </summary>
        none,
        stoneandesite,
        stonechalk,
        stonechert,
        stoneconglomerate,
        stonelimestone,
        stoneclaystone,
        stonegranite,
        stonesandstone,
        stoneshale,
        stonebasalt,
        stoneperidotite,
        stonephyllite,
        stoneslate,
        stonebauxite,
        /// <summary>
        /// From here the members no longer share the stone prefix, and rusticcompound is 15. Adding
        /// new members after the last one is the only edit that leaves every existing value
        /// unchanged.
        /// </summary>
        rusticcompound,
        torchbasiclitup,
        runicscrolltier1,
        runicscrolltier2,
        runicscrolltier3,
        riftcharge,
        manatorchinertlanternup,
        essencelacrimainert,
        enchantedstone,
        essenceashtier1neutral,
        manatorchneutrallitup,
        spellcipheremptytier1neutralnone,
        spellcipheremptytier1lightnone,
        spellcipheremptytier1darknone,
        artifactcorenormal,
        magictallowwax,
        xegonite,
        essencecoreneutral,
        spellcipheremptytier2neutralnone,
        toolessencelacrimaneutral,
        /// <summary>
        /// The armour entries come in blocks of eight suffixes per slot, always in the order
        /// maxmana, manaregen, manacost, casttime, duration, damage, stats, runspeed. The arm,
        /// waist and neck blocks for a tier therefore sit in three consecutive runs of eight.
        /// </summary>
        armorarmtier1eldrathiummaxmana,
        armorarmtier1eldrathiummanaregen,
        armorarmtier1eldrathiummanacost,
        armorarmtier1eldrathiumcasttime,
        armorarmtier1eldrathiumduration,
        armorarmtier1eldrathiumdamage,
        armorarmtier1eldrathiumstats,
        armorarmtier1eldrathiumrunspeed,
        armorwaisttier1eldrathiummaxmana,
        armorwaisttier1eldrathiummanaregen,
        armorwaisttier1eldrathiummanacost,
        armorwaisttier1eldrathiumcasttime,
        armorwaisttier1eldrathiumduration,
        armorwaisttier1eldrathiumdamage,
        armorwaisttier1eldrathiumstats,
        armorwaisttier1eldrathiumrunspeed,
        armornecktier1eldrathiummaxmana,
        armornecktier1eldrathiummanaregen,
        armornecktier1eldrathiummanacost,
        armornecktier1eldrathiumcasttime,
        armornecktier1eldrathiumduration,
        armornecktier1eldrathiumdamage,
        armornecktier1eldrathiumstats,
        armornecktier1eldrathiumrunspeed,
        astralith,
        essenceashtier1light,
        manatorchlightlitup,
        essencecorelight,
        spellcipheremptytier2lightnone,
        toolessencelacrimalight,
        netherite,
        essenceashtier1dark,
        manatorchdarklitup,
        essencecoredark,
        spellcipheremptytier2darknone,
        toolessencelacrimadark,
        manatorchneutrallanternup,
        spellcipheremptytier3neutralnone,
        attunementcorebasicevocation,
        /// <summary>
        /// The tier 2 armour blocks repeat the tier 1 layout exactly, so the suffix order matches
        /// tier 1 position for position.
        /// </summary>
        armorarmtier2eldrathiummaxmana,
        armorarmtier2eldrathiummanaregen,
        armorarmtier2eldrathiummanacost,
        armorarmtier2eldrathiumcasttime,
        armorarmtier2eldrathiumduration,
        armorarmtier2eldrathiumdamage,
        armorarmtier2eldrathiumstats,
        armorarmtier2eldrathiumrunspeed,
        armorwaisttier2eldrathiummaxmana,
        armorwaisttier2eldrathiummanaregen,
        armorwaisttier2eldrathiummanacost,
        armorwaisttier2eldrathiumcasttime,
        armorwaisttier2eldrathiumduration,
        armorwaisttier2eldrathiumdamage,
        armorwaisttier2eldrathiumstats,
        armorwaisttier2eldrathiumrunspeed,
        armornecktier2eldrathiummaxmana,
        armornecktier2eldrathiummanaregen,
        armornecktier2eldrathiummanacost,
        armornecktier2eldrathiumcasttime,
        armornecktier2eldrathiumduration,
        armornecktier2eldrathiumdamage,
        armornecktier2eldrathiumstats,
        armornecktier2eldrathiumrunspeed,
        manatorchlightlanternup,
        spellcipheremptytier3lightnone,
        attunementcorebasicalteration,
        attunementcorebasicconjurationlight,
        manatorchdarklanternup,
        spellcipheremptytier3darknone,
        attunementcorebasicincantation,
        attunementcorebasicconjurationdark,
    } // Close enum EArclightFurnaceRecipes
} // Close namespace dravolor.src.system.enums
