/*
 * A server-side block entity waits a configured number of in-game hours, then places a configured
 * block on open ground within a radius and removes itself. Initialize loads settings from the
 * block's "riftRespawn" attributes, resolves the block code and checks every 2 seconds. The first
 * tick sets the deadline, and later ticks call TryRespawn once it has passed. Failed attempts push
 * the deadline half an hour later. The deadline and settings are saved in tree attributes, so the
 * countdown survives reloads.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

public class BlockEntityRiftSpireMarker : BlockEntity
{
    /// <summary>
    /// −1 means the countdown has not started yet.
    /// </summary>
    double respawnTimestamp = -1;
    AssetLocation respawnBlockLoc;

    float respawnRadius = 50;
    double respawnHours = 6;
    string respawnBlockCode = "wvalnetix:riftspire-juvenile1";
    long listenerId;

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        if (api.Side != EnumAppSide.Server) return;

        // When the block has riftRespawn attributes, present keys override any loaded values and
        // missing keys keep them.
        LoadConfig();

        respawnBlockLoc = AssetLocation.Create(respawnBlockCode, "game");

        // Checks every 2000 ms of real time; the deadline itself is in calendar hours.
        listenerId = RegisterGameTickListener(OnServerTick, 2000);
    }

    private void LoadConfig()
    {
        var cfg = Block?.Attributes?["riftRespawn"];
        if (cfg == null) return;

        respawnHours = cfg["hours"].AsDouble(respawnHours);
        respawnRadius = cfg["radius"].AsFloat(respawnRadius);
        respawnBlockCode = cfg["blockCode"].AsString(respawnBlockCode);
    }

    void OnServerTick(float dt)
    {
        double now = Api.World.Calendar.TotalHours;

        // Example: at hour 100 with respawnHours 6 the deadline becomes 106.
        if (respawnTimestamp < 0)
        {
            respawnTimestamp = now + respawnHours;
            MarkDirty(true);
            return;
        }

        if (now < respawnTimestamp) return;

        TryRespawn();
    }

    void TryRespawn()
    {
        if (Api is not ICoreServerAPI sapi) return;
        var respawnBlock = sapi.World.GetBlock(respawnBlockLoc);
        // A missing block is logged and retried half an in-game hour later rather than failing
        // permanently.
        if (respawnBlock == null)
        {
            sapi.Logger.Warning("[RiftSpireMarker] Respawn block '" + respawnBlockCode + "' missing. Retrying in 30 minutes.");
            respawnTimestamp = sapi.World.Calendar.TotalHours + 0.5;
            MarkDirty(true);
            return;
        }

        var center = Pos;

        // Try up to 30 random positions near marker
        for (int tries = 0; tries < 30; tries++)
        {
            // Offsets fall in [−radius, radius) and the int cast truncates toward zero, so −3.7
            // becomes −3.
            double dx = sapi.World.Rand.NextDouble() * respawnRadius * 2 - respawnRadius;
            double dz = sapi.World.Rand.NextDouble() * respawnRadius * 2 - respawnRadius;

            BlockPos candidate = new BlockPos(
                center.X + (int)dx,
                center.Y,
                center.Z + (int)dz
            );

            // Find ground from top down
            while (candidate.Y > 2 && Api.World.BlockAccessor.GetBlock(candidate.DownCopy()).Id == 0)
            {
                candidate.Y--;
            }

            // Position must be valid and the block there must be air
            if (!Api.World.BlockAccessor.IsValidPos(candidate)) continue;
            var fillBlock = Api.World.BlockAccessor.GetBlock(candidate);
            if (fillBlock.Id != 0) continue;

            // Place the block
            sapi.World.BlockAccessor.SetBlock(respawnBlock.BlockId, candidate);

            // Mark so we don't loop
            Api.Event.UnregisterGameTickListener(listenerId);

            // Remove marker
            sapi.World.BlockAccessor.SetBlock(0, Pos);
            sapi.World.BlockAccessor.RemoveBlockEntity(Pos);
            return;
        }

        // No location found - retry later
        respawnTimestamp = sapi.World.Calendar.TotalHours + 0.5;
        MarkDirty(true);
    }

    #region Serialization
    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        // Saving the settings keeps a placed marker's values even if the block's attributes change
        // later.
        tree.SetDouble("respawnTimestamp", respawnTimestamp);
        tree.SetString("respawnBlockCode", respawnBlockCode);

        tree.SetDouble("respawnHours", respawnHours);
        tree.SetFloat("respawnRadius", respawnRadius);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolve)
    {
        base.FromTreeAttributes(tree, worldForResolve);

        // Missing keys fall back to the current field values.
        respawnTimestamp = tree.GetDouble("respawnTimestamp", respawnTimestamp);
        respawnBlockCode = tree.GetString("respawnBlockCode", respawnBlockCode);

        respawnHours = tree.GetDouble("respawnHours", respawnHours);
        respawnRadius = tree.GetFloat("respawnRadius", respawnRadius);

        // The code is resolved again because the loaded respawnBlockCode may differ from the
        // default.
        respawnBlockLoc = AssetLocation.Create(respawnBlockCode, "game");
    }
    #endregion
}
