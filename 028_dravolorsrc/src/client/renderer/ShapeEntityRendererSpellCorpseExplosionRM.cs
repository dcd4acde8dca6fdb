using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Common;

namespace dravolor.src.client.renderer
{
    /**
    * This is a quickynasty copy paste to allow me to avoid th eeye hurt, migraine inducing avatar teleport rending escapade I have been forced on.
    * it has shiters refacotring attempts to compact/hide the eye hurt!
    * 
    * !!! DO NOT READ THIS CODE, THE EYE HURT IS NOT A PRODUCT OF ALTERED STATE BUT OF ALTERED CODE !!!
    */
    public partial class ShapeEntityRendererSpellCorpseExplosionRM : Vintagestory.GameContent.EntityShapeRenderer, IRenderer, IDisposable
    {
        public static string NAME { get; } = "ShapeEntityRendererSpellCorpseExplosionRM";

        private MeshRef? meshref;
        private Matrixf matrixf;
        private float Size { get; set; }
        private float counter;
        private float counter2;
        private int cnt;
        public IShaderProgram ShaderEnergyBallRust { get; private set; }
        public IShaderProgram ShaderEnergyBallSmooth { get; private set; }
        public IShaderProgram ShaderEnergyBallSmoothBubble { get; private set; }
        public IShaderProgram ShaderEnergyBallSmoothFaded { get; private set; }
        public IShaderProgram ShaderEnergyBallSpike { get; private set; }
        public IShaderProgram ShaderEnergyBallSpikeElectric { get; private set; }
        private double PosOffsetY { get; set; }
        // Max increment of sizeIncrease
        private float SizeIncrease { get; set; }
        /// <summary>
        /// Maximum a circle will grow
        /// </summary>
        private float MaxSizeIncrease { get; set; }
        /// <summary>
        /// Multiplied against the entities size, this value is used as a constant of linear decrease,
        /// which spreads the load of size growth across its lifetime.
        /// </summary>
        private float SizeIncreaseModifier { get; set; }
        public double RenderOrder => 0.4;
        public int RenderRange => 100;

        public ShapeEntityRendererSpellCorpseExplosionRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            Size = 1.5f;
            PosOffsetY = 0.25;
            // This size runs seamlessly with the serverSize subtraction, we need to start with a large burst of rendering
            Size = 10.0f;
            MaxSizeIncrease = 0.125f;
            // We need the max size increase to be a linear approach, with the original "size" of the entity (node) being the guiding factor
            SizeIncreaseModifier = 0.12f;


            this.capi = api;
            this.capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, "riftrenderer");
            var quadMeshData = QuadMeshUtil.GetQuad();
            meshref = this.capi.Render.UploadMesh(quadMeshData);
            matrixf = new Matrixf();

            this.LoadShaderRust();
            this.LoadShaderSmooth();
            this.LoadShaderSmoothBubble();
            // The faded and spike-electric shaders must be loaded before the first frame, because
            // the render methods call Use on them without a null check.
            this.LoadShaderSmoothFaded();
            this.LoadShaderSpike();
            this.LoadShaderSpikeElectric();

            // Marks the entity shape as modified when shapes are reloaded, so the base renderer
            // rebuilds it.
            api.Event.ReloadShapes += entity.MarkShapeModified;

