// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent.Mechanics
{
    /// <summary>A block entity's part in a mechanical power network (null while it belongs to none).</summary>
    public class BEBehaviorMPBase : BlockEntityBehavior
    {
        public MechanicalNetwork Network { get; set; }

        /// <summary>How much the block's gearing multiplies the network speed it turns at.</summary>
        public float GearedRatio { get; set; } = 1;
        /// <summary>The direction of the axis the block turns about.</summary>
        public int[] AxisSign { get; set; } = { 0, 0, 1 };

        public BEBehaviorMPBase(BlockEntity blockentity) : base(blockentity) { }

        /// <summary>How much the block holds the network back.</summary>
        public virtual float GetResistance() => 0;

        public virtual void JoinNetwork(MechanicalNetwork network) => Network = network;

        public override bool OnTesselation(Vintagestory.API.Client.ITerrainMeshPool mesher, Vintagestory.API.Client.ITesselatorAPI tesselator) => false;
    }
}
