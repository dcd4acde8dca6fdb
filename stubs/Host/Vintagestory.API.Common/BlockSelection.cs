// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public class BlockSelection
    {
        public BlockPos Position;
        public BlockFacing Face;
        public Vec3d HitPosition;
        public int SelectionBoxIndex;
        /// <summary>The id of the selected box when it has one (a CuboidfWithId), else null.</summary>
        public string SelectionBoxId;
        public bool DidOffset;
        public Block Block;

        public BlockSelection() { }
        public BlockSelection(BlockPos pos, BlockFacing face, Block block) { Position = pos; Face = face; Block = block; }

        public Vec3d FullPosition => new Vec3d(Position.X + (HitPosition?.X ?? 0), Position.Y + (HitPosition?.Y ?? 0), Position.Z + (HitPosition?.Z ?? 0));

        public BlockSelection Clone() => new BlockSelection { Position = Position?.Copy(), Face = Face, HitPosition = HitPosition?.Clone(), SelectionBoxIndex = SelectionBoxIndex, SelectionBoxId = SelectionBoxId, DidOffset = DidOffset, Block = Block };
    }
}
