using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace IndustrialStory;

public class ApparatusReactionVesselEntity : BlockEntityOpenableContainer, IGasEmitter, IApparatusDevice, IVesselState
{
    // Slot layout (6):
    //   0, 1, 2 - synthesis consumables (dual-purpose)
    //   3       - liquid byproducts AND liquid product (single shared slot)
    //   4       - solid byproducts AND solid product (single shared slot)
    //   5       - output slot
    // Gas output vents through the vessel's facing face; there is no gas slot.
    internal InventoryBase inventory;
    /// <summary>
    /// True from TryStartReaction until FinishReaction; while set, the tick only advances
    /// ticksElapsed and never tries to match a new recipe.
    /// </summary>
    public bool isReacting;
    /// <summary>
    /// Set only by TryIgnite and cleared only when an ignition recipe finishes, so an ignited
    /// vessel stays ignited until such a reaction completes.
    /// </summary>
    public bool isIgnited;
    public ApparatusRecipe reactingRecipe;
    /// <summary>
    /// How many whole recipe batches were consumed at start; FinishReaction emits products and gas
    /// this many times over.
    /// </summary>
    public int outputBatches;
    public int ticksElapsed;
    // Tick count at which the active reaction finishes.
    public int totalReactionTicks = 1;
    /// <summary>
    /// Display-only text, recomputed on every save so clients see the current prediction.
    /// </summary>
    public string previewOutput = "";
    private ReactionVesselRenderer renderer;

    private static readonly AssetLocation BubbleSound = new AssetLocation("sounds/sizzle");

    public override InventoryBase Inventory
    {
        get { return inventory; }
    }

    public override string InventoryClassName
    {
        get { return "amreactionvessel"; }
    }

    // 0..1 progress through the current reaction, for the block-info line and
    // the client render animation.
    public float Progress
    {
        get
        {
            // Guards against division by zero if a bad saved value arrives; normally
            // totalReactionTicks is kept at 1 or more.
            if (totalReactionTicks <= 0)
            {
                return 0;
            }
            return GameMath.Clamp((float)ticksElapsed / totalReactionTicks, 0f, 1f);
        }
    }

    // IVesselState accessors for the shared GUI.
    float IVesselState.VesselProgress => Progress;
    string IVesselState.VesselPreviewOutput => previewOutput;

    public string DeviceCode => "reactionvessel";

    private string DialogTitle => Lang.Get("industrialstory:block-reactionvessel");

    //the temperature of the stove, if any, that the vessel is on
    protected virtual float HeatTemperature => 0;

    public ApparatusReactionVesselEntity() : base()
    {
        // Six slots, matching the layout above; the hosted variant swaps this for a proxy over the
        // host's slots.
        inventory = new InventoryGeneric(6, null, null, NewSlot);
    }


    private ItemSlot NewSlot(int slotId, InventoryGeneric self)
    {
        if (slotId == 0 || slotId == 1 || slotId == 2)
        {
            // Slots 0 to 2 accept player input; every other index is output-only.
            return new ItemSlotDualPurpose(self, 10f);
        }
        else
        {
            return new ItemSlotDualPurposeOutput(self, 10f);
        }
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        // Registered on both sides, but OnGameTick returns on the client, so reaction state
        // advances only on the server.
        RegisterGameTickListener(OnGameTick, 50);
        if (api.Side == EnumAppSide.Server)
        {
            // Any slot change on the server triggers a resync so clients see inventory and preview
            // updates.
            inventory.SlotModified += _ => MarkDirty();
        }
        else if (api is ICoreClientAPI clientApi)
        {
            renderer = new ReactionVesselRenderer(this, clientApi);
            clientApi.Event.RegisterRenderer(renderer, EnumRenderStage.Opaque, "amreactionvessel");
        }
    }

    private void OnGameTick(float dt)
    {
        if (Api.Side != EnumAppSide.Server)
        {
            return;
        }
        TickServer(dt);
    }

