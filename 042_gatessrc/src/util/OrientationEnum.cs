namespace gates.src.util
{
    /// <summary>The directions in which a multiblock lays out its spacers from the model block.</summary>
    public enum OrientationEnum
    {
        VERTICAL,
        HORIZONTAL
    }
}
