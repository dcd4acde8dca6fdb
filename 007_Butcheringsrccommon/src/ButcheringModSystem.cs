using Butchering.src.common.block;
using Butchering.src.common.blockentity;
using Vintagestory.API.Common;

namespace Butchering.src.common
{
    /// <summary>Registers the temporal butcher box's block and block entity classes on both sides.</summary>
    public class ButcheringModSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            api.RegisterBlockClass("BlockTemporalButcherBox", typeof(BlockTemporalButcherBox));
            api.RegisterBlockEntityClass("TemporalButcherBox", typeof(BlockEntityTemporalButcherBox));
        }
    }
}
