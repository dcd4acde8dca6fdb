namespace gates.src.blockentity
{
    /// <summary>Block entity of the drawbridge model block: opens and closes it on interaction.</summary>
    public class DrawbridgeEntity : MultiBlockEntity
    {
    }
}
