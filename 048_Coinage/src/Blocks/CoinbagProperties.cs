/*
 * Holds two optional coin bag settings, a slot count and a retrieve-only flag, each nullable.
 */
using Coinage.BlockEntities;
using Coinage.Extensions;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace Coinage.Blocks
{
    public class CoinbagProperties
    {
        public int? QuantitySlots { get; set; }
        public bool? RetrieveOnly { get; set; }
    }
}
