/*
 * Names the four coinpress sections, numbered 0 to 3 from Screw to Base.
 */
namespace Coinage.Classes.Enums;

internal enum CoinpressSection
{
    Screw = 0,
    Stamp = 1,
    Planchets = 2,
    Base = 3
}
