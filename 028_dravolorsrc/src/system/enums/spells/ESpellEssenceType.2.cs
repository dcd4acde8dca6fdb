/*
 * Names a spell's essence type; none is the zero default, and unknown is a separate last member.
 */
namespace dravolor.src.system.enums.spells
{
    public enum ESpellEssenceType
    {
        none,
        transmutation,
        lifetap,
        imbueelement,
        familiar,
        conjureobject,
        light,
        neutral,
        dark,
        world,
        unknown
    }
}
