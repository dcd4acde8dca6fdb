/*
 * Client-side mod setup that loads only on the client. Start-up binds the filter and distance
 * state to the client API, initialises the toggle, adds a HUD renderer to the orthographic stage,
 * creates the filter input handler and registers the "waypointfilter" map layer. On every level
 * finalize the two state classes are bound again, the toggle and cached filter dialog are reset
 * and the input handler is re-registered. Dispose removes the renderer and the finalize handler.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace WayPoint;

public sealed class ModSystemWayPoint : ModSystem
{
    private ICoreClientAPI capi;
    private WaypointHudRenderer hud;
    private WaypointFilterInputHandler filterInput;

    public override bool ShouldLoad(EnumAppSide side) => side == EnumAppSide.Client;

    public override void StartClientSide(ICoreClientAPI api)
    {
        capi = api;

        WaypointFilterState.Bind(capi);
        WaypointDistanceState.Bind(capi);
        WaypointToggle.Init(capi);

        capi.Event.LevelFinalize += OnLevelFinalize;

        hud = new WaypointHudRenderer(capi);
        capi.Event.RegisterRenderer(hud, EnumRenderStage.Ortho);

        filterInput = new WaypointFilterInputHandler(capi);

        capi.ModLoader.GetModSystem<WorldMapManager>()?.RegisterMapLayer<WaypointFilterButtonLayer>("waypointfilter", 100);
    }

    private void OnLevelFinalize()
    {
        if (capi != null)
        {
            WaypointFilterState.Bind(capi);
            WaypointDistanceState.Bind(capi);
        }
        WaypointToggle.Reset();
        // Dropping the cached dialog makes the next Toggle build a new one for the newly loaded
        // level.
        WaypointFilterDialog.ResetInstance();
        filterInput?.EnsureRegistered();
    }

    public override void Dispose()
    {
        if (hud != null)
        {
            capi?.Event.UnregisterRenderer(hud, EnumRenderStage.Ortho);
            hud = null;
        }
        if (capi != null)
            capi.Event.LevelFinalize -= OnLevelFinalize;

        capi = null;
    }
}
