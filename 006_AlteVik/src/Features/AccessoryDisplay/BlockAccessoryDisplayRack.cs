/*
 * Provides a wall rack whose placed block exposes one selectable box per peg: six for necklaces,
 * or sixteen for pins when the code path contains "pindisplay". The trailing facing variant picks
 * one of four box sets, each derived once, when the type is first used, from a north-facing set. A
 * click passes a land-claim use check, then the base block, and only then reaches the rack block
 * entity.
 */
using AlteVik.Shared.Util;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Features.AccessoryDisplay;

public sealed class BlockAccessoryDisplayRack : Block
{
    /// <summary>
    /// Necklace peg centres in block units, two rows of three; BuildPegBoxes keeps this order, so
    /// it fixes each box's index.
    /// </summary>
    private static readonly Vec3f[] NecklacePegCenters =
    [
        new(0.15625f, 0.84375f, 0.0625f),
        new(0.53125f, 0.84375f, 0.0625f),
        new(0.84375f, 0.84375f, 0.0625f),
        new(0.84375f, 0.40625f, 0.0625f),
        new(0.53125f, 0.40625f, 0.0625f),
        new(0.15625f, 0.40625f, 0.0625f)
    ];

    private static readonly Vec3f[] PinPegCenters =
    [
        new(0.15625f, 0.84375f, 0.046875f),
        new(0.384375f, 0.84375f, 0.046875f),
        new(0.61875f, 0.84375f, 0.046875f),
        new(0.84375f, 0.84375f, 0.046875f),
        new(0.15625f, 0.625f, 0.046875f),
        new(0.384375f, 0.625f, 0.046875f),
        new(0.61875f, 0.625f, 0.046875f),
        new(0.84375f, 0.625f, 0.046875f),
        new(0.15625f, 0.40625f, 0.046875f),
        new(0.384375f, 0.40625f, 0.046875f),
        new(0.61875f, 0.40625f, 0.046875f),
        new(0.84375f, 0.40625f, 0.046875f),
        new(0.15625f, 0.1625f, 0.046875f),
        new(0.384375f, 0.1625f, 0.046875f),
        new(0.61875f, 0.1625f, 0.046875f),
        new(0.84375f, 0.1625f, 0.046875f)
    ];

    /// <summary>
    /// Must stay below NecklacePegCenters, since static initializers run in text order. With half
    /// sizes 0.1, the first centre (0.15625, 0.84375) gives X 0.05625 to 0.25625, Y 0.74375 to
    /// 0.94375, Z 0 to 0.1875.
    /// </summary>
    private static readonly Cuboidf[] NecklaceNorthSelectionBoxes = BuildPegBoxes(NecklacePegCenters, 0.1f, 0.1f);
    /// <summary>
    /// Derived from the north set via RotateBoxes with steps 1, 2 and 3, so each must be declared
    /// after it.
    /// </summary>
    private static readonly Cuboidf[] NecklaceEastSelectionBoxes = BlockBoxUtil.RotateBoxes(NecklaceNorthSelectionBoxes, 1);
    private static readonly Cuboidf[] NecklaceSouthSelectionBoxes = BlockBoxUtil.RotateBoxes(NecklaceNorthSelectionBoxes, 2);
    private static readonly Cuboidf[] NecklaceWestSelectionBoxes = BlockBoxUtil.RotateBoxes(NecklaceNorthSelectionBoxes, 3);

