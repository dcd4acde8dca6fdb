// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Vintagestory.GameContent
{
    /// <summary>A beehive: on the server it tests every 2 s whether it can be harvested, which it becomes at 10 °C or more; a greenhouse adds 5 °C.</summary>
    public class BlockEntityBeehive : BlockEntity
    {
        public bool Greenhouse;
        public bool Harvestable;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (api.Side == EnumAppSide.Server) RegisterGameTickListener(TestHarvestable, 2000);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void TestHarvestable(float dt)
        {
            ClimateCondition conds = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues);
            if (conds == null) return;
            double temp = conds.Temperature;
            if (Greenhouse) temp += 5;
            Harvestable = temp >= 10;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            dsc.AppendLine(Harvestable ? "Harvestable" : "Not harvestable");
            if (Greenhouse) dsc.AppendLine(Lang.Get("greenhousetempbonus"));
        }
    }
}
