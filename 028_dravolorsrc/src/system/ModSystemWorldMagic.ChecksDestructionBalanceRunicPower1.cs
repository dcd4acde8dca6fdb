/*
 * Checks whether the blocks around a centre position form one of three flat ritual layouts,
 * returning true only when every required cell holds the right kind of block. Each method runs the
 * same path: on the server, with a non-null centre, it computes fixed X/Z offsets at the centre's
 * height. It then tests groups of cells and ANDs the group results: runes and candles by block
 * type, mana torches by their code path. The methods share no state, need no call order and only
 * read the world through its block accessor. On the client, or with a null centre, each returns
 * false.
 */
using dravolor.src.common.block;
using dravolor.src.common.block.lightsource;
using System;
using System.Linq;
using System.Security.AccessControl;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system
{
    public partial class ModSystemWorldMagic : ModSystem
    {
        /// <summary>
        /// Tests the destruction layout, which has lit dark mana torches directly east, west, south
        /// and north of the centre, and eight runes along both diagonals at distances one and two,
        /// forming an X. For a centre at (10,5,10) the runes must sit at (9,5,9), (8,5,8),
        /// (9,5,11), (8,5,12), (11,5,11), (12,5,12), (11,5,9) and (12,5,8). The centre cell itself
        /// is never read.
        /// </summary>
        public bool RunPatternCheckForRitualOfDestruction1(IWorldAccessor worldIn, BlockPos posIn)
        {
            // Both flags start false, so any path that skips the checks, such as a client call,
            // reports an incomplete pattern.
            var isPatternCompleted_Part1 = false;
            var isPatternCompleted_Part2 = false;
        
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                // A null centre falls through to false here instead of reaching AddCopy.
                if (posIn != null)
                {
                    // Every offset keeps Y at 0, so the whole layout must lie on the centre's own
                    // layer. Blocks above or below are ignored. pos1 to pos4 are the torch cells
                    // and pos5 to pos12 the rune cells.
                    BlockPos pos1 = posIn.AddCopy(1, 0, 0);
                    BlockPos pos2 = posIn.AddCopy(-1, 0, 0);
                    BlockPos pos3 = posIn.AddCopy(0, 0, 1);
                    BlockPos pos4 = posIn.AddCopy(0, 0, -1);
                    BlockPos pos5 = posIn.AddCopy(-1, 0, -1);
                    BlockPos pos6 = posIn.AddCopy(-2, 0, -2);
                    BlockPos pos7 = posIn.AddCopy(-1, 0, 1);
                    BlockPos pos8 = posIn.AddCopy(-2, 0, 2);
                    BlockPos pos9 = posIn.AddCopy(1, 0, 1);
                    BlockPos pos10 = posIn.AddCopy(2, 0, 2);
                    BlockPos pos11 = posIn.AddCopy(1, 0, -1);
                    BlockPos pos12 = posIn.AddCopy(2, 0, -2);

                    //check runes
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos5.X, pos5.Y, pos5.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos6.X, pos6.Y, pos6.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos7.X, pos7.Y, pos7.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos8.X, pos8.Y, pos8.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos9.X, pos9.Y, pos9.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos10.X, pos10.Y, pos10.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos11.X, pos11.Y, pos11.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos12.X, pos12.Y, pos12.Z, 0)) is BlockMagicRuneRM)
                    {
                        // Reached only when all eight rune cells hold a BlockMagicRuneRM or a
                        // subclass of it. The && chain stops reading blocks at the first cell that
                        // fails. Each lookup builds a new BlockPos from the copy's X, Y and Z,
                        // with 0 as the fourth argument.
                        isPatternCompleted_Part1 = true;
                    }

                    //check torches
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos1.X, pos1.Y, pos1.Z, 0)).Code.Path.Contains("manatorch-dark-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos1.X, pos1.Y, pos1.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(pos2.X, pos2.Y, pos2.Z, 0)).Code.Path.Contains("manatorch-dark-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos2.X, pos2.Y, pos2.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(pos3.X, pos3.Y, pos3.Z, 0)).Code.Path.Contains("manatorch-dark-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos3.X, pos3.Y, pos3.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(pos4.X, pos4.Y, pos4.Z, 0)).Code.Path.Contains("manatorch-dark-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos4.X, pos4.Y, pos4.Z, 0)).Code.Path.Contains("-inert-"))
                    {
                        // Reached only when each torch cell's code path contains "manatorch-dark-"
                        // and does not contain "-inert-". Both are case-sensitive substring tests,
                        // so a path holding both fragments is rejected, while other text around
                        // them is allowed.
                        isPatternCompleted_Part2 = true;
                    }
                }
            }

            // The rune and torch groups are evaluated separately before combining, so a missing
            // rune does not skip the torch lookups. The result is true only when both groups are
            // complete.
            return isPatternCompleted_Part1 && isPatternCompleted_Part2;
        }

        /// <summary>
        /// Tests the balance layout, which has neutral mana torches on the four axis neighbours,
        /// ringed by eight runes. For a centre at (0,64,0) the runes must sit at (±2,64,0),
        /// (0,64,±2) and the four diagonal neighbours (±1,64,±1).
        /// </summary>
        public bool RunPatternCheckForRitualOfBalance1(IWorldAccessor worldIn, BlockPos posIn)
        {
            var isPatternCompleted_Part1 = false;
            var isPatternCompleted_Part2 = false;

            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // The torch cells pos1 to pos4 match the destruction check. Only the rune
                    // offsets differ: pos9 to pos12 are the diagonal neighbours that destruction
                    // uses as its inner X cells, and pos5 to pos8 sit two steps out along the
                    // axes.
                    BlockPos pos1 = posIn.AddCopy(1, 0, 0);
                    BlockPos pos2 = posIn.AddCopy(-1, 0, 0);
                    BlockPos pos3 = posIn.AddCopy(0, 0, 1);
                    BlockPos pos4 = posIn.AddCopy(0, 0, -1);
                    BlockPos pos5 = posIn.AddCopy(-2, 0, 0);
                    BlockPos pos6 = posIn.AddCopy(2, 0, 0);
                    BlockPos pos7 = posIn.AddCopy(0, 0, -2);
                    BlockPos pos8 = posIn.AddCopy(0, 0, 2);
                    BlockPos pos9 = posIn.AddCopy(-1, 0, -1);
                    BlockPos pos10 = posIn.AddCopy(-1, 0, 1);
                    BlockPos pos11 = posIn.AddCopy(1, 0, -1);
                    BlockPos pos12 = posIn.AddCopy(1, 0, 1);

                    //check runes
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos5.X, pos5.Y, pos5.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos6.X, pos6.Y, pos6.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos7.X, pos7.Y, pos7.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos8.X, pos8.Y, pos8.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos9.X, pos9.Y, pos9.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos10.X, pos10.Y, pos10.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos11.X, pos11.Y, pos11.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos12.X, pos12.Y, pos12.Z, 0)) is BlockMagicRuneRM)
                    {
                        // Set only when all eight cells are BlockMagicRuneRM. Any other block in
                        // one of them, air included, leaves this false.
                        isPatternCompleted_Part1 = true;
                    }

                    //check torches
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos1.X, pos1.Y, pos1.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos1.X, pos1.Y, pos1.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(pos2.X, pos2.Y, pos2.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos2.X, pos2.Y, pos2.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(pos3.X, pos3.Y, pos3.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos3.X, pos3.Y, pos3.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(pos4.X, pos4.Y, pos4.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos4.X, pos4.Y, pos4.Z, 0)).Code.Path.Contains("-inert-"))
                    {
                        // Same torch rule as the destruction check, but with the
                        // "manatorch-neutral-" fragment, so a dark torch on any of these cells
                        // fails the pattern.
                        isPatternCompleted_Part2 = true;
                    }
                }
            }

            // True only when all eight runes and all four lit neutral torches are in place.
            return isPatternCompleted_Part1 && isPatternCompleted_Part2;
        }

        /// <summary>
        /// Tests the runic power layout, the largest of the three, reaching three cells from the
        /// centre within a 7 by 7 area. It needs neutral torches on the four axis neighbours,
        /// sixteen runes and eight candles on the outer edge. All three groups must pass.
        /// </summary>
        public bool RunPatternCheckForRitualOfRunicPower1(IWorldAccessor worldIn, BlockPos posIn)
        {
            var isPatternCompleted_Part1 = false;
            var isPatternCompleted_Part2 = false;
            // A third flag is needed because this layout adds a candle group to the rune and torch
            // groups.
            var isPatternCompleted_Part3 = false;

            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // pos2 to pos5 are the torch cells, one step out along each axis.
                    BlockPos pos2 = posIn.AddCopy(0, 0, 1);
                    BlockPos pos3 = posIn.AddCopy(0, 0, -1);
                    BlockPos pos4 = posIn.AddCopy(1, 0, 0);
                    BlockPos pos5 = posIn.AddCopy(-1, 0, 0);
                    // pos6 to pos17 fill the two-step ring except its axis cells. These are
                    // (±1,±2), (±2,±1) and the corners (±2,±2), twelve rune cells in all.
                    BlockPos pos6 = posIn.AddCopy(-1, 0, -2);
                    BlockPos pos7 = posIn.AddCopy(1, 0, -2);
                    BlockPos pos8 = posIn.AddCopy(-1, 0, 2);
                    BlockPos pos9 = posIn.AddCopy(1, 0, 2);
                    BlockPos pos10 = posIn.AddCopy(-2, 0, -1);
                    BlockPos pos11 = posIn.AddCopy(-2, 0, 1);
                    BlockPos pos12 = posIn.AddCopy(-2, 0, -2);
                    BlockPos pos13 = posIn.AddCopy(-2, 0, 2);
                    BlockPos pos14 = posIn.AddCopy(2, 0, -1);
                    BlockPos pos15 = posIn.AddCopy(2, 0, 1);
                    BlockPos pos16 = posIn.AddCopy(2, 0, -2);
                    BlockPos pos17 = posIn.AddCopy(2, 0, 2);
                    // pos18 to pos21 are runes three steps out along each axis, bringing the rune
                    // cells to sixteen.
                    BlockPos pos18 = posIn.AddCopy(3, 0, 0); 
                    BlockPos pos19 = posIn.AddCopy(0, 0, 3);
                    BlockPos pos20 = posIn.AddCopy(-3, 0, 0);
                    BlockPos pos21 = posIn.AddCopy(0, 0, -3);
                    // pos22 to pos29 are candle cells, one on each side of every outer axis rune.
                    // For a centre at (0,0,0), the rune at (3,0,0) sits between candles at (3,0,1)
                    // and (3,0,-1).
                    BlockPos pos22 = posIn.AddCopy(3, 0, 1);
                    BlockPos pos23 = posIn.AddCopy(3, 0, -1);
                    BlockPos pos24 = posIn.AddCopy(-3, 0, 1);
                    BlockPos pos25 = posIn.AddCopy(-3, 0, -1);
                    BlockPos pos26 = posIn.AddCopy(1, 0, 3);
                    BlockPos pos27 = posIn.AddCopy(-1, 0, 3);
                    BlockPos pos28 = posIn.AddCopy(1, 0, -3);
                    BlockPos pos29 = posIn.AddCopy(-1, 0, -3);

                    //check runes
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos6.X, pos6.Y, pos6.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos7.X, pos7.Y, pos7.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos8.X, pos8.Y, pos8.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos9.X, pos9.Y, pos9.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos10.X, pos10.Y, pos10.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos11.X, pos11.Y, pos11.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos12.X, pos12.Y, pos12.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos13.X, pos13.Y, pos13.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos14.X, pos14.Y, pos14.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos15.X, pos15.Y, pos15.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos16.X, pos16.Y, pos16.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos17.X, pos17.Y, pos17.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos18.X, pos18.Y, pos18.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos19.X, pos19.Y, pos19.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos20.X, pos20.Y, pos20.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos21.X, pos21.Y, pos21.Z, 0)) is BlockMagicRuneRM)
                    {
                        // Cells such as the diagonal neighbours (±1,±1) and (±2,0) or (0,±2) are
                        // never examined, so whatever stands there does not affect the result.
                        isPatternCompleted_Part1 = true;
                    }

                    //check torches
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos2.X, pos2.Y, pos2.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos2.X, pos2.Y, pos2.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(pos3.X, pos3.Y, pos3.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos3.X, pos3.Y, pos3.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(pos4.X, pos4.Y, pos4.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos4.X, pos4.Y, pos4.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(pos5.X, pos5.Y, pos5.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(pos5.X, pos5.Y, pos5.Z, 0)).Code.Path.Contains("-inert-"))
                    {
                        // Reached only when all four axis neighbours are neutral mana torches
                        // whose code path lacks "-inert-".
                        isPatternCompleted_Part2 = true;
                    }

                    //check candles
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos22.X, pos22.Y, pos22.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos23.X, pos23.Y, pos23.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos24.X, pos24.Y, pos24.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos25.X, pos25.Y, pos25.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos26.X, pos26.Y, pos26.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos27.X, pos27.Y, pos27.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos28.X, pos28.Y, pos28.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(pos29.X, pos29.Y, pos29.Z, 0)) is BlockMageCandleRM)
                    {
                        // Candles are matched by type alone, BlockMageCandleRM or a subclass of
                        // it, so this code does not check any candle state or variant.
                        isPatternCompleted_Part3 = true;
                    }
                }
            }

            // All three groups must pass. For example, complete runes and torches with only seven
            // candles still return false.
            return isPatternCompleted_Part1 && isPatternCompleted_Part2 && isPatternCompleted_Part3;
        }
    }
}
