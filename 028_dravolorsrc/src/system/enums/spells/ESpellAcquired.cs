/*
 * Lists how a spell was gained: unknown is 0 and the default, then innate 1, researched 2 and
 * achievement 3.
 */
namespace dravolor.src.system.enums.spells
{
    public enum ESpellAcquired
    {
        unknown,
        innate,
        researched,
        achievement,
    } // Close enum ESpellAcquired
} // Close namespace dravolor.src.system.enums.spells
