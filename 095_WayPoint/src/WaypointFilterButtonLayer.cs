/*
 * A client-side world map layer that holds no map data. When the world map dialog composes its
 * extras, the layer adds its own composer with a single small button, and clicking that button
 * opens or closes the shared waypoint filter dialog.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace WayPoint;

/// <summary>
/// Adds a small "Filters…" button to the in-game world map dialog.
/// </summary>
public sealed class WaypointFilterButtonLayer : MapLayer
{
    private readonly ICoreClientAPI capi;

    public override string Title => "In World FIlter";

    public override string LayerGroupCode => "Filter";

    public override EnumMapAppSide DataSide => EnumMapAppSide.Client;

    public WaypointFilterButtonLayer(ICoreAPI api, IWorldMapManager mapSink) : base(api, mapSink)
    {
        capi = api as ICoreClientAPI;
    }

    public override void ComposeDialogExtras(GuiDialogWorldMap mapDlg, GuiComposer worldMapComposer)
    {
        // On a server-side API the cast yields null and the layer adds nothing.
        if (capi == null) return;

        // The composer is stored in the map dialog's Composers under this key, so composing again
        // replaces the earlier button composer rather than adding a second one.
        string key = "worldmap-layer-" + LayerGroupCode;

        ElementBounds parent = ElementStdBounds.AutosizedMainDialog
            .WithAlignment(EnumDialogArea.CenterMiddle)
            .WithFixedAlignmentOffset(-GuiStyle.DialogToScreenPadding, 0);

        GuiComposer c = capi.Gui.CreateCompo(key, parent);
        ElementBounds btnBounds = ElementBounds.Fixed(-200, 18, 200, 24);        // fixed width/height

        c.AddSmallButton(Lang.Get("Filters…"), OnOpenFilters, btnBounds, EnumButtonStyle.Normal, "wpfilters-open");

        c.Compose(true);
        mapDlg.Composers[key] = c;

    }

    private bool OnOpenFilters()
    {
        if (capi == null) return true;

        WaypointFilterDialog.Toggle(capi);

        // Returning true reports the click as handled, also when no client API is present.
        return true;
    }
}
