/*
 * Decides whether a ritual site around a given block is built correctly and, for two rituals,
 * carries the ritual out. Each table-driven check reads offset lists from a named pattern table
 * (runes, torches, mage candles, large rust crystals), adds every offset to the site position, and
 * tests the block found there. A check returns true only when every category matches. The two
 * Trigger methods first count the dropped items near the site, then call the matching pattern
 * check. Only when both pass do they consume the sigil block, the layout blocks and the counted
 * items, and then grant experience, play effects, spawn the output and unlock an achievement.
 * The checks return false on the client, and the triggers do nothing there.
 */
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.block.lightsource;
using dravolor.src.common.item;
using dravolor.src.system.enums;
using dravolor.src.system.rituals;
using dravolor.src.system.spells;
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.modsystems
{
    public partial class ModSystemRitualsRM: ModSystem
    {
        /// <summary>
        /// Checks the Pyrolysis layout around posIn. Every 'runes' offset must hold a
        /// BlockMagicRuneRM, every 'torches' offset must hold a dark mana torch that is not inert,
        /// and every 'magecandles' offset must hold a BlockMageCandleRM. An offset list with no
        /// entries leaves its flag true, so an empty category never fails the site.
        /// </summary>
        public bool RunPatternCheckForRitualOfPyrolysis1(IWorldAccessor worldIn, BlockPos posIn)
        {
            // Pattern checks run only on the server. The client and a null position both get
            // false, so no caller on the client ever sees a valid site.
            if (worldIn.Api.Side is not EnumAppSide.Server || posIn == null)
            {
                return false;
            }

            bool RunePatternCheck = true;
            bool MageTorchPatternCheck = true;
            bool MageCandlePatternCheck = true;

            // Each offset is added to a copy of posIn, so the caller's position is not moved. The
            // loop stops at the first wrong block, because one miss already fails the whole
            // category.
            foreach (var part in PatternForRitualOfPyrolysis1["runes"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMagicRuneRM)
                {
                    RunePatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfPyrolysis1["torches"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                Block checkingblock = worldIn.BlockAccessor.GetBlock(checkingpos);
                // Torches are matched by code path, not by class. The path must contain
                // 'manatorch-dark-' and must not contain '-inert-'. A path holding both
                // 'manatorch-dark-' and '-inert-' fails, and so does any neutral or light torch.
                if (!checkingblock.Code.Path.Contains("manatorch-dark-") || checkingblock.Code.Path.Contains("-inert-"))
                {
                    MageTorchPatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfPyrolysis1["magecandles"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMageCandleRM)
                {
                    MageCandlePatternCheck = false;
                    break;
                }
            }

            // Every category must pass. Each loop still runs even if an earlier category has
            // already failed, so a later loop only costs more block reads, not a different result.
            return RunePatternCheck && MageTorchPatternCheck && MageCandlePatternCheck;
        }
        /// <summary>
        /// Same steps as the Pyrolysis check, but it reads the Orebringer pattern table and
        /// requires neutral rather than dark torches.
        /// </summary>
        public bool RunPatternCheckForRitualOfOrebringer1(IWorldAccessor worldIn, BlockPos posIn)
        {
            if (worldIn.Api.Side is not EnumAppSide.Server || posIn == null)
            {
                return false;
            }

            bool RunePatternCheck = true;
            bool MageTorchPatternCheck = true;
            bool MageCandlePatternCheck = true;

            foreach (var part in PatternForRitualOfOrebringer1["runes"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMagicRuneRM)
                {
                    RunePatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfOrebringer1["torches"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                Block checkingblock = worldIn.BlockAccessor.GetBlock(checkingpos);
                // A torch counts only if its path contains 'manatorch-neutral-' and lacks
                // '-inert-'. A dark torch at one of these offsets fails the whole torch category.
                if (!checkingblock.Code.Path.Contains("manatorch-neutral-") || checkingblock.Code.Path.Contains("-inert-"))
                {
                    MageTorchPatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfOrebringer1["magecandles"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMageCandleRM)
                {
                    MageCandlePatternCheck = false;
                    break;
                }
            }

            return RunePatternCheck && MageTorchPatternCheck && MageCandlePatternCheck;
        }
        /// <summary>
        /// Checks the Binding layout with a fourth category. Every 'crystals' offset must hold a
        /// block whose code path contains 'elementalcrystals-rust-large-'. Runes and candles are
        /// tested by class, and torches must be neutral and not inert.
        /// </summary>
        public bool RunPatternCheckForRitualOfBinding(IWorldAccessor worldIn, BlockPos posIn)
        {
            if (worldIn.Api.Side is not EnumAppSide.Server || posIn == null)
            {
                return false;
            }

            bool RunePatternCheck = true;
            bool MageTorchPatternCheck = true;
            bool MageCandlePatternCheck = true;
            bool RustCrystalsCheck = true;

            foreach (var part in PatternForRitualOfBinding["runes"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMagicRuneRM)
                {
                    RunePatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfBinding["torches"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                Block checkingblock = worldIn.BlockAccessor.GetBlock(checkingpos);
                if (!checkingblock.Code.Path.Contains("manatorch-neutral-") || checkingblock.Code.Path.Contains("-inert-"))
                {
                    MageTorchPatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfBinding["magecandles"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMageCandleRM)
                {
                    MageCandlePatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfBinding["crystals"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                Block checkingblock = worldIn.BlockAccessor.GetBlock(checkingpos);
                // Crystals are matched by code path substring only. Unlike the torch test, there
                // is no '-inert-' exclusion, so any path containing the rust-large fragment
                // passes.
                if (!checkingblock.Code.Path.Contains("elementalcrystals-rust-large-"))
                {
                    RustCrystalsCheck = false;
                    break;
                }
            }

            return RunePatternCheck && MageTorchPatternCheck && MageCandlePatternCheck && RustCrystalsCheck;
        }
        /// <summary>
        /// Checks the Warding layout. The crystal offsets come from the 'largerustcrystals' key
        /// rather than the 'crystals' key used by Binding, and the torches must be dark. The order
        /// runes, candles, crystals, torches only changes which blocks are read, not the result.
        /// </summary>
        public bool RunPatternCheckForRitualOfWarding1(IWorldAccessor worldIn, BlockPos posIn)
        {
            if (worldIn.Api.Side is not EnumAppSide.Server || posIn == null)
            {
                return false;
            }

            bool RunePatternCheck = true;
            bool MageCandlePatternCheck = true;
            bool RustCrystalsCheck = true;
            bool MageTorchPatternCheck = true;

            foreach (var part in PatternForRitualOfWarding1["runes"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMagicRuneRM)
                {
                    RunePatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfWarding1["magecandles"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMageCandleRM)
                {
                    MageCandlePatternCheck = false;
                    break;
                }
            }

            // The table must provide 'largerustcrystals' offsets; the same path substring test as
            // in Binding decides each one.
            foreach (var part in PatternForRitualOfWarding1["largerustcrystals"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                Block checkingblock = worldIn.BlockAccessor.GetBlock(checkingpos);
                if (!checkingblock.Code.Path.Contains("elementalcrystals-rust-large-"))
                {
                    RustCrystalsCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfWarding1["torches"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                Block checkingblock = worldIn.BlockAccessor.GetBlock(checkingpos);
                if (!checkingblock.Code.Path.Contains("manatorch-dark-") || checkingblock.Code.Path.Contains("-inert-"))
                {
                    MageTorchPatternCheck = false;
                    break;
                }
            }

            return RunePatternCheck && MageCandlePatternCheck && RustCrystalsCheck && MageTorchPatternCheck;
        }
        /// <summary>
        /// Checks the Grace layout: runes, mage candles and large rust crystals as in Warding, but
        /// with light torches.
        /// </summary>
        public bool RunPatternCheckForRitualOfGrace1(IWorldAccessor worldIn, BlockPos posIn)
        {
            if (worldIn.Api.Side is not EnumAppSide.Server || posIn == null)
            {
                return false;
            }

            bool RunePatternCheck = true;
            bool MageCandlePatternCheck = true;
            bool RustCrystalsCheck = true;
            bool MageTorchPatternCheck = true;

            foreach (var part in PatternForRitualOfGrace1["runes"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMagicRuneRM)
                {
                    RunePatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfGrace1["magecandles"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMageCandleRM)
                {
                    MageCandlePatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfGrace1["largerustcrystals"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                Block checkingblock = worldIn.BlockAccessor.GetBlock(checkingpos);
                if (!checkingblock.Code.Path.Contains("elementalcrystals-rust-large-"))
                {
                    RustCrystalsCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfGrace1["torches"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                Block checkingblock = worldIn.BlockAccessor.GetBlock(checkingpos);
                // Grace needs paths containing 'manatorch-light-'. A dark or neutral torch at any
                // torch offset fails the category.
                if (!checkingblock.Code.Path.Contains("manatorch-light-") || checkingblock.Code.Path.Contains("-inert-"))
                {
                    MageTorchPatternCheck = false;
                    break;
                }
            }

            return RunePatternCheck && MageCandlePatternCheck && RustCrystalsCheck && MageTorchPatternCheck;
        }
        /// <summary>
        /// Checks the Resonance layout: the same categories and keys as Warding and Grace, with
        /// neutral torches.
        /// </summary>
        public bool RunPatternCheckForRitualOfResonance1(IWorldAccessor worldIn, BlockPos posIn)
        {
            if (worldIn.Api.Side is not EnumAppSide.Server || posIn == null)
            {
                return false;
            }

            bool RunePatternCheck = true;
            bool MageCandlePatternCheck = true;
            bool RustCrystalsCheck = true;
            bool MageTorchPatternCheck = true;

            foreach (var part in PatternForRitualOfResonance1["runes"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMagicRuneRM)
                {
                    RunePatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfResonance1["magecandles"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                if (worldIn.BlockAccessor.GetBlock(checkingpos) is not BlockMageCandleRM)
                {
                    MageCandlePatternCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfResonance1["largerustcrystals"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                Block checkingblock = worldIn.BlockAccessor.GetBlock(checkingpos);
                if (!checkingblock.Code.Path.Contains("elementalcrystals-rust-large-"))
                {
                    RustCrystalsCheck = false;
                    break;
                }
            }

            foreach (var part in PatternForRitualOfResonance1["torches"].Positions)
            {
                BlockPos checkingpos = posIn.AddCopy(part.X, part.Y, part.Z);
                Block checkingblock = worldIn.BlockAccessor.GetBlock(checkingpos);
                // Neutral torches, not inert, as in the Orebringer and Binding checks.
                if (!checkingblock.Code.Path.Contains("manatorch-neutral-") || checkingblock.Code.Path.Contains("-inert-"))
                {
                    MageTorchPatternCheck = false;
                    break;
                }
            }

            return RunePatternCheck && MageCandlePatternCheck && RustCrystalsCheck && MageTorchPatternCheck;
        }

        /// <summary>
        /// Reads a fixed layout on posIn's level instead of a pattern table. It expects
        /// BlockElementalCrystalRM on the four diagonal neighbours, BlockMagicRuneRM on the four
        /// direct neighbours, and BlockMageCandleRM two blocks out along each axis. The crystal
        /// test is by class, so any BlockElementalCrystalRM passes, not only the rust-large paths
        /// that the table-driven checks require.
        /// </summary>
        public bool RunPatternCheckForRitualOfStormsong1(IWorldAccessor worldIn, BlockPos posIn)
        {
            bool RustCrystalsCheck = false;
            bool RustRunesCheck = false;
            bool RustLargeTorchesCheck = false;
            if (worldIn.Api.Side is EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // The corners are the X/Z offsets (1,1), (1,-1), (-1,1) and (-1,-1), all at Y
                    // 0.
                    BlockPos cornerpillarpos1 = posIn.AddCopy(1, 0, 1);
                    BlockPos cornerpillarpos2 = posIn.AddCopy(1, 0, -1);
                    BlockPos cornerpillarpos3 = posIn.AddCopy(-1, 0, 1);
                    BlockPos cornerpillarpos4 = posIn.AddCopy(-1, 0, -1);
                    Block cornerpillarcheckblock1 = worldIn.BlockAccessor.GetBlock(new BlockPos(cornerpillarpos1.X, cornerpillarpos1.Y, cornerpillarpos1.Z));
                    Block cornerpillarcheckblock2 = worldIn.BlockAccessor.GetBlock(new BlockPos(cornerpillarpos2.X, cornerpillarpos2.Y, cornerpillarpos2.Z));
                    Block cornerpillarcheckblock3 = worldIn.BlockAccessor.GetBlock(new BlockPos(cornerpillarpos3.X, cornerpillarpos3.Y, cornerpillarpos3.Z));
                    Block cornerpillarcheckblock4 = worldIn.BlockAccessor.GetBlock(new BlockPos(cornerpillarpos4.X, cornerpillarpos4.Y, cornerpillarpos4.Z));

                    // The rune ring is the four blocks one step west, east, north and south of
                    // posIn.
                    BlockPos runepillarpos1 = posIn.AddCopy(-1, 0, 0);
                    BlockPos runepillarpos2 = posIn.AddCopy(1, 0, 0);
                    BlockPos runepillarpos3 = posIn.AddCopy(0, 0, -1);
                    BlockPos runepillarpos4 = posIn.AddCopy(0, 0, 1);
                    Block runepillarcheckblock1 = worldIn.BlockAccessor.GetBlock(new BlockPos(runepillarpos1.X, runepillarpos1.Y, runepillarpos1.Z));
                    Block runepillarcheckblock2 = worldIn.BlockAccessor.GetBlock(new BlockPos(runepillarpos2.X, runepillarpos2.Y, runepillarpos2.Z));
                    Block runepillarcheckblock3 = worldIn.BlockAccessor.GetBlock(new BlockPos(runepillarpos3.X, runepillarpos3.Y, runepillarpos3.Z));
                    Block runepillarcheckblock4 = worldIn.BlockAccessor.GetBlock(new BlockPos(runepillarpos4.X, runepillarpos4.Y, runepillarpos4.Z));

                    // The candle ring is two steps out along the same four directions, directly
                    // beyond each rune.
                    BlockPos mageandlepillarpos1 = posIn.AddCopy(-2, 0, 0);
                    BlockPos mageandlepillarpos2 = posIn.AddCopy(2, 0, 0);
                    BlockPos mageandlepillarpos3 = posIn.AddCopy(0, 0, -2);
                    BlockPos mageandlepillarpos4 = posIn.AddCopy(0, 0, 2);
                    Block mageandlepillarcheckblock1 = worldIn.BlockAccessor.GetBlock(new BlockPos(mageandlepillarpos1.X, mageandlepillarpos1.Y, mageandlepillarpos1.Z));
                    Block mageandlepillarcheckblock2 = worldIn.BlockAccessor.GetBlock(new BlockPos(mageandlepillarpos2.X, mageandlepillarpos2.Y, mageandlepillarpos2.Z));
                    Block mageandlepillarcheckblock3 = worldIn.BlockAccessor.GetBlock(new BlockPos(mageandlepillarpos3.X, mageandlepillarpos3.Y, mageandlepillarpos3.Z));
                    Block mageandlepillarcheckblock4 = worldIn.BlockAccessor.GetBlock(new BlockPos(mageandlepillarpos4.X, mageandlepillarpos4.Y, mageandlepillarpos4.Z));

                    // Each flag needs all four blocks of its ring. Three correct blocks out of
                    // four leave the flag false.
                    if (cornerpillarcheckblock1 is BlockElementalCrystalRM && cornerpillarcheckblock2 is BlockElementalCrystalRM && cornerpillarcheckblock3 is BlockElementalCrystalRM && cornerpillarcheckblock4 is BlockElementalCrystalRM)
                    {
                        RustCrystalsCheck = true;
                    }
                    if (runepillarcheckblock1 is BlockMagicRuneRM && runepillarcheckblock2 is BlockMagicRuneRM && runepillarcheckblock3 is BlockMagicRuneRM && runepillarcheckblock4 is BlockMagicRuneRM)
                    {
                        RustRunesCheck = true;
                    }
                    if (mageandlepillarcheckblock1 is BlockMageCandleRM && mageandlepillarcheckblock2 is BlockMageCandleRM && mageandlepillarcheckblock3 is BlockMageCandleRM && mageandlepillarcheckblock4 is BlockMageCandleRM)
                    {
                        RustLargeTorchesCheck = true;
                    }
                }
            }
            return RustCrystalsCheck && RustRunesCheck && RustLargeTorchesCheck;
        }

        /// <summary>
        /// Runs the Decay ritual at posIn. reagentamountIn is the number of dropped items required,
        /// and reagentIn is the text their item codes must contain. exptierIn is passed on to
        /// the experience gain, and outputIn is the item code of the reward. Nothing is consumed or
        /// produced unless both the reagent count and RunPatternCheckForRitualOfDecay pass.
        /// </summary>
        public void TriggerRitualOfDecay(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            // Server side only. On the client, the call returns with no effects.
            if (worldIn.Api.Side is EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // Reagents are the item entities whose code contains reagentIn within 3.5
                    // blocks horizontally and 3.5 vertically of the block centre (posIn plus 0.5
                    // on each axis). The array is gathered once and reused for consumption below,
                    // so items dropped later in the call are not taken.
                    bool EssencePatternCheck = false;

                    //EssencePattern Check
                    Entity[] reagentcheckentityarray = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (e) =>
                    {
                        return e is EntityItem && ((EntityItem)e).Itemstack.Collectible.Code.ToString().Contains(reagentIn);
                    });
                    int reagentdropcount = 0;
                    foreach (Entity item in reagentcheckentityarray)
                    {
                        if (item is EntityItem checkingitem)
                        {
                            // Stack sizes are summed over every reagent stack in range. For
                            // example, stacks of 5 and 3 give a count of 8.
                            reagentdropcount += checkingitem.Itemstack.StackSize;
                        }
                    }

                    // With reagentamountIn 10 and a count of 8, the check fails and the player is
                    // told that 2 are missing. A count of 10 or more passes. The message is sent
                    // before the layout is checked, so it can appear even when the layout is also
                    // wrong.
                    if (reagentdropcount >= reagentamountIn)
                    {
                        EssencePatternCheck = true;
                    }
                    else
                    {

                        // Only a player entity receives the shortfall message; any other
                        // triggering entity gets no feedback.
                        if (playerIn is EntityPlayer missingreagentplayer)
                        {
                            SendMissingRitualReagentError(worldIn, missingreagentplayer, reagentIn, reagentamountIn - reagentdropcount);
                        }
                    }

                    // The layout is checked only after the reagent count. If either check fails,
                    // no block, item or experience changes.
                    if (RunPatternCheckForRitualOfDecay(worldIn, posIn) == true && EssencePatternCheck == true)
                    {
                        Block usedblock = worldIn.BlockAccessor.GetBlock(posIn);
                        // Consumption runs in this order: the sigil block at posIn first, then
                        // every rune offset and every torch offset, then the hay offsets through
                        // the erase-by-position routine, and finally the reagents. Each block is
                        // read again at its offset just before it is handed on.
                        RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, usedblock, posIn);

                        foreach (Vec3i vec in PatternForRitualOfDecay["runes"].Positions)
                        {
                            BlockPos runesetupblockpositionpluscorrectradialoffset = posIn.AddCopy(vec.X, vec.Y, vec.Z);
                            Block runesconsumedblock = worldIn.BlockAccessor.GetBlock(runesetupblockpositionpluscorrectradialoffset);
                            AttemptBlockConsumption(playerIn, blockaccessorIn, runesconsumedblock, runesetupblockpositionpluscorrectradialoffset);
                        }

                        foreach (Vec3i vec in PatternForRitualOfDecay["torches"].Positions)
                        {
                            BlockPos torchsetupblockpositionpluscorrectradialoffset = posIn.AddCopy(vec.X, vec.Y, vec.Z);
                            Block torchesconsumedblock = worldIn.BlockAccessor.GetBlock(torchsetupblockpositionpluscorrectradialoffset);
                            AttemptBlockConsumption(playerIn, blockaccessorIn, torchesconsumedblock, torchsetupblockpositionpluscorrectradialoffset);
                        }

                        foreach (Vec3i vec in PatternForRitualOfDecay["hayblocks"].Positions)
                        {
                            BlockPos hayoffsetposition = posIn.AddCopy(vec.X, vec.Y, vec.Z);
                            Block hayoffsetblock = worldIn.BlockAccessor.GetBlock(hayoffsetposition);
                            RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, hayoffsetblock, hayoffsetposition);
                        }

                        // Takes exactly reagentamountIn items across the stacks in array order.
                        // With 10 needed and stacks of 6 and 7, the first stack gives 6, the
                        // second gives 4, and the loop stops. Items left over stay in the world.
                        int leftoverconsumptionamount = reagentamountIn;
                        foreach (Entity itemline in reagentcheckentityarray)
                        {
                            if (itemline is not EntityItem reagentconsumeitem)
                                continue;

                            int consumedamount = Math.Min(reagentconsumeitem.Itemstack.StackSize, leftoverconsumptionamount);
                            ConsumeRitualEntityItem(reagentconsumeitem, consumedamount);
                            leftoverconsumptionamount -= consumedamount;

                            if (leftoverconsumptionamount <= 0) break;
                        }


                        // Experience is granted only when the triggering entity is a player.
                        if (playerIn != null && playerIn is EntityPlayer ritual)
                        {
                            ApplyPlayerMagicExpGain(ritual, exptierIn);
                        }

                        // Two particle effects play at posIn: transmutation at 2.0, then the
                        // world-magic centre effect at 3.0. posIn.Add(0, 0, 0) leaves the position
                        // where it was.
                        RunSpellEffectBlockPos(worldIn, posIn, 2.0f, EParticleSpellEffects.transmutation.ToString());
                        RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3.0f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        // The lightning sound plays as weather at pitch 1.0, heard up to 32 blocks
                        // away, at volume 0.5.
                        worldIn.PlaySoundAt(new AssetLocation("dravolor:sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1.0f, 32.0f, 0.5f);
                        // outputIn is looked up as an item code and spawned as a fixed stack of
                        // 32. It appears at the block centre, 0.75 up, with zero velocity.
                        Item item = worldIn.GetItem(new AssetLocation(outputIn));
                        ItemStack itemStack = new ItemStack(item, 32);
                        worldIn.SpawnItemEntity(itemStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                        // playerIn is passed through an 'as' cast, so any entity that is not an
                        // EntityPlayer arrives as null.
                        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(worldIn, playerIn as EntityPlayer, EAchievementTriggers.achievementessenceandleylines.ToString(), true);
                    }
                }
            }
        }
        /// <summary>
        /// Runs the World Essence ritual. It follows the Decay ritual, but it also needs a
        /// cobblestone block two blocks in front of the sigil. It consumes that block instead of
        /// hay, and it spawns outputIn as a single block.
        /// </summary>
        public void TriggerRitualOfWorldEssence(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            bool EssencePatternCheck = false;
            bool CobbleSymbolCheck = false;
            if (worldIn.Api.Side is EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    //temporary behavior for this sigil is that there must be a direct-offset to block in front of the ritual block

                    string blockforward = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart(0);
                    // The facing is the last part of the sigil block's code. The default offset is
                    // two blocks toward +Z (south), and each recognised direction replaces it. For
                    // example, a code ending in 'east' moves the check to posIn plus (2, 0, 0).
                    // Any other ending keeps the +Z default.
                    BlockPos frontpillarblockpos = posIn.AddCopy(0, 0, 2);
                    if (blockforward.Equals("north")) { frontpillarblockpos = posIn.AddCopy(0, 0, -2); }
                    if (blockforward.Equals("south")) { frontpillarblockpos = posIn.AddCopy(0, 0, 2); }
                    if (blockforward.Equals("east")) { frontpillarblockpos = posIn.AddCopy(2, 0, 0); }
                    if (blockforward.Equals("west")) { frontpillarblockpos = posIn.AddCopy(-2, 0, 0); }
                    Block cobbleblock = worldIn.BlockAccessor.GetBlock(frontpillarblockpos);
                    // Any block whose code path contains 'cobblestone-' satisfies the front check.
                    if (cobbleblock.Code.Path.Contains("cobblestone-")) { CobbleSymbolCheck = true; }

                    //EssencePattern Check
                    Entity[] reagentcheckentityarray = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (e) =>
                    {
                        return e is EntityItem && ((EntityItem)e).Itemstack.Collectible.Code.ToString().Contains(reagentIn);
                    });
                    // Reagents are counted exactly as in the Decay ritual: every item entity
                    // whose code contains reagentIn within 3.5 blocks of the block centre, by
                    // stack size.
                    int reagentdropcount = 0;
                    foreach (Entity item in reagentcheckentityarray)
                    {
                        if (item is EntityItem checkingitem)
                        {
                            reagentdropcount += checkingitem.Itemstack.StackSize;
                        }
                    }

                    // The shortfall message goes out here, before the layout or the cobblestone is
                    // checked.
                    if (reagentdropcount >= reagentamountIn)
                    {
                        EssencePatternCheck = true;
                    }
                    else
                    {
                        if (playerIn is EntityPlayer missingreagentplayer)
                        {
                            SendMissingRitualReagentError(worldIn, missingreagentplayer, reagentIn, reagentamountIn - reagentdropcount);
                        }
                    }

                    // All three must pass: the layout from the World Essence table, the reagent
                    // count, and the cobblestone in front of the sigil.
                    if (RunPatternCheckForRitualOfWorldEssence(worldIn, posIn) == true && EssencePatternCheck == true && CobbleSymbolCheck == true)
                    {
                        Block usedblock = worldIn.BlockAccessor.GetBlock(posIn);
                        RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, usedblock, posIn);

                        foreach (Vec3i vec in PatternForRitualOfWorldEssence["runes"].Positions)
                        {
                            BlockPos runesetupblockpositionpluscorrectradialoffset = posIn.AddCopy(vec.X, vec.Y, vec.Z);
                            Block runesconsumedblock = worldIn.BlockAccessor.GetBlock(runesetupblockpositionpluscorrectradialoffset);
                            AttemptBlockConsumption(playerIn, blockaccessorIn, runesconsumedblock, runesetupblockpositionpluscorrectradialoffset);
                        }

                        foreach (Vec3i vec in PatternForRitualOfWorldEssence["torches"].Positions)
                        {
                            BlockPos torchsetupblockpositionpluscorrectradialoffset = posIn.AddCopy(vec.X, vec.Y, vec.Z);
                            Block torchesconsumedblock = worldIn.BlockAccessor.GetBlock(torchsetupblockpositionpluscorrectradialoffset);
                            AttemptBlockConsumption(playerIn, blockaccessorIn, torchesconsumedblock, torchsetupblockpositionpluscorrectradialoffset);
                        }

                        // The cobblestone is read again at the same front position computed above.
                        // It is erased after the sigil, runes and torches.
                        Block cobbleconsumptionblock = worldIn.BlockAccessor.GetBlock(frontpillarblockpos);
                        RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, cobbleconsumptionblock, frontpillarblockpos);

                        // Reagents are taken in the same way as in Decay, stopping once
                        // reagentamountIn items are gone.
                        int leftoverconsumptionamount = reagentamountIn;
                        foreach (Entity itemline in reagentcheckentityarray)
                        {
                            if (itemline is not EntityItem reagentconsumeitem)
                                continue;

                            int consumedamount = Math.Min(reagentconsumeitem.Itemstack.StackSize, leftoverconsumptionamount);
                            ConsumeRitualEntityItem(reagentconsumeitem, consumedamount);
                            leftoverconsumptionamount -= consumedamount;

                            if (leftoverconsumptionamount <= 0) break;
                        }

                        if (playerIn != null && playerIn is EntityPlayer ritual)
                        {
                            ApplyPlayerMagicExpGain(ritual, exptierIn);
                        }

                        RunSpellEffectBlockPos(worldIn, posIn, 2.0f, EParticleSpellEffects.transmutation.ToString());
                        RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3.0f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        // This sound location has no domain prefix, so it resolves in the base
                        // game domain rather than under dravolor as in Decay.
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1.0f, 32.0f, 0.5f);
                        // Here outputIn is resolved as a block, not an item. A stack of one is
                        // spawned at the same spot as the Decay reward.
                        var block = worldIn.GetBlock(new AssetLocation(outputIn));
                        ItemStack itemStack = new ItemStack(block, 1);
                        worldIn.SpawnItemEntity(itemStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(worldIn, playerIn as EntityPlayer, EAchievementTriggers.achievementessenceandleylines.ToString(), true);
                    }
                }
            }
        }
    }
}
