// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.ServerMods
{
    /// <summary>One choice of the lake bed layer: its block per mother rock and where it fits.</summary>
    public class BlockLayerCodeByMin
    {
        public float MinTemp = -30;
        public float MinRain;
        public float MaxY = 1;
        public int BlockId;
        private int transSize;

        public bool Suitable(float temp, float rainRel, float yRel, LCGRandom rand)
        {
            float yTrans = transSize > 0 ? (rand.NextInt(transSize) - transSize / 2f) / 255f : 0;
            return temp >= MinTemp && rainRel >= MinRain && yRel - yTrans <= MaxY;
        }

        public int GetBlockForMotherRock(int rockBlockId) => BlockId;
    }

    /// <summary>The block layer under lakes and oceans.</summary>
    public class LakeBedLayerProperties
    {
        public BlockLayerCodeByMin[] BlockCodeByMin = new BlockLayerCodeByMin[0];

        public int GetSuitable(float temp, float rainRel, float yRel, LCGRandom rand, int rockBlockId)
        {
            for (int i = 0; i < BlockCodeByMin.Length; i++)
            {
                if (BlockCodeByMin[i].Suitable(temp, rainRel, yRel, rand)) return BlockCodeByMin[i].GetBlockForMotherRock(rockBlockId);
            }
            return 0;
        }
    }
}
