/*
 * Whether a casting effect targets one entity or an area, as it stands in effect codes
 * ("singletarget" / "areaofeffect", the prefixes ItemToolSpellcastingRM builds).
 */
namespace dravolor.src.system.enums.spells
{
    public enum ESingleTargetAoE
    {
        singletarget,
        areaofeffect
    }
}
