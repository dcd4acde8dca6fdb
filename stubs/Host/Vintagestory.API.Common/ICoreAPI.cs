// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    public interface ICoreAPI
    {
        EnumAppSide Side { get; }
        IWorldAccessor World { get; }
        IEventAPI Event { get; }
        INetworkAPI Network { get; }
        IChatCommandApi ChatCommands { get; }
        ILogger Logger { get; }
        IModLoader ModLoader { get; }
        IAssetManager Assets { get; }
        IClassRegistryAPI ClassRegistry { get; }
        ICollectibleTagRegistry CollectibleTagRegistry { get; }
        Dictionary<string, object> ObjectCache { get; }
        string DataBasePath { get; }
        string GetOrCreateDataPath(string foldername);

        T LoadModConfig<T>(string filename);
        JsonObject LoadModConfig(string filename);
        void StoreModConfig<T>(T jsonSerializeableData, string filename);
        void StoreModConfig(JsonObject jobj, string filename);

        void RegisterBlockClass(string blockClassName, Type blockType);
        void RegisterItemClass(string itemClassName, Type itemType);
        void RegisterBlockEntityClass(string className, Type blockentityType);
        void RegisterEntity(string className, Type entity);
        void RegisterEntityClass(string entityClassName, EntityProperties config);
        void RegisterEntityBehaviorClass(string className, Type entityBehavior);
        void RegisterBlockBehaviorClass(string className, Type blockBehaviorType);
        void RegisterBlockEntityBehaviorClass(string className, Type blockEntityBehaviorType);
        void RegisterCollectibleBehaviorClass(string className, Type collectibleBehaviorType);
        void RegisterCropBehavior(string className, Type type);
        void RegisterMountable(string className, GetMountableDelegate mountableInstancer);
        T RegisterRecipeRegistry<T>(string recipeRegistryCode) where T : RecipeRegistryBase;
    }
}
