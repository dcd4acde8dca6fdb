/*
 * Lists anomaly kinds with fixed values; None is 0, the default.
 */
namespace dravolor.src.system.enums.watchers
{
    public enum ERustAnomalyType
    {
        None = 0,
        FootstepMimic = 1,
        OneTimeStep = 2,
    }
}
