namespace IndustrialStory
{
    /// <summary>
    /// Casting sand variant with the same behaviour as BlockCastingSand.
    /// </summary>
    public class BlockDynamicCastingSand : BlockCastingSand
    {
    }
}
