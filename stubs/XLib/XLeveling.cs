// Replaces the outside leveling library XLib: its mod system, which keeps the registered skills by id and name.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace XLib.XLeveling
{
    public class XLeveling : ModSystem, IXLevelingAPI
    {
        public readonly List<Skill> Skills = new List<Skill>();

        public static XLeveling Instance(ICoreAPI api) => api?.ModLoader.GetModSystem<XLeveling>();

        public override void Start(ICoreAPI api)
        {
            api.RegisterEntityBehaviorClass("SkillSet", typeof(PlayerSkillSet));
            api.Network.RegisterChannel("xleveling").RegisterMessageType<ExperiencePackage>();
        }

        IServerNetworkChannel serverChannel;
        /// <summary>The client side, which takes the experience messages.</summary>
        public XLevelingClient XLevelingClient { get; private set; }

        public override void StartServerSide(ICoreServerAPI api)
        {
            serverChannel = api.Network.GetChannel("xleveling");
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            XLevelingClient = new XLevelingClient(api);
            api.Network.GetChannel("xleveling").SetMessageHandler<ExperiencePackage>(XLevelingClient.MessageHandler);
        }

        /// <summary>Tells the player's client that the player gained experience in the skill.</summary>
        public void SendExperience(IServerPlayer player, int skillId, float experience)
            => serverChannel?.SendPacket(new ExperiencePackage(skillId, experience), player);

        /// <summary>Adds the skill under the next free id.</summary>
        public void RegisterSkill(Skill skill)
        {
            skill.Id = Skills.Count;
            Skills.Add(skill);
        }

        public Skill GetSkill(string name) => Skills.FirstOrDefault(s => s.Name == name);

        /// <summary>The skill of this name; null when none is registered (logged unless silent).</summary>
        public Skill GetSkill(string name, bool logError)
        {
            var skill = GetSkill(name);
            if (skill == null && logError) Mod?.Logger.Warning("Skill {0} is not registered", name);
            return skill;
        }

        public IXLevelingAPI IXLevelingAPI => this;

        /// <summary>The player's skill set: its entity's SkillSet behavior, added when the entity has none yet.</summary>
        public PlayerSkillSet GetPlayerSkillSet(IPlayer player)
        {
            var entity = player?.Entity;
            if (entity == null) return null;
            var set = entity.GetBehavior<PlayerSkillSet>();
            if (set == null) entity.AddBehavior(set = new PlayerSkillSet(entity));
            return set;
        }

        public Skill GetSkill(int id) => id >= 0 && id < Skills.Count ? Skills[id] : null;
    }
}
