// Replaces the outside leveling library XLib: a skill and the abilities it offers, each under its own id.
using System.Collections.Generic;

namespace XLib.XLeveling
{
    public class Skill
    {
        public string Name { get; }
        public int Id { get; internal set; }
        public readonly List<Ability> Abilities = new List<Ability>();

        public Skill(string name)
        {
            Name = name;
        }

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
