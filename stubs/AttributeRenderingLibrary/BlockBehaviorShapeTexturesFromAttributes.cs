// Replaces the outside plug-in Attribute Rendering Library: the block behavior that builds (and caches by material choices) the block's mesh; the host renders nothing, so the meshes are empty.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AttributeRenderingLibrary
{
    public class BlockBehaviorShapeTexturesFromAttributes : BlockBehavior
    {
        readonly Dictionary<string, MeshData> meshes = new Dictionary<string, MeshData>();

        public BlockBehaviorShapeTexturesFromAttributes(Block block) : base(block) { }

        /// <summary>The mesh of the shape with these choices, made once per shape and choices.</summary>
        public MeshData GetOrCreateMesh(Variants variants, CompositeShape shape, BlockPos pos)
        {
            string key = (shape?.Base?.ToString() ?? "") + "/" + variants;
            if (!meshes.TryGetValue(key, out var mesh)) meshes[key] = mesh = new MeshData();
            return mesh;
        }
    }
}
