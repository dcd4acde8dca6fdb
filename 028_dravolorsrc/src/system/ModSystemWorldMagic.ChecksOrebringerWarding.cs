/*
 * Two server-side checks that report whether a fixed ritual layout of blocks surrounds a centre
 * position, with every checked cell on the same Y level as that centre. Each method takes constant
 * horizontal offsets from posIn and sorts them into groups: runes, candles, torches and, in the
 * second method, crystals. It reads the block at each offset through the world's block accessor
 * and sets one flag per group when every cell in that group matches. It returns true only if all
 * of its flags are set. Nothing is written to the world and no state is kept between calls, so the
 * checks can be repeated freely.
 */
using System;
using System.IO;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.block;
using dravolor.src.common.block.lightsource;

namespace dravolor.src.system
{
    public partial class ModSystemWorldMagic : ModSystem
    {
        /// <summary>
        /// Checks the first ritual layout around posIn and returns true only when three groups
        /// match: 24 rune blocks, 4 neutral mana torches and 8 mage candles. Every offset set is
        /// unchanged when X and Z are swapped or negated, so the same layout passes in any of its
        /// four rotations. On the client, or with a null posIn, the method returns false without
        /// reading any block.
        /// </summary>
        public bool RunPatternCheckForRitualOfOrebringer1(IWorldAccessor worldIn, BlockPos posIn)
        {
            // Set true when all 24 rune cells hold a BlockMagicRuneRM; it stays false otherwise.
            bool checkOrebringer1PatternForRolB = false;
            // Set true when all four cells next to the centre hold a block whose code path
            // contains the neutral torch prefix.
            bool checkOrebringer1PatternForRolT = false;
            // Set true when all eight candle cells hold a BlockMageCandleRM.
            bool checkOrebringer1PatternForRolC = false;
            // Block reads happen only on the server; on the client all three flags keep their
            // false start values, so the result is false.
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                // A null centre skips every lookup and also yields false, so callers do not need
                // to guard it.
                if (posIn != null)
                {
                    //判断符文方块
                    BlockPos blockposManatorchLower1 = posIn.AddCopy(0, 0, 1);
                    // The four torch cells are the orthogonal neighbours at distance 1, at (0,±1)
                    // and (±1,0).
                    BlockPos blockposManatorchLower3 = posIn.AddCopy(0, 0, -1);
                    BlockPos blockposManatorchLower4 = posIn.AddCopy(1, 0, 0);
                    BlockPos blockposManatorchLower2 = posIn.AddCopy(-1, 0, 0);
                    // Rune offsets: the four axis cells at distance 4, plus (±1,±3), (±1,±4),
                    // (±2,±2), (±3,±1) and (±4,±1). Example: with posIn at (100,5,200),
                    // blockposRune1 is (100,5,204) and blockposRune13 is (96,5,199).
                    BlockPos blockposRune1 = posIn.AddCopy(0, 0, 4);
                    BlockPos blockposRune2 = posIn.AddCopy(0, 0, -4);
                    BlockPos blockposRune3 = posIn.AddCopy(4, 0, 0);
                    BlockPos blockposRune4 = posIn.AddCopy(-4, 0, 0);
                    // Runes 5 to 14 are the ten cells on the negative X side; runes 21 to 30
                    // mirror them on the positive X side by flipping the sign of the X offset.
                    BlockPos blockposRune5 = posIn.AddCopy(-1, 0, -3);
                    BlockPos blockposRune6 = posIn.AddCopy(-1, 0, 3);
                    BlockPos blockposRune7 = posIn.AddCopy(-1, 0, -4);
                    BlockPos blockposRune8 = posIn.AddCopy(-1, 0, 4);
                    BlockPos blockposRune9 = posIn.AddCopy(-2, 0, -2);
                    BlockPos blockposRune10 = posIn.AddCopy(-2, 0, 2);
                    BlockPos blockposRune11 = posIn.AddCopy(-3, 0, -1);
                    BlockPos blockposRune12 = posIn.AddCopy(-3, 0, 1);
                    BlockPos blockposRune13 = posIn.AddCopy(-4, 0, -1);
                    BlockPos blockposRune14 = posIn.AddCopy(-4, 0, 1);
                    // Mirror of runes 5 to 14 with X negated. For example, rune 21 at (1,0,-3)
                    // pairs with rune 5 at (-1,0,-3).
                    BlockPos blockposRune21 = posIn.AddCopy(1, 0, -3);
                    BlockPos blockposRune22 = posIn.AddCopy(1, 0, 3);
                    BlockPos blockposRune23 = posIn.AddCopy(1, 0, -4);
                    BlockPos blockposRune24 = posIn.AddCopy(1, 0, 4);
                    BlockPos blockposRune25 = posIn.AddCopy(2, 0, -2);
                    BlockPos blockposRune26 = posIn.AddCopy(2, 0, 2);
                    BlockPos blockposRune27 = posIn.AddCopy(3, 0, -1);
                    BlockPos blockposRune28 = posIn.AddCopy(3, 0, 1);
                    BlockPos blockposRune29 = posIn.AddCopy(4, 0, -1);
                    BlockPos blockposRune30 = posIn.AddCopy(4, 0, 1);
                    //判断烛灯方块
                    BlockPos blockposCandle1 = posIn.AddCopy(3, 0, 0);
                    // The candles form two rings on the axes: the inner ring at distance 2
                    // (candles 5 to 8) and the outer ring at distance 3 (candles 1 to 4). Together
                    // with the torches at distance 1 and the runes at distance 4, each axis arm is
                    // filled from 1 to 4.
                    BlockPos blockposCandle2 = posIn.AddCopy(-3, 0, 0);
                    BlockPos blockposCandle3 = posIn.AddCopy(0, 0, 3);
                    BlockPos blockposCandle4 = posIn.AddCopy(0, 0, -3);
                    BlockPos blockposCandle5 = posIn.AddCopy(2, 0, 0);
                    BlockPos blockposCandle6 = posIn.AddCopy(-2, 0, 0);
                    BlockPos blockposCandle7 = posIn.AddCopy(0, 0, 2);
                    BlockPos blockposCandle8 = posIn.AddCopy(0, 0, -2);
                    // Each position is rebuilt from its X, Y and Z with 0 as the last constructor
                    // argument, so every lookup uses that same dimension value. The && chain stops
                    // at the first cell that is not a rune. A block of a subclass of
                    // BlockMagicRuneRM also passes the is test.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune1.X, blockposRune1.Y, blockposRune1.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune2.X, blockposRune2.Y, blockposRune2.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune3.X, blockposRune3.Y, blockposRune3.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune4.X, blockposRune4.Y, blockposRune4.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune5.X, blockposRune5.Y, blockposRune5.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune6.X, blockposRune6.Y, blockposRune6.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune7.X, blockposRune7.Y, blockposRune7.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune8.X, blockposRune8.Y, blockposRune8.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune9.X, blockposRune9.Y, blockposRune9.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune10.X, blockposRune10.Y, blockposRune10.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune11.X, blockposRune11.Y, blockposRune11.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune12.X, blockposRune12.Y, blockposRune12.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune13.X, blockposRune13.Y, blockposRune13.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune14.X, blockposRune14.Y, blockposRune14.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune21.X, blockposRune21.Y, blockposRune21.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune22.X, blockposRune22.Y, blockposRune22.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune23.X, blockposRune23.Y, blockposRune23.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune24.X, blockposRune24.Y, blockposRune24.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune25.X, blockposRune25.Y, blockposRune25.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune26.X, blockposRune26.Y, blockposRune26.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune27.X, blockposRune27.Y, blockposRune27.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune28.X, blockposRune28.Y, blockposRune28.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune29.X, blockposRune29.Y, blockposRune29.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune30.X, blockposRune30.Y, blockposRune30.Z, 0)) is BlockMagicRuneRM)
                    {
                        // The rune flag is set only after all 24 cells pass. The torch and candle
                        // checks still run even when this flag stays false, because each group has
                        // its own if.
                        checkOrebringer1PatternForRolB = true;
                    }
                    //烛台检查
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockposManatorchLower1.X, blockposManatorchLower1.Y, blockposManatorchLower1.Z, 0)).Code.Path.Contains("manatorch-neutral-")
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposManatorchLower3.X, blockposManatorchLower3.Y, blockposManatorchLower3.Z, 0)).Code.Path.Contains("manatorch-neutral-")
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposManatorchLower4.X, blockposManatorchLower4.Y, blockposManatorchLower4.Z, 0)).Code.Path.Contains("manatorch-neutral-")
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposManatorchLower2.X, blockposManatorchLower2.Y, blockposManatorchLower2.Z, 0)).Code.Path.Contains("manatorch-neutral-"))
                    {
                        // The torch test is a substring match on the code path, not a type test.
                        // Any torch variant whose path contains the neutral prefix passes,
                        // whatever follows the prefix.
                        checkOrebringer1PatternForRolT = true;
                    }
                    //烛灯检查
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle1.X, blockposCandle1.Y, blockposCandle1.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle2.X, blockposCandle2.Y, blockposCandle2.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle3.X, blockposCandle3.Y, blockposCandle3.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle4.X, blockposCandle4.Y, blockposCandle4.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle5.X, blockposCandle5.Y, blockposCandle5.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle6.X, blockposCandle6.Y, blockposCandle6.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle7.X, blockposCandle7.Y, blockposCandle7.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle8.X, blockposCandle8.Y, blockposCandle8.Z, 0)) is BlockMageCandleRM)
                    {
                        // The candle flag works like the rune flag: every one of the eight cells
                        // must hold a BlockMageCandleRM, and the first miss ends the chain.
                        checkOrebringer1PatternForRolC = true;
                    }
                }
            }
            // All three flags must be true; a layout that is partly correct gives the same false
            // as an empty area.
            return checkOrebringer1PatternForRolB && checkOrebringer1PatternForRolT && checkOrebringer1PatternForRolC;
        }
        /// <summary>
        /// Checks the second ritual layout around posIn and returns true only when four groups
        /// match: 32 runes in four corner clusters, 8 mage candles, 4 large rust elemental crystals
        /// and 4 dark mana torches. As in the first method, every offset set is unchanged under
        /// swapping or negating X and Z, so the layout is rotation independent. On the client, or
        /// with a null posIn, the result is false.
        /// </summary>
        public bool RunPatternCheckForRitualOfWarding1(IWorldAccessor worldIn, BlockPos posIn)
        {
            // Set true when all 32 rune cells hold a BlockMagicRuneRM.
            bool checkWarding1PatternForRolBA = false;
            // Set true when all eight candle cells hold a BlockMageCandleRM.
            bool checkWarding1PatternForRolBB = false;
            // Set true when all four crystal cells hold a block whose code path contains the large
            // rust crystal prefix.
            bool checkWarding1PatternForRolBC = false;
            // Set true when all four neighbours of the centre hold a block whose code path
            // contains the dark torch prefix.
            bool checkWarding1PatternForRolT = false;
            // As in the first method, client-side calls never read blocks and always return false.
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                // A null posIn leaves all four flags false.
                if (posIn != null)
                {
                    //判断符文方块
                    BlockPos blockposManatorchUpper1 = posIn.AddCopy(0, 0, 1);
                    // The torch cells are the same four orthogonal neighbours as in the first
                    // method. Here they must be dark torches instead of neutral ones, so one torch
                    // ring cannot satisfy both methods at once.
                    BlockPos blockposManatorchUpper3 = posIn.AddCopy(0, 0, -1);
                    BlockPos blockposManatorchUpper4 = posIn.AddCopy(1, 0, 0);
                    BlockPos blockposManatorchUpper2 = posIn.AddCopy(-1, 0, 0);

                    // Runes 1 to 8 form the cluster in the +X,+Z corner: (4,4), (4,3), (4,2),
                    // (3,4), (2,4), (2,2), (2,1) and (1,2). This set maps onto itself when X and Z
                    // are swapped.
                    BlockPos blockposRune1 = posIn.AddCopy(4, 0, 4);
                    BlockPos blockposRune2 = posIn.AddCopy(4, 0, 3);
                    BlockPos blockposRune3 = posIn.AddCopy(4, 0, 2);
                    BlockPos blockposRune4 = posIn.AddCopy(3, 0, 4);
                    BlockPos blockposRune5 = posIn.AddCopy(2, 0, 4);
                    BlockPos blockposRune6 = posIn.AddCopy(2, 0, 2);
                    BlockPos blockposRune7 = posIn.AddCopy(2, 0, 1);
                    BlockPos blockposRune8 = posIn.AddCopy(1, 0, 2);
                    // Runes 9 to 16 repeat the first cluster with Z negated, which fills the +X,-Z
                    // corner.
                    BlockPos blockposRune9 = posIn.AddCopy(4, 0, -4);
                    BlockPos blockposRune10 = posIn.AddCopy(4, 0, -3);
                    BlockPos blockposRune11 = posIn.AddCopy(4, 0, -2);
                    BlockPos blockposRune12 = posIn.AddCopy(3, 0, -4);
                    BlockPos blockposRune13 = posIn.AddCopy(2, 0, -4);
                    BlockPos blockposRune14 = posIn.AddCopy(2, 0, -2);
                    BlockPos blockposRune15 = posIn.AddCopy(2, 0, -1);
                    BlockPos blockposRune16 = posIn.AddCopy(1, 0, -2);
                    // Runes 17 to 24 repeat the first cluster with X negated, which fills the
                    // -X,+Z corner.
                    BlockPos blockposRune17 = posIn.AddCopy(-4, 0, 4);
                    BlockPos blockposRune18 = posIn.AddCopy(-4, 0, 3);
                    BlockPos blockposRune19 = posIn.AddCopy(-4, 0, 2);
                    BlockPos blockposRune20 = posIn.AddCopy(-3, 0, 4);
                    BlockPos blockposRune21 = posIn.AddCopy(-2, 0, 4);
                    BlockPos blockposRune22 = posIn.AddCopy(-2, 0, 2);
                    BlockPos blockposRune23 = posIn.AddCopy(-2, 0, 1);
                    BlockPos blockposRune24 = posIn.AddCopy(-1, 0, 2);
                    // Runes 25 to 32 negate both X and Z, which fills the -X,-Z corner. Example:
                    // with posIn at (100,5,200), blockposRune25 is (96,5,196).
                    BlockPos blockposRune25 = posIn.AddCopy(-4, 0, -4);
                    BlockPos blockposRune26 = posIn.AddCopy(-4, 0, -3);
                    BlockPos blockposRune27 = posIn.AddCopy(-4, 0, -2);
                    BlockPos blockposRune28 = posIn.AddCopy(-3, 0, -4);
                    BlockPos blockposRune29 = posIn.AddCopy(-2, 0, -4);
                    BlockPos blockposRune30 = posIn.AddCopy(-2, 0, -2);
                    BlockPos blockposRune31 = posIn.AddCopy(-2, 0, -1);
                    BlockPos blockposRune32 = posIn.AddCopy(-1, 0, -2);
                    //判断烛灯方块
                    BlockPos blockposCandle1 = posIn.AddCopy(4, 0, 0);
                    // Candles 1 to 4 sit on the axes at distance 4. In the first method those same
                    // cells must be runes, so one centre cannot pass both layouts.
                    BlockPos blockposCandle2 = posIn.AddCopy(-4, 0, 0);
                    BlockPos blockposCandle3 = posIn.AddCopy(0, 0, 4);
                    BlockPos blockposCandle4 = posIn.AddCopy(0, 0, -4);
                    // Candles 5 to 8 sit on the diagonals at (±3,±3). These cells lie between the
                    // corner rune clusters, touching runes such as (4,3) and (3,4).
                    BlockPos blockposCandle5 = posIn.AddCopy(3, 0, 3);
                    BlockPos blockposCandle6 = posIn.AddCopy(3, 0, -3);
                    BlockPos blockposCandle7 = posIn.AddCopy(-3, 0, 3);
                    BlockPos blockposCandle8 = posIn.AddCopy(-3, 0, -3);
                    //判断宝石方块
                    BlockPos blockposCrystal1 = posIn.AddCopy(3, 0, 0);
                    // The crystals sit on the axes at distance 3. In the first method those cells
                    // must be candles, which again keeps the two layouts from both passing at one
                    // centre.
                    BlockPos blockposCrystal2 = posIn.AddCopy(-3, 0, 0);
                    BlockPos blockposCrystal3 = posIn.AddCopy(0, 0, 3);
                    BlockPos blockposCrystal4 = posIn.AddCopy(0, 0, -3);
                    // Each cell is rebuilt with 0 as the last constructor argument, as in the
                    // first method. The && chain stops reading at the first cell that is not a
                    // rune.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune1.X, blockposRune1.Y, blockposRune1.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune2.X, blockposRune2.Y, blockposRune2.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune3.X, blockposRune3.Y, blockposRune3.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune4.X, blockposRune4.Y, blockposRune4.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune5.X, blockposRune5.Y, blockposRune5.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune6.X, blockposRune6.Y, blockposRune6.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune7.X, blockposRune7.Y, blockposRune7.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune8.X, blockposRune8.Y, blockposRune8.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune9.X, blockposRune9.Y, blockposRune9.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune10.X, blockposRune10.Y, blockposRune10.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune11.X, blockposRune11.Y, blockposRune11.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune12.X, blockposRune12.Y, blockposRune12.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune13.X, blockposRune13.Y, blockposRune13.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune14.X, blockposRune14.Y, blockposRune14.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune15.X, blockposRune15.Y, blockposRune15.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune16.X, blockposRune16.Y, blockposRune16.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune17.X, blockposRune17.Y, blockposRune17.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune18.X, blockposRune18.Y, blockposRune18.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune19.X, blockposRune19.Y, blockposRune19.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune20.X, blockposRune20.Y, blockposRune20.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune21.X, blockposRune21.Y, blockposRune21.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune22.X, blockposRune22.Y, blockposRune22.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune23.X, blockposRune23.Y, blockposRune23.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune24.X, blockposRune24.Y, blockposRune24.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune25.X, blockposRune25.Y, blockposRune25.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune26.X, blockposRune26.Y, blockposRune26.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune27.X, blockposRune27.Y, blockposRune27.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune28.X, blockposRune28.Y, blockposRune28.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune29.X, blockposRune29.Y, blockposRune29.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune30.X, blockposRune30.Y, blockposRune30.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune31.X, blockposRune31.Y, blockposRune31.Z, 0)) is BlockMagicRuneRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposRune32.X, blockposRune32.Y, blockposRune32.Z, 0)) is BlockMagicRuneRM)
                    {
                        // The rune flag needs all 32 cells to pass. The later groups are still
                        // checked, because each group has its own if and none of them depends on
                        // another flag.
                        checkWarding1PatternForRolBA = true;
                    }
                    //烛灯检查
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle1.X, blockposCandle1.Y, blockposCandle1.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle2.X, blockposCandle2.Y, blockposCandle2.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle3.X, blockposCandle3.Y, blockposCandle3.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle4.X, blockposCandle4.Y, blockposCandle4.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle5.X, blockposCandle5.Y, blockposCandle5.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle6.X, blockposCandle6.Y, blockposCandle6.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle7.X, blockposCandle7.Y, blockposCandle7.Z, 0)) is BlockMageCandleRM
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCandle8.X, blockposCandle8.Y, blockposCandle8.Z, 0)) is BlockMageCandleRM)
                    {
                        // Candle matching is by type, so any block whose class is
                        // BlockMageCandleRM or derives from it passes. Appearance or state
                        // variants do not matter here.
                        checkWarding1PatternForRolBB = true;
                    }
                    //宝石检查
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCrystal1.X, blockposCrystal1.Y, blockposCrystal1.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-")
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCrystal2.X, blockposCrystal2.Y, blockposCrystal2.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-")
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCrystal3.X, blockposCrystal3.Y, blockposCrystal3.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-")
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposCrystal4.X, blockposCrystal4.Y, blockposCrystal4.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-"))
                    {
                        // The crystal test is a substring match on the code path, so any variant
                        // whose path contains the large rust prefix passes. A smaller crystal
                        // fails if its path lacks that exact text.
                        checkWarding1PatternForRolBC = true;
                    }
                    //烛台检查
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockposManatorchUpper1.X, blockposManatorchUpper1.Y, blockposManatorchUpper1.Z, 0)).Code.Path.Contains("manatorch-dark-")
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposManatorchUpper3.X, blockposManatorchUpper3.Y, blockposManatorchUpper3.Z, 0)).Code.Path.Contains("manatorch-dark-")
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposManatorchUpper4.X, blockposManatorchUpper4.Y, blockposManatorchUpper4.Z, 0)).Code.Path.Contains("manatorch-dark-")
                        && worldIn.BlockAccessor.GetBlock(new BlockPos(blockposManatorchUpper2.X, blockposManatorchUpper2.Y, blockposManatorchUpper2.Z, 0)).Code.Path.Contains("manatorch-dark-"))
                    {
                        // The torch flag uses the same substring approach as the crystal test,
                        // with the dark torch prefix.
                        checkWarding1PatternForRolT = true;
                    }
                }
            }
            // All four flags must be true. Because the checks only read blocks, the order of the
            // four groups has no effect on the result.
            return checkWarding1PatternForRolBA && checkWarding1PatternForRolBB && checkWarding1PatternForRolBC && checkWarding1PatternForRolT;
        }
    }
}
