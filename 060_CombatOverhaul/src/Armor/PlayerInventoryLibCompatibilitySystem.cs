/*
 * Runs early in load order (0.05), registering PlayerInventoryLib slots when assets load and their
 * icons when assets are finalized.
 */
using CombatOverhaul.DamageSystems;
using CombatOverhaul.Utils;
using Vintagestory.API.Common;

namespace CombatOverhaul.Armor;

internal sealed class PlayerInventoryLibCompatibilitySystem : ModSystem
{
    public override double ExecuteOrder() => 0.05;

    public override void AssetsLoaded(ICoreAPI api)
    {
        PlayerInventoryLibCompatibility.RegisterSlots(api);
    }

    public override void AssetsFinalize(ICoreAPI api)
    {
        PlayerInventoryLibCompatibility.RegisterIcons(api);
    }
}
