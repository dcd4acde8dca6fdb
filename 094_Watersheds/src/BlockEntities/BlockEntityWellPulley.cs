using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.API.Server;
using Vintagestory.API.Config;
using Watersheds.Network;

namespace Watersheds.BlockEntities;

/// <summary>
/// Block entity for a well pulley: holding interact lowers the bucket in its single slot to the
/// first water below, fills it there, then raises it while the button is held. The server owns the
/// state and broadcasts it; clients only interpolate the bucket depth and rebuild meshes.
/// </summary>
public class BlockEntityWellPulley : BlockEntity, ITexPositionSource
{
    #region Private Fields

    private ICoreClientAPI? capi;
    private MeshData? ropeMesh;

    private MeshData? bucketMesh;
    private MeshData? bucketRopeMesh;
    private ITexPositionSource? blockTexPosSource;

    private InventoryGeneric? inventory;
    private bool lastKnownRopeState;
    private long checkRopeListenerId;
    private int firstWaterBlockDepth = -1;  // -1 = not yet detected, otherwise depth of the first water block
    private string HoDWaterPortionCode = "";


    private const float ROPE_WIDTH = 0.0625f;
    private const float ROPE_PULLEY_Y_OFFSET = 0.5315f;

    private int wellDepth;
    private const int MAX_BUCKET_DEPTH = 15;
    private float currentBucketDepthFactor;

    private long animationTickListenerId;
    private long clientAnimationTickListenerId;
    private bool isHoldingInteract;
    private bool isCurrentlyInteracting;
    public bool RequiresReleaseBeforeLower { get; private set; } = true;
    private bool hasCompletedCycle;
    private long lastPulleySoundTime;  // Track when pulley sound was last played

    private bool isFirstWaterSaltwater;  // Track if first water block is saltwater
    private bool isHydrateOrDiedrateWater;  // Track if first water block is from HydrateOrDiedrate mod
    private bool hasPlayedSplashSound;  // Track if splash sound has been played during lowering

    private float animationTargetHeight;
    private const float DROP_SPEED = 12f;
    private const float RAISE_SPEED = 3f;

    #endregion Private Fields

    #region Public Properties

    public ItemSlot? BucketSlot => inventory?[0];

    public WellPulleyAnimState AnimationState { get; private set; } = WellPulleyAnimState.Idle;

    public bool CanOperateBucket => HasRopeAttached
        && !(BucketSlot?.Empty ?? true)
        && (AnimationState == WellPulleyAnimState.Idle
            || AnimationState == WellPulleyAnimState.InWater
            || AnimationState == WellPulleyAnimState.Paused);

    public bool IsBucketAnimating => AnimationState is WellPulleyAnimState.Lowering or WellPulleyAnimState.Raising;

    public bool IsBucketInWater => AnimationState == WellPulleyAnimState.InWater;

    #endregion Public Properties

    #region ITexPositionSource Implementation

    public TextureAtlasPosition? this[string textureCode] => blockTexPosSource?[textureCode];

    public Size2i AtlasSize => blockTexPosSource?.AtlasSize ?? new Size2i(1, 1);

    #endregion ITexPositionSource Implementation

    #region Lifecycle Methods

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        capi = api as ICoreClientAPI;

        // ??= keeps an inventory already created in FromTreeAttributes, which can run before
        // Initialize, so loaded contents are not replaced.
        inventory ??= new InventoryGeneric(1, "wellpulley-bucket-" + Pos?.ToString(), api);
        if (inventory != null)
        {
            inventory.SlotModified += OnSlotModified;
        }

        if (capi != null)
        {
            Block? block = Api.World.BlockAccessor.GetBlock(Pos);

            if (block != null)
            {
                blockTexPosSource = capi.Tesselator.GetTextureSource(block);
            }

            if (inventory != null && !BucketSlot!.Empty)
            {
                GenBucketMesh();
                Api.World.BlockAccessor.MarkBlockDirty(Pos);
                Api.World.BlockAccessor.MarkBlockEntityDirty(Pos);
            }
        }

