/*
 * Draws a spell entity's model and, on top of it, a spinning quad that faces the camera and is
 * tinted by element. The model mesh is built on a thread-pool task, and the result is handed back
 * through a main-thread task. Each frame, at the AfterBlit stage, OnRenderFrame picks an RGB
 * colour from the entity code's second part. It then pauses whatever shader is active and calls
 * RenderForTestVisual1. That method fills the shader's uniforms, builds a camera-relative matrix
 * with no camera rotation and draws the quad uploaded in the constructor. The counters, cnt,
 * matrixf and meshref keep their values from frame to frame, and Dispose undoes the event and
 * renderer registrations.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer;

public partial class ShapeEntityRendererSpellDecomposeObjectRM : EntityShapeRenderer, IRenderer
{
    public static string NAME { get; } = "ShapeEntityRendererSpellDecomposeObjectRM";

    /// <summary>
    /// Time value sent to the shader. It grows by deltaTime twice per draw, sometimes jumps by up
    /// to 20 more, and wraps at 200π (about 628.3).
    /// </summary>
    private float counter;
    /// <summary>
    /// Spin phase of the quad around the view axis; it is advanced and wrapped inside the render
    /// methods.
    /// </summary>
    private float counter2;
    /// <summary>
    /// Base quad size; the constructor sets it to 1, so the shader receives 0.85.
    /// </summary>
    private float Size { get; set; }
    private int cnt;
    public IShaderProgram ShaderTestVisual1 { get; private set; }
    private MeshRef meshref;
    private Matrixf matrixf;
    /// <summary>
    /// Vertical lift applied to the quad's translation; 0.25 places it a quarter block above the
    /// entity position.
    /// </summary>
    private double PosOffsetY { get; set; }

    #region Rift
    private float SizeIncrease { get; set; }
    private float MaxSizeIncrease { get; set; }
    private float SizeIncreaseModifier { get; set; }
    #endregion // Rift

    public event OnEntityShapeTesselationDelegate? OnTesselation;
    /// <summary>
    /// Sort position among renderers registered for the same stage; lower values run earlier.
    /// </summary>
    public double RenderOrder { get { return 0.40; } }
    public int RenderRange { get { return 999; } }

    /// <summary>
    /// Registers this object at AfterBlit, uploads one quad mesh that is reused every frame, and
    /// subscribes to shader and shape reloads. LoadShaderVisual1 is also called once here, so the
    /// shader is set before the first frame.
    /// </summary>
    public ShapeEntityRendererSpellDecomposeObjectRM(Entity entity, ICoreClientAPI api) : base(entity, api)
    {
        Size = 1;
        PosOffsetY = 0.25;

        this.capi = api;
        capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, "decomposeobjectentityrenderer");
 
        MeshData quadModel = QuadMeshUtil.GetQuad();
        this.meshref = capi.Render.UploadMesh(quadModel);
        this.matrixf = new Matrixf();

        capi.Event.ReloadShader += LoadShaderVisual1;
        LoadShaderVisual1();

        // A shape reload marks the entity's shape as modified, which leads to TesselateShape
        // running again.
        api.Event.ReloadShapes += entity.MarkShapeModified;
    }

    public override void OnEntityLoaded()
    {
        base.OnEntityLoaded();
        // TesselateShape checks this flag, so a shape change requested before loading is ignored
        // until the entity has loaded.
        loaded = true;
    }

    public override void TesselateShape()
    {
        base.TesselateShape();
    }

    public override void TesselateShape(Action<MeshData> onMeshDataReady, string[]? overrideSelectiveElements = null)
    {
        // Returning here leaves the current mesh as it is, and onMeshDataReady is not called.
        if (!loaded)
        {
            // If we call entity.MarkShapeModified before the entity was loaded, e.g. when joining a world via server and receival of NetworkChange -> "loaded"
            return;
        }

        // Override shapes take precedence over the shape from the entity's client properties.
        var compositeShape = (OverrideCompositeShape != null) ? OverrideCompositeShape : entity.Properties.Client.Shape;
        var entityShape = (OverrideEntityShape != null) ? OverrideEntityShape : entity.Properties.Client.LoadedShapeForEntity;

        if (entityShape == null) return;

        // Lets the entity adjust the shape before tesselation; the shape is passed by ref, so the
        // entity may replace it.
        entity.OnTesselation(ref entityShape, compositeShape.Base.ToString());
        defaultTexSource = GetTextureSource();

        // The mesh is built off the main thread. Only the callback is queued back to the main
        // thread, so the mesh is handed over there.
        TyronThreadPool.QueueTask(() => { 
            MeshData meshdata;
            if (entity.Properties.Client.Shape.VoxelizeTexture)
            {
                var textureIndex = entity.WatchedAttributes.GetInt("textureIndex", 0);
                var tpos = defaultTexSource["all"];

                var alternates = entity.Properties.Client.FirstTexture.Alternates;
                // Index 0 uses the first texture; otherwise the index wraps over the alternates.
                // For example, index 5 with 3 alternates picks alternates[2].
                var texture = textureIndex == 0 ? entity.Properties.Client.FirstTexture : alternates[textureIndex % alternates.Length];

                meshdata = capi.Tesselator.VoxelizeTexture(texture, capi.EntityTextureAtlas.Size, tpos);

                // Re-center on X and Y
                for (var i = 0; i < meshdata.xyz.Length; i += 3)
                {
                    // Vertex positions are stored as flat x,y,z triples, so i, i+1 and i+2 are one
                    // vertex's axes.
                    meshdata.xyz[i] -= 0.125F;
                    meshdata.xyz[i + 1] -= 0.5F;
                    meshdata.xyz[i + 2] += 0.0625F;
                }
            }
            else
            {
                try
                {
                    // Selective elements from the caller override those of the composite shape.
                    // The shape's rotation goes into the tesselation, and its offset is applied
                    // afterwards by Translate.
                    TesselationMetaData meta = new()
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
                    // After logging, the task returns without queuing the callback, so no new mesh
                    // is delivered.
                    capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.", entity.Code,
                        entity.EntityId);
                    capi.World.Logger.Fatal(e);
                    capi.TesselatorManager.ThreadDispose();
                    return;
                }
            }

            capi.Event.EnqueueMainThreadTask(
                    () => onMeshDataReady(meshdata),
                    "uploadentitymesh"
                );
            // Runs after the upload task is queued; the failure path makes the same call before it
            // returns.
            capi.TesselatorManager.ThreadDispose();
        });
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        // Positions are measured from the camera position, so the quad is placed relative to the
        // viewer.
        var camPos = capi.World.Player.Entity.CameraPos;
        var plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);
        // The active shader is stopped here and restarted at the end, because the quad is drawn
        // with its own program.
        var prog = capi.Render.CurrentActiveShader;
        prog?.Stop();
        // Passed as the first argument of ToRgba for all three colours. Every channel defaults to
        // 200 unless one of the element codes below matches.
        int height = 250;
        int primaryColorRed = 200;
        int primaryColorGreen = 200;
        int primaryColorBlue = 200;
        int inRed = 200;
        int inGreen = 200;
        int inBlue = 200;
        Vintagestory.API.MathTools.Vec3f multiply = new Vintagestory.API.MathTools.Vec3f(); ;
        Vintagestory.API.MathTools.Vec3f primaryColorMultiplyRGB = new Vintagestory.API.MathTools.Vec3f();
        Vintagestory.API.MathTools.Vec3f inColorMultiplyRGB = new Vintagestory.API.MathTools.Vec3f();
        // The matches are exact string comparisons on distinct codes, so at most one colour branch
        // applies. When none matches, no quad is drawn this frame.
        if (entity.FirstCodePart(1).Equals("ultimateweaponfire"))
        {
            primaryColorRed = 200;
            primaryColorGreen = 0;
            primaryColorBlue = 0;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponwater"))
        {
            primaryColorRed = 0;
            primaryColorGreen = 134;
            primaryColorBlue = 255;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponwind"))
        {
            primaryColorRed = 255;
            primaryColorGreen = 255;
            primaryColorBlue = 255;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponearth"))
        {
            primaryColorRed = 180;
            primaryColorGreen = 95;
            primaryColorBlue = 6;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponlightning"))
        {
            primaryColorRed = 255;
            primaryColorGreen = 192;
            primaryColorBlue = 0;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponfrost"))
        {
            primaryColorRed = 0;
            primaryColorGreen = 230;
            primaryColorBlue = 255;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponnature"))
        {
            primaryColorRed = 77;
            primaryColorGreen = 255;
            primaryColorBlue = 0;
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponarcane"))
        {
            primaryColorRed = 184;
            primaryColorGreen = 0;
            primaryColorBlue = 239;
        }

        // Each call packs the channels with ToRgba, then unpacks their RGB parts as floats into
        // the vector passed by ref.
        ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(height, 0, 0, 0), ref multiply);
        ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(height, primaryColorRed, primaryColorGreen, primaryColorBlue), ref primaryColorMultiplyRGB);
        ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(height, inRed, inGreen, inBlue), ref inColorMultiplyRGB);
        if (entity.FirstCodePart(1).Equals("ultimateweaponfire"))
        {
            // Size times 0.85 becomes the projectileSize uniform. The last argument, true, makes
            // the spin negative.
            RenderForTestVisual1(Size * ((float)0.85), primaryColorMultiplyRGB, deltaTime, plrPos, true);
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponwater"))
        {
            RenderForTestVisual1(Size * ((float)0.85), primaryColorMultiplyRGB, deltaTime, plrPos, true);
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponwind"))
        {
            RenderForTestVisual1(Size * ((float)0.85), primaryColorMultiplyRGB, deltaTime, plrPos, true);
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponearth"))
        {
            RenderForTestVisual1(Size * ((float)0.85), primaryColorMultiplyRGB, deltaTime, plrPos, true);
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponlightning"))
        {
            RenderForTestVisual1(Size * ((float)0.85), primaryColorMultiplyRGB, deltaTime, plrPos, true);
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponfrost"))
        {
            RenderForTestVisual1(Size * ((float)0.85), primaryColorMultiplyRGB, deltaTime, plrPos, true);
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponnature"))
        {
            RenderForTestVisual1(Size * ((float)0.85), primaryColorMultiplyRGB, deltaTime, plrPos, true);
        }
        if (entity.FirstCodePart(1).Equals("ultimateweaponarcane"))
        {
            RenderForTestVisual1(Size * ((float)0.85), primaryColorMultiplyRGB, deltaTime, plrPos, true);
        }

        // Reactivates the shader that was active when OnRenderFrame began, if there was one.
        prog?.Use();
    }

    private void RenderForTestVisual1(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
    {
        // The random jump adds up to 20 to the time value about 1.2% of the time, so the effect's
        // time flickers forward now and then.
        counter += deltaTime;
        counter2 += deltaTime;
        if (capi.World.Rand.NextDouble() < 0.012)
        {
            counter += (float)capi.World.Rand.NextDouble() * 20;
        }

        // Depth writes are off while the quad is drawn, so it does not hide geometry drawn after
        // it; they are turned back on at the end.
        capi.Render.GLDepthMask(false);

        this.ShaderTestVisual1.Use();

        int frameWidth = capi.Render.FrameWidth;
        int frameHeight = capi.Render.FrameHeight;

        this.ShaderTestVisual1.Uniform("projectileSize", projectileSize);
        this.ShaderTestVisual1.Uniform("projectilePrimaryColor", rgbcolorVec);
        this.ShaderTestVisual1.Uniform("u_time", counter);

        this.ShaderTestVisual1.Uniform("rgbaFogIn", capi.Render.FogColor);
        this.ShaderTestVisual1.Uniform("fogMinIn", 0f);
        this.ShaderTestVisual1.Uniform("fogDensityIn", 0f);

        this.ShaderTestVisual1.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        this.ShaderTestVisual1.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
        // The shader reads the main framebuffer's colour and depth on texture units 0 and 1.
        this.ShaderTestVisual1.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
        this.ShaderTestVisual1.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);

        this.ShaderTestVisual1.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

        this.ShaderTestVisual1.Uniform("counter", counter);
        // Swings between 10 and 30, with a period of 2π·2400 ms, about 15 seconds.
        float counterSmooth = 20 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10f;
        this.ShaderTestVisual1.Uniform("counterSmooth", counterSmooth);
        // Reciprocal of the frame size; for example, a 1920-pixel-wide frame gives 1/1920.
        this.ShaderTestVisual1.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

        int riftIndex = 0;
        // Steps through 0, 1, 2 once per draw.
        cnt = (cnt + 1) % 3;

        this.matrixf.Identity();

        float rposx = (float)(entity.Pos.X - plrPos.X);
        float rposy = (float)(entity.Pos.Y - plrPos.Y);
        float rposz = (float)(entity.Pos.Z - plrPos.Z);

        // Translation relative to the camera; only Y gets PosOffsetY.
        this.matrixf.Translate(rposx, rposy + PosOffsetY, rposz);

        this.matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

        // Overwriting the upper 3×3 block with the identity removes the camera's rotation and
        // scale. The quad therefore always faces the screen, and the Z rotation below spins it in
        // the screen plane.
        this.matrixf.Values[0] = 1;
        this.matrixf.Values[1] = 0;
        this.matrixf.Values[2] = 0;
        this.matrixf.Values[4] = 0;
        this.matrixf.Values[5] = 1;
        this.matrixf.Values[6] = 0;
        this.matrixf.Values[8] = 0;
        this.matrixf.Values[9] = 0;
        this.matrixf.Values[10] = 1;

        // This adds 4*dt on top of the dt already added above, so counter2 grows by 5*dt per
        // frame. It wraps into the range 0 to 400π, which keeps the float from growing without
        // bound and is a whole number of turns at 0.075.
        counter2 = GameMath.Mod(counter2 + (deltaTime) * 4, 2 * GameMath.PI * 200);
        System.Random rng = this.capi.World.Rand;
        // With rotation false the angle is positive; true flips it so the quad spins the other
        // way.
        Vec3d rotationVec = new Vec3d(0, 0, 0 + counter2 * 0.075f);
        if (rotation == true)
        {
            rotationVec = new Vec3d(0, 0, 0 - counter2 * 0.075f);
        }

        this.matrixf.RotateX((float)rotationVec.X);
        this.matrixf.RotateY((float)rotationVec.Y);
        this.matrixf.RotateZ((float)rotationVec.Z);

        float scale = 1f;  // Erm... for now really not needed
        this.matrixf.Scale(scale, scale, scale);

        this.ShaderTestVisual1.UniformMatrix("modelViewMatrix", this.matrixf.Values);
        this.ShaderTestVisual1.Uniform("worldPos", new Vec4f(rposx, rposy, rposz, 0));
        this.ShaderTestVisual1.Uniform("riftIndex", riftIndex);

        // Nothing is drawn once the mesh is disposed, but the shader is still stopped and the
        // depth mask restored.
        if (!this.meshref.Disposed)
        {
            capi.Render.RenderMesh(this.meshref);
        }

        // Adds deltaTime a second time and wraps at 200π, so the value stays bounded.
        counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

        this.ShaderTestVisual1.Stop();
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Same steps as RenderForTestVisual1, except the spin rate is 0.1 per unit of counter2 and
    /// counter2 wraps at 200π.
    /// </summary>
    private void RenderForTestVisual2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
    {
        counter += deltaTime;
        counter2 += deltaTime;
        if (capi.World.Rand.NextDouble() < 0.012)
        {
            counter += (float)capi.World.Rand.NextDouble() * 20;
        }

        capi.Render.GLDepthMask(false);

        this.ShaderTestVisual1.Use();

        int frameWidth = capi.Render.FrameWidth;
        int frameHeight = capi.Render.FrameHeight;

        this.ShaderTestVisual1.Uniform("projectileSize", projectileSize);
        this.ShaderTestVisual1.Uniform("projectilePrimaryColor", rgbcolorVec);
        this.ShaderTestVisual1.Uniform("u_time", counter);

        this.ShaderTestVisual1.Uniform("rgbaFogIn", capi.Render.FogColor);
        this.ShaderTestVisual1.Uniform("fogMinIn", 0f);
        this.ShaderTestVisual1.Uniform("fogDensityIn", 0f);

        this.ShaderTestVisual1.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        this.ShaderTestVisual1.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
        this.ShaderTestVisual1.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
        this.ShaderTestVisual1.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);

        this.ShaderTestVisual1.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

        this.ShaderTestVisual1.Uniform("counter", counter);
        float counterSmooth = 20 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10f;
        this.ShaderTestVisual1.Uniform("counterSmooth", counterSmooth);
        this.ShaderTestVisual1.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

        int riftIndex = 0;
        cnt = (cnt + 1) % 3;

        this.matrixf.Identity();

        float rposx = (float)(entity.Pos.X - plrPos.X);
        float rposy = (float)(entity.Pos.Y - plrPos.Y);
        float rposz = (float)(entity.Pos.Z - plrPos.Z);

        this.matrixf.Translate(rposx, rposy + PosOffsetY, rposz);

        this.matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

        this.matrixf.Values[0] = 1;
        this.matrixf.Values[1] = 0;
        this.matrixf.Values[2] = 0;
        this.matrixf.Values[4] = 0;
        this.matrixf.Values[5] = 1;
        this.matrixf.Values[6] = 0;
        this.matrixf.Values[8] = 0;
        this.matrixf.Values[9] = 0;
        this.matrixf.Values[10] = 1;

        // counter2 gains 5·deltaTime per call and wraps at 200π, so the angle, at most 20π, is a
        // whole number of turns.
        counter2 = GameMath.Mod(counter2 + (deltaTime) * 4, 2 * GameMath.PI * 100);
        System.Random rng = this.capi.World.Rand;
        Vec3d rotationVec = new Vec3d(0, 0, 0 + counter2 * 0.1f);
        if (rotation == true)
        {
            rotationVec = new Vec3d(0, 0, 0 - counter2 * 0.1f);
        }

        this.matrixf.RotateX((float)rotationVec.X);
        this.matrixf.RotateY((float)rotationVec.Y);
        this.matrixf.RotateZ((float)rotationVec.Z);

        float scale = 1f;  // Erm... for now really not needed
        this.matrixf.Scale(scale, scale, scale);

        this.ShaderTestVisual1.UniformMatrix("modelViewMatrix", this.matrixf.Values);
        this.ShaderTestVisual1.Uniform("worldPos", new Vec4f(rposx, rposy, rposz, 0));
        this.ShaderTestVisual1.Uniform("riftIndex", riftIndex);

        if (!this.meshref.Disposed)
        {
            capi.Render.RenderMesh(this.meshref);
        }

        counter = GameMath.Mod(counter + deltaTime, 2 * GameMath.PI * 100);

        this.ShaderTestVisual1.Stop();
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Event handlers are removed first. When meshref is null it returns before unregistering the
    /// renderer and disposing the mesh.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        capi.Event.ReloadShader -= LoadShaderVisual1;
        capi.Event.ReloadShapes -= entity.MarkShapeModified;
        if (this.meshref == null) return;
        capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
        this.meshref?.Dispose();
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
    /// Scales an 0–255 channel into the range 0 to maxValue; for example, 128 with maxValue 1 gives
    /// about 0.502.
    /// </summary>
    private float convertRGBToFloat(int rgbValue, float maxValue)
    {
        return (float)((rgbValue / 255f) * maxValue);
    }
}
