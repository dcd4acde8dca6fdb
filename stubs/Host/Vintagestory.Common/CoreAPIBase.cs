// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.Common
{
    /// <summary>What both sides share: registries, mod configs in DataBasePath/ModConfig, the mod loader, assets, commands.</summary>
    public abstract class CoreAPIBase : ICoreAPI
    {
        protected CoreAPIBase(string dataPath, AssetManager assets)
        {
            DataBasePath = dataPath;
            AssetsImpl = assets;
            ChatCommandsImpl = new ChatCommandApi(this);
            // The host's own entity class, which entity types name in their "class".
            Registered.EntityClassToTypeMapping["EntityAgent"] = typeof(EntityAgent);
        }

        public abstract EnumAppSide Side { get; }
        public abstract EventApiBase EventBase { get; }
        public abstract WorldImpl WorldImpl { get; }
        public IWorldAccessor World => WorldImpl;
        public IEventAPI Event => EventBase;
        public abstract INetworkAPI Network { get; }
        public ChatCommandApi ChatCommandsImpl { get; }
        public IChatCommandApi ChatCommands => ChatCommandsImpl;
        public LoggerBase LoggerImpl { get; set; }
        public ILogger Logger => LoggerImpl;
        public ModLoader ModLoaderImpl { get; } = new ModLoader();
        public IModLoader ModLoader => ModLoaderImpl;
        public AssetManager AssetsImpl { get; }
        public IAssetManager Assets => AssetsImpl;
        public ClassRegistry Registered { get; } = new ClassRegistry();
        public IClassRegistryAPI ClassRegistry => Registered;
        /// <summary>The registry itself (the host's internal one, e.g. for inventory classes).</summary>
        public ClassRegistry ClassRegistryNative => Registered;
        /// <summary>The recipe registries by code.</summary>
        public Dictionary<string, RecipeRegistryBase> RecipeRegistries { get; } = new Dictionary<string, RecipeRegistryBase>();

        /// <summary>Creates the recipe registry of that code once and hands it back.</summary>
        public T RegisterRecipeRegistry<T>(string recipeRegistryCode) where T : RecipeRegistryBase
        {
            if (!RecipeRegistries.TryGetValue(recipeRegistryCode, out var registry))
            {
                RecipeRegistries[recipeRegistryCode] = registry = Activator.CreateInstance<T>();
                Registered.Log.Add("reciperegistry " + recipeRegistryCode + " -> " + typeof(T).Name);
            }
            return (T)registry;
        }
        public ICollectibleTagRegistry CollectibleTagRegistry => tagRegistry ??= new CollectibleTagRegistry(Logger);
        CollectibleTagRegistry tagRegistry;
        public Dictionary<string, object> ObjectCache { get; } = new Dictionary<string, object>();
        public string DataBasePath { get; }

        public string GetOrCreateDataPath(string foldername)
        {
            var path = Path.Combine(DataBasePath, foldername);
            Directory.CreateDirectory(path);
            return path;
        }

        string ConfigPath(string filename) => Path.Combine(GetOrCreateDataPath("ModConfig"), filename);

        public T LoadModConfig<T>(string filename)
        {
            var path = ConfigPath(filename);
            if (!File.Exists(path)) return default;
            if (typeof(T) == typeof(TreeAttribute)) return (T)(object)ToTree(JObject.Parse(File.ReadAllText(path)));
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        /// <summary>A JSON object as a tree: whole numbers as ints, other numbers as doubles, objects as sub-trees.</summary>
        static TreeAttribute ToTree(JObject obj)
        {
            var tree = new TreeAttribute();
            foreach (var prop in obj.Properties())
            {
                switch (prop.Value.Type)
                {
                    case JTokenType.Integer: tree.SetInt(prop.Name, (int)prop.Value); break;
                    case JTokenType.Float: tree.SetDouble(prop.Name, (double)prop.Value); break;
                    case JTokenType.Boolean: tree.SetBool(prop.Name, (bool)prop.Value); break;
                    case JTokenType.String: tree.SetString(prop.Name, (string)prop.Value); break;
                    case JTokenType.Object: tree[prop.Name] = ToTree((JObject)prop.Value); break;
                }
            }
            return tree;
        }

        public JsonObject LoadModConfig(string filename)
        {
            var path = ConfigPath(filename);
            return File.Exists(path) ? new JsonObject(JToken.Parse(File.ReadAllText(path))) : null;
        }

        public void StoreModConfig<T>(T jsonSerializeableData, string filename)
        {
            var path = ConfigPath(filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(jsonSerializeableData, Formatting.Indented));
        }

        public void StoreModConfig(JsonObject jobj, string filename)
        {
            var path = ConfigPath(filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, jobj.Token.ToString(Formatting.Indented));
        }

        public void RegisterBlockClass(string blockClassName, Type blockType) => Registered.Add(Registered.BlockClassToTypeMapping, "block", blockClassName, blockType);
        public void RegisterItemClass(string itemClassName, Type itemType) => Registered.Add(Registered.ItemClassToTypeMapping, "item", itemClassName, itemType);
        public void RegisterBlockEntityClass(string className, Type blockentityType) => Registered.Add(Registered.BlockEntityClassToTypeMapping, "blockentity", className, blockentityType);
        public void RegisterEntity(string className, Type entity) => Registered.Add(Registered.EntityClassToTypeMapping, "entity", className, entity);
        public void RegisterEntityClass(string entityClassName, EntityProperties config) { Registered.EntityClassConfigs[entityClassName] = config; Registered.Log.Add("entityclass " + entityClassName); }
        public void RegisterEntityBehaviorClass(string className, Type entityBehavior) => Registered.Add(Registered.EntityBehaviorClassToTypeMapping, "entitybehavior", className, entityBehavior);
        public void RegisterBlockBehaviorClass(string className, Type blockBehaviorType) => Registered.Add(Registered.BlockBehaviorClassToTypeMapping, "blockbehavior", className, blockBehaviorType);
        public void RegisterBlockEntityBehaviorClass(string className, Type blockEntityBehaviorType) => Registered.Add(Registered.BlockEntityBehaviorClassToTypeMapping, "blockentitybehavior", className, blockEntityBehaviorType);
        public void RegisterCollectibleBehaviorClass(string className, Type collectibleBehaviorType) => Registered.Add(Registered.CollectibleBehaviorClassToTypeMapping, "collectiblebehavior", className, collectibleBehaviorType);
        public void RegisterCropBehavior(string className, Type type) => Registered.Add(Registered.CropBehaviorClassToTypeMapping, "cropbehavior", className, type);
        public void RegisterMountable(string className, GetMountableDelegate mountableInstancer) { Registered.Mountables[className] = mountableInstancer; Registered.Log.Add("mountable " + className); }

        /// <summary>Creates an entity of a registered class (or the given type) with the named registered behaviors, ready to spawn.</summary>
        public Entity CreateEntity(string entityClass, AssetLocation code, params string[] behaviorCodes)
        {
            var e = Registered.CreateEntity(entityClass) ?? throw new ArgumentException("No entity class " + entityClass);
            e.Code = code;
            e.Properties = new EntityProperties { Code = code, Class = entityClass };
            foreach (var b in behaviorCodes) e.AddBehavior(Registered.CreateEntityBehavior(e, b) ?? throw new ArgumentException("No entity behavior " + b));
            return e;
        }
    }
}
