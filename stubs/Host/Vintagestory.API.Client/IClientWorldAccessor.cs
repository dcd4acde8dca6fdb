// Stand-in for the host game's API.
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Client
{
    public interface IClientWorldAccessor : IWorldAccessor
    {
        IClientPlayer Player { get; }
        ConcurrentDictionary<long, Entity> LoadedEntities { get; }
    }
}
