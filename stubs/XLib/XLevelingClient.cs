// Replaces the outside leveling library XLib: its client side, which adds the experience the server sends to the own player's skills.
using Vintagestory.API.Client;

namespace XLib.XLeveling
{
    public class XLevelingClient
    {
        readonly ICoreClientAPI capi;
        PlayerSkillSet skillSet;

        public XLevelingClient(ICoreClientAPI capi)
        {
            this.capi = capi;
        }

        /// <summary>The own player's skills (the player entity's SkillSet behavior, else a set of its own).</summary>
        public PlayerSkillSet LocalPlayerSkillSet
        {
            get
            {
                var entity = capi.World.Player?.Entity;
                if (entity == null) return null;
                return skillSet ??= entity.GetBehavior<PlayerSkillSet>() ?? new PlayerSkillSet(entity);
            }
        }

        /// <summary>Handles an experience message: the skill gains the experience.</summary>
        public void MessageHandler(ExperiencePackage package)
        {
            LocalPlayerSkillSet?[package.skillId]?.AddExperience(package.experience);
        }
    }
}
