// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent.Mechanics
{
    /// <summary>Angled gears: the faces they connect on, read from the code's last part (e.g. "angledgears-ns" is north and south).</summary>
    public class BlockAngledGears : BlockMPBase
    {
        public BlockFacing[] Facings
        {
            get
            {
                string orient = LastCodePart();
                var facings = new BlockFacing[orient.Length];
                for (int i = 0; i < orient.Length; i++) facings[i] = BlockFacing.FromFirstLetter(orient[i]);
                return facings;
            }
        }

        public override bool HasMechPowerConnectorAt(IWorldAccessor world, BlockPos pos, BlockFacing face, BlockMPBase forBlock) => System.Array.IndexOf(Facings, face) >= 0;
        public override void DidConnectAt(IWorldAccessor world, BlockPos pos, BlockFacing face) { }
    }
}
