using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace IndustrialStory;

public class IndustrialStoryPatches : ModSystem
{
    /// <summary>
    /// A single instance per mod system, so patches are applied only once even if Start runs more
    /// than once.
    /// </summary>
    private Harmony _patcher;
    public static ICoreServerAPI _api;

    public override void StartServerSide(ICoreServerAPI api) => _api = api;

    public override void Start(ICoreAPI api)
    {
        base.Start(api);

        if (_patcher == null)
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
