/*
 * Renders a summoned spell weapon entity on the client in two ways: the regular entity mesh
 * through the inherited renderer, and an extra glow pass that this object registers for the
 * AfterBlit stage. TesselateShape builds the mesh on a thread-pool worker and hands it back to the
 * main thread for upload, but only after OnEntityLoaded has set the loaded flag. Each AfterBlit
 * frame, OnRenderFrame picks a color from the entity's second code part. For the ultimate weapon
 * variants it draws a camera-facing spinning quad with a shared shader, and it spawns sparkle
 * particles while the player is within 40 blocks. The time counters and the matrix are instance
 * fields, so each renderer keeps its own animation phase across frames. Dispose must run to undo
 * the renderer and ReloadShapes registrations made in the constructor.
 */
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using System;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer
{
    /// <summary>
    /// This is a nearly exact copy of the ShapeEntityRenderer class with small tweaks so
    /// certain entities that have been initialized on the server are rendered correctly on
    /// the client.
    /// </summary>
    public class ShapeEntityRendererSpellSummonedObjectRM : EntityShapeRenderer, IRenderer
    {
        /// <summary>
        /// Scales the glow quad: OnRenderFrame passes Size * 0.85, which is 0.85 with the
        /// constructor's value of 1.
        /// </summary>
        private float Size { get; set; }
        /// <summary>
        /// Vertical lift of the glow quad above the entity position, added only to the matrix
        /// translation and not to the worldPos uniform.
        /// </summary>
        private double PosOffsetY { get; set; }
        /// <summary>
        /// Name used when registering this object with the AfterBlit render stage.
        /// </summary>
        public static string NAME { get; } = "ShapeEntityRendererSpellSummonedObjectRM";
        /// <summary>
        /// Shader time for u_time and counter. It gains deltaTime twice per draw, may jump forward
        /// at random, and is wrapped to the range 0 to 200π.
        /// </summary>
        private float counter;
        /// <summary>
        /// Drives the quad's spin angle. It gains deltaTime plus 4 × deltaTime per draw, which is 5
        /// per second, and is wrapped to the range 0 to 200π.
        /// </summary>
        private float counter2;

        /// <summary>
        /// Created and initialized with InitEntityParticles for every renderer instance.
        /// </summary>
        public ParticleSystemRM ParticlesRM;

        /// <summary>
        /// Tracks the AfterBlit registration so UnregisterRenderer removes it at most once, even if
        /// Dispose runs twice.
        /// </summary>
        bool rendererRegistered;

        /// <summary>
        /// Allocated once and reset with Identity on every draw, so one frame's quad transform
        /// never carries into the next.
        /// </summary>
        private Matrixf matrixf;
        private float SizeIncrease { get; set; }
        private float MaxSizeIncrease { get; set; }
        private float SizeIncreaseModifier { get; set; }

        /// <summary>
        /// Cycles through 0, 1 and 2, advancing once per glow draw.
        /// </summary>
        private int cnt;
        /// <summary>
        /// The quad mesh and shader come from the shader registry and are shared by all instances.
        /// Either may be null until the registry has built them, which both draw methods check
        /// before drawing.
        /// </summary>
        private MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
        private IShaderProgram ShaderEntitySpellSummonedObject1 => ModSystemShaderRegistryRM.ShaderEntitySpellSummonedObject1;

        public double RenderOrder => 0.4; // slightly in front of Entities(0.5) because the glow from projectile appears behind sometimes
        public int RenderRange => 100;

        /// <summary>
        /// Registers this object as an extra AfterBlit renderer alongside the inherited entity
        /// rendering, so each frame draws both the mesh and the glow. Every registration made here
        /// is paired with a removal in Dispose.
        /// </summary>
        public ShapeEntityRendererSpellSummonedObjectRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            this.capi = api;
            matrixf = new Matrixf();
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
            rendererRegistered = true;

            // A shape reload marks this entity's shape as modified; Dispose detaches the same
            // handler.
            api.Event.ReloadShapes += entity.MarkShapeModified;

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            this.Size = 1.0f;
            this.PosOffsetY = 0.25;
        }
        /// <summary>
        /// TesselateShape does nothing until this sets loaded, so a mesh is only built for an
        /// entity that has finished loading.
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

        /// <summary>
        /// Builds the entity mesh on a worker thread and reports it through onMeshDataReady on the
        /// main thread. The shape, texture source and selective elements are read before queuing,
        /// so the worker uses the values current at call time.
        /// </summary>
        public override void TesselateShape(Action<MeshData> onMeshDataReady, string[] overrideSelectiveElements = null)
        {
            if (!loaded) return;

            // An override shape wins over the entity type's shape. With no loaded shape the call
            // ends without producing a mesh or a callback.
            CompositeShape compositeShape = OverrideCompositeShape != null ? OverrideCompositeShape : entity.Properties.Client.Shape;
            Shape entityShape = OverrideEntityShape != null ? OverrideEntityShape : entity.Properties.Client.LoadedShapeForEntity;
            if (entityShape == null) return;

            // Lets the entity adjust the shape before tesselation; through the ref it may replace
            // the shape object itself.
            entity.OnTesselation(ref entityShape, compositeShape.Base.ToString());

            defaultTexSource = GetTextureSource();

            // An explicit argument takes precedence over the OverrideSelectiveElements property.
            string[] ovse = overrideSelectiveElements ?? OverrideSelectiveElements;

            TyronThreadPool.QueueTask(() =>
            {
                MeshData meshdata;
                // Voxelized textures are turned straight into a mesh instead of tesselating the
                // shape.
                if (entity.Properties.Client.Shape.VoxelizeTexture)
                {
                    int index = entity.WatchedAttributes.GetInt("textureIndex");
                    TextureAtlasPosition texpos = defaultTexSource["all"];
                    CompositeTexture ctex = entity.Properties.Client.FirstTexture;
                    CompositeTexture[] alts = ctex.Alternates;
                    // Texture index 0 picks the first texture; any other value wraps into the
                    // alternates. For example, index 5 with three alternates gives alts[2].
                    CompositeTexture tex = index == 0 ? ctex : alts[index % alts.Length];
                    meshdata = capi.Tesselator.VoxelizeTexture(tex, capi.EntityTextureAtlas.Size, texpos);

                    // Vertices are stored as x, y, z triples; each one is shifted by (-0.125,
                    // -0.5, +0.0625) to place the voxelized mesh.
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
                        // Joint ids and the damage effect are requested, and this renderer serves
                        // as the texture source for the shape's texture codes.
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

                        capi.Tesselator.TesselateShape(meta, entityShape, out meshdata);
                        // The composite shape's offset is applied after tesselation, so it moves
                        // the already rotated mesh.
                        meshdata.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);
                    }
                    catch (Exception e)
                    {
                        capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.", entity.Code, entity.EntityId);
                        capi.World.Logger.Fatal(e);
                        capi.TesselatorManager.ThreadDispose();
                        return;
                    }
                }

                // Mesh upload and the entity callback must run on the main thread, so they are
                // queued there rather than run on the worker.
                capi.Event.EnqueueMainThreadTask(() =>
                {
                    onMeshDataReady(meshdata);
                    entity.OnTesselated();
                }, "uploadentitymesh");

                // Releases this worker thread's tesselator resources once the mesh has been handed
                // off.
                capi.TesselatorManager.ThreadDispose();
            }, "EntityShapeRenderer.TesselateShape");
        }

        /// <summary>
        /// Runs every AfterBlit frame for this entity. Any shader already active is stopped first
        /// and restarted at the end, so the glow pass can use its own shader without leaving the
        /// stage's shader state changed.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

            IShaderProgram currActiveShader = capi.Render.CurrentActiveShader;
            if (currActiveShader != null)
            {
                currActiveShader.Stop();
            }

            // holds the current alpha color opacity
            int alphacolor = 250;
            // The gray defaults of 200 stay in force for code parts that match none of the checks
            // below.
            int fr = 200;
            int fg = 200;
            int fb = 200;

            int verylightred = 200;
            int verylightgreen = 200;
            int verylightblue = 200;

            Vec3f pulsingcolor10 = new Vec3f();
            Vec3f basecolor10 = new Vec3f();
            Vec3f verylightcolor10 = new Vec3f();

            // Each weapon variant sets the base color, and the elemental and ultimate variants of
            // one element share a color. The checks are independent ifs, so a later match would
            // overwrite an earlier one.
            if (this.entity.FirstCodePart(1).Equals("elementalweaponfire"))
            {
                fr = 200;
                fg = 0;
                fb = 0;
            }

            if (this.entity.FirstCodePart(1).Equals("elementalweaponwater"))
            {
                fr = 0;
                fg = 134;
                fb = 255;
            }

            if (this.entity.FirstCodePart(1).Equals("elementalweaponwind"))
            {
                fr = 255;
                fg = 255;
                fb = 255;
            }

            if (this.entity.FirstCodePart(1).Equals("elementalweaponearth"))
            {
                fr = 180;
                fg = 95;
                fb = 6;
            }

            if (this.entity.FirstCodePart(1).Equals("elementalweaponlightning"))
            {
                fr = 255;
                fg = 192;
                fb = 0;
            }

            if (this.entity.FirstCodePart(1).Equals("elementalweaponfrost"))
            {
                fr = 0;
                fg = 230;
                fb = 255;
            }

            if (this.entity.FirstCodePart(1).Equals("elementalweaponnature"))
            {
                fr = 77;
                fg = 255;
                fb = 0;
            }

            if (this.entity.FirstCodePart(1).Equals("elementalweaponarcane"))
            {
                fr = 184;
                fg = 0;
                fb = 239;
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponfire"))
            {
                fr = 200;
                fg = 0;
                fb = 0;
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponwater"))
            {
                fr = 0;
                fg = 134;
                fb = 255;
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponwind"))
            {
                fr = 255;
                fg = 255;
                fb = 255;
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponearth"))
            {
                fr = 180;
                fg = 95;
                fb = 6;
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponlightning"))
            {
                fr = 255;
                fg = 192;
                fb = 0;
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponfrost"))
            {
                fr = 0;
                fg = 230;
                fb = 255;
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponnature"))
            {
                fr = 77;
                fg = 255;
                fb = 0;
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponarcane"))
            {
                fr = 184;
                fg = 0;
                fb = 239;
            }


            // Packs each color with the fixed alpha and unpacks it into a float vector suitable
            // for a shader uniform; only the base color is passed on below.
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alphacolor, 0, 0, 0), ref pulsingcolor10);
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alphacolor, fr, fg, fb), ref basecolor10);
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alphacolor, verylightred, verylightgreen, verylightblue), ref verylightcolor10);

            // Only the ultimate weapon variants get the glow quad, drawn at Size × 0.85 = 0.85
            // with the rotation flag set. Elemental variants get only the sparkles.
            if (this.entity.FirstCodePart(1).Equals("ultimateweaponfire"))
            {
                this.RenderEntitySpellSummonedObject1(this.Size * 0.85f, basecolor10, deltaTime, plrPos, true);
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponwater"))
            {
                this.RenderEntitySpellSummonedObject1(this.Size * 0.85f, basecolor10, deltaTime, plrPos, true);
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponwind"))
            {
                this.RenderEntitySpellSummonedObject1(this.Size * 0.85f, basecolor10, deltaTime, plrPos, true);
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponearth"))
            {
                this.RenderEntitySpellSummonedObject1(this.Size * 0.85f, basecolor10, deltaTime, plrPos, true);
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponlightning"))
            {
                this.RenderEntitySpellSummonedObject1(this.Size * 0.85f, basecolor10, deltaTime, plrPos, true);
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponfrost"))
            {
                this.RenderEntitySpellSummonedObject1(this.Size * 0.85f, basecolor10, deltaTime, plrPos, true);
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponnature"))
            {
                this.RenderEntitySpellSummonedObject1(this.Size * 0.85f, basecolor10, deltaTime, plrPos, true);
            }

            if (this.entity.FirstCodePart(1).Equals("ultimateweaponarcane"))
            {
                this.RenderEntitySpellSummonedObject1(this.Size * 0.85f, basecolor10, deltaTime, plrPos, true);
            }


            // Adds 0.5 to the entity position on each axis and compares squared distances, so no
            // square root is needed. Within 40 blocks means a value under 1600; for example,
            // offsets of (30, 20, 10) give 1400 and particles spawn.
            float diffx = (float)(this.entity.Pos.XYZ.X + 0.5 - plrPos.X);
            float diffy = (float)(this.entity.Pos.XYZ.Y + 0.5 - plrPos.Y);
            float diffz = (float)(this.entity.Pos.XYZ.Z + 0.5 - plrPos.Z);

            if (diffx * diffx + diffy * diffy + diffz * diffz < 40 * 40)
            {
                // Alpha ranges from 80 to 127, because the upper bound of Next is exclusive.
                int alpha = capi.World.Rand.Next(80, 128);
                // The minimum and maximum positions are the same point, so particles start exactly
                // at the entity position.
                Vec3d minpos = new Vec3d(this.entity.Pos.XYZ.X, this.entity.Pos.XYZ.Y, this.entity.Pos.XYZ.Z);
                Vec3d maxpos = new Vec3d(this.entity.Pos.XYZ.X, this.entity.Pos.XYZ.Y, this.entity.Pos.XYZ.Z);

                // The first call uses the element's components and the second plain white. Both
                // use velocities within ±0.125 per axis, no gravity effect and a size between
                // 0.03125 and 0.15625.
                capi.World.SpawnParticles(
                0.02f, // probability
                ColorUtil.ColorFromRgba(fb, fg, fr, alpha), // color
                minpos,
                maxpos,
                new Vec3f(-0.125f, -0.125f, -0.125f),
                new Vec3f(0.125f, 0.125f, 0.125f),
                5, // life length
                0.0f,
                (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f
                );

                capi.World.SpawnParticles(
                0.03f, // probability
                ColorUtil.ColorFromRgba(255, 255, 255, alpha), // color
                minpos,
                maxpos,
                new Vec3f(-0.125f, -0.125f, -0.125f),
                new Vec3f(0.125f, 0.125f, 0.125f),
                5, // life length
                0.0f,
                (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f
                );
            }

            // Only a shader that was active on entry is restarted.
            if (currActiveShader == null)
            {
                return;
            }

            currActiveShader.Use();
        }

        /// <summary>
        /// Undoes both registrations made in the constructor before the base cleanup runs.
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
        /// Draws the shared quad with the glow shader as a camera-facing billboard at the entity,
        /// spinning within the screen plane. If the registry has no shader or mesh yet, the frame
        /// is skipped and the counters stay unchanged.
        /// </summary>
        private void RenderEntitySpellSummonedObject1(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            var entityShader = this.ShaderEntitySpellSummonedObject1;
            MeshRef quadRef = this.MeshRef;

            if (entityShader == null || quadRef == null)
            {
                return;
            }

            counter += deltaTime;
            counter2 += deltaTime;

            // On about 1.2% of calls, the shader time jumps ahead by up to 20, which gives
            // irregular changes in the animation.
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            // Depth writes are off while the quad is drawn, so it leaves the depth buffer
            // untouched; they are turned back on after Stop.
            capi.Render.GLDepthMask(false);

            entityShader.Use();

            // Setup all shader‐wide uniforms once:
            int screenW = capi.Render.FrameWidth;
            int screenH = capi.Render.FrameHeight;

            // colors
            entityShader.Uniform("projectileSize", projectileSize);
            entityShader.Uniform("projectilePrimaryColor", rgbcolorVec);
            entityShader.Uniform("u_time", counter);

            // fog colors
            entityShader.Uniform("rgbaFogIn", capi.Render.FogColor);
            entityShader.Uniform("fogMinIn", 0.0f);
            entityShader.Uniform("fogDensityIn", 0.0f);
            entityShader.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            entityShader.Uniform("rgbaLightIn", new Vec4f(1.0f, 1.0f, 1.0f, 1.0f));

            // framebuffers = color and bloom
            entityShader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            entityShader.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);

            // matrix = pass projection and view matrices
            entityShader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            // time counters
            entityShader.Uniform("counter", counter);

            // Oscillates between 10 and 30 over a period of 2π × 2400 ms, about 15 seconds. It is
            // driven by in-world time, not frame time.
            float counterSmooth = 20 + (float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 2400.0) * 10;
            entityShader.Uniform("counterSmooth", counterSmooth);

            // A 1920×1080 frame, for example, gives about (0.000521, 0.000926).
            entityShader.Uniform("invFrameSize", new Vec2f(1.0f / screenW, 1.0f / screenH));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            // The camera matrix used below is origin-relative, so the entity is placed by its
            // offset from the player rather than by world coordinates.
            float diffx = (float)(this.entity.Pos.X - plrPos.X);
            float diffy = (float)(this.entity.Pos.Y - plrPos.Y);
            float diffz = (float)(this.entity.Pos.Z - plrPos.Z);

            matrixf.Translate(diffx, diffy + this.PosOffsetY, diffz);
            // Puts the camera matrix in front of the translation, giving a model-view matrix for
            // the entity's offset.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Overwriting the upper-left 3×3 with identity removes the camera's rotation but keeps
            // the translation, so the quad always faces the camera. The spin below then turns it
            // within the screen plane.
            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            // counter2 gains 4 × deltaTime here on top of the earlier deltaTime, then wraps at
            // 400π, a whole number of turns at 0.075. At 60 fps that is about 0.083 per frame, or 5 per second.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 200);

            Random rnd = capi.World.Rand;
            // The spin angle is counter2 × 0.075 radians, about 0.375 radians per second; a true
            // rotation flag spins the other way.
            Vec3d eulerp = new Vec3d(0.0f, 0.0f, 0 + (counter2 * 0.075f));

            if (rotation)
            {
                eulerp = new Vec3d(0.0f, 0.0f, 0 - (counter2 * 0.075f));
            }

            matrixf.RotateX((float)eulerp.X);
            matrixf.RotateY((float)eulerp.Y);
            matrixf.RotateZ((float)eulerp.Z);

            float size = 1.0f;

            // A scale of 1 leaves the matrix unchanged; the quad size reaches the shader only
            // through projectileSize.
            matrixf.Scale(size, size, size);
            entityShader.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            // worldPos carries the player-relative offset without PosOffsetY, unlike the matrix.
            entityShader.Uniform("worldPos", new Vec4f(diffx, diffy, diffz, 0));
            entityShader.Uniform("riftIndex", riftIndex);
            capi.Render.RenderMesh(quadRef);

            // The second advance of counter this draw, wrapped at 200π like counter2.
            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100);

            entityShader.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Same glow pass as RenderEntitySpellSummonedObject1, with the same shader, quad and
        /// uniforms. The only difference is a faster spin of counter2 × 0.1 radians, about 0.5
        /// radians per second.
        /// </summary>
        private void RenderEntitySpellSummonedObject2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            var entityShader = this.ShaderEntitySpellSummonedObject1;
            MeshRef quadRef = this.MeshRef;

            if (entityShader == null || quadRef == null)
            {
                return;
            }

            counter += deltaTime;
            counter2 += deltaTime;

            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);

            entityShader.Use();

            // Setup all shader‐wide uniforms once:
            int screenW = capi.Render.FrameWidth;
            int screenH = capi.Render.FrameHeight;

            // colors
            entityShader.Uniform("projectileSize", projectileSize);
            entityShader.Uniform("projectilePrimaryColor", rgbcolorVec);
            entityShader.Uniform("u_time", counter);

            // fog colors
            entityShader.Uniform("rgbaFogIn", capi.Render.FogColor);
            entityShader.Uniform("fogMinIn", 0.0f);
            entityShader.Uniform("fogDensityIn", 0.0f);
            entityShader.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            entityShader.Uniform("rgbaLightIn", new Vec4f(1.0f, 1.0f, 1.0f, 1.0f));

            // framebuffers = color and bloom
            entityShader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            entityShader.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);

            // matrix = pass projection and view matrices
            entityShader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            // time counters
            entityShader.Uniform("counter", counter);

            float counterSmooth = 20 + (float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 2400.0) * 10;
            entityShader.Uniform("counterSmooth", counterSmooth);

            entityShader.Uniform("invFrameSize", new Vec2f(1.0f / screenW, 1.0f / screenH));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            float diffx = (float)(this.entity.Pos.X - plrPos.X);
            float diffy = (float)(this.entity.Pos.Y - plrPos.Y);
            float diffz = (float)(this.entity.Pos.Z - plrPos.Z);

            matrixf.Translate(diffx, diffy + this.PosOffsetY, diffz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // As in the first variant, this removes the camera rotation and keeps the translation,
            // so the quad faces the camera.
            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100);

            Random rnd = capi.World.Rand;
            Vec3d eulerp = new Vec3d(0.0f, 0.0f, 0 + (counter2 * 0.1f));

            if (rotation)
            {
                eulerp = new Vec3d(0.0f, 0.0f, 0 - (counter2 * 0.1f));
            }

            matrixf.RotateX((float)eulerp.X);
            matrixf.RotateY((float)eulerp.Y);
            matrixf.RotateZ((float)eulerp.Z);

            float size = 1.0f;

            matrixf.Scale(size, size, size);
            entityShader.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            entityShader.Uniform("worldPos", new Vec4f(diffx, diffy, diffz, 0));
            entityShader.Uniform("riftIndex", riftIndex);
            capi.Render.RenderMesh(quadRef);

            counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100);

            entityShader.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Guarded by rendererRegistered, so a second call does nothing.
        /// </summary>
        private void UnregisterRenderer()
        {
            if (!rendererRegistered) return;
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            rendererRegistered = false;
        }

        /// <summary>
        /// Scales a 0–255 channel into the range 0 to maxValue; for example, 128 with maxValue 1
        /// gives about 0.502.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            return (float)(rgbValue / 255.0f * maxValue);
        }
    }
}
