/*
 * Checks, on the server, whether the blocks around a given position form the layout needed for one
 * of three rituals: purification, corruption, or the first creation ritual. Each method works out
 * fixed X/Z offsets from posIn on the same Y level. It then tests each block group (runes, mana
 * torches, candles) with a chain of block lookups and keeps one boolean per group. A method
 * returns true only when every group matches; on the client, or with a null position, no lookup is
 * made and the result is false. Only the corruption check reads the center block's last code part
 * to choose between two rotated layouts, and only it logs its group results. The methods share no
 * state and need no call order.
 */
using dravolor.src.common.block;
using dravolor.src.common.block.lightsource;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system;

public partial class ModSystemWorldMagic : ModSystem
{
    /// <summary>
    /// Returns true when posIn is surrounded by 24 rune blocks, four neutral mana torches in the
    /// adjacent cross, and four mage candles on the (±2, ±2) corners, all at posIn's Y. The rune
    /// layout maps onto itself under a quarter turn around posIn, so the center block's facing
    /// plays no part here.
    /// </summary>
    public bool RunPatternCheckForRitualOfPurification(IWorldAccessor worldIn, BlockPos posIn)
    {
        // One flag per block group. They start false, so leaving early (client side or null
        // position) yields false.
        bool patternRune1 = false;
        bool patternManaSocket1 = false;
        bool patternCandle1 = false;

        // Lookups run only on the server; on a client the method returns false without touching
        // the block accessor.
        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            // A null position returns false here instead of throwing on the AddCopy calls below.
            if (posIn != null)
            {
                string codePart = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart();

                // The four cells directly beside posIn along X and Z; these are tested for neutral
                // mana torches, not runes.
                BlockPos northManaSocketPos = posIn.AddCopy(0, 0, 1);
                BlockPos southManaSocketPos = posIn.AddCopy(0, 0, -1);
                BlockPos westManaSocketPos = posIn.AddCopy(1, 0, 0);
                BlockPos eastManaSocketPos = posIn.AddCopy(-1, 0, 0);

                // Pairs at distance 2 and 3 along Z with an X offset of ±1. For example, with
                // posIn at (10, 5, 20) these are (11, 5, 22) and (11, 5, 23). Together with the
                // next three blocks of offsets they form two-wide rune arms along each axis.
                BlockPos southEastRunePos = posIn.AddCopy(1, 0, 2);
                BlockPos southEastRunePos2 = posIn.AddCopy(1, 0, 3);
                BlockPos southWestRunePos = posIn.AddCopy(-1, 0, 2);
                BlockPos southWestRunePos2 = posIn.AddCopy(-1, 0, 3);

                BlockPos northEastRunePos = posIn.AddCopy(1, 0, -2);
                BlockPos northEastRunePos2 = posIn.AddCopy(1, 0, -3);
                BlockPos northWestRunePos = posIn.AddCopy(-1, 0, -2);
                BlockPos northWestRunePos2 = posIn.AddCopy(-1, 0, -3);

                BlockPos eastNorthRunePos = posIn.AddCopy(-2, 0, 1);
                BlockPos eastNorthRunePos2 = posIn.AddCopy(-3, 0, 1);
                BlockPos eastSouthRunePos = posIn.AddCopy(-2, 0, -1);
                BlockPos eastSouthRunePos2 = posIn.AddCopy(-3, 0, -1);

                BlockPos westNorthRunePos = posIn.AddCopy(2, 0, 1);
                BlockPos westNorthRunePos2 = posIn.AddCopy(3, 0, 1);
                BlockPos westSouthRunePos = posIn.AddCopy(2, 0, -1);
                BlockPos westSouthRunePos2 = posIn.AddCopy(3, 0, -1);

                // The arm tips at distance 3 straight out on each axis; the check below requires
                // runes at these cells.
                BlockPos northRuneManaSocketPos = posIn.AddCopy(0, 0, 3);
                BlockPos southRuneManaSocketPos = posIn.AddCopy(0, 0, -3);
                BlockPos westRuneManaSocketPos = posIn.AddCopy(3, 0, 0);
                BlockPos eastRuneManaSocketPos = posIn.AddCopy(-3, 0, 0);

                // The four diagonal neighbours (±1, 0, ±1) are also required to be runes, so runes
                // surround the torch cross on every side.
                BlockPos northEastManaSocketPos = posIn.AddCopy(1, 0, 1);
                BlockPos southEastManaSocketPos = posIn.AddCopy(1, 0, -1);
                BlockPos northWestManaSocketPos = posIn.AddCopy(-1, 0, 1);
                BlockPos southWestManaSocketPos = posIn.AddCopy(-1, 0, -1);


                // Candles sit on the four (±2, 0, ±2) corners, between the rune arms.
                BlockPos candlePos1 = posIn.AddCopy(2, 0, 2);
                BlockPos candlePos2 = posIn.AddCopy(2, 0, -2);
                BlockPos candlePos3 = posIn.AddCopy(-2, 0, 2);
                BlockPos candlePos4 = posIn.AddCopy(-2, 0, -2);

                // Every one of the 24 cells must hold a BlockMagicRuneRM. The && chain stops at
                // the first cell that fails and skips the later lookups. Any other block, air
                // included, fails the type test.
                if (
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(southEastRunePos.X, southEastRunePos.Y, southEastRunePos.Z)) is 
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(southEastRunePos2.X, southEastRunePos2.Y, southEastRunePos2.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(southWestRunePos.X, southWestRunePos.Y, southWestRunePos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(southWestRunePos2.X, southWestRunePos2.Y, southWestRunePos2.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(eastNorthRunePos.X, eastNorthRunePos.Y, eastNorthRunePos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(eastSouthRunePos.X, eastSouthRunePos.Y, eastSouthRunePos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(northEastRunePos.X, northEastRunePos.Y, northEastRunePos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(northWestRunePos.X, northWestRunePos.Y, northWestRunePos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(westNorthRunePos.X, westNorthRunePos.Y, westNorthRunePos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(westSouthRunePos.X, westSouthRunePos.Y, westSouthRunePos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(eastNorthRunePos2.X, eastNorthRunePos2.Y, eastNorthRunePos2.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(eastSouthRunePos2.X, eastSouthRunePos2.Y, eastSouthRunePos2.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(northEastRunePos2.X, northEastRunePos2.Y, northEastRunePos2.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(northWestRunePos2.X, northWestRunePos2.Y, northWestRunePos2.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(westNorthRunePos2.X, westNorthRunePos2.Y, westNorthRunePos2.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(westSouthRunePos2.X, westSouthRunePos2.Y, westSouthRunePos2.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(northRuneManaSocketPos.X, northRuneManaSocketPos.Y, northRuneManaSocketPos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(southRuneManaSocketPos.X, southRuneManaSocketPos.Y, southRuneManaSocketPos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(westRuneManaSocketPos.X, westRuneManaSocketPos.Y, westRuneManaSocketPos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(eastRuneManaSocketPos.X, eastRuneManaSocketPos.Y, eastRuneManaSocketPos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(northEastManaSocketPos.X, northEastManaSocketPos.Y, northEastManaSocketPos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(southEastManaSocketPos.X, southEastManaSocketPos.Y, southEastManaSocketPos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(northWestManaSocketPos.X, northWestManaSocketPos.Y, northWestManaSocketPos.Z)) is
                        BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(
                        new BlockPos(southWestManaSocketPos.X, southWestManaSocketPos.Y, southWestManaSocketPos.Z)) is
                        BlockMagicRuneRM
                   )
                {
                    patternRune1 = true;
                }


                // Torches are matched by a substring of the block code path rather than by class,
                // so any variant whose path contains "manatorch-neutral-" passes, whatever follows
                // it.
                if (worldIn.BlockAccessor
                        .GetBlock(new BlockPos(northManaSocketPos.X, northManaSocketPos.Y, northManaSocketPos.Z))
                        .Code.Path.Contains("manatorch-neutral-") &&
                    worldIn.BlockAccessor
                        .GetBlock(new BlockPos(southManaSocketPos.X, southManaSocketPos.Y, southManaSocketPos.Z))
                        .Code.Path.Contains("manatorch-neutral-") &&
                    worldIn.BlockAccessor
                        .GetBlock(new BlockPos(westManaSocketPos.X, westManaSocketPos.Y, westManaSocketPos.Z))
                        .Code.Path.Contains("manatorch-neutral-") &&
                    worldIn.BlockAccessor
                        .GetBlock(new BlockPos(eastManaSocketPos.X, eastManaSocketPos.Y, eastManaSocketPos.Z))
                        .Code.Path.Contains("manatorch-neutral-"))
                {
                    patternManaSocket1 = true;
                }

                // The candle test runs even when the rune or torch test failed, because each group
                // is checked on its own and combined only at the end.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(candlePos1.X, candlePos1.Y, candlePos1.Z)) is
                        BlockMageCandleRM &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(candlePos2.X, candlePos2.Y, candlePos2.Z)) is
                        BlockMageCandleRM &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(candlePos3.X, candlePos3.Y, candlePos3.Z)) is
                        BlockMageCandleRM &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(candlePos4.X, candlePos4.Y, candlePos4.Z)) is
                        BlockMageCandleRM
                   )
                {
                    patternCandle1 = true;
                }
            }
        }

        // All three groups must match; one wrong block in any group gives false.
        return patternRune1 && patternManaSocket1 && patternCandle1;
    }


    /// <summary>
    /// Works like the purification check, but its layout is not symmetric under a quarter turn. Two
    /// rows of five runes close off the pattern at distance 3 on one axis, and that axis is picked
    /// from the center block's code.
    /// </summary>
    public bool RunPatternCheckForRitualOfCorruption(IWorldAccessor worldIn, BlockPos posIn)
    {
        bool patternRune1 = false;
        bool patternManaSocket1 = false;
        bool patternCandle1 = false;

        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            if (posIn != null)
            {
                // The last segment of the center block's code selects the layout below. Only
                // "east" or "west" switch to the X-axis variant; any other value keeps the Z-axis
                // one.
                string codePart = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart();

                // The neutral torch cross is the same in both orientations, so it is set once and
                // not reassigned.
                BlockPos northManaSocketPos = posIn.AddCopy(0, 0, 1);
                BlockPos southManaSocketPos = posIn.AddCopy(0, 0, -1);
                BlockPos westManaSocketPos = posIn.AddCopy(1, 0, 0);
                BlockPos eastManaSocketPos = posIn.AddCopy(-1, 0, 0);

                // Default Z-axis layout: four runes on the inner diagonals (±1, 0, ±1).
                BlockPos southEastRunePos = posIn.AddCopy(1, 0, 1);
                BlockPos southWestRunePos = posIn.AddCopy(-1, 0, 1);
                BlockPos northEastRunePos = posIn.AddCopy(1, 0, -1);
                BlockPos northWestRunePos = posIn.AddCopy(-1, 0, -1);

                // Outer diagonal runes at (±2, 0, ±2). In this layout these corner cells hold
                // runes, whereas purification uses them for candles.
                BlockPos southEastRunePos2  = posIn.AddCopy(2, 0, 2);
                BlockPos southWestRunePos2  = posIn.AddCopy(-2, 0, 2);
                BlockPos northEastRunePos2  = posIn.AddCopy(2, 0, -2);
                BlockPos northWestRunePos2  = posIn.AddCopy(-2, 0, -2);
                // Two full rows at z = +3 and z = -3 spanning x = -2..2, five runes each. For
                // example, with posIn at (0, 0, 0) the first row runs from (-2, 0, 3) to (2, 0,
                // 3).
                BlockPos southRunePos1      = posIn.AddCopy(0, 0, 3);
                BlockPos southEasRunePos1   = posIn.AddCopy(1, 0, 3);
                BlockPos southEastRunePos1  = posIn.AddCopy(2, 0, 3);
                BlockPos southWestRunePos1  = posIn.AddCopy(-1, 0, 3);
                BlockPos southWestRunePos1a = posIn.AddCopy(-2, 0, 3);
                
                BlockPos northRunePos1      = posIn.AddCopy(0, 0, -3);
                BlockPos northEasRunePos1   = posIn.AddCopy(1, 0, -3);
                BlockPos northEastRunePos1  = posIn.AddCopy(2, 0, -3);
                BlockPos northWestRunePos1  = posIn.AddCopy(-1, 0, -3);
                BlockPos northWestRunePos1a = posIn.AddCopy(-2, 0, -3);

                // Candles at (±1, 0, ±2), just inside the end rows.
                BlockPos candlePos1 = posIn.AddCopy(1, 0, 2);
                BlockPos candlePos2 = posIn.AddCopy(-1, 0, 2);
                BlockPos candlePos3 = posIn.AddCopy(1, 0, -2);
                BlockPos candlePos4 = posIn.AddCopy(-1, 0, -2);

                // For an east- or west-facing center, the rows and candles turn a quarter turn:
                // the rows move to x = ±3 spanning z = -2..2, and the candles move to (±2, 0, ±1).
                // The diagonal runes get the same values as before, since the diagonals match in
                // both orientations. For example, posIn (100, 50, 200) ending in "east" needs
                // runes from (103, 50, 198) to (103, 50, 202).
                if (codePart.Equals("east") || codePart.Equals("west"))
                {
                    southEastRunePos = posIn.AddCopy(1, 0, 1);
                    southWestRunePos = posIn.AddCopy(-1, 0, 1);
                    northEastRunePos = posIn.AddCopy(1, 0, -1);
                    northWestRunePos = posIn.AddCopy(-1, 0, -1);

                    southEastRunePos2  = posIn.AddCopy(2, 0, 2);
                    southWestRunePos2  = posIn.AddCopy(-2, 0, 2);
                    northEastRunePos2  = posIn.AddCopy(2, 0, -2);
                    northWestRunePos2  = posIn.AddCopy(-2, 0, -2);
                    southRunePos1      = posIn.AddCopy(3, 0, 0);
                    southEasRunePos1   = posIn.AddCopy(3, 0, 1);
                    southEastRunePos1  = posIn.AddCopy(3, 0, 2);
                    southWestRunePos1  = posIn.AddCopy(3, 0, -1);
                    southWestRunePos1a = posIn.AddCopy(3, 0, -2);

                    northRunePos1      = posIn.AddCopy(-3, 0, 0);
                    northEasRunePos1   = posIn.AddCopy(-3, 0, 1);
                    northEastRunePos1  = posIn.AddCopy(-3, 0, 2);
                    northWestRunePos1  = posIn.AddCopy(-3, 0, -1);
                    northWestRunePos1a = posIn.AddCopy(-3, 0, -2);

                    candlePos1 = posIn.AddCopy(2, 0, 1);
                    candlePos2 = posIn.AddCopy(2, 0, -1);
                    candlePos3 = posIn.AddCopy(-2, 0, 1);
                    candlePos4 = posIn.AddCopy(-2, 0, -1);
                }

                // 18 rune cells in total, 8 diagonal plus 10 in the two end rows, and every one
                // must be a BlockMagicRuneRM. The chain uses whichever orientation was chosen
                // above.
                if (
                    worldIn.BlockAccessor.GetBlock(new BlockPos(southEastRunePos.X, southEastRunePos.Y, southEastRunePos.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(southWestRunePos.X, southWestRunePos.Y, southWestRunePos.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northEastRunePos.X, northEastRunePos.Y, northEastRunePos.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northWestRunePos.X, northWestRunePos.Y, northWestRunePos.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(southEastRunePos2.X, southEastRunePos2.Y, southEastRunePos2.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(southWestRunePos2.X, southWestRunePos2.Y, southWestRunePos2.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northEastRunePos2.X, northEastRunePos2.Y, northEastRunePos2.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northWestRunePos2.X, northWestRunePos2.Y, northWestRunePos2.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(southRunePos1.X, southRunePos1.Y, southRunePos1.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(southEasRunePos1.X, southEasRunePos1.Y, southEasRunePos1.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(southEastRunePos1.X, southEastRunePos1.Y, southEastRunePos1.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(southWestRunePos1.X, southWestRunePos1.Y, southWestRunePos1.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(southWestRunePos1a.X, southWestRunePos1a.Y, southWestRunePos1a.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northRunePos1.X, northRunePos1.Y, northRunePos1.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northWestRunePos1.X, northWestRunePos1.Y, northWestRunePos1.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northWestRunePos1a.X, northWestRunePos1a.Y, northWestRunePos1a.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northEastRunePos1.X, northEastRunePos1.Y, northEastRunePos1.Z)) is BlockMagicRuneRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northEasRunePos1.X, northEasRunePos1.Y, northEasRunePos1.Z)) is BlockMagicRuneRM
                   )
                {
                    patternRune1 = true;
                }


                // The same neutral torch test as purification, on the four cells beside posIn.
                if (worldIn.BlockAccessor
                        .GetBlock(new BlockPos(northManaSocketPos.X, northManaSocketPos.Y, northManaSocketPos.Z))
                        .Code.Path.Contains("manatorch-neutral-") &&
                    worldIn.BlockAccessor
                        .GetBlock(new BlockPos(southManaSocketPos.X, southManaSocketPos.Y, southManaSocketPos.Z))
                        .Code.Path.Contains("manatorch-neutral-") &&
                    worldIn.BlockAccessor
                        .GetBlock(new BlockPos(westManaSocketPos.X, westManaSocketPos.Y, westManaSocketPos.Z))
                        .Code.Path.Contains("manatorch-neutral-") &&
                    worldIn.BlockAccessor
                        .GetBlock(new BlockPos(eastManaSocketPos.X, eastManaSocketPos.Y, eastManaSocketPos.Z))
                        .Code.Path.Contains("manatorch-neutral-"))
                {
                    patternManaSocket1 = true;
                }

                // The candle cells come from whichever orientation was chosen above; all four must
                // be BlockMageCandleRM.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(candlePos1.X, candlePos1.Y, candlePos1.Z)) is
                        BlockMageCandleRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(candlePos2.X, candlePos2.Y, candlePos2.Z)) is
                        BlockMageCandleRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(candlePos3.X, candlePos3.Y, candlePos3.Z)) is
                        BlockMageCandleRM && 
                    worldIn.BlockAccessor.GetBlock(new BlockPos(candlePos4.X, candlePos4.Y, candlePos4.Z)) is
                        BlockMageCandleRM
                   )
                {
                    patternCandle1 = true;
                }
            }
        }

        // Logs the three group results in the order runes | torches | candles on every call,
        // including client calls where all three stay false. This shows which group kept the
        // ritual from matching.
        RMReferences.Logger("---------------- " +  patternRune1 + " | " + patternManaSocket1 + " | " + patternCandle1);
        
        // True only when runes, torches and candles all matched.
        return patternRune1 && patternManaSocket1 && patternCandle1;
    }



    /// <summary>
    /// Checks a smaller layout: eight runes at the offsets (±1, ±2) and (±2, ±1) around posIn, and
    /// four lit, non-inert mana torches in the adjacent cross. No candles and no orientation are
    /// involved, because the eight rune cells map onto themselves under a quarter turn.
    /// </summary>
    public bool RunPatternCheckForRitualOfCreation1(IWorldAccessor worldIn, BlockPos posIn)
    {
        // Two groups only. Both start false, so a client call or a null position returns false.
        bool patternRune1 = false;
        bool patternMageTorch1 = false;

        if (worldIn.Api.Side == EnumAppSide.Server)
        {
            if (posIn != null)
            {
                
                // Torch cells directly beside posIn on X and Z.
                BlockPos eastMageTorchPos = posIn.AddCopy(1, 0, 0);
                BlockPos westMageTorchPos = posIn.AddCopy(-1, 0, 0);
                BlockPos northMageTorchPos = posIn.AddCopy(0, 0, 1);
                BlockPos southMageTorchPos = posIn.AddCopy(0, 0, -1);

                // Rune cells are one step sideways and two out, or two sideways and one out. With
                // posIn at (0, 0, 0) they are (±1, 0, ±2) and (±2, 0, ±1); the names do not decide
                // which cell is which, the offsets do.
                BlockPos northWestRunePos = posIn.AddCopy(-1, 0, -2);
                BlockPos northEastRunePos = posIn.AddCopy(1, 0, -2);
                BlockPos southEastRunePos = posIn.AddCopy(-1, 0, 2);
                BlockPos southWestRunePos = posIn.AddCopy(1, 0, 2);
                BlockPos westNorthRunePos = posIn.AddCopy(-2, 0, -1);
                BlockPos westSouthRunePos = posIn.AddCopy(-2, 0, 1);
                BlockPos eastNorthRunePos = posIn.AddCopy(2, 0, -1);
                BlockPos eastSouthRunePos = posIn.AddCopy(2, 0, 1);

                // All eight must be BlockMagicRuneRM; the chain stops at the first miss.
                if (
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northWestRunePos.X, northWestRunePos.Y, northWestRunePos.Z)) is BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northEastRunePos.X, northEastRunePos.Y, northEastRunePos.Z)) is BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(southEastRunePos.X, southEastRunePos.Y, southEastRunePos.Z)) is BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(southWestRunePos.X, southWestRunePos.Y, southWestRunePos.Z)) is BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(westNorthRunePos.X, westNorthRunePos.Y, westNorthRunePos.Z)) is BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(westSouthRunePos.X, westSouthRunePos.Y, westSouthRunePos.Z)) is BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(eastNorthRunePos.X, eastNorthRunePos.Y, eastNorthRunePos.Z)) is BlockMagicRuneRM &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(eastSouthRunePos.X, eastSouthRunePos.Y, eastSouthRunePos.Z)) is BlockMagicRuneRM
                    )
                {
                    patternRune1 = true;
                }

                // Each torch's code path must contain "manatorch-light-" and must not contain
                // "-inert-", so a light variant whose path also carries "-inert-" is rejected. The
                // block at each cell is fetched twice, once per substring test, and the extra
                // parentheses around the south pair do not change the result.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(eastMageTorchPos.X, eastMageTorchPos.Y, eastMageTorchPos.Z)).Code.Path.Contains("manatorch-light-") &&
                    !worldIn.BlockAccessor.GetBlock(new BlockPos(eastMageTorchPos.X, eastMageTorchPos.Y, eastMageTorchPos.Z)).Code.Path.Contains("-inert-") &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(westMageTorchPos.X, westMageTorchPos.Y, westMageTorchPos.Z)).Code.Path.Contains("manatorch-light-") &&
                    !worldIn.BlockAccessor.GetBlock(new BlockPos(westMageTorchPos.X, westMageTorchPos.Y, westMageTorchPos.Z)).Code.Path.Contains("-inert-") &&
                    worldIn.BlockAccessor.GetBlock(new BlockPos(northMageTorchPos.X, northMageTorchPos.Y, northMageTorchPos.Z)).Code.Path.Contains("manatorch-light-") &&
                    !worldIn.BlockAccessor.GetBlock(new BlockPos(northMageTorchPos.X, northMageTorchPos.Y, northMageTorchPos.Z)).Code.Path.Contains("-inert-") &&
                    (worldIn.BlockAccessor.GetBlock(new BlockPos(southMageTorchPos.X, southMageTorchPos.Y, southMageTorchPos.Z)).Code.Path.Contains("manatorch-light-") &&
                    !worldIn.BlockAccessor.GetBlock(new BlockPos(southMageTorchPos.X, southMageTorchPos.Y, southMageTorchPos.Z)).Code.Path.Contains("-inert-"))
                    )
                {
                    patternMageTorch1 = true;
                }
            }
        }
        // Both the eight-rune ring and all four torches must match.
        return patternRune1 && patternMageTorch1;
    }
}
