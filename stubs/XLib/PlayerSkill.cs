// Replaces the outside leveling library XLib: a player's level in one skill and the tier reached in each of its abilities.
using System.Collections.Generic;

namespace XLib.XLeveling
{
    public class PlayerSkill
    {
        public Skill Skill { get; }
        public int Level { get; set; } = 1;
        readonly Dictionary<int, PlayerAbility> abilities = new Dictionary<int, PlayerAbility>();

        public PlayerSkill(Skill skill)
        {
            Skill = skill;
        }

        public PlayerAbility this[int abilityId]
        {
            get
            {
                if (abilities.TryGetValue(abilityId, out var ability)) return ability;
                if (abilityId < 0 || abilityId >= Skill.Abilities.Count) return null;
                return abilities[abilityId] = new PlayerAbility(Skill.Abilities[abilityId], this);
            }
        }
    }
}
