// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The rift ward's block entity: while On, it ticks on the server every second (what it wards against is the host's and not run here).</summary>
    public class BlockEntityRiftWard : BlockEntity
    {
        public bool On { get; set; }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (api.Side == EnumAppSide.Server) RegisterGameTickListener(OnServerTick, 1000);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnServerTick(float dt) { }
    }
}
