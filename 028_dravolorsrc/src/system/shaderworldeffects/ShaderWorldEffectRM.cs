/*
 * Holds one timed visual effect placed in the world: position, effect type, start time, length,
 * yaw, two colours and scale. It turns a millisecond clock reading into 0–1 progress or a finished
 * flag.
 */
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.shaderworldeffects
{
    public class ShaderWorldEffectRM
    {
        public Vec3d Position { get; set; }
        public EShaderWorldEffectType EffectType { get; set; }
        public long StartMilliseconds { get; set; }
        public float DurationMilliseconds { get; set; }

        // Visual properties
        public float Yaw { get; set; }
        /// <summary>
        /// Each instance gets its own Vec4f with every component at 1; neither colour is shared
        /// between instances.
        /// </summary>
        public Vec4f PrimaryColor { get; set; } = new Vec4f(1f, 1f, 1f, 1f);
        public Vec4f SecondaryColor { get; set; } = new Vec4f(1f, 1f, 1f, 1f);
        public float Scale { get; set; } = 1f;

        public ShaderWorldEffectRM() { }

        public float GetProgress(long currentMilliseconds)
        {
            // A duration of zero or less counts as already complete, which also avoids dividing by
            // zero.
            if (DurationMilliseconds <= 0) return 1f;
            float elapsed = currentMilliseconds - StartMilliseconds;
            // Example: start 1000, duration 500 and now 1250 give 0.5. A reading of 900 clamps up
            // to 0, and 2000 clamps down to 1.
            return GameMath.Clamp(elapsed / DurationMilliseconds, 0f, 1f);
        }

        public bool IsFinished(long currentMilliseconds)
        {
            // With duration 500 and start 1000, this returns true from 1500 on. A zero duration
            // counts as finished as soon as the clock reaches the start.
            return currentMilliseconds >= StartMilliseconds + DurationMilliseconds;
        }
    }
}
