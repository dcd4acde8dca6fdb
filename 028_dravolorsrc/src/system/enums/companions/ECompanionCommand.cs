/*
 * Lists the companion commands with explicit values 0 to 7. Passive, Defensive and Aggressive here
 * are 2 to 4, two above the same names in ECompanionCombatStance.
 */
namespace dravolor.src.system.enums.companions
{
    public enum ECompanionCommand
    {
        Follow = 0,
        Stay = 1,
        Passive = 2,
        Defensive = 3,
        Aggressive = 4,
        Attack = 5,
        BackOff = 6,
        Dismiss = 7
    } // Close enum ECompanionCommand
} // Close namespace dravolor.src.system.enums.companions
