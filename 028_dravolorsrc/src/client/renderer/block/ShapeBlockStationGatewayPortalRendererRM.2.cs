/*
 * Draws an animated portal over one gateway block each frame from a single quad and two custom
 * shader programs. The constructor registers the object as an AfterBlit renderer, uploads the quad
 * and loads both shaders, reloading them on each shader reload event; Dispose undoes this and
 * frees the mesh, so it must be called when the block goes away. OnRenderFrame checks world state,
 * shrinks CurrentSize, draws seven outer rings with different sizes, colours and modes, then
 * spawns particles when the player is near. Both draw methods share matrixf, and the outer one
 * advances the counter1 clock.
 */
using System;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.blockentity.station.extra;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

#nullable disable
namespace dravolor.src.client.renderer.block;
			
public partial class ShapeBlockStationGatewayPortalRendererRM : IRenderer, IDisposable {
	private ICoreClientAPI capi;
	
	/// <summary>
	/// Block whose centre anchors every draw and the particle cube; also used to look up the block
	/// and its entity each frame.
	/// </summary>
	private BlockPos pos;

	/// <summary>
	/// Single quad uploaded once in the constructor and reused by every draw call; while null
	/// nothing is rendered.
	/// </summary>
	private MeshRef meshref;

	/// <summary>
	/// Scratch matrix reset with Identity at the start of each draw, so draws must run one after
	/// another, not interleaved.
	/// </summary>
	private Matrixf matrixf;

	public IShaderProgram ShaderMagicStationGatewayInner { get; private set; }

	public IShaderProgram ShaderMagicStationGatewayOuter { get; private set; }

	/// <summary>
	/// Kept so Dispose unregisters from the same stage the constructor registered on.
	/// </summary>
	private EnumRenderStage renderstage { get; set; }

	public double RenderOrder => 0.05;

	public int RenderRange => 100;

	public static string NAME { get; } = "ShapeBlockGatewayPortalRendererRM";

	/// <summary>
	/// Animation clock advanced by each outer-ring draw; it feeds the u_time and counter uniforms
	/// and the ring spin angle.
	/// </summary>
	private float counter1;

	/// <summary>
	/// Added to every ring size; the constructor sets 25 and OnRenderFrame shrinks it toward 0, so
	/// the rings start large and contract.
	/// </summary>
	private float CurrentSize = 0; 
	
	public ShapeBlockStationGatewayPortalRendererRM(ICoreClientAPI capi, BlockPos pos) {
		this.capi = capi;
		this.pos = pos;
		CurrentSize = 25;
		renderstage = EnumRenderStage.AfterBlit;
		this.capi.Event.RegisterRenderer(this, renderstage, "stationgatewayportalrenderer");
		MeshData data = QuadMeshUtil.GetQuad();
		this.meshref = capi.Render.UploadMesh(data);
		this.matrixf = new Matrixf();
		// The handlers re-create the shader programs whenever the client reloads shaders; Dispose
		// removes the same method pairs, which works because delegates compare by target and
		// method.
		capi.Event.ReloadShader += new ActionBoolReturn(this.LoadShaderMagicStationGatewayInner);
		capi.Event.ReloadShader += new ActionBoolReturn(this.LoadShaderMagicStationGatewayOuter);
		// Loaded once now so both shader properties are set before the first frame.
		this.LoadShaderMagicStationGatewayInner();
		this.LoadShaderMagicStationGatewayOuter();
	}

