// Stand-in for the host game's API.
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Vintagestory.GameContent
{
    /// <summary>A fruiting bush's growth and ripeness as its block entity keeps them.</summary>
    public class FruitingBushState
    {
        public EnumFruitingBushGrowthState Growthstate;
        /// <summary>When the current stage began (total hours).</summary>
        public double LastStateChangeTotalHours;
        /// <summary>Hours the ripe fruit stays fresh.</summary>
        public double TransitionHoursLeft;
        /// <summary>The total days at which the bush became mature.</summary>
        public double MatureTotalDays;
        /// <summary>Traits of the bush such as "weakrooted" or "strongrooted".</summary>
        public string[] Traits = new string[0];
    }

    /// <summary>
    /// A bush block entity's growth: each stage lasts GetHoursForNextStage() hours; a ripe bush stays ripe while its fruit is
    /// fresh. The info text shows the stage and, when ripe, how long the fruit stays fresh.
    /// </summary>
    public class BEBehaviorFruitingBush : BlockEntityBehavior
    {
        protected BlockBehaviorFruitingBush bhBush;
        public FruitingBushState BState = new FruitingBushState();

        public BEBehaviorFruitingBush(BlockEntity blockentity) : base(blockentity) { }

        public override void Initialize(ICoreAPI api, Vintagestory.API.Datastructures.JsonObject properties)
        {
            base.Initialize(api, properties);
            bhBush = Block?.GetBehavior<BlockBehaviorFruitingBush>();
        }

        public virtual double GetHoursForNextStage() => bhBush?.GrowthHours ?? 24;

        /// <summary>How well the bush grows; a bush in the stand-in is always healthy.</summary>
        public EnumFruitingBushHealthState GetHealthState() => EnumFruitingBushHealthState.Healthy;

        /// <summary>Takes a changed growth state over: marks the day it became mature and sends the block entity to the clients.</summary>
        public void onUpdate()
        {
            if (BState.Growthstate == EnumFruitingBushGrowthState.Mature && Api != null) BState.MatureTotalDays = Api.World.Calendar.TotalDays;
            Blockentity.MarkDirty(true);
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            BState.Growthstate = EnumFruitingBushGrowthState.Young;
            BState.LastStateChangeTotalHours = Api?.World.Calendar.TotalHours ?? 0;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            dsc.AppendLine(Lang.Get("growthstate-label", Lang.Get("growthstate-" + BState.Growthstate.ToString().ToLowerInvariant())));
            if (BState.Growthstate == EnumFruitingBushGrowthState.Ripe)
                dsc.AppendLine(Lang.Get("Fresh fruit for about {0:0.#} days.", BState.TransitionHoursLeft / Api.World.Calendar.HoursPerDay));
        }
    }
}
