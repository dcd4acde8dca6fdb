// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A rift: a tear in the world at Position, Size across, alive from SpawnedTotalHours to DieAtTotalHours.</summary>
    public class Rift
    {
        public int RiftId;
        public Vec3d Position;
        public float Size = 1;
        public double SpawnedTotalHours;
        public double DieAtTotalHours;
    }

    /// <summary>Keeps the world's rifts by id; nearestRifts holds those close to the client's player (here: all, nearest first).</summary>
    public class ModSystemRifts : ModSystem
    {
        public Dictionary<int, Rift> riftsById = new Dictionary<int, Rift>();
        public Rift[] nearestRifts = new Rift[0];
        ICoreAPI api;

        /// <summary>A new, unused rift id: one above the highest in use.</summary>
        public int NextRiftId => riftsById.Keys.DefaultIfEmpty(0).Max() + 1;
        /// <summary>The server's rifts.</summary>
        public List<Rift> ServerRifts => riftsById.Values.ToList();

        public override void Start(ICoreAPI api) { this.api = api; }

        /// <summary>Hands the rift list on to the players (null: everyone); the stand-in has one world, so each side sees riftsById and nearestRifts follows it.</summary>
        public void BroadCastRifts(IPlayer onlyToPlayer = null)
        {
            var at = (api as Vintagestory.API.Client.ICoreClientAPI)?.World?.Player?.Entity?.Pos?.XYZ;
            nearestRifts = riftsById.Values.OrderBy(r => at == null || r.Position == null ? 0 : r.Position.DistanceTo(at)).ToArray();
        }
    }
}
