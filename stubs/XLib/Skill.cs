// Replaces the outside leveling library XLib: a skill and the abilities it offers, each under its own id.
using System.Collections.Generic;

namespace XLib.XLeveling
{
    /// <summary>The experience a level needs, from the skill's curve parameters.</summary>
    public delegate float ExperienceEquationDelegate(int level, float expBase, float expMult, float expValue);

    public class Skill
    {
        public string Name { get; }
        /// <summary>Lang keys (or translated text) of the skill and its group.</summary>
        public string DisplayName { get; set; }
        public string Group { get; set; }
        public int MaxLevel { get; set; }
        public int Id { get; internal set; }
        public readonly List<Ability> Abilities = new List<Ability>();
        /// <summary>The id of the ability that marks a player as specialised in this skill (-1: none).</summary>
        public int SpecialisationID { get; set; } = -1;
        /// <summary>The curve of required experience; null keeps the plain 100 per level.</summary>
        public ExperienceEquationDelegate ExperienceEquation { get; set; }
        public float ExpBase { get; set; }
        public float ExpMult { get; set; }
        public float ExpEquationValue { get; set; }
        /// <summary>Extra experience share per character class code (0.1 = +10 %, negative lowers it).</summary>
        public readonly Dictionary<string, float> ClassExpMultipliers = new Dictionary<string, float>();

        public Skill(string name)
        {
            Name = name;
        }

        public Skill(string name, string displayName, string group, int expBase, float expMult, int maxLevel) : this(name)
        {
            DisplayName = displayName;
            Group = group;
            ExpBase = expBase;
            ExpMult = expMult;
            MaxLevel = maxLevel;
        }

        /// <summary>The ability under this id (null for an unknown id).</summary>
        public Ability this[int abilityId] => abilityId >= 0 && abilityId < Abilities.Count ? Abilities[abilityId] : null;

        /// <summary>Required experience growing with the square of the level: base + mult·(level-1) + value·mult·(level-1)².</summary>
        public static float QuadraticEquation(int level, float expBase, float expMult, float expValue)
        {
            int l = level - 1;
            return expBase + expMult * l + expValue * expMult * l * l;
        }

        /// <summary>Experience the next level needs at this level.</summary>
        public float RequiredExperience(int level)
            => ExperienceEquation != null ? ExperienceEquation(level, ExpBase, ExpMult, ExpEquationValue) : 100f * level;

        /// <summary>Adds the ability and returns its id.</summary>
        public int AddAbility(Ability ability)
        {
            ability.Id = Abilities.Count;
            ability.Skill = this;
            Abilities.Add(ability);
            return ability.Id;
        }
    }
}
