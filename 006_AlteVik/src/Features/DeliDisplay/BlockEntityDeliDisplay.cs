/*
 * Runs a ten-slot display case for raw or cured meat, fish and cheese slices, with a lid that
 * opens and closes through a shape animation. Put, take and accept checks pick a per-slot capacity
 * from the shelf (slots 0–4 top, 5–9 bottom) and the food kind. Put, take and lid toggles all end
 * in MarkStorageDirty, which re-derives capacities, drops cached meshes and syncs to clients.
 * Perishing is slowed by a transition-speed callback whose rate comes from the block's metal
 * variant, the room type and a server config multiplier. On the client, OnTesselation draws the
 * block and one mesh per occupied slot, while a per-frame renderer samples the lid angle from the
 * running animation and requests a redraw when it moves.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteVik.Core;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.DeliDisplay;

public sealed class BlockEntityDeliDisplay : BlockEntityContainer
{
    /// <summary>
    /// Slots with an index below this count are the top shelf; the rest of the ten are the bottom
    /// shelf, which gets larger capacities and more visible pieces.
    /// </summary>
    private const int TopShelfSlotCount = 5;
    /// <summary>
    /// Stack limits per slot: meat, fish and anything not recognised as cheese use 12 on top and 20
    /// below; cheese uses 4 on top and 8 below.
    /// </summary>
    private const int TopShelfMeatSlotCapacity = 12;
    private const int BottomShelfMeatSlotCapacity = 20;
    private const int TopShelfCheeseSlotCapacity = 4;
    private const int BottomShelfCheeseSlotCapacity = 8;

    private InventoryGeneric? inventory;
    /// <summary>
    /// Meshes for slot contents keyed by GetMeshCacheKey; cleared whenever storage changes, tree
    /// attributes arrive on the client or client resources are disposed.
    /// </summary>
    private readonly Dictionary<string, MeshData> meshCache = new();
    private ICoreClientAPI? capi;
    /// <summary>
    /// The block mesh is tessellated once and reused until the dirty flag is set again by a storage
    /// change, block exchange, attribute load or disposal.
    /// </summary>
    private MeshData? staticBlockMesh;
    private bool staticBlockMeshDirty = true;
    /// <summary>
    /// animationReady is set once EnsureAnimationSystem has built the animator and cleared on
    /// disposal; clientLidAngleDeg holds the last sampled lid angle in degrees, compared each frame
    /// to detect movement.
    /// </summary>
    private bool animationReady;
    private float clientLidAngleDeg;
    private BlockEntityAnimationUtil? animationUtil;
    private AnimationFrameRefreshRenderer? animationFrameRefreshRenderer;
    /// <summary>
    /// The bits inside this mask select the render pass; bits above it are kept as extra flags by
    /// NormalizeAnimatedRenderPasses.
    /// </summary>
    private const short RenderPassMask = 0x3FF;
    /// <summary>
    /// Animation code of the lid, and the shape element whose X rotation is read back as the lid
    /// angle.
    /// </summary>
    private const string OpenAnimationCode = "open";
    private const string LidElementName = "Glass";
    /// <summary>
    /// Food categories used to choose capacity, display shape, texture keys and scale; None means
    /// the item is not recognised.
    /// </summary>
    private enum DeliStoredFoodKind
    {
        None,
        RedMeat,
        BushMeat,
        Poultry,
        Fish,
        Cheese
    }

    public override InventoryBase Inventory => inventory!;
    public override string InventoryClassName => "delidisplay";

    /// <summary>
    /// Synced through tree attributes under "lidOpen"; the client animates when the received value
    /// differs from the one it had before.
    /// </summary>
    public bool IsLidOpen { get; private set; }

    public BlockEntityDeliDisplay()
    {
        // Ten slots: indices 0–4 form the top shelf and 5–9 the bottom shelf, matching
        // BlockDeliDisplay.NorthSlotBoxes by index.
        inventory = new InventoryGeneric(10, "delidisplay-0", null);
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        // FromTreeAttributes skips resolution while Api is still null, so stacks loaded before
        // initialization are resolved here.
        inventory!.ResolveBlocksOrItems();
        // Hooks Inventory_OnAcquireTransitionSpeed so the case can scale how fast stored food
        // perishes.
        InventoryLifecycleHelper.AttachTransitionSpeed(inventory, Inventory_OnAcquireTransitionSpeed);
        // Slot capacities depend on the contents and the shelf, so they are derived again from the
        // loaded stacks.
        RefreshSlotCapacities();
        MultiblockFootprintRepair.EnsureMonolithicFootprint(api, Block, Pos);

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        capi = api as ICoreClientAPI;
        EnsureAnimationSystem();
        EnsureAnimationFrameRefreshRenderer();
        // With snapToState true, a case loaded with the lid open starts on the last frame of the
        // open animation instead of playing it.
        SyncLidAnimations(null, true);
        clientLidAngleDeg = GetCurrentLidAngleDeg();
        RefreshClientVisuals();
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // Captured before the base call so SyncLidAnimations can tell whether the received state
        // differs and play or stop the animation rather than snap it.
        bool previousLidOpen = IsLidOpen;
        base.FromTreeAttributes(tree, worldForResolving);
        if (Api != null)
        {
            // Before Initialize, Api is null and resolution is left to Initialize.
            inventory!.ResolveBlocksOrItems();
        }
        IsLidOpen = tree.GetBool("lidOpen", false);
        RefreshSlotCapacities();
        staticBlockMeshDirty = true;

        if (worldForResolving.Side != EnumAppSide.Client)
        {
            return;
        }

        EnsureAnimationSystem();
        EnsureAnimationFrameRefreshRenderer();
        SyncLidAnimations(previousLidOpen, false);
        clientLidAngleDeg = GetCurrentLidAngleDeg();
        RefreshClientVisuals();
        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        tree.SetBool("lidOpen", IsLidOpen);
    }

    public override void OnBlockRemoved()
    {
        // The client renderer and animator are released on removal, unload and breaking, so the
        // per-frame renderer stops calling into this entity.
        DisposeClientResources();
        base.OnBlockRemoved();
    }

    public override void OnBlockUnloaded()
    {
        DisposeClientResources();
        base.OnBlockUnloaded();
    }

    public override void OnExchanged(Block block)
    {
        base.OnExchanged(block);
        // The block may now be a different variant, so the cached block mesh is rebuilt on the
        // next tessellation.
        staticBlockMeshDirty = true;
    }

    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        DisposeClientResources();
        base.OnBlockBroken(byPlayer);
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        // When the player looks at one slot, the tooltip shows that slot's contents, freshness,
        // the case's perish speed and the slot's capacity; otherwise it shows the occupied count
        // out of ten.
        if (TryGetHoveredCustomSlotIndex(forPlayer, out int slotIndex))
        {
            ItemSlot slot = inventory![slotIndex];
            if (slot.Empty || slot.Itemstack == null)
            {
                sb.AppendLine(Lang.Get("Empty"));
            }
            else
            {
                sb.AppendLine(slot.StackSize + "x " + slot.Itemstack.GetName());
                AppendFreshnessInfo(sb, slot);
            }
            AppendPerishRateInfo(sb);
            // For an empty slot the stack is null, so the meat capacity is shown: 12 on the top
            // shelf, 20 below.
            sb.AppendLine(Lang.Get("altevik:delidisplay-tooltip-slotcap", GetSlotCapacity(slotIndex, slot.Itemstack)));
            return;
        }

        if (inventory!.Empty)
        {
            sb.AppendLine(Lang.Get("Empty"));
        }
        else
        {
            sb.AppendLine(Lang.Get("altevik:delidisplay-tooltip-slots", GetOccupiedSlotCount(), 10));
        }
        AppendPerishRateInfo(sb);
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        // On the server, or before client setup, there is nothing to draw; returning true here and
        // below tells the game to skip its default block mesh, since this method adds its own.
        if (Api?.Side != EnumAppSide.Client || capi == null || Block == null)
        {
            return true;
        }

        inventory!.ResolveBlocksOrItems();
        // While the lid is open or still more than 0.25 degrees off closed, the static block mesh
        // is left out and only slot contents are added; this check also refreshes the cached lid
        // angle.
        if (!HasDynamicLidVisuals())
        {
            if (staticBlockMeshDirty || staticBlockMesh == null)
            {
                capi.Tesselator.TesselateBlock(Block, out staticBlockMesh);
                staticBlockMeshDirty = false;
            }

            if (staticBlockMesh != null)
            {
                mesher.AddMeshData(staticBlockMesh);
            }
        }

        AddStaticSlotMeshes(mesher);
        return true;
    }

    public bool IsSlotOccupied(int slotIndex)
    {
        // Out-of-range indices count as unoccupied rather than throwing.
        return slotIndex >= 0 && slotIndex < inventory!.Count && !inventory[slotIndex].Empty;
    }

    public bool CanAccept(ItemStack? stack)
    {
        if (Api == null || stack == null || !IsAcceptedDeliItem(stack))
        {
            return false;
        }

        // Each slot's capacity is first set for what it would hold (the candidate stack if empty),
        // so cheese and meat limits apply correctly. Returns true at the first empty slot, or at a
        // slot with an equal stack below its capacity; for example, 20 raw red meat in slot 7 is
        // full, while 19 is not.
        for (int slotIndex = 0; slotIndex < inventory!.Count; slotIndex++)
        {
            var slot = inventory[slotIndex];
            EnsureSlotCapacity(slotIndex, slot, slot.Empty ? stack : slot.Itemstack);
            if (slot.Empty)
            {
                return true;
            }

            if (slot.Itemstack != null && slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes) && slot.StackSize < slot.MaxSlotStackSize)
            {
                return true;
            }
        }

        return false;
    }

    public bool TryTake(IPlayer byPlayer, int slotIndex, int quantity)
    {
        if (Api == null || slotIndex < 0 || slotIndex >= inventory!.Count)
        {
            return false;
        }

        ItemSlot slot = inventory[slotIndex];
        if (slot.Empty)
        {
            return false;
        }

        // int.MaxValue means take the whole stack; any other value, including zero or negative,
        // takes at least one, so a quantity of 0 takes 1.
        int take = quantity == int.MaxValue ? slot.StackSize : Math.Max(1, quantity);
        ItemStack taken = slot.TakeOut(take);
        if (taken == null || taken.StackSize <= 0)
        {
            return false;
        }

        // Items that don't fit in the player's inventory are dropped at the block's centre.
        if (!byPlayer.InventoryManager.TryGiveItemstack(taken, false))
        {
            Api.World.SpawnItemEntity(taken, Pos.ToVec3d().Add(0.5, 0.5, 0.5), null);
        }

        slot.MarkDirty();
        MarkStorageDirty();
        return true;
    }

    public int GetTakeStackSize(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= inventory!.Count)
        {
            return 1;
        }

        // Gives the full stack size of what the slot holds, so a caller can take a whole stack;
        // empty or invalid slots give 1.
        return Math.Max(1, inventory[slotIndex].Itemstack?.Collectible?.MaxStackSize ?? 1);
    }

    /// <summary>
    /// Only flips the flag and syncs; the lid animation is started or stopped only in Initialize
    /// and FromTreeAttributes, so it follows the synced state.
    /// </summary>
    public bool ToggleLid()
    {
        IsLidOpen = !IsLidOpen;
        MarkStorageDirty();
        return IsLidOpen;
    }

    /// <summary>
    /// Tells callers to use the open-lid box once the lid is open or has swung to -20 degrees or
    /// further, so a closing lid keeps that box until it passes -20.
    /// </summary>
    public bool ShouldUseOpenLidBox()
    {
        return IsLidOpen || GetCurrentLidAngleDeg() <= -20f;
    }

    public float GetFacingRotationDeg()
    {
        return BlockBoxUtil.GetFacingYRotationDeg(Block);
    }

    /// <summary>
    /// Angle reported for an open lid on the server, or when no animation state is being sampled.
    /// </summary>
    internal const float HeldOpenLidAngleDeg = -74f;

    public static bool IsAcceptedDeliItem(ItemStack? stack)
    {
        // Paths are compared in lower case; stacks with no collectible code are rejected.
        string code = stack?.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(code))
        {
            return false;
        }

        // A registry entry that maps to a known food kind accepts the item regardless of its code.
        if (TryGetPatchedFoodKind(stack!, out _))
        {
            return true;
        }

        // A fixed list of raw and cured meats and fish, plus any code starting "cheese-" and
        // ending in "slice" except those ending in "-4slice".
        return code == "redmeat-raw"
            || code == "redmeat-cured"
            || code == "bushmeat-raw"
            || code == "bushmeat-cured"
            || code == "poultry-raw"
            || code == "poultry-cured"
            || code == "fish-raw"
            || code == "fish-cured"
            || (code.StartsWith("cheese-", StringComparison.Ordinal) && code.EndsWith("slice", StringComparison.Ordinal) && !code.EndsWith("-4slice", StringComparison.Ordinal));
    }

    public bool TryPut(ItemSlot sourceSlot, int preferredSlotIndex, int quantity)
    {
        if (Api == null || sourceSlot.Empty || sourceSlot.Itemstack == null || quantity <= 0)
        {
            return false;
        }

        if (!IsAcceptedDeliItem(sourceSlot.Itemstack))
        {
            return false;
        }

        // Never moves more than the source holds; for example, a quantity of 64 from a stack of 10
        // moves at most 10.
        int remainingToMove = Math.Min(quantity, sourceSlot.StackSize);
        int movedQty = 0;

        // Slots are tried from the preferred one, wrapping around, so overflow spills into the
        // following slots.
        foreach (int slotIndex in EnumerateSlotOrderFrom(preferredSlotIndex))
        {
            if (remainingToMove <= 0)
            {
                break;
            }

            if (sourceSlot.Itemstack == null)
            {
                break;
            }

            ItemSlot targetSlot = inventory![slotIndex];
            // Capacity is set for the stack about to be stored before MaxSlotStackSize is read
            // below.
            EnsureSlotCapacity(slotIndex, targetSlot, targetSlot.Empty ? sourceSlot.Itemstack : targetSlot.Itemstack);
            if (!targetSlot.Empty && targetSlot.Itemstack != null)
            {
                // Occupied slots holding a different stack are skipped.
                if (!targetSlot.Itemstack.Equals(Api.World, sourceSlot.Itemstack, GlobalConstants.IgnoredStackAttributes))
                {
                    continue;
                }
            }

            int moved;
            if (targetSlot.Empty)
            {
                // An empty slot takes a fresh chunk up to its capacity; for example, 30 meat into
                // empty slot 2 puts 12 there and leaves 18 for the next slots.
                int chunk = Math.Min(remainingToMove, targetSlot.MaxSlotStackSize);
                ItemStack? taken = sourceSlot.TakeOut(chunk);
                if (taken == null)
                {
                    break;
                }
                if (taken.StackSize <= 0)
                {
                    break;
                }

                targetSlot.Itemstack = taken;
                moved = taken.StackSize;
            }
            else
            {
                // Merging into a partial stack goes through TryPutInto, which is bounded by the
                // target's capacity; a full slot yields 0 and is skipped.
                moved = sourceSlot.TryPutInto(Api.World, targetSlot, remainingToMove);
                if (moved <= 0)
                {
                    continue;
                }
            }

            movedQty += moved;
            remainingToMove -= moved;
            targetSlot.MarkDirty();
        }

        // If nothing moved, nothing is marked dirty and the caller sees false.
        if (movedQty <= 0)
        {
            return false;
        }

        sourceSlot.MarkDirty();
        MarkStorageDirty();
        return true;
    }

    /// <summary>
    /// Yields each index once, in round-robin order from the preferred index; an out-of-range
    /// preference starts at 0. For example, preferred slot 7 with ten slots gives 7, 8, 9, 0, …, 6.
    /// </summary>
    private IEnumerable<int> EnumerateSlotOrderFrom(int preferredSlotIndex)
    {
        if (inventory!.Count <= 0)
        {
            yield break;
        }

        if (preferredSlotIndex < 0 || preferredSlotIndex >= inventory.Count)
        {
            preferredSlotIndex = 0;
        }

        for (int step = 0; step < inventory.Count; step++)
        {
            yield return (preferredSlotIndex + step) % inventory.Count;
        }
    }

    private void RefreshSlotCapacities()
    {
        InventoryLifecycleHelper.RefreshSlotCapacities(inventory!, EnsureSlotCapacity);
    }

    /// <summary>
    /// When no stack is given, the slot's current contents decide the limit.
    /// </summary>
    private void EnsureSlotCapacity(int slotIndex, ItemSlot slot, ItemStack? stackForCapacity = null)
    {
        slot.MaxSlotStackSize = GetSlotCapacity(slotIndex, stackForCapacity ?? slot.Itemstack);
    }

    private int GetOccupiedSlotCount()
    {
        int count = 0;
        for (int i = 0; i < inventory!.Count; i++)
        {
            if (!inventory[i].Empty)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Anything not identified as cheese, including an empty slot, gets the meat limits; for
    /// example, cheese in slot 6 gets 8 and meat in slot 2 gets 12.
    /// </summary>
    private int GetSlotCapacity(int slotIndex, ItemStack? stack)
    {
        if (GetStoredFoodKind(stack) == DeliStoredFoodKind.Cheese)
        {
            return IsTopShelfSlot(slotIndex) ? TopShelfCheeseSlotCapacity : BottomShelfCheeseSlotCapacity;
        }

        return IsTopShelfSlot(slotIndex) ? TopShelfMeatSlotCapacity : BottomShelfMeatSlotCapacity;
    }

    private void AppendPerishRateInfo(StringBuilder sb)
    {
        sb.AppendLine(Lang.Get("Stored food perish speed: {0}x", Math.Round(GetTargetPerishRate(), 2)));
    }

    private void AppendFreshnessInfo(StringBuilder sb, ItemSlot slot)
    {
        FoodStorageUtil.TryAppendFreshnessInfo(Api, slot, sb);
    }

    /// <summary>
    /// Only perishing is changed; other transitions run at normal speed. The result is the target
    /// rate divided by the container's own room-based rate, so a target of 0.05 against a base of
    /// 0.5 returns 0.1.
    /// </summary>
    private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType transType, ItemStack stack, float baseMul)
    {
        if (transType != EnumTransitionType.Perish)
        {
            return 1f;
        }

        float baseRate = GetBaseContainerPerishRate();
        if (baseRate <= 0f)
        {
            return 1f;
        }

        return GetTargetPerishRate() / baseRate;
    }

    private float GetBaseContainerPerishRate()
    {
        // The room is reloaded first so the rate reflects the current surroundings; the result is
        // never below 0.001, which keeps the division in Inventory_OnAcquireTransitionSpeed
        // finite.
        container.ReloadRoom();
        return Math.Max(container.GetPerishRate(), 0.001f);
    }

    private float GetTargetPerishRate()
    {
        container.ReloadRoom();
        DeliDisplayStorageProfile profile = GetStorageProfile();
        // Small rooms use the lower cellar rate, and a non-positive config multiplier counts as 1.
        // For example, iron in a small room with a multiplier of 2 gives 0.07 × 2 = 0.14.
        float basePerishRate = (container.Room?.IsSmallRoom ?? false) ? profile.CellarPerishRate : profile.PerishRate;
        float multiplier = CoreModSystem.ServerConfig.DeliDisplayPerishMultiplier;
        return basePerishRate * (multiplier > 0f ? multiplier : 1f);
    }

    private DeliDisplayStorageProfile GetStorageProfile()
    {
        // Rates by metal variant, the first for normal rooms and the second for small rooms; a
        // missing or unknown variant falls back to the copper rates.
        string variant = Block?.Variant?["metal"]?.ToLowerInvariant() ?? string.Empty;

        return variant switch
        {
            "copper" => new DeliDisplayStorageProfile(0.25f, 0.125f),
            "tinbronze" => new DeliDisplayStorageProfile(0.20f, 0.09f),
            "bismuthbronze" => new DeliDisplayStorageProfile(0.20f, 0.09f),
            "blackbronze" => new DeliDisplayStorageProfile(0.20f, 0.09f),
            "iron" => new DeliDisplayStorageProfile(0.15f, 0.07f),
            "meteoriciron" => new DeliDisplayStorageProfile(0.10f, 0.04f),
            "steel" => new DeliDisplayStorageProfile(0.05f, 0.005f),
            _ => new DeliDisplayStorageProfile(0.25f, 0.125f)
        };
    }

    /// <summary>
    /// Immutable pair of perish rates, one for normal rooms and one for small rooms.
    /// </summary>
    private readonly struct DeliDisplayStorageProfile
    {
        public float PerishRate { get; }
        public float CellarPerishRate { get; }

        public DeliDisplayStorageProfile(float perishRate, float cellarPerishRate)
        {
            PerishRate = perishRate;
            CellarPerishRate = cellarPerishRate;
        }
    }

    private static bool IsTopShelfSlot(int slotIndex)
    {
        return slotIndex >= 0 && slotIndex < TopShelfSlotCount;
    }

    private static DeliStoredFoodKind GetStoredFoodKind(ItemStack? stack)
    {
        // A registry entry wins over code-prefix matching.
        if (TryGetPatchedFoodKind(stack!, out var patchedKind))
        {
            return patchedKind;
        }

        string code = stack?.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(code))
        {
            return DeliStoredFoodKind.None;
        }

        if (code.StartsWith("redmeat-", StringComparison.Ordinal))
        {
            return DeliStoredFoodKind.RedMeat;
        }

        if (code.StartsWith("bushmeat-", StringComparison.Ordinal))
        {
            return DeliStoredFoodKind.BushMeat;
        }

        if (code.StartsWith("poultry-", StringComparison.Ordinal))
        {
            return DeliStoredFoodKind.Poultry;
        }

        if (code.StartsWith("fish-", StringComparison.Ordinal))
        {
            return DeliStoredFoodKind.Fish;
        }

        // Prefix matching ignores whether meat or fish is raw or cured; only the category is read
        // here.
        if (code.StartsWith("cheese-", StringComparison.Ordinal) && code.EndsWith("slice", StringComparison.Ordinal))
        {
            return DeliStoredFoodKind.Cheese;
        }

        return DeliStoredFoodKind.None;
    }

    private static bool TryGetPatchedFoodKind(ItemStack stack, out DeliStoredFoodKind kind)
    {
        kind = DeliStoredFoodKind.None;
        // Unrecognised restriction strings give None and false, so such items fall back to the
        // built-in code checks.
        if (!PatchableRestrictionRegistry.TryGetKind(stack, "delidisplay", out string restriction))
        {
            return false;
        }

        kind = restriction switch
        {
            "redmeat" => DeliStoredFoodKind.RedMeat,
            "bushmeat" => DeliStoredFoodKind.BushMeat,
            "poultry" => DeliStoredFoodKind.Poultry,
            "fish" => DeliStoredFoodKind.Fish,
            "cheese" => DeliStoredFoodKind.Cheese,
            _ => DeliStoredFoodKind.None
        };
        return kind != DeliStoredFoodKind.None;
    }

    private void MarkStorageDirty()
    {
        // Capacities are re-derived from the new contents before the entity is marked dirty and
        // synced with a client redraw, and caches are dropped so the next tessellation rebuilds
        // both the block and slot meshes.
        RefreshSlotCapacities();
        staticBlockMeshDirty = true;
        meshCache.Clear();
        MarkDirty(true);
        Api?.World.BlockAccessor.MarkBlockDirty(Pos);
        if (Api?.Side == EnumAppSide.Client)
        {
            RefreshClientVisuals();
        }
    }

    private void AddStaticSlotMeshes(ITerrainMeshPool mesher)
    {
        for (int slotIndex = 0; slotIndex < inventory!.Count; slotIndex++)
        {
            ItemSlot slot = inventory[slotIndex];
            if (slot.Empty || slot.Itemstack == null)
            {
                continue;
            }

            MeshData mesh = GetOrCreateMesh(slot, slotIndex);
            // Bounds of the built mesh drive both scale and alignment; custom fill shapes ignore
            // any on-shelf transform when aligning.
            DisplayMeshBounds displayBounds = DisplayMeshLayout.Measure(mesh);
            bool hasCustomDisplayShapeSpec = TryGetCustomDisplayShapeSpec(slot, slotIndex, out CustomDisplayShapeSpec customDisplayShapeSpec);
            ModelTransform? appliedTransform = hasCustomDisplayShapeSpec ? null : GetAppliedTransform(slot);
            DisplayMeshBounds alignmentBounds = DisplayMeshLayout.GetAlignmentBounds(displayBounds, appliedTransform);
            // Slot boxes are given for a north-facing block and rotated by the facing below.
            Cuboidf box = BlockDeliDisplay.NorthSlotBoxes[slotIndex];
            // For example, a box 0.4 wide with a mesh 0.5 wide gives 0.328 / 0.5 = 0.656 on X; the
            // smallest axis ratio wins, and custom fill shapes multiply it by their scale factor.
            float slotScale = GetBaseScale(displayBounds, box) * (hasCustomDisplayShapeSpec ? customDisplayShapeSpec.ScaleMultiplier : 1f);
            float localX = (box.X1 + box.X2) * 0.5f;
            float localZ = (box.Z1 + box.Z2) * 0.5f;
            // Lifts the contents slightly off the slot floor.
            float slotBottomEpsilon = 0.0025f;
            float localY = box.Y1 + slotBottomEpsilon;

            // Applied to vertices from the last call backwards: the mesh is moved so its alignment
            // centre and bottom sit at the origin, scaled, placed at the slot centre, then rotated
            // about the block centre by the facing.
            var transform = new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(GetFacingRotationDeg())
                .Translate(localX - 0.5f, localY, localZ - 0.5f)
                .Scale(slotScale, slotScale, slotScale)
                .Translate(-alignmentBounds.CenterX, -alignmentBounds.MinY, -alignmentBounds.CenterZ);

            mesher.AddMeshData(mesh, transform.Values);
        }
    }

    private MeshData? GetOrCreateMesh(ItemSlot slot, int slotIndex)
    {
        string cacheKey = GetMeshCacheKey(slot, slotIndex);
        return DisplayMeshFactory.GetOrCreate(capi, Block, Pos, meshCache, slot, slotIndex, cacheKey,
            "displayed deli item shape", TryBuildCustomDisplayMesh, ApplyDefaultTransforms,
            (itemSlot, index, customMeshUsed) => !TryGetCustomDisplayShapeSpec(itemSlot, index, out _));
    }

    private MeshData? TryBuildCustomDisplayMesh(ItemSlot slot, int slotIndex)
    {
        ItemStack? stack = slot.Itemstack;
        if (stack?.Collectible == null)
        {
            return null;
        }

        return TryGetCustomDisplayShapeSpec(slot, slotIndex, out CustomDisplayShapeSpec spec)
            && TryBuildCustomDisplayFillMesh(stack, spec, out MeshData mesh)
            ? mesh
            : null;
    }

    /// <summary>
    /// Custom fill meshes are keyed by shape, visible piece count, item code and textures but not
    /// slot index, so slots with the same spec share one cached mesh; other meshes are keyed per
    /// slot.
    /// </summary>
    private string GetMeshCacheKey(ItemSlot slot, int slotIndex)
    {
        ItemStack? holder = slot.Itemstack;
        if (TryGetCustomDisplayShapeSpec(slot, slotIndex, out CustomDisplayShapeSpec spec))
        {
            string textureTag = holder == null ? "_" : FillShapeLoader.GetTextureCacheTag(holder, spec.TextureKeys);
            return $"delidisplay:{spec.ShapeLocation}:{spec.VisibleElementCount}:{holder?.Collectible?.Code}:{textureTag}";
        }

        string contained = DisplayMeshFactory.GetContainedOrCollectibleCacheKey(slot, $"slot-{slotIndex}");
        return $"delidisplay:{slotIndex}:{contained}";
    }

    private void ApplyDefaultTransforms(ItemSlot slot, MeshData mesh)
    {
        ItemStack stack = slot.Itemstack;
        if (stack == null)
        {
            return;
        }

        ModelTransform? appliedTransform = GetAppliedTransform(slot);
        if (appliedTransform != null)
        {
            appliedTransform.EnsureDefaultValues();
            // Scale is set to 1 while transforming the mesh because AddStaticSlotMeshes fits the
            // size to the slot box; the original scale is put back afterwards so the transform
            // object is left as it was.
            FastVec3f existingScale = appliedTransform.ScaleXYZ.Clone();
            appliedTransform.ScaleXYZ.Set(1f, 1f, 1f);
            mesh.ModelTransform(appliedTransform);
            appliedTransform.ScaleXYZ = existingScale;
            return;
        }

        // With no transform, items without a shape or with a voxelized texture are rotated a
        // quarter turn about X, scaled to 0.33 and lowered.
        if (stack.Class == EnumItemClass.Item)
        {
            if (stack.Item?.Shape == null || stack.Item.Shape.VoxelizeTexture)
            {
                mesh.Rotate(GameMath.PIHALF, 0f, 0f);
                mesh.Scale(0.33f, 0.33f, 0.33f);
                mesh.Translate(0f, -0.46875f, 0f);
            }
        }
    }

    private ModelTransform? GetAppliedTransform(ItemSlot slot)
    {
        ItemStack stack = slot.Itemstack;
        if (stack == null)
        {
            return null;
        }

        // The first match wins: the shelvable interface, then onshelfTransform, then
        // onDisplayTransform, each checked on ItemAttributes before Collectible attributes.
        return stack.Collectible.GetCollectibleInterface<IShelvable>()?.GetOnShelfTransform(stack)
            ?? stack.ItemAttributes?["onshelfTransform"].AsObject<ModelTransform>()
            ?? stack.Collectible.Attributes?["onshelfTransform"].AsObject<ModelTransform>()
            ?? stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>()
            ?? stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>();
    }

    private static float GetBaseScale(DisplayMeshBounds bounds, Cuboidf box)
    {
        // Targets are 82% of the box's width and depth and 90% of its height; sizes are floored at
        // 0.001 so zero-size boxes or meshes never divide by zero.
        float targetWidth = Math.Max((box.X2 - box.X1) * 0.82f, 0.001f);
        float targetHeight = Math.Max((box.Y2 - box.Y1) * 0.9f, 0.001f);
        float targetDepth = Math.Max((box.Z2 - box.Z1) * 0.82f, 0.001f);

        float scaleX = targetWidth / Math.Max(bounds.Width, 0.001f);
        float scaleY = targetHeight / Math.Max(bounds.Height, 0.001f);
        float scaleZ = targetDepth / Math.Max(bounds.Depth, 0.001f);
        return Math.Min(scaleX, Math.Min(scaleY, scaleZ));
    }

    private void EnsureAnimationSystem()
    {
        if (capi == null || animationReady || Block == null)
        {
            return;
        }

        // The tessellation hook is set before the mesh is created so that it is in place for this
        // tessellation.
        animationUtil ??= new BlockEntityAnimationUtil(Api, this);
        animationUtil.OnAfterTesselate = NormalizeAnimatedRenderPasses;
        MeshData meshData = animationUtil.CreateMesh($"delidisplay-{Block.Code}", null, out Shape? animationShape, capi.Tesselator.GetTextureSource(Block), null);
        // The animator is rotated by the block shape's rotateY value.
        animationUtil.InitializeAnimator($"delidisplay-{Block.Code}", meshData, animationShape, new Vec3f(0f, Block.Shape.rotateY, 0f));
        animationReady = true;
    }

    private static void NormalizeAnimatedRenderPasses(MeshData mesh)
    {
        short[]? renderPasses = mesh.RenderPassesAndExtraBits;
        if (renderPasses == null)
        {
            return;
        }

        // Faces on the seaweed-waving pass are moved to the opaque no-cull pass, keeping the bits
        // above the mask; other passes stay as they are.
        const short RenderPassSeaweedWaving = 4;
        const short RenderPassOpaqueNoCull = 3;

        for (int i = 0; i < mesh.RenderPassCount; i++)
        {
            short combined = renderPasses[i];
            if ((combined & RenderPassMask) == RenderPassSeaweedWaving)
            {
                short flags = (short)(combined & ~RenderPassMask);
                renderPasses[i] = (short)(flags | RenderPassOpaqueNoCull);
            }
        }
    }

    private void EnsureAnimationFrameRefreshRenderer()
    {
        // Created once per entity on the client; DisposeClientResources clears it so a later setup
        // can create a new one.
        if (Api?.Side != EnumAppSide.Client || capi == null || animationFrameRefreshRenderer != null)
        {
            return;
        }

        animationFrameRefreshRenderer = new AnimationFrameRefreshRenderer(capi, this);
    }

    private void SyncLidAnimations(bool? previousLidOpen, bool snapToState)
    {
        if (!animationReady || animationUtil?.animator == null)
        {
            return;
        }

        // A null previous state counts as a change.
        bool changed = previousLidOpen == null || previousLidOpen.Value != IsLidOpen;

        // Snapping stops any running open animation and, if the lid is open, starts it again and
        // jumps to its last frame; a closed lid is left at rest.
        if (snapToState)
        {
            animationUtil.StopAnimation(OpenAnimationCode);
            if (IsLidOpen)
            {
                StartLidAnimation(OpenAnimationCode);
                SnapAnimation(OpenAnimationCode, true);
            }
            return;
        }

        if (!changed)
        {
            return;
        }

        // On a change, opening plays the open animation and closing stops it.
        if (IsLidOpen)
        {
            StartLidAnimation(OpenAnimationCode);
        }
        else
        {
            animationUtil.StopAnimation(OpenAnimationCode);
        }
    }

    private void StartLidAnimation(string animationCode)
    {
        animationUtil?.StartAnimation(new AnimationMetaData
        {
            Animation = animationCode,
            Code = animationCode,
            AnimationSpeed = 1f,
            EaseInSpeed = 6f,
            EaseOutSpeed = 6f
        });
    }

    private void SnapAnimation(string animationCode, bool toEnd)
    {
        RunningAnimation? state = animationUtil?.animator?.GetAnimationState(animationCode);
        if (state == null)
        {
            return;
        }

        // Puts the animation on its last frame with full easing, or on frame 0 and inactive when
        // toEnd is false; for example, a 30-frame animation snaps to frame 29.
        state.CurrentFrame = toEnd ? state.Animation.QuantityFrames - 1 : 0;
        state.Active = toEnd;
        state.Running = toEnd;
        state.Iterations = 0;
        state.EasingFactor = toEnd ? 1f : 0f;
    }

    private void RefreshClientVisuals()
    {
        Api?.World.BlockAccessor.MarkBlockDirty(Pos);
    }

    private void RefreshAnimatedLidHitBoxes()
    {
        // Called every opaque frame; a redraw is requested only when the angle has moved more than
        // 0.01 degrees since the cached value, so a resting lid causes no chunk rebuilds.
        float sampledLidAngleDeg = SampleCurrentLidAngleDeg();
        if (Math.Abs(sampledLidAngleDeg - clientLidAngleDeg) <= 0.01f)
        {
            return;
        }

        clientLidAngleDeg = sampledLidAngleDeg;
        Api?.World.BlockAccessor.MarkBlockDirty(Pos);
    }

    private bool HasDynamicLidVisuals()
    {
        return IsLidOpen || Math.Abs(GetCurrentLidAngleDeg()) > 0.25f;
    }

    internal float GetCurrentLidAngleDeg()
    {
        // The server has no animator and reports either closed (0) or held open (-74).
        if (Api?.Side != EnumAppSide.Client)
        {
            return IsLidOpen ? HeldOpenLidAngleDeg : 0f;
        }

        // Also updates the cached angle, so callers such as HasDynamicLidVisuals move the baseline
        // that RefreshAnimatedLidHitBoxes compares against.
        clientLidAngleDeg = SampleCurrentLidAngleDeg();
        return clientLidAngleDeg;
    }

    private float SampleCurrentLidAngleDeg()
    {
        if (!animationReady || animationUtil?.animator == null)
        {
            return IsLidOpen ? HeldOpenLidAngleDeg : 0f;
        }

        // Only an active or running open animation is sampled; otherwise the lid is taken as fully
        // open or closed from IsLidOpen.
        RunningAnimation? state = animationUtil.animator.GetAnimationState(OpenAnimationCode);
        if (IsAnimationStateRelevant(state))
        {
            return SampleLidRotation(state!.Animation, LidElementName, state.CurrentFrame);
        }

        return IsLidOpen ? HeldOpenLidAngleDeg : 0f;
    }

    private static bool IsAnimationStateRelevant(RunningAnimation? state)
    {
        return state != null && (state.Active || state.Running);
    }

    private static float SampleLidRotation(Animation animation, string elementName, float currentFrame)
    {
        if (animation.KeyFrames == null || animation.KeyFrames.Length == 0)
        {
            return 0f;
        }

        AnimationKeyFrameElement? previousElement = null;
        AnimationKeyFrameElement? nextElement = null;
        int previousFrame = 0;
        int nextFrame = 0;

        // Relies on keyframes being in ascending frame order: it keeps the last keyframe at or
        // before the frame and stops at the first at or after it, skipping keyframes with no X
        // rotation for the element.
        for (int i = 0; i < animation.KeyFrames.Length; i++)
        {
            var keyFrame = animation.KeyFrames[i];
            if (keyFrame.Elements == null || !keyFrame.Elements.TryGetValue(elementName, out var element) || element.RotationX == null)
            {
                continue;
            }

            if (keyFrame.Frame <= currentFrame)
            {
                previousElement = element;
                previousFrame = keyFrame.Frame;
            }

            if (keyFrame.Frame >= currentFrame)
            {
                nextElement = element;
                nextFrame = keyFrame.Frame;
                break;
            }
        }

        if (previousElement == null && nextElement == null)
        {
            return 0f;
        }

        // Before the first or after the last matching keyframe, the nearest value is held.
        if (previousElement == null)
        {
            return (float)nextElement!.RotationX!;
        }

        if (nextElement == null)
        {
            return (float)previousElement.RotationX!;
        }

        if (previousFrame == nextFrame)
        {
            return (float)previousElement.RotationX!;
        }

        float fromAngle = (float)previousElement.RotationX!;
        float toAngle = (float)(nextElement.RotationX ?? previousElement.RotationX!);
        // Linear interpolation; for example, frame 4 between keyframe 0 at 0 degrees and keyframe
        // 10 at -80 degrees gives progress 0.4 and -32 degrees.
        float progress = GameMath.Clamp((currentFrame - previousFrame) / (nextFrame - previousFrame), 0f, 1f);
        return GameMath.Lerp(fromAngle, toAngle, progress);
    }

    private sealed class AnimationFrameRefreshRenderer : IRenderer
    {
        private readonly ICoreClientAPI capi;
        private readonly BlockEntityDeliDisplay owner;

        public AnimationFrameRefreshRenderer(ICoreClientAPI capi, BlockEntityDeliDisplay owner)
        {
            this.capi = capi;
            this.owner = owner;
            // Registers itself in the opaque stage on construction; Dispose is the only place it
            // is unregistered.
            capi.Event.RegisterRenderer(this, EnumRenderStage.Opaque);
        }

        public double RenderOrder => 1.25;
        public int RenderRange => 99;

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            owner.RefreshAnimatedLidHitBoxes();
        }

        public void Dispose()
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
        }
    }

    private bool TryGetHoveredCustomSlotIndex(IPlayer? forPlayer, out int slotIndex)
    {
        slotIndex = -1;
        BlockSelection selection = forPlayer?.CurrentBlockSelection;
        // The block decides which slot is hovered; a false result leaves slotIndex at -1.
        return selection != null && Block is BlockDeliDisplay display && display.TryResolveTooltipSlotIndex(selection, Pos, this, out slotIndex);
    }

    private void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
    {
        if (worldForResolving.Side != EnumAppSide.Client || Api == null)
        {
            return;
        }

        // Clears the caches so meshes rebuild from the received contents and lid state.
        staticBlockMeshDirty = true;
        meshCache.Clear();
        Api.World.BlockAccessor.MarkBlockDirty(Pos);
    }

    private void DisposeClientResources()
    {
        // Fields are nulled after disposal, so repeated calls skip the Dispose calls, and
        // resetting animationReady lets EnsureAnimationSystem build the animator again.
        animationFrameRefreshRenderer?.Dispose();
        animationFrameRefreshRenderer = null;
        animationUtil?.Dispose();
        animationUtil = null;
        animationReady = false;
        meshCache.Clear();
        staticBlockMesh = null;
        staticBlockMeshDirty = true;
    }

    /// <summary>
    /// Shape, texture keys, number of root elements to keep and scale factor for a custom fill
    /// mesh.
    /// </summary>
    private readonly record struct CustomDisplayShapeSpec(AssetLocation ShapeLocation, string[] TextureKeys, int VisibleElementCount, float ScaleMultiplier);

    private bool TryGetCustomDisplayShapeSpec(ItemSlot slot, int slotIndex, out CustomDisplayShapeSpec spec)
    {
        spec = default;
        ItemStack? stack = slot.Itemstack;
        if (stack == null)
        {
            return false;
        }

        // There is no spec when the item has no shape for its kind or no pieces to show.
        AssetLocation? shapePath = GetCustomDisplayShapePath(slotIndex, stack);
        if (shapePath == null)
        {
            return false;
        }

        int visibleElementCount = GetRenderedElementCount(slotIndex, stack);
        if (visibleElementCount <= 0)
        {
            return false;
        }

        spec = new CustomDisplayShapeSpec(shapePath, GetCustomDisplayTextureKeys(stack), visibleElementCount, GetCustomDisplayScaleMultiplier(stack));
        return true;
    }

    private AssetLocation? GetCustomDisplayShapePath(int slotIndex, ItemStack stack)
    {
        bool topShelf = IsTopShelfSlot(slotIndex);

        // A registry render entry may give a shape per shelf; if it gives none for this shelf, the
        // built-in per-kind shapes are used.
        if (PatchableRestrictionRegistry.TryGetRenderInfo(stack, "delidisplay", out var patchedRender))
        {
            AssetLocation? patched = patchedRender.ResolveShape(topShelf);
            if (patched != null)
            {
                return patched;
            }
        }

        return GetStoredFoodKind(stack) switch
        {
            DeliStoredFoodKind.RedMeat => new AssetLocation("altevik:util/ondelidisplay/redmeat_" + (topShelf ? "uppershelf" : "lowershelf")),
            DeliStoredFoodKind.BushMeat => new AssetLocation("altevik:util/ondelidisplay/bushmeat_" + (topShelf ? "uppershelf" : "lowershelf")),
            DeliStoredFoodKind.Poultry => new AssetLocation("altevik:util/ondelidisplay/poultry_" + (topShelf ? "uppershelf" : "lowershelf")),
            DeliStoredFoodKind.Fish => new AssetLocation("altevik:util/ondelidisplay/fish_" + (topShelf ? "uppershelf" : "lowershelf")),
            DeliStoredFoodKind.Cheese => new AssetLocation("altevik:util/ondelidisplay/cheese_" + (topShelf ? "uppershelf" : "lowershelf")),
            _ => null
        };
    }

    private int GetRenderedElementCount(int slotIndex, ItemStack stack)
    {
        if (stack.StackSize <= 0)
        {
            return 0;
        }

        DeliStoredFoodKind kind = GetStoredFoodKind(stack);
        bool upperShelf = IsTopShelfSlot(slotIndex);
        // One visible piece per two items, at least one and at most 3 (top) or 5 (bottom) for meat
        // and fish, or 1 or 2 for cheese. For example, 7 meat in a bottom slot gives ceil(3.5) = 4
        // pieces, while 3 cheese on top gives ceil(1.5) = 2, capped to 1.
        int maxVisiblePieces = kind == DeliStoredFoodKind.Cheese
            ? (upperShelf ? 1 : 2)
            : (upperShelf ? 3 : 5);
        int itemsPerPiece = kind == DeliStoredFoodKind.Cheese
            ? CheeseItemsPerVisibleElement
            : MeatItemsPerVisibleElement;

        return Math.Min(maxVisiblePieces, Math.Max(1, (int)Math.Ceiling(stack.StackSize / (float)itemsPerPiece)));
    }

    private const int MeatItemsPerVisibleElement = 2;
    private const int CheeseItemsPerVisibleElement = 2;

    private static string[] GetCustomDisplayTextureKeys(ItemStack stack)
    {
        // Registry texture keys win; otherwise fish uses "raw" then "all", cheese uses "all", and
        // everything else uses "meat" then "all".
        if (PatchableRestrictionRegistry.TryGetRenderInfo(stack, "delidisplay", out var patchedRender) && patchedRender.HasTextureKeys)
        {
            return patchedRender.TextureKeys;
        }

        return GetStoredFoodKind(stack) switch
        {
            DeliStoredFoodKind.Fish => FishFillTextureKeys,
            DeliStoredFoodKind.Cheese => CheeseFillTextureKeys,
            DeliStoredFoodKind.RedMeat or DeliStoredFoodKind.BushMeat or DeliStoredFoodKind.Poultry => MeatFillTextureKeys,
            _ => MeatFillTextureKeys
        };
    }

    private static float GetCustomDisplayScaleMultiplier(ItemStack stack)
    {
        // Known kinds draw fill shapes at twice the fitted scale unless the registry supplies a
        // factor.
        if (PatchableRestrictionRegistry.TryGetRenderInfo(stack, "delidisplay", out var patchedRender) && patchedRender.HasScaleMultiplier)
        {
            return patchedRender.ScaleMultiplier!.Value;
        }

        return GetStoredFoodKind(stack) switch
        {
            DeliStoredFoodKind.RedMeat or DeliStoredFoodKind.BushMeat or DeliStoredFoodKind.Poultry or DeliStoredFoodKind.Fish or DeliStoredFoodKind.Cheese => 2f,
            _ => 1f
        };
    }

    private bool TryBuildCustomDisplayFillMesh(ItemStack stack, CustomDisplayShapeSpec spec, out MeshData mesh)
    {
        // The filter keeps only the first VisibleElementCount root elements; on failure a warning
        // is logged and no custom mesh is returned.
        if (!FillShapeLoader.TryBuild(
            capi,
            spec.ShapeLocation,
            stack,
            spec.TextureKeys,
            roots => FilterVisibleDeliDisplayFillElements(roots, spec.VisibleElementCount),
            out mesh,
            out string error))
        {
            Api.World.Logger.Warning(
                "Deli display fill mesh unavailable for {0} using {1} (visible={2}): {3}",
                stack.Collectible?.Code,
                spec.ShapeLocation,
                spec.VisibleElementCount,
                error);
            mesh = null!;
            return false;
        }

        return true;
    }

    private static readonly string[] MeatFillTextureKeys = ["meat", "all"];
    private static readonly string[] FishFillTextureKeys = ["raw", "all"];
    private static readonly string[] CheeseFillTextureKeys = ["all"];

    private static ShapeElement[] FilterVisibleDeliDisplayFillElements(ShapeElement[] elements, int visiblePieces)
    {
        var visibleElements = new List<ShapeElement>();
        // Copies the first visiblePieces elements in order; for example, 4 visible from 5 roots
        // keeps elements 0–3, and fewer roots than requested keeps them all.
        for (int i = 0; i < elements.Length && visibleElements.Count < visiblePieces; i++)
        {
            visibleElements.Add(elements[i].Clone());
        }

        return visibleElements.ToArray();
    }
}
