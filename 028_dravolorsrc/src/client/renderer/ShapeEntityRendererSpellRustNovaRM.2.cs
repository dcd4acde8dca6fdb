/*
 * Draws a shrinking energy-ball effect for a spell entity. Each frame it layers several shader
 * passes onto one shared quad that always faces the camera. The constructor reads tier and element
 * tags from the entity code path to choose a start size and a shrink rate. It then uploads the
 * quad, registers for the AfterBlit stage and hooks shader reloads. OnRenderFrame picks a layer
 * stack for each element tag, and each layer is one private helper that binds a program, fills its
 * uniforms, builds a matrix and draws the quad. All helpers share counter, counter2 and matrixf,
 * so the number and order of calls in a frame change what every later layer sees. After the
 * layers, Size shrinks by a fixed fraction until it falls below a floor.
 */
using System;
using dravolor.src.entity;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer;

public partial class ShapeEntityRendererSpellRustNovaRM : EntityShapeRenderer, IRenderer, IDisposable
{
	/// <summary>
	/// The single quad uploaded by the constructor. Every layer of every frame draws this same
	/// mesh, with position, spin and look supplied per draw. Dispose frees it, and when it is null
	/// Dispose skips both the renderer unregistration and the mesh disposal.
	/// </summary>
	private MeshRef meshref;
	/// <summary>
	/// Scratch model-view matrix shared by all helpers. Each helper resets it with Identity before
	/// building its own transform, so no layer inherits another layer's translation or spin.
	/// </summary>
	private Matrixf matrixf;
	/// <summary>
	/// Time value shared by every layer. Each helper adds deltaTime on entry, sometimes adds a
	/// random jump, and adds deltaTime again in its wrap step. The result feeds both the u_time and
	/// counter uniforms, so with deltaTime 0.016 one call moves it by about 0.032.
	/// </summary>
	private float counter;
	/// <summary>
	/// Spin source shared by every layer. Each helper adds deltaTime on entry and 4 × deltaTime in
	/// its wrap step, so one call moves it by five times deltaTime. Each layer's Z rotation is this
	/// value times a per-helper factor.
	/// </summary>
	private float counter2;
	/// <summary>
	/// Hides the base Size with this type's own value. It starts at 1.5, and the constructor sets
	/// it to 10 for tier3 or tier4 paths that carry a matched element tag. OnRenderFrame multiplies
	/// it into every layer size and then shrinks it once per frame.
	/// </summary>
	private new float Size
	{
		get;
		set;
	} = 1.5f;
	
	/// <summary>
	/// Stepped by every helper through 0, 1, 2 and back to 0 by the modulo 3.
	/// </summary>
	private int cnt;

	/// <summary>
	/// Shader programs with private setters, assigned within this class. The constructor calls each
	/// LoadShader method once and subscribes it to ReloadShader, so the properties can change
	/// between frames after a reload.
	/// </summary>
	public IShaderProgram ShaderEnergyBallRust { get; private set; }
	/// <summary>
	/// Bound by the Fire and Nature smooth layers.
	/// </summary>
	public IShaderProgram ShaderEnergyBallSmooth { get; private set; }
	public IShaderProgram ShaderEnergyBallSmoothBubble { get; private set; }
	/// <summary>
	/// Bound by every faded helper: RustFaded, RustFaded2, WaterFaded, WindFaded, EarthFaded,
	/// IceFaded and ArcaneFaded.
	/// </summary>
	public IShaderProgram ShaderEnergyBallSmoothFaded { get; private set; }
	/// <summary>
	/// Bound by the Fire, Water, Wind, Earth, Ice and Nature spike layers, NatureCore and
	/// ArcaneSpike3.
	/// </summary>
	public IShaderProgram ShaderEnergyBallSpike { get; private set; }
	/// <summary>
	/// Bound by ElectricSpike, ArcaneSpike and ArcaneSpike2, which are the three helpers that take
	/// a rotateleft flag.
	/// </summary>
	public IShaderProgram ShaderEnergyBallSpikeElectric { get; private set; }

	/// <summary>
	/// Extra height added to the Y translation of every billboard but not to the worldPos uniform.
	/// Both tier branches set it to 0.25, the value it already starts with.
	/// </summary>
	private double PosOffsetY { get; set; } = 0.25;

	/// <summary>
	/// Counts shrink steps: OnRenderFrame adds one each time it reduces Size.
	/// </summary>
	private float SizeIncrease { get; set; } = 1f;
	/// <summary>
	/// Floor for shrinking. Size keeps shrinking while it is at least this value, so the last step
	/// is the one that takes Size below it, and Size then stays where it landed.
	/// </summary>
	private float MaxSizeIncrease { get; set; } = 0.125f;
	/// <summary>
	/// Fraction of the current Size removed per shrink step. With Size 10 and 0.12 each frame keeps
	/// 88 percent: 10, 8.8, 7.744 and so on, falling below 0.125 after 35 steps.
	/// </summary>
	private float SizeIncreaseModifier { get; set; } = 0.05f;
	
	/// <summary>
	/// IRenderer members: the order value within the AfterBlit stage and the render range reported
	/// to the engine.
	/// </summary>
	public double RenderOrder => 0.4;
	public int RenderRange => 100;
	/// <summary>
	/// Type name taken through nameof, so it follows any rename of the class.
	/// </summary>
	public static string NAME { get; } = nameof(ShapeEntityRendererSpellRustNovaRM);

