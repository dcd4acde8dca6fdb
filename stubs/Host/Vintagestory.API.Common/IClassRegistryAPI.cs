// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    public interface IClassRegistryAPI
    {
        Dictionary<string, Type> BlockClassToTypeMapping { get; }
        Dictionary<string, Type> ItemClassToTypeMapping { get; }
        Dictionary<string, Type> BlockEntityClassToTypeMapping { get; }
        Dictionary<string, Type> EntityClassToTypeMapping { get; }
        Dictionary<string, Type> EntityBehaviorClassToTypeMapping { get; }
        Dictionary<string, Type> BlockBehaviorClassToTypeMapping { get; }
        Dictionary<string, Type> BlockEntityBehaviorClassToTypeMapping { get; }
        Dictionary<string, Type> CollectibleBehaviorClassToTypeMapping { get; }
        /// <summary>Registers a particle properties class so particles of that class can be sent between server and client.</summary>
        void RegisterParticlePropertyProvider(string className, Type ParticleProvider);
        Type GetBlockClass(string blockClass);
        Type GetItemClass(string itemClass);
        Type GetBlockEntity(string blockEntityClass);
        string GetBlockEntityClass(Type type);
        Type GetEntityBehaviorClass(string entityBehaviorName);
        Type GetBlockBehaviorClass(string blockBehaviorName);
        Type GetCollectibleBehaviorClass(string name);
        BlockEntity CreateBlockEntity(string blockEntityClass);
        Entity CreateEntity(string entityClass);
        string GetEntityClassName(Type entityType);
        Entity CreateEntity(EntityProperties entityType);
        EntityBehavior CreateEntityBehavior(Entity forEntity, string entityBehaviorName);
    }
}
