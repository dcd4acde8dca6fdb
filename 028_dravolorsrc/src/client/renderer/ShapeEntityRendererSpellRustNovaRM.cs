/*
 * Draws a spell entity as one camera-facing quad run through a shared elemental shader, in place
 * of the entity's own shape. The constructor registers the object as a renderer for the AfterOIT
 * stage. Each frame, OnRenderFrame advances a wrapped timer and the entity's age, turns the age
 * into an eased growth scale, and passes that scale to RenderCurrentElementalNova. That method
 * picks colours, size, intensity, distortion and spin from substrings of the entity code and hands
 * them to RenderElementalNova. RenderElementalNova sets GL state and uniforms, builds a billboard
 * matrix relative to the player and draws the shared quad. When the entity stops being alive, or
 * on Dispose, the renderer unregisters itself, and a flag makes sure this happens only once.
 */
using ProtoBuf;
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.modsystems;
using System;
using System.IO;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.client.renderer
{
    /// <summary>
    /// Valnetix DNA renderer for the Rust Nova spell entity.
    ///
    /// All Nova variants render through the Elemental Nova shader, with colors
    /// and tuning picked from the entity code.
    /// </summary>
    public class ShapeEntityRendererSpellRustNovaRM : EntityShapeRenderer, IRenderer, IDisposable
    {
        /// <summary>
        /// Particle helper created and initialised in the constructor; SpawnCurrentNovaParticles
        /// uses it to emit element-matched projectile particles.
        /// </summary>
        public ParticleSystemRM ParticlesRM;

        /// <summary>
        /// Name passed to RegisterRenderer so the engine can identify this renderer.
        /// </summary>
        public static string NAME { get; } = "ShapeEntityRendererSpellRustNovaRM";

        /// <summary>
        /// One matrix reused every frame; RenderElementalNova resets it with Identity before
        /// building the transform, so nothing carries over between frames.
        /// </summary>
        private Matrixf matrixf;
        /// <summary>
        /// Animation clock in seconds, wrapped by OnRenderFrame. It feeds the shader's u_time and
        /// the quad's spin angle.
        /// </summary>
        private float counter;
        private float counter2;

        /// <summary>
        /// True while registered for AfterOIT; UnregisterRenderer checks it so that death and
        /// Dispose can both call it without a double unregister.
        /// </summary>
        private bool rendererRegistered;
        private int cnt;

        /// <summary>
        /// Tracks how long this Rust Nova entity has been rendering.
        /// Used to animate the Nova growth.
        /// </summary>
        private float novaAge;

        /// <summary>
        /// Tweaks the height of the Nova in world space so spell impacts read centered on the entity.
        /// Useful for making sure the geometry visually matches the Entity's actual hitbox center.
        /// </summary>
        private double PosOffsetY { get; set; }

        /// <summary>
        /// Base world-space scale of the Rust Nova sphere.
        /// </summary>
        private float Size { get; set; }

        /// <summary>
        /// Legacy Rust Nova animation value. This matches the old shape pulse behavior.
        /// </summary>
        private float SizeIncrease { get; set; }

        private float MaxSizeIncrease { get; set; }

        private float SizeIncreaseModifier { get; set; }

        /// <summary>
        /// Read from the shader registry on every access rather than cached, so it can be null
        /// until the registry has built the mesh; RenderElementalNova skips drawing in that case.
        /// </summary>
        private Vintagestory.API.Client.MeshRef MeshRef
        {
            get
            {
                return ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
            }
        }

        /// <summary>
        /// Shared shader program from the registry; like the mesh it may be null, and it is checked
        /// before each draw.
        /// </summary>
        private IShaderProgram ShaderElementalNova
        {
            get
            {
                return ModSystemShaderRegistryRM.ShaderElementalNova;
            }
        }

        /// <summary>
        /// IRenderer members giving the engine this renderer's ordering within its stage and its
        /// range.
        /// </summary>
        public double RenderOrder { get { return 0.4; } }
        public int RenderRange { get { return 100; } }

        /// <summary>
        /// OnRenderFrame assigns both values again on every frame, so the timing it uses comes from
        /// those assignments, not from these initialisers. Change both places together.
        /// </summary>
        private float NovaGrowthDuration = 0.85f;
        private float NovaStartScale = 0.01f;

        /// <summary>
        /// Registration happens in the constructor, so the renderer starts receiving OnRenderFrame
        /// calls as soon as it is built.
        /// </summary>
        public ShapeEntityRendererSpellRustNovaRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            capi = api;
            matrixf = new Matrixf();

            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterOIT, NAME);
            rendererRegistered = true;

            // Marks the entity's shape as modified whenever shapes reload. Dispose removes this
            // handler so the entity is not kept referenced.
            api.Event.ReloadShapes += entity.MarkShapeModified;

            // The particle system must be initialised here before SpawnCurrentNovaParticles can
            // use it.
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
            
            Size = 1.50f;       
            // Lifts only the drawn quad 0.25 blocks above the entity position. The worldPos
            // uniform still gets the unlifted offset.
            PosOffsetY = 0.25;  

            // These variables are taken from the older renderer, and modified to work correctly with this one
            // I currently have no plans to implement any of them, but keeping them in here as a proof of concept
            SizeIncrease = 1.0f;            
            MaxSizeIncrease = 0.125f;
            SizeIncreaseModifier = 0.05f;
        }

        /// <summary>
        /// Per-frame entry point. Nothing advances while the game is paused, so growth picks up
        /// where it stopped when play resumes.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Original API guard retained.
            if (!capi.PlayerReadyFired)
            {
                return;
            }

            // Skips frames until the local player's head animation controller exists, as well as
            // while the game is paused.
            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null)
            {
                return;
            }

            // Restores the growth constants every frame, so the eased curve always spans 0.85
            // seconds starting from a 1% scale.
            NovaGrowthDuration = 0.85f;
            NovaStartScale = 0.01f;

            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos playerPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

            // Checked before the active shader is stopped, so returning here leaves the engine's
            // shader state untouched.
            if (!entity.Alive)
            {
                UnregisterRenderer();
                return;
            }

            var shader = capi.Render.CurrentActiveShader;
            if (shader != null) shader.Stop();

            // Wraps at 200π (about 628.3). Because 100 × rotationSpeed is a whole number for every
            // speed used below (1, 1.5, 3, 5, 10), the spin angle has no visible jump at the wrap.
            // For example, speed 1.5 gives exactly 150 full turns.
            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100.0f);

            // Increase with elemental size tier
            float size = 5f;

            // Seconds since this renderer first drew. The value is never reset, so the growth
            // plays once per renderer instance.
            novaAge += deltaTime;

            // Normalised growth progress from 0 to 1, clamped so the sphere stays at full size
            // after 0.85 s. The shader also receives this value as growthProgress.
            float growthT = GameMath.Clamp(
                novaAge / NovaGrowthDuration,
                0.0f,
                1.0f
);

            // Smooth ease-out growth so it grows fast, then settles.
            float invGrowthT = 1.0f - growthT;
            // Cubic ease-out. At novaAge 0.425, t is 0.5, so inv is 0.5, inv³ is 0.125 and eased
            // is 0.875, meaning most of the growth happens early.
            float eased = 1.0f - (invGrowthT * invGrowthT * invGrowthT);

            // Maps eased 0..1 onto 0.01..1. For eased 0.875, the result is 0.01 + 0.99 × 0.875 =
            // 0.87625.
            float novaScaleMultiplier = GameMath.Lerp(
                NovaStartScale,
                1.0f,
                eased
);

            // With base size 5 this yields 0.05 at the first frame, about 4.38 at 0.425 s and 5
            // once growth completes. RenderCurrentElementalNova then multiplies in the element
            // size.
            float rendered_size = size * novaScaleMultiplier;

            RenderCurrentElementalNova(
                rendered_size,
                growthT,
                playerPos
);

            // Binds the engine's previous shader again; it is skipped if none was active.
            shader?.Use();
        }

        /// <summary>
        /// Unregistering first ensures no further OnRenderFrame calls arrive, then the ReloadShapes
        /// handler is removed before base disposal.
        /// </summary>
        public override void Dispose()
        {
            UnregisterRenderer();
            capi.Event.ReloadShapes -= entity.MarkShapeModified;
            base.Dispose();
        }

        /// <summary>
        /// Elemental Nova rendering only.
        /// Shape/texture rendering and spark particles are intentionally disabled.
        /// </summary>
        public override void DoRender3DOpaque(float dt, bool isShadowPass)
        {
            // Returning immediately keeps the base class from drawing the entity's shape in the
            // opaque pass, so the shader quad is the only visual.
            return;
        }

        /// <summary>
        /// Chooses the element look from the entity code path and forwards everything to
        /// RenderElementalNova. Substring checks run in a fixed order (rust, fire, water, wind,
        /// earth, lightning, frost, nature, arcane) and the first match wins.
        /// </summary>
        private void RenderCurrentElementalNova(
      float baseSize,
      float growthProgress,
      EntityPos playerPos
)
        {
            // Defaults used when no element substring matches: rust type and colours with all
            // multipliers at 1.
            EProjectileShaderType novaType = EProjectileShaderType.Rust;

            Vec3f primaryColor =
                new Vec3f(0.72f, 0.20f, 0.045f);

            Vec3f secondaryColor =
                new Vec3f(1.85f, 0.72f, 0.10f);

            Vec3f accentColor =
                new Vec3f(3.20f, 1.65f, 0.45f);

            float size = 1.0f;
            float intensity = 1.0f;
            float distortionStrength = 1.0f;
            float rotationSpeed = 1.0f;

            // The selection depends entirely on substrings of this path, such as "-water" or
            // "-tier1". Contains also matches longer tokens, so "-tier10" would satisfy the
            // "-tier1" check.
            string code = entity.Code.Path;

            // -----------------------------------------------------------------
            // VISUAL TUNING FOUNDATION
            // -----------------------------------------------------------------
            // base        = requested DNA size
            // size        = broad size multiplier shared by all Nova types
            // intensity   = local opacity multiplier (higher = thicker / more opaque)
            // distortion  = local distortion multiplier (higher = messier energy)
            // rotation    = local internal rotation/energy speed
            // -----------------------------------------------------------------
            if (code.Contains("-rust"))
            {
                novaType = EProjectileShaderType.Rust;

                // Rust is material debris, not a gaseous blob.
                primaryColor   = new Vec3f(0.72f, 0.20f, 0.045f);  // darker iron-oxide orange
                secondaryColor = new Vec3f(1.85f, 0.72f, 0.10f);   // restrained molten ember
                accentColor    = new Vec3f(3.20f, 1.65f, 0.45f);   // hot edge light only

                // Tier blocks run after the element values are set and overwrite size, intensity
                // and rotation speed. The tier2 check comes last, so its values apply when both
                // tier substrings appear.
                if (code.Contains("-tier1"))
                {
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 10f;
                }

                if (code.Contains("-tier2"))
                {
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 10f;
                }
            }
            else if (code.Contains("-fire"))
            {
                novaType = EProjectileShaderType.Fire;

                // Fire should read as a tight incinerating core, not a soft orange puff.
                primaryColor   = new Vec3f(3.20f, 0.015f, 0.002f); // deep red core, near-zero green/blue
                secondaryColor = new Vec3f(4.00f, 0.55f, 0.010f);  // red-orange energetic transition
                accentColor    = new Vec3f(4.00f, 2.40f, 0.040f);  // bright flame rim

                if (code.Contains("-tier1"))
                {
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 10f;
                }

                if (code.Contains("-tier2"))
                {
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 10f;
                }
            }
            else if (code.Contains("-water"))
            {
                novaType = EProjectileShaderType.Water;

                // Water should read as pressurized, violent currents.
                // Prior DNA-style values divided too many water curve terms by ~4,
                // which collapsed the Nova into a dark blob or subtle waves.
                primaryColor   = new Vec3f(0.080f, 0.550f, 2.600f); // deep pressurized cyan-blue
                secondaryColor = new Vec3f(0.080f, 0.550f, 2.600f); // sharp blue-white current shift
                accentColor    = new Vec3f(1.850f, 3.750f, 4.000f); // bright spray accents

                // Untiered water widens the sphere to 2.25×; at full growth that renders 5 × 2.25
                // = 11.25.
                size = 2.25f;
                distortionStrength = 1.15f;
                rotationSpeed = 1.50f;

                if (code.Contains("-tier1"))
                {
                    // A tier code resets water back to size 1.0 and spins at 10, so a fully grown
                    // tier1 water nova renders at 5 with intensity 1.15, and distortion stays at
                    // 1.15.
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 10f;
                }

                if (code.Contains("-tier2"))
                {
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 10f;
                }
            }
            else if (code.Contains("-wind"))
            {
                novaType = EProjectileShaderType.Wind;

                // Wind should read as sharp shear and high-velocity tear.
                primaryColor   = new Vec3f(0.700f, 0.850f, 0.950f); // pale cyan-white air
                secondaryColor = new Vec3f(2.200f, 2.750f, 3.150f); // cleaner HDR wind highlight
                accentColor    = new Vec3f(3.700f, 3.900f, 4.000f); // bright slash edge

                // Untiered wind is the widest element at 2.4× and slightly thinner at 0.88
                // intensity, with the strongest distortion of 1.5.
                size = 2.40f;
                intensity = 0.88f;
                distortionStrength = 1.50f;
                rotationSpeed = 1.50f;

                if (code.Contains("-tier1"))
                {
                    size = 1.00f;
                    // Wind tiers raise opacity sharply to 5 while keeping distortion at 1.5.
                    intensity = 5f;
                    rotationSpeed = 5f;
                }

                if (code.Contains("-tier2"))
                {
                    size = 1.00f;
                    intensity = 5f;
                    rotationSpeed = 5f;
                }
            }
            else if (code.Contains("-earth"))
            {
                novaType = EProjectileShaderType.Earth;

                // Earth should be dark, compressed, and structurally
                // grounded instead of blazing sci-fi orange.
                primaryColor   = new Vec3f(0.25f, 0.10f, 0.025f);  // broad dark ochre/earth body
                secondaryColor = new Vec3f(1.35f, 0.72f, 0.10f);   // restrained volcanic glow
                accentColor    = new Vec3f(0.38f, 0.08f, 0.015f);  // dark fissure light, not pale yellow
                // Earth never sets distortion, and its intensity stays 1 unless a tier lowers it
                // to 0.85.
                size = 2.15f;
                rotationSpeed = 1.50f;

                if (code.Contains("-tier1"))
                {
                    size = 1.00f;
                    intensity = 0.85f;
                    rotationSpeed = 5f;
                }

                if (code.Contains("-tier2"))
                {
                    size = 1.00f;
                    intensity = 0.85f;
                    rotationSpeed = 5f;
                }
            }
            else if (code.Contains("-lightning"))
            {
                novaType = EProjectileShaderType.Lightning;

                // Lightning should be sharp-edged and higher-energy than fire,
                // with readable yellow/electric-blue separation.
                primaryColor   = new Vec3f(2.100f, 1.500f, 0.020f); // near-white-yellow core
                secondaryColor = new Vec3f(4.000f, 3.600f, 0.100f); // hot electric yellow fork
                accentColor    = new Vec3f(4.000f, 4.000f, 4.000f); // white flash accents

                size = 2.10f;
                intensity = 1.30f;
                rotationSpeed = 1.50f;

                if (code.Contains("-tier1"))
                {
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 5f;
                }

                if (code.Contains("-tier2"))
                {
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 5f;
                }
            }
            else if (code.Contains("-frost"))
            {
                novaType = EProjectileShaderType.Frost;

                // Frost should stay cold and crystalline. No orange/warm mixing.
                primaryColor   = new Vec3f(0.450f, 1.050f, 2.100f); // bright ice blue
                secondaryColor = new Vec3f(0.100f, 1.800f, 2.800f); // cold cyan frostfire
                accentColor    = new Vec3f(1.300f, 2.900f, 3.400f); // pale crystalline highlight

                size = 2.30f;
                rotationSpeed = 1.50f;

                if (code.Contains("-tier1"))
                {
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 5f;
                }

                if (code.Contains("-tier2"))
                {
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 5f;
                }
            }
            else if (code.Contains("-nature"))
            {
                novaType = EProjectileShaderType.Nature;

                // Nature should be cool jade, not pale yellow/tan.
                primaryColor   = new Vec3f(0.080f, 1.200f, 0.180f); // jade green
                secondaryColor = new Vec3f(0.350f, 2.200f, 0.300f); // vivid herb green
                accentColor    = new Vec3f(1.100f, 2.600f, 0.400f); // restrained growth light

                size = 1.9f;
                rotationSpeed = 1.50f;

                if (code.Contains("-tier1"))
                {
                    size = 1.00f;
                    intensity = 0.75f;
                    rotationSpeed = 5f;
                }

                if (code.Contains("-tier2"))
                {
                    size = 1.00f;
                    intensity = 0.75f;
                    rotationSpeed = 5f;
                }
            }
            else if (code.Contains("-arcane"))
            {
                novaType = EProjectileShaderType.Arcane;

                // Arcane should be violet, restrained, and less magenta-hot.
                primaryColor   = new Vec3f(0.220f, 0.000f, 0.420f); // deep violet
                secondaryColor = new Vec3f(0.800f, 0.100f, 1.750f); // clean violet-blue
                accentColor    = new Vec3f(2.300f, 1.200f, 3.400f); // pale arcane rim

                size = 2.10f;
                distortionStrength = 1.20f;
                rotationSpeed = 1.50f;

                if (code.Contains("-tier1"))
                {
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 3f;
                }

                if (code.Contains("-tier2"))
                {
                    size = 1.00f;
                    intensity = 1.15f;
                    rotationSpeed = 3f;
                }
            }

            // Combines growth and element scale. For example, arcane without a tier at half-time
            // eased growth gives 4.38125 × 2.10 ≈ 9.2.
            float renderedSize = baseSize * size;

            RenderElementalNova(
                novaType,
                renderedSize,
                primaryColor,
                secondaryColor,
                accentColor,
                intensity,
                distortionStrength,
                rotationSpeed,
                growthProgress,
                playerPos
);
        }

        /// <summary>
        /// Renders one Elemental Nova.
        /// This reuses the single Elemental Nova shader and shared quad mesh, matching the normal
        /// projectile renderer.
        /// </summary>
        private void RenderElementalNova(
            EProjectileShaderType novaType,
            float novaSize,
            Vec3f primaryColor,
            Vec3f secondaryColor,
            Vec3f accentColor,
            float intensity,
            float distortionStrength,
            float rotationSpeed,
            float growthProgress,
            EntityPos playerPos
)
        {
            // Both resources come from the registry and may still be null. In that case the frame
            // is skipped before any GL state has been changed.
            IShaderProgram shader = ShaderElementalNova;
            Vintagestory.API.Client.MeshRef quadRef = MeshRef;

            if (shader == null || quadRef == null)
            {
                return;
            }

            // -----------------------------------------------------------------
            // SHADER RENDER STATE
            // -----------------------------------------------------------------
            // One-pass hull: Nova uses alpha blend, not per-layer HDR additive.
            // Do not write depth.
            // Do not rely on depth testing for gas/fog/haze.
            // Do not use scene-color dilution.
            //
            // The shader renders an authored energy hull:
            // lava/molten/plasma/aurora/ice/smoke behavior lives inside the
            // elemental shader, not in copied PNG shapes or multiple RM passes.
            // ---------------------------

            capi.Render.GLDepthMask(false);
            capi.Render.GlToggleBlend(true, EnumBlendMode.Standard);

            // The shader must be bound before any Uniform or BindTexture2D call below, since those
            // target the bound program.
            shader.Use();

            // Read every frame, so a window resize is reflected in invFrameSize straight away.
            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            // The enum is sent as an int, and the shader branches on that number to pick the
            // element look.
            shader.Uniform("projectileType", (int)novaType);
            shader.Uniform("projectileSize", novaSize);

            // Colour components above 1.0 are passed through unclamped; how they show on screen
            // depends on the shader.
            shader.Uniform("projectilePrimaryColor", primaryColor);
            shader.Uniform("projectileSecondaryColor", secondaryColor);
            shader.Uniform("projectileAccentColor", accentColor);

            // Keep the original ModSystemShaderRegistryRM uniform used by the
            // working projectile shader so seed remains compatible.
            shader.Uniform("u_time", counter);
            shader.Uniform("growthProgress", growthProgress);
            // Per-entity variation value kept below 10000. For example, EntityId 123456 gives seed
            // 3456.
            shader.Uniform("entitySeed", (float)(this.entity.EntityId % 10000L));
            
            shader.Uniform("intensity", intensity);
            shader.Uniform("distortionStrength", distortionStrength);

            // Fog colour comes from the engine, but minimum and density are zero, which leaves the
            // nova unfogged.
            shader.Uniform("rgbaFogIn", capi.Render.FogColor);
            shader.Uniform("fogMinIn", 0f);
            shader.Uniform("fogDensityIn", 0f);
            // Reciprocal screen size, for example 1920×1080 gives about (0.00052, 0.00093), so the
            // shader can convert pixel coordinates to 0..1 texture coordinates.
            shader.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            // Exposes the primary framebuffer's first colour attachment to the shader on texture
            // unit 0 as primaryFb.
            shader.BindTexture2D(
                "primaryFb",
                capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0],
                0
);

            // Uses the projection the engine currently has active for this stage.
            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            // -----------------------------------------------------------------
            // BILLBOARD / WORLD TRANSFORM
            // This intentionally copies ModSystemRenderProjectileRM's stable transform flow.
            // -----------------------------------------------------------------
            matrixf.Identity();

            // Entity position relative to the player, since the camera matrix below is built
            // around the camera origin rather than absolute world coordinates.
            float playerDX = (float)(this.entity.Pos.X - playerPos.X);
            float playerDY = (float)(this.entity.Pos.Y - playerPos.Y);
            float playerDZ = (float)(this.entity.Pos.Z - playerPos.Z);

            // Moves the quad to the entity's offset, raised by PosOffsetY.
            matrixf.Translate(
                playerDX,
                playerDY + PosOffsetY,
                playerDZ
);

            // Match the normal projectile renderer: apply camera matrix, then restore
            // the original rotation components so the quad remains view-friendly.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Overwriting the upper-left 3×3 with identity removes camera rotation but keeps the
            // view-space translation. The quad therefore always faces the screen at the entity's
            // projected position.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;

            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;

            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            // -----------------------------------------------------------------
            // HOST-MODEL ROTATION
            //
            // Rotate the Nova around its own center in view-facing space.
            //
            // This is intentionally separate from the molten swirl inside the
            // shader, which is how we prevent it from reading as a whole-object
            // tumble.
            // -----------------------------------------------------------------
            float hostRotation = GameMath.Mod(counter * rotationSpeed, GameMath.TWOPI);
            // Rotating about Z after the billboard reset spins the quad in the screen plane around
            // its own centre.
            matrixf.RotateZ(hostRotation);

            // Uploads the finished billboard-plus-spin matrix; the order translate, camera, reset,
            // rotate must hold or the quad would tilt or orbit.
            shader.UniformMatrix("modelViewMatrix", matrixf.Values);
            // The unlifted player-relative offset, with w set to 0.
            shader.Uniform(
                "worldPos",
                new Vec4f(
                    playerDX,
                    playerDY,
                    playerDZ,
                    0f
    )
);

            // Draws the shared quad once; all element detail comes from the uniforms set above.
            capi.Render.RenderMesh(quadRef);

            // Unbinds the Nova shader before OnRenderFrame binds the engine's previous shader
            // again.
            shader.Stop();

            // Restores blending and depth writes after the depth-mask and blend changes made
            // before drawing, so later renderers in this stage see normal state.
            capi.Render.GlToggleBlend(false, EnumBlendMode.Standard);
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Visual-only particles for the currently converted Nova behavior.
        /// Normal RustORB keeps the original visual. Elemental Nova variants use a
        /// matching elemental projectile visual as a temporary conversion placeholder.
        /// </summary>
        private void SpawnCurrentNovaParticles()
        {
            // Uses the same substring order as RenderCurrentElementalNova, so an element keyword
            // maps to one particle spell name. Codes matching no listed element, including rust,
            // fall through to rustorb1.
            string code = entity.Code.Path;

            if (code.Contains("-fire"))
            {
                ParticlesRM.SpawnParticleEntityProjectileSpell(
                    entity.World,
                    entity,
                    true,
                    ESpellNames.fireball1.ToString()
);
            }
            else if (code.Contains("-water"))
            {
                ParticlesRM.SpawnParticleEntityProjectileSpell(
                    entity.World,
                    entity,
                    true,
                    ESpellNames.aquaburst1.ToString()
);
            }
            else if (code.Contains("-wind"))
            {
                ParticlesRM.SpawnParticleEntityProjectileSpell(
                    entity.World,
                    entity,
                    true,
                    ESpellNames.aeroblast1.ToString()
);
            }
            else if (code.Contains("-earth"))
            {
                ParticlesRM.SpawnParticleEntityProjectileSpell(
                    entity.World,
                    entity,
                    true,
                    ESpellNames.stonefist1.ToString()
);
            }
            else if (code.Contains("-lightning"))
            {
                ParticlesRM.SpawnParticleEntityProjectileSpell(
                    entity.World,
                    entity,
                    true,
                    ESpellNames.thunderbolt1.ToString()
);
            }
            else if (code.Contains("-frost"))
            {
                ParticlesRM.SpawnParticleEntityProjectileSpell(
                    entity.World,
                    entity,
                    true,
                    ESpellNames.coldsnap1.ToString()
);
            }
            else if (code.Contains("-nature"))
            {
                ParticlesRM.SpawnParticleEntityProjectileSpell(
                    entity.World,
                    entity,
                    true,
                    ESpellNames.wealdburst1.ToString()
);
            }
            else if (code.Contains("-arcane"))
            {
                // Arcane borrows the shadowbolt1 particle style.
                ParticlesRM.SpawnParticleEntityProjectileSpell(
                    entity.World,
                    entity,
                    true,
                    ESpellNames.shadowbolt1.ToString()
);
            }
            else
            {
                // Normal RustORB keeps the original visual behavior.
                ParticlesRM.SpawnParticleEntityProjectileSpell(
                    entity.World,
                    entity,
                    true,
                    ESpellNames.rustorb1.ToString()
);
            }
        }

        /// <summary>
        /// Guarded by rendererRegistered, so calling it both on entity death and from Dispose
        /// unregisters only once.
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

        /// <summary>
        /// Scales an 8-bit channel into 0..maxValue. For example, 128 with maxValue 4 gives 128 /
        /// 255 × 4 ≈ 2.008.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            return (float)((((float)rgbValue) / 255f) * maxValue);
        }
    }
}
