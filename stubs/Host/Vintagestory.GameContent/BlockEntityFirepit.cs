// Stand-in for the host game's API.
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// A firepit: how hot its fire is, and its inventory "firepit" (slot 0 fuel, 1 input, 2 output, 3-6 a pot's
    /// cooking slots). Each tick on the server a burning fire uses up its fuel time and its temperature moves toward
    /// the fuel's burn temperature (50° a second); when the fuel time runs out and canIgniteFuel is set, the next
    /// piece of fuel is lit (a fire that is out keeps its temperature in the stand-in). The input warms to the fire's
    /// temperature; while the fire is at the input's melting point it cooks, and after the input's melting duration
    /// (seconds) it smelts into the output slot. The client registers a contents renderer that draws nothing.
    /// </summary>
    public class BlockEntityFirepit : BlockEntityOpenableContainer, ISlotProvider
    {
        public float furnaceTemperature = 20;
        /// <summary>The temperature the burning fuel drives the fire to.</summary>
        public int maxTemperature;
        /// <summary>Seconds the input has cooked.</summary>
        public float inputStackCookingTime;
        /// <summary>Seconds left of the burning piece of fuel, and its whole burn time.</summary>
        public float fuelBurnTime;
        public float maxFuelBurnTime;
        /// <summary>Whether the next piece of fuel may be lit when the current one is used up.</summary>
        public bool canIgniteFuel;
        readonly InventorySmelting inventory;
        IRenderer renderer;

        public BlockEntityFirepit()
        {
            inventory = new InventorySmelting(null, null);
        }

        public override InventorySmelting Inventory => inventory;
        public override string InventoryClassName => "firepit";
        public virtual string DialogTitle => Lang.Get("Firepit");
        /// <summary>The cooking slots of a pot in the input, where it cooks from.</summary>
        public ItemSlot[] Slots => inventory.CookingSlots;
        public ItemSlot fuelSlot => inventory[0];
        public ItemSlot inputSlot => inventory[1];
        public ItemSlot outputSlot => inventory[2];
        public bool IsBurning => fuelBurnTime > 0;
        /// <summary>The temperature of the stack in the input slot.</summary>
        public float InputStackTemp => inputSlot.Itemstack == null ? 20 : inputSlot.Itemstack.Collectible.GetTemperature(Api.World, inputSlot.Itemstack);
        /// <summary>The shape the input slot's collectible asks for.</summary>
        public EnumFirepitModel CurrentModel => (inputSlot.Itemstack?.Collectible as IInFirepitRendererSupplier)?.GetDesiredFirepitModel(inputSlot.Itemstack, this, false) ?? EnumFirepitModel.Normal;
        /// <summary>Multiplies the burn time of each piece of fuel.</summary>
        public virtual float BurnDurationModifier => 1f;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (api.Side == EnumAppSide.Server) RegisterGameTickListener(OnBurnTick, 100);
            if (api is ICoreClientAPI capi) capi.Event.RegisterRenderer(renderer = new FirepitContentsRenderer(), EnumRenderStage.OIT);
        }

        void OnBurnTick(float dt)
        {
            if (IsBurning)
            {
                fuelBurnTime = Math.Max(0, fuelBurnTime - dt);
                float diff = maxTemperature - furnaceTemperature;
                furnaceTemperature += Math.Sign(diff) * Math.Min(Math.Abs(diff), 50 * dt);
            }
            if (!IsBurning && canIgniteFuel && (fuelSlot.Itemstack?.Collectible?.CombustibleProps?.BurnDuration ?? 0) > 0) igniteFuel();

            var input = inputSlot.Itemstack;
            if (input == null) { inputStackCookingTime = 0; return; }
            var world = Api.World;
            var coll = input.Collectible;
            if (coll.GetTemperature(world, input) < furnaceTemperature && canHeatInput()) coll.SetTemperature(world, input, furnaceTemperature);
            if (!coll.CanSmelt(world, this, input, outputSlot.Itemstack) || furnaceTemperature < coll.GetMeltingPoint(world, this, inputSlot)) return;
            inputStackCookingTime += dt;
            if (inputStackCookingTime < coll.GetMeltingDuration(world, this, inputSlot)) return;
            coll.DoSmelt(world, this, inputSlot, outputSlot);
            inputStackCookingTime = 0;
            MarkDirty(true);
        }

        /// <summary>Whether the input can be heated: it melts or smelts (has a melting point), or it is a container that cooks.</summary>
        protected bool canHeatInput()
            => (inputSlot.Itemstack?.Collectible?.CombustibleProps?.MeltingPoint ?? 0) > 0 || inputSlot.Itemstack?.Collectible is BlockContainer;

        /// <summary>Lights one piece of fuel from the fuel slot.</summary>
        protected void igniteFuel() => igniteWithFuel(fuelSlot.Itemstack);

        /// <summary>Takes one piece of the given fuel: the fire burns at its temperature for its burn time.</summary>
        public void igniteWithFuel(ItemStack stack)
        {
            var props = stack.Collectible.CombustibleProps;
            maxFuelBurnTime = fuelBurnTime = props.BurnDuration * BurnDurationModifier;
            maxTemperature = props.BurnTemperature;
            fuelSlot.TakeOut(1);
            fuelSlot.MarkDirty();
            MarkDirty(true);
        }

        /// <summary>The client opens (or closes) the firepit's dialog.</summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (Api is ICoreClientAPI capi) toggleInventoryDialogClient(byPlayer, () => new GuiDialogBlockEntity(DialogTitle, Inventory, Pos, capi));
            return true;
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            disposeRenderer();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            disposeRenderer();
        }

        void disposeRenderer()
        {
            if (renderer == null) return;
            (Api as ICoreClientAPI)?.Event.UnregisterRenderer(renderer, EnumRenderStage.OIT);
            renderer.Dispose();
            renderer = null;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("furnaceTemperature", furnaceTemperature);
            tree.SetInt("maxTemperature", maxTemperature);
            tree.SetFloat("oreCookingTime", inputStackCookingTime);
            tree.SetFloat("fuelBurnTime", fuelBurnTime);
            tree.SetFloat("maxFuelBurnTime", maxFuelBurnTime);
            tree.SetBool("canIgniteFuel", canIgniteFuel);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            furnaceTemperature = tree.GetFloat("furnaceTemperature", furnaceTemperature);
            maxTemperature = tree.GetInt("maxTemperature", maxTemperature);
            inputStackCookingTime = tree.GetFloat("oreCookingTime");
            fuelBurnTime = tree.GetFloat("fuelBurnTime");
            maxFuelBurnTime = tree.GetFloat("maxFuelBurnTime");
            canIgniteFuel = tree.GetBool("canIgniteFuel");
        }

        /// <summary>Draws the firepit's contents; the stand-in draws nothing.</summary>
        sealed class FirepitContentsRenderer : IRenderer
        {
            public double RenderOrder => 0.5;
            public int RenderRange => 24;
            public void OnRenderFrame(float deltaTime, EnumRenderStage stage) { }
            public void Dispose() { }
        }
    }
}
