/*
 * Registers this mod's entity behaviors and block entity classes and applies its Harmony patches.
 * On the server it also raises the configured chunk radius to a minimum, and on the client it
 * creates and starts the rift fog renderer. Dispose reverses the patches and tears down the
 * renderer. The fog system is exposed so spires can be registered with it; it stays null on the
 * server and after Dispose.
 */
using System;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using SyreraBehaviors.Patches;

namespace SyreraBehaviors;

public class ModSystemSyreraBehaviors : ModSystem
{
    // The fog computation lives on the system (not the spire BEs).
    private RiftFogSystem? riftFogSystem;
    /// <summary>
    /// Only StartClientSide assigns this, so server-side callers always see null.
    /// </summary>
    public RiftFogSystem? RiftFogSystemInstance => riftFogSystem;

    // 10 server chunks @ 32 blocks = 320 blocks keep-alive ring.
    private const int MinServerChunkRadius = 10;

    public override void Start(ICoreAPI api)
    {
        base.Start(api);
        // This id must match the one passed to UnpatchAll in Dispose, or the patches survive
        // disposal.
        harmony = new Harmony("syrera.behaviors.riftwardpatch");
        harmony.PatchAll();
        try {
            api.RegisterEntityBehaviorClass(BehaviorInstabilityField.NAME, typeof(BehaviorInstabilityField));
            api.RegisterEntityBehaviorClass(BehaviorTemporalInstabilityDebuff.NAME,
                typeof(BehaviorTemporalInstabilityDebuff));

            api.RegisterEntityBehaviorClass("temporalfogvisuals", typeof(BehaviorTemporalFog));
            api.RegisterEntityBehaviorClass("blightsoil", typeof(BehaviorBlightSoil));
            api.RegisterEntityBehaviorClass("mobspawning", typeof(BehaviorMobSpawning));

            api.RegisterBlockEntityClass("BlockEntityRiftSpire", typeof(BlockEntityRiftSpire));
            api.RegisterBlockEntityClass("BlockEntityRiftSpireMarker", typeof(BlockEntityRiftSpireMarker));
            api.RegisterBlockEntityClass("BlockEntityCaveSpire", typeof(BlockEntityCaveSpire));
            api.RegisterBlockEntityClass("BlockEntityCaveSpireMarker", typeof(BlockEntityCaveSpireMarker));
            if (api.Side == EnumAppSide.Client)
            {
                // Rift spire 3D sparkles, client-side only.
                api.RegisterEntityBehaviorClass("riftParticles", typeof(BehaviorRiftParticles));
            }
            if (api.Side == EnumAppSide.Server && api is ICoreServerAPI sapi)
            {
                var cfg = sapi.Server.Config;
                // Only raises the radius, never lowers it. For example, a configured 8 becomes 10
                // and the log reads "was 8"; a configured 12 is left alone.
                if (cfg.MaxChunkRadius < MinServerChunkRadius)
                {
                    int previous = cfg.MaxChunkRadius;
                    cfg.MaxChunkRadius = MinServerChunkRadius;
                    sapi.Logger.Notification(
                        $"[SyreraBehaviors] Enforced minimum server chunk radius: {MinServerChunkRadius} chunks (was {previous}).");
                    // Without this the raised radius would not be saved to the server config.
                    sapi.Server.MarkConfigDirty();
                }
            }
        }
        catch (Exception e)
        {
            api.Logger.Error("[SyreraBehaviors] Error registering behaviors or entities: {0}", e);
            // Rethrows after logging, so a failed registration still aborts mod startup.
            throw;
        }
    }

    public override void StartClientSide(ICoreClientAPI capi)
    {
        base.StartClientSide(capi);
        riftFogSystem = new RiftFogSystem(capi);
        // Start registers the renderer for the Before stage; calling it a second time does
        // nothing.
        riftFogSystem.Start();
    }

    private Harmony? harmony;

    public override void Dispose()
    {
        base.Dispose();
        harmony?.UnpatchAll("syrera.behaviors.riftwardpatch");
        harmony = null;
        // Disposing unregisters the renderer and removes the fog ambient modifier.
        riftFogSystem?.Dispose();
        riftFogSystem = null;
    }
}