        if (HasRopeAttached)
            StartRopeMonitoring();
    }

    public void OnAnimationPacket(WellPulleyAnimPacket packet)
    {
        // Client-side only
        if (Api.Side != EnumAppSide.Client) return;

        // Track old state to detect transitions
        var oldAnimationState = AnimationState;

        // Update state from packet
        AnimationState = packet.AnimationState;
        wellDepth = packet.WellDepth;
        isHoldingInteract = packet.IsHoldingInteract;
        firstWaterBlockDepth = packet.FirstWaterBlockDepth;
        isFirstWaterSaltwater = packet.IsFirstWaterSaltwater;

        // State-specific initialization when transitioning into animation states
        // We set currentBucketDepthFactor from packet when starting to lower to prevent jumping
        if (oldAnimationState != AnimationState)
        {
            switch (AnimationState)
            {
                case WellPulleyAnimState.Lowering:
                    // Starting to lower: Set initial position only if this is a fresh start (from Idle)
                    // If interrupted (e.g. resuming), we keep local position to prevent snapping
                    if (oldAnimationState == WellPulleyAnimState.Idle && clientAnimationTickListenerId == 0)
                    {
                        currentBucketDepthFactor = packet.CurrentBucketHeight;
                    }
                    animationTargetHeight = 1.0f;
                    hasPlayedSplashSound = false;
                    break;

                case WellPulleyAnimState.InWater:
                    // Reached water: Snap to the server's position (bottom, or top when depth is zero)
                    currentBucketDepthFactor = packet.CurrentBucketHeight;
                    animationTargetHeight = packet.CurrentBucketHeight;
                    break;

                case WellPulleyAnimState.Raising:
                    // Starting to raise: use CurrentBucketHeight from server
                    if (oldAnimationState == WellPulleyAnimState.InWater || oldAnimationState == WellPulleyAnimState.Paused)
                    {
                        currentBucketDepthFactor = packet.CurrentBucketHeight;
                    }
                    animationTargetHeight = 0.0f;
                    break;

                case WellPulleyAnimState.Paused:
                    // Paused: Snap to exact position
                    currentBucketDepthFactor = packet.CurrentBucketHeight;
                    animationTargetHeight = packet.CurrentBucketHeight;
                    break;

                case WellPulleyAnimState.Idle:
                    // Both at top
                    currentBucketDepthFactor = 0;
                    animationTargetHeight = 0;
                    if (clientAnimationTickListenerId != 0L)
                    {
                        UnregisterGameTickListener(clientAnimationTickListenerId);
                        clientAnimationTickListenerId = 0L;
                    }
                    break;
            }
        }
        else
        {
            // No state transition, but we might have a new height from server (e.g. catch-up)
            // Trust server height in Paused state
            if (AnimationState == WellPulleyAnimState.Paused)
            {
                currentBucketDepthFactor = packet.CurrentBucketHeight;
                animationTargetHeight = packet.CurrentBucketHeight;
            }
        }

        // Start client animation tick listener for lowering and raising (EVERY frame for perfect motion)
        if (AnimationState == WellPulleyAnimState.Lowering || AnimationState == WellPulleyAnimState.Raising)
        {
            // A 16 ms interval (about one frame at 60 fps) keeps the motion smooth. The listener
            // is created once and reused across consecutive animating packets.
            if (clientAnimationTickListenerId == 0)
            {
                clientAnimationTickListenerId = RegisterGameTickListener(OnClientAnimationTick, 16);
            }
        }
        else if (clientAnimationTickListenerId != 0L)
        {
            // Not animating - stop listener
            UnregisterGameTickListener(clientAnimationTickListenerId);
            clientAnimationTickListenerId = 0L;
        }

        // Trigger rendering to rebuild bucket mesh with new depth
        Api.World.BlockAccessor.MarkBlockDirty(Pos);
    }

    private void SendAnimationPacket()
    {
        // Server-side only
        if (Api.Side != EnumAppSide.Server) return;

        var packet = new WellPulleyAnimPacket
        {
            AnimationState = this.AnimationState,
            CurrentBucketHeight = this.currentBucketDepthFactor,
            WellDepth = this.wellDepth,
            IsHoldingInteract = this.isHoldingInteract,
            FirstWaterBlockDepth = this.firstWaterBlockDepth,
            IsFirstWaterSaltwater = this.isFirstWaterSaltwater
        };
        packet.SetBlockPos(Pos);

        // Broadcast to all clients via custom channel
        (Api as ICoreServerAPI)?.Network
            .GetChannel("wellpulleyanim")
            .BroadcastPacket(packet);
    }

    #endregion Lifecycle Methods

    #region Rope and Mesh Methods

    public bool HasRopeAttached => GetBehavior<BEBehaviorPulley>()?.HasRopeAttached ?? false;

    private void StartRopeMonitoring()
    {
        if (checkRopeListenerId == 0)
        {
            // Check rope status periodically since OnBlockBroken doesn't fire for rope blocks
            checkRopeListenerId = Api.Event.RegisterGameTickListener((dt) =>
            {
                bool currentlyHasRope = HasRopeAttached;
                if (currentlyHasRope != lastKnownRopeState)
                {
                    lastKnownRopeState = currentlyHasRope;
                    Api.World.BlockAccessor.MarkBlockDirty(Pos);
                    Api.World.BlockAccessor.MarkBlockEntityDirty(Pos); // Refresh textures
                    if (!currentlyHasRope)
                    {
                        StopRopeMonitoring();
                    }
                }
            }, 500); // Check every 500ms
        }
    }

    private void StopRopeMonitoring()
    {
        if (checkRopeListenerId != 0)
        {
            Api.Event.UnregisterGameTickListener(checkRopeListenerId);
            checkRopeListenerId = 0;
        }
    }

    public void OnRopeAttached()
    {
        lastKnownRopeState = true;

        StartRopeMonitoring();
    }

    private void OnSlotModified(int slotId)
    {
        if (capi != null && slotId == 0)
        {
            GenBucketMesh();
            Api.World.BlockAccessor.MarkBlockDirty(Pos);
        }
    }

    private void GenRopeMesh()
    {
        if (capi == null) return;

        Block? block = Api.World.BlockAccessor.GetBlock(Pos);
        if (block == null) return;

        string facing = block.LastCodePart();
        string shapePath;
        Vec3f rotation = new Vec3f();

        switch (facing)
        {
            case "up":
            case "down":
                shapePath = "block/wood/wellpulley/ceiling-spooled";
                break;
            case "north":
                shapePath = "block/wood/wellpulley/wall-spooled";
                rotation.Y = 180;
                break;
            case "east":
                shapePath = "block/wood/wellpulley/wall-spooled";
                rotation.Y = 90;
                break;
            case "south":
                shapePath = "block/wood/wellpulley/wall-spooled";
                rotation.Y = 0;
                break;
            case "west":
                shapePath = "block/wood/wellpulley/wall-spooled";
                rotation.Y = 270;
                break;
            default:
                shapePath = "block/wood/wellpulley/ceiling-spooled";
                break;
        }

        AssetLocation shapeLoc = AssetLocation.Create($"shapes/{shapePath}.json", "watersheds");
        Shape shape = Shape.TryGet(Api, shapeLoc);

        if (shape != null)
        {
            capi!.Tesselator.TesselateShape("wellpulleyRope", shape, out ropeMesh!, this, rotation);
        }
    }

    private void GenBucketMesh()
    {
        if (capi == null) return;

        // Check if there's an item to render
        if (inventory == null || BucketSlot!.Empty)
        {
            return;
        }

        ItemStack? stack = BucketSlot.Itemstack;
        if (stack?.Collectible == null) return;

        bucketMesh = null;

        IContainedMeshSource? cms = stack.Collectible.GetCollectibleInterface<IContainedMeshSource>();
        if (cms != null)
        {
            bucketMesh = cms.GenMesh(BucketSlot, capi!.BlockTextureAtlas, Pos);
            if (bucketMesh != null)
            {
                // The bucket starts 0.3 below the pulley and moves down by factor × travelDist
                // blocks. For wellDepth 4 at factor 1.0 the offset is -0.3 - 3.5 = -3.8. This
                // formula is repeated in GenBucketRopeMesh and in the splash check and must stay
                // in step with them.
                float baseOffset = -0.3f;
                float travelDist = wellDepth > 0 ? (wellDepth - 0.5f) : 5f;
                float bucketYOffset = baseOffset - (currentBucketDepthFactor * travelDist);
                bucketMesh.Translate(0, bucketYOffset, 0);

                // One custom int and two custom floats per vertex are attached so the mesh carries
                // the same extra vertex data layout as the other meshes handed to the terrain
                // mesher.
                bucketMesh.CustomInts = new CustomMeshDataPartInt(bucketMesh.FlagsCount)
                {
                    Count = bucketMesh.FlagsCount
                };
                bucketMesh.CustomInts.Values.Fill(0x10000000);
                bucketMesh.CustomFloats = new CustomMeshDataPartFloat(bucketMesh.FlagsCount * 2)
                {
                    Count = bucketMesh.FlagsCount * 2
                };
            }
        }
        else if (stack.Block != null)
        {
            MeshData? baseMesh = capi!.TesselatorManager.GetDefaultBlockMesh(stack.Block);
            if (baseMesh != null)
            {
                bucketMesh = baseMesh.Clone();
                float baseOffset = -0.3f;
                float travelDist = wellDepth > 0 ? (wellDepth - 0.5f) : 5f;
                float bucketYOffset = baseOffset - (currentBucketDepthFactor * travelDist);
                bucketMesh.Translate(0, bucketYOffset, 0);
            }
        }

        GenBucketRopeMesh();
    }

    private void GenBucketRopeMesh()
    {
        if (capi == null || inventory == null || BucketSlot!.Empty || !HasRopeAttached)
        {
            bucketRopeMesh = null;
            return;
        }

        Block? ropeBlock = Api.World.GetBlock(new AssetLocation("game:supportrope-one-new"));
        ModSystemSupportBeamPlacer modSys = Api.ModLoader.GetModSystem<ModSystemSupportBeamPlacer>(true)!;
        MeshData[]? modelMeshes = modSys.getOrCreateBeamMeshes(ropeBlock!, false, null, null);

        if (modelMeshes != null && modelMeshes.Length > 0)
        {
            Vec3f from = new Vec3f(0.5f, ROPE_PULLEY_Y_OFFSET, 0.5f);
            float baseOffset = -0.3f;
            float travelDist = wellDepth > 0 ? (wellDepth - 0.5f) : 5f;
            float bucketYOffset = baseOffset - (currentBucketDepthFactor * travelDist);
            // The rope ends 0.75 above the bucket mesh origin, where the bucket handle sits.
            Vec3f to = new Vec3f(0.5f, bucketYOffset + 0.75f, 0.5f);
            bucketRopeMesh = ModSystemSupportBeamPlacer.generateMesh(from, to, BlockFacing.UP, modelMeshes);
        }
        else
        {
            // This branch runs only when no beam meshes are returned. It clones the rope block's
            // default mesh and stretches it along Y between the pulley and the bucket, while
            // narrowing it in X and Z to ROPE_WIDTH.
            MeshData? baseRopeMesh = ropeBlock != null ? capi.TesselatorManager.GetDefaultBlockMesh(ropeBlock) : null;
            if (baseRopeMesh == null)
            {
                bucketRopeMesh = null;
                return;
            }
            bucketRopeMesh = baseRopeMesh.Clone();

            float fromY = ROPE_PULLEY_Y_OFFSET;
            float baseOffset = -0.3f;
            float travelDist = wellDepth > 0 ? (wellDepth - 0.5f) : 5f;
            float bucketYOffset = baseOffset - (currentBucketDepthFactor * travelDist);
            float toY = bucketYOffset + 0.75f;
            float totalLength = Math.Abs(toY - fromY);

            // A minimum length keeps the stretched rope from collapsing to a flat mesh when the
            // bucket is at the pulley.
            if (totalLength < 0.1f) totalLength = 0.1f;

            float midY = (fromY + toY) / 2f;

            for (int i = 0; i < bucketRopeMesh.GetVerticesCount(); i++)
            {
                float vx = bucketRopeMesh.xyz[3 * i];
                float vy = bucketRopeMesh.xyz[3 * i + 1];
                float vz = bucketRopeMesh.xyz[3 * i + 2];

                // X and Z scaling
                bucketRopeMesh.xyz[3 * i] = 0.5f + (vx - 0.5f) * ROPE_WIDTH;
                bucketRopeMesh.xyz[3 * i + 1] = midY + (vy - 0.5f) * totalLength;
                bucketRopeMesh.xyz[3 * i + 2] = 0.5f + (vz - 0.5f) * ROPE_WIDTH;
            }

            // Darken rope colour
            for (int i = 0; i < bucketRopeMesh.GetVerticesCount(); i++)
            {
                int rgbaOffset = i * 4;
                // The bound check skips vertices whose RGBA entry would fall past the colour
                // array.
                if (rgbaOffset < bucketRopeMesh.Rgba.Length - 3)
                {
                    // Darken the green and blue channels
                    bucketRopeMesh.Rgba[rgbaOffset + 1] = (byte)(bucketRopeMesh.Rgba[rgbaOffset + 1] * 0.7f); // G
                    bucketRopeMesh.Rgba[rgbaOffset + 2] = (byte)(bucketRopeMesh.Rgba[rgbaOffset + 2] * 0.4f); // B
                }
            }
        }
    }

    /// <summary>
    /// Scans downward from one to MAX_BUCKET_DEPTH blocks and returns the depth the bucket should
    /// travel to. That is the first water above a solid block if any was found, otherwise one block
    /// above the first solid block, otherwise MAX_BUCKET_DEPTH. As a side effect it sets
    /// firstWaterBlockDepth and the water-type flags used when filling.
    /// </summary>
    private int DetectWellDepth()
    {
        // These must be cleared before the scan, since they are only set on the first water match.
        // Stale values would make FillBucketFromWater use the previous well's water type.
        firstWaterBlockDepth = -1;  // Reset first water block position and saltwater flag
        isFirstWaterSaltwater = false;  // Reset first water block position and saltwater flag
        isHydrateOrDiedrateWater = false;  // Reset first water block position and HoD water flag

        for (int i = 1; i <= MAX_BUCKET_DEPTH; i++)
        {
            var checkPos = Pos.DownCopy(i);
            var checkBlock = Api.World.BlockAccessor.GetBlock(checkPos);

            // Check for water block at first depth where we find water
            if (checkBlock != null && firstWaterBlockDepth == -1)
            {
                string? path = checkBlock.Code?.Path;
                if (path != null)
                {
                    // Check for HydrateOrDiedrate well water
                    if (path.StartsWith("wellwater") || path.StartsWith("wellwater"))
                    {
                        // The portion code is built as prefix + contamination + salinity, taken
                        // from substrings of the block path. For example, a path holding both
                        // "muddy" and "fresh" gives
                        // "hydrateordiedrate:wellwaterportion-muddyfresh".
                        HoDWaterPortionCode = "hydrateordiedrate:wellwaterportion-";
                        isHydrateOrDiedrateWater = true;

                        if (path.Contains("muddy"))
                        {
                            HoDWaterPortionCode += "muddy";
                        }
                        else if (path.Contains("poisoned"))
                        {
                            HoDWaterPortionCode += "poisoned";
                        }
                        else if (path.Contains("tainted"))
                        {
                            HoDWaterPortionCode += "tainted";
                        }

                        // Check for fresh or salt well water
                        if (path.Contains("fresh"))
                        {
                            HoDWaterPortionCode += "fresh";
                        }
                        else if (path.Contains("salt"))
                        {
                            HoDWaterPortionCode += "salt";
                        }

                        firstWaterBlockDepth = i; // Store position of first water block
                    }
                    // Check for base game water or saltwater
                    else if (path.StartsWith("water-") || path.StartsWith("water"))
                    {
                        firstWaterBlockDepth = i; // Store position of first water block
                        isFirstWaterSaltwater = false;  // Fresh water
                    }
                    else if (path.StartsWith("saltwater-") || path.StartsWith("saltwater"))
                    {
                        firstWaterBlockDepth = i; // Store position of first water block
                        isFirstWaterSaltwater = true;  // Saltwater
                    }
                }
            }

            // Any block with collision boxes ends the scan. Water found at the same depth as that
            // block does not count, because the check requires firstWaterBlockDepth < i.
            if (checkBlock != null && checkBlock.Id != 0 && checkBlock.CollisionBoxes != null && checkBlock.CollisionBoxes.Length > 0)
            {
                // Return the position of the FIRST water block (closest to surface)
                // This is where the bucket should stop
                // But only if we actually found water BEFORE this solid block
                if (firstWaterBlockDepth > 0 && firstWaterBlockDepth < i)
                {
                    return firstWaterBlockDepth;
                }

                // If no water found before this solid block, stop just above it
                // (Special case: wellDepth=0 for first depth block)
                if (i <= 1)
                {
                    return 0;  // Solid block is at depth 1, so surface is at depth 0
                }
                else
                {
                    return i - 1;  // Solid block at depth i, so stop at depth i-1
                }
            }
        }

        // No solid block found, but we did find water
        if (firstWaterBlockDepth > 0)
        {
            return firstWaterBlockDepth;
        }

        // No solid block or water found, return max depth
        return MAX_BUCKET_DEPTH;
    }

    #endregion Rope and Mesh Methods

    #region Animation Methods

    /// <summary>
    /// Hangs a liquid container from the player's hand on the rope, or, with an empty hand, takes
    /// the hung one back; never while the bucket moves. True when something changed hands.
    /// </summary>
    public bool TryHandleBucketInteraction(IPlayer byPlayer)
    {
        ItemSlot? handSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
        if (BucketSlot == null || handSlot == null || IsBucketAnimating) return false;

        if (BucketSlot.Empty && handSlot.Itemstack?.Collectible is BlockLiquidContainerBase)
        {
            BucketSlot.Itemstack = handSlot.TakeOut(1);
            handSlot.MarkDirty();
            BucketSlot.MarkDirty();
            MarkDirty(true);
            return true;
        }

        if (!BucketSlot.Empty && handSlot.Empty)
        {
            handSlot.Itemstack = BucketSlot.TakeOutWhole();
            handSlot.MarkDirty();
            BucketSlot.MarkDirty();
            MarkDirty(true);
            return true;
        }

        return false;
    }

    public bool HandleBucketOperation(bool isStarting)
    {
        if (isStarting)
        {
            // Block starting a new cycle after completion until the player releases the button
            if (hasCompletedCycle && !RequiresReleaseBeforeLower)
            {
                return false;
            }

            // Any state other than Idle, or an interaction that is still in progress, turns a held
            // press into continued raising.
            if (AnimationState == WellPulleyAnimState.Idle && !isCurrentlyInteracting)
            {
                return TryStartBucketOperation();
            }
            else
            {
                ContinueBucketOperation();
                return true;
            }
        }

        return false;
    }

    private bool TryStartBucketOperation()
    {
        if (!CanOperateBucket || AnimationState != WellPulleyAnimState.Idle) return false;
        if (!RequiresReleaseBeforeLower && isCurrentlyInteracting) return false;

        isCurrentlyInteracting = true;
        hasCompletedCycle = false;
        RequiresReleaseBeforeLower = false;
        hasPlayedSplashSound = false;  // Reset splash sound flag for new cycle

        wellDepth = DetectWellDepth();

        // The client predicts the lowering locally so the animation starts without waiting for the
        // server. The server's packet then confirms or corrects it.
        if (Api.Side == EnumAppSide.Client)
        {
            AnimationState = WellPulleyAnimState.Lowering;
            currentBucketDepthFactor = 0f;
            animationTargetHeight = 1.0f;

            if (clientAnimationTickListenerId == 0L)
                clientAnimationTickListenerId = RegisterGameTickListener(OnClientAnimationTick, 16);

            Api.World.BlockAccessor.MarkBlockDirty(Pos);
            return true;
        }
        else if (Api.Side == EnumAppSide.Server)
        {
            // Depth 0 means a solid block sits directly below the pulley. The bucket goes straight
            // to InWater without lowering, and nothing is filled because firstWaterBlockDepth is
            // not positive.
            if (wellDepth == 0)
            {
                AnimationState = WellPulleyAnimState.InWater;
                currentBucketDepthFactor = 0f;
                MarkDirty(true);
                SendAnimationPacket();
                return true;
            }

            AnimationState = WellPulleyAnimState.Lowering;
            currentBucketDepthFactor = 0f;

            if (animationTickListenerId == 0L)
                animationTickListenerId = RegisterGameTickListener(OnAnimationTick, 50);

            MarkDirty(true);
            SendAnimationPacket();
        }
        return true;
    }

    public void ContinueBucketOperation()
    {
        if (Api.Side != EnumAppSide.Server) return;

        // Raising starts from the bottom or resumes from a pause. The server tick only advances
        // while isHoldingInteract is true.
        if (AnimationState == WellPulleyAnimState.InWater || AnimationState == WellPulleyAnimState.Paused)
        {
            AnimationState = WellPulleyAnimState.Raising;
            isHoldingInteract = true;

            if (animationTickListenerId == 0L)
                animationTickListenerId = RegisterGameTickListener(OnAnimationTick, 50);

            MarkDirty(true);
            SendAnimationPacket();
        }
        else if (AnimationState == WellPulleyAnimState.Raising)
        {
            if (currentBucketDepthFactor >= 0.1f)
            {
                long currentTime = Api.World.ElapsedMilliseconds;
                // The creak is limited to once every 600 ms and is skipped in the last tenth of
                // the travel.
                if (currentTime - lastPulleySoundTime >= 600)
                {
                    Api.World.PlaySoundAt(new AssetLocation("watersheds:sounds/429215__soundcreator__14-polea"), Pos, 0, null, false, 32f);
                    lastPulleySoundTime = currentTime;
                }
            }
            isHoldingInteract = true;
        }
    }

    public void StopBucketOperation()
    {
        if (Api.Side != EnumAppSide.Server) return;

        RequiresReleaseBeforeLower = true;  // Block starting a new cycle until button is released
        isHoldingInteract = false;

        // Releasing during the raise pauses the bucket where it is. Releasing in other states only
        // records the release.
        if (AnimationState == WellPulleyAnimState.Raising)
        {
            AnimationState = WellPulleyAnimState.Paused;
            MarkDirty(true);
            SendAnimationPacket();
        }
        else if (AnimationState == WellPulleyAnimState.Idle && hasCompletedCycle)
        {
            isCurrentlyInteracting = false;
        }
    }

    public void ResetInteraction()
    {
        if (Api.Side != EnumAppSide.Server) return;

        isCurrentlyInteracting = false;
        isHoldingInteract = false;
        RequiresReleaseBeforeLower = true;  // Button released; a new cycle may begin
        if (AnimationState == WellPulleyAnimState.Idle)
        {
            hasCompletedCycle = false;
        }
    }

    private void FillBucketFromWater()
    {
        if (Api.Side != EnumAppSide.Server) return;
        // The bucket is filled only when real water was found; a dry well or a solid floor leaves
        // its contents unchanged.
        if (firstWaterBlockDepth <= 0 || BucketSlot!.Empty) return;

        // Check if bucket is a liquid container
        if (BucketSlot.Itemstack?.Block is not BlockLiquidContainerBase bucketBlock) return;

        // Get current liquid in bucket (if any)
        ItemStack? currentLiquid = bucketBlock.GetContent(BucketSlot.Itemstack);

        // Empty the bucket first (we'll refill it)
        if (currentLiquid != null)
        {
            bucketBlock.SetContent(BucketSlot.Itemstack!, null);
        }

        // Determine water type: HoD portion, saltwaterportion or waterportion
        string waterPortionCode;
        if (isHydrateOrDiedrateWater)
        {
            waterPortionCode = HoDWaterPortionCode;
        }
        else
        {
            waterPortionCode = isFirstWaterSaltwater ? "saltwaterportion" : "waterportion";
        }

        // Ensure the portion item exists
        Item? portionItem = Api.World.GetItem(new AssetLocation(waterPortionCode));
        if (portionItem == null) return;

        // Create 10L of the appropriate water type
        ItemStack waterStack = new(portionItem, 1000);

        // Fill the bucket with the water we found
        int filled = bucketBlock.TryPutLiquid(BucketSlot.Itemstack, waterStack, 10);

        if (filled > 0)
        {
            BucketSlot.MarkDirty();
            MarkDirty(true);

            if (Api.Side == EnumAppSide.Server)
            {
                Api.World.BlockAccessor.MarkBlockEntityDirty(Pos);
            }
        }
    }

    private void OnAnimationTick(float dt)
    {
        if (Api.Side != EnumAppSide.Server) return;

        bool stateChanged = false;

        switch (AnimationState)
        {
            case WellPulleyAnimState.Lowering:
                // Dividing by the travel distance makes the speed constant in blocks per second
                // rather than in factor per second. For wellDepth 4 the travel is 3.5 blocks, so
                // the factor rises by 12 / 3.5 ≈ 3.4 per second and the drop takes about 0.3 s.
                // Zero depth falls back to 5 blocks so the division never hits zero.
                float horizontalOffset = wellDepth > 0 ? (wellDepth - 0.5f) : 5f;
                float dropSpeed = DROP_SPEED / horizontalOffset;  // Normalized speed per second

                currentBucketDepthFactor += dt * dropSpeed;

                // Arrived at destination?
                if (currentBucketDepthFactor >= 1.0f)
                {
                    currentBucketDepthFactor = 1.0f;
                    AnimationState = WellPulleyAnimState.InWater;
                    stateChanged = true;

                    if (animationTickListenerId != 0L)
                    {
                        UnregisterGameTickListener(animationTickListenerId);
                        animationTickListenerId = 0L;
                    }

                    FillBucketFromWater();
                }
                break;

            case WellPulleyAnimState.Raising:
                if (isHoldingInteract)
                {
                    // Same normalisation as lowering: 3 blocks per second, so a 3.5-block travel
                    // takes about 1.2 s to raise.
                    float hOffset = wellDepth > 0 ? (wellDepth - 0.5f) : 5f;
                    float rSpeed = RAISE_SPEED / hOffset;
                    currentBucketDepthFactor -= dt * rSpeed;

                    if (currentBucketDepthFactor <= 0.0f)
                    {
                        currentBucketDepthFactor = 0.0f;
                        AnimationState = WellPulleyAnimState.Idle;
                        stateChanged = true;

                        isCurrentlyInteracting = false;
                        hasCompletedCycle = true;

                        if (animationTickListenerId != 0L)
                        {
                            UnregisterGameTickListener(animationTickListenerId);
                            animationTickListenerId = 0L;
                        }
                    }
                }
                else
                {
                    // User let go - pause
                    AnimationState = WellPulleyAnimState.Paused;
                    stateChanged = true;
                }
                break;

            // For any other state the server tick has nothing to advance, so it unregisters
            // itself.
            default:
                if (animationTickListenerId != 0L)
                {
                    UnregisterGameTickListener(animationTickListenerId);
                    animationTickListenerId = 0L;
                }
                break;
        }

        if (stateChanged)
        {
            MarkDirty(true);
            SendAnimationPacket();
        }
    }

    private void OnClientAnimationTick(float dt)
    {
        // Client-side smooth rendering
        if (Api.Side != EnumAppSide.Client) return;

        // Only animate during Lowering/Raising states
        if (AnimationState != WellPulleyAnimState.Lowering && AnimationState != WellPulleyAnimState.Raising)
        {
            return;
        }

        // Calculate animation speed (same as server)
        float horizontalOffset = wellDepth > 0 ? (wellDepth - 0.5f) : 5f;
        float animSpeed = (AnimationState == WellPulleyAnimState.Lowering)
            ? (DROP_SPEED / horizontalOffset)
            : (RAISE_SPEED / horizontalOffset);

        // Update depth locally for smooth rendering
        // Travel 1.0 factor per calculated duration
        float direction = (AnimationState == WellPulleyAnimState.Lowering) ? 1.0f : -1.0f;
        float change = dt * animSpeed * direction;

        float oldFactor = currentBucketDepthFactor;
        currentBucketDepthFactor += change;

        // Play splash sound when water block passes through trigger depth
        if (AnimationState == WellPulleyAnimState.Lowering && firstWaterBlockDepth > 0 && !hasPlayedSplashSound)
        {
            // Calculate where first water block is in factor space
            float baseOffset = -0.3f;
            float travelDist = wellDepth > 0 ? (wellDepth - 0.5f) : 5f;
            float waterBlockFactor = (baseOffset + firstWaterBlockDepth) / travelDist;

            // Play sound when we pass through the first water block position
            if (oldFactor < waterBlockFactor && currentBucketDepthFactor >= waterBlockFactor)
            {
                Api.World.PlaySoundAt(new AssetLocation("game:sounds/environment/largesplash2"), Pos.DownCopy(firstWaterBlockDepth), 0, null, false, 32f);
                hasPlayedSplashSound = true;
            }
        }

        // Clamp to target (server authority)
        if (AnimationState == WellPulleyAnimState.Lowering)
        {
            currentBucketDepthFactor = Math.Min(currentBucketDepthFactor, animationTargetHeight);
        }
        else // Raising
        {
            currentBucketDepthFactor = Math.Max(currentBucketDepthFactor, animationTargetHeight);
        }

        // Update bucket mesh position
        if (bucketMesh != null && capi != null)
        {
            GenBucketMesh();
            Api.World.BlockAccessor.MarkBlockDirty(Pos);
        }
    }

    #endregion Animation Methods

    #region Mesh and Rendering Methods

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        // Dynamic updates for rope state (handle attachment/detachment from placement or neighbor updates)
        bool currentlyHasRope = HasRopeAttached;
        if (currentlyHasRope != lastKnownRopeState)
        {
            lastKnownRopeState = currentlyHasRope;
            // Trigger re-tesselation to show/hide rope and bucket (both depend on HasRopeAttached)
            Api?.World?.BlockAccessor?.MarkBlockDirty(Pos);
        }

        if (currentlyHasRope)
        {
            // Generate rope mesh if missing
            if (ropeMesh == null && capi != null)
            {
                GenRopeMesh();
            }

            // Add rope mesh if available
            if (ropeMesh != null)
            {
                mesher.AddMeshData(ropeMesh);
            }
        }
        else
        {
            ropeMesh = null;
        }

        // Render bucket and its rope only if the bucket slot has an item
        bool bucketSlotHasItem = inventory != null && !BucketSlot!.Empty;

        if (bucketSlotHasItem)
        {
            // Generate bucket mesh if missing
            if (bucketMesh == null && capi != null)
            {
                GenBucketMesh();
            }

            // Render bucket rope
            if (bucketRopeMesh != null)
            {
                mesher.AddMeshData(bucketRopeMesh);
            }

            // Add bucket mesh if item has 3D shape
            if (bucketMesh != null)
            {
                mesher.AddMeshData(bucketMesh);
            }
        }

        // Returning false keeps the block's default mesh, so the pulley itself still renders
        // beneath these added meshes.
        return false;
    }

    public void RefreshShape()
    {
        // Force block to re-read shape rules during tesselation
        if (Api?.World?.BlockAccessor != null && Pos != null)
        {
            Api.World.BlockAccessor.MarkBlockEntityDirty(Pos);
            Api.World.BlockAccessor.MarkBlockDirty(Pos);
        }
    }

    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();

        StopRopeMonitoring();
    }

    public override void OnBlockRemoved()
    {
        base.OnBlockRemoved();

        StopRopeMonitoring();

        // Unregister event handler to prevent memory leaks
        if (inventory != null)
        {
            inventory.SlotModified -= OnSlotModified;
        }

        // Drop bucket if present
        if (!BucketSlot!.Empty)
        {
            Api.World.SpawnItemEntity(BucketSlot.Itemstack, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
            BucketSlot.Itemstack = null;
        }
    }

    #endregion Mesh and Rendering Methods

    #region Serialization Methods

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);

        // Save inventory (bucket contents)
        if (inventory != null)
        {
            ITreeAttribute invTree = new TreeAttribute();
            inventory.ToTreeAttributes(invTree);
            tree["inventory"] = invTree;
        }
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        base.FromTreeAttributes(tree, worldAccessForResolve);

        ICoreAPI? api = Api ?? worldAccessForResolve.Api;
        if (inventory == null && api != null)
        {
            inventory = new InventoryGeneric(1, "wellpulley-bucket-" + Pos?.ToString(), api);
        }

        // Load inventory (bucket)
        if (tree.HasAttribute("inventory") && inventory != null)
        {
            if (tree["inventory"] is ITreeAttribute invTree)
            {
                inventory.FromTreeAttributes(invTree);
                inventory.ResolveBlocksOrItems();
            }
        }

        // Reset animation state on server side when loading (fix for world save/load)
        // Clients preserve state during reload since they're just rendering
        if (Api?.Side == EnumAppSide.Server)
        {
            this.AnimationState = WellPulleyAnimState.Idle;
            this.wellDepth = 0;
            this.currentBucketDepthFactor = 0;
            this.isHoldingInteract = false;
            this.isCurrentlyInteracting = false;
            this.hasCompletedCycle = false;
            this.RequiresReleaseBeforeLower = true;

            if (animationTickListenerId != 0L)
            {
                this.UnregisterGameTickListener(animationTickListenerId);
                animationTickListenerId = 0L;
            }
        }

        if (inventory != null && !BucketSlot!.Empty)
        {
            if (Api?.Side == EnumAppSide.Server)
            {
                MarkDirty(true);
            }

            if (Api?.Side == EnumAppSide.Client && capi != null)
            {
                GenBucketMesh();
                Api.World.BlockAccessor.MarkBlockDirty(Pos);
                Api.World.BlockAccessor.MarkBlockEntityDirty(Pos);
            }
        }
    }

    #endregion Serialization Methods
}
