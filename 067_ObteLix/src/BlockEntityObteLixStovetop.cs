using System;
using System.IO;
using System.Reflection;
using System.Text;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Util;

using ObteLix.Core;

namespace ObteLix
{
    public class BlockEntityObteLixStovetop : BlockEntityFirepit, IThermalEmitter
    {
        private const int STOVETOP_MAX_TEMP = 300;
        private const float HEAT_REDUCTION_FACTOR = 0.95f;
        private const int THERMAL_CHECK_INTERVAL = 950;
        private const int ACTIVE_HEAT_THRESHOLD = 5;

        private static readonly FieldInfo RendererField =
            typeof(BlockEntityFirepit).GetField("renderer", BindingFlags.NonPublic | BindingFlags.Instance);

        private static readonly FieldInfo InventoryField =
            typeof(BlockEntityFirepit).GetField("inventory", BindingFlags.NonPublic | BindingFlags.Instance);

        private ThermalNetworkNode networkNode;
        private StovetopPotRenderer stovetopRenderer;
        private string currentPotCode;
        private float cookSpeedMultiplier = 1f;

        public int CurrentTemperature { get; private set; } = 20;
        public int GetThermalOutput() => CurrentTemperature;

        // Returns the item placed in the slot directly below the cookingslot1 area.
        // In the current layout that is cookingslot2 (inputslot with pot); falls back to cookingslot3 (outputslot).
        public ItemStack PlacedVessel
            => Inventory?[1]?.Itemstack ?? Inventory?[2]?.Itemstack;

        public override string DialogTitle => Lang.Get("obtelix:stovetop-gui-title");
        public override string InventoryClassName => "stovetop";

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // Remove the parent firepit renderer that references Block.Variant["state"] — our
            // block does not have a "state" variant and will throw on every client frame.
            if (api.Side == EnumAppSide.Client && RendererField != null)
            {
                IRenderer renderer = RendererField.GetValue(this) as IRenderer;
                if (renderer != null)
                {
                    (api as ICoreClientAPI)?.Event.UnregisterRenderer(renderer, EnumRenderStage.OIT);
                    renderer.Dispose();
                    RendererField.SetValue(this, null);
                }
            }

            ConfigureSlots();

            networkNode = new ThermalNetworkNode(Pos, api.World, new[] { BlockFacing.DOWN });

            float jsonDefault = Block.Attributes?["cookSpeedMultiplier"].AsFloat(1.0f) ?? 1.0f;
            cookSpeedMultiplier = ObteLixSystem.Config?.GetCookSpeed(Block.Code?.Path, jsonDefault) ?? jsonDefault;

            if (api.Side == EnumAppSide.Server)
                RegisterGameTickListener(UpdateThermalInput, THERMAL_CHECK_INTERVAL);

            if (api.Side == EnumAppSide.Client)
                RegisterGameTickListener(UpdateClientGui, 200);
        }

        private void UpdateThermalInput(float dt)
        {
            int heatInput = GetAmbientTemperature();

            IThermalEmitter heatSource = networkNode.GetHeatSourceInDirection(BlockFacing.DOWN);
            // The stovetop only reads the emitter directly below it, at 95 percent of its output.
            // For example, 200 °C below gives 190 °C, and the result is capped at 300.
            if (heatSource != null)
                heatInput = (int)(heatSource.GetThermalOutput() * HEAT_REDUCTION_FACTOR);

            CurrentTemperature = Math.Min(heatInput, STOVETOP_MAX_TEMP);

            // Drive the parent firepit's thermal engine so its cooking logic recognises the block as hot.
            SetVirtualFirepitHeat(CurrentTemperature, GetAmbientTemperature());

            // Accelerate cooking when a speed multiplier is configured and the block is hot.
            // Compensate for the ×HEAT_REDUCTION_FACTOR scaling so the net effect equals the intended multiplier.
            if (cookSpeedMultiplier > 1f && inputStackCookingTime > 0 && CurrentTemperature > GetAmbientTemperature() + ACTIVE_HEAT_THRESHOLD)
                inputStackCookingTime += (cookSpeedMultiplier - 1f) * HEAT_REDUCTION_FACTOR;

            MoveOutputToInputIfNeeded();
            // The block is resent every tick on the server, so clients always see current
            // temperature and cooking progress.
            MarkDirty(true);
        }

        // Moves an item from the output slot back into the empty cooking slot so the player
        // does not need to manually swap positions in the pot.
        private void MoveOutputToInputIfNeeded()
        {
            ItemSlot cookSlot = Inventory?[1]; // cookingslot2
            ItemSlot outSlot  = Inventory?[2]; // cookingslot3

            if (cookSlot == null || outSlot == null) return;
            // The move happens only into an empty cook slot that accepts the item, so nothing is
            // overwritten or merged.
            if (cookSlot.Itemstack != null || outSlot.Itemstack == null) return;
            if (!cookSlot.CanHold(outSlot)) return;

            cookSlot.Itemstack = outSlot.TakeOutWhole();
            cookSlot.MarkDirty();
            outSlot.MarkDirty();
        }

