/*
 * Lists the two movement orders: Follow 0 as the default and Stay 1.
 */
namespace dravolor.src.system.enums.companions
{
    public enum ECompanionMovementOrder
    {
        Follow, 
        Stay
    } // Close enum ECompanionMovementOrder
} // Close namespace dravolor.src.system.enums.companions