	/// <summary>
	/// Sets the size settings from the entity code path, then creates GPU resources and event
	/// hooks. The tier3 and tier4 branches assign identical values. Within a branch each element
	/// test is a separate if, so a path with several element tags keeps the values of the last
	/// matching test, and arcane is tested last. A path with no tier tag, or with a tier tag but no
	/// matched element, keeps Size 1.5 with floor 0.125 and step 0.05. In that case 1.5 × 0.95ⁿ
	/// drops below 0.125 after 49 frames.
	/// </summary>
	public ShapeEntityRendererSpellRustNovaRM(Entity entity, ICoreClientAPI api)
		: base(entity, api)
	{
		// Contains is a plain substring test, so a tag can sit anywhere in the path and a longer
		// tag that contains it also matches.
		if (entity.Code.Path.Contains("-tier3"))
		{
			PosOffsetY = 0.25;
			// '-none' and '-rust' share one set of values, just as they share one layer stack in
			// OnRenderFrame. With step 0.12 and floor 0.125, Size 10 shrinks for 35 frames.
			if (entity.Code.Path.Contains("-none") || entity.Code.Path.Contains("-rust"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.12f;
			}
			// Fire keeps a higher floor of 0.25 with a 0.11 step, so 10 × 0.89ⁿ falls below 0.25
			// after 32 frames.
			if (entity.Code.Path.Contains("-fire"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.25f;
				SizeIncreaseModifier = 0.11f;
			}
			// Water uses the same numbers as rust: step 0.12 and floor 0.125, which gives 35
			// shrink frames from Size 10.
			if (entity.Code.Path.Contains("-water"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.12f;
			}
			// Wind also uses step 0.12 and floor 0.125.
			if (entity.Code.Path.Contains("-wind"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.12f;
			}
			// Earth also uses step 0.12 and floor 0.125.
			if (entity.Code.Path.Contains("-earth"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.12f;
			}
			// Lightning shrinks fastest of the tier values with a 0.14 step. Here 10 × 0.86ⁿ
			// passes below 0.125 after 30 frames.
			if (entity.Code.Path.Contains("-lightning"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.14f;
			}
			// Frost takes a 0.11 step against the 0.125 floor, so it shrinks for 38 frames from
			// Size 10.
			if (entity.Code.Path.Contains("-frost"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.11f;
			}
			// Nature pairs the 0.25 floor with the gentlest step, 0.1. At 35 steps 10 × 0.9³⁵ is
			// about 0.2503, still at or above the floor, so the shrink ends after 36 frames.
			if (entity.Code.Path.Contains("-nature"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.25f;
				SizeIncreaseModifier = 0.1f;
			}
			// Arcane uses a 0.13 step, so 10 × 0.87ⁿ falls below 0.125 after 32 frames.
			if (entity.Code.Path.Contains("-arcane"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.13f;
			}
		}
		// Assigns the same values as the tier3 block. A path carrying both tier tags runs both
		// blocks and ends with the same settings.
		if (entity.Code.Path.Contains("-tier4"))
		{
			PosOffsetY = 0.25;
			if (entity.Code.Path.Contains("-none") || entity.Code.Path.Contains("-rust"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.12f;
			}
			if (entity.Code.Path.Contains("-fire"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.25f;
				SizeIncreaseModifier = 0.11f;
			}
			if (entity.Code.Path.Contains("-water"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.12f;
			}
			if (entity.Code.Path.Contains("-wind"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.12f;
			}
			if (entity.Code.Path.Contains("-earth"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.12f;
			}
			if (entity.Code.Path.Contains("-lightning"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.14f;
			}
			if (entity.Code.Path.Contains("-frost"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.11f;
			}
			if (entity.Code.Path.Contains("-nature"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.25f;
				SizeIncreaseModifier = 0.1f;
			}
			if (entity.Code.Path.Contains("-arcane"))
			{
				Size = 10f;
				MaxSizeIncrease = 0.125f;
				SizeIncreaseModifier = 0.13f;
			}
		}
		// capi is set before anything below uses it. Registration, mesh upload, every helper and
		// Dispose all go through this field.
		capi = api;
		// Registers OnRenderFrame for AfterBlit. The same stage is named when unregistering in
		// OnRenderFrame, in every helper and in Dispose.
		capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, "riftrenderer");
		// One quad mesh is built and uploaded here and reused by every draw for the life of the
		// renderer.
		MeshData quad = QuadMeshUtil.GetQuad();
		meshref = capi.Render.UploadMesh(quad);
		// Allocated once and then rebuilt in place by each helper.
		matrixf = new Matrixf();
		// Runs each loader now, so the shader properties are assigned before the first frame binds
		// them.
		LoadShaderRust();
		LoadShaderSmooth();
		LoadShaderSmoothBubble();
		LoadShaderSmoothFaded();
		LoadShaderSpike();
		LoadShaderSpikeElectric();
		// Marks the entity shape modified whenever shapes reload. Dispose removes this handler and
		// each shader handler using the same method groups.
		api.Event.ReloadShapes += entity.MarkShapeModified;
		// Hooking the loaders lets the shader properties be replaced on a reload. The events hold
		// delegates to this instance until Dispose unsubscribes all six of them.
		api.Event.ReloadShader += LoadShaderRust;
		api.Event.ReloadShader += LoadShaderSmooth;
		api.Event.ReloadShader += LoadShaderSmoothBubble;
		api.Event.ReloadShader += LoadShaderSmoothFaded;
		api.Event.ReloadShader += LoadShaderSpike;
		api.Event.ReloadShader += LoadShaderSpikeElectric;
	}

	/// <summary>
	/// Per-frame entry point for the AfterBlit stage. It uses the local player's entity position as
	/// the origin for every layer, draws the stack for each element tag in the code path and then
	/// shrinks Size once. A path with several element tags draws several stacks in the same frame,
	/// all sized from the same Size value.
	/// </summary>
	public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
	{
		// Read once and passed to every layer, so all layers of this frame share one origin even
		// as the player moves.
		EntityPos pos = capi.World.Player.Entity.Pos;
		// A dead entity unregisters the renderer and draws nothing. Each helper repeats this test,
		// so a death between layers also stops the rest of the frame's drawing.
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			// Whatever program was active when the stage called in is stopped here and reactivated
			// at the end, because each helper uses and then stops its own program.
			IShaderProgram prevShader = capi.Render.CurrentActiveShader;
			prevShader?.Stop();

			// Colour vectors are rebuilt every frame and sent to the shader as
			// projectilePrimaryColor. Their components are not limited to 0 to 1: many sit between
			// 2 and 5, and a few use 255.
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
			Vec3f vc = new Vec3f(1f, 0.6f, 3.9f);
			Vec3f rgbcolorVec26 = new Vec3f(1f, 3.6f, 3.9f);
			Vec3f rgbcolorVec27 = new Vec3f(0.1f, 3.6f, 3.9f);
			Vec3f rgbcolorVec28 = new Vec3f(1f, 3.8f, 3.9f);
			Vec3f rgbcolorVec29 = new Vec3f(0.1f, 3.9f, 3.95f);
			Vec3f rgbcolorVec30 = new Vec3f(1f, 1.6f, 2.9f);
			Vec3f rgbcolorVec31 = new Vec3f(2f, 1.6f, 2.9f);
			Vec3f rgbcolorVec32 = new Vec3f(2f, 0f, 2.9f);
			Vec3f rgbcolorVec33 = new Vec3f(0.6f, 0f, 0.9f);
			Vec3f rgbcolorVec34 = new Vec3f(0.2f, 0f, 0.5f);
			Vec3f rgbcolorVec35 = new Vec3f(2.5f, 0f, 2.8f);
			
			// Rust stack, drawn in call order with depth writes off: a faded layer at 3 × Size,
			// three Rust layers at 2.9 × Size and a faded layer at 18 × Size. With Size 10 that is
			// 30, 29, 29, 29 and 180. The repeated calls are not copies of each other, because
			// each call advances the shared counters. With deltaTime 0.016 these five calls move
			// counter2 by 0.4 in one frame.
			if (entity.Code.Path.Contains("-none") || entity.Code.Path.Contains("-rust"))
			{				
				RenderProjectileEnergyBallRustFaded(Size * 3f, rgbcolorVec8, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallRust(Size * 2.9f, rgbcolorVec, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallRust(Size * 2.9f, rgbcolorVec, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallRust(Size * 2.9f, rgbcolorVec, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallRustFaded2(Size * 18f, rgbcolorVec9, deltaTime, pos, rotation: false);
			}
			// Fire stack: three spike layers at Size in one colour, then three smooth layers at 1,
			// 1.5 and 1.75 × Size with three different colours. With Size 10 the largest is 17.5.
			if (entity.Code.Path.Contains("-fire"))
			{
				RenderProjectileEnergyBallFireSpike(Size * 1f, rgbcolorVec17, deltaTime, pos);
				RenderProjectileEnergyBallFireSpike(Size * 1f, rgbcolorVec17, deltaTime, pos);
				RenderProjectileEnergyBallFireSpike(Size * 1f, rgbcolorVec17, deltaTime, pos);
				RenderProjectileEnergyBallFire(Size * 1f, rgbcolorVec17, deltaTime, pos, rotation: true);
			    RenderProjectileEnergyBallFire(Size * 1.5f, rgbcolorVec12, deltaTime, pos, rotation: true);
			    RenderProjectileEnergyBallFire(Size * 1.75f, rgbcolorVec10, deltaTime, pos, rotation: true);

			}
			// Water stack: faded layers at 2.5 and 2.8 × Size, three spike layers at 2.425 × Size,
			// then two wide faded layers at 7.15 and 8.75 × Size. With Size 10 the widest is 87.5.
			if (entity.Code.Path.Contains("-water"))
			{
				RenderProjectileEnergyBallWaterFaded(Size * 2.5f, rgbcolorVec30, deltaTime, pos, rotation: true);
				RenderProjectileEnergyBallWaterFaded(Size * 2.8f, vc, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallWaterSpike(Size * 2.425f, vc, deltaTime, pos);
				RenderProjectileEnergyBallWaterSpike(Size * 2.425f, vc, deltaTime, pos);
				RenderProjectileEnergyBallWaterSpike(Size * 2.425f, rgbcolorVec26, deltaTime, pos);
				RenderProjectileEnergyBallWaterFaded(Size * 7.15f, rgbcolorVec26, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallWaterFaded(Size * 8.75f, vc, deltaTime, pos, rotation: false);

			}
			// Wind stack: two spikes at 1.8 × Size, two faded layers at 3.5 and 3.75 × Size, then
			// four spikes at 2.2 × Size, the last of which uses a different colour.
			if (entity.Code.Path.Contains("-wind"))
			{
				RenderProjectileEnergyBallWindSpike(Size * 1.8f, rgbcolorVec5, deltaTime, pos);
				RenderProjectileEnergyBallWindSpike(Size * 1.8f, rgbcolorVec5, deltaTime, pos);
				RenderProjectileEnergyBallWindFaded(Size * 3.5f, rgbcolorVec, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallWindFaded(Size * 3.75f, rgbcolorVec, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallWindSpike(Size * 2.2f, rgbcolorVec4, deltaTime, pos);
				RenderProjectileEnergyBallWindSpike(Size * 2.2f, rgbcolorVec4, deltaTime, pos);
				RenderProjectileEnergyBallWindSpike(Size * 2.2f, rgbcolorVec4, deltaTime, pos);
				RenderProjectileEnergyBallWindSpike(Size * 2.2f, rgbcolorVec3, deltaTime, pos);

			}
			// Earth stack: faded layers at 3.25, 3.5 and 4.75 × Size, five spikes at 3.25 × Size,
			// then two wide faded layers at 8.5 and 8.75 × Size.
			if (entity.Code.Path.Contains("-earth"))
			{
				RenderProjectileEnergyBallEarthFaded(Size * 3.25f, rgbcolorVec2, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallEarthFaded(Size * 3.5f, rgbcolorVec6, deltaTime, pos, rotation: false);

				RenderProjectileEnergyBallEarthFaded(Size * 4.75f, rgbcolorVec6, deltaTime, pos, rotation: false);

				RenderProjectileEnergyBallEarthSpike(Size * 3.25f, rgbcolorVec7, deltaTime, pos);
				RenderProjectileEnergyBallEarthSpike(Size * 3.25f, rgbcolorVec7, deltaTime, pos);
				RenderProjectileEnergyBallEarthSpike(Size * 3.25f, rgbcolorVec7, deltaTime, pos);
				RenderProjectileEnergyBallEarthSpike(Size * 3.25f, rgbcolorVec7, deltaTime, pos);
				RenderProjectileEnergyBallEarthSpike(Size * 3.25f, rgbcolorVec7, deltaTime, pos);
			    RenderProjectileEnergyBallEarthFaded(Size * 8.5f, rgbcolorVec2, deltaTime, pos, rotation: false);
			    RenderProjectileEnergyBallEarthFaded(Size * 8.75f, rgbcolorVec7, deltaTime, pos, rotation: false);

			}
			// Lightning uses only the electric spike helper, where rotateleft sets direction and
			// speed. The 1.1 × Size layer therefore turns against the other three. None of these
			// layers spawn particles.
			if (entity.Code.Path.Contains("-lightning"))
			{
				RenderProjectileEnergyBallElectricSpike(Size * 1.3f, rgbcolorVec11, deltaTime, pos, rotateleft: false);
				RenderProjectileEnergyBallElectricSpike(Size * 1.1f, rgbcolorVec10, deltaTime, pos, rotateleft: true);
				RenderProjectileEnergyBallElectricSpike(Size * 2f, rgbcolorVec11, deltaTime, pos, rotateleft: false);
				RenderProjectileEnergyBallElectricSpike(Size * 4f, rgbcolorVec, deltaTime, pos, rotateleft: false);
			}
			// Frost stack: seven faded layers from 2.5 to 8.5 × Size, with three spikes at 1.5 ×
			// Size drawn in the middle of the sequence.
			if (entity.Code.Path.Contains("-frost"))
			{
				RenderProjectileEnergyBallIceFaded(Size * 2.5f, rgbcolorVec, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallIceFaded(Size * 3.2f, rgbcolorVec29, deltaTime, pos, rotation: true);
				RenderProjectileEnergyBallIceFaded(Size * 3.5f, rgbcolorVec, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallIceSpike(Size * 1.5f, rgbcolorVec, deltaTime, pos);
				RenderProjectileEnergyBallIceSpike(Size * 1.5f, rgbcolorVec, deltaTime, pos);
				RenderProjectileEnergyBallIceSpike(Size * 1.5f, rgbcolorVec, deltaTime, pos);
				RenderProjectileEnergyBallIceFaded(Size * 4f, rgbcolorVec29, deltaTime, pos, rotation: true);
				RenderProjectileEnergyBallIceFaded(Size * 4.5f, rgbcolorVec27, deltaTime, pos, rotation: true);
				RenderProjectileEnergyBallIceFaded(Size * 7.5f, rgbcolorVec, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallIceFaded(Size * 8.5f, rgbcolorVec28, deltaTime, pos, rotation: false);

			}
			// Nature stack: three spikes at Size in three colours, three smooth layers at 1, 1.5
			// and 1.75 × Size, and two core layers at 5.75 and 4.5 × Size drawn last.
			if (entity.Code.Path.Contains("-nature"))
			{
				RenderProjectileEnergyBallNatureSpike(Size * 1f, rgbcolorVec24, deltaTime, pos);
				RenderProjectileEnergyBallNatureSpike(Size * 1f, rgbcolorVec17, deltaTime, pos);
				RenderProjectileEnergyBallNatureSpike(Size * 1f, rgbcolorVec35, deltaTime, pos);
				RenderProjectileEnergyBallNature(Size * 1f, rgbcolorVec25, deltaTime, pos, rotation: true);
				RenderProjectileEnergyBallNature(Size * 1.5f, rgbcolorVec12, deltaTime, pos, rotation: true);
				RenderProjectileEnergyBallNature(Size * 1.75f, rgbcolorVec23, deltaTime, pos, rotation: true);
				RenderProjectileEnergyBallNatureCore(Size * 5.75f, rgbcolorVec35, deltaTime, pos);
				RenderProjectileEnergyBallNatureCore(Size * 4.5f, rgbcolorVec25, deltaTime, pos);
			}
			// Arcane stack, the longest. It draws electric-program spikes from 0.9 to 4 × Size in
			// both spin directions, one faded layer at 3.5 × Size, one Spike2 layer and two Spike3
			// layers at 2.5 × Size. Only the faded and Spike3 layers spawn particles.
			if (entity.Code.Path.Contains("-arcane"))
			{
				RenderProjectileEnergyBallArcaneSpike(Size * 0.9f, rgbcolorVec2, deltaTime, pos, rotateleft: true);
				RenderProjectileEnergyBallArcaneSpike(Size * 1f,rgbcolorVec35, deltaTime, pos, rotateleft: true);
				RenderProjectileEnergyBallArcaneSpike(Size * 1.9f, vc, deltaTime, pos, rotateleft: true);
				RenderProjectileEnergyBallArcaneFaded(Size * 3.5f, rgbcolorVec2, deltaTime, pos, rotation: false);
				RenderProjectileEnergyBallArcaneSpike2(Size * 1.15f, rgbcolorVec32, deltaTime, pos, rotateleft: false);
				RenderProjectileEnergyBallArcaneSpike3(Size * 2.5f, rgbcolorVec2, deltaTime, pos);
				RenderProjectileEnergyBallArcaneSpike3(Size * 2.5f, rgbcolorVec22, deltaTime, pos);
				RenderProjectileEnergyBallArcaneSpike(Size * 2.7f, rgbcolorVec2, deltaTime, pos, rotateleft: false);
				RenderProjectileEnergyBallArcaneSpike(Size * 3f, rgbcolorVec35, deltaTime, pos, rotateleft: false);
				RenderProjectileEnergyBallArcaneSpike(Size * 3.7f, rgbcolorVec2, deltaTime, pos, rotateleft: false);
				RenderProjectileEnergyBallArcaneSpike(Size * 4f, rgbcolorVec32, deltaTime, pos, rotateleft: false);

			}
			// Shrinks once per frame, however many layers were drawn. With Size 10 and step 0.12
			// the values are 10 − 1.2 = 8.8, then 8.8 − 1.056 = 7.744. Once Size is below the
			// floor this test fails on every later frame, so the effect keeps drawing at that last
			// small size.
			if (Size >= MaxSizeIncrease)
			{
				Size -= (SizeIncreaseModifier * Size);
				SizeIncrease++;
			}

			// Reactivates the program found on entry, so renderers later in the stage find it
			// still in use.
			if (prevShader != null)
			{
				prevShader.Use();
			}
		}
	}

	/// <summary>
	/// Releases what the constructor set up. The renderer is unregistered and the quad disposed
	/// only when meshref is set. The event handlers are always removed, and the base class then
	/// disposes its own state.
	/// </summary>
	public override void Dispose()
	{
		MeshRef val = meshref;
		if (val != null)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
			// Frees the GPU mesh that every helper draws, so no helper may run after this point.
			val.Dispose();
		}
		// Removing the same method groups that were added takes out exactly those delegates from
		// the event.
		capi.Event.ReloadShader -= LoadShaderRust;
		capi.Event.ReloadShader -= LoadShaderSmooth;
		capi.Event.ReloadShader -= LoadShaderSmoothBubble;
		capi.Event.ReloadShader -= LoadShaderSmoothFaded;
		capi.Event.ReloadShader -= LoadShaderSpike;
		capi.Event.ReloadShader -= LoadShaderSpikeElectric;
		// Pairs with the ReloadShapes subscription in the constructor.
		capi.Event.ReloadShapes -= entity.MarkShapeModified;
		base.Dispose();
	}

	/// <summary>
	/// Overrides the base opaque pass with an empty body, so the base class's opaque drawing does
	/// not happen for this entity.
	/// </summary>
	public override void DoRender3DOpaque(float dt, bool isShadowPass)
	{
	}

	/// <summary>
	/// Draws one layer with the Rust program. Like every helper it checks the entity, advances the
	/// shared counters, sets uniforms, builds a camera-facing matrix offset from the player, draws
	/// the quad, may spawn particles and then restores depth writes. The rotation flag sets the
	/// spin sign: true turns by −counter2 and false by +counter2.
	/// </summary>
	private void RenderProjectileEnergyBallRust(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
	{
		if(!entity.Alive)
		{
			// Dropping out here without drawing also leaves depth writes and the active program
			// untouched.
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			// Both shared counters step here and again later in the method, so each layer in a
			// frame sees later values than the layer before it.
			counter += deltaTime;
			counter2 += deltaTime;
			// About 1.2 percent of calls add a random jump of up to 20 to counter, which makes the
			// time-driven uniforms skip now and then.
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			// Depth writes are off while the quad draws, so overlapping layers do not hide one
			// another through the depth buffer. The matching call at the end turns writes back on.
			capi.Render.GLDepthMask(write: false);
			ShaderEnergyBallRust.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			// These Uniform calls go to the program that Use has just made active, so they must
			// stay after it.
			ShaderEnergyBallRust.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallRust.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallRust.Uniform("u_time", counter);
			// Fog colour and ambient colour come from the renderer, while fog minimum and density
			// are fixed at 0 and the light input is fixed white.
			ShaderEnergyBallRust.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallRust.Uniform("fogMinIn", 0f);
			ShaderEnergyBallRust.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallRust.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallRust.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			// The first framebuffer's colour texture goes to unit 0 and its depth texture to unit
			// 1, so the shader can sample the scene and its depth.
			ShaderEnergyBallRust.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallRust.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallRust.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallRust.Uniform("counter", counter);
			// counterSmooth here is 200 + 1000 · sin(ms / 24000). It swings between −800 and 1200
			// over about 151 seconds (2π × 24 s). Other helpers use smaller amplitudes.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 1000);
			ShaderEnergyBallRust.Uniform("counterSmooth", dynamicCounter);
			// Holds the reciprocal frame size. For a 1920 × 1080 frame that is about 0.00052 by
			// 0.00093.
			ShaderEnergyBallRust.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			// Offset from the player to this entity. The position values are doubles, and
			// subtracting before the cast to float keeps precision at large world coordinates.
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			// PosOffsetY is added to Y only here, so the drawn quad sits higher than the worldPos
			// sent below.
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
			// Premultiplies by the camera matrix, which puts the offset into view space.
			matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
			// Overwriting the upper-left 3×3 with identity removes the camera's rotation and keeps
			// the translation, so the quad always faces the camera.
			matrixf.Values[0] = 1f;
			matrixf.Values[1] = 0f;
			matrixf.Values[2] = 0f;
			matrixf.Values[4] = 0f;
			matrixf.Values[5] = 1f;
			matrixf.Values[6] = 0f;
			matrixf.Values[8] = 0f;
			matrixf.Values[9] = 0f;
			matrixf.Values[10] = 1f;
			// Adds another 4 × deltaTime and wraps at 628.31854, which is 200π to float precision.
			// Every spin factor used in this class times 200π gives a whole number of turns, so
			// the wrap causes no visible jump.
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Only the Z angle is non-zero, so the quad spins in the view plane while X and Y turn
			// by 0.
			Vec3d rot = new Vec3d(0.0, 0.0, 0f + counter2 * 1f);
			if (rotation)
			{
				rot = new Vec3d(0.0, 0.0, 0f + counter2 * -1f);
			}
			else
			{
				rot = new Vec3d(0.0, 0.0, 0f + counter2 * 1f);
			}
			matrixf.RotateX((float)rot.X);
			matrixf.RotateY((float)rot.Y);
			matrixf.RotateZ((float)rot.Z);
			float aa = 1f;
			// A scale of 1 leaves the matrix as built, so the layer's size reaches the GPU only
			// through the projectileSize uniform.
			matrixf.Scale(aa, aa, aa);
					ShaderEnergyBallRust.UniformMatrix("modelViewMatrix", matrixf.Values);
					// Sends the offset without PosOffsetY, and with w set to 0.
					ShaderEnergyBallRust.Uniform("worldPos", new Vec4f(x, y, z, 0f));
					ShaderEnergyBallRust.Uniform("riftIndex", riftIndex);
					capi.Render.RenderMesh(meshref);
			// Particles spawn only within 40 blocks of the player (40² = 1600). The test compares
			// the squared distance, so no square root is needed.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				// The spawn box runs from the entity position to one block further on each axis,
				// with a quantity of 0.1, drift up to 0.125 per axis, lifeLength 5 and no gravity.
				// Scale is (0.0625 + rand · 0.25) / 2, which ranges from 0.03125 to 0.15625.
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			// Second advance of counter, wrapped into 0 to 628.31854 so the float keeps its
			// precision over long play.
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			// Stops this program before depth writes are restored. OnRenderFrame reactivates the
			// caller's program after the last layer.
			ShaderEnergyBallRust.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// Inner glow of the Rust stack. It follows the same steps as the Rust helper but binds
	/// SmoothFaded, spins at +1 × counter2 and uses a counterSmooth of 200 ± 10.
	/// </summary>
	private void RenderProjectileEnergyBallRustFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			// Runs first in the Rust stack, so the counter values it leaves are where the three
			// Rust calls after it start.
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Switches to the SmoothFaded program, which the other faded helpers also bind.
			ShaderEnergyBallSmoothFaded.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSmoothFaded.Uniform("counter", counter);
			// 200 + 10 · sin(ms / 24000) drifts slowly between 190 and 210 with a period of about
			// 151 seconds.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 10f);
			ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			// Same billboard placement as every helper: the player-relative offset with PosOffsetY
			// lifting the quad.
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Turns at +1 × counter2. With deltaTime 0.016 one call moves counter2 by 0.08, which
			// is 0.08 radians of spin for this layer.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 1f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
			ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(x, y, z, 0f));
			ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);
			capi.Render.RenderMesh(meshref);
			// Particles spawn only inside the 40-block radius, checked without a square root.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSmoothFaded.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// Same body as RustFaded. OnRenderFrame uses it for the 18 × Size layer, the widest in the
	/// Rust stack (180 when Size is 10).
	/// </summary>
	private void RenderProjectileEnergyBallRustFaded2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			// Runs last in the Rust stack, so it sees counters already moved by the four calls
			// before it.
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			ShaderEnergyBallSmoothFaded.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSmoothFaded.Uniform("counter", counter);
			// Uses the same slow 190 to 210 drift as RustFaded.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 10f);
			ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
			// Premultiplies by the camera matrix, and the overwrite that follows keeps only the
			// translation part of the result.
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
			// Advances the spin source and wraps it at 200π, which all spin factors in this class
			// divide into whole turns.
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 1f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
			ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(x, y, z, 0f));
			ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);
			// One draw of the shared quad. Its size on screen comes from the projectileSize
			// uniform, not from the matrix.
			capi.Render.RenderMesh(meshref);
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSmoothFaded.Stop();
			// Restores depth writes so later renderers in the stage write depth as usual.
			capi.Render.GLDepthMask(write: true);
		}
	}
	
	/// <summary>
	/// Smooth layer for the Fire stack, called three times at 1, 1.5 and 1.75 × Size. It spins at
	/// +1 × counter2 and uses a counterSmooth of 200 ± 10.
	/// </summary>
	private void RenderProjectileEnergyBallFire(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			// Each of the three Fire calls moves the counters in turn, so the three sizes animate
			// out of step.
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Switches to the Smooth program. The helper that ran before has already stopped its
			// own program.
			ShaderEnergyBallSmooth.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSmooth.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSmooth.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSmooth.Uniform("u_time", counter);
			ShaderEnergyBallSmooth.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSmooth.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSmooth.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSmooth.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSmooth.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSmooth.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSmooth.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSmooth.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSmooth.Uniform("counter", counter);
			// Swings 190 to 210 about every 151 seconds, like the faded layers.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 10f);
			ShaderEnergyBallSmooth.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSmooth.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Turns at +1 × counter2, the same rate as the faded layers.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 1f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
			ShaderEnergyBallSmooth.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallSmooth.Uniform("worldPos", new Vec4f(x, y, z, 0f));
			ShaderEnergyBallSmooth.Uniform("riftIndex", riftIndex);
			capi.Render.RenderMesh(meshref);
			// Spawns particles only when the player is within 40 blocks of the entity.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			// Stops the Smooth program so the next helper starts from a clean state.
			ShaderEnergyBallSmooth.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// Spike layer with a fast-changing counterSmooth and a 0.6 spin factor. The Fire stack draws
	/// it three times at Size before its smooth layers.
	/// </summary>
	private void RenderProjectileEnergyBallFireSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Binds the Spike program, the one shared by most spike-type helpers.
			ShaderEnergyBallSpike.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSpike.Uniform("u_time", counter);
			ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSpike.Uniform("counter", counter);
			// 2 + 10 · sin(ms / 240) swings between −8 and 12 about every 1.5 seconds (2π × 0.24
			// s), far faster than the 200-based helpers.
			float dynamicCounter = 2f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 240.0) * 10f);
			ShaderEnergyBallSpike.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// With deltaTime 0.016, one call moves counter2 by 0.08, so this layer turns 0.6 ×
			// 0.08 = 0.048 radians per call.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 0.6f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
			ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(x, y, z, 0f));
			ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);
			capi.Render.RenderMesh(meshref);
			// Squared-distance test against 1600 limits particles to 40 blocks.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			// Wraps counter after its second advance in this call.
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSpike.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// SmoothFaded layer used four times in the Water stack, spinning at +1 × counter2 with a
	/// counterSmooth of 200 ± 10.
	/// </summary>
	private void RenderProjectileEnergyBallWaterFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			// The four faded calls and three spike calls in the Water stack each advance the
			// counters, giving seven different time values per frame.
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			ShaderEnergyBallSmoothFaded.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSmoothFaded.Uniform("counter", counter);
			// Slow drift between 190 and 210.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 10f);
			ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Turns at the full counter2 rate.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 1f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
					ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
					ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(x, y, z, 0f));
					ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);
					capi.Render.RenderMesh(meshref);
			// Particle check at 40 blocks, the same for every particle-spawning layer.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSmoothFaded.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// Spike layer for the Water stack, with a half-speed spin (0.5 × counter2) and a counterSmooth
	/// of 200 ± 100.
	/// </summary>
	private void RenderProjectileEnergyBallWaterSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Binds the Spike program, the same one FireSpike uses, with a different
			// counterSmooth.
			ShaderEnergyBallSpike.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSpike.Uniform("u_time", counter);
			ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSpike.Uniform("counter", counter);
			// 200 + 100 · sin(ms / 24000) ranges from 100 to 300 over about 151 seconds.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 100f);
			ShaderEnergyBallSpike.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Turns at half the counter2 rate, which is 0.04 radians per call at deltaTime 0.016.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 0.5f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
			ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(x, y, z, 0f));
			ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);
			capi.Render.RenderMesh(meshref);
			// Particles spawn only within 40 blocks.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSpike.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// SmoothFaded layer for the Wind stack, drawn at 3.5 and 3.75 × Size between the spike calls.
	/// It spins at +1 × counter2 with a counterSmooth of 200 ± 10.
	/// </summary>
	private void RenderProjectileEnergyBallWindFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Each call switches programs again because the spike helper before it stopped its
			// own.
			ShaderEnergyBallSmoothFaded.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSmoothFaded.Uniform("counter", counter);
			// Drifts between 190 and 210.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 10f);
			ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Full-rate spin, matching the other faded helpers.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 1f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
					ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
					ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(x, y, z, 0f));
					ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);
					capi.Render.RenderMesh(meshref);
			// Particles spawn only within the 40-block radius.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSmoothFaded.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// Spike layer for the Wind stack, with a 0.5 spin factor and a counterSmooth of 200 ± 100. Six
	/// of the stack's eight calls go through it.
	/// </summary>
	private void RenderProjectileEnergyBallWindSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Binds the Spike program shared with the other spike helpers.
			ShaderEnergyBallSpike.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSpike.Uniform("u_time", counter);
			ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSpike.Uniform("counter", counter);
			// Ranges from 100 to 300, matching WaterSpike.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 100f);
			ShaderEnergyBallSpike.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Half-rate spin around the view axis.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 0.5f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
			ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(x, y, z, 0f));
			ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);
			capi.Render.RenderMesh(meshref);
			// The 40-block particle check.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSpike.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}
	/// <summary>
	/// SmoothFaded layer for the Earth stack, used at five sizes from 3.25 to 8.75 × Size. It spins
	/// at +1 × counter2 with a counterSmooth of 200 ± 10.
	/// </summary>
	private void RenderProjectileEnergyBallEarthFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Switches to the SmoothFaded program, the same one the other faded helpers bind.
			ShaderEnergyBallSmoothFaded.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSmoothFaded.Uniform("counter", counter);
			// Slow drift between 190 and 210.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 10f);
			ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Full-rate spin.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 1f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
					ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
					ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(x, y, z, 0f));
					ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);
					capi.Render.RenderMesh(meshref);
			// Spawns particles only when within 40 blocks.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSmoothFaded.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// Spike layer drawn five times at 3.25 × Size in the Earth stack, with a 0.5 spin factor and a
	/// counterSmooth of 200 ± 100.
	/// </summary>
	private void RenderProjectileEnergyBallEarthSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			// Five calls in a row each move the shared counters, so these same-size spikes sit at
			// different angles.
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			ShaderEnergyBallSpike.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSpike.Uniform("u_time", counter);
			ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSpike.Uniform("counter", counter);
			// Ranges from 100 to 300.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 100f);
			ShaderEnergyBallSpike.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Half-rate spin: 0.04 radians per call at deltaTime 0.016.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 0.5f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
			ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(x, y, z, 0f));
			ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);
			capi.Render.RenderMesh(meshref);
			// Particle check within 40 blocks.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSpike.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}
	
	/// <summary>
	/// SpikeElectric layer that can spin either way. rotateleft turns it at +1.5 × counter2,
	/// otherwise at −2 × counter2. Unlike most helpers it spawns no particles.
	/// </summary>
	private void RenderProjectileEnergyBallElectricSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Binds the SpikeElectric program, also used by the two arcane spike helpers.
			ShaderEnergyBallSpikeElectric.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);
			ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSpikeElectric.Uniform("counter", counter);
			// 200 + 100 · sin(ms / 24000) ranges from 100 to 300.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 100f);
			ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 3f);
			// At deltaTime 0.016 one call moves counter2 by 0.08, so rotateleft turns 0.12 radians
			// and the other case turns −0.16 radians.
			if (rotateleft)
			{
				val2 = new Vec3d(0.0, 0.0, 0f + counter2 *1.5f);
			}
			else
			{
				val2 = new Vec3d(0.0, 0.0, 0f - counter2 * 2f);
			}
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
					ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", matrixf.Values);
					ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(x, y, z, 0f));
					ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndex);
					capi.Render.RenderMesh(meshref);
			// Wraps counter straight after the draw, since this helper has no particle step.
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSpikeElectric.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// SmoothFaded layer for the Frost stack, used seven times from 2.5 to 8.5 × Size. It spins at
	/// +1 × counter2 with a counterSmooth of 200 ± 10.
	/// </summary>
	private void RenderProjectileEnergyBallIceFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Switches to the SmoothFaded program shared with the other faded layers.
			ShaderEnergyBallSmoothFaded.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSmoothFaded.Uniform("counter", counter);
			// Drifts between 190 and 210.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 10f);
			ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Full-rate spin.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 1f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
					ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
					ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(x, y, z, 0f));
					ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);
					capi.Render.RenderMesh(meshref);
			// Particles spawn only within 40 blocks.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSmoothFaded.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}
	
	/// <summary>
	/// Spike layer for the Frost stack at 1.5 × Size, with a 0.5 spin factor and a counterSmooth of
	/// 200 ± 100.
	/// </summary>
	private void RenderProjectileEnergyBallIceSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Binds the Spike program.
			ShaderEnergyBallSpike.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSpike.Uniform("u_time", counter);
			ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSpike.Uniform("counter", counter);
			// Ranges from 100 to 300.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 100f);
			ShaderEnergyBallSpike.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Half-rate spin.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 0.5f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
			ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(x, y, z, 0f));
			ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);
			capi.Render.RenderMesh(meshref);
			// The 40-block particle check.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSpike.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// Spike layer for the Nature stack with the fast counterSmooth (2 ± 10, period about 1.5
	/// seconds) and a 0.6 spin factor, the same as FireSpike.
	/// </summary>
	private void RenderProjectileEnergyBallNatureSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Binds the Spike program.
			ShaderEnergyBallSpike.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSpike.Uniform("u_time", counter);
			ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSpike.Uniform("counter", counter);
			// Swings between −8 and 12 about every 1.5 seconds.
			float dynamicCounter = 2f+((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 240.0) * 10f);
			ShaderEnergyBallSpike.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Turns 0.048 radians per call at deltaTime 0.016.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 0.6f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
			ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(x, y, z, 0f));
			ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);
			capi.Render.RenderMesh(meshref);
			// Particles spawn only within 40 blocks.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSpike.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// Smooth layer for the Nature stack at 1, 1.5 and 1.75 × Size. It spins at +1 × counter2 with
	/// a counterSmooth of 200 ± 10.
	/// </summary>
	private void RenderProjectileEnergyBallNature(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Binds the Smooth program, which is otherwise used only by the Fire layer.
			ShaderEnergyBallSmooth.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSmooth.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSmooth.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSmooth.Uniform("u_time", counter);
			ShaderEnergyBallSmooth.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSmooth.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSmooth.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSmooth.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSmooth.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSmooth.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSmooth.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSmooth.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSmooth.Uniform("counter", counter);
			// Drifts between 190 and 210.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 10f);
			ShaderEnergyBallSmooth.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSmooth.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Full-rate spin.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 1f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
					ShaderEnergyBallSmooth.UniformMatrix("modelViewMatrix", matrixf.Values);
					ShaderEnergyBallSmooth.Uniform("worldPos", new Vec4f(x, y, z, 0f));
					ShaderEnergyBallSmooth.Uniform("riftIndex", riftIndex);
					capi.Render.RenderMesh(meshref);
			// Particle check within 40 blocks.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSmooth.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}
	
	/// <summary>
	/// Spike-program layer that closes the Nature stack at 5.75 and 4.5 × Size. It spins at 0.5 ×
	/// counter2 with a counterSmooth of 200 ± 100.
	/// </summary>
	private void RenderProjectileEnergyBallNatureCore(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Binds the Spike program.
			ShaderEnergyBallSpike.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSpike.Uniform("u_time", counter);
			ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSpike.Uniform("counter", counter);
			// Ranges from 100 to 300, unlike the fast NatureSpike value.
			float dynamicCounter = 200f+((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 100f);
			ShaderEnergyBallSpike.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Half-rate spin.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 0.5f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
			ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(x, y, z, 0f));
			ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);
			capi.Render.RenderMesh(meshref);
			// Particles spawn only within the 40-block radius.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSpike.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}
	
	/// <summary>
	/// SpikeElectric layer used most in the Arcane stack. rotateleft turns it at +1.5 × counter2,
	/// otherwise at −0.7 × counter2, and it uses a small counterSmooth of 20 ± 1. It spawns no
	/// particles.
	/// </summary>
	private void RenderProjectileEnergyBallArcaneSpike(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Binds SpikeElectric, the same program as the lightning layers, with its own uniform
			// values.
			ShaderEnergyBallSpikeElectric.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);
			ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSpikeElectric.Uniform("counter", counter);
			// 20 + 1 · sin(ms / 24000) stays between 19 and 21.
			float dynamicCounter = 20f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 1f);
			ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 3f);
			// At deltaTime 0.016 a call turns 0.12 radians with rotateleft and −0.056 radians
			// without it.
			if (rotateleft)
			{
				val2 = new Vec3d(0.0, 0.0, 0f + counter2 *1.5f);
			}
			else
			{
				val2 = new Vec3d(0.0, 0.0, 0f - counter2 *0.7f);
			}
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
					ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", matrixf.Values);
					ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(x, y, z, 0f));
					ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndex);
					capi.Render.RenderMesh(meshref);
			// Wraps counter straight after the draw, since there is no particle step.
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSpikeElectric.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// SmoothFaded layer drawn once in the Arcane stack at 3.5 × Size. It spins at +1 × counter2
	/// with a counterSmooth of 200 ± 10.
	/// </summary>
	private void RenderProjectileEnergyBallArcaneFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Switches to SmoothFaded after the electric spikes that came before it in the stack.
			ShaderEnergyBallSmoothFaded.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSmoothFaded.Uniform("counter", counter);
			// Drifts between 190 and 210.
			float dynamicCounter = 200f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 10f);
			ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Full-rate spin.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 1f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
					ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", matrixf.Values);
					ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(x, y, z, 0f));
					ShaderEnergyBallSmoothFaded.Uniform("riftIndex", riftIndex);
					capi.Render.RenderMesh(meshref);
			// This is the only Arcane layer besides Spike3 that spawns particles, and only within
			// 40 blocks.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSmoothFaded.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}

	/// <summary>
	/// SpikeElectric layer with a counterSmooth near 20000 (± 100). rotateleft turns it at +0.5 ×
	/// counter2, otherwise at −3 × counter2, the largest spin factor applied anywhere in the class.
	/// It spawns no particles.
	/// </summary>
	private void RenderProjectileEnergyBallArcaneSpike2(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotateleft)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Binds the SpikeElectric program.
			ShaderEnergyBallSpikeElectric.Use();
			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSpikeElectric.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSpikeElectric.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSpikeElectric.Uniform("u_time", counter);
			ShaderEnergyBallSpikeElectric.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSpikeElectric.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSpikeElectric.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSpikeElectric.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSpikeElectric.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSpikeElectric.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSpikeElectric.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSpikeElectric.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSpikeElectric.Uniform("counter", counter);
			// Ranges from 19900 to 20100 over about 151 seconds.
			float dynamicCounter = 20000f + ((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 24000.0) * 100f);
			ShaderEnergyBallSpikeElectric.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSpikeElectric.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 3f);
			// At deltaTime 0.016 the rotateleft case turns 0.04 radians per call and the other
			// case −0.24 radians.
			if (rotateleft)
			{
				val2 = new Vec3d(0.0, 0.0, 0f + counter2 *0.5f);
			}
			else
			{
				val2 = new Vec3d(0.0, 0.0, 0f - counter2 *3f);
			}
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
					ShaderEnergyBallSpikeElectric.UniformMatrix("modelViewMatrix", matrixf.Values);
					ShaderEnergyBallSpikeElectric.Uniform("worldPos", new Vec4f(x, y, z, 0f));
					ShaderEnergyBallSpikeElectric.Uniform("riftIndex", riftIndex);
					capi.Render.RenderMesh(meshref);
			// Wraps counter after the draw.
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSpikeElectric.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}
	
	/// <summary>
	/// Spike-program layer drawn twice at 2.5 × Size in the Arcane stack, with the fast
	/// counterSmooth (2 ± 10) and a 0.6 spin factor, the same as the fire and nature spikes.
	/// </summary>
	private void RenderProjectileEnergyBallArcaneSpike3(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos)
	{
		if(!entity.Alive)
		{
			capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
		}
		else
		{
			counter += deltaTime;
			counter2 += deltaTime;
			if (capi.World.Rand.NextDouble() < 0.012)
			{
				counter += (float)(20.0 * capi.World.Rand.NextDouble());
			}
			capi.Render.GLDepthMask(write: false);
			// Binds the Spike program, not the electric one used by the other arcane spikes.
			ShaderEnergyBallSpike.Use();

			int frameWidth = capi.Render.FrameWidth;
			int frameHeight = capi.Render.FrameHeight;

			ShaderEnergyBallSpike.Uniform("projectileSize", projectileSize);
			ShaderEnergyBallSpike.Uniform("projectilePrimaryColor", rgbcolorVec);
			ShaderEnergyBallSpike.Uniform("u_time", counter);
			ShaderEnergyBallSpike.Uniform("rgbaFogIn", capi.Render.FogColor);
			ShaderEnergyBallSpike.Uniform("fogMinIn", 0f);
			ShaderEnergyBallSpike.Uniform("fogDensityIn", 0f);
			ShaderEnergyBallSpike.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
			ShaderEnergyBallSpike.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
			ShaderEnergyBallSpike.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
			ShaderEnergyBallSpike.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
			ShaderEnergyBallSpike.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
			ShaderEnergyBallSpike.Uniform("counter", counter);
			// Swings between −8 and 12 about every 1.5 seconds.
			float dynamicCounter = 2f+((float)GameMath.Sin((double)capi.InWorldEllapsedMilliseconds / 240.0) * 10f);
			ShaderEnergyBallSpike.Uniform("counterSmooth", dynamicCounter);
			ShaderEnergyBallSpike.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));
			int riftIndex = 0;
			cnt = (cnt + 1) % 3;
			matrixf.Identity();
			float x = (float)(entity.Pos.X - plrPos.X);
			float y = (float)(entity.Pos.Y - plrPos.Y);
			float z = (float)(entity.Pos.Z - plrPos.Z);
			matrixf.Translate(x, (float)(y + PosOffsetY), z);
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
			counter2 = GameMath.Mod(counter2 + deltaTime * 4f, 628.31854f);
			Random rand = capi.World.Rand;
			// Turns 0.048 radians per call at deltaTime 0.016.
			Vec3d val2 = new Vec3d(0.0, 0.0, 0f + counter2 * 0.6f);
			matrixf.RotateX((float)val2.X);
			matrixf.RotateY((float)val2.Y);
			matrixf.RotateZ((float)val2.Z);
			float aa = 1f;
			matrixf.Scale(aa, aa, aa);
			ShaderEnergyBallSpike.UniformMatrix("modelViewMatrix", matrixf.Values);
			ShaderEnergyBallSpike.Uniform("worldPos", new Vec4f(x, y, z, 0f));
			ShaderEnergyBallSpike.Uniform("riftIndex", riftIndex);
			capi.Render.RenderMesh(meshref);
			// Particles spawn only within 40 blocks.
			if (x * x + y * y + z * z < 1600f)
			{
				Vec3d vec3 = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
				Vec3d vec2 = new Vec3d(entity.Pos.XYZ.X + 1f, entity.Pos.XYZ.Y + 1f, entity.Pos.XYZ.Z + 1f);
				capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), vec3, vec2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)(capi.World.Rand.NextDouble() * 0.25)) / 2f);
			}
			counter = GameMath.Mod(counter + deltaTime, 628.31854f);
			ShaderEnergyBallSpike.Stop();
			capi.Render.GLDepthMask(write: true);
		}
	}
	/// <summary>
	/// Maps a 0 to 255 channel linearly onto 0 to maxValue. For example, 128 with maxValue 4 gives
	/// 128 / 255 × 4 ≈ 2.008, and 255 gives exactly maxValue.
	/// </summary>
	private float convertRGBToFloat(int rgbValue, float maxValue)
	{
		return (float)((float)rgbValue / 255f * maxValue);
	}
}
