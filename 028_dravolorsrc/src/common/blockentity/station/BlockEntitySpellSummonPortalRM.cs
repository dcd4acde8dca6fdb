/*
 * The block entity of the summoned portal; its renderer draws the rift while it exists.
 */
using Vintagestory.API.Common;

namespace dravolor.src.common.blockentity.station
{
    public class BlockEntitySpellSummonPortalRM : BlockEntity
    {
        public static string NAME { get; } = "BlockEntitySpellSummonPortalRM";
    }
}