    // Server tick logic, split out so a host block entity can drive it too.
    // The host's own OnGameTick registration is never called (its Initialize
    // is suppressed), so the host delegates here instead.
    protected void TickServer(float dt)
    {
        if (!isReacting)
        {
            // Called every 50 ms tick while idle, so a reaction starts as soon as the inputs and
            // conditions match.
            TryStartReaction();
        }
        else
        {
            ticksElapsed++;
            // Big reactions run over many ticks. When one finishes, emit its
            // products once and drop back to Idle; otherwise a periodic dirty
            // keeps viewers synced.
            if (ticksElapsed >= totalReactionTicks)
            {
                FinishReaction();
            }
            else if (ticksElapsed % 10 == 0)
            {
                MarkDirty();
            }
        }
    }

    protected virtual void TryStartReaction()
    {
        float temp = HeatTemperature;
        VesselInitiationState state = new VesselInitiationState(isIgnited, temp);
        ItemSlot[] inputSlots = { inventory[0], inventory[1], inventory[2] };
        ApparatusMatch match = ApparatusRecipeSystem.MatchVesselRecipe(Api.Side, inputSlots, state);
        if (match == null)
        {
            return;
        }
        // Instantaneous recipes take as many batches as the scarcest input allows; the others need
        // every input to divide evenly into the same batch count.
        int batches = match.Recipe.initiationType == "instantaneous"
            ? ComputeInstantaneousBatches(match, inputSlots)
            : ComputeBatches(match, inputSlots);
        if (batches <= 0)
        {
            return;
        }
        // Consume the inputs up front; the outputs appear when the reaction ends.
        int r = 0;
        // AllInputs and SlotBindings are walked in step: the r-th recipe input is taken from the
        // slot bound at index r.
        foreach (JsonItemStack input in match.Recipe.AllInputs())
        {
            int slotIndex = match.SlotBindings[r++];
            // Example: 2 per batch times 3 batches removes 6 items from the bound slot.
            inputSlots[slotIndex].TakeOut(input.ResolvedItemstack.StackSize * batches);
            inputSlots[slotIndex].MarkDirty();
        }
        isReacting = true;
        reactingRecipe = match.Recipe;
        outputBatches = batches;
        // Duration scales with batch count, for example 20 ticks per item times 3 batches gives 60
        // ticks, or 3 s at 50 ms; the floor of 1 means even a zero-tick recipe finishes on the
        // next tick.
        totalReactionTicks = Math.Max(1, match.Recipe.ticksPerItem * batches);
        ticksElapsed = 0;
        MarkDirty();
    }

    // Runs once, at the end of a reaction: emits every batch's products and
    // releases the gas, then drops back to Idle.
    private void FinishReaction()
    {
        ApparatusRecipe recipe = reactingRecipe;
        if (recipe != null)
        {
            for (int i = 0; i < outputBatches; i++)
            {
                EmitProductsForBatch(recipe);
            }
            if (recipe.gasOutput != null)
            {
                // Gas is released in bulk: the whole batch output goes out at
                // once to whatever is adjacent.
                PulseGasToAdjacent(recipe.gasOutput.Code, recipe.gasOutput.Quantity * outputBatches);
            }
        }
        // Only ignition recipes use up the ignition; heating and instantaneous recipes leave
        // isIgnited as it was.
        if (recipe?.initiationType == "ignition")
        {
            isIgnited = false;
        }
        isReacting = false;
        reactingRecipe = null;
        outputBatches = 0;
        // Reset to 1 rather than 0 so Progress never divides by zero while idle.
        totalReactionTicks = 1;
        ticksElapsed = 0;
        MarkDirty();
    }

    private void EmitProductsForBatch(ApparatusRecipe recipe)
    {
        if (recipe.liquidByproduct?.ResolvedItemstack != null)
        {
            MergeIntoSlot(3, recipe.liquidByproduct.ResolvedItemstack.Clone());
        }
        if (recipe.solidByproduct?.ResolvedItemstack != null)
        {
            MergeIntoSlot(4, recipe.solidByproduct.ResolvedItemstack.Clone());
        }
        if (recipe.product?.ResolvedItemstack != null)
        {
            ItemStack product = recipe.product.ResolvedItemstack.Clone();
            // Liquid and solid products share the byproduct slots 3 and 4, so they merge with any
            // byproduct of the same collectible.
            MergeIntoSlot(IsLiquidProduct(product) ? 3 : 4, product);
        }
    }

