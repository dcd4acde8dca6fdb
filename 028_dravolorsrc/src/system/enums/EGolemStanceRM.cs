/*
 * Lists the golem stances, with None at 0 as the default, then the four work stances from Farming
 * 1 to Mining 4.
 */
namespace dravolor.src.system.enums
{
    public enum EGolemStanceRM
    {
        None,
        Farming,
        Gathering,
        Woodcutting,
        Mining,
    } // Close enum EGolemStanceRM
} // Close namespace dravolor.src.system.enums