        private int GetAmbientTemperature()
        {
            ClimateCondition climate = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues);
            return climate != null ? (int)climate.Temperature : 20;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            // Override parent: show our own temperature value (parent reads furnaceTemperature, which may drift)
            int ambient = GetAmbientTemperature() + ACTIVE_HEAT_THRESHOLD;
            // Within 5 degrees of ambient the block reads as Cold, matching the threshold used for
            // heating.
            if (CurrentTemperature <= ambient)
                dsc.AppendLine(Lang.Get("Temperature: {0}", Lang.Get("Cold")));
            else
                dsc.AppendLine(Lang.Get("Temperature: {0}°C", CurrentTemperature));

            InventorySmelting inv = Inventory as InventorySmelting;
            if (inv != null)
            {
                string output = inv.GetOutputText();
                if (!string.IsNullOrEmpty(output))
                    dsc.AppendLine(output);
            }

            if (inputStackCookingTime > 0)
            {
                float maxTime   = GetMaxCookingTime();
                int   percent   = maxTime > 0 ? (int)Math.Min(inputStackCookingTime / maxTime * 100, 100) : 0;
                // Remaining seconds are divided by the speed multiplier, so the estimate assumes
                // the boost applies for the whole rest of the cook.
                int   remaining = (int)Math.Ceiling(maxTime > 0 ? Math.Max((maxTime - inputStackCookingTime) / cookSpeedMultiplier, 0) : 0);
                dsc.AppendLine(Lang.Get("Cooking: {0}% (~{1}s remaining)", percent, remaining));
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("stovetopTemp", CurrentTemperature);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            CurrentTemperature = tree.GetInt("stovetopTemp", 20);

            // Push the cooking-slot limit to slots 3-6 so containers with 6 portions load correctly after world restart.
            if (Api != null)
                SyncCookingSlotLimits();
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (Api?.Side == EnumAppSide.Client)
                toggleInventoryDialogClient(byPlayer, () => new GuiDialogBlockEntityStovetop(DialogTitle, Inventory, Pos, Api as ICoreClientAPI));
            return true;
        }

        private void TearDownRenderer()
        {
            if (stovetopRenderer != null)
            {
                ICoreClientAPI capi = Api as ICoreClientAPI;
                if (capi != null)
                {
                    capi.Event.UnregisterRenderer(stovetopRenderer, EnumRenderStage.Opaque);
                    stovetopRenderer.Dispose();
                    stovetopRenderer = null;
                    currentPotCode = null;
                }
            }
        }

        public override void OnBlockRemoved()
        {
            TearDownRenderer();
            base.OnBlockRemoved();
        }

        public override void OnBlockUnloaded()
        {
            TearDownRenderer();
            base.OnBlockUnloaded();
        }

