using Vintagestory.API.Common;

namespace AlteVik.Shared.Util;

public static class InteractionControls
{
    /// <summary>
    /// Shift is the put-item modifier.
    /// </summary>
    public static bool IsPutModifier(IPlayer? player)
    {
        // A missing player, entity or controls counts as not pressed.
        return player?.Entity?.Controls?.ShiftKey == true;
    }

    /// <summary>
    /// Ctrl is the stack transfer modifier for storage blocks.
    /// </summary>
    public static bool IsStackModifier(IPlayer? player)
    {
        return player?.Entity?.Controls?.CtrlKey == true;
    }
}
