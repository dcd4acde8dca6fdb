// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.MathTools
{
    /// <summary>Simplex noise scaled into 0..1: octaves of doubling frequency whose amplitudes fall by the persistence.</summary>
    public class NormalizedSimplexNoise
    {
        readonly SimplexNoise noise;
        readonly double amplitudeSum;

        public NormalizedSimplexNoise(double[] inputAmplitudes, double[] inputFrequencies, long seed)
        {
            noise = new SimplexNoise(inputAmplitudes, inputFrequencies, seed);
            foreach (var a in inputAmplitudes) amplitudeSum += a;
        }

        public static NormalizedSimplexNoise FromDefaultOctaves(int quantityOctaves, double baseFrequency, double persistence, long seed)
        {
            var amplitudes = new double[quantityOctaves];
            var frequencies = new double[quantityOctaves];
            for (int i = 0; i < quantityOctaves; i++)
            {
                amplitudes[i] = Math.Pow(persistence, i);
                frequencies[i] = baseFrequency * Math.Pow(2, i);
            }
            return new NormalizedSimplexNoise(amplitudes, frequencies, seed);
        }

        public double Noise(double x, double y) => GameMath.Clamp((noise.Noise(x, y) / amplitudeSum + 1) / 2, 0, 1);
    }
}
