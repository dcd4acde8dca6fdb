/*
 * Records a spell together with its school and the magical understandings tied to it, all set once
 * by the constructor.
 */
using dravolor.src.system.enums.magicsystem;
using dravolor.src.system.enums.spells;

namespace dravolor.src.system.spells
{
    public class SpellResearchDefinition
    {
        public ESpellNames Spell;
        public ESpellSchool School;
        public EMagicalUnderstanding[] Understandings;

        /// <summary>
        /// With params, the understandings can be listed inline, and listing none gives an empty
        /// array.
        /// </summary>
        public SpellResearchDefinition(ESpellNames spell, ESpellSchool school, params EMagicalUnderstanding[] understandings)
        {
            Spell = spell;
            School = school;
            Understandings = understandings;
        }
    }
}
