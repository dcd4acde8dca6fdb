/*
 * Adds an optional client hotkey (R by default) that asks the server to catch the animal the
 * player is looking at. The client config is loaded when the handler is built, and the key is
 * registered only if EnableCatchHotkey is true. The handler checks for an empty active hand, a
 * living EntityAgent target and the minimum generation before sending the entity id through
 * Network.SendCatchRequest.
 */
using System;
using Vintagestory.API.Client;

namespace CatchLivestock;
public sealed class InputHandler : IDisposable
{
    private const string HotkeyCodeCatch = "catchlivestock-catch";
    private const string HotkeyNameCatch = "Catch Animal";

    private ICoreClientAPI? capi;
    private bool registered;

    public InputHandler(ICoreClientAPI capi)
    {
        this.capi = capi;

        CatchLivestockClientConfig.LoadOrCreateClientConfig(capi);

        // When the hotkey is disabled nothing is registered and registered stays false, so Dispose
        // skips unhooking.
        if (!CatchLivestockClientConfig.Current.EnableCatchHotkey) return;
        if (capi.Input == null) return;

        capi.Input.RegisterHotKey(HotkeyCodeCatch, HotkeyNameCatch, GlKeys.R, HotkeyType.GUIOrOtherControls, shiftPressed: false, ctrlPressed: false, altPressed: false);
        capi.Input.SetHotKeyHandler(HotkeyCodeCatch, OnCatchHotkey);
        registered = true;
    }

    private bool OnCatchHotkey(KeyCombination keyComb)
    {
        if (capi == null) return false;
        // Checked again because Current can be reset or reloaded after registration.
        if (!CatchLivestockClientConfig.Current.EnableCatchHotkey) return false;
        if (capi.World == null) return false;

        var player = capi.World.Player;
        if (player == null) return false;

        var inv = player.InventoryManager;
        var slot = inv?.ActiveHotbarSlot;
        if (slot == null) return false;
        // Catching needs an empty active hotbar slot.
        if (!slot.Empty) return false;

        var selection = player.CurrentEntitySelection;
        if (selection == null) return false;

        var entity = selection.Entity;
        if (entity == null) return false;
        if (!entity.Alive) return false;

        if (entity is not Vintagestory.API.Common.EntityAgent animal) return false;

        // A missing "generation" reads as 0. With the default minimum of 1, an animal at
        // generation 0 is refused, since 0 < 1.
        int generation = animal.WatchedAttributes.GetAsInt("generation", 0);
        if (generation < CatchLivestockConfig.Current.MinGenerationToCatch) return false;

        Network.SendCatchRequest(capi, entity.EntityId);
        // Returning true marks the key press as handled. Each false return lets it pass on.
        return true;
    }

    private static bool EmptyHotkeyHandler(KeyCombination keyComb)
    {
        return false;
    }

    public void Dispose()
    {
        if (capi != null && registered && capi.Input != null)
        {
            // The hotkey stays registered, so its handler is swapped for one that always returns
            // false instead of being removed.
            capi.Input.SetHotKeyHandler(HotkeyCodeCatch, EmptyHotkeyHandler);
        }

        capi = null;
        registered = false;
    }
}
