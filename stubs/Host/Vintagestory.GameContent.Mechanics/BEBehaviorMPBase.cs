// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent.Mechanics
{
    /// <summary>A block entity's part in a mechanical power network (null while it belongs to none).</summary>
    public class BEBehaviorMPBase : BlockEntityBehavior
    {
        public MechanicalNetwork Network { get; set; }

        public BEBehaviorMPBase(BlockEntity blockentity) : base(blockentity) { }
    }
}
