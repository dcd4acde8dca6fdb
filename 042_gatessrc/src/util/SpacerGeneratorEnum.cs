namespace gates.src.util
{
    /// <summary>How GenerateSpacerList fills SpacerHelper.Block: NONE leaves it null, VARIANT and CLONE resolve the spacer block.</summary>
    public enum SpacerGeneratorEnum
    {
        NONE,
        VARIANT,
        CLONE
    }
}
