/*
 * A wall-mounted display block entity that holds at most one item per peg. It only accepts items
 * whose code, code path or "clothescategory" attribute contains a keyword for the block's kind,
 * necklace display or pin display. The peg layout comes from the block code path: a path
 * containing "pindisplay" gets the 16-peg table, and any other path gets the 6-peg table. The
 * inventory is resized to match in Initialize, and again from saved data before the base class
 * reads it. OnInteract either places one item from the active hotbar slot or hands a stored item
 * back, and genTransformationMatrices builds one render matrix per peg.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace AlteVik.Features.AccessoryDisplay;

public sealed class BlockEntityAccessoryDisplayRack : BlockEntityDisplay
{
    // In-place pose adjustments (preserve wall placement, tweak object pose only).
    private static readonly Vec3f NecklaceDisplayTranslation = new(0f, -0.073125f, -0.040625f);
    private static readonly Vec3f NecklaceDisplayRotationDeg = new(12f, 90f, 37f);
    private const float NecklaceDisplayScale = 0.9f;
    /// <summary>
    /// The falcon emblem pose is only used on displays that are not necklace displays, and only for
    /// slots where IsFalconEmblemSlot returns true.
    /// </summary>
    private static readonly Vec3f FalconEmblemTranslation = new(0f, -0.068125f, -0.0075f);
    private static readonly Vec3f FalconEmblemRotationDeg = new(1f, 90f, 0f);
    private const float FalconEmblemScale = 0.67f;

    // Fixed slot centers in block space.
    // Necklace rack: 6 slots.
    private static readonly Vec3f[] NecklacePegCenters =
    {
        new(x: 0.15625f, y: 0.84375f, z: 0.06250f),
        new(x: 0.53125f, y: 0.84375f, z: 0.06250f),
        new(x: 0.84375f, y: 0.84375f, z: 0.06250f),
        new(x: 0.84375f, y: 0.40625f, z: 0.06250f),
        new(x: 0.53125f, y: 0.40625f, z: 0.06250f),
        new(x: 0.15625f, y: 0.40625f, z: 0.06250f)
    };

    // Pin display: 16 slots.
    private static readonly Vec3f[] PinPegCenters =
    {
        new(x: 0.15625f, y: 0.84375f, z: 0.046875f),
        new(x: 0.384375f, y: 0.84375f, z: 0.046875f),
        new(x: 0.61875f, y: 0.84375f, z: 0.046875f),
        new(x: 0.84375f, y: 0.84375f, z: 0.046875f),
        new(x: 0.15625f, y: 0.6250f, z: 0.046875f),
        new(x: 0.384375f, y: 0.6250f, z: 0.046875f),
        new(x: 0.61875f, y: 0.6250f, z: 0.046875f),
        new(x: 0.84375f, y: 0.6250f, z: 0.046875f),
        new(x: 0.15625f, y: 0.40625f, z: 0.046875f),
        new(x: 0.384375f, y: 0.40625f, z: 0.046875f),
        new(x: 0.61875f, y: 0.40625f, z: 0.046875f),
        new(x: 0.84375f, y: 0.40625f, z: 0.046875f),
        new(x: 0.15625f, y: 0.16250f, z: 0.046875f),
        new(x: 0.384375f, y: 0.16250f, z: 0.046875f),
        new(x: 0.61875f, y: 0.16250f, z: 0.046875f),
        new(x: 0.84375f, y: 0.16250f, z: 0.046875f)
    };

    /// <summary>
    /// The whole inventory object gets replaced when the slot count changes, so other code should
    /// not keep a reference to an old one.
    /// </summary>
    private InventoryGeneric inv;
    /// <summary>
    /// Cached in Initialize and read by the peg and transform code, while IsAllowedForThisDisplay
    /// reads the base Block property instead.
    /// </summary>
    private Block block;
    /// <summary>
    /// Keywords are matched as case-insensitive substrings, so short entries such as "pin" or
    /// "neck" also match inside longer words.
    /// </summary>
    private static readonly string[] NecklaceKeywords = { "necklace", "neck", "amulet", "pendant", "choker" };
    private static readonly string[] PinKeywords = { "emblem", "medallion", "elkmedallion", "elk-medallion", "badge", "pin" };

    public override InventoryBase Inventory => inv;

    public override string InventoryClassName => "slutvivaldisplayrack";

    public override string AttributeTransformCode => "onDisplayTransform";

    /// <summary>
    /// This is the slot count, not the number of filled slots.
    /// </summary>
    public override int DisplayedItems => inv.Count;

    public BlockEntityAccessoryDisplayRack()
    {
        // Every rack starts with the 6-slot necklace size and no API, and pin displays are
        // enlarged later by Initialize or FromTreeAttributes.
        inv = new InventoryGeneric(NecklacePegCenters.Length, "slutvival-displayrack-0", null, null);
    }

    public override void Initialize(ICoreAPI api)
    {
        // The resize runs before base.Initialize, so the inventory already has its final size when
        // the base class runs.
        block = api.World.BlockAccessor.GetBlock(Pos);
        EnsureInventorySizeForBlock(block);
        base.Initialize(api);
    }

    public bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
    {
        ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
        // The looked-at selection box index is clamped into the slot range. For example, with 6
        // slots an index of 9 becomes 5.
        int targetIndex = Math.Clamp(blockSel.SelectionBoxIndex, 0, inv.Count - 1);

        // An allowed item in hand only ever leads to a put attempt, while an empty or disallowed
        // hand falls through to taking.
        if (!hotbarSlot.Empty && IsAllowedForThisDisplay(hotbarSlot.Itemstack))
        {
            if (TryPut(byPlayer, hotbarSlot, targetIndex))
            {
                return true;
            }

            // If the targeted peg is already filled, the first empty peg is tried instead. When
            // the rack is full this returns -1, and TryPut then rejects it.
            int emptyIndex = FindFirstEmpty();
            return TryPut(byPlayer, hotbarSlot, emptyIndex);
        }

        // The targeted peg is taken from first, then the first filled peg. The call returns false
        // only when every slot is empty.
        if (TryTake(byPlayer, targetIndex))
        {
            return true;
        }

        int firstNonEmpty = FindFirstNonEmpty();
        return TryTake(byPlayer, firstNonEmpty);
    }

    private bool TryPut(IPlayer byPlayer, ItemSlot source, int index)
    {
        if (index < 0 || index >= inv.Count)
        {
            return false;
        }

        // Bounds, emptiness and the filter are checked here again, so both call sites in
        // OnInteract share the same rules.
        if (source.Empty || !inv[index].Empty)
        {
            return false;
        }

        if (!IsAllowedForThisDisplay(source.Itemstack))
        {
            return false;
        }

        // Only one item is split off the held stack. Both the player's slot and this block are
        // marked dirty so both sides update, and true asks for a client redraw.
        ItemStack stack = source.TakeOut(1);
        if (stack == null)
        {
            return false;
        }

        inv[index].Itemstack = stack;
        source.MarkDirty();
        MarkDirty(true);
        return true;
    }

    private bool TryTake(IPlayer byPlayer, int index)
    {
        if (index < 0 || index >= inv.Count)
        {
            return false;
        }

        if (inv[index].Empty)
        {
            return false;
        }

        // The whole slot stack is removed. If the player's inventory cannot take it, it is dropped
        // as an item entity at the block's horizontal center, 0.6 blocks above its base.
        ItemStack stack = inv[index].TakeOutWhole();
        if (stack == null)
        {
            return false;
        }

        if (!byPlayer.InventoryManager.TryGiveItemstack(stack))
        {
            Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 0.6, 0.5));
        }

        MarkDirty(true);
        return true;
    }

    /// <summary>
    /// The test depends on the block path. A block whose path contains neither "necklacedisplay"
    /// nor "pindisplay" accepts nothing. An item with clothescategory "neck" passes on a necklace
    /// display even when its code holds no keyword.
    /// </summary>
    private bool IsAllowedForThisDisplay(ItemStack stack)
    {
        if (stack?.Collectible?.Code == null)
        {
            return false;
        }

        string code = stack.Collectible.Code.ToString().ToLowerInvariant();
        string path = stack.Collectible.Code.Path.ToLowerInvariant();
        // A missing attribute tree or attribute gives an empty category, and an empty category
        // matches no keyword.
        string category = stack.Collectible.Attributes?["clothescategory"].AsString("")?.ToLowerInvariant() ?? "";
        string blockPath = (Block?.Code?.Path ?? "").ToLowerInvariant();
        bool isNecklaceDisplay = blockPath.Contains("necklacedisplay", StringComparison.OrdinalIgnoreCase);
        bool isPinDisplay = blockPath.Contains("pindisplay", StringComparison.OrdinalIgnoreCase);

        if (isNecklaceDisplay)
        {
            return ContainsAny(code, NecklaceKeywords) ||
                   ContainsAny(path, NecklaceKeywords) ||
                   ContainsAny(category, NecklaceKeywords);
        }

        if (isPinDisplay)
        {
            return ContainsAny(code, PinKeywords) ||
                   ContainsAny(path, PinKeywords) ||
                   ContainsAny(category, PinKeywords);
        }

        return false;
    }

    /// <summary>
    /// Scans the keywords in order and stops at the first case-insensitive substring hit. An empty
    /// haystack matches nothing.
    /// </summary>
    private static bool ContainsAny(string haystack, string[] needles)
    {
        foreach (string needle in needles)
        {
            if (haystack.Contains(needle, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns -1 when no slot qualifies, and callers rely on the bounds check in TryPut or TryTake
    /// to reject it.
    /// </summary>
    private int FindFirstEmpty()
    {
        for (int i = 0; i < inv.Count; i++)
        {
            if (inv[i].Empty)
            {
                return i;
            }
        }

        return -1;
    }

    private int FindFirstNonEmpty()
    {
        for (int i = 0; i < inv.Count; i++)
        {
            if (!inv[i].Empty)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Each matrix moves to the block center, rotates by the shape's Y rotation, then offsets to
    /// the peg relative to that center. The final -0.5 shift on X and Z puts a mesh's center on the
    /// peg. For example, peg (0.15625, 0.84375, 0.0625) with rotY 0 gives 0.5 - 0.34375 - 0.5 =
    /// -0.34375 on X, so a mesh centered at 0.5 lands at X 0.15625.
    /// </summary>
    protected override float[][] genTransformationMatrices()
    {
        Vec3f[] pegCenters = GetPegCentersForBlock();
        float[][] tfMatrices = new float[pegCenters.Length][];
        // This is 0 when the block or its shape is missing, which leaves the pegs unrotated.
        float rotY = block?.Shape?.rotateY ?? 0f;
        bool isNecklaceDisplay = (block?.Code?.Path ?? "").Contains("necklacedisplay", StringComparison.OrdinalIgnoreCase);

        for (int i = 0; i < tfMatrices.Length; i++)
        {
            Vec3f p = pegCenters[i];

            Matrixf mat = new Matrixf()
                .Translate(0.5f, 0, 0.5f)
                .RotateYDeg(rotY)
                .Translate(p.X - 0.5f, p.Y, p.Z - 0.5f);

            // On a necklace display every slot gets the necklace pose. On other displays only
            // falcon emblem items get an extra pose, and all other items keep the plain peg
            // placement.
            if (isNecklaceDisplay)
            {
                mat = mat
                    .Translate(
                        NecklaceDisplayTranslation.X,
                        NecklaceDisplayTranslation.Y,
                        NecklaceDisplayTranslation.Z)
                    .RotateXDeg(NecklaceDisplayRotationDeg.X)
                    .RotateYDeg(NecklaceDisplayRotationDeg.Y)
                    .RotateZDeg(NecklaceDisplayRotationDeg.Z)
                    .Scale(NecklaceDisplayScale, NecklaceDisplayScale, NecklaceDisplayScale);
            }
            else if (IsFalconEmblemSlot(i))
            {
                mat = mat
                    .Translate(
                        FalconEmblemTranslation.X,
                        FalconEmblemTranslation.Y,
                        FalconEmblemTranslation.Z)
                    .RotateXDeg(FalconEmblemRotationDeg.X)
                    .RotateYDeg(FalconEmblemRotationDeg.Y)
                    .RotateZDeg(FalconEmblemRotationDeg.Z)
                    .Scale(FalconEmblemScale, FalconEmblemScale, FalconEmblemScale);
            }

            tfMatrices[i] = mat.Translate(-0.5f, 0f, -0.5f).Values;
        }

        return tfMatrices;
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        // With no current selection, only the base info is shown. Otherwise only the name of the
        // item in the looked-at slot, or "Empty", is appended.
        if (forPlayer.CurrentBlockSelection == null)
        {
            base.GetBlockInfo(forPlayer, sb);
            return;
        }

        int index = Math.Clamp(forPlayer.CurrentBlockSelection.SelectionBoxIndex, 0, inv.Count - 1);
        ItemSlot slot = inv[index];
        sb.AppendLine(slot.Empty ? Lang.Get("Empty") : slot.Itemstack.GetName());
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // The inventory is resized from the saved slot count before the base class reads the
        // slots, and the block is redrawn afterwards.
        EnsureInventorySizeFromTree(tree);
        base.FromTreeAttributes(tree, worldForResolving);
        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    private Vec3f[] GetPegCentersForBlock()
    {
        string path = block?.Code?.Path ?? "";
        // A path containing "pindisplay" selects the 16-peg table, and every other path, including
        // an empty one, selects the 6-peg table.
        return path.Contains("pindisplay", StringComparison.OrdinalIgnoreCase)
            ? PinPegCenters
            : NecklacePegCenters;
    }

    private void EnsureInventorySizeForBlock(Block targetBlock)
    {
        string path = targetBlock?.Code?.Path ?? "";
        int targetCount = path.Contains("pindisplay", StringComparison.OrdinalIgnoreCase)
            ? PinPegCenters.Length
            : NecklacePegCenters.Length;

        if (inv.Count == targetCount)
        {
            return;
        }

        // Only the first min(old, new) slots are moved across. For example, going from 16 to 6
        // slots moves slots 0 through 5.
        InventoryGeneric resized = new InventoryGeneric(targetCount, "slutvival-displayrack-0", Api, null);
        int copyCount = Math.Min(inv.Count, resized.Count);
        for (int i = 0; i < copyCount; i++)
        {
            if (!inv[i].Empty)
            {
                resized[i].Itemstack = inv[i].TakeOutWhole();
            }
        }

        inv = resized;
    }

    private void EnsureInventorySizeFromTree(ITreeAttribute tree)
    {
        // A missing inventory subtree, or a qslots value of zero or less, keeps the current
        // inventory. Otherwise a fresh empty inventory of that size is created for the base class
        // to fill.
        ITreeAttribute invTree = tree.GetTreeAttribute("inventory");
        if (invTree == null)
        {
            return;
        }

        int qslots = invTree.GetInt("qslots", 0);
        if (qslots <= 0 || qslots == inv.Count)
        {
            return;
        }

        inv = new InventoryGeneric(qslots, "slutvival-displayrack-0", Api, null);
    }

    /// <summary>
    /// Needs "falcon" in the item's code, path or display name, plus "emblem", "medallion" or "pin"
    /// in its code or path.
    /// </summary>
    private bool IsFalconEmblemSlot(int index)
    {
        if (index < 0 || index >= inv.Count)
        {
            return false;
        }

        ItemStack stack = inv[index].Itemstack;
        if (stack?.Collectible?.Code == null)
        {
            return false;
        }

        string code = stack.Collectible.Code.ToString().ToLowerInvariant();
        string path = stack.Collectible.Code.Path.ToLowerInvariant();
        string name = "";
        // Any exception from GetName is swallowed and the name stays empty, so only the code and
        // path are checked for "falcon" in that case.
        try
        {
            name = stack.GetName().ToLowerInvariant();
        }
        catch
        {
        }

        bool isFalcon = code.Contains("falcon") || path.Contains("falcon") || name.Contains("falcon");
        bool isEmblemKind = code.Contains("emblem") || code.Contains("medallion") || code.Contains("pin")
            || path.Contains("emblem") || path.Contains("medallion") || path.Contains("pin");

        return isFalcon && isEmblemKind;
    }
}
