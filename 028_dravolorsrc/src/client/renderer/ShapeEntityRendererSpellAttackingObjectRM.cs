/*
 * Renders spell projectile entities on the client as a glowing quad and builds their shape mesh.
 * The constructor registers the instance as an AfterBlit renderer. Each frame, OnRenderFrame picks
 * a colour from the second part of the entity code and calls RenderEntitySpellVoidPulse1, which
 * drives a shared shader and quad mesh with time counters, a camera-facing matrix and framebuffer
 * textures. TesselateShape runs separately: it gathers shape data on the calling thread, builds
 * mesh data on a worker thread and hands the result back to the main thread. Dispose undoes both
 * the registration and the shape-reload subscription.
 */
using System;
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer;

/// <summary>
/// Implements IRenderer as well as extending the entity shape renderer, so the render loop calls
/// OnRenderFrame directly for the AfterBlit stage alongside the inherited shape rendering.
/// </summary>
public class ShapeEntityRendererSpellAttackingObjectRM : EntityShapeRenderer, IRenderer
{
    public ParticleSystemRM ParticlesRM;
    public static string NAME { get; } = nameof(ShapeEntityRendererSpellAttackingObjectRM);

    /// <summary>
    /// Reused every frame and reset to identity before the quad's model-view matrix is built, so
    /// nothing carries over between frames.
    /// </summary>
    private Matrixf matrixf;

    // TIME IN SECONDS FUNCTIONS
    private float counter;
    /// <summary>
    /// Rotation phase of the quad; it advances by five times the frame delta per draw, once on
    /// entry to the draw and four times more at the rotation step, and wraps at the same bound as
    /// counter.
    /// </summary>
    private float counter2;
    /// <summary>
    /// Guards UnregisterRenderer so Dispose can run more than once without unregistering twice.
    /// </summary>
    private bool rendererRegistered;

    /// <summary>
    /// Set to 0.25 in OnRenderFrame before every draw, so the constructor's 1.0 never reaches the
    /// shader.
    /// </summary>
    private float Size { get; set; }
    /// <summary>
    /// Vertical lift added to the player-relative offset when the quad is placed; 0.5 puts it half
    /// a block above the entity position.
    /// </summary>
    private double PosOffsetY { get; set; }

    private float SizeIncrease { get; set; }
    private float MaxSizeIncrease { get; set; }
    private float SizeIncreaseModifier { get; set; }

    // --- Mesh/shader accessors (delegate to shared static RM mesh) ---
    private MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
    /// <summary>
    /// Both accessors read the shared registry on each call; either may be null, and then the draw
    /// returns before touching GL state.
    /// </summary>
    private IShaderProgram ShaderEntitySpellVoidPulse1 => ModSystemShaderRegistryRM.ShaderEntitySpellVoidPulse1;
    private int cnt;

    public double RenderOrder => 0.4;
    public int RenderRange => 100;


    public ShapeEntityRendererSpellAttackingObjectRM(Entity entity, ICoreClientAPI api) : base(entity, api)
    {
        capi = api;
        matrixf = new Matrixf();

        capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
        rendererRegistered = true;

        // Marks the entity shape modified whenever shapes reload, so it is tesselated again;
        // Dispose removes this handler so the event stops referencing the entity.
        api.Event.ReloadShapes += entity.MarkShapeModified;

        this.ParticlesRM = new ParticleSystemRM();
        this.ParticlesRM.InitEntityParticles();

        Size = 1.0f;
        PosOffsetY = 0.5f;
    }

    public override void OnEntityLoaded()
    {
        base.OnEntityLoaded();
        // TesselateShape returns at once until this flag is set, so no mesh is built before the
        // entity has loaded.
        this.loaded = true;
    }

    public override void TesselateShape()
    {
        base.TesselateShape();
    }

