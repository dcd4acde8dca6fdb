using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace IndustrialStory;

public class IndustrialStoryPatches : ModSystem
{
    /// <summary>
    /// Patches are applied only once per process: Start may run more than once, and the server's and
    /// the client's mod systems share one process (a second PatchAll would run every patch twice).
    /// </summary>
    private Harmony _patcher;
    public static ICoreServerAPI _api;

    public override void StartServerSide(ICoreServerAPI api) => _api = api;

    public override void Start(ICoreAPI api)
    {
        base.Start(api);

        if (_patcher == null && !Harmony.HasAnyPatches(Mod.Info.ModID))
        {
            _patcher = new Harmony(Mod.Info.ModID);
            _patcher.PatchAll(typeof(IndustrialStoryPatches).Assembly);
        }
    }

    public override void AssetsLoaded(ICoreAPI api)
    {
        // Apparatus recipes are loaded on the server only.
        if (api.Side == EnumAppSide.Server)
            ApparatusRecipeSystem.LoadRecipes(api);
    }

    public override void Dispose()
    {
        // Removes only the patches made under this mod's ID.
        _patcher?.UnpatchAll(Mod.Info.ModID);
        base.Dispose();
    }
}
