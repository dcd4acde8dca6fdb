/*
 * Lists the combat stances with explicit values, from Passive 0 through Aggressive 2, so Passive
 * is also the default.
 */
namespace dravolor.src.system.enums.companions
{
    public enum ECompanionCombatStance
    {
        Passive = 0,
        Defensive = 1,
        Aggressive = 2
    } // Close enum ECompanionCombatStance
} // Close namespace dravolor.src.system.enums.companions
