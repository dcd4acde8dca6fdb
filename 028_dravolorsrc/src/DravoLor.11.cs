/*
 * Holds the add-on's per-spell buff stats as a static field of the partial ModSystem class, so
 * every instance and every other part of the class reads the same object. SpellBuffStats gives
 * signed stat values per spell, keyed by name strings. The other shared tables stand in DravoLor.cs.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.magicsystem;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.spells;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src
{
    public partial class DravoLor : ModSystem
    {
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
