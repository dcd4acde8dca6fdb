// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A berry bush plant.</summary>
    public class BlockBerryBush : BlockPlant
    {
    }
}
