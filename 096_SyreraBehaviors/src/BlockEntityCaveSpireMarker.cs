/*
 * Counts down a number of in-game hours on the server, then moves the cave spire to a random free
 * spot near this marker and removes the marker. Initialize reads optional overrides from the
 * block's "caveSpireRespawn" attributes, resolves the block code and starts a 2-second tick. The
 * first tick sets the deadline, and later ticks call TryRespawn once the calendar reaches it. If
 * the block code is unknown or no free spot is found, the deadline moves half an hour later. The
 * deadline and settings are saved in tree attributes, so the countdown survives a save and reload.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace SyreraBehaviors
{
    public class BlockEntityCaveSpireMarker : BlockEntity
    {
        /// <summary>
        /// Negative means no deadline has been set yet. The first server tick sets it, not
        /// Initialize.
        /// </summary>
        private double respawnTimestamp = -1;
        private float respawnRadius = 50f;
        private double respawnHours = 6.0;
        private string respawnBlockCode = "wvalnetix:cavespire-juvenile1";
        private AssetLocation respawnBlockLoc;
        private long listenerId;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // Client instances get no tick listener, so everything below runs only on the server.
            if (api.Side != EnumAppSide.Server) return;

            LoadConfig();

            // "game" is used as the domain only when the code has no domain prefix, so the default
            // "wvalnetix:..." code keeps its own domain.
            respawnBlockLoc = AssetLocation.Create(respawnBlockCode, "game");
            // The id is kept so TryRespawn can stop ticking after a successful placement.
            listenerId = RegisterGameTickListener(OnServerTick, 2000);
        }

        private void LoadConfig()
        {
            // Every key is optional, and a missing key keeps the field's current value.
            var attrs = Block?.Attributes?["caveSpireRespawn"];
            if (attrs == null) return;
            respawnHours = attrs["hours"].AsDouble(respawnHours);
            respawnRadius = attrs["radius"].AsFloat(respawnRadius);
            respawnBlockCode = attrs["blockCode"].AsString(respawnBlockCode);
        }

        private void OnServerTick(float dt)
        {
            var totalHours = Api.World.Calendar.TotalHours;

            if (respawnTimestamp < 0)
            {
                // For example, a first tick at TotalHours 100 with respawnHours 6 sets the
                // deadline to 106.
                respawnTimestamp = totalHours + respawnHours;
                MarkDirty(true);
                return;
            }

            if (totalHours < respawnTimestamp) return;

            TryRespawn();
        }

        private void TryRespawn()
        {
            var serverApi = Api as ICoreServerAPI;
            if (serverApi == null) return;

            var block = serverApi.World.GetBlock(respawnBlockLoc);
            if (block == null)
            {
                serverApi.Logger.Warning($"[CaveSpireMarker] Respawn block '{respawnBlockCode}' missing. Retrying in 30 minutes.");
                respawnTimestamp = serverApi.World.Calendar.TotalHours + 0.5; // retry in ~30m
                MarkDirty(true);
                return;
            }

            // Pick a random location within radius
            var center = Pos;
            for (int attempt = 0; attempt < 30; attempt++)
            {
                // Each offset falls in [-radius, radius). The default 50 spans about 100 blocks on
                // each axis before the int cast truncates it.
                var offsetX = serverApi.World.Rand.NextDouble() * respawnRadius * 2 - respawnRadius;
                var offsetZ = serverApi.World.Rand.NextDouble() * respawnRadius * 2 - respawnRadius;

                var newPos = new BlockPos(center.X + (int)offsetX, center.Y, center.Z + (int)offsetZ);

                // Find surface
                while (newPos.Y > 2 && Api.World.BlockAccessor.GetBlock(newPos.DownCopy()).Id == 0)
                {
                    // The search only moves downward from the marker's Y and stops at Y 2. A start
                    // point inside solid ground stays put, and the free-space check below then
                    // rejects it.
                    newPos.Y--;
                }

                // Found free space to place
                if (Api.World.BlockAccessor.IsValidPos(newPos) && Api.World.BlockAccessor.GetBlock(newPos).Id == 0)
                {
                    serverApi.World.BlockAccessor.SetBlock(block.BlockId, newPos);
                    // The listener is dropped before the marker clears itself, so no further tick
                    // reaches a removed block entity.
                    Api.Event.UnregisterGameTickListener(listenerId);

                    // Destroy current block
                    serverApi.World.BlockAccessor.SetBlock(0, Pos);
                    serverApi.World.BlockAccessor.RemoveBlockEntity(Pos);
                    return;
                }
            }

            // Couldn't place, retry in a bit
            respawnTimestamp = serverApi.World.Calendar.TotalHours + 0.5;
            MarkDirty(true);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetDouble("respawnTimestamp", respawnTimestamp);
            tree.SetString("respawnBlockCode", respawnBlockCode);
            tree.SetDouble("respawnHours", respawnHours);
            tree.SetFloat("respawnRadius", respawnRadius);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolve)
        {
            base.FromTreeAttributes(tree, worldForResolve);
            respawnTimestamp = tree.GetDouble("respawnTimestamp", respawnTimestamp);
            respawnBlockCode = tree.GetString("respawnBlockCode", respawnBlockCode);
            respawnHours = tree.GetDouble("respawnHours", respawnHours);
            respawnRadius = tree.GetFloat("respawnRadius", respawnRadius);
            // The location is resolved again because the saved block code may differ from the
            // default.
            respawnBlockLoc = AssetLocation.Create(respawnBlockCode, "game");
        }
    }
}
