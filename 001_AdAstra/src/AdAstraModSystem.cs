/*
 * Registers item classes and an atlas-save network channel on both sides, builds the constellation
 * and celestial object services once assets load, and on the client sets up Harmony patches,
 * compatibility hooks, the sky renderer and a once-per-second config poll. Client queries for
 * visible objects, the nearest target in a view direction and the held atlas are passed on to the
 * renderer or services. Until these exist, the queries return empty or sentinel results or throw.
 * The server merges atlas edits sent by clients into the held stack. Dispose undoes what
 * StartClientSide set up.
 */
namespace AdAstra;

using System;
using System.Collections.Generic;
using AdAstra.Constellations;
using AdAstra.Celestial;
using AdAstra.Rendering;
using AdAstra.Items;
using AdAstra.Compat;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using AdAstra.Config;
using HarmonyLib;

public class AdAstraModSystem : ModSystem
{
    /// <summary>
    /// The registration in Start and the handler lookup in StartServerSide both use this name, so
    /// they must stay identical.
    /// </summary>
    public const string ChannelName = "adastra";

    /// <summary>
    /// Falls back to an empty array until AssetsLoaded or the client fallback has created the
    /// service, so callers never receive null.
    /// </summary>
    public IReadOnlyCollection<ConstellationDefinition> Constellations => constellationService?.Definitions ?? Array.Empty<ConstellationDefinition>();
    public IReadOnlyCollection<CelestialObjectDefinition> CelestialObjects => celestialObjectService?.AuthoredDefinitions ?? Array.Empty<CelestialObjectDefinition>();

    /// <summary>
    /// These are filled in AssetsLoaded, or by the fallback in StartClientSide if that ran first;
    /// the Require helpers throw while they are still null.
    /// </summary>
    private ConstellationService? constellationService;
    private CelestialObjectService? celestialObjectService;
    private IConstellationDiscoveryStore? discoveryStore;
    private ICoreClientAPI? capi;
    private ConstellationSkyRenderer? skyRenderer;
    private Harmony? harmony;
    /// <summary>
    /// Zero means no tick listener is registered; Dispose checks this before unregistering and
    /// resets it afterwards.
    /// </summary>
    private long configReloadListenerId;
  
    public override void Start(ICoreAPI api)
    {
        // Start runs on both client and server, so both sides map these class names to the same
        // item types.
        api.RegisterItemClass("ItemDebugSextant", typeof(ItemDebugSextant));
        api.RegisterItemClass("ItemAstronomicalSextant", typeof(ItemAstronomicalSextant));
        api.RegisterItemClass("ItemTelescope", typeof(ItemTelescope));
        api.RegisterItemClass("ItemBeaconWand", typeof(ItemBeaconWand));
        api.RegisterItemClass("ItemCelestialInspector", typeof(ItemCelestialInspector));
        api.RegisterItemClass("ItemPrimitiveAtlas", typeof(ItemPrimitiveAtlas));
        api.RegisterItemClass("ItemClayAtlas", typeof(ItemClayAtlas));
        api.RegisterItemClass("ItemPaperAtlas", typeof(ItemPaperAtlas));
        api.RegisterItemClass("ItemAtlas", typeof(ItemAtlas));
        // The packet type is registered here for both sides before the server attaches its handler
        // in StartServerSide.
        api.Network.RegisterChannel(ChannelName).RegisterMessageType<AtlasSavePacket>();
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        api.Network.GetChannel(ChannelName).SetMessageHandler<AtlasSavePacket>(OnAtlasSaved);
    }

