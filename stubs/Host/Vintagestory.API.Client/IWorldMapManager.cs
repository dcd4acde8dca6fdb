// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>The world map that map layers belong to.</summary>
    public interface IWorldMapManager
    {
        bool IsOpened { get; }
    }
}
