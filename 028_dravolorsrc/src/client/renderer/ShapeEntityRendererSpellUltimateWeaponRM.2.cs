/*
 * Draws a spell entity as a camera-facing, spinning quad through a custom shader, and scatters
 * coloured particles around it while the player is within 40 blocks. The constructor uploads one
 * quad mesh, registers the object as an AfterBlit renderer and hooks shader and shape reloads,
 * which Dispose removes again. Each frame OnRenderFrame stops whichever shader is active and picks
 * a tint from the entity code. It then calls RenderForTestVisual1 to fill uniforms, build the
 * billboard matrix and draw, spawns particles, and restarts the stopped shader. The counter fields
 * carry animation time between frames, and TesselateShape builds the entity's ordinary mesh on a
 * worker thread once the entity has loaded.
 */
#nullable disable

using System;
using System.IO;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using Vintagestory.API.Config;
using VSMath = Vintagestory.API.MathTools.GameMath;

namespace dravolor.src.client.renderer
{
    public partial class ShapeEntityRendererSpellUltimateWeaponRM : EntityShapeRenderer, IRenderer,IDisposable
    {
        /// <summary>
        /// Time accumulator sent to the shader as u_time and counter; kept below 200π by the wrap
        /// at the end of each render call and pushed forward by occasional random jumps.
        /// </summary>
        float counter;
        /// <summary>
        /// Separate time accumulator that only sets the quad's spin angle about the view axis.
        /// </summary>
        float counter2;


        #region Variables

        /// <summary>
        /// Base scale of the effect, set to 1 in the constructor; OnRenderFrame passes 0.85 of it
        /// as projectileSize.
        /// </summary>
        private float Size
        {
            get;
            set;
        }

        public IShaderProgram? ShaderTestVisual1
        {
            get;
            private set;
        }

        /// <summary>
        /// Vertical lift added to the quad's camera-relative position, 0.25 blocks from the
        /// constructor.
        /// </summary>
        private double PosOffsetY
        {
            get;
            set;
        }

        #endregion
        #region Events

        public event OnEntityShapeTesselationDelegate OnTesselation;

        #endregion
        public static string NAME
        {
            get;
        } = "ShapeEntityRendererSpellUltimateWeaponRM";


        #region Fields

        // The mesh reference that this renderer has for drawing purposes
        int cnt;
        /// <summary>
        /// Uploaded once in the constructor and drawn by both render helpers; Dispose frees it.
        /// </summary>
        MeshRef meshref;
        /// <summary>
        /// Scratch matrix reset to identity on every draw, so no transform carries over between
        /// frames.
        /// </summary>
        Matrixf matrixf;
        #endregion
        #region Explosion Variables

        private float SizeIncrease { get; set; }
        private float MaxSizeIncrease { get; set; }
        private float SizeIncreaseModifier { get; set; }

        #endregion
        /// <summary>
        /// Order of this renderer within the AfterBlit stage it registers for; with RenderRange
        /// these are the IRenderer members the engine reads.
        /// </summary>
        public double RenderOrder => 0.4;

        public int RenderRange => 999;
        public ShapeEntityRendererSpellUltimateWeaponRM(Entity entity, ICoreClientAPI api)
              : base(entity, api)
        {
            Size = 1.0f;
            PosOffsetY = 0.25f;
            capi = api;
            // Register this renderer
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, "ultimateweaponentityrenderer");

            // The quad becomes a GPU mesh here, so it stays allocated until Dispose frees meshref.
            MeshData quad = QuadMeshUtil.GetQuad();
            meshref = capi.Render.UploadMesh(quad);
            matrixf = new Matrixf();

            // LoadShaderVisual1 is hooked to ReloadShader here, so a reload runs it again. The
            // direct call fills ShaderTestVisual1 before the first frame.
            capi.Event.ReloadShader += LoadShaderVisual1;
            LoadShaderVisual1();

            // A shape reload marks the entity's shape modified so it is tesselated again; Dispose
            // detaches this same handler from the same entity.
            api.Event.ReloadShapes += entity.MarkShapeModified;
        }

        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();

