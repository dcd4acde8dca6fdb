using Vintagestory.API.Common;

namespace gates.src.blockentity
{
    /// <summary>Block entity of the floor plate.</summary>
    public class FloorPlateEntity : BlockEntity
    {
    }
}
