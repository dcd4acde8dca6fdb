using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace shipwright;

/// <summary>
/// Registers the boat entity class and, on the client, applies the storage dialog's range patch.
/// </summary>
public class ShipwrightModSystem : ModSystem
{
    public const string HarmonyId = "shipwright";
    private Harmony harmony;

    public override void Start(ICoreAPI api)
    {
        api.RegisterEntity("EntityShipwrightBoat", typeof(EntityShipwrightBoat));
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        harmony = new Harmony(HarmonyId);
        harmony.PatchAll(typeof(ShipwrightModSystem).Assembly);
    }

    public override void Dispose()
    {
        harmony?.UnpatchAll(HarmonyId);
    }
}
