// Stand-in for the host game's API.
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// A boat its controlling passenger steers: forward/backward change ForwardSpeed, left/right AngularVelocity,
    /// both scaled by SpeedMultiplier; each server tick turns them into yaw and motion, then the physics tick moves it.
    /// </summary>
    public class EntityBoat : Entity, IRenderer, ISeatInstSupplier, IMountableListener
    {
        public double ForwardSpeed;
        public double AngularVelocity;
        protected WaterSplashParticles SplashParticleProps = new WaterSplashParticles();

        public virtual float SpeedMultiplier => 1f;
        public double RenderOrder => 0;
        public int RenderRange => 999;

        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);
            if (World?.Side != EnumAppSide.Server) return;
            updateBoatAngleAndMotion(dt);
            OnPhysicsTick(dt);
        }

        /// <summary>Reads the steering passenger's controls into speed and turn, then sets yaw and horizontal motion.</summary>
        protected virtual void updateBoatAngleAndMotion(float dt)
        {
            dt = Math.Min(0.5f, dt);
            var controls = ((GetBehavior<EntityBehaviorSeatable>()?.Controller) as EntityAgent)?.Controls;
            if (controls != null)
            {
                double push = (controls.Forward ? 1 : 0) - (controls.Backward ? 1 : 0);
                double turn = (controls.Left ? 1 : 0) - (controls.Right ? 1 : 0);
                ForwardSpeed += push * dt * 0.05 * SpeedMultiplier;
                AngularVelocity += turn * dt * 0.05;
            }
            ForwardSpeed *= 1 - dt;
            AngularVelocity *= 1 - dt;
            Pos.Yaw += (float)AngularVelocity;
            Pos.Motion.X = Math.Sin(Pos.Yaw) * ForwardSpeed;
            Pos.Motion.Z = Math.Cos(Pos.Yaw) * ForwardSpeed;
        }

        /// <summary>Moves the boat by its motion.</summary>
        public virtual void OnPhysicsTick(float dt)
        {
            Pos.X += Pos.Motion.X;
            Pos.Y += Pos.Motion.Y;
            Pos.Z += Pos.Motion.Z;
            ServerPos.SetFrom(Pos);
        }

        public virtual IMountableSeat CreateSeat(IMountable mountable, string seatId, SeatConfig config) => new EntitySeat(mountable, seatId, config);
        public virtual void DidMount(EntityAgent entityAgent) { }
        public virtual void DidUnmount(EntityAgent entityAgent) { }
        public virtual void OnRenderFrame(float dt, EnumRenderStage stage) { }
        public virtual void Dispose() { }
    }
}
