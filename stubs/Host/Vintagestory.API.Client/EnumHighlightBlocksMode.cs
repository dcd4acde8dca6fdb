// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public enum EnumHighlightBlocksMode { Absolute, CenteredToSelectedBlock, AttachedToSelectedBlock, CenteredToBlockSelectionIndex, AttachedToBlockSelectionIndex }
}
