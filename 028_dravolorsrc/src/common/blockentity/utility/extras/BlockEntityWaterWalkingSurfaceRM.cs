/*
 * Keeps the water-walking surface alive: the buff refreshes its lifetime each tick while its
 * holder walks over it, and once the lifetime runs out the server removes the surface block
 * (BlockWaterWalkingSurfaceRM removes itself when this block entity is gone).
 */
using Vintagestory.API.Common;

namespace dravolor.src.common.blockentity.utility.extras
{
    public class BlockEntityWaterWalkingSurfaceRM : BlockEntity
    {
        public static string NAME { get; } = "BlockEntityWaterWalkingSurfaceRM";

        /// <summary>
        /// How long the surface lasts after its last refresh, in milliseconds.
        /// </summary>
        public long LifetimeMs { get; set; } = 2000;
        public long ExpiresAtMs { get; private set; }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (ExpiresAtMs == 0) RefreshLifetime();
            if (api.Side == EnumAppSide.Server)
            {
                RegisterGameTickListener(OnServerTick, 500);
            }
        }

        public void RefreshLifetime()
        {
            if (Api == null) return;
            ExpiresAtMs = Api.World.ElapsedMilliseconds + LifetimeMs;
        }

        private void OnServerTick(float dt)
        {
            if (Api.World.ElapsedMilliseconds > ExpiresAtMs)
            {
                Api.World.BlockAccessor.SetBlock(0, Pos, BlockLayersAccess.SolidBlocks);
            }
        }
    }
}
