// Replaces the outside stamina plug-in Vigor: its start, which hands other plug-ins its stamina API on each side.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vigor
{
    public class VigorModSystem : ModSystem
    {
        public VigorAPI ServerAPI { get; private set; }
        public VigorAPI ClientAPI { get; private set; }

        public override void StartServerSide(ICoreServerAPI api) => ServerAPI = new VigorAPI();
        public override void StartClientSide(ICoreClientAPI api) => ClientAPI = new VigorAPI();
    }
}
