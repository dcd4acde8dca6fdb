// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A barrel: slot 0 the input, slot 1 the liquid; a sealed barrel is closed and turns its contents into the recipe's output once the recipe's hours have passed.</summary>
    public class BlockEntityBarrel : BlockEntityLiquidContainer
    {
        public bool Sealed;
        public double SealedSinceTotalHours;
        /// <summary>The recipe the contents match (set by whoever fills the barrel).</summary>
        public BarrelRecipe CurrentRecipe;
        public BlockEntityBarrel() { inventory = new InventoryGeneric(2, null, null); }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            if (api.Side == EnumAppSide.Server) RegisterGameTickListener(OnEvery3Second, 3000);
        }

        /// <summary>Packet 1337 from the client seals the barrel when a recipe matches.</summary>
        public override void OnReceivedClientPacket(IPlayer player, int packetid, byte[] data)
        {
            if (packetid == 1337 && CurrentRecipe != null && !Sealed)
            {
                Sealed = true;
                SealedSinceTotalHours = Api.World.Calendar.TotalHours;
                MarkDirty(true);
            }
        }

        /// <summary>A sealed barrel whose recipe time has passed puts the output in slot 0, empties the liquid and unseals.</summary>
        void OnEvery3Second(float dt)
        {
            if (!Sealed || CurrentRecipe == null) return;
            if (Api.World.Calendar.TotalHours - SealedSinceTotalHours < CurrentRecipe.SealHours) return;
            var output = CurrentRecipe.Output?.ResolvedItemStack?.Clone();
            Inventory[0].Itemstack = output;
            Inventory[1].Itemstack = null;
            CurrentRecipe = null;
            Sealed = false;
            MarkDirty(true);
        }
    }
}
