// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Lets a placed block face any way: its angle about Y, kept with the block entity.</summary>
    public class BEBehaviorRotatablePlaceable : BlockEntityBehavior
    {
        public float MeshAngleRad;

        public BEBehaviorRotatablePlaceable(BlockEntity blockentity) : base(blockentity) { }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) => MeshAngleRad = tree.GetFloat("meshAngle", MeshAngleRad);

        public override void ToTreeAttributes(ITreeAttribute tree) => tree.SetFloat("meshAngle", MeshAngleRad);
    }
}
