/*
 * Draws a spell projectile entity as a stack of camera-facing quads, each shaded by one of six
 * shader programs, while the opaque shape pass is overridden to draw nothing. The constructor
 * picks a base size from a tier marker in the entity code, uploads one quad mesh, registers the
 * object for the AfterBlit render stage and loads the programs, which are reloaded again on engine
 * shader-reload events. Each frame OnRenderFrame takes the camera position, parks whichever
 * program is active, and calls a fixed sequence of layer methods for each element marker found in
 * the entity code, giving each call its own scale and colour vector. All layer methods share the
 * one quad, one scratch matrix and two animation counters, so every layer drawn advances the
 * animation for the layers after it. Dispose removes the event handlers and the stage registration
 * and releases the quad.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer
{
    public partial class ShapeEntityRendererSpellFlashHealRM : EntityShapeRenderer, IRenderer
    {

        /// <summary>
        /// Read-only static name equal to the class name, set once by its initializer.
        /// </summary>
        public static string NAME { get; } = "ShapeEntityRendererSpellFlashHealRM";

        /// <summary>
        /// Handle to the single quad uploaded in the constructor. Every layer method renders this
        /// same quad, and Dispose treats a null value as nothing to release and returns before its
        /// unregister and release steps.
        /// </summary>
        MeshRef meshref;
        /// <summary>
        /// Scratch model-view matrix shared by all layer methods. Each call resets it with Identity
        /// before building, so no transform carries over from one layer to the next, but layers
        /// have to be built one after another, as OnRenderFrame does.
        /// </summary>
        Matrixf matrixf;
        /// <summary>
        /// Animation time sent to the programs as both u_time and counter. Each layer call adds
        /// deltaTime at its start and again at its end, where it is wrapped into 0 to 200π, and
        /// sometimes jumps ahead by up to 20. Worked: the eleven arcane layers at deltaTime 0.016
        /// add 11 × 0.032 ≈ 0.35 per frame before any jumps.
        /// </summary>
        float counter;
        /// <summary>
        /// Source of the spin angle. Each layer call adds deltaTime, then four times deltaTime more
        /// before wrapping at 200π, so it gains five times deltaTime per layer. Every spin
        /// multiplier used below turns 200π into a whole number of turns (0.5 gives 50, 0.6 gives
        /// 60, 0.7 gives 70, 1.5 gives 150), so the quads do not jump when the value wraps.
        /// </summary>
        float counter2;

        /// <summary>
        /// Cycles 0, 1, 2, 0 with one step per layer call, through (cnt + 1) % 3.
        /// </summary>
        int cnt;
        /// <summary>
        /// The six program properties are assigned by the LoadShader methods that the constructor
        /// calls and that run again on every ReloadShader event, so their values can change at
        /// runtime; the layer methods read the property each time they bind rather than keeping a
        /// copy.
        /// </summary>
        public IShaderProgram ShaderEnergyBallRust { get; private set; }
        public IShaderProgram ShaderEnergyBallSmooth { get; private set; }
        public IShaderProgram ShaderEnergyBallSmoothBubble { get; private set; }
        public IShaderProgram ShaderEnergyBallSmoothFaded { get; private set; }
        public IShaderProgram ShaderEnergyBallSpike { get; private set; }
        public IShaderProgram ShaderEnergyBallSpikeElectric { get; private set; }

        /// <summary>
        /// Vertical lift in blocks applied only to the quad translation, not to the worldPos
        /// uniform nor to the particle spawn box. Every tier sets 0.25, so each quad centre sits a
        /// quarter block above the entity position.
        /// </summary>
        private double PosOffsetY { get; set; }

        /// <summary>
        /// Base scale multiplied into every layer's projectileSize. The constructor sets it by
        /// tier, and OnRenderFrame raises it by 0.25 on every frame the entity's stuck flag is
        /// true; nothing in this class lowers it again.
        /// </summary>
        float Size { get; set; }

        /// <summary>
        /// Position of this renderer among others registered for the same AfterBlit stage, reported
        /// to the engine through IRenderer.
        /// </summary>
        public double RenderOrder { get { return 0.4; } }
        /// <summary>
        /// Range reported through IRenderer; the particle cutoff inside the layer methods is a
        /// separate 40-block test on the camera-relative position.
        /// </summary>
        public int RenderRange { get { return 100; } }

        /// <summary>
        /// Sets up one renderer for one projectile entity: size from the tier marker, the shared
        /// quad, the AfterBlit registration, all six programs, and handlers for shape and shader
        /// reloads. Dispose removes each handler using the same method groups, which is what lets
        /// the event lists drop their references to this object.
        /// </summary>
        public ShapeEntityRendererSpellFlashHealRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            // These defaults cover entity codes without any tier marker, which get the same values
            // as tier1.
            Size = 1.5f;
            PosOffsetY = 0.25;

            // The tier tests are independent ifs on substrings, so when several match, the last
            // match wins. Contains also matches '-tier1' inside a longer marker such as '-tier10'.
            // Worked: the code 'spell-fire-tier3' skips the tier1 and tier2 branches and ends with
            // Size 1 and offset 0.25.
            if(entity.Code.Path.Contains("-tier1"))
            {
                Size = 1.5f;
                PosOffsetY = 0.25;
            }
            if (entity.Code.Path.Contains("-tier2"))
            {
                Size = 1.25f;
                PosOffsetY = 0.25;
            }
            if (entity.Code.Path.Contains("-tier3"))
            {
                Size = 1f;
                PosOffsetY = 0.25;
            }
            if (entity.Code.Path.Contains("-tier4"))
            {
                // Tier4 gives a third of the tier1 size, so the rust stack's outer glow at 18 ×
                // Size spans 9 units instead of 27.
                Size = 0.5f;
                PosOffsetY = 0.25;
            }

            // Keeps the client API in the capi field, which every method below reads for
            // rendering, events, randomness and world access.
            capi = api;

            // Registers for the AfterBlit stage under the name 'riftrenderer'. OnRenderFrame is
            // then called each frame in that stage until the object is unregistered, which happens
            // when the entity is found dead or in Dispose.
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, "riftrenderer");

            // One quad mesh is uploaded here and reused by every layer on every frame; layers
            // differ only in program, uniforms and spin, never in geometry.
            var quadModel = QuadMeshUtil.GetQuad();
            meshref = capi.Render.UploadMesh(quadModel);
            matrixf = new Matrixf();

            // All six programs are loaded here, before the first layer binds them.
            LoadShaderRust();
            LoadShaderSmooth();
            LoadShaderSmoothBubble();
            LoadShaderSmoothFaded();
            LoadShaderSpike();
            LoadShaderSpikeElectric();
            // When shapes are reloaded, the entity is marked as having a modified shape.
            api.Event.ReloadShapes += entity.MarkShapeModified;

            // Each program reloads on its own when the engine reloads shaders, and the loader
            // replaces the property value that the layer methods read on their next bind.
            api.Event.ReloadShader += LoadShaderRust;
            api.Event.ReloadShader += LoadShaderSmooth;
            api.Event.ReloadShader += LoadShaderSmoothBubble;
            api.Event.ReloadShader += LoadShaderSmoothFaded;
            api.Event.ReloadShader += LoadShaderSpike;
            api.Event.ReloadShader += LoadShaderSpikeElectric;
        }

        /// <summary>
        /// Entry point for each AfterBlit frame. It builds the camera origin, leaves and
        /// unregisters if the entity is dead, parks the active program, draws the layer stack for
        /// every element marker in the entity code, grows Size while the entity is stuck, and then
        /// rebinds the parked program.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // CameraPos is the render camera, not the player's feet. Wrapping it in an EntityPos
            // gives the layer methods an origin to subtract, so every quad is placed relative to
            // the camera.
            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos playerpos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

            // This check runs before any program state changes, so returning here leaves the
            // engine's active program bound. Unregistering stops later frames, while the reload
            // handlers stay attached until Dispose.
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            // Whatever program the engine had bound is stopped so that the layer programs can
            // bind, and it is bound again at the end of the method; when it is null both steps are
            // skipped.
            IShaderProgram scp = capi.Render.CurrentActiveShader;
            scp?.Stop();

            // Colour vectors handed to the layers as projectilePrimaryColor. Their components are
            // not on one scale: white and red use 0 to 255, most others lie between 0 and about 6,
            // and all of them are passed to the programs unchanged.
            Vec3f white = new Vec3f(255, 255, 255);

            Vec3f nofire = new Vec3f(0, 0, 0);
            Vec3f redfire = new Vec3f(3.92f, 3.93f, 3.94f);
            Vec3f redflare = new Vec3f(3.0f, 3.6f, 3.9f);
            Vec3f redburn = new Vec3f(2.0f, 2.6f, 2.9f);

            Vec3f redfirefaded = new Vec3f(2.7f, 1.92f, 0.1f);
            Vec3f redburnfaded = new Vec3f(1.7f, 0.92f, 0.1f);
            Vec3f redfirebottomfaded = new Vec3f(0.7f, 0.52f, 0.1f);
            Vec3f redfireglowfaded = new Vec3f(0.4f, 0.12f, 0.025f);

            Vec3f lightningwhite = new Vec3f(4.0f, 4.0f, 0);
            Vec3f lightningyellowwhite = new Vec3f(3.4f, 3.4f, 0);

            Vec3f natureyellow = new Vec3f(4.0f, 3.0f, 0);
            Vec3f natureyellow2 = new Vec3f(3.9f, 3.8f, 0);

            Vec3f waterfaded = new Vec3f(3.7f, 2.92f, 0.1f);
            Vec3f waterspike = new Vec3f(3.0f, 3.6f, 2.9f);
            Vec3f waterburn = new Vec3f(2.5f, 0f, 2.0f);
            Vec3f red = new Vec3f(255, 0, 0);

            Vec3f windspike = new Vec3f(3.0f, 1.6f, 1.9f);

            Vec3f earthfaded = new Vec3f(0.3f, 0.2f, 0.1f);

            Vec3f icewhite = new Vec3f(3.9f, 2.92f, 3.81f);
            Vec3f icespike = new Vec3f(3.0f, 2.6f, 2.9f);

            Vec3f electricspike = new Vec3f(0.35f, 0.22f, 2.1f);
            Vec3f electricadd = new Vec3f(0f, 3.6f, 2.9f);
            Vec3f electricconvergence = new Vec3f(1f, 3.6f, 1.9f);
            Vec3f electricsecondconvergence = new Vec3f(1f, 5.6f, 1.9f);

            Vec3f waterignorespike = new Vec3f(1f, 0.6f, 3.9f);

            Vec3f icesmooth = new Vec3f(1.0f, 3.6f, 3.9f);
            Vec3f waterignoresmooth = new Vec3f(0.1f, 3.6f, 3.9f);
            Vec3f icesmoothsecond = new Vec3f(1f, 3.8f, 3.9f);
            Vec3f icesmoothfadedsecond = new Vec3f(0.1f, 3.9f, 3.95f);

            Vec3f arcaneubersmoothfaded = new Vec3f(1f, 1.6f, 2.9f);
            Vec3f arcaneubersmoothfadedred = new Vec3f(2f, 1.6f, 2.9f);

            Vec3f arcaneuberblue = new Vec3f(2f, 0f, 2.9f);


            Vec3f arcaneubergreen = new Vec3f(0.6f, 0f, 0.9f);
            Vec3f arcaneaberrationred = new Vec3f(0.2f, 0f, 0.5f);
            Vec3f arcaneaberration = new Vec3f(2.5f, 0f, 2.8f);

            // Each element marker has its own if, so an entity code with several markers draws
            // every matching stack in this order, and a code with none draws no layer at all. The
            // '-none' or '-rust' stack has five layers: a faded base at 3 × Size, three rust quads
            // at 2.9 × Size, and a wide faded glow at 18 × Size. With the tier1 Size of 1.5 these
            // come to 4.5, 4.35 and 27.
            if (entity.Code.Path.Contains("-none") || entity.Code.Path.Contains("-rust"))
            {
                RenderProjectileEnergyBallRustFaded(Size * 3f, redfirebottomfaded, deltaTime, playerpos, false);

                // The three rust calls share their arguments, but each one advances counter and
                // counter2 and may trigger a random time jump, so each gets different time and
                // spin values and they do not draw exactly on top of one another.
                RenderProjectileEnergyBallRust(Size * 2.9f, white, deltaTime, playerpos, false);
                RenderProjectileEnergyBallRust(Size * 2.9f, white, deltaTime, playerpos, false);
                RenderProjectileEnergyBallRust(Size * 2.9f, white, deltaTime, playerpos, false);

                RenderProjectileEnergyBallRustFaded2(Size * 18.0f, redfireglowfaded, deltaTime, playerpos, false);
            }
            // Fire draws six layers: three spike quads in red at Size, then three smooth quads at
            // 1, 1.5 and 1.75 × Size in the red, natureyellow and lightningwhite vectors.
            if (entity.Code.Path.Contains("-fire"))
            {
                RenderProjectileEnergyBallFireSpike(Size * 1.0f, red, deltaTime, playerpos);
                RenderProjectileEnergyBallFireSpike(Size * 1.0f, red, deltaTime, playerpos);
                RenderProjectileEnergyBallFireSpike(Size * 1.0f, red, deltaTime, playerpos);

                RenderProjectileEnergyBallFire(Size * 1.0f, red, deltaTime, playerpos, true);

                RenderProjectileEnergyBallFire(Size * 1.5f, natureyellow, deltaTime, playerpos, true);
                RenderProjectileEnergyBallFire(Size * 1.75f, lightningwhite, deltaTime, playerpos, true);
            }
            // Water draws seven layers: three spike quads at 2.425 × Size between an inner pair of
            // faded quads at 2.5 and 2.8 and an outer pair at 7.15 and 8.75. With the tier3 Size
            // of 1, the outer pair spans 7.15 and 8.75 units.
            if (entity.Code.Path.Contains("-water"))
            {
                RenderProjectileEnergyBallWaterFaded(Size * 2.5f, arcaneubersmoothfaded, deltaTime, playerpos, true);
                RenderProjectileEnergyBallWaterFaded(Size * 2.8f, waterignorespike, deltaTime, playerpos, false);

                RenderProjectileEnergyBallWaterSpike(Size * 2.425f, waterignorespike, deltaTime, playerpos);
                RenderProjectileEnergyBallWaterSpike(Size * 2.425f, waterignorespike, deltaTime, playerpos);
                RenderProjectileEnergyBallWaterSpike(Size * 2.425f, icesmooth, deltaTime, playerpos);


                RenderProjectileEnergyBallWaterFaded(Size * 7.15f, icesmooth, deltaTime, playerpos, false);
                RenderProjectileEnergyBallWaterFaded(Size * 8.75f, waterignorespike, deltaTime, playerpos, false);
            }
            // Wind draws eight layers: two spikes at 1.8 × Size, two white faded quads at 3.5 and
            // 3.75, then four spikes at 2.2 × Size, the last of which uses the redfire vector
            // instead of redflare.
            if (entity.Code.Path.Contains("-wind"))
            {
                RenderProjectileEnergyBallWindSpike(Size * 1.8f, redburn, deltaTime, playerpos);
                RenderProjectileEnergyBallWindSpike(Size * 1.8f, redburn, deltaTime, playerpos);

                RenderProjectileEnergyBallWindFaded(Size * 3.5f, white, deltaTime, playerpos, false);
                RenderProjectileEnergyBallWindFaded(Size * 3.75f, white, deltaTime, playerpos, false);

                RenderProjectileEnergyBallWindSpike(Size * 2.2f, redflare, deltaTime, playerpos);
                RenderProjectileEnergyBallWindSpike(Size * 2.2f, redflare, deltaTime, playerpos);
                RenderProjectileEnergyBallWindSpike(Size * 2.2f, redflare, deltaTime, playerpos);

                RenderProjectileEnergyBallWindSpike(Size * 2.2f, redfire, deltaTime, playerpos);
            }
            // Earth draws ten layers: faded quads at 3.25, 3.5 and 4.75 × Size, five spikes at
            // 3.25, then outer faded quads at 8.5 and 8.75. The first and ninth layers use the
            // all-zero nofire vector.
            if (entity.Code.Path.Contains("-earth"))
            {
                RenderProjectileEnergyBallEarthFaded(Size * 3.25f, nofire, deltaTime, playerpos, false);
                RenderProjectileEnergyBallEarthFaded(Size * 3.5f, redfirefaded, deltaTime, playerpos, false);

                RenderProjectileEnergyBallEarthFaded(Size * 4.75f, redfirefaded, deltaTime, playerpos, false);

                RenderProjectileEnergyBallEarthSpike(Size * 3.25f, redburnfaded, deltaTime, playerpos);
                RenderProjectileEnergyBallEarthSpike(Size * 3.25f, redburnfaded, deltaTime, playerpos);
                RenderProjectileEnergyBallEarthSpike(Size * 3.25f, redburnfaded, deltaTime, playerpos);
                RenderProjectileEnergyBallEarthSpike(Size * 3.25f, redburnfaded, deltaTime, playerpos);
                RenderProjectileEnergyBallEarthSpike(Size * 3.25f, redburnfaded, deltaTime, playerpos);


                RenderProjectileEnergyBallEarthFaded(Size * 8.5f, nofire, deltaTime, playerpos, false);
                RenderProjectileEnergyBallEarthFaded(Size * 8.75f, redburnfaded, deltaTime, playerpos, false);
            }

            // Lightning uses only the electric spike method, with four layers at 1.3, 1.1, 2 and 4
            // × Size. Only the 1.1 layer passes true, which spins it at +1.5 × counter2 while the
            // others spin at −2 ×, so that layer turns against the rest. This stack spawns no
            // particles, because the electric spike method has no particle step.
            if (entity.Code.Path.Contains("-lightning"))
            {
                RenderProjectileEnergyBallElectricSpike(Size * 1.3f, lightningyellowwhite, deltaTime, playerpos, false);

                RenderProjectileEnergyBallElectricSpike(Size * 1.1f, lightningwhite, deltaTime, playerpos, true);

                RenderProjectileEnergyBallElectricSpike(Size * 2f, lightningyellowwhite, deltaTime, playerpos, false);
                RenderProjectileEnergyBallElectricSpike(Size * 4f, white, deltaTime, playerpos, false);
            }

            // Frost draws ten layers: faded quads at 2.5, 3.2 and 3.5 × Size, three white spikes
            // at 1.5, then faded quads at 4, 4.5, 7.5 and 8.5. With tier4 Size 0.5 the outermost
            // is 4.25 units.
            if (entity.Code.Path.Contains("-frost"))
            {
                RenderProjectileEnergyBallIceFaded(Size * 2.5f, white, deltaTime, playerpos, false);
                RenderProjectileEnergyBallIceFaded(Size * 3.2f, icesmoothfadedsecond, deltaTime, playerpos, true);

                RenderProjectileEnergyBallIceFaded(Size * 3.5f, white, deltaTime, playerpos, false);
                RenderProjectileEnergyBallIceSpike(Size * 1.5f, white, deltaTime, playerpos);

                RenderProjectileEnergyBallIceSpike(Size * 1.5f, white, deltaTime, playerpos);
                RenderProjectileEnergyBallIceSpike(Size * 1.5f, white, deltaTime, playerpos);

                RenderProjectileEnergyBallIceFaded(Size * 4f, icesmoothfadedsecond, deltaTime, playerpos, true);
                RenderProjectileEnergyBallIceFaded(Size * 4.5f, waterignoresmooth, deltaTime, playerpos, true);

                RenderProjectileEnergyBallIceFaded(Size * 7.5f, white, deltaTime, playerpos, false);
                RenderProjectileEnergyBallIceFaded(Size * 8.5f, icesmoothsecond, deltaTime, playerpos, false);
            }
            // Nature draws eight layers: three spikes at Size in three colour vectors, three
            // smooth quads at 1, 1.5 and 1.75 × Size, then two core quads with the larger one
            // first, at 5.75 and then 4.5.
            if (entity.Code.Path.Contains("-nature"))
            {
                RenderProjectileEnergyBallNatureSpike(Size * 1.0f, electricconvergence, deltaTime, playerpos);
                RenderProjectileEnergyBallNatureSpike(Size * 1.0f, red, deltaTime, playerpos);
                RenderProjectileEnergyBallNatureSpike(Size * 1.0f, arcaneaberration, deltaTime, playerpos);

                RenderProjectileEnergyBallNature(Size * 1.0f, electricsecondconvergence, deltaTime, playerpos, true);

                RenderProjectileEnergyBallNature(Size * 1.5f, natureyellow, deltaTime, playerpos, true);
                RenderProjectileEnergyBallNature(Size * 1.75f, electricadd, deltaTime, playerpos, true);


                RenderProjectileEnergyBallNatureCore(Size * 5.75f, arcaneaberration, deltaTime, playerpos);
                RenderProjectileEnergyBallNatureCore(Size * 4.5f, electricsecondconvergence, deltaTime, playerpos);

            }



            // Arcane draws eleven layers, the most of any stack: inner electric spikes at 0.9, 1.0
            // and 1.9 × Size spinning at +1.5, a faded quad at 3.5, one counter-spinning spike at
            // 1.15, two spike-program quads at 2.5, and four outer electric spikes from 2.7 to 4.0
            // spinning at −0.7. Because each layer advances the shared counters, this stack
            // animates faster per frame than the four-layer lightning stack.
            if (entity.Code.Path.Contains("-arcane"))
            {
                RenderProjectileEnergyBallArcaneSpike(Size * 0.9f, nofire, deltaTime, playerpos, true);
                RenderProjectileEnergyBallArcaneSpike(Size * 1.0f, arcaneaberration, deltaTime, playerpos, true);
                RenderProjectileEnergyBallArcaneSpike(Size * 1.9f, waterignorespike, deltaTime, playerpos, true);



                RenderProjectileEnergyBallArcaneFaded(Size * 3.5f, nofire, deltaTime, playerpos, false);
                RenderProjectileEnergyBallArcaneSpike2(Size * 1.15f, arcaneuberblue, deltaTime, playerpos, false);

                RenderProjectileEnergyBallArcaneSpike3(Size * 2.5f, nofire, deltaTime, playerpos);
                RenderProjectileEnergyBallArcaneSpike3(Size * 2.5f, electricspike, deltaTime, playerpos);

                RenderProjectileEnergyBallArcaneSpike(Size * 2.7f, nofire, deltaTime, playerpos, false);
                RenderProjectileEnergyBallArcaneSpike(Size * 3.0f, arcaneaberration, deltaTime, playerpos, false);
                RenderProjectileEnergyBallArcaneSpike(Size * 3.7f, nofire, deltaTime, playerpos, false);
                RenderProjectileEnergyBallArcaneSpike(Size * 4.0f, arcaneuberblue, deltaTime, playerpos, false);
            }

            // This runs after the layers, so the growth shows from the next frame on. HasAttribute
            // guards against a missing key before GetBool is read. Worked: Size 1.5 with the flag
            // true for ten frames reaches 1.5 + 10 × 0.25 = 4.0, and every layer scales with it.
            if (entity.WatchedAttributes.HasAttribute("stuck") && entity.WatchedAttributes.GetBool("stuck"))
            {
                Size += 0.25f;
            }

            // Rebinds the program parked at the start, so renderers later in the stage find the
            // program they had bound.
            scp?.Use();
        }

        /// <summary>
        /// Detaches from the engine: reload handlers first, then the base disposal, then the
        /// AfterBlit registration and the quad. The handlers are removed because each event holds a
        /// delegate to this object, which would otherwise keep it reachable and call its loaders
        /// after disposal.
        /// </summary>
        public override void Dispose()
        {
            capi.Event.ReloadShader -= LoadShaderRust;
            capi.Event.ReloadShader -= LoadShaderSmooth;
            capi.Event.ReloadShader -= LoadShaderSmoothBubble;
            capi.Event.ReloadShader -= LoadShaderSmoothFaded;
            capi.Event.ReloadShader -= LoadShaderSpike;
            capi.Event.ReloadShader -= LoadShaderSpikeElectric;
            capi.Event.ReloadShapes -= entity.MarkShapeModified;

            base.Dispose();

            // A null quad handle ends the method here, before the unregister call and the mesh
            // release below.
            var mesh = this.meshref;
            if (mesh == null)
            {
                return;
            }

            // Stops AfterBlit scheduling before the quad is released, so OnRenderFrame is no
            // longer called to draw with the released mesh.
            this.capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);

            mesh.Dispose();
        }

        /// <summary>
        /// Left empty so the base entity shape draws nothing in the opaque pass; the projectile's
        /// look comes from the AfterBlit quads.
        /// </summary>
        public override void DoRender3DOpaque(float dt, bool isShadowPass)
        {

        }

        /// <summary>
        /// Draws one camera-facing quad with the smooth program and may spawn particles; the other
        /// layer methods follow the same sequence with a different program, counterSmooth curve,
        /// spin rate or particle step. The sequence is: death check, advance the shared counters,
        /// turn off depth writes, bind and fill uniforms, build a billboard matrix at the entity,
        /// spin it, draw, spawn particles within 40 blocks, wrap counter, unbind, and turn depth
        /// writes back on. The caller is expected to have stopped any other program first, as
        /// OnRenderFrame does.
        /// </summary>
        private void RenderProjectileEnergyBall(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            // Every layer repeats this death check, so if the entity has died, each remaining
            // layer call of the frame returns here without drawing.
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            // The shared counters advance once per layer call rather than once per frame, so
            // stacks with more layers animate faster.
            counter += deltaTime;
            counter2 += deltaTime;

            // About 1.2% of calls push the shader time ahead by a random amount below 20, giving
            // an occasional sudden change in the pattern. Worked: across a ten-layer stack the
            // chance of at least one jump per frame is 1 − 0.988^10 ≈ 0.11, roughly one frame in
            // nine.
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            // Depth writes are off while the quad draws, so it leaves no depth behind to block
            // later layers or later translucent geometry; they are turned back on at the end of
            // the method.
            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmooth.Use();

            // The frame size is read on every call, so invFrameSize follows window resizes. At
            // 1920 × 1080 it is about (0.00052, 0.00093).
            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmooth.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmooth.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmooth.Uniform("u_time", counter);

            // The fog colour comes from the renderer, but the fog minimum and density sent to the
            // program are fixed at zero instead of the world's values.
            ShaderEnergyBallSmooth.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmooth.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmooth.Uniform("fogDensityIn", 0f);

            // Ambient colour comes from the renderer, while the light input is fixed at full white
            // instead of a sampled light level.
            ShaderEnergyBallSmooth.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmooth.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            // Texture unit 0 gets the scene colour and unit 1 the scene depth, both from
            // framebuffer 0. These sampler names match primaryFb and depthTex in the fragment code
            // at the end of this class, which samples and distorts what lies behind the quad and
            // compares depths.
            ShaderEnergyBallSmooth.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmooth.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmooth.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmooth.Uniform("counter", counter);

            // counterSmooth drifts between 190 and 210. The sine takes in-world milliseconds over
            // 24000, so one full cycle takes 24000 × 2π ms, about 151 seconds.
            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmooth.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmooth.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            // The riftIndex uniform is 0 in every layer method.
            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            // Reset first, because the matrix object is shared across layers and still holds the
            // previous layer's transform.
            matrixf.Identity();

            // The subtraction is done in double before the cast to float, so only the small
            // camera-relative offset has to fit in a float. Between about 8.4 and 16.7 million,
            // floats are a whole block apart, so casting each coordinate first could lose a
            // half-block offset entirely.
            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            // Moves the quad to the entity relative to the camera, lifted by PosOffsetY, and then
            // multiplies the camera matrix in on the left to bring it into view space.
            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Overwriting the 3 × 3 rotation block (column-major indices 0 to 2, 4 to 6 and 8 to
            // 10) with identity discards the camera's rotation but keeps the view-space position,
            // so the quad always faces the camera. This is the usual billboard construction.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            // counter2 gets its second, larger increment here and wraps at 200π.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // Only the Z angle is non-zero. Turning about the view Z axis spins the quad in the
            // screen plane without tilting it away from the camera, here at 1 × counter2 radians.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            // The matrix scale stays at 1; each layer's size reaches the program through the
            // projectileSize uniform instead.
            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmooth.UniformMatrix("modelViewMatrix", matrixf.Values);
            // worldPos does not include PosOffsetY, so distances the program computes from it are
            // measured to the entity position itself.
            ShaderEnergyBallSmooth.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmooth.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                // Particles spawn only while the camera is within 40 blocks, which is tested on
                // the squared distance against 1600 to avoid a square root. The spawn box is the
                // one-block cube above the entity position on every axis, with no PosOffsetY lift.
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                // The arguments are quantity 0.1 per call, velocity within ±0.125 on each axis,
                // lifetime 5, no gravity, and a scale between 0.03125 and 0.15625. Worked: a
                // random draw of 0.5 gives (0.0625 + 0.125) / 2 = 0.09375. Each layer of a stack
                // makes this request, so ten particle-spawning layers mean ten requests per frame.
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            // Second time step for counter, wrapped into 0 to 200π so the value stays small and
            // keeps float precision over long sessions.
            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            
            // Unbinds this program and turns depth writes back on, so the next layer or renderer
            // starts from the usual state.
            ShaderEnergyBallSmooth.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded-program layer with the same uniforms as RenderProjectileEnergyBall: counterSmooth
        /// between 190 and 210, a spin of 1 × counter2, and particles within 40 blocks.
        /// </summary>
        private void RenderProjectileEnergyBallFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            // ShaderEnergyBallSmoothFaded is read from its property at bind time, so a program
            // replaced by a reload takes effect from the next layer that binds it.
            ShaderEnergyBallSmoothFaded.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", counter);

            // Worked value: at 0 in-world milliseconds the sine is 0 and counterSmooth is exactly
            // 200; about 37.7 seconds later (24000 × π/2 ms) it peaks at 210.
            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmoothFaded.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Spike-program layer with a wider counterSmooth swing, 200 ± 100, and a half-rate spin of
        /// 0.5 × counter2; it spawns particles like the smooth layers.
        /// </summary>
        private void RenderProjectileEnergyBallSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpike.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", counter);

            // Worked value: when InWorldEllapsedMilliseconds is about 37699 (24000 × π/2), the
            // sine is 1 and counterSmooth is 300; about 113097 ms in, it bottoms out at 100.
            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 100; ;

            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // Half-rate spin: once counter2 reaches 10, this quad has turned 5 radians, less than
            // one full turn.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 0.5f));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpike.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Rust-program layer used three times in the '-none'/'-rust' stack at 2.9 × Size. Its
        /// counterSmooth swings 200 ± 1000, from −800 to 1200, the widest of any layer. The
        /// rotation flag sets the spin sign: true gives −1 × counter2 and false +1 ×; OnRenderFrame
        /// passes false.
        /// </summary>
        private void RenderProjectileEnergyBallRust(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallRust.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallRust.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallRust.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallRust.Uniform("u_time", counter);

            ShaderEnergyBallRust.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallRust.Uniform("fogMinIn", 0f);
            ShaderEnergyBallRust.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallRust.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallRust.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallRust.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallRust.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallRust.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallRust.Uniform("counter", counter);

            // Worked value: when the sine reaches −1, counterSmooth is 200 − 1000 = −800, so this
            // layer, unlike the smooth ones, sends negative values as well.
            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 1000; ;

            ShaderEnergyBallRust.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallRust.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // This first value is always replaced by one of the two branches below, which spin at
            // the same rate in opposite directions.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            if(rotation)
            {
                randomRotVec = new Vec3d(0, 0, 0 + (counter2 * -1));
            }
            else
            {
                randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));
            }

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallRust.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallRust.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallRust.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallRust.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded-program layer drawn first in the rust stack at 3 × Size with the
        /// redfirebottomfaded vector. Its uniforms and spin match RenderProjectileEnergyBallFaded:
        /// counterSmooth between 190 and 210 and 1 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallRustFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmoothFaded.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            // The cnt step here is the first in the rust stack, so across that stack's five calls
            // cnt advances by five, which is two more than a multiple of three.
            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmoothFaded.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded-program layer drawn last in the rust stack at 18 × Size, the largest layer in this
        /// renderer; with tier2 Size 1.25 it becomes 22.5. Its steps match the other faded layers.
        /// </summary>
        private void RenderProjectileEnergyBallRustFaded2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmoothFaded.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                // Particle emission depends on the camera distance, not on the layer size, so this
                // very large glow spawns the same small one-block cloud as the inner layers.
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmoothFaded.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Smooth-program layer for the fire stack's three outer rings at 1, 1.5 and 1.75 × Size.
        /// Its uniforms and spin follow RenderProjectileEnergyBall: counterSmooth between 190 and
        /// 210 and 1 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallFire(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmooth.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmooth.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmooth.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmooth.Uniform("u_time", counter);

            ShaderEnergyBallSmooth.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmooth.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmooth.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmooth.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmooth.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmooth.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmooth.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmooth.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmooth.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmooth.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmooth.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // At full-rate spin, fire's three rings drawn in one frame are about 3 × 5 × deltaTime
            // apart in counter2; at deltaTime 0.016 that is 0.08 radians between neighbouring
            // rings.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmooth.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmooth.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmooth.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSmooth.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Spike-program layer for fire's inner core, drawn three times in red at Size. Its
        /// counterSmooth moves fast and low: 2 + sin(ms / 240) × 10 ranges from −8 to 12 and
        /// repeats every 240 × 2π ms, about 1.5 seconds, a hundred times faster than the smooth
        /// layers.
        /// </summary>
        private void RenderProjectileEnergyBallFireSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpike.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", counter);

            // Worked values: at about 377 ms (240 × π/2) the sine is 1, giving 12; at about 1131
            // ms (240 × 3π/2) it is −1, giving −8.
            float counterSmooth = 2f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0d) * 10; ;

            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // Spin at 0.6 × counter2, between the 0.5 of most spike layers and the full rate of
            // the smooth ones.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 0.6f));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpike.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Smooth-program layer with the same uniforms, spin and particle step as
        /// RenderProjectileEnergyBall: counterSmooth between 190 and 210 and 1 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallWater(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmooth.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmooth.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmooth.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmooth.Uniform("u_time", counter);

            ShaderEnergyBallSmooth.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmooth.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmooth.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmooth.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmooth.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmooth.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmooth.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmooth.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmooth.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmooth.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmooth.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmooth.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmooth.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmooth.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmooth.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Layer bound to ShaderEnergyBallSmoothBubble, the only method in this class that binds
        /// that program. Otherwise its steps follow the smooth layers: counterSmooth between 190
        /// and 210 and a spin of 1 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallWaterBubble(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            // If this program was not loaded, Use here would be the first call to reach it, since
            // no other method binds it.
            ShaderEnergyBallSmoothBubble.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothBubble.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothBubble.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmoothBubble.Uniform("u_time", counter);

            ShaderEnergyBallSmoothBubble.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothBubble.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothBubble.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmoothBubble.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothBubble.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmoothBubble.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothBubble.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothBubble.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothBubble.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmoothBubble.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmoothBubble.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmoothBubble.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmoothBubble.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmoothBubble.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmoothBubble.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded-program layer called four times by the water stack, at 2.5, 2.8, 7.15 and 8.75 ×
        /// Size, in the arcaneubersmoothfaded, waterignorespike and icesmooth vectors. Its steps
        /// match the other faded layers.
        /// </summary>
        private void RenderProjectileEnergyBallWaterFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmoothFaded.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            // Worked: with the entity at Z 100.3 and the camera at Z 98.8, pz is 1.5, and the same
            // camera-relative offset is used for all four water faded layers of the frame.
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmoothFaded.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Spike-program layer drawn three times at 2.425 × Size between water's inner and outer
        /// faded pairs, with counterSmooth 200 ± 100 and a spin of 0.5 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallWaterSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpike.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 100; ;

            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // Consecutive water spikes in one frame differ in angle only by the counter2 growth
            // between calls: 5 × deltaTime × 0.5, or 0.04 radians at deltaTime 0.016.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 0.5f));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpike.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded-program layer for wind's middle pair at 3.5 and 3.75 × Size, both in white; with
        /// tier1 Size 1.5 they are 5.25 and 5.625 units.
        /// </summary>
        private void RenderProjectileEnergyBallWindFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmoothFaded.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            // Wind's eight layers make eight cnt steps per frame, which is two more than a
            // multiple of three.
            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmoothFaded.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Spike-program layer used six times in the wind stack (two at 1.8 × Size, four at 2.2),
        /// with counterSmooth 200 ± 100 and a spin of 0.5 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallWindSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpike.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 100; ;

            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // Six wind spike calls alone add 6 × 5 × deltaTime = 30 × deltaTime to counter2 per
            // frame, so at half rate these quads turn by 15 × deltaTime each frame on top of the
            // other layers' share.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 0.5f));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpike.Stop();
            capi.Render.GLDepthMask(true);
        }



        /// <summary>
        /// Faded-program layer used five times in the earth stack, at 3.25, 3.5, 4.75, 8.5 and 8.75
        /// × Size. Its steps match the other faded layers.
        /// </summary>
        private void RenderProjectileEnergyBallEarthFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmoothFaded.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            // Earth's ten layers step cnt ten times per frame, ending one place further along the
            // 0, 1, 2 cycle than where the frame began.
            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmoothFaded.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Spike-program layer drawn five times in a row at 3.25 × Size in one colour; only the
        /// shared counters set the five quads apart, with counterSmooth 200 ± 100 and a spin of 0.5
        /// × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallEarthSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpike.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 100; ;

            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // Worked: with counter2 at 4.0 for the first earth spike and deltaTime 0.02, the next
            // call sees 4.1 (4.0 + 5 × 0.02), so the five quads fan out over 0.05 radians each.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 0.5f));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpike.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Electric-program layer, the only layer type in the lightning stack. Unlike the smooth,
        /// faded and spike layers it spawns no particles. counterSmooth swings 200 ± 100;
        /// rotateleft true spins at +1.5 × counter2 and false at −2 ×.
        /// </summary>
        private void RenderProjectileEnergyBallElectricSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpikeElectric.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpikeElectric.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 100; ;

            ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // The 3 × counter2 value is always replaced by one of the two branches below.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 3));

            if (rotateleft)
            {
                randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1.5f));
            }
            else
            {
                // Worked: at counter2 10 the false branch sets −20 radians and the true branch
                // +15, so adjacent lightning layers turn in opposite directions at different
                // speeds.
                randomRotVec = new Vec3d(0, 0, 0 - (counter2 * 2));
            }

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpikeElectric.Stop();
            capi.Render.GLDepthMask(true);
        }



        /// <summary>
        /// Faded-program layer used seven times in the frost stack, from 2.5 up to 8.5 × Size, with
        /// counterSmooth between 190 and 210 and a spin of 1 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallIceFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmoothFaded.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            // The frost stack's seven faded calls each add to the same counters, so the quad at
            // 8.5 × Size, drawn last, runs furthest ahead in time within the frame.
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmoothFaded.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Spike-program layer drawn three times in white at 1.5 × Size inside frost's faded
        /// shells, with counterSmooth 200 ± 100 and a spin of 0.5 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallIceSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpike.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", counter);

            // Worked: 20 minutes of in-world time (1,200,000 ms) gives a sine argument of 50
            // radians, sin 50 ≈ −0.262, and counterSmooth ≈ 173.8.
            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 100; ;

            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 0.5f));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpike.Stop();
            capi.Render.GLDepthMask(true);
        }




        /// <summary>
        /// Spike-program layer for nature's three inner quads at Size. It uses the same fast curve
        /// (2 + sin(ms / 240) × 10) and 0.6 × counter2 spin as RenderProjectileEnergyBallFireSpike.
        /// </summary>
        private void RenderProjectileEnergyBallNatureSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpike.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", counter);

            // Because this curve repeats about every 1.5 seconds, nature's inner spikes change
            // their counterSmooth input visibly within a single second, while its outer smooth
            // rings barely move.
            float counterSmooth = 2f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0d) * 10; ;

            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 0.6f));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpike.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Smooth-program layer for nature's rings at 1, 1.5 and 1.75 × Size, with counterSmooth
        /// between 190 and 210 and a spin of 1 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallNature(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmooth.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmooth.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmooth.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmooth.Uniform("u_time", counter);

            ShaderEnergyBallSmooth.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmooth.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmooth.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmooth.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmooth.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmooth.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmooth.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmooth.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmooth.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmooth.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmooth.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmooth.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmooth.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmooth.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmooth.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Spike-program layer drawn last in the nature stack, larger quad first (5.75 then 4.5 ×
        /// Size), with counterSmooth 200 ± 100 and a spin of 0.5 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallNatureCore(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpike.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 100; ;

            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // Worked: with tier2 Size 1.25, the two core quads are 7.1875 and 5.625 units, and the
            // smaller one, drawn second, is 2.5 × deltaTime further along in its turn.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 0.5f));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpike.Stop();
            capi.Render.GLDepthMask(true);
        }




        /// <summary>
        /// Electric-program layer used seven times in the arcane stack: the inner three at 0.9, 1.0
        /// and 1.9 × Size with rotateleft true, the outer four from 2.7 to 4.0 with false.
        /// counterSmooth barely moves here, 20 ± 1, and no particles are spawned.
        /// </summary>
        private void RenderProjectileEnergyBallArcaneSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpikeElectric.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpikeElectric.Uniform("counter", counter);

            // The ±1 swing keeps counterSmooth between 19 and 21, so this layer's counterSmooth
            // input stays almost fixed.
            float counterSmooth = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 1; ;

            ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 3));

            // True spins at +1.5 × counter2 and false at −0.7 ×, so the inner and outer arcane
            // rings turn against each other; at counter2 10 they sit at 15 and −7 radians.
            if (rotateleft)
            {
                randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1.5f));
            }
            else
            {
                randomRotVec = new Vec3d(0, 0, 0 - (counter2 * 0.7f));
            }

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpikeElectric.Stop();
            capi.Render.GLDepthMask(true);
        }



        /// <summary>
        /// Faded-program layer drawn once in the arcane stack at 3.5 × Size with the all-zero
        /// nofire vector, using the standard faded settings: counterSmooth between 190 and 210 and
        /// 1 × counter2.
        /// </summary>
        private void RenderProjectileEnergyBallArcaneFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmoothFaded.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmoothFaded.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Electric-program layer with a very high counterSmooth, 20000 ± 100. rotateleft true
        /// spins at +0.5 × counter2 and false at −3 ×; the arcane stack draws one such layer at
        /// 1.15 × Size with false, the fastest spin in that stack. No particles are spawned.
        /// </summary>
        private void RenderProjectileEnergyBallArcaneSpike2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpikeElectric.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpikeElectric.Uniform("counter", counter);

            float counterSmooth = 20000f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 100; ;

            ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 3));

            if (rotateleft)
            {
                randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 0.5f));
            }
            else
            {
                // Worked: at counter2 10 the false branch is at −30 radians, about 4.8 turns,
                // against −7 for the outer arcane spikes drawn later in the same stack.
                randomRotVec = new Vec3d(0, 0, 0 - (counter2 * 3));
            }

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpikeElectric.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Spike-program layer drawn twice at 2.5 × Size in the arcane stack, first with nofire and
        /// then with electricspike. It uses the fast 2 + sin(ms / 240) × 10 curve and a 0.6 ×
        /// counter2 spin, and it spawns particles like the other spike layers.
        /// </summary>
        private void RenderProjectileEnergyBallArcaneSpike3(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpike.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpike.Uniform("u_time", counter);

            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpike.Uniform("counter", counter);

            float counterSmooth = 2f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0d) * 10; ;

            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // The second of the two calls in a frame sees counter2 larger by 5 × deltaTime, so it
            // sits 3 × deltaTime radians ahead of the first, 0.048 at deltaTime 0.016.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 0.6f));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpike.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Electric-program layer with the same counterSmooth (20 ± 1) and spin choices (+1.5 or
        /// −0.7 × counter2) as RenderProjectileEnergyBallArcaneSpike, and likewise no particle
        /// step.
        /// </summary>
        private void RenderProjectileEnergyBallLightSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpikeElectric.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpikeElectric.Uniform("counter", counter);

            float counterSmooth = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 1; ;

            ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            // The 3 × counter2 value is always overwritten by one of the two branches below.
            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 3));

            if (rotateleft)
            {
                randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1.5f));
            }
            else
            {
                randomRotVec = new Vec3d(0, 0, 0 - (counter2 * 0.7f));
            }

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpikeElectric.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Faded-program layer with the standard faded settings: counterSmooth between 190 and 210,
        /// a spin of 1 × counter2, and particles within 40 blocks.
        /// </summary>
        private void RenderProjectileEnergyBallDarkFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmoothFaded.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSmoothFaded.Uniform("counter", counter);

            float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 10; ;

            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 1));

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            //Particles
            if (px * px + py * py + pz * pz < 40 * 40)
            {
                Vec3d min = new Vec3d(entity.Pos.XYZ.X + 0, entity.Pos.XYZ.Y + 0, entity.Pos.XYZ.Z + 0);
                Vec3d max = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);

            ShaderEnergyBallSmoothFaded.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Electric-program layer with the same settings as RenderProjectileEnergyBallArcaneSpike2:
        /// counterSmooth 20000 ± 100, a spin of +0.5 or −3 × counter2 chosen by rotateleft, and no
        /// particles.
        /// </summary>
        private void RenderProjectileEnergyBallDarkSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
        {
            if (entity.Alive == false)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpikeElectric.Use();

            int w = capi.Render.FrameWidth;
            int h = capi.Render.FrameHeight;

            ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);

            ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderEnergyBallSpikeElectric.Uniform("counter", counter);

            float counterSmooth = 20000f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0d) * 100; ;

            ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float px = (float)(entity.Pos.X - plrPos.X);
            float py = (float)(entity.Pos.Y - plrPos.Y);
            float pz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(px, py + PosOffsetY, pz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100f);

            var rand = capi.World.Rand;

            Vec3d randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 3));

            if (rotateleft)
            {
                randomRotVec = new Vec3d(0, 0, 0 + (counter2 * 0.5f));
            }
            else
            {
                // Worked: with deltaTime 0.016 a single call raises counter2 by 0.08, which turns
                // the false branch by 0.24 radians per call.
                randomRotVec = new Vec3d(0, 0, 0 - (counter2 * 3));
            }

            matrixf.RotateX((float)randomRotVec.X);
            matrixf.RotateY((float)randomRotVec.Y);
            matrixf.RotateZ((float)randomRotVec.Z);

            float size = 1f;

            matrixf.Scale(size, size, size);


            ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(px, py, pz, 0f));
            ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshref);

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100f);


            ShaderEnergyBallSpikeElectric.Stop();
            capi.Render.GLDepthMask(true);
        }


        /// <summary>
        /// Rescales a 0 to 255 channel to the range 0 to maxValue. Example: 128 with maxValue 4
        /// gives 128 / 255 × 4 ≈ 2.008, and 255 gives exactly maxValue. Inputs outside 0 to 255 are
        /// not clamped, so 510 gives twice maxValue.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            return (float)(rgbValue / 255f * maxValue);
        }

        #region ShaderVariables
        /// <summary>
        /// Returns GLSL 330 vertex code as a verbatim string. It passes UVs through, projects each
        /// vertex with modelViewMatrix and then projectionMatrix, forwards the fog colour and a fog
        /// level from getFogLevel, and writes dist as the length of worldPos, which is the quad's
        /// distance from the camera. #include is not standard GLSL, so this text only compiles
        /// through a loader that expands those lines.
        /// </summary>
        string GetVertexShaderCode()
        {
            // The uniform names declared here (projectionMatrix, modelViewMatrix, worldPos, and
            // the fog and light inputs) are the names the layer methods set as strings; the code
            // does not check that they match, so renaming either side changes what the program
            // receives.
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
        /// Returns GLSL fragment code that turns the quad into a distorted, tinted disc of the
        /// scene behind it. It samples the scene colour at a noise-shifted screen position, drops
        /// pixels behind scene geometry, shapes alpha with a noisy radial falloff whose spikes
        /// follow the angle around the centre, fades with distance, and recolours using two passes
        /// of the sepia weights (0.393, 0.769, 0.189 and so on) plus a shift of up to 0.1 from
        /// green and blue into red, then divides the colour by 4.
        /// </summary>
        string GetFragmentShaderCode()
        {
            // aDiff is how far the fragment lies behind scene depth in linear depth × 1000: above
            // 2 the pixel is dropped, below 2 it is subtracted from alpha, softening the edge
            // where the quad meets geometry. f is 0 at the centre, 1 at the edge midpoints and
            // about 1.41 at the corners. Worked alpha for f 0.5 and k 1: pow(0.7, 1.2) ≈ 0.652,
            // times pow(0.5, 0.1) ≈ 0.933 gives 0.608, and the fourth power leaves ≈ 0.137. With
            // fogAmount 0, distance then subtracts (dist − 50) / 40, capped at 0.7 (0.5 at dist
            // 70), and alpha under 0.02 is discarded.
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
