/*
 * Runs a block of powder jars laid out in rows of five, where each jar spans several inventory
 * slots that together hold one kind of powder up to a configured number of stacks. ConfigureLayout
 * maps every visible jar to its slots and fill bounds from the block's row count, and
 * EnsureInventory resizes the inventory to match before initializing or loading. TryPut, TryTake
 * and the block info all work on whole jars through that map, then MarkVisualDirty queues a client
 * texture refresh and a retesselation. On the client, OnTesselation draws a cached block mesh plus
 * one scaled fill cube per jar, textured from the jar's first stack.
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
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;

namespace AlteVik.Features.PowderJar
{
    public class BlockEntityPowderJar : BlockEntityDisplay
    {
        /// <summary>
        /// Smallest height fraction drawn for a jar that holds anything, so a few items still show
        /// as a visible layer; see GetFillRatio.
        /// </summary>
        private const float MinVisibleFillRatio = 0.12f;
        private InventoryGeneric inventory;
        private MeshData blockMesh;
        /// <summary>
        /// Block-atlas position of the blue clay texture, used for any jar whose contents yield no
        /// texture of their own.
        /// </summary>
        private TextureAtlasPosition fallbackFillTexturePosition;
        /// <summary>
        /// Set while a texture refresh task is queued on the main thread, so repeated content
        /// changes collapse into one task.
        /// </summary>
        private bool fillTextureRefreshQueued;
        /// <summary>
        /// Fill volume of one jar in block space, taken from the north-facing layout and rotated to
        /// the block's facing when meshed; IsSmallJar picks which stored-stack setting sizes its
        /// fill ratio.
        /// </summary>
        private readonly struct JarFillBounds
        {
            public readonly float X1;
            public readonly float X2;
            public readonly float Z1;
            public readonly float Z2;
            public readonly float YBottom;
            public readonly float YTop;
            public readonly bool IsSmallJar;

            public JarFillBounds(float x1, float x2, float z1, float z2, float yBottom, float yTop, bool isSmallJar)
            {
                X1 = x1;
                X2 = x2;
                Z1 = z1;
                Z2 = z2;
                YBottom = yBottom;
                YTop = yTop;
                IsSmallJar = isSmallJar;
            }
        }

        /// <summary>
        /// Total slots the inventory must have; recomputed by ConfigureLayout, which the
        /// constructor already calls, so this initial value is overwritten.
        /// </summary>
        private int inventorySlotCount = 26;
        /// <summary>
        /// Per visible jar, the inventory slot indices it owns: the first is the jar's own number
        /// and the rest come after all visible jars; see BuildJarSlotIndices.
        /// </summary>
        private int[][] jarSlotIndices = Array.Empty<int[]>();
        private JarFillBounds[] fillBounds = Array.Empty<JarFillBounds>();
        /// <summary>
        /// True when the fill meshes must be rebuilt at the next tesselation; cleared only by
        /// RebuildMeshes.
        /// </summary>
        private bool meshesDirty = true;
        private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");
        /// <summary>
        /// One cached fill texture per visible jar, null where none resolved; the array is
        /// replaced, and so emptied, each time ConfigureLayout runs.
        /// </summary>
        private TextureAtlasPosition[] fillTexturePositions = Array.Empty<TextureAtlasPosition>();

        public override InventoryBase Inventory => inventory;

        public override string InventoryClassName => "powderjar";

        public override string AttributeTransformCode => "onDisplayTransform";

        /// <summary>
        /// Number of selectable jars, five per configured row; valid jar indices run from 0 to
        /// VisibleJarCount - 1.
        /// </summary>
        public int VisibleJarCount { get; private set; } = 5;

        public BlockEntityPowderJar()
        {
            // Builds a one-row layout until Block is known; EnsureInventory later reapplies the
            // block's configured row count.
            ConfigureLayout(1);
        }

        public override void Initialize(ICoreAPI api)
        {
            // The inventory must exist and be sized for the configured rows before the base class
            // initializes against it.
            EnsureInventory();
            base.Initialize(api);
            QueueFillTextureRefresh();
            meshesDirty = true;
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            // Resize first so the base class reads saved slots into an inventory with the current
            // slot count.
            EnsureInventory();
            base.FromTreeAttributes(tree, worldAccessForResolve);
            blockVariantMesh.UpdateFromTreeAttributes(tree);
            if (Api is ICoreClientAPI capi)
            {
                // Textures are resolved right away rather than queued, so the redraw below
                // tesselates with textures for the newly loaded contents.
                RefreshFillTextureCache(capi);
            }
            meshesDirty = true;
            RedrawAfterReceivingTreeAttributes(worldAccessForResolve);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            blockVariantMesh.EnsureTreeAttributes(tree);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
        {
            base.GetBlockInfo(forPlayer, sb);
            // The targeted selection box index is taken as the jar index; it is -1 when the player
            // or selection is missing, which the range check rejects.
            int compartment = forPlayer?.CurrentBlockSelection?.SelectionBoxIndex ?? -1;
            if (compartment < 0 || compartment >= VisibleJarCount)
            {
                return;
            }
            var stack = GetFirstStackInJar(compartment);
            // Counts items over all of the jar's slots, so a jar with 64, 64 and 40 in its three
            // slots shows 168.
            int stackSize = GetTotalStackCount(compartment);
            if (stack == null || stackSize <= 0)
            {
                sb.AppendLine(Lang.Get(ModAssetDomain.GetLangCode(Block, "powderjar-tooltip-empty")));
                return;
            }
            sb.AppendLine("<font color=\"lightgreen\">" + Lang.Get(ModAssetDomain.GetLangCode(Block, "powderjar-tooltip-filled"), stackSize, stack.GetName()) + "</font>");
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            if (inventory != null && Api != null)
            {
                // Contents are spawned before the base break handling runs, at an offset inside
                // the block space.
                DropContents(Pos.ToVec3d().Add(0.5, 0.25, 0.25));
            }
            base.OnBlockBroken(byPlayer);
        }

        public override void DropContents(Vec3d atPos)
        {
            StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
        }

        /// <summary>
        /// Moves up to quantity items from sourceSlot into jar slotIndex and reports whether any
        /// moved. The jar only takes accepted powders matching what it already holds, within
        /// GetJarCapacity; partly filled matching slots are topped up before empty ones are used.
        /// </summary>
        public bool TryPut(ItemSlot sourceSlot, int slotIndex, int quantity)
        {
            if (Api == null || inventory == null)
            {
                return false;
            }

            if (slotIndex < 0 || slotIndex >= VisibleJarCount)
            {
                return false;
            }

            if (sourceSlot.Empty || sourceSlot.Itemstack == null)
            {
                return false;
            }

            if (!CanAccept(sourceSlot.Itemstack))
            {
                return false;
            }

            if (quantity <= 0)
            {
                return false;
            }

            int[] jarSlots = jarSlotIndices[slotIndex];
            ItemStack sourceStack = sourceSlot.Itemstack;
            ItemStack existingStack = null;
            int totalStored = 0;
            // Powder jar behaves as one oversized storage container: all stacks in this jar must be
            // identical, then the jar stores up to its configured number of stacks of that item.
            for (int i = 0; i < jarSlots.Length; i++)
            {
                ItemStack stack = inventory[jarSlots[i]].Itemstack;
                if (stack == null)
                {
                    continue;
                }

                // The first non-empty slot sets the reference item every other slot must equal,
                // ignoring GlobalConstants.IgnoredStackAttributes.
                existingStack ??= stack;
                if (!stack.Equals(Api.World, existingStack, GlobalConstants.IgnoredStackAttributes))
                {
                    return false;
                }

                totalStored += stack.StackSize;
            }

            // An empty jar accepts any accepted item; a filled one only the same item.
            if (existingStack != null && !existingStack.Equals(Api.World, sourceStack, GlobalConstants.IgnoredStackAttributes))
            {
                return false;
            }

            // Capacity is counted in the incoming item's max stack size, or 64 without a
            // collectible; e.g. with 3 stored stacks of 64, a jar holding 150 has 42 left.
            int stackUnit = Math.Max(1, sourceStack.Collectible?.MaxStackSize ?? 64);
            int capacityRemaining = GetJarCapacity(slotIndex, stackUnit) - totalStored;
            if (capacityRemaining <= 0)
            {
                return false;
            }

            // Never moves more than asked, than the source holds, or than fits: asking 64 from a
            // source of 64 with 42 left moves 42.
            int remaining = Math.Min(quantity, Math.Min(sourceSlot.StackSize, capacityRemaining));
            if (remaining <= 0)
            {
                return false;
            }

            int inserted = 0;
            // First pass tops up slots already holding this item, so partial slots fill before new
            // ones are opened.
            for (int i = 0; i < jarSlots.Length && remaining > 0; i++)
            {
                ItemSlot targetSlot = inventory[jarSlots[i]];
                if (targetSlot.Empty || targetSlot.Itemstack == null || !targetSlot.Itemstack.Equals(Api.World, sourceStack, GlobalConstants.IgnoredStackAttributes) || targetSlot.StackSize >= targetSlot.MaxSlotStackSize)
                {
                    continue;
                }

                int moved = sourceSlot.TryPutInto(Api.World, targetSlot, remaining);
                if (moved > 0)
                {
                    inserted += moved;
                    remaining -= moved;
                }
            }

            // Second pass places the rest into empty jar slots in order; each TryPutInto is
            // bounded by the target slot's 64-item cap.
            for (int i = 0; i < jarSlots.Length && remaining > 0; i++)
            {
                ItemSlot targetSlot = inventory[jarSlots[i]];
                if (!targetSlot.Empty)
                {
                    continue;
                }

                int moved = sourceSlot.TryPutInto(Api.World, targetSlot, remaining);
                if (moved > 0)
                {
                    inserted += moved;
                    remaining -= moved;
                }
            }

            // Nothing moved, e.g. every slot is at its cap, so the source is left untouched and no
            // redraw is requested.
            if (inserted <= 0)
            {
                return false;
            }

            sourceSlot.MarkDirty();
            MarkVisualDirty();
            return true;
        }

        /// <summary>
        /// Removes up to quantity items from jar slotIndex, slot by slot in jar order, giving them
        /// to the player or dropping them at the block when the player can't take them.
        /// int.MaxValue empties every slot; byPlayer must not be null when the jar holds anything.
        /// </summary>
        public bool TryTake(IPlayer byPlayer, int slotIndex, int quantity)
        {
            if (Api == null || inventory == null)
            {
                return false;
            }

            if (slotIndex < 0 || slotIndex >= VisibleJarCount)
            {
                return false;
            }

            if (quantity <= 0)
            {
                return false;
            }

            int[] jarSlots = jarSlotIndices[slotIndex];
            int requested = quantity;
            bool took = false;
            for (int i = 0; i < jarSlots.Length; i++)
            {
                ItemSlot slot = inventory[jarSlots[i]];
                if (slot.Empty || slot.Itemstack == null)
                {
                    continue;
                }

                // A limited request is capped by what is still wanted; e.g. asking 100 from slots
                // of 64 and 64 takes 64, then 36.
                int takeCount = quantity == int.MaxValue ? slot.StackSize : Math.Min(requested, slot.StackSize);
                if (takeCount <= 0)
                {
                    continue;
                }

                ItemStack takenStack = slot.TakeOut(takeCount);
                if (!byPlayer.InventoryManager.TryGiveItemstack(takenStack))
                {
                    // Items the player can't hold are spawned at the same spot used when the block
                    // breaks.
                    Api.World.SpawnItemEntity(takenStack, Pos.ToVec3d().Add(0.5, 0.25, 0.25));
                }
                slot.MarkDirty();
                took = true;

                if (quantity != int.MaxValue)
                {
                    requested -= takeCount;
                    if (requested <= 0)
                    {
                        break;
                    }
                }
            }

            if (!took)
            {
                return false;
            }

            MarkVisualDirty();
            return true;
        }

        /// <summary>
        /// Returns the max stack size of the jar's first stack as a take amount, or 1 when the jar
        /// is empty or the index is invalid.
        /// </summary>
        public int GetTakeStackSize(int slotIndex)
        {
            if (inventory == null || slotIndex < 0 || slotIndex >= VisibleJarCount)
            {
                return 1;
            }

            int[] jarSlots = jarSlotIndices[slotIndex];
            for (int i = 0; i < jarSlots.Length; i++)
            {
                ItemStack stack = inventory[jarSlots[i]].Itemstack;
                if (stack != null)
                {
                    return Math.Max(1, stack.Collectible?.MaxStackSize ?? 64);
                }
            }

            return 1;
        }

        /// <summary>
        /// Client side, adds the block mesh with the fill meshes merged in, rebuilding them first
        /// when dirty; returning true skips the default mesher, so this merged mesh is the block's
        /// whole look.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            if (Api?.Side != EnumAppSide.Client)
            {
                return true;
            }

            if (Api is not ICoreClientAPI capi || Block == null)
            {
                return true;
            }

            if (meshesDirty || blockMesh == null)
            {
                RebuildMeshes(capi);
            }

            if (blockMesh != null)
            {
                mesher.AddMeshData(blockMesh);
            }

            return true;
        }

        /// <summary>
        /// Every display slot gets a zero-scale transform, collapsing each display item to a point;
        /// the contents show only through the fill meshes.
        /// </summary>
        protected override float[][] genTransformationMatrices()
        {
            var transforms = new float[inventorySlotCount][];
            for (int i = 0; i < inventorySlotCount; i++)
            {
                transforms[i] = new Matrixf().Scale(0f, 0f, 0f).Values;
            }
            return transforms;
        }

        /// <summary>
        /// Starts from a copy of the cached block mesh, so merging fill meshes leaves the cache's
        /// mesh unchanged. A jar whose fill mesh throws is logged and left unfilled instead of
        /// aborting the whole block mesh.
        /// </summary>
        private void RebuildMeshes(ICoreClientAPI capi)
        {
            blockMesh = blockVariantMesh.GetOrCreateBlockMesh(capi, Block, Pos, meshesDirty)?.Clone();
            for (int i = 0; i < VisibleJarCount; i++)
            {
                MeshData fillMesh = null;
                try
                {
                    fillMesh = GenFillMesh(capi, i);
                }
                catch (Exception ex)
                {
                    // The log names the item in slot i, the jar's own first slot, or "(empty)".
                    string stackCode = inventory?[i].Itemstack?.Collectible?.Code?.ToString() ?? "(empty)";
                    capi.World.Logger.Warning("Powder Jar fill mesh skipped for slot {0} stack {1}: {2}", i, stackCode, ex.Message);
                }

                if (fillMesh != null)
                {
                    blockMesh?.AddMeshData(fillMesh);
                }
            }
            meshesDirty = false;
        }

        /// <summary>
        /// Builds the fill cube for one jar: a unit cube tesselated with the jar's fill texture,
        /// scaled to the jar's bounds with its height cut by the fill ratio, then turned to the
        /// block's facing. Returns null for an empty jar, a missing shape or a zero ratio.
        /// </summary>
        private MeshData GenFillMesh(ICoreClientAPI capi, int slotIndex)
        {
            if (inventory == null || slotIndex < 0 || slotIndex >= VisibleJarCount)
            {
                return null;
            }

            ItemStack firstStack = GetFirstStackInJar(slotIndex);
            if (firstStack == null)
            {
                return null;
            }

            JarFillBounds bounds = fillBounds[slotIndex];
            // Looks for the fill cube under the block's asset domain first, then at the legacy
            // location.
            Shape fillShape = Shape.TryGet(capi, ModAssetDomain.GetAssetLocation(Block, "shapes/util/powderjars/powderfillcube.json"))
                ?? Shape.TryGet(capi, ModAssetDomain.GetLegacyAssetLocation("shapes/util/powderfillcube.json"));
            if (fillShape == null)
            {
                return null;
            }

            // Works on a clone so the height and texture changes below stay off the loaded shape
            // object.
            Shape parsedFillShape = fillShape.Clone();
            int totalStackCount = GetTotalStackCount(slotIndex);
            int stackUnit = Math.Max(1, firstStack.Collectible?.MaxStackSize ?? 64);
            float fillRatio = GetFillRatio(totalStackCount, stackUnit, bounds.IsSmallJar);
            if (fillRatio <= 0f)
            {
                return null;
            }

            parsedFillShape.Textures ??= new Dictionary<string, AssetLocation>();
            // The cube is kept at full height here; the fill level comes from scaling the mesh
            // below.
            FillShapeLoader.ApplyFillHeight(parsedFillShape, 1f, true);
            ITexPositionSource textureSource = GetFillTextureSource(capi, slotIndex);
            capi.Tesselator.TesselateShape("powderjar-fill", parsedFillShape, out MeshData fillMesh, textureSource);

            float width = bounds.X2 - bounds.X1;
            // E.g. bounds from Y 0.1 to 0.5 at ratio 0.5 give height 0.2, so the fill reaches Y
            // 0.3.
            float height = (bounds.YTop - bounds.YBottom) * fillRatio;
            float depth = bounds.Z2 - bounds.Z1;
            float centerX = (bounds.X1 + bounds.X2) * 0.5f;
            float centerZ = (bounds.Z1 + bounds.Z2) * 0.5f;

            // Scales about the origin and then moves the cube's minimum corner to (X1, YBottom,
            // Z1), which relies on the tesselated cube spanning 0 to 1 on each axis.
            fillMesh.Scale(new Vec3f(0.0f, 0.0f, 0.0f), width, height, depth);
            fillMesh.Translate(centerX - width * 0.5f, bounds.YBottom, centerZ - depth * 0.5f);
            // Bounds are laid out for a north-facing block, so the fill turns about the block's
            // vertical centre line to match its facing.
            float yawDeg = BlockBoxUtil.GetFacingYRotationDeg(Block);
            if (yawDeg != 0f)
            {
                fillMesh.MatrixTransform(new Matrixf()
                    .Translate(0.5f, 0f, 0.5f)
                    .RotateYDeg(yawDeg)
                    .Translate(-0.5f, 0f, -0.5f)
                    .Values);
            }
            return fillMesh;
        }

        /// <summary>
        /// Prefers the jar's resolved texture, then blue clay, then the atlas's unknown texture, so
        /// a fill mesh always gets some texture.
        /// </summary>
        private ITexPositionSource GetFillTextureSource(ICoreClientAPI capi, int slotIndex)
        {
            TextureAtlasPosition position = fillTexturePositions[slotIndex] ?? fallbackFillTexturePosition ?? capi.BlockTextureAtlas.UnknownTexturePosition;
            return new FixedTextureSource(capi.BlockTextureAtlas.Size, position);
        }

        /// <summary>
        /// Items divided by stored stacks times stack size, clamped to 0..1 and raised to
        /// MinVisibleFillRatio when non-empty. E.g. capacity 192 with 10 items gives about 0.05,
        /// drawn as 0.12; 96 items give 0.5.
        /// </summary>
        private float GetFillRatio(int totalStackCount, int stackUnit, bool isSmallJar)
        {
            int storedStacks = GetJarStoredStacks(isSmallJar);
            int capacity = storedStacks * stackUnit;
            float ratio = GameMath.Clamp(totalStackCount / (float)capacity, 0f, 1f);
            if (totalStackCount > 0)
            {
                ratio = Math.Max(MinVisibleFillRatio, ratio);
            }

            return ratio;
        }

        /// <summary>
        /// Accepts a stack whose attributes set powderJarAccept true or carry any inPowderJar
        /// entry; otherwise the item code path decides, case-insensitively, by a powder-, powdered-
        /// or crushed- prefix or a powder suffix.
        /// </summary>
        public static bool IsAcceptedContent(ItemStack stack)
        {
            if (stack == null)
            {
                return false;
            }

            JsonObject attrs = stack.ItemAttributes;
            // Falls back to the collectible's attributes when the stack has no item attributes.
            if (attrs == null)
            {
                attrs = stack.Collectible?.Attributes;
            }
            if (attrs?["powderJarAccept"].AsBool() == true)
            {
                return true;
            }

            if (attrs != null && attrs["inPowderJar"]?.Exists == true)
            {
                return true;
            }

            string path = stack.Collectible?.Code?.Path;
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            return path.StartsWith("powder-", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("powdered-", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("crushed-", StringComparison.OrdinalIgnoreCase)
                || path.EndsWith("powder", StringComparison.OrdinalIgnoreCase);
        }

        private static bool CanAccept(ItemStack stack)
        {
            return IsAcceptedContent(stack);
        }

        /// <summary>
        /// Reapplies the configured row layout and replaces the inventory only when its slot count
        /// differs; stacks are copied by slot index into the new one, and indices past the new size
        /// are not carried over.
        /// </summary>
        private void EnsureInventory()
        {
            ConfigureLayout(GetConfiguredRowCount());
            if (inventory != null && inventory.Count == inventorySlotCount)
            {
                return;
            }

            var next = CreateInventory(inventorySlotCount);
            if (inventory != null)
            {
                int copyCount = Math.Min(inventory.Count, next.Count);
                for (int i = 0; i < copyCount; i++)
                {
                    if (!inventory[i].Empty)
                    {
                        next[i].Itemstack = inventory[i].Itemstack;
                    }
                }
            }
            inventory = next;
        }

        private int GetConfiguredRowCount()
        {
            // Row count comes from the block's powderJarRows attribute, defaulting to one and
            // never below one, including while Block is still null.
            return Math.Max(1, Block?.Attributes?["powderJarRows"].AsInt(1) ?? 1);
        }

        /// <summary>
        /// Rebuilds every layout table from the row count: five jars per row, their slot map, the
        /// resulting slot total, fill bounds and an empty texture cache sized to the jar count.
        /// </summary>
        private void ConfigureLayout(int rowCount)
        {
            rowCount = Math.Max(1, rowCount);
            int visibleCount = rowCount * 5;
            int[][] slotMap = BuildJarSlotIndices(visibleCount);
            VisibleJarCount = visibleCount;
            jarSlotIndices = slotMap;
            inventorySlotCount = GetInventorySlotCount(slotMap);
            fillBounds = BuildFillBounds(rowCount);
            fillTexturePositions = new TextureAtlasPosition[VisibleJarCount];
        }

        /// <summary>
        /// Rebuilds fill bounds, picking up PowderJarFillDebugState adjustments, and forces the
        /// block to retesselate.
        /// </summary>
        internal void ReloadFillBoundsForDebug()
        {
            fillBounds = BuildFillBounds(GetConfiguredRowCount());
            meshesDirty = true;
            MarkDirty(true);
        }

        /// <summary>
        /// Gives jar i slot i first, then hands out extra slots from visibleCount upward. E.g. five
        /// jars with small jars storing 2 stacks and large ones 3 map to [0,5], [1,6], [2,7,8],
        /// [3,9,10], [4,11,12].
        /// </summary>
        private static int[][] BuildJarSlotIndices(int visibleCount)
        {
            var map = new int[visibleCount][];
            int next = visibleCount;
            for (int i = 0; i < visibleCount; i++)
            {
                int storedStacks = GetJarStoredStacks(IsSmallJarIndex(i));
                int[] slots = new int[storedStacks];
                slots[0] = i;
                for (int stackIndex = 1; stackIndex < storedStacks; stackIndex++)
                {
                    slots[stackIndex] = next++;
                }

                map[i] = slots;
            }

            return map;
        }

        /// <summary>
        /// Highest slot index in the map plus one, the inventory size that fits every jar; an empty
        /// map gives 0.
        /// </summary>
        private static int GetInventorySlotCount(int[][] slotMap)
        {
            int maxIndex = -1;
            for (int i = 0; i < slotMap.Length; i++)
            {
                int[] indexes = slotMap[i];
                for (int j = 0; j < indexes.Length; j++)
                {
                    maxIndex = Math.Max(maxIndex, indexes[j]);
                }
            }

            return maxIndex + 1;
        }

        /// <summary>
        /// One entry per north-facing layout slot, with the fill box from PowderJarFillLayout
        /// passed through PowderJarFillDebugState.
        /// </summary>
        private static JarFillBounds[] BuildFillBounds(int rowCount)
        {
            PowderJarLayout.SlotLayout[] north = PowderJarLayout.GetNorthSlots(rowCount);
            var bounds = new JarFillBounds[north.Length];
            for (int i = 0; i < north.Length; i++)
            {
                Cuboidf fillBox = PowderJarFillLayout.GetFillBox(rowCount, i, north[i].Box);
                Cuboidf adjustedFillBox = PowderJarFillDebugState.GetFillBox(rowCount, i, fillBox);
                bounds[i] = new JarFillBounds(adjustedFillBox.X1, adjustedFillBox.X2, adjustedFillBox.Z1, adjustedFillBox.Z2, adjustedFillBox.Y1, adjustedFillBox.Y2, north[i].IsSmallJar);
            }

            return bounds;
        }

        /// <summary>
        /// E.g. a large jar storing 3 stacks with stack size 64 holds 192; stack size is raised to
        /// at least 1.
        /// </summary>
        private static int GetJarCapacity(int jarIndex, int stackUnit)
        {
            int storedStacks = GetJarStoredStacks(IsSmallJarIndex(jarIndex));
            return Math.Max(1, stackUnit) * storedStacks;
        }

        /// <summary>
        /// Reads the server config on every call, so slot layout and capacity follow the configured
        /// stacks per jar size, with at least one.
        /// </summary>
        private static int GetJarStoredStacks(bool isSmallJar)
        {
            return Math.Max(1, isSmallJar
                ? CoreModSystem.ServerConfig.PowderJarSmallJarStoredStacks
                : CoreModSystem.ServerConfig.PowderJarLargeJarStoredStacks);
        }

        private static bool IsSmallJarIndex(int jarIndex)
        {
            // The first two jars of every row of five are small; the double modulo keeps negative
            // indices in 0..4, e.g. 6 gives 1 (small), 7 gives 2 (large), -1 gives 4 (large).
            return (jarIndex % 5 + 5) % 5 < 2;
        }

        /// <summary>
        /// First non-empty slot in jar order; it decides the jar's tooltip name, take size and fill
        /// texture.
        /// </summary>
        private ItemStack GetFirstStackInJar(int jarIndex)
        {
            if (inventory == null || jarIndex < 0 || jarIndex >= VisibleJarCount)
            {
                return null;
            }

            int[] jarSlots = jarSlotIndices[jarIndex];
            for (int i = 0; i < jarSlots.Length; i++)
            {
                ItemStack stack = inventory[jarSlots[i]].Itemstack;
                if (stack != null)
                {
                    return stack;
                }
            }

            return null;
        }

        private int GetTotalStackCount(int jarIndex)
        {
            if (inventory == null || jarIndex < 0 || jarIndex >= VisibleJarCount)
            {
                return 0;
            }

            int total = 0;
            int[] jarSlots = jarSlotIndices[jarIndex];
            for (int i = 0; i < jarSlots.Length; i++)
            {
                total += inventory[jarSlots[i]].StackSize;
            }

            return total;
        }

        /// <summary>
        /// Requests new fill textures, a mesh rebuild and a block update after contents change.
        /// </summary>
        private void MarkVisualDirty()
        {
            QueueFillTextureRefresh();
            meshesDirty = true;
            MarkDirty(true);
        }

        /// <summary>
        /// Schedules one client main-thread refresh of fill textures followed by a redraw; does
        /// nothing on the server or while a refresh is already pending.
        /// </summary>
        private void QueueFillTextureRefresh()
        {
            if (fillTextureRefreshQueued)
            {
                return;
            }

            if (Api is not ICoreClientAPI capi)
            {
                return;
            }

            fillTextureRefreshQueued = true;
            capi.Event.EnqueueMainThreadTask(() =>
            {
                // The flag is cleared first so changes made during this task can queue another
                // refresh.
                fillTextureRefreshQueued = false;
                RefreshFillTextureCache(capi);
                meshesDirty = true;
                MarkDirty(true);
            }, "powderjar-refresh-filltextures");
        }

        /// <summary>
        /// Resolves the blue clay fallback and then each jar's texture from its first stack; empty
        /// jars get null and use the fallback.
        /// </summary>
        private void RefreshFillTextureCache(ICoreClientAPI capi)
        {
            fallbackFillTexturePosition = TryResolveTexturePosition(capi, new CompositeTexture()
            {
                Base = new AssetLocation("game:block/clay/blueclay")
            });

            for (int i = 0; i < fillTexturePositions.Length; i++)
            {
                fillTexturePositions[i] = TryResolveFillTexturePosition(capi, GetFirstStackInJar(i));
            }
        }

        /// <summary>
        /// Tries the stack's inContainerTexture attribute, then inContainerTextureByType, then the
        /// item's first texture or the block's first inventory texture, moving on whenever one
        /// fails to resolve.
        /// </summary>
        private static TextureAtlasPosition TryResolveFillTexturePosition(ICoreClientAPI capi, ItemStack stack)
        {
            if (stack == null)
            {
                return null;
            }

            // Texture paths without a domain are read in the item's own domain, or game when it
            // has no code.
            string domain = stack.Collectible?.Code?.Domain ?? "game";
            JsonObject explicitTexture = stack.ItemAttributes?["inContainerTexture"];
            if (explicitTexture?.Exists == true)
            {
                var texture = explicitTexture.AsObject<CompositeTexture>(null, domain);
                TextureAtlasPosition explicitPosition = TryResolveTexturePosition(capi, texture);
                if (explicitPosition != null)
                {
                    return explicitPosition;
                }
            }

            TextureAtlasPosition byType = TryResolveFillTexturePositionByType(capi, stack);
            if (byType != null)
            {
                return byType;
            }

            CompositeTexture firstTexture = stack.Item?.FirstTexture ?? stack.Block?.FirstTextureInventory;
            return TryResolveTexturePosition(capi, firstTexture);
        }

        private static TextureAtlasPosition TryResolveFillTexturePositionByType(ICoreClientAPI capi, ItemStack stack)
        {
            string domain = stack.Collectible?.Code?.Domain ?? "game";
            // The by-type table may sit on the stack's item attributes or on the collectible's
            // attributes, item attributes first.
            JsonObject byType = stack.ItemAttributes?["inContainerTextureByType"] ?? stack.Collectible?.Attributes?["inContainerTextureByType"];
            if (byType?.Exists != true)
            {
                return null;
            }

            string path = stack.Collectible?.Code?.Path ?? string.Empty;
            if (path.Length == 0)
            {
                return null;
            }

            foreach (string key in EnumerateVariantTextureKeys(path))
            {
                JsonObject textureNode = byType[key];
                if (textureNode?.Exists != true)
                {
                    continue;
                }

                var texture = textureNode.AsObject<CompositeTexture>(null, domain);
                TextureAtlasPosition resolved = TryResolveTexturePosition(capi, texture);
                if (resolved != null)
                {
                    return resolved;
                }
            }

            return null;
        }

        /// <summary>
        /// Keys run from most to least specific: the full path, then wildcards that drop leading
        /// dash-separated parts, then "*". E.g. "powder-a-b" yields "powder-a-b", "*-a-b", "*-b",
        /// "*".
        /// </summary>
        private static IEnumerable<string> EnumerateVariantTextureKeys(string path)
        {
            yield return path;
            string[] parts = path.Split('-', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i < parts.Length; i++)
            {
                yield return "*-" + string.Join("-", parts, i, parts.Length - i);
            }

            yield return "*";
        }

        /// <summary>
        /// Bakes a copy of the texture and finds it in the block atlas: an existing entry, then an
        /// insert by name, then an insert from the PNG loaded under textures/. Any exception
        /// returns null.
        /// </summary>
        private static TextureAtlasPosition TryResolveTexturePosition(ICoreClientAPI capi, CompositeTexture texture)
        {
            if (texture == null)
            {
                return null;
            }

            try
            {
                var baked = texture.Clone();
                baked.Bake(capi.Assets);
                // Uses the baked name when baking produced one, else the base location.
                AssetLocation textureName = baked.Baked?.BakedName ?? baked.Base;
                if (textureName == null)
                {
                    return null;
                }

                TextureAtlasPosition blockAtlasPosition = capi.BlockTextureAtlas[textureName];
                if (blockAtlasPosition != null)
                {
                    return blockAtlasPosition;
                }

                if (capi.BlockTextureAtlas.GetOrInsertTexture(textureName, out _, out TextureAtlasPosition inserted))
                {
                    return inserted;
                }

                // Last resort: loads the image file directly and inserts it with that bitmap.
                BitmapRef bitmap = capi.Assets.TryGet(textureName.Clone().WithPathPrefixOnce("textures/").WithPathAppendixOnce(".png"), loadAsset: true)?.ToBitmap(capi);
                if (bitmap == null)
                {
                    return null;
                }

                try
                {
                    return capi.BlockTextureAtlas.GetOrInsertTexture(textureName, out _, out inserted, () => bitmap, 0f)
                        ? inserted
                        : null;
                }
                finally
                {
                    // The bitmap is disposed whether or not the insert succeeded.
                    bitmap.Dispose();
                }
            }
            catch
            {
                return null;
            }

        }

        private static InventoryGeneric CreateInventory(int slotCount)
        {
            // Every slot is an ItemSlotPowderJar, so each holds at most 64 items.
            return new InventoryGeneric(slotCount, "powderjar-0", null, (_, inv) => new ItemSlotPowderJar(inv));
        }

        private sealed class ItemSlotPowderJar : ItemSlot
        {
            public override int MaxSlotStackSize => 64;

            public ItemSlotPowderJar(InventoryBase inventory) : base(inventory)
            {
            }
        }
    }
}
