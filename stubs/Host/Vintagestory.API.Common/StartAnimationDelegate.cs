// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>An animation is about to start; returning false (or PreventDefault) keeps it from starting.</summary>
    public delegate bool StartAnimationDelegate(ref AnimationMetaData animationMeta, ref EnumHandling handling);
}
