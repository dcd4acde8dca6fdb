// Tier names; the global debuffs belong to no tier and store none (0) in their Tier.
namespace dravolor.src.system.enums.spells
{
    public enum EnumTierNames
    {
        none = 0
    }
}