    /// <summary>
    /// The server's copy of the stack is the one that is kept and synced, so an atlas the client has saved is
    /// written into it here. The entries go through the tier's own limits again, and a tier that cannot remove
    /// entries keeps the ones it has.
    /// </summary>
    private static void OnAtlasSaved(IServerPlayer fromPlayer, AtlasSavePacket packet)
    {
        IInventory? hotbar = fromPlayer.InventoryManager?.GetHotbarInventory();
        // With LeftHand set, the offhand slot is used; otherwise HotbarSlot must lie in
        // 0..Count-1. For example, index 10 on a 10-slot hotbar, or a missing hotbar, gives a null
        // slot and the packet is ignored.
        ItemSlot? slot = packet.LeftHand ? fromPlayer.Entity?.LeftHandItemSlot
            : packet.HotbarSlot >= 0 && packet.HotbarSlot < hotbar?.Count ? hotbar[packet.HotbarSlot] : null;
        // Packets are dropped unless the chosen slot currently holds some kind of atlas.
        if (slot?.Itemstack?.Collectible is not ItemAtlasBase atlas) return;
        // The client's JSON is parsed from a clone so the real stack is not touched until the
        // merge below.
        ItemStack sent = slot.Itemstack.Clone();
        sent.Attributes.SetString("atlasData", packet.AtlasJson);
        AtlasData saved = atlas.GetAtlasData(sent), kept = atlas.GetAtlasData(slot.Itemstack);
        // Only tiers whose data allows removal start from an empty list; otherwise the existing
        // entries stay and the sent ones can only add to them.
        if (kept.CanRemove) kept.Entries.Clear();
        // TryAdd applies the tier's limits again, and entries it rejects are dropped without
        // notice.
        foreach (AtlasEntry entry in saved.Entries) kept.TryAdd(entry);
        kept.Note = saved.Note;
        kept.Save(slot.Itemstack);
        // Marking the slot dirty makes the server send the updated stack back to the client.
        slot.MarkDirty();
    }

    public override void AssetsLoaded(ICoreAPI api)
    {
        // The constellation service must be reloaded first, because its definitions are handed to
        // the celestial object service below.
        constellationService = new ConstellationService(api);
        constellationService.Reload();
        celestialObjectService = new CelestialObjectService(api);
        celestialObjectService.Reload();
        celestialObjectService.SetConstellationDefinitions([.. constellationService.Definitions]);
        // Mappings live only in this in-memory store for the lifetime of this mod system instance.
        discoveryStore = new InMemoryConstellationDiscoveryStore();
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        capi = api;
        if (constellationService is null)
        {
            constellationService = new ConstellationService(api);
            constellationService.Reload();
            api.Logger.Warning("[AdAstra] Constellation service was not ready in StartClientSide, created fallback instance.");
        }

        if (celestialObjectService is null)
        {
            celestialObjectService = new CelestialObjectService(api);
            celestialObjectService.Reload();
            api.Logger.Warning("[AdAstra] Celestial object service was not ready in StartClientSide, created fallback instance.");
        }

        if (discoveryStore is null)
        {
            discoveryStore = new InMemoryConstellationDiscoveryStore();
        }

        // The same Harmony id is passed to UnpatchAll in Dispose, so only these patches are
        // removed.
        harmony = new Harmony("adastra.nightsky");
        SunMoonRenderPatch.TryPatch(api, this, harmony);
        SextantZoomPatch.TryPatch(api, harmony);
        DarkVisionCompat.TryInit(api);
        // The ConfigLib callback runs the same reload as the tick poll, after
        // ConfigLoader.BumpRevision.
        ConfigLibCompat.TryInit(api, () =>
        {
            ConfigLoader.BumpRevision();
            ReloadSkyContent();
        });

        skyRenderer = new ConstellationSkyRenderer(api, this);
       
        // One renderer instance serves both stages, and Dispose unregisters it from each.
        api.Event.RegisterRenderer(skyRenderer, EnumRenderStage.Opaque, "adastra-constellation-sky");
        api.Event.RegisterRenderer(skyRenderer, EnumRenderStage.Ortho, "adastra-constellation-sky-debug");
        // Polls every 1000 ms; the returned id is kept so Dispose can remove the listener.
        configReloadListenerId = api.Event.RegisterGameTickListener(OnConfigReloadTick, 1000);
        api.Logger.Notification("[AdAstra] Registered constellation renderer.");
        RegisterInspectCommand(api);
    }

    private void OnConfigReloadTick(float dt)
    {
        if (capi is null) return;
        // Content is rebuilt only when ReloadIfChanged reports a change, not on every tick.
        if (!ConfigLoader.ReloadIfChanged(capi)) return;
        ReloadSkyContent();
    }

