/*
 * Renders spell projectile entities in two ways: the usual entity shape through the base
 * EntityShapeRenderer, and an extra camera-facing quad drawn with a custom shader at the AfterOIT
 * stage. The constructor uploads the quad, loads the shader and subscribes to reload events, and
 * Dispose undoes all three. Shape tesselation waits until OnEntityLoaded has set the loaded flag,
 * runs on a worker thread and hands the finished mesh back to the main thread. Each frame,
 * OnRenderFrame reads the second part of the entity code to choose a tint. It then calls
 * RenderForTestVisual1, which shares the counters and the reused matrix with RenderForTestVisual2.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer {
    public partial class ShapeEntityRendererSpellAttackingObjectRM : EntityShapeRenderer, IRenderer {
        public static string NAME { get; } = "ShapeEntityRendererSpellAttackingObjectRM";


        // ==============================
        // RENDERING SYSTEM (VISUAL)
        // =============================
        private float counter;
        /// <summary>
        /// Accumulates frame time to drive the quad's spin angle, and is wrapped so it stays small.
        /// </summary>
        private float counter2;
        /// <summary>
        /// Steps through 0, 1, 2, 0 and so on, advancing once per draw call.
        /// </summary>
        private int cnt = 0;
        /// <summary>
        /// Quad mesh uploaded once in the constructor, drawn by both render methods and released in
        /// Dispose.
        /// </summary>
        private MeshRef meshref;
        /// <summary>
        /// Reused across frames; each draw resets it to identity first, so nothing carries over
        /// from the previous frame.
        /// </summary>
        private Matrixf matrixf;
        /// <summary>
        /// Base size; OnRenderFrame passes Size * 0.85, which is 0.85 by default, as
        /// projectileSize.
        /// </summary>
        private float Size { get; set; } = 1.0f;
        /// <summary>
        /// The private setter means only this class replaces the program, as LoadShaderVisual1 does
        /// on every shader reload.
        /// </summary>
        public IShaderProgram ShaderTestVisual1 { get; private set; }
        /// <summary>
        /// Lifts the quad 0.25 blocks above the entity's position in both render methods.
        /// </summary>
        private double PosOffsetY { get; set; } = 0.25;
        private float SizeIncrease { get; set; }
        private float MaxSizeIncrease { get; set; }
        private float SizeIncreaseModifier { get; set; }
        public event OnEntityShapeTesselationDelegate OnTesselation;
        /// <summary>
        /// Sort key among renderers registered for the same stage.
        /// </summary>
        public double RenderOrder => 0.4;
        public int RenderRange => 999;
        /// <summary>
        /// Registering at AfterOIT makes the engine call OnRenderFrame every frame at that stage,
        /// in addition to the base shape rendering.
        /// </summary>
        public ShapeEntityRendererSpellAttackingObjectRM(Entity entity, ICoreClientAPI api) : base(entity, api) {
            capi = api;

            // Renderer (visual)
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterOIT, "ultimateweaponentityrenderer");
            // A single quad is enough because the shader draws the effect across its surface.
            MeshData quad = QuadMeshUtil.GetQuad();
            meshref = capi.Render.UploadMesh(quad);
            matrixf = new Matrixf();   // Instance variable (stateful - updated per-frame)

            // When OpenGL reloads (settings changed/window resize): recompile shader (CRITICAL - without this, visuals break)
            capi.Event.ReloadShader += LoadShaderVisual1;
            // Loading now ensures ShaderTestVisual1 is set before the first frame; the
            // subscription above only covers later reloads.
            LoadShaderVisual1();

            // Rest of API logics
            api.Event.ReloadShapes += entity.MarkShapeModified;
        }
        /// <summary>
        /// Sets the flag that TesselateShape checks, so shape work does not start before the entity
        /// is loaded.
        /// </summary>
        public override void OnEntityLoaded() {
            base.OnEntityLoaded();
            loaded = true;
        }
        public override void TesselateShape() {
            base.TesselateShape();
        }
        /// <summary>
        /// Chooses the shape, lets the entity adjust it, and builds the mesh on the thread pool. If
        /// any step bails out, onMeshDataReady is not invoked for that request.
        /// </summary>
        public override void TesselateShape(System.Action<MeshData> onMeshDataReady, string[] overrideSelectiveElements = null) {
            if (!loaded) return;

            // Override shapes take precedence over the ones in the entity's client properties.
            CompositeShape cshape = OverrideCompositeShape != null ? OverrideCompositeShape : entity.Properties.Client.Shape;
            Shape entityShape = OverrideEntityShape != null ? OverrideEntityShape : entity.Properties.Client.LoadedShapeForEntity;
            if (entityShape == null) return;

            // The entity may replace entityShape through the ref parameter; the base path of the
            // composite shape is passed as the key.
            entity.OnTesselation(ref entityShape, cshape.Base.ToString());
            // The texture source is read here on the calling thread, before the background task
            // uses it.
            defaultTexSource = GetTextureSource();

            TyronThreadPool.QueueTask(() => {
                MeshData meshdata;

                if (entity.Properties.Client.Shape.VoxelizeTexture) {
                    // A textureIndex of 0 selects FirstTexture, and any other value wraps into the
                    // alternates. For example, with 3 alternates an index of 4 picks
                    // alternates[1].
                    int textureSubId = entity.WatchedAttributes.GetInt("textureIndex", 0);
                    TextureAtlasPosition texPos = defaultTexSource["all"];
                    CompositeTexture[] alternates = entity.Properties.Client.FirstTexture.Alternates;
                    CompositeTexture ct = textureSubId == 0 ? entity.Properties.Client.FirstTexture : alternates[textureSubId % alternates.Length];

                    // Builds a mesh from the texture's pixels, using the atlas size and the atlas
                    // position of the "all" texture.
                    meshdata = capi.Tesselator.VoxelizeTexture(ct, capi.EntityTextureAtlas.Size, texPos);
                    // The vertex positions are packed as x, y, z triples, so the loop steps by 3.
                    // It shifts every vertex by -0.125 in x, -0.5 in y and +0.0625 in z.
                    for (int j = 0; j < meshdata.xyz.Length; j += 3) {
                        meshdata.xyz[j] -= 0.125f;
                        meshdata.xyz[j + 1] -= 0.5f;
                        meshdata.xyz[j + 2] += 0.0625f;
                    }

                } else {
                    // Passing this as TexSource makes the renderer resolve the shape's textures,
                    // and the rotation comes from the composite shape's rotate values.
                    try {
                        // Global environment rotation flags
                        TesselationMetaData metadata = new TesselationMetaData {
                            QuantityElements = cshape.QuantityElements,
                            SelectiveElements = overrideSelectiveElements != null ? overrideSelectiveElements : cshape.SelectiveElements,
                            TexSource = this,
                            WithJointIds = true,
                            WithDamageEffect = true,
                            TypeForLogging = "entity",
                            Rotation = new Vec3f(cshape.rotateX, cshape.rotateY, cshape.rotateZ)
                        };
                        capi.Tesselator.TesselateShape(metadata, entityShape, out meshdata);
                        // The composite shape's offset is applied after tesselation, so it moves
                        // the whole finished mesh.
                        meshdata.Translate(cshape.offsetX, cshape.offsetY, cshape.offsetZ);

                    } catch (Exception e) {
                        // On failure both log calls run, and the return skips the main-thread
                        // callback, so no new mesh is delivered.
                        capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.", entity.Code, entity.EntityId);
                        capi.World.Logger.Fatal(e);
                        return;
                    }
                }

                // The callback runs on the main thread, where the finished mesh is uploaded.
                capi.Event.EnqueueMainThreadTask(() => {
                    onMeshDataReady(meshdata);
                }, "uploadentitymesh");

                // Releases the worker thread's tesselator resources once the mesh has been handed
                // off.
                capi.TesselatorManager.ThreadDispose();
            });
        }
        /// <summary>
        /// The previously active shader is stopped before the quad is drawn and resumed at the end,
        /// so the engine's shader state is unchanged afterwards.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage) {
            // The player's position is the origin for the camera-relative coordinates used by the
            // quad.
            EntityPos plrPos = capi.World.Player.Entity.Pos;
            IShaderProgram curShader = capi.Render.CurrentActiveShader;
            curShader?.Stop();

            // Grey with alpha 250 is the tint when the code part matches none of the names below.
            int alpha = 250;        // alpha-channel
            int red = 200;
            int green = 200;
            int blue = 200;
            int vuln_red = 200;
            int vuln_green = 200;
            int vuln_blue = 200;
            int res_red = 200;
            int res_green = 200;
            int res_blue = 200;

            // Each vector is filled in place by the ToRGBVec3f calls further down.
            Vec3f rgbcolor0 = new Vec3f();      // Primary RBGA (fancy effect) - INIT
            Vec3f rgbcolor1 = new Vec3f();      // Primary RBGA (fancy effect) - DYNAMIC
            Vec3f rgbcolor2 = new Vec3f();      // Primary RBGA (fancy effect) - DYNAMIC

            // Verified spell projectiles
            if (entity.FirstCodePart(1).Equals("ultimateweaponfire")) {
                red = 200;
                green = 0;
                blue = 0;
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponwater")) {
                red = 0;
                green = 134;
                blue = 255;
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponwind")) {
                red = 255;
                green = 255;
                blue = 255;
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponearth")) {
                red = 180;
                green = 95;
                blue = 6;
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponlightning")) {
                red = 255;
                green = 192;
                blue = 0;
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponfrost")) {
                red = 0;
                green = 230;
                blue = 255;
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponnature")) {
                red = 77;
                green = 255;
                blue = 0;
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponarcane")) {
                red = 184;
                green = 0;
                blue = 239;
            }

            // Post: Color conversions (one-time)
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alpha, 0, 0, 0), ref rgbcolor0);      // INIT - rgbcolor0
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alpha, red, green, blue), ref rgbcolor1);      // DYNAMIC - rgbcolor1
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alpha, vuln_red, vuln_green, vuln_blue), ref rgbcolor2);      // DYNAMIC - rgbcolor2

            // All eight branches make the same call: size 0.85, the tint in rgbcolor1 and reversed
            // spin. If the code part matches none of them, nothing is drawn this frame.
            if (entity.FirstCodePart(1).Equals("ultimateweaponfire")) {
                RenderForTestVisual1(Size * 0.85f, rgbcolor1, deltaTime, plrPos, true);
            }

            if (entity.FirstCodePart(1).Equals("ultimateweaponwater")) {
                RenderForTestVisual1(Size * 0.85f, rgbcolor1, deltaTime, plrPos, true);
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponwind")) {
                RenderForTestVisual1(Size * 0.85f, rgbcolor1, deltaTime, plrPos, true);
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponearth")) {
                RenderForTestVisual1(Size * 0.85f, rgbcolor1, deltaTime, plrPos, true);
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponlightning")) {
                RenderForTestVisual1(Size * 0.85f, rgbcolor1, deltaTime, plrPos, true);
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponfrost")) {
                RenderForTestVisual1(Size * 0.85f, rgbcolor1, deltaTime, plrPos, true);
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponnature")) {
                RenderForTestVisual1(Size * 0.85f, rgbcolor1, deltaTime, plrPos, true);
            }
            if (entity.FirstCodePart(1).Equals("ultimateweaponarcane")) {
                RenderForTestVisual1(Size * 0.85f, rgbcolor1, deltaTime, plrPos, true);
            }

            // Resumes the shader that was active before this frame's draw.
            curShader?.Use();
        }
        /// <summary>
        /// Advances the timers, binds the shader, sets its uniforms, builds a camera-facing matrix
        /// and draws the quad once.
        /// </summary>
        private void RenderForTestVisual1(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation) {

            counter += deltaTime;
            counter2 += deltaTime;
            // Each call has a 1.2% chance to push counter ahead by up to 20. At 60 frames per
            // second that is about 0.72 jumps a second, which makes the shader's time input jump.
            if (capi.World.Rand.NextDouble() < 0.012)
                counter += 20 * (float)capi.World.Rand.NextDouble();

            // Depth writes are turned off so the translucent quad does not hide what is drawn
            // after it; they are turned back on at the end.
            capi.Render.GLDepthMask(false);
            ShaderTestVisual1.Use();

            //  Dynamische Einstellungen
            int num1 = capi.Render.FrameWidth;
            int num2 = capi.Render.FrameHeight;
            ShaderTestVisual1.Uniform("projectileSize", projectileSize);
            ShaderTestVisual1.Uniform("projectilePrimaryColor", rgbcolorVec);      // Main color
            ShaderTestVisual1.Uniform("u_time", counter);
            ShaderTestVisual1.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderTestVisual1.Uniform("fogMinIn", 0f);
            ShaderTestVisual1.Uniform("fogDensityIn", 0f);
            ShaderTestVisual1.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderTestVisual1.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            // Binds the colour and depth textures of frame buffer 0 to units 0 and 1, so the
            // shader can sample the scene behind the quad.
            ShaderTestVisual1.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderTestVisual1.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderTestVisual1.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderTestVisual1.Uniform("counter", counter);
            // Swings between 10 and 30 over about 15.08 seconds (2400 ms × 2π), driven by in-world
            // time rather than by counter.
            var counterSmooth = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * (10f);
            ShaderTestVisual1.Uniform("counterSmooth", counterSmooth);
            // Reciprocal screen size; for example, a width of 1920 gives about 0.00052.
            ShaderTestVisual1.Uniform("invFrameSize", new Vec2f(1f / num1, 1f / num2));

            int rift_index = 0;

            // Neue Werte
            this.cnt = (this.cnt + 1) % 3;
            matrixf.Identity();
            // Subtracting the positions in double before the cast keeps the values small, so float
            // precision holds far from the world origin.
            float xp = (float)(entity.Pos.X - plrPos.X);
            float yp = (float)(entity.Pos.Y - plrPos.Y);
            float zp = (float)(entity.Pos.Z - plrPos.Z);
            matrixf.Translate(xp, yp + this.PosOffsetY, zp);
            // Combining with the camera matrix at the origin yields a model-view matrix whose
            // translation places the quad relative to the camera.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            // Writing identity into the upper-left 3x3 removes the camera's rotation and scale but
            // keeps the translation, so the quad always faces the camera.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;
            // Wrapping at 1256.6371 (400π), a whole number of turns at 0.075, keeps counter2 small so
            // float precision does not degrade during long sessions. It advances at four times real
            // time, plus the deltaTime added at the top of the method.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 1256.6371f);

            // Spell spinning
            Vec3d vec = new Vec3d(0.0, 0.0, (double)(0f + this.counter2 * 0.075f));
            // A true rotation flips the sign of the angle around Z; for example, counter2 = 10
            // gives -0.75 radians.
            if (rotation) {
                vec = new Vec3d(0.0, 0.0, (double)(0f - this.counter2 * 0.075f));
            }
            matrixf.RotateX((float)vec.X);
            matrixf.RotateY((float)vec.Y);
            matrixf.RotateZ((float)vec.Z);

            // A scale of 1 leaves the matrix unchanged.
            float scale = 1f;
            matrixf.Scale(scale, scale, scale);

            ShaderTestVisual1.UniformMatrix("modelViewMatrix", matrixf.Values);
            // The camera-relative position is passed with w = 0; it omits PosOffsetY, which only
            // the matrix applies.
            ShaderTestVisual1.Uniform("worldPos", new Vec4f(xp, yp, zp, 0));
            ShaderTestVisual1.Uniform("riftIndex", rift_index);
            // Skips the draw once the quad mesh has been disposed.
            if (!meshref.Disposed) {
                capi.Render.RenderMesh(meshref);
            }
            // With the increment at the top, counter gains deltaTime twice per call (0.032 at
            // deltaTime 0.016) and wraps at 628.31853, about 200π.
            counter = GameMath.Mod(counter + deltaTime, 628.31853f);
            ShaderTestVisual1.Stop();
            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Identical to RenderForTestVisual1 except that the spin is 0.1 radians per unit of
        /// counter2 and counter2 wraps at 628.31854.
        /// </summary>
        private void RenderForTestVisual2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation) {

            counter += deltaTime;
            counter2 += deltaTime;
            if (capi.World.Rand.NextDouble() < 0.012)
                counter += 20 * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);
            ShaderTestVisual1.Use();

            //  Dynamische Einstellungen
            int num1 = capi.Render.FrameWidth;
            int num2 = capi.Render.FrameHeight;
            ShaderTestVisual1.Uniform("projectileSize", projectileSize);
            ShaderTestVisual1.Uniform("projectilePrimaryColor", rgbcolorVec);      // Main color
            ShaderTestVisual1.Uniform("u_time", counter);
            ShaderTestVisual1.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderTestVisual1.Uniform("fogMinIn", 0f);
            ShaderTestVisual1.Uniform("fogDensityIn", 0f);
            ShaderTestVisual1.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderTestVisual1.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            ShaderTestVisual1.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderTestVisual1.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderTestVisual1.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderTestVisual1.Uniform("counter", counter);
            var counterSmooth = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * (10f);
            ShaderTestVisual1.Uniform("counterSmooth", counterSmooth);
            ShaderTestVisual1.Uniform("invFrameSize", new Vec2f(1f / num1, 1f / num2));

            int rift_index = 0;

            // Neue Werte
            this.cnt = (this.cnt + 1) % 3;
            matrixf.Identity();
            float xp = (float)(entity.Pos.X - plrPos.X);
            float yp = (float)(entity.Pos.Y - plrPos.Y);
            float zp = (float)(entity.Pos.Z - plrPos.Z);
            matrixf.Translate(xp, yp + this.PosOffsetY, zp);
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
            // 628.31854 × 0.1 is about 62.83 radians, ten whole turns, so the wrap causes no
            // visible jump in the spin.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);

            // Spell spinning
            Vec3d vec = new Vec3d(0.0, 0.0, (double)(0f + this.counter2 * 0.1f));
            if (rotation) {
                vec = new Vec3d(0.0, 0.0, (double)(0f - this.counter2 * 0.1f));
            }
            matrixf.RotateX((float)vec.X);
            matrixf.RotateY((float)vec.Y);
            matrixf.RotateZ((float)vec.Z);

            float scale = 1f;
            matrixf.Scale(scale, scale, scale);

            ShaderTestVisual1.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderTestVisual1.Uniform("worldPos", new Vec4f(xp, yp, zp, 0));
            ShaderTestVisual1.Uniform("riftIndex", rift_index);
            if (!meshref.Disposed) {
                capi.Render.RenderMesh(meshref);
            }
            counter = GameMath.Mod(counter + deltaTime, 628.31853f);
            ShaderTestVisual1.Stop();
            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Both event handlers are removed first, so no reload reaches a disposed renderer. The
        /// renderer is unregistered and the quad released only when a quad mesh exists.
        /// </summary>
        public override void Dispose() {
            capi.Event.ReloadShader -= LoadShaderVisual1;
            capi.Event.ReloadShapes -= entity.MarkShapeModified;
            base.Dispose();
            MeshRef mesh = meshref;
            if (mesh == null) return;

            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterOIT);
            mesh.Dispose();
        }
        /// <summary>
        /// Forwards to the base shape rendering; the quad is drawn separately through
        /// OnRenderFrame.
        /// </summary>
        public override void DoRender3DOpaque(float dt, bool isShadowPass) {
            base.DoRender3DOpaque(dt, isShadowPass);
        }
        public override void BeforeRender(float dt) {
            base.BeforeRender(dt);
        }
        public override void DoRender3DAfterOIT(float dt, bool isShadowPass) {
            base.DoRender3DAfterOIT(dt, isShadowPass);
        }
        /// <summary>
        /// Scales a 0 to 255 channel into the range 0 to maxValue; for example, 128 with maxValue 1
        /// gives about 0.502.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue) {
            float floatValue = (float)(rgbValue / 255.0f) * maxValue;
            return floatValue;
        }
    }
}
