namespace gates.src.blockentity
{
    /// <summary>Block entity of the portcullis model block: opens and closes it on interaction.</summary>
    public class PortcullisEntity : MultiBlockEntity
    {
    }
}
