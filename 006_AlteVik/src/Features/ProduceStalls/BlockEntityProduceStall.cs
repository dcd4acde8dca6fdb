/*
 * Stores produce in a stall block with two or three compartments and draws it as loose piles with
 * optional chalk labels. Each compartment owns three consecutive slots of one nine-slot inventory,
 * and the stall block decides how many compartments are live. Putting and taking go through
 * StorageTransferUtil, capped by the server-configured capacity; each put then evens out fresh
 * hours across the compartment's stacks. On the client, OnTesselation adds the block mesh, then
 * each compartment's pile meshes and label mesh. Pile layout mixes a per-item auto-pile profile,
 * debug-editor overrides, shape-class deltas and per-compartment tweaks. Label textures are
 * rendered into the block atlas asynchronously. Static profile lookups depend on PrimeSharedApi,
 * which Initialize calls, and each newly primed API empties the profile cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using AlteVik.Shared.Config;
using AlteVik.Shared.Util;
using AlteVik.Features.VeggieBasketRack;
using AlteVik.Core;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace AlteVik.Features.ProduceStalls;

public sealed class BlockEntityProduceStall : BlockEntityDisplay
{
    /// <summary>
    /// Attribute key read from an item's attributes, or its attributesByType patterns, when the
    /// profile registry has no entry for that item code.
    /// </summary>
    private const string StallAutoPileProfileAttributeKey = "onProduceStallAutoPileProfile";
    /// <summary>
    /// Compartment k owns inventory slots k*3 to k*3+2, so compartment 2 maps to slots 6, 7 and 8.
    /// </summary>
    private const int SlotsPerCompartment = 3;
    private const int MaxCompartments = 3;
    /// <summary>
    /// Must equal SlotsPerCompartment * MaxCompartments (3 * 3), or the highest compartment would
    /// index past the inventory.
    /// </summary>
    private const int InventorySlotCount = 9;
    /// <summary>
    /// With one item per pile, the visible pile count equals the item count, and
    /// GetTrailingPileProgress returns 1 for any positive count (count % 1 is 0, which becomes 1,
    /// and 1/1 = 1).
    /// </summary>
    private const int ItemsPerVisualPile = 1;
    /// <summary>
    /// Passed into the debug profile as its pile limit.
    /// </summary>
    internal const int MaxDebugPiles = 100;
    /// <summary>
    /// Added once to the slot box floor and again to each pile's local Y offset. The authored path
    /// also adds it scaled by the trailing pile progress.
    /// </summary>
    private const float FloorInset = 0.012f;
    /// <summary>
    /// GetConfiguredSeparationMultiplier multiplies by this factor unless offsets are literal, and
    /// both organic-pile calls divide it back out. Authored offsets are therefore spread 1.5 times
    /// wider, while generated piles get a net factor of 1.
    /// </summary>
    private const float BasePileSpreadScale = 1.5f;
    /// <summary>
    /// Scale ceiling handed to the auto-layout resolver when it picks shape classes and target
    /// sizes.
    /// </summary>
    private const float MaxConfiguredBaseScale = 1.6f;
    /// <summary>
    /// Defaults for whole-pile placement, used only when there is no debug edit override and the
    /// profile leaves the value unset. Pitch and Y reach the layout through the debug-adjustable
    /// statics below, which start at these values.
    /// </summary>
    private const float DefaultAutoPileTrayPitchDeg = -26f;
    private const float DefaultAutoPileYOffset = 0.157f;
    private const float DefaultAutoPileXOffset = -0.005875f;
    private const float DefaultAutoPileZOffset = 0.007f;
    private const float DefaultAutoPileRotX = 3f;
    private const float DefaultAutoPileRotY = 0f;
    private const float DefaultAutoPileRotZ = 0f;
    /// <summary>
    /// Default tray fill fractions passed to organic pile generation; each is multiplied by the
    /// compartment's fill multiplier.
    /// </summary>
    private const float DefaultAutoPileFillWidth = 0.977428f;
    private const float DefaultAutoPileFillDepth = 0.988406f;
    /// <summary>
    /// Label quad size as a fraction of the label selection box, in both width and height.
    /// </summary>
    private const float LabelInsetScale = 0.78f;
    /// <summary>
    /// Pushes the label just in front of the label box's Z2 face.
    /// </summary>
    private const float LabelSurfaceOffset = 0.0008f;
    /// <summary>
    /// Pixel size of the item render made for the label texture.
    /// </summary>
    private const int LabelTextureSize = 52;
    /// <summary>
    /// Blend weight used to mix the pigment colour with white before it tints the label render.
    /// </summary>
    private const float LabelPigmentWhiteBlend = 0.65f;
    private const float LabelTextureSepiaLevel = 0f;
    private const float LabelTextureScale = 1f;
    private const string CalibrationItemCode = "game:fruit-yellowapple";
    private const float CalibrationExtraScaleMultiplier = 1.78f;
    private const float CalibrationExtraSeparationMultiplier = 3f;
    private const int CalibrationVisiblePileCountOverride = 25;
    /// <summary>
    /// Pinkapple scale and separation factors, returned by the preset getters only for codes found
    /// in PinkappleFamilyPresetCodes.
    /// </summary>
    private const float PinkappleExtraScaleMultiplier = 1.98f;
    private const float PinkappleExtraSeparationMultiplier = 2.57f;
    private const int PinkappleVisiblePileCountOverride = 25;
    /// <summary>
    /// One debug profile, shared by every stall. Its key, "producestall", also selects this block's
    /// entries in the profile and transform registries.
    /// </summary>
    internal static readonly ClutterDebugProfile DebugProfile = CreateDebugProfile();
    /// <summary>
    /// Static API handle for profile and transform lookups made from static methods that have no
    /// instance Api. PrimeSharedApi sets it.
    /// </summary>
    private static ICoreAPI? sharedApi;
    /// <summary>
    /// Process-wide debug values. The setters below clamp them, and every stall reads them as the
    /// fallback pitch, fallback Y offset and custom-profiles flag.
    /// </summary>
    private static float autoPileTrayPitchDegForDebug = DefaultAutoPileTrayPitchDeg;
    private static float autoPileYOffsetForDebug = DefaultAutoPileYOffset;
    private static bool customProfilesDisabledForDebug = true;
    /// <summary>
    /// Per-compartment pile tweaks for the two-compartment stall, indexed by compartment.
    /// GetAutoPileSlotAdjustment returns Neutral for any index beyond this array.
    /// </summary>
    private static readonly ProduceStallAutoPileSlotAdjustment[] Stall2AutoPileSlotAdjustments =
    {
        new(1.000f, 1.02526f, 0.000f, -0.03900f, -0.01150f, 0.000f, 0.000f, 0.000f),
        new(1.000f, 0.955678f, -0.001f, -0.06600f, 0.013f, 0.000f, 0.000f, 0.000f),
    };
    /// <summary>
    /// Per-compartment pile tweaks for the three-compartment stall; the middle compartment gets
    /// none.
    /// </summary>
    private static readonly ProduceStallAutoPileSlotAdjustment[] Stall3AutoPileSlotAdjustments =
    {
        new(1.000f, 0.971604f, 0.000f, 0.04000f, 0.006f, 0.000f, 0.000f, 0.000f),
        ProduceStallAutoPileSlotAdjustment.Neutral,
        new(1.000f, 1.000f, 0.000f, -0.01300f, 0.000f, 0.000f, 0.000f, 0.000f),
    };
    /// <summary>
    /// Cache of parsed auto-pile profiles keyed by item code, compared case-insensitively. Null
    /// values record codes that have no profile, so misses are not reloaded. Every access locks on
    /// the dictionary itself.
    /// </summary>
    private static readonly Dictionary<string, StallAutoPileProfileOverride?> AttributeDrivenAutoProfiles = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Label shape location. BuildLabelMesh adds the "shapes/" prefix and ".json" suffix before
    /// loading it.
    /// </summary>
    private static readonly AssetLocation ChalkLabelShapePath = new("altevik:util/producestall/producestall-chalklabel");

    private static readonly Vec4f[] CalibrationPileOffsets =
    {
        new(-0.057f, -0.100f, 0.054f, 7f),
        new(-0.021f, -0.079f, 0.054f, 25f),
        new(0.021f, -0.084f, 0.054f, -126f),
        new(0.056f, -0.035f, 0.060f, -113f),
        new(-0.041f, -0.019f, 0.033f, 17f),
        new(-0.003f, -0.023f, 0.033f, 64f),
        new(0.038f, -0.028f, 0.036f, 180f),
        new(0.060f, -0.021f, 0.018f, 162f),
        new(-0.027f, -0.031f, 0.014f, 119f),
        new(-0.055f, 0.004f, 0.007f, 11f),
        new(0.012f, 0.004f, 0.008f, 111f),
        new(-0.014f, 0.007f, -0.009f, 103f),
        new(0.042f, 0.016f, -0.003f, 91f),
        new(-0.041f, 0.014f, -0.017f, -3f),
        new(0.022f, 0.063f, -0.020f, 65f),
        new(-0.058f, 0.106f, -0.034f, 36f),
        new(0.000f, 0.051f, -0.027f, 180f),
        new(0.059f, 0.063f, -0.034f, -12f),
        new(-0.023f, 0.028f, 0.047f, 111f),
        new(0.014f, 0.025f, 0.044f, 121f),
        new(-0.026f, 0.102f, -0.015f, 100f),
        new(0.028f, 0.078f, -0.002f, 36f),
        new(-0.005f, 0.069f, 0.018f, 1242f),
        new(-0.048f, 0.055f, 0.022f, 1314f),
        new(0.057f, 0.025f, 0.039f, 65f),
    };

    private static readonly float[] CalibrationPileScales =
    {
        1.210f, 1.270f, 1.290f, 1.080f, 1.050f, 1.000f, 1.080f, 1.000f,
        1.070f, 1.140f, 1.130f, 1.070f, 1.000f, 1.000f, 1.120f, 1.080f,
        1.110f, 1.160f, 1.130f, 1.110f, 1.100f, 1.100f, 1.000f, 1.150f, 1.100f,
    };

    private static readonly float[] CalibrationPileRotX =
    {
        30f, 43f, -8f, 0f, 34f, 20f, -4f, -7f,
        -3f, 41f, 12f, 12f, 12f, 31f, 24f, 49f,
        -27f, 35f, 0f, 2f, 6f, 22f, -8f, -7f, 15f,
    };

    private static readonly float[] CalibrationPileRotZ =
    {
        0f, 15f, -21f, -26f, 0f, 15f, 0f, 0f,
        20f, 12f, 15f, 22f, 25f, 0f, 24f, 22f,
        0f, 0f, 0f, 15f, 16f, 17f, 0f, -21f, 20f,
    };

    private static readonly HashSet<string> PinkappleFamilyPresetCodes = new(StringComparer.OrdinalIgnoreCase)
    {
    };

    /// <summary>
    /// Preset pile data, one row per pile: X, Y and Z offsets, with yaw degrees in W. The scale and
    /// rotation arrays below hold the values for the same pile index.
    /// </summary>
    private static readonly Vec4f[] PinkapplePileOffsets =
    {
        new(-0.068f, -0.018f, 0.067f, 7f),
        new(-0.026f, -0.012f, 0.063f, -54f),
        new(0.000f, -0.033f, 0.067f, 25f),
        new(0.040f, -0.035f, 0.060f, -113f),
        new(0.077f, -0.019f, 0.056f, 17f),
        new(-0.052f, 0.017f, 0.042f, 3f),
        new(0.021f, -0.028f, 0.036f, 180f),
        new(0.073f, -0.021f, 0.018f, 162f),
        new(-0.023f, -0.031f, 0.014f, 119f),
        new(-0.068f, 0.004f, 0.002f, 11f),
        new(0.033f, 0.004f, 0.008f, 111f),
        new(0.071f, 0.007f, -0.009f, 103f),
        new(-0.058f, 0.016f, -0.030f, 91f),
        new(-0.031f, 0.014f, -0.017f, -3f),
        new(0.025f, 0.116f, -0.051f, 86f),
        new(-0.041f, 0.128f, -0.050f, 43f),
        new(0.001f, 0.067f, -0.027f, 180f),
        new(0.057f, 0.063f, -0.034f, -12f),
        new(-0.020f, 0.028f, 0.047f, 111f),
        new(0.021f, 0.025f, 0.044f, 121f),
        new(-0.027f, 0.102f, -0.019f, 86f),
        new(0.033f, 0.078f, -0.002f, 36f),
        new(-0.003f, 0.069f, 0.018f, 100f),
        new(-0.047f, 0.055f, 0.022f, 84f),
        new(0.056f, 0.025f, 0.039f, 65f),
    };

    private static readonly float[] PinkapplePileScales =
    {
        1.000f, 1.000f, 0.910f, 1.069f, 1.050f, 1.000f, 1.080f, 1.000f,
        1.070f, 1.140f, 1.130f, 1.070f, 1.000f, 1.000f, 1.120f, 1.160f,
        1.110f, 1.160f, 1.130f, 1.110f, 1.100f, 1.100f, 1.000f, 1.150f, 1.100f,
    };

    private static readonly float[] PinkapplePileRotX =
    {
        30f, 43f, -8f, 0f, 34f, 20f, -4f, -7f,
        -3f, 41f, 12f, 12f, 12f, 31f, 24f, 49f,
        -27f, 35f, 0f, 2f, 6f, 22f, -8f, 1f, 15f,
    };

    private static readonly float[] PinkapplePileRotZ =
    {
        0f, 15f, -21f, -26f, 0f, 15f, 0f, 0f,
        20f, 12f, 15f, 22f, 25f, 0f, 24f, 34f,
        0f, 0f, 0f, 15f, 36f, 17f, 0f, -5f, 20f,
    };

    /// <summary>
    /// Shared identity offset (all zeros, scale 1). It is returned for piles without an authored
    /// entry and used for every generated pose, so it must never be mutated.
    /// </summary>
    private static readonly StallPileOffsetOverride NeutralPileOffset = new()
    {
        Scale = 1f,
    };

    /// <summary>
    /// Nullable because FromTreeAttributes and Initialize recreate it through EnsureInventory when
    /// it is missing.
    /// </summary>
    private InventoryGeneric? inventory;
    private MeshData? blockMesh;
    /// <summary>
    /// While true, the next tesselation rebuilds blockMesh; MarkVisualDirty sets it again.
    /// </summary>
    private bool meshesDirty = true;
    /// <summary>
    /// Block variant mesh cache, falling back to oak wood and granite rock. It is synced with the
    /// wood and rock choices stored in tree attributes.
    /// </summary>
    private readonly MellariaBlockVariantMeshCache blockVariantMesh = new(("wood", "oak"), ("rock", "granite"));
    /// <summary>
    /// Label state per compartment. slotLabelTextureSubIds uses 0 for "no atlas space held".
    /// slotLabelMeshRequested blocks duplicate atlas renders. slotLabelMeshRequestIds is bumped to
    /// make in-flight render callbacks drop their result.
    /// </summary>
    private readonly ItemStack?[] slotLabelStacks = new ItemStack?[MaxCompartments];
    private readonly int[] slotLabelColors = new int[MaxCompartments];
    private readonly int[] slotLabelTextureSubIds = new int[MaxCompartments];
    private readonly MeshData?[] slotLabelMeshes = new MeshData?[MaxCompartments];
    private readonly bool[] slotLabelMeshRequested = new bool[MaxCompartments];
    private readonly int[] slotLabelMeshRequestIds = new int[MaxCompartments];

    public BlockEntityProduceStall()
    {
        // Built eagerly so Inventory is never null before Initialize; the slot count covers the
        // largest (three-compartment) stall.
        inventory = new InventoryGeneric(InventorySlotCount, "producestall-0", null, null);
    }

    /// <summary>
    /// Swaps in a new API and drops all cached profiles, because they were resolved against the
    /// previous world. Priming again with the same instance does nothing.
    /// </summary>
    internal static void PrimeSharedApi(ICoreAPI api)
    {
        // Client and server sides of a single-player world prime it from their own threads.
        lock (AttributeDrivenAutoProfiles)
        {
            if (ReferenceEquals(sharedApi, api))
            {
                return;
            }

            sharedApi = api;
            AttributeDrivenAutoProfiles.Clear();
        }
    }

    /// <summary>
    /// True when the registry or the item's attributes give a profile for the stack's lowercase
    /// code. The result goes into the shared cache.
    /// </summary>
    internal static bool HasAutoPileProfile(ItemStack? stack)
        => TryGetStallAutoPileProfile(GetDebugItemCode(stack), out _);

    public override InventoryBase Inventory => inventory!;

    /// <summary>
    /// Inventory class name chosen from the block's compartment count.
    /// </summary>
    public override string InventoryClassName => IsThreeSlotStall() ? "producestall3" : "producestall2";

    public override string AttributeTransformCode => "onProduceStallTransform";

    /// <summary>
    /// Reports at most one item to the display base class, because the piles are laid out in
    /// OnTesselation rather than through base transformation matrices.
    /// </summary>
    public override int DisplayedItems => inventory == null || inventory.Empty ? 0 : ItemsPerVisualPile;


    /// <summary>
    /// EnsureInventory runs before base.Initialize so the base class finds an inventory.
    /// PrimeSharedApi runs before any static profile lookup needs a world.
    /// </summary>
    public override void Initialize(ICoreAPI api)
    {
        EnsureInventory();
        PrimeSharedApi(api);
        base.Initialize(api);
        // Hooks the perish-rate multiplier into the inventory after base initialisation.
        InventoryLifecycleHelper.AttachTransitionSpeed(inventory!, Inventory_OnAcquireTransitionSpeed);

        if (api.Side == EnumAppSide.Client)
        {
            // Label meshes are built per client, so any left over are dropped and rebuilt against
            // this client's atlas.
            ClearClientLabelMeshes();
        }

        meshesDirty = true;
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        if (Api?.Side == EnumAppSide.Client)
        {
            // Frees label atlas space and bumps request ids before the label stacks are replaced,
            // so pending renders for old labels free their textures instead of installing them.
            FreeAllLabelAtlasSpaces();
        }

        EnsureInventory();
        base.FromTreeAttributes(tree, worldAccessForResolve);
        blockVariantMesh.UpdateFromTreeAttributes(tree);
        // Label stacks that no longer resolve in this world are loaded as null.
        LoadLabelState(tree, worldAccessForResolve);
        // Resets mesh caches on both sides; only the client uses them. The next tesselation
        // requests fresh label renders.
        ClearClientLabelMeshes();
        meshesDirty = true;
        RedrawAfterReceivingTreeAttributes(worldAccessForResolve);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        blockVariantMesh.EnsureTreeAttributes(tree);
        // Writes label colour and stack for all three compartment indexes, whatever the stall
        // size.
        StoreLabelState(tree);
    }

    public override void OnBlockBroken(IPlayer? byPlayer = null)
    {
        if (inventory != null && Api?.Side == EnumAppSide.Server)
        {
            // Contents drop at the block centre, 0.35 up, and only on the server.
            DropContents(Pos.ToVec3d().Add(0.5, 0.35, 0.5));
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void OnBlockRemoved()
    {
        // Returns label textures to the block atlas when the block goes away, whether removed or
        // unloaded.
        FreeAllLabelAtlasSpaces();
        base.OnBlockRemoved();
    }

    public override void OnBlockUnloaded()
    {
        FreeAllLabelAtlasSpaces();
        base.OnBlockUnloaded();
    }

    /// <summary>
    /// Spawns only the slots of live compartments; a two-compartment stall drops slots 0 to 5.
    /// </summary>
    public override void DropContents(Vec3d atPos)
        => StorageTransferUtil.SpawnContentsAt(
            inventory,
            Api,
            atPos,
            0,
            GetActiveInventorySlotCount());

    /// <summary>
    /// Accepts a stack only when the compartment index is live, the stall block accepts the
    /// produce, and the compartment is empty or already holds an equal item (ignoring
    /// IgnoredStackAttributes). Its total count must also be below capacity: a full compartment,
    /// where the count equals capacity, refuses.
    /// </summary>
    public bool CanAcceptIntoStall(ItemStack stack, int slotIndex)
    {
        if (Api == null || stack == null)
        {
            return false;
        }

        if (!IsValidCompartmentIndex(slotIndex))
        {
            return false;
        }

        if (!BlockProduceStall.FitsProduceForStall(Api.World, stack))
        {
            return false;
        }

        ItemStack? representative = GetRepresentativeStack(slotIndex);
        if (representative != null && !representative.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes))
        {
            return false;
        }

        // Capacity is derived from the incoming item's max stack size, or 64 when it has no
        // collectible; Max(1, …) keeps a zero size from giving zero capacity.
        int stackUnit = Math.Max(1, stack.Collectible?.MaxStackSize ?? 64);
        return GetCompartmentTotalCount(slotIndex) < GetCompartmentCapacity(stackUnit);
    }

    /// <summary>
    /// Moves up to quantity items from sourceSlot into the compartment's three slots, with the
    /// compartment capacity and current total passed to the transfer helper. It returns false when
    /// nothing moved.
    /// </summary>
    public bool TryPut(ItemSlot sourceSlot, int slotIndex, int quantity)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        if (!IsValidCompartmentIndex(slotIndex))
        {
            return false;
        }

        if (sourceSlot.Empty || sourceSlot.Itemstack == null)
        {
            return false;
        }

        if (quantity <= 0 || !CanAcceptIntoStall(sourceSlot.Itemstack, slotIndex))
        {
            return false;
        }

        ItemStack putStack = sourceSlot.Itemstack;
        // A label survives a refill with the same item but is cleared when a different item goes
        // into an empty compartment, so the chalk never names the wrong produce.
        if (GetRepresentativeStack(slotIndex) == null
            && slotLabelStacks[slotIndex] != null
            && !putStack.Equals(Api.World, slotLabelStacks[slotIndex], GlobalConstants.IgnoredStackAttributes))
        {
            ClearLabel(slotIndex);
        }

        int maxPerSlot = Math.Max(1, putStack.Collectible?.MaxStackSize ?? 64);
        int maxInCompartment = GetCompartmentCapacity(maxPerSlot);
        int compartmentFirstSlot = GetCompartmentFirstSlot(slotIndex);
        int totalMoved = StorageTransferUtil.TryPutIntoInventory(
            Api.World,
            sourceSlot,
            StorageTransferUtil.Slots(inventory, compartmentFirstSlot, SlotsPerCompartment, false),
            StorageTransferUtil.Slots(inventory, compartmentFirstSlot, SlotsPerCompartment, false),
            quantity,
            maxInCompartment,
            GetCompartmentTotalCount(slotIndex));

        if (totalMoved <= 0)
        {
            return false;
        }

        // Evens out perish timers across the compartment's stacks after new items merge in.
        NormalizeCompartmentPerishState(slotIndex);
        MarkVisualDirty();
        return true;
    }

    /// <summary>
    /// Needs a pigment item. On an empty compartment it erases an existing label, or does nothing
    /// when there is none. On a filled compartment it stores a copy of the contents as the label.
    /// Redrawing an identical label in the same colour only plays the sound.
    /// </summary>
    public bool TryDrawSlotLabel(IPlayer byPlayer, BlockSelection blockSel, int slotIndex, ItemStack? pigmentStack)
    {
        if (Api == null || !IsValidCompartmentIndex(slotIndex))
        {
            return false;
        }

        if (!TryGetPigmentLabelColor(pigmentStack, out int labelColor))
        {
            return false;
        }

        ItemStack? representative = GetRepresentativeStack(slotIndex);

        if (representative == null)
        {
            if (slotLabelStacks[slotIndex] == null)
            {
                return false;
            }

            ClearLabel(slotIndex);
            PlayChalkDrawSound(byPlayer, blockSel);
            MarkVisualDirty();
            return true;
        }

        ItemStack labelStack = representative.Clone();
        // The stored label copy drops temperature and perish state, so it does not carry the
        // contents' changing data.
        labelStack.Attributes.RemoveAttribute("temperature");
        labelStack.Attributes.RemoveAttribute("transitionstate");
        ItemStack? existingLabelStack = slotLabelStacks[slotIndex];

        if (existingLabelStack != null
            && slotLabelColors[slotIndex] == labelColor
            && existingLabelStack.Equals(Api.World, labelStack, GlobalConstants.IgnoredStackAttributes))
        {
            PlayChalkDrawSound(byPlayer, blockSel);
            return true;
        }

        // The old atlas texture is freed and the mesh cleared; the next tesselation requests a new
        // render for the new stack and colour.
        FreeLabelAtlasSpace(slotIndex);
        slotLabelColors[slotIndex] = labelColor;
        slotLabelStacks[slotIndex] = labelStack;
        slotLabelMeshes[slotIndex] = null;
        slotLabelMeshRequested[slotIndex] = false;

        PlayChalkDrawSound(byPlayer, blockSel);
        MarkVisualDirty();
        return true;
    }

    /// <summary>
    /// Plays the chalk sound at the exact hit point. InternalY and the dimension keep the sound in
    /// the right dimension.
    /// </summary>
    private static void PlayChalkDrawSound(IPlayer byPlayer, BlockSelection blockSel)
    {
        double x = blockSel.Position.X + blockSel.HitPosition.X;
        double y = blockSel.Position.InternalY + blockSel.HitPosition.Y;
        double z = blockSel.Position.Z + blockSel.HitPosition.Z;
        byPlayer.Entity.World.PlaySoundAt(BlockEntityCrate.ChalkDraw, x, y, z, blockSel.Position.dimension);
    }

    public bool IsCompartmentEmpty(int slotIndex) => GetRepresentativeStack(slotIndex) == null;

    /// <summary>
    /// Takes from the compartment's slots in the order the helper's reverse flag sets. Any overflow
    /// is handled by the helper at block centre, 0.35 up.
    /// </summary>
    public bool TryTake(IPlayer byPlayer, int slotIndex, int quantity)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        if (!IsValidCompartmentIndex(slotIndex) || quantity <= 0)
        {
            return false;
        }

        int compartmentFirstSlot = GetCompartmentFirstSlot(slotIndex);
        if (!StorageTransferUtil.TryTakeFromInventory(
            Api,
            Pos,
            byPlayer,
            StorageTransferUtil.Slots(inventory, compartmentFirstSlot, SlotsPerCompartment, true),
            quantity,
            new Vec3d(0.5, 0.35, 0.5)))
        {
            return false;
        }

        MarkVisualDirty();
        return true;
    }

    /// <summary>
    /// Scans the compartment from its last slot to its first and returns the max stack size of the
    /// first filled slot found. It returns 1 for an invalid index or an empty compartment.
    /// </summary>
    public int GetTakeStackSize(int slotIndex)
    {
        if (inventory == null || !IsValidCompartmentIndex(slotIndex))
        {
            return 1;
        }

        int compartmentFirstSlot = GetCompartmentFirstSlot(slotIndex);
        for (int i = SlotsPerCompartment - 1; i >= 0; i--)
        {
            ItemSlot slot = inventory[compartmentFirstSlot + i];
            if (!slot.Empty && slot.Itemstack != null)
            {
                return Math.Max(1, slot.Itemstack.Collectible?.MaxStackSize ?? 64);
            }
        }

        return 1;
    }

    /// <summary>
    /// Hovering a compartment box or its label box shows that compartment's count and freshness.
    /// Otherwise one line is written per filled compartment.
    /// </summary>
    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        if (TryGetHoveredCompartmentIndex(forPlayer, out int slotIndex))
        {
            AppendCompartmentInfo(sb, slotIndex);
            AppendPerishRateInfo(sb);
            return;
        }

        int stallSlotCount = GetStallSlotCount();
        for (int i = 0; i < stallSlotCount; i++)
        {
            ItemStack? representative = GetRepresentativeStack(i);
            if (representative == null)
            {
                continue;
            }

            sb.AppendLine($"{GetCompartmentTotalCount(i)}x {representative.GetName()}");
        }

        // "Empty" is written only when the builder is still empty, so text already present from a
        // caller suppresses it.
        if (sb.Length == 0)
        {
            sb.AppendLine(Lang.Get("Empty"));
        }

        AppendPerishRateInfo(sb);
    }

    /// <summary>
    /// Returns true on every path, so the tesselator does not add the block's default mesh; this
    /// method adds its own block mesh.
    /// </summary>
    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
    {
        if (Api?.Side != EnumAppSide.Client)
        {
            return true;
        }

        if (Api is not ICoreClientAPI capi || Block == null || inventory == null)
        {
            return true;
        }

        // Resolves stored stacks before any mesh is built from them.
        inventory.ResolveBlocksOrItems();
        if (meshesDirty || blockMesh == null)
        {
            // meshesDirty is passed through so the variant cache rebuilds the mesh instead of
            // reusing it.
            blockMesh = blockVariantMesh.GetOrCreateBlockMesh(capi, Block, Pos, meshesDirty);
            meshesDirty = false;
        }

        if (blockMesh != null)
        {
            Vec3f facingOffset = GetFacingBlockMeshOffset();
            // Skips the translation matrix when the facing offset is effectively zero.
            if (Math.Abs(facingOffset.X) > 0.0001f || Math.Abs(facingOffset.Y) > 0.0001f || Math.Abs(facingOffset.Z) > 0.0001f)
            {
                mesher.AddMeshData(blockMesh, new Matrixf().Translate(facingOffset.X, facingOffset.Y, facingOffset.Z).Values);
            }
            else
            {
                mesher.AddMeshData(blockMesh);
            }
        }

        // An exception while building piles or labels stops the remaining compartments, but the
        // block mesh already added stays and a warning is logged.
        try
        {
            int stallSlotCount = GetStallSlotCount();
            for (int slotIndex = 0; slotIndex < stallSlotCount; slotIndex++)
            {
                AddCompartmentPileMeshes(mesher, slotIndex);
                AddCompartmentLabelMesh(mesher, slotIndex);
            }
        }
        catch (Exception ex)
        {
            Api.World.Logger.Warning("Produce stall mesh skipped: {0}", ex.Message);
        }

        return true;
    }

    /// <summary>
    /// No base-class transforms, because AddCompartmentPileMeshes places every pile itself.
    /// </summary>
    protected override float[][] genTransformationMatrices() => Array.Empty<float[]>();

    /// <summary>
    /// Builds one compartment's pile. It picks the shape class, base scale and whole-pile
    /// placement, then either places authored per-pile offsets or generates an organic pile, adding
    /// debug edits per pile. Each pile is a copy of the item mesh anchored on the compartment's
    /// sloped tray surface.
    /// </summary>
    private void AddCompartmentPileMeshes(ITerrainMeshPool mesher, int slotIndex)
    {
        // The first filled slot stands for the compartment; the count is summed over all three
        // slots.
        ItemSlot? representativeSlot = GetRepresentativeSlot(slotIndex);
        ItemStack? representativeStack = representativeSlot?.Itemstack;
        if (representativeSlot == null || representativeStack == null) return;

        StallAutoPileProfileOverride? autoProfile = GetStallAutoPileProfileOverride(representativeStack);
        int actualCount = GetCompartmentTotalCount(slotIndex);
        int visibleCount = GetVisiblePileCount(representativeStack, actualCount, autoProfile);
        if (visibleCount <= 0) return;

        // The mesh cache index is the compartment's first inventory slot.
        MeshData? representativeMesh = getOrCreateMesh(representativeSlot, GetCompartmentFirstSlot(slotIndex));
        if (representativeMesh == null) return;

        ClutterDebugProfile profile = GetDebugProfile();
        string itemCode = GetDebugItemCode(representativeStack)!;
        // Manual per-pile edits only apply when the debug editor also holds an editable override
        // for this item.
        bool hasEditOverride = ClutterDebugState.IsEditableOverride(profile, itemCode);
        bool hasManualPileEdits = hasEditOverride && ClutterDebugState.HasManualPileEdits(profile, itemCode);
        // True when there is no profile or the profile is not authored; such items take the
        // registry and universal transforms and auto-layout targets.
        bool useAutoFallback = UsesAutoLayoutFallback(autoProfile);
        DisplayMeshBounds measuredBounds = DisplayMeshLayout.Measure(representativeMesh);
        // The cached mesh is cloned before the display transform is applied, so the cache stays
        // untransformed. Bounds are measured both before and after the transform.
        MeshData autoLayoutMesh = representativeMesh.Clone();
        ApplyProduceStallDisplayTransform(representativeStack, autoLayoutMesh, useAutoFallback);
        DisplayMeshBounds autoLayoutBounds = DisplayMeshLayout.Measure(autoLayoutMesh);
        DisplayMeshBounds baseBounds = GetAlignmentBounds(representativeStack, autoLayoutBounds, useAutoFallback);
        // The auto layout measures the transformed mesh on the fallback path and the raw mesh for
        // authored profiles.
        DisplayMeshBounds autoLayoutSourceBounds = useAutoFallback ? autoLayoutBounds : measuredBounds;

        // Shape class precedence: a debug override first, then the profile's autoClassOverride,
        // then the resolver's own classification.
        DisplayItemAutoLayout autoLayout = ClutterDebugState.TryGetItemShapeClassOverride(profile, itemCode, out DisplayItemShapeClass overriddenShapeClass)
            ? DisplayItemAutoLayoutResolver.ResolveAsShapeClass(overriddenShapeClass, autoLayoutSourceBounds, MaxConfiguredBaseScale)
            : autoProfile?.AutoClassOverride is DisplayItemShapeClass profileShapeClass
            ? DisplayItemAutoLayoutResolver.ResolveAsShapeClass(profileShapeClass, autoLayoutSourceBounds, MaxConfiguredBaseScale)
            : DisplayItemAutoLayoutResolver.Resolve(
                representativeStack,
                autoLayoutSourceBounds,
                MaxConfiguredBaseScale,
                sharedApi,
                DebugProfile.Key);
        // Strict or LongSplit profiles ignore the debug per-class scale, separation and whole-pile
        // deltas, taking authored numbers literally.
        bool useAuthoredLayout = UsesStrictLongSplitLayout(autoProfile);
        ClutterDebugState.RecordResolvedClass(profile, itemCode, autoLayout.ShapeClass);
        float classExtraScaleMultiplier = useAuthoredLayout
            ? 1f
            : ClutterDebugState.GetClassExtraScaleMultiplier(profile, autoLayout.ShapeClass);
        float classExtraSeparationMultiplier = useAuthoredLayout
            ? 1f
            : ClutterDebugState.GetClassExtraSeparationMultiplier(profile, autoLayout.ShapeClass);
        float baseScale = GetBaseScale(
            representativeStack,
            autoLayoutSourceBounds,
            autoProfile,
            hasEditOverride,
            autoLayout,
            skipLegacyFallbackScale: useAuthoredLayout)
            * classExtraScaleMultiplier;
        // Same computation without the configured multiplier; organic generation receives it as
        // the neutral shape-class scale.
        float fallbackBaseScale = GetBaseScale(
            representativeStack,
            autoLayoutSourceBounds,
            autoProfile,
            hasEditOverride,
            autoLayout,
            includeConfiguredScale: false,
            skipLegacyFallbackScale: useAuthoredLayout);
        // Pile anchor: the centre of the north-space slot box in X and Z, on its floor plus the
        // inset, moved by the facing shift.
        Cuboidf slotBox = GetSlotBox(slotIndex);
        float anchorX = (slotBox.X1 + slotBox.X2) * 0.5f;
        float floorY = slotBox.Y1 + FloorInset;
        float anchorZ = (slotBox.Z1 + slotBox.Z2) * 0.5f;
        Vec3f facingSlotShift = GetFacingSlotShift();
        ProduceStallAutoPileSlotAdjustment autoSlotAdjustment = GetAutoPileSlotAdjustment(IsThreeSlotStall(), slotIndex);
        anchorX += facingSlotShift.X;
        floorY += facingSlotShift.Y;
        anchorZ += facingSlotShift.Z;
        float blockYRotation = BlockBoxUtil.GetFacingYRotationDeg(Block);
        // Each whole-pile value comes from the debug edit override when present, else from the
        // profile, else from the default. Pitch and Y defaults come from the shared debug statics.
        float wholePileYOffset = hasEditOverride ? ClutterDebugState.GetWholePileYOffset(profile, itemCode) : autoProfile?.WholePileYOffset ?? GetAutoPileYOffsetForDebug();
        float surfacePitchDeg = hasEditOverride ? ClutterDebugState.GetSurfacePitchDeg(profile, itemCode) : autoProfile?.SurfacePitchDeg ?? GetAutoPileTrayPitchDegForDebug();
        float wholePileXOffset = hasEditOverride ? ClutterDebugState.GetWholePileXOffset(profile, itemCode) : autoProfile?.WholePileXOffset ?? DefaultAutoPileXOffset;
        float wholePileZOffset = hasEditOverride ? ClutterDebugState.GetWholePileZOffset(profile, itemCode) : autoProfile?.WholePileZOffset ?? DefaultAutoPileZOffset;
        float wholePileRotationX = hasEditOverride ? ClutterDebugState.GetWholePileRotationX(profile, itemCode) : autoProfile?.WholePileRotX ?? DefaultAutoPileRotX;
        float wholePileRotationY = hasEditOverride ? ClutterDebugState.GetWholePileRotationY(profile, itemCode) : autoProfile?.WholePileRotY ?? DefaultAutoPileRotY;
        float wholePileRotationZ = hasEditOverride ? ClutterDebugState.GetWholePileRotationZ(profile, itemCode) : autoProfile?.WholePileRotZ ?? DefaultAutoPileRotZ;
        if (!useAuthoredLayout)
        {
            // The debug editor's per-shape-class deltas are added on top, except for strict
            // layouts.
            wholePileYOffset += ClutterDebugState.GetClassWholePileYOffset(profile, autoLayout.ShapeClass);
            surfacePitchDeg += ClutterDebugState.GetClassSurfacePitchDeg(profile, autoLayout.ShapeClass);
            wholePileXOffset += ClutterDebugState.GetClassWholePileXOffset(profile, autoLayout.ShapeClass);
            wholePileZOffset += ClutterDebugState.GetClassWholePileZOffset(profile, autoLayout.ShapeClass);
            wholePileRotationX += ClutterDebugState.GetClassWholePileRotationX(profile, autoLayout.ShapeClass);
            wholePileRotationY += ClutterDebugState.GetClassWholePileRotationY(profile, autoLayout.ShapeClass);
            wholePileRotationZ += ClutterDebugState.GetClassWholePileRotationZ(profile, autoLayout.ShapeClass);
        }
        // Per-compartment tweaks are always added last, even for strict layouts.
        wholePileXOffset += autoSlotAdjustment.XOffset;
        wholePileYOffset += autoSlotAdjustment.YOffset;
        wholePileZOffset += autoSlotAdjustment.ZOffset;
        wholePileRotationX += autoSlotAdjustment.RotX;
        wholePileRotationY += autoSlotAdjustment.RotY;
        wholePileRotationZ += autoSlotAdjustment.RotZ;

        // Authored offsets are used only when manual edits exist or the profile has enough entries
        // for every visible pile. Ten authored offsets with twelve visible piles fall through to
        // organic generation.
        bool useAuthoredOffsets = IsAuthoredLayout(autoProfile)
            && (hasManualPileEdits || visibleCount <= (autoProfile?.PileOffsets?.Length ?? 0));
        // Delta and hybrid profiles, or a blank mode with customProfilesDisabled, pre-generate
        // organic poses for piles whose authored entry is neutral.
        bool useNeutralAutoFallback = !useAuthoredLayout && ShouldUseNeutralAutoFallback(autoProfile);
        if (useAuthoredOffsets)
        {
            // Authored spread is BasePileSpreadScale (1 for strict), times the profile, debug and
            // per-class separation factors.
            float effectiveSeparationMultiplier = GetConfiguredSeparationMultiplier(
                representativeStack,
                autoProfile,
                hasEditOverride,
                strictLiteralOffsets: useAuthoredLayout) * classExtraSeparationMultiplier;
            float trailingPileProgress = GetTrailingPileProgress(actualCount);
            DisplayPilePose[]? fallbackPilePoses = null;
            if (useNeutralAutoFallback)
            {
                // Divided by BasePileSpreadScale to match the plain generated path, so fallback
                // poses are spread like a pile with no profile.
                float neutralSeparationMultiplier = GetConfiguredSeparationMultiplier(
                    representativeStack,
                    autoProfile,
                    hasEditOverride,
                    strictLiteralOffsets: useAuthoredLayout) * classExtraSeparationMultiplier / BasePileSpreadScale;
                fallbackPilePoses = DisplayPileLayout.GenerateOrganicPile(
                    sourceBox: slotBox,
                    bounds: baseBounds,
                    itemKey: itemCode,
                    itemCount: visibleCount,
                    actualCount: actualCount,
                    itemsPerVisualPile: ItemsPerVisualPile,
                    uniformBaseScale: baseScale,
                    trayInsetX: (autoProfile?.FillWidth ?? DefaultAutoPileFillWidth) * autoSlotAdjustment.FillWidthMultiplier,
                    trayInsetZ: (autoProfile?.FillDepth ?? DefaultAutoPileFillDepth) * autoSlotAdjustment.FillDepthMultiplier,
                    separationMultiplier: neutralSeparationMultiplier * (autoProfile?.SpreadMultiplier ?? (useAutoFallback ? autoLayout.SpreadMultiplier : 1f)),
                    baseRise: autoProfile?.BaseRise ?? 0f,
                    stackRise: autoProfile?.StackRise ?? 0.0025f,
                    centerAnchoredOffsets: true,
                    neutralShapeClassScale: fallbackBaseScale,
                    forceUpsideDown: autoLayout.ShapeClass == DisplayItemShapeClass.Long);
            }

            // Indexes past the authored array get NeutralPileOffset. When a pile's authored entry
            // and its manual edit are both neutral and a fallback pose exists, the generated pose
            // is used instead.
            for (int pileIndex = 0; pileIndex < visibleCount; pileIndex++)
            {
                StallPileOffsetOverride pileOffset = GetAutoPileOffset(autoProfile, pileIndex);
                Vec4f adjustment = hasManualPileEdits ? ClutterDebugState.GetPileOffset(profile, itemCode, pileIndex) : new Vec4f();
                float adjustmentScale = hasManualPileEdits ? ClutterDebugState.GetPileScale(profile, itemCode, pileIndex) : 1f;
                float adjustmentRotX = hasManualPileEdits ? ClutterDebugState.GetPileRotationX(profile, itemCode, pileIndex) : 0f;
                float adjustmentRotZ = hasManualPileEdits ? ClutterDebugState.GetPileRotationZ(profile, itemCode, pileIndex) : 0f;
                if (useNeutralAutoFallback
                    && fallbackPilePoses is not null
                    && pileIndex < fallbackPilePoses.Length
                    && IsNeutralPileOffset(pileOffset)
                    && IsNeutralPileAdjustment(adjustment, adjustmentScale, adjustmentRotX, adjustmentRotZ))
                {
                    // Long items lose all rotations and flat items keep only yaw; the fallback
                    // pose otherwise passes through with its own scale.
                    DisplayPilePose fallbackOffset = GetRenderableAutoPose(fallbackPilePoses[pileIndex], autoLayout.ShapeClass);
                    float sourceOffsetZ = fallbackOffset.OffsetZ;
                    float localZOffset = sourceOffsetZ + wholePileZOffset;
                    DisplayMeshLayout.AddAnchoredMeshOnSurface(
                        mesher,
                        sourceMesh: autoLayoutMesh,
                        bounds: baseBounds,
                        blockYRotation: blockYRotation,
                        anchorX: anchorX,
                        floorY: floorY,
                        anchorZ: anchorZ,
                        localXOffset: fallbackOffset.OffsetX + wholePileXOffset,
                        localYOffset: FloorInset + fallbackOffset.OffsetY + wholePileYOffset + GetSurfaceSlopeYOffset(localZOffset, surfacePitchDeg),
                        localZOffset: localZOffset,
                        surfacePitchDeg: surfacePitchDeg,
                        yawDeg: fallbackOffset.YawDeg + wholePileRotationY,
                        pitchDeg: fallbackOffset.PitchDeg + wholePileRotationX,
                        rollDeg: fallbackOffset.RollDeg + wholePileRotationZ,
                        scale: fallbackOffset.Scale);
                    continue;
                }
                // Only the last pile gets the trailing progress; with one item per pile it is
                // always 1.
                float progress = pileIndex == visibleCount - 1 ? trailingPileProgress : 1f;

                // Items in the trailing pile shrink with its fill: progress 1 gives a factor of
                // 0.74 + 0.26 = 1, and progress 0.5 would give 0.87. This is multiplied by the
                // base, authored and debug scales.
                float itemScale = baseScale * (0.74f + 0.26f * progress) * pileOffset.Scale * adjustmentScale;
                // Although named Z, this feeds the Y offset: each later pile sits 0.004 higher, so
                // pile 5 at progress 1 adds 0.012 + 0.02 = 0.032.
                float originalZOffset = FloorInset * progress + 0.004f * pileIndex;
                // Separation scales the authored X and Z offsets but not Y, so spreading a pile
                // does not lift it.
                float localXOffset = (pileOffset.X + adjustment.X) * effectiveSeparationMultiplier;
                float localZOffsetUnsloped = (pileOffset.Z + adjustment.Z) * effectiveSeparationMultiplier;
                DisplayMeshLayout.AddAnchoredMeshOnSurface(
                    mesher,
                    sourceMesh: autoLayoutMesh,
                    bounds: baseBounds,
                    blockYRotation: blockYRotation,
                    anchorX: anchorX,
                    floorY: floorY,
                    anchorZ: anchorZ,
                    localXOffset: localXOffset + wholePileXOffset,
                    localYOffset: FloorInset + pileOffset.Y + adjustment.Y + originalZOffset + wholePileYOffset + GetSurfaceSlopeYOffset(localZOffsetUnsloped + wholePileZOffset, surfacePitchDeg),
                    localZOffset: localZOffsetUnsloped + wholePileZOffset,
                    surfacePitchDeg: surfacePitchDeg,
                    yawDeg: pileOffset.RotY + adjustment.W + wholePileRotationY,
                    pitchDeg: pileOffset.RotX + adjustmentRotX + wholePileRotationX,
                    rollDeg: pileOffset.RotZ + adjustmentRotZ + wholePileRotationZ,
                    scale: itemScale);
            }

            return;
        }

        // Generated path: the spread is divided by BasePileSpreadScale, and the profile's spread
        // multiplier, or else the layout's own, is applied. Long items are generated upside down.
        float separationMultiplier = GetConfiguredSeparationMultiplier(representativeStack, autoProfile, hasEditOverride, strictLiteralOffsets: useAuthoredLayout) * classExtraSeparationMultiplier / BasePileSpreadScale;
        DisplayPilePose[] generatedPilePoses = DisplayPileLayout.GenerateOrganicPile(
            sourceBox: slotBox,
            bounds: baseBounds,
            itemKey: itemCode,
            itemCount: visibleCount,
            actualCount: actualCount,
            itemsPerVisualPile: ItemsPerVisualPile,
            uniformBaseScale: baseScale,
            trayInsetX: (autoProfile?.FillWidth ?? DefaultAutoPileFillWidth) * autoSlotAdjustment.FillWidthMultiplier,
            trayInsetZ: (autoProfile?.FillDepth ?? DefaultAutoPileFillDepth) * autoSlotAdjustment.FillDepthMultiplier,
            separationMultiplier: separationMultiplier * (autoProfile?.SpreadMultiplier ?? (useAutoFallback ? autoLayout.SpreadMultiplier : 1f)),
            baseRise: autoProfile?.BaseRise ?? 0f,
            stackRise: autoProfile?.StackRise ?? 0.0025f,
            centerAnchoredOffsets: true,
            neutralShapeClassScale: fallbackBaseScale,
            forceUpsideDown: autoLayout.ShapeClass == DisplayItemShapeClass.Long);

        // pileOffset is always neutral here, so only manual debug edits and whole-pile values move
        // the generated poses.
        for (int pileIndex = 0; pileIndex < generatedPilePoses.Length; pileIndex++)
        {
            DisplayPilePose renderablePilePose = GetRenderableAutoPose(generatedPilePoses[pileIndex], autoLayout.ShapeClass);
            StallPileOffsetOverride pileOffset = NeutralPileOffset;
            Vec4f adjustment = hasManualPileEdits ? ClutterDebugState.GetPileOffset(profile, itemCode, pileIndex) : new Vec4f();
            float adjustmentScale = hasManualPileEdits ? ClutterDebugState.GetPileScale(profile, itemCode, pileIndex) : 1f;
            float adjustmentRotX = hasManualPileEdits ? ClutterDebugState.GetPileRotationX(profile, itemCode, pileIndex) : 0f;
            float adjustmentRotZ = hasManualPileEdits ? ClutterDebugState.GetPileRotationZ(profile, itemCode, pileIndex) : 0f;
            float sourceOffsetZ = renderablePilePose.OffsetZ + pileOffset.Z + adjustment.Z;
            float localZOffset = sourceOffsetZ + wholePileZOffset;
            DisplayMeshLayout.AddAnchoredMeshOnSurface(
                mesher,
                sourceMesh: autoLayoutMesh,
                bounds: baseBounds,
                blockYRotation: blockYRotation,
                anchorX: anchorX,
                floorY: floorY,
                anchorZ: anchorZ,
                localXOffset: renderablePilePose.OffsetX + pileOffset.X + adjustment.X + wholePileXOffset,
                localYOffset: FloorInset + renderablePilePose.OffsetY + pileOffset.Y + adjustment.Y + wholePileYOffset + GetSurfaceSlopeYOffset(localZOffset, surfacePitchDeg),
                localZOffset: localZOffset,
                surfacePitchDeg: surfacePitchDeg,
                yawDeg: renderablePilePose.YawDeg + pileOffset.RotY + adjustment.W + wholePileRotationY,
                pitchDeg: renderablePilePose.PitchDeg + pileOffset.RotX + adjustmentRotX + wholePileRotationX,
                rollDeg: renderablePilePose.RollDeg + pileOffset.RotZ + adjustmentRotZ + wholePileRotationZ,
                scale: renderablePilePose.Scale * pileOffset.Scale * adjustmentScale);
        }
    }

    /// <summary>
    /// Strips rotation by shape class: Long keeps none and Flat keeps yaw only, so these lie level
    /// on the tray.
    /// </summary>
    private static DisplayPilePose GetRenderableAutoPose(DisplayPilePose pose, DisplayItemShapeClass shapeClass)
        => shapeClass switch
        {
            DisplayItemShapeClass.Long => new DisplayPilePose(pose.OffsetX, pose.OffsetY, pose.OffsetZ, 0f, 0f, 0f, pose.Scale),
            DisplayItemShapeClass.Flat => new DisplayPilePose(pose.OffsetX, pose.OffsetY, pose.OffsetZ, pose.YawDeg, 0f, 0f, pose.Scale),
            _ => pose,
        };

    /// <summary>
    /// Places the label quad on the front face of the compartment's label box. The label appears
    /// only after its atlas render has finished, so it can be missing for a frame or more.
    /// </summary>
    private void AddCompartmentLabelMesh(ITerrainMeshPool mesher, int slotIndex)
    {
        if (Api is not ICoreClientAPI capi)
        {
            return;
        }

        if (slotIndex < 0 || slotIndex >= MaxCompartments)
        {
            return;
        }

        if (slotLabelStacks[slotIndex] == null)
        {
            return;
        }

        MeshData? labelMesh = GetOrCreateLabelMesh(capi, slotIndex);
        if (labelMesh == null)
        {
            return;
        }

        Cuboidf labelBox = GetLabelBox(slotIndex);
        float anchorX = (labelBox.X1 + labelBox.X2) * 0.5f;
        float anchorY = (labelBox.Y1 + labelBox.Y2) * 0.5f;
        float bisectZ = labelBox.Z2 + LabelSurfaceOffset;
        Vec3f facingSlotShift = GetFacingSlotShift();
        anchorX += facingSlotShift.X;
        anchorY += facingSlotShift.Y;
        bisectZ += facingSlotShift.Z;

        // The unit label shape is scaled to 78% of the box, with a floor of 0.01; a 0.3 wide box
        // gives 0.234.
        float width = Math.Max((labelBox.X2 - labelBox.X1) * LabelInsetScale, 0.01f);
        float height = Math.Max((labelBox.Y2 - labelBox.Y1) * LabelInsetScale, 0.01f);
        float blockYRotation = BlockBoxUtil.GetFacingYRotationDeg(Block);
        // Rotates about the block centre for facing, moves to the label anchor, scales, then
        // shifts by -0.5 so the unit shape is centred on the anchor.
        mesher.AddMeshData(
            labelMesh,
            new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(blockYRotation)
                .Translate(anchorX - 0.5f, anchorY, bisectZ - 0.5f)
                .Scale(width, height, 1f)
                .Translate(-0.5f, -0.5f, 0f)
                .Values);
    }

    /// <summary>
    /// Returns the cached label mesh, or starts an atlas render and returns null; the render
    /// callback later marks the block dirty so a later tesselation picks the mesh up.
    /// </summary>
    private MeshData? GetOrCreateLabelMesh(ICoreClientAPI capi, int slotIndex)
    {
        if (slotLabelStacks[slotIndex] == null)
        {
            return null;
        }

        if (slotLabelMeshes[slotIndex] != null)
        {
            return slotLabelMeshes[slotIndex];
        }

        RequestLabelMesh(capi, slotIndex);
        return null;
    }

    /// <summary>
    /// Renders the label stack into the block atlas once per pending request. The callback checks
    /// the request id and the current label, so a render that finishes after a change or unload
    /// frees its texture instead of replacing the label.
    /// </summary>
    private void RequestLabelMesh(ICoreClientAPI capi, int slotIndex)
    {
        if (slotLabelMeshRequested[slotIndex])
        {
            return;
        }

        ItemStack? labelStack = slotLabelStacks[slotIndex];
        if (labelStack == null)
        {
            return;
        }

        slotLabelMeshRequested[slotIndex] = true;
        // Each request takes a new id. FreeAllLabelAtlasSpaces bumps the same counter, which is
        // how unload and tree reloads invalidate in-flight renders.
        int requestId = ++slotLabelMeshRequestIds[slotIndex];
        int storedLabelColor = slotLabelColors[slotIndex];
        ItemStack requestedStack = labelStack.Clone();
        // The stored pigment colour is mixed with white at 0.65 before tinting the item render.
        int pigmentTintedLabelColor = ColorUtil.ColorOverlay(storedLabelColor, ColorUtil.WhiteArgb, LabelPigmentWhiteBlend);
        capi.Render.RenderItemStackToAtlas(
            labelStack,
            capi.BlockTextureAtlas,
            LabelTextureSize,
            texSubId =>
            {
                if (requestId != slotLabelMeshRequestIds[slotIndex])
                {
                    capi.BlockTextureAtlas.FreeTextureSpace(texSubId);
                    return;
                }

                ItemStack? currentStack = slotLabelStacks[slotIndex];
                // The label was cleared, recoloured or swapped since the request, so the texture
                // is discarded and a new request is allowed.
                if (currentStack == null || slotLabelColors[slotIndex] != storedLabelColor || !currentStack.Equals(capi.World, requestedStack, GlobalConstants.IgnoredStackAttributes))
                {
                    slotLabelMeshRequested[slotIndex] = false;
                    capi.BlockTextureAtlas.FreeTextureSpace(texSubId);
                    return;
                }

                // Frees any previous label texture for this compartment before recording the new
                // sub-id.
                FreeLabelTextureSubId(capi, slotIndex);
                slotLabelTextureSubIds[slotIndex] = texSubId;
                slotLabelMeshes[slotIndex] = BuildLabelMesh(capi, texSubId);
                slotLabelMeshRequested[slotIndex] = false;
                // The redraw is queued on the main thread rather than done in the callback.
                capi.Event.EnqueueMainThreadTask(() => MarkVisualDirty(), "producestall-label-dirty");
            },
            pigmentTintedLabelColor,
            LabelTextureSepiaLevel,
            LabelTextureScale);
    }

    /// <summary>
    /// Tesselates the label shape with every face mapped to the single rendered atlas position. All
    /// render passes are set to BlendNoCull so the label shows from both sides and blends. Any
    /// failure is logged and yields no mesh.
    /// </summary>
    private MeshData? BuildLabelMesh(ICoreClientAPI capi, int textureSubId)
    {
        try
        {
            Shape? labelShape = Shape.TryGet(capi, ChalkLabelShapePath.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json"));
            if (labelShape == null)
            {
                return null;
            }

            TextureAtlasPosition labelAtlasPosition = capi.BlockTextureAtlas.Positions[textureSubId];
            ITexPositionSource textureSource = new FixedTextureSource(capi.BlockTextureAtlas.Size, labelAtlasPosition);
            capi.Tesselator.TesselateShape("producestall-label", labelShape, out MeshData labelMesh, textureSource);
            if (labelMesh.RenderPassesAndExtraBits != null)
            {
                for (int i = 0; i < labelMesh.RenderPassCount; i++)
                {
                    labelMesh.RenderPassesAndExtraBits[i] = (short)EnumChunkRenderPass.BlendNoCull;
                }
            }

            return labelMesh;
        }
        catch (Exception ex)
        {
            Api?.World?.Logger.Warning("Produce stall label mesh failed: {0}", ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Reads the pigment colour from the item's "pigment"/"color" attributes and brightens each
    /// channel by 20%, clamped to 255: red 200 becomes 240 and 230 becomes 255. Missing channels
    /// read as 0; alpha is always 255.
    /// </summary>
    private static bool TryGetPigmentLabelColor(ItemStack? stack, out int color)
    {
        color = 0;
        JsonObject? pigmentColor = stack!.ItemAttributes?["pigment"]?["color"];
        if (pigmentColor == null || !pigmentColor.Exists)
        {
            return false;
        }

        int red = pigmentColor["red"].AsInt();
        int green = pigmentColor["green"].AsInt();
        int blue = pigmentColor["blue"].AsInt();
        color = ColorUtil.ToRgba(
            255,
            GameMath.Clamp((int)(red * 1.2f), 0, 255),
            GameMath.Clamp((int)(green * 1.2f), 0, 255),
            GameMath.Clamp((int)(blue * 1.2f), 0, 255)
        );
        return true;
    }

    /// <summary>
    /// A compartment without a label stores a null stack and colour 0.
    /// </summary>
    private void StoreLabelState(ITreeAttribute tree)
    {
        for (int i = 0; i < MaxCompartments; i++)
        {
            tree.SetInt(GetLabelColorKey(i), slotLabelColors[i]);
            tree.SetItemstack(GetLabelStackKey(i), slotLabelStacks[i]);
        }
    }

    /// <summary>
    /// Missing colour keys read back as 0; stacks that fail to resolve are dropped.
    /// </summary>
    private void LoadLabelState(ITreeAttribute tree, IWorldAccessor worldForResolve)
    {
        for (int i = 0; i < MaxCompartments; i++)
        {
            slotLabelColors[i] = tree.GetInt(GetLabelColorKey(i));
            ItemStack? labelStack = tree.GetItemstack(GetLabelStackKey(i));
            if (labelStack != null && !labelStack.ResolveBlockOrItem(worldForResolve))
            {
                labelStack = null;
            }
            slotLabelStacks[i] = labelStack;
        }
    }

    /// <summary>
    /// Also frees the atlas texture, so cleared labels do not keep space.
    /// </summary>
    private void ClearLabel(int slotIndex)
    {
        FreeLabelAtlasSpace(slotIndex);
        slotLabelStacks[slotIndex] = null;
        slotLabelColors[slotIndex] = 0;
        slotLabelMeshes[slotIndex] = null;
        slotLabelMeshRequested[slotIndex] = false;
    }

    private void FreeAllLabelAtlasSpaces()
    {
        for (int i = 0; i < MaxCompartments; i++)
        {
            // The bump makes any render still in flight free its texture when it arrives.
            slotLabelMeshRequestIds[i]++;
            FreeLabelAtlasSpace(i);
        }
    }

    /// <summary>
    /// Atlas space exists only on the client; on the server, or for an out-of-range index, this
    /// returns without change.
    /// </summary>
    private void FreeLabelAtlasSpace(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= MaxCompartments)
        {
            return;
        }

        if (Api?.Side != EnumAppSide.Client)
        {
            return;
        }

        if (Api is not ICoreClientAPI capi)
        {
            return;
        }

        FreeLabelTextureSubId(capi, slotIndex);
    }

    /// <summary>
    /// Sub-id 0 means nothing is held, so repeated frees are no-ops.
    /// </summary>
    private void FreeLabelTextureSubId(ICoreClientAPI capi, int slotIndex)
    {
        int textureSubId = slotLabelTextureSubIds[slotIndex];
        if (textureSubId == 0)
        {
            return;
        }

        capi.BlockTextureAtlas.FreeTextureSpace(textureSubId);
        slotLabelTextureSubIds[slotIndex] = 0;
    }

    /// <summary>
    /// Only forgets meshes and request flags; atlas space must be freed separately where a label is
    /// actually going away.
    /// </summary>
    private void ClearClientLabelMeshes()
    {
        for (int i = 0; i < MaxCompartments; i++)
        {
            slotLabelMeshes[i] = null;
            slotLabelMeshRequested[i] = false;
        }
    }

    /// <summary>
    /// Tree keys carry the compartment index, as in "stallLabelStack2".
    /// </summary>
    private static string GetLabelStackKey(int slotIndex) => $"stallLabelStack{slotIndex}";

    private static string GetLabelColorKey(int slotIndex) => $"stallLabelColor{slotIndex}";

    /// <summary>
    /// Item meshes come from the shared display factory keyed by the base cache key. Each new mesh
    /// gets the stall's base adjustment before it is cached.
    /// </summary>
    protected override MeshData? getOrCreateMesh(ItemSlot slot, int index)
    {
        string meshCacheKey = getMeshCacheKey(slot)!;

        return DisplayMeshFactory.GetOrCreate(
            capi,
            Block,
            Pos,
            MeshCache,
            slot,
            index,
            meshCacheKey,
            "displayed item shape",
            null,
            static (itemSlot, mesh) =>
            {
                if (itemSlot.Itemstack is not null)
                {
                    ApplyProduceStallBaseAdjustments(itemSlot.Itemstack, mesh);
                }
            },
            null);
    }

    /// <summary>
    /// Items with no shape or a voxelized texture are turned upright, shrunk to a third and
    /// lowered. Blocks and shaped items are left as they are.
    /// </summary>
    private static void ApplyProduceStallBaseAdjustments(ItemStack stack, MeshData mesh)
    {
        if (stack.Class == EnumItemClass.Item && (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
        {
            mesh.Rotate(GameMath.PIHALF, 0f, 0f);
            mesh.Scale(0.33f, 0.33f, 0.33f);
            mesh.Translate(0f, -0.46875f, 0f);
        }
    }

    private static void ApplyProduceStallDisplayTransform(ItemStack stack, MeshData mesh, bool useUniversalFallback)
    {
        DisplayMeshLayout.ApplyModelTransform(mesh, GetProduceStallTransform(stack, useUniversalFallback));
    }

    /// <summary>
    /// Transform precedence: the item's onProduceStallTransform attribute, then (fallback path
    /// only) the "producestall" and "produceuniversal" registry entries, then the ground-storage or
    /// ground transform.
    /// </summary>
    private static ModelTransform? GetProduceStallTransform(ItemStack stack, bool useUniversalFallback)
    {
        string? itemCode = stack.Collectible?.Code?.ToString();
        ModelTransform? attributeTransform = GetStackModelTransform(stack, "onProduceStallTransform");
        attributeTransform ??= useUniversalFallback
            ? DisplayTransformRegistry.GetTransform(sharedApi, "producestall", itemCode)
            : null;
        attributeTransform ??= useUniversalFallback
            ? DisplayTransformRegistry.GetTransform(sharedApi, "produceuniversal", itemCode)
            : null;
        attributeTransform ??= DisplayMeshLayout.GetGroundStorageOrGroundTransform(stack);
        return attributeTransform;
    }

    private static ModelTransform? GetStackModelTransform(ItemStack stack, string attributeKey)
    {
        JsonObject? attribute = GetStackAttribute(stack, attributeKey);
        return attribute is not null && attribute.Exists
            ? attribute.AsObject<ModelTransform>()
            : null;
    }

    /// <summary>
    /// Alignment bounds use the same transform choice as the mesh, so anchoring matches what is
    /// drawn.
    /// </summary>
    private static DisplayMeshBounds GetAlignmentBounds(ItemStack stack, DisplayMeshBounds bounds, bool useUniversalFallback)
    {
        ModelTransform? itemTransform = GetProduceStallTransform(stack, useUniversalFallback);
        return DisplayMeshLayout.GetAlignmentBounds(bounds, itemTransform);
    }


    /// <summary>
    /// Fits the item into a target box: 0.16 × 0.10 × 0.16 by default, smaller for blocks, smaller
    /// again for paths containing "mushroom", and smallest for the path "rot". The fallback path
    /// takes the resolver's targets instead. It multiplies by the configured multiplier, then
    /// floors authored profiles at 0.001 and clamps the rest to the resolver's max scale.
    /// </summary>
    private float GetBaseScale(
        ItemStack stack,
        DisplayMeshBounds bounds,
        StallAutoPileProfileOverride? autoProfile,
        bool useDebugOverride,
        DisplayItemAutoLayout? autoLayout = null,
        bool includeConfiguredScale = true,
        bool skipLegacyFallbackScale = false)
    {
        // Lowercase path without domain; an item with no code gets an empty string and matches
        // none of the rules below.
        string itemCode = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;

        float targetWidth = 0.160f;
        float targetHeight = 0.100f;
        float targetDepth = 0.160f;

        if (stack.Class == EnumItemClass.Block)
        {
            targetWidth = 0.145f;
            targetHeight = 0.090f;
            targetDepth = 0.145f;
        }

        if (itemCode.Contains("mushroom", StringComparison.Ordinal))
        {
            targetWidth = 0.130f;
            targetHeight = 0.082f;
            targetDepth = 0.130f;
        }

        bool isPerishedGhoul = itemCode.Equals("rot", StringComparison.Ordinal);
        if (isPerishedGhoul)
        {
            targetWidth = 0.095f;
            targetHeight = 0.060f;
            targetDepth = 0.095f;
        }

        bool useAutoLayoutFallback = UsesAutoLayoutFallback(autoProfile);
        if (useAutoLayoutFallback)
        {
            DisplayItemAutoLayout resolvedAutoLayout = autoLayout ?? DisplayItemAutoLayoutResolver.Resolve(
                stack,
                bounds,
                MaxConfiguredBaseScale,
                null,
                null);
            targetWidth = resolvedAutoLayout.TargetWidth;
            targetHeight = resolvedAutoLayout.TargetHeight;
            targetDepth = resolvedAutoLayout.TargetDepth;
        }

        // The uniform fit is computed from the bounds passed in: transformed bounds on the
        // fallback path, raw ones for authored profiles.
        float automaticScale = DisplayMeshLayout.UniformScaleToFit(bounds, targetWidth, targetHeight, targetDepth);
        float configuredScaleMultiplier = includeConfiguredScale
            ? GetConfiguredScaleMultiplier(stack, autoProfile, useDebugOverride, skipLegacyFallbackScale)
            : 1f;
        float targetScale = automaticScale * configuredScaleMultiplier;
        // Authored profiles may exceed the usual maximum scale.
        if (!useAutoLayoutFallback && autoProfile != null)
        {
            return Math.Max(targetScale, 0.001f);
        }

        float maxBaseScale = useAutoLayoutFallback
            ? (autoLayout ?? DisplayItemAutoLayoutResolver.Resolve(
                stack,
                bounds,
                MaxConfiguredBaseScale,
                null,
                null)).MaxBaseScale
            : isPerishedGhoul ? 0.9f : MaxConfiguredBaseScale;
        return Math.Clamp(targetScale, 0.001f, maxBaseScale);
    }

    /// <summary>
    /// Slot boxes are north-oriented and later rotated by the facing, so the block's world-space
    /// offset is rotated back into north space. Two-compartment stalls facing the directions
    /// accepted by ShouldApplyStall2NorthEastShift also shift along north-space X.
    /// </summary>
    private Vec3f GetFacingSlotShift()
    {
        string facing = Block?.Code?.EndVariant() ?? "north";
        Vec3f offset = ConvertFacingWorldShiftToNorthSpace(BlockProduceStall.GetFacingBlockOffsetForBlock(Block), facing);
        if (GetStallSlotCount() == 2 &&
            BlockProduceStall.ShouldApplyStall2NorthEastShift(facing))
        {
            offset.X += BlockProduceStall.GetStall2NorthEastShiftX();
        }

        return offset;
    }

    /// <summary>
    /// Unlike the slot shift, this stays in world space, so the extra two-compartment shift goes on
    /// Z when facing east and on X otherwise.
    /// </summary>
    private Vec3f GetFacingBlockMeshOffset()
    {
        string facing = Block?.Code?.EndVariant() ?? "north";
        Vec3f offset = BlockProduceStall.GetFacingBlockOffsetForBlock(Block);
        if (GetStallSlotCount() == 2 &&
            BlockProduceStall.ShouldApplyStall2NorthEastShift(facing))
        {
            if (facing == "east")
            {
                offset.Z += BlockProduceStall.GetStall2NorthEastShiftX();
            }
            else
            {
                offset.X += BlockProduceStall.GetStall2NorthEastShiftX();
            }
        }

        return offset;
    }

    /// <summary>
    /// Rotates a world shift into the north frame: facing east, (0.1, y, 0) becomes (0, y, -0.1).
    /// Any unknown facing passes through unchanged.
    /// </summary>
    private static Vec3f ConvertFacingWorldShiftToNorthSpace(Vec3f worldShift, string facing)
        => facing switch
        {
            "east" => new Vec3f(worldShift.Z, worldShift.Y, -worldShift.X),
            "south" => new Vec3f(-worldShift.X, worldShift.Y, -worldShift.Z),
            "west" => new Vec3f(-worldShift.Z, worldShift.Y, worldShift.X),
            _ => new Vec3f(worldShift.X, worldShift.Y, worldShift.Z),
        };

    /// <summary>
    /// Precedence: a positive debug override, returned even when the count is zero. Next a profile
    /// override, capped at the item count only for authored layouts. Next the authored offset count
    /// as a cap. Non-authored profiles with entries show one pile per entry unless custom profiles
    /// are disabled. Then the profile maximum, and finally one pile per item. Seven items and 25
    /// authored offsets give 7 piles.
    /// </summary>
    private int GetVisiblePileCount(ItemStack stack, int actualCount, StallAutoPileProfileOverride? autoProfile)
    {
        string? itemCode = GetDebugItemCode(stack);
        int visibleOverride = ClutterDebugState.GetVisiblePileCountOverride(GetDebugProfile(), itemCode);
        if (visibleOverride > 0)
        {
            return Math.Max(visibleOverride, 1);
        }

        if (actualCount <= 0)
        {
            return 0;
        }

        int autoPileCount = Math.Max((actualCount + ItemsPerVisualPile - 1) / ItemsPerVisualPile, 1);
        if (autoProfile != null && autoProfile.VisiblePileCountOverride > 0)
        {
            int profileVisiblePileCount = Math.Max(autoProfile.VisiblePileCountOverride, 1);
            return IsAuthoredLayout(autoProfile)
                ? Math.Min(autoPileCount, profileVisiblePileCount)
                : profileVisiblePileCount;
        }

        if (autoProfile != null && IsAuthoredLayout(autoProfile) && autoProfile.PileOffsets.Length > 0)
        {
            return Math.Min(autoPileCount, autoProfile.PileOffsets.Length);
        }

        if (autoProfile != null && !IsAuthoredLayout(autoProfile) && autoProfile.PileOffsets.Length > 0)
        {
            return autoProfile.CustomProfilesDisabled == true
                ? autoPileCount
                : autoProfile.PileOffsets.Length;
        }

        if (autoProfile != null && autoProfile.MaxVisiblePileCount > 0)
        {
            return Math.Min(autoPileCount, Math.Max(autoProfile.MaxVisiblePileCount, 1));
        }

        return autoPileCount;
    }

    /// <summary>
    /// Fraction filled in the last pile: count % ItemsPerVisualPile, with 0 read as a full pile.
    /// </summary>
    private static float GetTrailingPileProgress(int actualCount)
    {
        if (actualCount <= 0)
        {
            return 0f;
        }

        int remainder = actualCount % ItemsPerVisualPile;
        if (remainder == 0)
        {
            remainder = ItemsPerVisualPile;
        }

        return remainder / (float)ItemsPerVisualPile;
    }

    /// <summary>
    /// Profile extra scale, unless a debug override is active. Times the veggie basket rack's
    /// automatic item scale when there is no profile, or it disables custom profiles, and legacy
    /// scale is not skipped. Times the debug per-item multiplier.
    /// </summary>
    private float GetConfiguredScaleMultiplier(
        ItemStack stack,
        StallAutoPileProfileOverride? autoProfile,
        bool useDebugOverride = false,
        bool skipLegacyFallbackScale = false)
    {
        float profileExtraScale = !useDebugOverride
            && autoProfile != null
            && autoProfile.ExtraScaleMultiplier > 0f
            ? autoProfile.ExtraScaleMultiplier
            : 1f;
        float legacyFallbackScale = !skipLegacyFallbackScale && (autoProfile == null || autoProfile.CustomProfilesDisabled == true)
            ? VeggieBasketRack.BlockEntityVeggieBasketRack.GetAutoItemScaleMultiplier(stack)
            : 1f;
        return legacyFallbackScale * profileExtraScale * ClutterDebugState.GetExtraScaleMultiplier(GetDebugProfile(), GetDebugItemCode(stack));
    }

    /// <summary>
    /// BasePileSpreadScale (1 for literal offsets), times the profile's positive separation factor
    /// (skipped under a debug override), times the debug per-item factor.
    /// </summary>
    private float GetConfiguredSeparationMultiplier(
        ItemStack stack,
        StallAutoPileProfileOverride? autoProfile = null,
        bool useDebugOverride = false,
        bool strictLiteralOffsets = false)
    {
        float profileSeparation = !useDebugOverride && autoProfile != null && autoProfile.ExtraSeparationMultiplier > 0f
            ? autoProfile.ExtraSeparationMultiplier
            : 1f;
        return (strictLiteralOffsets ? 1f : BasePileSpreadScale)
            * profileSeparation
            * ClutterDebugState.GetExtraSeparationMultiplier(GetDebugProfile(), GetDebugItemCode(stack));
    }

    /// <summary>
    /// The registry entry for the stack's code wins over the item's own attribute. Each call parses
    /// a new profile object.
    /// </summary>
    private static StallAutoPileProfileOverride? GetStallAutoPileProfileOverride(ItemStack stack)
        => ParseStallAutoPileProfile(ProduceAutoPileProfileRegistry.GetProfile(sharedApi, DebugProfile.Key, stack.Collectible?.Code?.ToString()))
            ?? ParseStallAutoPileProfile(GetStackAttribute(stack, StallAutoPileProfileAttributeKey));

    /// <summary>
    /// Deserialises the profile for its defaults, then reads each key explicitly so present keys
    /// override. Pile offsets come from an array or index-keyed object; when that yields nothing,
    /// the deserialised offsets are used.
    /// </summary>
    private static StallAutoPileProfileOverride? ParseStallAutoPileProfile(JsonObject? profileJson)
    {
        if (profileJson is null || !profileJson.Exists)
        {
            return null;
        }

        StallAutoPileProfileOverride? profile = profileJson.AsObject<StallAutoPileProfileOverride>();
        StallPileOffsetOverride[] offsets = ParseStallPileOffsets(profileJson["pileOffsets"]);
        if (offsets.Length == 0)
        {
            offsets = profile?.PileOffsets ?? Array.Empty<StallPileOffsetOverride>();
        }

        string? group = ReadString(profileJson, "group", profile?.Group);
        DisplayItemShapeClass? autoClassOverride = ReadShapeClass(profileJson, "autoClassOverride", profile?.AutoClassOverride);
        return new StallAutoPileProfileOverride
        {
            Group = group,
            AutoClassOverride = autoClassOverride,
            CustomProfilesDisabled = ReadOptionalBool(profileJson, "customProfilesDisabled", profile?.CustomProfilesDisabled),
            LayoutMode = ReadString(profileJson, "layoutMode", profile?.LayoutMode),
            ExtraScaleMultiplier = ReadFloat(profileJson, "extraScaleMultiplier", profile?.ExtraScaleMultiplier ?? 1f),
            ExtraSeparationMultiplier = ReadFloat(profileJson, "extraSeparationMultiplier", profile?.ExtraSeparationMultiplier ?? 1f),
            SurfacePitchDeg = ReadOptionalFloat(profileJson, "surfacePitchDeg", profile?.SurfacePitchDeg),
            WholePileYOffset = ReadOptionalFloat(profileJson, "wholePileYOffset", profile?.WholePileYOffset),
            WholePileXOffset = ReadOptionalFloat(profileJson, "wholePileXOffset", profile?.WholePileXOffset),
            WholePileZOffset = ReadOptionalFloat(profileJson, "wholePileZOffset", profile?.WholePileZOffset),
            WholePileRotX = ReadOptionalFloat(profileJson, "wholePileRotX", profile?.WholePileRotX),
            WholePileRotY = ReadOptionalFloat(profileJson, "wholePileRotY", profile?.WholePileRotY),
            WholePileRotZ = ReadOptionalFloat(profileJson, "wholePileRotZ", profile?.WholePileRotZ),
            FillWidth = ReadOptionalFloat(profileJson, "fillWidth", profile?.FillWidth),
            FillDepth = ReadOptionalFloat(profileJson, "fillDepth", profile?.FillDepth),
            SpreadMultiplier = ReadOptionalFloat(profileJson, "spreadMultiplier", profile?.SpreadMultiplier),
            BaseRise = ReadOptionalFloat(profileJson, "baseRise", profile?.BaseRise),
            StackRise = ReadOptionalFloat(profileJson, "stackRise", profile?.StackRise),
            VisiblePileCountOverride = ReadInt(profileJson, "visiblePileCountOverride", profile?.VisiblePileCountOverride ?? 0),
            MaxVisiblePileCount = ReadInt(profileJson, "maxVisiblePileCount", profile?.MaxVisiblePileCount ?? 0),
            PileOffsets = offsets,
        };
    }

    /// <summary>
    /// Indexes outside the authored array get the shared neutral offset. A scale of zero, a
    /// negative scale or NaN is replaced by 1, because the !(x &gt; 0) test is also true for NaN.
    /// </summary>
    private static StallPileOffsetOverride GetAutoPileOffset(StallAutoPileProfileOverride? autoProfile, int index)
    {
        if (autoProfile?.PileOffsets == null || index < 0 || index >= autoProfile.PileOffsets.Length)
        {
            return NeutralPileOffset;
        }

        StallPileOffsetOverride source = autoProfile.PileOffsets[index];
        if (!(source.Scale > 0f))
        {
            return new StallPileOffsetOverride
            {
                X = source.X,
                Y = source.Y,
                Z = source.Z,
                RotY = source.RotY,
                RotX = source.RotX,
                RotZ = source.RotZ,
                Scale = 1f,
            };
        }

        return source;
    }

    /// <summary>
    /// A profile counts as authored when its mode is "authored" or "fixed", or when any pile entry
    /// differs from neutral, whatever its mode.
    /// </summary>
    private static bool IsAuthoredLayout(StallAutoPileProfileOverride? autoProfile)
    {
        string? layoutMode = autoProfile?.LayoutMode;
        return string.Equals(layoutMode, "authored", StringComparison.OrdinalIgnoreCase)
            || string.Equals(layoutMode, "fixed", StringComparison.OrdinalIgnoreCase)
            || HasNonNeutralPileOffsets(autoProfile);
    }

    /// <summary>
    /// Every non-authored profile, like a missing one, uses the automatic layout and universal
    /// transforms.
    /// </summary>
    private static bool UsesAutoLayoutFallback(StallAutoPileProfileOverride? autoProfile)
    {
        return autoProfile == null || !IsAuthoredLayout(autoProfile);
    }

    /// <summary>
    /// Values within 0.0001 of zero, or of 1 for scale, count as neutral.
    /// </summary>
    private static bool HasNonNeutralPileOffsets(StallAutoPileProfileOverride? autoProfile)
    {
        if (autoProfile?.PileOffsets == null || autoProfile.PileOffsets.Length == 0)
        {
            return false;
        }

        foreach (StallPileOffsetOverride entry in autoProfile.PileOffsets)
        {
            if (MathF.Abs(entry.X) > 0.0001f
                || MathF.Abs(entry.Y) > 0.0001f
                || MathF.Abs(entry.Z) > 0.0001f
                || MathF.Abs(entry.RotY) > 0.0001f
                || MathF.Abs(entry.RotX) > 0.0001f
                || MathF.Abs(entry.RotZ) > 0.0001f
                || MathF.Abs(entry.Scale - 1f) > 0.0001f)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// No profile means no fallback poses. A blank mode defers to customProfilesDisabled; otherwise
    /// only "delta" and "hybrid" qualify.
    /// </summary>
    private static bool ShouldUseNeutralAutoFallback(StallAutoPileProfileOverride? autoProfile)
    {
        if (autoProfile == null)
        {
            return false;
        }

        string? layoutMode = autoProfile.LayoutMode;
        if (string.IsNullOrWhiteSpace(layoutMode))
        {
            return autoProfile.CustomProfilesDisabled == true;
        }

        return string.Equals(layoutMode, "delta", StringComparison.OrdinalIgnoreCase)
            || string.Equals(layoutMode, "hybrid", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The "LongSplit" group, or mode "strict", "literal" or "exact", all compared
    /// case-insensitively, make offsets literal and skip per-class debug deltas.
    /// </summary>
    private static bool UsesStrictLongSplitLayout(StallAutoPileProfileOverride? autoProfile)
    {
        if (autoProfile is null)
        {
            return false;
        }

        if (string.Equals(autoProfile.Group, "LongSplit", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        string? layoutMode = autoProfile.LayoutMode;
        if (string.IsNullOrWhiteSpace(layoutMode))
        {
            return false;
        }

        return string.Equals(layoutMode, "strict", StringComparison.OrdinalIgnoreCase)
            || string.Equals(layoutMode, "literal", StringComparison.OrdinalIgnoreCase)
            || string.Equals(layoutMode, "exact", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsNeutralPileOffset(StallPileOffsetOverride offset)
    {
        return MathF.Abs(offset.X) <= 0.0001f
            && MathF.Abs(offset.Y) <= 0.0001f
            && MathF.Abs(offset.Z) <= 0.0001f
            && MathF.Abs(offset.RotY) <= 0.0001f
            && MathF.Abs(offset.RotX) <= 0.0001f
            && MathF.Abs(offset.RotZ) <= 0.0001f
            && MathF.Abs(offset.Scale - 1f) <= 0.0001f;
    }

    /// <summary>
    /// A manual edit is neutral when its offsets, yaw (W), X and Z rotations are near zero and its
    /// scale is near 1.
    /// </summary>
    private static bool IsNeutralPileAdjustment(Vec4f adjustment, float scale, float rotX, float rotZ)
    {
        return MathF.Abs(adjustment.X) <= 0.0001f
            && MathF.Abs(adjustment.Y) <= 0.0001f
            && MathF.Abs(adjustment.Z) <= 0.0001f
            && MathF.Abs(adjustment.W) <= 0.0001f
            && MathF.Abs(rotX) <= 0.0001f
            && MathF.Abs(rotZ) <= 0.0001f
            && MathF.Abs(scale - 1f) <= 0.0001f;
    }

    /// <summary>
    /// Accepts an array or an object keyed by index. Object keys are sorted numerically and gaps
    /// collapse, so keys "0", "2" and "5" become positions 0, 1 and 2. Non-numeric keys sort last,
    /// in no guaranteed order among themselves.
    /// </summary>
    private static StallPileOffsetOverride[] ParseStallPileOffsets(JsonObject? offsetsJson)
    {
        if (offsetsJson == null || !offsetsJson.Exists)
        {
            return Array.Empty<StallPileOffsetOverride>();
        }

        List<StallPileOffsetOverride> offsets = new();

        JsonObject[]? arrayEntries = offsetsJson.AsArray();
        if (arrayEntries != null && arrayEntries.Length > 0)
        {
            for (int i = 0; i < arrayEntries.Length; i++)
            {
                JsonObject entry = arrayEntries[i];
                if (entry == null || !entry.Exists)
                {
                    continue;
                }

                offsets.Add(ParseStallPileOffsetEntry(entry));
            }
        }

        if (offsets.Count == 0 && offsetsJson.Token is JObject objectEntries)
        {
            List<(int index, StallPileOffsetOverride offset)> indexedOffsets = new();
            foreach (JProperty property in objectEntries.Properties())
            {
                JsonObject entry = new JsonObject(property.Value);
                if (!entry.Exists)
                {
                    continue;
                }

                int index = int.TryParse(property.Name, out int parsedIndex) ? parsedIndex : int.MaxValue;
                indexedOffsets.Add((index, ParseStallPileOffsetEntry(entry)));
            }

            indexedOffsets.Sort((left, right) => left.index.CompareTo(right.index));
            for (int i = 0; i < indexedOffsets.Count; i++)
            {
                offsets.Add(indexedOffsets[i].offset);
            }
        }

        return offsets.ToArray();
    }

    /// <summary>
    /// Missing fields default to zero offsets and rotations and a scale of 1.
    /// </summary>
    private static StallPileOffsetOverride ParseStallPileOffsetEntry(JsonObject entryJson)
    {
        return new StallPileOffsetOverride
        {
            X = ReadFloat(entryJson, "x", 0f),
            Y = ReadFloat(entryJson, "y", 0f),
            Z = ReadFloat(entryJson, "z", 0f),
            RotY = ReadFloat(entryJson, "rotY", 0f),
            RotX = ReadFloat(entryJson, "rotX", 0f),
            RotZ = ReadFloat(entryJson, "rotZ", 0f),
            Scale = ReadFloat(entryJson, "scale", 1f),
        };
    }

    /// <summary>
    /// A missing key gives the default; a present value that cannot be converted also falls back to
    /// it.
    /// </summary>
    private static float ReadFloat(JsonObject parent, string key, float defaultValue)
    {
        var node = parent[key];
        return (node == null || !node.Exists) ? defaultValue : node.AsFloat(defaultValue);
    }

    /// <summary>
    /// With no default, an unconvertible present value reads as 0 rather than null.
    /// </summary>
    private static float? ReadOptionalFloat(JsonObject parent, string key, float? defaultValue)
    {
        var node = parent[key];
        return (node == null || !node.Exists) ? defaultValue : node.AsFloat(defaultValue ?? 0f);
    }

    private static int ReadInt(JsonObject parent, string key, int defaultValue)
    {
        var node = parent[key];
        return (node == null || !node.Exists) ? defaultValue : node.AsInt(defaultValue);
    }

    private static string? ReadString(JsonObject parent, string key, string? defaultValue)
    {
        var node = parent[key];
        return (node == null || !node.Exists) ? defaultValue : node.AsString(defaultValue);
    }

    /// <summary>
    /// With no default, an unconvertible present value reads as false.
    /// </summary>
    private static bool? ReadOptionalBool(JsonObject parent, string key, bool? defaultValue)
    {
        var node = parent[key];
        return (node == null || !node.Exists) ? defaultValue : node.AsBool(defaultValue ?? false);
    }

    /// <summary>
    /// Hyphens and underscores are stripped before alias matching, so "small_round" becomes
    /// SmallRound and "bd-small" becomes BdSmallRound. Anything else goes to a case-insensitive
    /// Enum.TryParse on the unstripped text. A blank or unknown value keeps the default.
    /// </summary>
    private static DisplayItemShapeClass? ReadShapeClass(JsonObject parent, string key, DisplayItemShapeClass? defaultValue)
    {
        string? value = ReadString(parent, key, null);
        if (string.IsNullOrWhiteSpace(value))
        {
            return defaultValue;
        }

        string normalized = value.Replace("-", string.Empty, StringComparison.Ordinal)
            .Replace("_", string.Empty, StringComparison.Ordinal)
            .Trim();
        if (normalized.Equals("medium", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("standard", StringComparison.OrdinalIgnoreCase))
        {
            return DisplayItemShapeClass.Standard;
        }

        if (normalized.Equals("small", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("smallround", StringComparison.OrdinalIgnoreCase))
        {
            return DisplayItemShapeClass.SmallRound;
        }

        if (normalized.Equals("bdsmall", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("bdsmallround", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("biodiversitysmallround", StringComparison.OrdinalIgnoreCase))
        {
            return DisplayItemShapeClass.BdSmallRound;
        }

        if (normalized.Equals("tiny", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("tinyround", StringComparison.OrdinalIgnoreCase))
        {
            return DisplayItemShapeClass.TinyRound;
        }

        return Enum.TryParse(value, true, out DisplayItemShapeClass parsed) ? parsed : defaultValue;
    }

    /// <summary>
    /// Full code with its domain, lowercased; this is the key used by the debug state and the
    /// profile cache.
    /// </summary>
    private static string? GetDebugItemCode(ItemStack? stack)
        => stack?.Collectible?.Code?.ToString()?.ToLowerInvariant();

    /// <summary>
    /// Looks on the stack's item attributes first, then the collectible's attributes, then its
    /// attributesByType patterns.
    /// </summary>
    private static JsonObject? GetStackAttribute(ItemStack? stack, string attributeKey)
    {
        if (stack?.Collectible == null)
        {
            return null;
        }

        JsonObject? attribute = stack.ItemAttributes?[attributeKey];
        if (HasJsonAttribute(attribute))
        {
            return attribute;
        }

        return GetCollectibleAttributeForCode(stack.Collectible, stack.Collectible.Code, attributeKey);
    }

    private static JsonObject? GetCollectibleAttributeForCode(CollectibleObject? collectible, AssetLocation code, string attributeKey)
    {
        if (collectible == null)
        {
            return null;
        }

        JsonObject? attribute = collectible.Attributes?[attributeKey];
        if (HasJsonAttribute(attribute))
        {
            return attribute;
        }

        return GetAttributeByType(collectible.Attributes?["attributesByType"], code ?? collectible.Code, attributeKey);
    }

    /// <summary>
    /// Every matching pattern that defines the key overwrites the previous match, so the last match
    /// in JSON order wins: with "*" listed before "fruit-*", a fruit takes the "fruit-*" value.
    /// </summary>
    private static JsonObject? GetAttributeByType(JsonObject? attributesByType, AssetLocation code, string attributeKey)
    {
        if (!HasJsonAttribute(attributesByType) || code == null)
        {
            return null;
        }

        if (attributesByType!.Token is not JObject pairs)
        {
            return null;
        }

        string codePath = code.Path;
        string fullCode = code.ToString();
        JsonObject? matched = null;
        foreach (JProperty pair in pairs.Properties())
        {
            if (!MatchesAttributesByTypePattern(pair.Name, codePath, fullCode))
            {
                continue;
            }

            JsonObject patternEntry = new JsonObject(pair.Value);
            JsonObject? patternAttribute = patternEntry[attributeKey];
            if (HasJsonAttribute(patternAttribute))
            {
                matched = patternAttribute;
            }
        }

        return matched;
    }

    private static bool HasJsonAttribute(JsonObject? attribute)
        => attribute is object && attribute.Exists;

    private static bool MatchesAttributesByTypePattern(string? pattern, string codePath, string fullCode)
    {
        if (string.IsNullOrWhiteSpace(pattern))
        {
            return false;
        }

        if (pattern!.Equals("*", StringComparison.Ordinal))
        {
            return true;
        }

        if (pattern.StartsWith("@", StringComparison.Ordinal))
        {
            string regex = pattern[1..];
            return RegexMatches(codePath, regex) || RegexMatches(fullCode, regex);
        }

        if (pattern.Contains('*', StringComparison.Ordinal))
        {
            return WildcardMatches(pattern, codePath) || WildcardMatches(pattern, fullCode);
        }

        return string.Equals(pattern, codePath, StringComparison.OrdinalIgnoreCase)
            || string.Equals(pattern, fullCode, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// "fruit-*" becomes "^fruit-.*$", so wildcards must cover the whole path or code.
    /// </summary>
    private static bool WildcardMatches(string pattern, string value)
    {
        string regexPattern = "^" + Regex.Escape(pattern).Replace("\\*", ".*", StringComparison.Ordinal) + "$";
        return RegexMatches(value, regexPattern);
    }

    /// <summary>
    /// An invalid pattern counts as no match instead of throwing. The "@" regex form is unanchored,
    /// so it can match part of a code.
    /// </summary>
    private static bool RegexMatches(string value, string regex)
    {
        try
        {
            return Regex.IsMatch(value, regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Only perishing is slowed or sped up; every other transition runs at normal speed.
    /// </summary>
    private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType transType, ItemStack stack, float baseMul)
    {
        if (transType != EnumTransitionType.Perish)
        {
            return 1f;
        }

        return ProduceStoragePerishDefaults.AsFinalTransitionMultiplier(GetTargetPerishRate(), baseMul);
    }

    /// <summary>
    /// Selection boxes 0 to n-1 are compartments and n to 2n-1 their labels; on a three-compartment
    /// stall, box 4 is the label of compartment 1.
    /// </summary>
    private bool TryGetHoveredCompartmentIndex(IPlayer? forPlayer, out int slotIndex)
    {
        slotIndex = -1;

        int selectionBoxIndex = forPlayer?.CurrentBlockSelection?.SelectionBoxIndex ?? -1;
        int stallSlotCount = GetStallSlotCount();
        if (selectionBoxIndex >= 0 && selectionBoxIndex < stallSlotCount)
        {
            slotIndex = selectionBoxIndex;
            return true;
        }

        int labelSelectionStart = stallSlotCount;
        int labelSelectionEnd = labelSelectionStart + stallSlotCount;
        if (selectionBoxIndex >= labelSelectionStart && selectionBoxIndex < labelSelectionEnd)
        {
            slotIndex = selectionBoxIndex - labelSelectionStart;
            return true;
        }

        return false;
    }

    private void AppendCompartmentInfo(StringBuilder sb, int slotIndex)
    {
        ItemStack? representative = GetRepresentativeStack(slotIndex);
        if (representative == null)
        {
            sb.AppendLine(Lang.Get("Empty"));
            return;
        }

        sb.AppendLine($"{GetCompartmentTotalCount(slotIndex)}x {representative.GetName()}");

        AppendCompartmentFreshnessInfo(sb, slotIndex);
    }

    private void AppendPerishRateInfo(StringBuilder sb)
    {
        sb.AppendLine(Lang.Get("Stored food perish speed: {0}x", Math.Round(GetTargetPerishRate(), 2)));
    }

    /// <summary>
    /// Freshness is weighted by stack size. If any stack has started spoiling, the shown percent
    /// averages transition levels over all stacks, so 10 items at 0.5 and 10 fresh ones show 25%.
    /// Otherwise fresh hours are divided by each stack's rate multiplier and shown as hours, days
    /// or years.
    /// </summary>
    private void AppendCompartmentFreshnessInfo(StringBuilder sb, int slotIndex)
    {
        if (Api == null || inventory == null || !IsValidCompartmentIndex(slotIndex))
        {
            return;
        }

        bool hasItemstacks = false;
        bool hasSpoilingItem = false;
        float weightedFreshHoursLeft = 0f;
        float weightedTransitionedHours = 0f;
        int freshWeightTotal = 0;
        foreach (ItemSlot slot in EnumerateCompartmentSlots(slotIndex))
        {
            if (slot.Empty || slot.Itemstack?.Collectible == null)
            {
                continue;
            }

            TransitionState? transitionState = slot.Itemstack.Collectible.UpdateAndGetTransitionState(Api.World, slot, EnumTransitionType.Perish);
            if (transitionState == null)
            {
                continue;
            }

            hasItemstacks = true;
            int weight = Math.Max(1, slot.StackSize);
            freshWeightTotal += weight;
            if (transitionState.TransitionLevel > 0f)
            {
                hasSpoilingItem = true;
                weightedTransitionedHours += transitionState.TransitionLevel * weight;
            }
            else
            {
                float transitionRateMul = slot.Itemstack.Collectible.GetTransitionRateMul(Api.World, slot, EnumTransitionType.Perish);
                if (transitionRateMul > 0f)
                {
                    // Stacks with a zero rate add weight but no hours, which lowers the average.
                    weightedFreshHoursLeft += transitionState.FreshHoursLeft / transitionRateMul * weight;
                }
            }
        }

        if (!hasItemstacks || freshWeightTotal <= 0)
        {
            return;
        }

        if (hasSpoilingItem)
        {
            int transitionPercent = (int)Math.Round(weightedTransitionedHours / freshWeightTotal * 100f);
            sb.AppendLine(Lang.Get("itemstack-perishable-spoiling", transitionPercent));
            return;
        }

        float hoursLeft = weightedFreshHoursLeft / freshWeightTotal;
        float hoursPerDay = (float)Api.World.Calendar.HoursPerDay;
        float daysPerYear = (float)Api.World.Calendar.DaysPerYear;
        if (hoursLeft / hoursPerDay >= daysPerYear)
        {
            float yearsLeft = hoursLeft / hoursPerDay / daysPerYear;
            // Up to 1.05 years is shown as a single year.
            if (yearsLeft <= 1.05f)
            {
                sb.AppendLine(Lang.Get("itemstack-perishable-fresh-one-year"));
            }
            else
            {
                sb.AppendLine(Lang.Get("itemstack-perishable-fresh-years", Math.Round(yearsLeft, 1)));
            }
        }
        else if (hoursLeft > hoursPerDay)
        {
            sb.AppendLine(Lang.Get("itemstack-perishable-fresh-days", Math.Round(hoursLeft / hoursPerDay, 1)));
        }
        else
        {
            sb.AppendLine(Lang.Get("itemstack-perishable-fresh-hours", Math.Round(hoursLeft, 1)));
        }
    }

    /// <summary>
    /// Only when every filled stack is perishable and still fresh does it set them all to the
    /// weighted mean hours left: 32 items at 100 h and 32 at 50 h both end at 75 h. Any spoiling or
    /// non-perishable stack, or a single stack, leaves everything unchanged.
    /// </summary>
    private void NormalizeCompartmentPerishState(int slotIndex)
    {
        if (Api == null || inventory == null || !IsValidCompartmentIndex(slotIndex))
        {
            return;
        }

        List<(ItemSlot Slot, TransitionState State)> perishableSlots = new();
        float weightedFreshHours = 0f;
        int freshWeightTotal = 0;

        foreach (ItemSlot slot in EnumerateCompartmentSlots(slotIndex))
        {
            if (slot.Empty || slot.Itemstack?.Collectible == null)
            {
                continue;
            }

            TransitionState? transitionState = slot.Itemstack.Collectible.UpdateAndGetTransitionState(Api.World, slot, EnumTransitionType.Perish);
            if (transitionState == null || transitionState.TransitionLevel > 0f)
            {
                return;
            }

            perishableSlots.Add((slot, transitionState));
            int weight = Math.Max(1, slot.StackSize);
            freshWeightTotal += weight;
            weightedFreshHours += transitionState.FreshHoursLeft * weight;
        }

        if (perishableSlots.Count <= 1 || freshWeightTotal <= 0)
        {
            return;
        }

        float targetFreshHours = weightedFreshHours / freshWeightTotal;
        foreach ((ItemSlot slot, TransitionState state) in perishableSlots)
        {
            // The stored value is hours already elapsed, so FreshHours minus the target leaves
            // exactly the target remaining; it is clamped at 0 when the target exceeds a stack's
            // total freshness.
            float targetFreshHoursForStack = Math.Max(0f, state.FreshHours - targetFreshHours);
            slot.Itemstack!.Collectible.SetTransitionState(slot.Itemstack, EnumTransitionType.Perish, targetFreshHoursForStack);
            slot.MarkDirty();
        }
    }

    /// <summary>
    /// The first filled slot, in slot order, stands for the compartment's item and display mesh.
    /// </summary>
    private ItemSlot? GetRepresentativeSlot(int slotIndex)
    {
        if (inventory == null || !IsValidCompartmentIndex(slotIndex))
        {
            return null;
        }

        foreach (ItemSlot slot in EnumerateCompartmentSlots(slotIndex))
        {
            if (!slot.Empty)
            {
                return slot;
            }
        }

        return null;
    }

    private ItemStack? GetRepresentativeStack(int slotIndex)
    {
        return GetRepresentativeSlot(slotIndex)?.Itemstack;
    }

    private int GetCompartmentTotalCount(int slotIndex)
    {
        if (inventory == null || !IsValidCompartmentIndex(slotIndex))
        {
            return 0;
        }

        int count = 0;
        foreach (ItemSlot slot in EnumerateCompartmentSlots(slotIndex))
        {
            count += slot.StackSize;
        }

        return count;
    }

    /// <summary>
    /// Yields nothing for an invalid index, so callers summing or scanning get 0 or null.
    /// </summary>
    private IEnumerable<ItemSlot> EnumerateCompartmentSlots(int slotIndex)
    {
        if (inventory == null || !IsValidCompartmentIndex(slotIndex))
        {
            yield break;
        }

        int compartmentFirstSlot = GetCompartmentFirstSlot(slotIndex);
        for (int i = 0; i < SlotsPerCompartment; i++)
        {
            yield return inventory[compartmentFirstSlot + i];
        }
    }

    /// <summary>
    /// Validity depends on the block: compartment 2 is rejected on a two-compartment stall.
    /// </summary>
    private bool IsValidCompartmentIndex(int slotIndex)
    {
        return slotIndex >= 0 && slotIndex < GetStallSlotCount();
    }

    private int GetStallSlotCount()
        => BlockProduceStall.GetStallSlotCount(Block);

    private bool IsThreeSlotStall()
        => GetStallSlotCount() == 3;

    private int GetActiveInventorySlotCount()
        => GetStallSlotCount() * SlotsPerCompartment;

    private ClutterDebugProfile GetDebugProfile() => DebugProfile;

    /// <summary>
    /// Connects the shared debug editor to this block's preset getters, the veggie basket rack's
    /// default offsets, and the static pitch, Y and custom-profile setters.
    /// </summary>
    private static ClutterDebugProfile CreateDebugProfile()
        => new()
        {
            Key = "producestall",
            Title = "Produce Stall",
            MaxDebugPiles = MaxDebugPiles,
            AllowUncappedVisiblePileCount = true,
            DefaultOffsets = BlockEntityVeggieBasketRack.DefaultPileOffsets,
            GetDefaultOffsetForIndex = BlockEntityVeggieBasketRack.GetDefaultPileOffsetForIndex,
            GetPresetPileCount = GetStallPresetPileCount,
            GetPresetVisiblePileCountOverride = GetStallPresetVisiblePileCountOverride,
            GetPresetPileOffset = GetStallPresetPileOffset,
            GetPresetPileScale = GetStallPresetPileScale,
            GetPresetPileRotationX = GetStallPresetPileRotX,
            GetPresetPileRotationZ = GetStallPresetPileRotZ,
            GetPresetExtraScaleMultiplier = GetStallPresetExtraScaleMultiplier,
            GetPresetExtraSeparationMultiplier = GetStallPresetExtraSeparationMultiplier,
            GetPresetSurfacePitchDeg = GetStallPresetSurfacePitchDeg,
            GetPresetWholePileYOffset = GetStallPresetWholePileYOffset,
            GetPresetWholePileXOffset = GetStallPresetWholePileXOffset,
            GetPresetWholePileZOffset = GetStallPresetWholePileZOffset,
            GetPresetWholePileRotationX = GetStallPresetWholePileRotX,
            GetPresetWholePileRotationY = GetStallPresetWholePileRotY,
            GetPresetWholePileRotationZ = GetStallPresetWholePileRotZ,
            GetSurfacePitchDeg = GetAutoPileTrayPitchDegForDebug,
            SetSurfacePitchDeg = SetAutoPileTrayPitchDegForDebug,
            GetWholePileYOffset = GetAutoPileYOffsetForDebug,
            SetWholePileYOffset = SetAutoPileYOffsetForDebug,
            GetCustomProfilesDisabled = GetCustomProfilesDisabledForDebug,
            SetCustomProfilesDisabled = SetCustomProfilesDisabledForDebug,
        };

    private static float GetAutoPileTrayPitchDegForDebug() => autoPileTrayPitchDegForDebug;

    private static void SetAutoPileTrayPitchDegForDebug(float value)
    {
        // Clamped to ±45°, so 60 is stored as 45.
        autoPileTrayPitchDegForDebug = Math.Clamp(value, -45f, 45f);
    }

    private static float GetAutoPileYOffsetForDebug() => autoPileYOffsetForDebug;

    private static void SetAutoPileYOffsetForDebug(float value)
    {
        // Clamped to -0.25 to 0.5.
        autoPileYOffsetForDebug = Math.Clamp(value, -0.25f, 0.5f);
    }

    private static bool GetCustomProfilesDisabledForDebug() => customProfilesDisabledForDebug;

    private static void SetCustomProfilesDisabledForDebug(bool disabled)
    {
        customProfilesDisabledForDebug = disabled;
    }

    /// <summary>
    /// Raises or lowers a pile by how far it sits along the tilted tray: at the default -26° and Z
    /// 0.1, the result is about -0.049.
    /// </summary>
    private static float GetSurfaceSlopeYOffset(float localZOffset, float surfaceSlopeDeg)
    {
        return localZOffset * MathF.Tan(surfaceSlopeDeg * GameMath.DEG2RAD);
    }

    /// <summary>
    /// Preset pile count comes from the profile's offset entries, or from the pinkapple table for
    /// family codes, or is 0.
    /// </summary>
    private static int GetStallPresetPileCount(string? code) => TryGetStallItemPreset(code, out StallItemPreset preset) ? preset.PileOffsets.Length : UsesPinkappleFamilyPreset(code) ? PinkapplePileOffsets.Length : 0;

    private static int GetStallPresetVisiblePileCountOverride(string? code) => TryGetStallItemPreset(code, out StallItemPreset preset) ? Math.Max(preset.VisiblePileCountOverride, 0) : UsesPinkappleFamilyPreset(code) ? Math.Max(25, 1) : 0;

    private static float GetStallPresetExtraScaleMultiplier(string? code) => TryGetStallItemPreset(code, out StallItemPreset preset) ? preset.ExtraScaleMultiplier : UsesPinkappleFamilyPreset(code) ? PinkappleExtraScaleMultiplier : 1f;

    private static float GetStallPresetExtraSeparationMultiplier(string? code) => TryGetStallItemPreset(code, out StallItemPreset preset) ? preset.ExtraSeparationMultiplier : UsesPinkappleFamilyPreset(code) ? PinkappleExtraSeparationMultiplier : 1f;

    /// <summary>
    /// Pitch and Y presets return null without a profile; the X, Z and rotation presets below fall
    /// back to the class defaults instead.
    /// </summary>
    private static float? GetStallPresetSurfacePitchDeg(string? code)
    {
        return TryGetStallAutoPileProfile(code, out StallAutoPileProfileOverride? profile)
            ? profile?.SurfacePitchDeg
            : null;
    }

    private static float? GetStallPresetWholePileYOffset(string? code)
    {
        return TryGetStallAutoPileProfile(code, out StallAutoPileProfileOverride? profile)
            ? profile?.WholePileYOffset
            : null;
    }

    private static float? GetStallPresetWholePileXOffset(string? code)
    {
        return TryGetStallAutoPileProfile(code, out StallAutoPileProfileOverride? profile)
            ? profile?.WholePileXOffset ?? DefaultAutoPileXOffset
            : DefaultAutoPileXOffset;
    }

    private static float? GetStallPresetWholePileZOffset(string? code)
    {
        return TryGetStallAutoPileProfile(code, out StallAutoPileProfileOverride? profile)
            ? profile?.WholePileZOffset ?? DefaultAutoPileZOffset
            : DefaultAutoPileZOffset;
    }

    private static float? GetStallPresetWholePileRotX(string? code)
    {
        return TryGetStallAutoPileProfile(code, out StallAutoPileProfileOverride? profile)
            ? profile?.WholePileRotX ?? DefaultAutoPileRotX
            : DefaultAutoPileRotX;
    }

    private static float? GetStallPresetWholePileRotY(string? code)
    {
        return TryGetStallAutoPileProfile(code, out StallAutoPileProfileOverride? profile)
            ? profile?.WholePileRotY ?? DefaultAutoPileRotY
            : DefaultAutoPileRotY;
    }

    private static float? GetStallPresetWholePileRotZ(string? code)
    {
        return TryGetStallAutoPileProfile(code, out StallAutoPileProfileOverride? profile)
            ? profile?.WholePileRotZ ?? DefaultAutoPileRotZ
            : DefaultAutoPileRotZ;
    }

    /// <summary>
    /// Indexes past the end repeat the last entry: index 30 with 25 entries reads entry 24. A new
    /// Vec4f is returned, so editors cannot change the preset.
    /// </summary>
    private static Vec4f GetStallPresetPileOffset(string? code, int index)
    {
        if (TryGetStallItemPreset(code, out StallItemPreset preset) && preset.PileOffsets.Length > 0)
        {
            Vec4f offset = preset.PileOffsets[GameMath.Clamp(index, 0, preset.PileOffsets.Length - 1)];
            return new Vec4f(offset.X, offset.Y, offset.Z, offset.W);
        }

        return UsesPinkappleFamilyPreset(code) ? PinkapplePileOffsets[GameMath.Clamp(index, 0, PinkapplePileOffsets.Length - 1)] : new Vec4f(0f, 0f, 0f, 0f);
    }

    private static float GetStallPresetPileScale(string? code, int index)
    {
        if (TryGetStallItemPreset(code, out StallItemPreset preset) && preset.PileScales.Length > 0)
        {
            return preset.PileScales[GameMath.Clamp(index, 0, preset.PileScales.Length - 1)];
        }

        return UsesPinkappleFamilyPreset(code) ? PinkapplePileScales[GameMath.Clamp(index, 0, PinkapplePileScales.Length - 1)] : 1f;
    }

    private static float GetStallPresetPileRotX(string? code, int index)
    {
        if (TryGetStallItemPreset(code, out StallItemPreset preset) && preset.PileRotX.Length > 0)
        {
            return preset.PileRotX[GameMath.Clamp(index, 0, preset.PileRotX.Length - 1)];
        }

        return UsesPinkappleFamilyPreset(code) ? PinkapplePileRotX[GameMath.Clamp(index, 0, PinkapplePileRotX.Length - 1)] : 0f;
    }

    private static float GetStallPresetPileRotZ(string? code, int index)
    {
        if (TryGetStallItemPreset(code, out StallItemPreset preset) && preset.PileRotZ.Length > 0)
        {
            return preset.PileRotZ[GameMath.Clamp(index, 0, preset.PileRotZ.Length - 1)];
        }

        return UsesPinkappleFamilyPreset(code) ? PinkapplePileRotZ[GameMath.Clamp(index, 0, PinkapplePileRotZ.Length - 1)] : 0f;
    }

    private static bool UsesPinkappleFamilyPreset(string? code)
        => !string.IsNullOrWhiteSpace(code) && PinkappleFamilyPresetCodes.Contains(code);

    private static bool UsesFruitOrVegetableCode(string? code)
        => !string.IsNullOrWhiteSpace(code)
            && (code.Contains(":fruit-", StringComparison.OrdinalIgnoreCase)
                || code.Contains(":vegetable-", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A preset exists only for profiles that list pile offsets.
    /// </summary>
    private static bool TryGetStallItemPreset(string? code, out StallItemPreset preset)
    {
        if (TryGetStallAutoPileProfile(code, out StallAutoPileProfileOverride? profile))
        {
            StallItemPreset? builtPreset = BuildStallItemPresetFromProfile(profile);
            if (builtPreset != null)
            {
                preset = builtPreset;
                return true;
            }
        }

        preset = null!;
        return false;
    }

    /// <summary>
    /// Reads the cache under lock but loads outside it, so two callers can load the same code; the
    /// later write replaces the earlier. A cached null still reports no profile.
    /// </summary>
    private static bool TryGetStallAutoPileProfile(string? code, out StallAutoPileProfileOverride? profile)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            profile = null;
            return false;
        }

        string normalizedCode = code.ToLowerInvariant();
        StallAutoPileProfileOverride? cachedProfile;
        bool cached;
        lock (AttributeDrivenAutoProfiles)
        {
            cached = AttributeDrivenAutoProfiles.TryGetValue(normalizedCode, out cachedProfile);
        }

        if (cached)
        {
            profile = cachedProfile;
            return cachedProfile != null;
        }

        StallAutoPileProfileOverride? loadedProfile = LoadStallAutoPileProfile(normalizedCode);
        lock (AttributeDrivenAutoProfiles)
        {
            AttributeDrivenAutoProfiles[normalizedCode] = loadedProfile;
        }

        profile = loadedProfile;
        return loadedProfile != null;
    }

    /// <summary>
    /// Tries the registry, then the item with that code, then the block, reading the stall profile
    /// attribute or its attributesByType match. It returns null without a primed world.
    /// </summary>
    private static StallAutoPileProfileOverride? LoadStallAutoPileProfile(string code)
    {
        StallAutoPileProfileOverride? registryProfile = ParseStallAutoPileProfile(ProduceAutoPileProfileRegistry.GetProfile(sharedApi, DebugProfile.Key, code));
        if (registryProfile != null)
        {
            return registryProfile;
        }

        AssetLocation? assetCode = AssetLocation.CreateOrNull(code);
        if (assetCode == null || sharedApi?.World == null)
        {
            return null;
        }

        CollectibleObject? collectible = sharedApi.World.GetItem(assetCode);
        collectible ??= sharedApi.World.GetBlock(assetCode);
        return ParseStallAutoPileProfile(GetCollectibleAttributeForCode(collectible, assetCode, StallAutoPileProfileAttributeKey));
    }

    /// <summary>
    /// Flattens profile entries into preset arrays, with yaw in W. Non-positive scales and
    /// multipliers become 1, and negative pile-count overrides become 0.
    /// </summary>
    private static StallItemPreset? BuildStallItemPresetFromProfile(StallAutoPileProfileOverride? profile)
    {
        if (profile?.PileOffsets == null || profile.PileOffsets.Length == 0)
        {
            return null;
        }

        int count = profile.PileOffsets.Length;
        Vec4f[] pileOffsets = new Vec4f[count];
        float[] pileScales = new float[count];
        float[] pileRotX = new float[count];
        float[] pileRotZ = new float[count];
        for (int i = 0; i < count; i++)
        {
            StallPileOffsetOverride entry = profile.PileOffsets[i];
            pileOffsets[i] = new Vec4f(entry.X, entry.Y, entry.Z, entry.RotY);
            pileScales[i] = entry.Scale > 0f ? entry.Scale : 1f;
            pileRotX[i] = entry.RotX;
            pileRotZ[i] = entry.RotZ;
        }

        return new StallItemPreset
        {
            ExtraScaleMultiplier = profile.ExtraScaleMultiplier > 0f ? profile.ExtraScaleMultiplier : 1f,
            ExtraSeparationMultiplier = profile.ExtraSeparationMultiplier > 0f ? profile.ExtraSeparationMultiplier : 1f,
            VisiblePileCountOverride = Math.Max(profile.VisiblePileCountOverride, 0),
            PileOffsets = pileOffsets,
            PileScales = pileScales,
            PileRotX = pileRotX,
            PileRotZ = pileRotZ,
        };
    }

    /// <summary>
    /// Chooses the table by stall size; indexes beyond it get the neutral adjustment.
    /// </summary>
    internal static ProduceStallAutoPileSlotAdjustment GetAutoPileSlotAdjustment(bool threeSlots, int slotIndex)
    {
        ProduceStallAutoPileSlotAdjustment[] adjustments = threeSlots
            ? Stall3AutoPileSlotAdjustments
            : Stall2AutoPileSlotAdjustments;
        if (slotIndex < 0 || slotIndex >= adjustments.Length)
        {
            return ProduceStallAutoPileSlotAdjustment.Neutral;
        }

        return adjustments[slotIndex];
    }

    /// <summary>
    /// Falls back to the full block cube when the block has no boxes, and clamps the index into
    /// range.
    /// </summary>
    private Cuboidf GetSlotBox(int slotIndex)
    {
        Cuboidf[] boxes = BlockProduceStall.GetNorthBoxesForBlock(Block);
        if (boxes.Length == 0)
        {
            return new Cuboidf(0f, 0f, 0f, 1f, 1f, 1f);
        }

        int safeIndex = GameMath.Clamp(slotIndex, 0, boxes.Length - 1);
        return boxes[safeIndex];
    }

    /// <summary>
    /// Label boxes follow the compartment boxes in the block's list; a missing one falls back to
    /// the compartment's own box.
    /// </summary>
    private Cuboidf GetLabelBox(int slotIndex)
    {
        Cuboidf[] boxes = BlockProduceStall.GetNorthBoxesForBlock(Block);
        int labelIndex = GetStallSlotCount() + slotIndex;
        if (labelIndex >= 0 && labelIndex < boxes.Length)
        {
            return boxes[labelIndex];
        }

        return GetSlotBox(slotIndex);
    }

    private static int GetCompartmentFirstSlot(int slotIndex)
    {
        return slotIndex * SlotsPerCompartment;
    }

    /// <summary>
    /// Capacity is built from the item's stack size and the server's configured stored-stack count
    /// for produce stalls.
    /// </summary>
    private static int GetCompartmentCapacity(int stackUnit)
        => ConfiguredStorageCapacity.ForStacks(stackUnit, CoreModSystem.ServerConfig.ProduceStallStoredStacks);

    private void EnsureInventory()
    {
        InventoryLifecycleHelper.Ensure(
            ref inventory,
            static () => new InventoryGeneric(InventorySlotCount, "producestall-0", null, null),
            null);
    }

    /// <summary>
    /// Forces the block mesh to be rebuilt and asks for a client redraw via MarkDirty(true).
    /// </summary>
    private void MarkVisualDirty()
    {
        meshesDirty = true;
        MarkDirty(true);
    }

    /// <summary>
    /// The stall's perish rate comes from the produce bin multiplier in the server config.
    /// </summary>
    private float GetTargetPerishRate()
    {
        return ProduceStoragePerishDefaults.ToFinalPerishRateFromConfig(
            CoreModSystem.ServerConfig.ProduceBinPerishMultiplier);
    }

    /// <summary>
    /// Per-item preset flattened from a profile for the debug editor; its arrays are all indexed by
    /// pile.
    /// </summary>
    private sealed class StallItemPreset
    {
        public float ExtraScaleMultiplier { get; init; } = 1f;
        public float ExtraSeparationMultiplier { get; init; } = 1f;
        public int VisiblePileCountOverride { get; init; }
        public Vec4f[] PileOffsets { get; init; } = Array.Empty<Vec4f>();
        public float[] PileScales { get; init; } = Array.Empty<float>();
        public float[] PileRotX { get; init; } = Array.Empty<float>();
        public float[] PileRotZ { get; init; } = Array.Empty<float>();
    }

    /// <summary>
    /// Parsed auto-pile profile. Nullable fields mean "not set", so the layout falls back to debug
    /// values or class defaults.
    /// </summary>
    private sealed class StallAutoPileProfileOverride
    {
        public string? Group { get; set; }
        public DisplayItemShapeClass? AutoClassOverride { get; set; }
        public bool? CustomProfilesDisabled { get; set; }
        public string? LayoutMode { get; set; }
        public float ExtraScaleMultiplier { get; set; } = 1f;
        public float ExtraSeparationMultiplier { get; set; } = 1f;
        public float? SurfacePitchDeg { get; set; }
        public float? WholePileYOffset { get; set; }
        public float? WholePileXOffset { get; set; }
        public float? WholePileZOffset { get; set; }
        public float? WholePileRotX { get; set; }
        public float? WholePileRotY { get; set; }
        public float? WholePileRotZ { get; set; }
        public float? FillWidth { get; set; }
        public float? FillDepth { get; set; }
        public float? SpreadMultiplier { get; set; }
        public float? BaseRise { get; set; }
        public float? StackRise { get; set; }
        public int VisiblePileCountOverride { get; set; }
        public int MaxVisiblePileCount { get; set; }
        public StallPileOffsetOverride[] PileOffsets { get; set; } = Array.Empty<StallPileOffsetOverride>();
    }

    /// <summary>
    /// One authored pile entry: offsets and rotations in degrees, and a scale where values of 0 or
    /// less are read as 1.
    /// </summary>
    private sealed class StallPileOffsetOverride
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float RotY { get; set; }
        public float RotX { get; set; }
        public float RotZ { get; set; }
        public float Scale { get; set; } = 1f;
    }
}
