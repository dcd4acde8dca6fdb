/*
 * The essence element of a casting effect, as it stands in effect codes such as
 * "channelingringsingletargetlight1" (ChannelingRingRendererRM matches the member names).
 */
namespace dravolor.src.system.enums.spells
{
    public enum ESpellElements
    {
        light,
        neutral,
        dark
    }
}
