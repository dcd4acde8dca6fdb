// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>How a block is drawn.</summary>
    public enum EnumDrawType { Cube }
}
