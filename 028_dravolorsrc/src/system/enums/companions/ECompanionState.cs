/*
 * Lists the companion states with implicit values, from Idle 0 as the default through Dead 7, so
 * Dismissed 6 and Dead 7 are the two highest values.
 */
namespace dravolor.src.system.enums.companions
{
    public enum ECompanionState
    {
        Idle, 
        Following, 
        Staying, 
        MovingToTarget, 
        Attacking, 
        Returning, 
        Dismissed, 
        Dead
    } // Close enum ECompanionState
} // Close namespace dravolor.src.system.enums.companions