    public override void TesselateShape(Action<MeshData> onMeshDataReady,
        string[] overrideSelectiveElements = null)
    {
        if (!this.loaded) return;

        // Override fields take precedence over the entity type's client shape; without a loaded
        // shape, onMeshDataReady is never invoked.
        var compositeShape = OverrideCompositeShape ?? this.entity.Properties.Client.Shape;
        var entityShape = OverrideEntityShape ?? this.entity.Properties.Client.LoadedShapeForEntity;
        if (entityShape == null) return;

        // Lets the entity adjust the shape before the mesh is built; it is passed by ref, so the
        // entity may substitute a different instance.
        this.entity.OnTesselation(ref entityShape, compositeShape.Base.ToString());

        // Captured on the calling thread before the worker starts; the voxelized path reads its
        // "all" entry.
        defaultTexSource = GetTextureSource();

        var ovse = overrideSelectiveElements ?? OverrideSelectiveElements;

        // Everything inside runs on a worker thread; the finished mesh reaches onMeshDataReady
        // only through a main-thread task.
        TyronThreadPool.QueueTask(() =>
        {
            MeshData meshdata;

            if (this.entity.Properties.Client.Shape.VoxelizeTexture)
            {
                // Index 0 selects the first texture, and any other value wraps into the
                // alternates: with three alternates, index 5 picks alternates[5 % 3], i.e.
                // alternates[2].
                int textureIndex = entity.WatchedAttributes.GetInt("textureIndex", 0);
                var firstTextureSource = defaultTexSource["all"];

                var firstTexture = this.entity.Properties.Client.FirstTexture;
                var alternates = firstTexture.Alternates;

                var loc = textureIndex == 0
                    ? firstTexture
                    : alternates[textureIndex % alternates.Length];

                meshdata = capi.Tesselator.VoxelizeTexture(loc, capi.EntityTextureAtlas.Size, firstTextureSource);

                // Shifts every vertex by a fixed offset, stepping three floats at a time because
                // xyz holds x, y, z triples.
                for (var i = 0; i < meshdata.xyz.Length; i += 3)
                {
                    meshdata.xyz[i] -= 0.125f;
                    meshdata.xyz[i + 1] -= 0.5f;
                    meshdata.xyz[i + 2] += 0.0625f;
                }

                capi.Event.EnqueueMainThreadTask(() =>
                {
                    onMeshDataReady(meshdata);
                    this.entity.OnTesselated();
                }, "uploadentitymesh");
                // Releases this worker thread's tesselator resources once the upload task is
                // queued; the return skips the regular shape path.
                capi.TesselatorManager.ThreadDispose();
                return;
            }


            try
            {
                // Uses this renderer as the texture source and includes joint ids and
                // damage-effect data. Selective elements come from the argument first, then the
                // renderer's override field, then the composite shape.
                var tesselationMetaData = new TesselationMetaData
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
                capi.Tesselator.TesselateShape(tesselationMetaData, entityShape, out meshdata);
                meshdata.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);
            }
            catch (Exception e)
            {
                // On failure the error is logged and the worker returns, so onMeshDataReady is not
                // called for this attempt.
                capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.",
                    this.entity.Code, this.entity.EntityId);
                capi.World.Logger.Fatal(e);
                return;
            }

            capi.Event.EnqueueMainThreadTask(() =>
            {
                onMeshDataReady(meshdata);
                this.entity.OnTesselated();
            }, "uploadentitymesh");
            capi.TesselatorManager.ThreadDispose();
        }, "EntityShapeRenderer.TesselateShape");
    }

    // Handle RM Spell Entities
    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        // These exits happen before the active shader is touched, so they need no restore.
        if (!capi.PlayerReadyFired) return;
        if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null) return;
        Vec3d plrPos = capi.World.Player.Entity.CameraPos;
        // The previously bound shader is stopped for the spell draw and bound again at the end, so
        // later renderers in the stage find it unchanged.
        var prevProg = capi.Render.CurrentActiveShader;
        prevProg?.Stop();
        
        // Defaults for an entity code that matches none of the spell names; both colours start as
        // the same light grey.
        int colorA = 250;
        int colorR = 200;
        int colorG = 200;
        int colorB = 200; // white
        int colorRr = 200;
        int colorGg = 200;
        int colorBb = 200; // white

        Vec3f backgroundBlackRGB = new Vec3f();
        Vec3f rgbColorPrimary = new Vec3f();
        Vec3f rgbColorSecondary = new Vec3f();
        
        // The second part of the entity code selects the spell; the names are mutually exclusive,
        // so at most one block overrides the primary colour.
        if (this.entity.FirstCodePart(1).Equals("voidpulse1"))
        {
            colorR = 58;
            colorG = 34;
            colorB = 10;
        }

        if (this.entity.FirstCodePart(1).Equals("inferno1"))
        {
            colorR = 200;
            colorG = 0;
            colorB = 0; // red
        }

        if (this.entity.FirstCodePart(1).Equals("torrent1"))
        {
            colorR = 0;
            colorG = 134;
            colorB = 255; // blue
        }

        if (this.entity.FirstCodePart(1).Equals("cyclone1"))
        {
            colorR = 255;
            colorG = 255;
            colorB = 255; // white
        }

        if (this.entity.FirstCodePart(1).Equals("earthquake1"))
        {
            colorR = 180;
            colorG = 95;
            colorB = 6; // brown
        }

        if (this.entity.FirstCodePart(1).Equals("staticshock1"))
        {
            colorR = 255;
            colorG = 192;
            colorB = 0; // yellow
        }

        if (this.entity.FirstCodePart(1).Equals("frostbite1"))
        {
            colorR = 0;
            colorG = 230;
            colorB = 255; // light blue
        }

        if (this.entity.FirstCodePart(1).Equals("sylvanwrath1"))
        {
            colorR = 77;
            colorG = 255;
            colorB = 0; // green (on leaf)
        }

        if (this.entity.FirstCodePart(1).Equals("arcanesurge1"))
        {
            colorR = 184;
            colorG = 0;
            colorB = 239; // Purple
        }

        // Each colour is packed with alpha into an int and then unpacked into a Vec3f of channel
        // fractions.
        ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(colorA, 0, 0, 0), ref backgroundBlackRGB);
        ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(colorA, colorR, colorG, colorB), ref rgbColorPrimary);
        ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(colorA, colorRr, colorGg, colorBb), ref rgbColorSecondary);
        
        // Render RM Gameplay Visual Effects (Spells)

        Size = 0.25f;
        
        // Every known spell uses the same draw with the same size and rotation direction; an
        // entity whose code matches none of them draws nothing here.
        if (this.entity.FirstCodePart(1).Equals("voidpulse1"))
        {
            RenderEntitySpellVoidPulse1(Size, rgbColorPrimary, deltaTime, plrPos,  true);
        }
        if (this.entity.FirstCodePart(1).Equals("inferno1"))
        {
            RenderEntitySpellVoidPulse1(Size, rgbColorPrimary, deltaTime, plrPos,  true);
        }
        if (this.entity.FirstCodePart(1).Equals("torrent1"))
        {
            RenderEntitySpellVoidPulse1(Size, rgbColorPrimary, deltaTime, plrPos,  true);
        }
        if (this.entity.FirstCodePart(1).Equals("cyclone1"))
        {
            RenderEntitySpellVoidPulse1(Size, rgbColorPrimary, deltaTime, plrPos,  true);
        }
        if (this.entity.FirstCodePart(1).Equals("earthquake1"))
        {
            RenderEntitySpellVoidPulse1(Size, rgbColorPrimary, deltaTime, plrPos,  true);
        }
        if (this.entity.FirstCodePart(1).Equals("staticshock1"))
        {
            RenderEntitySpellVoidPulse1(Size, rgbColorPrimary, deltaTime, plrPos,  true);
        }
        if (this.entity.FirstCodePart(1).Equals("frostbite1"))
        {
            RenderEntitySpellVoidPulse1(Size, rgbColorPrimary, deltaTime, plrPos,  true);
        }
        if (this.entity.FirstCodePart(1).Equals("sylvanwrath1"))
        {
            RenderEntitySpellVoidPulse1(Size, rgbColorPrimary, deltaTime, plrPos,  true);
        }
        if (this.entity.FirstCodePart(1).Equals("arcanesurge1"))
        {
            RenderEntitySpellVoidPulse1(Size, rgbColorPrimary, deltaTime, plrPos,  true);
        }

        
        prevProg?.Use();
        // end
    }

    public override void Dispose()
    {
        // Unregisters first, so the render loop stops calling OnRenderFrame before the base
        // releases its resources.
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


    // Quad Render of the specific effect
    private void RenderEntitySpellVoidPulse1(float projectileSize, Vec3f rgbcolorVec, float deltaTime,
        Vec3d plrPos,  bool rotation)
    {
        IShaderProgram prog = ShaderEntitySpellVoidPulse1;
        MeshRef meshRef = MeshRef;
        if (prog == null || meshRef == null) return;
        // Together with the increment after the draw, counter advances by twice the frame delta
        // per frame.
        counter += deltaTime;
        counter2 += deltaTime;

        // Slight aura flicker: occasionally jump the time param by a large amount
        // to create a brief visual pop.
        if (capi.World.Rand.NextDouble() < 0.012) // ~1.2% chance per frame
        {
            // The jump is up to 20 time units and it persists: the counter carries on from the new
            // value until it wraps.
            counter += 20f * (float)capi.World.Rand.NextDouble();
        }

        // Depth writes stay off for the quad, so it does not hide what is drawn after it; they are
        // turned back on at the end.
        capi.Render.GLDepthMask(false);

        prog.Use();

        int viewportWidth = capi.Render.FrameWidth;
        int viewportHeight = capi.Render.FrameHeight;

        prog.Uniform("projectileSize", projectileSize);
        prog.Uniform("projectilePrimaryColor", rgbcolorVec);
        prog.Uniform("u_time", counter);
        prog.Uniform("rgbaFogIn", capi.Render.FogColor);
        prog.Uniform("fogMinIn", 0.0f);

        prog.Uniform("fogDensityIn", 0f);
        prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        prog.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
        // Framebuffer 0's colour and depth textures go to units 0 and 1, so the shader can sample
        // the scene behind the quad.
        prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
        prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
        prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
        prog.Uniform("counter", counter);


        // A slow oscillation between 10 and 30: the sine of game milliseconds divided by 2400 lies
        // in [-1, 1], which is scaled by 10 and added to 20.
        prog.Uniform("counterSmooth", 20 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10);
        // Reciprocal screen size for turning pixel coordinates into texture coordinates; for
        // example, 1920 by 1080 gives (1/1920, 1/1080).
        prog.Uniform("invFrameSize", new Vec2f(1f / viewportWidth, 1f / viewportHeight));
        int riftIdx = 0;

        this.cnt = (this.cnt + 1) % 3;

        matrixf.Identity();

        // rotate relative to entity pos
        float dx = (float)(this.entity.Pos.X - plrPos.X);
        float dy = (float)(this.entity.Pos.Y - plrPos.Y);
        float dz = (float)(this.entity.Pos.Z - plrPos.Z);
        // Positions are relative to the player, so the matrix works near the camera origin rather
        // than with large world coordinates.
        matrixf.Translate((double)dx, dy + this.PosOffsetY, (double)dz);


        // Premultiplies by the origin-relative camera matrix, giving a model-view matrix that
        // still contains the camera's rotation.
        matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

        // Overwrites the upper-left 3x3 block with identity, which discards the camera rotation
        // but keeps the translated position, so the quad always faces the screen.
        matrixf.Values[0] = 1f;
        matrixf.Values[1] = 0f;
        matrixf.Values[2] = 0f;
        matrixf.Values[4] = 0f;
        matrixf.Values[5] = 1f;
        matrixf.Values[6] = 0f;
        matrixf.Values[8] = 0f;
        matrixf.Values[9] = 0f;
        matrixf.Values[10] = 1f;
        
        
        // Euler rotation (counter-based, independent of camera FPS), wrapped at 400π, a whole number of turns at 0.075
        this.counter2 = GameMath.Mod(this.counter2 + deltaTime * 4, 1256.6371f);
        // The spin angle in radians is counter2 times 0.075; at five units of counter2 per second
        // that is about 0.375 rad per second, negated when rotation is true.
        var rotVec = new Vec3d(0.0, 0.0, 0.0 + this.counter2 * 0.075f);
        if (rotation)
        {
            rotVec = new Vec3d(0.0, 0.0, 0.0 - this.counter2 * 0.075f);
        }

        matrixf.RotateX((float)rotVec.X);
        matrixf.RotateY((float)rotVec.Y);
        matrixf.RotateZ((float)rotVec.Z);
        
        float scale = 1;
        matrixf.Scale(scale, scale, scale);

        // Set uniforms for the selected effect slot.
        prog.UniformMatrix("modelViewMatrix", matrixf.Values);
        // The same player-relative offset is passed to the shader alongside the matrix.
        prog.Uniform("worldPos", new Vec4f(dx, dy, dz, 0f));
        prog.Uniform("riftIndex", riftIdx);

        capi.Render.RenderMesh(meshRef);

        // Advanced after the uniforms were set, so this increase reaches the shader on the next
        // draw.
        counter = GameMath.Mod(counter + deltaTime, 628.31854f);

        prog.Stop();
        capi.Render.GLDepthMask(true);
    }

    private void UnregisterRenderer()
    {
        // Makes a repeated call a no-op.
        if (!rendererRegistered) return;

        capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
        rendererRegistered = false;
    }

    private float convertRGBToFloat(int rgbValue, float maxValue)
    {
        // Scales a 0–255 channel to 0..maxValue; for example, 128 with maxValue 1 gives about
        // 0.502.
        return (float)((rgbValue / 255f) * maxValue);
    }
}
