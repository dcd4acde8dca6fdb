/*
 * Atlas tier with named entries, holding up to twelve stars and four constellations counted
 * separately, with atlas copying allowed.
 */
namespace AdAstra.Items;

public class ItemPaperAtlas : ItemAtlasBase
{
    protected override int MaxStars => 12;
    protected override int MaxConstellations => 4;
    protected override int MaxTotal => int.MaxValue;
    protected override bool ShowNames => true;
    protected override bool CanCopy => true;
}