            api.Event.ReloadShader += this.LoadShaderRust;
            api.Event.ReloadShader += this.LoadShaderSmooth;
            api.Event.ReloadShader += this.LoadShaderSmoothBubble;
            api.Event.ReloadShader += this.LoadShaderSmoothFaded;
            api.Event.ReloadShader += this.LoadShaderSpike;
            api.Event.ReloadShader += this.LoadShaderSpikeElectric;
        }

        public void OnRenderFrame(float deltaTime, Vintagestory.API.Client.EnumRenderStage stage)
        {
            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

            // If the entity is no longer alive, stop renering forever and ever.
            if (!this.entity.Alive)
            {
                // Returns before any shader is stopped or bound, so the GL state of the frame is
                // left untouched once the entity is dead.
                this.capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            // This is all about OpenGl render state hygiene, Vintagestory's shader is based on largely 2D renders, the 3d shapes that are encountered must be accounted for.
            IShaderProgram activeShader = this.capi.Render.CurrentActiveShader;
            // Stops the shader the engine had active so the energy ball shaders can bind their own
            // uniforms. That shader is restored at the end of the frame.
            activeShader?.Stop();

            // the parameter is the color in rgb!! That information is in the VintageStory Color Codes helper file!
            // some links were not sitting right, I have inserted them down here for general aide!
            // (@the beginnin of this comment is an http)://www.w3schools.com/TAGS/ref_colorpicker.asp
            // (@the beginnin of this comment is an http)://www.colorpicker.com/ I would highly reccomend this one! It gives 3 color codes!
            // (@the beginnin of this comment is an http)://www.htmlcsscolor.com/
            // (@the beginnin of this comment is an http)://www.fnordware.com/FnColor/#:Selection
            // White
            Vec3f WHITE_FEERIE = new Vec3f(255f, 255f, 255f);
            // Black
            Vec3f BLACK_FEERIE = new Vec3f(convertRGBToFloat(0,1), convertRGBToFloat(0,1), convertRGBToFloat(0,1));
            // Dark navy blue - Very low green, and blue values, slightly higher  than black
            // Again memorize these values will be worth it!
            // Some of the colorers, may at one point get too "strong" or too "flat" but this range is nice for RGB colors, as it expands "backwards" to exploit the iterator
            // mechanic that gets at hte "back" end of the array (trick which I want to use in the source code!), the values are adequately "strong" and have hte LCHC brightness colors needed to be conveyed inthe render process!
            Vec3f DARK_NAVY_FEERIE = new Vec3f(3.92f, 3.93f, 3.94f);
            // the idea of this second "NAVY" is that it get slightly green, and mixes slightly better with the Beam render, which needs a lot""" of green to be rendered properly!!
            // In these situations, the colors rather silly to write out, (prev second param was orig blue! was B:6.2f) because all the designation does, is prefer the color of aforementionbed layer overwrite!!
            Vec3f DARK_NAVY_FEERIE_SAPHIRE = new Vec3f(3f, 3.6f, 3.9f);
            Vec3f DARK_NAVY_FOG_FEERIE = new Vec3f(2f, 2.6f, 2.9f);
            // Orange ;) - the saveggest renreddering lal!! I needed to create these colors in doulbe naming convention, I dont know why but these createst the effector the eye burstage!
            Vec3f ORANGE_FEERIE = new Vec3f(2.7f, 1.92f, 0.1f);
            Vec3f ORANGE_FEERIE_LIFE = new Vec3f(1.7f, 0.92f, 0.1f);
            Vec3f ORANGE_FEERIE_IRON = new Vec3f(0.7f, 0.52f, 0.1f);
            Vec3f ORANGE_FEERIE_FIRELILY = new Vec3f(0.4f, 0.12f, 0.025f);
            // Bright yellow  - I created these colors as friends to the lightning cloud effect, ends up sacrifing a red in exchange for the other colors! which I must say is makes for a better color!
            Vec3f YELLOW_FRIEND_FEERIE = new Vec3f(4f, 4f, 0f);
            Vec3f ANOTHER_YELLOW_FRIEND_FEERIE = new Vec3f(3.4f, 3.4f, 0f);
            Vec3f LAST_YELLOW_FRIEND_FEERIE = new Vec3f(4f, 3f, 0f);
            Vec3f OH_OKAY_YELLOW_FRIEND_FEERIE = new Vec3f(3.9f, 3.8f, 0f);
            // This is an orange like color, ND NOTEDLLY this is THE ORIGINAL VERSION of an orange color, 
            // this was used to great effect in the early build when runing as an edge Nether explosion before i really got into the weeds of the Shaders, with the Bubbles!
            Vec3f LIGHT_ORANGE_FEERIE = new Vec3f(3.7f, 2.92f, 0.1f);
            // The whole point of this "SAPHIRE" is that it is a magical  looking color that comes very strong out of repitition
            Vec3f SAPHIRE_FRIEND_FEERIE = new Vec3f(3f, 3.6f, 2.9f);
            // -- - - This is a way cool red, serrendipity, too bad was little use in the final thing! :( - - -
            // This is a bright red (IMPORTANT!! This RED has the highest ACTUAL AMOUNT OF RED (256). If I had not used that 256-350 shader magigc number fiddling, this wiuld be the eye popping red!! I will have to revisit this!)
            Vec3f	SEC_RED_FEERIE	= new (2.5f, 0f, 2f);
            // Bright red - bright but not highest of values
            Vec3f BRIGHT_RED_FEERIE = new Vec3f(255f,0f,0f);
            // A red like brown, full of that green, the REAL PHSYICS VIBES THE MB KEYsTONE!
            Vec3f REDISH_BROWN_FEERIE_USEFUL = new Vec3f(3f, 1.6f, 1.9f);
            Vec3f REDISH_BROWN_FEERIE_USEFUL_FLOOR_COLORER1 = new Vec3f(0.3f,0.2f,0.1f);
            // Bright navy blue - This really came out much "dari" than I would have expected. I wish that it was maxed out more.
            Vec3f EIE = new Vec3f(3.9f, 2.92f, 3.81f);
            Vec3f DARK_NAVY_FEERIE_HOWLING_GREY = new Vec3f(3f,2.6f,2.9f);
            Vec3f BRIGHT_PURPLE_LCHC_BRIGHTNESS = new Vec3f(0.35f, 0.22f, 2.1f);

            // Here are  many colors for desparate straints of FEERIES! they are numerous i admit lal
            Vec3f YELLOW_FEERIE = new Vec3f(0f,3.6f,2.9f);
            Vec3f YELLOW_FEERIE_2 = new Vec3f(1f, 3.6f, 1.9f);
            Vec3f YELLOW_FEERIE_3 = new Vec3f(1f,5.6f,1.9f);
            Vec3f YELLOW_FEERIE_4 = new Vec3f(1f,0.6f,3.9f);
            Vec3f TEALISH_FEERIE = new Vec3f(1f, 3.6f, 3.9f);
            Vec3f TEALISH_FEERIE_2 = new Vec3f(0.1f, 3.6f, 3.9f);
            Vec3f TEALISH_FEERIE_3 = new Vec3f(1f, 3.8f, 3.9f);
            Vec3f TEALISH_FEERIE_4 = new Vec3f(0.1f, 3.9f, 3.95f);
            Vec3f PURPLISH_FEERIE = new Vec3f(1f,1.6f,2.9f);
            Vec3f PURPLISH_FEERIE_2 = new Vec3f(2f,1.6f,2.9f);
            Vec3f PURPLISH_FEERIE_3 = new Vec3f(2f,0f,2.9f);

            // Dark pink (Bright C.S.S# pink red :,) )
            Vec3f PINK_DARK_FEERIE = new Vec3f(0.6f, 0f, 0.9f);

            // Dark indigo fade :O
            Vec3f PINK_DARK_FADE_FEERIE = new Vec3f(0.2f, 0f,0.5f);
            // Dopin ursple u maub
            Vec3f DARK_PURPLE_FEERIE = new Vec3f(2.5f,0f,2.8f);

            // Layers are drawn back to front in this order with depth writes off, so each later
            // layer blends over the earlier ones. Reordering these calls changes the final look.
            RenderProjectileEnergyBallDarkFaded(Size * 2.5f, WHITE_FEERIE, deltaTime, plrPos, rotation:true);
            RenderProjectileEnergyBallDarkFaded(Size * 2.5f, BLACK_FEERIE, deltaTime, plrPos, rotation:true);
            RenderProjectileEnergyBallDarkSpike(Size * 1.15f, BRIGHT_RED_FEERIE, deltaTime, plrPos, rotateleft:false);
            RenderProjectileEnergyBallDarkSpike(Size * 1.5f, REDISH_BROWN_FEERIE_USEFUL_FLOOR_COLORER1, deltaTime, plrPos, rotateleft:false);

            RenderProjectileEnergyBallDarkFaded(Size * 7, WHITE_FEERIE, deltaTime, plrPos, rotation:true);
            RenderProjectileEnergyBallDarkFaded(Size * 7, BLACK_FEERIE, deltaTime, plrPos, rotation:true);
            RenderProjectileEnergyBallDarkFaded(Size * 10f, BRIGHT_RED_FEERIE, deltaTime, plrPos, rotation:true);


            // Shrinks Size by 12% of itself each frame while it is at least MaxSizeIncrease, so it
            // decays geometrically: 10 becomes 8.8, then 7.744, and so on. Once Size drops below
            // 0.125 the shrinking stops and the burst holds at that last size. The rate is per
            // frame, not per second, so a higher frame rate shrinks the burst faster in real time.
            if (Size >= MaxSizeIncrease)
            {
                // This uses the current Size, so each step is smaller than the last, and Size
                // approaches the threshold without ever going negative.
                Size -= SizeIncreaseModifier * Size;
                SizeIncrease++;
            }

            // preserve hygiene!
            if(activeShader == null)
            {
                return;
            }
            activeShader.Use();
        }

        public override void Dispose()
        {
            // A null mesh reference means there is nothing to release, so unregistering is skipped
            // as well.
            MeshRef? mesh = meshref;
            if (mesh == null)
            {
                return;
            }
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            mesh.Dispose();

            capi.Event.ReloadShapes -= entity.MarkShapeModified;
            capi.Event.ReloadShader -= this.LoadShaderRust;
            capi.Event.ReloadShader -= this.LoadShaderSmooth;
            capi.Event.ReloadShader -= this.LoadShaderSmoothBubble;
            capi.Event.ReloadShader -= this.LoadShaderSmoothFaded;
            capi.Event.ReloadShader -= this.LoadShaderSpike;
            capi.Event.ReloadShader -= this.LoadShaderSpikeElectric;

            base.Dispose();
        }

        /// <summary>
        /// Left empty so the base entity shape is never drawn in the opaque pass. Only the energy
        /// ball quads are visible.
        /// </summary>
        public override void DoRender3DOpaque(float dt, bool isShadowPass)
        {
        }

        private void RenderProjectileEnergyBallDarkFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {

            if (!this.entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            // Every draw call advances both counters, so with five layers per frame they move
            // about five times deltaTime per frame, plus the extra step added near the end of each
            // call.
            counter += deltaTime;
            counter2 += deltaTime;

            // On roughly 1.2% of calls the time value jumps ahead by up to 20. This gives the
            // shader noise a sudden flicker instead of a smooth drift.
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20 * (float)capi.World.Rand.NextDouble();
            }

            // Depth writes are off while the transparent quad is drawn so it does not hide later
            // layers. They are turned back on at the end of the method.
            capi.Render.GLDepthMask(false);

            ShaderEnergyBallSmoothFaded.Use();

            int width = this.capi.Render.FrameWidth;
            int height = this.capi.Render.FrameHeight;

            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);


            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);


            ShaderEnergyBallSmoothFaded.Uniform("counter", counter);

            // Oscillates slowly between 190 and 210, with a period of about 151,000 in-world
            // milliseconds. It feeds the counterSmooth uniform that drives the spike pattern.
            float count2 = 200 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0) * 10;

            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", count2);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1.0f / width, 1.0f / height));

            int i = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            // the casting is not enough to get this done, this is done by subtracting the like enitities (expected, yes but is implicity castin)
            float posX = (float)(entity.Pos.X - plrPos.X);
            float posY = (float)(entity.Pos.Y - plrPos.Y);
            float posZ = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(posX, posY + this.PosOffsetY, posZ);
            // Puts the quad into camera space, with the entity's position relative to the player
            // as the origin.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            //UnScaleifier
            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            // Wrapped at 200 * 2π (about 1256.6), so the angle stays bounded and float precision
            // holds during a long effect.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4, 3.14159f * 2 * 100);
            Random rand = capi.World.Rand;
            // Spins only around the screen's Z axis, since the billboard is facing the camera.
            Vec3d rot = new Vec3d(0, 0, 0 + counter2 * 1);
            matrixf.RotateX((float)rot.X);
            matrixf.RotateY((float)rot.Y);
            matrixf.RotateZ((float)rot.Z);

            float sca = 1.0f;
            matrixf.Scale(sca, sca, sca);

            ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);

            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(posX, posY, posZ, 0));

            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", i);

            capi.Render.RenderMesh(meshref);

            const float maxDist = 10;

            // Spawns particles only while the squared distance is under 1600, which means within
            // 40 blocks, because maxDist * 4 = 40.
            if(posX*posX+posY*posY+posZ*posZ < maxDist*maxDist*16) {
                Vec3d sloc = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
                Vec3d sloc2 = new(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                // Particles spawn inside a 1x1x1 box at the entity's position with random velocity
                // of ±0.125 on each axis. Size is (0.0625 + up to 0.25) / 2, so from about 0.03 to
                // 0.16.
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), sloc, sloc2, new Vec3f(-0.125f,-0.125f,-0.125f), new Vec3f(0.125f,0.125f,0.125f), 5f, 0f, (1.0f / 16.0f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2, EnumParticleModel.Quad);
            }

            // The final step wraps counter with the same modulus as counter2, so u_time stays
            // bounded.
            counter = GameMath.Mod(counter + deltaTime, 3.14159f * 2 * 100);

            ShaderEnergyBallSmoothFaded.Stop();
            capi.Render.GLDepthMask(true);
        }

        private void RenderProjectileEnergyBallDarkSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
        {
            if (!this.entity.Alive)
            {
                this.capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }

            this.counter += deltaTime;
            this.counter2 += deltaTime;

            if (this.capi.World.Rand.NextDouble() < 0.012)
            {
                this.counter += 20 * (float)this.capi.World.Rand.NextDouble();
            }

            this.capi.Render.GLDepthMask(false);
            this.ShaderEnergyBallSpikeElectric.Use();

            int width = this.capi.Render.FrameWidth;
            int height = this.capi.Render.FrameHeight;

            this.ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
            this.ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);
            this.ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);
            this.ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", this.capi.Render.FogColor);
            this.ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
            this.ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);
            this.ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", this.capi.Render.AmbientColor);
            this.ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            this.ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", this.capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            this.ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", this.capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);


            this.ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", this.capi.Render.CurrentProjectionMatrix);


            ShaderEnergyBallSpikeElectric.Uniform("counter", counter);

            // This spike layer oscillates between 19,900 and 20,100, a much higher counterSmooth
            // than the faded layer uses, which gives far denser spike noise.
            float count2 = 20000 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0) * 100;

            ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", count2);
            ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1.0f / width, 1.0f / height));

            int i = 0;

            cnt = (cnt + 1) % 3;

            matrixf.Identity();

            // the casting is not enough to get this done, this is done by subtracting the like enitities (expected, yes but is implicity castin)
            float posX = (float)(entity.Pos.X - plrPos.X);
            float posY = (float)(entity.Pos.Y - plrPos.Y);
            float posZ = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(posX, posY + this.PosOffsetY, posZ);
            matrixf.ReverseMul(this.capi.Render.CameraMatrixOriginf);
            //UnScaleifier
            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            this.counter2 = GameMath.Mod(this.counter2 + deltaTime * 4, 3.14159f * 2 * 100);
            Random rand = this.capi.World.Rand;
            // This default value is always replaced by one of the two branches below. Rotating
            // left gives a slow positive spin at 0.5x, and otherwise it is a fast negative spin at
            // 3x.
            Vec3d rot = new Vec3d(0, 0, 0 + this.counter2 * 3);

            if (rotateleft)
            {
                rot = new Vec3d(0, 0, 0 + this.counter2 * .5);
            }
            else
            {
                rot = new Vec3d(0, 0, 0 - this.counter2 * 3);
            }

            matrixf.RotateX((float)rot.X);
            matrixf.RotateY((float)rot.Y);
            matrixf.RotateZ((float)rot.Z);

            float sca = 1.0f;
            matrixf.Scale(sca, sca, sca);

            ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", this.matrixf.Values);

            ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(posX, posY, posZ, 0));

            ShaderEnergyBallSpikeElectric.Uniform("riftIndex", i);

            capi.Render.RenderMesh(this.meshref);

            this.counter = GameMath.Mod(this.counter + deltaTime, 3.14159f * 2 * 100);

            this.ShaderEnergyBallSpikeElectric.Stop();
            this.capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Converts an RGB value to a Vintage Story RGB float value.
        /// </summary>
        /// <param name="rgbValue"> The RGB code you want converted.</param>
        /// <param name="maxValue"> The value that a full RGB code maps to.</param>
        /// <returns></returns>
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            // Scales a 0 to 255 channel into the range 0 to maxValue; for example, 128 with
            // maxValue 1 gives about 0.502. A black channel gives 0 whatever the maxValue.
            return (float)((rgbValue / 255f) * maxValue);
        }

        /// <summary>
        /// Cant tell if this is straight up C#, feels more like shader language
        /// </summary>
        /// <returns></returns>
        private string GetVertexShaderCode()
        {
            return @"
			#version 330 core
			#extension GL_ARB_explicit_attrib_location: enable

			layout(location = 0) in vec3 vertexPosition;
			layout(location = 1) in vec2 uvIn;

			uniform mat4 projectionMatrix;
			uniform mat4 modelViewMatrix;
			uniform vec4 worldPos;

			uniform vec4 rgbaTint;
			uniform vec3 rgbaAmbientIn;
			uniform vec4 rgbaLightIn;
			uniform vec4 rgbaGlowIn;
			uniform vec4 rgbaFogIn;
			uniform float fogMinIn;
			uniform float fogDensityIn;


			out vec2 uv;
			out float dist;

			out vec4 rgbaFog;
			out float fogAmount;

			#include vertexflagbits.ash
			#include fogandlight.vsh

			void main () {
				uv = uvIn;
				vec4 camPos = modelViewMatrix * vec4(vertexPosition, 1.0);
				gl_Position = projectionMatrix * camPos;
	
				fogAmount = getFogLevel(worldPos, fogMinIn, fogDensityIn);
	
				rgbaFog = rgbaFogIn;
	
				dist = length(worldPos);
			}
			";
        }

        /// <summary>
        /// Cant tell if this is straight up C#, feels more like shader language
        /// </summary>
        /// <returns></returns>
        private string GetFragmentShaderCode()
        {
            return @"
			#version 330 core

			const float PI = 3.1415926535897932384626433832795;

			in vec2 uv;
			in float dist;
			in vec4 rgbaFog;
			in float fogAmount;


			out vec4 outColor;

			uniform int riftIndex;
			uniform sampler2D primaryFb;
			uniform sampler2D depthTex;
			uniform vec2 invFrameSize;
			uniform float counter;
			uniform float counterSmooth;

			#include noise2d.ash
			#include fogandlight.fsh


			void main()
			{
				float x = gl_FragCoord.x * invFrameSize.x;
				float y = gl_FragCoord.y * invFrameSize.y;
	
				float z1 = linearDepth(texture(depthTex, vec2(x,y)).r); //depth from gbuffer depth, a float32 texture
				float z2 = linearDepth(gl_FragCoord.z);
	
				float aDiff = max(0, z2 - z1) * 1000;
				if (aDiff > 2) discard;
	
				float f = length(uv - 0.5) * 2;
	
				float noise = 
					cnoise2(vec2(gl_FragCoord.x / 300, gl_FragCoord.y / 300 - counter / 3))  / 50.0
					+ cnoise2(vec2(gl_FragCoord.x / 200, gl_FragCoord.y / 200 - counter / 4))  / 75.0
					+ cnoise2(vec2(gl_FragCoord.x / 2, gl_FragCoord.y / 2 - counter)) / 200.0
				;
	
				vec4 col = texture(primaryFb, vec2(x,y) + noise);
	
				float seed = riftIndex/10.0 + counterSmooth / 10.0;
				float spikeNoise = cnoise2(vec2(riftIndex, f * counterSmooth/100.0)) + cnoise2(vec2(riftIndex + 4, f * counterSmooth/10.0)) / 15.0;
				float angle = mod(atan(uv.y - 0.5, uv.x - 0.5) + spikeNoise, 2*3.14159);
	
				float k = cnoise2(vec2(angle * 20, seed))/4 + cnoise2(vec2(angle * 5, seed))/4 + cnoise2(vec2(seed, angle));
				k = k / 2 + 1;
				k = (k - 0.2) * 1.3;
	
				float b = pow(1.2 - f * k, 1.2);
	
				b *= pow(1 - f, 0.1);
	
				col.a = clamp(b, 0, 1);
				col.a = pow(col.a, 4);
				col.a = clamp(col.a - aDiff, 0, 1);
	
				col.a -= clamp((dist * (1 + fogAmount/2.0) - 50) / 40, 0, 0.7 + fogAmount * 0.3);
	
				if (col.a < 0.02) discard;
	
				vec3 rust = vec3(
						(col.r * 0.393) + (col.g * 0.769) + (col.b * 0.189),
						(col.r * 0.349) + (col.g * 0.686) + (col.b * 0.168),
						(col.r * 0.272) + (col.g * 0.534) + (col.b * 0.131)
				);
	
				float fg = 1 + clamp(f * 20 - 2, 0.13, 1) * cnoise2(vec2(angle*20, seed));
	
				rust.r *= fg;
				rust.g /= fg;
	
	
				rust = vec3(
						(rust.r * 0.393) + (rust.g * 0.769) + (rust.b * 0.189),
						(rust.r * 0.349) + (rust.g * 0.686) + (rust.b * 0.168),
						(rust.r * 0.272) + (rust.g * 0.534) + (rust.b * 0.131)
				);
	
				float gdiff = min(col.g, 0.1);
				float bdiff = min(col.b, 0.1);
				rust.g -= gdiff;
				rust.b -= bdiff;
				rust.r += gdiff + bdiff;
				col.rgb = mix(col.rgb, rust, 1);
				col.rgb /= 4;
	
				outColor = applyFog(col, fogAmount);
			}
			";
        }
    }
}
