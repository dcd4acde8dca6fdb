/*
 * Names entity trigger events; none is 0, so an unset field reads as none.
 */
namespace dravolor.src.system.enums
{
    public enum EEntityTriggerEvents
    {
        none,
        ravagerexplosion,
        hollowabilitybreakDoor,
        unstableabilitydetonate
    }
}
