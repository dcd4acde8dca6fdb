/*
 * Keeps the client API in a static field between StartClientSide and Dispose. PlayPickupAnimal
 * uses it to play the "pickupanimal" animation on the entity with the given id, and does nothing
 * before StartClientSide, after Dispose, or when the id is not an EntityAgent.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace CatchLivestock;
public static class CatchLivestockAnimations
{
    private static ICoreClientAPI? capi;
    private const string PickupAnimalAnimCode = "pickupanimal";

    public static void StartClientSide(ICoreClientAPI capi)
    {
        CatchLivestockAnimations.capi = capi;
    }

    public static void Dispose()
    {
        capi = null;
    }

    public static void PlayPickupAnimal(long entityId)
    {
        if (capi == null) return;
        if (capi.World == null) return;

        Entity entity = capi.World.GetEntityById(entityId);
        if (entity is not EntityAgent agent) return;

        // Stopping before starting restarts the animation if it is already playing.
        agent.AnimManager?.StopAnimation(PickupAnimalAnimCode);
        agent.AnimManager?.StartAnimation(PickupAnimalAnimCode);
    }
}
