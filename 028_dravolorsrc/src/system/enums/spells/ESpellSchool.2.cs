/*
 * Names a spell's school; none is the zero default, and unknown is a separate last member.
 */
namespace dravolor.src.system.enums.spells
{
    public enum ESpellSchool
    {
        none,
        transmutation,
        serenity,
        entropy,
        general,
        evocation,
        alteration,
        incantation,
        conjuration,
        world,
        unknown
    }
}
