/*
 * Draws a spell projectile entity as a stack of camera-facing quads, each run through a custom
 * shader, and picks the layers from markers in the entity code path. The constructor takes a size
 * and vertical offset from the tier marker, uploads one quad mesh, loads six shader programs and
 * registers the object for the AfterBlit stage. OnRenderFrame pauses whatever shader is active,
 * calls a series of per-element draw helpers, requests particles, and then resumes the paused
 * shader. The helpers share the quad, the matrix and the two animation counters, so each layer
 * drawn moves the time and spin forward for the next one. Dispose removes the event subscriptions
 * and releases the quad.
 */
using dravolor.src.common.particle;
using dravolor.src.system.enums.spells;
using System;
using System.Collections.Concurrent;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer
{
    public partial class ShapeEntityRendererSpellRustOrbRM : EntityShapeRenderer, IRenderer
    {
        /// <summary>
        /// Static name string equal to the class name, readable without an instance.
        /// </summary>
        public static string NAME { get; } = "ShapeEntityRendererSpellRustOrbRM";

        /// <summary>
        /// Base scale for every layer: each projectileSize that OnRenderFrame passes is a multiple
        /// of it. It is set from the tier marker in the constructor and grows by 0.25 on each frame
        /// the entity is flagged stuck.
        /// </summary>
        private float Size { get; set; }
        /// <summary>
        /// Handle to the single quad uploaded in the constructor. Every draw helper renders this
        /// same mesh, and Dispose releases it.
        /// </summary>
        private MeshRef meshref;
        /// <summary>
        /// One matrix reused by every draw helper. Each helper resets it to identity before
        /// building its own transform, so no transform carries over from one layer to the next.
        /// </summary>
        private Matrixf matrixf;
        /// <summary>
        /// Shared by all helpers. Each draw adds deltaTime twice, plus an occasional random jump,
        /// and wraps the result into [0, 200π), about [0, 628.3). It reaches the shaders as both
        /// "u_time" and "counter".
        /// </summary>
        private float counter; // Seconds counter for the thing
        /// <summary>
        /// Shared rotation phase. Each helper adds deltaTime and later 4 × deltaTime and wraps at
        /// 200π, so one layer call moves it by 5 × deltaTime. The helper then scales it into a Z
        /// spin angle in radians.
        /// </summary>
        private float counter2; // Seconds counter for the thing
        /// <summary>
        /// Steps through 0, 1, 2, moving once per layer drawn. With five layers in a frame it moves
        /// 5 mod 3 = 2 steps per frame.
        /// </summary>
        private int cnt = 0;

        /// <summary>
        /// Program used for the inner rust layers. Like the other programs here, it is loaded in
        /// the constructor and loaded again on every shader reload event.
        /// </summary>
        public IShaderProgram ShaderEnergyBallRust { get; private set; }
        /// <summary>
        /// Program used by the smooth Fire and Nature layers.
        /// </summary>
        public IShaderProgram ShaderEnergyBallSmooth { get; private set; }
        public IShaderProgram ShaderEnergyBallSmoothBubble { get; private set; }
        /// <summary>
        /// Program shared by the wide halo layers: RustFaded, RustFaded2, WaterFaded, WindFaded,
        /// EarthFaded, IceFaded and ArcaneFaded.
        /// </summary>
        public IShaderProgram ShaderEnergyBallSmoothFaded { get; private set; }
        /// <summary>
        /// Program used by the spike and core layers of fire, water, wind, earth, ice and nature,
        /// and by ArcaneSpike3.
        /// </summary>
        public IShaderProgram ShaderEnergyBallSpike { get; private set; }
        /// <summary>
        /// Program used by ElectricSpike, ArcaneSpike and ArcaneSpike2.
        /// </summary>
        public IShaderProgram ShaderEnergyBallSpikeElectric { get; private set; }

        /// <summary>
        /// Vertical lift added to the quad's translation in every helper. It is not added to the
        /// worldPos uniform.
        /// </summary>
        private double PosOffsetY { get; set; }


        /// <summary>
        /// Particle helper owned by this renderer. OnRenderFrame asks it for one spell-specific
        /// spawn per frame for each element marker that matches.
        /// </summary>
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// Chooses the tier scale, registers for AfterBlit, uploads the quad, loads the shaders and
        /// hooks the reload events, then prepares particles. The tier checks run in order, so a
        /// path holding several tier markers keeps the last match: "-tier2" together with "-tier3"
        /// ends at 0.5 and 0.125.
        /// </summary>
        public ShapeEntityRendererSpellRustOrbRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            // Defaults for paths without a tier marker. They equal the tier1 values.
            Size = 1.5f;
            PosOffsetY = 0.25;
            if (entity.Code.Path.Contains("-tier1"))
            {
                Size = 1.5f;
                PosOffsetY = 0.25;
            }
            // Tier2 halves the offset and shrinks the base scale to 1.0, which makes a 3 × Size
            // layer 3.0 units instead of 4.5.
            if (entity.Code.Path.Contains("-tier2"))
            {
                Size = 1.0f;
                PosOffsetY = 0.125;
            }
            // Checked last, so tier3 overrides the other tier markers when several appear.
            if (entity.Code.Path.Contains("-tier3"))
            {
                Size = 0.5f;
                PosOffsetY = 0.125;
            }
            // The client API is kept in capi, which every later method reads.
            this.capi = api;
            // Registered at AfterBlit, the stage from which the draw helpers sample framebuffer
            // 0's colour and depth textures. OnRenderFrame and Dispose unregister from this same
            // stage.
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, "riftrenderer");
            // This quad is the only geometry. Every layer is this quad, transformed and shaded
            // differently.
            MeshData quad = QuadMeshUtil.GetQuad(); // from vintagestory.api.client
            // Uploaded once here. The resulting reference is reused by every draw and released in
            // Dispose.
            this.meshref = capi.Render.UploadMesh(quad);
            this.matrixf = new Matrixf();
            // Loaded before any frame can run, because the helpers call Use and Uniform on these
            // properties without a null check.
            LoadShaderRust();
            LoadShaderSmooth();
            LoadShaderSmoothBubble();
            LoadShaderSmoothFaded();
            LoadShaderSpike();
            LoadShaderSpikeElectric();
            // Each subscription has a matching removal in Dispose. The method groups must be the
            // same there for the removal to detach them.
            api.Event.ReloadShapes += entity.MarkShapeModified;
            // Each loader is also hooked to ReloadShader, so the programs are rebuilt whenever the
            // client reloads shaders.
            api.Event.ReloadShader += LoadShaderRust;
            api.Event.ReloadShader += LoadShaderSmooth;
            api.Event.ReloadShader += LoadShaderSmoothBubble;
            api.Event.ReloadShader += LoadShaderSmoothFaded;
            api.Event.ReloadShader += LoadShaderSpike;
            api.Event.ReloadShader += LoadShaderSpikeElectric;

            // Created and initialised here, before the first frame calls
            // SpawnParticleEntityProjectileSpell on it.
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
        }

        /// <summary>
        /// Fixed sort key for this renderer within its stage.
        /// </summary>
        public double RenderOrder
        {
            get { return 0.4; }
        }

        /// <summary>
        /// Fixed range value exposed through the renderer interface.
        /// </summary>
        public int RenderRange
        {
            get { return 100; }
        }

        /// <summary>
        /// Per-frame entry point for the AfterBlit stage. It checks that the entity is alive,
        /// pauses the active shader, builds the colour palette, draws each matching element's
        /// layers and particles, applies the stuck growth, and resumes the shader.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Read once and passed to every helper, so all layers of a frame use the same origin
            // for the entity offset.
            var plrPos = capi.World.Player.Entity.Pos;

            // A dead entity unregisters before any shader is paused, so nothing has to be resumed
            // on this path.
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            // The helpers Use and Stop their own programs. Pausing the program that was active
            // lets it be resumed after all layers are drawn.
            var curActiveShader = capi.Render.CurrentActiveShader;
            if (curActiveShader != null)
            {
                curActiveShader.Stop();
            }

            // Palette built fresh each frame. The components are passed straight to the shaders as
            // primary colours, and many go above 1: fullbright is 255 per channel.
            Vec3f fullbrightColor = new Vec3f(255f, 255f, 255f);
            Vec3f blackColor = new Vec3f(0f, 0f, 0f);
            Vec3f midColorTier3OrangeValueRustRust = new Vec3f(3.92f, 3.93f, 3.94f);
            Vec3f midColorTier3WhiteValueFire = new Vec3f(3.0f, 3.6f, 3.9f);
            Vec3f midColorTier3WhiteValueWater = new Vec3f(2.0f, 2.6f, 2.9f);
            Vec3f midColorTier3RedFire = new Vec3f(2.7f, 1.92f, 0.1f);
            Vec3f midColorTier3RedFire2 = new Vec3f(1.7f, 0.92f, 0.1f);
            Vec3f midColorTier3RedFire3 = new Vec3f(0.7f, 0.52f, 0.1f);
            Vec3f midColorTier3RedFire4 = new Vec3f(0.4f, 0.12f, 0.025f);
            Vec3f midColorTier3RedFire5 = new Vec3f(4.0f, 4.0f, 0.0f); // YellowColor
            Vec3f midColorTier3RedFire6 = new Vec3f(3.4f, 3.4f, 0.0f); // YellowColor2
            Vec3f midColorTier3BlueWater = new Vec3f(4.0f, 3.0f, 0.0f);
            Vec3f midColorTier3BlueWater2 = new Vec3f(3.9f, 3.8f, 0.0f);
            Vec3f midColorTier3RedFire7 = new Vec3f(3.7f, 2.92f, 0.1f);
            Vec3f midColorTier3WhiteValueElectricFlame = new Vec3f(3.0f, 3.6f, 2.9f);
            Vec3f midColorTier3GreenSmoke = new Vec3f(2.5f, 0.0f, 2.0f);
            Vec3f midColorTier3RedFire8 = new Vec3f(255f, 0.0f, 0.0f);
            Vec3f midColorTier3WhiteValueShadow = new Vec3f(3.0f, 1.6f, 1.9f);
            Vec3f midColorTier3WhiteValueShadowSmoke = new Vec3f(0.3f, 0.2f, 0.1f);
            Vec3f midColorTier3RedFire9 = new Vec3f(3.9f, 2.92f, 3.81f);
            Vec3f midColorTier3RedFire10 = new Vec3f(3.0f, 2.6f, 2.9f);
            Vec3f midColorTier3RedFire11 = new Vec3f(0.35f, 0.22f, 2.1f);
            Vec3f midColorTier3WhiteValueWind = new Vec3f(0.0f, 3.6f, 2.9f);
            Vec3f midColorTier3WhiteValueNature = new Vec3f(1.0f, 3.6f, 1.9f);
            Vec3f midColorTier3WhiteValueWind2 = new Vec3f(1.0f, 5.6f, 1.9f);
            Vec3f midColorTier3WhiteValueWater2 = new Vec3f(1.0f, 0.6f, 3.9f);
            Vec3f midColorTier3WhiteValueElectric = new Vec3f(1.0f, 3.6f, 3.9f);
            Vec3f midColorTier3WhiteValueElectric2 = new Vec3f(0.1f, 3.6f, 3.9f);
            Vec3f midColorTier3WhiteValueIce = new Vec3f(1.0f, 3.8f, 3.9f);
            Vec3f midColorTier3WhiteValueIce2 = new Vec3f(0.1f, 3.9f, 3.95f);
            Vec3f midColorTier3WhiteValueElectric3 = new Vec3f(1.0f, 1.6f, 2.9f);
            Vec3f midColorTier3WhiteValueWind3 = new Vec3f(2.0f, 1.6f, 2.9f);
            Vec3f midColorTier3WhiteValueWind4 = new Vec3f(2.0f, 0.0f, 2.9f);
            Vec3f midColorTier3WhiteValueWind5 = new Vec3f(0.6f, 0.0f, 0.9f);
            Vec3f midColorTier3WhiteValueWind6 = new Vec3f(0.2f, 0.0f, 0.5f);
            Vec3f midColorTier3WhiteValueWind7 = new Vec3f(2.5f, 0.0f, 2.8f);

            // RUST
            if (entity.Code.Path.Contains("-none") || entity.Code.Path.Contains("-rust"))
            {
                // Matches "-none" as well as "-rust". Layers are drawn in this order: a faded halo
                // at 3 × Size, three rust quads at 2.9 × Size, and a wide halo at 18 × Size. For
                // tier2 (Size 1) that is 3, 2.9, 2.9, 2.9, 18. Depth writes are off in every
                // helper, so no layer is rejected through depth written by an earlier one.
                RenderProjectileEnergyBallRustFaded(this.Size * 3f, midColorTier3RedFire3, deltaTime, plrPos, false);
                // These three identical calls do not draw identical quads. Each call moves counter
                // and counter2 forward, so each quad gets a later time and spin. At deltaTime 0.02
                // their angles differ by 0.1 rad.
                RenderProjectileEnergyBallRust(this.Size * 2.9f, fullbrightColor, deltaTime, plrPos, false);
                RenderProjectileEnergyBallRust(this.Size * 2.9f, fullbrightColor, deltaTime, plrPos, false);
                RenderProjectileEnergyBallRust(this.Size * 2.9f, fullbrightColor, deltaTime, plrPos, false);
                // The outermost halo uses the darkest fire colour and is drawn last, over the
                // layers before it.
                RenderProjectileEnergyBallRustFaded2(this.Size * 18f, midColorTier3RedFire4, deltaTime, plrPos, false);

                // One particle request per frame, keyed by the rustorb1 spell name string.
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.rustorb1.ToString());
            }
            // FIRE
            if (entity.Code.Path.Contains("-fire"))
            {
                // Fire draws three spike quads at 1 × Size, each at a later spin phase, then
                // smooth layers at 1, 1.5 and 1.75 × Size in three colours.
                RenderProjectileEnergyBallFireSpike(this.Size * 1f, midColorTier3RedFire8, deltaTime, plrPos);
                RenderProjectileEnergyBallFireSpike(this.Size * 1f, midColorTier3RedFire8, deltaTime, plrPos);
                RenderProjectileEnergyBallFireSpike(this.Size * 1f, midColorTier3RedFire8, deltaTime, plrPos);
                RenderProjectileEnergyBallFire(this.Size * 1f, midColorTier3RedFire8, deltaTime, plrPos, true);


                // The larger smooth layers come after the smaller one, so the 1.75 × Size layer is
                // drawn last.
                RenderProjectileEnergyBallFire(this.Size * 1.5f, midColorTier3BlueWater, deltaTime, plrPos, true);
                RenderProjectileEnergyBallFire(this.Size * 1.75f, midColorTier3RedFire5, deltaTime, plrPos, true);

                // Particle request keyed by the fireball1 name.
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.fireball1.ToString());

            }
            // WATER
            if (entity.Code.Path.Contains("-water"))
            {
                // Water draws faded layers at 2.5 and 2.8 × Size, three spikes at 2.425 × Size,
                // then two wide faded layers at 7.15 and 8.75 × Size.
                RenderProjectileEnergyBallWaterFaded(this.Size * 2.5f, midColorTier3WhiteValueElectric3, deltaTime, plrPos, true);
                RenderProjectileEnergyBallWaterFaded(this.Size * 2.8f, midColorTier3WhiteValueWater2, deltaTime, plrPos, false);
                RenderProjectileEnergyBallWaterSpike(this.Size * 2.425f, midColorTier3WhiteValueWater2, deltaTime, plrPos);
                RenderProjectileEnergyBallWaterSpike(this.Size * 2.425f, midColorTier3WhiteValueWater2, deltaTime, plrPos);
                // The third spike uses a different colour from the two before it.
                RenderProjectileEnergyBallWaterSpike(this.Size * 2.425f, midColorTier3WhiteValueElectric, deltaTime, plrPos);
                RenderProjectileEnergyBallWaterFaded(this.Size * 7.15f, midColorTier3WhiteValueElectric, deltaTime, plrPos, false);
                RenderProjectileEnergyBallWaterFaded(this.Size * 8.75f, midColorTier3WhiteValueWater2, deltaTime, plrPos, false);
                // Particle request keyed by the aquaburst1 name.
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.aquaburst1.ToString());
            }
            // WIND
            if (entity.Code.Path.Contains("-wind"))
            {
                // Wind draws two spikes at 1.8 × Size, two fullbright faded layers at 3.5 and 3.75
                // × Size, then four spikes at 2.2 × Size. The last of the four uses its own
                // colour.
                RenderProjectileEnergyBallWindSpike(this.Size * 1.8f, midColorTier3WhiteValueWater, deltaTime, plrPos);
                RenderProjectileEnergyBallWindSpike(this.Size * 1.8f, midColorTier3WhiteValueWater, deltaTime, plrPos);
                RenderProjectileEnergyBallWindFaded(this.Size * 3.5f, fullbrightColor, deltaTime, plrPos, false);

                RenderProjectileEnergyBallWindFaded(this.Size * 3.75f, fullbrightColor, deltaTime, plrPos, false);

                RenderProjectileEnergyBallWindSpike(this.Size * 2.2f, midColorTier3WhiteValueFire, deltaTime, plrPos);
                RenderProjectileEnergyBallWindSpike(this.Size * 2.2f, midColorTier3WhiteValueFire, deltaTime, plrPos);
                RenderProjectileEnergyBallWindSpike(this.Size * 2.2f, midColorTier3WhiteValueFire, deltaTime, plrPos);
                RenderProjectileEnergyBallWindSpike(this.Size * 2.2f, midColorTier3OrangeValueRustRust, deltaTime, plrPos);

                // Particle request keyed by the aeroblast1 name.
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.aeroblast1.ToString());
            }
            // Earth
            if (entity.Code.Path.Contains("-earth"))
            {
                // Earth alternates black and coloured faded halos at 3.25 to 4.75 × Size, adds
                // five spikes at 3.25 × Size, and ends with a black and a coloured halo at 8.5 and
                // 8.75 × Size.
                RenderProjectileEnergyBallEarthFaded(this.Size * 3.25f, blackColor, deltaTime, plrPos, false);
                RenderProjectileEnergyBallEarthFaded(this.Size * 3.5f, midColorTier3RedFire, deltaTime, plrPos, false);
                RenderProjectileEnergyBallEarthFaded(this.Size * 4.75f, midColorTier3RedFire, deltaTime, plrPos, false);
                RenderProjectileEnergyBallEarthSpike(this.Size * 3.25f, midColorTier3RedFire2, deltaTime, plrPos);
                RenderProjectileEnergyBallEarthSpike(this.Size * 3.25f, midColorTier3RedFire2, deltaTime, plrPos);
                RenderProjectileEnergyBallEarthSpike(this.Size * 3.25f, midColorTier3RedFire2, deltaTime, plrPos);
                RenderProjectileEnergyBallEarthSpike(this.Size * 3.25f, midColorTier3RedFire2, deltaTime, plrPos);
                RenderProjectileEnergyBallEarthSpike(this.Size * 3.25f, midColorTier3RedFire2, deltaTime, plrPos);
                RenderProjectileEnergyBallEarthFaded(this.Size * 8.5f, blackColor, deltaTime, plrPos, false);
                RenderProjectileEnergyBallEarthFaded(this.Size * 8.75f, midColorTier3RedFire2, deltaTime, plrPos, false);

                // Particle request keyed by the stonefist1 name.
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.stonefist1.ToString());
            }
            // ELECTRIC
            if (entity.Code.Path.Contains("-lightning"))
            {
                // Lightning draws four electric layers at 1.3, 1.1, 2.0 and 4 × Size. Only the
                // second passes true and spins at +1.5 × counter2; the others spin at −2 ×
                // counter2.
                RenderProjectileEnergyBallElectricSpike(this.Size * 1.3f, midColorTier3RedFire6, deltaTime, plrPos, false);
                RenderProjectileEnergyBallElectricSpike(this.Size * 1.1f, midColorTier3RedFire5, deltaTime, plrPos, true);
                RenderProjectileEnergyBallElectricSpike(this.Size * 2.0f, midColorTier3RedFire6, deltaTime, plrPos, false);
                RenderProjectileEnergyBallElectricSpike(this.Size * 4, fullbrightColor, deltaTime, plrPos, false);

                // Particle request keyed by the thunderbolt1 name.
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.thunderbolt1.ToString());
            }
            // ICE
            if (entity.Code.Path.Contains("-frost"))
            {
                // Frost draws faded layers from 2.5 to 4.5 × Size, three fullbright spikes at 1.5
                // × Size, then two wide faded layers at 7.5 and 8.5 × Size.
                RenderProjectileEnergyBallIceFaded(this.Size * 2.5f, fullbrightColor, deltaTime, plrPos, false);
                RenderProjectileEnergyBallIceFaded(this.Size * 3.2f, midColorTier3WhiteValueIce2, deltaTime, plrPos, true);
                RenderProjectileEnergyBallIceFaded(this.Size * 3.5f, fullbrightColor, deltaTime, plrPos, false);
                RenderProjectileEnergyBallIceSpike(this.Size * 1.5f, fullbrightColor, deltaTime, plrPos);
                RenderProjectileEnergyBallIceSpike(this.Size * 1.5f, fullbrightColor, deltaTime, plrPos);
                RenderProjectileEnergyBallIceSpike(this.Size * 1.5f, fullbrightColor, deltaTime, plrPos);
                RenderProjectileEnergyBallIceFaded(this.Size * 4f, midColorTier3WhiteValueIce2, deltaTime, plrPos, true);
                RenderProjectileEnergyBallIceFaded(this.Size * 4.5f, midColorTier3WhiteValueElectric2, deltaTime, plrPos, true);
                RenderProjectileEnergyBallIceFaded(this.Size * 7.5f, fullbrightColor, deltaTime, plrPos, false);
                RenderProjectileEnergyBallIceFaded(this.Size * 8.5f, midColorTier3WhiteValueIce, deltaTime, plrPos, false);

                // Particle request keyed by the coldsnap1 name.
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.coldsnap1.ToString());
            }
            // NATURE
            if (entity.Code.Path.Contains("-nature"))
            {
                // Nature draws three spikes at 1 × Size in three colours, smooth layers at 1, 1.5
                // and 1.75 × Size, then two core layers. The 5.75 × Size core is drawn before the
                // 4.5 × Size one.
                RenderProjectileEnergyBallNatureSpike(this.Size * 1f, midColorTier3WhiteValueNature, deltaTime, plrPos);
                RenderProjectileEnergyBallNatureSpike(this.Size * 1f, midColorTier3RedFire8, deltaTime, plrPos);
                RenderProjectileEnergyBallNatureSpike(this.Size * 1f, midColorTier3WhiteValueWind7, deltaTime, plrPos);

                RenderProjectileEnergyBallNature(this.Size * 1f, midColorTier3WhiteValueWind2, deltaTime, plrPos, true);
                RenderProjectileEnergyBallNature(this.Size * 1.5f, midColorTier3BlueWater, deltaTime, plrPos, true);
                RenderProjectileEnergyBallNature(this.Size * 1.75f, midColorTier3WhiteValueWind, deltaTime, plrPos, true);

                RenderProjectileEnergyBallNatureCore(this.Size * 5.75f, midColorTier3WhiteValueWind7, deltaTime, plrPos);
                RenderProjectileEnergyBallNatureCore(this.Size * 4.5f, midColorTier3WhiteValueWind2, deltaTime, plrPos);

                // Particle request keyed by the wealdburst1 name.
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.wealdburst1.ToString());
            }
            // ARCANE
            if (entity.Code.Path.Contains("-arcane"))
            {
                // Arcane alternates black and coloured electric layers, one faded black halo at
                // 3.5 × Size, one ArcaneSpike2 layer and two ArcaneSpike3 layers. It finishes with
                // four ArcaneSpike layers growing from 2.7 to 4 × Size. The first three
                // ArcaneSpike calls pass true (spin +1.5 × counter2); the last four pass false
                // (−0.7 × counter2).
                RenderProjectileEnergyBallArcaneSpike(this.Size * 0.9f, blackColor, deltaTime, plrPos, true);
                RenderProjectileEnergyBallArcaneSpike(this.Size * 1f, midColorTier3WhiteValueWind7, deltaTime, plrPos, true);
                RenderProjectileEnergyBallArcaneSpike(this.Size * 1.9f, midColorTier3WhiteValueWater2, deltaTime, plrPos, true);

                RenderProjectileEnergyBallArcaneFaded(this.Size * 3.5f, blackColor, deltaTime, plrPos, false);

                RenderProjectileEnergyBallArcaneSpike2(this.Size * 1.15f, midColorTier3WhiteValueWind4, deltaTime, plrPos, false);

                RenderProjectileEnergyBallArcaneSpike3(this.Size * 2.5f, blackColor, deltaTime, plrPos);

                RenderProjectileEnergyBallArcaneSpike3(this.Size * 2.5f, midColorTier3RedFire11, deltaTime, plrPos);

                RenderProjectileEnergyBallArcaneSpike(this.Size * 2.7f, blackColor, deltaTime, plrPos, false);
                RenderProjectileEnergyBallArcaneSpike(this.Size * 3f, midColorTier3WhiteValueWind7, deltaTime, plrPos, false);
                RenderProjectileEnergyBallArcaneSpike(this.Size * 3.7f, blackColor, deltaTime, plrPos, false);
                RenderProjectileEnergyBallArcaneSpike(this.Size * 4f, midColorTier3WhiteValueWind4, deltaTime, plrPos, false);
                // Particle request keyed by the shadowbolt1 name.
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.shadowbolt1.ToString());
            }
            // HasAttribute is checked before GetBool, and the default is false. The growth happens
            // after drawing, so it shows on the next frame. It repeats every frame while the
            // entity stays stuck: tier1 goes 1.5 → 2.5 after four frames. Nothing here reduces
            // Size again.
            if (entity.WatchedAttributes.HasAttribute("stuck") && entity.WatchedAttributes.GetBool("stuck", false))
            {
                // Adds 0.25 each stuck frame, which scales every layer multiplier, e.g. an 18 ×
                // Size halo grows by 4.5 per frame.
                this.Size = this.Size + 0.25f;
            }

            // When no program was active at the start of the frame, none is resumed.
            if (curActiveShader == null) return;
            curActiveShader.Use();
        }

        /// <summary>
        /// Reload handlers and base resources are always released; the quad only when it was uploaded. In that case the renderer is also unregistered
        /// from AfterBlit, so the released mesh is not drawn again.
        /// </summary>
        public override void Dispose()
        {
            // These removals mirror the constructor's subscriptions one for one. All six loaders
            // and the shape hook are detached before the mesh is touched.
            capi.Event.ReloadShader -= LoadShaderRust;
            capi.Event.ReloadShader -= LoadShaderSmooth;
            capi.Event.ReloadShader -= LoadShaderSmoothBubble;
            capi.Event.ReloadShader -= LoadShaderSmoothFaded;
            capi.Event.ReloadShader -= LoadShaderSpike;
            capi.Event.ReloadShader -= LoadShaderSpikeElectric;
            capi.Event.ReloadShapes -= entity.MarkShapeModified;
            // Base resources are released before the quad check, so they go even when no mesh was
            // uploaded.
            base.Dispose();
            // Read once into a local, so the null test and the Dispose call act on the same
            // reference.
            MeshRef meshref1 = meshref;
            if (meshref1 == null)
            {
                return;
            }
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            meshref1.Dispose();
        }

        /// <summary>
        /// Left empty without calling base, so nothing is drawn in the opaque pass. The orb is
        /// drawn only by OnRenderFrame at AfterBlit.
        /// </summary>
        public override void DoRender3DOpaque(float dt, bool isShadowPass)
        {
        }


        #region heret

        /// <summary>
        /// Draws one rust layer: the quad centred on the entity, turned to face the camera, spun
        /// about the view axis, and shaded by ShaderEnergyBallRust with the given size and colour.
        /// It moves the shared counters forward, so each call in a frame gets a later time and
        /// angle. With rotation true the spin runs backwards (−counter2); otherwise it runs
        /// forwards.
        /// </summary>
        private void RenderProjectileEnergyBallRust(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            // Same dead check as OnRenderFrame. If the entity has died, it unregisters and returns
            // before any GL state changes, so the depth mask and the shader binding stay as they
            // were.
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            // First of two advances in each call. counter gets deltaTime here and again at the
            // end; counter2 gets deltaTime here and 4 × deltaTime when the spin is computed.
            this.counter += deltaTime;
            this.counter2 += deltaTime;

            // About 1.2% of calls jump counter forward by up to 20, which gives the shader a
            // sudden time skip. The wrap at the end of the call brings the value back into range.
            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            // Depth writes are turned off while the quad draws, so layers drawn in the same frame
            // are not rejected by each other's depth. They are turned back on at the end of the
            // method.
            capi.Render.GLDepthMask(false);

            // Must be bound before the Uniform and BindTexture2D calls below, which set values on
            // the bound program.
            ShaderEnergyBallRust.Use();

            // projectileSize and projectilePrimaryColor are the only per-call inputs from the
            // caller. u_time gets counter before this call's closing advance.
            ShaderEnergyBallRust.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallRust.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallRust.Uniform("u_time", counter);

            // The fog colour follows the scene, but the fog minimum and density are passed as
            // zero, and the light colour is plain white.
            ShaderEnergyBallRust.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallRust.Uniform("fogMinIn", 0f);
            ShaderEnergyBallRust.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallRust.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallRust.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            // The frame size is read on every call, so invFrameSize follows window resizes.
            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            // Scene colour goes to texture unit 0 and depth to unit 1. The two units differ so
            // that both samplers stay bound at once.
            ShaderEnergyBallRust.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallRust.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            // Uses the projection current at AfterBlit, so the quad projects like the rest of the
            // scene.
            ShaderEnergyBallRust.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            // Carries the same value as u_time under a second uniform name.
            ShaderEnergyBallRust.Uniform("counter", this.counter);
            // counterSmooth = 200 + sin(elapsed ms / 24000) × 1000, which ranges from −800 to 1200
            // with a period of about 150.8 s. At 37,699 ms the sine is about 1, giving 1200. The
            // faded helpers use × 10 instead, for 190 to 210.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 1000.0f;
            ShaderEnergyBallRust.Uniform("counterSmooth", counterSmooth);

            // The reciprocal frame size turns pixel coordinates into 0–1 texture coordinates. At
            // 1920 × 1080 it is about (0.000521, 0.000926).
            ShaderEnergyBallRust.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            // riftIndex is sent as 0 on every call.
            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            // Entity position minus player position, cast to float after subtracting. Subtracting
            // in double first keeps precision that large absolute world coordinates would lose as
            // floats.
            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            // PosOffsetY lifts the quad above the entity position: 0.25 for tier1, 0.125 for tier2
            // and tier3.
            matrixf.Translate(dx, dy + PosOffsetY, dz);
            // Multiplying by the camera-origin matrix moves the translated point into view space.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Writing identity into the upper-left 3×3 drops the camera rotation but keeps the
            // view-space translation in elements 12–14. The quad therefore always faces the
            // camera.
            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            // Adds another 4 × deltaTime and wraps at 200π ≈ 628.3, so counter2 moves 5 ×
            // deltaTime per call. At deltaTime 0.02 that is 0.1 rad per call.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // rotation picks the spin direction. With counter2 = 1.0 the angle is −1.0 rad when
            // true and +1.0 rad when false.
            if (rotation)
            {
                rotate = new Vec3d(0, 0, 0 + counter2 * -1);
            }
            else
            {
                rotate = new Vec3d(0, 0, 0 + counter2 * 1);
            }

            // Only the Z component is ever non-zero, so the quad turns in the screen plane. The X
            // and Y rotations by zero leave it unchanged.
            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            // A scale of 1 leaves the matrix unchanged, so no size is applied through the matrix.
            // Layer sizes reach the shader only through projectileSize.
            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallRust.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            // worldPos gets the raw offset, without PosOffsetY, and w = 0.
            ShaderEnergyBallRust.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallRust.Uniform("riftIndex", riftIndx);
            // Draws the single uploaded quad with the uniforms set above.
            capi.Render.RenderMesh(this.meshref);

            // Second advance of counter, wrapped into [0, 200π). A random jump earlier in the call
            // can push it past 628.3, and this Mod brings it back.
            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            // Stopped here so the next helper starts by binding its own program.
            ShaderEnergyBallRust.Stop();

            // Turns depth writes back on for whatever draws next.
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded halo layer for rust. It follows the rust helper's steps with
        /// ShaderEnergyBallSmoothFaded, a narrower counterSmooth swing, and a fixed forward spin of
        /// +counter2 radians.
        /// </summary>
        private void RenderProjectileEnergyBallRustFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            // Leaves without drawing or changing GL state if the entity has died.
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            // The same 1.2% time skip as the other helpers, applied to the shared counter, so it
            // can also show on later layers in the same frame.
            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            // The faded program receives the same uniform set as the rust program.
            ShaderEnergyBallSmoothFaded.Use();

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 10 gives 190 to 210. At 0 ms it is exactly 200.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 10.0f;
            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Fixed forward spin. With counter2 = 3.14 the quad has made half a turn.
            rotate = new Vec3d(0, 0, 0 + counter2 * 1);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSmoothFaded.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Draws with the same program, uniforms and spin as RustFaded. OnRenderFrame uses it only
        /// for the outermost 18 × Size halo, drawn last.
        /// </summary>
        private void RenderProjectileEnergyBallRustFaded2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            // Because this is the last rust layer, a jump here shows first on the next frame's
            // layers.
            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSmoothFaded.Use();

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", this.counter);
            // Same 190 to 210 range as RustFaded.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 10.0f;
            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Forward spin at the full counter2 rate.
            rotate = new Vec3d(0, 0, 0 + counter2 * 1);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSmoothFaded.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Smooth fire layer drawn with ShaderEnergyBallSmooth. counterSmooth swings 190 to 210 and
        /// the spin is a forward +counter2.
        /// </summary>
        private void RenderProjectileEnergyBallFire(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            // A random jump here also carries into the next fire layer drawn this frame.
            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            // The smooth program receives the same uniform set as the other programs.
            ShaderEnergyBallSmooth.Use();

            ShaderEnergyBallSmooth.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmooth.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmooth.Uniform("u_time", counter);

            ShaderEnergyBallSmooth.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmooth.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmooth.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmooth.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmooth.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSmooth.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmooth.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmooth.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmooth.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 10, ranging 190 to 210.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 10.0f;
            ShaderEnergyBallSmooth.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSmooth.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Forward spin at the full counter2 rate.
            rotate = new Vec3d(0, 0, 0 + counter2 * 1);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSmooth.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSmooth.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSmooth.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSmooth.Stop();

            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Spike layer for fire. It differs from the smooth layers in its program
        /// (ShaderEnergyBallSpike), a fast counterSmooth, and a slower spin of 0.6 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallFireSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            // Binds the spike program before any uniform is set.
            ShaderEnergyBallSpike.Use();

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", this.counter);
            // 2 + sin(ms / 240) × 10 ranges from −8 to 12 with a period of about 1.51 s, one
            // hundred times faster than the 24000 divisor. At 377 ms, 377 / 240 ≈ 1.571 and the
            // sine is about 1, giving 12.
            float counterSmooth = 2.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 240d)) * 10.0f;
            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // 0.6 × counter2: with counter2 = 5 the angle is 3 rad.
            rotate = new Vec3d(0, 0, 0 + counter2 * 0.6f);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSpike.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded water layer using the faded program. counterSmooth swings 190 to 210 and the spin
        /// is a forward +counter2.
        /// </summary>
        private void RenderProjectileEnergyBallWaterFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            // The random jump moves the shared counter, so the later water layers in this frame
            // inherit it.
            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSmoothFaded.Use();

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 10, ranging 190 to 210.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 10.0f;
            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Forward spin at the full counter2 rate.
            rotate = new Vec3d(0, 0, 0 + counter2 * 1);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSmoothFaded.Stop();

            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Water spike layer. It uses the spike program with a wider counterSmooth swing (100 to
        /// 300) than fire's spike and spins at half the counter2 rate.
        /// </summary>
        private void RenderProjectileEnergyBallWaterSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            // Same spike program as FireSpike, with different counterSmooth and spin inputs.
            ShaderEnergyBallSpike.Use();

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 100 ranges 100 to 300. At 113,097 ms the sine is about −1,
            // giving 100.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 100.0f;
            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Half-rate spin: counter2 = 4 gives 2 rad.
            rotate = new Vec3d(0, 0, 0 + counter2 * 0.5f);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSpike.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded wind layer. It matches the other faded helpers: faded program, counterSmooth 190
        /// to 210, forward +counter2 spin.
        /// </summary>
        private void RenderProjectileEnergyBallWindFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSmoothFaded.Use();

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 10, ranging 190 to 210.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 10.0f;
            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Forward spin at the full counter2 rate.
            rotate = new Vec3d(0, 0, 0 + counter2 * 1);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSmoothFaded.Stop();

            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Wind spike layer using the spike program. counterSmooth swings 100 to 300 and the spin
        /// is half the counter2 rate.
        /// </summary>
        private void RenderProjectileEnergyBallWindSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            // A jump here moves the counter for all the wind layers that follow in the frame.
            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSpike.Use();

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 100, ranging 100 to 300.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 100.0f;
            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Half-rate spin, so successive spike calls in one frame turn by 0.5 × the counter2
            // step between them.
            rotate = new Vec3d(0, 0, 0 + counter2 * 0.5f);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSpike.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded earth layer. It matches the other faded helpers; OnRenderFrame calls it with black
        /// as well as coloured halos.
        /// </summary>
        private void RenderProjectileEnergyBallEarthFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSmoothFaded.Use();

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 10, ranging 190 to 210.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 10.0f;
            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Forward spin at the full counter2 rate.
            rotate = new Vec3d(0, 0, 0 + counter2 * 1);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSmoothFaded.Stop();

            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Earth spike layer using the spike program. counterSmooth swings 100 to 300 and the spin
        /// is half the counter2 rate. OnRenderFrame calls it five times in a row, each at a later
        /// phase.
        /// </summary>
        private void RenderProjectileEnergyBallEarthSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            // Spike program again, the same one used by the fire, water and wind spikes.
            ShaderEnergyBallSpike.Use();

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 100, ranging 100 to 300.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 100.0f;
            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Half-rate spin. At deltaTime 0.02 the five consecutive earth spikes are 0.05 rad
            // apart.
            rotate = new Vec3d(0, 0, 0 + counter2 * 0.5f);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSpike.Stop();

            capi.Render.GLDepthMask(true);
        }


        /// <summary>
        /// Electric layer using ShaderEnergyBallSpikeElectric. counterSmooth swings 100 to 300.
        /// rotateleft picks between a forward +1.5 × counter2 spin and a faster reverse −2 ×
        /// counter2 spin.
        /// </summary>
        private void RenderProjectileEnergyBallElectricSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            // The electric program is also used by the arcane spike helpers.
            ShaderEnergyBallSpikeElectric.Use();

            ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpikeElectric.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 100, ranging 100 to 300.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 100.0f;
            ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // With counter2 = 2 the angle is +3 rad when rotateleft is true and −4 rad otherwise,
            // so the layers turn against each other.
            if (rotateleft)
            {
                rotate = new Vec3d(0, 0, 0 + counter2 * 1.5f);
            }
            else
            {
                rotate = new Vec3d(0, 0, 0 - counter2 * 2);
            }

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSpikeElectric.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded ice layer. It matches the other faded helpers: faded program, counterSmooth 190 to
        /// 210, forward +counter2 spin.
        /// </summary>
        private void RenderProjectileEnergyBallIceFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSmoothFaded.Use();

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 10, ranging 190 to 210.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 10.0f;
            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Forward spin at the full counter2 rate.
            rotate = new Vec3d(0, 0, 0 + counter2 * 1);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSmoothFaded.Stop();

            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Ice spike layer using the spike program. counterSmooth swings 100 to 300 and the spin is
        /// half the counter2 rate.
        /// </summary>
        private void RenderProjectileEnergyBallIceSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSpike.Use();

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 100, ranging 100 to 300.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 100.0f;
            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Half-rate spin: counter2 = 6 gives 3 rad.
            rotate = new Vec3d(0, 0, 0 + counter2 * 0.5f);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSpike.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Nature spike layer. It uses the same fast counterSmooth and 0.6 spin rate as FireSpike,
        /// with the spike program.
        /// </summary>
        private void RenderProjectileEnergyBallNatureSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSpike.Use();

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", this.counter);
            // 2 + sin(ms / 240) × 10, ranging −8 to 12 with a period of about 1.51 s.
            float counterSmooth = 2.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 240d)) * 10.0f;
            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // 0.6 × counter2: counter2 = 10 gives 6 rad.
            rotate = new Vec3d(0, 0, 0 + counter2 * 0.6f);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSpike.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Smooth nature layer using ShaderEnergyBallSmooth. counterSmooth swings 190 to 210 and
        /// the spin is a forward +counter2, the same as the smooth fire layer.
        /// </summary>
        private void RenderProjectileEnergyBallNature(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSmooth.Use();

            ShaderEnergyBallSmooth.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmooth.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmooth.Uniform("u_time", counter);

            ShaderEnergyBallSmooth.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmooth.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmooth.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmooth.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmooth.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSmooth.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmooth.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmooth.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmooth.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 10, ranging 190 to 210.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 10.0f;
            ShaderEnergyBallSmooth.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSmooth.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Forward spin at the full counter2 rate.
            rotate = new Vec3d(0, 0, 0 + counter2 * 1);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSmooth.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSmooth.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSmooth.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSmooth.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Nature core layer using the spike program. counterSmooth swings 100 to 300 and the spin
        /// is half the counter2 rate; OnRenderFrame draws it at the largest nature sizes.
        /// </summary>
        private void RenderProjectileEnergyBallNatureCore(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSpike.Use();

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 100, ranging 100 to 300.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 100.0f;
            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Half-rate spin.
            rotate = new Vec3d(0, 0, 0 + counter2 * 0.5f);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSpike.Stop();

            capi.Render.GLDepthMask(true);
        }



        /// <summary>
        /// Arcane spike layer using the electric program with a narrow counterSmooth of 19 to 21.
        /// rotateleft picks between +1.5 × counter2 and a slower reverse −0.7 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallArcaneSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            // Same electric program as ElectricSpike, with different counterSmooth and spin
            // values.
            ShaderEnergyBallSpikeElectric.Use();

            ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpikeElectric.Uniform("counter", this.counter);
            // 20 + sin(ms / 24000) × 1 ranges 19 to 21, the narrowest swing of the helpers here.
            float counterSmooth = 20.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 1.0f;
            ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // With counter2 = 10 the angle is +15 rad when rotateleft is true and −7 rad
            // otherwise.
            if (rotateleft)
            {
                rotate = new Vec3d(0, 0, 0 + counter2 * 1.5f);
            }
            else
            {
                rotate = new Vec3d(0, 0, 0 - counter2 * 0.7f);
            }

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSpikeElectric.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded arcane layer. It matches the other faded helpers; OnRenderFrame calls it once,
        /// with black at 3.5 × Size.
        /// </summary>
        private void RenderProjectileEnergyBallArcaneFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSmoothFaded.Use();

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", this.counter);
            // 200 + sin(ms / 24000) × 10, ranging 190 to 210.
            float counterSmooth = 200.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 10.0f;
            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // Forward spin at the full counter2 rate.
            rotate = new Vec3d(0, 0, 0 + counter2 * 1);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSmoothFaded.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Second arcane spike variant on the electric program. counterSmooth sits around 20000.
        /// rotateleft picks +0.5 × counter2; otherwise the spin is a fast reverse −3 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallArcaneSpike2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSpikeElectric.Use();

            ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpikeElectric.Uniform("counter", this.counter);
            // 20000 + sin(ms / 24000) × 100 ranges 19900 to 20100, far above every other helper's
            // value.
            float counterSmooth = 20000.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000d)) * 100.0f;
            ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // With counter2 = 2 the angle is +1 rad when rotateleft is true and −6 rad otherwise.
            // OnRenderFrame passes false.
            if (rotateleft)
            {
                rotate = new Vec3d(0, 0, 0 + counter2 * 0.5f);
            }
            else
            {
                rotate = new Vec3d(0, 0, 0 - counter2 * 3);
            }

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSpikeElectric.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Third arcane spike variant, on the plain spike program. It uses the fast counterSmooth
        /// (−8 to 12) and the 0.6 spin rate, like FireSpike and NatureSpike.
        /// </summary>
        private void RenderProjectileEnergyBallArcaneSpike3(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSpike.Use();

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", this.counter);
            // 2 + sin(ms / 240) × 10, ranging −8 to 12.
            float counterSmooth = 2.0f + ((float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 240d)) * 10.0f;
            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);

            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndx = 0;

            cnt = (cnt + 1) % 3; // 3 frames for individual shit

            // Disc is 2 two triangles and mesh is two time 4 unit size
            this.matrixf.Identity();

            float dx = (float)((entity as Entity).Pos.X - plrPos.X);
            float dy = (float)((entity as Entity).Pos.Y - plrPos.Y);
            float dz = (float)((entity as Entity).Pos.Z - plrPos.Z);

            matrixf.Translate(dx, dy + PosOffsetY, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 2 * GameMath.PI * 100);
            Random rnd = capi.World.Rand;
            Vec3d rotate = new Vec3d();

            // 0.6 × counter2 spin. The two consecutive calls in the arcane branch differ by 0.6 ×
            // one call's counter2 step.
            rotate = new Vec3d(0, 0, 0 + counter2 * 0.6f);

            matrixf.RotateX((float)rotate.X);
            matrixf.RotateY((float)rotate.Y);
            matrixf.RotateZ((float)rotate.Z);

            float size = 1;
            matrixf.Scale(size, size, size);

            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndx);
            capi.Render.RenderMesh(this.meshref);

            counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

            ShaderEnergyBallSpike.Stop();

            capi.Render.GLDepthMask(true);
        }


        /// <summary>
        /// Scales a 0–255 channel to the range 0 to maxValue: 128 with maxValue 4 gives 128 / 255 ×
        /// 4 ≈ 2.008, and 255 gives exactly maxValue. The division is done in float, so integer
        /// truncation does not occur.
        /// </summary>
        float convertRGBToFloat(int rgbValue, float maxValue)
        {
            return (float)((rgbValue / 255f) * maxValue);
        }


        #endregion




        #region Backup

        /// <summary>
        /// Returns GLSL 3.30 vertex source as a string. It transforms each quad vertex by
        /// modelViewMatrix and then projectionMatrix, passes the UV through, computes a fog amount
        /// from worldPos with getFogLevel from the included fogandlight file, and outputs dist as
        /// the length of worldPos for distance fading.
        /// </summary>
        private string GetVertexShaderCode()
        {
            return @"
			#version 330 core
			#extension GL_ARB_explicit_attrib_location: enable

			layout(location = 0) in vec3 vertexPosition;
			layout(location = 1) in vec2 uvIn;

			uniform mat4 projectionMatrix;
			uniform mat4 modelViewMatrix;
			uniform vec4 worldPos;

			uniform vec4 rgbaTint;
			uniform vec3 rgbaAmbientIn;
			uniform vec4 rgbaLightIn;
			uniform vec4 rgbaGlowIn;
			uniform vec4 rgbaFogIn;
			uniform float fogMinIn;
			uniform float fogDensityIn;


			out vec2 uv;
			out float dist;

			out vec4 rgbaFog;
			out float fogAmount;

			#include vertexflagbits.ash
			#include fogandlight.vsh

			void main () {
				uv = uvIn;
				vec4 camPos = modelViewMatrix * vec4(vertexPosition, 1.0);
				gl_Position = projectionMatrix * camPos;
	
				fogAmount = getFogLevel(worldPos, fogMinIn, fogDensityIn);
	
				rgbaFog = rgbaFogIn;
	
				dist = length(worldPos);
			}
			";
        }

        /// <summary>
        /// Returns the matching fragment source. It discards pixels behind scene depth by more than
        /// 0.002 (aDiff above 2), samples the scene colour with a small scrolling noise offset, and
        /// shapes alpha with an angular noise mask. It then subtracts (dist × (1 + fog/2) − 50) /
        /// 40, capped at 0.7 plus fog × 0.3: dist 70 with no fog loses 0.5. Finally it applies the
        /// common sepia matrix twice around a noise tint and divides the colour by 4.
        /// </summary>
        private string GetFragmentShaderCode()
        {
            return @"
			#version 330 core

			const float PI = 3.1415926535897932384626433832795;

			in vec2 uv;
			in float dist;
			in vec4 rgbaFog;
			in float fogAmount;


			out vec4 outColor;

			uniform int riftIndex;
			uniform sampler2D primaryFb;
			uniform sampler2D depthTex;
			uniform vec2 invFrameSize;
			uniform float counter;
			uniform float counterSmooth;

			#include noise2d.ash
			#include fogandlight.fsh


			void main()
			{
				float x = gl_FragCoord.x * invFrameSize.x;
				float y = gl_FragCoord.y * invFrameSize.y;
	
				float z1 = linearDepth(texture(depthTex, vec2(x,y)).r); //depth from gbuffer depth, a float32 texture
				float z2 = linearDepth(gl_FragCoord.z);
	
				float aDiff = max(0, z2 - z1) * 1000;
				if (aDiff > 2) discard;
	
				float f = length(uv - 0.5) * 2;
	
				float noise = 
					cnoise2(vec2(gl_FragCoord.x / 300, gl_FragCoord.y / 300 - counter / 3))  / 50.0
					+ cnoise2(vec2(gl_FragCoord.x / 200, gl_FragCoord.y / 200 - counter / 4))  / 75.0
					+ cnoise2(vec2(gl_FragCoord.x / 2, gl_FragCoord.y / 2 - counter)) / 200.0
				;
	
				vec4 col = texture(primaryFb, vec2(x,y) + noise);
	
				float seed = riftIndex/10.0 + counterSmooth / 10.0;
				float spikeNoise = cnoise2(vec2(riftIndex, f * counterSmooth/100.0)) + cnoise2(vec2(riftIndex + 4, f * counterSmooth/10.0)) / 15.0;
				float angle = mod(atan(uv.y - 0.5, uv.x - 0.5) + spikeNoise, 2*3.14159);
	
				float k = cnoise2(vec2(angle * 20, seed))/4 + cnoise2(vec2(angle * 5, seed))/4 + cnoise2(vec2(seed, angle));
				k = k / 2 + 1;
				k = (k - 0.2) * 1.3;
	
				float b = pow(1.2 - f * k, 1.2);
	
				b *= pow(1 - f, 0.1);
	
				col.a = clamp(b, 0, 1);
				col.a = pow(col.a, 4);
				col.a = clamp(col.a - aDiff, 0, 1);
	
				col.a -= clamp((dist * (1 + fogAmount/2.0) - 50) / 40, 0, 0.7 + fogAmount * 0.3);
	
				if (col.a < 0.02) discard;
	
				vec3 rust = vec3(
						(col.r * 0.393) + (col.g * 0.769) + (col.b * 0.189),
						(col.r * 0.349) + (col.g * 0.686) + (col.b * 0.168),
						(col.r * 0.272) + (col.g * 0.534) + (col.b * 0.131)
				);
	
				float fg = 1 + clamp(f * 20 - 2, 0.13, 1) * cnoise2(vec2(angle*20, seed));
	
				rust.r *= fg;
				rust.g /= fg;
	
	
				rust = vec3(
						(rust.r * 0.393) + (rust.g * 0.769) + (rust.b * 0.189),
						(rust.r * 0.349) + (rust.g * 0.686) + (rust.b * 0.168),
						(rust.r * 0.272) + (rust.g * 0.534) + (rust.b * 0.131)
				);
	
				float gdiff = min(col.g, 0.1);
				float bdiff = min(col.b, 0.1);
				rust.g -= gdiff;
				rust.b -= bdiff;
				rust.r += gdiff + bdiff;
				col.rgb = mix(col.rgb, rust, 1);
				col.rgb /= 4;
	
				outColor = applyFog(col, fogAmount);
			}
			";
        }
        #endregion
    }
}
