// Stand-in for the host game's API.
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Server
{
    public interface IServerWorldAccessor : IWorldAccessor
    {
        ConcurrentDictionary<long, Entity> LoadedEntities { get; }
        void DespawnEntity(Entity entity, EntityDespawnData reason);
    }
}