	public void OnRenderFrame(float deltaTime, EnumRenderStage stage) {
		if (this.meshref == null) return;
		// Skip the frame until the player is ready, while paused, or before the head controller
		// exists, so the player entity read below is usable.
		if (!this.capi.PlayerReadyFired) return;
		if (this.capi.IsGamePaused || this.capi.World.Player.Entity.AnimManager.HeadController == null) return;
		// If the block at pos is no longer a gateway portal, draw nothing but stay registered;
		// only Dispose removes the renderer.
		if ((object)(this.capi.World.BlockAccessor.GetBlock(this.pos) as BlockStationGatewayPortalRM) == null) return;
		BlockEntityStationGatewayPortalRM be = this.capi.World.BlockAccessor.GetBlockEntity(this.pos) as BlockEntityStationGatewayPortalRM;

		// The block entity is only checked for presence; none of its data is read.
		if (be != null) {
			// Remember and stop whatever program the engine had active so the custom shaders can
			// run, then resume it at the end.
			IShaderProgram currentShader = this.capi.Render.CurrentActiveShader;
            currentShader?.Stop();

			Vec3f rgbcolorVec = new Vec3f(255f, 255f, 255f);
			Vec3f rgbcolorVec2 = new Vec3f(0f, 0f, 0f);
			Vec3f rgbcolorVec3 = new Vec3f(3.92f, 3.93f, 3.94f);
			Vec3f rgbcolorVec4 = new Vec3f(3f, 3.6f, 3.9f);
			Vec3f rgbcolorVec5 = new Vec3f(2f, 2.6f, 2.9f);
			Vec3f rgbcolorVec6 = new Vec3f(2.7f, 1.92f, 0.1f);
			Vec3f rgbcolorVec7 = new Vec3f(1.7f, 0.92f, 0.1f);
			Vec3f rgbcolorVec8 = new Vec3f(0.7f, 0.52f, 0.1f);
			Vec3f rgbcolorVec9 = new Vec3f(0.4f, 0.12f, 0.025f);
			Vec3f rgbcolorVec10 = new Vec3f(4f, 4f, 0f);
			Vec3f rgbcolorVec11 = new Vec3f(3.4f, 3.4f, 0f);
			Vec3f rgbcolorVec12 = new Vec3f(4f, 3f, 0f);
			Vec3f rgbcolorVec13 = new Vec3f(3.9f, 3.8f, 0f);
			Vec3f rgbcolorVec14 = new Vec3f(3.7f, 2.92f, 0.1f);
			Vec3f rgbcolorVec15 = new Vec3f(3f, 3.6f, 2.9f);
			Vec3f rgbcolorVec16 = new Vec3f(2.5f, 0f, 2f);
			Vec3f rgbcolorVec17 = new Vec3f(255f, 0f, 0f);
			Vec3f rgbcolorVec18 = new Vec3f(3f, 1.6f, 1.9f);
			Vec3f rgbcolorVec19 = new Vec3f(0.3f, 0.2f, 0.1f);
			Vec3f rgbcolorVec20 = new Vec3f(3.9f, 2.92f, 3.81f);
			Vec3f rgbcolorVec21 = new Vec3f(3f, 2.6f, 2.9f);
			Vec3f rgbcolorVec22 = new Vec3f(0.35f, 0.22f, 2.1f);
			Vec3f rgbcolorVec23 = new Vec3f(0f, 3.6f, 2.9f);
			Vec3f rgbcolorVec24 = new Vec3f(1f, 3.6f, 1.9f);
			Vec3f rgbcolorVec25 = new Vec3f(1f, 5.6f, 1.9f);
			Vec3f rgbcolorVec26 = new Vec3f(1f, 0.6f, 3.9f);
			Vec3f rgbcolorVec27 = new Vec3f(1f, 3.6f, 3.9f);
			Vec3f rgbcolorVec28 = new Vec3f(0.1f, 3.6f, 3.9f);
			Vec3f rgbcolorVec29 = new Vec3f(1f, 3.8f, 3.9f);
			Vec3f rgbcolorVec30 = new Vec3f(0.1f, 3.9f, 3.95f);
			Vec3f rgbcolorVec31 = new Vec3f(1f, 1.6f, 2.9f);
			Vec3f rgbcolorVec32 = new Vec3f(2f, 1.6f, 2.9f);
			Vec3f rgbcolorVec33 = new Vec3f(2f, 0f, 2.9f);
			Vec3f rgbcolorVec34 = new Vec3f(0.6f, 0f, 0.9f);
			Vec3f rgbcolorVec35 = new Vec3f(0.2f, 0f, 0.5f);
			Vec3f rgbcolorVec36 = new Vec3f(2.5f, 0f, 2.8f);
			int alpha = 250;
			Vec3f rgbcolorVec37 = new Vec3f();
			// Turn 8-bit channel values plus alpha into the vector form the outer shader takes as
			// its primary colour.
			ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alpha, 90, 170, 240), ref rgbcolorVec37);
			Vec3f rgbcolorVec38 = new Vec3f();
			ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alpha, 50, 10, 200), ref rgbcolorVec38);
			Vec3f rgbcolorVec39 = new Vec3f();
			ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alpha, 250, 210, 150), ref rgbcolorVec39);
			EntityPos plrPos = this.capi.World.Player.Entity.Pos;

			// Each frame removes 1% of the size: 25, 24.75, 24.50, and about 0.25 after 460
			// frames. The step is per frame, not scaled by deltaTime, and only approaches 0.
			if (CurrentSize < 26 && CurrentSize > 0)
			{
				CurrentSize = CurrentSize - (CurrentSize * 0.01f);
			}
			// Clamp keeps a negative size from reaching the shader.
			if (CurrentSize < 0)
				CurrentSize = 0;

			// Subtracted from each base size: the first three rings get 0.5 + CurrentSize (25.5 at
			// start), the others 1.2 + CurrentSize (26.2).
			float projectileSize = 0.3f;

			//--A
			RenderProjectileMagicStationGatewayOuter(0.8f + CurrentSize - projectileSize, rgbcolorVec37, deltaTime, plrPos, true, 2);
			// Each call advances counter1 by deltaTime, the type 1 call by 1.5 times that, so the
			// clock gains 7.5 × deltaTime per frame and later calls see a later time and spin
			// angle.
			RenderProjectileMagicStationGatewayOuter(0.8f + CurrentSize - projectileSize, rgbcolorVec37, deltaTime, plrPos, true, 1);
			RenderProjectileMagicStationGatewayOuter(0.8f + CurrentSize - projectileSize, rgbcolorVec38, deltaTime, plrPos, true, 3);
			RenderProjectileMagicStationGatewayOuter(1.5f + CurrentSize - projectileSize, rgbcolorVec39, deltaTime, plrPos, true, 3);
			RenderProjectileMagicStationGatewayOuter(1.5f + CurrentSize - projectileSize, rgbcolorVec25, deltaTime, plrPos, true, 2);
			RenderProjectileMagicStationGatewayOuter(1.5f + CurrentSize - projectileSize, rgbcolorVec25, deltaTime, plrPos, true, 2);
			RenderProjectileMagicStationGatewayOuter(1.5f + CurrentSize - projectileSize, rgbcolorVec25, deltaTime, plrPos, true, 2);
			
			//--D, BLOCK PARTICLES
			float dx = (float)(this.pos.X + 0.5f - plrPos.X);
			float dy = (float)(this.pos.Y + 0.5f - plrPos.Y);
			float dz = (float)(this.pos.Z + 0.5f - plrPos.Z);
			// Particles appear only within 40 blocks: the squared distance from the player to the
			// block centre is compared with 1600, avoiding a square root.
			if (dx * dx + dy * dy + dz * dz < 40 * 40) {
				// The upper bound of Next is exclusive, so alpha is 80 to 127.
				int particleAlpha = this.capi.World.Rand.Next(80, 128);
				Vec3d min = new Vec3d(this.pos.X, this.pos.Y, this.pos.Z);
				Vec3d max = new Vec3d(this.pos.X + 1, this.pos.Y + 1, this.pos.Z + 1);
				// Particles spawn anywhere in the block's unit cube with up to 0.125 velocity per
				// axis, live 5 seconds, ignore gravity and have a size of 0.03125 to 0.15625.
				this.capi.World.SpawnParticles(0.02f, ColorUtil.ColorFromRgba(255, 144, 0, particleAlpha), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)this.capi.World.Rand.NextDouble() * 0.25f) / 2f, EnumParticleModel.Quad, null);
				this.capi.World.SpawnParticles(0.03f, ColorUtil.ColorFromRgba(255, 87, 173, particleAlpha), min, max, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)this.capi.World.Rand.NextDouble() * 0.25f) / 2f, EnumParticleModel.Quad, null);
			}

			// Resume the engine program stopped above.
			currentShader?.Use();
        }
	}

	/// <summary>
	/// Draws the quad once with the inner shader as a camera-facing sprite at the block centre; the
	/// time uniforms stay at 0 while counterSmooth swings between 10 and 30.
	/// </summary>
	private void RenderProjectileMagicStationGatewayInner(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation) {
		if (this.meshref == null || this.matrixf == null) return;

		// Depth writes are off so the quad leaves the depth buffer untouched; they are switched
		// back on after drawing.
		this.capi.Render.GLDepthMask(mask: false);
		this.ShaderMagicStationGatewayInner.Use();
		int frameWidth = this.capi.Render.FrameWidth;
		int frameHeight = this.capi.Render.FrameHeight;
		this.ShaderMagicStationGatewayInner.Uniform("projectileSize", projectileSize);
		this.ShaderMagicStationGatewayInner.Uniform("projectilePrimaryColor", rgbcolorVec);
		this.ShaderMagicStationGatewayInner.Uniform("u_time", 0f);
		this.ShaderMagicStationGatewayInner.Uniform("rgbaFogIn", this.capi.Render.FogColor);
		this.ShaderMagicStationGatewayInner.Uniform("fogMinIn", 0f);
		this.ShaderMagicStationGatewayInner.Uniform("fogDensityIn", 0f);
		this.ShaderMagicStationGatewayInner.Uniform("rgbaAmbientIn", this.capi.Render.AmbientColor);
		this.ShaderMagicStationGatewayInner.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
		// The shader samples the primary frame buffer's colour and depth on texture units 0 and 1.
		this.ShaderMagicStationGatewayInner.BindTexture2D("primaryFb", this.capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
		this.ShaderMagicStationGatewayInner.BindTexture2D("depthTex", this.capi.Render.FrameBuffers[0].DepthTextureId, 1);
		this.ShaderMagicStationGatewayInner.UniformMatrix("projectionMatrix", this.capi.Render.CurrentProjectionMatrix);
		this.ShaderMagicStationGatewayInner.Uniform("counter", 0f);
		// sin(ms / 24) repeats every 24 × 2π, about 151 ms.
		float val = 20f + (float)GameMath.Sin((double)this.capi.InWorldEllapsedMilliseconds / 24.0) * 10f;
		this.ShaderMagicStationGatewayInner.Uniform("counterSmooth", val);
		this.ShaderMagicStationGatewayInner.Uniform("invFrameSize", new Vec2f((float)(1.0 / (double)frameWidth), (float)(1.0 / (double)frameHeight)));

		this.matrixf.Identity();

		// Offset of the block centre from the player, because the camera matrix is relative to the
		// origin.
		float dx = (float)(this.pos.X + 0.5f - (double)plrPos.X);
		float dy = (float)(this.pos.Y + 0.5f - (double)plrPos.Y);
		float dz = (float)(this.pos.Z + 0.5f - (double)plrPos.Z);
		this.matrixf.Translate(dx, dy, dz);
		matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

		// Overwriting the upper 3×3 with identity drops the camera rotation but keeps the
		// translation in elements 12 to 14, so the quad always faces the screen.
		this.matrixf.Values[0] = 1f;
		this.matrixf.Values[1] = 0f;
		this.matrixf.Values[2] = 0f;

		this.matrixf.Values[4] = 0f;
		this.matrixf.Values[5] = 1f;
		this.matrixf.Values[6] = 0f;

		this.matrixf.Values[8] = 0f;
		this.matrixf.Values[9] = 0f;
		this.matrixf.Values[10] = 1f;

		float customscale = 1f;
		this.matrixf.Scale(customscale, customscale, customscale);
		
		this.ShaderMagicStationGatewayInner.UniformMatrix("modelViewMatrix", this.matrixf.Values);
		this.ShaderMagicStationGatewayInner.Uniform("worldPos", new Vec4f(dx, dy, dz, 0f));
		this.capi.Render.RenderMesh(this.meshref);
		this.ShaderMagicStationGatewayInner.Stop();
		this.capi.Render.GLDepthMask(mask: true);
	}

	/// <summary>
	/// Draws one ring of the portal with the outer shader, advancing the counter1 clock and
	/// spinning the quad in the plane of the block.
	/// </summary>
	private void RenderProjectileMagicStationGatewayOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation, int typeIn) {
		this.counter1 += deltaTime;
		// Type 1 advances the clock 1.5 times as fast.
		if (typeIn == 1) {
			this.counter1 += deltaTime * 0.5f;
		}
		this.capi.Render.GLDepthMask(mask: false);
		this.ShaderMagicStationGatewayOuter.Use();
		int frameWidth = this.capi.Render.FrameWidth;
		int frameHeight = this.capi.Render.FrameHeight;
		this.ShaderMagicStationGatewayOuter.Uniform("projectileSize", projectileSize);
		this.ShaderMagicStationGatewayOuter.Uniform("projectilePrimaryColor", rgbcolorVec);
		this.ShaderMagicStationGatewayOuter.Uniform("u_time", this.counter1);
		this.ShaderMagicStationGatewayOuter.Uniform("rgbaFogIn", this.capi.Render.FogColor);
		this.ShaderMagicStationGatewayOuter.Uniform("fogMinIn", 0f);
		this.ShaderMagicStationGatewayOuter.Uniform("fogDensityIn", 0f);
		this.ShaderMagicStationGatewayOuter.Uniform("rgbaAmbientIn", this.capi.Render.AmbientColor);
		this.ShaderMagicStationGatewayOuter.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
		this.ShaderMagicStationGatewayOuter.BindTexture2D("primaryFb", this.capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
		this.ShaderMagicStationGatewayOuter.BindTexture2D("depthTex", this.capi.Render.FrameBuffers[0].DepthTextureId, 1);
		this.ShaderMagicStationGatewayOuter.UniformMatrix("projectionMatrix", this.capi.Render.CurrentProjectionMatrix);
		this.ShaderMagicStationGatewayOuter.Uniform("counter", this.counter1);
		// counterSmooth by type: default 900 to 1100, type 1 0 to 200, type 2 9900 to 10100 on a
		// ten-times faster wave, type 3 9000 to 11000.
		float val = 1000f + (float)GameMath.Sin((double)this.capi.InWorldEllapsedMilliseconds / 2400.0) * 100f;
		if (typeIn == 1) {
			val = 100f + (float)GameMath.Sin((double)this.capi.InWorldEllapsedMilliseconds / 2400.0) * 100f;
		}
		if (typeIn == 2) {
			val = 10000f + (float)GameMath.Sin((double)this.capi.InWorldEllapsedMilliseconds / 240.0) * 100f;
		}
		if (typeIn == 3) {
			val = 10000f + (float)GameMath.Sin((double)this.capi.InWorldEllapsedMilliseconds / 2400.0) * 1000f;
		}
		this.ShaderMagicStationGatewayOuter.Uniform("counterSmooth", (float)val);
		this.ShaderMagicStationGatewayOuter.Uniform("invFrameSize", new Vec2f((float)(1.0 / (double)frameWidth), (float)(1.0 / (double)frameHeight)));

		int riftIndex = 0;
		this.matrixf.Identity();

		float dx = (float)(this.pos.X + 0.5f - (double)plrPos.X);
		float dy = (float)(this.pos.Y + 0.5f - (double)plrPos.Y);
		float dz = (float)(this.pos.Z + 0.5f - (double)plrPos.Z);
		this.matrixf.Translate(dx, dy, dz);
		matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

		Random rand = (this.capi.World as IWorldAccessor).Rand;
		// The Z spin angle is counter1 × 0.05 radians, negated when rotation is true, which
		// OnRenderFrame passes on every call.
		Vec3d rotationVec = new Vec3d(0, 0, 0f + this.counter1 * 0.05f);
		if (rotation) {
			rotationVec = new Vec3d(0, 0, 0f + this.counter1 * -0.05f);
		}
		else {
			rotationVec = new Vec3d(0, 0, 0f + this.counter1 * 0.05f);
		}

		// North- or south-facing variants keep the quad in the XY plane; others add 1.55 radians
		// about Y, close to a quarter turn, so the quad lies in the ZY plane.
		if (this.capi.World.BlockAccessor.GetBlock(this.pos).Code.Path.Contains("-north") || this.capi.World.BlockAccessor.GetBlock(this.pos).Code.Path.Contains("-south"))
		{
			this.matrixf.RotateX((float)rotationVec.X);
			this.matrixf.RotateY((float)rotationVec.Y);
			this.matrixf.RotateZ((float)rotationVec.Z);
		} else {
			this.matrixf.RotateX((float)rotationVec.X);
			this.matrixf.RotateY((float)rotationVec.Y + 1.55f);
			this.matrixf.RotateZ((float)rotationVec.Z);
		}

		float customscale = 1f;
		this.matrixf.Scale(customscale, customscale, customscale);
		this.ShaderMagicStationGatewayOuter.UniformMatrix("modelViewMatrix", this.matrixf.Values);
		this.ShaderMagicStationGatewayOuter.Uniform("worldPos", new Vec4f(dx, dy, dz, 0f));
		this.ShaderMagicStationGatewayOuter.Uniform("riftIndex", riftIndex);
		this.capi.Render.RenderMesh(this.meshref);
		this.ShaderMagicStationGatewayOuter.Stop();
		this.capi.Render.GLDepthMask(mask: true);
	}

	/// <summary>
	/// Undoes the constructor: renderer registration, both reload handlers and the mesh.
	/// </summary>
	public void Dispose() {
		this.capi.Event.UnregisterRenderer(this, renderstage);
		this.capi.Event.ReloadShader -= new ActionBoolReturn(this.LoadShaderMagicStationGatewayInner);
		this.capi.Event.ReloadShader -= new ActionBoolReturn(this.LoadShaderMagicStationGatewayOuter);
		// The shader programs are not released here; only the renderer registration, the reload
		// handlers and the mesh are.
		this.meshref?.Dispose();
	}
}
