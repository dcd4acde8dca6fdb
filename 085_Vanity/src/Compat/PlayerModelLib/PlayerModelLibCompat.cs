/*
 * Hooks into PlayerModelLib by patching its skin behavior's hidden-element removal and by
 * subscribing to its event that fires before each wearable is tesselated. Slots the client does
 * not render are then skipped when worn items are added to the model.
 */
namespace Vanity.Compat.PlayerModelLib;

using global::PlayerModelLib;
using HarmonyLib;
using Vanity.Patch.PlayerModelLib;
using Vintagestory.API.Common;

internal sealed class PlayerModelLibCompat : IModCompat
{
    public static string ModId => "playermodellib";

    public void Apply(Harmony harmony)
    {
        PlayerSkinBehaviorPatch.Apply(harmony);
        WearablesTesselatorBehavior.BeforeWearableTesselated += BeforeWearableTesselated;
    }

    private void BeforeWearableTesselated(WearablesTesselatorBehavior behavior, IInventory inventory, ref ItemSlot slot, ref Shape entityShape, ref string[] willDeleteElements, ref bool skipSlot)
    {
        // The OR-assignment keeps a skip that another handler has already requested, so this
        // handler can add a skip but never clear one.
        skipSlot |= !VanitySystem.Client.ShouldRenderSlot(behavior.entity, slot);
    }
}
