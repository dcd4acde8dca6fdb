/*
 * Applies this assembly's Harmony patches under the id "coinage" at start and removes them on
 * dispose; the Patched flag stops a second patching pass and skips unpatching when nothing was
 * applied.
 */
using HarmonyLib;
using Vintagestory.API.Common;

namespace Coinage.Systems;

/// <summary>
/// Handles Harmony patching for the Coinage mod.
/// </summary>
internal class CoinagePatchSystem : ModSystem
{
    private bool Patched;
    private Harmony? _harmonyInstance;

    public override bool ShouldLoad(EnumAppSide forSide) => true;

    public override void Start(ICoreAPI api)
    {
        base.Start(api);
        PatchMethods(api);
    }

    private void PatchMethods(ICoreAPI api)
    {
        if (!Patched)
        {
            _harmonyInstance ??= new Harmony("coinage");
            _harmonyInstance.PatchAll();
            _harmonyInstance.GetPatchedMethods();
            Patched = true;
        }
    }
    public override void Dispose()
    {
        base.Dispose();

        if (Patched)
        {
            // Passing the id removes only patches registered as "coinage", leaving other mods'
            // patches in place.
            _harmonyInstance?.UnpatchAll("coinage");
            _harmonyInstance = null;
            Patched = false;
        }
    }
}
