/*
 * Lists the marker shapes, with no none member, so Wireframe is 0 and the default; Chest is 5.
 */
namespace dravolor.src.system.enums.spells
{
    public enum ESpecialMarkerType
    {
        Wireframe,
        Circle,
        Square,
        Star,
        House,
        Chest,
    } // Close enum ESpecialMarkerType
} // Close namespace dravolor.src.system.enums.spells
