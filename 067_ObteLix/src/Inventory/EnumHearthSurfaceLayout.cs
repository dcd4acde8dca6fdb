/*
 * Lists hearth surface layouts: empty, filled quadrants, or one centrepiece.
 */
namespace ObteLix.Inventory
{
    public enum EnumHearthSurfaceLayout
    {
        Empty,
        QuadrantFill,
        Centrepiece
    }
}
