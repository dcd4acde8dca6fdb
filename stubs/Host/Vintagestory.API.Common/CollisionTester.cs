// Stand-in for the host game's API.
using System;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>Tests an entity box at a position against the collision boxes of the blocks it covers (a solid block without boxes is a full cube).</summary>
    public class CollisionTester
    {
        public bool IsColliding(IBlockAccessor blockAccessor, Cuboidf entityBoxRel, Vec3d pos, bool alsoCheckTouch = true)
            => GetCollidingCollisionBox(blockAccessor, entityBoxRel, pos, alsoCheckTouch) != null;

        public Cuboidd GetCollidingCollisionBox(IBlockAccessor blockAccessor, Cuboidf entityBoxRel, Vec3d pos, bool alsoCheckTouch = true)
        {
            var box = new Cuboidd(pos.X + entityBoxRel.X1, pos.Y + entityBoxRel.Y1, pos.Z + entityBoxRel.Z1, pos.X + entityBoxRel.X2, pos.Y + entityBoxRel.Y2, pos.Z + entityBoxRel.Z2);
            var bp = new BlockPos();
            for (int x = (int)Math.Floor(box.X1) - 1; x <= (int)Math.Floor(box.X2); x++)
                for (int y = (int)Math.Floor(box.Y1) - 1; y <= (int)Math.Floor(box.Y2); y++)
                    for (int z = (int)Math.Floor(box.Z1) - 1; z <= (int)Math.Floor(box.Z2); z++)
                    {
                        var block = blockAccessor.GetBlock(bp.Set(x, y, z));
                        if (block == null || block.BlockId == 0 || block.IsLiquid()) continue;
                        // A block whose CollisionBoxes is null counts as a full cube in this stub,
                        // while in the game a block with no collision boxes does not collide at
                        // all.
                        foreach (var c in block.CollisionBoxes ?? new[] { new Cuboidf(0, 0, 0, 1, 1, 1) })
                        {
                            var blockBox = new Cuboidd(x + c.X1, y + c.Y1, z + c.Z1, x + c.X2, y + c.Y2, z + c.Z2);
                            if (box.Intersects(blockBox, alsoCheckTouch)) return blockBox;
                        }
                    }
            return null;
        }
    }
}
