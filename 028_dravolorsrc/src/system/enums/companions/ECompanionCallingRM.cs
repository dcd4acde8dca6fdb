/*
 * Lists the companion callings, with no none member, so the default value 0 is Servitor; Warden is
 * 4.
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
    } // Close enum ECompanionCallingRM
} // Close namespace dravolor.src.system.enums.companions
