/*
 * Records how a spell was acquired; unknown is the zero default.
 */
namespace dravolor.src.system.enums.spells
{
    public enum ESpellAcquired
    {
        unknown,
        innate,
        researched,
        achievement
    }
}
