/*
 * Holds a window block's item display: a row of slots split into groups, window panes that open
 * and close, a block mesh turned by an angle, light from stored items and food perish speeds that
 * change with the window's state. Initialize and FromTreeAttributes both size the inventory and
 * the per-slot and per-group arrays from the block's attributes, and they keep whatever stored
 * values still fit. Pane toggles run on the server. On a window pane, a toggle may swap the block
 * for its open or closed variant and copy the state across through tree attributes. The toggle may
 * also spread to linked windows above and below. Client ticks drive the sound and animation
 * handlers, while slot changes rebuild the boxes and meshes and refresh the item light.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AttributeRenderingLibrary;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;

namespace WindowStorageLib
{
    /// <summary>
    /// Lays items out with one transform matrix per slot in genTransformationMatrices. Slots map to
    /// groups in order, so the first group's Count slots come first, then the next group's.
    /// </summary>
    public class BEWindowStorageLib : BlockEntityDisplay
    {
        private long clientTickListener;
        private long serverTickListener;
        private EventBusListenerDelegate eventBusListener;

        /// <summary>
        /// The animation and sound handlers exist only on the client, where Initialize creates
        /// them. CleanupClient sets them back to null.
        /// </summary>
        internal WindowAnimationHandler AnimHandler { get; private set; }
        internal WindowSoundHandler SoundHandler { get; private set; }
        internal WindowBoxCache BoxCache { get; private set; }
        internal WindowLightManager LightManager { get; private set; }
        /// <summary>
        /// Holds one open flag per frame box group, indexed like FrameBoxGroups. ToTreeAttributes
        /// saves it as a string of '1' and '0'.
        /// </summary>
        internal bool[] paneStates = new bool[0];

        internal bool IsDisposed => _disposed;
        private string windowStyle;
        internal string WindowStyle => windowStyle;

        public FrameBoxGroup[] FrameBoxGroups { get; private set; }

        public bool IsAnyPaneOpen
        {
            get
            {
                if (paneStates == null) return false;
                for (int i = 0; i < paneStates.Length; i++)
                    if (paneStates[i]) return true;
                return false;
            }
        }
        /// <summary>
        /// Reads true only when the block's attributes set canOpen to true. A missing attribute
        /// reads as false.
        /// </summary>
        public bool CanOpen => Block?.Attributes?["canOpen"].AsBool() == true;
        /// <summary>
        /// Is true whenever the block directly below holds another window storage entity, whatever
        /// that block's own settings are.
        /// </summary>
        public bool IsStacked => Api?.World.BlockAccessor.GetBlockEntity(Pos?.DownCopy(1)) is BEWindowStorageLib;

        /// <summary>
        /// Returns null when the block has no stackingHideGroups attribute. Callers read that null
        /// as "hide every group when stacked".
        /// </summary>
        private int[] GetStackingHideGroups()
        {
            var attr = Block?.Attributes?["stackingHideGroups"];
            if (attr == null || !attr.Exists)
            {
                return null;
            }
            return attr.AsArray<int>(null);
        }

        /// <summary>
        /// When the window is stacked and no hide list is given, every group counts as covered.
        /// When a list is given, only the indices in it are covered. For example, the list [1]
        /// hides group 1 and leaves group 0 usable. TryPut, TryTake and GetBlockInfo skip covered
        /// groups.
        /// </summary>
        public bool IsGroupStacked(int groupIndex)
        {
            if (!IsStacked)
            {
                return false;
            }
            var hideGroups = GetStackingHideGroups();
            if (hideGroups == null)
            {
                return true;
            }
            return Array.IndexOf(hideGroups, groupIndex) >= 0;
        }

        public bool IsFullyStacked => IsStacked && GetStackingHideGroups() == null;

        public int GetGroupFrameStartIndex(int groupIndex) => BoxCache?.GetGroupFrameStartIndex(groupIndex) ?? 0;

        /// <summary>
        /// Starts at 7 for the constructor, before block attributes are known. Initialize and
        /// FromTreeAttributes replace it with the real count.
        /// </summary>
        private int slotCount = 7;

        public override string InventoryClassName => "windowstoragelib-" + windowStyle;
        public override InventoryBase Inventory => inv;

        public override int DisplayedItems => slotCount;

        public override string AttributeTransformCode => "onWindowStorageTransform";

        /// <summary>
        /// Holds per-slot yaw in degrees, which CreateMatrix adds to the group's RotateY.
        /// </summary>
        public float[] rotations;
        /// <summary>
        /// Holds per-slot forward offsets that the Random and FineTune stagger modes add to the
        /// group's ZCenter.
        /// </summary>
        public float[] depths;
        /// <summary>
        /// Holds one StaggerMode value per slot group, stored as an int.
        /// </summary>
        public int[] staggerModes;

        public byte[] CachedLightHsv => LightManager?.CachedLightHsv;

        /// <summary>
        /// Holds the block's yaw in radians. CreateMatrix and UpdateBlockMesh convert it or apply
        /// it around the block centre.
        /// </summary>
        public float MeshAngleRad = 0f;
        MeshRef blockMeshRef;

        internal InventoryGeneric inv;
        internal MeshData blockMesh;

        /// <summary>
        /// Builds a default 7-slot inventory so the entity has one before it knows its block.
        /// Initialize resizes it once the attributes are read.
        /// </summary>
        public BEWindowStorageLib()
        {
            slotCount = 7;
            inv = new InventoryGeneric(slotCount, null, null, null);
            inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
            rotations = new float[slotCount];
            depths = new float[slotCount];
        }

        /// <summary>
        /// Only perish speed changes here. The base multiplier is doubled when any pane is open or
        /// the room has exits, and halved otherwise, so a baseMul of 1 becomes 2 or 0.5. Before Api
        /// is set the base value passes through unchanged.
        /// </summary>
        private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType type, ItemStack stack, float baseMul)
        {
            if (type != EnumTransitionType.Perish) return baseMul;
            if (Api == null) return baseMul;
            var room = container.Room;
            bool displayCaseAny = IsAnyPaneOpen || (room != null && room.ExitCount > 0);
            return baseMul * (displayCaseAny ? 2f : 0.5f);
        }

        /// <summary>
        /// An explicit windowStyle attribute wins. Otherwise the style is the second dash-separated
        /// part of the block code path, so "north-oak-closed" gives "oak" and "north-oak" also
        /// gives "oak". A path with no dash is used whole, and a missing path gives "unknown".
        /// </summary>
        private void DeriveStyleFromBlock()
        {
            var attrStyle = Block?.Attributes?["windowStyle"].AsString(null);
            if (!string.IsNullOrEmpty(attrStyle))
            {
                windowStyle = attrStyle;
                return;
            }
            var code = Block?.Code?.Path;
            if (string.IsNullOrEmpty(code))
            {
                windowStyle = "unknown";
                return;
            }
            int firstDash = code.IndexOf('-');
            if (firstDash < 0)
            {
                windowStyle = code;
                return;
            }
            string afterOrientation = code.Substring(firstDash + 1);
            int secondDash = afterOrientation.IndexOf('-');
            windowStyle = secondDash > 0 ? afterOrientation.Substring(0, secondDash) : afterOrientation;
        }

        /// <summary>
        /// Only ever grows the array, to index + 1 entries. Existing flags keep their values and
        /// new ones start false.
        /// </summary>
        private void EnsurePaneStateSize(int index)
        {
            if (index >= paneStates.Length)
                Array.Resize(ref paneStates, index + 1);
        }

        /// <summary>
        /// Runs only on the server and only for blocks that can open. A group that has static frame
        /// boxes but neither an open nor a closed box is fixed and cannot be toggled.
        /// </summary>
        public void TogglePane(int index)
        {
            if (!CanOpen || Api.Side != EnumAppSide.Server) return;
            if (FrameBoxGroups == null || index >= FrameBoxGroups.Length) return;
            var g = FrameBoxGroups[index];
            if (g.StaticFrameBoxes != null && g.OpenFrameBox == null && g.ClosedFrameBox == null) return;

            // Flips the flag, then invalidates the cached boxes so selection and collision shapes
            // follow the new pane state. MarkDirty(true) sends the change to clients.
            EnsurePaneStateSize(index);
            paneStates[index] = !paneStates[index];
            BoxCache?.Invalidate();
            MarkDirty(true);
            // The block's state variant follows whether any window-type pane is open, not just
            // this one. Swapping the block creates a new entity, so this entity's data is written
            // to a tree first and then read back into the new entity at the same position.
            if (g.IsWindow)
            {
                var targetType = IsAnyWindowPaneOpen ? "open" : "closed";
                if (Block.Variant["state"] != targetType)
                {
                    var newBlock = Api.World.GetBlock(Block.CodeWithVariant("state", targetType));
                    if (newBlock != null && newBlock != Block)
                    {
                        var tree = new TreeAttribute();
                        ToTreeAttributes(tree);
                        var bh = Api.World.GetBlockAccessor(false, true, false, false);
                        bh.ExchangeBlock(newBlock.Id, Pos);
                        var newBE = bh.GetBlockEntity(Pos) as BEWindowStorageLib;
                        if (newBE != null)
                        {
                            newBE.FromTreeAttributes(tree, Api.World);
                            newBE.LightManager.UpdateLightCache();
                            newBE.MarkDirty(true);
                        }
                    }
                }
            }

            // Propagates only from window groups, and only when this block has linkedOpen set. The
            // new state is pushed to the neighbours rather than toggled again, so every linked
            // block ends up in the same state.
            bool syncLinked = g.IsWindow && (Block?.Attributes?["linkedOpen"].AsBool(false) ?? false);
            if (syncLinked)
            {
                SyncLinkedWindows(index, paneStates[index]);
            }
        }

        /// <summary>
        /// Walks up and down through adjacent linked windows, recursing from each one. Each
        /// neighbour is followed only if its own block has linkedOpen, and the visited set stops
        /// the walk from bouncing back to positions already handled.
        /// </summary>
        private void SyncLinkedWindows(int index, bool targetState, HashSet<BlockPos> visited = null)
        {
            if (visited == null) visited = new HashSet<BlockPos>();
            if (visited.Contains(Pos)) return; // Cycle protection
            visited.Add(Pos);

            EnsurePaneStateSize(index);
            paneStates[index] = targetState;
            UpdateBlockVariant(index);
            MarkDirty(true);

            // Check above
            var posUp = Pos.UpCopy(1);
            if (Api.World.BlockAccessor.GetBlockEntity(posUp) is BEWindowStorageLib beUp && (beUp.Block?.Attributes?["linkedOpen"].AsBool(false) ?? false))
            {
                beUp.SyncLinkedWindows(index, targetState, visited);
            }

            // Check below
            var posDown = Pos.DownCopy(1);
            if (Api.World.BlockAccessor.GetBlockEntity(posDown) is BEWindowStorageLib beDown && (beDown.Block?.Attributes?["linkedOpen"].AsBool(false) ?? false))
            {
                beDown.SyncLinkedWindows(index, targetState, visited);
            }
        }

        /// <summary>
        /// Does the same block-variant swap that TogglePane does inline, for use during linked
        /// syncing. Non-window groups and out-of-range indices leave the block alone.
        /// </summary>
        private void UpdateBlockVariant(int index)
        {
            if (FrameBoxGroups == null || index >= FrameBoxGroups.Length) return;
            var g = FrameBoxGroups[index];
            if (!g.IsWindow) return;

            var targetType = IsAnyWindowPaneOpen ? "open" : "closed";
            if (Block.Variant["state"] != targetType)
            {
                var newBlock = Api.World.GetBlock(Block.CodeWithVariant("state", targetType));
                if (newBlock != null && newBlock != Block)
                {
                    var tree = new TreeAttribute();
                    ToTreeAttributes(tree);
                    var bh = Api.World.GetBlockAccessor(false, true, false, false);
                    bh.ExchangeBlock(newBlock.Id, Pos);
                    var newBE = bh.GetBlockEntity(Pos) as BEWindowStorageLib;
                    if (newBE != null)
                    {
                        newBE.FromTreeAttributes(tree, Api.World);
                        newBE.LightManager.UpdateLightCache();
                        newBE.MarkDirty(true);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the cached block mesh so the next tesselation rebuilds it, for example after
        /// MeshAngleRad changes. The animation reset runs later on the main thread and does nothing
        /// if the entity was disposed in the meantime.
        /// </summary>
        public void InitializeWithAngle()
        {
            blockMeshRef?.Dispose();
            blockMeshRef = null;
            blockMesh = null;
            capi?.Event.EnqueueMainThreadTask(() =>
            {
                if (_disposed) return;
                AnimHandler?.InitializeAnimationUtil();
                if (AnimHandler?.animUtil != null)
                    AnimHandler.UpdateAnimations(true);
                MarkMeshesDirty();
            }, "windowstoragelib-initanim");
        }

        /// <summary>
        /// Registered every 500 ms on the client only. It advances sounds and lets the animation
        /// handler follow pane state without forcing a snap.
        /// </summary>
        private void OnClientTick(float dt)
        {
            if (capi == null) return;
            SoundHandler?.Tick();
            AnimHandler?.UpdateAnimations(false);
        }

        /// <summary>
        /// Managers are created before the block check so other methods find them even on an
        /// invalid entity. An entity whose block is missing or has id 0 is cleared from the world
        /// on the client's main thread, and Initialize stops there.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            _disposed = false;
            LightManager = new WindowLightManager(this);
            LightManager.Reset();
            BoxCache = new WindowBoxCache(this);

            if (Block == null || Block.Id == 0)
            {
                if (api.Side == EnumAppSide.Client && api is ICoreClientAPI ghostCapi)
                {
                    ghostCapi.Event.EnqueueMainThreadTask(() =>
                    {
                        api.World.BlockAccessor.SetBlock(0, Pos);
                        api.World.BlockAccessor.RemoveBlockEntity(Pos);
                        api.World.BlockAccessor.MarkBlockDirty(Pos);
                    }, "ghost-cleanup");
                }
                return;
            }

            // The style must be set first because InventoryClassName, and so the inventory id
            // built below, depends on it.
            DeriveStyleFromBlock();
            base.Initialize(api);
            // Clears the cached slot groups so they are read again from this block's attributes.
            _slotGroups = null;

            // The slot count comes from slotCount if set, else from the sum of the slotGroups
            // counts (7 for any entry without one), else 7. Groups of {count:4} and {} give 11.
            // The result is clamped to 0..64.
            int count = Block?.Attributes?["slotCount"].AsInt(-1) ?? -1;
            if (count < 0)
            {
                var slotGroupsAttr = Block?.Attributes?["slotGroups"];
                if (slotGroupsAttr != null && slotGroupsAttr.Exists)
                {
                    var arr = slotGroupsAttr.AsArray();
                    count = 0;
                    if (arr != null) foreach (var item in arr) count += item["count"].AsInt(7);
                }
                else count = 7;
            }

            count = Math.Clamp(count, 0, 64);

            // A count change makes a new inventory. Stacks are cloned into it by index and any
            // beyond the new count are dropped. Handlers are moved over so perish speed and slot
            // updates keep working.
            if (inv == null)
            {
                inv = new InventoryGeneric(count, null, null, null);
                inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
            }
            else if (inv.Count != count)
            {
                var old = new ItemStack[inv.Count];
                for (int i = 0; i < inv.Count; i++) old[i] = inv[i].Itemstack?.Clone();
                inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
                inv.SlotModified -= OnSlotModified;
                inv = new InventoryGeneric(count, null, null, null);
                inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
                for (int i = 0; i < Math.Min(old.Length, count); i++)
                    if (old[i] != null) inv[i].Itemstack = old[i];
            }

            slotCount = count;

            // Resizes rotations, depths and staggerModes while keeping their leading values, so
            // stored per-slot and per-group settings survive a count change.
            if (rotations == null || rotations.Length != count)
            {
                var newRot = new float[count];
                if (rotations != null) Array.Copy(rotations, 0, newRot, 0, Math.Min(rotations.Length, count));
                rotations = newRot;
            }

            if (depths == null || depths.Length != count)
            {
                var newDepth = new float[count];
                if (depths != null) Array.Copy(depths, 0, newDepth, 0, Math.Min(depths.Length, count));
                depths = newDepth;
            }

            int groupCount = GetSlotGroups().Count;
            if (staggerModes == null || staggerModes.Length != groupCount)
            {
                var newStagger = new int[groupCount];
                if (staggerModes != null) Array.Copy(staggerModes, 0, newStagger, 0, Math.Min(staggerModes.Length, groupCount));
                staggerModes = newStagger;
            }

            FrameBoxGroups = Block?.Attributes?["frameBoxGroups"]
                .AsObject<FrameBoxGroup[]>(null);

            // The pane flags are sized to the frame box groups, keeping existing flags. BoxCache
            // parses with that count and the slot groups, so both must be final first.
            int pc = FrameBoxGroups?.Length ?? 0;
            if (paneStates == null || paneStates.Length != pc)
            {
                var newPane = new bool[pc];
                if (paneStates != null) Array.Copy(paneStates, newPane, Math.Min(paneStates.Length, pc));
                paneStates = newPane;
            }

            BoxCache.ParseFromBlock(pc, GetSlotGroups());

            inv.LateInitialize(InventoryClassName + "-" + Pos.X + "_" + Pos.Y + "_" + Pos.Z, api);
            // Unsubscribing first keeps the handler registered once even if Initialize runs more
            // than once on the same inventory.
            inv.SlotModified -= OnSlotModified; inv.SlotModified += OnSlotModified;

            container.Init(api, () => Pos, () => MarkDirty(true));

            if (api.Side == EnumAppSide.Server)
            {
                if (serverTickListener != 0) { UnregisterGameTickListener(serverTickListener); serverTickListener = 0; }
                // The server ticks the container every 10 seconds. Any earlier listener is removed
                // first so a second Initialize does not leave two running.
                serverTickListener = RegisterGameTickListener(_ => container.OnTick(0f), 10000);
            }

            LightManager.UpdateLightCache();

            if (api.Side == EnumAppSide.Client)
            {
                // Adds the transform-editor entry for this attribute code once per client, however
                // many window entities initialize.
                if (!GuiDialogTransformEditor.extraTransforms.Any(x => x.AttributeName == AttributeTransformCode))
                {
                    GuiDialogTransformEditor.extraTransforms.Add(new TransformConfig() { Title = "Window Storage", AttributeName = AttributeTransformCode });
                }
                AnimHandler = new WindowAnimationHandler(this, capi);
                SoundHandler = new WindowSoundHandler(this, capi);
                // The client starts animations by snapping to the current state. Old tick and
                // event bus listeners are removed before new ones are registered, again so
                // repeated initialization does not stack them.
                AnimHandler.EnqueueInitialSnap();
                if (clientTickListener != 0) { UnregisterGameTickListener(clientTickListener); clientTickListener = 0; }
                clientTickListener = RegisterGameTickListener(OnClientTick, 500);
                if (eventBusListener != null) { api.Event.UnregisterEventBusListener(eventBusListener); eventBusListener = null; }
                eventBusListener = OnEventBusEvent;
                api.Event.RegisterEventBusListener(eventBusListener, 0.5, null);
            }
        }

        /// <summary>
        /// A newly placed block starts with every pane closed and every group in stagger mode 0.
        /// This is set on the server and synced by MarkDirty.
        /// </summary>
        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            if (Api?.Side == EnumAppSide.Server)
            {
                int pc = FrameBoxGroups?.Length ?? 0;
                paneStates = new bool[pc];
                staggerModes = new int[GetSlotGroups().Count];
                MarkDirty(true);
            }
        }

        /// <summary>
        /// On the client, a slot change rebuilds the boxes and item meshes. On the server the item
        /// light is recomputed, and it is reapplied only when presence or the first three HSV bytes
        /// differ, after removing the old light from this position.
        /// </summary>
        private void OnSlotModified(int slotId)
        {
            if (Api?.Side == EnumAppSide.Client)
            {
                BoxCache?.Invalidate();
                MarkMeshesDirty();
            }
            if (Api?.Side == EnumAppSide.Server)
            {
                var oldHsv = LightManager.CachedLightHsv;
                LightManager.UpdateLightCache();
                var newHsv = LightManager.CachedLightHsv;
                bool lightChanged = (oldHsv == null) != (newHsv == null) || (oldHsv != null && newHsv != null && (oldHsv[0] != newHsv[0] || oldHsv[1] != newHsv[1] || oldHsv[2] != newHsv[2]));
                if (lightChanged)
                {
                    if (oldHsv != null) Api.World.BlockAccessor.RemoveBlockLight(oldHsv, Pos);
                    LightManager.ApplyLight();
                }
            }
            MarkDirty(true);
        }

        /// <summary>
        /// Unlike IsAnyPaneOpen, this counts only groups marked IsWindow and reads only indices
        /// present in both arrays. It decides the block's open or closed state variant.
        /// </summary>
        public bool IsAnyWindowPaneOpen
        {
            get
            {
                if (paneStates == null || FrameBoxGroups == null) return false;
                for (int i = 0; i < paneStates.Length && i < FrameBoxGroups.Length; i++)
                {
                    if (FrameBoxGroups[i].IsWindow && paneStates[i]) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The light manager's break handling runs before the base break logic.
        /// </summary>
        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            LightManager?.OnBlockBroken();
            base.OnBlockBroken(byPlayer);
        }

        /// <summary>
        /// The slot count is worked out as in Initialize but clamped to 1..64. The inventory is
        /// resized before base.FromTreeAttributes so that the stored slots load into an inventory
        /// of the right size.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
        {
            int count = Block?.Attributes?["slotCount"].AsInt(-1) ?? -1;
            if (count < 0)
            {
                var slotGroupsAttr = Block?.Attributes?["slotGroups"];
                if (slotGroupsAttr != null && slotGroupsAttr.Exists)
                {
                    var arr = slotGroupsAttr.AsArray();
                    count = 0;
                    if (arr != null) foreach (var item in arr) count += item["count"].AsInt(7);
                }
                else count = 7;
            }

            count = Math.Clamp(count, 1, 64);
            if (inv != null && inv.Count != count)
            {
                var old = new ItemStack[inv.Count];
                for (int i = 0; i < inv.Count; i++) old[i] = inv[i].Itemstack?.Clone();
                inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
                inv.SlotModified -= OnSlotModified;
                inv = new InventoryGeneric(count, null, null, null);
                inv.OnAcquireTransitionSpeed += Inventory_OnAcquireTransitionSpeed;
                for (int i = 0; i < Math.Min(old.Length, count); i++)
                    if (old[i] != null) inv[i].Itemstack = old[i];
            }

            slotCount = count;

            base.FromTreeAttributes(tree, world);

            // Missing arrays become zeros of the slot count. Stored arrays of another length are
            // cut or zero-padded to slotCount.
            rotations = (tree["rotations"] as FloatArrayAttribute)?.value ?? new float[count];
            depths = (tree["depths"] as FloatArrayAttribute)?.value ?? new float[count];
            if (rotations.Length != slotCount)
            {
                var newRot = new float[slotCount];
                Array.Copy(rotations, 0, newRot, 0, Math.Min(rotations.Length, slotCount));
                rotations = newRot;
            }
            if (depths.Length != slotCount)
            {
                var newDepth = new float[slotCount];
                Array.Copy(depths, 0, newDepth, 0, Math.Min(depths.Length, slotCount));
                depths = newDepth;
            }
            _slotGroups = null;

            // The previous angle and pane flags are captured before they are overwritten so the
            // client's animation handler can compare old and new state.
            float oldAngle = MeshAngleRad;
            bool[] oldPanes = paneStates != null ? (bool[])paneStates.Clone() : null;

            // Each character is one pane, so "101" gives [true, false, true]. When no string is
            // stored, one isOpen flag fills a single pane.
            string paneStr = tree.GetString("paneStates", "");
            if (!string.IsNullOrEmpty(paneStr))
            {
                paneStates = new bool[paneStr.Length];
                for (int i = 0; i < paneStr.Length; i++)
                    paneStates[i] = paneStr[i] == '1';
            }
            else
            {
                bool isOpen = tree.GetBool("isOpen", false);
                paneStates = new bool[] { isOpen };
            }
            BoxCache?.Invalidate();
            // The stored stagger array is used only if its length matches the current group count.
            // Otherwise the single staggerMode int is copied to every group.
            int groupCount = GetSlotGroups().Count;
            var newStagger = (tree["staggerModes"] as IntArrayAttribute)?.value;
            if (newStagger != null && newStagger.Length == groupCount)
                staggerModes = newStagger;
            else
            {
                int oldStagger = tree.GetInt("staggerMode", 0);
                staggerModes = new int[groupCount];
                for (int i = 0; i < groupCount; i++) staggerModes[i] = oldStagger;
            }
            MeshAngleRad = tree.GetFloat("meshAngleRad", 0f);

            // Clearing blockMesh makes the next tesselation rebuild it with the possibly new
            // MeshAngleRad.
            blockMesh = null;
            LightManager?.UpdateLightCache();
            RedrawAfterReceivingTreeAttributes(world);

            if (Api?.Side == EnumAppSide.Client)
                AnimHandler?.EnqueueStateSync(oldAngle, oldPanes);
        }

        /// <summary>
        /// paneStates is written as a '1'/'0' string that FromTreeAttributes reads back. A null
        /// staggerModes is stored as an empty array.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree["rotations"] = new FloatArrayAttribute(rotations);
            tree["depths"] = new FloatArrayAttribute(depths);
            tree["staggerModes"] = new IntArrayAttribute(staggerModes ?? Array.Empty<int>());
            char[] paneChars = new char[paneStates.Length];
            for (int i = 0; i < paneStates.Length; i++) paneChars[i] = paneStates[i] ? '1' : '0';
            tree.SetString("paneStates", new string(paneChars));
            tree.SetFloat("meshAngleRad", MeshAngleRad);
        }

        /// <summary>
        /// Also runs on the server through OnBlockRemoved and OnBlockUnloaded. Setting _disposed
        /// makes any queued main-thread mesh or animation task return without touching released
        /// resources.
        /// </summary>
        private void CleanupClient()
        {
            _disposed = true;
            blockMeshRef?.Dispose();
            blockMeshRef = null;
            blockMesh = null;
            AnimHandler?.Dispose();
            AnimHandler = null;
            SoundHandler?.Dispose();
            SoundHandler = null;
            if (clientTickListener != 0) { UnregisterGameTickListener(clientTickListener); clientTickListener = 0; }
            if (eventBusListener != null && Api != null) { Api.Event.UnregisterEventBusListener(eventBusListener); eventBusListener = null; }
        }

        /// <summary>
        /// Removal clears the inventory's slots after unhooking its handlers. Unloading, below,
        /// unhooks them but keeps the contents.
        /// </summary>
        public override void OnBlockRemoved()
        {
            LightManager?.OnBlockRemoved();
            if (inv != null)
            {
                inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
                inv.SlotModified -= OnSlotModified;
                inv.Clear();
            }
            if (serverTickListener != 0)
            {
                UnregisterGameTickListener(serverTickListener);
                serverTickListener = 0;
            }
            CleanupClient();
            base.OnBlockRemoved();
        }

        public override void OnBlockUnloaded()
        {
            if (inv != null)
            {
                inv.OnAcquireTransitionSpeed -= Inventory_OnAcquireTransitionSpeed;
                inv.SlotModified -= OnSlotModified;
            }
            if (serverTickListener != 0)
            {
                UnregisterGameTickListener(serverTickListener);
                serverTickListener = 0;
            }
            CleanupClient();
            base.OnBlockUnloaded();
        }

        /// <summary>
        /// A block paired with the one below shows the info of the lowest block in its column. The
        /// walk moves down while each entity below is also paired "below", then asks the first
        /// block that is not. In a column of three whose top two are paired, hovering the top shows
        /// the bottom block's info.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            if (Block?.Attributes?["pairedWith"].AsString(null) == "below")
            {
                var checkPos = Pos.DownCopy(1);
                BEWindowStorageLib bottom;
                while (true)
                {
                    var be = Api.World.BlockAccessor.GetBlockEntity(checkPos) as BEWindowStorageLib;
                    if (be == null || be.Block?.Attributes?["pairedWith"].AsString(null) != "below")
                        break;
                    checkPos = checkPos.DownCopy(1);
                }
                bottom = Api.World.BlockAccessor.GetBlockEntity(checkPos) as BEWindowStorageLib;
                if (bottom != null) bottom.GetBlockInfo(forPlayer, dsc);
            }
            else
            {
                // Capitalises the style for display, so "oak" becomes "Oak".
                string displayStyle = windowStyle.Length > 0
                    ? char.ToUpper(windowStyle[0]) + windowStyle.Substring(1)
                    : windowStyle;
                if (CanOpen)
                {
                    string stateText = IsAnyWindowPaneOpen
                        ? Lang.Get("Open")
                        : Lang.Get("Closed");
                    dsc.AppendLine(stateText);
                }
                else
                {
                    dsc.AppendLine(displayStyle);
                }

                // A fully stacked window shows only its first line, since none of its slots can be
                // reached.
                if (IsFullyStacked) return;

                var groups = GetSlotGroups();
                var displayedGroupIndices = new List<int>();
                for (int i = 0; i < groups.Count; i++) if (!IsGroupStacked(i)) displayedGroupIndices.Add(i);

                // With one visible group the line reads "Display: mode". With several, each line
                // carries the 1-based group number.
                if (displayedGroupIndices.Count == 1)
                {
                    string modeStr = GetGroupStaggerMode(displayedGroupIndices[0]) == StaggerMode.FineTune ? "Fine Tune" : GetGroupStaggerMode(displayedGroupIndices[0]).ToString();
                    dsc.AppendLine(Lang.Get("Display: {0}", modeStr));
                }
                else
                {
                    foreach (int idx in displayedGroupIndices)
                    {
                        string modeStr = GetGroupStaggerMode(idx) == StaggerMode.FineTune ? "Fine Tune" : GetGroupStaggerMode(idx).ToString();
                        dsc.AppendLine(Lang.Get("Display {0}: {1}", idx + 1, modeStr));
                    }
                }

                // The room is reloaded so the perish rate reflects the current enclosure. The
                // inventory's own perish multiplier is then folded into it.
                container.ReloadRoom();
                float perishRate = container.GetPerishRate();

                if (inv is InventoryGeneric genInv)
                {
                    if (genInv.TransitionableSpeedMulByType != null && genInv.TransitionableSpeedMulByType.TryGetValue(EnumTransitionType.Perish, out float perishRateMul))
                        perishRate *= perishRateMul;
                    if (genInv.PerishableFactorByFoodCategory != null)
                    {
                        dsc.AppendLine(Lang.Get("Stored food perish speed:"));
                        foreach (var val in genInv.PerishableFactorByFoodCategory)
                        {
                            string foodCatName = Lang.Get("foodcategory-" + val.Key.ToString().ToLowerInvariant());
                            dsc.AppendLine(Lang.Get("- {0}: {1}x", foodCatName, Math.Round(perishRate * val.Value, 2)));
                        }
                        // Adds an "other" line when some food categories have no listed factor.
                        // Those categories use the plain perish rate.
                        if (genInv.PerishableFactorByFoodCategory.Count < System.Enum.GetValues(typeof(EnumFoodCategory)).Length)
                            dsc.AppendLine(Lang.Get("- {0}: {1}x", Lang.Get("food_perish_speed_other"), Math.Round(perishRate, 2)));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("Stored food perish speed: {0}x", Math.Round(perishRate, 2)));
                    }
                }
                else
                {
                    dsc.AppendLine(Lang.Get("Stored food perish speed: {0}x", Math.Round(perishRate, 2)));
                }

                // The ripen rate is (0.5 - perishRate) * 3 clamped to 0..1. A perishRate of 0.25
                // gives 0.75, and 0.5 or more gives 0, so ripening is reported only where
                // perishing is under half speed.
                float ripenRate = GameMath.Clamp((float)((1 - perishRate - 0.5) * 3), 0, 1);

                if (ripenRate > 0) dsc.AppendLine(Lang.Get("Suitable spot for food ripening."));

                // Slot details appear only when the player is looking at this block. The selection
                // box index doubles as the slot index.
                if (forPlayer?.CurrentBlockSelection != null && forPlayer.CurrentBlockSelection.Position == Pos)
                {
                    int selectedSlot = forPlayer.CurrentBlockSelection.SelectionBoxIndex;

                    if (selectedSlot >= 0 && selectedSlot < inv.Count)
                    {
                        ItemSlot slot = inv[selectedSlot];
                        if (slot.Empty)
                            dsc.AppendLine(Lang.Get("Empty"));
                        else
                            dsc.Append(PerishableInfoCompact(Api, slot, ripenRate, true));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-line summary: the stack name, then one clause per active transition.
        /// Transitions with a rate of 0 or less are skipped, and the time left is the fresh hours
        /// divided by the rate.
        /// </summary>
        public static string PerishableInfoCompact(ICoreAPI api, ItemSlot contentSlot, float ripenRate, bool withStackName = true)
        {
            if (contentSlot.Empty)
                return "";

            var dsc = new StringBuilder();
            if (withStackName) dsc.Append(contentSlot.Itemstack.GetName());

            TransitionState[] transitionStates = contentSlot.Itemstack.Collectible.UpdateAndGetTransitionStates(api.World, contentSlot);
            if (transitionStates == null)
                return dsc.ToString();

            bool nowSpoiling = false;

            for (int i = 0; i < transitionStates.Length; i++)
            {
                TransitionState state = transitionStates[i];
                TransitionableProperties prop = state.Props;

                float transitionRate = contentSlot.Itemstack.Collectible.GetTransitionRateMul(api.World, contentSlot, prop.Type);

                if (transitionRate <= 0) continue;

                float perishLevel = state.TransitionLevel;

                float hoursLeft = state.FreshHoursLeft / transitionRate;


                // A ripen state is reported only if no perish state came before it in the array.
                // Once a perish entry is seen, nowSpoiling hides later ripen entries.
                if (prop.Type == EnumTransitionType.Ripen && !nowSpoiling)
                {
                    if (perishLevel > 0)
                    {
                        // Remaining ripen time is the untransitioned hours turned into days, then
                        // divided by the ripenRate from GetBlockInfo, so a lower rate shows a
                        // longer wait.
                        dsc.Append(", " + Lang.Get("{1:0.#} days left to ripen ({0}%)", (int)Math.Round(perishLevel * 100), ((state.TransitionHours - state.TransitionedHours) / api.World.Calendar.HoursPerDay) / ripenRate));
                    }
                    else
                    {
                        // The unit is chosen by size: years once days reach a year, days at one
                        // day or more, else hours. For example, 48 fresh hours at rate 2 with
                        // 24-hour days is 1 day, shown in days.
                        double days = hoursLeft / api.World.Calendar.HoursPerDay;
                        if (days >= api.World.Calendar.DaysPerYear) dsc.Append(", " + Lang.Get("will ripen in {0} years", Math.Round(days / api.World.Calendar.DaysPerYear, 1)));
                        else if (days >= 1) dsc.Append(", " + Lang.Get("will ripen in {0} days", Math.Round(days, 1)));
                        else dsc.Append(", " + Lang.Get("will ripen in {0} hours", Math.Round(hoursLeft, 1)));
                    }
                }

                else if (prop.Type == EnumTransitionType.Perish)
                {
                    nowSpoiling = true;

                    if (perishLevel > 0)
                    {
                        dsc.Append(", " + Lang.Get("{0}% spoiled", (int)Math.Round(perishLevel * 100)));
                    }
                    else
                    {
                        double days = hoursLeft / api.World.Calendar.HoursPerDay;
                        if (days >= api.World.Calendar.DaysPerYear) dsc.Append(", " + Lang.Get("fresh for {0} years", Math.Round(days / api.World.Calendar.DaysPerYear, 1)));
                        else if (days >= 1) dsc.Append(", " + Lang.Get("fresh for {0} days", Math.Round(days, 1)));
                        else dsc.Append(", " + Lang.Get("fresh for {0} hours", Math.Round(hoursLeft, 1)));
                    }
                }
            }

            dsc.AppendLine();

            return dsc.ToString();
        }

        public List<SlotGroupDef> GetSlotGroupsPublic() => GetSlotGroups();
        public int GetGroupFrameBoxCountPublic(int groupIndex) => BoxCache?.GetGroupFrameBoxes(groupIndex).Length ?? 0;

        public int GetGroupForSlotPublic(int slotIndex) => GetGroupForSlot(slotIndex);

        /// <summary>
        /// With no box cache, the entity has no selection boxes.
        /// </summary>
        public virtual Cuboidf[] GetSelectionBoxes() => BoxCache?.GetSelectionBoxes(GetSlotGroups()) ?? Array.Empty<Cuboidf>();

        /// <summary>
        /// Falls back to the block's own collision boxes when the cache returns none.
        /// </summary>
        public Cuboidf[] GetCollisionBoxes()
        {
            var boxes = BoxCache?.GetCollisionBoxes();
            if (boxes == null)
            {
                boxes = Block?.CollisionBoxes ?? Array.Empty<Cuboidf>();
            }
            return boxes;
        }

        public int GetGroupFrameBoxCount(int groupIndex) => BoxCache?.GetGroupFrameBoxes(groupIndex).Length ?? 0;

        /// <summary>
        /// Caches the parsed slot groups. Initialize and FromTreeAttributes set it to null so it is
        /// rebuilt after the block or slot count changes.
        /// </summary>
        private List<SlotGroupDef> _slotGroups = null;
        private bool _disposed = false;

        /// <summary>
        /// Each slotGroups entry is read with defaults for missing fields. With no entries, one
        /// group of slotCount slots is used with the same default spacing, so the default layout
        /// spans x from -0.375 to 0.375 for 7 slots.
        /// </summary>
        private List<SlotGroupDef> GetSlotGroups()
        {
            if (_slotGroups != null) return _slotGroups;
            var groups = new List<SlotGroupDef>();
            var groupsAttr = Block?.Attributes?["slotGroups"];
            if (groupsAttr != null && groupsAttr.Exists)
            {
                var arr = groupsAttr.AsArray();
                if (arr != null)
                {
                    foreach (var item in arr)
                    {
                        groups.Add(new SlotGroupDef
                        {
                            Count = item["count"].AsInt(7),
                            Spacing = item["spacing"].AsFloat(0.125f),
                            StartOffset = item["startOffset"].AsFloat(-0.375f),
                            ZCenter = item["zCenter"].AsFloat(0.281f),
                            YOffset = item["yOffset"].AsFloat(0f),
                            RotateY = item["rotateY"].AsFloat(0f)
                        });
                    }
                }
            }
            if (groups.Count == 0)
            {
                groups.Add(new SlotGroupDef { Count = slotCount, Spacing = 0.125f, StartOffset = -0.375f, ZCenter = 0.281f, YOffset = 0f, RotateY = 0f });
            }
            _slotGroups = groups;
            return _slotGroups;
        }

        /// <summary>
        /// Groups beyond the stored array read as Straight.
        /// </summary>
        private StaggerMode GetGroupStaggerMode(int groupIndex)
        {
            if (staggerModes == null || groupIndex >= staggerModes.Length) return StaggerMode.Straight;
            return (StaggerMode)staggerModes[groupIndex];
        }

        /// <summary>
        /// Walks the groups in order, giving each slot an x of StartOffset + Spacing * s, and stops
        /// once slotCount matrices are filled. Straight mode keeps z at ZCenter.
        /// </summary>
        protected override float[][] genTransformationMatrices()
        {
            var tfMatrices = new float[slotCount][];
            var cfg = WindowStorageLibConfig.Current;
            float fwdOffset = cfg.StaggerForwardOffset;
            float fineTuneStep = 1f / 32f;

            var groups = GetSlotGroups();
            int itemIndex = 0;
            for (int g = 0; g < groups.Count; g++)
            {
                var grp = groups[g];
                StaggerMode mode = GetGroupStaggerMode(g);
                for (int s = 0; s < grp.Count; s++)
                {
                    if (itemIndex >= slotCount) break;
                    float x = grp.StartOffset + grp.Spacing * s;
                    float y = grp.YOffset;
                    float z = grp.ZCenter;
                    switch (mode)
                    {
                        case StaggerMode.Alternating:
                            // Alternating snaps the configured forward offset to 1/32 steps and
                            // pushes every odd slot forward by it. An offset of 0.1 rounds to 3/32
                            // = 0.09375.
                            float altStep = (float)Math.Round(fwdOffset / fineTuneStep) * fineTuneStep;
                            z = (s % 2 == 0) ? grp.ZCenter : grp.ZCenter + altStep;
                            break;
                        case StaggerMode.Random:
                            // Random snaps the slot's stored depth to the 1/32 grid, while
                            // FineTune uses the depth unchanged.
                            z = grp.ZCenter + (float)Math.Round(depths[itemIndex] / fineTuneStep) * fineTuneStep;
                            break;
                        case StaggerMode.FineTune:
                            z = grp.ZCenter + depths[itemIndex];
                            break;
                    }
                    tfMatrices[itemIndex] = CreateMatrix(x, y, z, itemIndex, grp.RotateY);
                    itemIndex++;
                }
            }
            return tfMatrices;
        }

        /// <summary>
        /// The matrix moves to the block centre, turns the whole layout by the block's angle
        /// (radians to degrees), moves to the slot, turns the item by its own yaw plus the group's,
        /// then moves back. Because the slot offset comes after the block rotation, slots move with
        /// the block when it turns.
        /// </summary>
        private float[] CreateMatrix(float x, float y, float z, int i, float baseRotateY = 0f)
        {
            return new Matrixf()
                .Translate(0.5f, 0, 0.5f)
                .RotateYDeg(this.MeshAngleRad * (float)(180 / Math.PI))
                .Translate(x, y, z)
                .RotateYDeg(this.rotations[i] + baseRotateY)
                .Translate(-0.5f, 0f, -0.5f)
                .Values;
        }

        /// <summary>
        /// Runs on the main thread and does nothing once the entity is disposed. The mesh comes
        /// from the attribute-driven shape behaviours when the block and entity both have them,
        /// else from plain block tesselation, and it is turned about the block centre by
        /// MeshAngleRad.
        /// </summary>
        private void UpdateBlockMesh()
        {
            if (capi == null) return;
            capi.Event.EnqueueMainThreadTask(() =>
            {
                if (_disposed) return;
                blockMeshRef?.Dispose();
                blockMeshRef = null;
                var shapeBehavior = Block?.GetBehavior<BlockBehaviorShapeTexturesFromAttributes>();
                var beBehavior = GetBehavior<BlockEntityBehaviorShapeTexturesFromAttributes>();
                if (shapeBehavior != null && beBehavior != null)
                {
                    var shape = Block.Attributes?["shape"].AsObject<CompositeShape>(null) ?? Block.Shape;
                    blockMesh = shapeBehavior.GetOrCreateMesh(beBehavior.Variants, shape, Pos)?.Clone();
                }
                else
                {
                    capi.Tesselator.TesselateBlock(Block, out blockMesh);
                }
                if (blockMesh != null && MeshAngleRad != 0)
                    blockMesh = blockMesh.Rotate(new Vec3f(0.5f, 0f, 0.5f), 0f, MeshAngleRad, 0f);
                if (blockMesh != null)
                {
                    blockMeshRef = capi.Render.UploadMesh(blockMesh);
                    // Marking the block dirty asks for another tesselation, which picks up the
                    // mesh built here.
                    capi.World.BlockAccessor.MarkBlockDirty(Pos);
                }
            }, "windowstoragelib-uploadmesh");
        }

        /// <summary>
        /// On the first pass the mesh is only queued, and the block is drawn without it until the
        /// rebuild marks it dirty again. Returning true tells the tesselator this entity supplied
        /// the block's mesh.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            if (blockMesh == null) UpdateBlockMesh();
            if (blockMesh != null)
                mesher.AddMeshData(blockMesh, 1);
            base.OnTesselation(mesher, tessThreadTesselator);
            return true;
        }

        /// <summary>
        /// Reacts only to the transform editor's events, rebuilding item meshes so edited
        /// transforms show. An empty inventory has nothing to redraw.
        /// </summary>
        private void OnEventBusEvent(string eventName, ref EnumHandling handling, IAttribute data)
        {
            if (eventName != "genjsontransform" && eventName != "oncloseedittransforms" && eventName != "onapplytransforms")
                return;
            if (capi == null || Inventory.Empty)
                return;
            MarkMeshesDirty();
        }

        /// <summary>
        /// Maps a slot to its group by running through the group counts. With counts 4 and 3, slot
        /// 5 passes offset 4 and falls in group 1. Slots past every group map to group 0.
        /// </summary>
        private int GetGroupForSlot(int slotIndex)
        {
            var groups = GetSlotGroups();
            int offset = 0;
            for (int g = 0; g < groups.Count; g++)
            {
                if (slotIndex < offset + groups[g].Count) return g;
                offset += groups[g].Count;
            }
            return 0;
        }

        /// <summary>
        /// Puts exactly one item into the selected slot, and only when that slot exists, is empty
        /// and is not covered by a stacked block above.
        /// </summary>
        public bool TryPut(ItemSlot slot, BlockSelection blockSel)
        {
            if (blockSel == null) return false;
            int slotIndex = blockSel.SelectionBoxIndex;
            if (slotIndex < 0 || slotIndex >= slotCount) return false;
            int group = GetGroupForSlot(slotIndex);
            if (IsGroupStacked(group)) return false;
            ItemSlot targetSlot = inv[slotIndex];

            if (!targetSlot.Empty) return false;

            int moved = slot.TryPutInto(Api.World, targetSlot, 1);
            if (moved > 0)
            {
                MarkDirty(true);
                Api.World.PlaySoundAt(new AssetLocation("game", "sounds/player/build"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16, 1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes one item out and hands it to the player. If the player cannot receive it, the
        /// stack is put back in the slot and nothing changes.
        /// </summary>
        public bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (blockSel == null) return false;
            int slotIndex = blockSel.SelectionBoxIndex;
            if (slotIndex < 0 || slotIndex >= slotCount) return false;
            int group = GetGroupForSlot(slotIndex);
            if (IsGroupStacked(group)) return false;
            ItemSlot sourceSlot = inv[slotIndex];

            if (sourceSlot.Empty) return false;

            ItemStack stack = sourceSlot.TakeOut(1);


            if (byPlayer.InventoryManager.TryGiveItemstack(stack))
            {
                MarkDirty(true);
                Api.World.PlaySoundAt(new AssetLocation("game", "sounds/player/build"), Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5, null, true, 16, 1);
                return true;
            }
            else
            {

                sourceSlot.Itemstack = stack;
                return false;
            }
        }
    }
}
