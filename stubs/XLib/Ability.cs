// Replaces the outside leveling library XLib: an ability whose values are listed tier after tier, ValuesPerTier values each.
using System.Collections.Generic;

namespace XLib.XLeveling
{
    public class Ability
    {
        public string Name { get; }
        /// <summary>Lang key or translated name shown for the ability.</summary>
        public string DisplayName { get; set; }
        public string Description { get; set; }
        /// <summary>The skill level the first tier needs.</summary>
        public int MinLevel { get; }
        public int Id { get; internal set; }
        public Skill Skill { get; internal set; }
        public int ValuesPerTier { get; }
        public int[] Values { get; }
        /// <summary>Abilities (at a tier) a player needs before learning this one.</summary>
        public readonly List<AbilityRequirement> Requirements = new List<AbilityRequirement>();

        public Ability(string name, int valuesPerTier, params int[] values)
        {
            Name = name;
            ValuesPerTier = valuesPerTier;
            Values = values;
        }

        /// <summary>An ability of maxTier tiers; the values are split evenly over the tiers.</summary>
        public Ability(string name, string displayName, string description, int minLevel, int maxTier, int[] values)
            : this(name, maxTier > 0 ? values.Length / maxTier : 0, values)
        {
            DisplayName = displayName;
            Description = description;
            MinLevel = minLevel;
        }

        /// <summary>An ability of maxTier tiers with valuesPerTier values each, all 0.</summary>
        public Ability(string name, string displayName, string description, int minLevel, int maxTier, int valuesPerTier)
            : this(name, displayName, description, minLevel, maxTier, new int[maxTier * valuesPerTier]) { }

        public void AddRequirement(AbilityRequirement requirement) => Requirements.Add(requirement);
    }
}
