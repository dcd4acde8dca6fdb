// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The players' waypoints: all of them, and on the client the own player's ones; icon textures by icon name (none loaded by the stand-in).</summary>
    public class WaypointMapLayer : MapLayer
    {
        public List<Waypoint> Waypoints = new List<Waypoint>();
        public List<Waypoint> ownWaypoints = new List<Waypoint>();
        public Dictionary<string, LoadedTexture> texturesByIcon = new Dictionary<string, LoadedTexture>();

        public WaypointMapLayer(ICoreAPI api, IWorldMapManager mapSink) : base(api, mapSink) { }

        public override string Title => "Player Set Markers";
        public override EnumMapAppSide DataSide => EnumMapAppSide.Server;
    }
}
