/*
 * Draws a glow that follows a summoned-light block on the client, for as long as the block stays
 * at its position. The constructor registers the renderer for the AfterBlit stage and sets the
 * glow size to 25. Each frame, OnRenderFrame checks the block, picks two colours from the block
 * entity, shrinks the shared size and draws three inner quads and two outer quads. Both draw
 * helpers use the same matrix field and time counter, save and restore the shader and depth state
 * around each quad, and place each quad as a billboard at the block centre.
 */
using System;
using dravolor.src.common.block.spell;
using dravolor.src.common.blockentity.spell;
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer.block;

public class ShapeBlockSpellSummonLightRendererRM : IRenderer
{
    private readonly ICoreClientAPI capi;
    public ParticleSystemRM ParticlesRM;
    public static string NAME { get; } = "ShapeBlockSpellSummonLightRendererRM";

    /// <summary>
    /// Extra size added to every quad. It starts at 25 and loses 2.5% each frame, so 25 becomes
    /// 24.375, and after about 92 frames it is near 2.4. It gets close to zero but never reaches
    /// it.
    /// </summary>
    private float CurrentSize = 0;

    private BlockPos pos;

    private MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
    private IShaderProgram ShaderBlockSpellSummonLightInner => ModSystemShaderRegistryRM.ShaderBlockSpellSummonLightInner;
    private IShaderProgram ShaderBlockSpellSummonLightOuter => ModSystemShaderRegistryRM.ShaderBlockSpellSummonLightOuter;

    /// <summary>
    /// One matrix shared by both draw helpers. Each call resets it with Identity, so no state
    /// carries over between quads.
    /// </summary>
    private Matrixf matrixf = new Matrixf();

    /// <summary>
    /// Time value for the shaders. Every quad call adds deltaTime, so with five calls a frame it
    /// grows by five deltaTimes per frame.
    /// </summary>
    private float counter1 = 0;

    public double RenderOrder => 0.05;
    public int RenderRange => 100;

    /// <summary>
    /// Makes sure the renderer is unregistered at most once, even when Dispose is called again.
    /// </summary>
    private bool rendererRegistered;

    public ShapeBlockSpellSummonLightRendererRM(ICoreClientAPI capi, BlockPos pos)
    {
        this.capi = capi;

        // The renderer draws during AfterBlit because the helpers read colour and depth from frame
        // buffer 0.
        capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
        rendererRegistered = true;
        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();

        this.pos = pos;
        CurrentSize = 25;
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        if (!capi.PlayerReadyFired) return;
        if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null) return;
        // When the block is replaced or removed, the renderer unregisters itself. Nothing else
        // ends its life.
        if (capi.World.BlockAccessor.GetBlock(pos) is not BlockSpellSummonLightRM)
        {
            Dispose();
            return;
        }
        var be = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntitySpellSummonLightRM;
        // If the block is present but has no matching block entity, nothing is drawn this frame,
        // and the renderer stays registered.
        if (be != null)
        {
            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);
            var prevShader = capi.Render.CurrentActiveShader;
            // Stops the shader that was active, so the glow programs can bind their own. It is
            // started again after the last quad.
            prevShader?.Stop();

            // Default colours: grey for the inner glow and white for the outer one. A colour name
            // that matches none of the checks below keeps these defaults.
            int a = 250;
            int r = 200;
            int g = 200;
            int b = 200;
            
