// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>One layer of the world map; it may add its own elements when the map dialog is composed.</summary>
    public abstract class MapLayer
    {
        protected ICoreAPI api;
        protected IWorldMapManager mapSink;

        protected MapLayer(ICoreAPI api, IWorldMapManager mapSink) { this.api = api; this.mapSink = mapSink; }

        public abstract string Title { get; }
        public virtual string LayerGroupCode => Title;
        public abstract EnumMapAppSide DataSide { get; }

        public virtual void ComposeDialogExtras(GuiDialogWorldMap guiDialogWorldMap, GuiComposer compo) { }
        public virtual void Dispose() { }
    }
}
