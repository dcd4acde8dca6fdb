using Vintagestory.API.Common;
using HarmonyLib;
using SomeGoldenHomies.patches;
namespace SomeGoldenHomies;

/// <summary>
/// Mod entry point; runs on both server and client and applies only the bee particle patch
/// category.
/// </summary>
public class SomeGoldenHomiesModSystem : ModSystem
{
    private Harmony _harmony;

    // Called on server and client
    // Useful for registering block/entity/item classes on both sides
    public override void Start(ICoreAPI api)
    {
        // Skips patching when patches under this mod ID already exist, so a second Start call
        // cannot apply every prefix twice.
        if (Harmony.HasAnyPatches(this.Mod.Info.ModID))
        {
            return;
        }

        this._harmony = new Harmony(this.Mod.Info.ModID);
        _harmony.PatchCategory($"{this.Mod.Info.ModID}:BeeParticles");
    }
}
