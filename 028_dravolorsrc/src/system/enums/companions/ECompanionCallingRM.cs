/*
 * Lists the companion callings; the default value 0 is Servitor, Warden is 4, and None (5) stands
 * for a companion without a calling.
 */
namespace dravolor.src.system.enums.companions
{
    public enum ECompanionCallingRM
    {
        Servitor,
        Warrior,
        Mage,
        Cleric,
        Warden,
        None,
    } // Close enum ECompanionCallingRM
} // Close namespace dravolor.src.system.enums.companions