            // TesselateShape with a callback returns early until this flag is set.
            loaded = true;
        }

        public override void TesselateShape()
        {
            base.TesselateShape();

        }

        public override void TesselateShape(Action<MeshData> onMeshDataReady, string[] overrideSelectiveElements = null)
        {
            // Before OnEntityLoaded nothing is built and onMeshDataReady is never invoked.
            if (!loaded) return;

            // Overrides win over the entity type's client shape, so a caller can swap the model
            // without touching the entity's properties.
            CompositeShape cshape = OverrideCompositeShape != null ? OverrideCompositeShape : entity.Properties.Client.Shape;
            Shape entityShape = OverrideEntityShape != null ? OverrideEntityShape : entity.Properties.Client.LoadedShapeForEntity;
            if (entityShape == null) return;

            // The entity may replace the shape through the ref parameter; whatever it leaves in
            // entityShape is what the worker tesselates.
            entity.OnTesselation(ref entityShape, cshape.Base.ToString());

            // Resolved on the calling thread, before the worker task reads it for the voxel
            // texture position.
            this.defaultTexSource = GetTextureSource();

            TyronThreadPool.QueueTask(() =>
            {
                MeshData meshdata;

                if (entity.Properties.Client.Shape.VoxelizeTexture)
                {
                    // Picks the texture variant: index 0 uses FirstTexture, any other index wraps
                    // through Alternates, e.g. index 5 with 3 alternates picks alts[2].
                    int index = entity.WatchedAttributes.GetInt("textureIndex", 0);
                    TextureAtlasPosition texPos = defaultTexSource["all"];
                    CompositeTexture[] alts = entity.Properties.Client.FirstTexture.Alternates;
                    CompositeTexture tex = index == 0 ? entity.Properties.Client.FirstTexture : alts[index % alts.Length];

                    meshdata = capi.Tesselator.VoxelizeTexture(tex, capi.EntityTextureAtlas.Size, texPos);

                    // Steps three floats at a time over x, y, z and moves every vertex of the
                    // voxelized mesh by -0.125, -0.5 and +0.0625 blocks.
                    for (int i = 0; i < meshdata.xyz.Length; i += 3)
                    {
                        meshdata.xyz[i + 0] -= 0.125f;
                        meshdata.xyz[i + 1] -= 0.5f;
                        meshdata.xyz[i + 2] += 0.0625f;
                    }
                }
                else
                {
                    try
                    {
                        // TexSource is this renderer, so texture lookups go through its own
                        // texture source; joint ids and damage-effect data are written into the
                        // mesh.
                        TesselationMetaData meta = new TesselationMetaData()
                        {
                            QuantityElements = cshape.QuantityElements,
                            SelectiveElements = overrideSelectiveElements != null ? overrideSelectiveElements : cshape.SelectiveElements,
                            TexSource = this,
                            WithJointIds = true,
                            WithDamageEffect = true,
                            TypeForLogging = "entity",
                            Rotation = new Vec3f(cshape.rotateX, cshape.rotateY, cshape.rotateZ)
                        };

                        capi.Tesselator.TesselateShape(meta, entityShape, out meshdata);
                        // The composite shape's offset is applied after tesselation, so it is not
                        // affected by the rotation in the metadata.
                        meshdata.Translate(cshape.offsetX, cshape.offsetY, cshape.offsetZ);                        
                    }
                    catch (Exception e)
                    {
                        capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.", entity.Code, entity.EntityId);
                        capi.World.Logger.Fatal(e);
                        // When tesselation fails, it returns before onMeshDataReady, so the entity
                        // keeps no new mesh; the worker's tesselator is still released.
                        capi.TesselatorManager.ThreadDispose();
                        return;
                    }
                }

                // The finished mesh reaches onMeshDataReady on the main thread, not the pool
                // thread, under the task name uploadentitymesh.
                capi.Event.EnqueueMainThreadTask(() => { onMeshDataReady(meshdata); }, "uploadentitymesh");
                // Releases the tesselator this pool thread used; the enqueue above only queues the
                // callback, so this runs before the mesh is handed over.
                capi.TesselatorManager.ThreadDispose();
            });
        }

        



        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Player position is the origin for both the quad's camera-relative placement and the
            // particle range test.
            EntityPos plrPos = capi.World.Player.Entity.Pos;
            var currentshader = capi.Render.CurrentActiveShader;
            // The active shader is stopped so the helper can bind its own program, and it is
            // started again with Use at the end of the frame.
            currentshader?.Stop();

            int a = 250;
            int r, g, b, innerR = 200, innerG = 200, innerB = 200;
            Vec3f outerColor = new Vec3f();
            Vec3f innerColor = new Vec3f();
            Vec3f innerHsv = new Vec3f();

            // Default tint is light grey; an entity code containing -lightning- makes it 255,192,0
            // and -frost- makes it 0,241,255. The frost test runs second, so a code with both gets
            // the frost colour.
            r = 200;
            g = 200;
            b = 200;
            if (entity.Code.Path.Contains("-lightning-") == true)
            {
                r = 255;
                g = 192;
                b = 0;
            }
            if (entity.Code.Path.Contains("-frost-") == true)
            {
                r = 0;
                g = 241;
                b = 255;
            }


            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 0, 0, 0), ref outerColor);
            // ToRGBVec3f scales each channel from 0–255 to 0–1, e.g. 241 becomes about 0.945;
            // innerColor is the colour passed to the shader.
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, r, g, b), ref innerColor);
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, innerR, innerG, innerB), ref innerHsv);
            // Draws the quad at 0.85 of Size; true makes the spin angle negative.
            RenderForTestVisual1(Size * 0.85f, innerColor, deltaTime, plrPos,true);


            #region particle logic

            // Offsets use the entity position plus half a block, measured against the player
            // position.
            float xdis = (float)(entity.Pos.XYZ.X + 0.5 - plrPos.X);

            float ydis = (float)(entity.Pos.XYZ.Y + 0.5 - plrPos.Y);
            float zdis = (float)(entity.Pos.XYZ.Z + 0.5 - plrPos.Z);

            // Squared distance is compared with 40² = 1600 to avoid a square root; e.g. offsets
            // 30, 20, 0 give 1300, inside range, so particles spawn.
            if (xdis * xdis + ydis * ydis + zdis * zdis < 40 * 40)
            {
                // Particle alpha is drawn from 80–127 each frame, since Next excludes its upper
                // bound.
                int alp = capi.World.Rand.Next(80, 128);
                // Min and max positions are equal, so particles start at the entity position and
                // spread only through the ±0.125 velocity range.
                Vec3d donutPlacement = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
                Vec3d donutPlacementMinMax = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
                // Tinted particles first, then white ones; each call uses life 5, no gravity and a
                // size of (0.0625 + random·0.25)/2, between 0.03125 and 0.15625.
                capi.World.SpawnParticles(
                    0.02f,
                    ColorUtil.ColorFromRgba(b, g, r, alp),
                    donutPlacement,
                    donutPlacementMinMax,
                    new Vec3f(-0.125f, -0.125f, -0.125f),
                    new Vec3f(0.125f, 0.125f, 0.125f),
                    5,
                    0f,
                    (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2
                    );
                capi.World.SpawnParticles(
                    0.03f,
                    ColorUtil.ColorFromRgba(255,255,255, alp),
                    donutPlacement,
                    donutPlacementMinMax,
                    new Vec3f(-0.125f, -0.125f, -0.125f),
                    new Vec3f(0.125f, 0.125f, 0.125f),
                    5,
                    0f,
                    (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2
                    );
            }



            #endregion


            if ((currentshader != null)) currentshader.Use();
        }
        /// <summary>
        /// Fills the shader's uniforms, builds a billboard matrix at the entity's camera-relative
        /// position, spins it about the view axis and draws the quad with depth writes off.
        /// </summary>
        private void RenderForTestVisual1(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            counter += deltaTime;
            counter2 += deltaTime;

            // About 1.2% of calls push counter ahead by up to 20 time units; at 60 frames a second
            // that is roughly 0.7 jumps per second.
            if (capi.World.Rand.NextDouble() < .012) counter += 20.0f * (float)capi.World.Rand.NextDouble();

            // The quad writes no depth while drawn; depth writes are switched back on at the end
            // of the method.
            capi.Render.GLDepthMask(false);
            ShaderTestVisual1.Use();

            // send data to the shader
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
            ShaderTestVisual1.Uniform("projectileSize", projectileSize);
            
            ShaderTestVisual1.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderTestVisual1.Uniform("u_time", counter);

            ShaderTestVisual1.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderTestVisual1.Uniform("fogMinIn", 0.0f);
            ShaderTestVisual1.Uniform("fogDensityIn", 0.0f);
            ShaderTestVisual1.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderTestVisual1.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            // The primary framebuffer's colour texture on unit 0 and its depth texture on unit 1
            // let the shader sample the scene already drawn.
            ShaderTestVisual1.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            ShaderTestVisual1.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            ShaderTestVisual1.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderTestVisual1.Uniform("counter", counter);
            // Oscillates between 10 and 30 with a period of 2400·2π ms, about 15 seconds of
            // in-world time.
            float counterSmooth = 20.0f + (float)VSMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10.0f;
            ShaderTestVisual1.Uniform("counterSmooth", counterSmooth);
            // Reciprocal screen size, e.g. 1920×1080 gives about 0.00052 by 0.00093.
            ShaderTestVisual1.Uniform("invFrameSize", new Vec2f(1.0f / width, 1.0f / height));
            int riftIndex = 0;
            // Cycles 0, 1, 2 across calls; riftIndex is sent as 0.
            cnt = (cnt + 1) % 3;

            matrixf.Identity();
            #region position and rotation calculations

            // Entity offset from the player; positions relative to the camera origin keep float
            // values small far from the world origin.
            float posX = (float)(this.entity.Pos.X - plrPos.X);
            float posY = (float)(this.entity.Pos.Y - plrPos.Y);
            float posZ = (float)(this.entity.Pos.Z - plrPos.Z);

            matrixf.Translate(posX,
                posY + PosOffsetY,
                posZ);

            // Pre-multiplies by the camera matrix whose origin is the player, bringing the
            // translation into view space.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            
            // Writing identity into the upper 3×3 drops the camera's rotation but keeps the
            // view-space translation, so the quad always faces the screen.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;

            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;

            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            // 1256.6371 is 400π. Wrapping there keeps the float bounded, and since the spin at
            // 0.075 rad per unit is then a whole number of turns, the motion shows no jump at the wrap.
            counter2 = VSMath.Mod(counter2 + deltaTime * 4, 1256.6371f);

            Random rand = capi.World.Rand;
            // counter2 gains deltaTime at the start and 4·deltaTime at the wrap, five times the
            // frame time per call, so the spin runs at 0.375 radians per second of frame time,
            // about Z only.
            Vec3d randomRotation = new Vec3d(0, 0, 0 + (counter2 * (0.075)));

            if (rotation == true)
            {
                randomRotation = new Vec3d(0, 0, 0 - (counter2 * (0.075)));
            }

            matrixf.RotateX((float)randomRotation.X);
            matrixf.RotateY((float)randomRotation.Y);
            matrixf.RotateZ((float)randomRotation.Z);

            // A scale of 1 leaves the quad at unit size; projectileSize reaches the shader
            // separately.
            float scale = 1.0f;
            matrixf.Scale(scale, scale, scale);

            ShaderTestVisual1.UniformMatrix("modelViewMatrix", matrixf.Values);
            
            #endregion
            ShaderTestVisual1.Uniform("worldPos", new Vec4f(posX, posY, posZ, 0));
            ShaderTestVisual1.Uniform("riftIndex", riftIndex);
            // Only the draw is skipped once the quad mesh is disposed; uniforms, counters and
            // depth state are still handled.
            if (!meshref.Disposed)
            {
                capi.Render.RenderMesh(meshref);
            }
            // Adds deltaTime again on top of the increment at the start, so counter advances by
            // twice the frame time between random jumps, then wraps at 200π.
            counter = VSMath.Mod(counter + deltaTime, 628.31854f);
            ShaderTestVisual1.Stop();

            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Same steps, shader and quad as RenderForTestVisual1; the spin is 0.1 radians per unit
        /// and counter2 wraps at 200π, which is 20π radians, ten whole turns, so the wrap shows no
        /// jump.
        /// </summary>
        private void RenderForTestVisual2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < .012) counter += 20.0f * (float)capi.World.Rand.NextDouble();

            capi.Render.GLDepthMask(false);
            ShaderTestVisual1.Use();

            // send data to the shader
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
            ShaderTestVisual1.Uniform("projectileSize", projectileSize);

            ShaderTestVisual1.Uniform("projectilePrimaryColor", rgbcolorVec);

            ShaderTestVisual1.Uniform("u_time", counter);

            ShaderTestVisual1.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderTestVisual1.Uniform("fogMinIn", 0.0f);
            ShaderTestVisual1.Uniform("fogDensityIn", 0.0f);
            ShaderTestVisual1.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderTestVisual1.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderTestVisual1.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            ShaderTestVisual1.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            ShaderTestVisual1.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            ShaderTestVisual1.Uniform("counter", counter);
            float counterSmooth = 20.0f + (float)VSMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10.0f;
            ShaderTestVisual1.Uniform("counterSmooth", counterSmooth);
            ShaderTestVisual1.Uniform("invFrameSize", new Vec2f(1.0f / width, 1.0f / height));
            int riftIndex = 0;
            cnt = (cnt + 1) % 3;

            matrixf.Identity();
            #region position and rotation calculations

            float posX = (float)(this.entity.Pos.X - plrPos.X);
            float posY = (float)(this.entity.Pos.Y - plrPos.Y);
            float posZ = (float)(this.entity.Pos.Z - plrPos.Z);

            matrixf.Translate(posX,
                posY + PosOffsetY,
                posZ);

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

            counter2 = VSMath.Mod(counter2 + deltaTime * 4, 628.31854f);

            Random rand = capi.World.Rand;
            Vec3d randomRotation = new Vec3d(0, 0, 0 + (counter2 * (0.1)));

            if (rotation == true)
            {
                randomRotation = new Vec3d(0, 0, 0 - (counter2 * (0.1)));
            }

            matrixf.RotateX((float)randomRotation.X);
            matrixf.RotateY((float)randomRotation.Y);
            matrixf.RotateZ((float)randomRotation.Z);

            float scale = 1.0f;
            matrixf.Scale(scale, scale, scale);

            ShaderTestVisual1.UniformMatrix("modelViewMatrix", matrixf.Values);

            #endregion
            ShaderTestVisual1.Uniform("worldPos", new Vec4f(posX, posY, posZ, 0));
            ShaderTestVisual1.Uniform("riftIndex", riftIndex);
            if (!meshref.Disposed)
            {
                capi.Render.RenderMesh(meshref);
            }
            counter = VSMath.Mod(counter + deltaTime, 628.31854f);
            ShaderTestVisual1.Stop();

            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Removes both event handlers before base cleanup; the renderer is unregistered and the
        /// quad mesh freed only when meshref is set.
        /// </summary>
        public override void Dispose()
        {
            capi.Event.ReloadShader -= LoadShaderVisual1;
            capi.Event.ReloadShapes -= entity.MarkShapeModified;
            base.Dispose();

            MeshRef mr = meshref;
            if (mr == null) return;

            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            mr.Dispose();
        }

        // For compat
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
        /// Maps a 0–255 channel onto 0–maxValue, e.g. 128 with maxValue 1 gives about 0.502.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            return (float)((rgbValue / 255.0f) * maxValue);
        }
    }
}
