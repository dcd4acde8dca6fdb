// Replaces the outside plug-in Attribute Rendering Library: the block entity behavior that keeps the placed block's material choices (taken from the placed stack).
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace AttributeRenderingLibrary
{
    public class BlockEntityBehaviorShapeTexturesFromAttributes : BlockEntityBehavior
    {
        public Variants Variants { get; private set; } = new Variants();

        public BlockEntityBehaviorShapeTexturesFromAttributes(BlockEntity blockentity) : base(blockentity) { }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            if (byItemStack != null) Variants = Variants.FromTree(byItemStack.Attributes);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) => Variants = Variants.FromTree(tree);

        public override void ToTreeAttributes(ITreeAttribute tree) => Variants.ToTree(tree);
    }
}
