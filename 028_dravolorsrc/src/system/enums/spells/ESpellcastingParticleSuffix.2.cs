/*
 * Names a spellcasting particle suffix: none, buff, one attack per element from fire to arcane, or
 * unknown.
 */
namespace dravolor.src.system.enums.spells
{
    public enum ESpellcastingParticleSuffix
    {
        none,
        buff,
        attackfire,
        attackwater,
        attackwind,
        attackearth,
        attacklightning,
        attackfrost,
        attacknature,
        attackarcane,
        unknown
    }
}
