// Replaces the outside leveling library XLib: a player's level in one skill and the tier reached in each of its abilities.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace XLib.XLeveling
{
    public class PlayerSkill
    {
        public Skill Skill { get; }
        /// <summary>The skill set (player entity behavior) this belongs to; null for a free-standing one.</summary>
        public PlayerSkillSet PlayerSkillSet { get; }
        public int Level { get; set; } = 1;
        /// <summary>Experience gathered toward the next level.</summary>
        public float Experience { get; set; }
        /// <summary>Experience the next level needs: the skill's curve (100 per level reached without one).</summary>
        public float RequiredExperience => Skill.RequiredExperience(Level);

        /// <summary>Adds experience; on the server the player's class multiplier applies. Each time it reaches the requirement the level goes up and the rest carries over.</summary>
        public void AddExperience(float experience) => AddExperience(experience, false);

        /// <summary>As AddExperience; with informClient the server also sends the gain to the player's client.</summary>
        public void AddExperience(float experience, bool informClient)
        {
            var entity = PlayerSkillSet?.entity;
            bool server = entity?.Api?.Side == EnumAppSide.Server;
            if (server)
            {
                string charClass = entity.WatchedAttributes?.GetString("characterClass");
                if (charClass != null && Skill.ClassExpMultipliers.TryGetValue(charClass, out float mul)) experience *= 1f + mul;
            }
            Experience += experience;
            while (Experience >= RequiredExperience)
            {
                Experience -= RequiredExperience;
                Level++;
            }
            if (server && informClient && (entity as EntityPlayer)?.Player is IServerPlayer player)
                XLeveling.Instance(entity.Api)?.SendExperience(player, Skill.Id, experience);
        }
        readonly Dictionary<int, PlayerAbility> abilities = new Dictionary<int, PlayerAbility>();

        public PlayerSkill(Skill skill, PlayerSkillSet playerSkillSet = null)
        {
            Skill = skill;
            PlayerSkillSet = playerSkillSet;
        }

        /// <summary>The player's state in the skill's ability of this name; null for an unknown ability.</summary>
        public PlayerAbility FindAbility(string name) => this[Skill.Abilities.FindIndex(a => a.Name == name)];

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
