namespace gates.src.block
{
    /// <summary>A gate: a vertical wall of spacers beside and above its model block that opens on interaction.</summary>
    public class Gate : OpenableMultiBlock
    {
    }
}
