/*
 * Keeps a list of timed visual effects at world positions and draws each one every frame as a
 * single shared quad, using the shader that matches its effect type. AddEffect stamps each effect
 * with the current world time. OnRenderFrame runs once the constructor has registered the renderer
 * for the AfterOIT stage: it removes finished effects, computes progress for the rest and passes
 * each to RenderEffect. RenderEffect dispatches to a wrapper that turns progress into a scale, and
 * then to a drawing method that sets uniforms, builds a camera-relative matrix and renders. All
 * drawing shares one Matrixf and the time counters.
 */
using dravolor.src.system.enums;
using dravolor.src.system.modsystems;
using dravolor.src.system.shaderworldeffects;
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.worldeffects
{
    /// <summary>
    /// Implements IRenderer so the engine calls OnRenderFrame once the renderer is registered, and
    /// IDisposable so the owner can unregister it. The instance registers itself in its
    /// constructor, so creating it is enough to start drawing.
    /// </summary>
    public class ShaderWorldEffectRendererRM : IRenderer, IDisposable
    {
        /// <summary>
        /// Client API used for world time, random numbers, the player entity, render state and
        /// renderer registration. It is set once in the constructor.
        /// </summary>
        private readonly ICoreClientAPI capi;
        /// <summary>
        /// Pending effects in insertion order. Effects enter only through AddEffect, and leave when
        /// OnRenderFrame finds them finished or when Dispose clears the list.
        /// </summary>
        private readonly List<ShaderWorldEffectRM> ActiveEffects;
        /// <summary>
        /// A single scratch matrix reused by every drawing method. Each method resets it with
        /// Identity before building its transform, so nothing carries over from one effect to the
        /// next, but two draws must never interleave.
        /// </summary>
        private Matrixf matrixf;
        
        // Animation counters for various effects
        private float counter = 0f;
        /// <summary>
        /// Advanced and wrapped each frame in step with counter3. Unlike counter, it never gets the
        /// random jump.
        /// </summary>
        private float counter2 = 0f;
        /// <summary>
        /// Feeds the polymorph shader's time. Only OnRenderFrame advances it, so it never jumps and
        /// is never advanced by nova drawing.
        /// </summary>
        private float counter3 = 0f;

        /// <summary>
        /// Set when the constructor registers the renderer and cleared by UnregisterRenderer. This
        /// lets Dispose run more than once without unregistering twice.
        /// </summary>
        private bool rendererRegistered;
        
        /// <summary>
        /// Radian offset added to the charge effect's yaw. RenderAnimusWarriorAbilityCharge
        /// overwrites it with a new random value on every draw, so a value set from outside lasts
        /// only until the next charge frame.
        /// </summary>
        public float YawOffset { get; set; }

        /// <summary>
        /// Shared quad mesh owned by ModSystemShaderRegistryRM and read on every access. When it is
        /// null, each drawing method returns without drawing.
        /// </summary>
        private MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
            
        // Shader programs
        private IShaderProgram ShaderWorldEffectCompanionPortal1 => ModSystemShaderRegistryRM.ShaderWorldEffectCompanionPortal1;
        /// <summary>
        /// Each program is read from the registry at the moment it is needed. A null program makes
        /// the matching drawing method skip that effect for the frame, while the effect still ages
        /// and expires on schedule.
        /// </summary>
        private IShaderProgram ShaderWorldEffectRitualComplete => ModSystemShaderRegistryRM.ShaderWorldEffectRitualComplete;
        private IShaderProgram ShaderWorldEffectAnimusDeath => ModSystemShaderRegistryRM.ShaderWorldEffectAnimusDeath;
        private IShaderProgram AnimusSoulStabilityRestore => ModSystemShaderRegistryRM.AnimusSoulStabilityRestore;
        private IShaderProgram AnimusWarriorAbilityCharge => ModSystemShaderRegistryRM.AnimusWarriorAbilityCharge;
        private IShaderProgram AnimusWarriorAbilityCleave => ModSystemShaderRegistryRM.AnimusWarriorAbilityCleave;
        private IShaderProgram AnimusWardenAbilityTaunt => ModSystemShaderRegistryRM.AnimusWardenAbilityTaunt;
        private IShaderProgram AnimusWardenAbilityShieldBash => ModSystemShaderRegistryRM.AnimusWardenAbilityShieldBash;
        private IShaderProgram ShaderElementalNova => ModSystemShaderRegistryRM.ShaderElementalNova;
        private IShaderProgram ShaderSpellEffectPolymorph => ModSystemShaderRegistryRM.ShaderSpellEffectPolymorph;

        /// <summary>
        /// Sort key the engine uses among renderers registered for the same stage.
        /// </summary>
        public double RenderOrder => 0.4;
        /// <summary>
        /// Required by IRenderer. The drawing code itself does no distance culling, so an effect
        /// stays in the list until it expires, however far away it is.
        /// </summary>
        public int RenderRange => 100;
        
        /// <summary>
        /// Name passed to RegisterRenderer for this renderer.
        /// </summary>
        public static string NAME { get; } = "ShaderWorldEffectRendererRM";

        /// <summary>
        /// The matrix and the list are created before registration, so both exist by the time the
        /// engine first calls OnRenderFrame.
        /// </summary>
        public ShaderWorldEffectRendererRM(ICoreClientAPI api)
        {
            capi = api;
            matrixf = new Matrixf();
            ActiveEffects = new List<ShaderWorldEffectRM>();
            
            // Register for rendering
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterOIT, NAME);
            rendererRegistered = true;
        }

        /// <summary>
        /// Queues one effect that starts at the current world time. Duration is raised to at least
        /// 1 ms and scale to at least 0.01, so passing 0 for either still gives a valid effect. Yaw
        /// feeds RotateY in the charge, cleave and shield bash drawing, which uses radians. Colors
        /// are stored as given, and the drawing methods read their X, Y, Z and W components at draw
        /// time.
        /// </summary>
        public void AddEffect(Vec3d position, EShaderWorldEffectType effectType, float durationMilliseconds, float scale, Vec4f primaryColor, Vec4f secondaryColor, float yaw)
        {
            // A null position is dropped silently, because every draw builds its offset from the
            // player out of this position.
            if (position == null)
                return;

            // The position is cloned so that later changes to the caller's vector do not move the
            // effect. Example: a durationMilliseconds of -5 and a scale of 0 are stored as 1 and
            // 0.01.
            ActiveEffects.Add(new ShaderWorldEffectRM
            {
                Position = position.Clone(),
                EffectType = effectType,
                StartMilliseconds = capi.World.ElapsedMilliseconds,
                DurationMilliseconds = Math.Max(1f, durationMilliseconds),
                Scale = Math.Max(0.01f, scale),
                PrimaryColor = primaryColor,
                SecondaryColor = secondaryColor,
                Yaw = yaw
            });
        }

        /// <summary>
        /// Per-frame entry point that the engine calls in AfterOIT. It returns early before the
        /// player is ready, while the game is paused, when there is no player entity, or when
        /// nothing is queued. In those cases counters do not advance and effects are not pruned; an
        /// effect that expires during such a stretch is removed on the next frame that gets past
        /// these checks.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (!capi.PlayerReadyFired || capi.IsGamePaused || capi.World?.Player?.Entity == null || ActiveEffects.Count == 0)
                return;

            // Captured once so that every effect this frame is placed relative to the same point.
            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos playerPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);
            // Read once so that all effects in this pass are judged against the same time.
            long currentTime = capi.World.ElapsedMilliseconds;

            // Whatever program the engine had bound is stopped before drawing and bound again in
            // the finally block. This way the engine's later draws in this stage find their shader
            // active, even if drawing an effect throws.
            IShaderProgram activeShader = capi.Render.CurrentActiveShader;
            activeShader?.Stop();

            // Counters advance by the frame time in seconds before any effect is drawn, so effects
            // drawn this frame share one time value. Novas are the exception: each nova drawn
            // advances counter again.
            try
            {
                // Update animation counters
                counter += deltaTime;
                counter2 += deltaTime;
                counter3 += deltaTime;
                
                // Add some random variation to the counter
                if (capi.World.Rand.NextDouble() < 0.012)
                {
                    // On about 1.2% of frames, counter jumps forward by up to 20. The portal,
                    // ritual, death, ability and nova shaders all read counter, so they show this
                    // as a sudden shift; counter2 and counter3 never jump.
                    counter += (float)capi.World.Rand.NextDouble() * 20f;
                }

                // Process all active effects
                for (int i = ActiveEffects.Count - 1; i >= 0; i--)
                {
                    // Iterating from the end lets RemoveAt drop the current entry without shifting
                    // entries that have not been visited yet. Example with three effects where
                    // index 1 has expired: index 2 is drawn, index 1 is removed, then index 0 is
                    // drawn.
                    ShaderWorldEffectRM effect = ActiveEffects[i];
                    // Null and finished entries are removed before drawing, so an effect is never
                    // drawn on the frame its time runs out.
                    if (effect == null || effect.IsFinished(currentTime))
                    {
                        ActiveEffects.RemoveAt(i);
                        continue;
                    }

                    // Progress comes from the effect's own start time and duration, measured
                    // against this frame's time. The per-type methods clamp what they derive from
                    // it to 0..1.
                    float progress = effect.GetProgress(currentTime);
                    RenderEffect(effect, progress, deltaTime, playerPos);
                }

                // Normalize counters
                counter = GameMath.Mod(counter, GameMath.TWOPI * 100f);
                // Wrapping at 100 full turns, about 628.3, keeps the time values small for shader
                // precision. Because the wrap is a whole number of periods, sine and cosine stay
                // continuous across it.
                counter2 = GameMath.Mod(counter2, GameMath.TWOPI * 100f);
                counter3 = GameMath.Mod(counter3, GameMath.TWOPI * 100f);

            }
            finally
            {
                // Runs even when drawing throws, so the engine's shader is always rebound. When no
                // shader was bound beforehand, activeShader is null and nothing is restored.
                activeShader?.Use();
            }
        }

        /// <summary>
        /// Dispatches on the effect type to a wrapper that shapes the scale over time and then
        /// draws. Every case passes the same progress, delta time and player position through
        /// unchanged.
        /// </summary>
        private void RenderEffect(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            switch (effect.EffectType)
            {
                case EShaderWorldEffectType.SummonCompanion:
                    RenderCompanionSummon(effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.DismissCompanion:
                    RenderCompanionDismiss(effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.RitualComplete:
                    RenderRitualComplete(effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.AnimusDeath:
                    RenderAnimusDeath(effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.AnimusSoulStabilityRestore:
                    RenderAnimusSoulStabilityRestore(effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.AnimusWarriorAbilityCharge:
                    RenderAnimusWarriorAbilityCharge(effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.AnimusWarriorAbilityCleave:
                    RenderAnimusWarriorAbilityCleave(effect, progress, deltaTime, playerPos);
                    break;
               case EShaderWorldEffectType.AnimusWardenAbilityTaunt:
                    RenderAnimusWardenAbilityTaunt(effect, progress, deltaTime, playerPos);
                    break;
               case EShaderWorldEffectType.AnimusWardenAbilityShieldBash:
                    RenderAnimusWardenAbilityShieldBash(effect, progress, deltaTime, playerPos);
                    break;    
                    
                //Spell Effects
                case EShaderWorldEffectType.SpellNovaRust:
                    // The nine nova cases differ only in the element they pass to
                    // RenderElementalNova, which picks colours and shader parameters from the
                    // element's name.
                    EProjectileShaderType shadertyperust = EProjectileShaderType.Rust;
                    RenderElementalNova(shadertyperust, effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.SpellNovaFire:
                    EProjectileShaderType shadertypefire = EProjectileShaderType.Fire;
                    RenderElementalNova(shadertypefire, effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.SpellNovaWater:
                    EProjectileShaderType shadertypewater = EProjectileShaderType.Water;
                    RenderElementalNova(shadertypewater, effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.SpellNovaWind:
                    EProjectileShaderType shadertypewind = EProjectileShaderType.Wind;
                    RenderElementalNova(shadertypewind, effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.SpellNovaEarth:
                    EProjectileShaderType shadertypeearth = EProjectileShaderType.Earth;
                    RenderElementalNova(shadertypeearth, effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.SpellNovaLightning:
                    EProjectileShaderType shadertypelightning = EProjectileShaderType.Lightning;
                    RenderElementalNova(shadertypelightning, effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.SpellNovaFrost:
                    EProjectileShaderType shadertypefrost = EProjectileShaderType.Frost;
                    RenderElementalNova(shadertypefrost, effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.SpellNovaNature:
                    EProjectileShaderType shadertypenature = EProjectileShaderType.Nature;
                    RenderElementalNova(shadertypenature, effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.SpellNovaArcane:
                    EProjectileShaderType shadertypearcane = EProjectileShaderType.Arcane;
                    RenderElementalNova(shadertypearcane, effect, progress, deltaTime, playerPos);
                    break;
                case EShaderWorldEffectType.SpellPolymorph:
                    RenderShaderSpellEffectPolymorph(effect, progress, deltaTime, playerPos);
                    break;
                default:
                    // Any type without its own case is drawn as the dismiss portal at a fixed
                    // scale of 1, whatever the effect's own scale is. An enum value with no case
                    // therefore still draws as a portal.
                    RenderBlackHoleEffect(effect, progress, deltaTime, playerPos, reverseRotation: true, finalScale: 1f, isDismissEffect: true);
                    break;
            }
        }

        /// <summary>
        /// Portal opening effect. The drawn size follows the envelope, while the shader receives
        /// raw progress. Example: Scale 2 at progress 0.1 gives an envelope of 0.5 and a drawn
        /// scale of 1; from progress 0.2 to 0.8 it draws at the full 2.
        /// </summary>
        private void RenderCompanionSummon(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            // Keep the geometry intact and scale only its size in an ease-in/ease-out envelope: 0 -> 100% -> 0.
            // Effect intensity remains constant so the distortion and colors stay unchanged.
            float sizeProgress = GetEffectSizeEnvelope(progress);
            float finalScale = effect.Scale * sizeProgress;
            
            RenderBlackHoleEffect(effect, progress, deltaTime, playerPos, reverseRotation: false, finalScale: finalScale);
        }

        /// <summary>
        /// Uses the same size envelope as summon. The only difference is isDismissEffect, which
        /// sends an effectDirection of 1 to the shader. Example: at progress 0.9 the envelope is
        /// 0.5, so Scale 3 draws at 1.5.
        /// </summary>
        private void RenderCompanionDismiss(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            // Keep the geometry intact and scale only its size in an ease-in/ease-out envelope: 0 -> 100% -> 0.
            // Effect intensity remains constant so the distortion and colors stay unchanged.
            float sizeProgress = GetEffectSizeEnvelope(progress);
            float finalScale = effect.Scale * sizeProgress;
            
            RenderBlackHoleEffect(effect, progress, deltaTime, playerPos, reverseRotation: true, finalScale: finalScale, isDismissEffect: true);
        }

        /// <summary>
        /// Grows from 0.15 to 5 times the effect's scale over the first 75% of its life on a
        /// smoothstep curve, then holds at 5. Example: progress 0.375 gives a growth of 0.5 after
        /// smoothstep, so the scale is 0.15 + 0.5 × 4.85 = 2.575 times Scale.
        /// </summary>
        private void RenderRitualComplete(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            // Dividing by 0.75 makes the curve finish at three quarters of the duration, and the
            // clamp holds it at 1 for the rest.
            float growthProgress = GameMath.Clamp(progress / 0.75f, 0f, 1f);
            // Smoothstep, 3x² − 2x³, starts and ends with zero slope, so growth eases in and out.
            // Example: 0.25 becomes 0.0625 × 2.5 = 0.15625.
            growthProgress = growthProgress * growthProgress * (3f - 2f * growthProgress);
            // The 0.15 floor keeps the quad visible at progress 0 instead of collapsing to
            // nothing.
            float finalScale = effect.Scale * (0.15f + growthProgress * 4.85f);

            RenderRitualCompleteEffect(effect, progress, deltaTime, playerPos, reverseRotation: false, finalScale: finalScale, isDismissEffect: false);
        }

        /// <summary>
        /// Same 0.15-to-5 times smoothstep growth as the ritual effect, drawn with the death
        /// shader. From progress 0.75 on, Scale 1 draws at 5.
        /// </summary>
        private void RenderAnimusDeath(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            float growthProgress = GameMath.Clamp(progress / 0.75f, 0f, 1f);
            growthProgress = growthProgress * growthProgress * (3f - 2f * growthProgress);
            float finalScale = effect.Scale * (0.15f + growthProgress * 4.85f);
            
            RenderAnimusDeathEffect(effect, progress, deltaTime, playerPos, reverseRotation: false, finalScale: finalScale, isDismissEffect: false);
        }

        /// <summary>
        /// Same growth curve as the ritual effect. The named arguments in the call below resolve to
        /// the drawing overload of the same name, which takes the extra optional parameters.
        /// </summary>
        private void RenderAnimusSoulStabilityRestore(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            float growthProgress = GameMath.Clamp(progress / 0.75f, 0f, 1f);
            growthProgress = growthProgress * growthProgress * (3f - 2f * growthProgress);
            float finalScale = effect.Scale * (0.15f + growthProgress * 4.85f);
            
            RenderAnimusSoulStabilityRestore(effect, progress, deltaTime, playerPos, reverseRotation: false, finalScale: finalScale, isDismissEffect: false);
        }
        
        /// <summary>
        /// Burst growth from 0.15 to 3 times Scale over the first half of the life, using an
        /// ease-out quadratic. Example: progress 0.25 gives 0.5, which becomes 1 − 0.5² = 0.75, so
        /// the scale is 0.15 + 0.75 × 2.85 = 2.2875 times Scale.
        /// </summary>
        private void RenderAnimusWarriorAbilityCharge(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            // Quick burst-like growth over the first half of the effect.
            float growthProgress = GameMath.Clamp(progress / 0.5f, 0f, 1f);
            // 1 − (1 − x)² grows fastest at the start and flattens toward 1, which is the reverse
            // of how smoothstep starts.
            growthProgress = 1f - (1f - growthProgress) * (1f - growthProgress);
            float finalScale = effect.Scale * (0.15f + growthProgress * 2.85f);
            
            RenderAnimusWarriorAbilityCharge(effect, progress, deltaTime, playerPos, reverseRotation: false, finalScale: finalScale, isDismissEffect: false);
        }

        /// <summary>
        /// Smoothstep growth from 0.15 to 5 times Scale over 75% of the life, as for the ritual
        /// effect. The named arguments select the drawing overload of the same name.
        /// </summary>
        private void RenderAnimusWarriorAbilityCleave(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            float growthProgress = GameMath.Clamp(progress / 0.75f, 0f, 1f);
            growthProgress = growthProgress * growthProgress * (3f - 2f * growthProgress);
            float finalScale = effect.Scale * (0.15f + growthProgress * 4.85f);
            
            RenderAnimusWarriorAbilityCleave(effect, progress, deltaTime, playerPos, reverseRotation: false, finalScale: finalScale, isDismissEffect: false);
        }

       
        /// <summary>
        /// Same curve and overload selection as the cleave wrapper, with the taunt's drawing
        /// method.
        /// </summary>
        private void RenderAnimusWardenAbilityTaunt(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            float growthProgress = GameMath.Clamp(progress / 0.75f, 0f, 1f);
            growthProgress = growthProgress * growthProgress * (3f - 2f * growthProgress);
            float finalScale = effect.Scale * (0.15f + growthProgress * 4.85f);
            
            RenderAnimusWardenAbilityTaunt(effect, progress, deltaTime, playerPos, reverseRotation: false, finalScale: finalScale, isDismissEffect: false);
        }

        /// <summary>
        /// Same curve and overload selection as the cleave wrapper, with the shield bash drawing
        /// method.
        /// </summary>
        private void RenderAnimusWardenAbilityShieldBash(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            float growthProgress = GameMath.Clamp(progress / 0.75f, 0f, 1f);
            growthProgress = growthProgress * growthProgress * (3f - 2f * growthProgress);
            float finalScale = effect.Scale * (0.15f + growthProgress * 4.85f);
            
            RenderAnimusWardenAbilityShieldBash(effect, progress, deltaTime, playerPos, reverseRotation: false, finalScale: finalScale, isDismissEffect: false);
        }

        /// <summary>
        /// Computes the shared smoothstep scale, but the drawing overload sizes the nova itself
        /// from progress through its own ease-out cubic, rather than from effect.Scale.
        /// </summary>
        private void RenderElementalNova(EProjectileShaderType shadertype, ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            float growthProgress = GameMath.Clamp(progress / 0.75f, 0f, 1f);
            growthProgress = growthProgress * growthProgress * (3f - 2f * growthProgress);
            float finalScale = effect.Scale * (0.15f + growthProgress * 4.85f);
            
            RenderElementalNova(shadertype, effect, progress, deltaTime, playerPos, reverseRotation: false, finalScale: finalScale);
        }

        /// <summary>
        /// Like the nova wrapper, this calls a drawing overload that takes its size from progress
        /// and a base size of 2, not from effect.Scale.
        /// </summary>
        private void RenderShaderSpellEffectPolymorph(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos)
        {
            float growthProgress = GameMath.Clamp(progress / 0.75f, 0f, 1f);
            growthProgress = growthProgress * growthProgress * (3f - 2f * growthProgress);
            float finalScale = effect.Scale * (0.15f + growthProgress * 4.85f);
            
            RenderShaderSpellEffectPolymorph(effect, progress, deltaTime, playerPos, reverseRotation: false, finalScale: finalScale);
        }

        /// <summary>
        /// Trapezoid envelope: it rises linearly over the first 20% of progress, holds at 1, and
        /// falls linearly over the last 20%. Taking the minimum of the two ramps produces that
        /// shape. Example: progress 0.1 gives min(0.5, 1) = 0.5, 0.5 gives 1, and 0.95 gives min(1,
        /// 0.25) = 0.25.
        /// </summary>
        private float GetEffectSizeEnvelope(float progress)
        {
            const float normalizedEaseDuration = 0.2f;
            float easeIn = GameMath.Clamp(progress / normalizedEaseDuration, 0f, 1f);
            float easeOut = GameMath.Clamp((1f - progress) / normalizedEaseDuration, 0f, 1f);
            return Math.Min(easeIn, easeOut);
        }
        
        /// <summary>
        /// Draws the portal shader on a camera-facing quad placed 0.75 above the effect's position
        /// and stretched 1.35 times vertically. Depth testing and depth writes are off, so the quad
        /// shows through geometry. The shader also gets the scene colour and depth from frame
        /// buffer 0, which by this stage already hold the opaque and transparent passes.
        /// </summary>
        private void RenderBlackHoleEffect(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos, bool reverseRotation = false, float finalScale = -1f, bool isDismissEffect = false)
        {
            IShaderProgram shader = this.ShaderWorldEffectCompanionPortal1;
            MeshRef mesh = this.MeshRef;
            // A missing shader, mesh, effect or position skips the effect for this frame before
            // any GL state changes, so this early return needs no cleanup.
            if (shader == null || mesh == null || effect?.Position == null) return;

            // A non-positive scale, including the default of −1, falls back to the effect's own
            // scale.
            if (finalScale <= 0f)
            {
                finalScale = effect.Scale;
            }

            Vec3f bodyColor = new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z);

            // Depth writes and depth testing are turned off together, so the quad neither hides
            // world geometry nor is hidden by it. Both are switched back on at the end, whatever
            // they were before.
            capi.Render.GLDepthMask(false);
            capi.Render.GLDisableDepthTest();

            // The program is bound before any Uniform call, because GL uniforms are set on the
            // program currently in use.
            shader.Use();

            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;

            // Companion Portal Settings - using plasma-like effect
            shader.Uniform("primaryColor", new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z));
            shader.Uniform("secondaryColor", new Vec3f(effect.SecondaryColor.X, effect.SecondaryColor.Y, effect.SecondaryColor.Z));
            // Alpha is sent separately from the RGB vectors, taken from each colour's W.
            shader.Uniform("primaryAlpha", effect.PrimaryColor.W);
            shader.Uniform("secondaryAlpha", effect.SecondaryColor.W);
            // Shared animation time: every effect drawn this frame sees the same value, unless a
            // nova drawn earlier in the loop has advanced it.
            shader.Uniform("u_time", counter);
            shader.Uniform("effectProgress", progress);
            // 1 for dismiss and 0 for summon. The default case in RenderEffect also passes true.
            shader.Uniform("effectDirection", isDismissEffect ? 1f : 0f);
            // Fixed tuning values, the same for every portal effect.
            shader.Uniform("effectIntensity", 1.25f);
            shader.Uniform("distortionStrength", 0.85f);
            shader.Uniform("edgeWidth", 0.055f);
            shader.Uniform("jaggedness", 1.0f);

            // Scene colour goes to texture unit 0 and scene depth to unit 1. The two units must
            // differ, or the second bind replaces the first.
            shader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            shader.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            // The reciprocal frame size lets the shader turn pixel coordinates into 0..1 texture
            // coordinates. Example: a 1920×1080 frame gives about (0.00052, 0.00093).
            shader.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));

            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            // The model transform starts from the offset between the effect and the player, which
            // keeps the numbers small compared with absolute world coordinates.
            matrixf.Identity();
            float dx = (float)(effect.Position.X - playerPos.X);
            float dy = (float)(effect.Position.Y - playerPos.Y);
            float dz = (float)(effect.Position.Z - playerPos.Z);
            // 0.75 lifts the quad's centre above the stored position.
            matrixf.Translate(dx, dy + 0.75f, dz);

            // ReverseMul puts the camera matrix in front, giving camera × translation, so the
            // offset ends up in view space.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Billboard rotation
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            // Overwriting the upper-left 3×3 with identity discards the camera's rotation but
            // keeps the translation in elements 12 to 14, so the quad always faces the viewer.
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;

            // Applied after the rotation reset, so the stretch stays along the screen's vertical.
            // Example: a finalScale of 2 gives a quad 2 wide and 2.7 tall.
            matrixf.Scale(finalScale, finalScale * 1.35f, finalScale);
            shader.UniformMatrix("modelViewMatrix", matrixf.Values);

           capi.Render.RenderMesh(mesh);

            // Stop unbinds this program. OnRenderFrame rebinds the engine's program after the
            // loop.
            shader.Stop();
            // Leaves depth testing and depth writes enabled, as the next effect and the engine's
            // later passes expect.
            capi.Render.GLEnableDepthTest();
            capi.Render.GLDepthMask(true);
        }
        
        /// <summary>
        /// Same placement, depth handling and billboarding as the portal, but with the ritual
        /// shader. Only colour, alpha, time and progress uniforms are set, and no scene textures
        /// are bound.
        /// </summary>
        private void RenderRitualCompleteEffect(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos, bool reverseRotation = false, float finalScale = -1f, bool isDismissEffect = false)
        {
            IShaderProgram shader = this.ShaderWorldEffectRitualComplete;
            MeshRef mesh = this.MeshRef;
            if (shader == null || mesh == null || effect?.Position == null) return;

            if (finalScale <= 0f)
            {
                finalScale = effect.Scale;
            }

            Vec3f bodyColor = new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z);

            capi.Render.GLDepthMask(false);
            capi.Render.GLDisableDepthTest();

            shader.Use();

            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;

            shader.Uniform("primaryColor", new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z));
            shader.Uniform("secondaryColor", new Vec3f(effect.SecondaryColor.X, effect.SecondaryColor.Y, effect.SecondaryColor.Z));
            shader.Uniform("primaryAlpha", effect.PrimaryColor.W);
            shader.Uniform("secondaryAlpha", effect.SecondaryColor.W);
            shader.Uniform("u_time", counter);
            shader.Uniform("effectProgress", progress);

            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            matrixf.Identity();
            float dx = (float)(effect.Position.X - playerPos.X);
            float dy = (float)(effect.Position.Y - playerPos.Y);
            float dz = (float)(effect.Position.Z - playerPos.Z);
            matrixf.Translate(dx, dy + 0.75f, dz);

            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Billboard rotation
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;

            matrixf.Scale(finalScale, finalScale * 1.35f, finalScale);
            shader.UniformMatrix("modelViewMatrix", matrixf.Values);

           capi.Render.RenderMesh(mesh);

            shader.Stop();
            capi.Render.GLEnableDepthTest();
            capi.Render.GLDepthMask(true);
        }
        
        /// <summary>
        /// Drawn exactly like the ritual effect, with the death shader and the same uniform set.
        /// </summary>
        private void RenderAnimusDeathEffect(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos, bool reverseRotation = false, float finalScale = -1f, bool isDismissEffect = false)
        {
            IShaderProgram shader = this.ShaderWorldEffectAnimusDeath;
            MeshRef mesh = this.MeshRef;
            if (shader == null || mesh == null || effect?.Position == null) return;

            if (finalScale <= 0f)
            {
                finalScale = effect.Scale;
            }

            Vec3f bodyColor = new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z);

            capi.Render.GLDepthMask(false);
            capi.Render.GLDisableDepthTest();

            shader.Use();

            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;

            shader.Uniform("primaryColor", new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z));
            shader.Uniform("secondaryColor", new Vec3f(effect.SecondaryColor.X, effect.SecondaryColor.Y, effect.SecondaryColor.Z));
            shader.Uniform("primaryAlpha", effect.PrimaryColor.W);
            shader.Uniform("secondaryAlpha", effect.SecondaryColor.W);
            shader.Uniform("u_time", counter);
            shader.Uniform("effectProgress", progress);

            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            matrixf.Identity();
            float dx = (float)(effect.Position.X - playerPos.X);
            float dy = (float)(effect.Position.Y - playerPos.Y);
            float dz = (float)(effect.Position.Z - playerPos.Z);
            matrixf.Translate(dx, dy + 0.75f, dz);

            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Billboard rotation
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;

            matrixf.Scale(finalScale, finalScale * 1.35f, finalScale);
            shader.UniformMatrix("modelViewMatrix", matrixf.Values);

           capi.Render.RenderMesh(mesh);

            shader.Stop();
            capi.Render.GLEnableDepthTest();
            capi.Render.GLDepthMask(true);
        }
        
        /// <summary>
        /// Drawn exactly like the ritual effect, with the soul stability shader. The 4-argument
        /// wrapper of the same name calls this overload.
        /// </summary>
        private void RenderAnimusSoulStabilityRestore(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos, bool reverseRotation = false, float finalScale = -1f, bool isDismissEffect = false)
        {
            IShaderProgram shader = this.AnimusSoulStabilityRestore;
            MeshRef mesh = this.MeshRef;
            if (shader == null || mesh == null || effect?.Position == null) return;

            if (finalScale <= 0f)
            {
                finalScale = effect.Scale;
            }

            Vec3f bodyColor = new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z);

            capi.Render.GLDepthMask(false);
            capi.Render.GLDisableDepthTest();

            shader.Use();

            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;

            shader.Uniform("primaryColor", new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z));
            shader.Uniform("secondaryColor", new Vec3f(effect.SecondaryColor.X, effect.SecondaryColor.Y, effect.SecondaryColor.Z));
            shader.Uniform("primaryAlpha", effect.PrimaryColor.W);
            shader.Uniform("secondaryAlpha", effect.SecondaryColor.W);
            shader.Uniform("u_time", counter);
            shader.Uniform("effectProgress", progress);

            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            matrixf.Identity();
            float dx = (float)(effect.Position.X - playerPos.X);
            float dy = (float)(effect.Position.Y - playerPos.Y);
            float dz = (float)(effect.Position.Z - playerPos.Z);
            matrixf.Translate(dx, dy + 0.75f, dz);

            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Billboard rotation
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;

            matrixf.Scale(finalScale, finalScale * 1.35f, finalScale);
            shader.UniformMatrix("modelViewMatrix", matrixf.Values);

           capi.Render.RenderMesh(mesh);

            shader.Stop();
            capi.Render.GLEnableDepthTest();
            capi.Render.GLDepthMask(true);
        }
        
        /// <summary>
        /// Unlike the billboards, this quad keeps a world orientation. It is raised 1.10, turned
        /// about the vertical axis by the effect's yaw plus a random jitter, scaled uniformly, and
        /// only then combined with the camera matrix.
        /// </summary>
        private void RenderAnimusWarriorAbilityCharge(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos, bool reverseRotation = false, float finalScale = -1f, bool isDismissEffect = false)
        {
            IShaderProgram shader = this.AnimusWarriorAbilityCharge;
            MeshRef mesh = this.MeshRef;
            if (shader == null || mesh == null || effect?.Position == null) return;

            if (finalScale <= 0f)
            {
                finalScale = effect.Scale;
            }

            Vec3f bodyColor = new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z);

            capi.Render.GLDepthMask(false);
            capi.Render.GLDisableDepthTest();

            shader.Use();

            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;

            shader.Uniform("primaryColor", new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z));
            shader.Uniform("secondaryColor", new Vec3f(effect.SecondaryColor.X, effect.SecondaryColor.Y, effect.SecondaryColor.Z));
            shader.Uniform("primaryAlpha", effect.PrimaryColor.W);
            shader.Uniform("secondaryAlpha", effect.SecondaryColor.W);
            shader.Uniform("u_time", counter);
            shader.Uniform("effectProgress", progress);

            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            
            // A new offset between −15 and +15 degrees is drawn every frame, so the quad trembles
            // around the yaw instead of holding one angle. Example: a random value of 0.75 gives
            // +7.5 degrees, about 0.131 radians.
            float rotationOffset = -15f + (float)capi.World.Rand.NextDouble() * 30f;
            float angleRad = rotationOffset * GameMath.DEG2RAD;
            // Stored in the public property, so the latest jitter can be read from outside until
            // the next charge draw replaces it.
            YawOffset = angleRad;

            matrixf.Identity();
            float dx = (float)(effect.Position.X - playerPos.X);
            float dy = (float)(effect.Position.Y - playerPos.Y);
            float dz = (float)(effect.Position.Z - playerPos.Z);
            // The charge, cleave and shield bash quads sit higher than the billboards: 1.10
            // compared with 0.75.
            matrixf.Translate(dx, dy + 1.10f, dz);
            // Order matters. Matrixf's calls post-multiply, so the quad is scaled first, then
            // rotated, then moved, all before the camera matrix is put in front.
            matrixf.RotateY(effect.Yaw + YawOffset);
            matrixf.Scale(finalScale, finalScale, finalScale);
            // No billboard reset follows, so the camera rotation stays in the matrix and the quad
            // keeps its world orientation as the view turns.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            shader.UniformMatrix("modelViewMatrix", matrixf.Values);

           capi.Render.RenderMesh(mesh);

            shader.Stop();
            capi.Render.GLEnableDepthTest();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Drawn like the charge quad but without random jitter. It is turned by the effect's yaw
        /// and then tipped 90 degrees about its own X axis.
        /// </summary>
        private void RenderAnimusWarriorAbilityCleave(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos, bool reverseRotation = false, float finalScale = -1f, bool isDismissEffect = false)
        {
            IShaderProgram shader = this.AnimusWarriorAbilityCleave;
            MeshRef mesh = this.MeshRef;
            if (shader == null || mesh == null || effect?.Position == null) return;

            if (finalScale <= 0f)
            {
                finalScale = effect.Scale;
            }

            Vec3f bodyColor = new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z);

            capi.Render.GLDepthMask(false);
            capi.Render.GLDisableDepthTest();

            shader.Use();

            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;

            shader.Uniform("primaryColor", new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z));
            shader.Uniform("secondaryColor", new Vec3f(effect.SecondaryColor.X, effect.SecondaryColor.Y, effect.SecondaryColor.Z));
            shader.Uniform("primaryAlpha", effect.PrimaryColor.W);
            shader.Uniform("secondaryAlpha", effect.SecondaryColor.W);
            shader.Uniform("u_time", counter);
            shader.Uniform("effectProgress", progress);

            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            matrixf.Identity();
            float dx = (float)(effect.Position.X - playerPos.X);
            float dy = (float)(effect.Position.Y - playerPos.Y);
            float dz = (float)(effect.Position.Z - playerPos.Z);
            matrixf.Translate(dx, dy + 1.10f, dz);
            float cleaveAngle = (float)Math.PI * 0.5f;
            matrixf.RotateY(effect.Yaw);
            // Because RotateX comes after RotateY, the tip happens in the already-yawed frame, so
            // it follows the effect's facing.
            matrixf.RotateX(cleaveAngle);
            matrixf.Scale(finalScale, finalScale, finalScale);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            shader.UniformMatrix("modelViewMatrix", matrixf.Values);

           capi.Render.RenderMesh(mesh);

            shader.Stop();
            capi.Render.GLEnableDepthTest();
            capi.Render.GLDepthMask(true);
        }

       
        /// <summary>
        /// Drawn as a camera-facing billboard like the portal. The effect's yaw plays no part here.
        /// </summary>
        private void RenderAnimusWardenAbilityTaunt(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos, bool reverseRotation = false, float finalScale = -1f, bool isDismissEffect = false)
        {
            IShaderProgram shader = this.AnimusWardenAbilityTaunt;
            MeshRef mesh = this.MeshRef;
            if (shader == null || mesh == null || effect?.Position == null) return;

            if (finalScale <= 0f)
            {
                finalScale = effect.Scale;
            }

            Vec3f bodyColor = new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z);

            capi.Render.GLDepthMask(false);
            capi.Render.GLDisableDepthTest();

            shader.Use();

            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;

            shader.Uniform("primaryColor", new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z));
            shader.Uniform("secondaryColor", new Vec3f(effect.SecondaryColor.X, effect.SecondaryColor.Y, effect.SecondaryColor.Z));
            shader.Uniform("primaryAlpha", effect.PrimaryColor.W);
            shader.Uniform("secondaryAlpha", effect.SecondaryColor.W);
            shader.Uniform("u_time", counter);
            shader.Uniform("effectProgress", progress);

            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            matrixf.Identity();
            float dx = (float)(effect.Position.X - playerPos.X);
            float dy = (float)(effect.Position.Y - playerPos.Y);
            float dz = (float)(effect.Position.Z - playerPos.Z);
            matrixf.Translate(dx, dy + 0.75f, dz);

            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Billboard rotation
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;

            matrixf.Scale(finalScale, finalScale * 1.35f, finalScale);
            shader.UniformMatrix("modelViewMatrix", matrixf.Values);

           capi.Render.RenderMesh(mesh);

            shader.Stop();
            capi.Render.GLEnableDepthTest();
            capi.Render.GLDepthMask(true);
        }
        
        /// <summary>
        /// Placement is the same as the cleave: yaw, then a 90 degree tip about X, uniform scale,
        /// raised 1.10.
        /// </summary>
        private void RenderAnimusWardenAbilityShieldBash(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos, bool reverseRotation = false, float finalScale = -1f, bool isDismissEffect = false)
        {
            IShaderProgram shader = this.AnimusWardenAbilityShieldBash;
            MeshRef mesh = this.MeshRef;
            if (shader == null || mesh == null || effect?.Position == null) return;

            if (finalScale <= 0f)
            {
                finalScale = effect.Scale;
            }

            Vec3f bodyColor = new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z);

            capi.Render.GLDepthMask(false);
            capi.Render.GLDisableDepthTest();

            shader.Use();

            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;

            shader.Uniform("primaryColor", new Vec3f(effect.PrimaryColor.X, effect.PrimaryColor.Y, effect.PrimaryColor.Z));
            shader.Uniform("secondaryColor", new Vec3f(effect.SecondaryColor.X, effect.SecondaryColor.Y, effect.SecondaryColor.Z));
            shader.Uniform("primaryAlpha", effect.PrimaryColor.W);
            shader.Uniform("secondaryAlpha", effect.SecondaryColor.W);
            shader.Uniform("u_time", counter);
            shader.Uniform("effectProgress", progress);

            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            matrixf.Identity();
            float dx = (float)(effect.Position.X - playerPos.X);
            float dy = (float)(effect.Position.Y - playerPos.Y);
            float dz = (float)(effect.Position.Z - playerPos.Z);
            matrixf.Translate(dx, dy + 1.10f, dz);
            float cleaveAngle = (float)Math.PI * 0.5f;
            matrixf.RotateY(effect.Yaw);
            matrixf.RotateX(cleaveAngle);
            matrixf.Scale(finalScale, finalScale, finalScale);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            shader.UniformMatrix("modelViewMatrix", matrixf.Values);

           capi.Render.RenderMesh(mesh);
            shader.Stop();
            capi.Render.GLEnableDepthTest();
            capi.Render.GLDepthMask(true);
        }
        
        /// <summary>
        /// Unlike the other drawing methods, this one keeps depth testing on and turns blending on.
        /// Size, colours and shader parameters come from progress and the element type rather than
        /// from the effect's scale or colours. It also advances the shared counter, so each nova
        /// drawn adds another deltaTime to the time that effects drawn after it see in the same
        /// frame.
        /// </summary>
        private void RenderElementalNova(EProjectileShaderType novaType, ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos, bool reverseRotation = false, float finalScale = -1f)
        {
            IShaderProgram shader = this.ShaderElementalNova;
            MeshRef mesh = this.MeshRef;
            if (shader == null || mesh == null) return;
            
            // Depth writes are off but depth testing stays on, so geometry in front still hides
            // the nova, while the nova writes no depth of its own. Blending is switched on here
            // and off at the end.
            capi.Render.GLDepthMask(false);
            capi.Render.GlToggleBlend(true);
                        
            shader.Use();
            
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
           
            // These defaults are the rust palette, so an element with no matching branch below
            // draws in rust colours.
            Vec3f color1 = new Vec3f(0.72f, 0.20f, 0.045f);
            Vec3f color2 = new Vec3f(1.85f, 0.72f, 0.10f);
            Vec3f color3 = new Vec3f(3.2f, 1.65f, 0.45f);
            float timeScaler = 1f;
            float intensity = 1f;
            float distortionStrength = 1f; 
            float proggrowthrate = 1f;
            float size = 1f;
            
            // effect progress goes 0.0 to 1.0
            float fadeProgress = GameMath.Clamp(progress / 0.85f, 0f, 1f);
            float inverseCastProgress = 1f - fadeProgress;

            // Ease-out growth: 1 - (1 - x)^3
            float easeOutCubic = 1f - inverseCastProgress * inverseCastProgress * inverseCastProgress;
            // Example: a fade of 0.5 gives an inverse of 0.5 and a cubic of 1 − 0.125 = 0.875, so
            // the size is 0.01 + 0.99 × 0.875 ≈ 0.876.
            float normalSize = GameMath.Lerp(0.01f, 1f, easeOutCubic);  // 0.01 -> 1.0
            float transformedSize = size * normalSize;

            // Branches match the lowercase enum name by substring, in the listed order, and the
            // first match wins. The element value sent to the shader is taken from the matching
            // branch, not from novaType directly.
            string typeStr = novaType.ToString().ToLowerInvariant();
            EProjectileShaderType novapassnum = EProjectileShaderType.Rust;
                        
            // Colour components above 1 are passed as they are; across the elements, the shader
            // receives values up to 4.
            if (typeStr.Contains("rust"))
            {
                novapassnum = EProjectileShaderType.Rust;
                color1 = new Vec3f(0.72f, 0.20f, 0.045f);
                color2 = new Vec3f(1.85f, 0.72f, 0.10f);
                color3 = new Vec3f(3.2f, 1.65f, 0.45f);
                // When its text appears in the name, each tier check replaces the branch's time,
                // intensity and growth values. tier2 is checked after tier1, so a name containing
                // both ends with tier2's values.
                if (typeStr.Contains("-tier1"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 10f;
                }
                if (typeStr.Contains("-tier2"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 10f;
                }
            }
            else if (typeStr.Contains("fire"))
            {
                novapassnum = EProjectileShaderType.Fire;
                color1 = new Vec3f(3.20f, 0.015f, 0.002f);  // DEEP RED CORE
                color2 = new Vec3f(4.00f, 0.55f, 0.010f);   // ORANGE MIDBODY
                color3 = new Vec3f(4.00f, 2.40f, 0.040f);   // WHITE-ORANGE SPARK FLECK
                if (typeStr.Contains("-tier1"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 10f;
                }
                if (typeStr.Contains("-tier2"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 10f;
                }
                
            }
            else if (typeStr.Contains("water"))
            {
                // Besides time and growth, water sets distortion to 1.15. Intensity stays at the
                // default of 1 unless a tier check matches.
                novapassnum = EProjectileShaderType.Water;
                color1 = new Vec3f(0.08f, .55f, 2.6f); //DARK SAPPHIRE
                color2 = new Vec3f(0.08f, .55f, 2.6f); //CLEAR SAPPHIRE
                color3 = new Vec3f(1.85f, 3.75f, 4f); //PARTICLES (CYAN)
                timeScaler = 2.25f;
                distortionStrength = 1.15f;
                proggrowthrate = 1.5f;
                if (typeStr.Contains("-tier1"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 10f;
                }
                if (typeStr.Contains("-tier2"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 10f;
                }
            }
            else if (typeStr.Contains("wind"))
            {
                // Wind is the only element whose base intensity is below 1, at 0.88, and it has
                // the strongest distortion, 1.5.
                novapassnum = EProjectileShaderType.Wind;
                color1 = new Vec3f(0.7f, 0.85f, 0.95f);
                color2 = new Vec3f(2.2f, 2.75f, 3.15f);
                color3 = new Vec3f(3.7f, 3.9f, 4f);
                timeScaler = 2.4f;
                intensity = 0.88f;
                distortionStrength = 1.5f;
                proggrowthrate = 1.5f;
                if (typeStr.Contains("-tier1"))
                {
                    timeScaler = 1f;
                    intensity = 5f;
                    proggrowthrate = 5f;
                }
                if (typeStr.Contains("-tier2"))
                {
                    timeScaler = 1f;
                    intensity = 5f;
                    proggrowthrate = 5f;
                }
            }
            else if (typeStr.Contains("earth"))
            {
                // Earth's accent colour is darker than its secondary, which makes it the only
                // palette whose accent is not its brightest colour.
                novapassnum = EProjectileShaderType.Earth;
                color1 = new Vec3f(0.25f, 0.10f, 0.025f);
                color2 = new Vec3f(1.35f, 0.72f, 0.10f);
                color3 = new Vec3f(0.38f, 0.08f, 0.015f);
                timeScaler = 2.15f;
                proggrowthrate = 1.5f;
                if (typeStr.Contains("-tier1"))
                {
                    timeScaler = 1f;
                    intensity = 0.85f;
                    proggrowthrate = 5f;
                }
                if (typeStr.Contains("-tier2"))
                {
                    timeScaler = 1f;
                    intensity = 0.85f;
                    proggrowthrate = 5f;
                }
            }
            else if (typeStr.Contains("lightning"))
            {
                // Lightning raises the base intensity to 1.30, the highest untiered value of any
                // element.
                novapassnum = EProjectileShaderType.Lightning;
                color1 = new Vec3f(2.10f, 1.50f, 0.020f);
                color2 = new Vec3f(4.00f, 3.60f, 0.100f);
                color3 = new Vec3f(4.00f, 4.00f, 4.00f);
                timeScaler = 2.10f;
                intensity = 1.30f;
                proggrowthrate = 1.5f;
                if (typeStr.Contains("-tier1"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 5f;
                }
                if (typeStr.Contains("-tier2"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 5f;
                }
            }
            else if (typeStr.Contains("frost"))
            {
                novapassnum = EProjectileShaderType.Frost;
                color1 = new Vec3f(0.45f, 1.05f, 2.10f);
                color2 = new Vec3f(0.1f, 1.8f, 2.8f);
                color3 = new Vec3f(1.3f, 2.9f, 3.4f);
                timeScaler = 2.3f;
                proggrowthrate = 1.5f;
                if (typeStr.Contains("-tier1"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 5f;
                }
                if (typeStr.Contains("-tier2"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 5f;
                }
            }
            else if (typeStr.Contains("nature"))
            {
                novapassnum = EProjectileShaderType.Nature;
                color1 = new Vec3f(0.08f, 1.20f, 0.18f);
                color2 = new Vec3f(0.35f, 2.20f, 0.30f);
                color3 = new Vec3f(1.10f, 2.60f, 0.40f);
                timeScaler = 1.90f;
                proggrowthrate = 1.5f;
                if (typeStr.Contains("-tier1"))
                {
                    timeScaler = 1f;
                    intensity = 0.75f;
                    proggrowthrate = 5f;
                }
                if (typeStr.Contains("-tier2"))
                {
                    timeScaler = 1f;
                    intensity = 0.75f;
                    proggrowthrate = 5f;
                }
            }
            else if (typeStr.Contains("arcane"))
            {
                novapassnum = EProjectileShaderType.Arcane;
                color1 = new Vec3f(0.22f, 0.0f, 0.42f);
                color2 = new Vec3f(0.80f, 0.10f, 1.75f);
                color3 = new Vec3f(2.30f, 1.20f, 3.40f);
                timeScaler = 2.10f;
                distortionStrength = 1.20f;
                proggrowthrate = 1.5f;
                if (typeStr.Contains("-tier1"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 3f;
                }
                if (typeStr.Contains("-tier2"))
                {
                    timeScaler = 1f;
                    intensity = 1.15f;
                    proggrowthrate = 3f;
                }
            }

            // Only advance time while the shader is actually being rendered. Using a large absolute
            // elapsed-runtime value made calculations like sin(time * 8.0 + ...) too precision-sensitive
            // on some GPUs, producing the visible band/concentric artifacts this effect must avoid.
            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);
            
            // The element is sent as the enum's integer value, so reordering EProjectileShaderType
            // changes what the shader receives.
            shader.Uniform("projectileType", (int)novapassnum);
            shader.Uniform("projectileSize", transformedSize);
            shader.Uniform("projectilePrimaryColor", color1);
            shader.Uniform("projectileSecondaryColor", color2);
            shader.Uniform("projectileAccentColor", color3);
            shader.Uniform("u_time", counter);
            // The shader gets the clamped 0..1 fade value, not raw progress.
            shader.Uniform("growthProgress", fadeProgress);
            shader.Uniform("entitySeed", 1f);
            shader.Uniform("intensity", intensity);
            shader.Uniform("distortionStrength", distortionStrength);

            shader.Uniform("rgbaFogIn", capi.Render.FogColor);
            shader.Uniform("fogMinIn", 0f);
            shader.Uniform("fogDensityIn", 0f);

            shader.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));
            // Only the scene colour is bound here, on unit 0. Unlike the portal, no depth texture
            // is bound.
            shader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            
            matrixf.Identity();
            float dx = (float)(effect.Position.X - playerPos.X);
            float dy = (float)(effect.Position.Y - playerPos.Y);
            float dz = (float)(effect.Position.Z - playerPos.Z);
            // Raised only 0.25, lower than all the other effects.
            matrixf.Translate((double)dx, dy + 0.25, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            
            // undo billboarding (face camera)
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            // Same camera-facing reset as the portal. It comes before the spin, so the spin
            // happens in the screen plane.
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;
            
            // rotate in place
            float noveRotSpeed = 1f;
            // The spin angle is the wrapped counter in radians, so the nova turns at one radian
            // per second of counter time. The random jump in OnRenderFrame and each extra nova's
            // advance also make the spin jump.
            float spinAngle = GameMath.Mod(counter * noveRotSpeed, GameMath.TWOPI);
            matrixf.RotateZ(spinAngle);

            shader.UniformMatrix("modelViewMatrix", matrixf.Values);
            // worldPos carries the player-relative offset without the 0.25 lift, with W set to 0.
            shader.Uniform("worldPos", new Vec4f(dx, dy, dz, 0f));
            capi.Render.RenderMesh(mesh);
            
            shader.Stop();
            // Blending ends switched off and depth writes switched on, regardless of their state
            // before this call.
            capi.Render.GlToggleBlend(false);
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Draws like the nova, but with fixed colours, a base size of 2, no element value and no
        /// spin. Its shader time comes from counter3, which only OnRenderFrame advances.
        /// </summary>
        private void RenderShaderSpellEffectPolymorph(ShaderWorldEffectRM effect, float progress, float deltaTime, EntityPos playerPos, bool reverseRotation = false, float finalScale = -1f)
        {
            IShaderProgram shader = this.ShaderSpellEffectPolymorph;
            MeshRef mesh = this.MeshRef;
            if (shader == null || mesh == null) return;
            
            capi.Render.GLDepthMask(false);
            capi.Render.GlToggleBlend(true);
                        
            shader.Use();
            
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
           
            Vec3f color1 = new Vec3f(0.72f, 0.20f, 0.045f);
            Vec3f color2 = new Vec3f(1.85f, 0.72f, 0.10f);
            Vec3f color3 = new Vec3f(3.2f, 1.65f, 0.45f);
            float timeScaler = 1f;
            float intensity = 1f;
            float distortionStrength = 1f; 
            float proggrowthrate = 0f;
            float size = 2f;
            
            // effect progress goes 0.0 to 1.0
            float fadeProgress = GameMath.Clamp(progress / 0.85f, 0f, 1f);
            float inverseCastProgress = 1f - fadeProgress;

            // Ease-out growth: 1 - (1 - x)^3
            float easeOutCubic = 1f - inverseCastProgress * inverseCastProgress * inverseCastProgress;
            // Example: at progress 0.425 normalSize is about 0.876, which gives a size of about
            // 1.75 with the base of 2.
            float normalSize = GameMath.Lerp(0.01f, 1f, easeOutCubic);  // 0.01 -> 1.0
            float transformedSize = size * normalSize;
             
            shader.Uniform("projectileSize", transformedSize);
            shader.Uniform("projectilePrimaryColor", color1);
            shader.Uniform("projectileSecondaryColor", color2);
            shader.Uniform("projectileAccentColor", color3);
            // counter3 never gets the random jump or the nova advance, so the polymorph's time
            // runs steadily with frame time.
            shader.Uniform("u_time", counter3);
            shader.Uniform("growthProgress", fadeProgress);
            shader.Uniform("entitySeed", 1f);
            shader.Uniform("intensity", intensity);
            shader.Uniform("distortionStrength", distortionStrength);

            shader.Uniform("rgbaFogIn", capi.Render.FogColor);
            shader.Uniform("fogMinIn", 0f);
            shader.Uniform("fogDensityIn", 0f);

            shader.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));
            shader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            
            matrixf.Identity();
            float dx = (float)(effect.Position.X - playerPos.X);
            float dy = (float)(effect.Position.Y - playerPos.Y);
            float dz = (float)(effect.Position.Z - playerPos.Z);
            matrixf.Translate((double)dx, dy + 0.25, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            
            // undo billboarding (face camera)
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;

            shader.UniformMatrix("modelViewMatrix", matrixf.Values);
            shader.Uniform("worldPos", new Vec4f(dx, dy, dz, 0f));
            capi.Render.RenderMesh(mesh);
            
            shader.Stop();
            capi.Render.GlToggleBlend(false);
            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Unregisters first, so the engine stops calling OnRenderFrame, then drops queued effects
        /// without drawing them. The shaders, like the mesh, come from the registry and are left
        /// alone.
        /// </summary>
        public void Dispose()
        {
            UnregisterRenderer();
            ActiveEffects.Clear();
            // Note: MeshRef is managed by ModSystemShaderRegistryRM, not disposed here
        }

        /// <summary>
        /// Guarded by rendererRegistered, so a second call returns at once. The stage passed here
        /// must match the one used at registration.
        /// </summary>
        private void UnregisterRenderer()
        {
            if (!rendererRegistered)
            {
                return;
            }

            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterOIT);
            rendererRegistered = false;
        }
    }
}
