/*
 * For each block a spell touches, TriggerPedestalOrSigil turns the block's type into an effect. Air is skipped. An
 * oculus pedestal linked to a core makes that core consume recipe essence and spawn completion
 * particles. A ritual sigil is routed by the third part of its code to one WorldMagic trigger,
 * which gets the sigil position, a reagent code, a configured amount and a target code. Rituals
 * with several recipes try them in a fixed order and stop at the first trigger that returns true.
 * Every call reads the caster, world, spell id, WorldMagic and block accessor held as state on the
 * enclosing WalkContext instance, and WalkState keeps a flag, a set of positions and a link back to a WalkContext.
 */
using dravolor.src.common.block.sigil;
using dravolor.src.common.blockentity.sigil;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.item.spell;
using dravolor.src.system.interfaces;
using dravolor.src.system.modsystems;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.system.abstracts
{
    public abstract partial class SpellBase : ISpell
    {
        private sealed partial class WalkContext
        {
            /// <summary>The state TriggerPedestalOrSigil reads: the caster, its world, the spell id, the rituals mod system, the caching block accessor and the spell itself.</summary>
            public EntityPlayer playerIn;
            public IWorldAccessor worldIn;
            public string spellidIn;
            public ModSystemRitualsRM WorldMagic;
            public ICachingBlockAccessor BlockAccess;
            public SpellBase spell;

            /// <summary>
            /// Runs once per touched block. Most branches end with a return, so each call ends in
            /// at most one ritual. The pedestal branch is the exception: it has no return, so the
            /// sigil type test below still runs for the same block.
            /// </summary>
            internal void TriggerPedestalOrSigil(Block block, int x, int y, int z)
            {
                // In Vintage Story, block id 0 is air, so empty space does nothing and the method
                // just returns.
                if (block.Id == 0)
                {
                }
                else
                {
                    // The position takes the caster's dimension, so later block entity lookups
                    // stay in the caster's dimension and not the default one.
                    BlockPos blockPos = new BlockPos(x, y, z, this.playerIn.Pos.Dimension);
                    // The method needs the caster's API. If it is null, nothing runs for this
                    // block, neither the pedestal branch nor the sigil branch.
                    if (this.playerIn.Api == null)
                    {
                        return;
                    }
                    // This is a substring test on the code path, so it matches every pedestal
                    // variant whose path contains this text, whatever suffix follows it.
                    if (block.Code.Path.Contains("magicstationoculus-normal-pedestal-"))
                    {
                        // The cast with as gives null when there is no block entity or it has a
                        // different type. The null check then skips the pedestal without throwing.
                        BlockEntityStationOculusPedestalRM blockEntityStationOculusPedestalRM = this.worldIn.BlockAccessor.GetBlockEntity(blockPos) as BlockEntityStationOculusPedestalRM;
                        if (blockEntityStationOculusPedestalRM != null)
                        {
                            // A pedestal that was never linked has no stored core position, so it
                            // is ignored. AsBlockPos below turns the stored value into a BlockPos
                            // for the lookup.
                            if (blockEntityStationOculusPedestalRM.ConnectedOculusCorePos != null)
                            {
                                // The linked position is checked again against the world. If the
                                // core block is gone or has been replaced by another type, the
                                // cast gives null and nothing is consumed.
                                BlockEntityStationOculusCoreRM blockEntityStationOculusCoreRM = this.worldIn.BlockAccessor.GetBlockEntity(blockEntityStationOculusPedestalRM.ConnectedOculusCorePos.AsBlockPos) as BlockEntityStationOculusCoreRM;
                                if (blockEntityStationOculusCoreRM != null)
                                {
                                    // The result of this call is not checked here, so the particle
                                    // call on the next line runs whenever a linked core exists,
                                    // whatever the consume attempt did.
                                    blockEntityStationOculusCoreRM.TryConsumeRequiredRecipeEssence(this.playerIn);
                                    // The particles spawn at the pedestal's position, not the
                                    // core's, and carry the spell id so they can be tied to the
                                    // spell that touched the pedestal.
                                    this.spell.TrySpawnTransmutationCompletedParticles(this.worldIn, blockPos, this.playerIn, this.spellidIn);
                                }
                            }
                        }
                    }
                    // Only blocks of the ritual sigil block class reach this dispatch. The
                    // matching block entity must also be present, or the whole dispatch is
                    // skipped.
                    if (block is BlockRitualSigilRM)
                    {
                        BlockEntityRitualSigilRM blockEntityRitualSigilRM = this.worldIn.BlockAccessor.GetBlockEntity(blockPos) as BlockEntityRitualSigilRM;
                        if (blockEntityRitualSigilRM != null)
                        {
                            // FirstCodePart(2) splits the code path on dashes and takes index 2.
                            // For example, a path "a-b-ritualofdecay-north" gives "ritualofdecay".
                            // The comparisons below are ordinal and case sensitive, so only an
                            // exact match picks a ritual.
                            string ritualType = block.FirstCodePart(2);
                            if (ritualType.Equals("ritualofdecay"))
                            {
                                // Single recipe rituals share one argument order: a leading 1, the
                                // caster, the world, the sigil position and the accessor, then the
                                // reagent code, its configured amount, the target code and a final
                                // 1. The return value is ignored and the method always returns
                                // afterwards.
                                this.WorldMagic.TriggerRitualOfDecay(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFDECAY_REAGENT_AMOUNT, "game:rot", 1);
                                return;
                            }
                            if (ritualType.Equals("ritualofworldessence"))
                            {
                                // The same argument layout as the decay ritual, but the target is
                                // a block code with a north facing.
                                this.WorldMagic.TriggerRitualOfWorldEssence(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFWORLDESSENCE_REAGENT_AMOUNT, "dravolor:magicstationobelisk-normal-north", 1);
                                return;
                            }
                            if (ritualType.Equals("ritualofpurification"))
                            {
                                // Purification and corruption use the same reagent and read
                                // separate config amounts, so they can be tuned apart. They differ
                                // in the target block code.
                                this.WorldMagic.TriggerRitualOfPurification(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "arcanus-normal", DravoLor.config.WORLDMAGIC_RITUALOFPURIFICATION_REAGENT_AMOUNT, "dravolor:magicstationcelestialprism-normal-north", 1);
                                return;
                            }
                            if (ritualType.Equals("ritualofcorruption"))
                            {
                                this.WorldMagic.TriggerRitualOfCorruption(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "arcanus-normal", DravoLor.config.WORLDMAGIC_RITUALOFCORRUPTION_REAGENT_AMOUNT, "dravolor:magicstationdevouringvoid-normal-north", 1);
                                return;
                            }
                            // The minor ritual of creation tries candidate recipes in this order.
                            // The first trigger that returns true ends the method. When every
                            // trigger returns false, the method still ends at the final return
                            // with no effect from this code.
                            if (ritualType.Equals("minorritualofcreation"))
                            {
                                // The reagent "stone-" ends in a dash, which suggests a prefix
                                // that covers stone variants. The amounts and batch tier for each
                                // output come from their own config keys, and the last argument is
                                // false for every non-flower recipe.
                                if (this.WorldMagic.TriggerRitualOfCreation1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "stone-", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLINT_REAGENT_AMOUNT, "game:flint", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLINT_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLINT_BATCHTIER, false))
                                {
                                    return;
                                }

                                // This candidate takes flint, the output of the candidate before
                                // it. It only runs if that candidate returned false, so the order
                                // of the chain decides which of the two is tried first.
                                if (this.WorldMagic.TriggerRitualOfCreation1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "flint", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_REAGENT_AMOUNT, "game:stone-obsidian", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_BATCHTIER, false))
                                {
                                    return;
                                }

                                // Rusty gear is made from primordial fragments. The next candidate
                                // then turns rusty gears into temporal gears, which gives a two
                                // step path across two castings.
                                if (this.WorldMagic.TriggerRitualOfCreation1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_REAGENT_AMOUNT, "game:gear-rusty", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_BATCHTIER, false))
                                {
                                    return;
                                }

                                if (this.WorldMagic.TriggerRitualOfCreation1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "gear-rusty", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_REAGENT_AMOUNT, "game:gear-temporal", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_BATCHTIER, false))
                                {
                                    return;
                                }

                                // The default is overwritten by every switch case, because the
                                // random value below always lands on one of the nineteen cases.
                                string result = "cornflower";
                                // Next(0, 19) excludes its upper bound, so it gives 0 through 18,
                                // nineteen outcomes with equal odds. For example, 14 gives
                                // "lupine-blue", which becomes "game:flower-lupine-blue-free". The
                                // draw happens only after all four earlier candidates returned
                                // false.
                                var rand = this.worldIn.Rand.Next(0, 19); // select the flower the ritual will produce
                                if (rand > 18) rand = 0;
                                // Each case maps one index to a flower variant name. The lupine
                                // cases include their color so the built code names one exact
                                // variant.
                                switch (rand)
                                {
                                    case 0:
                                        result = "cornflower";
                                        break;
                                    case 1:
                                        result = "catmint";
                                        break;
                                    case 2:
                                        result = "forgetmenot";
                                        break;
                                    case 3:
                                        result = "edelweiss";
                                        break;
                                    case 4:
                                        result = "heather";
                                        break;
                                    case 5:
                                        result = "horsetail";
                                        break;
                                    case 6:
                                        result = "orangemallow";
                                        break;
                                    case 7:
                                        result = "wilddaisy";
                                        break;
                                    case 8:
                                        result = "westerngorse";
                                        break;
                                    case 9:
                                        result = "cowparsley";
                                        break;
                                    case 10:
                                        result = "goldenpoppy";
                                        break;
                                    case 11:
                                        result = "lilyofthevalley";
                                        break;
                                    case 12:
                                        result = "woad";
                                        break;
                                    case 13:
                                        result = "redtopgrass";
                                        break;
                                    case 14:
                                        result = ("lupine-blue");
                                        break;
                                    case 15:
                                        result = ("lupine-orange");
                                        break;
                                    case 16:
                                        result = ("lupine-purple");
                                        break;
                                    case 17:
                                        result = ("lupine-red");
                                        break;
                                    case 18:
                                        result = ("lupine-white");
                                        break;
                                }

                                // The flower candidates are the only ones with a final argument of
                                // true. The reagent here is cattail tops.
                                if (this.WorldMagic.TriggerRitualOfCreation1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "cattailtops", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_REAGENT_AMOUNT, "game:flower-" + result + "-free", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_BATCHTIER, true))
                                {
                                    return;
                                }

                                // Papyrus tops are the second accepted reagent. They reuse the
                                // flower config keys and the same random flower picked above, so
                                // both reagents give the same variant within one call.
                                if (this.WorldMagic.TriggerRitualOfCreation1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "papyrustops", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_REAGENT_AMOUNT, "game:flower-" + result + "-free", DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_BATCHTIER, true))
                                {
                                    return;
                                }

                                // The ritual ends here even when nothing matched, so the later
                                // ritual comparisons are never reached for this sigil.
                                return;
                            }
                            // The minor ritual of destruction mostly reverses creation: obsidian
                            // back to flint, rusty gear to primordial fragment and temporal gear
                            // to rusty gear. It also adds resin from placed logs, rot from plant
                            // tops and lime from calcined flint. As with creation, the first
                            // trigger that returns true wins.
                            if (ritualType.Equals("minorritualofdestruction"))
                            {
                                if (this.WorldMagic.TriggerRitualOfDestruction1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "stone-obsidian", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_REAGENT_AMOUNT, "game:flint", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_BATCHTIER, false))
                                {
                                    return;
                                }

                                if (this.WorldMagic.TriggerRitualOfDestruction1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "gear-rusty", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_REAGENT_AMOUNT, "dravolor:primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_BATCHTIER, false))
                                {
                                    return;
                                }

                                if (this.WorldMagic.TriggerRitualOfDestruction1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "gear-temporal", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_REAGENT_AMOUNT, "game:gear-rusty", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_BATCHTIER, false))
                                {
                                    return;
                                }

                                // The reagent "log-placed-" ends in a dash, which suggests a
                                // prefix covering placed log variants. It uses its own resin
                                // amount, result and tier keys.
                                if (this.WorldMagic.TriggerRitualOfDestruction1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "log-placed-", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_REAGENT_AMOUNT, "game:resin", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_BATCHTIER, false))
                                {
                                    return;
                                }

                                // The cattail and papyrus candidates share the same rot config
                                // keys, so changing those values changes both.
                                if (this.WorldMagic.TriggerRitualOfDestruction1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "cattailtops", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_REAGENT_AMOUNT, "game:rot", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_BATCHTIER, false))
                                {
                                    return;
                                }

                                if (this.WorldMagic.TriggerRitualOfDestruction1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "papyrustops", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_REAGENT_AMOUNT, "game:rot", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_BATCHTIER, false))
                                {
                                    return;
                                }

                                if (this.WorldMagic.TriggerRitualOfDestruction1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "calcined-flint", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_REAGENT_AMOUNT, "game:lime", DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_RESULT_AMOUNT, DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_BATCHTIER, false))
                                {
                                    return;
                                }

                                // The ritual ends here even when no candidate matched.
                                return;
                            }
                            // The minor ritual of balance converts between related materials.
                            // Every call passes a literal 1 where other rituals pass a configured
                            // amount, and only the batch tier comes from config. The first call
                            // that returns true stops the chain.
                            if (ritualType.Equals("minorritualofbalance"))
                            {
                                if (this.WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, blockPos, BlockAccess, "gravel-", 1, "sand-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER))
                                {
                                    return;
                                }

                                // Gravel to sand and sand to gravel use the same batch tier key as
                                // the clay conversions, so that one setting controls all five.
                                if (this.WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, blockPos, BlockAccess, "sand-", 1, "game:gravel-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER))
                                {
                                    return;
                                }

                                // Red, fire and blue clay form a cycle: red to fire, fire to blue,
                                // blue to red. Each casting moves a clay one step, so the third
                                // casting brings it back to the start.
                                if (this.WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, blockPos, BlockAccess, "clay-red", 1, "game:clay-fire", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER))
                                {
                                    return;
                                }

                                if (this.WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, blockPos, BlockAccess, "clay-fire", 1, "game:clay-blue", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER))
                                {
                                    return;
                                }

                                if (this.WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, blockPos, BlockAccess, "clay-blue", 1, "game:clay-red", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER))
                                {
                                    return;
                                }

                                // The flowerpot, planter and storage vessel candidates use the
                                // same code for input and output, and each has its own batch tier
                                // key.
                                if (this.WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, blockPos, BlockAccess, "flowerpot-", 1, "game:flowerpot-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FLOWERPOT_BATCHTIER))
                                {
                                    return;
                                }

                                if (this.WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, blockPos, BlockAccess, "clayplanter-", 1, "game:clayplanter-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_PLANTER_BATCHTIER))
                                {
                                    return;
                                }

                                if (this.WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, blockPos, BlockAccess, "storagevessel-", 1, "game:storagevessel-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_STORAGEVESSEL_BATCHTIER))
                                {
                                    return;
                                }

                                // Both tree seeds and saplings give saplings, and the two share
                                // the sapling batch tier. Seeds are tried before saplings.
                                if (this.WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, blockPos, BlockAccess, "treeseed-", 1, "game:sapling-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER))
                                {
                                    return;
                                }

                                if (this.WorldMagic.TriggerRitualOfBalance1(1, playerIn, worldIn, blockPos, BlockAccess, "sapling-", 1, "game:sapling-", DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER))
                                {
                                    return;
                                }

                                return;
                            }
                            // The three runic power tiers pair a reagent with a runestone grade:
                            // arcanus gives basic, etherium gives advanced and chimerite gives
                            // mastercraft. Each tier has its own trigger and reagent amount key.
                            if (ritualType.Equals("ritualofrunicpower1"))
                            {
                                this.WorldMagic.TriggerRitualOfRunicPower1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "arcanus-normal", DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER1_REAGENT_AMOUNT, "dravolor:runestone-basic", 1);
                                return;
                            }
                            if (ritualType.Equals("ritualofrunicpower2"))
                            {
                                this.WorldMagic.TriggerRitualOfRunicPower2(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "etherium-normal", DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER2_REAGENT_AMOUNT, "dravolor:runestone-advanced", 1);
                                return;
                            }
                            if (ritualType.Equals("ritualofrunicpower3"))
                            {
                                this.WorldMagic.TriggerRitualOfRunicPower3(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "chimerite-normal", DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER3_REAGENT_AMOUNT, "dravolor:runestone-mastercraft", 1);
                                return;
                            }
                            if (ritualType.Equals("ritualofelementalinfusion"))
                            {
                                // Unlike the other rituals, this call passes no reagent or target
                                // arguments. No return follows it, but none of the later
                                // comparisons can match the same string, so nothing else runs.
                                this.WorldMagic.TriggerWorldMagicGrimoireElementalInfusion(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess);
                            }
                            if (ritualType.Equals("ritualoftherust"))
                            {
                                // The rust, pyrolysis and orebringer rituals each pass primordial
                                // fragments as the reagent with their own configured amount, and
                                // an empty string in the target position.
                                this.WorldMagic.TriggerRitualOfTheRust1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFTHERUST1_REAGENT_AMOUNT, "", 1);
                                return;
                            }
                            if (ritualType.Equals("ritualofpyrolysis"))
                            {
                                this.WorldMagic.TriggerRitualOfPyrolysis1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFPYROLYSIS1_REAGENT_AMOUNT, "", 1);
                                return;
                            }
                            if (ritualType.Equals("ritualoforebringer"))
                            {
                                this.WorldMagic.TriggerRitualOfOrebringer1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_REAGENT_AMOUNT, "", 1);
                                return;
                            }
                            if (ritualType.Equals("ritualofbinding"))
                            {
                                // Binding, like elemental infusion, takes only the caster, world,
                                // position and accessor.
                                this.WorldMagic.TriggerRitualOfBinding(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess);
                                return;
                            }
                            // The three talisman rituals compare against codes that start with
                            // "spell". Each passes primordial fragments with its own configured
                            // amount and a talisman code with the unstable2 north variant as the
                            // target.
                            if (ritualType.Equals("spellritualofwarding"))
                            {
                                this.WorldMagic.TriggerRitualOfWarding1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFWARDING1_REAGENT_AMOUNT, "dravolor:talismanofwarding-unstable2-north", 1);
                                return;
                            }
                            if (ritualType.Equals("spellritualofgrace"))
                            {
                                this.WorldMagic.TriggerRitualOfGrace1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFGRACE1_REAGENT_AMOUNT, "dravolor:talismanofgrace-unstable2-north", 1);
                                return;
                            }
                            if (ritualType.Equals("spellritualofresonance"))
                            {
                                // This is the last comparison. A sigil whose code part matches no
                                // branch falls into the empty else and does nothing.
                                this.WorldMagic.TriggerRitualOfResonance1(1, this.playerIn, this.worldIn, blockPos, this.BlockAccess, "primordialfragment", DravoLor.config.WORLDMAGIC_RITUALOFRESONANCE1_REAGENT_AMOUNT, "dravolor:talismanofresonance-unstable2-north", 1);
                            }
                            else
                            {
                            }
                        }
                        else
                        {
                        }
                    }
                }
            }
        }

        private sealed partial class WalkState
        {
            /// <summary>
            /// The field has no initializer and the constructor leaves it alone, so it starts as
            /// false.
            /// </summary>
            public bool triggeredbasicinteraction;

            /// <summary>
            /// It is a set, so adding the same position twice keeps a single entry. The constructor
            /// does not create it, so it stays null until something assigns it.
            /// </summary>
            public HashSet<BlockPos> chargedThaumicFoundries;

            /// <summary>
            /// A reference to a WalkContext instance. The constructor does not set it, so it stays null
            /// until assigned.
            /// </summary>
            public SpellBase.WalkContext context;

            /// <summary>
            /// The body is empty, so all three fields keep their default values of false and null.
            /// </summary>
            public WalkState()
            {
            }
        }
    }
}
