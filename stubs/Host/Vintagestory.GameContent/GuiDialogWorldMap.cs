// Stand-in for the host game's API.
using Vintagestory.API.Client;

namespace Vintagestory.GameContent
{
    /// <summary>The world map dialog: on opening it composes itself, then lets each map layer add its extras.</summary>
    public class GuiDialogWorldMap : GuiDialogGeneric
    {
        readonly WorldMapManager mapMgr;

        public GuiDialogWorldMap(WorldMapManager mapMgr, ICoreClientAPI capi) : base("World Map", capi) { this.mapMgr = mapMgr; }

        public override string ToggleKeyCombinationCode => "worldmapdialog";

        public override void OnGuiOpened()
        {
            ClearComposers();
            var bounds = ElementBounds.Fixed(0, 0, 800, 600).WithAlignment(EnumDialogArea.CenterMiddle);
            SingleComposer = capi.Gui.CreateCompo("worldmap", bounds)
                .AddShadedDialogBG(ElementBounds.Fill)
                .AddDialogTitleBar(DialogTitle, () => TryClose())
                .Compose();
            foreach (var layer in mapMgr.MapLayers.ToArray()) layer.ComposeDialogExtras(this, SingleComposer);
        }
    }
}
