/*
 * Tints the local player's fog and ambient light while they are within a configured radius of the
 * entity, and sprays dark particles around them. Initialize reads radius and strength on both
 * sides, but only the client builds the ambient modifier and particle template and registers the
 * behavior as a renderer. Each frame, OnRenderFrame moves a fade timer up while the player is in
 * range and down otherwise. It scales colour, density and weights by that fade and writes the
 * modifier into the client's ambient map under a single shared key. Despawn or Dispose starts a
 * one-way fade-out, after which the renderer unregisters itself once the fog has cleared.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace SyreraBehaviors
{
    public class BehaviorTemporalFog : EntityBehavior, IRenderer, IDisposable
    {
        /// <summary>
        /// Serves as the behavior's property name, its renderer name and its key in the client
        /// ambient modifier map, so every instance shares one map slot.
        /// </summary>
        private const string FogKey = "temporalfogvisuals";
        private float fogTimer; // 0 = invisible, fogFadeDuration = fully visible
        private bool isFadingOut;
        /// <summary>
        /// Seeded from fogTimer when the fade-out starts, then counts down each frame.
        /// </summary>
        private float fadeOutTimer;
        private float fogFadeDuration = 7F; // seconds
        private float radius = 5F;
        private float strengthMultiplier = 1F;
        /// <summary>
        /// Buffers refilled every frame and handed to the modifier as its fog and ambient colour
        /// values.
        /// </summary>
        private readonly float[] fogColorArray = new float[4];
        private readonly float[] ambientColorArray = new float[4];
        /// <summary>
        /// Ash tint channels; each one is multiplied by the current fade before use.
        /// </summary>
        private readonly float baseR = 132 / 255f;
        private readonly float baseG = 115 / 255f;
        private readonly float baseB = 112 / 255f;
        private ICoreClientAPI capi;
        private AmbientModifier instabilityAmbient;
        private SimpleParticleProperties blackAirParticles;
        public double RenderOrder => 1.0;
        public int RenderRange => 9999;

        public BehaviorTemporalFog(Entity entity) : base(entity) { }

        public override string PropertyName() => FogKey;

        public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
        {
            // Read before the side check, so server instances also carry the configured values.
            radius = typeAttributes["radius"].AsFloat(5F);
            strengthMultiplier = typeAttributes["strength"].AsFloat(1F);
            if (entity.World.Side != EnumAppSide.Client)
                return;

            capi = (ICoreClientAPI)entity.Api;
            // Weights start at zero, so the modifier has no effect until the first frame sets
            // them.
            instabilityAmbient = new AmbientModifier
            {
                AmbientColor = new WeightedFloatArray(new float[] { 0F, 0F, 0F, 1F }, 0F),
                FogColor = new WeightedFloatArray(new float[] { 0F, 0F, 0F, 1F }, 0F),
                FogDensity = new WeightedFloat(0F, 0F)
            }.EnsurePopulated();

            blackAirParticles = new SimpleParticleProperties
            {
                Color = ColorUtil.ToRgba(150, 50, 25, 30),
                ParticleModel = EnumParticleModel.Quad,
                MinSize = 0.5F,
                MaxSize = 0.75F,
                GravityEffect = 0F,
                LifeLength = 1.2F,
                WithTerrainCollision = false,
                ShouldDieInLiquid = true,
                MinVelocity = new Vec3f(-5, 10, -3),
                MinQuantity = 3,
                AddQuantity = 2,
                SelfPropelled = true
            };
            blackAirParticles.AddVelocity = new Vec3f(0, 30, 0);
            blackAirParticles.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -8);

            // Registered in the Before stage; the unregister call later names the same stage.
            capi.Event.RegisterRenderer(this, EnumRenderStage.Before, FogKey);
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (capi == null || entity?.World == null) return;
            var player = capi.World.Player?.Entity;
            if (player == null) return;
            double dist = entity.Pos.DistanceTo(player.Pos.XYZ);
            // Falls off linearly with distance, for example radius 5 and distance 2 give 1 - 0.4 =
            // 0.6, and anything at 5 or beyond gives 0.
            float strength = (float)GameMath.Clamp(1F - dist / radius, 0F, 1F);
            // Timer logic with fade-in/fade-out
            if (!isFadingOut)
            {
                // The timer only checks whether the player is in range; how strong the effect is
                // only matters for the particle count further down.
                if (strength > 0F)
                {
                    fogTimer += deltaTime;
                    fogTimer = GameMath.Clamp(fogTimer, 0F, fogFadeDuration);
                }
                else
                {
                    fogTimer -= deltaTime;
                    fogTimer = GameMath.Clamp(fogTimer, 0F, fogFadeDuration);
                }
            }
            else
            {
                // Fade-out runs on its own timer starting at the level the fog had reached, so it
                // clears from there down to nothing.
                fadeOutTimer -= deltaTime;
                fogTimer = GameMath.Clamp(fadeOutTimer, 0F, fogFadeDuration);
            }
            // For example, fogTimer 3.5 with the 7-second duration gives 0.5, and with strength 1
            // that makes fade 0.5.
            float fogFade = fogTimer / fogFadeDuration;
            float fade = strengthMultiplier * fogFade;
            if (fade <= 0.001F)
            {
                // Removes the entry only if it is this instance's modifier, so a modifier another
                // instance stored under the shared key is left alone.
                if (capi.Ambient.CurrentModifiers.TryGetValue(FogKey, out var current) && current == instabilityAmbient)
                    capi.Ambient.CurrentModifiers.Remove(FogKey);
                if (isFadingOut)
                {
                    // Only a finished fade-out unregisters; otherwise the renderer keeps running
                    // so the fog can build up again when the player returns.
                    capi.Event.UnregisterRenderer(this, EnumRenderStage.Before);
                }
                return;
            }
            // With fade 0.5 the red channel becomes 132/255 * 0.5, about 0.26, so the tint both
            // darkens and weakens as fade drops.
            fogColorArray[0] = baseR * fade;
            fogColorArray[1] = baseG * fade;
            fogColorArray[2] = baseB * fade;
            fogColorArray[3] = 1f;
            ambientColorArray[0] = baseR * fade;
            ambientColorArray[1] = baseG * fade;
            ambientColorArray[2] = baseB * fade;
            ambientColorArray[3] = 1f;
            instabilityAmbient.FogColor.Value = fogColorArray;
            instabilityAmbient.AmbientColor.Value = ambientColorArray;
            // Density peaks at 0.03 at full fade, for example 0.015 at fade 0.5.
            instabilityAmbient.FogDensity.Value = 0.03F * fade;
            instabilityAmbient.FogColor.Weight = fade;
            instabilityAmbient.AmbientColor.Weight = fade;
            instabilityAmbient.FogDensity.Weight = fade;
            capi.Ambient.CurrentModifiers[FogKey] = instabilityAmbient;
            if (!isFadingOut)
            {
                // For example, strength 0.6, fogFade 0.5 and multiplier 1 give ceil(3) = 3
                // particles. The floor of 1 keeps a particle coming while the fog is still visible
                // after the player has left range.
                int particleCount = (int)Math.Ceiling(10F * strength * fogFade * strengthMultiplier);
                if (particleCount < 1) particleCount = 1;
                while (particleCount-- > 0)
                {
                    // Offsets are drawn in a cube of half-width radius around the player, not
                    // around the entity.
                    float randomX = (float)(capi.World.Rand.NextDouble() * radius * 2 - radius);
                    float randomY = (float)(capi.World.Rand.NextDouble() * radius * 2 - radius);
                    float randomZ = (float)(capi.World.Rand.NextDouble() * radius * 2 - radius);
                    Vec3d particlePos = player.Pos.XYZ.OffsetCopy(randomX, randomY, randomZ);
                    BlockPos blockPos = new((int)particlePos.X, (int)particlePos.Y, (int)particlePos.Z);
                    if (capi.World.BlockAccessor.IsValidPos(blockPos))
                    {
                        blackAirParticles.MinPos = particlePos;
                        // Overrides the template's quantities so each accepted position gets
                        // exactly one particle.
                        blackAirParticles.MinQuantity = 1F;
                        blackAirParticles.AddQuantity = 0F;
                        capi.World.SpawnParticles(blackAirParticles);
                    }
                }
            }
        }

        /// <summary>
        /// Despawn and Dispose both route to the same fade-out.
        /// </summary>
        public override void OnEntityDespawn(EntityDespawnData reason)
        {
            StartFadeOut();
        }

        public void Dispose()
        {
            StartFadeOut();
        }

        private void StartFadeOut()
        {
            // Guard makes repeat calls harmless; without it a second call would reset the
            // fade-out timer.
            if (!isFadingOut)
            {
                isFadingOut = true;
                // Starting from the current level makes the clear-out time match how far the fog
                // had built, for example fogTimer 3.5 clears in 3.5 seconds.
                fadeOutTimer = fogTimer;
            }
        }
    }
}