    /// <summary>
    /// Both services are reloaded and the constellation definitions are passed on again before the
    /// renderer is told, so it rebuilds from the new content.
    /// </summary>
    private void ReloadSkyContent()
    {
        constellationService?.Reload();
        celestialObjectService?.Reload();
        if (constellationService is not null)
        {
            celestialObjectService?.SetConstellationDefinitions([.. constellationService.Definitions]);
        }
        skyRenderer?.OnConfigReloaded();
    }

    public IReadOnlyCollection<VisibleConstellation> GetVisibleConstellationsNow(ICoreAPI api)
    {
        // The Now variants derive the query time from the world calendar; RequireService throws
        // InvalidOperationException if the service is not built yet.
        SkyQueryTime skyTime = SkyQueryTime.FromCalendar(api.World.Calendar);
        return RequireService().GetVisibleConstellations(skyTime);
    }

    public IReadOnlyCollection<VisibleConstellation> GetVisibleConstellations(SkyQueryTime skyTime)
    {
        return RequireService().GetVisibleConstellations(skyTime);
    }

    public IReadOnlyCollection<VisibleCelestialObject> GetVisibleCelestialObjectsNow(ICoreAPI api)
    {
        SkyQueryTime skyTime = SkyQueryTime.FromCalendar(api.World.Calendar);
        return RequireCelestialObjectService().GetVisibleObjects(skyTime);
    }

    public (VisibleCelestialObject? selected, double angularDistance) FindNearestVisibleInDirection(
        double viewX, double viewY, double viewZ,
        double playerX, double playerY, double playerZ)
    {
        // Without a renderer (for example on the server) this returns no object with a distance of
        // 360.0.
        if (skyRenderer is null) return (null, 360.0);
        return skyRenderer.FindNearestVisibleInDirection(viewX, viewY, viewZ, playerX, playerY, playerZ);
    }

    public (CelestialObjectDefinition? best, double dist) FindNearestNamedInDirection(
        ICoreClientAPI capi, double viewX, double viewY, double viewZ,
        double playerX, double playerY, double playerZ)
    {
        // This sentinel distance is -1.0 rather than 360.0, so callers should test the object for
        // null rather than rely on the distance.
        if (skyRenderer is null) return (null, -1.0);
        return skyRenderer.FindNearestNamedInDirection(
            viewX, viewY, viewZ, playerX, playerY, playerZ);
    }

    public (ConstellationDefinition? Constellation, CelestialObjectDefinition? Target) FindNearestAtlasTarget(
        Vintagestory.API.MathTools.Vec3f view, double playerX, double playerY, double playerZ)
    {
        if (skyRenderer is null) return (null, null);
        return skyRenderer.FindNearestAtlasTargetInDirection(view, playerX, playerY, playerZ);
    }

    public AtlasData? GetActiveAtlasData(ICoreClientAPI capi)
    {
        // The active hotbar slot wins over the left hand; null is returned when neither holds an
        // atlas.
        IClientPlayer? player = capi.World.Player;
        ItemSlot? hotbarSlot = player?.InventoryManager?.ActiveHotbarSlot;
        if (hotbarSlot?.Itemstack?.Collectible is ItemAtlasBase hAtlas)
            return hAtlas.GetAtlasData(hotbarSlot.Itemstack);

        ItemSlot? leftSlot = player?.Entity?.LeftHandItemSlot;
        if (leftSlot?.Itemstack?.Collectible is ItemAtlasBase lAtlas)
            return lAtlas.GetAtlasData(leftSlot.Itemstack);

        return null;
    }

    public CelestialObjectDefinition AddRuntimeBeacon(double anchorRelativeX, double anchorRelativeZ)
    {
        CelestialObjectDefinition definition = RequireCelestialObjectService().AddRuntimeBeacon(anchorRelativeX, anchorRelativeZ);
        // The renderer is refreshed so the new beacon appears; where there is no renderer, only
        // the service changes.
        skyRenderer?.OnConfigReloaded();
        return definition;
    }

    public CelestialObjectDefinition? RemoveNearestRuntimeBeacon(
        double anchorRelativeX,
        double anchorRelativeZ,
        double maxDistance)
    {
        CelestialObjectDefinition? removed = RequireCelestialObjectService().RemoveNearestRuntimeBeacon(
            anchorRelativeX,
            anchorRelativeZ,
            maxDistance);
        // The renderer is refreshed only when a beacon was actually removed within maxDistance.
        if (removed is not null)
        {
            skyRenderer?.OnConfigReloaded();
        }

        return removed;
    }

