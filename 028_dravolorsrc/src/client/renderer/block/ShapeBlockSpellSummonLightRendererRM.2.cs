/*
 * Draws a glowing light effect at one block position on the client. Each frame, while that block
 * is a summon-light spell block with its block entity present, it picks an inner and an outer
 * colour from the entity's colour name. It then draws five camera-facing quads centred on the
 * block: three with the inner shader and two with the outer. The constructor registers the
 * renderer, uploads the shared quad mesh and hooks both shader loaders to shader reloads, and
 * Dispose undoes all three. CurrentSize starts large and shrinks every frame, so the effect
 * contracts toward its base size, while counter1 drives the time-based uniforms and the inner
 * spin.
 */
using System;
using dravolor.src.common.block.spell;
using dravolor.src.common.blockentity.spell;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer.block;
public partial class ShapeBlockSpellSummonLightRendererRM : IRenderer, IDisposable
{
	public static string NAME { get; } = "ShapeBlockSpellSummonLightRendererRM";

	private ICoreClientAPI capi;
	private BlockPos pos;
	private MeshRef? meshref;
	/// <summary>
	/// Reused by every draw call, and each call resets it to identity before building its own
	/// model-view matrix.
	/// </summary>
	private Matrixf matrixf;
	/// <summary>
	/// Accumulated time fed to the shaders and to the inner spin. Every draw call adds deltaTime,
	/// so it advances by five times the frame time per rendered frame.
	/// </summary>
	private float counter1 = 0;
	/// <summary>
	/// Extra size added to every quad; it is set to 25 in the constructor and decays in
	/// OnRenderFrame.
	/// </summary>
	private float CurrentSize = 0;

	public IShaderProgram ShaderMagicSummonLightInner { get; private set; }
	public IShaderProgram ShaderMagicSummonLightOuter { get; private set; }

	/// <summary>
	/// Kept so that Dispose unregisters from the same stage the constructor registered on.
	/// </summary>
	private EnumRenderStage renderstage { get; set; }
	public double RenderOrder => 0.05;
	public int RenderRange => 100;


	public ShapeBlockSpellSummonLightRendererRM(ICoreClientAPI capi, BlockPos pos)
	{
		this.capi = capi;
		this.pos = pos;
		this.CurrentSize = 25f;
		renderstage = EnumRenderStage.AfterBlit;
		this.capi.Event.RegisterRenderer(this, renderstage, "spellsummonlightrenderer");
		MeshData meshData = QuadMeshUtil.GetQuad();
		meshref = capi.Render.UploadMesh(meshData);
		matrixf = new Matrixf();

		// Both loaders run now and again on every shader reload; Dispose removes these same
		// handlers.
		capi.Event.ReloadShader += this.LoadShaderMagicSummonLightInner;
		capi.Event.ReloadShader += this.LoadShaderMagicSummonLightOuter;
		this.LoadShaderMagicSummonLightInner();
		this.LoadShaderMagicSummonLightOuter();
	}

	public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
	{
		// Skips drawing until the player is ready, while the game is paused, when there is no head
		// controller, or once the block at pos is no longer a summon-light block. The renderer
		// stays registered in all of these cases.
		if (meshref == null) { return; }

		if (!capi.PlayerReadyFired)
		{
			return;
		}
		if (capi.IsGamePaused)
		{
			return;
		}
		if (capi.World.Player.Entity.AnimManager.HeadController == null)
		{
			return;
		}
		if (!(capi.World.BlockAccessor.GetBlock(pos) is BlockSpellSummonLightRM))
		{
			return;
		}

		BlockEntitySpellSummonLightRM? bespellsummon = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntitySpellSummonLightRM;

		if (bespellsummon != null)
		{
			// The shader that was active before this renderer is stopped here and reactivated at
			// the end, so later rendering carries on with it.
			IShaderProgram bactiveShader = capi.Render.CurrentActiveShader;
			bactiveShader?.Stop();

			// Defaults used when ColorOfLight is null or matches none of the names below: grey
			// inner, white outer, alpha 250 throughout. Matching uses string.Equals, so it is
			// exact and case-sensitive.
			int innerA = 250;
			int innerR = 200;
			int innerG = 200;
			int innerB = 200;


			var rgbInner = new Vec3f();
			ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, innerR, innerG, innerB), ref rgbInner);

