using System;
using System.Collections.Generic;
using System.Reflection;
using AdAstra.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace AdAstra.Compat;

/// <summary>
/// Conditional integration with ConfigLib.
/// When present, ConfigLib owns the in-game settings UI for our config, and disk hot-reload
/// is suspended through ConfigLoader.ExternallyManaged.
/// </summary>
public static class ConfigLibCompat
{
    /// <summary>
    /// Non-null only after registration succeeded; IsAvailable and ExternallyManaged are set
    /// together.
    /// </summary>
    private static object configLibSystem;

    public static bool IsAvailable => configLibSystem != null;

    public static void TryInit(ICoreClientAPI capi, Action onSettingChanged)
    {
        try
        {
            // Looked up by type name and reached through reflection, so the mod has no
            // compile-time dependency on ConfigLib.
            var configLibMod = capi.ModLoader.GetModSystem("ConfigLib.ConfigLibModSystem");
            if (configLibMod == null) return; // ConfigLib not loaded - not an error

            var method = configLibMod.GetType().GetMethod("RegisterCustomManagedConfig",
                BindingFlags.Public | BindingFlags.Instance);

            if (method == null)
            {
                capi.Logger.Warning("[AdAstra] ConfigLib found but RegisterCustomManagedConfig not available — compat skipped.");
                return;
            }

            // ConfigLib passes the changed setting's name; it is dropped since the callback only
            // needs to know something changed.
            Action<string> onChange = _ => onSettingChanged?.Invoke();

            // Argument order must match ConfigLib's RegisterCustomManagedConfig signature; the
            // live Config instance is passed so in-game edits mutate it directly.
            method.Invoke(configLibMod, new object[] {
                "adastra",
                ConfigLoader.Config,
                "adastra.json",
                /*saveConfig*/   null,
                /*onChange*/     onChange,
                /*onRead*/       null
            });

            configLibSystem = configLibMod;
            // Set only after a successful registration; if Invoke throws, disk hot reload stays
            // active.
            ConfigLoader.ExternallyManaged = true;

            // ConfigLib's GUI caches its mod list in _configWindow._mods (only refreshed
            // when the GUI is recreated). Force-inject our domain so the UI shows us even if
            // ConfigLib built that list before this registration.
            TryInjectIntoUI(capi, configLibMod, "adastra");

            capi.Logger.Notification("[AdAstra] ConfigLib integration active — in-game settings menu wired up.");
        }
        catch (Exception e)
        {
            capi.Logger.Warning("[AdAstra] ConfigLib init failed: {0}", e.Message);
        }
    }

    /// <summary>
    /// Reaches private ConfigLib fields by name; any rename makes this a no-op or a logged warning,
    /// never a crash.
    /// </summary>
    private static void TryInjectIntoUI(ICoreClientAPI capi, global::Vintagestory.API.Common.ModSystem configLibMod, string domain)
    {
        try
        {
            var guiManager = configLibMod.GetType().GetField("_guiManager", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(configLibMod);
            if (guiManager == null)
            {
                 capi.Logger.Warning("[AdAstra] ConfigLib GUI manager not yet created — UI listbox may miss us until next ConfigLib reload.");
                 return;
            }

            var configWindow = guiManager.GetType().GetField("_configWindow", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(guiManager);
            if (configWindow == null) return;

            var modsField = configWindow.GetType().GetField("_mods", BindingFlags.NonPublic | BindingFlags.Instance);
            if (modsField?.GetValue(configWindow) is HashSet<string> mods)
            {
                // Adding to a HashSet is idempotent, so repeated init does not duplicate the
                // entry.
                mods.Add(domain);
                 capi.Logger.VerboseDebug("[AdAstra] Injected '{0}' into ConfigLib UI mod list.", domain);
            }
        }
        catch (Exception e)
        {
             capi.Logger.Warning("[AdAstra] Could not inject into ConfigLib UI: {0}. Settings registered but may not appear in the listbox until ConfigLib reload.", e.Message);
        }
    }

    /// <summary>Call in mod system Dispose to clear state.</summary>
    public static void Clear()
    {
        configLibSystem = null;
        ConfigLoader.ExternallyManaged = false;
    }
}