    public void RenderExplicitCelestialObjectsInSunMoonPass(float deltaTime, object sunMoonRenderer, CelestialRenderPhase phase)
    {
        skyRenderer?.RenderExplicitCelestialObjectsInSunMoonPass(deltaTime, sunMoonRenderer, phase);
    }

    public string? SelectHoveredCelestialDebugTarget()
    {
        return skyRenderer?.SelectHoveredCelestialDebugTarget();
    }

    /// <summary>
    /// Returns false for an unknown code or one already mapped, so the first mapping time is kept:
    /// mapping the same code at hour 10 and again at hour 20 leaves 10 stored.
    /// </summary>
    public bool TryMapConstellation(string playerUid, string constellationCode, double mappedAtTotalHours)
    {
        if (!RequireService().TryGetDefinition(constellationCode, out _)) return false;
        if (RequireStore().IsMapped(playerUid, constellationCode)) return false;
        RequireStore().SetMapped(playerUid, constellationCode, mappedAtTotalHours);
        return true;
    }

    public IReadOnlyCollection<ConstellationMappingProgress> GetMappedConstellations(string playerUid)
    {
        return RequireStore().GetMappedConstellations(playerUid);
    }

    /// <summary>
    /// These three helpers turn a missing service or store into an InvalidOperationException
    /// instead of a null dereference.
    /// </summary>
    private ConstellationService RequireService()
    {
        return constellationService ?? throw new InvalidOperationException("Constellation service is not initialized yet.");
    }

    private CelestialObjectService RequireCelestialObjectService()
    {
        return celestialObjectService ?? throw new InvalidOperationException("Celestial object service is not initialized yet.");
    }

    private IConstellationDiscoveryStore RequireStore()
    {
        return discoveryStore ?? throw new InvalidOperationException("Discovery store is not initialized yet.");
    }
    
    /// <summary>
    /// The command reads the player's position and view vector and reports the visible object
    /// nearest to where they are looking.
    /// </summary>
    private void RegisterInspectCommand(ICoreClientAPI api)
    {
        api.ChatCommands.GetOrCreate("aainspect")
            .WithDescription("[AdAstra] Dump parameters of the nearest celestial object to your look direction")
            .HandleWith(_ =>
            {
                var player = api.World.Player;
                var view = player.Entity.Pos.GetViewVector();
                var pos  = player.Entity.Pos;

                // This uses the same 360.0 sentinel as FindNearestVisibleInDirection when no
                // renderer exists.
                var (vis, dist) = skyRenderer is not null
                    ? skyRenderer.FindNearestVisibleInDirection(
                        view.X, view.Y, view.Z, pos.X, pos.Y, pos.Z)
                    : (null, 360.0);

                if (vis is null)
                    return TextCommandResult.Success("[AdAstra] No celestial objects visible.");

                // The dump is posted as a chat message, so the command itself returns an empty
                // success text.
                api.ShowChatMessage(AdAstra.Items.ItemCelestialInspector.BuildDump(vis.Value, dist));
                return TextCommandResult.Success("");
            });
    }

    public override void Dispose()
    {
        // Renderers and the tick listener exist only on the client, so they are removed only when
        // capi was set.
        if (capi is not null && skyRenderer is not null)
        {
            capi.Event.UnregisterRenderer(skyRenderer, EnumRenderStage.Opaque);
            capi.Event.UnregisterRenderer(skyRenderer, EnumRenderStage.Ortho);
            skyRenderer.Dispose();
        }
        if (capi is not null && configReloadListenerId != 0)
        {
            capi.Event.UnregisterGameTickListener(configReloadListenerId);
        }
        skyRenderer = null;
        // The patch and compatibility classes hold static state, which is cleared before the
        // Harmony patches are removed.
        SunMoonRenderPatch.Clear();
        SextantZoomPatch.Clear();
        DarkVisionCompat.Clear();
        ConfigLibCompat.Clear();
        harmony?.UnpatchAll("adastra.nightsky");
        harmony = null;
        capi = null;
        configReloadListenerId = 0;
        base.Dispose();
    }
}
