/*
 * Three byte-sized warning phases, numbered 0 to 2.
 */
namespace TemporalCall
{
    // Values of WarningPacket.Type.
    public enum WarningEffectType : byte
    {
        Approaching = 0,
        Imminent = 1,
        Waning = 2
    }
}
