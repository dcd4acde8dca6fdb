/*
 * Immutable set of layout numbers for one display item shape class: target width, height and
 * depth, fill and spread factors, two rise amounts and a maximum base scale.
 * DisplayItemAutoLayoutResolver produces these values.
 */
namespace AlteVik.Shared.Util;

internal readonly struct DisplayItemAutoLayout
{
    public readonly DisplayItemShapeClass ShapeClass;
    public readonly float TargetWidth;
    public readonly float TargetHeight;
    public readonly float TargetDepth;
    public readonly float FillWidth;
    public readonly float FillDepth;
    public readonly float SpreadMultiplier;
    public readonly float BaseRise;
    public readonly float StackRise;
    public readonly float MaxBaseScale;

    /// <summary>
    /// The optional defaults equal the Standard row in DisplayItemAutoLayoutResolver when that
    /// resolver's defaultMaxBaseScale is 1.6.
    /// </summary>
    public DisplayItemAutoLayout(
        DisplayItemShapeClass shapeClass,
        float targetWidth,
        float targetHeight,
        float targetDepth,
        float fillWidth = 0.88f,
        float fillDepth = 0.88f,
        float spreadMultiplier = 1f,
        float baseRise = 0.004f,
        float stackRise = 0.0025f,
        float maxBaseScale = 1.6f)
    {
        ShapeClass = shapeClass;
        TargetWidth = targetWidth;
        TargetHeight = targetHeight;
        TargetDepth = targetDepth;
        FillWidth = fillWidth;
        FillDepth = fillDepth;
        SpreadMultiplier = spreadMultiplier;
        BaseRise = baseRise;
        StackRise = stackRise;
        MaxBaseScale = maxBaseScale;
    }
}
