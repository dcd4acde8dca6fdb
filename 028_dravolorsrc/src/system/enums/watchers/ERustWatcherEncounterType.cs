/*
 * Lists watcher encounter kinds with explicit values, None being 0 and the default.
 */
namespace dravolor.src.system.enums.watchers
{
    public enum ERustWatcherEncounterType
    {
        None = 0,
        DistantWatcher = 1,
        PeripheralWatcher = 2,
        VanishingWatcher = 3,
        ApproachingWatcher = 4,
        CloseWatcher = 5,
    }
}
