/*
 * An unrestricted atlas: every cap is int.MaxValue, names are shown and copying is allowed.
 */
namespace AdAstra.Items;

public class ItemAtlas : ItemAtlasBase
{
    protected override int MaxStars => int.MaxValue;

    protected override int MaxConstellations => int.MaxValue;

    protected override int MaxTotal => int.MaxValue;

    protected override bool ShowNames => true;

    protected override bool CanCopy => true;
}
