/*
 * Draws a spell projectile entity as a stack of camera-facing quads that distort the scene behind
 * them, and spawns its particles every frame. The constructor uploads one quad mesh, loads six
 * shader programs, hooks shader and shape reloads and registers the object for the AfterOIT stage.
 * OnRenderFrame then picks a layer set from the entity code path and calls the per-layer render
 * methods in a fixed order. Those methods share the quad, the matrix and two time counters, so
 * every layer drawn advances the same animation clocks. When the entity is no longer alive the
 * renderer unregisters itself; Dispose removes the subscriptions and frees the mesh.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using dravolor.src.common.particle;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public partial class ShapeEntityRendererSpellTransmutationRM : EntityShapeRenderer, IRenderer
{
    /// <summary>
    /// Base scale for every layer; the callers multiply it per layer, so with 4 the layers come out
    /// at 4, 4.48, 3.2, 4 and 6.
    /// </summary>
    private float Size { get; set; } = 4f;
    /// <summary>
    /// One program per look. Each render method picks one of these, sets its uniforms and draws the
    /// shared quad with it.
    /// </summary>
    public IShaderProgram ShaderEnergyBallRust { get; private set; }
    public IShaderProgram ShaderEnergyBallSmooth { get; private set; }
    public IShaderProgram ShaderEnergyBallSmoothBubble { get; private set; }
    public IShaderProgram ShaderEnergyBallSmoothFaded { get; private set; }
    public IShaderProgram ShaderEnergyBallSpike { get; private set; }
    public IShaderProgram ShaderEnergyBallSpikeElectric { get; private set; }
    /// <summary>
    /// The only mesh drawn: one quad, uploaded once in the constructor and reused by every layer on
    /// every frame.
    /// </summary>
    private MeshRef meshref = null;
    /// <summary>
    /// Scratch model-view matrix reused by each layer; every render method resets it with Identity
    /// before building it, so no layer inherits another's transform.
    /// </summary>
    private Matrixf matrixf;
    /// <summary>
    /// Shader time value shared by all layers. Each render call adds deltaTime twice, sometimes
    /// jumps it ahead, and wraps it into [0, 200π).
    /// </summary>
    private float counter = 0f;
    /// <summary>
    /// Rotation clock shared by all layers. Each render call adds deltaTime once and then 4 ×
    /// deltaTime before wrapping at 200π, so it grows by 5 × deltaTime per layer drawn.
    /// </summary>
    private float counter2 = 0f;
    /// <summary>
    /// Cycles 0, 1, 2 on every layer drawn; nothing shown here reads it.
    /// </summary>
    private int cnt = 0;
    /// <summary>
    /// Created per renderer in the constructor and asked for projectile particles once per frame
    /// while the entity lives.
    /// </summary>
    public ParticleSystemRM ParticlesRM;
    /// <summary>
    /// IRenderer members: the engine's draw order within the stage and the range for this renderer.
    /// </summary>
    public double RenderOrder => 0.4;
    public int RenderRange => 100;
    public static string NAME { get; } = "ShapeEntityRendererSpellTransmutationRM";

    /// <summary>
    /// The mesh and shaders must exist before the first OnRenderFrame, so registration and loading
    /// both happen here. The reload handlers added here have to match the ones Dispose removes one
    /// for one.
    /// </summary>
    public ShapeEntityRendererSpellTransmutationRM(Entity entity, ICoreClientAPI api) : base(entity, api)
    {
        capi = api;
        // Registering for AfterOIT means OnRenderFrame runs after order-independent transparency,
        // once the primary framebuffer the shaders sample already holds the scene.
        capi.Event.RegisterRenderer(this, EnumRenderStage.AfterOIT,"riftrenderer");
        MeshData quad = QuadMeshUtil.GetQuad();
        meshref = capi.Render.UploadMesh(quad);
        matrixf = new Matrixf();
        LoadShaderRust();
        LoadShaderSmooth();
        LoadShaderSmoothBubble();
        LoadShaderSmoothFaded();
        LoadShaderSpike();
        LoadShaderSpikeElectric();
        // A shape reload marks the entity's shape as modified. Each shader reload reruns all six
        // loaders, which refreshes the program properties read by the render methods.
        api.Event.ReloadShapes += entity.MarkShapeModified;
        api.Event.ReloadShader += LoadShaderRust;
        api.Event.ReloadShader += LoadShaderSmooth;
        api.Event.ReloadShader += LoadShaderSmoothBubble;
        api.Event.ReloadShader += LoadShaderSmoothFaded;
        api.Event.ReloadShader += LoadShaderSpike;
        api.Event.ReloadShader += LoadShaderSpikeElectric;
        // Particle setup runs once here; OnRenderFrame only asks for spawns.
        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();
    }

    /// <summary>
    /// Runs every AfterOIT frame. It stops whatever program the engine had active, draws the five
    /// layers for the matching variant, spawns particles and then restarts the previous program.
    /// </summary>
    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        // The camera position, not the player's feet, is the origin for the layer offsets; this
        // keeps the quads in step with the camera-relative matrices built below.
        var camPos = capi.World.Player.Entity.CameraPos;
        EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);
        
        // After death the renderer takes itself out of the stage, so this branch runs at most
        // once. Dispose is not called from here.
        if (!entity.Alive)
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterOIT);
        }
        else
        {
            // The engine may have a program bound; stopping it before binding ours and calling Use
            // on it again at the end leaves the GL state as it was.
            IShaderProgram prevShader = capi.Render.CurrentActiveShader;
            prevShader?.Stop();
            
            
            #region Energy balls
            
            // Colour vectors handed to the layers as projectilePrimaryColor. Most components go
            // above 1, so they are not clamped 0–1 colours.
            Vec3f white = new Vec3f(255f, 255f, 255f);
            Vec3f black = new Vec3f(0f, 0f, 0f);
            Vec3f grey = new Vec3f(3.92f, 3.93f, 3.94f);
            Vec3f blue = new Vec3f(3.0f, 3.6f, 3.9f);
            Vec3f lightBlue = new Vec3f(2.0f, 2.6f, 2.9f);
            Vec3f brightGold = new Vec3f(2.7f, 1.92f, 0.1f);
            Vec3f gold = new Vec3f(1.7f, 0.92f, 0.1f);
            Vec3f darkGold = new Vec3f(0.7f, 0.52f, 0.1f);
            Vec3f darkDarkGold = new Vec3f(.4f, .12f, 0.025f);
            Vec3f earthColor = new Vec3f(4f, 4f, 0f);
            Vec3f earthColor2 = new Vec3f(3.4f, 3.4f, 0f);
            Vec3f earthColor3 = new Vec3f(4f, 3f, 0f);
            Vec3f earthColor4 = new Vec3f(3.9f, 3.8f, 0f);
            Vec3f earthColorVessel = new Vec3f(3.7f, 2.92f, .1f);
            Vec3f earthColorCore2 = new Vec3f(3f, 3.6f, 2.9f);
            Vec3f earthColorSpike2 = new Vec3f(2.5f, 0f, 2f);
            Vec3f artificialColor = new Vec3f(255f, 0f, 0f);
            Vec3f artificialColor2 = new Vec3f(3f, 1.6f, 1.9f);
            Vec3f waterColor = new Vec3f(0.3f, 0.2f, 0.1f);
            Vec3f waterColor2 = new Vec3f(3.9f, 2.92f, 3.81f);
            Vec3f waterColor3 = new Vec3f(3f, 2.6f, 2.9f);
            Vec3f airColor = new Vec3f(0.35f, 0.22f, 2.1f);
            Vec3f airColorSpike = new Vec3f(0f, 0.6f, 0.9f);
            Vec3f airColorCore = new Vec3f(0f, 3.6f, 2.9f);
            Vec3f airColorSpike2 = new Vec3f(1f, 3.6f, 1.9f);
            Vec3f airColorSpike3 = new Vec3f(1f, 5.6f, 1.9f);
            Vec3f fireColor = new Vec3f(1f, 0.6f, 3.9f);
            Vec3f fireColorCore = new Vec3f(1f, 3.6f, 3.9f);
            Vec3f fireColorCore2 = new Vec3f(0.1f, 3.6f, 3.9f);
            Vec3f fireColor2 = new Vec3f(1f, 3.8f, 3.9f);
            Vec3f fireColor3 = new Vec3f(0.1f, 3.9f, 3.95f);
            Vec3f fireColor4 = new Vec3f(0.1f, 2.9f, 3.95f);
            Vec3f fireColorSpike = new Vec3f(1f, 1.6f, 2.9f);
            Vec3f fireColorSpike2 = new Vec3f(2f, 1.6f, 2.9f);
            Vec3f iceColorSpike = new Vec3f(2f, 0f, 2.9f);
            Vec3f iceColorSpike2 = new Vec3f(0.6f, 0f, 0.9f);
            Vec3f iceColorSpike3 = new Vec3f(0.2f, 0f, 0.5f);
            Vec3f natureColor = new Vec3f(2.5f, 0f, 2.8f);
            
            
            
            
            // The three checks are separate ifs, not else-ifs. A code path holding more than one
            // of the substrings draws every matching set, and a path holding none draws nothing
            // while the entity still lives.
            if (entity.Code.Path.Contains("-1"))
            {
                // Each set draws in the same order: two faded layers (colour, then black, slightly
                // larger), a core, a spike and a large white core. With Size 4 the sizes are 0.4 ×
                // 4 × 2.5 = 4, 0.4 × 4 × 2.8 = 4.48, 3.2, 4 and 6.
                float normalizationValue = 0.4f;
                RenderProjectileEnergyBallDarkFaded(normalizationValue * Size * 2.5f, airColorSpike2, deltaTime, plrPos, true); //0.4
                RenderProjectileEnergyBallDarkFaded(normalizationValue * Size * 2.8f, black, deltaTime, plrPos, true); //0.4
                RenderProjectileEnergyBallNatureCore(Size * 0.8f, airColorSpike3, deltaTime, plrPos); //0.8
                RenderProjectileEnergyBallNatureSpike(Size * 1f, airColorSpike2, deltaTime, plrPos); //1
                RenderProjectileEnergyBallNatureCore(Size * 1.5f, white, deltaTime, plrPos); //1.5
                // The spell name is the enum member's name as a string, so renaming the enum
                // member changes what the particle system receives.
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.transmutation1.ToString());

            }
            if (entity.Code.Path.Contains("-2"))
            {
                float normalizationValue = 0.4f;
                RenderProjectileEnergyBallDarkFaded(normalizationValue * Size * 2.5f, fireColor4, deltaTime, plrPos, true); //0.4
                RenderProjectileEnergyBallDarkFaded(normalizationValue * Size * 2.8f, black, deltaTime, plrPos, true); //0.4
                RenderProjectileEnergyBallNatureCore(Size * 0.8f, fireColor4, deltaTime, plrPos); //0.8
                RenderProjectileEnergyBallNatureSpike(Size * 1f, fireColorSpike, deltaTime, plrPos); //1
                RenderProjectileEnergyBallNatureCore(Size * 1.5f, white, deltaTime, plrPos); //1.5
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.transmutation2.ToString());
            }
            if (entity.Code.Path.Contains("-3"))
            {
                float normalizationValue = 0.4f;
                RenderProjectileEnergyBallDarkFaded(normalizationValue * Size * 2.5f, natureColor, deltaTime, plrPos, true); //0.4
                RenderProjectileEnergyBallDarkFaded(normalizationValue * Size * 2.8f, black, deltaTime, plrPos, true); //0.4
                RenderProjectileEnergyBallNatureCore(Size * 0.8f, natureColor, deltaTime, plrPos); //0.8
                RenderProjectileEnergyBallNatureSpike(Size * 1f, fireColorSpike2, deltaTime, plrPos); //1
                RenderProjectileEnergyBallNatureCore(Size * 1.5f, white, deltaTime, plrPos); //1.5
                ParticlesRM.SpawnParticleEntityProjectileSpell(entity.World, entity, true, ESpellNames.transmutation3.ToString());
            }
            
            #endregion


            // Restores the program that was active on entry. If none was active, nothing is
            // rebound.
            prevShader?.Use();
        }
    }

    /// <summary>
    /// A null mesh means there is nothing to free, and the early return also skips unregistering
    /// the renderer. Reload event subscriptions are removed first, so the API no longer keeps this
    /// instance reachable through them.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        capi.Event.ReloadShapes -= entity.MarkShapeModified;
        capi.Event.ReloadShader -= LoadShaderRust;
        capi.Event.ReloadShader -= LoadShaderSmooth;
        capi.Event.ReloadShader -= LoadShaderSmoothBubble;
        capi.Event.ReloadShader -= LoadShaderSmoothFaded;
        capi.Event.ReloadShader -= LoadShaderSpike;
        capi.Event.ReloadShader -= LoadShaderSpikeElectric;
        // With no mesh there is nothing to free.
        MeshRef mesh = meshref;
        if (mesh == null)
        {
            return;
        }

        capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterOIT);
        mesh.Dispose();
    }
    
    /// <summary>
    /// Only forwards to the base class; the spell layers are drawn in OnRenderFrame, not in the
    /// opaque pass.
    /// </summary>
    public override void DoRender3DOpaque(float dt, bool isShadowPass)
    {
        base.DoRender3DOpaque(dt, isShadowPass);
    }
    
    #region EnergyBalls
    
    /// <summary>
    /// Draws one spike layer with ShaderEnergyBallSpike. Its counterSmooth swings quickly, and it
    /// spins at 0.6 × counter2 radians about the view axis.
    /// </summary>
    private void RenderProjectileEnergyBallNatureSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
    {
        // The alive check is repeated in each layer method, so each one unregisters on its own
        // when reached for a dead entity.
        if (!entity.Alive)
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterOIT);
        }
        else
        {
            counter += deltaTime;
            counter2 += deltaTime;
            // About 1.2% of calls jump the time counter ahead by up to 20, which makes the
            // animation skip now and then.
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20f * (float)capi.World.Rand.NextDouble();
            }
            // Depth writes are off while the quad draws, so a layer does not hide the layers drawn
            // after it. The mask is turned back on before returning.
            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpike.Use();
            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;
            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpike.Uniform("u_time", counter);
            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            // Binds the scene colour as primaryFb and the scene depth as depthTex (unit 1). The
            // fragment shader samples the colour at a noise-shifted screen position and uses depth
            // to fade or discard fragments behind geometry.
            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderEnergyBallSpike.Uniform("counter", counter);
            // counterSmooth = 2 + 10·sin(ms/240) ranges from −8 to 12 with a period of about 1.5
            // seconds. That is much faster than the other layers, whose divisor is 24000.
            float counterSmooth = 2f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0) * 10f;
            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);
            // Converts pixel coordinates to 0–1 screen coordinates in the shader; at 1920 × 1080
            // this is about (0.00052, 0.00093).
            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));
            // Fixed at 0, so the shader's spike-noise seeds depend only on counterSmooth.
            int riftIndex = 0;
            cnt = (cnt + 1) % 3;
            matrixf.Identity();
            // The offsets put the entity relative to the camera, which keeps the float values
            // small. The quad is raised 0.125 above the entity position.
            float offsetX = (float)(entity.Pos.X - plrPos.X);
            float offsetZ = (float)(entity.Pos.Z - plrPos.Z);
            float offsetY = (float)(entity.Pos.Y - plrPos.Y);
            matrixf.Translate(offsetX, offsetY + 0.125f, offsetZ);
            // Multiplying by the camera matrix and then overwriting the upper-left 3×3 with
            // identity drops the camera rotation but keeps the translated position, so the quad
            // always faces the viewer.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;
            // 200π is a whole number of turns, and so is 0.6 × 200π = 120π. Because of that,
            // wrapping counter2 causes no jump in the rotation angle.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4f, (float)(Math.PI * 200));
            Random rand = capi.World.Rand;
            // Only Z is non-zero, so after billboarding the quad spins in the screen plane. With
            // deltaTime 0.016, counter2 grows 0.08 per layer call, turning this layer about 0.048
            // rad.
            Vec3d angleMotion = new Vec3d(0, 0, 0f + counter2 * 0.6f);
            matrixf.RotateX((float)angleMotion.X);
            matrixf.RotateY((float)angleMotion.Y);
            matrixf.RotateZ((float)angleMotion.Z);
            float scale = 1f;
            matrixf.Scale(scale, scale, scale);
            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
            // worldPos leaves out the 0.125 lift and has w = 0, so its length in the vertex shader
            // is the true camera distance.
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(offsetX, offsetY, offsetZ, 0f));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);
            capi.Render.RenderMesh(meshref);
            // The second time advance for this call, wrapped into [0, 200π). With the one at the
            // top, counter gains 2 × deltaTime per layer.
            counter = GameMath.Mod(counter + deltaTime, (float)(Math.PI * 200));
            ShaderEnergyBallSpike.Stop();
            capi.Render.GLDepthMask(true);
        }
    }

    /// <summary>
    /// Smooth-shader variant, spinning at 1 × counter2. Its rotation flag is not read, and
    /// OnRenderFrame does not call it.
    /// </summary>
    private void RenderProjectileEnergyBallNature(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
    {
        if (!entity.Alive)
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterOIT);
        }
        else
        {
            counter += deltaTime;
            counter2 += deltaTime;
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20f * (float)capi.World.Rand.NextDouble();
            }
            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmooth.Use();
            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;
            ShaderEnergyBallSmooth.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmooth.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmooth.Uniform("u_time", counter);
            ShaderEnergyBallSmooth.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmooth.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmooth.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmooth.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmooth.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            ShaderEnergyBallSmooth.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
            ShaderEnergyBallSmooth.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmooth.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderEnergyBallSmooth.Uniform("counter", counter);
            // counterSmooth = 200 ± 10 with a period of about 2.5 minutes, so the spike noise
            // changes slowly.
            float counterSmooth = 200.0f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / (240.0*100)) * 10.0f;
            ShaderEnergyBallSmooth.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmooth.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));
            int riftIndex = 0;
            cnt = (cnt + 1) % 3;
            matrixf.Identity();
            float offsetX = (float)(entity.Pos.X - plrPos.X);
            float offsetZ = (float)(entity.Pos.Z - plrPos.Z);
            float offsetY = (float)(entity.Pos.Y - plrPos.Y);
            matrixf.Translate(offsetX, offsetY + 0.125f, offsetZ);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;
            counter2 = GameMath.Mod(counter2 + deltaTime * 4f, (float)(Math.PI * 200));
            var rand = capi.World.Rand;
            Vec3d angleMotion = new Vec3d(0, 0, 0f + counter2 * 1f);
            matrixf.RotateX((float)angleMotion.X);
            matrixf.RotateY((float)angleMotion.Y);
            matrixf.RotateZ((float)angleMotion.Z);
            float scale = 1f;
            matrixf.Scale(scale, scale, scale);
            ShaderEnergyBallSmooth.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmooth.Uniform("worldPos", new Vec4f(offsetX, offsetY, offsetZ, 0f));
            ShaderEnergyBallSmooth.Uniform("riftIndex", riftIndex);
            capi.Render.RenderMesh(meshref);
            counter = GameMath.Mod(counter + deltaTime, (float)(Math.PI * 200));
            ShaderEnergyBallSmooth.Stop();
            capi.Render.GLDepthMask(true);
        }
    }
    
    /// <summary>
    /// Core layer: it binds ShaderEnergyBallSpike like the spike layer. It differs only in
    /// counterSmooth = 200 ± 100 and a slower spin of 0.5 × counter2.
    /// </summary>
    private void RenderProjectileEnergyBallNatureCore(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
    {
        if (!entity.Alive)
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterOIT);
        }
        else
        {
            counter += deltaTime;
            counter2 += deltaTime;
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20f * (float)capi.World.Rand.NextDouble();
            }
            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpike.Use();
            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;
            ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpike.Uniform("u_time", counter);
            ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
            ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderEnergyBallSpike.Uniform("counter", counter);
            // Range 100–300 with a period of about 151 seconds; the larger swing gives the core
            // more variation in outline than the smooth layers.
            float counterSmooth = 200.0f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / (240.0*100)) * 100.0f;
            ShaderEnergyBallSpike.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));
            int riftIndex = 0;
            cnt = (cnt + 1) % 3;
            matrixf.Identity();
            float offsetX = (float)(entity.Pos.X - plrPos.X);
            float offsetZ = (float)(entity.Pos.Z - plrPos.Z);
            float offsetY = (float)(entity.Pos.Y - plrPos.Y);
            matrixf.Translate(offsetX, offsetY + 0.125f, offsetZ);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;
            counter2 = GameMath.Mod(counter2 + deltaTime * 4f, (float)(Math.PI * 200));
            var rand = capi.World.Rand;
            Vec3d angleMotion = new Vec3d(0, 0, 0f + counter2 * 0.5f);
            matrixf.RotateX((float)angleMotion.X);
            matrixf.RotateY((float)angleMotion.Y);
            matrixf.RotateZ((float)angleMotion.Z);
            float scale = 1f;
            matrixf.Scale(scale, scale, scale);
            ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(offsetX, offsetY, offsetZ, 0f));
            ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);
            capi.Render.RenderMesh(meshref);
            counter = GameMath.Mod(counter + deltaTime, (float)(Math.PI * 200));
            ShaderEnergyBallSpike.Stop();
            capi.Render.GLDepthMask(true);
        }
    }
    
    /// <summary>
    /// Faded layer drawn first and second in each variant. Its rotation flag is not read, and it
    /// spins at 1 × counter2.
    /// </summary>
    private void RenderProjectileEnergyBallDarkFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
    {
        if (!entity.Alive)
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterOIT);
        }
        else
        {
            counter += deltaTime;
            counter2 += deltaTime;
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20f * (float)capi.World.Rand.NextDouble();
            }
            capi.Render.GLDepthMask(false);
            // This program is loaded in the constructor and reloaded once on each shader reload,
            // like the others.
            ShaderEnergyBallSmoothFaded.Use();
            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;
            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderEnergyBallSmoothFaded.Uniform("counter", counter);
            float counterSmooth = 200.0f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / (240.0*100)) * 10.0f;
            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));
            int riftIndex = 0;
            cnt = (cnt + 1) % 3;
            matrixf.Identity();
            float offsetX = (float)(entity.Pos.X - plrPos.X);
            float offsetZ = (float)(entity.Pos.Z - plrPos.Z);
            float offsetY = (float)(entity.Pos.Y - plrPos.Y);
            matrixf.Translate(offsetX, offsetY + 0.125f, offsetZ);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;
            counter2 = GameMath.Mod(counter2 + deltaTime * 4f, (float)(Math.PI * 200));
            var rand = capi.World.Rand;
            Vec3d angleMotion = new Vec3d(0, 0, 0f + counter2 * 1f);
            matrixf.RotateX((float)angleMotion.X);
            matrixf.RotateY((float)angleMotion.Y);
            matrixf.RotateZ((float)angleMotion.Z);
            float scale = 1f;
            matrixf.Scale(scale, scale, scale);
            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(offsetX, offsetY, offsetZ, 0f));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);
            capi.Render.RenderMesh(meshref);
            counter = GameMath.Mod(counter + deltaTime, (float)(Math.PI * 200));
            ShaderEnergyBallSmoothFaded.Stop();
            capi.Render.GLDepthMask(true);
        }
    }

    /// <summary>
    /// Electric spike layer: rotateleft picks a slow spin of +0.5 × counter2, otherwise a fast −3 ×
    /// counter2. The +3 value set first is always replaced.
    /// </summary>
    private void RenderProjectileEnergyBallDarkSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
    {
        if (!entity.Alive)
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterOIT);
        }
        else
        {
            counter += deltaTime;
            counter2 += deltaTime;
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20f * (float)capi.World.Rand.NextDouble();
            }
            capi.Render.GLDepthMask(false);
            ShaderEnergyBallSpikeElectric.Use();
            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;
            ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
            ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderEnergyBallSpikeElectric.Uniform("counter", counter);
            // counterSmooth = 20000 ± 100 gives very large noise coordinates, so the spikes change
            // quickly along the radius.
            float counterSmooth = 20000f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / (240.0*100)) * 100.0f;
            ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", counterSmooth);
            ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));
            int riftIndex = 0;
            cnt = (cnt + 1) % 3;
            matrixf.Identity();
            float offsetX = (float)(entity.Pos.X - plrPos.X);
            float offsetZ = (float)(entity.Pos.Z - plrPos.Z);
            float offsetY = (float)(entity.Pos.Y - plrPos.Y);
            matrixf.Translate(offsetX, offsetY + 0.125f, offsetZ);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;
            counter2 = GameMath.Mod(counter2 + deltaTime * 4f, (float)(Math.PI * 200));
            var rand = capi.World.Rand;
            Vec3d angleMotion = new Vec3d(0, 0, 0f + counter2 * 3f);
            if (rotateleft)
            {
                angleMotion = new Vec3d(0, 0, 0f + counter2 * 0.5f);
            } else
            {
                angleMotion = new Vec3d(0, 0, 0f - counter2 * 3f);
            }
            matrixf.RotateX((float)angleMotion.X);
            matrixf.RotateY((float)angleMotion.Y);
            matrixf.RotateZ((float)angleMotion.Z);
            float scale = 1f;
            matrixf.Scale(scale, scale, scale);
            ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(offsetX, offsetY, offsetZ, 0f));
            ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndex);
            capi.Render.RenderMesh(meshref);
            counter = GameMath.Mod(counter + deltaTime, (float)(Math.PI * 200));
            ShaderEnergyBallSpikeElectric.Stop();
            capi.Render.GLDepthMask(true);
        }
    }
    
    /// <summary>
    /// Maps a 0–255 channel onto 0–maxValue; for example 128 with maxValue 1 gives about 0.502.
    /// </summary>
    private float convertRGBToFloat(int rgbValue, float maxValue)
    {
        return (float)(rgbValue / 255f * maxValue);
    }
    
    /// <summary>
    /// GLSL 330 vertex stage: it projects the quad vertex through the model-view and projection
    /// matrices and passes UVs, fog values and the camera distance length(worldPos) on. The
    /// #include lines are not standard GLSL and must be expanded before compiling.
    /// </summary>
    private string GetVertexShaderCode() {
        return "\r\n\t\t\t#version 330 core\r\n\t\t\t#extension GL_ARB_explicit_attrib_location: enable\r\n\r\n\t\t\tlayout(location = 0) in vec3 vertexPosition;\r\n\t\t\tlayout(location = 1) in vec2 uvIn;\r\n\r\n\t\t\tuniform mat4 projectionMatrix;\r\n\t\t\tuniform mat4 modelViewMatrix;\r\n\t\t\tuniform vec4 worldPos;\r\n\r\n\t\t\tuniform vec4 rgbaTint;\r\n\t\t\tuniform vec3 rgbaAmbientIn;\r\n\t\t\tuniform vec4 rgbaLightIn;\r\n\t\t\tuniform vec4 rgbaGlowIn;\r\n\t\t\tuniform vec4 rgbaFogIn;\r\n\t\t\tuniform float fogMinIn;\r\n\t\t\tuniform float fogDensityIn;\r\n\r\n\r\n\t\t\tout vec2 uv;\r\n\t\t\tout float dist;\r\n\r\n\t\t\tout vec4 rgbaFog;\r\n\t\t\tout float fogAmount;\r\n\r\n\t\t\t#include vertexflagbits.ash\r\n\t\t\t#include fogandlight.vsh\r\n\r\n\t\t\tvoid main () {\r\n\t\t\t\tuv = uvIn;\r\n\t\t\t\tvec4 camPos = modelViewMatrix * vec4(vertexPosition, 1.0);\r\n\t\t\t\tgl_Position = projectionMatrix * camPos;\r\n\t\r\n\t\t\t\tfogAmount = getFogLevel(worldPos, fogMinIn, fogDensityIn);\r\n\t\r\n\t\t\t\trgbaFog = rgbaFogIn;\r\n\t\r\n\t\t\t\tdist = length(worldPos);\r\n\t\t\t}\r\n\t\t\t";
    }
    
    /// <summary>
    /// Fragment stage. It discards pixels more than 2 depth units behind the scene and samples the
    /// scene colour shifted by noise. Alpha is built from a noisy radial spike shape (f is 0 at the
    /// centre and 1 at the edge midpoints), raised to the 4th power and faded past 50 distance.
    /// Pixels below 0.02 alpha are discarded. Colour goes through the well-known sepia coefficients
    /// twice with a red shift, and is divided by 4 before fog.
    /// </summary>
    private string GetFragmentShaderCode() {
        return "\r\n\t\t\t#version 330 core\r\n\r\n\t\t\tconst float PI = 3.1415926535897932384626433832795;\r\n\r\n\t\t\tin vec2 uv;\r\n\t\t\tin float dist;\r\n\t\t\tin vec4 rgbaFog;\r\n\t\t\tin float fogAmount;\r\n\r\n\r\n\t\t\tout vec4 outColor;\r\n\r\n\t\t\tuniform int riftIndex;\r\n\t\t\tuniform sampler2D primaryFb;\r\n\t\t\tuniform sampler2D depthTex;\r\n\t\t\tuniform vec2 invFrameSize;\r\n\t\t\tuniform float counter;\r\n\t\t\tuniform float counterSmooth;\r\n\r\n\t\t\t#include noise2d.ash\r\n\t\t\t#include fogandlight.fsh\r\n\r\n\r\n\t\t\tvoid main()\r\n\t\t\t{\r\n\t\t\t\tfloat x = gl_FragCoord.x * invFrameSize.x;\r\n\t\t\t\tfloat y = gl_FragCoord.y * invFrameSize.y;\r\n\t\r\n\t\t\t\tfloat z1 = linearDepth(texture(depthTex, vec2(x,y)).r); //depth from gbuffer depth, a float32 texture\r\n\t\t\t\tfloat z2 = linearDepth(gl_FragCoord.z);\r\n\t\r\n\t\t\t\tfloat aDiff = max(0, z2 - z1) * 1000;\r\n\t\t\t\tif (aDiff > 2) discard;\r\n\t\r\n\t\t\t\tfloat f = length(uv - 0.5) * 2;\r\n\t\r\n\t\t\t\tfloat noise = \r\n\t\t\t\t\tcnoise2(vec2(gl_FragCoord.x / 300, gl_FragCoord.y / 300 - counter / 3))  / 50.0\r\n\t\t\t\t\t+ cnoise2(vec2(gl_FragCoord.x / 200, gl_FragCoord.y / 200 - counter / 4))  / 75.0\r\n\t\t\t\t\t+ cnoise2(vec2(gl_FragCoord.x / 2, gl_FragCoord.y / 2 - counter)) / 200.0\r\n\t\t\t\t;\r\n\t\r\n\t\t\t\tvec4 col = texture(primaryFb, vec2(x,y) + noise);\r\n\t\r\n\t\t\t\tfloat seed = riftIndex/10.0 + counterSmooth / 10.0;\r\n\t\t\t\tfloat spikeNoise = cnoise2(vec2(riftIndex, f * counterSmooth/100.0)) + cnoise2(vec2(riftIndex + 4, f * counterSmooth/10.0)) / 15.0;\r\n\t\t\t\tfloat angle = mod(atan(uv.y - 0.5, uv.x - 0.5) + spikeNoise, 2*3.14159);\r\n\t\r\n\t\t\t\tfloat k = cnoise2(vec2(angle * 20, seed))/4 + cnoise2(vec2(angle * 5, seed))/4 + cnoise2(vec2(seed, angle));\r\n\t\t\t\tk = k / 2 + 1;\r\n\t\t\t\tk = (k - 0.2) * 1.3;\r\n\t\r\n\t\t\t\tfloat b = pow(1.2 - f * k, 1.2);\r\n\t\r\n\t\t\t\tb *= pow(1 - f, 0.1);\r\n\t\r\n\t\t\t\tcol.a = clamp(b, 0, 1);\r\n\t\t\t\tcol.a = pow(col.a, 4);\r\n\t\t\t\tcol.a = clamp(col.a - aDiff, 0, 1);\r\n\t\r\n\t\t\t\tcol.a -= clamp((dist * (1 + fogAmount/2.0) - 50) / 40, 0, 0.7 + fogAmount * 0.3);\r\n\t\r\n\t\t\t\tif (col.a < 0.02) discard;\r\n\t\r\n\t\t\t\tvec3 rust = vec3(\r\n\t\t\t\t\t\t(col.r * 0.393) + (col.g * 0.769) + (col.b * 0.189),\r\n\t\t\t\t\t\t(col.r * 0.349) + (col.g * 0.686) + (col.b * 0.168),\r\n\t\t\t\t\t\t(col.r * 0.272) + (col.g * 0.534) + (col.b * 0.131)\r\n\t\t\t\t);\r\n\t\r\n\t\t\t\tfloat fg = 1 + clamp(f * 20 - 2, 0.13, 1) * cnoise2(vec2(angle*20, seed));\r\n\t\r\n\t\t\t\trust.r *= fg;\r\n\t\t\t\trust.g /= fg;\r\n\t\r\n\t\r\n\t\t\t\trust = vec3(\r\n\t\t\t\t\t\t(rust.r * 0.393) + (rust.g * 0.769) + (rust.b * 0.189),\r\n\t\t\t\t\t\t(rust.r * 0.349) + (rust.g * 0.686) + (rust.b * 0.168),\r\n\t\t\t\t\t\t(rust.r * 0.272) + (rust.g * 0.534) + (rust.b * 0.131)\r\n\t\t\t\t);\r\n\t\r\n\t\t\t\tfloat gdiff = min(col.g, 0.1);\r\n\t\t\t\tfloat bdiff = min(col.b, 0.1);\r\n\t\t\t\trust.g -= gdiff;\r\n\t\t\t\trust.b -= bdiff;\r\n\t\t\t\trust.r += gdiff + bdiff;\r\n\t\t\t\tcol.rgb = mix(col.rgb, rust, 1);\r\n\t\t\t\tcol.rgb /= 4;\r\n\t\r\n\t\t\t\toutColor = applyFog(col, fogAmount);\r\n\t\t\t}\r\n\t\t\t";
    }
    #endregion
}
