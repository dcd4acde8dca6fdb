/*
 * Runs a six-slot display block that holds ingots: stacks accepted by the "ingotdisplay" patchable
 * restriction, or whose code path starts with "ingot-" or "preparedingot-". TryPut and TryPutAuto
 * move items from a player's slot into a display slot, up to a configured capacity. TryTake hands
 * items back, and refuses any player other than the one who locked the display with ToggleLock.
 * The lock owner's UID is saved and synced as "lockedBy" alongside the inventory. On the client,
 * genTransformationMatrices places each slot's model by its offset and the block's facing, and
 * getOrCreateMesh builds and transforms the item meshes. Breaking the block drops everything it
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlteVik.Core;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.IngotDisplay
{
    public sealed class BlockEntityIngotDisplay : BlockEntityDisplay
    {
        public const int SlotCount = 6;
        /// <summary>
        /// Six boxes for a north-facing block, in the same order as slotTransforms: the top row
        /// runs from x≈0.81 to x≈0.19 (indices 0–2), and the bottom row runs back from x≈0.19 to
        /// x≈0.81 (indices 3–5).
        /// </summary>
        private static readonly Cuboidf[] NorthBoxes =
        {
            BlockBoxUtil.Box(0.6875f, 0.51875f, 0f, 0.9375f, 0.98125f, 0.21875f),
            BlockBoxUtil.Box(0.375f, 0.51875f, 0f, 0.625f, 0.98125f, 0.21875f),
            BlockBoxUtil.Box(0.0625f, 0.51875f, 0f, 0.3125f, 0.98125f, 0.21875f),
            BlockBoxUtil.Box(0.0625f, 0.01875f, 0f, 0.3125f, 0.5f, 0.21875f),
            BlockBoxUtil.Box(0.375f, 0.01875f, 0f, 0.625f, 0.5f, 0.21875f),
            BlockBoxUtil.Box(0.6875f, 0.01875f, 0f, 0.9375f, 0.5f, 0.21875f)
        };

        private static readonly Cuboidf[] SouthBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 2);
        private static readonly Cuboidf[] EastBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 1);
        private static readonly Cuboidf[] WestBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 3);
        /// <summary>
        /// Applied to every slot mesh by ApplyHardcodedIngotDisplayMeshTransforms: it lifts the
        /// mesh 0.3 and scales it by 1.78, and EnsureDefaultValues fills the fields not set here.
        /// </summary>
        private static readonly ModelTransform HardcodedIngotDisplayMeshTransform = new ModelTransform
        {
            Translation = new FastVec3f(0f, 0.3f, 0f),
            Scale = 1.78f
        }.EnsureDefaultValues();

        private InventoryGeneric inventory;
        private string lockedByPlayerUid;
        /// <summary>
        /// Per-slot placement for a north-facing block, read by index in genTransformationMatrices.
        /// The top row sits at Y 0.73 and the bottom row at Y 0.24, every slot 0.12 from the back
        /// face, turned 90° about X and scaled to 0.43.
        /// </summary>
        private readonly DisplaySlotTransform[] slotTransforms = new[]
        {
            new DisplaySlotTransform(0.81f, 0.73f, 0.12f, 90f, 0f, 0f, 0.43f),
            new DisplaySlotTransform(0.5f, 0.73f, 0.12f, 90f, 0f, 0f, 0.43f),
            new DisplaySlotTransform(0.19f, 0.73f, 0.12f, 90f, 0f, 0f, 0.43f),
            new DisplaySlotTransform(0.19f, 0.24f, 0.12f, 90f, 0f, 0f, 0.43f),
            new DisplaySlotTransform(0.5f, 0.24f, 0.12f, 90f, 0f, 0f, 0.43f),
            new DisplaySlotTransform(0.81f, 0.24f, 0.12f, 90f, 0f, 0f, 0.43f)
        };

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "ingotdisplay";
        public override string AttributeTransformCode => "onIngotDisplayTransformDisabled";

        public BlockEntityIngotDisplay()
        {
            // The inventory exists from construction. Initialize and FromTreeAttributes also call
            // EnsureInventory before the base class touches it.
            inventory = new InventoryGeneric(SlotCount, "ingotdisplay-0", null, null);
        }

        public override void Initialize(ICoreAPI api)
        {
            // Must run before base.Initialize, which works with the inventory returned by
            // Inventory.
            EnsureInventory();
            base.Initialize(api);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            EnsureInventory();
            base.FromTreeAttributes(tree, worldAccessForResolve);

            var lockedBy = tree.GetString("lockedBy", null);
            // A missing or empty "lockedBy" means unlocked, as ToTreeAttributes leaves the key out
            // then, so a synced unlock clears the lock here too.
            if (lockedBy != null && !string.IsNullOrEmpty(lockedBy))
            {
                lockedByPlayerUid = lockedBy;
            }
            else
            {
                lockedByPlayerUid = null;
            }

            RedrawAfterReceivingTreeAttributes(worldAccessForResolve);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            if (!string.IsNullOrEmpty(lockedByPlayerUid))
            {
                tree.SetString("lockedBy", lockedByPlayerUid);
            }
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            if (inventory != null && Api != null)
            {
                // Drops at the block's horizontal centre, a quarter block up. This needs Api,
                // because spawning goes through the world.
                DropContents(Pos.ToVec3d().Add(0.5, 0.25, 0.5));
            }

            base.OnBlockBroken(byPlayer);
        }

        public override void DropContents(Vec3d atPos)
        {
            StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
        }

        /// <summary>
        /// Moves up to quantity items into slot slotIndex. A quantity of 0 or less still moves one.
        /// A non-empty target only merges with an equal stack
        /// (GlobalConstants.IgnoredStackAttributes are ignored) that is still below capacity.
        /// Example: capacity 64, target holding 60, source holding 10, quantity 8 gives
        /// min(min(64−60, 10), 8) = 4 moved.
        /// </summary>
        public bool TryPut(ItemSlot sourceSlot, int slotIndex, int quantity = 1)
        {
            if (Api == null || inventory == null) return false;
            if (slotIndex < 0 || slotIndex >= SlotCount) return false;
            if (sourceSlot.Empty || sourceSlot.Itemstack == null) return false;
            if (!CanAccept(sourceSlot.Itemstack)) return false;

            var moveCount = Math.Max(1, quantity);
            var slotCapacity = GetSlotCapacity();
            var targetSlot = inventory[slotIndex];

            if (!targetSlot.Empty)
            {
                if (targetSlot.Itemstack == null) return false;
                if (!targetSlot.Itemstack.Equals(Api.World, sourceSlot.Itemstack, GlobalConstants.IgnoredStackAttributes)) return false;
                if (targetSlot.StackSize >= slotCapacity) return false;
            }

            var transferAmount = Math.Min(Math.Min(slotCapacity - targetSlot.StackSize, sourceSlot.StackSize), moveCount);
            if (transferAmount <= 0) return false;

            var movedStack = sourceSlot.TakeOut(transferAmount);
            if (movedStack == null || movedStack.StackSize <= 0) return false;

            if (targetSlot.Empty)
            {
                targetSlot.Itemstack = movedStack;
            }
            else if (targetSlot.Itemstack != null)
            {
                targetSlot.Itemstack.StackSize += movedStack.StackSize;
            }

            sourceSlot.MarkDirty();
            targetSlot.MarkDirty();

            // Rebuilds the slot meshes and marks the block dirty with a redraw, so clients see the
            // new contents.
            updateMeshes();
            MarkDirty(true);
            return true;
        }

        /// <summary>
        /// Tries the slots in index order and stops at the first that takes one item. If slot 0 is
        /// empty, the item goes there even when slot 3 holds a matching partial stack.
        /// </summary>
        public bool TryPutAuto(ItemSlot sourceSlot)
        {
            if (inventory == null) return false;

            for (var i = 0; i < SlotCount; i++)
            {
                if (TryPut(sourceSlot, i, 1)) return true;
            }

            return false;
        }

        /// <summary>
        /// Takes up to quantity items (at least one) from a non-empty slot. A locked display
        /// refuses anyone but its owner and shows an in-game error on the client. Whatever the
        /// player's inventory can't hold is spawned as an item entity 0.65 above the block's base.
        /// </summary>
        public bool TryTake(IPlayer byPlayer, int slotIndex, int quantity = 1)
        {
            if (Api == null || inventory == null) return false;
            if (slotIndex < 0 || slotIndex >= SlotCount) return false;
            if (inventory[slotIndex].Empty) return false;

            var takeCount = Math.Max(1, quantity);

            // Check if player can access this display (locked to another player)
            if (!CanPlayerAccess(byPlayer))
            {
                if (Api.Side == EnumAppSide.Client)
                {
                    (Api as ICoreClientAPI)?.TriggerIngameError(this, "ingotdisplay-locked", "This display is locked to another player.");
                }
                return false;
            }

            var takenStack = inventory[slotIndex].TakeOut(takeCount);
            if (takenStack == null || takenStack.StackSize <= 0) return false;

            if (!byPlayer.InventoryManager.TryGiveItemstack(takenStack, false))
            {
                Api.World.SpawnItemEntity(takenStack, Pos.ToVec3d().Add(0.5, 0.65, 0.5));
            }

            // Mark as dirty since the slot change didn't mark it if we only took items
            // (even if they all went back into the inventory, or partly)
            inventory[slotIndex].MarkDirty();

            updateMeshes();
            MarkDirty(true);
            return true;
        }

        /// <summary>
        /// Returns the max stack size of the item in the slot, never below 1. It returns 1 for an
        /// index out of range, an empty slot or a missing inventory.
        /// </summary>
        public int GetTakeStackSize(int slotIndex)
        {
            if (inventory == null) return 1;
            if (slotIndex < 0 || slotIndex >= SlotCount) return 1;

            var currentStack = inventory[slotIndex].Itemstack;
            var maxStackSize = currentStack?.Collectible?.MaxStackSize ?? 1;
            return Math.Max(1, maxStackSize);
        }

        /// <summary>
        /// Adds up stacks by collectible code, ignoring case, so two slots of 20 of the same ingot
        /// print as one "40x" line. The display name from the first stack found is kept. Lines are
        /// sorted by display name, and "None" is printed when nothing is stored.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            base.GetBlockInfo(forPlayer, sb);
            if (inventory == null) return;

            // Count items by their collectible code to aggregate duplicate items
            var itemCounts = new Dictionary<string, (string displayName, int count)>(StringComparer.OrdinalIgnoreCase);

            for (var i = 0; i < inventory.Count; i++)
            {
                var stack = inventory[i].Itemstack;
                if (stack == null || stack.StackSize <= 0) continue;

                var code = stack.Collectible?.Code?.ToString() ?? string.Empty;
                if (code.Length == 0) continue;

                var displayName = stack.GetName();
                if (itemCounts.TryGetValue(code, out var existing))
                {
                    itemCounts[code] = (existing.displayName, existing.count + stack.StackSize);
                }
                else
                {
                    itemCounts[code] = (displayName, stack.StackSize);
                }
            }

            sb.AppendLine();
            sb.AppendLine("Stored ingots:");

            if (itemCounts.Count == 0)
            {
                sb.AppendLine("None");
                return;
            }

            foreach (var entry in itemCounts.Values.OrderBy(value => value.displayName, StringComparer.OrdinalIgnoreCase))
            {
                sb.AppendLine($"{entry.count}x {entry.displayName}");
            }
        }

        /// <summary>
        /// An unlocked display is open to everyone, including a null player. A locked one is open
        /// only to the player whose UID matches.
        /// </summary>
        public bool CanPlayerAccess(IPlayer player)
        {
            if (string.IsNullOrEmpty(lockedByPlayerUid)) return true;
            if (player == null)
            {
                return false;
            }

            return player.PlayerUID == lockedByPlayerUid;
        }

        /// <summary>
        /// Returns true only when the lock state changed: free becomes locked to this player, or
        /// this player's lock is released. A null player, or a display locked by someone else,
        /// leaves the lock as it is.
        /// </summary>
        public bool ToggleLock(IPlayer player)
        {
            if (player == null) return false;

            if (string.IsNullOrEmpty(lockedByPlayerUid))
            {
                // Lock to this player
                lockedByPlayerUid = player.PlayerUID;
                MarkDirty(true);
                return true;
            }

            if (lockedByPlayerUid == player.PlayerUID)
            {
                // Unlock
                lockedByPlayerUid = null;
                MarkDirty(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The matrix calls take effect on vertices in reverse order. The mesh is first centred on
        /// X/Z, then scaled, turned by the slot's Z, Y and X angles, and moved to the slot offset
        /// from the block centre. It is then turned by the block's facing about that centre and
        /// moved back. Example: slot 0 with X 0.81 and Z 0.12 sits 0.31 and −0.38 from the centre
        /// before the facing rotation.
        /// </summary>
        protected override float[][] genTransformationMatrices()
        {
            var result = new float[SlotCount][];
            var blockYRotation = BlockBoxUtil.GetFacingYRotationDeg(Block);

            for (var i = 0; i < SlotCount; i++)
            {
                var t = slotTransforms[i];

                result[i] =
                    new Matrixf()
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateYDeg(blockYRotation)
                    .Translate(t.X - 0.5f, t.Y, t.Z - 0.5f)
                    .RotateXDeg(t.RotX)
                    .RotateYDeg(t.RotY)
                    .RotateZDeg(t.RotZ)
                    .Scale(t.Scale, t.Scale, t.Scale)
                    .Translate(-0.5f, 0f, -0.5f)
                    .Values;
            }

            return result;
        }

        /// <summary>
        /// A mesh already cached for the slot is reused. With no stack, or off the client, the base
        /// class builds it. Otherwise the mesh comes from the item's "displayedShape" attribute,
        /// then from an IContainedMeshSource, then from the default mesh. It then gets the display
        /// transform and is stored in MeshCache under the slot's key.
        /// </summary>
        protected override MeshData getOrCreateMesh(ItemSlot slot, int index)
        {
            var meshData = getMesh(slot);
            if (meshData != null) return meshData;

            var stack = slot.Itemstack;
            if (stack == null || capi == null) return base.getOrCreateMesh(slot, index);

            var resolvedCustomShape = stack.Collectible.Attributes?["displayedShape"].AsObject<CompositeShape>(null, stack.Collectible.Code.Domain);
            if (resolvedCustomShape != null)
            {
                // The key is the shape's string form, so items with the same displayedShape share
                // one tessellated mesh across the client.
                var cacheKey = "displayedShape-" + resolvedCustomShape;
                meshData = ObjectCacheUtil.GetOrCreate(capi, cacheKey, () => capi.TesselatorManager.CreateMesh("displayed item shape", resolvedCustomShape, new TextureSourceBuilder((shape, name) => new ContainedTextureSource(capi, capi.BlockTextureAtlas, shape.Textures, $"For displayed item {stack.Collectible.Code}")), null))?.Clone();
            }
            else
            {
                var contained = stack.Collectible.GetCollectibleInterface<IContainedMeshSource>();
                if (contained != null)
                {
                    meshData = contained.GenMesh(slot, capi.BlockTextureAtlas, Pos);
                }
            }

            if (meshData == null)
            {
                meshData = getDefaultMesh(stack);
            }

            // Changes meshData in place. A mesh from the displayedShape cache was cloned above, so
            // the shared cached mesh is never changed.
            ApplyHardcodedIngotDisplayMeshTransforms(stack, meshData);

            var meshKey = getMeshCacheKey(slot);
            MeshCache[meshKey] = meshData;
            return meshData;
        }

        /// <summary>
        /// The patchable registry is checked first and accepts anything it matches. Otherwise only
        /// code paths with the two ingot prefixes qualify, so "ingot-copper" is accepted and a
        /// stack with no code path is refused.
        /// </summary>
        private static bool CanAccept(ItemStack stack)
        {
            // Patchable restriction matching first, then hard-coded fallback.
            if (PatchableRestrictionRegistry.Matches(stack, "ingotdisplay")) return true;

            var path = stack.Collectible?.Code?.Path;
            if (string.IsNullOrEmpty(path)) return false;

            return path.StartsWith("ingot-", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("preparedingot-", StringComparison.OrdinalIgnoreCase);
        }

        private void EnsureInventory()
        {
            InventoryLifecycleHelper.Ensure(
                ref inventory,
                () => new InventoryGeneric(SlotCount, "ingotdisplay-0", null, null),
                null);
        }

        /// <summary>
        /// Uses the server config value, or 64 when there is no config. A configured value of zero
        /// or less is raised to 1.
        /// </summary>
        private static int GetSlotCapacity()
        {
            return Math.Max(1, CoreModSystem.ServerConfig?.IngotDisplaySlotCapacity ?? 64);
        }

        /// <summary>
        /// After the shared transform, items that have no shape or that voxelize their texture get
        /// a further step: turned 90° about X, shrunk to a third and lowered by 0.46875. Blocks and
        /// shaped items skip it.
        /// </summary>
        private static void ApplyHardcodedIngotDisplayMeshTransforms(ItemStack stack, MeshData mesh)
        {
            // Apply the ingot display mesh transform
            mesh.ModelTransform(HardcodedIngotDisplayMeshTransform);

            if (stack.Class == EnumItemClass.Item)
            {
                if (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture)
                {
                    mesh.Rotate(GameMath.PIHALF, 0f, 0f);
                    mesh.Scale(0.33f, 0.33f, 0.33f);
                    mesh.Translate(0f, -0.46875f, 0f);
                }
            }
        }

        /// <summary>
        /// Slot position in block units for the north-facing layout, rotations in degrees about
        /// each axis, and one uniform scale.
        /// </summary>
        private readonly struct DisplaySlotTransform
        {
            public readonly float X;
            public readonly float Y;
            public readonly float Z;
            public readonly float RotX;
            public readonly float RotY;
            public readonly float RotZ;
            public readonly float Scale;

            public DisplaySlotTransform(float x, float y, float z, float rotX, float rotY, float rotZ, float scale)
            {
                X = x;
                Y = y;
                Z = z;
                RotX = rotX;
                RotY = rotY;
                RotZ = rotZ;
                Scale = scale;
            }
        }
    }
}
