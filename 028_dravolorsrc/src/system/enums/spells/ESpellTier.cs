// Spell tiers by name; a spell stores the number in its Tier.
namespace dravolor.src.system.enums.spells
{
    public enum ESpellTier
    {
        thirdTier = 3,
        Tier3 = 3
    }
}
