/*
 * Draws a camera-facing, shader-driven quad and spawns coloured particles for a summoned spell
 * entity, on top of the usual entity shape rendering. The constructor uploads one quad mesh, loads
 * ShaderTestVisual1 and registers the object as an AfterBlit renderer, so the engine calls
 * OnRenderFrame for it; Dispose undoes those registrations and frees the quad. OnRenderFrame picks
 * a colour from the second part of the entity code and hands it to RenderForTestVisual1 for
 * ultimateweapon codes. It also spawns particles when the player is near. The counter and counter2
 * fields carry animation time between frames. TesselateShape builds the entity mesh on a worker
 * thread and passes it back on the main thread.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;


namespace dravolor.src.client.renderer
{
    public partial class ShapeEntityRendererSpellSummonedObjectRM : EntityShapeRenderer, IRenderer, IDisposable
    {
        /// <summary>
        /// Shader time value: advanced by deltaTime twice per render call, bumped at random, and
        /// wrapped at 200π; sent to the shader as both u_time and counter.
        /// </summary>
        private float counter = 0;
        /// <summary>
        /// Spin timer for the quad's Z rotation, shared by both render methods, each of which wraps
        /// it at its own period.
        /// </summary>
        private float counter2 = 0;
        /// <summary>
        /// Cycles 0, 1, 2 on each render call.
        /// </summary>
        private int cnt = 0;


        public event OnEntityShapeTesselationDelegate OnTesselation;
        /// <summary>
        /// Sort key of this renderer among the others registered in the AfterBlit stage.
        /// </summary>
        public double RenderOrder
        {
            get
            {
                return 0.4;
            }
        }
        public int RenderRange
        {
            get
            {
                return 999;
            }
        }


        /// <summary>
        /// The single quad uploaded in the constructor; drawn by the render methods and released in
        /// Dispose.
        /// </summary>
        private MeshRef meshref;

        
        /// <summary>
        /// Reused for each frame's model-view matrix; reset with Identity before every build.
        /// </summary>
        Matrixf matrixf;
        public static string NAME { get; } = "ShapeEntityRendererSpellSummonedObjectRM";
        /// <summary>
        /// Base size; OnRenderFrame passes 0.85 times this to the shader as projectileSize.
        /// </summary>
        private float Size { get; set; } = 1.0f;
        /// <summary>
        /// Assigned by LoadShaderVisual1 and used by both render methods.
        /// </summary>
        public IShaderProgram ShaderTestVisual1 { get; private set; }
        /// <summary>
        /// Added to the vertical offset so the quad sits 0.25 blocks above the entity's position.
        /// </summary>
        private double PosOffsetY { get; set; } = 0.25;
        
        private float SizeIncrease {get; set; }
        private float MaxSizeIncrease {get; set; }
        private float SizeIncreaseModifier {get; set; }


        public ShapeEntityRendererSpellSummonedObjectRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            this.capi = api;

            // OnRenderFrame runs in the AfterBlit stage, and the render methods sample the primary
            // frame buffer's colour and depth textures there.
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, "ultimateweaponentityrenderer");

            // One quad is enough because the model-view matrix later strips the camera rotation,
            // turning it into a billboard.
            MeshData prefab = QuadMeshUtil.GetQuad();
            meshref = capi.Render.UploadMesh(prefab);
            matrixf = new Matrixf();

            // The shader is loaded now and again on every shader reload, so ShaderTestVisual1 is
            // set before the first frame and replaced after reloads.
            capi.Event.ReloadShader += LoadShaderVisual1; //Shader reload event
            LoadShaderVisual1(); //First time shader loading

            // Shape reloads mark the entity shape as modified so its mesh is rebuilt.
            api.Event.ReloadShapes += entity.MarkShapeModified;
        }

        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();
            // TesselateShape does nothing until this flag is set.
            loaded = true;
        }

         public override void TesselateShape()
        {
            base.TesselateShape();
        }

         /// <summary>
         /// Builds the entity mesh off the main thread and passes it to onMeshDataReady back on the
         /// main thread; if the entity is not loaded yet or has no shape, the callback is never
         /// called.
         /// </summary>
         public override void TesselateShape(Action<MeshData> onMeshDataReady, string[] overrideSelectiveElements = null)
        {
            if (!loaded)
            {
                return;
            }

            // Override shapes, when set, take precedence over the entity type's client shape.
            var compositeShape = OverrideCompositeShape != null ? OverrideCompositeShape : entity.Properties.Client.Shape;

            var entityShape = OverrideEntityShape != null ? OverrideEntityShape : entity.Properties.Client.LoadedShapeForEntity;

            if (entityShape == null) return;
            
            // Lets the entity adjust the shape, passed by ref, before it is tesselated.
            entity.OnTesselation(ref entityShape, compositeShape.Base.ToString());

            // Fetched here on the main thread before the worker task starts; the voxelize path
            // reads its "all" texture position.
            defaultTexSource = GetTextureSource();

            TyronThreadPool.QueueTask(() =>
            {
                MeshData meshdata;
                if (entity.Properties.Client.Shape.VoxelizeTexture)
                {
                    // Index 0 picks FirstTexture; any other value picks an alternate by modulo,
                    // e.g. index 5 with 3 alternates uses Alternates[2].
                    int index = entity.WatchedAttributes.GetInt("textureIndex", 0);

                    TextureAtlasPosition texPos = defaultTexSource["all"];

                    var variants = entity.Properties.Client.FirstTexture.Alternates;
                    var cTex = index == 0 ? entity.Properties.Client.FirstTexture : variants[index % variants.Length];

                    meshdata = this.capi.Tesselator.VoxelizeTexture(
                        cTex,
                        this.capi.EntityTextureAtlas.Size,
                        texPos
                    );

                    // Shifts every vertex, stored as x,y,z triples, by -0.125, -0.5 and +0.0625
                    // blocks on the three axes.
                    for (int i = 0; i < meshdata.xyz.Length; i += 3)
                    {
                        meshdata.xyz[i + 0] -= 0.125f;
                        meshdata.xyz[i + 1] -= 0.5f;
                        meshdata.xyz[i + 2] += 0.0625f;
                    }
                } else
                {
                    try
                    {
                        // TexSource = this makes the renderer itself resolve the shape's textures;
                        // joint ids and damage effect data are included in the mesh.
                        var tesselationMetaData = new TesselationMetaData
                        {
                            QuantityElements = compositeShape.QuantityElements,
                            SelectiveElements = overrideSelectiveElements != null ? overrideSelectiveElements : compositeShape.SelectiveElements,
                            TexSource = this,
                            WithJointIds = true,
                            WithDamageEffect = true,
                            TypeForLogging = "entity",
                            Rotation = new Vec3f(compositeShape.rotateX, compositeShape.rotateY, compositeShape.rotateZ)
                        };

                        this.capi.Tesselator.TesselateShape(tesselationMetaData, entityShape, out meshdata);
                        // Applies the composite shape's offset after tesselation.
                        meshdata.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);
                    }
                    catch (Exception e)
                    {
                        this.capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.", entity.Code, this.entity.EntityId);
                        this.capi.World.Logger.Fatal(e);
                        // Releases this worker thread's tesselator state before leaving;
                        // onMeshDataReady is not called, so no mesh is uploaded for this attempt.
                        this.capi.TesselatorManager.ThreadDispose();
                        return;
                    }
                }
                // The callback is queued to the main thread, where GL uploads must happen; the
                // thread's tesselator state is released afterwards.
                this.capi.Event.EnqueueMainThreadTask(() => onMeshDataReady(meshdata), "uploadentitymesh");
                this.capi.TesselatorManager.ThreadDispose();
            });
        }

        /// <summary>
        /// Swaps out whichever shader is active, draws the effect, spawns particles, then rebinds
        /// that shader so later renderers in the stage find it bound as before.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            EntityPos plrPos = capi.World.Player.Entity.Pos;

            IShaderProgram curShader = capi.Render.CurrentActiveShader;
            curShader?.Stop();
            // Default colour is grey 200,200,200 with alpha 250; a matching code part below
            // replaces R, G and B.
            var Alpha = 250;
            var R = 200;
            var G = 200;
            var B = 200;
            // The secondary channels stay at 200, so colorSecondary is a fixed grey.
            var RGBEcolor = 200;
            var RGBFcolor = 200;
            var RGBGcolor = 200;

            Vec3f colorBlack = new Vec3f();
            Vec3f colorPrimary = new Vec3f();
            Vec3f colorSecondary = new Vec3f();

            // Each check compares against a different string, so at most one block sets the
            // colour; elemental and ultimate codes of the same element share a colour.
            if(entity.FirstCodePart(1).Equals("elementalweaponfire"))
            {
                R = 200;
                G = 000;
                B = 000;
            }
            if(entity.FirstCodePart(1).Equals("elementalweaponwater"))
            {
                R = 0;
                G = 134;
                B = 255;
            }
            if(entity.FirstCodePart(1).Equals("elementalweaponwind"))
            {
                R = 255;
                G = 255;
                B = 255;
            }
            if(entity.FirstCodePart(1).Equals("elementalweaponearth"))
            {
                R = 180;
                G = 95;
                B = 6;
            }
            if(entity.FirstCodePart(1).Equals("elementalweaponlightning"))
            {
                R = 255;
                G = 192;
                B = 0;
            }
            if(entity.FirstCodePart(1).Equals("elementalweaponfrost"))
            {
                R = 0;
                G = 230;
                B = 255;
            }
            if(entity.FirstCodePart(1).Equals("elementalweaponnature"))
            {
                R = 77;
                G = 255;
                B = 0;
            }
            if(entity.FirstCodePart(1).Equals("elementalweaponarcane"))
            {
                R = 184;
                G = 0;
                B = 239;
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponfire"))
            {
                R = 200;
                G = 000;
                B = 000;
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponwater"))
            {
                R = 0;
                G = 134;
                B = 255;
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponwind"))
            {
                R = 255;
                G = 255;
                B = 255;
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponearth"))
            {
                R = 180;
                G = 95;
                B = 6;
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponlightning"))
            {
                R = 255;
                G = 192;
                B = 0;
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponfrost"))
            {
                R = 0;
                G = 230;
                B = 255;
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponnature"))
            {
                R = 77;
                G = 255;
                B = 0;
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponarcane"))
            {
                R = 184;
                G = 0;
                B = 239;
            }

            // ToRgba packs alpha and the three channels into one int, which ToRGBVec3f turns into
            // a float vector for the shader.
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(Alpha, 0, 0, 0), ref colorBlack);
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(Alpha, R, G, B), ref colorPrimary);
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(Alpha, RGBGcolor, RGBFcolor, RGBEcolor), ref colorSecondary);

            // Only ultimateweapon codes draw the shader quad, each at 0.85 times Size with
            // rotation set; elemental codes get particles only.
            if(entity.FirstCodePart(1).Equals("ultimateweaponfire"))
            {
                RenderForTestVisual1(Size * 0.85f, colorPrimary, deltaTime, plrPos, true);
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponwater"))
            {
                RenderForTestVisual1(Size * 0.85f, colorPrimary, deltaTime, plrPos, true);
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponwind"))
            {
                RenderForTestVisual1(Size * 0.85f, colorPrimary, deltaTime, plrPos, true);
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponearth"))
            {
                RenderForTestVisual1(Size * 0.85f, colorPrimary, deltaTime, plrPos, true);
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponlightning"))
            {
                RenderForTestVisual1(Size * 0.85f, colorPrimary, deltaTime, plrPos, true);
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponfrost"))
            {
                RenderForTestVisual1(Size * 0.85f, colorPrimary, deltaTime, plrPos, true);
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponnature"))
            {
                RenderForTestVisual1(Size * 0.85f, colorPrimary, deltaTime, plrPos, true);
            }
            if(entity.FirstCodePart(1).Equals("ultimateweaponarcane"))
            {
                RenderForTestVisual1(Size * 0.85f, colorPrimary, deltaTime, plrPos, true);
            }

            //Create flame type particles
            float dx = (float)(entity.Pos.XYZ.X + 0.5 - plrPos.X);
            float pdy = (float)(entity.Pos.XYZ.Y + 0.5 - plrPos.Y);
            float dz = (float)(entity.Pos.XYZ.Z + 0.5 - plrPos.Z);

            // Particles spawn only while the entity's block centre (position + 0.5) is within 40
            // blocks of the player; squared distance is compared with 1600 to avoid a square root.
            if (((dx * dx) + (pdy * pdy) + (dz * dz)) < 40 * 40)
            {
                // Random value from 80 to 127, passed as the fourth colour argument.
                int grey = capi.World.Rand.Next(80, 128);

                Vec3d pos = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
                // Minimum and maximum spawn positions are the same point, so particles start
                // exactly at the entity.
                Vec3d minPos = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
                
                // Two quad particle sets: one in the element colour, with channels passed in B, G,
                // R order, and one white. Each has velocity up to 1/8 per axis, life 5, no gravity
                // and a size of (1/16 + rand/4)/2, about 0.031 to 0.156.
                capi.World.SpawnParticles(0.02f, ColorUtil.ColorFromRgba(B,G,R,grey), pos, minPos, new Vec3f(-1f / 8f, -1f / 8f, -1f / 8f), new Vec3f(1f / 8f, 1f / 8f, 1f / 8f), 5f, 0, (1.0f / 16f + ((float)capi.World.Rand.NextDouble() / 4)) / 2, EnumParticleModel.Quad);
                capi.World.SpawnParticles(0.03f, ColorUtil.ColorFromRgba(255, 255, 255, grey), pos, minPos, new Vec3f(-1f / 8f, -1f / 8f, -1f / 8f), new Vec3f(1f / 8f, 1f / 8f, 1f / 8f), 5f, 0, (1.0f / 16f + ((float)capi.World.Rand.NextDouble() / 4)) / 2, EnumParticleModel.Quad);
            }

            // Rebinds the shader that was active on entry, if any.
            curShader?.Use();
        }

        /// <summary>
        /// Draws the quad with ShaderTestVisual1 as a billboard at the entity, spinning in the
        /// screen plane; depth writes are off while it draws, so the quad leaves the depth buffer
        /// unchanged, and are turned back on at the end.
        /// </summary>
        private void RenderForTestVisual1(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
        
            counter += deltaTime;
            counter2 += deltaTime;
            // About 1.2% of calls add a jump of up to 20 to counter, giving the shader an
            // irregular time step.
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);

            ShaderTestVisual1.Use();

            int FrameWidth = capi.Render.FrameWidth;  
            int FrameHeight = capi.Render.FrameHeight;
            ShaderTestVisual1.Uniform("projectileSize", projectileSize);
            ShaderTestVisual1.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderTestVisual1.Uniform("u_time", counter);

            ShaderTestVisual1.Uniform("rgbaFogIn", this.capi.Render.FogColor);
            ShaderTestVisual1.Uniform("fogMinIn", 0.0f);
            ShaderTestVisual1.Uniform("fogDensityIn", 0.0f);
            ShaderTestVisual1.Uniform("rgbaAmbientIn", this.capi.Render.AmbientColor);
            
            ShaderTestVisual1.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            // Texture unit 0 gets the primary frame buffer's colour and unit 1 its depth, so the
            // shader can read what is already drawn behind the quad.
            ShaderTestVisual1.BindTexture2D("primaryFb", this.capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            
            ShaderTestVisual1.BindTexture2D("depthTex", this.capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);


            ShaderTestVisual1.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderTestVisual1.Uniform("counter", counter);
            // Slow sine wave between 10 and 30 driven by in-world time; the 2400 ms divisor gives
            // a period of about 15 seconds.
            float counterSmooth = 20 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10;
            ShaderTestVisual1.Uniform("counterSmooth", counterSmooth);
            // Reciprocal frame size, e.g. 1920x1080 gives about (0.00052, 0.00093).
            ShaderTestVisual1.Uniform("invFrameSize", new Vec2f(1f / FrameWidth, 1f / FrameHeight));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;
            matrixf.Identity();
            
            float dx = (float)(entity.Pos.X - plrPos.X);
            float dy = (float)(entity.Pos.Y - plrPos.Y);
            float dz = (float)(entity.Pos.Z - plrPos.Z);

            // Translates to the entity relative to the player, raised by PosOffsetY, then applies
            // the camera matrix.
            matrixf.Translate(dx, (dy + PosOffsetY), dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Overwriting the upper-left 3x3 with identity drops the camera's rotation but keeps
            // the translation, so the quad always faces the screen at unit scale.
            matrixf.Values[0] = 1;  //originally 3f, but is too large
            matrixf.Values[1] = 0;  
            matrixf.Values[2] = 0;

            matrixf.Values[4] = 0;  
            matrixf.Values[5] = 1;  //originally 3f, but is too large
            matrixf.Values[6] = 0;  

            matrixf.Values[8] = 0;  
            matrixf.Values[9] = 0;  
            matrixf.Values[10] = 1; //originally 3f, but is too large


            // counter2 already gained deltaTime above and gains deltaTime * 4 more here, so it
            // advances about five times as fast as real time before wrapping at 400π, a whole
            // number of turns at 0.075.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 1256.6371f);

            var random = capi.World.Rand;

            // The Z angle in radians is counter2 * 0.075; rotation set to true negates it, so the
            // quad spins the other way.
            Vec3d rnd = new Vec3d(0, 0, 0.0f + counter2 * 0.075f);
            if (rotation == true) 
            { 
                rnd = new Vec3d(0, 0, 0.0f - counter2 * 0.075f);  //rotate on a plane as flipped
                    }

            matrixf.RotateX((float)rnd.X);
            matrixf.RotateY((float)rnd.Y);
            matrixf.RotateZ((float)rnd.Z);

            // A scale of 1 leaves the matrix unchanged.
            float scale = 1.0F;
            matrixf.Scale(scale, scale, scale);

            // worldPos carries the player-relative offset without PosOffsetY.
            ShaderTestVisual1.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderTestVisual1.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderTestVisual1.Uniform("riftIndex", riftIndex);

            // Skips drawing once the quad has been disposed.
            if (!meshref.Disposed) capi.Render.RenderMesh(meshref);

            // Second increment of counter in this call, wrapped at 200π.
            counter = GameMath.Mod(counter + deltaTime, 628.31854f);


            ShaderTestVisual1.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Same as RenderForTestVisual1 except for the spin: counter2 wraps at 200π and the angle
        /// is counter2 * 0.1, again a whole number of turns (10) at the wrap.
        /// </summary>
        private void RenderForTestVisual2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
        
            counter += deltaTime;
            counter2 += deltaTime;
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            capi.Render.GLDepthMask(false);

            ShaderTestVisual1.Use();

            int FrameWidth = capi.Render.FrameWidth;  
            int FrameHeight = capi.Render.FrameHeight;
            ShaderTestVisual1.Uniform("projectileSize", projectileSize);
            ShaderTestVisual1.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderTestVisual1.Uniform("u_time", counter);

            ShaderTestVisual1.Uniform("rgbaFogIn", this.capi.Render.FogColor);
            ShaderTestVisual1.Uniform("fogMinIn", 0.0f);
            ShaderTestVisual1.Uniform("fogDensityIn", 0.0f);
            ShaderTestVisual1.Uniform("rgbaAmbientIn", this.capi.Render.AmbientColor);
            
            ShaderTestVisual1.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));

            ShaderTestVisual1.BindTexture2D("primaryFb", this.capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            
            ShaderTestVisual1.BindTexture2D("depthTex", this.capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);


            ShaderTestVisual1.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderTestVisual1.Uniform("counter", counter);
            float counterSmooth = 20 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10;
            ShaderTestVisual1.Uniform("counterSmooth", counterSmooth);
            ShaderTestVisual1.Uniform("invFrameSize", new Vec2f(1f / FrameWidth, 1f / FrameHeight));

            int riftIndex = 0;

            cnt = (cnt + 1) % 3;
            matrixf.Identity();
            
            float dx = (float)(entity.Pos.X - plrPos.X);
            float dy = (float)(entity.Pos.Y - plrPos.Y);
            float dz = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(dx, (dy + PosOffsetY), dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1;  //originally 3f, but is too large
            matrixf.Values[1] = 0;  
            matrixf.Values[2] = 0;

            matrixf.Values[4] = 0;  
            matrixf.Values[5] = 1;  //originally 3f, but is too large
            matrixf.Values[6] = 0;  

            matrixf.Values[8] = 0;  
            matrixf.Values[9] = 0;  
            matrixf.Values[10] = 1; //originally 3f, but is too large


            // counter2 gains deltaTime at the start and deltaTime * 4 here, about five times real
            // time in total.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 628.31854f);

            var random = capi.World.Rand;

            Vec3d rnd = new Vec3d(0, 0, 0.0f + counter2 * 0.1f);
            if (rotation == true) 
            { 
                rnd = new Vec3d(0, 0, 0.0f - counter2 * 0.1f);  //rotate on a plane as flipped
                    }

            matrixf.RotateX((float)rnd.X);
            matrixf.RotateY((float)rnd.Y);
            matrixf.RotateZ((float)rnd.Z);

            float scale = 1.0F;
            matrixf.Scale(scale, scale, scale);

            ShaderTestVisual1.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderTestVisual1.Uniform("worldPos", new Vec4f(dx, dy, dz, 0));
            ShaderTestVisual1.Uniform("riftIndex", riftIndex);

            if (!meshref.Disposed) capi.Render.RenderMesh(meshref);

            counter = GameMath.Mod(counter + deltaTime, 628.31854f);


            ShaderTestVisual1.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Event handlers are removed first so a shader or shape reload no longer calls into this
        /// renderer.
        /// </summary>
        public override void Dispose()
        {
            capi.Event.ReloadShader -= LoadShaderVisual1;
            capi.Event.ReloadShapes -= entity.MarkShapeModified;
            base.Dispose();

            var meshrefLocal = meshref;
            // Returns early when no quad exists; otherwise the renderer leaves the AfterBlit stage
            // before the quad is freed, so no later frame draws it.
            if (meshrefLocal == null) return;
                
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            meshrefLocal.Dispose();
        }

        /// <summary>
        /// Normal entity shape rendering passes straight through to the base renderer.
        /// </summary>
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
        /// Scales a 0–255 channel to 0–maxValue, e.g. 128 with maxValue 1 gives about 0.502.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            return (float)((rgbValue / 255.0f) * maxValue);
        }
    }
}
