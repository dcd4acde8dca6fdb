/*
 * Lists the spell effect durations, with unknown at 0 as the default, then instant 1, permanent 2
 * and custom 3.
 */
namespace dravolor.src.system.enums.spells
{
    public enum ESpellEffectDuration
    {
        unknown,
        instant,
        permanent,
        custom,
    } // Close enum ESpellEffectDuration
} // Close namespace dravolor.src.system.enums.spells
