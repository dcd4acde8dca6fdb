/*
 * Checks whether the blocks around a center position form one fixed ritual layout, and reports
 * only yes or no. All positions lie on the center's own Y level, inside a 7×7 square around it.
 * The layout has five groups: runes, neutral mana torches, light mana torches, dark mana torches
 * and mage candles. Each group is tested separately and sets its own flag, and the method returns
 * true only when all five flags are set. A direction string decides which four of the eight
 * corner-adjacent spots need light torches and which four need dark ones.
 */
using dravolor.src.common.block;
using dravolor.src.common.block.lightsource;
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
        /// Reads blocks through worldIn.BlockAccessor and changes nothing. centerblockIn picks the
        /// light/dark torch split, and only the exact strings "north", "south", "east" and "west"
        /// change the default layout.
        /// </summary>
        public bool RunPatternCheckForRitualOfRunicPower2(IWorldAccessor worldIn, BlockPos posIn, string centerblockIn)
        {
            // Each flag belongs to one group and stays false unless every position in that group
            // matches.
            bool runes = false;
            bool neutralTorches = false;
            bool firee = false;
            bool shadow = false;

            bool candle = false;

            // On the client this always returns false, so only the server can confirm the pattern.
            if (worldIn.Api.Side != EnumAppSide.Server)
            {
                return false;
            }
            // A null center returns false before any offset is built.
            if (posIn == null)
            {
                return false;
            }
            else
            {
                //CHECK FOR RUNES 0,0,-3.
                //CHECK FOR RUNES 0,0,3.
                //CHECK FOR RUNES 3,0,0.
                //CHECK FOR RUNES -3,0,0.

                //CHECK FOR MANATORCH NEUTRAL 0,0,1,  0,0,-1,, 1,0,0,  -1,0,0.

                //CHECK FOR MAGE CANDLE  3,0,1,  3,0,-1,  -3,0,1   -3,0,-1  1,0,3  -1,0,3  1,0,-3  -1,0,-3
                BlockPos positiveZero1 = posIn.AddCopy(0, 0, 1);
                // With positiveZero1 above, these four neighbours at distance one along X and Z
                // are the spots tested for neutral mana torches.
                BlockPos negativeZero1 = posIn.AddCopy(0, 0, -1);
                BlockPos positiveX1 = posIn.AddCopy(1, 0, 0);
                BlockPos negativeX1 = posIn.AddCopy(-1, 0, 0);

                // The four axis points at distance three are part of the rune group checked below.
                BlockPos zeroZ3tilde = posIn.AddCopy(0, 0, -3);
                BlockPos zeroZ3 = posIn.AddCopy(0, 0, 3);
                BlockPos runePositiveX3 = posIn.AddCopy(3, 0, 0);
                BlockPos runeNegativeX3 = posIn.AddCopy(-3, 0, 0);

                // These twelve offsets, together with the next eight, are tested for
                // BlockMagicRuneRM. They fill the distance-two ring except (0,±2) and (±2,0),
                // which are left unchecked.
                BlockPos neutralOne1 = posIn.AddCopy(-1, 0, -2);
                BlockPos neutralTwo1 = posIn.AddCopy(1, 0, -2);
                BlockPos neutralThree1 = posIn.AddCopy(-1, 0, 2);
                BlockPos neutralFour1 = posIn.AddCopy(1, 0, 2);

                BlockPos neutralOne2 = posIn.AddCopy(-2, 0, -1);
                BlockPos neutralTwo2 = posIn.AddCopy(-2, 0, 1);
                BlockPos neutralThree2 = posIn.AddCopy(-2, 0, -2);
                BlockPos neutralFour2 = posIn.AddCopy(-2, 0, 2);

                BlockPos neutralOne3 = posIn.AddCopy(2, 0, -1);
                BlockPos neutralTwo3 = posIn.AddCopy(2, 0, 1);
                BlockPos neutralThree3 = posIn.AddCopy(2, 0, -2);
                BlockPos neutralFour3 = posIn.AddCopy(2, 0, 2);

                // The eight candle spots sit beside the distance-three axis runes, one step to
                // each side, for example (3,±1) and (±1,3).
                BlockPos positiveX2 = posIn.AddCopy(3, 0, 1);
                BlockPos positiveX3 = posIn.AddCopy(3, 0, -1);
                BlockPos negativeX2 = posIn.AddCopy(-3, 0, 1);
                BlockPos negativeX3 = posIn.AddCopy(-3, 0, -1);

                BlockPos positiveZ = posIn.AddCopy(1, 0, 3);
                BlockPos negativeZ = posIn.AddCopy(-1, 0, 3);
                BlockPos positiveZ2 = posIn.AddCopy(1, 0, -3);
                BlockPos negativeZ2 = posIn.AddCopy(-1, 0, -3);

                // The default split puts light torches at the four spots on the +Z side and dark
                // torches at the four on the −Z side. The "south" branch assigns these same
                // values, so any unrecognised string also gets this layout.
                BlockPos fireOne1 = posIn.AddCopy(2, 0, 3);
                BlockPos fireTwo1 = posIn.AddCopy(-2, 0, 3);
                BlockPos fireThree1 = posIn.AddCopy(3, 0, 2);
                BlockPos fireFour1 = posIn.AddCopy(-3, 0, 2);

                BlockPos fireOne2 = posIn.AddCopy(2, 0, -3);
                BlockPos fireTwo2 = posIn.AddCopy(-2, 0, -3);
                BlockPos fireThree2 = posIn.AddCopy(3, 0, -2);
                BlockPos fireFour2 = posIn.AddCopy(-3, 0, -2);

                // string.Equals is ordinal and case-sensitive, so "North" matches no branch. A
                // null centerblockIn throws here. North swaps the default: light goes to −Z and
                // dark to +Z. For example, a center of (100,64,200) puts fireOne1 at (102,64,197).
                if (centerblockIn.Equals("north"))
                {
                    fireOne1 = posIn.AddCopy(2, 0, -3);
                    fireTwo1 = posIn.AddCopy(-2, 0, -3);
                    fireThree1 = posIn.AddCopy(3, 0, -2);
                    fireFour1 = posIn.AddCopy(-3, 0, -2);

                    fireOne2 = posIn.AddCopy(2, 0, 3);
                    fireTwo2 = posIn.AddCopy(-2, 0, 3);
                    fireThree2 = posIn.AddCopy(3, 0, 2);
                    fireFour2 = posIn.AddCopy(-3, 0, 2);
                }
                // This branch repeats the default assignment, so "south" and an unmatched string
                // behave the same.
                if (centerblockIn.Equals("south"))
                {
                    fireOne1 = posIn.AddCopy(2, 0, 3);
                    fireTwo1 = posIn.AddCopy(-2, 0, 3);
                    fireThree1 = posIn.AddCopy(3, 0, 2);
                    fireFour1 = posIn.AddCopy(-3, 0, 2);

                    fireOne2 = posIn.AddCopy(2, 0, -3);
                    fireTwo2 = posIn.AddCopy(-2, 0, -3);
                    fireThree2 = posIn.AddCopy(3, 0, -2);
                    fireFour2 = posIn.AddCopy(-3, 0, -2);
                }
                // East splits the same eight corner spots by X instead of Z. Light goes to x=+3
                // and x=+2, dark to x=−3 and x=−2. Only the grouping changes, never the set of
                // positions.
                if (centerblockIn.Equals("east"))
                {
                    fireOne1 = posIn.AddCopy(3, 0, 2);
                    fireTwo1 = posIn.AddCopy(3, 0, -2);
                    fireThree1 = posIn.AddCopy(2, 0, 3);
                    fireFour1 = posIn.AddCopy(2, 0, -3);

                    fireOne2 = posIn.AddCopy(-3, 0, 2);
                    fireTwo2 = posIn.AddCopy(-3, 0, -2);
                    fireThree2 = posIn.AddCopy(-2, 0, 3);
                    fireFour2 = posIn.AddCopy(-2, 0, -3);
                }

                // West mirrors east: light on the −X side, dark on the +X side.
                if (centerblockIn.Equals("west"))
                {
                    fireOne1 = posIn.AddCopy(-3, 0, 2);
                    fireTwo1 = posIn.AddCopy(-3, 0, -2);
                    fireThree1 = posIn.AddCopy(-2, 0, 3);
                    fireFour1 = posIn.AddCopy(-2, 0, -3);

                    fireOne2 = posIn.AddCopy(3, 0, 2);
                    fireTwo2 = posIn.AddCopy(3, 0, -2);
                    fireThree2 = posIn.AddCopy(2, 0, 3);
                    fireFour2 = posIn.AddCopy(2, 0, -3);
                }

                // All sixteen rune positions must hold a BlockMagicRuneRM, and && stops at the
                // first miss. Each lookup builds a new BlockPos with dimension 0 from the offset's
                // X, Y and Z.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(neutralOne1.X, neutralOne1.Y, neutralOne1.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(neutralTwo1.X, neutralTwo1.Y, neutralTwo1.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(neutralThree1.X, neutralThree1.Y, neutralThree1.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(neutralFour1.X, neutralFour1.Y, neutralFour1.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(neutralOne2.X, neutralOne2.Y, neutralOne2.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(neutralTwo2.X, neutralTwo2.Y, neutralTwo2.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(neutralThree2.X, neutralThree2.Y, neutralThree2.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(neutralFour2.X, neutralFour2.Y, neutralFour2.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(neutralOne3.X, neutralOne3.Y, neutralOne3.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(neutralTwo3.X, neutralTwo3.Y, neutralTwo3.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(neutralThree3.X, neutralThree3.Y, neutralThree3.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(neutralFour3.X, neutralFour3.Y, neutralFour3.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(runePositiveX3.X, runePositiveX3.Y, runePositiveX3.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(zeroZ3.X, zeroZ3.Y, zeroZ3.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(runeNegativeX3.X, runeNegativeX3.Y, runeNegativeX3.Z, 0)) is BlockMagicRuneRM && worldIn.BlockAccessor.GetBlock(new BlockPos(zeroZ3tilde.X, zeroZ3tilde.Y, zeroZ3tilde.Z, 0)) is BlockMagicRuneRM)
                {
                    runes = true;
                }
                // Torches are matched by substrings of the block code path. Each of the four inner
                // spots needs "manatorch-neutral-" in its path and must not contain "-inert-", so
                // an inert variant fails the group. The block at each spot is fetched twice, once
                // for each test.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(positiveZero1.X, positiveZero1.Y, positiveZero1.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(positiveZero1.X, positiveZero1.Y, positiveZero1.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(negativeZero1.X, negativeZero1.Y, negativeZero1.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(negativeZero1.X, negativeZero1.Y, negativeZero1.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(positiveX1.X, positiveX1.Y, positiveX1.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(positiveX1.X, positiveX1.Y, positiveX1.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(negativeX1.X, negativeX1.Y, negativeX1.Z, 0)).Code.Path.Contains("manatorch-neutral-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(negativeX1.X, negativeX1.Y, negativeX1.Z, 0)).Code.Path.Contains("-inert-"))
                {
                    neutralTorches = true;
                }
                // The light group uses the fire*1 positions chosen by the direction branch above.
                // Each needs "manatorch-light-" in its path and no "-inert-".
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(fireOne1.X, fireOne1.Y, fireOne1.Z, 0)).Code.Path.Contains("manatorch-light-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(fireOne1.X, fireOne1.Y, fireOne1.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(fireTwo1.X, fireTwo1.Y, fireTwo1.Z, 0)).Code.Path.Contains("manatorch-light-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(fireTwo1.X, fireTwo1.Y, fireTwo1.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(fireThree1.X, fireThree1.Y, fireThree1.Z, 0)).Code.Path.Contains("manatorch-light-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(fireThree1.X, fireThree1.Y, fireThree1.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(fireFour1.X, fireFour1.Y, fireFour1.Z, 0)).Code.Path.Contains("manatorch-light-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(fireFour1.X, fireFour1.Y, fireFour1.Z, 0)).Code.Path.Contains("-inert-"))
                {
                    firee = true;
                }
                // The dark group uses the fire*2 positions, the four corner spots that the light
                // group did not take. Each needs "manatorch-dark-" and no "-inert-".
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(fireOne2.X, fireOne2.Y, fireOne2.Z, 0)).Code.Path.Contains("manatorch-dark-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(fireOne2.X, fireOne2.Y, fireOne2.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(fireTwo2.X, fireTwo2.Y, fireTwo2.Z, 0)).Code.Path.Contains("manatorch-dark-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(fireTwo2.X, fireTwo2.Y, fireTwo2.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(fireThree2.X, fireThree2.Y, fireThree2.Z, 0)).Code.Path.Contains("manatorch-dark-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(fireThree2.X, fireThree2.Y, fireThree2.Z, 0)).Code.Path.Contains("-inert-") && worldIn.BlockAccessor.GetBlock(new BlockPos(fireFour2.X, fireFour2.Y, fireFour2.Z, 0)).Code.Path.Contains("manatorch-dark-") && !worldIn.BlockAccessor.GetBlock(new BlockPos(fireFour2.X, fireFour2.Y, fireFour2.Z, 0)).Code.Path.Contains("-inert-"))
                {
                    shadow = true;
                }

                // Candles are matched by block type, not by code path. All eight flanking spots
                // must be BlockMageCandleRM.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(positiveX2.X, positiveX2.Y, positiveX2.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(positiveX3.X, positiveX3.Y, positiveX3.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(negativeX2.X, negativeX2.Y, negativeX2.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(negativeX3.X, negativeX3.Y, negativeX3.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(positiveZ.X, positiveZ.Y, positiveZ.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(negativeZ.X, negativeZ.Y, negativeZ.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(positiveZ2.X, positiveZ2.Y, positiveZ2.Z, 0)) is BlockMageCandleRM && worldIn.BlockAccessor.GetBlock(new BlockPos(negativeZ2.X, negativeZ2.Y, negativeZ2.Z, 0)) is BlockMageCandleRM)
                {
                    candle = true;
                }
            }

            // All five group checks run even after one fails, and the result is true only when
            // every flag is true.
            return runes && neutralTorches && firee && shadow && candle;
        }
    }
}
