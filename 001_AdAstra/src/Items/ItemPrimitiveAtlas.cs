namespace AdAstra.Items;

/// <summary>
/// The simplest atlas: one entry, period. No list, no copying, no removal.
/// </summary>
public class ItemPrimitiveAtlas : ItemAtlasBase
{
    /// <summary>
    /// Zero stars with a total of one: the single entry must be a constellation, and it can't be
    /// removed.
    /// </summary>
    protected override int MaxStars => 0;
    protected override int MaxConstellations => 1;
    protected override int MaxTotal => 1;
    protected override bool ShowNames => false;
    protected override bool CanCopy => false;
    protected override bool CanRemove => false;
    protected override bool HasListGui => false;
}
