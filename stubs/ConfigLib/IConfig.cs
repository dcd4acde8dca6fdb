// Replaces the outside settings library ConfigLib: one mod's config and its settings.
using System.Collections.Generic;
using System.Linq;

namespace ConfigLib
{
    public interface IConfig
    {
        /// <summary>Writes every setting's value into the field or property of the same name on target.</summary>
        void AssignSettingsValues(object target);
    }

    public class Config : IConfig
    {
        public readonly string Domain;
        public readonly string File;
        public readonly Dictionary<string, ConfigSetting> Settings;

        public Config(string domain, string file, IEnumerable<ConfigSetting> settings)
        {
            Domain = domain;
            File = file;
            Settings = settings.ToDictionary(s => s.Code);
        }

        public void AssignSettingsValues(object target)
        {
            foreach (var setting in Settings.Values) setting.AssignSettingValue(target);
        }
    }
}
