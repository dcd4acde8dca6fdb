// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>A seeded linear congruential generator whose sequence restarts from a position seed.</summary>
    public class LCGRandom : IRandom
    {
        public long worldSeed;
        public long mapGenSeed;
        public long currentSeed;

        public LCGRandom() { }
        public LCGRandom(long worldSeed) { SetWorldSeed(worldSeed); }

        public void SetWorldSeed(long seed)
        {
            worldSeed = seed;
            mapGenSeed = seed * 6364136223846793005L + 1442695040888963407L;
            currentSeed = mapGenSeed;
        }

        public void InitPositionSeed(int xPos, int zPos)
        {
            long s = mapGenSeed;
            s = s * 6364136223846793005L + 1442695040888963407L + xPos;
            s = s * 6364136223846793005L + 1442695040888963407L + zPos;
            s = s * 6364136223846793005L + 1442695040888963407L + xPos;
            currentSeed = s * 6364136223846793005L + 1442695040888963407L + zPos;
        }

        public void InitPositionSeed(int xPos, int yPos, int zPos)
        {
            InitPositionSeed(xPos, zPos);
            currentSeed = currentSeed * 6364136223846793005L + 1442695040888963407L + yPos;
        }

        public int NextInt(int max)
        {
            if (max <= 0) return 0;
            currentSeed = currentSeed * 6364136223846793005L + 1442695040888963407L;
            int r = (int)((currentSeed >> 33) % max);
            return r < 0 ? r + max : r;
        }

        public int NextInt() => NextInt(int.MaxValue);
        public int Next(int max) => NextInt(max);
        public float NextFloat() => NextInt(1 << 24) / (float)(1 << 24);
        public double NextDouble() => NextInt(1 << 30) / (double)(1 << 30);
    }
}
