// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>The large (beehive) kiln: lit by a fire starter, after its firing time (game hours, block attribute
    /// "firingTimeHours", else 10) the items on the ground storages inside turn into their fired stacks. The stand-in
    /// checks no structure: inside is every ground storage within two blocks of the kiln's block.</summary>
    public class BlockEntityBeeHiveKiln : BlockEntity, IIgnitable
    {
        public bool Lit;
        public float FiringTimeHours = 10;
        /// <summary>The calendar's total hours at which the lit kiln has fired its contents.</summary>
        public double FiredAtTotalHours;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            FiringTimeHours = Block?.Attributes?["firingTimeHours"].AsFloat(FiringTimeHours) ?? FiringTimeHours;
            if (api.Side == EnumAppSide.Server) RegisterGameTickListener(OnServerTick, 1000);
        }

        void OnServerTick(float dt)
        {
            if (!Lit || Api.World.Calendar.TotalHours < FiredAtTotalHours) return;
            Lit = false;
            for (int dx = -2; dx <= 2; dx++)
                for (int dy = -2; dy <= 2; dy++)
                    for (int dz = -2; dz <= 2; dz++)
                    {
                        if (Api.World.BlockAccessor.GetBlockEntity(Pos.AddCopy(dx, dy, dz)) is not BlockEntityGroundStorage storage) continue;
                        foreach (var slot in storage.Inventory) ConvertItemToBurned(storage, slot, 0);
                    }
            MarkDirty(true);
        }

        /// <summary>An unlit kiln catches after two seconds of a fire starter and fires after its firing time.</summary>
        public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, Vintagestory.API.MathTools.BlockPos pos, float secondsIgniting)
            => Lit ? EnumIgniteState.NotIgnitablePreventDefault : secondsIgniting > 2 ? EnumIgniteState.IgniteNow : EnumIgniteState.Ignitable;

        public void OnTryIgniteBlockOver(EntityAgent byEntity, Vintagestory.API.MathTools.BlockPos pos, float secondsIgniting, ref EnumHandling handling)
        {
            handling = EnumHandling.PreventDefault;
            if (Lit) return;
            Lit = true;
            FiredAtTotalHours = Api.World.Calendar.TotalHours + FiringTimeHours;
            MarkDirty(true);
        }

        public EnumIgniteState OnTryIgniteStack(EntityAgent byEntity, Vintagestory.API.MathTools.BlockPos pos, ItemSlot slot, float secondsIgniting) => EnumIgniteState.NotIgnitable;

        /// <summary>Turns the slot's stack into its kiln-fired stack (its combustible props' smelted stack).</summary>
        public void ConvertItemToBurned(BlockEntityGroundStorage groundStorage, ItemSlot itemSlot, int doorOpen)
        {
            if (itemSlot?.Itemstack == null) return;
            var props = itemSlot.Itemstack.Collectible.GetCombustibleProperties(Api.World, itemSlot.Itemstack, null);
            var fired = props?.SmeltedStack?.ResolvedItemstack;
            if (fired == null) return;
            int size = itemSlot.Itemstack.StackSize;
            itemSlot.Itemstack = fired.Clone();
            itemSlot.Itemstack.StackSize = size / System.Math.Max(1, props.SmeltedRatio);
            itemSlot.MarkDirty();
            groundStorage?.MarkDirty(true);
        }
    }
}
