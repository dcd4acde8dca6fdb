/*
 * Tests whether blocks laid out around a center position match one of three ritual layouts:
 * elemental infusion, the rust ritual and the pyrolysis ritual. Each method reads blocks only on
 * the center's own Y layer, at fixed X/Z offsets from posIn, and sorts them into three groups:
 * runes, crystals or torches, and candles. A method returns true only when every tested cell of
 * all three groups holds the expected kind of block. The methods share no state and need no call
 * order; each returns false on the client side or when posIn is null, so callers get a plain
 * yes/no and must act on it themselves.
 */
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.block.lightsource;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system;

public partial class ModSystemWorldMagic : ModSystem
{
    /// <summary>
    /// Requires three rings around the center: elemental crystals at the knight-move offsets (1,2),
    /// (2,1), (1,-2) and (2,-1), magic runes on the four orthogonal neighbours, and mage candles on
    /// the four corners at (±2,±2). Matching uses is, so subclasses of these block types also
    /// count. For example, centered at (10, 5, 10), candles are needed at (12,5,12), (12,5,8),
    /// (8,5,12) and (8,5,8).
    /// </summary>
    public bool RunCheckForWorldMagicTypeElementalInfusion(IWorldAccessor worldIn, BlockPos posIn)
    {
        // Each flag records whether one group matched; all start false, so skipping the guarded
        // block below yields false.
        var first = false;
        var second = false;
        var third = false;
        // Only the server evaluates the pattern; on a client all flags stay false and the method
        // returns false.
        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            // A null center gives false instead of a NullReferenceException from AddCopy.
            if (posIn != null)
            {
                // AddCopy returns new positions, leaving posIn unchanged; every offset keeps Y at
                // 0, so the whole layout lies on the center's layer.
                var pos1X1Z2 = posIn.AddCopy(1, 0, 2);
                var pos2X1Z1 = posIn.AddCopy(2, 0, 1);
                var pos1X1Z3 = posIn.AddCopy(1, 0, -2);
                var pos2X1Z3 = posIn.AddCopy(2, 0, -1);
                var pos3X1Z1 = posIn.AddCopy(-1, 0, 2);
                var pos3X1Z2 = posIn.AddCopy(-2, 0, 1);
                var pos3X1Z3 = posIn.AddCopy(-1, 0, -2);
                var pos3X1Z4 = posIn.AddCopy(-2, 0, -1);
                // Each lookup rebuilds the position from its X, Y and Z, with the fourth BlockPos
                // argument set to 0.
                var block11 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1X1Z2.X, pos1X1Z2.Y, pos1X1Z2.Z, 0));
                var block21 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos2X1Z1.X, pos2X1Z1.Y, pos2X1Z1.Z, 0));
                var block31 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1X1Z3.X, pos1X1Z3.Y, pos1X1Z3.Z, 0));
                var block41 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos2X1Z3.X, pos2X1Z3.Y, pos2X1Z3.Z, 0));
                var block51 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos3X1Z1.X, pos3X1Z1.Y, pos3X1Z1.Z, 0));
                var block61 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos3X1Z2.X, pos3X1Z2.Y, pos3X1Z2.Z, 0));
                var block71 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos3X1Z3.X, pos3X1Z3.Y, pos3X1Z3.Z, 0));
                var block81 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos3X1Z4.X, pos3X1Z4.Y, pos3X1Z4.Z, 0));
                var pos1X0Z1 = posIn.AddCopy(-1, 0, 0);
                var pos1X2Z1 = posIn.AddCopy(1, 0, 0);
                var pos2X0Z1 = posIn.AddCopy(0, 0, -1);
                var pos2X2Z1 = posIn.AddCopy(0, 0, 1);
                var pos1X2Z2 = posIn.AddCopy(1, 0, 1);
                var pos2X3Z1 = posIn.AddCopy(-1, 0, 1);
                var pos3X0Z1 = posIn.AddCopy(1, 0, -1);
                var posXNeg1ZNeg1 = posIn.AddCopy(-1, 0, -1);
                var block12 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1X0Z1.X, pos1X0Z1.Y, pos1X0Z1.Z, 0));
                var block22 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1X2Z1.X, pos1X2Z1.Y, pos1X2Z1.Z, 0));
                var block32 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos2X0Z1.X, pos2X0Z1.Y, pos2X0Z1.Z, 0));
                var block42 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos2X2Z1.X, pos2X2Z1.Y, pos2X2Z1.Z, 0));
                var block52 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1X2Z2.X, pos1X2Z2.Y, pos1X2Z2.Z, 0));
                var block62 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos2X3Z1.X, pos2X3Z1.Y, pos2X3Z1.Z, 0));
                var block72 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos3X0Z1.X, pos3X0Z1.Y, pos3X0Z1.Z, 0));
                var block82 = worldIn.BlockAccessor.GetBlock(new BlockPos(posXNeg1ZNeg1.X, posXNeg1ZNeg1.Y, posXNeg1ZNeg1.Z, 0));
                // The outer corners, two blocks out on both axes, form the candle group.
                var pos1X2Z3 = posIn.AddCopy(2, 0, 2);
                var pos1X2ZNeg2 = posIn.AddCopy(2, 0, -2);
                var pos1XNeg2Z2 = posIn.AddCopy(-2, 0, 2);
                var pos1XNeg2ZNeg2 = posIn.AddCopy(-2, 0, -2);
                var block13 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1X2Z3.X, pos1X2Z3.Y, pos1X2Z3.Z, 0));
                var block23 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1X2ZNeg2.X, pos1X2ZNeg2.Y, pos1X2ZNeg2.Z, 0));
                var block33 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1XNeg2Z2.X, pos1XNeg2Z2.Y, pos1XNeg2Z2.Z, 0));
                var block43 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1XNeg2ZNeg2.X, pos1XNeg2ZNeg2.Y, pos1XNeg2ZNeg2.Z, 0));
                // Any other block in one of these cells, including air, leaves first false and so
                // fails the whole check.
                if (block11 is BlockElementalCrystalRM && block21 is BlockElementalCrystalRM &&
                    block31 is BlockElementalCrystalRM && block41 is BlockElementalCrystalRM)
                    first = true;
                // Runes must be at (-1,0), (1,0), (0,-1) and (0,1), directly beside the center.
                if (block12 is BlockMagicRuneRM && block22 is BlockMagicRuneRM && block32 is BlockMagicRuneRM &&
                    block42 is BlockMagicRuneRM)
                    second = true;
                // Candles must stand on all four (±2,±2) corners.
                if (block13 is BlockMageCandleRM && block23 is BlockMageCandleRM && block33 is BlockMageCandleRM &&
                    block43 is BlockMageCandleRM)
                    third = true;
            }
        }

        // All three groups must match; each group is read and tested on its own, so a failing
        // group does not stop the others from being evaluated.
        return first && second && third;
    }

    /// <summary>
    /// Checks a layout reaching three blocks out from the center: sixteen magic runes in four
    /// diamonds, mana torches with manatorch-light- in their code path on the four orthogonal
    /// neighbours, and mage candles three blocks out along each axis. Returns true only when all
    /// three groups match, and false on a client or for a null posIn.
    /// </summary>
    public bool RunPatternCheckForRitualOfTheRust1(IWorldAccessor worldIn, BlockPos posIn)
    {
        var first = false;
        var second = false;
        var third = false;
        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            if (posIn != null)
            {
                // pos1 to pos4 are the torch cells, pos5 to pos20 the rune cells and pos21 to
                // pos24 the candle cells.
                var pos1 = posIn.AddCopy(0, 0, 1);
                var pos2 = posIn.AddCopy(0, 0, -1);
                var pos3 = posIn.AddCopy(1, 0, 0);
                var pos4 = posIn.AddCopy(-1, 0, 0);
                var pos5 = posIn.AddCopy(-1, 0, -2);
                var pos6 = posIn.AddCopy(-1, 0, 2);
                var pos7 = posIn.AddCopy(-2, 0, -1);
                var pos8 = posIn.AddCopy(-2, 0, 1);
                var pos9 = posIn.AddCopy(-2, 0, -3);
                var pos10 = posIn.AddCopy(-2, 0, 3);
                var pos11 = posIn.AddCopy(-3, 0, -2);
                var pos12 = posIn.AddCopy(-3, 0, 2);
                var pos13 = posIn.AddCopy(1, 0, -2);
                var pos14 = posIn.AddCopy(1, 0, 2);
                var pos15 = posIn.AddCopy(2, 0, -1);
                var pos16 = posIn.AddCopy(2, 0, 1);
                var pos17 = posIn.AddCopy(2, 0, -3);
                var pos18 = posIn.AddCopy(2, 0, 3);
                var pos19 = posIn.AddCopy(3, 0, -2);
                var pos20 = posIn.AddCopy(3, 0, 2);
                var pos21 = posIn.AddCopy(0, 0, 3);
                var pos22 = posIn.AddCopy(0, 0, -3);
                var pos23 = posIn.AddCopy(3, 0, 0);
                var pos24 = posIn.AddCopy(-3, 0, 0);
                // The rune cells are the four orthogonal neighbours of each corner cell at
                // (±2,±2); for the (-2,-2) corner these are (-1,-2), (-2,-1), (-2,-3) and (-3,-2).
                // The corner cells themselves are not read.
                var block = worldIn.BlockAccessor.GetBlock(new BlockPos(pos5.X, pos5.Y, pos5.Z, 0));
                var block1 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos6.X, pos6.Y, pos6.Z, 0));
                var block2 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos7.X, pos7.Y, pos7.Z, 0));
                var block3 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos8.X, pos8.Y, pos8.Z, 0));
                var block4 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos9.X, pos9.Y, pos9.Z, 0));
                var block5 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos10.X, pos10.Y, pos10.Z, 0));
                var block6 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos11.X, pos11.Y, pos11.Z, 0));
                var block7 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos12.X, pos12.Y, pos12.Z, 0));
                var block8 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos13.X, pos13.Y, pos13.Z, 0));
                var block9 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos14.X, pos14.Y, pos14.Z, 0));
                var block10 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos15.X, pos15.Y, pos15.Z, 0));
                var block11 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos16.X, pos16.Y, pos16.Z, 0));
                var block12 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos17.X, pos17.Y, pos17.Z, 0));
                var block13 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos18.X, pos18.Y, pos18.Z, 0));
                var block14 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos19.X, pos19.Y, pos19.Z, 0));
                var block15 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos20.X, pos20.Y, pos20.Z, 0));
                // All sixteen rune cells must hold a BlockMagicRuneRM for the first group to
                // match.
                if (block is BlockMagicRuneRM && block1 is BlockMagicRuneRM && block2 is BlockMagicRuneRM &&
                    block3 is BlockMagicRuneRM && block4 is BlockMagicRuneRM && block5 is BlockMagicRuneRM &&
                    block6 is BlockMagicRuneRM && block7 is BlockMagicRuneRM && block8 is BlockMagicRuneRM &&
                    block9 is BlockMagicRuneRM && block10 is BlockMagicRuneRM && block11 is BlockMagicRuneRM &&
                    block12 is BlockMagicRuneRM && block13 is BlockMagicRuneRM && block14 is BlockMagicRuneRM &&
                    block15 is BlockMagicRuneRM)
                    first = true;
                var block31 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1.X, pos1.Y, pos1.Z, 0));
                var block32 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos2.X, pos2.Y, pos2.Z, 0));
                var block33 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos3.X, pos3.Y, pos3.Z, 0));
                var block34 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos4.X, pos4.Y, pos4.Z, 0));
                // Torches are matched by a substring of the block code path, not by class, so any
                // block whose path contains manatorch-light- passes, whatever follows the hyphen.
                if (block31.Code.Path.Contains("manatorch-light-") && block32.Code.Path.Contains("manatorch-light-") &&
                    block33.Code.Path.Contains("manatorch-light-") && block34.Code.Path.Contains("manatorch-light-"))
                    second = true;
                // Candles sit three blocks out on each axis; centered at (100, 64, 200) they are
                // read at (100,64,203), (100,64,197), (103,64,200) and (97,64,200).
                var block21 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos21.X, pos21.Y, pos21.Z, 0));
                var block22 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos22.X, pos22.Y, pos22.Z, 0));
                var block23 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos23.X, pos23.Y, pos23.Z, 0));
                var block24 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos24.X, pos24.Y, pos24.Z, 0));
                if (block21 is BlockMageCandleRM && block22 is BlockMageCandleRM && block23 is BlockMageCandleRM &&
                    block24 is BlockMageCandleRM)
                    third = true;
            }
        }

        // True only when runes, light torches and candles all matched.
        return first && second && third;
    }


    /// <summary>
    /// Applies the same three-group test as the rust ritual with a different layout. The torches on
    /// the four orthogonal neighbours must have manatorch-dark- in their code path, and the candles
    /// move to the diagonal corners at (±3,±3). The runes are read along diagonals running out from
    /// the center on the negative X side. Returns false on a client or for a null posIn.
    /// </summary>
    public bool RunPatternCheckForRitualOfPyrolysis1(IWorldAccessor worldIn, BlockPos posIn)
    {
        var first = false;
        var second = false;
        var third = false;
        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            if (posIn != null)
            {
                string darkOrLight = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart();
                // As in the rust check, pos1 to pos4 are the torch cells, pos5 to pos20 the rune
                // cells and pos21 to pos24 the candle cells.
                var pos1 = posIn.AddCopy(0, 0, 1);
                var pos2 = posIn.AddCopy(0, 0, -1);
                var pos3 = posIn.AddCopy(1, 0, 0);
                var pos4 = posIn.AddCopy(-1, 0, 0);
                var pos5 = posIn.AddCopy(-1, 0, -1);
                var pos6 = posIn.AddCopy(-2, 0, -2);
                var pos7 = posIn.AddCopy(-3, 0, -2);
                var pos8 = posIn.AddCopy(-2, 0, -3);
                var pos9 = posIn.AddCopy(-1, 0, 1);
                var pos10 = posIn.AddCopy(-2, 0, 2);
                var pos11 = posIn.AddCopy(-3, 0, 2);
                var pos12 = posIn.AddCopy(-2, 0, 3);
                var pos13 = posIn.AddCopy(-1, 0, -1);
                var pos14 = posIn.AddCopy(-2, 0, -2);
                var pos15 = posIn.AddCopy(-3, 0, -2);
                var pos16 = posIn.AddCopy(-2, 0, -3);
                var pos17 = posIn.AddCopy(-1, 0, 1);
                var pos18 = posIn.AddCopy(-2, 0, 2);
                var pos19 = posIn.AddCopy(-3, 0, 2);
                var pos20 = posIn.AddCopy(-2, 0, 3);
                var pos21 = posIn.AddCopy(3, 0, 3);
                var pos22 = posIn.AddCopy(3, 0, -3);
                var pos23 = posIn.AddCopy(-3, 0, 3);
                var pos24 = posIn.AddCopy(-3, 0, -3);
                // Along the (-1,-1) diagonal, runes are read at (-1,-1) and (-2,-2), then at
                // (-3,-2) and (-2,-3) beside that second cell; the (-1,1) diagonal mirrors this
                // with positive Z.
                var block5 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos5.X, pos5.Y, pos5.Z, 0));
                var block6 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos6.X, pos6.Y, pos6.Z, 0));
                var block7 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos7.X, pos7.Y, pos7.Z, 0));
                var block8 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos8.X, pos8.Y, pos8.Z, 0));
                var block9 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos9.X, pos9.Y, pos9.Z, 0));
                var block10 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos10.X, pos10.Y, pos10.Z, 0));
                var block11 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos11.X, pos11.Y, pos11.Z, 0));
                var block12 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos12.X, pos12.Y, pos12.Z, 0));
                var block13 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos13.X, pos13.Y, pos13.Z, 0));
                var block14 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos14.X, pos14.Y, pos14.Z, 0));
                var block15 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos15.X, pos15.Y, pos15.Z, 0));
                var block16 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos16.X, pos16.Y, pos16.Z, 0));
                var block17 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos17.X, pos17.Y, pos17.Z, 0));
                var block18 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos18.X, pos18.Y, pos18.Z, 0));
                var block19 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos19.X, pos19.Y, pos19.Z, 0));
                var block20 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos20.X, pos20.Y, pos20.Z, 0));
                // Every rune cell read above must hold a BlockMagicRuneRM for the first group to
                // match.
                if (block5 is BlockMagicRuneRM && block6 is BlockMagicRuneRM && block7 is BlockMagicRuneRM &&
                    block8 is BlockMagicRuneRM && block9 is BlockMagicRuneRM && block10 is BlockMagicRuneRM &&
                    block11 is BlockMagicRuneRM && block12 is BlockMagicRuneRM && block13 is BlockMagicRuneRM &&
                    block14 is BlockMagicRuneRM && block15 is BlockMagicRuneRM && block16 is BlockMagicRuneRM &&
                    block17 is BlockMagicRuneRM && block18 is BlockMagicRuneRM && block19 is BlockMagicRuneRM &&
                    block20 is BlockMagicRuneRM)
                    first = true;
                var block31 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1.X, pos1.Y, pos1.Z, 0));
                var block32 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos2.X, pos2.Y, pos2.Z, 0));
                var block33 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos3.X, pos3.Y, pos3.Z, 0));
                var block34 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos4.X, pos4.Y, pos4.Z, 0));
                // The torch test is the same substring match as in the rust check but with
                // manatorch-dark-, so a torch passes there only if its code path also contains
                // manatorch-dark-.
                if (block31.Code.Path.Contains("manatorch-dark-") && block32.Code.Path.Contains("manatorch-dark-") &&
                    block33.Code.Path.Contains("manatorch-dark-") && block34.Code.Path.Contains("manatorch-dark-"))
                    second = true;
                // Candles sit on the far corners; centered at (0, 70, 0) they are read at
                // (3,70,3), (3,70,-3), (-3,70,3) and (-3,70,-3).
                var block21 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos21.X, pos21.Y, pos21.Z, 0));
                var block22 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos22.X, pos22.Y, pos22.Z, 0));
                var block23 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos23.X, pos23.Y, pos23.Z, 0));
                var block24 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos24.X, pos24.Y, pos24.Z, 0));
                // All four corner cells must hold a BlockMageCandleRM.
                if (block21 is BlockMageCandleRM && block22 is BlockMageCandleRM && block23 is BlockMageCandleRM &&
                    block24 is BlockMageCandleRM)
                    third = true;
            }
        }

        // True only when runes, dark torches and corner candles all matched.
        return first && second && third;
    }
}
