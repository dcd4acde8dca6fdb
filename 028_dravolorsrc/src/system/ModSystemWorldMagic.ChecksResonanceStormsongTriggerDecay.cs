/*
 * Server-side altar logic for three rituals. Two pattern checks read blocks on the altar's own
 * layer around a centre position and report whether every required block is in place. A trigger
 * method runs when enough dropped reagent items lie nearby and a separate decay pattern check
 * passes: it replaces rusted iron in a 7 by 7 area, removes reagents in whole batches and spawns
 * an output stack. The pattern checks only read through worldIn.BlockAccessor and keep no state,
 * so they can be called in any order, while the trigger performs its steps in a fixed sequence:
 * block conversion, reagent removal, experience, effects and sound, output spawn and achievement
 * message.
 */
using dravolor.src.common.block.crystal;
using dravolor.src.common.block.lightsource;
using dravolor.src.common.block;
using System;
using System.Collections.Concurrent;
using System.Linq;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API;
using Vintagestory.GameContent;
using Vintagestory.Server;
using System.Data;
using Newtonsoft.Json.Linq;
using dravolor.src.system.enums;
using Vintagestory.GameContent.Mechanics;
using Vintagestory.ServerMods.NoObf;
using Vintagestory.API.Client;
using Vintagestory.Common;
using Vintagestory.Client.NoObf;
using ProtoBuf;
using Vintagestory.API.Client.Tesselation;
using Vintagestory.API.Util;
using Vintagestory.ServerMods;
using Vintagestory.API.Server;

