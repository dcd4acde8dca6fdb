/*
 * Draws a spinning portal membrane on a gateway block and scatters sparks around it. Each
 * AfterBlit frame, OnRenderFrame checks that the block is still a gateway. It picks membrane, ring
 * and vein colours by asking the core block entity two blocks above whether a destination is set.
 * It then draws one quad through the portal shader and, within 40 blocks, spawns two kinds of
 * particles. The draw advances counter1, which drives both the shader's time and the spin, and
 * Dispose unregisters the renderer once.
 */
using System;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.blockentity.station.extra;

namespace dravolor.src.client.renderer.block
{
    public class ShapeBlockStationGatewayPortalRendererRM : IRenderer, IDisposable
    {
        public static string NAME { get; } = "ShapeBlockGatewayPortalRendererRM";
        ICoreClientAPI capi;
        private MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
        IShaderProgram ShaderMagicStationGatewayPortal => ModSystemShaderRegistryRM.ShaderMagicStationGatewayPortal;
        public ParticleSystemRM ParticlesRM; 
        public double RenderOrder => 0.05;
        public int RenderRange => 100;
        

        BlockPos pos;

        Matrixf matrixf;

        /// <summary>
        /// Seconds of portal animation, raised by deltaTime once per frame inside the draw. It
        /// feeds u_time, counter and the spin angle.
        /// </summary>
        float counter1;
        bool rendererRegistered;
        float CurrentSize = 0;
        public ShapeBlockStationGatewayPortalRendererRM(ICoreClientAPI capi, BlockPos pos)
        {
            this.capi = capi;
            matrixf = new Matrixf();

            this.capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
            rendererRegistered = true;

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            this.pos = pos;

            CurrentSize = 25;
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Frames are skipped before the player is ready, while paused, or without a head
            // controller. A removed gateway block disposes the renderer, while a missing block
            // entity skips only this frame.
            if (!capi.PlayerReadyFired)
            {
                return;
            }

            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null)
            {
                return;
            }

            if (capi.World.BlockAccessor.GetBlock(pos) is not BlockStationGatewayPortalRM)
            {
                this.Dispose();
                return;
            }
            if (capi.World.BlockAccessor.GetBlockEntity(pos) is not BlockEntityStationGatewayPortalRM blockEntity)
            {
                return;
            }

            var player = capi.World.Player;
            var camPos = player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

            // The engine's active shader is paused around the portal draw and the particle
            // spawning, then resumed.
            IShaderProgram prog = capi.Render.CurrentActiveShader;
            prog?.Stop();
            
            // CurrentSize loses 1% of itself each frame from 25 and is clamped at zero: 25, 24.75,
            // about 24.50.
            if (CurrentSize < 26 && CurrentSize > 0)
            {
                CurrentSize -= CurrentSize * 0.01f;
            }

            if (CurrentSize < 0)
            {
                CurrentSize = 0;
            }
            
            // The idle colours are near-white; they are replaced below only when the core exists
            // and has a destination.
            Vec3f _membraneColor = new Vec3f(0.85f, 0.9f, 1f);
            Vec3f _primaryColor = new Vec3f(1f, 1f, 1f);
            Vec3f _second1Color = new Vec3f(0.85f, 0.95f, 1f);
            Vec3f _vein1Color = new Vec3f(1f, 1f, 1f);

            // The core is looked up at pos plus two in Y. If no block entity of that type is
            // there, the idle colours stay.
            var coreEntity = capi.World.BlockAccessor.GetBlockEntity(pos.AddCopy(0,2,0)) as BlockEntityStationGatewayCoreRM;
            if (coreEntity is not null)
            {
                if (coreEntity.CurrentDestinationGatewayPos is not null)
                {
                    _membraneColor = new Vec3f(0.2f, 0.66f, 1f);
                    _primaryColor = new Vec3f(0.48f, 0.07f, 0.9f);
                    _second1Color = new Vec3f(0.1f, 0.92f, 1f);
                    _vein1Color = new Vec3f(0.1f, 0.92f, 1f);

                }
            }
            
            RenderProjectileMagicStationGatewayPortal(
                1.75f, 
                _membraneColor, 
                _primaryColor,
                _second1Color,
                _vein1Color,
                deltaTime, 
                plrPos, 
                true);

