// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// A firepit: how hot its fire is, and its inventory "firepit" (slot 0 fuel, 1 input, 2 output). Each tick on the
    /// server the input warms to the fire's temperature; while the fire is at the input's melting point it cooks, and
    /// after the input's melting duration (seconds) it smelts into the output slot.
    /// </summary>
    public class BlockEntityFirepit : BlockEntityContainer, ISlotProvider
    {
        public float furnaceTemperature = 20;
        /// <summary>Seconds the input has cooked.</summary>
        public float inputStackCookingTime;
        readonly InventoryGeneric inventory;

        public BlockEntityFirepit()
        {
            // Fuel goes only into the fuel slot, anything else into the input; the output is only taken from.
            inventory = new InventoryGeneric(3, null, null);
            inventory.OnGetSuitability = (source, target, isMerge) =>
                target == inventory[0] ? ((source.Itemstack?.Collectible?.CombustibleProps?.BurnTemperature ?? 0) > 0 ? 2 : 0)
                : target == inventory[1] ? 1 : 0;
        }

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "firepit";
        public ItemSlot[] Slots => new[] { inventory[1] };
        public ItemSlot inputSlot => inventory[1];
        public ItemSlot outputSlot => inventory[2];

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (api.Side == EnumAppSide.Server) RegisterGameTickListener(OnBurnTick, 100);
        }

        void OnBurnTick(float dt)
        {
            var input = inputSlot.Itemstack;
            if (input == null) { inputStackCookingTime = 0; return; }
            var world = Api.World;
            var coll = input.Collectible;
            if (coll.GetTemperature(world, input) < furnaceTemperature) coll.SetTemperature(world, input, furnaceTemperature);
            if (!coll.CanSmelt(world, this, input, outputSlot.Itemstack) || furnaceTemperature < coll.GetMeltingPoint(world, this, inputSlot)) return;
            inputStackCookingTime += dt;
            if (inputStackCookingTime < coll.GetMeltingDuration(world, this, inputSlot)) return;
            coll.DoSmelt(world, this, inputSlot, outputSlot);
            inputStackCookingTime = 0;
            MarkDirty(true);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("furnaceTemperature", furnaceTemperature);
            tree.SetFloat("oreCookingTime", inputStackCookingTime);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            furnaceTemperature = tree.GetFloat("furnaceTemperature", furnaceTemperature);
            inputStackCookingTime = tree.GetFloat("oreCookingTime");
        }
    }
}
