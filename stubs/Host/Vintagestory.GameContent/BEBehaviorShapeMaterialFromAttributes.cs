// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A block whose shape type and material come from the placing stack's "type" and "material" attributes; also keeps its turn.</summary>
    public class BEBehaviorShapeMaterialFromAttributes : BlockEntityBehavior
    {
        public string Type;
        public string Material;
        public float MeshAngleY;

        public BEBehaviorShapeMaterialFromAttributes(BlockEntity blockentity) : base(blockentity) { }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            if (byItemStack == null) return;
            Type = byItemStack.Attributes.GetString("type", Type);
            Material = byItemStack.Attributes.GetString("material", Material);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            Type = tree.GetString("type", Type);
            Material = tree.GetString("material", Material);
            MeshAngleY = tree.GetFloat("meshAngle", MeshAngleY);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            if (Type != null) tree.SetString("type", Type);
            if (Material != null) tree.SetString("material", Material);
            tree.SetFloat("meshAngle", MeshAngleY);
        }
    }
}
