/*
 * Draws a shrinking screen-distortion effect at an entity's position. On each frame in the OIT
 * stage it draws a camera-facing quad six times, through a shader that samples the
 * already-rendered primary framebuffer at noise-shifted coordinates, tints the result, and fades
 * it by depth and distance. The constructor registers the renderer, uploads the quad mesh, and
 * hooks shader and shape reloads, and Dispose removes those hooks. Size starts at 15 and is cut by
 * 20% up to twice per frame until it drops below a limit chosen from the entity code's tier
 * suffix. Once the entity is dead, the renderer unregisters itself.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer
{
    public partial class ShapeEntityRendererSpellCleansingLightRM : EntityShapeRenderer, IRenderer, IDisposable
    {
        /// <summary>
        /// Quad mesh uploaded once in the constructor; Dispose sets it to null, and that null marks
        /// the renderer as already disposed.
        /// </summary>
        MeshRef meshref;
        Matrixf matrixf;
        /// <summary>
        /// Time value sent to the shader as u_time and counter; each draw advances it twice by
        /// deltaTime, sometimes adds a random jump, and wraps it into 0..200π.
        /// </summary>
        float counter;
        /// <summary>
        /// Advanced twice per draw and wrapped modulo 200π when the draw offset is computed.
        /// </summary>
        float counter2;

        /// <summary>
        /// Steps through 0, 1, 2 on each draw.
        /// </summary>
        int cnt = 0;

        private float Size { get; set; } = 1f; 

        public IShaderProgram ShaderEnergyBallRust { get; private set; }

        private double PosOffsetY { get; set; } = 0;

        private float SizeIncrease { get; set; }

		private float MaxSizeIncrease { get; set; }

		private float SizeIncreaseModifier { get; set; }

		public static string NAME { get; } = "ShapeEntityRendererSpellCleansingLightRM";

		public double RenderOrder
        {
            get { return 0.4; }
        }

        public int RenderRange
        {
            get { return 100; }
        }

        public ShapeEntityRendererSpellCleansingLightRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            Size = 1f;
            PosOffsetY = 0;

            // Overrides the 1 set above, so the effect starts large: 15 × 4 = 60 is the first
            // projectileSize sent.
            Size = 15;
            MaxSizeIncrease = 0.125f;
            SizeIncreaseModifier = 0.2f;
			capi = api;
            // OIT runs after the opaque geometry, so the primary framebuffer the shader samples
            // already holds the scene behind the quad.
            capi.Event.RegisterRenderer(this, EnumRenderStage.OIT, "riftrenderer");

            MeshData quadMesh = QuadMeshUtil.GetQuad();
            this.meshref = capi.Render.UploadMesh(quadMesh);

            matrixf = new Matrixf();

            capi.Event.ReloadShader += LoadShaderRust;
            LoadShaderRust();

            // Removed again in Dispose; without that, the reload event would keep calling into a
            // disposed renderer's entity.
            api.Event.ReloadShapes += entity.MarkShapeModified;
        }

		public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            var camPos = capi.World.Player.Entity.CameraPos;
            // The camera position is wrapped as an EntityPos so the draws can translate relative
            // to the camera.
            EntityPos playerpos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

            // No shader has been stopped yet, so returning here needs no restore.
            if (!entity.Alive)
            {
                capi.Event.UnregisterRenderer(this, EnumRenderStage.OIT);
                return;
            }

            var activeShader = capi.Render.CurrentActiveShader;
            // The engine's active shader is paused so this renderer can bind its own, and it is
            // resumed at the end of the frame.
            activeShader?.Stop();

			Vec3f color10 = new Vec3f(4f, 4f, 0f);

			Vec3f color;

			int red = 250;
			int green = 0;
			int blue = 150;

			color = new Vec3f();
			ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(red, green, blue, 100), ref color);

			// Tier2 is checked last, so it wins if both suffixes appear; with neither suffix, the
			// previous limit (0.125 at start) stays.
			if (entity.Code.Path.Contains("-tier1"))
			{
				MaxSizeIncrease = 0.125f;
			}

			if (entity.Code.Path.Contains("-tier2"))
			{
				MaxSizeIncrease = 0.065f;
			}

			// Three pairs of draws: the ±0.15 offset places one quad above and one below the
			// entity, and the flag only flips the sign of the local z drift.
			RenderProjectileEnergyBallRust(this.Size * 4, color10, deltaTime, playerpos, true, 0.15f);
			RenderProjectileEnergyBallRust(this.Size * 4, color10, deltaTime, playerpos, true, -0.15f);

			RenderProjectileEnergyBallRust(this.Size * 4, color10, deltaTime, playerpos, false, 0.15f);
			RenderProjectileEnergyBallRust(this.Size * 4, color10, deltaTime, playerpos, false, -0.15f);

			RenderProjectileEnergyBallRust(this.Size * 4, color10, deltaTime, playerpos, false, 0.15f);
			RenderProjectileEnergyBallRust(this.Size * 4, color10, deltaTime, playerpos, false, -0.15f);

			// Each step multiplies Size by 0.8, so two steps per frame give 0.64. For tier1, 15 ×
			// 0.64^10 ≈ 0.173, and the next frame gives 0.138 and then 0.111, after which both
			// checks fail. SizeIncrease counts the steps taken.
			if (this.Size >= MaxSizeIncrease)
			{
				this.Size = this.Size - (this.SizeIncreaseModifier * this.Size);
				this.SizeIncrease++;
			}

            if (this.Size >= MaxSizeIncrease)
            {
                this.Size = this.Size - (this.SizeIncreaseModifier * this.Size);
                this.SizeIncrease++;
            }

            // If no shader was active before this frame, there is nothing to resume.
            if (activeShader == null) return;
            activeShader.Use();
        }

        public override void Dispose()
        {
            var mr = this.meshref;
            // A second call finds meshref null and returns, so unregistering and unhooking happen
            // once.
            if (mr == null) return;

            capi.Event.UnregisterRenderer(this, EnumRenderStage.OIT);

            capi.Event.ReloadShader -= LoadShaderRust;
            capi.Event.ReloadShapes -= entity.MarkShapeModified;

            mr.Dispose();
            this.meshref = null;

            base.Dispose();
        }

		/// <summary>
		/// Left empty, so the entity's shape gets no opaque pass from the base class and only the
		/// OIT quads are drawn.
		/// </summary>
		public override void DoRender3DOpaque(float dt, bool isShadowPass)
		{
		}

		private void RenderProjectileEnergyBallRust(
			float projectileSize,
			Vec3f rgbcolorVec,
			float deltaTime,
			EntityPos plrPos,
			bool rotation,
			float eyeoffsetIn)
		{
			// Repeats the death check, so the remaining draws in the same frame return before
			// touching GL state.
			if (!entity.Alive)
			{
				capi.Event.UnregisterRenderer(this, EnumRenderStage.OIT);
				return;
			}


			counter += deltaTime;
			counter2 += deltaTime;

			// A chance of about 1.2% per draw to push the time up to 20 ahead, which makes the
			// noise pattern jump.
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += 20 * (float)capi.World.Rand.NextDouble();
			}

			// Depth writes are off so the translucent quad does not hide later OIT geometry; they
			// are turned back on after the draw.
			capi.Render.GLDepthMask(false);

			ShaderEnergyBallRust.Use();

			int w = capi.Render.FrameWidth;
			int h = capi.Render.FrameHeight;

			ShaderEnergyBallRust.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallRust.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallRust.Uniform("u_time", counter);
			ShaderEnergyBallRust.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallRust.Uniform("fogMinIn", 0f);
			ShaderEnergyBallRust.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallRust.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallRust.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

			// Scene color goes to unit 0 and scene depth to unit 1; the fragment shader reads both
			// at the pixel's screen coordinate.
			ShaderEnergyBallRust.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
			ShaderEnergyBallRust.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);

			ShaderEnergyBallRust.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallRust.Uniform("counter", counter);

			// Oscillates between −800 and 1200, with one cycle per 2π × 24000 ms (about 151 s) of
			// in-world time.
			float smoothCounter = 200 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000d) * 1000;
			ShaderEnergyBallRust.Uniform("counterSmooth", smoothCounter);

			// Turns gl_FragCoord into 0..1 screen coordinates in the fragment shader.
			ShaderEnergyBallRust.Uniform("invFrameSize", new Vec2f(1f / w, 1f / h));

			// index stays 0, so each index branch below takes its first path and riftIndex is sent
			// as 0.
			int index = 0;

			cnt = (cnt + 1) % 3;

			// The translation is camera-relative, which keeps float precision at large world
			// coordinates.
			matrixf.Identity()
				.Translate(
					(float)(entity.Pos.X - plrPos.X),
					(float)(entity.Pos.Y - plrPos.Y) + eyeoffsetIn,
					(float)(entity.Pos.Z - plrPos.Z)
				);

			// After the camera matrix is applied, the upper 3×3 is overwritten with identity,
			// which removes rotation so the quad always faces the camera.
			matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

			if (index == 0)
            {
				matrixf.Values[0] = 1f;
			}
            else
            {
				matrixf.Values[0] = 1f;
			}
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;

            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1f;
            if (index == 0 || index == 0)
            {
				matrixf.Values[6] = 0;
			}
            
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1f;

			counter2 = GameMath.Mod(counter2 + deltaTime * 4, GameMath.TWOPI * 100);

			Random rand = capi.World.Rand;

			Vec3d posVec = new Vec3d(0, 0, 0 + counter2 * 1);

			if (rotation)
            {
				posVec = new Vec3d(0, 0, 0 + counter2 * -1);
			}
            else
            {
				posVec = new Vec3d(0, 0, 0 + counter2 * 1);
            }

			float rotScale = (1f);

            if (index == 0)
            {
				matrixf.Scale(rotScale, rotScale, rotScale);
			}
            else if (index == 1)
            {
				matrixf.Scale(rotScale, rotScale, rotScale);
			}
            else
            {
				matrixf.Scale(rotScale * 2, rotScale * 2, rotScale * 2);
			} 

			ShaderEnergyBallRust.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallRust.Uniform("worldPos", new Vec4f(
					(float)(entity.Pos.X - plrPos.X),
					(float)(entity.Pos.Y - plrPos.Y),
					(float)(entity.Pos.Z - plrPos.Z), 0)
			);

			ShaderEnergyBallRust.Uniform("riftIndex", index);
			capi.Render.RenderMesh(meshref);


			// Second advance of the time value, wrapped so it stays inside a bounded float range.
			counter = GameMath.Mod(counter + deltaTime, GameMath.TWOPI * 100);

			ShaderEnergyBallRust.Stop();

			// Restores depth writes for whatever draws next.
			capi.Render.GLDepthMask(true);
		}

		/// <summary>
		/// Maps a 0..255 channel onto 0..maxValue; for example, 128 with max 1 gives about 0.502.
		/// </summary>
		private float convertRGBToFloat(int rgbValue, float maxValue) //rgb(color, 255)
		{
			return (float)((rgbValue / 255f) * maxValue);
		}

		/// <summary>
		/// Vertex stage: projects the quad and passes UVs, fog amount, and distance from the
		/// camera-relative worldPos.
		/// </summary>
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
		/// Fragment stage: discards pixels where the quad lies more than 2 units (linear depth ×
		/// 1000) behind the scene. Alpha comes from the radial distance f, with an edge made ragged
		/// by angle noise, and it fades beyond about 50 units of distance. The sampled scene color
		/// goes through the sepia weight matrix twice with a red/green shift, and the result is
		/// divided by 4.
		/// </summary>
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
