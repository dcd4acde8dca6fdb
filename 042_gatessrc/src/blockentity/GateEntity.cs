namespace gates.src.blockentity
{
    /// <summary>Block entity of the gate model block: opens and closes it on interaction.</summary>
    public class GateEntity : MultiBlockEntity
    {
    }
}
