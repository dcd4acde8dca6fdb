// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A block that takes an item in when powered (its block entity has a BEBehaviorItemAcceptor).</summary>
    public interface IBlockItemAcceptor
    {
    }
}
