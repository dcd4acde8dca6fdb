/*
 * Keeps a receiving flask's block variant in step with its surroundings and lets it turn gas into
 * a liquid product. The block chooses "extended" or "standalone" according to whether the
 * neighbour in its facing direction is a reaction vessel or a stove in reaction mode holding one.
 * That choice is made at placement, redone on every neighbour change, and redone on a
 * once-per-second server poll from the entity. The entity holds a water slot and a product slot,
 * and TryAbsorbGas converts incoming gas into whole recipe batches limited by gas, water and free
 * product space.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace IndustrialStory;

// A receiving flask. Its variant follows what stands next to it in its facing
// direction:
//   standalone - no reaction vessel there
//   extended   - a reaction vessel (or a stove holding one) is there
public class ApparatusReceivingFlask : Block
{
    public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
    {
        // Facing follows the suggested horizontal orientation; anything that
        // doesn't resolve to a known variant falls through to base placement.
        BlockFacing baseFacing = SuggestedHVOrientation(byPlayer, blockSel)[0];
        // The first suggested horizontal orientation is the flask's facing, and the neighbour one
        // step that way decides the extension.
        string extension = IsVesselAt(world, blockSel.Position.AddCopy(baseFacing)) ? "extended" : "standalone";
        Block variant = ResolveVariant(world, extension, baseFacing.Code);
        // A null or id-0 lookup means no block exists for that extension and facing code, so the
        // default placement runs instead.
        if (variant != null && variant.Id != 0)
        {
            world.BlockAccessor.SetBlock(variant.Id, blockSel.Position);
            return true;
        }
        return base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);
    }

    public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibPos)
    {
        base.OnNeighbourBlockChange(world, pos, neibPos);
        // Any neighbour change re-runs the check, including one that is not in the facing
        // direction.
        UpdateExtensionFromAdjacency(world, pos);
    }

    // Swaps to the extended/standalone variant after a vessel is placed or
    // removed next to this flask. Called on neighbour changes and from the
    // block entity's periodic poll.
    public void UpdateExtensionFromAdjacency(IWorldAccessor world, BlockPos pos)
    {
        // Both the extension and the facing are read from this block's own variant codes, so a
        // flask without them cannot be re-evaluated.
        string current = Variant["extension"];
        string facingCode = Variant["facing"];
        BlockFacing facing = BlockFacing.FromCode(facingCode);
        if (facing == null)
        {
            return;
        }
        string desired = IsVesselAt(world, pos.AddCopy(facing)) ? "extended" : "standalone";
        // When the flask already shows the right variant, nothing is exchanged and no block update
        // happens.
        if (desired == current)
        {
            return;
        }
        Block variant = ResolveVariant(world, desired, facingCode);
        // Comparing against this block's own Id stops a variant from being swapped onto itself.
        if (variant != null && variant.Id != 0 && variant.Id != Id)
        {
            world.BlockAccessor.ExchangeBlock(variant.Id, pos);
        }
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }
        // Right-clicks go to the block entity, which opens the dialog on the client.
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is ApparatusReceivingFlaskEntity entity)
        {
            return entity.OnPlayerRightClick(byPlayer, blockSel);
        }
        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    // True when a reaction vessel stands at pos.
    private static bool IsVesselAt(IWorldAccessor world, BlockPos pos)
    {
        Block block = world.BlockAccessor.GetBlock(pos);
        if (block is ApparatusReactionVessel)
        {
            return true;
        }
        // A stove (either half of it) in reaction mode that holds a vessel
        // counts too.
        BlockPos stovePos = null;
        // BlockStoveTop counts as the upper half of a stove, so the stove entity is looked up one
        // block below it.
        if (block is BlockStove)
        {
            stovePos = pos;
        }
        else if (block is BlockStoveTop)
        {
            stovePos = pos.DownCopy(1);
        }
        if (stovePos == null)
        {
            return false;
        }
        // This reads live stove entity state, which can change without any block change nearby, so
        // neighbour events alone would miss it.
        return world.BlockAccessor.GetBlockEntity(stovePos) is BlockEntityStove stove
            && stove.InReactionMode && stove.HasVessel;
    }

    private Block ResolveVariant(IWorldAccessor world, string extension, string facingCode)
    {
        // For example, extension "extended" with facing "north" resolves
        // "apparatus-receivingflask-extended-north" in this block's own domain.
        AssetLocation code = new AssetLocation(Code.Domain, "apparatus-receivingflask-" + extension + "-" + facingCode);
        return world.BlockAccessor.GetBlock(code);
    }
}

public class ApparatusReceivingFlaskEntity : BlockEntityOpenableContainer, IGasConsumer, IApparatusDevice
{
    /// <summary>
    /// Capacities are in litres and are turned into item counts through the liquid's ItemsPerLitre
    /// when batches are computed.
    /// </summary>
    public const int MaxWaterLitres = 10;
    public const int MaxProductLitres = 10;

    // Slot 0: water (recipe pairing key, consumed per absorption).
    // Slot 1: product (recipe output accumulates here).
    internal InventoryGeneric inventory;
    private ReceivingFlaskRenderer renderer;

    public override InventoryBase Inventory => inventory;

    public override string InventoryClassName => "amreceivingflask";

    public ItemSlot WaterSlot => inventory[0];
    public ItemSlot ProductSlot => inventory[1];

    public string DeviceCode => "receivingflask";

    private string DialogTitle => Lang.Get("industrialstory:block-apparatus-receivingflask");

    public ApparatusReceivingFlaskEntity() : base()
    {
        inventory = new InventoryGeneric(2, null, null, NewSlot);
    }

    private ItemSlot NewSlot(int slotId, InventoryGeneric self)
    {
        if (slotId == 0)
        {
            return new ItemSlotWatertight(self, MaxWaterLitres);
        }
        return new ItemSlotWatertight(self, MaxProductLitres);
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        if (api.Side == EnumAppSide.Server)
        {
            // The poll runs only on the server, once every 1000 ms, to pick up stove changes that
            // raise no neighbour event.
            RegisterGameTickListener(OnAdjacencyPoll, 1000);
        }
        if (api is ICoreClientAPI clientApi)
        {
            renderer = new ReceivingFlaskRenderer(this, clientApi);
            clientApi.Event.RegisterRenderer(renderer, EnumRenderStage.Opaque, "amreceivingflask");
        }
    }

    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
        if (Api.Side == EnumAppSide.Client)
        {
            toggleInventoryDialogClient(byPlayer, delegate
            {
                return new GuiDialogReceivingFlask(DialogTitle, inventory, Pos, Api as ICoreClientAPI);
            });
        }
        return true;
    }

    private void OnAdjacencyPoll(float dt)
    {
        if (Block is ApparatusReceivingFlask flask)
        {
            flask.UpdateExtensionFromAdjacency(Api.World, Pos);
        }
    }

    // Server-side synthesis: match the gas against a known flask recipe,
    // compute the largest whole batch the current state can hold (gas and
    // water per batch, product capped against the flask's remaining space),
    // and apply it. Returns false when no batch can be carried out, in which
    // case nothing is consumed.
    public bool TryAbsorbGas(string gasCode, int gasUnits)
    {
        // Absorption runs only on the server, and a client caller always gets false.
        if (Api?.Side != EnumAppSide.Server)
        {
            return false;
        }
        ApparatusRecipe recipe = ApparatusRecipeSystem.MatchFlaskRecipe(Api.Side, gasCode);
        if (recipe == null)
        {
            return false;
        }
        // A recipe without a gas input needs one gas unit per batch; without water or product
        // inputs, the per-batch amount is 0.
        int gasPerBatch = recipe.gasInput?.Quantity ?? 1;
        int waterPerBatch = recipe.endInput?.ResolvedItemstack?.StackSize ?? 0;
        int productPerBatch = recipe.product?.ResolvedItemstack?.StackSize ?? 0;

        int byGas = gasUnits / gasPerBatch;
        // When the recipe needs no water, water never limits, so byWater equals byGas. A water
        // slot holding a different collectible allows 0 batches.
        int byWater = waterPerBatch > 0
            ? (WaterSlot.Empty || WaterSlot.Itemstack.Collectible == recipe.endInput.ResolvedItemstack.Collectible
                ? WaterSlot.StackSize / waterPerBatch
                : 0)
            : byGas;

        int byProduct = byGas;
        if (productPerBatch > 0)
        {
            if (recipe.product?.ResolvedItemstack != null)
            {
                float itemsPerLitre = BlockLiquidContainerBase.GetContainableProps(recipe.product.ResolvedItemstack)?.ItemsPerLitre ?? 1f;
                // Free space is capacity minus the current count. For example, at 100 items per
                // litre the capacity is 1000; with 400 stored and 100 per batch, (1000-400)/100
                // gives 6 batches.
                int capacity = (int)(MaxProductLitres * itemsPerLitre);
                int existing = ProductSlot.Empty ? 0 : ProductSlot.StackSize;
                if (!ProductSlot.Empty && ProductSlot.Itemstack.Collectible != recipe.product.ResolvedItemstack.Collectible)
                {
                    byProduct = 0;
                }
                else
                {
                    byProduct = (capacity - existing) / productPerBatch;
                }
            }
        }

        // Worked example: 5 gas units at 2 per batch give byGas 2, and 300 water at 100 per batch
        // give byWater 3. With byProduct 6, the result is 2 batches.
        int batches = Math.Min(byGas, Math.Min(byWater, byProduct));
        if (batches <= 0)
        {
            return false;
        }

        if (waterPerBatch > 0)
        {
            // After this point nothing can fail, so water and product change together or not at
            // all.
            WaterSlot.TakeOut(batches * waterPerBatch);
        }

        if (productPerBatch > 0)
        {
            if (recipe.product?.ResolvedItemstack != null)
            {
                int total = batches * productPerBatch;
                if (ProductSlot.Empty)
                {
                    ItemStack product = recipe.product.ResolvedItemstack.Clone();
                    product.StackSize = total;
                    ProductSlot.Itemstack = product;
                }
                else
                {
                    // A non-empty product slot already holds the recipe's collectible here, and
                    // byProduct kept the new total within capacity.
                    ProductSlot.Itemstack.StackSize += total;
                }
            }
        }

        // The recipe's optional byproducts (solidByproduct/liquidByproduct) are
        // ignored: the flask has no byproduct slot.
        if (recipe.solidByproduct?.ResolvedItemstack != null || recipe.liquidByproduct?.ResolvedItemstack != null)
        {
            Api.Logger.Warning("[AM] Flask recipe '{0}' declares byproducts but the flask has no byproduct slot; ignoring", recipe.code);
        }

        // Both slots and the entity are marked dirty so clients see the new amounts.
        WaterSlot.MarkDirty();
        ProductSlot.MarkDirty();
        MarkDirty();
        return true;
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        if (!WaterSlot.Empty)
        {
            float itemsPerLitre = BlockLiquidContainerBase.GetContainableProps(WaterSlot.Itemstack)?.ItemsPerLitre ?? 1f;
            // Non-liquid stacks count as one item per litre, and the amount is shown with at most
            // one decimal.
            float litres = WaterSlot.StackSize / itemsPerLitre;
            dsc.AppendLine(Lang.Get("industrialstory:receivingflask-water", litres.ToString("0.#")));
        }
        if (!ProductSlot.Empty)
        {
            float itemsPerLitre = BlockLiquidContainerBase.GetContainableProps(ProductSlot.Itemstack)?.ItemsPerLitre ?? 1f;
            float litres = ProductSlot.StackSize / itemsPerLitre;
            dsc.AppendLine(Lang.Get("industrialstory:receivingflask-product", litres.ToString("0.#"), ProductSlot.Itemstack.GetName()));
        }
    }

    public override void OnBlockRemoved()
    {
        base.OnBlockRemoved();
        // Only the client creates a renderer, so on the server this is null and skipped.
        renderer?.Dispose();
    }

    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
        renderer?.Dispose();
    }
}
