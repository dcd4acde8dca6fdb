/*
 * Lists the spell essence kinds, bracketed by none at 0 and unknown at 10. Here light, neutral and
 * dark take 6 to 8, with light before neutral, whereas EEssenceAttunement places them at 1 to 3
 * with neutral first. A cast between the two enums therefore maps to the wrong kind.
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
        unknown,
    } // Close enum ESpellEssenceType
} // Close namespace dravolor.src.system.enums.spells