            // Squared distance from the player to the block centre. 1600 is 40 squared, so sparks
            // spawn only within 40 blocks without needing a square root.
            float width1 = (float)(pos.X + 0.5f - plrPos.X);
            float height1 = (float)(pos.Y + 0.5f - plrPos.Y);
            float height2 = (float)(pos.Z + 0.5f - plrPos.Z);
            if ((width1*width1) + (height1*height1) + (height2 * height2) < 1600.0)
            {
                // Random alpha from 80 to 127 (Next excludes the upper bound) for both spark
                // colours this frame. Particles spawn within the block's unit cube with velocity
                // up to ±0.125 per axis, live 5 s, ignore gravity, and take a size from 0.03125 to
                // 0.15625.
                var gridLineColor = capi.World.Rand.Next(80, 128);
                Vec3d start01 = new Vec3d(pos.X, pos.Y, pos.Z);
                Vec3d end01 = new Vec3d(pos.X + 1, pos.Y + 1, pos.Z + 1);
                var padding = new Vec3f(-0.5f * 0.25f, -0.5f * 0.25f, -0.5f * 0.25f);
                var padding2 = new Vec3f(0.5f * 0.25f, 0.5f * 0.25f, 0.5f * 0.25f);;
                capi.World.SpawnParticles(0.02f, ColorUtil.ColorFromRgba(255, 144, 0, gridLineColor), start01, end01, padding, padding2, 5.0f, 0.0f, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2.0f);
                capi.World.SpawnParticles(0.03f, ColorUtil.ColorFromRgba(255, 87, 173, gridLineColor), start01, end01, padding, padding2, 5.0f, 0.0f, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2.0f);
            }
            
            prog?.Use();
        }
        public void Dispose()
        {
            UnregisterRenderer();
        }
        
        //***********************************************PROJECTILE SHADER RENDERING CODE*********************************************************
        
        private void RenderProjectileMagicStationGatewayPortal(
            float projectileSize,
            Vec3f membraneColor,
            Vec3f ringPrimaryColor,
            Vec3f ringSecondaryColor,
            Vec3f veinColor,
            float deltaTime,
            EntityPos plrPos, 
            bool rotation)
        {
            // Draws the portal quad with both u_time and counter set to counter1. counterSmooth is
            // a 20 ± 10 sine with a period of about 151 ms (2π × 24 ms).
            IShaderProgram prog = ShaderMagicStationGatewayPortal;
            var meshRef = MeshRef;
            
            if (prog == null || meshRef == null)
            {
                return;
            }

            counter1 += deltaTime;
            // Depth writes are off for the translucent quad and restored after the draw.
            capi.Render.GLDepthMask(false);
            prog.Use();
            
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
            
            prog.Uniform("projectileSize", projectileSize);
            prog.Uniform("portalMembraneColor", membraneColor);
            prog.Uniform("portalRingPrimaryColor", ringPrimaryColor);
            prog.Uniform("portalRingSecondaryColor", ringSecondaryColor);
            prog.Uniform("portalVeinColor", veinColor);
            prog.Uniform("u_time", counter1);
            prog.Uniform("counter", counter1);
            prog.Uniform("rgbaFogIn", capi.Render.FogColor);
            prog.Uniform("fogMinIn", 0f);
            prog.Uniform("fogDensityIn", 0f);
            prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            prog.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
                                
            // The scene's colour and depth are bound on units 0 and 1 for the shader to sample.
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            
            var counterSmooth = 20f + (float)GameMath.Sin((capi.InWorldEllapsedMilliseconds) / 24.0) * 10.0f;

            prog.Uniform("counterSmooth", counterSmooth);
            prog.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));

            
            matrixf.Identity();
            float width1 = (float)(pos.X + 0.5f - plrPos.X);
            float height1 = (float)(pos.Y + 0.5f - plrPos.Y);
            float height2 = (float)(pos.Z + 0.5f - plrPos.Z);
            
            matrixf.Translate(width1, height1, height2);
            // Unlike the vault rift, the camera rotation is kept here, so the portal stays fixed
            // in the world instead of facing the viewer.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            
            //Rotation
            var rotations = new Vec3d(0, 0, 0 + counter1*0.25f);
            // Gateways whose block code contains -north or -south keep the quad's own orientation;
            // any other variant is turned 1.55 rad about Y, close to a quarter turn. The Z spin
            // adds counter1 × 0.25 rad, which is one full turn in about 25 s.
            if (capi.World.BlockAccessor.GetBlock(pos).Code.Path.Contains("-north") || 
                capi.World.BlockAccessor.GetBlock(pos).Code.Path.Contains("-south"))
            {

                matrixf.RotateX((float)rotations.X); 
                matrixf.RotateY((float)rotations.Y); 
                matrixf.RotateZ((float)rotations.Z);
            }
            else
            {
                matrixf.RotateX((float)rotations.X); 
                matrixf.RotateY((float)rotations.Y + (1.55f)); 
                matrixf.RotateZ((float)rotations.Z);
            }
            

            float PULSESCALEAMT = 1.0f;//pulseMagnitude
            matrixf.Scale(PULSESCALEAMT, PULSESCALEAMT, PULSESCALEAMT);
            
            prog.UniformMatrix("modelViewMatrix", matrixf.Values);
            prog.Uniform("worldPos", new Vec4f(width1, height1, height2, 0.0f));
            
            capi.Render.RenderMesh(meshRef);
            
            prog.Stop();
            capi.Render.GLDepthMask(true);
        }
        
        //Start of Unregistering Code
        private void UnregisterRenderer()
        {
            // Returns if already unregistered, so repeated Dispose calls do nothing.
            if (!rendererRegistered)
            {
                return; 
            }
            
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            
            rendererRegistered = false;
        }
    }
}
