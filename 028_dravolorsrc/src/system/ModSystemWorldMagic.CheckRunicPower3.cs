/*
 * Checks, on the server, whether a fixed flat layout of blocks surrounds a center position, and
 * only reads blocks without changing any. One method builds sixty offset positions on the center's
 * own Y level, reaching four blocks out along each axis. It checks them in seven groups: rune
 * blocks, four neutral mana torches beside the center, two sets of four light and dark mana
 * torches, mage candles, large rust elemental crystals and four ancient magic stations. A
 * direction string decides which side of the pattern takes the light torches and which takes the
 * dark ones. Each group sets its own flag, and the result is true only when all seven flags are
 * set.
 */
using System;
using System.Linq;
using System.IO;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Util;
using Vintagestory.API.Config;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

using HarmonyLib;
using dravolor;

using dravolor.src.common.block;
using dravolor.src.common.block.lightsource;

namespace dravolor.src.system
{
    public partial class ModSystemWorldMagic : ModSystem
    {

        /// <summary>
        /// Returns true only when every one of the sixty positions holds its required block.
        /// centerblockIn must not be null, because Equals is called on it directly. The center
        /// block itself is never read, and every offset keeps Y unchanged, so the whole pattern
        /// must lie in the single horizontal layer of posIn.
        /// </summary>
        public bool RunPatternCheckForRitualOfRunicPower3(IWorldAccessor worldIn, BlockPos posIn, string centerblockIn)
        {
            // Every flag starts false and is set only inside the server branch, so a client call
            // or a null posIn leaves all seven false and the method returns false without reading
            // any block.
            bool runeCheckComplete = false;
            bool manaTorchCheckComplete = false;
            bool torchCheckComplete = false;
            bool acetonitrileCheckComplete = false;
            bool candleCheckComplete = false;
            bool crystalCheckComplete = false;
            // This flag tracks the four magic stations checked last, not the crystal positions the
            // later comment calls receptors.
            bool receptorblocksCheckComplete = false;

            // Only the server side evaluates the pattern; on the client this whole block is
            // skipped.
            if(worldIn.Api.Side == EnumAppSide.Server)
            {

            // A null position skips every lookup rather than throwing, which gives a false result.
            if (posIn != null)
            {
                // The four blocks directly next to the center, one step along +Z, -Z, +X and -X,
                // must hold the neutral mana torches tested below.
                BlockPos blockPosOne = posIn.AddCopy(0, 0, 1);
                BlockPos blockPosTwo = posIn.AddCopy(0, 0, -1);
                BlockPos blockPosThree = posIn.AddCopy(1, 0, 0);
                BlockPos blockPosFour = posIn.AddCopy(-1, 0, 0);

                // Positions five to thirty-two are all rune positions, twenty-eight offsets in
                // total, mirrored into all four quadrants. Examples are (-1,-2) and (2,2) close
                // in, and (3,0), (4,2) and (2,4) further out.
                BlockPos blockPosFive = posIn.AddCopy(-1, 0, -2);
                BlockPos blockPosSix = posIn.AddCopy(1, 0, -2);
                BlockPos blockPosSeven = posIn.AddCopy(-1, 0, 2);
                BlockPos blockPosEight = posIn.AddCopy(1, 0, 2);
                BlockPos blockPosNine = posIn.AddCopy(-2, 0, -1);
                BlockPos blockPosTen = posIn.AddCopy(-2, 0, 1);
                BlockPos blockPosEleven = posIn.AddCopy(-2, 0, -2);
                BlockPos blockPosTwelve = posIn.AddCopy(-2, 0, 2);
                BlockPos blockPosThirteen = posIn.AddCopy(2, 0, -1);
                BlockPos blockPosFourteen = posIn.AddCopy(2, 0, 1);
                BlockPos blockPosFifteen = posIn.AddCopy(2, 0, -2);
                BlockPos blockPosSixteen = posIn.AddCopy(2, 0, 2);

                // These are the axis points three out, the (±3,±3) diagonals, and the pairs
                // flanking each diagonal such as (4,2) and (2,4); they complete the rune ring that
                // is checked as one group.
                BlockPos blockPosSeventeen = posIn.AddCopy(3, 0, 0);
                BlockPos blockPosEighteen = posIn.AddCopy(0, 0, 3);
                BlockPos blockPosNineteen = posIn.AddCopy(-3, 0, 0);
                BlockPos blockPosTwenty = posIn.AddCopy(0, 0, -3);
                BlockPos blockPosTwentyone = posIn.AddCopy(3, 0, 3);
                BlockPos blockPosTwentytwo = posIn.AddCopy(4, 0, 2);
                BlockPos blockPosTwentythree = posIn.AddCopy(2, 0, 4);
                BlockPos blockPosTwentyfour = posIn.AddCopy(-3, 0, 3);
                BlockPos blockPosTwentyfive = posIn.AddCopy(-4, 0, 2);
                BlockPos blockPosTwentysix = posIn.AddCopy(-2, 0, 4);
                BlockPos blockPosTwentyseven = posIn.AddCopy(3, 0, -3);
                BlockPos blockPosTwentyeight = posIn.AddCopy(4, 0, -2);
                BlockPos blockPosTwentynine = posIn.AddCopy(2, 0, -4);
                BlockPos blockPosThirty = posIn.AddCopy(-3, 0, -3);
                BlockPos blockPosThirtyone = posIn.AddCopy(-4, 0, -2);
                BlockPos blockPosThirtytwo = posIn.AddCopy(-2, 0, -4);

                // Candle positions sit beside the axis points three out: (3,±1) and (-3,±1) here.
                BlockPos blockPosThirtythree = posIn.AddCopy(3, 0, 1);
                BlockPos blockPosThirtyfour = posIn.AddCopy(3, 0, -1);
                BlockPos blockPosThirtyfive = posIn.AddCopy(-3, 0, 1);
                BlockPos blockPosThirtysix = posIn.AddCopy(-3, 0, -1);

                // These are the other four candle positions, one step off the Z axis three blocks
                // out. Together with the four above they form eight candles, two beside each of
                // the axis runes at (±3,0) and (0,±3).
                BlockPos blockPosThirtyseven = posIn.AddCopy(1, 0, 3);
                BlockPos blockPosThirtyeight = posIn.AddCopy(-1, 0, 3);
                BlockPos blockPosThirtynine = posIn.AddCopy(1, 0, -3);
                BlockPos blockPosForty = posIn.AddCopy(-1, 0, -3);

                // These eight defaults place the light torches at Z = +2 or +3 and the dark ones
                // at Z = -2 or -3. Any centerblockIn that matches none of the four strings below
                // keeps this layout, including a differently cased one, since string Equals is
                // case sensitive.
                BlockPos blockPosFortyone = posIn.AddCopy(2, 0, 3);
                BlockPos blockPosFortytwo = posIn.AddCopy(-2, 0, 3);
                BlockPos blockPosFortythree = posIn.AddCopy(3, 0, 2);
                BlockPos blockPosFortyfour = posIn.AddCopy(-3, 0, 2);
                BlockPos blockPosFortyfive = posIn.AddCopy(2, 0, -3);
                BlockPos blockPosFortysix = posIn.AddCopy(-2, 0, -3);
                BlockPos blockPosFortyseven = posIn.AddCopy(3, 0, -2);
                BlockPos blockPosFortyeight = posIn.AddCopy(-3, 0, -2);

                // For north, the light and dark sides are swapped along Z: the light torches move
                // to (±2,-3) and (±3,-2), and the dark ones to (±2,3) and (±3,2).
                if(centerblockIn.Equals("north"))
                {
                    blockPosFortyone = posIn.AddCopy(2, 0, -3);
                    blockPosFortytwo = posIn.AddCopy(-2, 0, -3);
                    blockPosFortythree = posIn.AddCopy(3, 0, -2);
                    blockPosFortyfour = posIn.AddCopy(-3, 0, -2);
                    blockPosFortyfive = posIn.AddCopy(2, 0, 3);
                    blockPosFortysix = posIn.AddCopy(-2, 0, 3);
                    blockPosFortyseven = posIn.AddCopy(3, 0, 2);
                    blockPosFortyeight = posIn.AddCopy(-3, 0, 2);
                }
                // The south branch reassigns exactly the default offsets, so south and an
                // unmatched string give the same pattern.
                if(centerblockIn.Equals("south"))
                {
                    blockPosFortyone = posIn.AddCopy(2, 0, 3);
                    blockPosFortytwo = posIn.AddCopy(-2, 0, 3);
                    blockPosFortythree = posIn.AddCopy(3, 0, 2);
                    blockPosFortyfour = posIn.AddCopy(-3, 0, 2);
                    blockPosFortyfive = posIn.AddCopy(2, 0, -3);
                    blockPosFortysix = posIn.AddCopy(-2, 0, -3);
                    blockPosFortyseven = posIn.AddCopy(3, 0, -2);
                    blockPosFortyeight = posIn.AddCopy(-3, 0, -2);
                }
                // For east the split runs along X instead: light torches at (3,±2) and (2,±3) on
                // the +X side, dark torches at (-3,±2) and (-2,±3) on the -X side.
                if(centerblockIn.Equals("east"))
                {
                    blockPosFortyone = posIn.AddCopy(3, 0, 2);
                    blockPosFortytwo = posIn.AddCopy(3, 0, -2);
                    blockPosFortythree = posIn.AddCopy(2, 0, 3);
                    blockPosFortyfour = posIn.AddCopy(2, 0, -3);
                    blockPosFortyfive = posIn.AddCopy(-3, 0, 2);
                    blockPosFortysix = posIn.AddCopy(-3, 0, -2);
                    blockPosFortyseven = posIn.AddCopy(-2, 0, 3);
                    blockPosFortyeight = posIn.AddCopy(-2, 0, -3);
                }
                // West mirrors east, with light torches on the -X side and dark torches on +X. The
                // four branches are separate ifs, but at most one can match because the strings
                // differ.
                if(centerblockIn.Equals("west"))
                {
                    blockPosFortyone = posIn.AddCopy(-3, 0, 2);
                    blockPosFortytwo = posIn.AddCopy(-3, 0, -2);
                    blockPosFortythree = posIn.AddCopy(-2, 0, 3);
                    blockPosFortyfour = posIn.AddCopy(-2, 0, -3);
                    blockPosFortyfive = posIn.AddCopy(3, 0, 2);
                    blockPosFortysix = posIn.AddCopy(3, 0, -2);
                    blockPosFortyseven = posIn.AddCopy(2, 0, 3);
                    blockPosFortyeight = posIn.AddCopy(2, 0, -3);
                }



                //elemental receptors
                BlockPos blockPosFortynine = posIn.AddCopy(4, 0, 1);
                // The crystal ring lies one step off each axis at distance four: (4,±1), (-4,±1),
                // (±1,4) and (±1,-4). Each pair of crystals flanks one magic station.
                BlockPos blockPosFifty = posIn.AddCopy(4, 0, -1);
                BlockPos blockPosFiftyone = posIn.AddCopy(-4, 0, 1);
                BlockPos blockPosFiftytwo = posIn.AddCopy(-4, 0, -1);
                BlockPos blockPosFiftythree = posIn.AddCopy(1, 0, 4);
                BlockPos blockPosFiftyfour = posIn.AddCopy(-1, 0, 4);
                BlockPos blockPosFiftyfive = posIn.AddCopy(1, 0, -4);
                BlockPos blockPosFiftysix = posIn.AddCopy(-1, 0, -4);


                //magic stations
                BlockPos blockPosFiftyseven = posIn.AddCopy(4, 0, 0);
                // The four stations sit at distance four on each axis, the outermost points of the
                // pattern, between the crystal pairs.
                BlockPos blockPosFiftyeight = posIn.AddCopy(-4, 0, 0);
                BlockPos blockPosFiftynine = posIn.AddCopy(0, 0, 4);
                BlockPos blockPosSixty = posIn.AddCopy(0, 0, -4);



                // Each lookup rebuilds a BlockPos from the X, Y and Z of the stored position with
                // dimension argument 0. The && chain stops at the first position that is not a
                // BlockMagicRuneRM, so one missing rune skips the remaining reads of this group.
                // Being a type test, it passes any block whose class is BlockMagicRuneRM or
                // derives from it, whatever its code.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFive.X, blockPosFive.Y, blockPosFive.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosSix.X, blockPosSix.Y, blockPosSix.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosSeven.X, blockPosSeven.Y, blockPosSeven.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosEight.X, blockPosEight.Y, blockPosEight.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosNine.X, blockPosNine.Y, blockPosNine.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTen.X, blockPosTen.Y, blockPosTen.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosEleven.X, blockPosEleven.Y, blockPosEleven.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwelve.X, blockPosTwelve.Y, blockPosTwelve.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThirteen.X, blockPosThirteen.Y, blockPosThirteen.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFourteen.X, blockPosFourteen.Y, blockPosFourteen.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFifteen.X, blockPosFifteen.Y, blockPosFifteen.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosSixteen.X, blockPosSixteen.Y, blockPosSixteen.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosSeventeen.X, blockPosSeventeen.Y, blockPosSeventeen.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosEighteen.X, blockPosEighteen.Y, blockPosEighteen.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosNineteen.X, blockPosNineteen.Y, blockPosNineteen.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwenty.X, blockPosTwenty.Y, blockPosTwenty.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwentyone.X, blockPosTwentyone.Y, blockPosTwentyone.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwentytwo.X, blockPosTwentytwo.Y, blockPosTwentytwo.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwentythree.X, blockPosTwentythree.Y, blockPosTwentythree.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwentyfour.X, blockPosTwentyfour.Y, blockPosTwentyfour.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwentyfive.X, blockPosTwentyfive.Y, blockPosTwentyfive.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwentysix.X, blockPosTwentysix.Y, blockPosTwentysix.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwentyseven.X, blockPosTwentyseven.Y, blockPosTwentyseven.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwentyeight.X, blockPosTwentyeight.Y, blockPosTwentyeight.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwentynine.X, blockPosTwentynine.Y, blockPosTwentynine.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThirty.X, blockPosThirty.Y, blockPosThirty.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThirtyone.X, blockPosThirtyone.Y, blockPosThirtyone.Z, 0)) is BlockMagicRuneRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThirtytwo.X, blockPosThirtytwo.Y, blockPosThirtytwo.Z, 0)) is BlockMagicRuneRM) // test if we have all the rune bricks needed
                {
                    // Only this flag depends on the rune group; every later group is still
                    // evaluated whether or not it was set.
                    runeCheckComplete = true;
                }
                // Torches are matched by substring of the block code path. A path passes when it
                // contains "manatorch-neutral-" and does not contain "-inert-", so each adjacent
                // position is read twice. For example, a neutral torch whose path also holds
                // "-inert-" makes the whole group fail.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosOne.X, blockPosOne.Y, blockPosOne.Z, 0)).Code.Path.Contains("manatorch-neutral-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosOne.X, blockPosOne.Y, blockPosOne.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwo.X, blockPosTwo.Y, blockPosTwo.Z, 0)).Code.Path.Contains("manatorch-neutral-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosTwo.X, blockPosTwo.Y, blockPosTwo.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThree.X, blockPosThree.Y, blockPosThree.Z, 0)).Code.Path.Contains("manatorch-neutral-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThree.X, blockPosThree.Y, blockPosThree.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFour.X, blockPosFour.Y, blockPosFour.Z, 0)).Code.Path.Contains("manatorch-neutral-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFour.X, blockPosFour.Y, blockPosFour.Z, 0)).Code.Path.Contains("-inert-")) //test if manatorches are lit
                {
                    manaTorchCheckComplete = true;
                }
                // This applies the same rule with "manatorch-light-" to whichever four positions
                // the direction branches assigned to forty-one through forty-four.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortyone.X, blockPosFortyone.Y, blockPosFortyone.Z, 0)).Code.Path.Contains("manatorch-light-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortyone.X, blockPosFortyone.Y, blockPosFortyone.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortytwo.X, blockPosFortytwo.Y, blockPosFortytwo.Z, 0)).Code.Path.Contains("manatorch-light-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortytwo.X, blockPosFortytwo.Y, blockPosFortytwo.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortythree.X, blockPosFortythree.Y, blockPosFortythree.Z, 0)).Code.Path.Contains("manatorch-light-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortythree.X, blockPosFortythree.Y, blockPosFortythree.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortyfour.X, blockPosFortyfour.Y, blockPosFortyfour.Z, 0)).Code.Path.Contains("manatorch-light-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortyfour.X, blockPosFortyfour.Y, blockPosFortyfour.Z, 0)).Code.Path.Contains("-inert-")) //test if torches are lit (light)
                {
                    torchCheckComplete = true;
                }
                // The dark torch group uses positions forty-five to forty-eight and the
                // "manatorch-dark-" substring, again rejecting any path that contains "-inert-".
                // Its result is stored in acetonitrileCheckComplete.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortyfive.X, blockPosFortyfive.Y, blockPosFortyfive.Z, 0)).Code.Path.Contains("manatorch-dark-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortyfive.X, blockPosFortyfive.Y, blockPosFortyfive.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortysix.X, blockPosFortysix.Y, blockPosFortysix.Z, 0)).Code.Path.Contains("manatorch-dark-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortysix.X, blockPosFortysix.Y, blockPosFortysix.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortyseven.X, blockPosFortyseven.Y, blockPosFortyseven.Z, 0)).Code.Path.Contains("manatorch-dark-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortyseven.X, blockPosFortyseven.Y, blockPosFortyseven.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortyeight.X, blockPosFortyeight.Y, blockPosFortyeight.Z, 0)).Code.Path.Contains("manatorch-dark-") && 
                !worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortyeight.X, blockPosFortyeight.Y, blockPosFortyeight.Z, 0)).Code.Path.Contains("-inert-")) //test if torches are lit (dark)
                {
                    acetonitrileCheckComplete = true;
                }
                // Candles are matched by class, like the runes, and nothing here tests their code
                // path or state.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThirtythree.X, blockPosThirtythree.Y, blockPosThirtythree.Z, 0)) is BlockMageCandleRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThirtyfour.X, blockPosThirtyfour.Y, blockPosThirtyfour.Z, 0)) is BlockMageCandleRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThirtyfive.X, blockPosThirtyfive.Y, blockPosThirtyfive.Z, 0)) is BlockMageCandleRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThirtysix.X, blockPosThirtysix.Y, blockPosThirtysix.Z, 0)) is BlockMageCandleRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThirtyseven.X, blockPosThirtyseven.Y, blockPosThirtyseven.Z, 0)) is BlockMageCandleRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThirtyeight.X, blockPosThirtyeight.Y, blockPosThirtyeight.Z, 0)) is BlockMageCandleRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosThirtynine.X, blockPosThirtynine.Y, blockPosThirtynine.Z, 0)) is BlockMageCandleRM && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosForty.X, blockPosForty.Y, blockPosForty.Z, 0)) is BlockMageCandleRM)
                {
                    candleCheckComplete = true;
                }
                // Crystals are matched only by the substring "elementalcrystals-rust-large-" and
                // have no "-inert-" test. Any block whose path contains that text passes, provided
                // all eight positions hold one.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFortynine.X, blockPosFortynine.Y, blockPosFortynine.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFifty.X, blockPosFifty.Y, blockPosFifty.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftyone.X, blockPosFiftyone.Y, blockPosFiftyone.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftytwo.X, blockPosFiftytwo.Y, blockPosFiftytwo.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftythree.X, blockPosFiftythree.Y, blockPosFiftythree.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftyfour.X, blockPosFiftyfour.Y, blockPosFiftyfour.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftyfive.X, blockPosFiftyfive.Y, blockPosFiftyfive.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-") &&
                 worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftysix.X, blockPosFiftysix.Y, blockPosFiftysix.Z, 0)).Code.Path.Contains("elementalcrystals-rust-large-")) 
                {
                    crystalCheckComplete = true;
                }
                // Unlike the torches, each magic station must contain "-inert-" in its code path
                // as well as "magicstationancient". A station whose path lacks "-inert-" makes
                // this group fail.
                if (worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftyseven.X, blockPosFiftyseven.Y, blockPosFiftyseven.Z, 0)).Code.Path.Contains("magicstationancient") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftyseven.X, blockPosFiftyseven.Y, blockPosFiftyseven.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftyeight.X, blockPosFiftyeight.Y, blockPosFiftyeight.Z, 0)).Code.Path.Contains("magicstationancient") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftyeight.X, blockPosFiftyeight.Y, blockPosFiftyeight.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftynine.X, blockPosFiftynine.Y, blockPosFiftynine.Z, 0)).Code.Path.Contains("magicstationancient") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosFiftynine.X, blockPosFiftynine.Y, blockPosFiftynine.Z, 0)).Code.Path.Contains("-inert-") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosSixty.X, blockPosSixty.Y, blockPosSixty.Z, 0)).Code.Path.Contains("magicstationancient") && 
                worldIn.BlockAccessor.GetBlock(new BlockPos(blockPosSixty.X, blockPosSixty.Y, blockPosSixty.Z, 0)).Code.Path.Contains("-inert-")) //test if magic stations are inert
                {
                    // The groups are independent, so their order only decides which block reads
                    // happen, never the final result.
                    receptorblocksCheckComplete = true;
                }
            }

            } 

            // All seven flags must hold. For instance, a complete layout with one dark torch whose
            // path contains "-inert-" leaves acetonitrileCheckComplete false, and the method
            // returns false.
            if (runeCheckComplete && manaTorchCheckComplete && torchCheckComplete && acetonitrileCheckComplete && candleCheckComplete && crystalCheckComplete && receptorblocksCheckComplete)
            {
                return true;
            }
            else
            {
                // This is reached when any single group fails, on the client, or when posIn is
                // null.
                return false;
            }
        }
    }
}