    /// <summary>
    /// Four rows of four pin boxes, top to bottom, each 2/16 square and only Z 0.5/16 to 1/16 deep;
    /// the order fixes each peg's box index.
    /// </summary>
    private static readonly Cuboidf[] PinNorthSelectionBoxes =
    [
        BlockBoxUtil.Box(1.5f / 16f, 12.5f / 16f, 0.5f / 16f, 3.5f / 16f, 14.5f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(5.15f / 16f, 12.5f / 16f, 0.5f / 16f, 7.15f / 16f, 14.5f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(8.9f / 16f, 12.5f / 16f, 0.5f / 16f, 10.9f / 16f, 14.5f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(12.5f / 16f, 12.5f / 16f, 0.5f / 16f, 14.5f / 16f, 14.5f / 16f, 1.0f / 16f),

        BlockBoxUtil.Box(1.5f / 16f, 9.0f / 16f, 0.5f / 16f, 3.5f / 16f, 11.0f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(5.15f / 16f, 9.0f / 16f, 0.5f / 16f, 7.15f / 16f, 11.0f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(8.9f / 16f, 9.0f / 16f, 0.5f / 16f, 10.9f / 16f, 11.0f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(12.5f / 16f, 9.0f / 16f, 0.5f / 16f, 14.5f / 16f, 11.0f / 16f, 1.0f / 16f),

        BlockBoxUtil.Box(1.5f / 16f, 5.5f / 16f, 0.5f / 16f, 3.5f / 16f, 7.5f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(5.15f / 16f, 5.5f / 16f, 0.5f / 16f, 7.15f / 16f, 7.5f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(8.9f / 16f, 5.5f / 16f, 0.5f / 16f, 10.9f / 16f, 7.5f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(12.5f / 16f, 5.5f / 16f, 0.5f / 16f, 14.5f / 16f, 7.5f / 16f, 1.0f / 16f),

        BlockBoxUtil.Box(1.5f / 16f, 1.6f / 16f, 0.5f / 16f, 3.5f / 16f, 3.6f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(5.15f / 16f, 1.6f / 16f, 0.5f / 16f, 7.15f / 16f, 3.6f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(8.9f / 16f, 1.6f / 16f, 0.5f / 16f, 10.9f / 16f, 3.6f / 16f, 1.0f / 16f),
        BlockBoxUtil.Box(12.5f / 16f, 1.6f / 16f, 0.5f / 16f, 14.5f / 16f, 3.6f / 16f, 1.0f / 16f)
    ];
    private static readonly Cuboidf[] PinEastSelectionBoxes = BlockBoxUtil.RotateBoxes(PinNorthSelectionBoxes, 1);
    private static readonly Cuboidf[] PinSouthSelectionBoxes = BlockBoxUtil.RotateBoxes(PinNorthSelectionBoxes, 2);
    private static readonly Cuboidf[] PinWestSelectionBoxes = BlockBoxUtil.RotateBoxes(PinNorthSelectionBoxes, 3);

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Lets the placed rack handle clicks before the item held in hand.
        PlacedPriorityInteract = true;
    }

    /// <summary>
    /// Makes the engine select individual peg boxes instead of the block as a whole.
    /// </summary>
    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        // A missing Code gives an empty path and so the necklace layout; the pin match ignores
        // case.
        string code = Code?.Path ?? "";
        return code.Contains("pindisplay", System.StringComparison.OrdinalIgnoreCase)
            ? GetBoxesForFacing(PinNorthSelectionBoxes, PinEastSelectionBoxes, PinSouthSelectionBoxes, PinWestSelectionBoxes)
            : GetBoxesForFacing(NecklaceNorthSelectionBoxes, NecklaceEastSelectionBoxes, NecklaceSouthSelectionBoxes, NecklaceWestSelectionBoxes);
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        // Denied use rights return false before the base block or the rack entity can act.
        if (!world.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.Use))
        {
            return false;
        }

        // Base behaviours go first; the rack sees only clicks they leave unhandled.
        if (base.OnBlockInteractStart(world, byPlayer, blockSel))
        {
            return true;
        }

        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityAccessoryDisplayRack rack)
        {
            return rack.OnInteract(byPlayer, blockSel);
        }

        // With no rack entity at this position, the base result is returned.
        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    private static Cuboidf[] BuildPegBoxes(Vec3f[] centers, float halfW, float halfH)
    {
        var boxes = new Cuboidf[centers.Length];
        for (int i = 0; i < centers.Length; i++)
        {
            var c = centers[i];
            // Depth is fixed at Z 0 to 3/16; each centre's Z value is not used.
            boxes[i] = new Cuboidf(c.X - halfW, c.Y - halfH, 0f, c.X + halfW, c.Y + halfH, 3f / 16f);
        }

        return boxes;
    }

    private Cuboidf[] GetBoxesForFacing(Cuboidf[] north, Cuboidf[] east, Cuboidf[] south, Cuboidf[] west)
    {
        // Any variant other than east, south or west, north included, returns the north set.
        return Code.EndVariant() switch
        {
            "east" => east,
            "south" => south,
            "west" => west,
            _ => north
        };
    }
}