			var rgbOuter = new Vec3f();
			ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 255, 255, 255), ref rgbOuter);

			if (bespellsummon.ColorOfLight != null)
			{
				//"red", "orange", "yellow", "green", "blue", "teal", "lightblue", "purple"
				if (bespellsummon.ColorOfLight.Equals("red"))
				{
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 150, 0, 0), ref rgbInner);
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 255, 0, 0), ref rgbOuter);
				}
				if (bespellsummon.ColorOfLight.Equals("orange"))
				{
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 150, 50, 0), ref rgbInner);
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 255, 105, 0), ref rgbOuter);
				}
				if (bespellsummon.ColorOfLight.Equals("yellow"))
				{
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 150, 150, 0), ref rgbInner);
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 255, 255, 0), ref rgbOuter);
				}
				if (bespellsummon.ColorOfLight.Equals("green"))
				{
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 00, 150, 00), ref rgbInner);
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 00, 250, 00), ref rgbOuter);
				}
				if (bespellsummon.ColorOfLight.Equals("teal"))
				{
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 00, 180, 108), ref rgbInner);
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 00, 255, 156), ref rgbOuter);
				}
				if (bespellsummon.ColorOfLight.Equals("lightblue"))
				{
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 00, 128, 128), ref rgbInner);
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 00, 190, 190), ref rgbOuter);
				}
				if (bespellsummon.ColorOfLight.Equals("blue"))
				{
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 00, 50, 180), ref rgbInner);
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 00, 50, 255), ref rgbOuter);
				}
				if (bespellsummon.ColorOfLight.Equals("purple"))
				{
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 150, 00, 210), ref rgbInner);
					ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(innerA, 200, 00, 255), ref rgbOuter);
				}

			}

			var plrPos = capi.World.Player.Entity.Pos;

			// Each frame, a size below 26 loses 2.5% of itself, counted per frame rather than per
			// unit of time. For example, 25 becomes 24.375, then about 23.77, and after about 90
			// frames about 2.6; it approaches 0 but never reaches it. Values above 26 reset to 25
			// and negatives clamp to 0, so a size of exactly 0 stays there.
			if (CurrentSize < 26f && CurrentSize > 0f) { CurrentSize -= CurrentSize * 0.025f; }
			if (CurrentSize > 26f) { CurrentSize = 25f; }
			if (CurrentSize < 0f) { CurrentSize = 0f; }


			// Inner layers pass typeIn 0 and outer layers typeIn 1, which picks the counterSmooth
			// formula. With CurrentSize at 25 this first quad gets size 27.75, settling toward
			// 2.75 as the size decays.
			RenderProjectileMagicSummonLightInner((float)2.75f + CurrentSize, rgbInner, deltaTime, plrPos, true, 0);
			RenderProjectileMagicSummonLightInner((float)2.95f + CurrentSize, rgbInner, deltaTime, plrPos, true, 0);

			RenderProjectileMagicSummonLightInner((float)2.95f + CurrentSize, rgbInner, deltaTime, plrPos, true, 0);


			RenderProjectileMagicSummonLightOuter((float)3f + CurrentSize, rgbOuter, deltaTime, plrPos, true, 1);
			RenderProjectileMagicSummonLightOuter((float)3.5f + CurrentSize, rgbOuter, deltaTime, plrPos, true, 1);

			// With no previously active shader there is nothing to restore.
			if (bactiveShader == null) { return; }
			bactiveShader.Use();
		}
	}



	public void Dispose()
	{
		// Undoes the constructor's registrations and frees the uploaded quad mesh.
		capi.Event.UnregisterRenderer(this, renderstage);
		capi.Event.ReloadShader -= this.LoadShaderMagicSummonLightInner;
		capi.Event.ReloadShader -= this.LoadShaderMagicSummonLightOuter;
		meshref?.Dispose();
	}


	private void RenderProjectileMagicSummonLightInner(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation, int typeIn)
	{

		// Shared with the outer method, so each call advances the same clock.
		counter1 += deltaTime;


		// Depth writes are off while the quad is drawn, so it leaves the depth buffer unchanged;
		// they are turned back on at the end.
		capi.Render.GLDepthMask(false);

		// Tell OpenGL to use our shader
		ShaderMagicSummonLightInner.Use();


		int width = capi.Render.FrameWidth;
		int height = capi.Render.FrameHeight;



		ShaderMagicSummonLightInner.Uniform("projectileSize", projectileSize);
		ShaderMagicSummonLightInner.Uniform("projectilePrimaryColor", rgbcolorVec);
		ShaderMagicSummonLightInner.Uniform("u_time", counter1);

		ShaderMagicSummonLightInner.Uniform("rgbaFogIn", capi.Render.FogColor);
		ShaderMagicSummonLightInner.Uniform("fogMinIn", 0.0f);
		ShaderMagicSummonLightInner.Uniform("fogDensityIn", 0.0f);
		ShaderMagicSummonLightInner.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);

		ShaderMagicSummonLightInner.Uniform("rgbaLightIn", new Vec4f(1.0f, 1.0f, 1.0f, 1.0f));

		// Binds the colour and depth textures of the first framebuffer to texture units 0 and 1
		// for the shader to sample.
		ShaderMagicSummonLightInner.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0); ;
		ShaderMagicSummonLightInner.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1); ;


		ShaderMagicSummonLightInner.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);


		ShaderMagicSummonLightInner.Uniform("counter", counter1);
		// counterSmooth depends on typeIn. A value of 0 gives 100000 plus a sine swing of ±10 with
		// a period of about 1.5 s. A value of 1 gives 10 ± 100 with a period of about 15 s, and 2
		// gives 10 ± 1000 at the faster period.
		float uniformTime = 100000f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0) * 10.0);
		if (typeIn == 1) { uniformTime = 10f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 100.0); }
		if (typeIn == 2) { uniformTime = 10f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0) * 1000.0); }
		ShaderMagicSummonLightInner.Uniform("counterSmooth", uniformTime);
		ShaderMagicSummonLightInner.Uniform("invFrameSize", new Vec2f(1f / (float)width, 1f / (float)height));


		int riftIndex = 0;

		matrixf.Identity();

		// Offset from the player's position to the block centre. For example, a block at (100, 64,
		// 200) and a player at (99.2, 64, 201.5) give (1.3, 0.5, -1.0). The camera-origin matrix
		// then turns this offset into view space.
		float translateX1 = (float)(pos.X + 0.5f - plrPos.X);
		float translateY1 = (float)(pos.Y + 0.5f - plrPos.Y);
		float translateZ1 = (float)(pos.Z + 0.5f - plrPos.Z);
		matrixf.Translate(translateX1, translateY1, translateZ1);
		matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

		// Overwriting the upper-left 3x3 with identity drops the camera's rotation but keeps the
		// translated position, so the quad always faces the screen.
		matrixf.Values[0] = 1f;
		matrixf.Values[1] = 0f;
		matrixf.Values[2] = 0f;

		matrixf.Values[4] = 0f;
		matrixf.Values[5] = 1f;
		matrixf.Values[6] = 0f;

		matrixf.Values[8] = 0f;
		matrixf.Values[9] = 0f;
		matrixf.Values[10] = 1f;

		// Both branches give the same spin, a Z rotation of counter1 × 0.05 radians, so the inner
		// quads turn whatever rotation is.
		Vec3d posVec = new Vec3d(0, 0, 0 + counter1 * 0.05);
		if (rotation)
		{
			posVec = new Vec3d(0, 0, 0 + counter1 * 0.05);
		}
		else
		{
			posVec = new Vec3d(0, 0,0 + counter1 * 0.05);
		}
		matrixf.RotateX((float)posVec.X);
		matrixf.RotateY((float)posVec.Y);
		matrixf.RotateZ((float)posVec.Z);

		float scale = 1.0f;
		matrixf.Scale(scale, scale, scale);



		ShaderMagicSummonLightInner.UniformMatrix("modelViewMatrix", matrixf.Values);

		// Passes the same camera-relative offset to the shader, with w set to 0.
		ShaderMagicSummonLightInner.Uniform("worldPos", new Vec4f(translateX1, translateY1, translateZ1, 0));
		ShaderMagicSummonLightInner.Uniform("riftIndex", riftIndex);

		// Draws the shared quad mesh uploaded in the constructor.
		capi.Render.RenderMesh(meshref);

		// Stop using shader
		ShaderMagicSummonLightInner.Stop();
		capi.Render.GLDepthMask(true);
	}


	private void RenderProjectileMagicSummonLightOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation, int typeIn)
	{

		// Same setup as the inner method but with the outer shader; it also advances the shared
		// counter1.
		counter1 += deltaTime;


		capi.Render.GLDepthMask(false);

		// Tell OpenGL to use our shader
		ShaderMagicSummonLightOuter.Use();


		int width = capi.Render.FrameWidth;
		int height = capi.Render.FrameHeight;



		ShaderMagicSummonLightOuter.Uniform("projectileSize", projectileSize);
		ShaderMagicSummonLightOuter.Uniform("projectilePrimaryColor", rgbcolorVec);
		ShaderMagicSummonLightOuter.Uniform("u_time", counter1);

		ShaderMagicSummonLightOuter.Uniform("rgbaFogIn", capi.Render.FogColor);
		ShaderMagicSummonLightOuter.Uniform("fogMinIn", 0.0f);
		ShaderMagicSummonLightOuter.Uniform("fogDensityIn", 0.0f);
		ShaderMagicSummonLightOuter.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);

		ShaderMagicSummonLightOuter.Uniform("rgbaLightIn", new Vec4f(1.0f, 1.0f, 1.0f, 1.0f));

		ShaderMagicSummonLightOuter.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0); ;
		ShaderMagicSummonLightOuter.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1); ;


		ShaderMagicSummonLightOuter.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);


		ShaderMagicSummonLightOuter.Uniform("counter", counter1);
		float uniformTime = 100000f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0) * 10.0);
		if (typeIn == 1) { uniformTime = 10f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 100.0); }
		if (typeIn == 2) { uniformTime = 10f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0) * 1000.0); }
		ShaderMagicSummonLightOuter.Uniform("counterSmooth", uniformTime);
		ShaderMagicSummonLightOuter.Uniform("invFrameSize", new Vec2f(1f / (float)width, 1f / (float)height));


		int riftIndex = 0;

		matrixf.Identity();

		float translateX1 = (float)(pos.X + 0.5f - plrPos.X);
		float translateY1 = (float)(pos.Y + 0.5f - plrPos.Y);
		float translateZ1 = (float)(pos.Z + 0.5f - plrPos.Z);
		matrixf.Translate(translateX1, translateY1, translateZ1);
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

		// Here rotation true means no spin, and only false rotates by counter1 × 0.05 radians.
		// OnRenderFrame passes true, so the outer quads stay unrotated.
		Vec3d posVec = new Vec3d(0, 0, 0 + counter1 * 0.05);
		if (rotation)
		{
			posVec = new Vec3d(0, 0, 0);
		}
		else
		{
			posVec = new Vec3d(0, 0, 0 + counter1 * 0.05);
		}
		matrixf.RotateX((float)posVec.X);
		matrixf.RotateY((float)posVec.Y);
		matrixf.RotateZ((float)posVec.Z);

		float scale = 1.0f;
		matrixf.Scale(scale, scale, scale);



		ShaderMagicSummonLightOuter.UniformMatrix("modelViewMatrix", matrixf.Values);

		ShaderMagicSummonLightOuter.Uniform("worldPos", new Vec4f(translateX1, translateY1, translateZ1, 0));
		ShaderMagicSummonLightOuter.Uniform("riftIndex", riftIndex);

		capi.Render.RenderMesh(meshref);

		// Stop using shader
		ShaderMagicSummonLightOuter.Stop();
		// Depth writes are turned back on so that later rendering is unaffected.
		capi.Render.GLDepthMask(true);
	}
}
