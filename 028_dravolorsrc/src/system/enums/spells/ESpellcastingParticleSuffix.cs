/*
 * Names casting particle kinds: one buff kind and one attack kind for each element from fire to
 * arcane.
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
