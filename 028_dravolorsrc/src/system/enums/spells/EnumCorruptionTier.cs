// The corruption tiers that spell projectiles read from their entity code ("...-tier1", "...-tier2").
namespace dravolor.src.system.enums.spells
{
    public enum EnumCorruptionTier
    {
        tier1,
        tier2
    }
}
