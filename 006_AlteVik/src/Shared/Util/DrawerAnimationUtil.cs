/*
 * Reads and sets the state of a drawer's running animation. IsRelevant reports whether a state is
 * active in any way, and GetVisualTravel samples the Z offset authored for one element at the
 * current frame and turns it into a clamped distance. SnapToState jumps a state to its first or
 * last frame with matching easing and blend weights.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

/// <summary>
/// Small helpers for blocks that drive a drawer animation state.
/// Keeps the "is this animation actually playing?" check and the drawer offset
/// sampling out of each block class.
/// </summary>
internal static class DrawerAnimationUtil
{
    /// <summary>
    /// True if the RunningAnimation is active, running, playing, has iterations queued
    /// or should play till its end.
    /// </summary>
    public static bool IsRelevant(RunningAnimation? state)
    {
        return state != null &&
               (state.Active || state.Running || state.NowPlaying || state.Iterations != 0 ||
                state.ShouldPlayTillEnd);
    }

    public static float GetVisualTravel(RunningAnimation state, string elementName, float maxTravel)
    {
        // Keyframe offsets are in pixels, and dividing by 16 converts them to block units, scaled
        // by the easing factor. For example, 8 pixels at easing 1 gives 0.5, which is then clamped
        // to 0..maxTravel.
        float authoredTravelPixels = SampleOffset(state.Animation, elementName, state.CurrentFrame);
        float easingFactor = GameMath.Clamp(state.EasingFactor, 0f, 1f);
        return Math.Clamp(authoredTravelPixels * easingFactor / 16f, 0f, maxTravel);
    }

    public static void SnapToState(RunningAnimation state, bool toEnd)
    {
        // The last frame index is the frame count minus one, and Iterations is cleared in both
        // directions.
        state.CurrentFrame = toEnd ? state.Animation.QuantityFrames - 1 : 0;
        state.Active = toEnd;
        state.Running = toEnd;
        state.Iterations = 0;
        state.EasingFactor = toEnd ? 1f : 0f;
        state.BlendedWeight = toEnd ? 1f : 0f;
    }

    private static float SampleOffset(Animation animation, string elementName, float currentFrame)
    {
        if (animation.KeyFrames == null || animation.KeyFrames.Length == 0)
            return 0f;

        AnimationKeyFrameElement? previous = null;
        AnimationKeyFrameElement? next = null;
        int previousFrame = 0;
        int nextFrame = 0;

        // Keyframes are scanned in array order, so they must be sorted by frame. Only frames that
        // carry an OffsetZ for this element count.
        for (int i = 0; i < animation.KeyFrames.Length; i++)
        {
            AnimationKeyFrame keyFrame = animation.KeyFrames[i];
            if (keyFrame.Elements == null ||
                !keyFrame.Elements.TryGetValue(elementName, out AnimationKeyFrameElement? element) ||
                !element.OffsetZ.HasValue)
            {
                continue;
            }

            // An exact frame match sets both previous and next, and the loop stops there.
            if (keyFrame.Frame <= currentFrame)
            {
                previous = element;
                previousFrame = keyFrame.Frame;
            }

            if (keyFrame.Frame >= currentFrame)
            {
                next = element;
                nextFrame = keyFrame.Frame;
                break;
            }
        }

        // Before the first or after the last keyframe, the nearest offset is held. Between
        // keyframes the offset is interpolated: keyframes at 0 (0 px) and 10 (8 px) give 4 px at
        // frame 5.
        if (previous == null && next == null) return 0f;
        if (previous == null) return (float)next!.OffsetZ!.Value;
        if (next == null) return (float)previous.OffsetZ!.Value;
        if (previousFrame == nextFrame) return (float)previous.OffsetZ!.Value;

        float from = (float)previous.OffsetZ!.Value;
        float to = (float)(next.OffsetZ ?? from);
        float interpolation = GameMath.Clamp(
            (currentFrame - previousFrame) / (float)(nextFrame - previousFrame),
            0f,
            1f);

        return GameMath.Lerp(from, to, interpolation);
    }
}
