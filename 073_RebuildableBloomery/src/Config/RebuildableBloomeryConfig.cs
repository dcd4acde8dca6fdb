/*
 * Holds the bricks-per-fire-brick setting. Under OptIn serialization only modelBricksPerFireBrick
 * is written to or read from JSON.
 */
using Newtonsoft.Json;
using RebuildableBloomery.Blocks;
using System.Linq;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace RebuildableBloomery.Config
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RebuildableBloomeryConfig
    {
        [JsonProperty]
        private int modelBricksPerFireBrick = 2;
        private int[] allowedBrickAmounts = new int[] { 1, 2 };

        public int BricksPerBricks
        {
            get {
                // Any value outside allowedBrickAmounts is replaced in the field itself. For
                // example, 3 becomes 2 and 2 is returned, so a later save writes 2.
                if (!allowedBrickAmounts.Contains(modelBricksPerFireBrick))
                {
                    modelBricksPerFireBrick = 2;
                }
                return modelBricksPerFireBrick;
            }
            set { modelBricksPerFireBrick = value;  }
        }

        public const string WorldConfig_BricksPerFireBrick = "rebuildablebloomery:bricksPerFireBrick";
    }
}
