using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace LoggingMod;

/// <summary>
/// Client-side progress bar that fills over a held-interaction's duration.
/// Uses the engine's built-in ModSystemProgressBar rather than a custom
/// renderer. Lazily registered the first time Update runs. Clear on cancel or
/// success so the bar disappears immediately.
///
/// Both members do nothing outside the client side.
/// </summary>
public class HeldInteractionProgressBar
{
    private ModSystemProgressBar? _system;
    private IProgressBar? _bar;

    public void Update(IWorldAccessor world, float secondsUsed, float duration)
    {
        if (world.Side != EnumAppSide.Client) return;
        // The mod system lookup and bar creation happen once and are cached; later calls only set
        // progress.
        _system ??= world.Api.ModLoader.GetModSystem<ModSystemProgressBar>(true);
        _bar ??= _system?.AddProgressbar();
        // Clamped so an overrun hold shows a full bar; a zero duration makes the quotient infinite
        // or NaN.
        if (_bar != null) _bar.Progress = GameMath.Clamp(secondsUsed / duration, 0f, 1f);
    }

    public void Clear(IWorldAccessor world)
    {
        if (world.Side != EnumAppSide.Client) return;
        if (_bar == null) return;
        _system?.RemoveProgressbar(_bar);
        // Dropping the reference lets the next Update create a fresh bar.
        _bar = null;
    }
}
