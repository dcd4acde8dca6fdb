using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using VS_ImmersiveBodyTemperature.Effects;
using VS_ImmersiveBodyTemperature.GUI;

namespace VS_ImmersiveBodyTemperature;

/// <summary>
/// The start: patches the game's body temperature behavior (once per process), loads the server
/// settings, and on the client runs the heat stroke effect before each frame and adds the felt
/// temperature to the character dialog once the GUIs are loaded.
/// </summary>
public class VSImmersiveBodyTemperatureModSystem : ModSystem, IRenderer {

    private Harmony _harmony;
    private ICoreClientAPI _capi;

    public HeatStrokePerceptionEffect HeatStroke { get; private set; }

    public double RenderOrder => 0;
    public int RenderRange => 1;

    public override void Start(ICoreAPI api) {
        if (Harmony.HasAnyPatches(Mod.Info.ModID)) return;
        _harmony = new Harmony(Mod.Info.ModID);
        _harmony.PatchAll();
    }

    public override void StartServerSide(ICoreServerAPI api) {
        ModConfigServer.Load(api);
    }

    public override void StartClientSide(ICoreClientAPI api) {
        _capi = api;
        HeatStroke = new HeatStrokePerceptionEffect(api) { Code = "heatstroke" };
        api.Event.RegisterRenderer(this, EnumRenderStage.Before, "heatstroke");
        api.Event.LevelFinalize += () => PlayerStatRenderer.Initialize(api);
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage) => HeatStroke.OnBeforeGameRender(deltaTime);

    public override void Dispose() {
        _capi?.Event.UnregisterRenderer(this, EnumRenderStage.Before);
        _harmony?.UnpatchAll(_harmony.Id);
    }
}
