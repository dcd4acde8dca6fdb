using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer;

public partial class ShapeEntityRendererSpellDebug1RM : EntityShapeRenderer, IRenderer
{
	public static string NAME { get; } = "ShapeEntityRendererSpellDebug1RM";


	/// <summary>
	/// Shader time, fed as both u_time and counter. It is advanced twice per frame, sometimes jumps
	/// randomly, and wraps at 628.31854.
	/// </summary>
	private float counter;

	/// <summary>
	/// Z rotation angle of the billboard quad in radians.
	/// </summary>
	private float counter2;

	/// <summary>
	/// Cycles 0, 1, 2 on successive frames.
	/// </summary>
	private int cnt;

	private float Size { get; set; }

	private MeshRef meshref;

	private Matrixf matrixf;

	public IShaderProgram ShaderTestVisual1 { get; private set; }

	private double PosOffsetY { get; set; }

	private float SizeIncrease { get; set; }

	private float MaxSizeIncrease { get; set; }

	private float SizeIncreaseModifier { get; set; }

	public event OnEntityShapeTesselationDelegate OnTesselation;

	public double RenderOrder => 0.4;

	public int RenderRange => 999;

	/// <summary>
	/// Sets Size 1 and a 0.25 vertical offset, registers this object for the AfterBlit stage and
	/// uploads a single quad mesh. LoadShaderVisual1 runs now and on every shader reload. Dispose
	/// removes both event subscriptions.
	/// </summary>
	public ShapeEntityRendererSpellDebug1RM(Entity entity, ICoreClientAPI api)
		: base(entity, api)
	{
		Size = 1f;
		PosOffsetY = 0.25;
		capi = api;
		capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, "debugentityrenderer");
		MeshData quad = QuadMeshUtil.GetQuad();
		meshref = capi.Render.UploadMesh(quad);
		matrixf = new Matrixf();
		capi.Event.ReloadShader += LoadShaderVisual1;
		LoadShaderVisual1();
		api.Event.ReloadShapes += entity.MarkShapeModified;
	}

	public override void OnEntityLoaded()
	{
		base.OnEntityLoaded();
		loaded = true;
	}

	public override void TesselateShape()
	{
		base.TesselateShape();
	}

	/// <summary>
	/// Same flow as the base renderer: the worker builds the mesh and the callback receives it on
	/// the main thread.
	/// </summary>
	public override void TesselateShape(Action<MeshData> onMeshDataReady, string[] overrideSelectiveElements = null)
	{
		if (!loaded)
		{
			return;
		}
		CompositeShape compositeShape = ((OverrideCompositeShape != null) ? OverrideCompositeShape : entity.Properties.Client.Shape);
		Shape shape = ((OverrideEntityShape != null) ? OverrideEntityShape : base.entity.Properties.Client.LoadedShapeForEntity);
		if (shape == null)
		{
			return;
		}
		base.entity.OnTesselation(ref shape, compositeShape.Base.ToString());
		defaultTexSource = GetTextureSource();
		TyronThreadPool.QueueTask(delegate
		{
			MeshData meshdata;
			if (entity.Properties.Client.Shape.VoxelizeTexture)
			{
				int textureIndex = entity.WatchedAttributes.GetInt("textureIndex", 0);
				TextureAtlasPosition textureAtlasPosition = defaultTexSource["all"];
				CompositeTexture[] alternates = entity.Properties.Client.FirstTexture.Alternates;
				// Index 0 uses FirstTexture; otherwise the index wraps over Alternates, for
				// example 5 with 2 alternates gives alternates[1].
				CompositeTexture firstTexture = ((textureIndex == 0) ? entity.Properties.Client.FirstTexture : alternates[textureIndex % alternates.Length]);
				meshdata = capi.Tesselator.VoxelizeTexture(firstTexture, capi.EntityTextureAtlas.Size, textureAtlasPosition);
				for (int i = 0; i < meshdata.xyz.Length; i += 3)
				{
					meshdata.xyz[i] -= 0.125f;
					meshdata.xyz[i + 1] -= 0.5f;
					meshdata.xyz[i + 2] += 0.0625f;
				}
			}
			else
			{
				try
				{
					TesselationMetaData tesselationMetaData = new TesselationMetaData();
					tesselationMetaData.QuantityElements = compositeShape.QuantityElements;
					tesselationMetaData.SelectiveElements = ((overrideSelectiveElements != null) ? overrideSelectiveElements : compositeShape.SelectiveElements);
					tesselationMetaData.TexSource = this;
					tesselationMetaData.WithJointIds = true;
					tesselationMetaData.WithDamageEffect = true;
					tesselationMetaData.TypeForLogging = "entity";
					tesselationMetaData.Rotation = new Vec3f(compositeShape.rotateX, compositeShape.rotateY, compositeShape.rotateZ);
					TesselationMetaData tesselationMetaData2 = tesselationMetaData;
					capi.Tesselator.TesselateShape(tesselationMetaData2, shape, out meshdata);
					meshdata.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);
				}
				catch (Exception ex)
				{
					capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!.", entity.Code, entity.EntityId);
					capi.World.Logger.Fatal(ex);
					// The failure path also releases the tesselator's per-thread state before
					// leaving the task.
					capi.TesselatorManager.ThreadDispose();
					return;
				}
			}
			capi.Event.EnqueueMainThreadTask(delegate
			{
				onMeshDataReady(meshdata);
			}, "uploadentitymesh");
			capi.TesselatorManager.ThreadDispose();
		});
	}

	/// <summary>
	/// The player's position is the origin for the offsets below. Whatever shader was active is
	/// stopped and then restored afterwards. Size 1 yields a projectileSize of 0.5, and the colour
	/// is passed unnormalized as 255s.
	/// </summary>
	public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
	{
		EntityPos pos = capi.World.Player.Entity.Pos;
		IShaderProgram currentActiveShader = capi.Render.CurrentActiveShader;
		currentActiveShader?.Stop();
		Vec3f rgbcolorVec = new Vec3f(255f, 255f, 255f);
		RenderForTestVisual1(Size * 0.5f, rgbcolorVec, deltaTime, pos);
		currentActiveShader?.Use();
	}

	private void RenderForTestVisual1(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation = true)
	{
		// Once the entity dies, the renderer unregisters itself from inside its own frame callback
		// and draws nothing more.
		if (!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
			return;
		}
		counter += deltaTime;
		counter2 += deltaTime;
		// On about 1.2% of frames counter jumps ahead by up to 20, making the shader's time skip.
		if (capi.World.Rand.NextDouble() < 0.012)
		{
			counter += 20f * (float)capi.World.Rand.NextDouble();
		}
		// Depth writes are off while the quad is drawn and are turned back on at the end.
		capi.Render.GLDepthMask(enable: false);
		ShaderTestVisual1.Use();
		int frameWidth = capi.Render.FrameWidth;
		int frameHeight = capi.Render.FrameHeight;
		ShaderTestVisual1.Uniform("projectileSize", projectileSize);
		ShaderTestVisual1.Uniform("projectilePrimaryColor", rgbcolorVec);
		ShaderTestVisual1.Uniform("u_time", counter);
		ShaderTestVisual1.Uniform("rgbaFogIn", capi.Render.FogColor);
		ShaderTestVisual1.Uniform("fogMinIn", 0f);
		ShaderTestVisual1.Uniform("fogDensityIn", 0f);
		ShaderTestVisual1.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
		ShaderTestVisual1.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
		// The main framebuffer's colour and depth textures go to units 0 and 1 so the shader can
		// sample the scene already drawn.
		ShaderTestVisual1.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
		ShaderTestVisual1.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
		ShaderTestVisual1.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
		ShaderTestVisual1.Uniform("counter", counter);
		// Sin(ms/2400) swings counterSmooth between 10 and 30 with a period of 2π·2400 ≈ 15080 ms.
		float counterSmooth = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 10f;
		ShaderTestVisual1.Uniform("counterSmooth", counterSmooth);
		ShaderTestVisual1.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));
		int riftIndex = 0;
		cnt = (cnt + 1) % 3;
		matrixf.Identity();
		// Offsets are relative to the player, which matches the camera-origin matrix applied next.
		float dx = (float)(entity.Pos.X - plrPos.X);
		float dy = (float)(entity.Pos.Y - plrPos.Y);
		float dz = (float)(entity.Pos.Z - plrPos.Z);
		matrixf.Translate(dx, (double)dy + PosOffsetY, dz);
		matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
		// Overwriting the upper-left 3×3 with identity removes the camera rotation but keeps the
		// translation, so the quad always faces the viewer.
		matrixf.Values[0] = 1f;
		matrixf.Values[1] = 0f;
		matrixf.Values[2] = 0f;
		matrixf.Values[4] = 0f;
		matrixf.Values[5] = 1f;
		matrixf.Values[6] = 0f;
		matrixf.Values[8] = 0f;
		matrixf.Values[9] = 0f;
		matrixf.Values[10] = 1f;
		// counter2 gains deltaTime earlier and 4×deltaTime here, for 5 radians per second. It
		// wraps at 628.31854 (200π, or 100 full turns), so the orientation stays continuous.
		counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
		// Only the Z angle is nonzero, so the quad spins in the screen plane.
		Vec3d eulerAnglesArray = new Vec3d(0.0, 0.0, (0.0 + (double)counter2 * 1.0));
		matrixf.RotateX((float)eulerAnglesArray.X);
		matrixf.RotateY((float)eulerAnglesArray.Y);
		matrixf.RotateZ((float)eulerAnglesArray.Z);
		float scale = 1f;
		matrixf.Scale(scale, scale, scale);
		ShaderTestVisual1.UniformMatrix("modelViewMatrix", matrixf.Values);
		ShaderTestVisual1.Uniform("worldPos", new Vec4f(dx, dy, dz, 0f));
		ShaderTestVisual1.Uniform("riftIndex", riftIndex);
		if (!meshref.Disposed)
		{
			capi.Render.RenderMesh(meshref);
		}
		// 1600 is 40², so particles spawn only while the entity is within 40 blocks. They spawn
		// inside a one-block cube at the entity with velocities in ±0.125 per axis.
		if (dx * dx + dy * dy + dz * dz < 1600f)
		{
			Vec3d pos = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
			Vec3d maxPos = new Vec3d(entity.Pos.XYZ.X + 1.0, entity.Pos.XYZ.Y + 1.0, entity.Pos.XYZ.Z + 1.0);
			capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), pos, maxPos, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f);
		}
		// Together with the earlier increment, counter gains 2×deltaTime per frame and wraps at
		// 200π.
		counter = GameMath.Mod(counter + deltaTime, 628.31854f);
		ShaderTestVisual1.Stop();
		capi.Render.GLDepthMask(enable: true);
	}

	public override void Dispose()
	{
		capi.Event.ReloadShader -= LoadShaderVisual1;
		capi.Event.ReloadShapes -= entity.MarkShapeModified;
		// Unregistering and freeing the quad happen only when a mesh reference exists.
		if (meshref != null)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
			meshref.Dispose();
		}
		base.Dispose();
	}

	public override void DoRender3DOpaque(float dt, bool isShadowPass)
	{
		base.DoRender3DOpaque(dt, isShadowPass);
	}

	public override void BeforeRender(float dt)
	{
		base.BeforeRender(dt);
	}

	public override void DoRender3DAfterOIT(float dt, bool isShadowPass)
	{
		base.DoRender3DAfterOIT(dt, isShadowPass);
	}

	private float convertRGBToFloat(int rgbValue, float maxValue)
	{
		// Maps 0..255 onto 0..maxValue; for example, 128 with maxValue 1 gives about 0.502.
		return (float)(rgbValue / 255f * maxValue);
	}
}
