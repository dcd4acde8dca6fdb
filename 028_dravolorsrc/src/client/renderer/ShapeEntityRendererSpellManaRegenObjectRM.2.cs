/*
 * Draws a spinning, camera-facing quad with a custom shader over certain spell projectile
 * entities, tinted by the element named in the entity's code, on top of the base entity shape
 * renderer it extends. The constructor reads the projectile size from config, uploads one quad
 * mesh, loads the shader and registers the instance as a renderer at the AfterBlit stage, so
 * OnRenderFrame is called each frame. OnRenderFrame picks a colour from the entity code and calls
 * RenderForTestVisual1. That method sets the shader uniforms, builds a billboard model-view matrix
 * from the entity's position relative to the player, and draws the quad. The counter and counter2
 * fields persist across frames to drive the animation, and Dispose removes the registrations made
 * in the constructor.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Datastructures;
namespace dravolor.src.client.renderer
{
    public partial class ShapeEntityRendererSpellManaRegenObjectRM : EntityShapeRenderer, IRenderer, IDisposable
    {
        /// <summary>
        /// Passed as the renderer name when registering at the AfterBlit stage.
        /// </summary>
        public static string NAME { get; } = "ShapeEntityRendererSpellManaRegenObjectRM";

        /// <summary>
        /// Base quad size read from config in the constructor; OnRenderFrame passes 85% of it to
        /// the shader, so 1.0 becomes 0.85.
        /// </summary>
        private float Size { get; set; }
        public IShaderProgram ShaderTestVisual1 { get; private set; }

        /// <summary>
        /// Animation time sent to the shader as both u_time and counter; it grows by deltaTime
        /// twice per draw, plus occasional random jumps, and wraps at 200π.
        /// </summary>
        private float counter = 0f;
        /// <summary>
        /// Angle source for the quad's spin around its screen-facing axis, advanced and wrapped in
        /// the render methods.
        /// </summary>
        private float counter2 = 0f;
        /// <summary>
        /// Steps through 0, 1, 2 on each draw call, then wraps back to 0.
        /// </summary>
        private int cnt = 0;
        
        /// <summary>
        /// The single quad uploaded in the constructor, drawn every frame and freed in Dispose.
        /// </summary>
        private MeshRef meshref;
        /// <summary>
        /// Reused on every draw and reset to identity before it is rebuilt, so no transform carries
        /// over between frames.
        /// </summary>
        private Matrixf matrixf;

        /// <summary>
        /// Lifts the quad above the entity origin; the constructor sets it to 0.4 blocks.
        /// </summary>
        private double PosOffsetY { get; set; }

        private float SizeIncrease { get; set; }
        private float MaxSizeIncrease { get; set; }
        private float SizeIncreaseModifier { get; set; }

        public event OnEntityShapeTesselationDelegate? OnTesselation;

        /// <summary>
        /// Fixed values that the render loop reads to order this renderer within its stage and to
        /// limit how far away it draws.
        /// </summary>
        public double RenderOrder
        {
            get { return 0.4; }
        }

        public int RenderRange
        {
            get { return 999; }
        }

        public ShapeEntityRendererSpellManaRegenObjectRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            // The config has to be located before the size is read from it on the next line.
            API.ConfigLibStuff.FindRequiredConfig();
            Size = API.ConfigLibStuff.SpellManaRegenSpellProjectileSize;
            PosOffsetY = 0.4;

            capi = api;
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);

            // One unit quad is uploaded once and reused for every draw instead of being rebuilt
            // each frame.
            MeshData quad = QuadMeshUtil.GetQuad();
            meshref = capi.Render.UploadMesh(quad);
            matrixf = new Matrixf();

            // Subscribed so the shader is rebuilt on each reload, and called once now so it is
            // ready before the first frame.
            capi.Event.ReloadShader += LoadShaderVisual1;
            LoadShaderVisual1();

            // A shape reload marks the entity's shape as modified so it is tesselated again;
            // Dispose removes this handler.
            api.Event.ReloadShapes += entity.MarkShapeModified;
        }

        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();

            // Setting loaded opens the gate checked at the start of TesselateShape.
            loaded = true;
            return;
        }

        public override void TesselateShape()
        {
            base.TesselateShape();
        }


        public override void TesselateShape(Action<MeshData> onMeshDataReady, string[]? overrideSelectiveElements = null)
        {
            // Tesselation is skipped until OnEntityLoaded has run; it also stops when no loaded
            // shape is available.
            if (!loaded) return;
            
            // Override shapes, when set, take precedence over the shapes from the entity's client
            // properties.
            CompositeShape? compositeShape = OverrideCompositeShape != null ? OverrideCompositeShape : entity.Properties.Client.Shape;
            Shape? entityShape = OverrideEntityShape != null ? OverrideEntityShape : entity.Properties.Client.LoadedShapeForEntity;
            if (entityShape == null) return;

            // The entity's hook receives the shape by ref and may replace it before tesselation.
            entity.OnTesselation(ref entityShape, compositeShape.Base.ToString());

            // The texture source is fetched on the calling thread before the work is queued to the
            // pool.
            defaultTexSource = GetTextureSource();

            // The mesh is built on a pool thread, and the finished result is handed back through a
            // main-thread task.
            TyronThreadPool.QueueTask(delegate
            {
            
                MeshData meshdata;
                if (entity.Properties.Client.Shape.VoxelizeTexture)
                {
                    int textureIndex = entity.WatchedAttributes.GetInt("textureIndex", 0);

                    TextureAtlasPosition texPos = defaultTexSource["all"];
                    CompositeTexture[]? alternates = entity.Properties.Client.FirstTexture.Alternates;
                    // Index 0 selects the first texture; otherwise the alternates array is indexed
                    // modulo its length, so index 5 with 3 alternates selects alternates[2].
                    CompositeTexture compositeTexture = textureIndex == 0 ? entity.Properties.Client.FirstTexture : alternates[textureIndex % alternates.Length];

                    meshdata = capi.Tesselator.VoxelizeTexture(compositeTexture, capi.EntityTextureAtlas.Size, texPos);
                    // xyz holds x, y, z triples, so stepping by 3 moves every vertex by the same
                    // fixed offset on each axis.
                    for (int i = 0; i < meshdata.xyz.Length; i += 3)
                    {
                        meshdata.xyz[i] -= 0.125f; // 0.5-2
                        meshdata.xyz[i+1] -= 0.5f; // 1
                        meshdata.xyz[i+2] += 0.0625f; // 1-32
                    }
                } else
                {
                    try
                    {
                        // The composite shape's rotation is applied during tesselation, and its
                        // offset is applied afterward through Translate.
                        TesselationMetaData meta = new TesselationMetaData
                        {
                            QuantityElements = compositeShape.QuantityElements,
                            SelectiveElements = overrideSelectiveElements != null ? overrideSelectiveElements : compositeShape.SelectiveElements,
                            TexSource = this,
                            WithJointIds = true,
                            WithDamageEffect = true,
                            TypeForLogging = "entity",
                            Rotation = new Vec3f(compositeShape.rotateX, compositeShape.rotateY, compositeShape.rotateZ)
                        };
                        capi.Tesselator.TesselateShape(meta, entityShape, out meshdata);
                        meshdata.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);
                    }
                    catch (Exception e)
                    {
                        // On failure the error is logged and the thread's tesselator resources are
                        // released, but onMeshDataReady is never called, so no new mesh arrives.
                        capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.", new object[]
                        {
                            entity.Code,
                            entity.EntityId
                        });
                        capi.World.Logger.Fatal(e);
                        capi.TesselatorManager.ThreadDispose();
                        return;
                    }
                }
                // The callback runs on the main thread under the task name given below.
                capi.Event.EnqueueMainThreadTask(delegate
                {
                    onMeshDataReady(meshdata);
                }, "uploadentitymesh");
                // Per-thread tesselator resources are released on the success path as well, after
                // the upload task is queued.
                capi.TesselatorManager.ThreadDispose();
            });
        }


        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            EntityPos plrPos = capi.World.Player.Entity.Pos;
            // Whatever shader was active is stopped so this renderer's shader can be used; it is
            // restored at the end of the method.
            IShaderProgram prevProg = capi.Render.CurrentActiveShader;
            prevProg?.Stop();

            // Defaults for every channel; only the three primary values are replaced by the
            // element checks below.
            int alphaPreference = 250;
            int greenPreference = 200;
            int bluePreference = 200;
            int redPreference = 200;
            int greenTertiaryPreference = 200;
            int blueTertiaryPreference = 200;
            int redTertiaryPreference = 200;

            // The colour is chosen by the second code part; for example, "ultimateweaponwater"
            // puts 0, 134 and 255 into the second, third and fourth ToRgba slots. Codes outside
            // these eight keep the defaults but draw nothing, because the render calls below test
            // the same eight codes.
            if (entity.FirstCodePart(1).Equals("ultimateweaponfire")) { greenPreference = 200; bluePreference = 0; redPreference = 0; }
            if (entity.FirstCodePart(1).Equals("ultimateweaponwater")) { greenPreference = 0; bluePreference = 134; redPreference = 255; }
            if (entity.FirstCodePart(1).Equals("ultimateweaponwind")) { greenPreference = 255; bluePreference = 255; redPreference = 255; }
            if (entity.FirstCodePart(1).Equals("ultimateweaponearth")) { greenPreference = 180; bluePreference = 95; redPreference = 6; }
            if (entity.FirstCodePart(1).Equals("ultimateweaponlightning")) { greenPreference = 255; bluePreference = 192; redPreference = 0; }
            if (entity.FirstCodePart(1).Equals("ultimateweaponfrost")) { greenPreference = 0; bluePreference = 230; redPreference = 255; }
            if (entity.FirstCodePart(1).Equals("ultimateweaponnature")) { greenPreference = 77; bluePreference = 255; redPreference = 0; }
            if (entity.FirstCodePart(1).Equals("ultimateweaponarcane")) { greenPreference = 184; bluePreference = 0; redPreference = 239; }
            // ultimateweapontime uses animation for the 3d core of it, not the thing right here
            // ultimateweaponnexus uses animation for the 3d core of it, not the thing right here

            Vec3f rgbcolor_full = new Vec3f();
            Vec3f rgbcolor = new Vec3f();
            Vec3f rgbcolor_aura = new Vec3f();
            // Each packed colour is unpacked into a Vec3f; only rgbcolor is passed on to the
            // render call.
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alphaPreference, 0, 0, 0), ref rgbcolor_full);
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alphaPreference, greenPreference, bluePreference, redPreference), ref rgbcolor);
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alphaPreference, greenTertiaryPreference, blueTertiaryPreference, redTertiaryPreference), ref rgbcolor_aura);

            // Every matching element draws at the same size with rotation true; only the colour
            // differs between them.
            if (entity.FirstCodePart(1).Equals("ultimateweaponfire")) { RenderForTestVisual1(Size * 0.85f, rgbcolor, deltaTime, plrPos, true); }
            if (entity.FirstCodePart(1).Equals("ultimateweaponwater")) { RenderForTestVisual1(Size * 0.85f, rgbcolor, deltaTime, plrPos, true); }
            if (entity.FirstCodePart(1).Equals("ultimateweaponwind")) { RenderForTestVisual1(Size * 0.85f, rgbcolor, deltaTime, plrPos, true); }
            if (entity.FirstCodePart(1).Equals("ultimateweaponearth")) { RenderForTestVisual1(Size * 0.85f, rgbcolor, deltaTime, plrPos, true); }
            if (entity.FirstCodePart(1).Equals("ultimateweaponlightning")) { RenderForTestVisual1(Size * 0.85f, rgbcolor, deltaTime, plrPos, true); }
            if (entity.FirstCodePart(1).Equals("ultimateweaponfrost")) { RenderForTestVisual1(Size * 0.85f, rgbcolor, deltaTime, plrPos, true); }
            if (entity.FirstCodePart(1).Equals("ultimateweaponnature")) { RenderForTestVisual1(Size * 0.85f, rgbcolor, deltaTime, plrPos, true); }
            if (entity.FirstCodePart(1).Equals("ultimateweaponarcane")) { RenderForTestVisual1(Size * 0.85f, rgbcolor, deltaTime, plrPos, true); }

            prevProg?.Use();
        }

        public override void DoRender3DOpaque(float dt, bool isShadowPass)
        {
            base.DoRender3DOpaque(dt, isShadowPass);
        }




        public override void BeforeRender(float dt)
        {
            base.BeforeRender(dt);
        }

        public override void DoRender3DAfterOIT(float dt, bool isShadowPass)
        {
            base.DoRender3DAfterOIT(dt, isShadowPass);
        }






        private void RenderForTestVisual1(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            // This is the first of two advances of counter per call; the second is at the end of
            // the method, before the wrap.
            counter += deltaTime;
            counter2 += deltaTime;

            // On roughly 1.2% of frames, counter jumps ahead by up to 20, which makes the time the
            // shader sees advance irregularly.
            if (capi.World.Rand.NextDouble() < 0.012) { counter += 20f * (float)capi.World.Rand.NextDouble(); }

            // Depth writes are turned off so this quad leaves the depth buffer untouched; they are
            // turned back on after drawing.
            capi.Render.GLDepthMask(false);
            ShaderTestVisual1.Use();


            // uniforms with data

            int frameBufferWidth = capi.Render.FrameWidth;
            // The inverse frame size is computed from these; for example, 1920×1080 gives about
            // (0.00052, 0.00093).
            int frameBufferHeight = capi.Render.FrameHeight;
            ShaderTestVisual1.Uniform("projectileSize", projectileSize);
            ShaderTestVisual1.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderTestVisual1.Uniform("u_time", counter);
            ShaderTestVisual1.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderTestVisual1.Uniform("fogMinIn", 0f);
            ShaderTestVisual1.Uniform("fogDensityIn", 0f);
            ShaderTestVisual1.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderTestVisual1.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            // The scene's primary colour and depth textures are bound to units 0 and 1, so the
            // shader can sample what lies behind the quad.
            ShaderTestVisual1.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderTestVisual1.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderTestVisual1.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderTestVisual1.Uniform("counter", counter);
            // This oscillates between 10 and 30 with a period of about 15 seconds (2π × 2400 ms);
            // at 0 ms it is exactly 20.
            float counterSmooth = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10f;
            ShaderTestVisual1.Uniform("counterSmooth", counterSmooth);

            //pass in the target width and height as a 2d vector to avoid reading from the texture size itself
            ShaderTestVisual1.Uniform("invFrameSize", new Vec2f(1f / frameBufferWidth, 1f / frameBufferHeight));

            int rifts = 0;
            cnt = (cnt + 1) % 3;

            matrixf.Identity();
            // The offset from the player is computed in double and then cast, which keeps the
            // float values small enough to pair with the origin-relative camera matrix below.
            float num = (float)(entity.Pos.X - plrPos.X);
            float num2 = (float)(entity.Pos.Y - plrPos.Y);
            float num3 = (float)(entity.Pos.Z - plrPos.Z);
            matrixf.Translate(num, num2 + PosOffsetY, num3);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Overwriting the upper-left 3×3 block with identity discards the camera rotation but
            // keeps the translation, so the quad always faces the screen; the Z rotation below
            // then spins it within the screen plane.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            // The angle source wraps at 400π. This keeps float precision from degrading over long
            // sessions, and because it is a whole number of turns, the wrap causes no visible
            // jump. At 60 fps, deltaTime is about 0.0167, so counter2 grows by about 0.083 per
            // frame (the +deltaTime above plus 4×deltaTime here). Multiplied by 0.075, the quad
            // turns roughly 0.00625 rad per frame.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4f, GameMath.TWOPI_F * 200);
            Random rand = capi.World.Rand;
            Vec3d vec = new Vec3d(0.0, 0.0, 0f + counter2 * 0.075f);
            // With rotation true the angle is negated, which reverses the direction of the spin.
            if (rotation)
            {
                vec = new Vec3d(0.0, 0.0, 0f - counter2 * 0.075f);
            }
            matrixf.RotateX((float)vec.X);
            matrixf.RotateY((float)vec.Y);
            matrixf.RotateZ((float)vec.Z);
            // A scale of 1 leaves the quad unchanged; its visible size reaches the shader through
            // projectileSize instead.
            float riftScale = 1f;
            matrixf.Scale(riftScale, riftScale, riftScale);
            ShaderTestVisual1.UniformMatrix("modelViewMatrix", matrixf.Values);
            // worldPos leaves out PosOffsetY, which is applied only through the matrix
            // translation.
            ShaderTestVisual1.Uniform("worldPos", new Vec4f(num, num2, num3, 0f));
            ShaderTestVisual1.Uniform("riftIndex", rifts);
            // The draw is skipped once the mesh has been disposed.
            if (!meshref.Disposed)
            {
                capi.Render.RenderMesh(meshref);
            }

            // This is the second advance of counter, wrapped at 200π to keep its float value
            // bounded.
            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI_F * 100);


            ShaderTestVisual1.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Follows the same steps as RenderForTestVisual1 with the same shader and counters, but
        /// counter2 wraps at 200π instead of 400π and the spin factor is 0.1, so a growth of about
        /// 0.083 per frame turns the quad about 0.0083 rad per frame.
        /// </summary>
        private void RenderForTestVisual2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012) { counter += 20f * (float)capi.World.Rand.NextDouble(); }

            capi.Render.GLDepthMask(false);
            ShaderTestVisual1.Use();


            // uniforms with data

            int frameBufferWidth = capi.Render.FrameWidth;
            int frameBufferHeight = capi.Render.FrameHeight;
            ShaderTestVisual1.Uniform("projectileSize", projectileSize);
            ShaderTestVisual1.Uniform("projectilePrimaryColor", rgbcolorVec);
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
            float counterSmooth = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10f;
            ShaderTestVisual1.Uniform("counterSmooth", counterSmooth);

            //pass in the target width and height as a 2d vector to avoid reading from the texture size itself
            ShaderTestVisual1.Uniform("invFrameSize", new Vec2f(1f / frameBufferWidth, 1f / frameBufferHeight));

            int rifts = 0;
            cnt = (cnt + 1) % 3;

            matrixf.Identity();
            float num = (float)(entity.Pos.X - plrPos.X);
            float num2 = (float)(entity.Pos.Y - plrPos.Y);
            float num3 = (float)(entity.Pos.Z - plrPos.Z);
            matrixf.Translate(num, num2 + PosOffsetY, num3);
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

            counter2 = GameMath.Mod(counter2 + deltaTime * 4f, GameMath.TWOPI_F * 100);
            Random rand = capi.World.Rand;
            Vec3d vec = new Vec3d(0.0, 0.0, 0f + counter2 * 0.1f);
            if (rotation)
            {
                vec = new Vec3d(0.0, 0.0, 0f - counter2 * 0.1f);
            }
            matrixf.RotateX((float)vec.X);
            matrixf.RotateY((float)vec.Y);
            matrixf.RotateZ((float)vec.Z);
            float riftScale = 1f;
            matrixf.Scale(riftScale, riftScale, riftScale);
            ShaderTestVisual1.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderTestVisual1.Uniform("worldPos", new Vec4f(num, num2, num3, 0f));
            ShaderTestVisual1.Uniform("riftIndex", rifts);
            if (!meshref.Disposed)
            {
                capi.Render.RenderMesh(meshref);
            }

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI_F * 100);


            ShaderTestVisual1.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// The renderer is unregistered and the quad mesh freed only when a quad mesh exists.
        /// </summary>
        public override void Dispose()
        {
            if (meshref != null)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                meshref.Dispose();
            }
            // Both event handlers are removed whether or not a mesh existed.
            capi.Event.ReloadShader -= LoadShaderVisual1;
            capi.Event.ReloadShapes -= entity.MarkShapeModified;
            base.Dispose();
        }

        /// <summary>
        /// Scales a 0–255 channel value into the range 0 to maxValue; for example, 128 with
        /// maxValue 1 gives about 0.502, and 255 gives exactly maxValue.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            return (float)((float)rgbValue / 255.0f * maxValue);
        }
    }
}
