/*
 * Decides, on the server only, whether the blocks on one horizontal layer around a center position
 * form a fixed, symmetric layout of rune blocks, mage candles, crystals and mana torches. The
 * method builds each expected position as an offset from the center and tests each group of
 * positions into its own flag. It returns true only when all four groups are complete. Every
 * offset has Y = 0, so the layout lies on the center's own layer, inside a 9 by 9 square spanning
 * -4 to 4 on X and Z. The center block itself is never read.
 */
using dravolor.src.common.block;
using dravolor.src.common.block.lightsource;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system
{
    public partial class ModSystemWorldMagic : ModSystem
    {
        /// <summary>
        /// Returns false on the client, for a null position, or when any one of the 48 checked
        /// positions holds the wrong block (32 runes + 8 candles + 4 torches + 4 crystals). The
        /// caller gets no partial result saying which group failed.
        /// </summary>
        public bool RunPatternCheckForRitualOfGrace1(IWorldAccessor worldIn, BlockPos posIn)
        {
            // All four flags start false, so any path that skips the checks (client side or null
            // position) reaches the final conjunction as false.
            bool runesMatch = false, candlesMatch = false, crystalsMatch = false, manaTorchesMatch = false;

            // Block reads happen only when the API side is Server; a caller on the client always
            // gets false, whatever the world holds.
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                // A null center skips every offset computation, which would otherwise dereference
                // it, and the method returns false.
                if (posIn != null)
                {
                  
                    //assigning runes positioning
                    BlockPos runeA = posIn.AddCopy(4, 0, 1);
                    BlockPos runeB = posIn.AddCopy(3, 0, 1);
                    BlockPos runeC = posIn.AddCopy(3, 0, 2);
                    BlockPos runeD = posIn.AddCopy(2, 0, 1);
                    BlockPos runeE = posIn.AddCopy(2, 0, 3);
                    BlockPos runeF = posIn.AddCopy(1, 0, 2);
                    BlockPos runeG = posIn.AddCopy(1, 0, 3);
                    BlockPos runeH = posIn.AddCopy(1, 0, 4);
                    BlockPos runeI = posIn.AddCopy(-4, 0, 1);
                    BlockPos runeJ = posIn.AddCopy(-3, 0, 1);
                    BlockPos runeK = posIn.AddCopy(-3, 0, 2);
                    BlockPos runeL = posIn.AddCopy(-2, 0, 1);
                    BlockPos runeM = posIn.AddCopy(-2, 0, 3);
                    BlockPos runeN = posIn.AddCopy(-1, 0, 2);
                    BlockPos runeO = posIn.AddCopy(-1, 0, 3);
                    BlockPos runeP = posIn.AddCopy(-1, 0, 4);
                    BlockPos runeQ = posIn.AddCopy(4, 0, -1);
                    BlockPos runeR = posIn.AddCopy(3, 0, -1);
                    BlockPos runeS = posIn.AddCopy(3, 0, -2);
                    BlockPos runeT = posIn.AddCopy(2, 0, -1);
                    BlockPos runeU = posIn.AddCopy(2, 0, -3);
                    BlockPos runeV = posIn.AddCopy(1, 0, -2);
                    BlockPos runeW = posIn.AddCopy(1, 0, -3);
                    BlockPos runeX = posIn.AddCopy(1, 0, -4);
                    BlockPos runeY = posIn.AddCopy(-4, 0, -1);
                    BlockPos runeZ = posIn.AddCopy(-3, 0, -1);
                    BlockPos runeA1 = posIn.AddCopy(-3, 0, -2);
                    BlockPos runeA2 = posIn.AddCopy(-2, 0, -1);
                    BlockPos runeA3 = posIn.AddCopy(-2, 0, -3);
                    BlockPos runeA4 = posIn.AddCopy(-1, 0, -2);
                    BlockPos runeA5 = posIn.AddCopy(-1, 0, -3);
                    BlockPos runeA6 = posIn.AddCopy(-1, 0, -4);

                    //assigning candle positioning
                    BlockPos candleA = posIn.AddCopy(4, 0, 0);
                    // Candles sit at the four axis tips four blocks out and at the four diagonal
                    // corners (±3,±3). No candle, torch or crystal offset equals any rune offset
                    // or any other offset, so each of the 48 positions must hold exactly one kind
                    // of block.
                    BlockPos candleB = posIn.AddCopy(-4, 0, 0);
                    BlockPos candleC = posIn.AddCopy(0, 0, 4);
                    BlockPos candleD = posIn.AddCopy(0, 0, -4);
                    BlockPos candleE = posIn.AddCopy(3, 0, 3);
                    BlockPos candleF = posIn.AddCopy(3, 0, -3);
                    BlockPos candleG = posIn.AddCopy(-3, 0, 3);
                    BlockPos candleH = posIn.AddCopy(-3, 0, -3);

                    //assigning manaTorch positioning
                    BlockPos torchA = posIn.AddCopy(0, 0, 1);
                    // The four torches take the blocks directly next to the center along X and Z;
                    // no rune offset has a zero coordinate, so these slots are free of runes.
                    BlockPos torchB = posIn.AddCopy(0, 0, -1);
                    BlockPos torchC = posIn.AddCopy(1, 0, 0);
                    BlockPos torchD = posIn.AddCopy(-1, 0, 0);
                    

                    //assigning crystals positions
                    BlockPos crystalA = posIn.AddCopy(2, 0, 2);
                    // Crystals sit on the diagonals two blocks out, between the center torches and
                    // the candle corners at (±3,±3).
                    BlockPos crystalB = posIn.AddCopy(-2, 0, 2);
                    BlockPos crystalC = posIn.AddCopy(2, 0, -2);
                    BlockPos crystalD = posIn.AddCopy(-2, 0, -2);


                    // Runes and candles are matched by type with `is`, so a subclass of
                    // BlockMagicRuneRM or BlockMageCandleRM also passes. The && chain stops at the
                    // first failing position, so later positions in that group are not read. Each
                    // group's if runs on its own, so a failed rune group does not skip the candle,
                    // crystal or torch reads.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos (runeA.X, runeA.Y, runeA.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeB.X, runeB.Y, runeB.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeC.X, runeC.Y, runeC.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeD.X, runeD.Y, runeD.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeE.X, runeE.Y, runeE.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeF.X, runeF.Y, runeF.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeG.X, runeG.Y, runeG.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeH.X, runeH.Y, runeH.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeI.X, runeI.Y, runeI.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeJ.X, runeJ.Y, runeJ.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeK.X, runeK.Y, runeK.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeL.X, runeL.Y, runeL.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeM.X, runeM.Y, runeM.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeN.X, runeN.Y, runeN.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeO.X, runeO.Y, runeO.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeP.X, runeP.Y, runeP.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeQ.X, runeQ.Y, runeQ.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeR.X, runeR.Y, runeR.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeS.X, runeS.Y, runeS.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeT.X, runeT.Y, runeT.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeU.X, runeU.Y, runeU.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeV.X, runeV.Y, runeV.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeW.X, runeW.Y, runeW.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeX.X, runeX.Y, runeX.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeY.X, runeY.Y, runeY.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeZ.X, runeZ.Y, runeZ.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeA1.X, runeA1.Y, runeA1.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeA2.X, runeA2.Y, runeA2.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeA3.X, runeA3.Y, runeA3.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeA4.X, runeA4.Y, runeA4.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeA5.X, runeA5.Y, runeA5.Z)) is BlockMagicRuneRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(runeA6.X, runeA6.Y, runeA6.Z)) is BlockMagicRuneRM
                        )
                    {
                        runesMatch = true;
                    }

                    // All eight candle slots must pass for candlesMatch to become true; seven
                    // candles and one other block leave it false.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(candleA.X, candleA.Y, candleA.Z)) is BlockMageCandleRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(candleB.X, candleB.Y, candleB.Z)) is BlockMageCandleRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(candleC.X, candleC.Y, candleC.Z)) is BlockMageCandleRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(candleD.X, candleD.Y, candleD.Z)) is BlockMageCandleRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(candleE.X, candleE.Y, candleE.Z)) is BlockMageCandleRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(candleF.X, candleF.Y, candleF.Z)) is BlockMageCandleRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(candleG.X, candleG.Y, candleG.Z)) is BlockMageCandleRM &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(candleH.X, candleH.Y, candleH.Z)) is BlockMageCandleRM
                        )
                    {
                        candlesMatch = true;
                    }

                    // Crystals are matched by block code path, not by type. Contains accepts the
                    // text anywhere in the path, so any block whose path includes
                    // "elementalcrystals-rust-large-" passes, whatever comes after the trailing
                    // hyphen.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(crystalA.X, crystalA.Y, crystalA.Z)).Code.Path.Contains("elementalcrystals-rust-large-") &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(crystalB.X, crystalB.Y, crystalB.Z)).Code.Path.Contains("elementalcrystals-rust-large-") &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(crystalC.X, crystalC.Y, crystalC.Z)).Code.Path.Contains("elementalcrystals-rust-large-") &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(crystalD.X, crystalD.Y, crystalD.Z)).Code.Path.Contains("elementalcrystals-rust-large-") 
                        )
                    {
                        crystalsMatch = true;
                    }

                    // Torches use the same substring rule on "manatorch-light-": any code path
                    // containing that text counts, and the part after the hyphen is not checked.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(torchA.X, torchA.Y, torchA.Z)).Code.Path.Contains("manatorch-light-")  &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(torchB.X, torchB.Y, torchB.Z)).Code.Path.Contains("manatorch-light-") &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(torchC.X, torchC.Y, torchC.Z)).Code.Path.Contains("manatorch-light-") &&
                        worldIn.BlockAccessor.GetBlock(new BlockPos(torchD.X, torchD.Y, torchD.Z)).Code.Path.Contains("manatorch-light-")
                        )
                    {
                        manaTorchesMatch = true;
                    }


                }
            }


            // The layout is accepted only when runes, candles, crystals and torches are all
            // complete in the same call; any single false flag makes the result false.
            return runesMatch && candlesMatch && crystalsMatch && manaTorchesMatch;
        }

    }
}
