/*
 * Mechanical-power behaviour for the panning machine: it reports a configured resistance to the
 * network, damps the network speed when it joins, and sets the shaft axis for rendering from the
 * block's side variant.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent.Mechanics;

namespace PanningMachine
{
    /// <summary>
    /// Handles connection and speed resistance transmission to the BlockEntity
    /// </summary>
    class BEBehaviorPanningMachine : BEBehaviorMPBase
    {
        public BEBehaviorPanningMachine(BlockEntity blockentity) : base(blockentity)
        {
        }

        public override float GetResistance()
        {
            // Falls back to 0.085 when no config is loaded.
            return PanningMachineModSystem.Config?.MechanicalResistance ?? 0.085f;
        }

        public override void JoinNetwork(MechanicalNetwork network)
        {
            base.JoinNetwork(network);

            // 计算速度比率：如果实际速度超过配置的最大速度，则降低到目标速度
            float speedMultiplier = PanningMachineModSystem.Config?.SpeedMultiplier ?? 1.6f;
            // Example: speed 1.0, ratio 1 and multiplier 1.6 give 1.6, so both speeds become
            // 0.625; a null network gives 0 and skips the division.
            float speedDraw = network == null ? 0 : System.Math.Abs(network.Speed * GearedRatio) * speedMultiplier;
            if (speedDraw > 1)
            {
                network.Speed /= speedDraw;
                network.clientSpeed /= speedDraw;
            }               
        }

        public override bool OnTesselation(Vintagestory.API.Client.ITerrainMeshPool mesher, Vintagestory.API.Client.ITesselatorAPI tesselator)
        {
            base.OnTesselation(mesher, tesselator);
            int dir = BlockFacing.FromCode(Block.Variant["side"]).Index;
            // Indices 1 and 3 turn on negative Z; 0, 2 and any other index turn on negative X.
            int[] axis = dir switch {
                0 => [-1,0,0],
                1 => [0,0,-1],
                2 => [-1,0,0],
                3 => [0,0,-1],
                _ => [-1,0,0]
            };
            AxisSign = axis;
            return true;
        }
    }
}
