// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A rift: a tear in the world at Position, Size across, alive from SpawnedTotalHours to DieAtTotalHours.</summary>
    [ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
    public class Rift
    {
        public int RiftId;
        public Vec3d Position;
        public float Size = 1;
        public double SpawnedTotalHours;
        public double DieAtTotalHours;
    }

    /// <summary>Keeps the world's rifts by id, the server's sent to its clients; nearestRifts holds those close to the client's player (here: all, nearest first).</summary>
    public class ModSystemRifts : ModSystem
    {
        public Dictionary<int, Rift> riftsById = new Dictionary<int, Rift>();
        public Rift[] nearestRifts = new Rift[0];
        ICoreAPI api;

        /// <summary>A new, unused rift id: one above the highest in use.</summary>
        public int NextRiftId => riftsById.Keys.DefaultIfEmpty(0).Max() + 1;
        /// <summary>The server's rifts.</summary>
        public List<Rift> ServerRifts => riftsById.Values.ToList();

        /// <summary>The server's rift list as sent to clients on channel "rifts".</summary>
        [ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
        public class RiftList { public List<Rift> rifts; }

        public override void Start(ICoreAPI api)
        {
            this.api = api;
            api.Network.RegisterChannel("rifts").RegisterMessageType<RiftList>();
        }

        /// <summary>A joining player is told the rifts; a client keeps the list it is sent.</summary>
        public override void StartServerSide(Vintagestory.API.Server.ICoreServerAPI api) => api.Event.PlayerJoin += p => BroadCastRifts(p);
        public override void StartClientSide(Vintagestory.API.Client.ICoreClientAPI api) => api.Network.GetChannel("rifts").SetMessageHandler<RiftList>(list =>
        {
            riftsById.Clear();
            foreach (var rift in list.rifts ?? new List<Rift>()) riftsById[rift.RiftId] = rift;
            BroadCastRifts();
        });

        /// <summary>The server sends its rift list to the player (null: everyone); on each side nearestRifts follows riftsById.</summary>
        public void BroadCastRifts(IPlayer onlyToPlayer = null)
        {
            var channel = (api as Vintagestory.API.Server.ICoreServerAPI)?.Network.GetChannel("rifts");
            var list = new RiftList { rifts = riftsById.Values.ToList() };
            if (onlyToPlayer is Vintagestory.API.Server.IServerPlayer player) channel?.SendPacket(list, player);
            else channel?.BroadcastPacket(list);
            var at = (api as Vintagestory.API.Client.ICoreClientAPI)?.World?.Player?.Entity?.Pos?.XYZ;
            nearestRifts = riftsById.Values.OrderBy(r => at == null || r.Position == null ? 0 : r.Position.DistanceTo(at)).ToArray();
        }
    }
}
