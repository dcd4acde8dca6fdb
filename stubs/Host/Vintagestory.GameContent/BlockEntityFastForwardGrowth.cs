// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Catches up growth for time that passed unseen: Update adds the hours to GrownHours when it is between 5 and 35 °C; a greenhouse adds 5 °C.</summary>
    public class BlockEntityFastForwardGrowth : BlockEntity
    {
        public bool Greenhouse;
        public double GrownHours;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(double hoursPassed)
        {
            ClimateCondition conds = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues);
            if (conds == null) return;
            if (Greenhouse) conds.Temperature += 5;
            if (conds.Temperature < 5 || conds.Temperature > 35) return;
            GrownHours += hoursPassed;
        }
    }
}
