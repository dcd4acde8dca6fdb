// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A pit kiln built on ground storage: lit by a fire starter, it burns its burn time (game hours, block
    /// attribute "burnTimeHours", else 20) and then fires its contents into their smelted stacks (OnFired).</summary>
    public class BlockEntityPitKiln : BlockEntityGroundStorage, IIgnitable
    {
        public bool Lit;
        public float BurnTimeHours = 20;
        /// <summary>The calendar's total hours at which the lit kiln fires.</summary>
        public double BurningUntilTotalHours;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            BurnTimeHours = Block?.Attributes?["burnTimeHours"].AsFloat(BurnTimeHours) ?? BurnTimeHours;
            if (api.Side == EnumAppSide.Server) RegisterGameTickListener(dt => { if (Lit && Api.World.Calendar.TotalHours >= BurningUntilTotalHours) OnFired(); }, 1000);
        }

        /// <summary>Lights the kiln: it fires once its burn time has passed.</summary>
        public void TryIgnite(IPlayer byPlayer)
        {
            if (Lit) return;
            Lit = true;
            BurningUntilTotalHours = Api.World.Calendar.TotalHours + BurnTimeHours;
            MarkDirty(true);
        }

        /// <summary>An unlit kiln catches after two seconds of a fire starter.</summary>
        public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
            => Lit ? EnumIgniteState.NotIgnitablePreventDefault : secondsIgniting > 2 ? EnumIgniteState.IgniteNow : EnumIgniteState.Ignitable;

        public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
        {
            handling = EnumHandling.PreventDefault;
            TryIgnite((byEntity as EntityPlayer)?.Player);
        }

        public EnumIgniteState OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting) => EnumIgniteState.NotIgnitable;

        /// <summary>Whether the kiln is closed in: a solid block on each side at the contents' height.</summary>
        protected bool IsValidPitKiln()
        {
            foreach (var face in Vintagestory.API.MathTools.BlockFacing.HORIZONTALS)
            {
                var block = Api.World.BlockAccessor.GetBlock(Pos.AddCopy(face));
                if (block == null || block.Id == 0) return false;
            }
            return true;
        }

        /// <summary>Fires the contents: each stack becomes its smelted stack.</summary>
        protected virtual void OnFired()
        {
            if (IsValidPitKiln())
            {
                for (int i = 0; i < 4 && i < Inventory.Count; i++)
                {
                    var slot = Inventory[i];
                    if (slot.Empty) continue;
                    var props = slot.Itemstack.Collectible.GetCombustibleProperties(Api.World, slot.Itemstack, null);
                    var smelted = props?.SmeltedStack?.ResolvedItemstack;
                    if (smelted == null) continue;
                    int size = slot.Itemstack.StackSize;
                    slot.Itemstack = smelted.Clone();
                    slot.Itemstack.StackSize = size / System.Math.Max(1, props.SmeltedRatio);
                }
                MarkDirty(true);
            }
            KillFire(true);
        }

        /// <summary>Puts the fire out.</summary>
        public void KillFire(bool consumefuel)
        {
            Lit = false;
            MarkDirty(true);
        }
    }
}
