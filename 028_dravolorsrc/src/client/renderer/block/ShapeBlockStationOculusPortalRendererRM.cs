/*
 * Draws an animated portal quad above an oculus core block in the AfterBlit stage, using a shared
 * quad mesh and portal shader held as static properties by ModSystemShaderRegistryRM. The
 * constructor registers the instance right away. Each frame, OnRenderFrame checks that the block
 * at pos is still an oculus core, and the renderer unregisters itself through Dispose once it is
 * not. When the core's structure is complete, a pedestal is connected and power is neither
 * incomplete nor off, OnRenderFrame picks colours from PowerStatus and a ripple strength from
 * WrongItemCounter, then passes them to RenderShaderMagicStationOculusPortal. Whatever shader was
 * active beforehand is stopped first and resumed afterwards.
 */
using ProtoBuf;
using dravolor.src;
using dravolor.src.client.particle.spelleffect.toolresonator;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using dravolor.src.system.modsystems;
using System;
using System.IO;
using System.Linq;
using System.Runtime;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer.block
{
    public class ShapeBlockStationOculusPortalRendererRM : IRenderer
    {
        ICoreClientAPI capi;
        /// <summary>
        /// Passed as the profiling name when the constructor registers the renderer.
        /// </summary>
        public static string NAME { get; } = "ShapeBlockStationOculusPortalRendererRM";
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// Both the mesh and the shader come from static registry properties and can be null until
        /// that registry has set them; the draw method skips the frame in that case.
        /// </summary>
        MeshRef? MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
        IShaderProgram? ShaderMagicStationOculusPortal => ModSystemShaderRegistryRM.ShaderMagicStationOculusPortal;
        public double RenderOrder
        {
            get { return 0.05; }
        }

        public int RenderRange
        {
            get { return 100; }
        }

        /// <summary>
        /// Block position this portal belongs to. It is set once in the constructor and never
        /// changed, so one instance serves exactly one block.
        /// </summary>
        BlockPos pos;
        /// <summary>
        /// Reused every frame and reset with Identity before the model-view matrix is built, so
        /// drawing allocates no new matrix.
        /// </summary>
        Matrixf matrixf;
        public ShapeBlockStationOculusPortalRendererRM(ICoreClientAPI capi, BlockPos pos)
        {
            this.capi = capi;
            matrixf = new Matrixf();
            // Creating an instance is enough to start drawing. The flag set next lets
            // UnregisterRenderer remove the registration only once.
            this.capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, ShapeBlockStationOculusPortalRendererRM.NAME);
            rendererRegistered = true;
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
            this.pos = pos;
            CurrentSize = 25;
        }

        /// <summary>
        /// Accumulated seconds of portal animation. It only advances while the portal is actually
        /// drawn, so the animation keeps its phase while the core is unpowered.
        /// </summary>
        float counter1;
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Nothing is drawn until the player is in the world, while the game is paused, or
            // before the player's head animation controller exists.
            if (!capi.PlayerReadyFired)
            {
                return;
            }
            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null)
            {
                return;
            }

            Block block = capi.World.BlockAccessor.GetBlock(pos);
            // This is the only place the renderer removes itself: once the block at pos is no
            // longer an oculus core, it unregisters and never draws again.
            if (block is not BlockStationOculusCoreRM)
            {
                Dispose();
                return;
            }

            BlockEntityStationOculusCoreRM? blockEntity = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationOculusCoreRM;
            // A missing block entity only skips this frame; the renderer stays registered and
            // tries again next frame.
            if (blockEntity == null)
            {
                return;
            }

            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

            // The shader active at this stage is stopped so the portal shader can be bound. It is
            // resumed at the end of OnRenderFrame, so later drawing in the same stage finds it
            // active again.
            IShaderProgram? actBlockShader = capi.Render.CurrentActiveShader;
            if (actBlockShader != null)
            {
                actBlockShader.Stop();
            }

            if (CurrentSize < 25 + 1)
            {
                if (CurrentSize > 0)
                {
                    CurrentSize = CurrentSize - CurrentSize * 0.01f;
                }
            }
            if (CurrentSize < 0)
            {
                CurrentSize = 0;
            }

            // PowerStatus is a string compared against enum member names, so it must match the
            // EOculusCorePowerStatus names exactly. Any powered status other than the three
            // essence ones keeps the brown palette set just below.
            if (blockEntity.MultiblockStructureComplete
                && blockEntity.ConnectedOculusPedestalPos != null
                && blockEntity.PowerStatus != nameof(EOculusCorePowerStatus.incomplete)
                && blockEntity.PowerStatus != nameof(EOculusCorePowerStatus.off))
            {
                Vec3f membraneColor = new Vec3f(0.85f, 0.9f, 1.0f);
                Vec3f ringPrimaryColor = new Vec3f(1.0f, 1.0f, 1.0f);
                Vec3f ringSecondaryColor = new Vec3f(0.85f, 0.95f, 1.0f);
                Vec3f veinColor = new Vec3f(1.0f, 1.0f, 1.0f);

                // Default palette for powered statuses that none of the three checks below match.
                membraneColor = new Vec3f(0.075f, 0.05f, 0.038f);
                ringPrimaryColor = new Vec3f(0.21f, 0.115f, 0.075f);
                ringSecondaryColor = new Vec3f(0.4f, 0.225f, 0.125f);
                veinColor = new Vec3f(0.65f, 0.4f, 0.235f);

                float rippleIntensity = 0.2f;
                float membraneTransparency = 1.0f;

                if (blockEntity.PowerStatus == nameof(EOculusCorePowerStatus.onrequiresessenceneutral))
                {
                    membraneColor = new Vec3f(0.2f, 0.66f, 1.0f);
                    ringPrimaryColor = new Vec3f(0.48f, 0.07f, 0.9f);
                    ringSecondaryColor = new Vec3f(.1f, 0.92f, 1);
                    veinColor = new Vec3f(.1f, 0.92f, 1);
                    membraneTransparency = 1.0f;
                }
                if (blockEntity.PowerStatus == nameof(EOculusCorePowerStatus.onrequiresessencelight))
                {
                    membraneColor = new Vec3f(0.85f, 0.9f, 1.0f);
                    ringPrimaryColor = new Vec3f(1.0f, 1.0f, 1.0f);
                    ringSecondaryColor = new Vec3f(0.85f, 0.95f, 1.0f);
                    veinColor = new Vec3f(1.0f, 1.0f, 1.0f);
                    membraneTransparency = 1.0f;
                }
                if (blockEntity.PowerStatus == nameof(EOculusCorePowerStatus.onrequiresessencedark))
                {
                    membraneColor = new Vec3f(0.25f, 0.05f, 0.5f);
                    ringPrimaryColor = new Vec3f(0.7f, 0.15f, 1.0f);
                    ringSecondaryColor = new Vec3f(0.9f, 0.45f, 1.0f);
                    veinColor = new Vec3f(1.0f, 0.75f, 1.0f);
                    membraneTransparency = 1.0f;
                }

                // Ripple strength from wrong offerings: 0 wrong items keeps 0.2, 1 gives 0.5, and
                // 2 or more give 1.0. For example, WrongItemCounter 4 matches the first branch and
                // yields 1.0.
                if (blockEntity.WrongItemCounter >= 3)
                {
                    rippleIntensity = 1.0f;
                }
                else if (blockEntity.WrongItemCounter >= 2)
                {
                    rippleIntensity = 1.0f;
                }
                else if (blockEntity.WrongItemCounter >= 1)
                {
                    rippleIntensity = 0.5f;
                }

                // The value 1.75 becomes the shader's projectileSize uniform.
                RenderShaderMagicStationOculusPortal(
                    1.75f,
                    membraneColor,
                    ringPrimaryColor,
                    ringSecondaryColor,
                    veinColor,
                    rippleIntensity,
                    membraneTransparency,
                    deltaTime,
                    plrPos,
                    true
                );
            }
            // If no shader was active on entry, there is nothing to resume.
            if (actBlockShader == null)
            {
                return;
            }
            actBlockShader.Use();
        }
        /// <summary>
        /// Can be called more than once; UnregisterRenderer ignores every call after the first.
        /// </summary>
        public void Dispose()
        {
            UnregisterRenderer();
        }
        #region primary render method
        /// <summary>
        /// Binds the portal shader and sets its colour, time, fog and ambient uniforms. It exposes
        /// the current frame's colour and depth as textures, positions the shared quad at the core
        /// relative to the player, and draws it. Finally it stops the shader and turns depth writes
        /// back on.
        /// </summary>
        private void RenderShaderMagicStationOculusPortal(
            float projectileSize,
            Vec3f membraneColor,
            Vec3f ringPrimaryColor,
            Vec3f ringSecondaryColor,
            Vec3f veinColor,
            float rippleIntensity,
            float membraneTransparency,
            float deltaTime,
            EntityPos plrPos,
            bool rotation)
        {
            IShaderProgram? actBlockShader = ShaderMagicStationOculusPortal;
            MeshRef? sharedprojectileQuadMesh = MeshRef;
            // Returns without drawing, and without advancing counter1, while either the shader or
            // the mesh is unavailable.
            if (actBlockShader == null 
                || sharedprojectileQuadMesh == null)
            {
                return;
            }

            counter1 += deltaTime;

            // Depth writes stay off from here until the last line of this method, so no return may
            // be placed between the two GLDepthMask calls.
            capi.Render.GLDepthMask(false);
            actBlockShader.Use();
            int cwidth = capi.Render.FrameWidth;
            int cheight = capi.Render.FrameHeight;
            // Projectile-specific uniforms

            actBlockShader.Uniform("projectileSize", projectileSize);
            actBlockShader.Uniform("portalMembraneColor", membraneColor);
            actBlockShader.Uniform("portalRingPrimaryColor", ringPrimaryColor);
            actBlockShader.Uniform("portalRingSecondaryColor", ringSecondaryColor);
            actBlockShader.Uniform("portalVeinColor", veinColor);
            actBlockShader.Uniform("rippleIntensity", rippleIntensity);
            actBlockShader.Uniform("membraneTransparency", membraneTransparency);
            // The same accumulated time is sent under two uniform names.
            actBlockShader.Uniform("u_time", counter1);
            actBlockShader.Uniform("counter", counter1);

            // Set up standard uniforms
            actBlockShader.Uniform("rgbaFogIn", capi.Render.FogColor);
            actBlockShader.Uniform("fogMinIn", 0f);
            actBlockShader.Uniform("fogDensityIn", 0f);
            actBlockShader.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            actBlockShader.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
            // Bind textures
            actBlockShader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            actBlockShader.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);

            actBlockShader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            // Oscillates between 10 and 30, because the sine of elapsed milliseconds divided by 24
            // spans -1 to 1; a sine of 0.5 gives 25. It follows world time, not counter1.
            float counterSmmoth = 20 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24d) * 10;
            actBlockShader.Uniform("counterSmooth", counterSmmoth);

            // Reciprocal of the frame size; for example, a 1920x1080 frame gives (1/1920, 1/1080).
            actBlockShader.Uniform("invFrameSize", new Vec2f(1.0f / cwidth, 1.0f / cheight));

            // Model-View matrix setup
            matrixf.Identity();
            // Offsets are measured from the player position, so the matrix works in camera-origin
            // space with small floats; the +0.5 centres the quad on the block. Example: a block at
            // Y 64 with the player at Y 62.25 gives posY 2.25.
            float posX = (float)(pos.X + 0.5f - plrPos.X);
            float posY = (float)(pos.Y + 0.5f - plrPos.Y);
            float posZ = (float)(pos.Z + 0.5f - plrPos.Z);
            // The quad sits two blocks below the block's centre, so the 2.25 from the example
            // becomes 0.25. The worldPos uniform below still receives the unshifted offsets.
            matrixf.Translate(posX, posY - 2, posZ);

            // Apply camera transformation
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // All base angles are zero, so only the extra Y rotation in the else branch changes
            // the result.
            Vec3d rotatefx = new(0, 0, 0);

            // Facing is read from the block code. Codes containing -north or -south leave the quad
            // unrotated; every other code turns it 1.55 radians about Y, close to a quarter turn.
            if (capi.World.BlockAccessor.GetBlock(pos).Code.Path.Contains("-north")
                || capi.World.BlockAccessor.GetBlock(pos).Code.Path.Contains("-south"))
            {
                matrixf.RotateX((float)(rotatefx.X));
                matrixf.RotateY((float)(rotatefx.Y));
                matrixf.RotateZ((float)(rotatefx.Z));
            }
            else
            {
                matrixf.RotateX((float)(rotatefx.X));
                matrixf.RotateY((float)(rotatefx.Y + 1.55f));
                matrixf.RotateZ((float)(rotatefx.Z));
            }

            float scaleFactor = 1f;
            matrixf.Scale(scaleFactor, scaleFactor, scaleFactor);

            actBlockShader.UniformMatrix("modelViewMatrix", matrixf.Values);
            actBlockShader.Uniform("worldPos", new Vec4f(posX, posY, posZ, 0));

            // Render the mesh
            capi.Render.RenderMesh(sharedprojectileQuadMesh);

            actBlockShader.Stop();
            capi.Render.GLDepthMask(true);
        }
        private float CurrentSize = 0;
        /// <summary>
        /// True while the renderer is registered; UnregisterRenderer checks it so removal happens
        /// only once.
        /// </summary>
        private bool rendererRegistered;
        #endregion
        private void UnregisterRenderer()
        {
            if (!rendererRegistered)
            {
                return;
            }

            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            rendererRegistered = false;
        }
    }
}
