// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.ServerMods.NoObf;

namespace Vintagestory.ServerMods
{
    /// <summary>A map of landform indices, read as weights lerped between the four cells around a point.</summary>
    public class LerpedWeightedIndex2DMap
    {
        public int sizeX;
        public int topleftPadding;
        public int botRightPadding;
        private readonly int[] rawData;

        public LerpedWeightedIndex2DMap(int[] rawData, int sizeX, int topleftPadding, int botRightPadding)
        {
            this.rawData = rawData;
            this.sizeX = sizeX;
            this.topleftPadding = topleftPadding;
            this.botRightPadding = botRightPadding;
        }

        public WeightedIndex[] this[float x, float z]
        {
            get
            {
                int ix = (int)Math.Floor(x), iz = (int)Math.Floor(z);
                float fx = x - ix, fz = z - iz;
                var weights = new Dictionary<int, float>();
                void Add(int cx, int cz, float w)
                {
                    cx = Math.Clamp(cx + topleftPadding, 0, sizeX - 1);
                    cz = Math.Clamp(cz + topleftPadding, 0, sizeX - 1);
                    int idx = rawData[cz * sizeX + cx];
                    weights[idx] = (weights.TryGetValue(idx, out float o) ? o : 0) + w;
                }
                Add(ix, iz, (1 - fx) * (1 - fz));
                Add(ix + 1, iz, fx * (1 - fz));
                Add(ix, iz + 1, (1 - fx) * fz);
                Add(ix + 1, iz + 1, fx * fz);
                var result = new WeightedIndex[weights.Count];
                int i = 0;
                foreach (var kv in weights) result[i++] = new WeightedIndex(kv.Key, kv.Value);
                return result;
            }
        }
    }
}
