// Replaces the outside leveling library XLib: its mod system, which keeps the registered skills by id and name.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace XLib.XLeveling
{
    public class XLeveling : ModSystem
    {
        public readonly List<Skill> Skills = new List<Skill>();

        public static XLeveling Instance(ICoreAPI api) => api?.ModLoader.GetModSystem<XLeveling>();

        public override void Start(ICoreAPI api)
        {
            api.RegisterEntityBehaviorClass("SkillSet", typeof(PlayerSkillSet));
        }

        /// <summary>Adds the skill under the next free id.</summary>
        public void RegisterSkill(Skill skill)
        {
            skill.Id = Skills.Count;
            Skills.Add(skill);
        }

        public Skill GetSkill(string name) => Skills.FirstOrDefault(s => s.Name == name);

        public Skill GetSkill(int id) => id >= 0 && id < Skills.Count ? Skills[id] : null;
    }
}
