// Replaces the outside leveling library XLib: an ability a player must have reached at a tier before learning another.
namespace XLib.XLeveling
{
    public class AbilityRequirement
    {
        public Ability Ability { get; }
        public int MinimumTier { get; }

        public AbilityRequirement(Ability ability, int minimumTier)
        {
            Ability = ability;
            MinimumTier = minimumTier;
        }
    }
}
