/*
 * Runs one world-magic step for a single block position, as part of the partial SpellBase class.
 * RunWorldMagicAtBlock ignores block id 0. For an oculus pedestal whose block entity exists, it
 * has ModSystemWorldMagic consume essence for pedestal crafting. For a ritual sigil whose block
 * entity exists, it reads the sigil kind from the block code and calls the matching
 * ModSystemWorldMagic trigger, passing reagent codes, amounts from DravoLor.config and result
 * codes. Block entities are looked up through worldIn.BlockAccessor, while the caching accessor is
 * only passed on to the triggers.
 */
using dravolor.src.common.block.sigil;
using dravolor.src.common.blockentity.sigil;
using dravolor.src.common.blockentity.station;
using System;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.interfaces;

public abstract partial class SpellBase : ISpell
{
    /// <summary>
    /// Acts on the block the caller already fetched at (x, y, z) and returns nothing. A block that
    /// is neither a matching pedestal nor a ritual sigil with a block entity is left alone. A sigil
    /// kind that matches none of the literals below also does nothing. Every trigger gets its own
    /// new BlockPos built from the same coordinates. Every trigger is also passed 1 as its first
    /// argument.
    /// </summary>
    private static void RunWorldMagicAtBlock(Block block, int x, int y, int z, EntityPlayer playerIn, IWorldAccessor worldIn, ModSystemWorldMagic WorldMagic, ICachingBlockAccessor BlockAccess)
    {
                // Block id 0 is rejected before any code-path test or block-entity lookup.
                if (block.Id == 0)
                {
                    return;
                }

                // This is a plain substring test on the code path, so any pedestal variant whose
                // path holds this text qualifies, whatever follows the trailing hyphen.
                if (block.Code.Path.Contains("magicstationoculus-normal-pedestal-"))
                {
                    // The pedestal must have a live block entity of this exact type; if the entity
                    // is missing or of another type, the cast yields null and the step is skipped.
                    BlockEntityStationOculusPedestalRM? beOcPed = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityStationOculusPedestalRM;

                    if (beOcPed != null)
                    {
                        // There is no return after this call, so control goes on to the
                        // ritual-sigil check below. That check only acts if the same block is also
                        // a BlockRitualSigilRM.
                        WorldMagic.RunOculusPedestalCraftingConsumeEssence(playerIn, worldIn, new BlockPos(x, y, z), block, BlockAccess);
                    }
                }

                // Sigil handling needs both the block type and, just below, a matching
                // BlockEntityRitualSigilRM at the position.
                if (block is BlockRitualSigilRM)
                {
                    BlockEntityRitualSigilRM? beRitualSigil = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityRitualSigilRM;

                    if (beRitualSigil != null)
                    {
                        // FirstCodePart(2) takes the segment at index 2 of the hyphen-split code
                        // path. For a path shaped a-b-ritualofdecay, that gives "ritualofdecay".
                        // The string.Equals tests below are ordinal and case-sensitive, so the
                        // segment must match a literal exactly.
                        string ritualSigilType = block.FirstCodePart(2);

                        // Each single-ritual branch has the same shape: a reagent code fragment, a
                        // reagent amount read from config, a result code and a result count of 1.
                        // Each such branch then returns at once.
                        if (ritualSigilType.Equals("ritualofdecay"))
                        {
                            // Decay takes primordial fragments and yields "game:rot".
                            WorldMagic.TriggerRitualOfDecay(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFDECAY_REAGENT_AMOUNT, "game:rot", 1);
                            return;
                        }

                        if (ritualSigilType.Equals("ritualofworldessence"))
                        {
                            // World essence yields an obelisk station block, given with its
                            // north-facing variant code.
                            WorldMagic.TriggerRitualOfWorldEssence(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFWORLDESSENCE_REAGENT_AMOUNT, "dravolor:magicstationobelisk-normal-north", 1);
                            return;
                        }

                        if (ritualSigilType.Equals("ritualofpurification"))
                        {
                            // Purification and corruption both take "arcanus-normal" as reagent
                            // but yield different station blocks.
                            WorldMagic.TriggerRitualOfPurification(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "arcanus-normal", DravoLor.config.WORLDMAGIC_RITUALOFPURIFICATION_REAGENT_AMOUNT, "dravolor:magicstationcelestialprism-normal-north", 1);
                            return;
                        }

                        if (ritualSigilType.Equals("ritualofcorruption"))
                        {
                            WorldMagic.TriggerRitualOfCorruption(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "arcanus-normal", DravoLor.config.WORLDMAGIC_RITUALOFCORRUPTION_REAGENT_AMOUNT, "dravolor:magicstationdevouringvoid-normal-north", 1);
                            return;
                        }

                        // The minor ritual of creation attempts several conversions in a row
                        // during the same pass, each with its own reagent, result and batch tier
                        // from config. The final argument is false for the first four and true for
                        // the two flower conversions.
                        if(ritualSigilType.Equals("minorritualofcreation"))
                        {
                            // Reagent "stone-" is a prefix-like fragment, while the result is the
                            // exact code "game:flint".
                            WorldMagic.TriggerRitualOfCreation1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "stone-", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLINT_REAGENT_AMOUNT, "game:flint", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLINT_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLINT_BATCHTIER, false);

                            // Flint is both the output of the previous call and the reagent here,
                            // with "game:stone-obsidian" as the result.
                            WorldMagic.TriggerRitualOfCreation1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "flint", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_REAGENT_AMOUNT, "game:stone-obsidian", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_BATCHTIER, false);

                            // Primordial fragments become rusty gears, and the next call turns
                            // rusty gears into temporal gears.
                            WorldMagic.TriggerRitualOfCreation1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_REAGENT_AMOUNT, "game:gear-rusty", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_BATCHTIER, false);

                            WorldMagic.TriggerRitualOfCreation1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "gear-rusty", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_REAGENT_AMOUNT, "game:gear-temporal", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_BATCHTIER, false);

