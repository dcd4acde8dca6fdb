// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>Moves a non-walking entity (projectiles, items) along its motion each tick, pulls it down when it has gravity, and calls OnPhysicsTickCallback after each step.</summary>
    public class EntityBehaviorPassivePhysics : EntityBehavior
    {
        public Action<float> OnPhysicsTickCallback;
        /// <summary>Extra height of the collision box above the selection box.</summary>
        public float CollisionYExtra = 1f;

        public EntityBehaviorPassivePhysics(Entity entity) : base(entity) { }

        public override void OnGameTick(float deltaTime)
        {
            var pos = entity.ServerPos;
            if (entity.ApplyGravity) pos.Motion.Y -= 0.04 * deltaTime * 60;
            pos.X += pos.Motion.X * deltaTime * 60; pos.Y += pos.Motion.Y * deltaTime * 60; pos.Z += pos.Motion.Z * deltaTime * 60;
            entity.Pos.SetFrom(pos);
            OnPhysicsTickCallback?.Invoke(1f);
        }

        public override string PropertyName() => "passivephysics";
    }
}
