// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public interface IWorldPlayerData
    {
        string PlayerUID { get; }
        /// <summary>The keys the player holds (sneak, sprint ...).</summary>
        EntityControls EntityControls { get; }
        EnumGameMode CurrentGameMode { get; set; }
        bool FreeMove { get; set; }
        bool NoClip { get; set; }
        float MoveSpeedMultiplier { get; set; }
        float PickingRange { get; set; }
        int Deaths { get; }
    }
}
