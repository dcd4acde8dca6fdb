using CombatOverhaul.Armor;
using CombatOverhaul.Integration;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.Common;

namespace CombatOverhaul;

/// <summary>
/// Main system: reads the settings (ModConfig/combatoverhaul.json), makes the armour inventory the
/// character inventory while the armour system is on (and PlayerInventoryLib does not own it), and applies the compatibility
/// patches: legacy mod ids and asset folders, PlayerInventoryLib slot fitting, and (server) the
/// Alchemy potion fix.
/// </summary>
public class CombatOverhaulSystem : ModSystem
{
    public const string HarmonyId = "combatoverhaul";
    public const string ConfigFile = "combatoverhaul.json";

    public class Settings
    {
        public bool ArmorSystemEnabled = true;
        public bool ExtendedCharacterInventory = true;
    }

    public Settings Config { get; private set; } = new();

    public static bool IsCombatOverhaulArmorSystemEnabled(ICoreAPI api) => api.ModLoader.GetModSystem<CombatOverhaulSystem>()?.Config.ArmorSystemEnabled ?? false;

    public static bool ShouldUseExtendedCharacterInventory(ICoreAPI api) => api.ModLoader.GetModSystem<CombatOverhaulSystem>()?.Config.ExtendedCharacterInventory ?? false;

    private ICoreAPI? _api;

    public override double ExecuteOrder() => 0;

    public override void StartPre(ICoreAPI api)
    {
        _api = api;
        Config = api.LoadModConfig<Settings>(ConfigFile) ?? new Settings();
        if (api.Side == EnumAppSide.Server) api.StoreModConfig(Config, ConfigFile);
    }

    public override void Start(ICoreAPI api)
    {
        // With the armour system on, the player's character inventory is the armour inventory, unless PlayerInventoryLib owns it.
        if (Config.ArmorSystemEnabled && !PlayerInventoryLibCompatibility.ShouldLetPlayerInventoryLibOwnInventories(api)) (api.ClassRegistry as ClassRegistry)?.RegisterInventoryClass(ArmorInventory.InventoryClassName, typeof(ArmorInventory));
        LegacyModIdAliasPatches.Patch();
        if (!Harmony.HasAnyPatches(HarmonyId)) PlayerInventoryLibCompatibility.Patch(HarmonyId, api);
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        AlchemyCompatibilityPatches.Patch(HarmonyId, api);
    }

    public override void Dispose()
    {
        LegacyModIdAliasPatches.Unpatch();
        PlayerInventoryLibCompatibility.Unpatch(HarmonyId);
        if (_api?.Side == EnumAppSide.Server) AlchemyCompatibilityPatches.Unpatch(HarmonyId, _api);
    }
}
