/*
 * A client-only renderer attached to an entity emits a small puff of particles above it about
 * every 0.4 seconds, scaled by particleStrength. Initialize clamps the strength and, on the client
 * only, registers the behavior as a renderer for the Before stage. OnRenderFrame accumulates frame
 * time and spawns a particle batch when the threshold passes. Despawn calls Dispose to unregister
 * the renderer.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace SyreraBehaviors
{
    public class BehaviorRiftParticles : EntityBehavior, IRenderer
    {
        ICoreClientAPI capi;
        float counter;
        float particleStrength = 1f;

        public BehaviorRiftParticles(Entity entity) : base(entity) { }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);

            particleStrength = attributes["particleStrength"].AsFloat(1f);
            // A configured value of 10 is clamped to 5, and 0 to 0.1.
            particleStrength = GameMath.Clamp(particleStrength, 0.1f, 5.0f);

            // On the server capi stays null, which Dispose checks.
            if (entity.World.Side != EnumAppSide.Client) return;

            capi = (ICoreClientAPI)entity.Api;
            capi.Event.RegisterRenderer(this, EnumRenderStage.Before, "riftparticles");
        }

        public double RenderOrder => 0.5;
        public int RenderRange => 35;

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (entity == null || !entity.Alive) return;

            counter += deltaTime;
            // The counter resets to 0 instead of subtracting 0.4, so any leftover time is dropped.
            if (counter < 0.4f) return;
            counter = 0;

            Vec3d pos = entity.Pos.XYZ;
            // Particles start at 60% of the selection box height above the entity's feet.
            pos.Y += entity.SelectionBox.Y2 * 0.6;

            // AddQuantity is floor(0.3 × strength), which is 0 below strength 3.34 and 1 at the
            // maximum of 5. The color channels grow with strength; strength 1 gives 60, 130, 210,
            // 200, and the third channel is capped at 255.
            var props = new SimpleParticleProperties()
            {
                MinPos = pos,
                AddPos = new Vec3d(0.15 * particleStrength, 0.25 * particleStrength, 0.15 * particleStrength),

                MinVelocity = new Vec3f(0f, 0.02f * particleStrength, 0f),
                AddVelocity = new Vec3f(0.03f * particleStrength, 0.05f * particleStrength, 0.03f * particleStrength),

                MinQuantity = 1f,
                AddQuantity = (int)Math.Floor(0.3f * particleStrength),

                LifeLength = 2.5f + 0.8f * particleStrength,
                GravityEffect = -0.03f,
                MinSize = 0.05f,
                MaxSize = (0.18f + 0.02f * particleStrength),

                Color = ColorUtil.ToRgba(
                    (int)(40 + 20 * particleStrength),
                    (int)(100 + 30 * particleStrength),
                    (int)Math.Min(255f, 170 + 40 * particleStrength),
                    200
                ),

                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.8f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, 0.15f),

                SelfPropelled = false,
                WithTerrainCollision = false
            };

            capi.World.SpawnParticles(props);
        }

        public void Dispose()
        {
            if (capi != null)
            {
                // Clearing capi makes repeated Dispose calls do nothing.
                capi.Event.UnregisterRenderer(this, EnumRenderStage.Before);
                capi = null;
            }
        }

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            base.OnEntityDespawn(despawn);
            Dispose();
        }

        public override string PropertyName() => "riftParticles";
    }
}