        // Our block JSON has no "state" or "enabled" variant, so the parent firepit's block
        // tesselator (which reads Block.Variant["state"]) must be bypassed. Return false
        // so the engine falls back to the default JSON-based block model rendering.
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator) => false;

        // Mirror stovetop cooking state into the values the parent firepit's logic expects.
        // fuelBurnTime must be > 0 so IsBurning is true (required for the heat recipe to register).
        private void SetVirtualFirepitHeat(float targetTemp, float ambientTemp)
        {
            furnaceTemperature = targetTemp;
            maxTemperature = (int)targetTemp;
            bool isHeating = targetTemp > ambientTemp + ACTIVE_HEAT_THRESHOLD;
            // Any fuel time above zero makes the parent treat the block as burning; zero turns
            // cooking off as soon as the heat falls below the threshold.
            fuelBurnTime = isHeating ? 10f : 0f;
            maxFuelBurnTime = isHeating ? 10f : 0f;
            canIgniteFuel = isHeating;
        }

        private void UpdateClientGui(float dt)
        {
            UpdateStovetopRenderer();

            // Drive the spinning flame particles inside the pot.
            bool heating = inputStackCookingTime > 0 && furnaceTemperature > 0;
            if (stovetopRenderer != null)
                stovetopRenderer.OnUpdate(heating ? furnaceTemperature : 0f);

            if (!(invDialog is GuiDialogBlockEntityStovetop gui) || !gui.IsOpened()) return;

            float maxTime = GetMaxCookingTime();
            gui.UpdateCookingProgress(inputStackCookingTime, maxTime);
            gui.UpdateTemperature(CurrentTemperature);

            float remaining = (maxTime > 0 && inputStackCookingTime > 0)
                ? Math.Max((maxTime - inputStackCookingTime) / cookSpeedMultiplier, 0)
                : -1f;
            gui.UpdateCookingTime(remaining);

            string outputText = (Inventory as InventorySmelting)?.GetOutputText();
            gui.UpdateRecipeName(outputText);
        }

        public float GetMaxCookingTime()
        {
            ItemStack itemStack = Inventory?[1]?.Itemstack;
            // With no item in the cooking slot, 30 seconds is used so the progress math never
            // divides by zero.
            if (itemStack == null) return 30f;
            return itemStack.Collectible.GetMeltingDuration(Api.World, Inventory, Inventory[1]);
        }

        private void UpdateStovetopRenderer()
        {
            if (Api == null || Api.Side == EnumAppSide.Server) return;
            ICoreClientAPI capi = Api as ICoreClientAPI;

            // A block in the cooking slot is the pot; otherwise a cooking container in the output slot is used.
            ItemStack potStack = Inventory?[1]?.Itemstack;
            ItemStack cookingStack = Inventory?[2]?.Itemstack;

            bool isContainer = false;
            ItemStack blockPot = null;
            if (potStack?.Block != null)
            {
                blockPot = potStack;
                isContainer = false;
            }
            else if (cookingStack?.Block != null)
            {
                bool isContainerItem =
                    cookingStack.Collectible is BlockCookedContainer ||
                    cookingStack.Collectible is BlockCookingContainer ||
                    cookingStack.Collectible is IInFirepitRendererSupplier;
                if (isContainerItem)
                {
                    blockPot = cookingStack;
                    isContainer = true;
                }
            }

            bool rendererExists = stovetopRenderer != null;
            // Distinguish in/out slot so switching the same pot item between them replaces the renderer.
            string newPotCode = blockPot != null
                ? blockPot.Collectible.Code?.ToString() + (isContainer ? ":out" : ":in")
                : null;

            if (blockPot != null)
            {
                // The renderer is rebuilt only when the pot or slot changes; the old one is
                // unregistered and disposed first, so at most one stays registered.
                if (!rendererExists || newPotCode != currentPotCode)
                {
                    if (rendererExists)
                    {
                        capi.Event.UnregisterRenderer(stovetopRenderer, EnumRenderStage.Opaque);
                        stovetopRenderer.Dispose();
                    }
                    stovetopRenderer = isContainer
                        ? new StovetopPotRenderer(capi, Pos, blockPot, skipOpaque: true)
                        : new StovetopPotRenderer(capi, Pos, blockPot);
                    capi.Event.RegisterRenderer(stovetopRenderer, EnumRenderStage.Opaque);
                    currentPotCode = newPotCode;
                }
            }
            else if (rendererExists)
            {
                capi.Event.UnregisterRenderer(stovetopRenderer, EnumRenderStage.Opaque);
                stovetopRenderer.Dispose();
                stovetopRenderer = null;
                currentPotCode = null;
            }
        }

        private void ConfigureSlots()
        {
            if (InventoryField == null) return;
            InventorySmelting inv = InventoryField.GetValue(this) as InventorySmelting;
            if (inv == null) return;

            FieldInfo slotsField = typeof(InventorySmelting).GetField("slots", BindingFlags.NonPublic | BindingFlags.Instance);
            if (slotsField == null) return;
            ItemSlot[] slots = slotsField.GetValue(inv) as ItemSlot[];
            // The code relies on the firepit layout of at least 7 slots: fuel, cooking, output and
            // four pot slots. Any other layout leaves the inventory unchanged.
            if (slots == null || slots.Length < 7) return;

            // Slot 0 (fuel slot): blocked entirely — no fuel needed for stovetop
            slots[0] = new ItemSlotBlocked(inv);

            // Slot 1 (cooking slot 1): accepts cooking vessels and large stacks
            ItemSlot existingSlot = slots[1];
            var newSlot = new ItemSlotCookingVessel(inv);
            // An item already in slot 1 is moved into the replacement slot so it is not lost.
            if (existingSlot?.Itemstack != null)
                newSlot.Itemstack = existingSlot.Itemstack;
            slots[1] = newSlot;

            slotsField.SetValue(inv, slots);
            SyncCookingSlotLimits();
        }

        // Copy maxContainerSlotStackSize from the cooking vessel to the cooking-pot slots
        // so multi-portion containers get their full capacity.
        private void SyncCookingSlotLimits()
        {
            ItemStack potStack = Inventory?[1]?.Itemstack;
            // Slots 3 to 6 default to 6 per slot unless the vessel in slot 1 sets
            // maxContainerSlotStackSize.
            int maxSize = 6;
            if (potStack?.ItemAttributes != null)
                maxSize = potStack.ItemAttributes["maxContainerSlotStackSize"].AsInt(6);
            for (int i = 3; i <= 6; i++)
            {
                ItemSlot slot = Inventory?[i];
                if (slot != null) slot.MaxSlotStackSize = maxSize;
            }
        }
    }
}
