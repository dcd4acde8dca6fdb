// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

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
            if (entity is EntityAgent agent) MotionAndCollision(entity.SidedPos, agent.Controls, deltaTime);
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
