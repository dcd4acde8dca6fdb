// Replaces the outside plug-in Attribute Rendering Library: its start, which registers the block and block entity behaviors that take shape and textures from stack attributes.
using Vintagestory.API.Common;

namespace AttributeRenderingLibrary
{
    public class AttributeRenderingLibraryModSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            api.RegisterBlockBehaviorClass("AttributeRenderingLibrary.ShapeTexturesFromAttributes", typeof(BlockBehaviorShapeTexturesFromAttributes));
            api.RegisterBlockEntityBehaviorClass("AttributeRenderingLibrary.ShapeTexturesFromAttributes", typeof(BlockEntityBehaviorShapeTexturesFromAttributes));
        }
    }
}
