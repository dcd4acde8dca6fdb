// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The root of a fruit tree; its growth temperature is the climate's plus 5 °C in a greenhouse.</summary>
    public class FruitTreeRootBH : BlockEntityBehavior
    {
        public bool Greenhouse;

        public FruitTreeRootBH(BlockEntity blockentity) : base(blockentity) { }

        /// <summary>The temperature the tree grows at now: the climate's, with the greenhouse bonus in a greenhouse.</summary>
        public float GetGrowthTemperature()
        {
            float temp = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues).Temperature;
            return Greenhouse ? applyGreenhouseTempBonus(temp) : temp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected float applyGreenhouseTempBonus(float temp) => temp + 5;
    }
}
