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
        /// <summary>An explosion at pos: entities within injureRadius take damage; blocks within destructionRadius break unless the blast only hurts entities.</summary>
        void CreateExplosion(Vintagestory.API.MathTools.BlockPos pos, EnumBlastType blastType, double destructionRadius, double injureRadius, float blockDropChanceMultiplier = 1f, string ignitedByPlayerUid = null);
        int Seed { get; }
        int SeaLevel { get; }
    }
}
