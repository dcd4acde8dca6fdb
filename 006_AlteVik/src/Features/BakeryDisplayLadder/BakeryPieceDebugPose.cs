namespace AlteVik.Features.BakeryDisplayLadder;

/// <summary>
/// Debug-editor pose of a bakery piece on the ladder; the default draws it unchanged.
/// </summary>
public sealed class BakeryPieceDebugPose
{
    public float OffsetX { get; set; }
    public float OffsetY { get; set; }
    public float OffsetZ { get; set; }
    public float RotX { get; set; }
    public float RotY { get; set; }
    public float RotZ { get; set; }
    public float Scale { get; set; } = 1f;

    public BakeryPieceDebugPose Clone()
    {
        return new BakeryPieceDebugPose
        {
            OffsetX = OffsetX,
            OffsetY = OffsetY,
            OffsetZ = OffsetZ,
            RotX = RotX,
            RotY = RotY,
            RotZ = RotZ,
            Scale = Scale
        };
    }
}
