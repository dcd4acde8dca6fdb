// Replaces the outside leveling library XLib: a player's level in one skill and the tier reached in each of its abilities.
using System.Collections.Generic;

namespace XLib.XLeveling
{
    public class PlayerSkill
    {
        public Skill Skill { get; }
        public int Level { get; set; } = 1;
        /// <summary>Experience gathered toward the next level.</summary>
        public float Experience { get; set; }
        /// <summary>Experience the next level needs: 100 per level reached (the stand-in's curve).</summary>
        public float RequiredExperience => 100f * Level;

        /// <summary>Adds experience; each time it reaches the requirement the level goes up and the rest carries over.</summary>
        public void AddExperience(float experience)
        {
            Experience += experience;
            while (Experience >= RequiredExperience)
            {
                Experience -= RequiredExperience;
                Level++;
            }
        }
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