                            // Only one flower species is chosen per pass, and both flower calls
                            // below reuse it.
                            string flowerType = "cornflower"; //default to cornflower.
                            // Next(0, 19) excludes its upper bound, so the roll is 0 to 18. That
                            // matches the 19 cases below one for one, giving each species an equal
                            // chance.
                            int flowerrandom = worldIn.Rand.Next(0,19);
                            // Any value above 18 is mapped back to 0, which the switch turns into
                            // cornflower.
                            if(flowerrandom > 18)
                            {
                                flowerrandom = 0;
                            }
                            // For example, a roll of 14 picks "lupine-blue". The result code built
                            // below is then "game:flower-lupine-blue-free".
                            switch(flowerrandom)
                            {
                                case 0:
                                    flowerType = "cornflower";
                                    break;
                                case 1:
                                    flowerType = "catmint";
                                    break;
                                case 2:
                                    flowerType = "forgetmenot";
                                    break;
                                case 3:
                                    flowerType = "edelweiss";
                                    break;
                                case 4:
                                    flowerType = "heather";
                                    break;
                                case 5:
                                    flowerType = "horsetail";
                                    break;
                                case 6:
                                    flowerType = "orangemallow";
                                    break;
                                case 7:
                                    flowerType = "wilddaisy";
                                    break;
                                case 8:
                                    flowerType = "westerngorse";
                                    break;
                                case 9:
                                    flowerType = "cowparsley";
                                    break;
                                case 10:
                                    flowerType = "goldenpoppy";
                                    break;
                                case 11:
                                    flowerType = "lilyofthevalley";
                                    break;
                                case 12:
                                    flowerType = "woad";
                                    break;
                                case 13:
                                    flowerType = "redtopgrass";
                                    break;
                                case 14:
                                    // The five lupine cases put a colour suffix into the species
                                    // name. The hyphen then sits inside the flower code part, for
                                    // example "game:flower-lupine-red-free".
                                    flowerType = "lupine-blue";
                                    break;
                                case 15:
                                    flowerType = "lupine-orange";
                                    break;
                                case 16:
                                    flowerType = "lupine-purple";
                                    break;
                                case 17:
                                    flowerType = "lupine-red";
                                    break;
                                case 18:
                                    flowerType = "lupine-white";
                                    break;
                            }

