// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// A clutter block whose shape comes from its attributes. Broken clutter is obtainable once repaired: repairState
    /// (0..1, "repairState" in its tree) grows with each repair, and reparability (from the block's attributes, default 0)
    /// says how many repairs it takes.
    /// </summary>
    public class BEBehaviorShapeFromAttributes : BlockEntityBehavior
    {
        public float repairState;
        public int reparability;

        public BEBehaviorShapeFromAttributes(BlockEntity blockentity) : base(blockentity) { }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            reparability = Block?.Attributes?["reparability"].AsInt(reparability) ?? reparability;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("repairState", repairState);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            repairState = tree.GetFloat("repairState");
        }
    }
}