            Vec3f fxColor = new Vec3f();
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, r, g, b), ref fxColor);

            Vec3f fxColorWhiteParticle = new Vec3f();
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 255, 255, 255), ref fxColorWhiteParticle);


            if (be.ColorOfLight != null)
            {
                // Each known name sets a darker inner tint and a brighter outer tint. The checks
                // do not exclude each other, but a single name matches at most one of them.
                if (be.ColorOfLight.Equals("red"))
                {
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 150, 0, 0), ref fxColor);
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 255, 0, 0), ref fxColorWhiteParticle);
                }

                if (be.ColorOfLight.Equals("orange"))
                {
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 150, 50, 0), ref fxColor);
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 255, 105, 0), ref fxColorWhiteParticle);
                }

                if (be.ColorOfLight.Equals("yellow"))
                {
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 150, 150, 0), ref fxColor);
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 255, 255, 0), ref fxColorWhiteParticle);
                }


                if (be.ColorOfLight.Equals("green"))
                {
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 0, 150, 0), ref fxColor);
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 0, 250, 0), ref fxColorWhiteParticle);
                }

                if (be.ColorOfLight.Equals("teal"))
                {
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 0, 180, 108), ref fxColor);
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 0, 255, 156), ref fxColorWhiteParticle);
                }

                if (be.ColorOfLight.Equals("lightblue"))
                {
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 0, 128, 128), ref fxColor);
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 0, 190, 190), ref fxColorWhiteParticle);
                }

                if (be.ColorOfLight.Equals("blue"))
                {
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 0, 50, 180), ref fxColor);
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 0, 50, 255), ref fxColorWhiteParticle);
                }


                if (be.ColorOfLight.Equals("purple"))
                {
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 150, 0, 210), ref fxColor);
                    ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(a, 200, 0, 255), ref fxColorWhiteParticle);
                }
            }

            // The size only decays while it lies between 0 and 26. Zero stays zero, values above
            // 26 are reset to 25, and negative values are set to 0.
            if (CurrentSize < 26f && CurrentSize > 0f)
            {
                CurrentSize -= CurrentSize * 0.025f;
            }

            if (CurrentSize > 26f)
            {
                CurrentSize = 25;
            }

            if (CurrentSize < 0f)
            {
                CurrentSize = 0;
            }

            // The inner quads use the spinning shader with typeIn 0. The outer quads use typeIn 1,
            // and the rotation flag makes them stay unrotated.
            RenderProjectileBlockSpellSummonLightInner(2.75f + CurrentSize,fxColor, deltaTime, plrPos, true, 0);
            RenderProjectileBlockSpellSummonLightInner(2.95f + CurrentSize, fxColor, deltaTime, plrPos, true, 0);
            RenderProjectileBlockSpellSummonLightInner(2.95f + CurrentSize, fxColor, deltaTime, plrPos, true, 0);

            RenderProjectileBlockSpellSummonLightOuter(3f + CurrentSize, fxColorWhiteParticle, deltaTime, plrPos, true, 1);
            RenderProjectileBlockSpellSummonLightOuter(3.5f + CurrentSize, fxColorWhiteParticle, deltaTime, plrPos, true, 1);

            prevShader?.Use();
        }
    }

    public void Dispose()
    {
        UnregisterRenderer();
    }

    /// <summary>
    /// Draws one quad with the inner shader at the block centre. Returns early if the shader or
    /// shared mesh is not loaded yet.
    /// </summary>
    private void RenderProjectileBlockSpellSummonLightInner(float projectileSize,Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos,
        bool rotation, int typeIn)
    {
        IShaderProgram prog = ShaderBlockSpellSummonLightInner;
        MeshRef meshRef = MeshRef;
        if (prog == null || meshRef == null) return;

        counter1 += deltaTime;

        // Depth writes are turned off so the glow does not hide what is behind it. They are turned
        // back on after the mesh is drawn.
        capi.Render.GLDepthMask(false);
        prog.Use();

        int width = capi.Render.FrameWidth;
        int height = capi.Render.FrameHeight;


        prog.Uniform("projectileSize", projectileSize);
        prog.Uniform("projectilePrimaryColor", rgbcolorVec);
        prog.Uniform("u_time", counter1);
        prog.Uniform("rgbaFogIn", capi.Render.FogColor);
        prog.Uniform("fogMinIn", 0f);
        prog.Uniform("fogDensityIn", 0f);
        prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        prog.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
        // Binds the scene colour and depth from frame buffer 0 to texture units 0 and 1 for the
        // shader to sample.
        prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
        prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
        prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

        prog.Uniform("counter", counter1);
        // typeIn 0 gives values between 99990 and 100010. typeIn 1 swings slowly between -90 and
        // 110. typeIn 2 swings between -990 and 1010.
        float counterSmoothVal = 100000f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0) * 10;

        if (typeIn == 1)
        {
            counterSmoothVal = 10f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 100;
        }

        if (typeIn == 2)
        {
            counterSmoothVal = 10f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0) * 1000;
        }
        
        prog.Uniform("counterSmooth", counterSmoothVal);
        // Reciprocal of the frame size. For example, a 1920-pixel-wide frame gives about 0.00052
        // per pixel.
        prog.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));
        
        int riftIndex = 0;

        matrixf.Identity();
        // Block centre relative to the player. For example, a block at X=10 with the player at 9.2
        // gives dx = 1.3.
        float dx = (float)(pos.X + 0.5f - plrPos.X);
        float dy = (float)(pos.Y + 0.5f - plrPos.Y);
        float dz = (float)(pos.Z + 0.5f - plrPos.Z);
        matrixf.Translate(dx, dy, dz);
        matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

        // Overwrites the upper 3x3 part of the model-view matrix with identity. This removes the
        // camera rotation but keeps the translation, so the quad always faces the camera.
        matrixf.Values[0] = 1;
        matrixf.Values[1] = 0;
        matrixf.Values[2] = 0;

        matrixf.Values[4] = 0;
        matrixf.Values[5] = 1;
        matrixf.Values[6] = 0;

        matrixf.Values[8] = 0;
        matrixf.Values[9] = 0;
        matrixf.Values[10] = 1;

        Vec3d tmpPos = new Vec3d(0, 0, 0f + counter1 * 0.05f);
        // In this helper, both branches spin the quad around Z by counter1 * 0.05 radians.
        if (rotation) tmpPos = new Vec3d(0, 0, 0f + counter1 * 0.05f);
        else tmpPos = new Vec3d(0, 0, 0f + counter1 * 0.05f);
        

        
        matrixf.RotateX((float)tmpPos.X);
        matrixf.RotateY((float)tmpPos.Y);
        // The Z rotation spins the quad within the screen plane, because the matrix is already
        // facing the camera.
        matrixf.RotateZ((float)tmpPos.Z);
        
        float visualScale = 1;
        matrixf.Scale(visualScale, visualScale, visualScale);
        prog.UniformMatrix("modelViewMatrix", matrixf.Values);
        prog.Uniform("worldPos", new Vec4f(dx, dy, dz, 0f));
        prog.Uniform("riftIndex", riftIndex);
        // Draws the shared quad mesh. Its on-screen size comes from the projectileSize uniform,
        // since the matrix scale stays at 1.
        capi.Render.RenderMesh(meshRef);
        prog.Stop();
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Draws one quad with the outer shader at the block centre. It sets the same uniforms and the
    /// same billboard matrix as the inner helper.
    /// </summary>
    private void RenderProjectileBlockSpellSummonLightOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos,
        bool rotation, int typeIn)
    {
        IShaderProgram prog = ShaderBlockSpellSummonLightOuter;
        MeshRef meshRef = MeshRef;
        if (prog == null || meshRef == null) return;

        // Adds to the same counter1 the inner helper uses, so both shaders share one timeline.
        counter1 += deltaTime;

        capi.Render.GLDepthMask(false);
        prog.Use();

        int width = capi.Render.FrameWidth;
        int height = capi.Render.FrameHeight;


        prog.Uniform("projectileSize", projectileSize);
        prog.Uniform("projectilePrimaryColor", rgbcolorVec);
        prog.Uniform("u_time", counter1);
        prog.Uniform("rgbaFogIn", capi.Render.FogColor);
        prog.Uniform("fogMinIn", 0f);
        prog.Uniform("fogDensityIn", 0f);
        prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        prog.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
        prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
        prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
        prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

        prog.Uniform("counter", counter1);
        float counterSmoothVal = 100000f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0) * 10;

        if (typeIn == 1)
        {
            counterSmoothVal = 10f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 100;
        }
        
        if (typeIn == 2)
        {
            counterSmoothVal = 10f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0) * 1000;
        }
        
        prog.Uniform("counterSmooth", counterSmoothVal);
        prog.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));
        int riftIndex = 0;

        matrixf.Identity();
        float dx = (float)(pos.X + 0.5f - plrPos.X);
        float dy = (float)(pos.Y + 0.5f - plrPos.Y);
        float dz = (float)(pos.Z + 0.5f - plrPos.Z);
        matrixf.Translate(dx, dy, dz);
        // Applies the camera matrix after the translation, which puts the block-relative offset
        // into view space.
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

        Vec3d tmpPos = new Vec3d(0, 0, 0f + counter1 * 0.05f);
        // When rotation is true, the outer quad is not rotated at all. Otherwise it spins like the
        // inner quads.
        if (rotation) tmpPos = new Vec3d(0, 0, 0);
        else tmpPos = new Vec3d(0, 0, 0f + counter1 * 0.05f);
        

        matrixf.RotateX((float)tmpPos.X);
        matrixf.RotateY((float)tmpPos.Y);
        matrixf.RotateZ((float)tmpPos.Z);
        

        float visualScale = 1;
        matrixf.Scale(visualScale, visualScale, visualScale);
        prog.UniformMatrix("modelViewMatrix", matrixf.Values);
        prog.Uniform("worldPos", new Vec4f(dx, dy, dz, 0f));
        prog.Uniform("riftIndex", riftIndex);
        capi.Render.RenderMesh(meshRef);
        prog.Stop();
        // Turns depth writes back on for later renderers in the AfterBlit stage.
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Unregisters from the AfterBlit stage, the stage used at registration, and clears the flag so
    /// later calls do nothing.
    /// </summary>
    private void UnregisterRenderer()
    {
        if (!rendererRegistered) return;
        capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
        rendererRegistered = false;
    }
}