namespace dravolor.src.system
{
    public partial class ModSystemWorldMagic : ModSystem
    {
        //--------------------Altar Logic----------------------------//
        public bool RunPatternCheckForRitualOfResonance1(IWorldAccessor worldIn, BlockPos posIn)
        {
            // Each flag covers one group of required blocks and stays false unless every position
            // in that group matches, and the result is the AND of all four. correctmantle is set
            // by the 32-position BlockMagicRuneRM ring, and correctrunes is set by the torch group
            // further down.
            bool correctmantle = false;
            bool correctcandles = false;
            bool correctcrystals = false;
            bool correctrunes = false;
            // The pattern is checked only on the server. On the client every flag stays false, so
            // the method returns false.
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                // A null centre also leaves every flag false.
                if (posIn != null)
                {
                    //rune check
                    BlockPos pos4 = posIn.AddCopy(1, 0, 3);
                    // All offsets are (dx, 0, dz) from the altar, so only the altar's own layer is
                    // inspected. The 32 rune positions mirror across both axes: at dz = ±3 they
                    // sit at dx = ±1, ±2, ±4; at dz = ±4 at dx = ±2, ±3; at dz = ±2 at dx = ±3,
                    // ±4; at dz = ±1 at dx = ±3. The corners (±3, ±3) are not in this set and are
                    // checked as candle positions instead.
                    BlockPos pos5 = posIn.AddCopy(-1, 0, 3);
                    BlockPos pos6 = posIn.AddCopy(2, 0, 3);
                    BlockPos pos7 = posIn.AddCopy(-2, 0, 3);
                    BlockPos pos8 = posIn.AddCopy(2, 0, 4);
                    BlockPos pos9 = posIn.AddCopy(-2, 0, 4);
                    BlockPos pos10 = posIn.AddCopy(3, 0, 4);
                    BlockPos pos11 = posIn.AddCopy(-3, 0, 4);
                    BlockPos pos12 = posIn.AddCopy(4, 0, 3);
                    BlockPos pos13 = posIn.AddCopy(-4, 0, 3);
                    BlockPos pos14 = posIn.AddCopy(3, 0, 2);
                    BlockPos pos15 = posIn.AddCopy(4, 0, 2);
                    BlockPos pos16 = posIn.AddCopy(-3, 0, 2);
                    BlockPos pos17 = posIn.AddCopy(-4, 0, 2);
                    BlockPos pos18 = posIn.AddCopy(3, 0, 1);
                    BlockPos pos19 = posIn.AddCopy(-3, 0, 1);
                    BlockPos pos20 = posIn.AddCopy(1, 0, -3);
                    BlockPos pos21 = posIn.AddCopy(-1, 0, -3);
                    BlockPos pos22 = posIn.AddCopy(2, 0, -3);
                    BlockPos pos23 = posIn.AddCopy(-2, 0, -3);
                    BlockPos pos24 = posIn.AddCopy(2, 0, -4);
                    BlockPos pos25 = posIn.AddCopy(-2, 0, -4);
                    BlockPos pos26 = posIn.AddCopy(3, 0, -4);
                    BlockPos pos27 = posIn.AddCopy(-3, 0, -4);
                    BlockPos pos28 = posIn.AddCopy(4, 0, -3);
                    BlockPos pos29 = posIn.AddCopy(-4, 0, -3);
                    BlockPos pos30 = posIn.AddCopy(3, 0, -2);
                    BlockPos pos31 = posIn.AddCopy(4, 0, -2);
                    BlockPos pos32 = posIn.AddCopy(-3, 0, -2);
                    BlockPos pos33 = posIn.AddCopy(-4, 0, -2);
                    BlockPos pos34 = posIn.AddCopy(3, 0, -1);
                    BlockPos pos35 = posIn.AddCopy(-3, 0, -1);
                    // Mantle check
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos4.X, pos4.Y, pos4.Z)) is BlockMagicRuneRM)
                    {
                        // The nested ifs stop at the first position that is not a
                        // BlockMagicRuneRM, so later positions are read only when every earlier
                        // one matched. Each lookup builds a fresh BlockPos from the stored
                        // coordinates rather than passing the stored position itself.
                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos5.X, pos5.Y, pos5.Z)) is BlockMagicRuneRM)
                        {
                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos6.X, pos6.Y, pos6.Z)) is BlockMagicRuneRM)
                            {
                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos7.X, pos7.Y, pos7.Z)) is BlockMagicRuneRM)
                                {
                                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos8.X, pos8.Y, pos8.Z)) is BlockMagicRuneRM)
                                    {
                                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos9.X, pos9.Y, pos9.Z)) is BlockMagicRuneRM)
                                        {
                                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos10.X, pos10.Y, pos10.Z)) is BlockMagicRuneRM)
                                            {
                                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos11.X, pos11.Y, pos11.Z)) is BlockMagicRuneRM)
                                                {
                                                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos12.X, pos12.Y, pos12.Z)) is BlockMagicRuneRM)
                                                    {
                                                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos13.X, pos13.Y, pos13.Z)) is BlockMagicRuneRM)
                                                        {
                                                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos14.X, pos14.Y, pos14.Z)) is BlockMagicRuneRM)
                                                            {
                                                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos15.X, pos15.Y, pos15.Z)) is BlockMagicRuneRM)
                                                                {
                                                                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos16.X, pos16.Y, pos16.Z)) is BlockMagicRuneRM)
                                                                    {
                                                                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos17.X, pos17.Y, pos17.Z)) is BlockMagicRuneRM)
                                                                        {
                                                                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos18.X, pos18.Y, pos18.Z)) is BlockMagicRuneRM)
                                                                            {
                                                                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos19.X, pos19.Y, pos19.Z)) is BlockMagicRuneRM)
                                                                                {
                                                                                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos20.X, pos20.Y, pos20.Z)) is BlockMagicRuneRM)
                                                                                    {
                                                                                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos21.X, pos21.Y, pos21.Z)) is BlockMagicRuneRM)
                                                                                        {
                                                                                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos22.X, pos22.Y, pos22.Z)) is BlockMagicRuneRM)
                                                                                            {
                                                                                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos23.X, pos23.Y, pos23.Z)) is BlockMagicRuneRM)
                                                                                                {
                                                                                                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos24.X, pos24.Y, pos24.Z)) is BlockMagicRuneRM)
                                                                                                    {
                                                                                                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos25.X, pos25.Y, pos25.Z)) is BlockMagicRuneRM)
                                                                                                        {
                                                                                                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos26.X, pos26.Y, pos26.Z)) is BlockMagicRuneRM)
                                                                                                            {
                                                                                                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos27.X, pos27.Y, pos27.Z)) is BlockMagicRuneRM)
                                                                                                                {
                                                                                                                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos28.X, pos28.Y, pos28.Z)) is BlockMagicRuneRM)
                                                                                                                    {
                                                                                                                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos29.X, pos29.Y, pos29.Z)) is BlockMagicRuneRM)
                                                                                                                        {
                                                                                                                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos30.X, pos30.Y, pos30.Z)) is BlockMagicRuneRM)
                                                                                                                            {
                                                                                                                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos31.X, pos31.Y, pos31.Z)) is BlockMagicRuneRM)
                                                                                                                                {
                                                                                                                                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos32.X, pos32.Y, pos32.Z)) is BlockMagicRuneRM)
                                                                                                                                    {
                                                                                                                                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos33.X, pos33.Y, pos33.Z)) is BlockMagicRuneRM)
                                                                                                                                        {
                                                                                                                                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos34.X, pos34.Y, pos34.Z)) is BlockMagicRuneRM)
                                                                                                                                            {
                                                                                                                                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos35.X, pos35.Y, pos35.Z)) is BlockMagicRuneRM)
                                                                                                                                                {
                                                                                                                                                    // Reached only when all 32 positions hold runes.
                                                                                                                                                    correctmantle = true;
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //candle check
                    BlockPos pos36 = posIn.AddCopy(4, 0, 0);
                    // Candles sit at the four points four blocks out along the axes, (±4, 0) and
                    // (0, ±4), and at the four diagonal corners (±3, ±3). That makes eight
                    // positions in all.
                    BlockPos pos37 = posIn.AddCopy(-4, 0, 0);
                    BlockPos pos38 = posIn.AddCopy(0, 0, 4);
                    BlockPos pos39 = posIn.AddCopy(0, 0, -4);
                    BlockPos pos40 = posIn.AddCopy(3, 0, 3);
                    BlockPos pos41 = posIn.AddCopy(3, 0, -3);
                    BlockPos pos42 = posIn.AddCopy(-3, 0, 3);
                    BlockPos pos43 = posIn.AddCopy(-3, 0, -3);
                    //candle logic
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos36.X, pos36.Y, pos36.Z)) is BlockMageCandleRM)
                    {
                        // Same short-circuit as the rune ring: the first block that is not a
                        // BlockMageCandleRM ends the group with correctcandles still false.
                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos37.X, pos37.Y, pos37.Z)) is BlockMageCandleRM)
                        {
                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos38.X, pos38.Y, pos38.Z)) is BlockMageCandleRM)
                            {
                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos39.X, pos39.Y, pos39.Z)) is BlockMageCandleRM)
                                {
                                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos40.X, pos40.Y, pos40.Z)) is BlockMageCandleRM)
                                    {
                                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos41.X, pos41.Y, pos41.Z)) is BlockMageCandleRM)
                                        {
                                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos42.X, pos42.Y, pos42.Z)) is BlockMageCandleRM)
                                            {
                                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos43.X, pos43.Y, pos43.Z)) is BlockMageCandleRM)
                                                {
                                                    correctcandles = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // crystal check
                    BlockPos pos44 = posIn.AddCopy(2, 0, 2);
                    // Crystals form an inner ring on the diagonals (±2, ±2) and the axis points
                    // (±3, 0) and (0, ±3). Unlike runes and candles, they are matched by block
                    // code text rather than by class.
                    BlockPos pos45 = posIn.AddCopy(-2, 0, 2);
                    BlockPos pos46 = posIn.AddCopy(2, 0, -2);
                    BlockPos pos47 = posIn.AddCopy(-2, 0, -2);
                    BlockPos pos48 = posIn.AddCopy(3, 0, 0);
                    BlockPos pos49 = posIn.AddCopy(-3, 0, 0);
                    BlockPos pos50 = posIn.AddCopy(0, 0, 3);
                    BlockPos pos51 = posIn.AddCopy(0, 0, -3);
                    //crystal logic
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos44.X, pos44.Y, pos44.Z)).Code.Path.Contains("elementalcrystals-rust-large-"))
                    {
                        // The match is a substring test on Code.Path, so any block whose path
                        // contains the given prefix passes, whatever variant text follows it. All
                        // eight positions must match.
                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos45.X, pos45.Y, pos45.Z)).Code.Path.Contains("elementalcrystals-rust-large-"))
                        {
                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos46.X, pos46.Y, pos46.Z)).Code.Path.Contains("elementalcrystals-rust-large-"))
                            {
                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos47.X, pos47.Y, pos47.Z)).Code.Path.Contains("elementalcrystals-rust-large-"))
                                {
                                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos48.X, pos48.Y, pos48.Z)).Code.Path.Contains("elementalcrystals-rust-large-"))
                                    {
                                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos49.X, pos49.Y, pos49.Z)).Code.Path.Contains("elementalcrystals-rust-large-"))
                                        {
                                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos50.X, pos50.Y, pos50.Z)).Code.Path.Contains("elementalcrystals-rust-large-"))
                                            {
                                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(pos51.X, pos51.Y, pos51.Z)).Code.Path.Contains("elementalcrystals-rust-large-"))
                                                {
                                                    correctcrystals = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //torch check
                    BlockPos postorchcheck0 = posIn.AddCopy(0, 0, 1);
                    // The four torch positions are the direct orthogonal neighbours of the altar,
                    // (0, ±1) and (±1, 0).
                    BlockPos postorchcheck1 = posIn.AddCopy(0, 0, -1);
                    BlockPos postorchcheck2 = posIn.AddCopy(1, 0, 0);
                    BlockPos postorchcheck3 = posIn.AddCopy(-1, 0, 0);
                    // Torches are matched by a substring of the block code path, as with the
                    // crystals. This group is what sets correctrunes.
                    if (worldIn.BlockAccessor.GetBlock(new BlockPos(postorchcheck0.X, postorchcheck0.Y, postorchcheck0.Z)).Code.Path.Contains("manatorch-neutral-"))
                    {
                        if (worldIn.BlockAccessor.GetBlock(new BlockPos(postorchcheck1.X, postorchcheck1.Y, postorchcheck1.Z)).Code.Path.Contains("manatorch-neutral-"))
                        {
                            if (worldIn.BlockAccessor.GetBlock(new BlockPos(postorchcheck2.X, postorchcheck2.Y, postorchcheck2.Z)).Code.Path.Contains("manatorch-neutral-"))
                            {
                                if (worldIn.BlockAccessor.GetBlock(new BlockPos(postorchcheck3.X, postorchcheck3.Y, postorchcheck3.Z)).Code.Path.Contains("manatorch-neutral-"))
                                {
                                    correctrunes = true;
                                }
                            }

                        }

                    }
                }
            }
            // Example: runes, candles and crystals all in place but one torch missing gives
            // correctrunes false, and so false overall.
            bool correct = correctmantle && correctcandles && correctcrystals && correctrunes;
            return correct;
        }

        /// <summary>
        /// Checks a smaller 5 by 5 pattern on the altar's layer: elemental crystals on the four
        /// diagonal neighbours, runes on the four orthogonal neighbours, and candles two blocks out
        /// along each axis. Unlike the resonance check, it reads all twelve blocks first and then
        /// tests each group with one combined condition. Every group is matched by block class
        /// only.
        /// </summary>
        public bool RunPatternCheckForRitualOfStormsong1(IWorldAccessor worldIn, BlockPos posIn)
        {
            // On the client, or with a null position, every flag stays false and the method
            // returns false.
            bool correctcrystals = false;
            bool correctrunes = false;
            bool correctcandles = false;
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // Crystal positions are (±1, ±1), the diagonal neighbours of the altar.
                    BlockPos pos0 = posIn.AddCopy(1, 0, 1);
                    BlockPos pos1 = posIn.AddCopy(1, 0, -1);
                    BlockPos pos2 = posIn.AddCopy(-1, 0, 1);
                    BlockPos pos3 = posIn.AddCopy(-1, 0, -1);
                    // All twelve blocks are fetched up front, so every position is read even when
                    // an earlier group would already fail.
                    Block crystal0 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos0.X, pos0.Y, pos0.Z));
                    Block crystal1 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos1.X, pos1.Y, pos1.Z));
                    Block crystal2 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos2.X, pos2.Y, pos2.Z));
                    Block crystal3 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos3.X, pos3.Y, pos3.Z));
                    // rune check
                    BlockPos pos4 = posIn.AddCopy(-1, 0, 0);
                    // Rune positions are (±1, 0) and (0, ±1). These are the same cells the
                    // resonance check reads for torches.
                    BlockPos pos5 = posIn.AddCopy(1, 0, 0);
                    BlockPos pos6 = posIn.AddCopy(0, 0, -1);
                    BlockPos pos7 = posIn.AddCopy(0, 0, 1);
                    Block block4 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos4.X, pos4.Y, pos4.Z));
                    Block block5 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos5.X, pos5.Y, pos5.Z));
                    Block block6 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos6.X, pos6.Y, pos6.Z));
                    Block block7 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos7.X, pos7.Y, pos7.Z));
                    //candle check
                    BlockPos pos44 = posIn.AddCopy(-2, 0, 0);
                    // Candle positions are two blocks out along each axis, (±2, 0) and (0, ±2).
                    BlockPos pos45 = posIn.AddCopy(2, 0, 0);
                    BlockPos pos46 = posIn.AddCopy(0, 0, -2);
                    BlockPos pos47 = posIn.AddCopy(0, 0, 2);
                    Block block44 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos44.X, pos44.Y, pos44.Z));
                    Block block45 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos45.X, pos45.Y, pos45.Z));
                    Block block46 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos46.X, pos46.Y, pos46.Z));
                    Block block47 = worldIn.BlockAccessor.GetBlock(new BlockPos(pos47.X, pos47.Y, pos47.Z));
                    //crystal logic
                    if (crystal0 is BlockElementalCrystalRM && crystal1 is BlockElementalCrystalRM && crystal2 is BlockElementalCrystalRM && crystal3 is BlockElementalCrystalRM)
                    {
                        // Any BlockElementalCrystalRM counts here, whatever its code, whereas the
                        // resonance check requires a specific code prefix.
                        correctcrystals = true;

                    }
                    //rune logic
                    if ((block4 is BlockMagicRuneRM && block5 is BlockMagicRuneRM && block6 is BlockMagicRuneRM && block7 is BlockMagicRuneRM))
                    {
                        // All four orthogonal neighbours must be runes for this flag to be set.
                        correctrunes = true;
                    }
                    //candle logic
                    if (block44 is BlockMageCandleRM && block45 is BlockMageCandleRM && block46 is BlockMageCandleRM && block47 is BlockMageCandleRM)
                    {
                        // All four candle positions must hold a BlockMageCandleRM.
                        correctcandles = true;
                    }
                }
            }
            // All three groups must match, so one wrong block anywhere in the pattern gives false.
            return correctcrystals && correctrunes && correctcandles;
        }

        /// <summary>
        /// Runs the ritual at posIn when enough single reagent items lie nearby and
        /// RunPatternCheckForRitualOfDecay accepts the layout. It converts rusted iron on the
        /// altar's layer and removes reagent items in whole batches of reagentamountIn, stopping
        /// after batchamountIn batches. It then grants experience, plays effects, spawns the output
        /// and sends the achievement. Nothing happens on the client, with a null position, with too
        /// few reagents, or when the pattern fails.
        /// </summary>
        public void TriggerRitualOfDecay(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            //#SYSTEM Ritual of Decay logic
            //convert rust to something like grass
            bool correctrunes = false;
            // correctreagents records whether at least one batch worth of reagent items was found
            // nearby.
            bool correctreagents = false;
            int totalrustcount = 0;
            int batchcounter = 0;
            // reagentconvertedstacks is the number of items per batch. It must be greater than
            // zero, because it is used as a modulus when the found items are counted off.
            int reagentconvertedstacks = reagentamountIn;
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                if (posIn != null)
                {
                    // Both corners are at the altar's Y, so the box walked below is a single 7 by
                    // 7 layer from (-3, 0, -3) to (3, 0, 3) around the altar.
                    BlockPos pos0 = posIn.AddCopy(-3, 0, -3);
                    BlockPos pos1 = posIn.AddCopy(3, 0, 3);
                    // The search is centred on the middle of the altar block with radius 3.5
                    // horizontally and vertically. The filter keeps only single dropped items
                    // whose code matches the reagent, excluding the player.
                    Entity[] entities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, e => e != playerIn && IsSingleReagent(e, reagentIn));
                    // This is only a count gate. With reagentamountIn = 3, three nearby single
                    // reagent items let the ritual proceed.
                    if (entities.Count() >= reagentconvertedstacks)
                    {
                        // With fewer items than one batch, correctreagents stays false and nothing
                        // below runs.
                        correctreagents = true;
                    }
                    // Both the layout and the reagent count must pass before any block or item is
                    // changed.
                    if (RunPatternCheckForRitualOfDecay(worldIn, posIn) && correctreagents == true)
                    {
                        bool correct = true;
                        // Begin is called once on the caching accessor before the walk, which then
                        // both reads and writes through that accessor.
                        blockaccessorIn.Begin();
                        // The callback receives each block in the box between the two corners
                        // together with its coordinates.
                        blockaccessorIn.WalkBlocks(pos0, pos1, (blockIn, x, y, z) =>
                        {
                            // Only rusted iron blocks are touched; every other block in the area
                            // is left as it is.
                            if (blockIn is BlockRustedIron)
                            {
                                // Each rusted iron block is replaced by block id 3801 at the same
                                // coordinates. The position is then marked dirty so the change
                                // gets redrawn.
                                blockaccessorIn.SetBlock(3801, new BlockPos(x, y, z));
                                blockaccessorIn.MarkBlockDirty(new BlockPos(x, y, z));
                            }
                        }, false);
                        //handle item loop
                        if (entities != null)
                        {
                            // The running count is reset here so the first batch starts from zero.
                            totalrustcount = 0;
                            int converted = 0;
                            // Only a whole number of batches is considered. Example: 7 items with
                            // reagentamountIn = 3 gives remainder 1 and converted 6, so indexes 0
                            // to 5 are visited and the seventh item is never looked at.
                            int remainder = entities.Count() % reagentconvertedstacks;
                            converted = entities.Count() - remainder;
                            // Trace with 6 items, reagentamountIn = 3 and batchamountIn = 1. Items
                            // 0, 1 and 2 raise totalrustcount to 1, 2 and 3 and are removed. After
                            // item 2 the second test sees 3 >= 3, so batchcounter becomes 1 and
                            // totalrustcount returns to 0. At item 3, batchcounter >=
                            // batchamountIn breaks the loop, leaving items 3 to 5 in the world.
                            for (int i = 0; i < converted; ++i)
                            {
                                // Entities are taken in the order GetEntitiesAround returned them.
                                Entity entity = entities.GetValue(i) as Entity;
                                //check for entity item
                                if (entity is EntityItem)
                                {
                                    // The type, stack size and code checks below apply again to
                                    // each selected entity, independent of the search filter.
                                    EntityItem item = (EntityItem)entity;
                                    // Items whose stack size is not 1 are skipped and do not count
                                    // towards a batch.
                                    if (item.Itemstack.StackSize == 1)
                                    {
                                        // The batch limit is tested before an item is consumed.
                                        // The loop therefore ends at the first item after the
                                        // final batch completes, and that item survives.
                                        if (batchcounter >= batchamountIn)
                                        {
                                            break;
                                        }
                                        //check for code match for reagent
                                        if (item.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && totalrustcount < reagentconvertedstacks)
                                        {
                                            // totalrustcount grows by one per removed item, since
                                            // only stacks of size 1 reach this point.
                                            totalrustcount = totalrustcount + item.Itemstack.StackSize;
                                            // Die with EnumDespawnReason.Removed takes the item
                                            // entity out of the world.
                                            item.Die(EnumDespawnReason.Removed);
                                        }
                                        // Runs right after the removal above, so the item that
                                        // fills a batch is both consumed and closes the batch.
                                        if (item.Itemstack.Collectible.Code.ToString().Contains(reagentIn) && totalrustcount >= reagentconvertedstacks)
                                        {
                                            // batchcounter counts completed batches and is
                                            // compared with batchamountIn at the next item.
                                            batchcounter = batchcounter + 1;
                                            // Resetting the count lets the next items start a
                                            // fresh batch.
                                            totalrustcount = 0;
                                        }
                                    }
                                }
                            }
                        }
                        // Experience is granted only when the triggering entity is an
                        // EntityPlayer; any other entity, or null, skips it.
                        if (playerIn != null && playerIn is EntityPlayer)
                        {
                            // exptierIn is passed through unchanged to ApplyPlayerMagicExpGain.
                            ApplyPlayerMagicExpGain(playerIn as EntityPlayer, exptierIn);
                        }
                        // Two particle effects play at the altar, with 2f and 3f as their numeric
                        // argument. Their names are the string forms of EParticleSpellEffects
                        // values.
                        RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        // Add(0, 0, 0) adds a zero offset, so this effect is placed at the same
                        // position as the first one.
                        RunSpellEffectBlockPos(worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        // The sound plays at the altar block's corner coordinates, not its centre,
                        // and uses EnumSoundType.Weather.
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1, 32, 0.5f);
                        // The output is looked up by the asset code given in outputIn.
                        Item item1 = worldIn.GetItem(new AssetLocation(outputIn));
                        // The output stack is always 32 items, whatever batchcounter is and
                        // however many reagents were removed.
                        ItemStack itemstack = new ItemStack(item1, 32);
                        // The stack appears half a block in on X and Z and three quarters of a
                        // block up from the altar's corner, with zero velocity.
                        worldIn.SpawnItemEntity(itemstack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                        //progress achievement here #ACHIEVEMENT
                        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(worldIn, playerIn as EntityPlayer, EAchievementTriggers.achievementessenceandleylines.ToString(), true);
                    }
                }
            }
        }
    }
}
