// Replaces the outside skills plug-in XSkills: its start, which registers the forestry and cooking skills with XLib.
using Vintagestory.API.Common;
using XLib.XLeveling;

namespace XSkills
{
    public class XSkillsSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            XLeveling.Instance(api).RegisterSkill(new Forestry());
            XLeveling.Instance(api).RegisterSkill(new Cooking());
        }
    }
}
