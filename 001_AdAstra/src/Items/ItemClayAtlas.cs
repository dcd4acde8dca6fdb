/*
 * Atlas tier with named entries, holding up to six stars and two constellations counted
 * separately, with no copying.
 */
namespace AdAstra.Items;

public class ItemClayAtlas : ItemAtlasBase
{
    protected override int MaxStars => 6;
    protected override int MaxConstellations => 2;
    protected override int MaxTotal => int.MaxValue;
    protected override bool ShowNames => true;
    protected override bool CanCopy => false;
}
