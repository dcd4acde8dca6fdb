// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    public class WorldPlayerData : IWorldPlayerData
    {
        public string PlayerUID { get; set; }
        public EntityControls EntityControls { get; set; } = new EntityControls();
        public EnumGameMode CurrentGameMode { get; set; } = EnumGameMode.Survival;
        public bool FreeMove { get; set; }
        public bool NoClip { get; set; }
        public float MoveSpeedMultiplier { get; set; } = 1;
        public float PickingRange { get; set; } = 4.5f;
        public int Deaths { get; set; }
    }
}
