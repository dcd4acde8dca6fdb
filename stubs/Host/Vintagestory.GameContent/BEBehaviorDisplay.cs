// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
namespace Vintagestory.GameContent
{
    /// <summary>The items placed on a display block (see BlockBehaviorDisplay): one slot per slot id. A click with an item puts one
    /// on the clicked slot (or stacks it on an item there); an empty hand takes the item of the clicked slot back.</summary>
    public class BEBehaviorDisplay : BlockEntityBehavior
    {
        protected InventoryInfinite inventory;
        protected InWorldContainer container;
        protected ICoreClientAPI capi;
        protected bool meshesGenerated;
        /// <summary>Each shown slot's transform, by slot id (client).</summary>
        protected Dictionary<string, float[]> TfMatrices;
        public float MeshAngleRad;

        public BEBehaviorDisplay(BlockEntity blockentity) : base(blockentity)
        {
            inventory = new InventoryInfinite(null, null);
            container = new InWorldContainer(() => inventory, "displayInventory");
        }

        public virtual string ClassCode => "display";
        public virtual string AttributeTransformCode => "onDisplayTransform";
        public InventoryInfinite Inventory => inventory;

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            capi = api as ICoreClientAPI;
            inventory.LateInitialize(ClassCode + "-" + Pos?.X + "/" + Pos?.Y + "/" + Pos?.Z, api);
            container.Init(api, () => Pos, () => Blockentity.MarkDirty(true));
        }

        /// <summary>A block placed from a stack that carries display contents gets them back.</summary>
        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            var tree = byItemStack.Attributes?.GetTreeAttribute("displayInventory");
            if (tree != null) inventory.FromTreeAttributes(tree);
        }

        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling)
        {
            var held = byPlayer?.InventoryManager?.ActiveHotbarSlot;
            if (held == null || held.Empty)
            {
                string id = getSelectedNonEmptySlotId(blockSel);
                if (id == null) return false;
                handling = EnumHandling.PreventDefault;
                var stack = inventory[id].TakeOutWhole();
                if (!byPlayer.InventoryManager.TryGiveItemstack(stack)) world.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
                Blockentity.MarkDirty(true);
                meshesGenerated = false;
                return true;
            }

            var slot = BlockBehaviorDisplay.decodeSlotid(blockSel?.SelectionBoxId);
            var surfaces = Block?.GetBehavior<BlockBehaviorDisplay>()?.PlacementSurfaces;
            if (slot == null || surfaces == null || slot.PlacementSurfaceIndex < 0 || slot.PlacementSurfaceIndex >= surfaces.Length) return false;
            var attrs = BlockBehaviorDisplay.GetDisplayableAttributes(held, surfaces[slot.PlacementSurfaceIndex].DisplayCategory ?? "shelf");
            if (attrs == null) return false;
            handling = EnumHandling.PreventDefault;
            string colliding = getCollidingSlotId(blockSel, attrs.Size != null ? new Cuboidf(attrs.Size) : new Cuboidf(0, 0, 0, 1, 1, 1));
            if (colliding != null) return TryStack(byPlayer, blockSel, colliding, attrs);
            return placeItem(byPlayer, held, slot.EncodedLocation);
        }

        /// <summary>Puts the held item on top of the item in the colliding slot (the stand-in stacks nothing).</summary>
        protected virtual bool TryStack(IPlayer byPlayer, BlockSelection blockSel, string collidingSlotId, DisplayableAttributes heldDAttr) => false;

        /// <summary>The id of the filled slot the selection points at, or null.</summary>
        public string getSelectedNonEmptySlotId(BlockSelection blockSel)
        {
            var slot = BlockBehaviorDisplay.decodeSlotid(blockSel?.SelectionBoxId);
            if (slot == null) return null;
            for (var at = slot; ; at = at.UpCopy())
            {
                if (inventory[at.EncodedLocation]?.Empty ?? true) return at == slot ? null : BelowOf(at);
            }
        }

        private static string BelowOf(SlotLocation at) => new SlotLocation { PlacementSurfaceIndex = at.PlacementSurfaceIndex, X = at.X, Z = at.Z, Y = at.Y - 1 }.EncodedLocation;

        /// <summary>The id of a filled slot that the selected slot would overlap with an item of that box, or null (the stand-in only checks the slot itself).</summary>
        public string getCollidingSlotId(BlockSelection blockSel, Cuboidf placeBox)
        {
            var slot = BlockBehaviorDisplay.decodeSlotid(blockSel?.SelectionBoxId);
            return slot != null && inventory[slot.EncodedLocation]?.Empty == false ? slot.EncodedLocation : null;
        }

        private bool placeItem(IPlayer byPlayer, ItemSlot fromSlot, string slotId)
        {
            var target = inventory.GetOrCreateSlot(slotId);
            if (!target.Empty || fromSlot.TryPutInto(Api.World, target, 1) <= 0) return false;
            Blockentity.MarkDirty(true);
            meshesGenerated = false;
            return true;
        }

        /// <summary>Makes each filled slot's transform: its voxel position on its surface, turned by MeshAngleRad about the block centre.</summary>
        protected virtual void generateMeshes()
        {
            TfMatrices = new Dictionary<string, float[]>();
            var surfaces = Block?.GetBehavior<BlockBehaviorDisplay>()?.PlacementSurfaces;
            foreach (var entry in inventory.SlotsByslotId)
            {
                var slot = BlockBehaviorDisplay.decodeSlotid(entry.Key);
                if (slot == null || entry.Value.Empty) continue;
                var at = surfaces != null && slot.PlacementSurfaceIndex < surfaces.Length ? surfaces[slot.PlacementSurfaceIndex]?.VoxelPosition : null;
                float height = BlockBehaviorDisplay.getItemSize(entry.Value, "shelf")?.Height ?? 0;
                TfMatrices[entry.Key] = new Matrixf().Translate(0.5f, 0, 0.5f).RotateY(MeshAngleRad).Translate(-0.5f, 0, -0.5f)
                    .Translate(((at?.X ?? 0) + slot.X) / 16f, ((at?.Y ?? 0) + slot.Y * height) / 16f, ((at?.Z ?? 0) + slot.Z) / 16f).Values;
            }
            meshesGenerated = true;
        }

        /// <summary>The mesh of the slot's item (client; the stand-in's tesselator makes plain meshes).</summary>
        protected MeshData getCachedMesh(ItemSlot slot)
        {
            if (capi == null || slot?.Itemstack == null) return null;
            MeshData mesh;
            if (slot.Itemstack.Item != null) capi.Tesselator.TesselateItem(slot.Itemstack.Item, out mesh);
            else capi.Tesselator.TesselateBlock(slot.Itemstack.Block, out mesh);
            return mesh;
        }

        /// <summary>The texture particles of the block take their colour from: the block's own.</summary>
        public int GetParticleColorTextureSubId() => Block?.TextureSubIdForBlockColor ?? -1;

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            if (Api?.Side == EnumAppSide.Server) inventory.DropAll(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            var inv = tree.GetTreeAttribute("displayInventory");
            if (inv != null) inventory.FromTreeAttributes(inv);
            meshesGenerated = false;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            var inv = new TreeAttribute();
            inventory.ToTreeAttributes(inv);
            tree["displayInventory"] = inv;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            foreach (var entry in inventory.SlotsByslotId) if (!entry.Value.Empty) dsc.AppendLine(entry.Value.Itemstack.GetName());
        }
    }
}
