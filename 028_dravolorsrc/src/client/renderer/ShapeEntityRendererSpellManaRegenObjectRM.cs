/*
 * Draws a spell entity as a glowing, spinning, camera-facing quad using a shader and mesh shared
 * through ModSystemShaderRegistryRM, and builds the entity's own shape mesh on a worker thread.
 * The constructor registers the object for the AfterBlit stage, and OnRenderFrame then runs every
 * frame. OnRenderFrame picks a colour from the entity's second code part, and for the two
 * giftofthemage codes it hands size, colour and timing to RenderEntityManaRegenObject1. The
 * timers, the reused matrix and the registration flag persist across frames and are shared by both
 * draw methods.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;

namespace dravolor.src.client.renderer;

public class ShapeEntityRendererSpellManaRegenObjectRM : EntityShapeRenderer, IRenderer
{
    /// <summary>
    /// Created and initialised for entity particles in the constructor.
    /// </summary>
    public ParticleSystemRM ParticlesRM;
    public static string NAME { get; } = "ShapeEntityRendererSpellManaRegenObjectRM";

    /// <summary>
    /// Reused every frame so the model-view matrix is rebuilt in place rather than reallocated.
    /// </summary>
    private Matrixf matrixf;
    /// <summary>
    /// Shader time fed to u_time and counter; kept below 200π by GameMath.Mod after each draw.
    /// </summary>
    private float counter;
    /// <summary>
    /// Spin phase, also wrapped below 200π; it is scaled into the Z rotation angle.
    /// </summary>
    private float counter2;
    private float Size { get; set; }
    private double PosOffsetY { get; set; }
    private bool rendererRegistered;
    private float SizeIncrease { get; set; }
    private float MaxSizeIncrease { get; set; }
    private float SizeIncreaseModifier { get; set; }

    // Referencja do WSPÓLNEGO mesha z ModSystemu
    private MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;

    public double RenderOrder => 0.4;
    public int RenderRange => 100;
    private int cnt;

    // Referencja do WSPÓLNEGO shadera z ModSystemu
    private IShaderProgram ShaderEntityManaRegenObject1 => ModSystemShaderRegistryRM.ShaderEntityManaRegenObject1;

    public ShapeEntityRendererSpellManaRegenObjectRM(Entity entity, ICoreClientAPI api) : base(entity, api)
    {
        capi = api;
        matrixf = new Matrixf();

        // Registered under NAME for the AfterBlit stage; rendererRegistered lets Dispose
        // unregister exactly once.
        capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
        rendererRegistered = true;

        // A shape reload marks the entity's shape as modified so it is rebuilt; Dispose removes
        // the same method-group delegate.
        api.Event.ReloadShapes += entity.MarkShapeModified;
        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();
        Size = 1F;
        PosOffsetY = 0.25F;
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

    public override void TesselateShape(Action<MeshData> onMeshDataReady, string[]? overrideSelectiveElements = null)
    {
        // loaded is set only in OnEntityLoaded, so requests made before then return without ever
        // calling onMeshDataReady.
        if (!loaded) return;

        CompositeShape compositeShape = OverrideCompositeShape ?? entity.Properties.Client.Shape;
        Shape? entityShape = OverrideEntityShape ?? entity.Properties.Client.LoadedShapeForEntity;

        if (entityShape == null) return;
        // OnTesselation takes the shape by ref and may swap it before meshing.
        entity.OnTesselation(ref entityShape, compositeShape.Base.ToString());

        defaultTexSource = GetTextureSource();
        // An explicit argument takes precedence over the renderer's OverrideSelectiveElements
        // property.
        string[]? ovse = overrideSelectiveElements ?? OverrideSelectiveElements;

        // Meshing runs on the thread pool, while the result is handed back through a main-thread
        // task so the upload and OnTesselated happen on the main thread.
        TyronThreadPool.QueueTask(delegate
        {
            MeshData meshdata;
            if (entity.Properties.Client.Shape.VoxelizeTexture)
            {
                int pos = entity.WatchedAttributes.GetInt("textureIndex", 0);
                TextureAtlasPosition texPos = defaultTexSource["all"];
                CompositeTexture compTex = entity.Properties.Client.FirstTexture;
                CompositeTexture[] alts = compTex.Alternates;
                // Index 0 selects the base texture, any other index wraps into the alternates; for
                // example, index 5 with 3 alternates picks alts[2].
                CompositeTexture tex = ((pos == 0) ? compTex : alts[pos % alts.Length]);

                meshdata = capi.Tesselator.VoxelizeTexture(tex, capi.EntityTextureAtlas.Size, texPos);
                // xyz holds packed x,y,z triples, so a stride of 3 shifts every vertex by -0.125,
                // -0.5 and +0.0625.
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
                    // TexSource = this makes the renderer itself resolve texture codes during
                    // tessellation.
                    TesselationMetaData metaData = new TesselationMetaData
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

                    capi.Tesselator.TesselateShape(metaData, entityShape, out meshdata);
                    // The composite-shape offset is applied after tessellation, which has already
                    // applied the rotation.
                    meshdata.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);
                }
                catch (Exception e)
                {
                    // On failure nothing is enqueued, so the callback is never invoked and the
                    // entity stays without a mesh.
                    capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.",
                        entity.Code, entity.EntityId);
                    capi.World.Logger.Fatal(e);
                    capi.TesselatorManager.ThreadDispose();
                    return;
                }
            }

            capi.Event.EnqueueMainThreadTask(delegate
            {
                onMeshDataReady(meshdata);
                entity.OnTesselated();
            }, "uploadentitymesh");

            // Runs once the upload task is queued, not once it has executed.
            capi.TesselatorManager.ThreadDispose();
        }, "EntityShapeRenderer.TesselateShape");
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        var camPos = capi.World.Player.Entity.CameraPos;
        EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);
        // Whatever program was active is stopped and restored at the end, so the other renderers
        // in this stage find their shader state unchanged.
        IShaderProgram? prevProg = capi.Render.CurrentActiveShader;
        prevProg?.Stop();

        // Any code part without a match keeps the grey default 200,200,200; the checks are
        // independent, so a later match would overwrite an earlier one.
        int alphaHexColor = 250;
        int redHex = 200;
        int greenHex = 200;
        int blueHex = 200;
        int redHexEnd = 200;
        int greenHexEnd = 200;
        int blueHexEnd = 200;
        Vec3f rgbcolorStart = new Vec3f();
        Vec3f rgbcolorVec = new Vec3f();
        Vec3f rgbcolorStartEnd = new Vec3f();

        bool rotation = true;

        if (entity.FirstCodePart(1).Equals("giftofthemage1"))
        {
            redHex = 0;
            greenHex = 134;
            blueHex = 255;
        }

        if (entity.FirstCodePart(1).Equals("giftofthemage2"))
        {
            redHex = 0;
            greenHex = 134;
            blueHex = 255;
        }

        if (entity.FirstCodePart(1).Equals("ultimateweaponwind"))
        {
            redHex = 255;
            greenHex = 255;
            blueHex = 255;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponearth"))
        {
            redHex = 180;
            greenHex = 95;
            blueHex = 6;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponlightning"))
        {
            redHex = 255;
            greenHex = 192;
            blueHex = 0;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponfrost"))
        {
            redHex = 0;
            greenHex = 230;
            blueHex = 255;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponnature"))
        {
            redHex = 77;
            greenHex = 255;
            blueHex = 0;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponarcane"))
        {
            redHex = 184;
            greenHex = 0;
            blueHex = 239;
        }

        // ARGB to OpenGL rgb
        ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alphaHexColor, 0, 0, 0), ref rgbcolorStart);
        // The chosen channels become a float vector for the projectilePrimaryColor uniform; the
        // alpha does not survive in a Vec3f.
        ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alphaHexColor, redHex, greenHex, blueHex), ref rgbcolorVec);
        ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alphaHexColor, redHexEnd, greenHexEnd, blueHexEnd), ref rgbcolorStartEnd);

        // Entitey shaders
        if (entity.FirstCodePart(1).Equals("giftofthemage1"))
        {
            // Each variant gets its own quad size, and PosOffsetY 0.5 lifts it half a block,
            // replacing the constructor's 0.25.
            Size = 0.58F;
            PosOffsetY = 0.5;
            RenderEntityManaRegenObject1(Size, rgbcolorVec, deltaTime, plrPos, bool.Parse(rotation.ToString()));
        }

        if (entity.FirstCodePart(1).Equals("giftofthemage2"))
        {
            Size = 0.38f;
            PosOffsetY = 0.5;
            RenderEntityManaRegenObject1(Size, rgbcolorVec, deltaTime, plrPos, bool.Parse(rotation.ToString()));
        }

        prevProg?.Use();
    }

    public override void Dispose()
    {
        // Guarded by rendererRegistered, so repeated Dispose calls unregister only once.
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

    private void RenderEntityManaRegenObject1(
        float projectileSize,
        Vec3f rgbcolorVec,
        float deltaTime,
        EntityPos plrPos,
        bool rotation)
    {
        // Both come from the mod system and may still be null early on, in which case the frame is
        // skipped with no GL state changed.
        IShaderProgram? shader = ShaderEntityManaRegenObject1;
        MeshRef? mesh = MeshRef;
        if (shader == null || mesh == null) return;

        // counter advances here and again after the draw, so u_time runs at twice real time.
        counter += deltaTime;
        counter2 += deltaTime;

        // About a 1.2% chance per call of a jump of up to 20 time units, which makes the shader
        // animation skip.
        if (capi.World.Rand.NextDouble() < 0.012)
            counter += 20 * (float)capi.World.Rand.NextDouble();

        // With depth writes off, the translucent quad does not hide geometry drawn after it; depth
        // writing is switched back on before returning.
        capi.Render.GLDepthMask(false);

        shader.Use();

        int fw = capi.Render.FrameWidth;
        int fh = capi.Render.FrameHeight;

        shader.Uniform("projectileSize", projectileSize);
        shader.Uniform("projectilePrimaryColor", rgbcolorVec);

        shader.Uniform("u_time", counter);

        shader.Uniform("rgbaFogIn", capi.Render.FogColor);
        shader.Uniform("fogMinIn", 0f);
        shader.Uniform("fogDensityIn", 0f);
        shader.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        shader.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

        // The scene colour and depth are bound to units 0 and 1 so the shader can sample what lies
        // behind the quad.
        shader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
        shader.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);

        shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);


        shader.Uniform("counter", counter);
        // Oscillates between 10 and 30 with a period of 2400·2π ms, about 15 seconds.
        float counterSmooth = 20 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10f;
        shader.Uniform("counterSmooth", counterSmooth);
        // Reciprocal frame size lets the shader turn pixel coordinates into 0..1 texture
        // coordinates; a width of 1920 gives about 0.00052.
        shader.Uniform("invFrameSize", new Vec2f(1f / fw, 1f / fh));

        int firstRiftIndex = 0;

        cnt = (cnt + 1) % 3;

        {
            matrixf.Identity();
            // The position is made relative to the player, which keeps the values small before the
            // float conversion; the camera-origin matrix below expects this.
            float projPosX = (float)(entity.Pos.X - plrPos.X);
            float projPosY = (float)(entity.Pos.Y - plrPos.Y);
            float projPosZ = (float)(entity.Pos.Z - plrPos.Z);
            matrixf.Translate(projPosX, projPosY + PosOffsetY, projPosZ);
            // ReverseMul combines the translation with the camera matrix into a model-view matrix.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Overwriting the upper-left 3x3 with identity discards the camera rotation, so the
            // quad always faces the viewer (billboarding) while keeping its translation.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            // Together with the increment above, counter2 advances 5 units per second; at 60 fps
            // that is about 0.083 per frame, or about 0.375 rad/s of spin at 0.075; 400π is a
            // whole number of turns at that rate.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 200);
            Random rand = capi.World.Rand;


            // The rotation flag only flips the spin direction; with true the angle is negative.
            Vec3d rotVec = new Vec3d(0, 0, 0 + counter2 * 0.075F);
            if (rotation.Equals(true))
            {
                rotVec = new Vec3d(0, 0, 0 - counter2 * 0.075F);
            }

            // Applied after billboarding, so the Z rotation spins the quad in the screen plane
            // around the line of sight.
            matrixf.RotateX((float)rotVec.X);
            matrixf.RotateY((float)rotVec.Y);
            matrixf.RotateZ((float)rotVec.Z);

            float sx = 1f;
            matrixf.Scale(sx, sx, sx);

            shader.UniformMatrix("modelViewMatrix", matrixf.Values);
            // Unlike the matrix, worldPos carries the position without PosOffsetY, and w is 0.
            shader.Uniform("worldPos", new Vec4f(projPosX, projPosY, projPosZ, 0));
            shader.Uniform("riftIndex", firstRiftIndex);
        }

        capi.Render.RenderMesh(mesh);

        counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100);

        shader.Stop();
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Same pipeline as RenderEntityManaRegenObject1, sharing counter, counter2 and matrixf, with a
    /// spin factor of 0.1 instead of 0.075.
    /// </summary>
    private void RenderEntityManaRegenObject2(
        float projectileSize,
        Vec3f rgbcolorVec,
        float deltaTime,
        EntityPos plrPos,
        bool rotation)
    {
        IShaderProgram? shader = ShaderEntityManaRegenObject1;
        MeshRef? mesh = MeshRef;
        if (shader == null || mesh == null) return;

        counter += deltaTime;
        counter2 += deltaTime;

        if (capi.World.Rand.NextDouble() < 0.012)
            counter += 20 * (float)capi.World.Rand.NextDouble();

        capi.Render.GLDepthMask(false);

        shader.Use();

        int fw = capi.Render.FrameWidth;
        int fh = capi.Render.FrameHeight;

        shader.Uniform("projectileSize", projectileSize);
        shader.Uniform("projectilePrimaryColor", rgbcolorVec);

        shader.Uniform("u_time", counter);

        shader.Uniform("rgbaFogIn", capi.Render.FogColor);
        shader.Uniform("fogMinIn", 0f);
        shader.Uniform("fogDensityIn", 0f);
        shader.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        shader.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

        shader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
        shader.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);

        shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);


        shader.Uniform("counter", counter);
        float counterSmooth = 20 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10f;
        shader.Uniform("counterSmooth", counterSmooth);
        shader.Uniform("invFrameSize", new Vec2f(1f / fw, 1f / fh));

        int firstRiftIndex = 0;

        cnt = (cnt + 1) % 3;

        {
            matrixf.Identity();
            float projPosX = (float)(entity.Pos.X - plrPos.X);
            float projPosY = (float)(entity.Pos.Y - plrPos.Y);
            float projPosZ = (float)(entity.Pos.Z - plrPos.Z);
            matrixf.Translate(projPosX, projPosY + PosOffsetY, projPosZ);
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

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100);
            Random rand = capi.World.Rand;


            Vec3d rotVec = new Vec3d(0, 0, 0 + counter2 * 0.1F);
            if (rotation.Equals(true))
            {
                rotVec = new Vec3d(0, 0, 0 - counter2 * 0.1F);
            }

            matrixf.RotateX((float)rotVec.X);
            matrixf.RotateY((float)rotVec.Y);
            matrixf.RotateZ((float)rotVec.Z);

            float sx = 1f;
            matrixf.Scale(sx, sx, sx);

            shader.UniformMatrix("modelViewMatrix", matrixf.Values);
            shader.Uniform("worldPos", new Vec4f(projPosX, projPosY, projPosZ, 0));
            shader.Uniform("riftIndex", firstRiftIndex);
        }

        capi.Render.RenderMesh(mesh);

        counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100);

        shader.Stop();
        capi.Render.GLDepthMask(true);
    }

    private void UnregisterRenderer()
    {
        // The flag makes the call idempotent across repeated disposal.
        if (!rendererRegistered) return;
        capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
        rendererRegistered = false;
    }

    private float convertRGBToFloat(int rgbValue, float maxValue)
    {
        // Maps a 0..255 channel onto 0..maxValue; for example, 128 with maxValue 1 gives about
        // 0.502.
        return (float)((rgbValue / 255.0f) * maxValue);
    }
}
