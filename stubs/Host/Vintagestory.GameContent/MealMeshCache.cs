// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>The client's meshes of meals in their containers, made once per container, recipe and contents.</summary>
    public class MealMeshCache : ModSystem
    {
        readonly Dictionary<string, MultiTextureMeshRef> meshRefs = new Dictionary<string, MultiTextureMeshRef>();

        ICoreAPI capi;

        public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Client;
        public override void StartClientSide(Vintagestory.API.Client.ICoreClientAPI api) => capi = api;

        public MultiTextureMeshRef GetOrCreateMealInContainerMeshRef(Block containerBlock, CookingRecipe forRecipe, ItemStack[] contentStacks, Vec3f foodTranslate = null)
        {
            var key = containerBlock.Code + "/" + forRecipe?.Code;
            foreach (var stack in contentStacks ?? new ItemStack[0]) key += "/" + stack?.Collectible?.Code + "x" + stack?.StackSize;
            if (!meshRefs.TryGetValue(key, out var meshRef) || meshRef.Disposed) meshRefs[key] = meshRef = new MultiTextureMeshRef();
            return meshRef;
        }

        /// <summary>The mesh ref of the container stack with its meal.</summary>
        public MultiTextureMeshRef GetOrCreateMealInContainerMeshRef(IBlockMealContainer container, ItemStack containerStack, Vec3f foodTranslate = null)
            => GetOrCreateMealInContainerMeshRef(container as Block, container?.GetCookingRecipe(capi?.World, containerStack), container?.GetNonEmptyContents(capi?.World, containerStack), foodTranslate);

        /// <summary>The pie's mesh (the stand-in's meshes are empty).</summary>
        public MeshData GetPieMesh(ItemStack pieStack, ModelTransform transform = null) => pieStack == null ? null : new MeshData(4, 6);
        /// <summary>The mesh of a meal's contents (the stand-in's meshes are empty).</summary>
        public MeshData GenMealMesh(CookingRecipe cookingRecipe, ItemStack[] contentStacks, Vec3f foodTranslate = null) => contentStacks == null || contentStacks.Length == 0 ? null : new MeshData(4, 6);

        public override void Dispose()
        {
            foreach (var r in meshRefs.Values) r.Dispose();
            meshRefs.Clear();
        }

        /// <summary>True when any content stack has rotted (its code is "rot").</summary>
        public static bool ContentsRotten(ItemStack[] contentStacks)
        {
            foreach (var stack in contentStacks ?? new ItemStack[0])
                if (stack?.Collectible?.Code?.Path == "rot") return true;
            return false;
        }
    }
}
