/*
 * The tier part of an item code, appended to its stem ("essenceash" + "tier1").
 */
namespace dravolor.src.system.enums
{
    public enum EDravoLorTiers
    {
        tier1
    }
}
