/*
 * Runs a 16-slot shelf block entity that stores beeswax, honeycomb, two potted plants and honey as
 * liquid, and draws their fill levels and plants on the client. Player actions enter through the
 * public Try*, CanAccept* and OnHoneyJarInteract methods, which check the slot kind through
 * BlockBeekeepingShelves predicates, move items or litres, and then mark slots dirty. Every change
 * that affects visuals sets meshesDirty, which makes OnTesselation rebuild one cached mesh holding
 * the shelf body plus the wax and honey fills. Plant meshes are kept apart in flowerpotSlotMeshes
 * and are rebuilt only in Initialize and FromTreeAttributes. The nested slot classes and
 * ShapeTextureSource supply per-slot stack limits and plant textures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AlteVik.Shared.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.BeekeepingShelves
{
    public sealed class BlockEntityBeekeepingShelves : BlockEntityDisplay
    {
        /// <summary>
        /// Also used as the divisor in GenBeeswaxFillMesh, so a slot holding 128 wax draws
        /// completely full.
        /// </summary>
        private const int BeeswaxSlotCapacity = 128;
        private const int HoneycombSlotCapacity = 64;
        /// <summary>
        /// Sets both the liquid slot capacity and the denominator for the honey fill ratio and the
        /// block info readout.
        /// </summary>
        private const float HoneyJarCapacityLitres = 10f;
        /// <summary>
        /// Tried after the stack's own inContainerTexture; the survival-domain location below is
        /// the final fallback before the unknown texture.
        /// </summary>
        private static readonly AssetLocation BeeswaxFillTexture = new("game:item/resource/beeswaxcrate");
        private static readonly AssetLocation BeeswaxFillTextureSurvivalFallback = new("survival:item/resource/beeswaxcrate");
        private static readonly AssetLocation HoneyFillTexture = new("game:block/liquid/honey");
        /// <summary>
        /// Floor for any nonzero fill ratio, so a nearly empty slot still shows a thin layer and
        /// does not vanish.
        /// </summary>
        private const float MinVisibleFillRatio = 0.08f;
        /// <summary>
        /// Plant Y offset used only when the plant's container props carry no transform of their
        /// own.
        /// </summary>
        private const float FlowerpotFillHeight = 0.375f;
        private InventoryGeneric inventory;
        /// <summary>
        /// Shelf body with the wax and honey fills merged in; rebuilt in OnTesselation whenever
        /// meshesDirty is set or it is null.
        /// </summary>
        private MeshData blockMesh;
        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "beekeepingshelves";
        public override int DisplayedItems => 16;
        /// <summary>
        /// Starts true so the first tesselation always builds blockMesh.
        /// </summary>
        private bool meshesDirty = true;
        /// <summary>
        /// Variant mesh cache created with default values for the material and ceramic keys; it
        /// reads the stored variant in FromTreeAttributes and writes it back in ToTreeAttributes.
        /// </summary>
        private readonly MellariaBlockVariantMeshCache blockVariantMesh = new(("material", "oak"), ("ceramic", "cream"));
        /// <summary>
        /// Entry i holds the plant mesh for slot 6 + i; null means that pot is drawn empty.
        /// </summary>
        private readonly MeshData?[] flowerpotSlotMeshes = new MeshData?[2];

        public BlockEntityBeekeepingShelves()
        {
            inventory = CreateInventory();
        }

        /// <summary>
        /// EnsureInventory runs before the base call because the base Initialize works with
        /// Inventory; flowerpot meshes are regenerated here since, on the client, the API only
        /// becomes available at this point.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            EnsureInventory();
            base.Initialize(api);
            meshesDirty = true;
            RegenerateFlowerpotMeshes();
        }

        /// <summary>
        /// Runs on load and whenever the client gets a sync; it rereads the variant, marks the body
        /// mesh stale, rebuilds the plant meshes and then asks for a redraw, in that order, so the
        /// redraw sees the new contents.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            EnsureInventory();
            base.FromTreeAttributes(tree, worldForResolving);
            blockVariantMesh.UpdateFromTreeAttributes(tree);
            meshesDirty = true;
            RegenerateFlowerpotMeshes();
            RedrawAfterReceivingTreeAttributes(worldForResolving);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            blockVariantMesh.EnsureTreeAttributes(tree);
        }

        /// <summary>
        /// Contents spill only on the server, at the block centre (Pos plus 0.5 on each axis), so
        /// clients do not spawn duplicate drops.
        /// </summary>
        public override void OnBlockBroken(IPlayer? byPlayer = null)
        {
            if (inventory is not null && Api?.Side == EnumAppSide.Server)
            {
                DropContents(Pos.ToVec3d().Add(0.5));
            }
            base.OnBlockBroken(byPlayer);
        }

        public override void DropContents(Vec3d atPos)
        {
            StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
        }

        /// <summary>
        /// Accepts any beeswax into an empty beeswax slot; a filled slot takes more only if the
        /// stack matches (ignoring the globally ignored attributes) and holds fewer than 128.
        /// </summary>
        public bool CanAcceptBeeswax(ItemStack? stack, int slotIndex)
        {
            if (inventory is null || Api is null || !BlockBeekeepingShelves.IsBeeswaxSlot(slotIndex))
            {
                return false;
            }

            if (!IsAcceptedBeeswax(stack))
            {
                return false;
            }

            var slot = inventory[slotIndex];
            if (slot.Empty || slot.Itemstack is null)
            {
                return true;
            }

            return slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes) &&
                slot.StackSize < BeeswaxSlotCapacity;
        }

        /// <summary>
        /// Mirrors CanAcceptBeeswax for honeycomb slots with a cap of 64.
        /// </summary>
        public bool CanAcceptHoneycomb(ItemStack? stack, int slotIndex)
        {
            if (inventory is null || Api is null || !BlockBeekeepingShelves.IsHoneycombSlot(slotIndex))
            {
                return false;
            }

            if (!IsAcceptedHoneycomb(stack))
            {
                return false;
            }

            var slot = inventory[slotIndex];
            if (slot.Empty || slot.Itemstack is null)
            {
                return true;
            }

            return slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes) &&
                   slot.StackSize < HoneycombSlotCapacity;
        }

        /// <summary>
        /// Moves wax from the player's slot, clamping the request to at least 1, to what the source
        /// holds and to the room left. For example, a request of 10 with 40 in hand and 120 already
        /// stored moves min(10, 40, 8) = 8.
        /// </summary>
        public bool TryPutBeeswax(ItemSlot sourceSlot, int slotIndex, int quantity)
        {
            if (Api is null || inventory is null || sourceSlot.Empty || sourceSlot.Itemstack is null || !CanAcceptBeeswax(sourceSlot.Itemstack, slotIndex))
            {
                return false;
            }

            var targetSlot = inventory[slotIndex];
            targetSlot.MaxSlotStackSize = BeeswaxSlotCapacity;

            // Math.Max(quantity, 1) turns zero or negative requests into a single-item move.
            var moveQuantity = Math.Min(Math.Min(Math.Max(quantity, 1), sourceSlot.StackSize), BeeswaxSlotCapacity - targetSlot.StackSize);
            if (moveQuantity <= 0)
            {
                return false;
            }

            var moved = StorageTransferUtil.MoveIntoSlot(sourceSlot, targetSlot, moveQuantity);
            // A zero result from the move helper leaves both slots untouched, so nothing is marked
            // dirty.
            if (moved <= 0)
            {
                return false;
            }

            sourceSlot.MarkDirty();
            targetSlot.MarkDirty();
            MarkVisualDirty();
            return true;
        }

        /// <summary>
        /// int.MaxValue asks for the whole stack; any other value is clamped to the range 1 through
        /// the stack size. The actual hand-over or drop is done by
        /// StorageTransferUtil.TryTakeFromSlot at the block centre offset.
        /// </summary>
        public bool TryTakeBeeswax(IPlayer? byPlayer, int slotIndex, int quantity)
        {
            if (Api is null || inventory is null || !BlockBeekeepingShelves.IsBeeswaxSlot(slotIndex))
            {
                return false;
            }

            var slot = inventory[slotIndex];
            if (slot.Empty || slot.Itemstack is null)
            {
                return false;
            }

            var takeQuantity = quantity == int.MaxValue
                ? slot.StackSize
                : Math.Min(Math.Max(quantity, 1), slot.StackSize);

            if (!StorageTransferUtil.TryTakeFromSlot(Api, Pos, byPlayer, slot, takeQuantity, new Vec3d(0.5, 0.5, 0.5)))
            {
                return false;
            }

            MarkVisualDirty();
            return true;
        }
        /// <summary>
        /// Same clamping as TryPutBeeswax but against the 64-item honeycomb cap; a request of 100
        /// with 30 in hand and 50 stored moves min(100, 30, 14) = 14.
        /// </summary>
        public bool TryPutHoneycomb(ItemSlot sourceSlot, int slotIndex, int quantity)
        {
            if (Api is null || inventory is null || sourceSlot.Empty || sourceSlot.Itemstack is null || !CanAcceptHoneycomb(sourceSlot.Itemstack, slotIndex))
            {
                return false;
            }

            var targetSlot = inventory[slotIndex];
            targetSlot.MaxSlotStackSize = HoneycombSlotCapacity;

            var moveQuantity = Math.Min(Math.Min(Math.Max(quantity, 1), sourceSlot.StackSize), HoneycombSlotCapacity - targetSlot.StackSize);
            if (moveQuantity <= 0)
            {
                return false;
            }

            var moved = StorageTransferUtil.MoveIntoSlot(sourceSlot, targetSlot, moveQuantity);
            if (moved <= 0)
            {
                return false;
            }

            sourceSlot.MarkDirty();
            targetSlot.MarkDirty();
            MarkVisualDirty();
            return true;
        }

        /// <summary>
        /// Same take rules as TryTakeBeeswax, restricted to honeycomb slots.
        /// </summary>
        public bool TryTakeHoneycomb(IPlayer? byPlayer, int slotIndex, int quantity)
        {
            if (Api is null || inventory is null || !BlockBeekeepingShelves.IsHoneycombSlot(slotIndex))
            {
                return false;
            }

            var slot = inventory[slotIndex];
            if (slot.Empty || slot.Itemstack is null)
            {
                return false;
            }

            var takeQuantity = quantity == int.MaxValue
                ? slot.StackSize
                : Math.Min(Math.Max(quantity, 1), slot.StackSize);

            if (!StorageTransferUtil.TryTakeFromSlot(Api, Pos, byPlayer, slot, takeQuantity, new Vec3d(0.5, 0.5, 0.5)))
            {
                return false;
            }

            MarkVisualDirty();
            return true;
        }

        /// <summary>
        /// Returns the held collectible's own maximum stack size, at least 1; out-of-range indices
        /// or empty slots give 1.
        /// </summary>
        public int GetTakeStackSize(int slotIndex)
        {
            if (inventory is null || slotIndex < 0 || slotIndex >= DisplayedItems)
            {
                return 1;
            }

            var stack = inventory[slotIndex].Itemstack;
            return Math.Max(1, stack?.Collectible?.MaxStackSize ?? 1);
        }

        /// <summary>
        /// A pot accepts one plant only when the slot is empty and the stack carries usable
        /// small-container plant props; the props lookup cannot throw here because the Safe wrapper
        /// catches errors.
        /// </summary>
        public bool CanAcceptFlowerpotPlant(ItemStack? stack, int slotIndex)
        {
            if (inventory is null || Api is null || !BlockBeekeepingShelves.IsFlowerpotSlot(slotIndex))
            {
                return false;
            }

            if (!TryGetSmallPlantContainerPropsSafe(stack, out _))
            {
                return false;
            }

            return inventory[slotIndex].Empty;
        }

        /// <summary>
        /// Moves exactly one plant from the source slot. The planting sound plays on the server
        /// only, and the first-person hand animation runs only when the acting player is the local
        /// client player.
        /// </summary>
        public bool TryPutFlowerpotPlant(ItemSlot sourceSlot, int slotIndex, IPlayer byPlayer)
        {
            if (Api is null || inventory is null || sourceSlot.Empty || sourceSlot.Itemstack is null ||
                !CanAcceptFlowerpotPlant(sourceSlot.Itemstack, slotIndex))
            {
                return false;
            }

            if (sourceSlot.TryPutInto(Api.World, inventory[slotIndex], 1) <= 0)
            {
                return false;
            }

            if (Api.Side == EnumAppSide.Server)
            {
                Api.World.PlaySoundAt(new AssetLocation("sounds/block/plant"), Pos, 0, null, true, 32f, 1f);
            }

            if (byPlayer is IClientPlayer clientPlayer)
            {
                clientPlayer.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
            }

            sourceSlot.MarkDirty();
            inventory[slotIndex].MarkDirty();
            MarkVisualDirty();
            return true;
        }

        /// <summary>
        /// Takes the single plant out of the pot; the sound plays only on the server, as with
        /// planting.
        /// </summary>
        public bool TryTakeFlowerpotPlant(IPlayer byPlayer, int slotIndex)
        {
            if (Api is null || inventory is null || !BlockBeekeepingShelves.IsFlowerpotSlot(slotIndex))
            {
                return false;
            }

            var slot = inventory[slotIndex];
            if (!StorageTransferUtil.TryTakeFromSlot(Api, Pos, byPlayer, slot, 1, new Vec3d(0.5, 0.5, 0.5)))
            {
                return false;
            }

            if (Api.Side == EnumAppSide.Server)
            {
                Api.World.PlaySoundAt(new AssetLocation("sounds/block/plant"), Pos, 0, null, true, 32f, 1f);
            }

            MarkVisualDirty();
            return true;
        }
        /// <summary>
        /// Routes a click on a honey jar slot. Held items flagged handleLiquidContainerInteract get
        /// the first chance and can claim the click with PreventDefault. After that, liquid
        /// containers either pour into the jar (sources) or fill from it (sinks), and the take and
        /// put modifiers select which direction is attempted.
        /// </summary>
        public bool OnHoneyJarInteract(IPlayer byPlayer, int slotIndex)
        {
            if (Api is null || inventory is null || !BlockBeekeepingShelves.IsHoneyJarSlot(slotIndex))
            {
                return false;
            }

            var heldSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (!heldSlot.Empty &&
                heldSlot.Itemstack?.Collectible.Attributes?["handleLiquidContainerInteract"].AsBool(false) == true)
            {
                var handHandling = EnumHandHandling.NotHandled;
                heldSlot.Itemstack.Collectible.OnHeldInteractStart(
                    heldSlot,
                    byPlayer.Entity,
                    null,
                    null,
                    firstEvent: true,
                    ref handHandling
                );

                // Either prevent-default result means the held item handled the click itself, so
                // the jar does no transfer.
                if (handHandling is EnumHandHandling.PreventDefault or EnumHandHandling.PreventDefaultAction)
                {
                    return true;
                }
            }

            if (heldSlot.Empty || heldSlot.Itemstack?.Collectible is not ILiquidInterface liquidInterface)
            {
                return false;
            }

            var takeSingle = StorageInteractionUtil.IsLiquidTakeSingleModifier(byPlayer);
            var putSingle = StorageInteractionUtil.IsLiquidPutSingleModifier(byPlayer);

            // The take-single modifier suppresses pouring so that the click can only fill the held
            // container.
            if (!takeSingle &&
                liquidInterface is ILiquidSource liquidSource)
            {
                // Returning here also skips the fill attempt below, even if the same item is a
                // sink.
                if (!liquidSource.AllowHeldLiquidTransfer)
                {
                    return false;
                }

                if (TryPutHeldHoneyIntoJar(byPlayer, heldSlot, slotIndex, liquidSource, putSingle))
                {
                    return true;
                }
            }

            // The put-single modifier suppresses filling, so a put-modified click never drains the
            // jar.
            if (!putSingle &&
                liquidInterface is ILiquidSink liquidSink)
            {
                if (!liquidSink.AllowHeldLiquidTransfer)
                {
                    return false;
                }

                if (TryFillHeldContainerFromHoneyJar(byPlayer, heldSlot, slotIndex, liquidSink, takeSingle))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the selection box index under the crosshair as the slot index, so boxes are
        /// expected to line up with slots 0 to 15; without a valid box the base text is shown.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            var selectionBoxIndex = forPlayer?.CurrentBlockSelection?.SelectionBoxIndex;
            var slotIndex = selectionBoxIndex ?? -1;
            if (inventory is null || slotIndex < 0 || slotIndex >= DisplayedItems)
            {
                base.GetBlockInfo(forPlayer, sb);
                return;
            }

            var slot = inventory[slotIndex];
            if (slot.Empty || slot.Itemstack is null)
            {
                sb.AppendLine(Lang.Get("Empty"));
                return;
            }

            if (BlockBeekeepingShelves.IsFlowerpotSlot(slotIndex))
            {
                sb.AppendLine(Lang.Get("Planted: {0}", slot.Itemstack.GetName()));
                return;
            }

            if (BlockBeekeepingShelves.IsHoneyJarSlot(slotIndex))
            {
                var currentLitres = GetCurrentHoneyLitres(slotIndex);
                // Shows litres, not items; for example, 250 items at 100 items per litre reads
                // "Honey: 2.5 / 10 L".
                sb.AppendLine($"Honey: {currentLitres:0.##} / {HoneyJarCapacityLitres:0.##} L");
                if (slot.Itemstack is not null)
                {
                    sb.AppendLine(slot.Itemstack.GetName());
                }

                return;
            }

            sb.AppendLine($"{slot.StackSize}x {slot.Itemstack.GetName()}");
        }
        /// <summary>
        /// Returning true makes the chunk tesselator skip the block's default shape, so the shelf
        /// body comes only from blockMesh. Servers and calls without a client API also return true.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            if (Api?.Side != EnumAppSide.Client)
            {
                return true;
            }

            if (Api is not ICoreClientAPI capi || Block is null || inventory is null)
            {
                return true;
            }

            // Stacks loaded from the tree may not yet have their collectibles resolved; the fill
            // builders need them to read stack sizes and liquid props.
            inventory.ResolveBlocksOrItems();

            if (meshesDirty || blockMesh is null)
            {
                // The cached variant mesh is cloned because the fill meshes are then appended in
                // place, and those additions must stay out of the mesh the cache returned.
                blockMesh = blockVariantMesh.GetOrCreateBlockMesh(capi, Block, Pos, meshesDirty)?.Clone();

                if (blockMesh is not null)
                {
                    AddBeeswaxFillMeshes(capi, blockMesh);
                    AddHoneyJarFillMeshes(capi, blockMesh);
                }

                meshesDirty = false;
            }

            if (blockMesh is not null)
            {
                mesher.AddMeshData(blockMesh, 1);
            }

            // Plant meshes are added on every pass but are not rebuilt here; they come from the
            // array that RegenerateFlowerpotMeshes fills.
            AddFlowerpotPlantMeshes(mesher);

            return true;
        }

        /// <summary>
        /// Returns no per-slot matrices, since every displayed item is drawn by OnTesselation
        /// rather than by the display base class.
        /// </summary>
        protected override float[][] genTransformationMatrices()
        {
            return [];
        }

        /// <summary>
        /// Matches on the code path alone ("beeswax"), so a beeswax item from any domain is
        /// accepted.
        /// </summary>
        public static bool IsAcceptedBeeswax(ItemStack? stack)
        {
            var codePath = stack?.Collectible?.Code?.Path;
            return !string.IsNullOrWhiteSpace(codePath) &&
                codePath.Equals("beeswax", StringComparison.Ordinal);
        }

        public static bool IsAcceptedHoneycomb(ItemStack? stack)
        {
            var codePath = stack?.Collectible?.Code?.Path;
            return !string.IsNullOrWhiteSpace(codePath) &&
                   codePath.Equals("honeycomb", StringComparison.Ordinal);
        }

        /// <summary>
        /// Requires both the exact code path "honeyportion" and liquid props that mark it as
        /// containable.
        /// </summary>
        public static bool IsAcceptedHoneyLiquid(ItemStack? stack)
        {
            var codePath = stack?.Collectible?.Code?.Path;
            return !string.IsNullOrWhiteSpace(codePath) &&
                   codePath.Equals("honeyportion", StringComparison.Ordinal) &&
                   (BlockLiquidContainerBase.GetContainableProps(stack)?.Containable ?? false);
        }

        public static bool HasSmallPlantContainerProps(ItemStack? stack)
        {
            return TryGetSmallPlantContainerPropsSafe(stack, out _);
        }

        /// <summary>
        /// Wax fill meshes are built for slots 0 and 1 only.
        /// </summary>
        private void AddBeeswaxFillMeshes(ICoreClientAPI capi, MeshData targetMesh)
        {
            for (var slotIndex = 0; slotIndex < 2; slotIndex++)
            {
                var fillMesh = GenBeeswaxFillMesh(capi, slotIndex);
                if (fillMesh is not null)
                {
                    targetMesh.AddMeshData(fillMesh);
                }
            }
        }

        /// <summary>
        /// Builds one wax fill block sized to the slot box, with its height set by StackSize / 128
        /// and raised to the 0.08 floor. For example, 64 wax gives 0.5, while 5 wax gives 0.039,
        /// which is lifted to 0.08.
        /// </summary>
        private MeshData? GenBeeswaxFillMesh(ICoreClientAPI capi, int slotIndex)
        {
            if (inventory is null)
            {
                return null;
            }

            var stack = inventory[slotIndex].Itemstack;
            if (stack is null || stack.StackSize <= 0)
            {
                return null;
            }

            // Tries the powder-fill cube shape under the block's asset domain first, then the
            // legacy location; if both fail, no fill is drawn for this slot.
            var shape = Vintagestory.API.Common.Shape.TryGet(capi, ModAssetDomain.GetAssetLocation(Block, "shapes/util/powderjars/powderfillcube.json"))
                ?? Vintagestory.API.Common.Shape.TryGet(capi, ModAssetDomain.GetLegacyAssetLocation("shapes/util/powderfillcube.json"));
            if (shape is null)
            {
                return null;
            }

            var fillRatio = GameMath.Clamp(stack.StackSize / 128f, 0f, 1f);
            fillRatio = Math.Max(fillRatio, MinVisibleFillRatio);
            // The shape is cloned so that ApplyFillHeight changes only this copy and not the
            // loaded shape.
            var scaledShape = shape.Clone();
            FillShapeLoader.ApplyFillHeight(scaledShape, fillRatio);

            var texture = ResolveBeeswaxFillTexture(capi, stack);
            ITexPositionSource textureSource = new FixedTextureSource(capi.BlockTextureAtlas.Size, texture);

            capi.Tesselator.TesselateShape("beekeepingshelves-beeswax-fill", scaledShape, out var fillMesh, textureSource);

            var box = BlockBeekeepingShelves.GetSlotBoxForFacing(slotIndex, Block?.Code?.EndVariant());
            // The inset is 1.5/192 = 0.0078125 on each X and Z side, so a 0.25 wide box yields a
            // fill width of 0.234375 and the fill does not touch the shelf walls.
            const float inset = 1.5f / 192f;
            var targetWidth = Math.Max(0.001f, (box.X2 - box.X1) - (inset * 2f));
            var targetDepth = Math.Max(0.001f, (box.Z2 - box.Z1) - (inset * 2f));
            var targetHeight = Math.Max(0.001f, box.Y2 - box.Y1);

            // The scale is applied from the origin and then the mesh is moved to the inset lower
            // corner of the box; the 0.001 floors keep degenerate boxes from producing zero or
            // negative scales.
            fillMesh.Scale(new Vec3f(0f, 0f, 0f), targetWidth, targetHeight, targetDepth);
            fillMesh.Translate(box.X1 + inset, box.Y1, box.Z1 + inset);

            return fillMesh;
        }

        private void EnsureInventory()
        {
            InventoryLifecycleHelper.Ensure(ref inventory, CreateInventory);
        }

        /// <summary>
        /// Central "contents changed" step: the body mesh is flagged for rebuild and the block
        /// entity is synced with a client redraw.
        /// </summary>
        private void MarkVisualDirty()
        {
            meshesDirty = true;
            MarkDirty(redrawOnClient: true);
        }

        /// <summary>
        /// Builds 16 slots. Any index that is not a beeswax, honeycomb or flowerpot slot becomes a
        /// 10-litre honey liquid slot, which makes liquid the fallback kind.
        /// </summary>
        private static InventoryGeneric CreateInventory()
        {
            return new InventoryGeneric(16, "beekeepingshelves-0", null, (id, inv) =>
            {
                if (BlockBeekeepingShelves.IsBeeswaxSlot(id))
                {
                    return new ItemSlotBeeswax(inv);
                }

                if (BlockBeekeepingShelves.IsHoneycombSlot(id))
                {
                    return new ItemSlotHoneycomb(inv);
                }

                if (BlockBeekeepingShelves.IsFlowerpotSlot(id))
                {
                    return new ItemSlotFlowerpotPlant(inv);
                }

                return new ItemSlotHoneyLiquid(inv, HoneyJarCapacityLitres);
            });
        }

        /// <summary>
        /// Honey fill meshes are built for slots 8 through 15.
        /// </summary>
        private void AddHoneyJarFillMeshes(ICoreClientAPI capi, MeshData targetMesh)
        {
            for (var slotIndex = 8; slotIndex < 16; slotIndex++)
            {
                var fillMesh = GenHoneyJarFillMesh(capi, slotIndex);
                if (fillMesh is not null)
                {
                    targetMesh.AddMeshData(fillMesh);
                }
            }
        }

        /// <summary>
        /// Converts items to litres through the liquid's ItemsPerLitre and divides by 10 L. For
        /// example, at 100 items per litre, 250 items gives 2.5 / 10 = 0.25. Nonpositive
        /// ItemsPerLitre is rejected before that division.
        /// </summary>
        private MeshData? GenHoneyJarFillMesh(ICoreClientAPI capi, int slotIndex)
        {
            if (inventory is null)
            {
                return null;
            }

            var stack = inventory[slotIndex].Itemstack;
            if (stack is null || stack.StackSize <= 0)
            {
                return null;
            }

            var containableProps = BlockLiquidContainerBase.GetContainableProps(stack);
            if (containableProps is null || containableProps.ItemsPerLitre <= 0)
            {
                return null;
            }

            var shape = Vintagestory.API.Common.Shape.TryGet(capi, ModAssetDomain.GetAssetLocation(Block, "shapes/util/powderjars/powderfillcube.json"))
                ?? Vintagestory.API.Common.Shape.TryGet(capi, ModAssetDomain.GetLegacyAssetLocation("shapes/util/powderfillcube.json"));
            if (shape is null)
            {
                return null;
            }

            var fillRatio = GameMath.Clamp(stack.StackSize / containableProps.ItemsPerLitre / HoneyJarCapacityLitres, 0f, 1f);
            // A ratio of zero is skipped before the 0.08 floor is applied, so an empty jar shows
            // no fill.
            if (fillRatio <= 0f)
            {
                return null;
            }

            fillRatio = Math.Max(fillRatio, MinVisibleFillRatio);
            var scaledShape = shape.Clone();
            FillShapeLoader.ApplyFillHeight(scaledShape, fillRatio);

            var texture = ResolveBlockAtlasTexture(capi, HoneyFillTexture);
            ITexPositionSource textureSource = new FixedTextureSource(capi.BlockTextureAtlas.Size, texture);

            capi.Tesselator.TesselateShape("beekeepingshelves-honey-fill", scaledShape, out var fillMesh, textureSource);

            // Uses a separate honey jar fill box rather than the general slot box, and then
            // applies the same inset and scaling as the wax fill.
            var box = BlockBeekeepingShelves.GetHoneyJarFillBoxForFacing(slotIndex, Block?.Code?.EndVariant());
            const float inset = 1.5f / 192f;
            var targetWidth = Math.Max(0.001f, (box.X2 - box.X1) - (inset * 2f));
            var targetDepth = Math.Max(0.001f, (box.Z2 - box.Z1) - (inset * 2f));
            var targetHeight = Math.Max(0.001f, box.Y2 - box.Y1);

            fillMesh.Scale(new Vec3f(0f, 0f, 0f), targetWidth, targetHeight, targetDepth);
            fillMesh.Translate(box.X1 + inset, box.Y1, box.Z1 + inset);

            return fillMesh;
        }

        /// <summary>
        /// Blocks with rainfall within distance 20 keep the plants' wind flags; sheltered shelves
        /// draw a clone with the flags cleared so covered plants stay still. Cloning keeps the
        /// cached mesh's flags intact.
        /// </summary>
        private void AddFlowerpotPlantMeshes(ITerrainMeshPool mesher)
        {
            var rainVisible = Api.World.BlockAccessor.GetDistanceToRainFall(Pos, 6, 2) < 20;

            for (var i = 0; i < flowerpotSlotMeshes.Length; i++)
            {
                var slotMesh = flowerpotSlotMeshes[i];
                if (slotMesh is null)
                {
                    continue;
                }

                if (!rainVisible)
                {
                    var clonedMesh = slotMesh.Clone();
                    MeshUtil.ClearWindFlags(clonedMesh);
                    mesher.AddMeshData(clonedMesh);
                }
                else
                {
                    mesher.AddMeshData(slotMesh);
                }
            }
        }

        /// <summary>
        /// Client-only rebuild of both pot meshes from slots 6 and 7. A failure in one pot is
        /// logged and leaves that pot empty, so the other pot still renders.
        /// </summary>
        private void RegenerateFlowerpotMeshes()
        {
            if (Api?.Side != EnumAppSide.Client || Api is not ICoreClientAPI capi || inventory is null)
            {
                return;
            }

            inventory.ResolveBlocksOrItems();

            for (var flowerIndex = 0; flowerIndex < flowerpotSlotMeshes.Length; flowerIndex++)
            {
                var slotIndex = 6 + flowerIndex;
                var stack = inventory[slotIndex].Itemstack;
                if (stack is null)
                {
                    flowerpotSlotMeshes[flowerIndex] = null;
                    continue;
                }

                if (!TryGetSmallPlantContainerPropsSafe(stack, out var props))
                {
                    flowerpotSlotMeshes[flowerIndex] = null;
                    continue;
                }

                try
                {
                    flowerpotSlotMeshes[flowerIndex] = GenFlowerpotContentMesh(capi, stack, props, slotIndex);
                }
                catch (Exception ex)
                {
                    Api.Logger.Warning(
                        "Beekeeping shelf flowerpot mesh skipped for {0} in slot {1}: {2}",
                        stack.Collectible?.Code,
                        slotIndex,
                        ex.Message);
                    flowerpotSlotMeshes[flowerIndex] = null;
                }
            }
        }

        /// <summary>
        /// Tesselates the plant shape, applies the props transform (or a default raised by 0.375),
        /// optionally spins it, and then anchors the measured bounds to the floor and centre of the
        /// slot box.
        /// </summary>
        private MeshData? GenFlowerpotContentMesh(ICoreClientAPI capi, ItemStack stack, PlantContainerProps props, int slotIndex)
        {
            var shape = ResolvePlantShape(capi, stack, props, slotIndex, out var textureSource);
            if (shape is null || textureSource is null)
            {
                return null;
            }

            // Color map indices are stored one-based in a byte; 0 means that map is not applied.
            var climateColorMap = (byte)(stack.Block?.ClimateColorMapResolved is null
                ? 0
                : stack.Block.ClimateColorMapResolved.RectIndex + 1);
            var seasonColorMap = (byte)(stack.Block?.SeasonColorMapResolved is null
                ? 0
                : stack.Block.SeasonColorMapResolved.RectIndex + 1);

            capi.Tesselator.TesselateShape(
                "beekeepingshelves flowerpot content",
                shape,
                out var contentMesh,
                textureSource,
                null,
                0,
                climateColorMap,
                seasonColorMap
            );

            var transform = props.Transform?.Clone() ?? new ModelTransform().EnsureDefaultValues();
            transform.EnsureDefaultValues();

            if (props.Transform == null)
            {
                transform.Translation.Y = FlowerpotFillHeight;
            }

            contentMesh.ModelTransform(transform);

            if (props.RandomRotate)
            {
                // MurmurHash3Mod(..., 16) picks one of 16 steps of 22.5 degrees covering the full
                // turn, for example step 4 for 90 degrees. Adding slotIndex to Z lets the two pots
                // on one shelf face different ways.
                var yRot = GameMath.MurmurHash3Mod(Pos.X, Pos.Y, Pos.Z + slotIndex, 16) * 22.5f * GameMath.DEG2RAD;
                contentMesh = contentMesh.Clone().Rotate(0f, yRot, 0f);
            }

            var box = BlockBeekeepingShelves.GetSlotBoxForFacing(slotIndex, Block?.Code?.EndVariant());
            // Bounds are measured after the transform and rotation, so the anchoring corrects any
            // offset those steps introduced.
            var bounds = DisplayMeshLayout.Measure(contentMesh);
            contentMesh.MatrixTransform(
                DisplayMeshLayout.BuildAnchoredMatrix(
                    bounds,
                    targetY: box.Y1,
                    targetCenterX: (box.X1 + box.X2) * 0.5f,
                    targetCenterZ: (box.Z1 + box.Z2) * 0.5f
                ).Values
            );
            return contentMesh;
        }

        /// <summary>
        /// Resolves the {flower} and {mushroom} tokens in the shape path. A path ending in "*"
        /// loads every shape in that prefix of the shapes category; otherwise it loads a single
        /// file. A missing file produces a null entry, which is removed before choosing.
        /// </summary>
        private static Vintagestory.API.Common.Shape? ResolvePlantShape(ICoreClientAPI capi, ItemStack stack, PlantContainerProps props, int slotIndex, out ShapeTextureSource? textureSource)
        {
            textureSource = null;
            var shapeLoc = props.Shape?.Clone();
            if (shapeLoc?.Base == null)
            {
                return null;
            }

            var resolvedShapeLoc = ResolveVariantTokens(shapeLoc.Base, stack);
            List<IAsset> assets;

            if (resolvedShapeLoc.Path.EndsWith("*", StringComparison.Ordinal))
            {
                var wildcardAssets = capi.Assets.GetManyInCategory("shapes", resolvedShapeLoc.Path[..^1], resolvedShapeLoc.Domain, true);
                assets = wildcardAssets;
            }
            else
            {
                assets = [capi.Assets.TryGet(resolvedShapeLoc.WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json"), true)];
            }

            assets.RemoveAll(asset => asset is null);
            if (assets.Count == 0)
            {
                return null;
            }

            // With several candidate shapes the pick depends only on slotIndex, so a given pot
            // slot chooses the same variant on every shelf.
            var chosenIndex = assets.Count == 1 ? 0 : GameMath.MurmurHash3Mod(slotIndex, 0, 0, assets.Count);
            var chosenShape = assets[chosenIndex].ToObject<Vintagestory.API.Common.Shape>();
            textureSource = new ShapeTextureSource(capi, stack, chosenShape, props.Textures);
            return chosenShape;
        }

        /// <summary>
        /// Malformed attribute JSON or a failed object conversion counts as "not plantable" rather
        /// than an exception.
        /// </summary>
        private static bool TryGetSmallPlantContainerPropsSafe(ItemStack? stack, out PlantContainerProps? props)
        {
            try
            {
                return TryGetSmallPlantContainerProps(stack, out props);
            }
            catch
            {
                props = null;
                return false;
            }
        }

        /// <summary>
        /// Reads plantContainable.smallContainer first and falls back to smallContainerByType. The
        /// first by-type key whose wildcard matches the item's code path wins, and a match counts
        /// only if its props name a base shape.
        /// </summary>
        private static bool TryGetSmallPlantContainerProps(ItemStack? stack, out PlantContainerProps? props)
        {
            props = null;

            var collectible = stack?.Collectible;
            var code = collectible?.Code;
            if (collectible == null || code == null)
            {
                return false;
            }

            var plantableProps = collectible.Attributes?["plantContainable"];
            if (plantableProps?.Exists != true)
            {
                return false;
            }

            var smallContainerProps = plantableProps["smallContainer"];
            if (smallContainerProps?.Exists == true)
            {
                props = smallContainerProps.AsObject<PlantContainerProps>(null, code.Domain);
                return props?.Shape?.Base != null;
            }

            var byTypeProps = plantableProps["smallContainerByType"];
            if (byTypeProps?.Exists != true || byTypeProps.Token is not JObject tokenObject)
            {
                return false;
            }

            var codePath = code.Path;
            foreach (var property in tokenObject.Properties())
            {
                if (!WildcardMatch(property.Name, codePath))
                {
                    continue;
                }

                props = new JsonObject(property.Value).AsObject<PlantContainerProps>(null, code.Domain);
                return props?.Shape?.Base != null;
            }

            return false;
        }

        /// <summary>
        /// Replaces the placeholders using the item code path. If the path starts with "flower-" or
        /// "mushroom-", the segment after that prefix is used; otherwise the first dash-separated
        /// segment is used, since the first loop pass already removes the placeholder. For example,
        /// "flower-rose-free" fills {flower} with "rose" and {mushroom} with "flower". An empty
        /// code path leaves the placeholders as they are.
        /// </summary>
        private static AssetLocation ResolveVariantTokens(AssetLocation location, ItemStack stack)
        {
            var path = location.Path;
            var codePath = stack.Collectible.Code?.Path ?? string.Empty;
            var tokenValues = codePath.Split('-', StringSplitOptions.RemoveEmptyEntries);

            foreach (var value in tokenValues)
            {
                path = path.Replace("{mushroom}", TryExtractTokenValue(codePath, "mushroom") ?? value, StringComparison.Ordinal);
                path = path.Replace("{flower}", TryExtractTokenValue(codePath, "flower") ?? value, StringComparison.Ordinal);
            }

            return new AssetLocation(location.Domain, path);
        }

        /// <summary>
        /// Returns the segment right after the "token-" prefix, for example "fieldmushroom" from
        /// "mushroom-fieldmushroom-normal", or null when the path does not start with that prefix.
        /// </summary>
        private static string? TryExtractTokenValue(string codePath, string token)
        {
            var prefix = $"{token}-";
            if (!codePath.StartsWith(prefix, StringComparison.Ordinal))
            {
                return null;
            }

            var remainder = codePath[prefix.Length..];
            var separatorIndex = remainder.IndexOf('-');
            return separatorIndex < 0 ? remainder : remainder[..separatorIndex];
        }

        /// <summary>
        /// Everything in the pattern except "*" is escaped, and the match is anchored and
        /// case-insensitive, so "flower-*" matches "Flower-rose-free" but not "wildflower-rose".
        /// </summary>
        private static bool WildcardMatch(string pattern, string value)
        {
            var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$";
            return Regex.IsMatch(value, regex, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A put-single click moves the container's transfer size, while a normal click offers its
        /// full capacity and is then limited by the jar's free space. Only items the jar actually
        /// accepted are removed from the held container.
        /// </summary>
        private bool TryPutHeldHoneyIntoJar(IPlayer byPlayer, ItemSlot heldSlot, int slotIndex, ILiquidSource liquidSource, bool singlePut)
        {
            var litres = singlePut ? liquidSource.TransferSizeLitres : liquidSource.CapacityLitres;
            ItemStack? movedLiquidStack = null;

            // When the player holds several containers, the transfer works on one split-off copy
            // so that only one container is emptied.
            var moved = SplitHeldStackAndPerformAction(byPlayer, heldSlot, stack =>
            {
                var contentStack = liquidSource.GetContent(stack);
                if (contentStack is null || !IsAcceptedHoneyLiquid(contentStack))
                {
                    return 0;
                }

                var movedItems = TryPutHoneyLiquid(slotIndex, contentStack, litres);
                if (movedItems <= 0)
                {
                    return 0;
                }

                liquidSource.TryTakeContent(stack, movedItems);
                movedLiquidStack = contentStack;
                return movedItems;
            });

            if (moved <= 0)
            {
                return false;
            }

            FinalizeHoneyLiquidInteraction(heldSlot, slotIndex);
            // The jar's contents are used as the sound source when the closure never captured a
            // moved stack.
            PlayLiquidTransferSound(byPlayer, movedLiquidStack ?? inventory[slotIndex].Itemstack, true);
            return true;
        }

        /// <summary>
        /// The number of litres comes from StorageInteractionUtil.GetLiquidTakeLitres. Liquid
        /// containers go through their own split-stack helper, while other sinks receive the liquid
        /// directly on the held stack. The jar then loses exactly the item count the sink reported.
        /// </summary>
        private bool TryFillHeldContainerFromHoneyJar(IPlayer byPlayer, ItemSlot heldSlot, int slotIndex, ILiquidSink liquidSink, bool singleTake)
        {
            if (inventory is null)
            {
                return false;
            }

            var jarSlot = inventory[slotIndex];
            if (jarSlot.Empty || jarSlot.Itemstack is null)
            {
                return false;
            }

            var liquidForTransfer = jarSlot.Itemstack;
            var litres = StorageInteractionUtil.GetLiquidTakeLitres(liquidSink, heldSlot.Itemstack, liquidForTransfer, singleTake);
            if (litres <= 0f)
            {
                return false;
            }

            var moved = (liquidSink as BlockLiquidContainerBase)?.SplitStackAndPerformAction(
                    byPlayer.Entity,
                    heldSlot,
                    stack => liquidSink.TryPutLiquid(stack, liquidForTransfer, litres))
                ?? liquidSink.TryPutLiquid(heldSlot.Itemstack, liquidForTransfer, litres);
            if (moved <= 0)
            {
                return false;
            }

            TakeOutHoneyLiquid(slotIndex, moved);
            FinalizeHoneyLiquidInteraction(heldSlot, slotIndex);
            PlayLiquidTransferSound(byPlayer, liquidForTransfer, false);
            return true;
        }

        /// <summary>
        /// Returns the number of items added, limited by the request, the offered stack and the
        /// jar's free space. For example, at 100 items per litre with 300 already stored, 1 L
        /// desired and 500 offered, it adds min(100, 500, 700) = 100.
        /// </summary>
        private int TryPutHoneyLiquid(int slotIndex, ItemStack liquidStack, float desiredLitres)
        {
            if (inventory is null)
            {
                return 0;
            }

            var containableProps = BlockLiquidContainerBase.GetContainableProps(liquidStack);
            if (containableProps is null || !containableProps.Containable || !IsAcceptedHoneyLiquid(liquidStack))
            {
                return 0;
            }

            var slot = inventory[slotIndex];
            // A jar that is not empty accepts only the same liquid, compared without the globally
            // ignored attributes.
            if (!slot.Empty && !slot.Itemstack.Equals(Api.World, liquidStack, GlobalConstants.IgnoredStackAttributes))
            {
                return 0;
            }

            // The epsilon keeps float products such as 0.1 × 100 from truncating to one item below
            // the intended count.
            const float epsilon = 1e-05f;
            var desiredItems = (int)(containableProps.ItemsPerLitre * desiredLitres + epsilon);
            var availableItems = liquidStack.StackSize;
            var currentItems = slot.Empty ? 0 : slot.StackSize;
            var freeItems = (int)(HoneyJarCapacityLitres * containableProps.ItemsPerLitre + epsilon) - currentItems;
            if (desiredItems <= 0 || freeItems <= 0 || availableItems <= 0)
            {
                return 0;
            }

            var moveItems = Math.Min(desiredItems, Math.Min(availableItems, freeItems));
            if (moveItems <= 0)
            {
                return 0;
            }

            // An empty jar gets a clone of the offered stack so the jar never shares a stack
            // object with the held container.
            if (slot.Empty)
            {
                slot.Itemstack = liquidStack.Clone();
                slot.Itemstack.StackSize = moveItems;
            }
            else
            {
                slot.Itemstack.StackSize += moveItems;
            }

            return moveItems;
        }

        private float GetCurrentHoneyLitres(int slotIndex)
        {
            if (inventory is null)
            {
                return 0f;
            }

            var slot = inventory[slotIndex];
            if (slot.Empty)
            {
                return 0f;
            }

            var containableProps = BlockLiquidContainerBase.GetContainableProps(slot.Itemstack);
            return containableProps is not null ? slot.StackSize / containableProps.ItemsPerLitre : 0f;
        }

        /// <summary>
        /// The slot is cleared explicitly when it reaches zero so that later Empty checks and the
        /// fill mesh treat the jar as empty.
        /// </summary>
        private void TakeOutHoneyLiquid(int slotIndex, int quantity)
        {
            if (inventory is null)
            {
                return;
            }

            var slot = inventory[slotIndex];
            slot.TakeOut(quantity);
            if (slot.StackSize <= 0)
            {
                slot.Itemstack = null;
            }
        }

        /// <summary>
        /// Marks both slots and the chunk as modified and then syncs with a client redraw.
        /// </summary>
        private void FinalizeHoneyLiquidInteraction(ItemSlot heldSlot, int slotIndex)
        {
            if (inventory is null)
            {
                return;
            }

            inventory[slotIndex].MarkDirty();
            heldSlot.MarkDirty();
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
            MarkDirty(redrawOnClient: true);
        }

        /// <summary>
        /// Filling uses the liquid's fill sound and pouring uses its pour sound, each with a
        /// default water sound when props or sound are missing. The sound plays at the player
        /// rather than at the shelf.
        /// </summary>
        private void PlayLiquidTransferSound(IPlayer byPlayer, ItemStack? liquidStack, bool fillingTank)
        {
            var containableProps = liquidStack is null ? null : BlockLiquidContainerBase.GetContainableProps(liquidStack);
            var sound = fillingTank
                ? containableProps?.FillSound ?? new AssetLocation("sounds/effect/water-fill.ogg")
                : containableProps?.PourSound ?? new AssetLocation("sounds/effect/water-pour.ogg");

            var playerPos = byPlayer.Entity.Pos.XYZ;
            Api.World.PlaySoundAt(new AssetLocation(sound.ToString()), playerPos.X, playerPos.Y, playerPos.Z, null, true, 32f, 1f);
        }

        /// <summary>
        /// A stack of one is passed to the action directly. For larger stacks a single clone is
        /// acted on; if anything moved, one item is removed from the hand and the changed clone is
        /// given to the player or dropped at their feet. For example, holding 3 full containers
        /// ends with 2 in hand plus 1 emptied.
        /// </summary>
        private int SplitHeldStackAndPerformAction(IPlayer byPlayer, ItemSlot slot, Func<ItemStack, int> action)
        {
            if (slot.Itemstack is null)
            {
                return 0;
            }

            if (slot.Itemstack.StackSize == 1)
            {
                return action(slot.Itemstack);
            }

            var singleStack = slot.Itemstack.Clone();
            singleStack.StackSize = 1;

            var moved = action(singleStack);
            if (moved <= 0)
            {
                return 0;
            }

            slot.TakeOut(1);
            if (!byPlayer.InventoryManager.TryGiveItemstack(singleStack, true))
            {
                Api.World.SpawnItemEntity(singleStack, byPlayer.Entity.Pos.XYZ);
            }

            return moved;
        }

        /// <summary>
        /// Restricts the slot to beeswax and reports the 128 cap, so ordinary inventory moves
        /// follow the same rules as TryPutBeeswax.
        /// </summary>
        private sealed class ItemSlotBeeswax : ItemSlot
        {
            public override int MaxSlotStackSize => BeeswaxSlotCapacity;

            public ItemSlotBeeswax(InventoryBase inventory) : base(inventory)
            {
            }

            public override bool CanHold(ItemSlot sourceSlot)
            {
                return IsAcceptedBeeswax(sourceSlot.Itemstack) && base.CanHold(sourceSlot);
            }

            public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
            {
                return IsAcceptedBeeswax(sourceSlot.Itemstack) && base.CanTakeFrom(sourceSlot, priority);
            }
        }

        /// <summary>
        /// Same restriction for honeycomb with a cap of 64.
        /// </summary>
        private sealed class ItemSlotHoneycomb : ItemSlot
        {
            public override int MaxSlotStackSize => HoneycombSlotCapacity;

            public ItemSlotHoneycomb(InventoryBase inventory) : base(inventory)
            {
            }

            public override bool CanHold(ItemSlot sourceSlot)
            {
                return IsAcceptedHoneycomb(sourceSlot.Itemstack) && base.CanHold(sourceSlot);
            }

            public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
            {
                return IsAcceptedHoneycomb(sourceSlot.Itemstack) && base.CanTakeFrom(sourceSlot, priority);
            }
        }

        /// <summary>
        /// Limits the stack to one plant; which items count as plantable is decided by
        /// CanAcceptFlowerpotPlant.
        /// </summary>
        private sealed class ItemSlotFlowerpotPlant : ItemSlot
        {
            public override int MaxSlotStackSize => 1;

            public ItemSlotFlowerpotPlant(InventoryBase inventory) : base(inventory)
            {
            }
        }

        private sealed class ItemSlotHoneyLiquid : ItemSlotLiquidOnly
        {
            public ItemSlotHoneyLiquid(InventoryBase inventory, float capacityLitres) : base(inventory, capacityLitres)
            {
            }
        }

        /// <summary>
        /// Deserialized from the smallContainer JSON; RandomRotate is true unless the JSON sets it.
        /// </summary>
        private sealed class PlantContainerProps
        {
            public CompositeShape? Shape { get; set; }
            public Dictionary<string, CompositeTexture>? Textures { get; set; }
            public ModelTransform? Transform { get; set; }
            public bool RandomRotate { get; set; } = true;
        }

        /// <summary>
        /// Resolves plant texture codes: entries from the container props come first, then the
        /// shape's own textures, and both have their variant tokens filled from the stack. A
        /// texture missing from the block atlas is loaded from its png and inserted. Otherwise the
        /// stack's own block or item textures are used, and as a last resort the unknown texture.
        /// </summary>
        private sealed class ShapeTextureSource : ITexPositionSource
        {
            private readonly ICoreClientAPI capi;
            private readonly ItemStack stack;
            private readonly Dictionary<string, AssetLocation> shapeTextures;
            private readonly Dictionary<string, CompositeTexture>? overrideTextures;
            private readonly ITexPositionSource? baseTexSource;

            public ShapeTextureSource(ICoreClientAPI capi, ItemStack stack, Vintagestory.API.Common.Shape shape, Dictionary<string, CompositeTexture>? overrideTextures)
            {
                this.capi = capi;
                this.stack = stack;
                shapeTextures = shape.Textures ?? [];
                this.overrideTextures = overrideTextures;
                // Block stacks use the block's texture source, while any other stack with an item
                // uses the item's; with neither, only explicit locations can resolve.
                baseTexSource = stack.Class == EnumItemClass.Block && stack.Block is not null
                    ? capi.Tesselator.GetTextureSource(stack.Block)
                    : stack.Item is not null
                        ? capi.Tesselator.GetTextureSource(stack.Item)
                        : null;
            }

            public TextureAtlasPosition this[string textureCode]
            {
                get
                {
                    AssetLocation? textureLoc = null;

                    if (overrideTextures != null && overrideTextures.TryGetValue(textureCode, out var compositeTexture))
                    {
                        if (compositeTexture?.Base != null)
                        {
                            textureLoc = ResolveVariantTokens(compositeTexture.Base, stack);
                        }
                    }

                    if (textureLoc == null && shapeTextures.TryGetValue(textureCode, out var rawLoc))
                    {
                        textureLoc = ResolveVariantTokens(rawLoc, stack);
                    }

                    if (textureLoc != null)
                    {
                        var atlasTexture = capi.BlockTextureAtlas[textureLoc];
                        if (atlasTexture == null)
                        {
                            var bitmap = capi.Assets.TryGet(textureLoc.Clone().WithPathPrefixOnce("textures/").WithPathAppendixOnce(".png"), true)?.ToBitmap(capi);
                            if (bitmap != null)
                            {
                                // The bitmap is inserted through a callback and disposed right
                                // after the insert returns.
                                capi.BlockTextureAtlas.GetOrInsertTexture(textureLoc, out _, out atlasTexture, () => bitmap);
                                bitmap.Dispose();
                            }
                        }

                        if (atlasTexture != null)
                        {
                            return atlasTexture;
                        }
                    }

                    if (baseTexSource != null)
                    {
                        // Lookups in the stack's own source can throw for codes it does not know;
                        // those cases show the unknown texture instead of failing the whole mesh.
                        try
                        {
                            return baseTexSource[textureCode] ?? capi.BlockTextureAtlas.UnknownTexturePosition;
                        }
                        catch
                        {
                            return capi.BlockTextureAtlas.UnknownTexturePosition;
                        }
                    }

                    return capi.BlockTextureAtlas.UnknownTexturePosition;
                }
            }

            public Size2i AtlasSize => capi.BlockTextureAtlas.Size;
        }

        /// <summary>
        /// Resolution order is the stack's item attribute inContainerTexture, then the collectible
        /// attribute, then the game-domain texture, then the survival-domain one. If all fail, a
        /// warning is logged and the unknown texture is used so tesselation can go on.
        /// </summary>
        private static TextureAtlasPosition ResolveBeeswaxFillTexture(ICoreClientAPI capi, ItemStack stack)
        {
            var domain = stack.Collectible?.Code?.Domain ?? "game";
            var containerTexture = stack.ItemAttributes?["inContainerTexture"].AsObject<CompositeTexture>(null, domain)
                ?? stack.Collectible?.Attributes?["inContainerTexture"].AsObject<CompositeTexture>(null, domain);

            var resolved = TryResolveBlockAtlasTexture(capi, containerTexture)
                ?? TryResolveBlockAtlasTexture(capi, BeeswaxFillTexture)
                ?? TryResolveBlockAtlasTexture(capi, BeeswaxFillTextureSurvivalFallback);

            if (resolved != null)
            {
                return resolved;
            }

            capi.World.Logger.Warning(
                "Beekeeping shelves could not resolve beeswax fill texture for {0}. Tried inContainerTexture, {1}, and {2}.",
                stack.Collectible?.Code,
                BeeswaxFillTexture,
                BeeswaxFillTextureSurvivalFallback);
            return capi.BlockTextureAtlas.UnknownTexturePosition;
        }

        private static TextureAtlasPosition ResolveBlockAtlasTexture(ICoreClientAPI capi, AssetLocation textureLoc)
        {
            return TryResolveBlockAtlasTexture(capi, textureLoc) ?? capi.BlockTextureAtlas.UnknownTexturePosition;
        }

        /// <summary>
        /// Bakes a clone so the caller's composite texture is left as it was. It prefers the baked
        /// name over the base location, and any baking error yields null so the next fallback is
        /// tried.
        /// </summary>
        private static TextureAtlasPosition? TryResolveBlockAtlasTexture(ICoreClientAPI capi, CompositeTexture? texture)
        {
            if (texture is null)
            {
                return null;
            }

            try
            {
                var cloned = texture.Clone();
                cloned.Bake(capi.Assets);
                var bakedLocation = cloned.Baked?.BakedName ?? cloned.Base;
                return bakedLocation is null ? null : TryResolveBlockAtlasTexture(capi, bakedLocation);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the existing atlas entry, or inserts the texture when it is missing; null only
        /// when the insert reports failure.
        /// </summary>
        private static TextureAtlasPosition? TryResolveBlockAtlasTexture(ICoreClientAPI capi, AssetLocation textureLoc)
        {
            var textureAtlasPosition = capi.BlockTextureAtlas[textureLoc];
            if (textureAtlasPosition is not null)
            {
                return textureAtlasPosition;
            }

            if (capi.BlockTextureAtlas.GetOrInsertTexture(textureLoc, out _, out textureAtlasPosition))
            {
                return textureAtlasPosition;
            }

            return null;
        }
    }
}
