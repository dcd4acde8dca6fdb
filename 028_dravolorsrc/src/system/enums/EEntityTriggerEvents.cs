/*
 * Names the entity trigger events. none is 0, and the three real events take 1 to 3.
 */
namespace dravolor.src.system.enums
{
    public enum EEntityTriggerEvents
    {
        none,
        ravagerexplosion,
        hollowabilitybreakDoor,
        unstableabilitydetonate,
    } // Close enum EEntityTriggerEvents
} // Close namespace dravolor.src.system.enums
