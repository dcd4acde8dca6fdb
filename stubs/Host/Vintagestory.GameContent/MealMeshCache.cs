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

        public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Client;

        public MultiTextureMeshRef GetOrCreateMealInContainerMeshRef(Block containerBlock, CookingRecipe forRecipe, ItemStack[] contentStacks, Vec3f foodTranslate = null)
        {
            var key = containerBlock.Code + "/" + forRecipe?.Code;
            foreach (var stack in contentStacks ?? new ItemStack[0]) key += "/" + stack?.Collectible?.Code + "x" + stack?.StackSize;
            if (!meshRefs.TryGetValue(key, out var meshRef) || meshRef.Disposed) meshRefs[key] = meshRef = new MultiTextureMeshRef();
            return meshRef;
        }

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
