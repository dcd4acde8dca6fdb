/*
 * Builds terrain density from layered lattice gradient noise. The constructor gives each octave
 * its own seeded permutation table, and ForColumn fixes an X/Z position together with per-column
 * amplitude and threshold arrays. ColumnNoise then adds the octaves at a given height to a
 * starting threshold, and the sign of the sum decides whether that point is solid. The frequency
 * and threshold arrays must hold at least as many entries as the shorter of the two amplitude
 * arrays, since the loops index them up to that count.
 */
namespace Watersheds.WorldGen.Terrain;

/// <summary>
/// Fractal 3D gradient noise for terrain density. A column fixes X/Z and the per-octave
/// amplitudes and thresholds of its landforms; its value at a height is the sum of the octaves,
/// each carved by its threshold, and is compared against a curved height threshold: positive means
/// solid. Octaves fade out where streams run, the finer ones first, so stream beds come out smooth.
/// </summary>
public class WatershedsNormalizedSimplexFractalNoise
{
    private readonly double[] amplitudes;
    private readonly double[] frequencies;
    /// <summary>
    /// One permutation table per generator amplitude, so each octave hashes lattice corners
    /// differently.
    /// </summary>
    private readonly int[][] perms;

    public WatershedsNormalizedSimplexFractalNoise(double[] amplitudes, double[] frequencies, long seed)
    {
        this.amplitudes = amplitudes;
        this.frequencies = frequencies;
        perms = new int[amplitudes.Length][];
        for (int o = 0; o < perms.Length; o++)
        {
            // The 64-bit seed is folded to 32 bits by XOR of its halves, then offset by 7919 per
            // octave, so every octave gets a different Random sequence.
            var rnd = new Random(unchecked((int)(seed ^ (seed >> 32)) + o * 7919));
            // The table is 512 long because Octave indexes up to 255 + 255 + 1 = 511 without
            // wrapping, so the upper half repeats the lower.
            var p = new int[512];
            for (int i = 0; i < 256; i++) p[i] = i;
            // Fisher–Yates shuffle: each position swaps with a random one at or below it.
            for (int i = 255; i > 0; i--) { int j = rnd.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
            for (int i = 0; i < 256; i++) p[i + 256] = p[i];
            perms[o] = p;
        }
    }

    /// <summary>
    /// Each octave halves the wavelength and scales amplitude by persistence. For example, 3
    /// octaves, base 0.01 and persistence 0.5 give amplitudes 1, 0.5, 0.25 and frequencies 0.01,
    /// 0.02, 0.04.
    /// </summary>
    public static WatershedsNormalizedSimplexFractalNoise FromDefaultOctaves(int octaves, double baseFrequency, double persistence, long seed)
    {
        var amps = new double[octaves];
        var freqs = new double[octaves];
        for (int i = 0; i < octaves; i++)
        {
            amps[i] = Math.Pow(persistence, i);
            freqs[i] = baseFrequency * Math.Pow(2, i);
        }
        return new WatershedsNormalizedSimplexFractalNoise(amps, freqs, seed);
    }

    /// <summary>Maps any noise sum into (-1, 1).</summary>
    public static double NoiseValueCurve(double value) => value / Math.Sqrt(1 + value * value);

    /// <summary>The inverse of NoiseValueCurve, for values in (-1, 1).</summary>
    public static double NoiseValueCurveInverse(double value) => value / Math.Sqrt(1 - value * value);

    public ColumnNoise ForColumn(double verticalScale, double[] lerpedAmplitudes, double[] lerpedThresholds, double x, double z)
        => new ColumnNoise(this, verticalScale, lerpedAmplitudes, lerpedThresholds, x, z);

    /// <summary>
    /// Hashes the 8 corners of the unit cube around the point, takes a gradient dot product at
    /// each, and blends them with faded weights along x, then y, then z.
    /// </summary>
    private double Octave(int o, double x, double y, double z)
    {
        int[] p = perms[o];
        int X = (int)Math.Floor(x) & 255, Y = (int)Math.Floor(y) & 255, Z = (int)Math.Floor(z) & 255;
        x -= Math.Floor(x); y -= Math.Floor(y); z -= Math.Floor(z);
        double u = Fade(x), v = Fade(y), w = Fade(z);
        // A, B and the AA..BB values reach at most 510, and their +1 neighbours at most 511, which
        // stays within the doubled table.
        int A = p[X] + Y, AA = p[A] + Z, AB = p[A + 1] + Z, B = p[X + 1] + Y, BA = p[B] + Z, BB = p[B + 1] + Z;
        return Lerp(w,
            Lerp(v, Lerp(u, Grad(p[AA], x, y, z), Grad(p[BA], x - 1, y, z)), Lerp(u, Grad(p[AB], x, y - 1, z), Grad(p[BB], x - 1, y - 1, z))),
            Lerp(v, Lerp(u, Grad(p[AA + 1], x, y, z - 1), Grad(p[BA + 1], x - 1, y, z - 1)), Lerp(u, Grad(p[AB + 1], x, y - 1, z - 1), Grad(p[BB + 1], x - 1, y - 1, z - 1))));
    }

    /// <summary>
    /// 6t⁵ − 15t⁴ + 10t³ has zero first and second derivatives at 0 and 1, so cell borders show no
    /// creases.
    /// </summary>
    private static double Fade(double t) => t * t * t * (t * (t * 6 - 15) + 10);
    private static double Lerp(double t, double a, double b) => a + t * (b - a);

    private static double Grad(int hash, double x, double y, double z)
    {
        int h = hash & 15;
        // The low 4 bits pick two of ±x, ±y, ±z; for example, h = 5 gives −x + z.
        double u = h < 8 ? x : y, v = h < 4 ? y : h == 12 || h == 14 ? x : z;
        return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
    }

    public struct OctaveDetail
    {
        public int OctaveIndex;
        public double RawNoiseValue;
        public double Amplitude;
        public double FadeInFactor;
        public double EffectiveAmplitude;
        public double SuppressionFactor;
        public double Threshold;
        public bool CarvingApplied;
        public double Contribution;
        public double AccumulatedValueBefore;
        public bool EarlyExitTriggered;
    }

    public class NoiseSignResult
    {
        public double FinalNoiseSign;
        /// <summary>
        /// A sum of exactly zero counts as not solid.
        /// </summary>
        public bool IsSolid => FinalNoiseSign > 0;
        public OctaveDetail[] OctaveDetails = Array.Empty<OctaveDetail>();
    }

    public class ColumnNoise
    {
        private readonly WatershedsNormalizedSimplexFractalNoise noise;
        private readonly double verticalScale;
        private readonly double[] amplitudes;
        private readonly double[] thresholds;
        private readonly double x, z;

        public ColumnNoise(WatershedsNormalizedSimplexFractalNoise noise, double verticalScale, double[] lerpedAmplitudes, double[] lerpedThresholds, double x, double z)
        {
            this.noise = noise;
            this.verticalScale = verticalScale;
            // The arrays are cloned, so the caller may reuse or change its buffers after the
            // column is built.
            amplitudes = (double[])lerpedAmplitudes.Clone();
            thresholds = (double[])lerpedThresholds.Clone();
            this.x = x;
            this.z = z;
        }

        /// <summary>The same sum as NoiseSignWithDiagnostics, without recording the octaves.</summary>
        public double NoiseSign(double y, double curvedThreshold, float streamInfluence, float canyonNoiseReduction)
        {
            int n = Math.Min(amplitudes.Length, noise.amplitudes.Length);
            double remaining = 0;
            // The total absolute amplitude is the largest change the octaves still to come are
            // allowed to make in the early-exit test.
            for (int i = 0; i < n; i++) remaining += Math.Abs(amplitudes[i] * noise.amplitudes[i]);
            double value = curvedThreshold;
            double suppression = Math.Clamp(Math.Max(streamInfluence, canyonNoiseReduction), 0f, 1f);
            // This is checked before each octave, including the first, so a starting threshold
            // larger than the total skips every octave.
            for (int i = 0; i < n && Math.Abs(value) <= remaining; i++)
            {
                double amplitude = amplitudes[i] * noise.amplitudes[i];
                remaining -= Math.Abs(amplitude);
                // With 4 octaves and full suppression, the factors are 1, 0.67, 0.33, 0: the
                // coarsest octave is kept and the finest is removed.
                double fadeIn = n > 1 ? (double)i / (n - 1) : 0;
                double f = noise.frequencies[i];
                // Height is scaled by verticalScale and 512 on top of the octave frequency, so
                // vertical detail has its own scale.
                double raw = noise.Octave(i, x * f, y * verticalScale * f * 512, z * f);
                // Carving: with a threshold of 0.2, a raw value of 0.5 adds amplitude × 0.3, while
                // −0.1 adds nothing. Subtracting the threshold keeps the contribution continuous
                // at the edge.
                if (Math.Abs(raw) > thresholds[i]) value += amplitude * (1 - fadeIn * suppression) * (raw - Math.Sign(raw) * thresholds[i]);
            }
            return value;
        }

        /// <summary>
        /// The sum of the octaves at height y plus the (already curved and negated) threshold.
        /// Each octave is carved by its threshold (values within it count 0) and faded by the
        /// stream influence, finer octaves more. The sum stops early once the octaves left cannot
        /// change its sign.
        /// </summary>
        public NoiseSignResult NoiseSignWithDiagnostics(double y, double curvedThreshold, float streamInfluence, float canyonNoiseReduction)
        {
            int n = Math.Min(amplitudes.Length, noise.amplitudes.Length);
            var details = new List<OctaveDetail>(n);
            double remaining = 0;
            for (int i = 0; i < n; i++) remaining += Math.Abs(amplitudes[i] * noise.amplitudes[i]);

            double value = curvedThreshold;
            double suppression = Math.Clamp(Math.Max(streamInfluence, canyonNoiseReduction), 0f, 1f);
            // Unlike NoiseSign, this loop runs the first octave before any exit test, so at least
            // one octave is always recorded when n > 0.
            for (int i = 0; i < n; i++)
            {
                double amplitude = amplitudes[i] * noise.amplitudes[i];
                remaining -= Math.Abs(amplitude);
                double fadeIn = n > 1 ? (double)i / (n - 1) : 0;
                double effective = amplitude * (1 - fadeIn * suppression);
                double f = noise.frequencies[i];
                double raw = noise.Octave(i, x * f, y * verticalScale * f * 512, z * f);
                double th = thresholds[i];
                bool carved = Math.Abs(raw) <= th;
                double contribution = carved ? 0 : effective * (raw - Math.Sign(raw) * th);
                details.Add(new OctaveDetail
                {
                    OctaveIndex = i, RawNoiseValue = raw, Amplitude = amplitude, FadeInFactor = fadeIn, EffectiveAmplitude = effective,
                    SuppressionFactor = 1 - fadeIn * suppression, Threshold = th, CarvingApplied = carved, Contribution = contribution,
                    AccumulatedValueBefore = value
                });
                value += contribution;
                // Exit happens after the current octave has been added, comparing against what the
                // octaves that remain could still add.
                if (Math.Abs(value) > remaining)
                {
                    // OctaveDetail is a struct, so the last entry is copied, flagged and written
                    // back; setting the field through the list indexer would only change a copy.
                    var last = details[^1];
                    last.EarlyExitTriggered = true;
                    details[^1] = last;
                    break;
                }
            }
            return new NoiseSignResult { FinalNoiseSign = value, OctaveDetails = details.ToArray() };
        }
    }
}
