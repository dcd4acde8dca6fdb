/*
 * Draws a camera-facing portal effect centred on one block position in the AfterBlit stage, for as
 * long as the portal block stays there. OnRenderFrame skips frames until the client is ready,
 * checks the block and its block entity, and suspends whatever shader is active. It then shrinks
 * the shared size value, runs the outer pass three times and the inner pass once, and restores the
 * shader. Both passes reuse one Matrixf and the registry's shared quad mesh and shaders, and each
 * keeps its own time counter for rotation. The renderer unregisters itself through Dispose as soon
 * as the block is gone.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;

namespace dravolor.src.client.renderer.block;
public class MagicStationThaumicFoundryPortalRendererRM : IRenderer, IDisposable
{
    // Fields
    ICoreClientAPI capi;

    public ParticleSystemRM ParticlesRM;

    // Properties
    MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
    /// <summary>
    /// Block whose centre the quads are drawn around; both passes measure their offsets from it to
    /// the player every frame.
    /// </summary>
    BlockPos pos;
    IShaderProgram ShaderMagicStationThaumicFoundryPortalInner => ModSystemShaderRegistryRM.ShaderMagicStationThaumicFoundryPortalInner;
    IShaderProgram ShaderMagicStationThaumicFoundryPortalOuter => ModSystemShaderRegistryRM.ShaderMagicStationThaumicFoundryPortalOuter;
    /// <summary>
    /// Shared by both passes; each pass resets it to identity before building its model-view
    /// matrix, so nothing carries over between draws.
    /// </summary>
    Matrixf matrixf;
    /// <summary>
    /// Seconds accumulated by the outer pass; that pass runs three times per frame, so this grows
    /// by three frame times each frame.
    /// </summary>
    private float counter1;
    /// <summary>
    /// Seconds accumulated by the inner pass, one frame time per frame.
    /// </summary>
    private float counter2;
    /// <summary>
    /// Added to each quad's base size; set to 20 by the constructor and decayed toward zero in
    /// OnRenderFrame.
    /// </summary>
    private float CurrentSize = 0f;

    /// <summary>
    /// Lets UnregisterRenderer run its work only once, so repeated Dispose calls do nothing after
    /// the first.
    /// </summary>
    private bool rendererRegistered;

    public double RenderOrder => 0.05;
    
    public int RenderRange => 100;

    public void Dispose()
    {
        // Remove rendering listener
        UnregisterRenderer();
    }

    // Methods
    public MagicStationThaumicFoundryPortalRendererRM(ICoreClientAPI capi, BlockPos pos)
    {
        this.capi = capi;
        this.matrixf = new Matrixf();
        
        // Registration happens at construction, so the instance is drawn from the next AfterBlit
        // frame with no further setup.
        this.capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);

        this.rendererRegistered = true;
        
        this.ParticlesRM = new ParticleSystemRM();
        this.ParticlesRM.InitEntityParticles();

        this.pos = pos;
        // The quads start 20 units larger than their resting size and shrink from there.
        this.CurrentSize = 20f;

    }

    // Methods
    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {

        // Each of these early returns skips the whole frame, so size decay and the rotation
        // counters also pause while the game is paused or the player is not ready.
        if (!(this.capi.PlayerReadyFired))
        {
            return;
        }

        if (this.capi.IsGamePaused)
        {
            return;
        }

        if (this.capi.World.Player.Entity.AnimManager.HeadController == null)
        {
            return;
        }


        // Once the position no longer holds the portal block, the renderer unregisters itself and
        // OnRenderFrame is no longer called.
        if (this.capi.World.BlockAccessor.GetBlock(this.pos) is not BlockStationThaumicFoundryPortalRM)
        {
            this.Dispose();
            return;
        }

        if (this.capi.World.BlockAccessor.GetBlock(this.pos).Id != 0 && !this.capi.World.BlockAccessor.GetBlock(this.pos).Code.Path.Contains("thaumicfoundryportal-"))
        {
            this.Dispose();
            return;
        }

        // A missing or different block entity skips only this frame; the renderer stays registered
        // and checks again on the next frame.
        if (
                this.capi.World.BlockAccessor.GetBlockEntity(this.pos)
                    is not BlockEntityStationThaumicFoundryPortalRM blockEntityStationThaumicFoundryPortalRM
            )
        {
            return;
        }

        var camPos = this.capi.World.Player.Entity.CameraPos;
        EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

        // The shader that was active before this renderer ran is stopped here and started again at
        // the end, so the passes can switch shaders freely in between.
        IShaderProgram? shaderToUse = this.capi.Render.CurrentActiveShader;
        if (shaderToUse == null)
        {
        }
        else
        {
            shaderToUse.Stop();
        }

        // Colors
        Vec3f PortalBlue = new Vec3f(-2f, -2f, -2f);
        Vec3f PortalWhite = new Vec3f(255f, 255f, 255f);

        // Each frame takes one percent off the size, so 20 becomes 19.8, then 19.602, and so on,
        // approaching zero without reaching it; values of 21 or more are left alone.
        if (this.CurrentSize < 21f && this.CurrentSize > 0f)
        {
            this.CurrentSize -= this.CurrentSize * 0.01f;
        }

        // Keeps the size from dropping below zero, so the base sizes below are the smallest ever
        // drawn.
        if (this.CurrentSize < 0f)
        {
            this.CurrentSize = 0f;
        }

        // Each outer call also advances counter1, so the outer spin runs at three times frame
        // time; the inner quad is drawn last, over the three outer ones.
        this.RenderProjectileMagicStationThaumicFoundryPortalOuter(1.5f + this.CurrentSize, PortalBlue, deltaTime, plrPos, true);
        this.RenderProjectileMagicStationThaumicFoundryPortalOuter(1.5f + this.CurrentSize, PortalBlue, deltaTime, plrPos, true);
        this.RenderProjectileMagicStationThaumicFoundryPortalOuter(1.5f + this.CurrentSize, PortalBlue, deltaTime, plrPos, true);
        
        this.RenderProjectileMagicStationThaumicFoundryPortalInner(1.25f + this.CurrentSize, PortalWhite, deltaTime, plrPos, true);
        
        if (shaderToUse == null)
        {
        }
        else
        {
            shaderToUse.Use();
        }

    }
    
    /// <summary>
    /// Draws one quad with the inner shader at the block centre, facing the camera and spinning
    /// slowly around the view axis.
    /// </summary>
    private void RenderProjectileMagicStationThaumicFoundryPortalInner(
        float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
    {
        IShaderProgram shader = this.ShaderMagicStationThaumicFoundryPortalInner;
        MeshRef? mesh = this.MeshRef;
        if (shader == null || mesh == null)
        {
            return;
        }

        this.counter2 += deltaTime;

        // Depth writes stay off while the quad draws so it does not block anything drawn after it,
        // and are switched back on once it is done.
        this.capi.Render.GLDepthMask(false);
        shader.Use();

        int fbWidth = this.capi.Render.FrameWidth;
        int fbHeight = this.capi.Render.FrameHeight;
        shader.Uniform("projectileSize", projectileSize);
        shader.Uniform("rgbaFogIn", this.capi.Render.FogColor);
        shader.Uniform("fogMinIn", 0f);
        shader.Uniform("fogDensityIn", 0f);
        shader.Uniform("rgbaAmbientIn", this.capi.Render.AmbientColor);
        shader.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
        // Gives the shader the main framebuffer's colour and depth, with depth on texture unit 1.
        shader.BindTexture2D("primaryFb", this.capi.Render.FrameBuffers[0].ColorTextureIds[0]);
        shader.BindTexture2D("depthTex", this.capi.Render.FrameBuffers[0].DepthTextureId, 1);
        shader.UniformMatrix("projectionMatrix", this.capi.Render.CurrentProjectionMatrix);
        shader.Uniform("counter", this.counter2);
        // Swings between 0 and 200 over a cycle of about 15 seconds (2π × 2400 ms).
        float counterSmooth = 100f + (float)GameMath.Sin(
            this.capi.InWorldEllapsedMilliseconds / 2400.0) * 100f;
        shader.Uniform("counterSmooth", counterSmooth);
        // One pixel's size in texture units, e.g. 1/1920 horizontally on a 1920-wide frame.
        shader.Uniform("invFrameSize", new Vec2f(1f / fbWidth, 1f / fbHeight));

        this.matrixf.Identity();


        // Offset from the player to the block centre, with +0.5 on each axis to reach the middle
        // of the block.
        float offsetXEmissive = (float)(this.pos.X - plrPos.X) + 0.5f;
        float offsetYEmissive = (float)(this.pos.Y - plrPos.Y) + 0.5f;
        float offsetZEmissive = (float)(this.pos.Z - plrPos.Z) + 0.5f;

        this.matrixf.Translate(offsetXEmissive, offsetYEmissive, offsetZEmissive);
        // After the camera matrix is applied, the upper-left 3×3 is reset to identity. This drops
        // the camera's rotation but keeps the translated position, so the quad always faces the
        // viewer.
        this.matrixf.ReverseMul(this.capi.Render.CameraMatrixOriginf);
        this.matrixf.Values[0] = 1f;
        this.matrixf.Values[1] = 0f;
        this.matrixf.Values[2] = 0f;
        this.matrixf.Values[4] = 0f;
        this.matrixf.Values[5] = 1f;
        this.matrixf.Values[6] = 0f;
        this.matrixf.Values[8] = 0f;
        this.matrixf.Values[9] = 0f;
        this.matrixf.Values[10] = 1f;
        Vec3d randomParticleVelocityAndRotation = new Vec3d(0.0d, 0.0d, 0f + this.counter2 * 0.005f);
        // The flag picks the spin direction; OnRenderFrame always passes true, so the inner quad
        // turns at -0.0005 radians per accumulated second.
        if (rotation)
        {
            randomParticleVelocityAndRotation =
                new Vec3d(0.0d, 0.0d, 0f + this.counter2 * -0.0005f);
        }
        else
        {
            randomParticleVelocityAndRotation =
                new Vec3d(0.0d, 0.0d, 0f + this.counter2 * 0.0005f);
        }
        this.matrixf.RotateX((float)randomParticleVelocityAndRotation.X);
        this.matrixf.RotateY((float)randomParticleVelocityAndRotation.Y);
        this.matrixf.RotateZ((float)randomParticleVelocityAndRotation.Z);
        // Scale stays at one; the visible size comes from the projectileSize uniform instead.
        float size = 1f;
        this.matrixf.Scale(size, size, size);
        shader.UniformMatrix("modelViewMatrix", this.matrixf.Values);
        shader.Uniform("worldPos",
            new Vec4f(offsetXEmissive, offsetYEmissive, offsetZEmissive, 0f));
        this.capi.Render.RenderMesh(mesh);

        shader.Stop();
        this.capi.Render.GLDepthMask(true);
    }
    
    /// <summary>
    /// Draws one outer quad the same way as the inner pass, but with its own shader, colour
    /// uniform, counter and a faster spin.
    /// </summary>
    private void RenderProjectileMagicStationThaumicFoundryPortalOuter(
        float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
    {
        IShaderProgram shader = this.ShaderMagicStationThaumicFoundryPortalOuter;
        MeshRef? mesh = this.MeshRef;
        if (shader == null || mesh == null)
        {
            return;
        }

        this.counter1 += deltaTime;

        this.capi.Render.GLDepthMask(false);
        shader.Use();

        int fbWidth = this.capi.Render.FrameWidth;
        int fbHeight = this.capi.Render.FrameHeight;
        shader.Uniform("projectileSize", projectileSize);
        shader.Uniform("projectilePrimaryColor", rgbcolorVec);
        shader.Uniform("rgbaFogIn", this.capi.Render.FogColor);
        shader.Uniform("fogMinIn", 0f);
        shader.Uniform("fogDensityIn", 0f);
        shader.Uniform("rgbaAmbientIn", this.capi.Render.AmbientColor);
        shader.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
        shader.BindTexture2D("primaryFb", this.capi.Render.FrameBuffers[0].ColorTextureIds[0]);
        shader.BindTexture2D("depthTex", this.capi.Render.FrameBuffers[0].DepthTextureId, 1);
        shader.UniformMatrix("projectionMatrix", this.capi.Render.CurrentProjectionMatrix);
        shader.Uniform("counter", this.counter1);
        // Swings between 900 and 1100 on the same 15-second cycle as the inner pass.
        float counterSmooth = 1000f + (float)GameMath.Sin(
            this.capi.InWorldEllapsedMilliseconds / 2400.0) * 100f;
        shader.Uniform("counterSmooth", counterSmooth);
        shader.Uniform("invFrameSize", new Vec2f(1f / fbWidth, 1f / fbHeight));
        int index = 0;
        this.matrixf.Identity();


        float offsetXEmissive = (float)(this.pos.X - plrPos.X) + 0.5f;
        float offsetYEmissive = (float)(this.pos.Y - plrPos.Y) + 0.5f;
        float offsetZEmissive = (float)(this.pos.Z - plrPos.Z) + 0.5f;

        this.matrixf.Translate(offsetXEmissive, offsetYEmissive, offsetZEmissive);
        this.matrixf.ReverseMul(this.capi.Render.CameraMatrixOriginf);
        this.matrixf.Values[0] = 1f;
        this.matrixf.Values[1] = 0f;
        this.matrixf.Values[2] = 0f;
        this.matrixf.Values[4] = 0f;
        this.matrixf.Values[5] = 1f;
        this.matrixf.Values[6] = 0f;
        this.matrixf.Values[8] = 0f;
        this.matrixf.Values[9] = 0f;
        this.matrixf.Values[10] = 1f;
        // A hundred times the inner rate per counter second. At 60 fps counter1 grows by about 3
        // per second, which gives about -0.15 radians of turn per second.
        Vec3d randomParticleVelocityAndRotation = new Vec3d(0.0d, 0.0d, 0f + this.counter1 * 0.05f);
        if (rotation)
        {
            randomParticleVelocityAndRotation =
                new Vec3d(0.0d, 0.0d, 0f + this.counter1 * -0.05f);
        }
        else
        {
            randomParticleVelocityAndRotation =
                new Vec3d(0.0d, 0.0d, 0f + this.counter1 * 0.05f);
        }
        this.matrixf.RotateX((float)randomParticleVelocityAndRotation.X);
        this.matrixf.RotateY((float)randomParticleVelocityAndRotation.Y);
        this.matrixf.RotateZ((float)randomParticleVelocityAndRotation.Z);
        float size = 1f;
        this.matrixf.Scale(size, size, size);
        shader.UniformMatrix("modelViewMatrix", this.matrixf.Values);
        shader.Uniform("worldPos",
            new Vec4f(offsetXEmissive, offsetYEmissive, offsetZEmissive, 0f));
        
        // index is always 0 here, so every outer draw sends the same riftIndex.
        shader.Uniform("riftIndex", index);
        this.capi.Render.RenderMesh(mesh);

        shader.Stop();
        this.capi.Render.GLDepthMask(true);
    }
    
    private void UnregisterRenderer()
    {
        if (!this.rendererRegistered)
        {
            return;
        }

        // Takes this instance out of the AfterBlit stage it joined in the constructor.
        this.capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
        this.rendererRegistered = false;
    }

    public static string NAME { get; } = "MagicStationThaumicFoundryPortalRendererRM";
}
