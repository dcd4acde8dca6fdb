namespace gates.src.block
{
    /// <summary>A portcullis: a vertical grid of spacers beside and above its model block that opens on interaction.</summary>
    public class Portcullis : OpenableMultiBlock
    {
    }
}
