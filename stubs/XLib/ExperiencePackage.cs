// Replaces the outside leveling library XLib: the message that tells a client its player gained experience in a skill.
using ProtoBuf;

namespace XLib.XLeveling
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class ExperiencePackage
    {
        public int skillId;
        public float experience;

        public ExperiencePackage() { }

        public ExperiencePackage(int skillId, float experience)
        {
            this.skillId = skillId;
            this.experience = experience;
        }
    }
}
