// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public interface IWorldPlayerData
    {
        string PlayerUID { get; }
        EnumGameMode CurrentGameMode { get; set; }
        bool FreeMove { get; set; }
        bool NoClip { get; set; }
        float MoveSpeedMultiplier { get; set; }
        float PickingRange { get; set; }
        int Deaths { get; }
    }
}