    private static bool IsLiquidProduct(ItemStack stack)
    {
        // Liquids are liquid-container items; everything else is a solid product.
        return BlockLiquidContainerBase.GetContainableProps(stack) != null;
    }

    // Position the vessel's gas output is emitted from. Resting variants emit
    // from their own block; the hosted variant overrides this.
    protected virtual BlockPos EmissionPos => Pos;

    // Pushes gas out the vessel's facing face to whatever absorbs it there.
    // Any IGasConsumer works. No-op if nothing receives it.
    protected virtual void PulseGasToAdjacent(string gasCode, int gasUnits)
    {
        BlockFacing direction = OutputFacing;
        if (direction == null)
        {
            return;
        }
        // The consumer's return value is ignored, so the vessel does not know whether the gas was
        // taken.
        if (Api.World.BlockAccessor.GetBlockEntity(EmissionPos.AddCopy(direction)) is IGasConsumer consumer)
        {
            consumer.TryAbsorbGas(gasCode, gasUnits);
        }
    }

    private void MergeIntoSlot(int slotIndex, ItemStack stack)
    {
        if (stack.StackSize <= 0)
        {
            return;
        }
        ItemSlot slot = inventory[slotIndex];
        if (slot.Empty)
        {
            // The clone from EmitProductsForBatch is stored directly; it is not copied again.
            slot.Itemstack = stack;
        }
        else if (slot.Itemstack.Collectible == stack.Collectible)
        {
            // The total is clamped to MaxStackSize; overflow, like a stack that cannot merge with a
            // different collectible already in the slot, is spilled into the world.
            int total = slot.Itemstack.StackSize + stack.StackSize;
            slot.Itemstack.StackSize = Math.Min(stack.Collectible.MaxStackSize, total);
            stack.StackSize = total - slot.Itemstack.StackSize;
        }
        if (slot.Itemstack != stack && stack.StackSize > 0)
        {
            Api.World.SpawnItemEntity(stack, EmissionPos.ToVec3d().Add(0.5, 0.5, 0.5));
        }
        slot.MarkDirty();
    }

    public bool CanIgnite()
    {
        // Ignite doesn't need a fixed temperature to satisfy, only that
        // content can react ignited.
        if (isIgnited || isReacting)
        {
            return false;
        }
        // The temperature is 0 so only recipes that need ignition, not heat, count toward allowing
        // ignition.
        VesselInitiationState state = new VesselInitiationState(true, 0);
        ApparatusMatch match = ApparatusRecipeSystem.MatchVesselRecipe(Api.Side, new ItemSlot[]
        {
            inventory[0],
            inventory[1],
            inventory[2]
        }, state);
        // A match on a non-ignition recipe does not allow igniting, even when the ignited flag
        // would be satisfied.
        return match != null && match.Recipe.initiationType == "ignition";
    }

