// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The game's farming system; holds the room registry that greenhouses are found with.</summary>
    public class ModSystemFarming : ModSystem
    {
        public RoomRegistry Roomreg;

        public override void Start(ICoreAPI api) { Roomreg = api.ModLoader.GetModSystem<RoomRegistry>(); }
    }
}
