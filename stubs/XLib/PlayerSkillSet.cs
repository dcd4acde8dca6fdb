// Replaces the outside leveling library XLib: the player entity behavior that holds the player's level in each registered skill.
using System.Collections.Generic;
using Vintagestory.API.Common.Entities;

namespace XLib.XLeveling
{
    public class PlayerSkillSet : EntityBehavior
    {
        readonly Dictionary<int, PlayerSkill> skills = new Dictionary<int, PlayerSkill>();

        public PlayerSkillSet(Entity entity) : base(entity) { }

        /// <summary>The player's state in every registered skill, by skill id.</summary>
        public List<PlayerSkill> PlayerSkills
        {
            get
            {
                var list = new List<PlayerSkill>();
                int count = XLeveling.Instance(entity.Api)?.Skills.Count ?? 0;
                for (int i = 0; i < count; i++) list.Add(this[i]);
                return list;
            }
        }

        /// <summary>The player's state in the skill of this name; null for an unknown skill.</summary>
        public PlayerSkill FindSkill(string name)
        {
            var skill = XLeveling.Instance(entity.Api)?.GetSkill(name);
            return skill == null ? null : this[skill.Id];
        }

        public override string PropertyName() => "SkillSet";

        /// <summary>The player's state in the skill of this id (made on first use); null for an unknown skill.</summary>
        public PlayerSkill this[int skillId]
        {
            get
            {
                if (skills.TryGetValue(skillId, out var skill)) return skill;
                var known = XLeveling.Instance(entity.Api)?.GetSkill(skillId);
                if (known == null) return null;
                return skills[skillId] = new PlayerSkill(known, this);
            }
        }
    }
}
