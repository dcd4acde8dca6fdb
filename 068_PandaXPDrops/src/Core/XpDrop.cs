/*
 * One floating XP gain, holding its age and cached texture, with age-based expiry and fade-out
 * opacity.
 */
using Vintagestory.API.Client;

namespace PandaXPDrops.Core
{
    public class XpDrop
    {
        public int       SkillId      { get; set; }
        public string    SkillName    { get; set; }
        public float     XpAmount     { get; set; }
        public double    Age          { get; set; }
        public bool      TextureDirty { get; set; }
        public LoadedTexture Texture  { get; set; }

        public bool IsExpired(double lifetime) => Age >= lifetime;

        public float GetAlpha(double lifetime, double fadeStartPct)
        {
            double fadeStart = lifetime * fadeStartPct;
            if (Age < fadeStart) return 1f;
            // Checked before the ramp so alpha never goes negative, and so the division below
            // never runs with a zero span when fadeStartPct is 1.
            if (Age >= lifetime) return 0f;
            // Linear ramp from 1 to 0: with lifetime 3 and fadeStartPct 0.55, fading starts at
            // 1.65, and Age 2.325 gives 1 - 0.675/1.35 = 0.5.
            return 1f - (float)((Age - fadeStart) / (lifetime - fadeStart));
        }

        public void Dispose()
        {
            Texture?.Dispose();
            Texture = null;
        }
    }
}
