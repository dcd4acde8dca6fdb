// Stand-in for the host game's API.
using System;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Plain agent physics: on the ground the horizontal motion becomes the walk vector; the position moves by the motion (per 1/60 s).</summary>
    public class EntityBehaviorControlledPhysics : EntityBehavior
    {
        /// <summary>Climbing speeds on ladders and climbable walls.</summary>
        public float climbUpSpeed = 0.07f, climbDownSpeed = 0.035f;
        public EntityBehaviorControlledPhysics(Entity entity) : base(entity) { }

        public Entity Entity => entity;
        /// <summary>How high a ledge the entity walks up without jumping.</summary>
        public float StepHeight = 0.6f;

        public override string PropertyName() => "controlledphysics";

        public override void OnGameTick(float deltaTime)
        {
            // The stand-in moves entities on the server; the client's copy keeps its settings (e.g. the step height).
            if (entity is EntityAgent agent && entity.World.Side == EnumAppSide.Server) MotionAndCollision(entity.SidedPos, agent.Controls, deltaTime);
            CollideWithBlocks(entity.SidedPos);
        }

        /// <summary>Each block whose collision box the entity's box overlaps, or that its feet stand on, hears of it
        /// (Block.OnEntityCollide): on its UP face when stood on, DOWN when touched from below, else the side facing the entity.</summary>
        void CollideWithBlocks(EntityPos pos)
        {
            var world = entity.World;
            var c = entity.CollisionBox;
            if (world?.BlockAccessor == null || c == null) return;
            var box = new Cuboidd(pos.X + c.X1, pos.Y + c.Y1 - 0.01, pos.Z + c.Z1, pos.X + c.X2, pos.Y + c.Y2, pos.Z + c.Z2);
            for (int x = (int)Math.Floor(box.X1); x <= (int)Math.Floor(box.X2); x++)
                for (int y = (int)Math.Floor(box.Y1); y <= (int)Math.Floor(box.Y2); y++)
                    for (int z = (int)Math.Floor(box.Z1); z <= (int)Math.Floor(box.Z2); z++)
                    {
                        var bp = new BlockPos(x, y, z);
                        var block = world.BlockAccessor.GetBlock(bp);
                        if (block == null || block.BlockId == 0 || block.IsLiquid()) continue;
                        foreach (var b in block.GetCollisionBoxes(world.BlockAccessor, bp) ?? new[] { new Cuboidf(0, 0, 0, 1, 1, 1) })
                        {
                            var blockBox = new Cuboidd(x + b.X1, y + b.Y1, z + b.Z1, x + b.X2, y + b.Y2, z + b.Z2);
                            if (!box.Intersects(blockBox, false)) continue;
                            double dx = pos.X - (x + 0.5), dz = pos.Z - (z + 0.5);
                            var facing = box.Y1 + 0.01 >= blockBox.Y2 - 0.01 ? BlockFacing.UP : box.Y2 <= blockBox.Y1 + 0.01 ? BlockFacing.DOWN
                                : Math.Abs(dx) > Math.Abs(dz) ? (dx > 0 ? BlockFacing.EAST : BlockFacing.WEST) : (dz > 0 ? BlockFacing.SOUTH : BlockFacing.NORTH);
                            block.OnEntityCollide(world, entity, bp, facing, pos.Motion.Clone(), false);
                            break;
                        }
                    }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void MotionAndCollision(EntityPos pos, EntityControls controls, float dt)
        {
            if (entity.OnGround)
            {
                pos.Motion.X = controls.WalkVector.X;
                pos.Motion.Z = controls.WalkVector.Z;
            }
            pos.Add(pos.Motion.X * dt * 60, pos.Motion.Y * dt * 60, pos.Motion.Z * dt * 60);
        }
    }
}