    public bool TryIgnite()
    {
        if (!CanIgnite())
        {
            return false;
        }
        isIgnited = true;
        MarkDirty();
        return true;
    }

    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
        if (Api.Side == EnumAppSide.Client)
        {
            toggleInventoryDialogClient(byPlayer, delegate
            {
                return new GuiDialogReactionVessel(DialogTitle, inventory, Pos, Api as ICoreClientAPI, this);
            });
        }
        return true;
    }

    // The reaction/ignite state and output preview.
    internal void PackReactionState(ITreeAttribute tree)
    {
        tree.SetBool("isReacting", isReacting);
        tree.SetBool("isIgnited", isIgnited);
        tree.SetInt("outputBatches", outputBatches);
        tree.SetInt("totalReactionTicks", totalReactionTicks);
        tree.SetInt("ticksElapsed", ticksElapsed);
        // The recipe is saved by code and looked up again on load; an empty string means there is
        // no active recipe.
        tree.SetString("reactingRecipeCode", reactingRecipe?.code ?? "");
        tree.SetString("previewOutput", previewOutput);
    }

    internal void UnpackReactionState(ITreeAttribute tree, IWorldAccessor world)
    {
        isReacting = tree.GetBool("isReacting");
        isIgnited = tree.GetBool("isIgnited");
        outputBatches = tree.GetInt("outputBatches");
        // Old saves without this key fall back to 1, keeping Progress's divisor positive.
        totalReactionTicks = tree.TryGetInt("totalReactionTicks") ?? 1;
        ticksElapsed = tree.GetInt("ticksElapsed");
        string code = tree.GetString("reactingRecipeCode", "");
        // If the saved code is no longer registered, reactingRecipe becomes null while isReacting
        // may stay true. FinishReaction then resets state without emitting anything.
        reactingRecipe = !string.IsNullOrEmpty(code) && ApparatusRecipeSystem.RecipesByCode(world.Side).TryGetValue(code, out ApparatusRecipe r) ? r : null;
        previewOutput = tree.GetString("previewOutput", "");
    }

    // Synthesis produces one output batch per matched recipe-set. The vessel
    // holds up to stackSize of each input, so several whole batches can be
    // matched at once; the batch count is how many the inputs divide into
    // exactly. Returns 0 when the slots don't divide evenly into one batch per
    // input.
    internal static int ComputeBatches(ApparatusMatch match, ItemSlot[] inputSlots)
    {
        int batches = -1;
        int r = 0;
        foreach (JsonItemStack input in match.Recipe.AllInputs())
        {
            int committedSlot = match.SlotBindings[r++];
            int perBatch = input.ResolvedItemstack.StackSize;
            // Itemstack is read without a null check, which assumes the matcher bound only
            // non-empty slots.
            int inSlot = inputSlots[committedSlot].Itemstack.StackSize;
            // Example: 6 in the slot at 2 per batch gives 3; 5 at 2 per batch fails with 0,
            // because partial leftovers are not allowed.
            if (inSlot % perBatch != 0)
            {
                return 0;
            }
            int fromThisInput = inSlot / perBatch;
            if (batches < 0)
            {
                batches = fromThisInput;
            }
            else if (fromThisInput != batches)
            {
                return 0;
            }
        }
        // A recipe with no inputs leaves batches at -1, which is reported as 0.
        return Math.Max(0, batches);
    }

    // Instantaneous reactions: the bound inputs feed as many batches as the
    // least stocked one allows.
    internal static int ComputeInstantaneousBatches(ApparatusMatch match, ItemSlot[] inputSlots)
    {
        int batches = int.MaxValue;
        int r = 0;
        foreach (JsonItemStack input in match.Recipe.AllInputs())
        {
            int committedSlot = match.SlotBindings[r++];
            int perBatch = input.ResolvedItemstack.StackSize;
            int inSlot = inputSlots[committedSlot].Itemstack?.StackSize ?? 0;
            // Example: 7 of A at 2 each gives 3 and 5 of B at 1 each gives 5, so the minimum is 3
            // batches; leftovers stay in their slots.
            int fromThisInput = inSlot / perBatch;
            if (fromThisInput < batches)
            {
                batches = fromThisInput;
            }
        }
        // int.MaxValue remaining means no inputs were iterated, which counts as 0 batches.
        return batches == int.MaxValue ? 0 : batches;
    }

    // Title of the recipe's output product: the product's item name, or the
    // gas's name as a fallback.
    private string ComputePreviewOutput()
    {
        ApparatusRecipe r = reactingRecipe;
        bool invalid = false;
        if (r == null)
        {
            // Matches as if both ignited and infinitely hot, so the preview shows what the
            // contents could make under any initiation.
            VesselInitiationState ignited = new VesselInitiationState(true, float.MaxValue);
            ItemSlot[] inputs = { inventory[0], inventory[1], inventory[2] };
            ApparatusMatch match = ApparatusRecipeSystem.MatchVesselRecipe(Api.Side, inputs, ignited);
            if (match == null)
            {
                return "";
            }
            bool instantaneous = match.Recipe.initiationType == "instantaneous";
            int batches = instantaneous
                ? ComputeInstantaneousBatches(match, inputs)
                : ComputeBatches(match, inputs);
            if (batches <= 0)
            {
                // Instantaneous reactions show nothing when a bound input runs
                // dry; crafted reactions show "Recipe Error".
                if (instantaneous)
                {
                    return "";
                }
                invalid = true;
            }
            r = match.Recipe;
        }
        if (r == null)
        {
            return "";
        }
        string output = GetOutputName(r);
        if (string.IsNullOrEmpty(output))
        {
            return "";
        }
        if (invalid)
        {
            // The output name is passed lowercased into the shared "recipe error" string.
            return Lang.Get("mealcreation-recipeerror", output.ToLowerInvariant());
        }
        return r.initiationType switch
        {
            "ignition" => Lang.Get("industrialstory:reactionvessel-willproduce-ignited", output),
            "heating" => Lang.Get("industrialstory:reactionvessel-willproduce-heated", output, Lang.Get("{0}°C", (int) r.requiredTemperature)),
            _ => Lang.Get("industrialstory:reactionvessel-willproduce", output),
        };
    }

    internal void RefreshPreviewOutput()
    {
        previewOutput = ComputePreviewOutput();
    }

    internal static string GetOutputName(ApparatusRecipe recipe)
    {
        if (recipe.product?.ResolvedItemstack != null)
        {
            return recipe.product.ResolvedItemstack.GetName();
        }
        if (recipe.gasOutput != null)
        {
            // Uses only the path after the last colon, for example "domain:chlorine" becomes
            // "chlorine", as the lang key suffix and as the fallback text.
            string last = recipe.gasOutput.Code.Split(':')[^1];
            return Lang.GetIfExists("industrialstory:gas-" + last) ?? last;
        }
        if (recipe.liquidByproduct?.ResolvedItemstack != null)
        {
            return recipe.liquidByproduct.ResolvedItemstack.GetName();
        }
        if (recipe.solidByproduct?.ResolvedItemstack != null)
        {
            return recipe.solidByproduct.ResolvedItemstack.GetName();
        }
        return "";
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        PackReactionState(tree);
        // Overwrites the previewOutput that PackReactionState just wrote, so saved and synced data
        // always carries a fresh preview.
        tree.SetString("previewOutput", ComputePreviewOutput());
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
    {
        base.FromTreeAttributes(tree, world); // restores the inventory
        UnpackReactionState(tree, world);
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        if (isReacting && reactingRecipe != null)
        {
            dsc.AppendLine(Lang.Get("industrialstory:reactionvessel-reacting", (int)(Progress * 100f)));
        }
        else if (isIgnited)
        {
            dsc.AppendLine(Lang.Get("industrialstory:reactionvessel-ignited"));
        }

        for (int i = 0; i < 3; i++)
        {
            if (!inventory[i].Empty)
            {
                // Liquids are shown in litres; solids use a divisor of 1, so the count of items is
                // shown as if litres.
                float itemsPerLitre = BlockLiquidContainerBase.GetContainableProps(inventory[i].Itemstack)?.ItemsPerLitre ?? 1f;
                float litres = inventory[i].StackSize / itemsPerLitre;
                dsc.AppendLine(Lang.Get("industrialstory:receivingflask-product", litres.ToString("0.#"), inventory[i]?.Itemstack?.GetName()));
            }
        }
    }

    // Directly-placed vessel variants resolve their own facing from the block's
    // variant code; the hosted variant overrides this to read the stove's facing.
    protected virtual BlockFacing OutputFacing
        => BlockFacing.FromCode(Block?.Variant?["facing"]) ?? BlockFacing.NORTH;

    public override void OnBlockRemoved()
    {
        base.OnBlockRemoved();
        // Removal and unload both dispose the client renderer so it stops drawing for a block that
        // is gone.
        renderer?.Dispose();
    }

    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
        renderer?.Dispose();
    }

    public class ItemSlotDualPurpose : ItemSlotWatertight
    {
        public ItemSlotDualPurpose(InventoryBase inventory, float capacityLitres)
            : base(inventory, capacityLitres)
        {
        }

        public override bool CanHold(ItemSlot sourceSlot)
        {
            // Liquid-container blocks such as buckets can't be dropped in as items; liquid arrives
            // by pouring instead.
            if (sourceSlot?.Itemstack?.Block is BlockLiquidContainerBase)
            {
                return false;
            }
            return base.CanHold(sourceSlot);
        }
    }

    public class ItemSlotDualPurposeOutput : ItemSlotDualPurpose
    {
        public ItemSlotDualPurposeOutput(InventoryBase inventory, float capacityLitres)
            : base(inventory, capacityLitres)
        {
        }

        public override bool CanHold(ItemSlot sourceSlot)
        {
            // Slots 3 to 5 refuse all player insertion; only the vessel fills them.
            return false;
        }
    }
}
