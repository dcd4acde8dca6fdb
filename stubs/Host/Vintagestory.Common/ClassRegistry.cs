// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.Common
{
    /// <summary>Keeps every registered class by name and hands it back.</summary>
    public class ClassRegistry : IClassRegistryAPI
    {
        public Dictionary<string, Type> BlockClassToTypeMapping { get; } = new();
        public Dictionary<string, Type> ItemClassToTypeMapping { get; } = new();
        public Dictionary<string, Type> BlockEntityClassToTypeMapping { get; } = new();
        public Dictionary<string, Type> EntityClassToTypeMapping { get; } = new();
        public Dictionary<string, Type> EntityBehaviorClassToTypeMapping { get; } = new();
        public Dictionary<string, Type> BlockBehaviorClassToTypeMapping { get; } = new();
        public Dictionary<string, Type> BlockEntityBehaviorClassToTypeMapping { get; } = new();
        public Dictionary<string, Type> CollectibleBehaviorClassToTypeMapping { get; } = new();
        public Dictionary<string, Type> CropBehaviorClassToTypeMapping { get; } = new();
        public Dictionary<string, EntityProperties> EntityClassConfigs { get; } = new();
        public Dictionary<string, GetMountableDelegate> Mountables { get; } = new();
        public Dictionary<string, Type> InventoryClassToTypeMapping { get; } = new();
        public Dictionary<string, Type> ParticleProviderTypeMapping { get; } = new();
        public Dictionary<string, Type> EntityRendererClassNameToTypeMapping { get; } = new();
        public void RegisterParticlePropertyProvider(string className, Type ParticleProvider) => Add(ParticleProviderTypeMapping, "particle provider", className, ParticleProvider);

        /// <summary>The internal registry the API's calls go to; the stand-in is its own.</summary>
        private readonly ClassRegistry registry;
        public ClassRegistry() { registry = this; }

        /// <summary>Every registration in order, as "kind name -> type" (the start prints it).</summary>
        public List<string> Log { get; } = new();

        public void Add(Dictionary<string, Type> map, string kind, string name, Type type)
        {
            map[name] = type;
            Log.Add($"{kind} {name} -> {type?.FullName}");
        }

        static Type Get(Dictionary<string, Type> map, string name) => name != null && map.TryGetValue(name, out var t) ? t : null;

        public Type GetBlockClass(string blockClass) => Get(BlockClassToTypeMapping, blockClass);
        public Type GetItemClass(string itemClass) => Get(ItemClassToTypeMapping, itemClass);
        public Type GetBlockEntity(string blockEntityClass) => Get(BlockEntityClassToTypeMapping, blockEntityClass);
        public string GetBlockEntityClass(Type type)
        {
            foreach (var kv in BlockEntityClassToTypeMapping) if (kv.Value == type) return kv.Key;
            return null;
        }
        public Type GetEntityBehaviorClass(string entityBehaviorName) => Get(EntityBehaviorClassToTypeMapping, entityBehaviorName);
        public Type GetBlockBehaviorClass(string blockBehaviorName) => Get(BlockBehaviorClassToTypeMapping, blockBehaviorName);
        public Type GetCollectibleBehaviorClass(string name) => Get(CollectibleBehaviorClassToTypeMapping, name);

        public void RegisterInventoryClass(string inventoryClass, Type inventory) => Add(InventoryClassToTypeMapping, "inventory", inventoryClass, inventory);

        /// <summary>A new inventory of the registered class, made with its (inventoryId, api) constructor; null for an unknown class.</summary>
        public InventoryBase CreateInventory(string inventoryClass, string inventoryId, ICoreAPI api)
        {
            var t = Get(InventoryClassToTypeMapping, inventoryClass);
            return t == null ? null : (InventoryBase)Activator.CreateInstance(t, inventoryId, api);
        }

        public BlockEntity CreateBlockEntity(string blockEntityClass)
        {
            var t = GetBlockEntity(blockEntityClass);
            return t == null ? null : (BlockEntity)Activator.CreateInstance(t);
        }

        public Entity CreateEntity(string entityClass)
        {
            var t = Get(EntityClassToTypeMapping, entityClass);
            return t == null ? null : (Entity)Activator.CreateInstance(t);
        }

        public string GetEntityClassName(Type entityType)
        {
            foreach (var kv in EntityClassToTypeMapping) if (kv.Value == entityType) return kv.Key;
            return null;
        }

        /// <summary>Creates the entity of the type's class, carrying the type's code and properties.</summary>
        public Entity CreateEntity(EntityProperties entityType)
        {
            var e = CreateEntity(entityType.Class) ?? throw new ArgumentException("No entity class registered as '" + entityType.Class + "'");
            e.Code = entityType.Code;
            e.Properties = entityType.Clone();
            return e;
        }

        public EntityBehavior CreateEntityBehavior(Entity forEntity, string entityBehaviorName)
        {
            var t = GetEntityBehaviorClass(entityBehaviorName);
            return t == null ? null : (EntityBehavior)Activator.CreateInstance(t, forEntity);
        }
    }
}
