// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The host's world map: keeps the registered map layers (one of each on each side, by position) and, on the client, the map dialog on hotkey M.</summary>
    public class WorldMapManager : ModSystem, IWorldMapManager
    {
        readonly List<(string code, Type type, double position)> registry = new List<(string, Type, double)>();
        ICoreAPI api;
        public List<MapLayer> MapLayers = new List<MapLayer>();
        public GuiDialogWorldMap worldMapDlg;

        public bool IsOpened => worldMapDlg?.IsOpened() == true;

        public override void Start(ICoreAPI api)
        {
            this.api = api;
            RegisterMapLayer<WaypointMapLayer>("waypoints", 2);
            foreach (var r in registry.Where(r => !MapLayers.Any(l => l.GetType() == r.type)).ToList()) AddLayer(r.type);
        }

        public override void StartClientSide(ICoreClientAPI capi)
        {
            capi.Input.RegisterHotKey("worldmapdialog", "Show World Map", GlKeys.M, HotkeyType.HelpAndOverlays);
            worldMapDlg = new GuiDialogWorldMap(this, capi);
            capi.Gui.RegisterDialog(worldMapDlg);
        }

        public void RegisterMapLayer<T>(string code, double position) where T : MapLayer
        {
            registry.RemoveAll(r => r.code == code);
            registry.Add((code, typeof(T), position));
            (api as Vintagestory.Common.CoreAPIBase)?.Registered.Log.Add($"map layer {code} -> {typeof(T).FullName}");
            if (api != null) AddLayer(typeof(T));
        }

        void AddLayer(Type type)
        {
            MapLayers.RemoveAll(l => l.GetType() == type);
            MapLayers.Add((MapLayer)Activator.CreateInstance(type, api, this));
            MapLayers = MapLayers.OrderBy(l => registry.FirstOrDefault(r => r.type == l.GetType()).position).ToList();
        }

        public override void Dispose()
        {
            foreach (var l in MapLayers) l.Dispose();
        }
    }
}
