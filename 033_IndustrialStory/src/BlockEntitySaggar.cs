/*
 * Manages a saggar that holds either up to eight single pottery pieces in two layers of four, or
 * one stack of bulk fill material in slot 0 up to 16 items. Player actions come in through
 * OnInteract, which goes on to TryLoadItem or TryLoadBulk, and through TryTakeItem. Each change
 * marks the slot and the block entity dirty, and the client rebuilds its meshes when the synced
 * tree attributes arrive. The two modes exclude each other: bulk loading is refused while any
 * pottery is inside, and pottery is refused while slot 0 holds bulk. On the client, RebuildMeshes
 * builds either a fill mesh or per-slot pottery meshes, and OnTesselation draws them over the
 * default block mesh, adding a shelf when an upper slot is used. The internal static helpers work
 * on plain stacks or stack arrays and need no entity instance.
 */
#nullable disable
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public class BlockEntitySaggar : BlockEntityContainer
    {
        private Vintagestory.API.Common.InventoryGeneric inventory;
        public override InventoryBase Inventory { get { return this.inventory; } }
        public override string InventoryClassName { get { return "saggar"; } }

        /// <summary>
        /// Only saved and loaded through the tree attributes in this class; nothing here sets it to
        /// true.
        /// </summary>
        public bool ContentsFired { get; set; }

        private const int SlotCount = 8;
        /// <summary>
        /// Slots 0-3 form the bottom layer and slots 4-7 the layer above the shelf.
        /// </summary>
        private const int BottomSlots = 4;
        /// <summary>
        /// Largest stack size allowed in slot 0, and the divisor that turns that stack into a fill
        /// height.
        /// </summary>
        private const int BulkCap = 16;
        private const float ContentScale = 0.7f;
        /// <summary>
        /// Offsets are in block units: pottery sits at 1/16 on the bottom layer and at 9/16 on the
        /// top layer.
        /// </summary>
        private const float BottomY = 0.0625f;
        private const float ShelfY = 0.5f;
        private const float TopY = 0.5625f;

        /// <summary>
        /// Rows are indexed by slot % 4 and hold X and Z offsets from the block centre, so slots 0
        /// and 4 share the same corner.
        /// </summary>
        private static readonly float[,] QuadrantOffsets =
        {
            { -0.175f, +0.175f }, { +0.175f, +0.175f }, { -0.175f, -0.175f }, { +0.175f, -0.175f }
        };

        /// <summary>
        /// Indexed by slot number; an entry is null for an empty slot, and the whole array is null
        /// in bulk mode.
        /// </summary>
        private MeshData[] contentMeshes;
        private MeshData shelfMesh;
        /// <summary>
        /// Set only in bulk mode; while it is set, OnTesselation draws neither the shelf nor any
        /// pottery.
        /// </summary>
        private MeshData fillMesh;

        private bool HasUpperItems
        {
            get
            {
                for (int i = BottomSlots; i < SlotCount; i++)
                    if (!this.inventory[i].Empty) return true;
                return false;
            }
        }

        /// <summary>
        /// Only slot 0 is checked, because TryLoadBulk puts bulk material nowhere else.
        /// </summary>
        private bool IsBulkMode
        {
            get { return !this.inventory[0].Empty && IsBulkMaterial(this.inventory[0].Itemstack.Collectible); }
        }

        private bool HasPottery
        {
            get
            {
                for (int i = 0; i < SlotCount; i++)
                    if (!this.inventory[i].Empty && !IsBulkMaterial(this.inventory[i].Itemstack.Collectible)) return true;
                return false;
            }
        }

        /// <summary>
        /// True only when the saggarFillMaterial attribute is true; a missing Attributes object
        /// gives false.
        /// </summary>
        static bool IsBulkMaterial(CollectibleObject collectible) =>
            collectible != null && collectible.Attributes?["saggarFillMaterial"].AsBool(false) == true;

        public BlockEntitySaggar()
        {
            this.inventory = new InventoryGeneric(SlotCount, null, null, null);
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // Meshes are built only on the client, since they serve only tesselation.
            if (api.Side == EnumAppSide.Client)
            {
                this.GenerateShelfMesh();
                this.RebuildMeshes();
            }
        }

        public bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            // An empty hand does nothing here; removal happens only through TryTakeItem.
            if (byPlayer.InventoryManager.ActiveHotbarSlot.Empty)
            {
                return false;
            }

            return this.TryLoadItem(byPlayer);
        }

        private bool TryLoadItem(IPlayer byPlayer)
        {
            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (slot.Itemstack == null)
            {
                return false;
            }
            var collectible = slot.Itemstack.Collectible;

            // Bulk material is routed off before the eligibility check, so fill items need not be
            // ground-storable pottery.
            if (IsBulkMaterial(collectible))
            {
                return this.TryLoadBulk(byPlayer, slot);
            }

            if (this.IsBulkMode)
            {
                return false;
            }

            if (!this.IsEligibleForSaggar(collectible))
            {
                return false;
            }

            // Takes the lowest empty index, so the bottom layer fills first; with slots 0-3 full,
            // the next piece goes to slot 4 on the top layer.
            int target = -1;
            for (int i = 0; i < SlotCount; i++)
            {
                if (this.inventory[i].Empty)
                {
                    target = i;
                    break;
                }
            }
            if (target < 0)
            {
                return false;
            }

            // Each slot holds a single item, never a stack.
            this.inventory[target].Itemstack = slot.TakeOut(1);
            slot.MarkDirty();
            this.inventory[target].MarkDirty();
            Api.World.PlaySoundAt(new AssetLocation("game:sounds/player/build"), this.Pos, 0.0, byPlayer, true, 32f, 1f);
            MarkDirty(true);
            return true;
        }

        private bool TryLoadBulk(IPlayer byPlayer, ItemSlot handSlot)
        {
            // Bulk is refused if any slot holds a non-bulk item.
            if (this.HasPottery)
            {
                return false;
            }
            // The fill must have a smelting result.
            if (handSlot.Itemstack.Collectible.CombustibleProps?.SmeltedStack == null)
            {
                return false;
            }

            var fill = this.inventory[0].Itemstack;
            // A second load must match the existing fill stack, with the ignored stack attributes
            // left out of the comparison.
            if (fill != null && !fill.Collectible.Equals(fill, handSlot.Itemstack, GlobalConstants.IgnoredStackAttributes))
            {
                return false;
            }
            int current = fill?.StackSize ?? 0;
            var ctrl = byPlayer.Entity.Controls;
            // Example: with Ctrl held, 3 in hand and 14 already loaded, transfer = min(5, min(3,
            // 16 - 14)) = 2; at 16 the result is 0 and the load is refused.
            int transfer = Math.Min(ctrl.CtrlKey ? 5 : 1, Math.Min(handSlot.Itemstack.StackSize, BulkCap - current));
            if (transfer <= 0)
            {
                return false;
            }

            // The first load moves the taken stack into slot 0; later loads grow the existing
            // stack and discard what TakeOut returns.
            if (fill == null)
            {
                this.inventory[0].Itemstack = handSlot.TakeOut(transfer);
            }
            else
            {
                fill.StackSize += transfer;
                handSlot.TakeOut(transfer);
            }
            handSlot.MarkDirty();
            this.inventory[0].MarkDirty();
            Api.World.PlaySoundAt(new AssetLocation("game:sounds/player/build"), this.Pos, 0.0, byPlayer, true, 32f, 1f);
            MarkDirty(true);
            return true;
        }

        public bool TryTakeItem(IPlayer byPlayer)
        {
            // Searches from the highest index, so the top layer empties before the bottom, the
            // reverse of loading; in bulk mode each call removes one item from slot 0.
            for (int i = SlotCount - 1; i >= 0; i--)
            {
                if (!this.inventory[i].Empty)
                {
                    var itemstack = this.inventory[i].TakeOut(1);
                    this.inventory[i].MarkDirty();
                    // If the player cannot take it, the item is spawned at the block centre.
                    if (!byPlayer.InventoryManager.TryGiveItemstack(itemstack))
                    {
                        this.Api.World.SpawnItemEntity(itemstack, this.Pos.ToVec3d().Add(0.5, 0.5, 0.5));
                    }
                    Api.World.PlaySoundAt(new AssetLocation("game:sounds/player/build"), this.Pos, 0.0, byPlayer, true, 32f, 1f);
                    MarkDirty(true);
                    return true;
                }
            }
            return false;
        }

        private bool IsEligibleForSaggar(CollectibleObject collectible)
        {
            var combustible = collectible.CombustibleProps;

            // Exclude: saggar-in-saggar, stove, apparatus reaction vessel
            if (collectible is BlockSaggar or BlockStove or ApparatusReactionVessel) return false;
            var smeltedBlock = combustible?.SmeltedStack?.ResolvedItemstack?.Block;
            if (smeltedBlock is BlockSaggar or BlockStove or ApparatusReactionVessel) return false;

            // Eligible if the item smelts into a ceramic block, has the fire smelting type, or
            // carries a beehivekiln attribute; any one of these is enough.
            bool isEligible = false;
            if (combustible?.SmeltedStack?.ResolvedItemstack != null)
            {
                if (combustible.SmeltedStack.ResolvedItemstack.Block?.BlockMaterial == EnumBlockMaterial.Ceramic)
                    isEligible = true;
                if (combustible.SmeltingType == EnumSmeltType.Fire)
                    isEligible = true;
            }

            if (collectible.Attributes?["beehivekiln"]?.Exists == true)
                isEligible = true;

            if (!isEligible) return false;

            // It must also be ground-storable with a layout other than Stacking, or it is rejected
            // whatever the checks above found.
            var storageBehavior = collectible.GetBehavior<CollectibleBehaviorGroundStorable>();
            if (storageBehavior == null) return false;

            var storageProps = storageBehavior.StorageProps;
            if (storageProps == null) return false;

            if (storageProps.Layout == EnumGroundStorageLayout.Stacking) return false;

            return true;
        }

        /// <summary>
        /// Writes the Contents header once, before the first occupied slot, then one line per slot;
        /// an empty saggar gets only the empty message.
        /// </summary>
        public void GetContentInfo(StringBuilder sb)
        {
            bool anyItems = false;
            for (int i = 0; i < SlotCount; i++)
            {
                if (!this.inventory[i].Empty)
                {
                    if (!anyItems)
                    {
                        sb.AppendLine(Lang.Get("Contents:"));
                        anyItems = true;
                    }
                    sb.AppendLine("  " + this.inventory[i].Itemstack.StackSize.ToString() + "x " + this.inventory[i].Itemstack.GetName());
                }
            }
            if (!anyItems)
            {
                sb.AppendLine(Lang.Get("industrialstory:saggar-empty"));
            }
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            ICoreClientAPI capi = Api as ICoreClientAPI;
            if (capi == null) return false;

            // The saggar body is always drawn, whatever the contents.
            mesher.AddMeshData(capi.TesselatorManager.GetDefaultBlockMesh(this.Block));

            // In bulk mode this returns early, so no shelf and no pottery are drawn.
            if (this.fillMesh != null)
            {
                mesher.AddMeshData(this.fillMesh);
                return true;
            }
            // The shelf appears only while one of slots 4-7 is occupied.
            if (this.HasUpperItems && this.shelfMesh != null)
            {
                mesher.AddMeshData(this.shelfMesh);
            }
            if (this.contentMeshes != null)
            {
                for (int i = 0; i < this.contentMeshes.Length; i++)
                {
                    if (this.contentMeshes[i] != null)
                    {
                        mesher.AddMeshData(this.contentMeshes[i]);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Array form of IsBulkMode: true only when the first stack exists and is bulk material.
        /// </summary>
        internal static bool IsBulk(ItemStack[] contents) =>
            contents != null && contents.Length > 0 && contents[0] != null && IsBulkMaterial(contents[0].Collectible);

        internal static bool UpperOccupied(ItemStack[] contents)
        {
            if (contents == null) return false;
            // Stops at the array's length as well as SlotCount, so a shorter array is read only as
            // far as it goes.
            for (int i = BottomSlots; i < SlotCount && i < contents.Length; i++)
            {
                if (contents[i] != null) return true;
            }
            return false;
        }

        internal static MeshData GenShelfMesh(ICoreClientAPI capi, Block block)
        {
            if (capi == null) return null;
            // Returns null if the shape asset is missing or does not parse.
            var shapeAsset = capi.Assets.TryGet(new AssetLocation("industrialstory:shapes/block/clay/saggar-shelf.json"));
            var shape = shapeAsset?.ToObject<Shape>();
            if (shape == null) return null;

            capi.Tesselator.TesselateShape(block, shape, out MeshData meshData);
            return meshData;
        }

        internal static MeshData GenFillMesh(ICoreClientAPI capi, ItemStack bulkStack)
        {
            if (capi == null || bulkStack == null) return null;
            var shapeAsset = capi.Assets.TryGet(new AssetLocation("industrialstory:shapes/block/clay/saggar-fill.json"));
            var shape = shapeAsset?.ToObject<Shape>();
            if (shape == null) return null;

            var attrProps = bulkStack.ItemAttributes?["inContainerTexture"];
            // Chooses the inContainerTexture attribute if it exists, otherwise the first texture
            // of a block stack, or the item's first texture.
            var texture = attrProps != null && attrProps.Exists ? attrProps.AsObject<CompositeTexture>(null, bulkStack.Collectible.Code.Domain)
                : bulkStack.Class == EnumItemClass.Block ? bulkStack.Block.Textures.FirstOrDefault().Value : bulkStack.Item.FirstTexture;
            if (texture == null) return null;

            var texSource = new ContainerTextureSource(capi, bulkStack, texture);
            capi.Tesselator.TesselateShape("saggar-fill", shape, out MeshData meshData, texSource, null, 0, 0, 0);
            if (meshData == null) return null;

            // Example: 8 items gives 8/16 = 0.5, so the fill shape is squashed to half height
            // about y = 1/16; stacks above 16 are clamped to full height.
            float fill = GameMath.Clamp(bulkStack.StackSize / (float)BulkCap, 0f, 1f);
            meshData.Scale(new Vec3f(0.5f, BottomY, 0.5f), 1f, fill, 1f);
            // A fixed downward nudge applied after scaling.
            meshData.Translate(0f, -0.0125f, 0f);
            return meshData;
        }

        internal static MeshData GenPotteryItemMesh(ICoreClientAPI capi, ItemStack stack, int slotIndex)
        {
            if (capi == null || stack == null) return null;

            MeshData meshData;
            if (stack.Class == EnumItemClass.Block)
            {
                capi.Tesselator.TesselateBlock(stack.Block, out meshData);
            }
            else
            {
                capi.Tesselator.TesselateItem(stack.Item, out meshData);
            }
            if (meshData == null) return null;

            // Shrinks the model to 70% about its bottom centre, so its base stays level when it is
            // moved.
            meshData.Scale(new Vec3f(0.5f, 0f, 0.5f), ContentScale, ContentScale, ContentScale);
            // Example: slot 6 uses quadrant 2, offset (-0.175, -0.175), at height 0.5625 on the
            // top layer.
            int quadrant = slotIndex % BottomSlots;
            float baseY = slotIndex < BottomSlots ? BottomY : TopY;
            meshData.Translate(
                QuadrantOffsets[quadrant, 0],
                baseY,
                QuadrantOffsets[quadrant, 1]
            );
            return meshData;
        }

        private void GenerateShelfMesh()
        {
            this.shelfMesh = GenShelfMesh(Api as ICoreClientAPI, this.Block);
        }

        private void RebuildMeshes()
        {
            // Bulk and pottery meshes are never kept at the same time; each mode clears the
            // other's data.
            if (this.IsBulkMode)
            {
                this.contentMeshes = null;
                this.fillMesh = GenFillMesh(Api as ICoreClientAPI, this.inventory[0].Itemstack);
                return;
            }
            this.fillMesh = null;
            this.UpdateContentMeshes();
        }

        private void UpdateContentMeshes()
        {
            ICoreClientAPI capi = Api as ICoreClientAPI;
            if (capi == null) return;

            // A new array is built on every rebuild, so meshes of emptied slots are dropped.
            this.contentMeshes = new MeshData[SlotCount];

            for (int i = 0; i < SlotCount; i++)
            {
                if (!this.inventory[i].Empty)
                {
                    this.contentMeshes[i] = GenPotteryItemMesh(capi, this.inventory[i].Itemstack, i);
                }
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            ContentsFired = tree.GetBool("contentsFired", false);
            // Api is null before Initialize, which builds the meshes itself once it runs.
            if (Api?.Side == EnumAppSide.Client)
            {
                RebuildMeshes();
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            // Saves the only field beyond the inventory that the base class persists.
            tree.SetBool("contentsFired", ContentsFired);
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            // Builds the meshes for the contents the block was placed with.
            if (Api?.Side == EnumAppSide.Client)
            {
                RebuildMeshes();
            }
        }
    }
}
