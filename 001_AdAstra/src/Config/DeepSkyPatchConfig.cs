/*
 * Holds one deep-sky patch's seed salt, blob count, spread, magnitude, opacity and RGB tint;
 * InternalConfig's two default patches override every value except Magnitude.
 */
namespace AdAstra.Config;

public class DeepSkyPatchConfig
{
    public string SeedSalt { get; set; } = "adastra-deep-sky-patch";
    public int BlobCount { get; set; } = 35;
    public float SpreadDegrees { get; set; } = 12f;
    public float Magnitude { get; set; } = 5.5f;
    public float Opacity { get; set; } = 0.022f;
    public float TintR { get; set; } = 0.8f;
    public float TintG { get; set; } = 0.85f;
    public float TintB { get; set; } = 1f;
}
