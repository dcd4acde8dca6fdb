/*
 * Lists spell schools; lowercase and capitalised names such as evocation and Evocation are
 * distinct members, with values 5 and 10.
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
        Evocation,
        Alteration,
        Incantation,
        Conjuration,
        unknown,
    }
}
