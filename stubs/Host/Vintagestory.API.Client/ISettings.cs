// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>The client's own settings, by type.</summary>
    public interface ISettings
    {
        ISettingsClass<int> Int { get; }
        ISettingsClass<string> String { get; }
        ISettingsClass<bool> Bool { get; }
        ISettingsClass<float> Float { get; }
    }

    public interface ISettingsClass<T>
    {
        T Get(string key, T defaultValue = default);
        void Set(string key, T value, bool shouldTriggerWatchers);
        T this[string key] { get; set; }
        bool Exists(string key);
    }
}
