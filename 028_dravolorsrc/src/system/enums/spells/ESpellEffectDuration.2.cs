/*
 * Classifies how long a spell effect lasts; unknown is the zero default.
 */
namespace dravolor.src.system.enums.spells
{
    public enum ESpellEffectDuration
    {
        unknown,
        instant,
        permanent,
        custom
    }
}
