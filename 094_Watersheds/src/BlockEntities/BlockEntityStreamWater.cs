/*
 * Block entity for stream water that holds a push vector and a width factor and saves and loads
 * both through tree attributes. It also reports itself as never hot, so cooling requests have no
 * effect on it.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Watersheds.BlockEntities
{
    public class BlockEntityStreamWater : BlockEntity, ITemperatureSensitive
    {
        /// <summary>
        /// Horizontal-only push vector (x, 0, z). Vertical flow is represented by upheightUpper/upheightLower having different
        /// values, which BlockUpdate.resolveRenderHeight() combines into a slanted surface.
        /// </summary>
        public Vec3d PushVector { get; set; }
        public float WidthFactor { get; set; } = 0.5f;

        public BlockEntityStreamWater()
        {
            PushVector = new Vec3d(0, 0, 0);
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }

        /// <summary>
        /// Only records the block; the base implementation is not called, so no block entity
        /// behaviors are created here.
        /// </summary>
        public override void CreateBehaviors(Block block, IWorldAccessor worldForResolve)
        {
            base.Block = block;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            // A null vector writes no push keys, so the next load falls back to the read defaults
            // below.
            if (PushVector != null)
            {
                tree.SetDouble("pushX", PushVector.X);
                tree.SetDouble("pushY", PushVector.Y);
                tree.SetDouble("pushZ", PushVector.Z);
            }
            tree.SetFloat("widthFactor", WidthFactor);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            // A missing pushX defaults to 0.05, unlike the constructor's zero, so an entity saved
            // without push keys loads as (0.05, 0, 0).
            double x = tree.GetDouble("pushX", 0.05);
            double y = tree.GetDouble("pushY", 0);
            double z = tree.GetDouble("pushZ", 0);
            PushVector = new Vec3d(x, y, z);
            WidthFactor = tree.GetFloat("widthFactor", 0.5f);
        }

        public bool IsHot => false;

        public void CoolNow(float amountRel)
        {
            // Do nothing, since there is no item stack
        }

        /// <summary>
        /// The explicit interface form ignores the callback and forwards to the no-op overload.
        /// </summary>
        void ITemperatureSensitive.CoolNow(float amountRel, OnStackToCool onStackToCoolCallback)
        {
            CoolNow(amountRel);
        }
    }
}
