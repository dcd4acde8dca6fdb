/*
 * Implements a two-door display cabinet with a six-bit light switch, keeping door open flags and a
 * light mask in tree attributes so the server's state reaches clients. Server-side toggles change
 * the state, play sounds, re-exchange the block when the light changes, and mark the entity dirty
 * for syncing. On the client, FromTreeAttributes compares the old door flags with the new ones to
 * start or stop door animations. Tesselation adds a static mesh only while both doors are shut and
 * at rest; otherwise it adds nothing of its own. A per-frame renderer samples the door angles and
 * re-marks the block when they move. Every client resource is dropped on break, removal or unload
 * and rebuilt lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

#nullable disable

namespace AlteVik.Features.Collectibles;

public sealed class BlockEntityCollectiblesDisplay : BlockEntity
{
    public const int LeftDoorIndex = 0;
    public const int RightDoorIndex = 1;
    public const int DoorCount = 2;
    /// <summary>
    /// The light switch sets all six low bits of lightMask at once, giving 0x3F.
    /// </summary>
    public const int LightCount = 6;

    /// <summary>
    /// Separates the render pass in a RenderPassesAndExtraBits entry from the extra bits above it,
    /// as used in NormalizeAnimatedRenderPasses.
    /// </summary>
    private const short RenderPassMask = 0x03FF;
    /// <summary>
    /// After a door opens, CanCloseDoorNow refuses to close it until this many milliseconds have
    /// passed.
    /// </summary>
    private const int OpenAnimationDurationMs = 667;
    private static readonly byte[] CandleLightHsv = { 7, 7, 7 };
    private static readonly AssetLocation DoorOpenSound = new("sounds/block/door");
    private static readonly AssetLocation DoorCloseSound = new("sounds/block/door");
    private static readonly string[] DoorElementNames = { "left door", "right door" };
    private static readonly string[] DoorOpenAnimationCodes = { "openldoor", "openrdoor" };
    /// <summary>
    /// Fallback angles per door index, returned whenever no running animation state is available to
    /// sample.
    /// </summary>
    private static readonly float[] HeldOpenDoorAnglesDeg = { -97.5f, 95f };
    /// <summary>
    /// Passed to CreateTextureSource for both the static and animated meshes; "{material}" is a
    /// placeholder inside the template.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> MaterialTextureTemplates = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["4"] = "game:block/wood/debarked/{material}"
    };

    /// <summary>
    /// The authoritative door state, saved per index as doorOpen0 and doorOpen1.
    /// </summary>
    private readonly bool[] doorOpen = new bool[DoorCount];
    /// <summary>
    /// Tick-count deadlines from GetNowMs, zero for a closed door; they are not saved, only handed
    /// over to a replacement entity after an exchange.
    /// </summary>
    private readonly long[] doorCanCloseAtMs = new long[DoorCount];
    /// <summary>
    /// The light last applied on the server, kept so the same values can be removed when the light
    /// turns off.
    /// </summary>
    private readonly byte[] lastLightHsv = new byte[3];
    /// <summary>
    /// Last door angles seen on the client; RefreshAnimatedDoorVisuals compares new samples against
    /// these to decide whether to redraw.
    /// </summary>
    private readonly float[] clientDoorAnglesDeg = new float[DoorCount];
    private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");

    private ICoreClientAPI capi;
    private MeshData staticBlockMesh;
    private bool animationReady;
    /// <summary>
    /// Starts true so the first client tesselation builds the static mesh.
    /// </summary>
    private bool staticBlockMeshDirty = true;
    /// <summary>
    /// Any nonzero value counts as lit in GetLightHsv; the switch itself only ever writes 0 or
    /// 0x3F.
    /// </summary>
    private byte lightMask;
    private BlockEntityAnimationUtil animationUtil;
    private AnimationFrameRefreshRenderer animationFrameRefreshRenderer;
    /// <summary>
    /// Debounces ToggleLightSwitch to one change per 150 ms.
    /// </summary>
    private long lastLightSwitchToggleAtMs;
    /// <summary>
    /// Suppresses ReapplyLightStateIfLit for 250 ms after a manual toggle.
    /// </summary>
    private long lastManualLightToggleAtMs;

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        MultiblockFootprintRepair.EnsureMonolithicFootprint(api, Block, Pos);

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        capi = api as ICoreClientAPI;
        EnsureAnimationSystem();
        EnsureAnimationFrameRefreshRenderer();
        // Snaps rather than animates, so a freshly loaded cabinet shows its doors already in their
        // final pose.
        SyncDoorAnimations(previousDoorStates: null, snapToState: true);
        for (int i = 0; i < DoorCount; i++)
            clientDoorAnglesDeg[i] = GetCurrentDoorAngleDeg(i);
        RefreshClientVisuals();
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // A copy of the flags taken before the tree overwrites them, so SyncDoorAnimations can
        // tell which doors changed.
        var previousDoorStates = (bool[])doorOpen.Clone();
        base.FromTreeAttributes(tree, worldForResolving);
        if (blockVariantMesh.UpdateFromTreeAttributes(tree))
            ResetAnimationSystem();
        for (int i = 0; i < DoorCount; i++)
            doorOpen[i] = tree.GetBool($"doorOpen{i}", false);
        lightMask = (byte)tree.GetInt("lightMask", 0);
        // Assumes the light saved in the tree is the light already applied, so the next
        // RefreshLightState compares against it.
        SyncStoredLightState();
        staticBlockMeshDirty = true;

        if (worldForResolving.Side != EnumAppSide.Client)
        {
            return;
        }

        EnsureAnimationSystem();
        EnsureAnimationFrameRefreshRenderer();
        // Not snapping here means only doors whose flag changed start or stop their animation.
        SyncDoorAnimations(previousDoorStates, snapToState: false);
        for (int i = 0; i < DoorCount; i++)
            clientDoorAnglesDeg[i] = GetCurrentDoorAngleDeg(i);
        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        // Makes sure the variant attributes are written, so FromTreeAttributes and exchange
        // snapshots can restore them.
        blockVariantMesh.EnsureTreeAttributes(tree);
        for (int i = 0; i < DoorCount; i++)
            tree.SetBool($"doorOpen{i}", doorOpen[i]);
        tree.SetInt("lightMask", lightMask);
    }

    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        // Only the server removes the light, using the recorded values; a copy is passed so that
        // clearing lastLightHsv next cannot change the argument.
        if (Api?.Side == EnumAppSide.Server && IsLit(lastLightHsv))
        {
            Api.World.BlockAccessor.RemoveBlockLight((byte[])lastLightHsv.Clone(), Pos);
            Array.Clear(lastLightHsv, 0, lastLightHsv.Length);
        }

        // Drops the renderer registration and animator; the same call is made on removal and
        // unload.
        DisposeClientResources();
        base.OnBlockBroken(byPlayer);
    }

    public override void OnBlockRemoved()
    {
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
        // The new block may differ in shape or rotation, so the static mesh is rebuilt on the next
        // tesselation.
        staticBlockMeshDirty = true;
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        if (Api?.Side != EnumAppSide.Client || capi == null || Block == null)
        {
            return base.OnTesselation(mesher, tessThreadTesselator);
        }

        // While a door is open or still moving, no static mesh is added, so the moving doors are
        // not drawn twice.
        if (!HasDynamicDoorVisuals())
        {
            // A rebuild happens lazily here, only when flagged dirty or when no mesh exists yet.
            if (staticBlockMeshDirty || staticBlockMesh == null)
                RebuildStaticBlockMesh(tessThreadTesselator);
            if (staticBlockMesh != null)
                mesher.AddMeshData(staticBlockMesh, GetStaticBlockMeshMatrix(), 1);
        }

        var collectiblesBehavior = GetBehavior<BEBehaviorCollectiblesDisplay>();
        // The collectibles behavior adds its own meshes in both branches; returning true stops the
        // default block mesh from being added as well.
        collectiblesBehavior?.OnTesselation(mesher, tessThreadTesselator);
        return true;
    }

    public bool ToggleDoor(int doorIndex)
    {
        // Out-of-range indices are rejected without changing anything.
        if (doorIndex is not (>= 0 and < DoorCount))
        {
            return false;
        }

        doorOpen[doorIndex] = !doorOpen[doorIndex];
        bool opened = doorOpen[doorIndex];
        // For example, opening at tick 10000 lets the door close from tick 10667 onward; closing
        // resets the deadline to 0.
        doorCanCloseAtMs[doorIndex] = doorOpen[doorIndex] ? GetNowMs() + OpenAnimationDurationMs : 0;
        PlayDoorToggleSound(opened);
        // Flags the static mesh for rebuild and marks the entity dirty so the new flag is synced
        // to clients.
        MarkVisualDirty();
        return true;
    }

    public bool CanCloseDoorNow(int doorIndex)
    {
        // Invalid indices and closed doors always report true; only an open door still inside its
        // 667 ms window reports false.
        return doorIndex is not (>= 0 and < DoorCount)
            || !doorOpen[doorIndex]
            || GetNowMs() >= doorCanCloseAtMs[doorIndex];
    }

    public bool ToggleLightSwitch()
    {
        long now = GetNowMs();
        // A second press within 150 ms is swallowed but still reports success.
        if (now - lastLightSwitchToggleAtMs < 150)
            return true;

        lastLightSwitchToggleAtMs = now;
        lastManualLightToggleAtMs = now;
        // The light is all or nothing: any lit state turns fully off, and off turns all six bits
        // on.
        lightMask = lightMask == 0 ? (byte)0x3F : (byte)0x00;
        MarkVisualDirty();
        // Has no effect on the client; only the server applies light changes.
        RefreshLightState();
        return true;
    }

    public void ReapplyLightStateIfLit()
    {
        // Skips for 250 ms after a manual toggle, so a reapply right after the switch does not
        // exchange the block a second time.
        if (GetNowMs() - lastManualLightToggleAtMs < 250)
            return;
        if (Api?.Side != EnumAppSide.Server || lightMask == 0)
            return;

        // Forces an exchange even when the light values are unchanged.
        RefreshLightState(forceRelight: true);
    }

    public bool IsDoorOpen(int doorIndex)
    {
        return doorIndex is >= 0 and < DoorCount && doorOpen[doorIndex];
    }

    /// <summary>
    /// The display counts as accessible as soon as either door is open.
    /// </summary>
    public bool IsDisplayAccessible()
    {
        for (int i = 0; i < DoorCount; i++)
        {
            if (doorOpen[i])
            {
                return true;
            }
        }

        return false;
    }

    public byte[] GetLightHsv()
    {
        // Always returns a new array, so callers cannot change CandleLightHsv or each other's
        // results.
        return lightMask == 0 ? new byte[] { 0, 0, 0 } : (byte[])CandleLightHsv.Clone();
    }

    private void PlayDoorToggleSound(bool opened)
    {
        // Only the server plays the sound; on the client this method does nothing.
        if (Api?.Side != EnumAppSide.Server)
            return;

        Api.World.PlaySoundAt(
            opened ? DoorOpenSound : DoorCloseSound,
            Pos,
            -0.5,
            null,
            true,
            16f,
            1f);
    }

    private void RebuildStaticBlockMesh(ITesselatorAPI tesselator)
    {
        if (capi == null || Block == null)
        {
            staticBlockMesh = null;
            staticBlockMeshDirty = false;
            return;
        }

        try
        {
            // Falls back to loading the shape file directly when the tesselator has no cached
            // copy.
            var shape = capi.TesselatorManager.GetCachedShape(Block.Shape.Base) ?? TryLoadShapeDirect();
            if (shape == null)
            {
                staticBlockMesh = null;
                // Leaves the dirty flag set, so the next tesselation tries again.
                return;
            }

            var tessellationData = new TesselationMetaData
            {
                TexSource = blockVariantMesh.CreateTextureSource(capi, Block, MaterialTextureTemplates),
                IgnoreElements = GetStaticMeshIgnoreElements(shape)
            };

            // The static mesh leaves out every placement-surface element plus the shape's own
            // ignore list.
            tesselator.TesselateShape(tessellationData, shape, out staticBlockMesh);
        }
        catch (Exception error)
        {
            Api?.World.Logger.Error(
                "Collectibles display static mesh rebuild failed at {0} for block {1}: {2}\n{3}",
                Pos,
                Block.Code,
                error.Message,
                error);
            // After an exception the dirty flag is still cleared below, so no retry happens until
            // something marks the mesh dirty again.
            staticBlockMesh = null;
        }

        staticBlockMeshDirty = false;
    }

    /// <summary>
    /// Merges placement-surface element names with the shape's ignore list, skipping blank names
    /// and duplicates.
    /// </summary>
    private string[] GetStaticMeshIgnoreElements(Shape shape)
    {
        var ignore = new List<string>();

        var placementSurfaces = (Block as CollectibleObject)?.GetBehavior<BlockBehaviorDisplay>()?.PlacementSurfaces;
        if (placementSurfaces != null)
        {
            foreach (var surface in placementSurfaces)
            {
                if (!string.IsNullOrWhiteSpace(surface.ElementName) && !ignore.Contains(surface.ElementName))
                    ignore.Add(surface.ElementName);
            }
        }

        var shapeIgnoreElements = Block?.Shape?.IgnoreElements;
        if (shapeIgnoreElements != null)
        {
            foreach (var elementName in shapeIgnoreElements)
            {
                if (!string.IsNullOrWhiteSpace(elementName) && !ignore.Contains(elementName))
                    ignore.Add(elementName);
            }
        }

        return ignore.ToArray();
    }

    private float[] GetStaticBlockMeshMatrix()
    {
        return new Matrixf()
            .Translate(0.5f, 0f, 0.5f)
            .RotateYDeg(Block?.Shape?.rotateY ?? AlteVik.Shared.Util.BlockBoxUtil.GetFacingYRotationDeg(Block))
            .Translate(-0.5f, 0f, -0.5f)
            .Values;
    }

    /// <summary>
    /// Tries the cached shape first, then a direct load; if both fail it logs, resets, and marks
    /// the static mesh dirty so the cabinet is still drawn without animation.
    /// </summary>
    private void EnsureAnimationSystem()
    {
        if (capi == null || animationReady || Block == null)
        {
            return;
        }

        animationUtil ??= new BlockEntityAnimationUtil(Api, this);
        // Hooks every animated tesselation so liquid-pass faces are moved to the transparent pass.
        animationUtil.OnAfterTesselate = NormalizeAnimatedRenderPasses;

        var shape = capi.TesselatorManager.GetCachedShape(Block.Shape.Base);
        if (TryInitializeAnimationWithShape(shape, "cached shape"))
            return;

        var directShape = TryLoadShapeDirect();
        // A direct load that returns the same object as the cached shape is not tried again.
        if (!ReferenceEquals(directShape, shape) && TryInitializeAnimationWithShape(directShape, "direct shape load"))
            return;

        Api?.World.Logger.Error(
            "Collectibles display animation disabled at {0} for block {1}; shape initialization failed.",
            Pos,
            Block.Code
        );
        ResetAnimationSystem();
        staticBlockMeshDirty = true;
    }

    private bool TryInitializeAnimationWithShape(Shape sourceShape, string sourceLabel)
    {
        if (sourceShape == null || animationUtil == null || capi == null || Block == null)
        {
            return false;
        }

        try
        {
            var shape = sourceShape;
            // The key combines the block code with the variant suffix, so different variants never
            // share an animator mesh.
            var cacheKey = $"collectibles-{Block.Code}-{blockVariantMesh.GetCacheKeySuffix()}";
            var textureSource = blockVariantMesh.CreateTextureSource(capi, Block, MaterialTextureTemplates);
            var tessellationData = new TesselationMetaData
            {
                IgnoreElements = GetAnimationMeshIgnoreElements(shape)
            };

            // CreateMesh hands back the shape it used, and the animator is initialised with that
            // shape rather than the source one.
            var mesh = animationUtil.CreateMesh(cacheKey, shape, out shape, textureSource, tessellationData);
            animationUtil.InitializeAnimator(
                cacheKey,
                mesh,
                shape,
                new Vec3f(0f, Block.Shape.rotateY, 0f),
                EnumRenderStage.Opaque
            );
            animationReady = true;
            return true;
        }
        catch (Exception error)
        {
            Api?.World.Logger.Error(
                "Collectibles display animation init failed ({0}) at {1} for block {2}: {3}\n{4}",
                sourceLabel,
                Pos,
                Block.Code,
                error.Message,
                error
            );
            return false;
        }
    }

    private Shape TryLoadShapeDirect()
    {
        if (Api == null || Block?.Shape?.Base == null)
        {
            return null;
        }

        // For example, a base path "a/b" becomes "shapes/a/b.json"; the Once helpers do not add a
        // prefix or suffix that is already there.
        var shapeLocation = Block.Shape.Base
            .Clone()
            .WithPathPrefixOnce("shapes/")
            .WithPathAppendixOnce(".json");
        return Shape.TryGet(Api, shapeLocation);
    }

    /// <summary>
    /// Unlike the static mesh, this mesh keeps the placement-surface elements and drops only the
    /// shape's own ignore list.
    /// </summary>
    private string[] GetAnimationMeshIgnoreElements(Shape shape)
    {
        var ignore = new List<string>();

        var shapeIgnoreElements = Block?.Shape?.IgnoreElements;
        if (shapeIgnoreElements != null)
        {
            foreach (var elementName in shapeIgnoreElements)
            {
                if (!string.IsNullOrWhiteSpace(elementName) && !ignore.Contains(elementName))
                    ignore.Add(elementName);
            }
        }

        return ignore.ToArray();
    }

    private static void NormalizeAnimatedRenderPasses(MeshData mesh)
    {
        var renderPasses = mesh.RenderPassesAndExtraBits;
        if (renderPasses == null)
        {
            return;
        }

        short liquid = (short)EnumChunkRenderPass.Liquid;
        short transparent = (short)EnumChunkRenderPass.Transparent;
        for (int i = 0; i < mesh.RenderPassCount; i++)
        {
            short value = renderPasses[i];
            // Entries whose pass bits are anything other than Liquid are left untouched.
            if ((short)(value & RenderPassMask) != liquid) continue;

            short extraBits = (short)(value & ~RenderPassMask);
            // Keeps the extra bits above the mask and swaps only the pass bits from Liquid to
            // Transparent.
            renderPasses[i] = (short)(extraBits | transparent);
        }
    }

    private void EnsureAnimationFrameRefreshRenderer()
    {
        if (Api?.Side != EnumAppSide.Client || capi == null || animationFrameRefreshRenderer != null)
        {
            return;
        }

        // Creating the renderer registers it straight away, and the null check keeps it to one per
        // entity.
        animationFrameRefreshRenderer = new AnimationFrameRefreshRenderer(capi, this);
    }

    private void SyncDoorAnimations(bool[] previousDoorStates, bool snapToState)
    {
        if (!animationReady || animationUtil?.animator == null)
        {
            return;
        }

        for (int i = 0; i < DoorCount; i++)
        {
            bool open = doorOpen[i];
            // A null previous array counts every door as changed.
            bool changed = previousDoorStates == null || previousDoorStates[i] != open;
            if (snapToState)
            {
                // In snap mode every door is reset first, so a closed door stays at rest and an
                // open door is placed at its last frame.
                StopAndResetAnimation(DoorOpenAnimationCodes[i]);
                if (open)
                {
                    StartDoorAnimation(DoorOpenAnimationCodes[i]);
                    SnapAnimation(DoorOpenAnimationCodes[i], open);
                }
                continue;
            }

            // In animated mode, doors that did not change keep their current animation.
            if (!changed)
            {
                continue;
            }

            if (open)
            {
                StartDoorAnimation(DoorOpenAnimationCodes[i]);
            }
            else
            {
                // Stopping the open animation lets it ease back out, which animates the door
                // closed.
                animationUtil.StopAnimation(DoorOpenAnimationCodes[i]);
            }
        }
    }

    private void StopAndResetAnimation(string animationCode)
    {
        var state = animationUtil?.animator?.GetAnimationState(animationCode);
        // Stops the running state directly as well as through the util.
        state?.Stop();
        animationUtil?.StopAnimation(animationCode);
    }

    private void StartDoorAnimation(string animationCode)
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
        var state = animationUtil?.animator?.GetAnimationState(animationCode);
        if (state == null)
        {
            return;
        }

        // For example, an animation with 30 frames snaps to frame 29, active and fully eased in;
        // with toEnd false it goes back to frame 0.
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

    /// <summary>
    /// Runs every frame through the renderer and only redraws when some door angle moved by more
    /// than 0.01 degrees.
    /// </summary>
    private void RefreshAnimatedDoorVisuals()
    {
        bool changed = false;
        for (int i = 0; i < DoorCount; i++)
        {
            float sampledAngle = SampleCurrentDoorAngleDeg(i);
            if (Math.Abs(sampledAngle - clientDoorAnglesDeg[i]) <= 0.01f)
                continue;

            clientDoorAnglesDeg[i] = sampledAngle;
            changed = true;
        }

        if (changed)
            Api?.World.BlockAccessor.MarkBlockDirty(Pos);
    }

    private bool HasDynamicDoorVisuals()
    {
        if (!animationReady || animationUtil?.animator == null)
            return false;

        for (int i = 0; i < DoorCount; i++)
        {
            // A closed door whose angle is still above 0.25 degrees is mid-close, so the animator
            // keeps drawing until it settles.
            if (doorOpen[i] || Math.Abs(GetCurrentDoorAngleDeg(i)) > 0.25f)
                return true;
        }

        return false;
    }

    private float GetCurrentDoorAngleDeg(int doorIndex)
    {
        // On the server no animation is sampled; the angle is simply the held angle or 0.
        if (Api?.Side != EnumAppSide.Client)
        {
            return doorOpen[doorIndex] ? HeldOpenDoorAnglesDeg[doorIndex] : 0f;
        }

        // Has a side effect: this refreshes the cached angle, so RefreshAnimatedDoorVisuals
        // measures against this value next frame.
        clientDoorAnglesDeg[doorIndex] = SampleCurrentDoorAngleDeg(doorIndex);
        return clientDoorAnglesDeg[doorIndex];
    }

    private float SampleCurrentDoorAngleDeg(int doorIndex)
    {
        if (!animationReady || animationUtil?.animator == null)
        {
            return doorOpen[doorIndex] ? HeldOpenDoorAnglesDeg[doorIndex] : 0f;
        }

        var state = animationUtil.animator.GetAnimationState(DoorOpenAnimationCodes[doorIndex]);
        // An animation that is neither active nor running counts as finished, and the held angle
        // or 0 is returned instead.
        if (IsAnimationStateRelevant(state))
        {
            return SampleDoorRotation(state.Animation, DoorElementNames[doorIndex], state.CurrentFrame);
        }

        return doorOpen[doorIndex] ? HeldOpenDoorAnglesDeg[doorIndex] : 0f;
    }

    private static bool IsAnimationStateRelevant(RunningAnimation state)
    {
        return state != null && (state.Active || state.Running);
    }

    private static long GetNowMs()
    {
        return Environment.TickCount64;
    }

    /// <summary>
    /// Finds the last keyframe at or before currentFrame and the first at or after it that set
    /// RotationY on the element, then interpolates linearly between them.
    /// </summary>
    private static float SampleDoorRotation(Animation animation, string elementName, float currentFrame)
    {
        if (animation.KeyFrames == null || animation.KeyFrames.Length == 0)
        {
            return 0f;
        }

        AnimationKeyFrameElement previousElement = null;
        AnimationKeyFrameElement nextElement = null;
        int previousFrame = 0;
        int nextFrame = 0;

        for (int i = 0; i < animation.KeyFrames.Length; i++)
        {
            var keyFrame = animation.KeyFrames[i];
            if (keyFrame.Elements == null || !keyFrame.Elements.TryGetValue(elementName, out var element) || !element.RotationY.HasValue)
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
                // Breaking at the first frame at or after currentFrame keeps nextElement as the
                // nearest later keyframe.
                break;
            }
        }

        if (previousElement == null && nextElement == null)
        {
            return 0f;
        }

        // Before the first keyframe, or after the last one, the nearest keyframe's angle is
        // returned unchanged.
        if (previousElement == null)
        {
            return (float)nextElement.RotationY.GetValueOrDefault();
        }

        if (nextElement == null)
        {
            return (float)previousElement.RotationY.GetValueOrDefault();
        }

        // An exact match puts the same keyframe on both sides, which would otherwise divide by
        // zero.
        if (previousFrame == nextFrame)
        {
            return (float)previousElement.RotationY.GetValueOrDefault();
        }

        float from = (float)previousElement.RotationY.GetValueOrDefault();
        float to = (float)(nextElement.RotationY ?? from);
        // For example, keyframes at frame 0 (0°) and frame 20 (-97.5°) with currentFrame 5 give
        // 5/20 = 0.25, which yields -24.375°.
        float lerp = GameMath.Clamp((currentFrame - previousFrame) / (nextFrame - previousFrame), 0f, 1f);
        return GameMath.Lerp(from, to, lerp);
    }

    private void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
    {
        if (worldForResolving.Side != EnumAppSide.Client || Api == null)
        {
            return;
        }

        // Synced state can change the variant or doors, so the static mesh is rebuilt and the
        // block is re-marked.
        staticBlockMeshDirty = true;
        Api.World.BlockAccessor.MarkBlockDirty(Pos);
    }

    private void DisposeClientResources()
    {
        animationFrameRefreshRenderer?.Dispose();
        animationFrameRefreshRenderer = null;
        ResetAnimationSystem();
        staticBlockMesh = null;
        // Left dirty, so the entity rebuilds everything if it is used again.
        staticBlockMeshDirty = true;
    }

    private void ResetAnimationSystem()
    {
        animationUtil?.Dispose();
        animationUtil = null;
        animationReady = false;
    }

    private void MarkVisualDirty()
    {
        staticBlockMeshDirty = true;
        // MarkDirty(true) sends the new state to clients and redraws; the extra MarkBlockDirty
        // requests a re-tesselation at this position.
        MarkDirty(true);
        Api?.World.BlockAccessor.MarkBlockDirty(Pos);
    }

    private void SyncStoredLightState()
    {
        byte[] currentLight = GetLightHsv();
        // Records the loaded light without touching world light, because this also runs on
        // clients.
        Array.Copy(currentLight, lastLightHsv, Math.Min(currentLight.Length, lastLightHsv.Length));
    }

    private void RefreshLightState(bool forceRelight = false)
    {
        if (Api?.Side != EnumAppSide.Server || Block == null)
        {
            return;
        }

        byte[] nextLight = GetLightHsv();
        bool previouslyLit = IsLit(lastLightHsv);
        bool nowLit = IsLit(nextLight);
        bool lightChanged = !LightEquals(lastLightHsv, nextLight);
        // With forceRelight the exchange happens even when the values match, but only while lit.
        bool shouldReapplyLight = lightChanged || (forceRelight && nowLit);

        if (previouslyLit && !nowLit)
        {
            Api.World.BlockAccessor.RemoveBlockLight((byte[])lastLightHsv.Clone(), Pos);
        }

        if (!nowLit)
        {
            // Going dark also removes CandleLightHsv directly, not only the recorded values.
            Api.World.BlockAccessor.RemoveBlockLight((byte[])CandleLightHsv.Clone(), Pos);
        }

        if (shouldReapplyLight)
        {
            // Exchanging the block with itself may replace this entity, so state is captured first
            // and written into the replacement.
            var stateSnapshot = CaptureStateForExchange();
            Api.World.BlockAccessor.ExchangeBlock(Block.Id, Pos);
            RestoreStateAfterExchange(stateSnapshot);
        }

        Api.World.BlockAccessor.MarkBlockEntityDirty(Pos);
        Api.World.BlockAccessor.MarkBlockDirty(Pos);

        // Neighbour updates and the modified mark only happen when the light values actually
        // changed.
        if (lightChanged)
        {
            Api.World.BlockAccessor.TriggerNeighbourBlockUpdate(Pos);
            Api.World.BlockAccessor.MarkBlockModified(Pos);
        }

        // The new light becomes the reference for the next change; for example, going from mask 0
        // to 0x3F records the candle values here.
        Array.Clear(lastLightHsv, 0, lastLightHsv.Length);
        Array.Copy(nextLight, lastLightHsv, Math.Min(nextLight.Length, lastLightHsv.Length));
    }

    /// <summary>
    /// The snapshot holds door flags, the light mask and the variant attributes; close deadlines
    /// are not included.
    /// </summary>
    private ITreeAttribute CaptureStateForExchange()
    {
        var treeSnapshot = new TreeAttribute();
        ToTreeAttributes(treeSnapshot);
        return treeSnapshot;
    }

    private void RestoreStateAfterExchange(ITreeAttribute stateSnapshot)
    {
        if (stateSnapshot == null || Api?.Side != EnumAppSide.Server)
        {
            return;
        }

        var restoredEntity = Api.World.BlockAccessor.GetBlockEntity(Pos) as BlockEntityCollectiblesDisplay;
        // If the exchange kept this same instance, nothing needs restoring.
        if (restoredEntity == null || restoredEntity == this)
        {
            return;
        }

        restoredEntity.FromTreeAttributes(stateSnapshot, Api.World);

        for (int i = 0; i < DoorCount; i++)
            restoredEntity.doorCanCloseAtMs[i] = doorCanCloseAtMs[i];

        restoredEntity.MarkVisualDirty();
    }

    private static bool IsLit(byte[] hsv)
    {
        // Only the third component is checked; null or shorter arrays count as unlit.
        return hsv != null && hsv.Length > 2 && hsv[2] > 0;
    }

    private static bool LightEquals(byte[] left, byte[] right)
    {
        // Arrays shorter than three bytes never compare equal, so RefreshLightState treats them as
        // a change.
        return left.Length > 2
            && right.Length > 2
            && left[0] == right[0]
            && left[1] == right[1]
            && left[2] == right[2];
    }

    /// <summary>
    /// Registered in the Opaque stage as soon as it is built, it calls the owner's door refresh
    /// once per rendered frame until Dispose unregisters it.
    /// </summary>
    private sealed class AnimationFrameRefreshRenderer : IRenderer
    {
        private readonly ICoreClientAPI capi;
        private readonly BlockEntityCollectiblesDisplay owner;

        public AnimationFrameRefreshRenderer(ICoreClientAPI capi, BlockEntityCollectiblesDisplay owner)
        {
            this.capi = capi;
            this.owner = owner;
            capi.Event.RegisterRenderer(this, EnumRenderStage.Opaque);
        }

        public double RenderOrder => 1.25;

        public int RenderRange => 99;

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            owner.RefreshAnimatedDoorVisuals();
        }

        public void Dispose()
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
        }
    }
}
