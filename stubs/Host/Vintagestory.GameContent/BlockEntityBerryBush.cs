// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Vintagestory.GameContent
{
    /// <summary>A berry bush: on the server it checks every 2 s whether it grows one stage, which it does between 5 and 35 °C; a greenhouse adds 5 °C.</summary>
    public class BlockEntityBerryBush : BlockEntity
    {
        public bool Greenhouse;
        public int Stage;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (api.Side == EnumAppSide.Server) RegisterGameTickListener(CheckGrow, 2000);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void CheckGrow(float dt)
        {
            ClimateCondition conds = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues);
            if (conds == null) return;
            double temperature = conds.Temperature;
            if (Greenhouse) temperature += 5;
            if (temperature < 5 || temperature > 35) return;
            Stage++;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            sb.AppendLine("Stage " + Stage);
            if (Greenhouse) sb.AppendLine(Lang.Get("greenhousetempbonus"));
        }
    }
}
