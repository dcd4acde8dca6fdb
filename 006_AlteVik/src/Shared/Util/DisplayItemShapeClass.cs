namespace AlteVik.Shared.Util;

/// <summary>
/// The shape class that picks an item's auto layout on a display.
/// </summary>
public enum DisplayItemShapeClass
{
    Standard,
    SmallRound,
    BdSmallRound,
    TinyRound,
    Flat,
    Large,
    Long,
    Mushroom,
    Rot,
    Tall
}
