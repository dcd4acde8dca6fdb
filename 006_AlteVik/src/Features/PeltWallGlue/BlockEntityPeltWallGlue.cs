/*
 * Holds a single hide-type item on a wall-mounted display block and draws it laid flat against one
 * side of the block. TryPut and TryTake are the only methods that change the slot, and each
 * rebuilds meshes and marks the entity dirty so the change is redrawn. Rendering goes through
 * BlockEntityDisplay: genTransformationMatrices places the item using the block's facing plus a
 * scale and height picked from the item's code path, and getOrCreateMesh adds a fixed model
 * transform to meshes that getMesh does not supply. The inventory is built in the constructor
 * without an API and is re-ensured before Initialize and before tree attributes are loaded.
 */
using System;
using System.Text;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.PeltWallGlue
{
    public sealed class BlockEntityPeltWallGlue : BlockEntityDisplay
    {
        /// <summary>
        /// Shift along the local Z axis, applied after the facing rotation in
        /// genTransformationMatrices, so it moves the item toward the side of the block that the
        /// facing selects.
        /// </summary>
        private const float WallOffset = -0.46875f;
        /// <summary>
        /// Used only on meshes built by the base display code, not on ones returned by getMesh;
        /// rotates them 180° about Y around the bottom centre and scales them by 3.03.
        /// </summary>
        private static readonly ModelTransform HideWallGlueTransform = new ModelTransform
        {
            Rotation = new FastVec3f(0f, 180f, 0f),
            Origin = new FastVec3f(0.5f, 0f, 0.5f),
            Scale = 3.03f
        };

        /// <summary>
        /// Not readonly because EnsureInventory may reassign it.
        /// </summary>
        private InventoryGeneric inventory;

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "peltwallglue";
        public override string AttributeTransformCode => "onDisplayTransform";
        public override int DisplayedItems => 1;

        public BlockEntityPeltWallGlue()
        {
            // Api is not set yet when the constructor runs, so null is passed; EnsureInventory
            // later supplies a factory that uses Api.
            inventory = new InventoryGeneric(1, "peltwallglue-0", null, null);
        }

        public override void Initialize(ICoreAPI api)
        {
            // Runs before base.Initialize so the base setup works on an ensured inventory.
            EnsureInventory();
            base.Initialize(api);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            EnsureInventory();
            base.FromTreeAttributes(tree, worldForResolving);
            // Loading can change the displayed stack, so the display is redrawn straight after the
            // base load.
            RedrawAfterReceivingTreeAttributes(worldForResolving);
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            // Contents drop only on the server and only when the slot holds a stack, spawning at
            // the block's centre.
            if (inventory != null && Api?.Side == EnumAppSide.Server && !inventory[0].Empty)
            {
                DropContents(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }

            base.OnBlockBroken(byPlayer);
        }

        public override void DropContents(Vec3d atPos)
        {
            AlteVik.Shared.Util.StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
        }

        /// <summary>
        /// Moves exactly one item from sourceSlot into the empty display slot, so a stack of 5
        /// hides leaves 4 in hand. It returns false with nothing changed if Api is unset, the
        /// source is empty, the display is occupied or CanAccept rejects the item, and false if
        /// TakeOut yields nothing.
        /// </summary>
        public bool TryPut(ItemSlot sourceSlot)
        {
            if (Api == null || inventory == null)
            {
                return false;
            }

            if (sourceSlot.Empty || sourceSlot.Itemstack == null || inventory[0].Itemstack != null)
            {
                return false;
            }

            if (!CanAccept(sourceSlot.Itemstack))
            {
                return false;
            }

            ItemStack taken = sourceSlot.TakeOut(1);
            if (taken == null || taken.StackSize <= 0)
            {
                return false;
            }

            inventory[0].Itemstack = taken;
            sourceSlot.MarkDirty();
            inventory[0].MarkDirty();
            // Meshes are rebuilt before MarkDirty(true) so the redraw uses the new item.
            updateMeshes();
            MarkDirty(true);
            return true;
        }

        /// <summary>
        /// Empties the whole slot; if the player's inventory refuses the stack it is spawned at the
        /// block's centre instead. byPlayer is dereferenced without a null check.
        /// </summary>
        public bool TryTake(IPlayer byPlayer)
        {
            if (Api == null || inventory == null)
            {
                return false;
            }

            if (inventory[0].Empty)
            {
                return false;
            }

            ItemStack taken = inventory[0].TakeOutWhole();
            if (taken == null)
            {
                return false;
            }

            if (!byPlayer.InventoryManager.TryGiveItemstack(taken))
            {
                Api.World.SpawnItemEntity(taken, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }

            inventory[0].MarkDirty();
            updateMeshes();
            MarkDirty(true);
            return true;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            if (inventory == null || inventory[0].Empty)
            {
                sb.AppendLine(Lang.Get("Empty"));
                return;
            }

            sb.AppendLine(inventory[0].Itemstack?.GetName() ?? Lang.Get("Empty"));
        }

        /// <summary>
        /// Returns one matrix, matching DisplayedItems. Read right to left: the item is centred
        /// horizontally, scaled, turned flat by 90° about X, raised by yOffset and moved by
        /// WallOffset, turned to the block's facing, then moved to the block's centre. An empty
        /// slot gets the defaults of 0.60 and 0.10.
        /// </summary>
        protected override float[][] genTransformationMatrices()
        {
            ItemStack stack = inventory?[0].Itemstack;
            float scale = GetDisplayScale(stack);
            float yOffset = GetVerticalOffset(stack);

            return new float[][]
            {
                new Matrixf()
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateYDeg(BlockBoxUtil.GetFacingYRotationDeg(Block))
                    .Translate(0f, yOffset, WallOffset)
                    .RotateXDeg(90f)
                    .Scale(scale, scale, scale)
                    .Translate(-0.5f, 0f, -0.5f)
                    .Values
            };
        }

        protected override string getMeshCacheKey(ItemSlot slot)
        {
            // The suffix keeps this block's cache entries apart from the base key for the same
            // slot.
            return base.getMeshCacheKey(slot) + "-peltwallglue";
        }

        protected override MeshData getOrCreateMesh(ItemSlot slot, int index)
        {
            // A mesh from getMesh is returned as it is, without HideWallGlueTransform.
            MeshData customMesh = getMesh(slot);
            if (customMesh != null)
            {
                return customMesh;
            }

            MeshData mesh = base.getOrCreateMesh(slot, index);
            mesh.ModelTransform(HideWallGlueTransform);
            return mesh;
        }

        /// <summary>
        /// A registry match for "peltwallglue" wins first; otherwise the code path must start with
        /// "hide-", ignoring case. A missing collectible or code gives false.
        /// </summary>
        private static bool CanAccept(ItemStack stack)
        {
            if (PatchableRestrictionRegistry.Matches(stack, "peltwallglue"))
            {
                return true;
            }

            string path = stack.Collectible?.Code?.Path;
            return !string.IsNullOrWhiteSpace(path) && path.StartsWith("hide-", StringComparison.OrdinalIgnoreCase);
        }

        private void EnsureInventory()
        {
            InventoryLifecycleHelper.Ensure(ref inventory, () => new InventoryGeneric(1, "peltwallglue-0", Api, null));
        }

        /// <summary>
        /// Checks run in a fixed order: bear paths first, then fox or raccoon, then the size
        /// suffix, then 0.60. For example "-bear-…-head" gives 0.58, and a bear path ending
        /// "-large" gives 0.34, not 0.54, because the bear branch returns first. A null stack
        /// becomes "" and gets 0.60.
        /// </summary>
        private static float GetDisplayScale(ItemStack stack)
        {
            string path = stack?.Collectible?.Code?.Path?.ToLowerInvariant() ?? "";
            if (path.Contains("-bear-", StringComparison.Ordinal))
            {
                return path.EndsWith("-head", StringComparison.Ordinal) ? 0.58f :
                    path.EndsWith("-body", StringComparison.Ordinal) ? 0.40f : 0.34f;
            }

            if (path.Contains("-fox-", StringComparison.Ordinal) || path.Contains("-raccoon-", StringComparison.Ordinal))
            {
                return 0.64f;
            }

            if (path.EndsWith("-small", StringComparison.Ordinal)) return 0.72f;
            if (path.EndsWith("-medium", StringComparison.Ordinal)) return 0.62f;
            if (path.EndsWith("-large", StringComparison.Ordinal)) return 0.54f;
            if (path.EndsWith("-huge", StringComparison.Ordinal)) return 0.46f;
            return 0.60f;
        }

        /// <summary>
        /// Same branch order as GetDisplayScale. Smaller sizes sit higher: "-small" gives 0.12 and
        /// "-huge" 0.06.
        /// </summary>
        private static float GetVerticalOffset(ItemStack stack)
        {
            string path = stack?.Collectible?.Code?.Path?.ToLowerInvariant() ?? "";
            if (path.Contains("-bear-", StringComparison.Ordinal))
            {
                return path.EndsWith("-head", StringComparison.Ordinal) ? 0.12f :
                    path.EndsWith("-body", StringComparison.Ordinal) ? 0.08f : 0.05f;
            }

            if (path.Contains("-fox-", StringComparison.Ordinal) || path.Contains("-raccoon-", StringComparison.Ordinal))
            {
                return 0.11f;
            }

            if (path.EndsWith("-small", StringComparison.Ordinal)) return 0.12f;
            if (path.EndsWith("-medium", StringComparison.Ordinal)) return 0.10f;
            if (path.EndsWith("-large", StringComparison.Ordinal)) return 0.08f;
            if (path.EndsWith("-huge", StringComparison.Ordinal)) return 0.06f;
            return 0.10f;
        }
    }
}
