/*
 * Draws a shrinking, flickering energy effect for a spell entity by registering itself as an
 * AfterBlit renderer when constructed. Each frame it shrinks Size toward a tier-dependent floor,
 * then draws six camera-facing quads of a shared mesh through a shared spell shader, restoring
 * whichever shader was active beforehand. The fields counter, counter2, cnt and matrixf persist
 * across frames and are advanced by every quad draw, so the six quads in one frame each get a
 * later time value. Rendering stops when the entity dies or the renderer is disposed, and both
 * paths unregister through one guarded method.
 */
using System;
using dravolor.src.system.modsystems;
using dravolor.src.common.particle;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer
{
    public class ShapeEntityRendererSpellSerenityRM : EntityShapeRenderer, IRenderer, IDisposable
    {
        /// <summary>
        /// Name passed to RegisterRenderer when the renderer joins the AfterBlit stage.
        /// </summary>
        public static string NAME { get; } = "ShapeEntityRendererSpellSerenityRM";

        /// <summary>
        /// Created and initialised in the constructor.
        /// </summary>
        public ParticleSystemRM ParticlesRM;

        //Rendering fields
        private Matrixf matrixf;
        /// <summary>
        /// counter feeds the shader's u_time and counter uniforms and gains deltaTime twice per
        /// quad plus occasional random jumps; counter2 is wrapped to the same range.
        /// </summary>
        private float counter, counter2;
        /// <summary>
        /// Set on registration and cleared on unregistration, so a second unregister attempt does
        /// nothing.
        /// </summary>
        private bool rendererRegistered;

        private float Size { get; set; }
        private double PosOffsetY { get; set; }
        private float SizeIncrease { get; set; }
        private float MaxSizeIncrease { get; set; }
        private float SizeIncreaseModifier { get; set; }
        /// <summary>
        /// Cycles 0, 1, 2 once per quad draw.
        /// </summary>
        private int cnt;

        //MeshRef to our spell sprite mesh
        private MeshRef MeshRef { get { return ModSystemShaderRegistryRM.SharedProjectileQuadMesh; } }
        //Our SpellSerenity Shader
        private IShaderProgram ShaderEntitySpellSerenity { get { return ModSystemShaderRegistryRM.ShaderEntitySpellSerenity; } }


        /// <summary>
        /// Position of this renderer among the other AfterBlit renderers.
        /// </summary>
        public double RenderOrder
        {
            get
            {
                return 0.4;
            }
        }

        public int RenderRange => 100;


        /// <summary>
        /// Registration happens here, so OnRenderFrame starts being called once the client renders
        /// frames; no separate start call is needed.
        /// </summary>
        public ShapeEntityRendererSpellSerenityRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            this.capi = api;

            matrixf = new Matrixf();

            api.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
            this.rendererRegistered = true;

            // Dispose removes this same handler, so the two must stay paired.
            api.Event.ReloadShapes += entity.MarkShapeModified;

            this.ParticlesRM = new ParticleSystemRM();
            this.ParticlesRM.InitEntityParticles();

            //Rendering code starts

            this.Size = 1f;
            this.PosOffsetY = 0;

            // Starting size of the effect; quads are drawn at four times this value.
            this.Size = 15f;

            this.MaxSizeIncrease = .125f;
            // While Size is at or above MaxSizeIncrease, each frame multiplies it by 0.8. From 15
            // under tier1 (floor 0.125) that takes 22 frames and leaves Size near 0.111, where it
            // then stays.
            this.SizeIncreaseModifier = 0.2f;

        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {


            // Offsets are computed against the player entity's position, not the camera's.
            var camPos = this.capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

            // This exits before the active shader is stopped, so no GL state is touched once the
            // entity is dead.
            if (!this.entity.Alive)
            {
                this.UnregisterRenderer();
                return;
            }


            // The active shader is stopped so the spell shader can be used, and it is restored at
            // the end of the frame.
            IShaderProgram currentActiveShader = capi.Render.CurrentActiveShader;
            currentActiveShader?.Stop();


            // These vectors are not normalised to 0–1; whichever one is passed goes to
            // projectilePrimaryColor unchanged.
            Vec3f colorwhite = new Vec3f(255, 255, 255);
            Vec3f colorblack = new Vec3f(0, 0, 0);
            Vec3f colorgray = new Vec3f(3.92f, 3.93f, 3.94f);
            //Purple Energy
            Vec3f colorpurpleenergy = new Vec3f(3f, 3.6f, 3.9f);
            Vec3f colorpurpleenergydark = new Vec3f(2f, 2.6f, 2.9f);
            //Golden Energy
            Vec3f colorgoldenenergy = new Vec3f(2.7f, 1.92f, 0.1f);
            Vec3f colorgoldenenergydark = new Vec3f(1.7f, 0.92f, 0.1f);
            Vec3f colorgoldenenergyorange = new Vec3f(0.7f, 0.52f, 0.1f);
            Vec3f colorgoldenenergysoftorange = new Vec3f(0.4f, 0.12f, 0.025f);
            //Yellow Energy
            Vec3f coloryellowenergy = new Vec3f(4f, 4f, 0f);
            Vec3f coloryellowenergydark = new Vec3f(3.4f, 3.4f, 0f);
            Vec3f coloryellowenergygreenbright = new Vec3f(4f, 3f, 0f);
            Vec3f coloryellowenergygreen = new Vec3f(3.9f, 3.8f, 0f);
            //Orange Energy
            Vec3f colororangeenergybright = new Vec3f(3.7f, 2.92f, 0.1f);
            Vec3f colororangeenergyhardbright = new Vec3f(3f, 3.6f, 2.9f);
            Vec3f colororangeenergydark = new Vec3f(2.5f, 0, 2);
            //Red Energy
            Vec3f colorredenergy = new Vec3f(255, 0f, 0f);
            Vec3f colorredenergydark = new Vec3f(3f, 1.6f, 1.9f);
            //Blue Energy
            Vec3f colorblueenergybright = new Vec3f(0.3f, 0.2f, 0.1f);
            Vec3f colorblueenergy = new Vec3f(3.9f, 2.92f, 3.81f);
            Vec3f colorblueenergygoodbluedark = new Vec3f(3f, 2.6f, 2.9f);
            Vec3f colorblueenergytealdark = new Vec3f(0.35f, 0.22f, 2.1f);
            Vec3f colorblueenergytealbright = new Vec3f(0f, 3.6f, 2.9f);
            Vec3f colorblueenergystrong = new Vec3f(1f, 3.6f, 1.9f);
            Vec3f colorblueenergystrongdarker = new Vec3f(1f, 5.6f, 1.9f);
            Vec3f colorblueenergystronglight = new Vec3f(1f, 0.6f, 3.9f);
            Vec3f colorblueenergystrongtealish = new Vec3f(1f, 3.6f, 3.9f);
            Vec3f colorblueenergystronggreen = new Vec3f(0.1f, 3.6f, 3.9f);
            Vec3f colorblueenergystrongweaknotstronggreen = new Vec3f(1f, 3.8f, 3.9f);
            Vec3f colorblueenergystrongbottomtinygreen = new Vec3f(0.1f, 3.9f, 3.95f);
            Vec3f colorblueenergystronggreenblue = new Vec3f(1f, 1.6f, 2.9f);
            Vec3f colorblueenergystronggreenblueweak = new Vec3f(2f, 1.6f, 2.9f);
            Vec3f colorblueenergystrongblue = new Vec3f(2f, 0, 2.9f);
            Vec3f colorblueenergystrongblueweak = new Vec3f(0.6f, 0, 0.9f);
            Vec3f colorblueenergystrongbluequitedark = new Vec3f(0.2f, 0, 0.5f);
            Vec3f colorblueenergystrongbluevarient = new Vec3f(2.5f, 0, 2.8f);

            // The tier is read from the entity code path. With neither tag, the previous value
            // stays (0.125 from the constructor). A path containing both tags ends at 0.065
            // because tier2 is checked second.
            if (this.entity.Code.Path.Contains("-tier1"))
            {
                MaxSizeIncrease = .125f;
            }

            if (this.entity.Code.Path.Contains("-tier2"))
            {
                MaxSizeIncrease = .065f;
            }

            // The shrink stops at the floor and does not grow back, so the effect keeps its
            // smallest size for the rest of the entity's life.
            if (this.Size >= MaxSizeIncrease)
            {
                this.Size -= SizeIncreaseModifier * Size;
                this.SizeIncrease += 1f;
            }

            int r2 = 250;
            int g2 = 0;
            int b2 = 150;
            int a = 100;

            int r1 = 0;
            int g1 = 200;
            int b1 = 100;

            Vec3f tints = new Vec3f();

            // ToRgba packs the four byte channels, and ToRGBVec3f writes the colour part into
            // tints.
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(r2, g2, b2, a), ref tints);

            // Pairs are drawn 0.15 above and below the entity's position. Each call advances
            // counter, so the six quads animate at slightly different times within a single frame.
            RenderProjectileEnergyBallRust(this.Size * 4f, coloryellowenergy, deltaTime, plrPos, true, .15f);
            RenderProjectileEnergyBallRust(this.Size * 4f, coloryellowenergy, deltaTime, plrPos, true, -.15f);

            RenderProjectileEnergyBallRust(this.Size * 4f, coloryellowenergy, deltaTime, plrPos, false, .15f);
            RenderProjectileEnergyBallRust(this.Size * 4f, coloryellowenergy, deltaTime, plrPos, false, -.15f);

            RenderProjectileEnergyBallRust(this.Size * 4f, coloryellowenergy, deltaTime, plrPos, false, .15f);
            RenderProjectileEnergyBallRust(this.Size * 4f, coloryellowenergy, deltaTime, plrPos, false, -.15f);

            //reset active shader
            if (currentActiveShader is null) return;
            // The original shader is restored only if one was active at the start of the frame.
            currentActiveShader.Use();
        }

        /// <summary>
        /// Unregistering is guarded, so disposing after the entity has already died and
        /// unregistered is harmless.
        /// </summary>
        public override void Dispose()
        {
            this.UnregisterRenderer();
            this.capi.Event.ReloadShapes -= this.entity.MarkShapeModified;
            base.Dispose();
        }

        /// <summary>
        /// This overrides the base opaque pass without calling it, so no entity shape is drawn
        /// there.
        /// </summary>
        public override void DoRender3DOpaque(float dt, bool isShadowPass)
        {
        }

        /// <summary>
        /// Binds the spell shader, sets its uniforms, draws one billboarded quad at the entity's
        /// position shifted up by eyeoffsetIn, and leaves the shader stopped with depth writes
        /// re-enabled.
        /// </summary>
        private void RenderProjectileEnergyBallRust(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation, float eyeoffsetIn)
        {

            //Properly fetch our needed Shader and Mesh first.
            IShaderProgram weatherShader = ShaderEntitySpellSerenity;
            MeshRef standardProjectileMesh = MeshRef;

            // Returning here happens before counters, depth mask or shader state change, which
            // keeps the caller's state intact when the shader or mesh is unavailable.
            if (weatherShader is null || standardProjectileMesh is null) return;

            counter += deltaTime;
            this.counter2 += deltaTime;

            // On about 1.2% of calls, counter jumps ahead by up to 20, which produces sudden
            // flickers in the time-driven shader.
            if (this.capi.World.Rand.NextDouble() < 0.012)
            {
                this.counter += (float)(20.0 * this.capi.World.Rand.NextDouble());
            }

            // Depth writes are off while the quad draws so it does not occlude later geometry, and
            // they are turned back on at the end of this method.
            this.capi.Render.GLDepthMask(false);

            weatherShader.Use();

            int width = this.capi.Render.FrameWidth;
            int height = this.capi.Render.FrameHeight;

            weatherShader.Uniform("projectileSize", projectileSize);

            weatherShader.Uniform("projectilePrimaryColor", rgbcolorVec);

            weatherShader.Uniform("u_time", counter);
            weatherShader.Uniform("rgbaFogIn", capi.Render.FogColor);
            weatherShader.Uniform("fogMinIn", 0f);
            weatherShader.Uniform("fogDensityIn", 0.0f);
            weatherShader.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            weatherShader.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1));
            // The colour and depth textures of frame buffer 0 are bound to units 0 and 1 so the
            // shader can sample the scene behind the quad.
            weatherShader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            weatherShader.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            weatherShader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            weatherShader.Uniform("counter", counter);

            // The sine term swings counterSmooth between -800 and 1200, and one full cycle takes
            // about 151 seconds of in-world time.
            float counterSmooth = 200 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0) * 1000;
            weatherShader.Uniform("counterSmooth", counterSmooth);

            // For a 1920×1080 frame this is about (0.00052, 0.00093).
            weatherShader.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));

            int riftIndex = 0;

            this.cnt = (this.cnt + 1) % 3;
            this.matrixf.Identity();

            // For example, an entity at X 105.5 with the player at X 100 gives x = 5.5.
            float x = (float)(this.entity.Pos.X - plrPos.X);
            float y = (float)(this.entity.Pos.Y - plrPos.Y);
            float z = (float)(this.entity.Pos.Z - plrPos.Z);
            //Translate our model view to the entity's position relative to the player,
            //then reverseMul relative to the camera and clear the rotation part
            //so the quad is billboarded towards the camera.
            this.matrixf.Translate(x, y + eyeoffsetIn, z);
            this.matrixf.ReverseMul(this.capi.Render.CameraMatrixOriginf);
            // Overwriting the upper 3×3 block with identity removes the camera's rotation but
            // keeps the translation, so the quad always faces the viewer.
            this.matrixf.Values[0] = 1;
            this.matrixf.Values[1] = 0;
            this.matrixf.Values[2] = 0;
            this.matrixf.Values[4] = 0;
            this.matrixf.Values[5] = 1;
            this.matrixf.Values[6] = 0;
            this.matrixf.Values[8] = 0;
            this.matrixf.Values[9] = 0;
            this.matrixf.Values[10] = 1;


            //Keeps counter2 wrapped between 0 and 200pi.
            this.counter2 = GameMath.Mod(this.counter2 + deltaTime * 4f, 628.31854f);

            Random rand = this.capi.World.Rand;


            Vec3d pos = new Vec3d(0, 0, 0 + counter2 * 1f);

            if (rotation == true)
            {
                pos = new Vec3d(0, 0, 0 + counter2 * -1f);
            }
            else
            {
                pos = new Vec3d(0, 0, 0 + counter2 * 1f);
            }


            //Sets the model view matrix scale.
            float scale = 1.0f;
            // A scale of 1 leaves the billboard matrix unchanged.
            this.matrixf.Scale(scale, scale, scale);
            weatherShader.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            weatherShader.Uniform("worldPos", new Vec4f(x, y, z, 0));
            weatherShader.Uniform("riftIndex", riftIndex);
            this.capi.Render.RenderMesh(standardProjectileMesh);

            // Wraps to 200π so the float keeps its precision over long sessions.
            counter = GameMath.Mod(counter + deltaTime, 628.31854f);

            weatherShader.Stop();

            this.capi.Render.GLDepthMask(true);
        }





        /// <summary>
        /// This is reached both from OnRenderFrame, when the entity dies, and from Dispose.
        /// </summary>
        private void UnregisterRenderer()
        {
            if (!this.rendererRegistered)
            {
                return;
            }
            this.capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            this.rendererRegistered = false;
        }

        /// <summary>
        /// Maps a 0–255 channel onto 0–maxValue; for example, 128 with a maxValue of 4 gives about
        /// 2.008.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            float convertedValue = (float)(rgbValue / 255F * maxValue);

            return convertedValue;
        }

    }
}
