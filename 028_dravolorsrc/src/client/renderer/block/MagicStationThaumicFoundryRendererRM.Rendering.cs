/*
 * Draws a glowing, camera-facing quad effect one block above a foundry core block while that core
 * holds a tablet. The effect is built from custom shader passes that sample the primary
 * framebuffer's colour and depth. The constructor registers the renderer for the AfterBlit stage,
 * uploads one shared quad mesh, and loads the shaders, reloading them whenever the game reloads
 * shaders. OnRenderFrame checks the world state, eases CurrentSize down, then runs three outer
 * passes and one inner pass, and rebinds whatever shader was active before. Dispose reverses each
 * registration the constructor made.
 */
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.block
{
    public partial class MagicStationThaumicFoundryRendererRM : IRenderer, IDisposable
    {
        /// <summary>
        /// Single quad mesh shared by every pass. It is uploaded once in the constructor and
        /// released in Dispose.
        /// </summary>
        MeshRef meshref;
        public IShaderProgram? ShaderMagicStationThaumicFoundryInner { get; private set; }
        public IShaderProgram? ShaderMagicStationThaumicFoundryOuter { get; private set; }
        public IShaderProgram? ShaderMagicStationThaumicFoundryEye { get; private set; }
        /// <summary>
        /// Kept so Dispose can unregister from exactly the stage the constructor registered with.
        /// </summary>
        EnumRenderStage renderstage { get; set; }


        /// <summary>
        /// Sets CurrentSize to 20 as the starting size. The shaders load only after their
        /// ReloadShader handlers are attached, so a later shader reload rebuilds all three
        /// programs.
        /// </summary>
        public MagicStationThaumicFoundryRendererRM(ICoreClientAPI capi, BlockPos pos)
        {
            this.capi = capi;
            this.pos = pos;
            CurrentSize = 20f;
            renderstage = EnumRenderStage.AfterBlit;
            // The stage and the renderer name must stay in step with the UnregisterRenderer call
            // in Dispose.
            this.capi.Event.RegisterRenderer(this, renderstage, "magicstationthaumicfoundryrenderer");
            this.rendererRegistered = true;
            this.ParticlesRM = new dravolor.src.common.particle.ParticleSystemRM();
            this.ParticlesRM.InitEntityParticles();
            // One quad serves every pass; each pass gives it its own position, rotation and
            // shader.
            MeshData modeldata = QuadMeshUtil.GetQuad();
            meshref = capi.Render.UploadMesh(modeldata);
            matrixf = new Matrixf();
            capi.Event.ReloadShader += LoadShaderMagicStationThaumicFoundryInner;
            capi.Event.ReloadShader += LoadShaderMagicStationThaumicFoundryOuter;
            capi.Event.ReloadShader += LoadShaderMagicStationThaumicFoundryEye;
            LoadShaderMagicStationThaumicFoundryInner();
            LoadShaderMagicStationThaumicFoundryOuter();
            LoadShaderMagicStationThaumicFoundryEye();
        }



        /// <summary>
        /// Runs once per frame at AfterBlit. Every early return leaves GL state and CurrentSize
        /// untouched, with one exception: the empty-tablet branch resets CurrentSize.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (meshref == null)
            {
                return;
            }
            // Skips rendering until the player is fully joined, when the player entity and its
            // animation controller can be used.
            if (capi.PlayerReadyFired == false)
            {
                return;
            }
            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null)
            {
                return;
            }
            // Stops drawing as soon as the core block is broken or replaced, even if this renderer
            // is still registered.
            if (capi.World.BlockAccessor.GetBlock(pos) is not BlockStationThaumicFoundryCoreRM)
            {
                return;
            }
            // The space above the core must be air (block id 0) or a block whose code path
            // contains "thaumicfoundryportal-". Any other block there hides the effect, because
            // the quad is drawn one block above the core.
            if (capi.World.BlockAccessor.GetBlock(pos.AddCopy(0, 1, 0)).Id != 0 && capi.World.BlockAccessor.GetBlock(pos.AddCopy(0, 1, 0)).Code.Path.Contains("thaumicfoundryportal-") == false)
            {
                return;
            }

            if (capi.World.BlockAccessor.GetBlockEntity(pos) is not BlockEntityStationThaumicFoundryCoreRM b)
            {
                return;
            }
            // With no tablet, a shrunken CurrentSize snaps back to 20. Putting a tablet in again
            // therefore restarts the shrink from full size.
            if (b.inventory[b.SlotTablet].Empty == true)
            {
                if (CurrentSize < 20f)
                {
                    CurrentSize = 20f;
                }
                return;
            }
            // The engine may have a program bound at this stage. It is stopped here and rebound at
            // the end so the custom passes don't leave the wrong shader active.
            IShaderProgram? activeshader = capi.Render.CurrentActiveShader;
            activeshader?.Stop();
            // Of these colour vectors, rgbvecrouter goes to the outer passes and
            // rgbveccrossone111one to the inner pass.
            Vec3f rgbvecrouter = new Vec3f(-2f, -2f, -2f);
            Vec3f rgbvec = new Vec3f(255f, 0f, 0f);
            Vec3f rgbvectwo = new Vec3f(3f, 1.6f, 1.9f);
            Vec3f rgbvecthree = new Vec3f(0.3f, 0.2f, 0.1f);
            Vec3f rgbvecfour = new Vec3f(1f, 5.6f, 1.9f);
            Vec3f rgbvecfive = new Vec3f(0f, 3.6f, 2.9f);
            Vec3f rgbveccircle = new Vec3f(1f, 3.6f, 1.9f);
            Vec3f rgbvecrune = new Vec3f(2.7f, 1.92f, 0.1f);
            Vec3f rgbvecrunetwo = new Vec3f(1.7f, 0.92f, 0.1f);
            Vec3f rgbvecrunethree = new Vec3f(0.7f, 0.52f, 0.1f);
            Vec3f rgbvecpentagram = new Vec3f(0.4f, 0.12f, 0.025f);
            Vec3f rgbveceyesix = new Vec3f(0.7f, 3.16f, 3.9f);
            Vec3f rgbveceyesixtwo = new Vec3f(1f, 0.6f, 3.9f);
            Vec3f rgbveceyesixthree = new Vec3f(1f, 3.6f, 3.9f);
            Vec3f rgbveceyesixfour = new Vec3f(0.1f, 3.6f, 3.9f);
            Vec3f rgbveceyesixfive = new Vec3f(1f, 3.8f, 3.9f);
            Vec3f rgbveceyesixsix = new Vec3f(0.1f, 3.9f, 3.95f);
            Vec3f rgbvecsix = new Vec3f(1f, 1.6f, 2.9f);
            Vec3f rgbvecsixtwo = new Vec3f(2f, 1.6f, 2.9f);
            Vec3f rgbvecsixthree = new Vec3f(2f, 0f, 2.9f);
            Vec3f rgbveccrossone = new Vec3f(0.6f, 0f, 0.9f);
            Vec3f rgbveccrosstwo = new Vec3f(0.2f, 0f, 0.5f);
            Vec3f rgbveccrossthree = new Vec3f(2.5f, 0f, 2.8f);
            Vec3f rgbveccrossface = new Vec3f(4f, 4f, 0f);
            Vec3f rgbveccrossscleraone = new Vec3f(3.4f, 3.4f, 0f);
            Vec3f rgbveccrossscleratwo = new Vec3f(4f, 3f, 0f);
            Vec3f rgbveccrossscleraofoneone = new Vec3f(3.9f, 3.8f, 0f);
            Vec3f rgbveccrossscleraofonetwo = new Vec3f(2.9f, 2.8f, 0f);
            Vec3f rgbveccrossscleraoftwone = new Vec3f(3.7f, 2.92f, 0.1f);
            Vec3f rgbveccrossone111one = new Vec3f(255f, 255f, 255f);
            // The player position is the origin for the camera-relative offsets computed in each
            // pass.
            EntityPos plrpos = capi.World.Player.Entity.Pos;
            // This decays by 1% per frame, not scaled by deltaTime, and only while the value is
            // between 0 and 21. Example: 20 becomes 19.8, then 19.602, so the decay rate depends
            // on frame rate.
            if (CurrentSize < 21f && CurrentSize > 0f)
            {
                CurrentSize -= CurrentSize * 0.01f;
            }
            if (CurrentSize < 0f)
            {
                CurrentSize = 0f;
            }
            // With CurrentSize at 20, each outer pass gets size 21.5. Every call also adds
            // deltaTime to counter1, so the three calls advance it by 3 × deltaTime per frame.
            RenderProjectileMagicStationThaumicFoundryOuter(1.5f + CurrentSize, rgbvecrouter, deltaTime, plrpos, true);
            RenderProjectileMagicStationThaumicFoundryOuter(1.5f + CurrentSize, rgbvecrouter, deltaTime, plrpos, true);
            RenderProjectileMagicStationThaumicFoundryOuter(1.5f + CurrentSize, rgbvecrouter, deltaTime, plrpos, true);
            // The inner pass is drawn last, with a size 0.25 smaller than the outer passes (21.25
            // when CurrentSize is 20).
            RenderProjectileMagicStationThaumicFoundryInner(1.25f + CurrentSize, rgbveccrossone111one, deltaTime, plrpos, true);
            activeshader?.Use();
        }

        /// <summary>
        /// Detaches the same three reload handlers the constructor attached, so a disposed renderer
        /// is not kept alive by the event.
        /// </summary>
        public void Dispose()
        {
            capi.Event.UnregisterRenderer(this, renderstage);
            capi.Event.ReloadShader -= LoadShaderMagicStationThaumicFoundryInner;
            capi.Event.ReloadShader -= LoadShaderMagicStationThaumicFoundryOuter;
            capi.Event.ReloadShader -= LoadShaderMagicStationThaumicFoundryEye;
            meshref?.Dispose();
        }

        /// <summary>
        /// Draws the quad at the core's centre, with no +1 height offset, without spinning it. It
        /// sends u_time and counter as 0. counterSmooth oscillates between 10 and 30 with a period
        /// of about 151 ms, which is 2π × 24 ms.
        /// </summary>
        private void RenderProjectileMagicStationThaumicFoundryEye(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (meshref == null || matrixf == null)
            {
                return;
            }
            // Depth writes are turned off so the transparent quad does not hide geometry drawn
            // after it. They are turned back on after the draw.
            capi.Render.GLDepthMask(false);
            ShaderMagicStationThaumicFoundryEye.Use();
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
            ShaderMagicStationThaumicFoundryEye.Uniform("projectileSize", projectileSize);
            ShaderMagicStationThaumicFoundryEye.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderMagicStationThaumicFoundryEye.Uniform("u_time", 0f);
            ShaderMagicStationThaumicFoundryEye.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderMagicStationThaumicFoundryEye.Uniform("fogMinIn", 0f);
            ShaderMagicStationThaumicFoundryEye.Uniform("fogDensityIn", 0f);
            ShaderMagicStationThaumicFoundryEye.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderMagicStationThaumicFoundryEye.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            // Colour goes to texture unit 0 and depth to unit 1, so the shader can blend with the
            // scene and compare against scene depth.
            ShaderMagicStationThaumicFoundryEye.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderMagicStationThaumicFoundryEye.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderMagicStationThaumicFoundryEye.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderMagicStationThaumicFoundryEye.Uniform("counter", 0f);
            float counterSmooth = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24.0) * 10f;
            ShaderMagicStationThaumicFoundryEye.Uniform("counterSmooth", counterSmooth);
            // Reciprocal of the frame size in pixels. For a 1920 × 1080 frame this is about
            // (0.00052, 0.00093).
            ShaderMagicStationThaumicFoundryEye.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));
            matrixf.Identity();
            // Offset from the player to the block centre (block coordinate + 0.5). It works with
            // CameraMatrixOriginf, which places the camera at the origin.
            float dx = (float)((pos.X + 0.5f) - plrPos.X);
            float dy = (float)((pos.Y + 0.5f) - plrPos.Y);
            float dz = (float)((pos.Z + 0.5f) - plrPos.Z);
            matrixf.Translate(dx, dy, dz);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            // Overwriting the upper-left 3×3 with identity removes the camera's rotation but keeps
            // the translation. The quad therefore always faces the camera, like a billboard.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;
            float size = 1f;
            matrixf.Scale(size, size, size);
            ShaderMagicStationThaumicFoundryEye.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderMagicStationThaumicFoundryEye.Uniform("worldPos", new Vec4f(dx, dy, dz, 0.0f));
            capi.Render.RenderMesh(meshref);
            ShaderMagicStationThaumicFoundryEye.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// counter2 is advanced before the null check, so it keeps growing even on frames where
        /// nothing is drawn. counterSmooth swings between 0 and 200 with a period of about 15 s,
        /// which is 2π × 2400 ms.
        /// </summary>
        private void RenderProjectileMagicStationThaumicFoundryInner(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            counter2 += deltaTime;
            if (meshref == null || matrixf == null)
            {
                return;
            }
            capi.Render.GLDepthMask(false);
            ShaderMagicStationThaumicFoundryInner.Use();
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
            ShaderMagicStationThaumicFoundryInner.Uniform("projectileSize", projectileSize);
            ShaderMagicStationThaumicFoundryInner.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderMagicStationThaumicFoundryInner.Uniform("fogMinIn", 0f);
            ShaderMagicStationThaumicFoundryInner.Uniform("fogDensityIn", 0f);
            ShaderMagicStationThaumicFoundryInner.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderMagicStationThaumicFoundryInner.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            ShaderMagicStationThaumicFoundryInner.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderMagicStationThaumicFoundryInner.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderMagicStationThaumicFoundryInner.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderMagicStationThaumicFoundryInner.Uniform("counter", counter2);
            float counterSmooth = 100f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 100f;
            ShaderMagicStationThaumicFoundryInner.Uniform("counterSmooth", counterSmooth);
            ShaderMagicStationThaumicFoundryInner.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));
            matrixf.Identity();
            float dx = (float)((pos.X + 0.5f) - plrPos.X);
            float dy = (float)((pos.Y + 0.5f) - plrPos.Y);
            float dz = (float)((pos.Z + 0.5f) - plrPos.Z);
            // The +1 on y lifts the quad to the centre of the block above the core, the space
            // OnRenderFrame requires to be air or a portal block.
            matrixf.Translate(dx, dy + 1, dz);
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
            Random rand = capi.World.Rand;
            Vec3d rotationvec = new(
                0,
                0,
                0 + counter2 * 0.005f
            );
            // Only the branch result is used, and it spins the quad in screen space around Z. With
            // rotation true, after 60 s of accumulated deltaTime the angle is 60 × −0.0005 = −0.03
            // rad.
            if (rotation)
            {
                rotationvec = new(
                    0,
                    0,
                    0 + counter2 * -0.0005f
                );
            }
            else
            {
                rotationvec = new(
                    0,
                    0,
                    0 + counter2 * 0.0005f
                );
            }
            // These rotations come after the billboard step, so RotateZ turns the quad within the
            // view plane and not in world space.
            matrixf.RotateX((float)rotationvec.X);
            matrixf.RotateY((float)rotationvec.Y);
            matrixf.RotateZ((float)rotationvec.Z);
            float size = 1f;
            matrixf.Scale(size, size, size);
            ShaderMagicStationThaumicFoundryInner.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderMagicStationThaumicFoundryInner.Uniform("worldPos", new Vec4f(dx, dy, dz, 0.0f));
            capi.Render.RenderMesh(meshref);
            ShaderMagicStationThaumicFoundryInner.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Works like the inner pass but uses counter1 and a spin rate one hundred times faster
        /// (0.05 rad per unit of counter). counterSmooth swings between 900 and 1100. Unlike the
        /// eye and inner passes, this pass does not check meshref or matrixf for null.
        /// </summary>
        private void RenderProjectileMagicStationThaumicFoundryOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            counter1 += deltaTime;
            capi.Render.GLDepthMask(false);
            ShaderMagicStationThaumicFoundryOuter.Use();
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
            ShaderMagicStationThaumicFoundryOuter.Uniform("projectileSize", projectileSize);
            ShaderMagicStationThaumicFoundryOuter.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderMagicStationThaumicFoundryOuter.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderMagicStationThaumicFoundryOuter.Uniform("fogMinIn", 0f);
            ShaderMagicStationThaumicFoundryOuter.Uniform("fogDensityIn", 0f);
            ShaderMagicStationThaumicFoundryOuter.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderMagicStationThaumicFoundryOuter.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            ShaderMagicStationThaumicFoundryOuter.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderMagicStationThaumicFoundryOuter.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderMagicStationThaumicFoundryOuter.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderMagicStationThaumicFoundryOuter.Uniform("counter", counter1);
            float counterSmooth = 1000f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 100f;
            ShaderMagicStationThaumicFoundryOuter.Uniform("counterSmooth", counterSmooth);
            ShaderMagicStationThaumicFoundryOuter.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));
            int type = 0;
            matrixf.Identity();
            float dx = (float)((pos.X + 0.5f) - plrPos.X);
            float dy = (float)((pos.Y + 0.5f) - plrPos.Y);
            float dz = (float)((pos.Z + 0.5f) - plrPos.Z);
            matrixf.Translate(dx, dy + 1, dz);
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
            Random rand = capi.World.Rand;
            Vec3d rotationvec = new(
                0,
                0,
                0 + counter1 * 0.05f
            );
            // OnRenderFrame passes true, so the angle is −0.05 × counter1. After 10 s at three
            // calls per frame, counter1 is about 30 and the angle is about −1.5 rad.
            if (rotation)
            {
                rotationvec = new(
                    0,
                    0,
                    0 + counter1 * -0.05f
                );
            }
            else
            {
                rotationvec = new(
                    0,
                    0,
                    0 + counter1 * 0.05f
                );
            }
            matrixf.RotateX((float)rotationvec.X);
            matrixf.RotateY((float)rotationvec.Y);
            matrixf.RotateZ((float)rotationvec.Z);
            float size = 1f;
            matrixf.Scale(size, size, size);
            ShaderMagicStationThaumicFoundryOuter.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderMagicStationThaumicFoundryOuter.Uniform("worldPos", new Vec4f(dx, dy, dz, 0.0f));
            // riftIndex is always sent as 0 from this pass.
            ShaderMagicStationThaumicFoundryOuter.Uniform("riftIndex", type);
            capi.Render.RenderMesh(meshref);
            // Each pass stops its own program and restores depth writes, so the passes can run in
            // any order inside OnRenderFrame.
            ShaderMagicStationThaumicFoundryOuter.Stop();
            capi.Render.GLDepthMask(true);
        }
    }

}
