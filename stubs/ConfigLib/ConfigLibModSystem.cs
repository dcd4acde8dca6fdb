// Replaces the outside settings library ConfigLib: its mod system, which loads each mod's settings and tells of changed ones.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;

namespace ConfigLib
{
    public delegate void ConfigSettingChangeDelegate(string domain, IConfig config, ISetting setting);

    /// <summary>
    /// A mod takes part by shipping the asset config/configlib.json ({"file": "its config file name"}); its settings are the
    /// top-level values of that file in the ModConfig folder. The configs are loaded once all assets are in.
    /// </summary>
    public class ConfigLibModSystem : ModSystem
    {
        readonly Dictionary<string, Config> configs = new Dictionary<string, Config>();
        ICoreAPI api;

        public event ConfigSettingChangeDelegate SettingChanged;
        public event Action ConfigsLoaded;

        public override void AssetsFinalize(ICoreAPI api)
        {
            this.api = api;
            foreach (var asset in api.Assets.GetMany("config/configlib.json"))
            {
                string file = (string)JObject.Parse(asset.ToText())["file"];
                if (file == null) continue;
                var values = api.LoadModConfig(file)?.Token as JObject ?? new JObject();
                configs[asset.Location.Domain] = new Config(asset.Location.Domain, file, values.Properties().Select(p => new ConfigSetting(p.Name, p.Value)));
            }
            ConfigsLoaded?.Invoke();
            // The settings screen lists the mods known now; a mod registered later is missing from it until it is made anew.
            if (api.Side == EnumAppSide.Client) _guiManager = new GuiManager(new HashSet<string>(configs.Keys.Concat(customConfigs.Keys).Concat(managedConfigs.Keys)));
        }

        class GuiManager
        {
            readonly ConfigWindow _configWindow;
            public GuiManager(HashSet<string> mods) { _configWindow = new ConfigWindow(mods); }
            public IReadOnlyCollection<string> Mods => _configWindow.Mods;
        }

        class ConfigWindow
        {
            readonly HashSet<string> _mods;
            public ConfigWindow(HashSet<string> mods) { _mods = mods; }
            public IReadOnlyCollection<string> Mods => _mods;
        }

        GuiManager _guiManager;

        /// <summary>The mods the settings screen lists (none before the client's configs are loaded).</summary>
        public IReadOnlyCollection<string> ScreenMods => _guiManager?.Mods ?? new string[0];

        class ManagedConfig
        {
            public object Config;
            public string File;
            public Action Save;
            public Action<string> OnChange;
        }

        readonly Dictionary<string, ManagedConfig> managedConfigs = new Dictionary<string, ManagedConfig>();

        /// <summary>A mod whose settings object the screen edits in place: an edit sets the property, saves the object (by saveConfig, else to its file) and tells onChange the setting's name. onRead is kept for the screen's reads; the stand-in reads the object directly.</summary>
        public void RegisterCustomManagedConfig(string domain, object config, string filename, Action saveConfig, Action<string> onChange, Action onRead)
        {
            managedConfigs[domain] = new ManagedConfig { Config = config, File = filename, Save = saveConfig, OnChange = onChange };
        }

        readonly Dictionary<string, Action<string, ControlButtons>> customConfigs = new Dictionary<string, Action<string, ControlButtons>>();

        /// <summary>A page the mod draws itself: the settings screen calls it each frame with the page id and the buttons pressed.</summary>
        public void RegisterCustomConfig(string domain, Action<string, ControlButtons> drawDelegate) => customConfigs[domain] = drawDelegate;

        public IEnumerable<string> CustomConfigs => customConfigs.Keys;

        /// <summary>What the settings screen does for a custom page in a frame; false when no page has that name.</summary>
        public bool DrawCustomConfig(string domain, ControlButtons buttons)
        {
            if (!customConfigs.TryGetValue(domain, out var draw)) return false;
            draw(domain, buttons ?? new ControlButtons());
            return true;
        }

        /// <summary>The config of a mod, by its domain or by its config file name; null when the mod has none.</summary>
        public IConfig GetConfig(string domain)
        {
            if (configs.TryGetValue(domain, out var config)) return config;
            return configs.Values.FirstOrDefault(c => string.Equals(c.File, domain, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>What the settings screen does on an edit: sets the value, writes the config file and tells the subscribers.</summary>
        public bool SetSetting(string domain, string code, object value)
        {
            if (managedConfigs.TryGetValue(domain, out var managed))
            {
                var property = managed.Config.GetType().GetProperty(code, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                if (property == null || !property.CanWrite) return false;
                property.SetValue(managed.Config, value == null ? null : JToken.FromObject(value).ToObject(property.PropertyType));
                if (managed.Save != null) managed.Save();
                else api?.StoreModConfig(managed.Config, managed.File);
                managed.OnChange?.Invoke(property.Name);
                return true;
            }
            if (!configs.TryGetValue(domain, out var config) || !config.Settings.TryGetValue(code, out var setting)) return false;
            setting.Value = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            api?.StoreModConfig(new JObject(config.Settings.Values.Select(s => new JProperty(s.Code, s.Value))), config.File);
            SettingChanged?.Invoke(domain, config, setting);
            return true;
        }
    }
}
