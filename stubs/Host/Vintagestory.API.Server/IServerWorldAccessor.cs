// Stand-in for the host game's API.
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Server
{
    public interface IServerWorldAccessor : IWorldAccessor
    {
        ConcurrentDictionary<long, Entity> LoadedEntities { get; }
        /// <summary>Entity codes renamed since a save, old code to new.</summary>
        System.Collections.Generic.Dictionary<string, string> RemappedEntities { get; }
        void DespawnEntity(Entity entity, EntityDespawnData reason);
        int Seed { get; }
        int SeaLevel { get; }
    }
}
