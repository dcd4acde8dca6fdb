/*
 * Makes the legacy mod ids "combatoverhaul" and "overhaullib" resolve to installed replacement
 * mods and loads extra asset files from compatibility folders. When Alchemy is present, it also
 * gives players Alchemy's potion effect behavior before potions are processed.
 * LegacyModIdAliasPatches adds Harmony postfixes to the mod loader's lookup methods and to both
 * asset origin types. Each GetAssets postfix scans compatibility/<legacy id>/<category> folders
 * and appends new assets whose locations are not already listed. AlchemyCompatibilityPatches finds
 * Alchemy types by name through reflection and adds a prefix that runs on the server before potion
 * effects are processed, with Patch and Unpatch keyed by a Harmony id.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.Common;

namespace CombatOverhaul.Integration;

internal static class LegacyModIdAliasPatches
{
    /// <summary>
    /// Owner id for every patch this class adds, so Unpatch removes only these postfixes and leaves
    /// other Harmony patches on the same methods in place.
    /// </summary>
    private const string HarmonyId = "OverhaulLib:LegacyModIdAliases";

    /// <summary>
    /// Order matters: aliases under "combatoverhaul" are added first, so when both folders hold a
    /// file at the same relative path, the duplicate check in TryCreateCompatibilityAsset keeps the
    /// "combatoverhaul" copy.
    /// </summary>
    private static readonly string[] LegacyCompatibilityModIds = ["combatoverhaul", "overhaullib"];
    /// <summary>
    /// Accessor for FolderOrigin's private _fileLookup map from asset location to file on disk;
    /// alias assets are written into it so later lookups by location find their file.
    /// </summary>
    private static readonly AccessTools.FieldRef<FolderOrigin, Dictionary<AssetLocation, string>> FolderOriginLookup =
        AccessTools.FieldRefAccess<FolderOrigin, Dictionary<AssetLocation, string>>("_fileLookup");
    /// <summary>
    /// Guards Patch and Unpatch so repeated calls neither add duplicate postfixes nor unpatch
    /// twice.
    /// </summary>
    private static bool _patched;

    public static void Patch()
    {
        if (_patched) return;
        _patched = true;

        Harmony harmony = new(HarmonyId);
        harmony.Patch(
            AccessTools.Method(typeof(ModLoader), nameof(ModLoader.GetMod)),
            postfix: new HarmonyMethod(typeof(LegacyModIdAliasPatches), nameof(GetModPostfix)));
        harmony.Patch(
            AccessTools.Method(typeof(ModLoader), nameof(ModLoader.IsModEnabled)),
            postfix: new HarmonyMethod(typeof(LegacyModIdAliasPatches), nameof(IsModEnabledPostfix)));
        harmony.Patch(
            AccessTools.Method(typeof(FolderOrigin), nameof(FolderOrigin.GetAssets), [typeof(AssetCategory), typeof(bool)]),
            postfix: new HarmonyMethod(typeof(LegacyModIdAliasPatches), nameof(FolderOriginGetAssetsPostfix)));
        harmony.Patch(
            AccessTools.Method(typeof(PathOrigin), nameof(PathOrigin.GetAssets), [typeof(AssetCategory), typeof(bool)]),
            postfix: new HarmonyMethod(typeof(LegacyModIdAliasPatches), nameof(PathOriginGetAssetsPostfix)));
    }

    public static void Unpatch()
    {
        if (!_patched) return;
        _patched = false;

        Harmony harmony = new(HarmonyId);
        harmony.Unpatch(AccessTools.Method(typeof(ModLoader), nameof(ModLoader.GetMod)), HarmonyPatchType.Postfix, HarmonyId);
        harmony.Unpatch(AccessTools.Method(typeof(ModLoader), nameof(ModLoader.IsModEnabled)), HarmonyPatchType.Postfix, HarmonyId);
        harmony.Unpatch(AccessTools.Method(typeof(FolderOrigin), nameof(FolderOrigin.GetAssets), [typeof(AssetCategory), typeof(bool)]), HarmonyPatchType.Postfix, HarmonyId);
        harmony.Unpatch(AccessTools.Method(typeof(PathOrigin), nameof(PathOrigin.GetAssets), [typeof(AssetCategory), typeof(bool)]), HarmonyPatchType.Postfix, HarmonyId);
    }

    private static void GetModPostfix(ModLoader __instance, string modID, ref Mod? __result)
    {
        // A real mod with the requested id always wins; aliases are tried only when the loader
        // found nothing.
        if (__result != null) return;

        // The nested GetMod calls pass through this postfix again, but their ids fall to the
        // default arm and yield null, so resolution stops after one level. Example:
        // "combatoverhaul" with no fork installed returns the "overhaulliblegacycompat" mod if
        // that is loaded.
        __result = modID switch
        {
            "combatoverhaul" => __instance.GetMod("combatoverhaulfork") ?? __instance.GetMod("overhaulliblegacycompat"),
            "overhaullib" => __instance.GetMod("overhaulliblegacycompat"),
            _ => null
        };
    }

    private static void IsModEnabledPostfix(ModLoader __instance, string modID, ref bool __result)
    {
        if (__result) return;

        bool isLegacyAlias = modID is "combatoverhaul" or "overhaullib";
        // GetMod here runs through GetModPostfix, so an alias counts as enabled whenever its
        // replacement mod is found; e.g. IsModEnabled("overhaullib") becomes true when
        // "overhaulliblegacycompat" is loaded. Other ids keep their false result.
        __result = isLegacyAlias && __instance.GetMod(modID) != null;
    }

    private static void FolderOriginGetAssetsPostfix(FolderOrigin __instance, AssetCategory Category, bool shouldLoad, ref List<IAsset> __result)
    {
        // Runs after the original scan, so regular assets are already in __result and take
        // precedence over compatibility files with the same location.
        foreach (string legacyModId in LegacyCompatibilityModIds)
        {
            AddFolderCompatibilityAssets(__instance, Category, shouldLoad, __result, legacyModId);
        }
    }

    private static void PathOriginGetAssetsPostfix(PathOrigin __instance, AssetCategory Category, bool shouldLoad, ref List<IAsset> __result)
    {
        foreach (string legacyModId in LegacyCompatibilityModIds)
        {
            AddPathCompatibilityAssets(__instance, Category, shouldLoad, __result, legacyModId);
        }
    }

    private static void AddFolderCompatibilityAssets(
        FolderOrigin origin,
        AssetCategory category,
        bool shouldLoad,
        List<IAsset> assets,
        string legacyModId)
    {
        string originPath = origin.OriginPath;
        // A folder origin may point at a missing directory; nothing is added then.
        if (!Directory.Exists(originPath)) return;

        Dictionary<AssetLocation, string> fileLookup = FolderOriginLookup(origin);
        // Each direct subfolder of the origin is treated as an asset domain, named by its
        // lowercased folder name.
        foreach (string domainPath in Directory.GetDirectories(originPath))
        {
            string domain = Path.GetFileName(domainPath).ToLowerInvariant();
            // Example: domain folder "Game", legacy id "overhaullib" and category code "patches"
            // give Game/compatibility/overhaullib/patches.
            string compatibilityPath = Path.Combine(domainPath, "compatibility", legacyModId, category.Code);
            if (!Directory.Exists(compatibilityPath)) continue;

            foreach (string filePath in Directory.EnumerateFiles(compatibilityPath, "*", SearchOption.AllDirectories))
            {
                if (!TryCreateCompatibilityAsset(origin, category, shouldLoad, assets, domain, compatibilityPath, filePath, out Asset alias)) continue;

                // Registering the path lets the origin resolve the alias back to this file when
                // its data is loaded by location.
                fileLookup[alias.Location] = filePath;
                alias.FilePath = filePath;
                assets.Add(alias);
            }
        }
    }

    private static void AddPathCompatibilityAssets(
        PathOrigin origin,
        AssetCategory category,
        bool shouldLoad,
        List<IAsset> assets,
        string legacyModId)
    {
        // A path origin serves a single domain rooted at its OriginPath, so only one compatibility
        // folder is checked and origin.Domain supplies the domain.
        string compatibilityPath = Path.Combine(origin.OriginPath, "compatibility", legacyModId, category.Code);
        if (!Directory.Exists(compatibilityPath)) return;

        foreach (string filePath in Directory.EnumerateFiles(compatibilityPath, "*", SearchOption.AllDirectories))
        {
            if (!TryCreateCompatibilityAsset(origin, category, shouldLoad, assets, origin.Domain, compatibilityPath, filePath, out Asset alias)) continue;

            string relativePath = Path.GetRelativePath(compatibilityPath, filePath).Replace(Path.DirectorySeparatorChar, '/');
            // Stored relative to the origin root with forward slashes, e.g.
            // compatibility/overhaullib/patches/sub/File.json; unlike the asset location, this
            // path keeps its original casing.
            alias.FilePath = $"compatibility/{legacyModId}/{category.Code}/{relativePath}";
            assets.Add(alias);
        }
    }

    private static bool TryCreateCompatibilityAsset(
        IAssetOrigin origin,
        AssetCategory category,
        bool shouldLoad,
        List<IAsset> assets,
        string domain,
        string categoryPath,
        string filePath,
        out Asset asset)
    {
        // The out value stays null whenever false is returned, and callers skip the file then.
        asset = null;

        FileInfo fileInfo = new(filePath);
        // Skips thumbs.db, .psd files and any name starting with a dot.
        if (fileInfo.Name.Equals("thumbs.db", StringComparison.InvariantCultureIgnoreCase) ||
            fileInfo.Name.EndsWith(".psd", StringComparison.OrdinalIgnoreCase) ||
            fileInfo.Name.StartsWith('.'))
        {
            return false;
        }

        string relativePath = GetRelativeAssetPath(categoryPath, filePath);
        AssetLocation location = new(domain, category.Code + "/" + relativePath);
        // Any existing asset with this location, from the original scan or an earlier legacy id,
        // blocks the alias. The check scans the whole list for every file.
        if (assets.Any(existing => existing.Location.Equals(location))) return false;

        // Bytes are read only when the caller asked to load; otherwise the asset carries a null
        // data array.
        asset = new(shouldLoad ? File.ReadAllBytes(filePath) : null, location, origin);
        return true;
    }

    private static string GetRelativeAssetPath(string basePath, string filePath)
    {
        // Forward slashes and lowercase make locations match regardless of platform separator or
        // file name casing.
        return Path.GetRelativePath(basePath, filePath).Replace(Path.DirectorySeparatorChar, '/').ToLowerInvariant();
    }
}

/// <summary>
/// Alchemy types are looked up by full name at runtime, so this class references none of them
/// directly.
/// </summary>
internal static class AlchemyCompatibilityPatches
{
    private const string ModId = "alchemy";
    private const string PotionBehaviorPropertyName = "potionEffects";

    /// <summary>
    /// Set on every Patch call, even when Alchemy is not enabled; the prefix reads it to check the
    /// side and to log.
    /// </summary>
    private static ICoreAPI? _api;
    private static Type? _potionEffectBehaviorType;
    private static ConstructorInfo? _potionEffectBehaviorConstructor;

    public static void Patch(string harmonyId, ICoreAPI api)
    {
        _api = api;

        if (!api.ModLoader.IsModEnabled(ModId))
        {
            return;
        }

        Type? potionConsumableLogicType = AccessTools.TypeByName("Alchemy.Utility.PotionConsumableLogic");
        _potionEffectBehaviorType = AccessTools.TypeByName("Alchemy.Behavior.EntityBehaviorPotionEffect");
        _potionEffectBehaviorConstructor = _potionEffectBehaviorType?.GetConstructor([typeof(Entity)]);
        MethodInfo? targetMethod = potionConsumableLogicType?.GetMethod(
            "TryProcessPotionEffects",
            BindingFlags.Public | BindingFlags.Static);
        MethodInfo? prefix = AccessTools.Method(
            typeof(AlchemyCompatibilityPatches),
            nameof(EnsurePotionEffectBehavior_Prefix));

        // If any reflected piece is missing, a warning is logged and nothing is patched, leaving
        // Alchemy's method unchanged.
        if (targetMethod == null || _potionEffectBehaviorType == null || _potionEffectBehaviorConstructor == null || prefix == null)
        {
            api.Logger.Warning("[OverhaullibLegacyCompat] Alchemy is loaded, but potion effect compatibility could not be patched.");
            return;
        }

        new Harmony(harmonyId).Patch(targetMethod, prefix: new HarmonyMethod(prefix));
        api.Logger.Notification("[OverhaullibLegacyCompat] Patched Alchemy potion drinking fallback.");
    }

    public static void Unpatch(string harmonyId, ICoreAPI api)
    {
        if (!api.ModLoader.IsModEnabled(ModId))
        {
            return;
        }

        Type? potionConsumableLogicType = AccessTools.TypeByName("Alchemy.Utility.PotionConsumableLogic");
        MethodInfo? targetMethod = potionConsumableLogicType?.GetMethod(
            "TryProcessPotionEffects",
            BindingFlags.Public | BindingFlags.Static);

        if (targetMethod == null)
        {
            return;
        }

        // Removes only the prefixes owned by harmonyId from TryProcessPotionEffects.
        new Harmony(harmonyId).Unpatch(
            targetMethod,
            type: HarmonyPatchType.Prefix,
            harmonyID: harmonyId);
    }

    /// <summary>
    /// Harmony binds byEntity by name to the patched method's argument of that name. Because the
    /// prefix returns void, the original method always runs after it.
    /// </summary>
    private static void EnsurePotionEffectBehavior_Prefix(EntityAgent byEntity)
    {
        // Only server-side player entities get the behavior; clients and other agents pass through
        // unchanged.
        if (_api?.Side != EnumAppSide.Server || byEntity is not EntityPlayer entityPlayer)
        {
            return;
        }

        // HasBehavior checks by the behavior's code name, so an existing behavior is never added a
        // second time.
        if (entityPlayer.HasBehavior(PotionBehaviorPropertyName) || _potionEffectBehaviorConstructor == null)
        {
            return;
        }

        try
        {
            // Built through the EntityBehaviorPotionEffect(Entity) constructor found in Patch.
            EntityBehavior? behavior = _potionEffectBehaviorConstructor.Invoke([entityPlayer]) as EntityBehavior;
            if (behavior == null)
            {
                return;
            }

            entityPlayer.AddBehavior(behavior);
            _api.Logger.Notification(
                "[OverhaullibLegacyCompat] Added missing Alchemy potion effect behavior to player {0}.",
                entityPlayer.Player?.PlayerName ?? entityPlayer.PlayerUID);
        }
        catch (Exception exception)
        {
            // The exception is logged and not rethrown, so potion processing still goes ahead.
            _api.Logger.Warning(
                "[OverhaullibLegacyCompat] Failed to add missing Alchemy potion effect behavior: {0}",
                exception);
        }
    }
}
