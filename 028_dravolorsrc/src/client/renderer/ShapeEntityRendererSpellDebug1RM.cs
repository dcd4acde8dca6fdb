/*
 * Draws a spell entity as a spinning, camera-facing quad using a registry-provided shader after
 * the frame is blitted, while the inherited entity renderer still handles the regular shape. The
 * constructor registers this object as an AfterBlit renderer and subscribes to shape reloads, and
 * Dispose removes both, with a flag preventing a second unregister. Each frame, OnRenderFrame
 * suspends the active shader and calls RenderForTestVisual1. That method advances two timers, sets
 * uniforms and a billboard model-view matrix, draws the shared quad and spawns particles when the
 * player is within 40 blocks, after which the previous shader is rebound. TesselateShape builds
 * the entity mesh on a worker thread and hands it to the main thread for upload.
 */
using System;
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer
{
    public class ShapeEntityRendererSpellDebug1RM : EntityShapeRenderer, IRenderer
    {
        public ParticleSystemRM ParticlesRM;
        Matrixf matrixf;
        /// <summary>
        /// Feeds the u_time and counter uniforms. It grows by deltaTime twice per frame, sometimes
        /// jumps forward at random, and wraps at 200π.
        /// </summary>
        private float counter;
        /// <summary>
        /// Rotation angle of the quad around its Z axis, in radians, wrapped at 200π.
        /// </summary>
        private float counter2;
        private bool rendererRegistered = false;
        public static string NAME { get; } = "ShapeEntityRendererSpellDebug1RM";

        /// <summary>
        /// Size is halved before it reaches the shader, and PosOffsetY lifts the quad 0.25 blocks
        /// above the entity position.
        /// </summary>
        float Size { get; set; }
        double PosOffsetY { get; set; }
        float SizeIncrease { get; set; }
        float MaxSizeIncrease { get; set; }
        float SizeIncreaseModifier { get; set; }

        /// <summary>
        /// Both come from the shader registry and may be null, in which case RenderForTestVisual1
        /// draws nothing.
        /// </summary>
        MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
        IShaderProgram ShaderTestVisual1 => ModSystemShaderRegistryRM.ShaderTestVisual1;
        
        public double RenderOrder => 0.4;

        public int RenderRange => 100;
        
        /// <summary>
        /// Cycles 0, 1, 2 once per rendered frame.
        /// </summary>
        int cnt;

        public ShapeEntityRendererSpellDebug1RM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            capi = api;
            matrixf = new Matrixf();
            // Must be matched by UnregisterRenderer, which Dispose calls.
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
            rendererRegistered = true;
            // Dispose removes this same entity delegate.
            api.Event.ReloadShapes += entity.MarkShapeModified;

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
            Size = 1f;
            PosOffsetY = 0.25;
        }
        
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
            // Requests made before OnEntityLoaded sets loaded are dropped, so no mesh is built and
            // the callback never runs.
            if (!loaded) return;
            CompositeShape compositeShape = OverrideCompositeShape != null ? OverrideCompositeShape : entity.Properties.Client.Shape;
            Shape entityShape = OverrideEntityShape != null ? OverrideEntityShape : entity.Properties.Client.LoadedShapeForEntity;
            if (entityShape == null) return;
            // The entity may replace entityShape through the ref parameter before tesselation.
            entity.OnTesselation(ref entityShape, compositeShape.Base.ToString());
            // The texture source and selective elements are captured on the calling thread before
            // the worker task is queued.
            defaultTexSource = GetTextureSource();
            string[] ovse = overrideSelectiveElements ?? OverrideSelectiveElements;
            TyronThreadPool.QueueTask(delegate
            {
                MeshData meshdata;
                if (entity.Properties.Client.Shape.VoxelizeTexture)
                {
                    int textureIndex2 = entity.WatchedAttributes.GetInt("textureIndex");
                    TextureAtlasPosition texPos = defaultTexSource["all"];
                    CompositeTexture fTex = entity.Properties.Client.FirstTexture;
                    // An index of 0 uses the first texture, and any other index wraps over the
                    // alternates. For example, index 5 with 3 alternates picks Alternates[2].
                    CompositeTexture adjustedTexture = ((textureIndex2 != 0) ? fTex.Alternates[textureIndex2 % fTex.Alternates.Length] : fTex);
                    meshdata = capi.Tesselator.VoxelizeTexture(adjustedTexture, capi.EntityTextureAtlas.Size, texPos);
                    // xyz holds x,y,z triples, so each step moves one vertex by (-0.125, -0.5,
                    // +0.0625).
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
                        TesselationMetaData meta = new TesselationMetaData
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

                        capi.Tesselator.TesselateShape(meta, entityShape, out meshdata);
                        // The offset is applied after tesselation, so it is not affected by the
                        // rotation in the metadata.
                        meshdata.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);
                    }
                    catch (Exception e)
                    {
                        // Returning here skips the upload and OnTesselated, so the entity keeps
                        // whatever mesh it had; the worker's tesselator is still released.
                        capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.", entity.Code, entity.EntityId);
                        capi.World.Logger.Fatal(e);
                        capi.TesselatorManager.ThreadDispose();
                        return;
                    }
                }

                // The mesh upload and OnTesselated run on the main thread, and the worker only
                // builds MeshData.
                capi.Event.EnqueueMainThreadTask(delegate
                {
                    onMeshDataReady(meshdata);
                    entity.OnTesselated();
                }, "uploadentitymesh");
                capi.TesselatorManager.ThreadDispose();
            }, "EntityShapeRenderer.TesselateShape");
        }
        
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);
            // Saved so it can be rebound once the custom shader has drawn.
            var orig = capi.Render.CurrentActiveShader;
                    
            orig?.Stop();

            // Components are on a 0–255 scale, all set to 255.
            Vec3f red = new Vec3f(255, 255, 255);
            
            // With the default Size of 1 the shader receives 0.5.
            RenderForTestVisual1(Size * 0.5f, red, deltaTime, plrPos, true);
            
            orig?.Use();
        }
        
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

        void RenderForTestVisual1(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            IShaderProgram prog = ShaderTestVisual1;
            MeshRef quadModelRef = MeshRef;
            if (prog == null || quadModelRef == null) return;
                    
            counter += deltaTime;
            counter2 += deltaTime;
            // Each frame has about a 1.2% chance of adding 0–20 to counter, which makes the effect
            // flicker.
            if (capi.World.Rand.NextDouble() < 0.012) counter += 20 *
                                                                 (float)capi.World.Rand.NextDouble();
            
            // Depth writes are off so the quad does not occlude later drawing, and they are turned
            // back on at the end.
            capi.Render.GLDepthMask(false);
            prog.Use();
                    
            int windowWidth = capi.Render.FrameWidth;
            int windowHeigth = capi.Render.FrameHeight;
            
            prog.Uniform("projectileSize", projectileSize);
            prog.Uniform("projectilePrimaryColor", rgbcolorVec);
            
            prog.Uniform("u_time", counter);
            prog.Uniform("rgbaFogIn", capi.Render.FogColor);
            prog.Uniform("fogMinIn", 0f);
            prog.Uniform("fogDensityIn", 0f);
            prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            prog.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
            
            // The shader samples framebuffer 0's colour and depth on texture units 0 and 1.
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            
            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            
            prog.Uniform("counter", counter);
            // Oscillates between 10 and 30, completing a full cycle every 2400·2π ms, about 15.1
            // s.
            float c = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10;
            prog.Uniform("counterSmooth", c);
            // Reciprocal pixel size. A zero frame dimension would give infinity.
            prog.Uniform("invFrameSize", new Vec2f(1f / (float)windowWidth, 1f / (float)windowHeigth));
            int version = 0;
            cnt = (cnt + 1) % 3;
            matrixf.Identity();
            
            // The offset is relative to the player, so single-precision floats stay accurate far
            // from the world origin.
            float x = (float) (entity.Pos.X - plrPos.X);
            float y = (float) (entity.Pos.Y - plrPos.Y);
            float z = (float) (entity.Pos.Z - plrPos.Z);

            matrixf.Translate(
                x,
                y + PosOffsetY,
                z
            );

            // Combining with the camera matrix turns the translation into a model-view transform.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            
            // Overwriting the upper-left 3×3 with identity removes the camera rotation but keeps
            // the translation in Values[12..14], so the quad always faces the camera.
            matrixf.Values[0]=1;  
            matrixf.Values[1]=0;  
            matrixf.Values[2]=0;  
            matrixf.Values[4]=0;  
            matrixf.Values[5]=1;  
            matrixf.Values[6]=0;  
            matrixf.Values[8]=0;  
            matrixf.Values[9]=0;  
            matrixf.Values[10]=1;

            // Together with the earlier += deltaTime, counter2 advances by 5·deltaTime per frame.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100);
                    
            Vec3d vec = new Vec3d(0, 0, 0 + counter2 * 1f);
                    
            // Only Z is nonzero, so the quad spins within the screen plane.
            matrixf.RotateX((float)vec.X); matrixf.RotateY((float)vec.Y); matrixf.RotateZ((float)vec.Z);
            
            float size = 1f;
                    
            matrixf.Scale(size, size, size);
                    
            prog.UniformMatrix("modelViewMatrix", matrixf.Values);
            // The player-relative offset with w = 0, not the absolute world position.
            prog.Uniform("worldPos", new Vec4f(x, y, z, 0));
            prog.Uniform("riftIndex", version);
            
            capi.Render.RenderMesh(quadModelRef);
            
            // Спавн частицы в сфере
            if (x * x + y * y + z * z < 40 * 40)
            {
                // Particles appear inside the 1-block cube from the entity position to +1 on each
                // axis, and the distance test uses squared lengths (1600) to avoid a square root.
                Vec3d pos1 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
                Vec3d pos2 = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                // Velocity is between ±0.125 per axis, lifetime is 5 with no gravity, and scale
                // ranges from 0.03125 to 0.15625.
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), pos1, pos2,
                    new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f),
                    5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2);
            }
            
            // Second increment this frame, so counter advances by 2·deltaTime plus any random
            // jump.
            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100);
            
            // Stopped here so OnRenderFrame can rebind the shader that was active before.
            prog.Stop();
                
            capi.Render.GLDepthMask(true);
        }
        
        void UnregisterRenderer()
        {
            // Makes repeated calls, such as a second Dispose, do nothing.
            if (!rendererRegistered) return;

            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            rendererRegistered = false;
        }
        
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            // Maps 0–255 onto 0..maxValue. For example, 128 with maxValue 1 gives about 0.502.
            float result = ((float)rgbValue / 255) * maxValue;
            return result;
        }
    }
}
