/*
 * Renders a summoned ultimate spell weapon on the client in two ways: the inherited entity shape
 * path draws its tesselated model, and an extra pass at the AfterFinalComposition stage draws a
 * spinning, camera-facing quad through a custom shader and spawns tinted and white particles when
 * the player is within 40 blocks. The entity code picks the tint: lightning gives gold, frost
 * gives cyan, and anything else gives light grey. Tesselation resolves the shape on the main
 * thread, builds the mesh on a worker thread, then hands it back to the main thread. The counters
 * that animate the quad are kept on the instance and carry across frames. The quad mesh and shader
 * come from a shared registry, and the quad is skipped when either is absent. The constructor
 * registers the extra pass, so Dispose must run to unregister it.
 */
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using System;
using System.Drawing;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer
{
    /// <summary>
    /// Combines the base entity shape renderer, which still draws the model through the overridden
    /// render hooks, with its own IRenderer pass for the glow quad.
    /// </summary>
    public class ShapeEntityRendererSpellUltimateWeaponRM : EntityShapeRenderer, IRenderer, IDisposable
    {
        public static string NAME { get; } = "ShapeEntityRendererSpellUltimateWeaponRM";
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// Reused every frame as the model-view matrix and reset to identity before each use, so
        /// nothing carries over between frames.
        /// </summary>
        private Matrixf matrixf;
        /// <summary>
        /// Shader time value, advanced by frame time, sometimes jumped forward at random, and
        /// wrapped at 628.31854 (200π) so it stays small during long sessions.
        /// </summary>
        float counter = 0;
        /// <summary>
        /// Drives the quad's spin angle; each render call adds five frame times (one before the
        /// wrap, four within it) and wraps it at the same 200π bound.
        /// </summary>
        float counter2 = 0;
        /// <summary>
        /// Cycles through 0, 1 and 2, advancing once per render call.
        /// </summary>
        private int cnt;

        private float Size { get; set; }
        /// <summary>
        /// Lifts the quad 0.25 blocks above the entity position in the model-view translation.
        /// </summary>
        private double PosOffsetY { get; set; }

        private float SizeIncrease { get; set; }

        private float MaxSizeIncrease { get; set; }

        private float SizeIncreaseModifier { get; set; }

        /// <summary>
        /// The mesh and the shader are both read from the registry on every access; either may be
        /// null, in which case the render methods draw nothing.
        /// </summary>
        private MeshRef? MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;

        private IShaderProgram? ShaderEntitySpellSummonedObjectUltimateWeapon1 => ModSystemShaderRegistryRM.ShaderEntitySpellSummonedObjectUltimateWeapon1;

        private bool rendererRegistered = false;

        /// <summary>
        /// Orders this pass among renderers of the same stage; RenderRange reports 100 to the
        /// engine.
        /// </summary>
        public double RenderOrder { get { return 0.4; } }

        public int RenderRange => 100;

        /// <summary>
        /// Registers the frame pass for AfterFinalComposition under NAME and hooks shape reloads to
        /// mark the entity's shape modified; Dispose undoes both, so every constructed renderer
        /// must be disposed.
        /// </summary>
        public ShapeEntityRendererSpellUltimateWeaponRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            capi = api;
            matrixf = new Matrixf();
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterFinalComposition, NAME);
            rendererRegistered = true;
            api.Event.ReloadShapes += entity.MarkShapeModified;
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
            Size = 1f;
            PosOffsetY = 0.25;
        }

        /// <summary>
        /// Sets loaded so later TesselateShape calls go ahead; calls made before this return
        /// without building a mesh.
        /// </summary>
        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();
            loaded = true;
        }

        public override void TesselateShape()
        {
            base.TesselateShape();
        }

        public override void TesselateShape(Action<MeshData> onMeshDataReady, string[] overrideSelectiveElements = null)
        {
            if (!loaded) return;
            // Override shape and composite take precedence over the entity type's client shape.
            CompositeShape compositeShape = OverrideCompositeShape != null ? OverrideCompositeShape : entity.Properties.Client.Shape;
            Shape entityShape = OverrideEntityShape != null ? OverrideEntityShape : entity.Properties.Client.LoadedShapeForEntity;
            if (entityShape == null) return;
            entity.OnTesselation(ref entityShape, compositeShape.Base.ToString());
            defaultTexSource = GetTextureSource();
            // Read now, so the worker uses the selective elements current at call time.
            var ovse = overrideSelectiveElements ?? OverrideSelectiveElements;
            TyronThreadPool.QueueTask(() =>
            {
                MeshData meshdata;
                // The voxelized path builds the mesh from a flat texture instead of the shape; the
                // choice reads the entity type's own shape, not the override composite.
                if (entity.Properties.Client.Shape.VoxelizeTexture)
                {
                    int index = entity.WatchedAttributes.GetInt("textureIndex", 0);
                    TextureAtlasPosition texPos = defaultTexSource["all"];

                    CompositeTexture first = entity.Properties.Client.FirstTexture;
                    CompositeTexture[] alternates = first.Alternates;
                    // Index 0 picks the first texture, and any other index wraps into the
                    // alternates, e.g. index 5 with 3 alternates gives alternates[2].
                    CompositeTexture tex = index == 0 ? first : alternates[index % alternates.Length];

                    meshdata = capi.Tesselator.VoxelizeTexture(tex, capi.EntityTextureAtlas.Size, texPos);
                    // Steps three floats per vertex and shifts each vertex by (-0.125, -0.5,
                    // +0.0625) blocks.
                    for (int i = 0; i < meshdata.xyz.Length; i += 3)
                    {
                        meshdata.xyz[i] -= 0.125f;
                        meshdata.xyz[i + 1] -= 0.5f;
                        meshdata.xyz[i + 2] += 0.0625f;
                    }
                }
                else
                {
                    try
                    {
                        TesselationMetaData meta = new TesselationMetaData()
                        {
                            QuantityElements = compositeShape.QuantityElements,
                            SelectiveElements = ovse ?? compositeShape.SelectiveElements,
                            IgnoreElements = compositeShape.IgnoreElements,
                            TexSource = this,
                            WithJointIds = true,
                            WithDamageEffect = true,
                            TypeForLogging = "entity",
                            Rotation = new Vec3f(compositeShape.rotateX, compositeShape.rotateY, compositeShape.rotateZ)
                        };

                        // Builds the mesh with this renderer as texture source, with joint ids and
                        // the damage effect, then moves it by the composite shape's offset.
                        capi.Tesselator.TesselateShape(meta, entityShape, out meshdata);
                        meshdata.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);
                    }
                    catch (Exception ex)
                    {
                        capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.", entity.Code, entity.EntityId);
                        capi.World.Logger.Fatal(ex);
                        // A failed tesselation logs and returns without calling onMeshDataReady,
                        // so the entity gets no new mesh from this call.
                        capi.TesselatorManager.ThreadDispose();
                        return;
                    }
                }

                // The mesh goes back to the main thread, where the callback receives it before the
                // entity is told tesselation finished.
                capi.Event.EnqueueMainThreadTask(() =>
                {
                    onMeshDataReady(meshdata);
                    entity.OnTesselated();
                }, "uploadentitymesh");

                // Lets the tesselator manager release state it holds for this worker thread.
                capi.TesselatorManager.ThreadDispose();
            }, "EntityShapeRenderer.TesselateShape");
        }

        /// <summary>
        /// Stops whichever shader is active, draws the glow quad, spawns particles near the player,
        /// then reactivates the earlier shader so other renderers in this stage find it as they
        /// left it.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);
            IShaderProgram LanternShaderProgram = capi.Render.CurrentActiveShader;
            if (LanternShaderProgram != null) LanternShaderProgram.Stop();

            // Defaults give light grey (200, 200, 200) at alpha 250 when the entity code names
            // neither element.
            int a = 250;
            int r = 200;
            int g = 200;
            int b = 200;

            int cr = 200;
            int cg = 200;
            int cb = 200;

            Vec3f RGB1 = new Vec3f(); //rift outer black
            Vec3f RGB2 = new Vec3f(); //rift inner colour
            Vec3f RGB3 = new Vec3f(); //rift inner white

            if (entity.Code.Path.Contains("-lightning-"))
            {
                r = 255;
                g = 192;
                b = 0;
            }
            // Checked after lightning, so a code containing both markers ends up frost coloured.
            if (entity.Code.Path.Contains("-frost-"))
            {
                r = 0;
                g = 241;
                b = 255;
            }

            // Convert into float
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 0, 0, 0), ref RGB1);
            // Each byte channel becomes a float from 0 to 1, e.g. 192 becomes about 0.75, which
            // the quad uses as its primary colour.
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, r, g, b), ref RGB2);
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, cr, cg, cb), ref RGB3);

            // Main Rendering is here
            RenderForTestVisual1(Size * 0.85f, RGB2, deltaTime, plrPos, true);


            // Particle effect rendering is here
            float dX = (float)(this.entity.Pos.XYZ.X + 0.5 - plrPos.X);
            // Distance is measured from the entity position plus half a block on each axis to the
            // player.
            float dY = (float)(this.entity.Pos.XYZ.Y + 0.5 - plrPos.Y);
            float dZ = (float)(this.entity.Pos.XYZ.Z + 0.5 - plrPos.Z);
            float distSq = (dX * dX + dY * dY + dZ * dZ);
            // Comparing squared distance with 40 × 40 = 1600 avoids a square root; e.g. an entity
            // 30 blocks away gives 900 and spawns particles.
            float rangeSq = 40 * 40;
            if (distSq < rangeSq)
            {
                // One alpha between 80 and 127 is drawn per frame and shared by both bursts.
                int adjAlpha = capi.World.Rand.Next(80, 128);
                Vec3d pos = new Vec3d(this.entity.Pos.XYZ.X, this.entity.Pos.XYZ.Y, this.entity.Pos.XYZ.Z);
                Vec3d velocity = new Vec3d(this.entity.Pos.XYZ.X, this.entity.Pos.XYZ.Y, this.entity.Pos.XYZ.Z);
                // Velocities range from -0.125 to 0.125 on each axis, with a life length of 5 and
                // no gravity, and the scale comes out between 0.03125 and 0.15625.
                capi.World.SpawnParticles(0.02f, ColorUtil.ColorFromRgba(b, g, r, adjAlpha), pos, velocity, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0f, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2, EnumParticleModel.Quad);

                // A white burst at a slightly higher quantity overlays the tinted one.
                capi.World.SpawnParticles(0.03f, ColorUtil.ColorFromRgba(255, 255, 255, adjAlpha), pos, velocity, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0f, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2, EnumParticleModel.Quad);
            }

            // Undo it what else needs it
            if (LanternShaderProgram == null) return;
            // Restores the shader that was active on entry.
            LanternShaderProgram.Use();
        }

        /// <summary>
        /// Unregisters the frame pass and unhooks shape reloads before the base class disposes its
        /// own resources.
        /// </summary>
        public override void Dispose()
        {
            UnregisterRenderer();
            capi.Event.ReloadShapes -= entity.MarkShapeModified;
            base.Dispose();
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

        /// <summary>
        /// Draws the shared quad once as a camera-facing, spinning billboard, with rotation true
        /// spinning it one way and false the other. Depth writes are off during the draw so the
        /// glow does not write depth, and both the depth mask and the shader are restored before
        /// returning.
        /// </summary>
        private void RenderForTestVisual1(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            var shaderProgram = ShaderEntitySpellSummonedObjectUltimateWeapon1;
            var sharedQuadMesh = MeshRef;
            if (shaderProgram == null || sharedQuadMesh == null) return;

            counter += deltaTime;
            counter2 += deltaTime;
            // About 1.2% of calls push counter forward by up to 20, giving the shader an irregular
            // jump.
            if (capi.World.Rand.NextDouble() < 0.012) counter += 20f * (float)capi.World.Rand.NextDouble();


            capi.Render.GLDepthMask(false);
            shaderProgram.Use();
            int screenWidth = capi.Render.FrameWidth;
            int screenHeight = capi.Render.FrameHeight;

            shaderProgram.Uniform("projectileSize", projectileSize);
            shaderProgram.Uniform("projectilePrimaryColor", rgbcolorVec);

            shaderProgram.Uniform("u_time", counter);
            shaderProgram.Uniform("rgbaFogIn", capi.Render.FogColor);
            shaderProgram.Uniform("fogMinIn", 0f);
            shaderProgram.Uniform("fogDensityIn", 0f);
            shaderProgram.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            shaderProgram.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            // The shader samples the primary framebuffer's colour on texture unit 0 and its depth
            // on unit 1.
            shaderProgram.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            shaderProgram.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);

            shaderProgram.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            // For randomness within range of counterSmooth
            shaderProgram.Uniform("counter", counter);

            // Oscillates between 10 and 30, with a period of about 15 seconds (2400 ms × 2π).
            float xSmooth = 20 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10f;
            shaderProgram.Uniform("counterSmooth", xSmooth);

            // Passes the reciprocal of the frame size, e.g. 1/1920 ≈ 0.00052 for a 1920-pixel
            // width.
            shaderProgram.Uniform("invFrameSize", new Vec2f(1.0f / screenWidth, 1.0f / screenHeight));
            int riftid = 0;

            // 3 rotations
            cnt = (cnt + 1) % 3;

            matrixf.Identity();
            
            // The translation is taken relative to the player position and then multiplied by the
            // camera's origin-relative matrix.
            var dX = (float)(entity.Pos.X - plrPos.X);
            var dY = (float)(entity.Pos.Y - plrPos.Y);
            var dZ = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate((float)dX, (float)dY + (float)PosOffsetY, (float)dZ);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            // Overwriting the upper-left 3×3 with identity removes the camera's rotation but keeps
            // the translated position, so the quad faces the screen before the spin below is
            // applied.
            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            // Adds four more frame times on top of the one added earlier, then wraps at 400π,
            // a whole number of turns at 0.075 rad per unit, so the spin shows no jump.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 1256.6371f);
            Random rand = capi.World.Rand;
            // Spin angle in radians is counter2 × 0.075, e.g. counter2 = 10 gives 0.75; rotation
            // true negates it. Only Z is non-zero, so the quad turns in the screen plane.
            var R1 = new Vec3d(0, 0, 0f + counter2 * 0.075f);
            if (rotation == true)
            {
                R1 = new Vec3d(0, 0, 0f - counter2 * 0.075f);
            }
            matrixf.RotateX((float)R1.X);
            matrixf.RotateY((float)R1.Y);
            matrixf.RotateZ((float)R1.Z);
            // A scale of 1 leaves the matrix unchanged; the size reaches the shader as
            // projectileSize instead.
            float scale = 1f;
            matrixf.Scale(scale, scale, scale);

            shaderProgram.UniformMatrix("modelViewMatrix", matrixf.Values);
            // worldPos gets the offset without the PosOffsetY lift.
            shaderProgram.Uniform("worldPos", new Vec4f(dX, (float)dY, (float)dZ, 0));

            shaderProgram.Uniform("riftIndex", riftid);

            capi.Render.RenderMesh(sharedQuadMesh);

            // Adds the frame time a second time before wrapping, so counter advances by twice the
            // frame time per call, plus any random jump.
            counter = GameMath.Mod(counter + deltaTime, 628.31854f);



            shaderProgram.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Same pass as RenderForTestVisual1 with a faster spin of counter2 × 0.1 instead of 0.075,
        /// e.g. counter2 = 10 gives 1 radian.
        /// </summary>
        private void RenderForTestVisual2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            var shaderProgram = ShaderEntitySpellSummonedObjectUltimateWeapon1;
            var sharedQuadMesh = MeshRef;
            if (shaderProgram == null || sharedQuadMesh == null) return;

            counter += deltaTime;
            counter2 += deltaTime;
            if (capi.World.Rand.NextDouble() < 0.012) counter += 20f * (float)capi.World.Rand.NextDouble();


            capi.Render.GLDepthMask(false);
            shaderProgram.Use();
            int screenWidth = capi.Render.FrameWidth;
            int screenHeight = capi.Render.FrameHeight;

            shaderProgram.Uniform("projectileSize", projectileSize);
            shaderProgram.Uniform("projectilePrimaryColor", rgbcolorVec);

            shaderProgram.Uniform("u_time", counter);
            shaderProgram.Uniform("rgbaFogIn", capi.Render.FogColor);
            shaderProgram.Uniform("fogMinIn", 0f);
            shaderProgram.Uniform("fogDensityIn", 0f);
            shaderProgram.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            shaderProgram.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            shaderProgram.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            shaderProgram.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);

            shaderProgram.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            // For randomness within range of counterSmooth
            shaderProgram.Uniform("counter", counter);

            float xSmooth = 20 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10f;
            shaderProgram.Uniform("counterSmooth", xSmooth);

            shaderProgram.Uniform("invFrameSize", new Vec2f(1.0f / screenWidth, 1.0f / screenHeight));
            int riftid = 0;

            // 3 rotations
            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            var dX = (float)(entity.Pos.X - plrPos.X);
            var dY = (float)(entity.Pos.Y - plrPos.Y);
            var dZ = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate((float)dX, (float)dY + (float)PosOffsetY, (float)dZ);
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

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 628.31854f);
            Random rand = capi.World.Rand;
            var R1 = new Vec3d(0, 0, 0f + counter2 * 0.1f);
            if (rotation == true)
            {
                R1 = new Vec3d(0, 0, 0f - counter2 * 0.1f);
            }
            matrixf.RotateX((float)R1.X);
            matrixf.RotateY((float)R1.Y);
            matrixf.RotateZ((float)R1.Z);
            float scale = 1f;
            matrixf.Scale(scale, scale, scale);

            shaderProgram.UniformMatrix("modelViewMatrix", matrixf.Values);
            shaderProgram.Uniform("worldPos", new Vec4f(dX, (float)dY, (float)dZ, 0));

            shaderProgram.Uniform("riftIndex", riftid);

            capi.Render.RenderMesh(sharedQuadMesh);

            counter = GameMath.Mod(counter + deltaTime, 628.31854f);



            shaderProgram.Stop();
            capi.Render.GLDepthMask(true);
        }

        private void UnregisterRenderer()
        {
            // Returns early once unregistered, so repeated Dispose calls unregister only once.
            if (!rendererRegistered) return;
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterFinalComposition);
            rendererRegistered = false;
        }

        /// <summary>
        /// Scales a 0 to 255 channel to the range 0 to maxValue, e.g. 128 with maxValue 1 gives
        /// about 0.502.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue) // rbgvalue 0 is no colour. 255 is full colour
        {
            float FloatValue = (float)(rgbValue / 255f * maxValue);
            return FloatValue;
        }
    }
}