                            // Cattail tops and papyrus tops share one reagent amount, one result
                            // amount and one batch tier, both from the FLOWER config entries. They
                            // also both produce the same flower chosen above.
                            WorldMagic.TriggerRitualOfCreation1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "cattailtops", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_REAGENT_AMOUNT, "game:flower-" + flowerType + "-free", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_BATCHTIER, true);

                            WorldMagic.TriggerRitualOfCreation1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "papyrustops", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_REAGENT_AMOUNT, "game:flower-" + flowerType + "-free", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_BATCHTIER, true);
                            return;
                        }

                        // The minor ritual of destruction runs the reverse direction for several
                        // materials in one pass. Obsidian gives flint, rusty gears give primordial
                        // fragments and temporal gears give rusty gears. It also breaks logs,
                        // reeds and calcined flint down into other products.
                        if (ritualSigilType.Equals("minorritualofdestruction"))
                        {
                            WorldMagic.TriggerRitualOfDestruction1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "stone-obsidian", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_REAGENT_AMOUNT, "game:flint", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_BATCHTIER, false);

                            WorldMagic.TriggerRitualOfDestruction1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "gear-rusty", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_REAGENT_AMOUNT, "dravolor:primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_BATCHTIER, false);

                            WorldMagic.TriggerRitualOfDestruction1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "gear-temporal", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_REAGENT_AMOUNT, "game:gear-rusty", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_BATCHTIER, false);

                            // "log-placed-" is a code fragment, so placed logs of any wood that
                            // share this text are candidates for resin.
                            WorldMagic.TriggerRitualOfDestruction1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "log-placed-", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_REAGENT_AMOUNT, "game:resin", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_BATCHTIER, false);

                            // Cattail tops and papyrus tops both use the ROT config entries and
                            // both yield "game:rot".
                            WorldMagic.TriggerRitualOfDestruction1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "cattailtops", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_REAGENT_AMOUNT, "game:rot", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_BATCHTIER, false);

                            WorldMagic.TriggerRitualOfDestruction1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "papyrustops", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_REAGENT_AMOUNT, "game:rot", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_BATCHTIER, false);

                            // Calcined flint yields "game:lime", with its own LIME amounts and
                            // batch tier.
                            WorldMagic.TriggerRitualOfDestruction1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "calcined-flint", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_REAGENT_AMOUNT, "game:lime", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_BATCHTIER, false);

                            // The return comes only after all seven destruction attempts have run.
                            return;
                        }

                        // The minor ritual of balance always takes a reagent amount of 1 and
                        // passes no separate result amount. Only the batch tier comes from config.
                        if(ritualSigilType.Equals("minorritualofbalance"))
                        {
                            // Gravel and sand are each converted into the other, and both
                            // directions use the FIRECLAYBLUECLAY batch tier.
                            WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "gravel-", 1, "sand-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER);

                            WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "sand-", 1, "game:gravel-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER);

                            // The three clay calls form a cycle: red becomes fire clay, fire clay
                            // becomes blue, and blue becomes red again. All three use one shared
                            // batch tier.
                            WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "clay-red", 1, "game:clay-fire", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER);

                            WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "clay-fire", 1, "game:clay-blue", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER);

                            WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "clay-blue", 1, "game:clay-red", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER);

                            // Flowerpots, planters and storage vessels map a prefix onto the same
                            // prefix under "game:". Each of these has its own batch tier.
                            WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "flowerpot-", 1, "game:flowerpot-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FLOWERPOT_BATCHTIER);

                            WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "clayplanter-", 1, "game:clayplanter-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_PLANTER_BATCHTIER);

                            WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "storagevessel-", 1, "game:storagevessel-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_STORAGEVESSEL_BATCHTIER);

                            // Tree seeds and saplings both map to "game:sapling-" and share the
                            // SAPLING batch tier.
                            WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "treeseed-", 1, "game:sapling-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER);

                            WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "sapling-", 1, "game:sapling-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER);
                            return;
                        }

                        // The three runic power rituals step up in tier. Arcanus yields a basic
                        // runestone, etherium an advanced one and chimerite a mastercraft one.
                        // Each tier has its own reagent amount and trigger method.
                        if(ritualSigilType.Equals("ritualofrunicpower1"))
                        {
                            WorldMagic.TriggerRitualOfRunicPower1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "arcanus-normal", DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER1_REAGENT_AMOUNT, "dravolor:runestone-basic", 1);
                            return;
                        }

                        if(ritualSigilType.Equals("ritualofrunicpower2"))
                        {
                            WorldMagic.TriggerRitualOfRunicPower2(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "etherium-normal", DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER2_REAGENT_AMOUNT, "dravolor:runestone-advanced", 1);
                            return;
                        }

                        if(ritualSigilType.Equals("ritualofrunicpower3"))
                        {
                            WorldMagic.TriggerRitualOfRunicPower3(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "chimerite-normal", DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER3_REAGENT_AMOUNT, "dravolor:runestone-mastercraft", 1);
                            return;
                        }


                        // Elemental infusion passes only the position and accessors, with no
                        // reagent, amount or result arguments.
                        if (ritualSigilType.Equals("ritualofelementalinfusion"))
                        {
                            // No return follows here. The remaining checks compare against other
                            // literals, so none of them match and the method ends.
                            WorldMagic.TriggerWorldMagicGrimoireElementalInfusion(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess);
                        }

                        if (ritualSigilType.Equals("ritualoftherust"))
                        {
                            // Rust, pyrolysis and orebringer all take primordial fragments and
                            // pass an empty result code. Each reads its own reagent amount from
                            // config.
                            WorldMagic.TriggerRitualOfTheRust1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFTHERUST1_REAGENT_AMOUNT, "", 1);
                            return;
                        }

                        if (ritualSigilType.Equals("ritualofpyrolysis"))
                        {
                            WorldMagic.TriggerRitualOfPyrolysis1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFPYROLYSIS1_REAGENT_AMOUNT, "", 1);
                            return;
                        }

                        if (ritualSigilType.Equals("ritualoforebringer"))
                        {
                            WorldMagic.TriggerRitualOfOrebringer1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_REAGENT_AMOUNT, "", 1);
                            return;
                        }

                        // The three talisman rituals match sigil kinds that begin with "spell".
                        // They take primordial fragments and yield a talisman block code with the
                        // "unstable2" and "north" parts fixed.
                        if (ritualSigilType.Equals("spellritualofwarding"))
                        {
                            WorldMagic.TriggerRitualOfWarding1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFWARDING1_REAGENT_AMOUNT, "dravolor:talismanofwarding-unstable2-north", 1);
                            return;
                        }

                        if (ritualSigilType.Equals("spellritualofgrace"))
                        {
                            // Grace follows the same pattern as warding but reads its own GRACE
                            // reagent amount and yields the grace talisman.
                            WorldMagic.TriggerRitualOfGrace1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFGRACE1_REAGENT_AMOUNT, "dravolor:talismanofgrace-unstable2-north", 1);
                            return;
                        }

                        if (ritualSigilType.Equals("spellritualofresonance"))
                        {
                            // Resonance is the last kind tested. Any sigil kind not matched by
                            // this point leaves the method without effect.
                            WorldMagic.TriggerRitualOfResonance1(1, playerIn, worldIn, new BlockPos(x, y, z), BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFRESONANCE1_REAGENT_AMOUNT, "dravolor:talismanofresonance-unstable2-north", 1);
                            return;
                        }

                    }
                }
    }
}
