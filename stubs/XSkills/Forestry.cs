// Replaces the outside skills plug-in XSkills: its forestry skill with the abilities other plug-ins ask for by id.
using XLib.XLeveling;

namespace XSkills
{
    public class Forestry : Skill
    {
        public int LumberjackId { get; }
        public int ResinFarmerId { get; }
        public int ResinExtractor { get; }
        public int MoreLaddersId { get; }
        public int AfforestationId { get; }

        /// <summary>Values are percentages per tier; more ladders gives a base, a gain per skill level and a cap.</summary>
        public Forestry() : base("forestry")
        {
            LumberjackId = AddAbility(new Ability("lumberjack", 1, 10, 20, 30));
            ResinFarmerId = AddAbility(new Ability("resinfarmer", 1, 25, 50));
            ResinExtractor = AddAbility(new Ability("resinextractor", 1, 10, 20));
            MoreLaddersId = AddAbility(new Ability("moreladders", 3, 10, 2, 30, 20, 3, 50));
            AfforestationId = AddAbility(new Ability("afforestation", 1, 10, 50, 100));
        }
    }
}
