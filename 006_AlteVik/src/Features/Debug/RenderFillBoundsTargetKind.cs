/*
 * Enumerates seven target kinds, valued zero to six in declaration order.
 */
namespace AlteVik.Features.Debug;

public enum RenderFillBoundsTargetKind
{
    BakeryLadder,
    ClaymakersBench,
    MushroomBaskets,
    PowderJar,
    ProduceBin,
    ProduceRack,
    ProduceStall
}
