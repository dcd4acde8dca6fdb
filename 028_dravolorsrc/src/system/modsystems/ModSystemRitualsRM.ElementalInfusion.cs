/*
 * Runs the elemental infusion ritual on the server. Eight blocks at knight-move offsets around the
 * altar must all be elemental crystals of one element, and the first crystal's code also gives the
 * size segment. Dropped item entities near the altar are then scanned for the first scroll whose
 * code names a base spell that this element and size can infuse. That match fixes the output spell
 * name and its tier. Without a match the player gets a reagent message. With one, and with the
 * separate pattern check passing, the pattern's blocks and one scroll of the matched stack are
 * consumed, experience is granted, effects and thunder play, and the infused scroll drops.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.Server;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.item;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.modsystems;

namespace dravolor.src.system.modsystems
{
    public partial class ModSystemRitualsRM : ModSystem
    {

        //RitualOfElementalInfusion

        /// <summary>
        /// SERVER: Attempts to trigger a elemental infusion ritual.
        /// This checks the surrounding crystals and the dropped spell ciphers against set rules.
        /// </summary>
        /// <param name="exptierIn"></param>
        /// <param name="playerIn"></param>
        /// <param name="worldIn"></param>
        /// <param name="posIn"></param>
        /// <param name="blockaccessorIn"></param>
        public void TriggerWorldMagicGrimoireElementalInfusion(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn)
        {
            //check inputs and positions
            //carry stuff
            string storeditemiden = null;
            // Only one of the eight crystal-ring checks below can set this. It is one of the four
            // conditions for the final consumption and reward block.
            bool runcheck = false;
            // Only a dropped scroll that matches an infusion branch sets this. Every branch also
            // needs a size segment in runephasecheck, which only a ring match fills in, so this
            // can never be true without a matched ring. It decides both the missing-grimoire
            // message and whether the reward runs.
            bool grimoirecheck = false;
            // Counts the scroll items consumed in the current batch during the removal pass. It is
            // compared with ritualperitemamounttiercost and reset to zero as soon as a batch is
            // complete.
            int checkamount = 0;
            // Despite its name, this counts completed removal batches, not a stack size. Once it
            // reaches 1, the removal loop breaks at the next stack, so at most one batch of
            // scrolls is ever taken.
            int originalstacksize = 0;
            // Sets the scrolls per batch in the removal pass and the modulus used to trim the
            // entity array there. With the value 1, count % 1 is always 0, so every scanned index
            // is visited and a single scroll completes a batch.
            int ritualperitemamounttiercost = 1;
            // After a ring match this holds the element segment of the first crystal. The default
            // "fire" never leads to a reward: without a ring match, runephasecheck stays empty and
            // no infusion branch can fire.
            string runephaseused = "fire";
            // After a ring match this holds the full code path of the first crystal. The infusion
            // branches only search it for "-small-" or "-large-". When no ring matches it stays
            // empty, and that blocks every branch.
            string runephasecheck = "";
            // The matching branch sets the output spell's tier here: 1 for temporaltouch1, and 2
            // or 3 for every other branch. The removal pass only takes a scroll whose
            // FullSpellDictionary Tier equals this value.
            int itemtier = 1;
             
             //Check side
             if (worldIn.Api.Side == EnumAppSide.Server)
            {
                // With a null altar position the method does nothing at all, not even the
                // missing-grimoire message.
                if (posIn != null)
                {
                    // The eight offsets are every knight-move step on the altar's own Y level,
                    // (±1, ±2) and (±2, ±1) in X and Z. They form a ring about 2.24 blocks from
                    // the altar. AddCopy returns new positions, so posIn itself is not moved.
                    var posadd1 = posIn.AddCopy(1, 0, 2);
                    var posadd2 = posIn.AddCopy(2, 0, 1);
                    // Offsets one to four cover the positive-X half of the ring. The next four
                    // mirror them with negative X, so the ring is symmetric on both axes.
                    var posadd3 = posIn.AddCopy(1, 0, -2);
                    var posadd4 = posIn.AddCopy(2, 0, -1);
                    // Mirror of the first offset across the X axis: (1, 2) becomes (-1, 2). All
                    // four combinations of sign are used for both step shapes.
                    var posadd5 = posIn.AddCopy(-1, 0, 2);
                    var posadd6 = posIn.AddCopy(-2, 0, 1);
                    // The last two offsets sit at negative X and negative Z. Together with the
                    // ones above they give all eight distinct knight-move cells and no repeats.
                    var posadd7 = posIn.AddCopy(-1, 0, -2);
                    var posadd8 = posIn.AddCopy(-2, 0, -1);

                    // Each position is rebuilt as a new BlockPos with dimension 0 and read through
                    // worldIn.BlockAccessor, not through the caching accessor passed in. That
                    // caching accessor is used only later, when blocks are consumed.
                    Block blockcheck1 = worldIn.BlockAccessor.GetBlock(new BlockPos(posadd1.X, posadd1.Y, posadd1.Z, 0));
                    Block blockcheck2 = worldIn.BlockAccessor.GetBlock(new BlockPos(posadd2.X, posadd2.Y, posadd2.Z, 0));
                    Block blockcheck3 = worldIn.BlockAccessor.GetBlock(new BlockPos(posadd3.X, posadd3.Y, posadd3.Z, 0));
                    // The eight blocks are fetched once, up front, and every element check below
                    // reuses the same eight Block references.
                    Block blockcheck4 = worldIn.BlockAccessor.GetBlock(new BlockPos(posadd4.X, posadd4.Y, posadd4.Z, 0));
                    Block blockcheck5 = worldIn.BlockAccessor.GetBlock(new BlockPos(posadd5.X, posadd5.Y, posadd5.Z, 0));
                    Block blockcheck6 = worldIn.BlockAccessor.GetBlock(new BlockPos(posadd6.X, posadd6.Y, posadd6.Z, 0));
                    Block blockcheck7 = worldIn.BlockAccessor.GetBlock(new BlockPos(posadd7.X, posadd7.Y, posadd7.Z, 0));
                    // The ring has no fixed order of crystals. Only blockcheck1 has a special
                    // role, because it supplies the size and element segments that the later
                    // branches read.
                    Block blockcheck8 = worldIn.BlockAccessor.GetBlock(new BlockPos(posadd8.X, posadd8.Y, posadd8.Z, 0));


                    // Holds the dropped scroll whose Attributes are carried onto the output item.
                    // It is first set to an empty stack below, and only a matching infusion branch
                    // replaces it.
                    ItemStack storedspelltogive;

                    //RUNE CHECK

                    if (blockcheck1 is BlockElementalCrystalRM && blockcheck1.Code.Path.Contains(EnumMagicElement.fire.ToString()) && blockcheck2 is BlockElementalCrystalRM && blockcheck2.Code.Path.Contains(EnumMagicElement.fire.ToString()) && blockcheck3 is BlockElementalCrystalRM && blockcheck3.Code.Path.Contains(EnumMagicElement.fire.ToString()) &&
                        blockcheck4 is BlockElementalCrystalRM && blockcheck4.Code.Path.Contains(EnumMagicElement.fire.ToString()) && blockcheck5 is BlockElementalCrystalRM && blockcheck5.Code.Path.Contains(EnumMagicElement.fire.ToString()) &&
                        blockcheck6 is BlockElementalCrystalRM && blockcheck6.Code.Path.Contains(EnumMagicElement.fire.ToString()) && blockcheck7 is BlockElementalCrystalRM && blockcheck7.Code.Path.Contains(EnumMagicElement.fire.ToString()) &&
                        blockcheck8 is BlockElementalCrystalRM && blockcheck8.Code.Path.Contains(EnumMagicElement.fire.ToString()))
                    {
                        // Only the first crystal's path is kept. The "-small-" or "-large-" size
                        // that the infusion branches test therefore comes from crystal 1 alone.
                        // The other seven only need the element name somewhere in their path.
                        runephasecheck = blockcheck1.Code.Path;
                        // FirstCodePart(1) returns the second hyphen-separated segment of the code
                        // path. For a hypothetical path "crystal-fire-large" that is "fire". The
                        // later branches compare this with Equals, so the element must sit exactly
                        // in that segment. The ring test above accepts it anywhere in the path.
                        runephaseused = blockcheck1.FirstCodePart(1);
                        // Marks that all eight ring blocks are elemental crystals sharing one
                        // element name. The final condition requires this flag.
                        runcheck = true;
                    }



                    if (blockcheck1 is BlockElementalCrystalRM && blockcheck1.Code.Path.Contains(EnumMagicElement.water.ToString()) && blockcheck2 is BlockElementalCrystalRM && blockcheck2.Code.Path.Contains(EnumMagicElement.water.ToString()) && blockcheck3 is BlockElementalCrystalRM && blockcheck3.Code.Path.Contains(EnumMagicElement.water.ToString()) &&
                        blockcheck4 is BlockElementalCrystalRM && blockcheck4.Code.Path.Contains(EnumMagicElement.water.ToString()) && blockcheck5 is BlockElementalCrystalRM && blockcheck5.Code.Path.Contains(EnumMagicElement.water.ToString()) &&
                        blockcheck6 is BlockElementalCrystalRM && blockcheck6.Code.Path.Contains(EnumMagicElement.water.ToString()) && blockcheck7 is BlockElementalCrystalRM && blockcheck7.Code.Path.Contains(EnumMagicElement.water.ToString()) &&
                        blockcheck8 is BlockElementalCrystalRM && blockcheck8.Code.Path.Contains(EnumMagicElement.water.ToString()))
                    {
                        // The element checks are separate ifs, not else-ifs, and all of them run
                        // in order: fire, water, wind, earth, lightning, frost, nature, arcane. If
                        // a path contained two element names, a later passing check would
                        // overwrite these values.
                        runephasecheck = blockcheck1.Code.Path;
                        // As with fire, part 1 of crystal 1's code becomes the element that the
                        // infusion branches compare against "water".
                        runephaseused = blockcheck1.FirstCodePart(1);
                        // A water ring sets the same flag as any other element. Which element
                        // matched is carried only in runephaseused.
                        runcheck = true;
                    }


                    if (blockcheck1 is BlockElementalCrystalRM && blockcheck1.Code.Path.Contains(EnumMagicElement.wind.ToString()) && blockcheck2 is BlockElementalCrystalRM && blockcheck2.Code.Path.Contains(EnumMagicElement.wind.ToString()) && blockcheck3 is BlockElementalCrystalRM && blockcheck3.Code.Path.Contains(EnumMagicElement.wind.ToString()) &&
                        blockcheck4 is BlockElementalCrystalRM && blockcheck4.Code.Path.Contains(EnumMagicElement.wind.ToString()) && blockcheck5 is BlockElementalCrystalRM && blockcheck5.Code.Path.Contains(EnumMagicElement.wind.ToString()) &&
                        blockcheck6 is BlockElementalCrystalRM && blockcheck6.Code.Path.Contains(EnumMagicElement.wind.ToString()) && blockcheck7 is BlockElementalCrystalRM && blockcheck7.Code.Path.Contains(EnumMagicElement.wind.ToString()) &&
                        blockcheck8 is BlockElementalCrystalRM && blockcheck8.Code.Path.Contains(EnumMagicElement.wind.ToString()))
                    {
                        // For wind, all eight paths must contain "wind". A single crystal of
                        // another element, or any non-crystal block, in the ring leaves these
                        // values untouched.
                        runephasecheck = blockcheck1.Code.Path;
                        // Taken from crystal 1 in the same way. A later passing check could still
                        // replace it, since the element checks do not stop after the first match.
                        runephaseused = blockcheck1.FirstCodePart(1);
                        runcheck = true;
                    }



                    if (blockcheck1 is BlockElementalCrystalRM && blockcheck1.Code.Path.Contains(EnumMagicElement.earth.ToString()) && blockcheck2 is BlockElementalCrystalRM && blockcheck2.Code.Path.Contains(EnumMagicElement.earth.ToString()) && blockcheck3 is BlockElementalCrystalRM && blockcheck3.Code.Path.Contains(EnumMagicElement.earth.ToString()) &&
                        blockcheck4 is BlockElementalCrystalRM && blockcheck4.Code.Path.Contains(EnumMagicElement.earth.ToString()) && blockcheck5 is BlockElementalCrystalRM && blockcheck5.Code.Path.Contains(EnumMagicElement.earth.ToString()) &&
                        blockcheck6 is BlockElementalCrystalRM && blockcheck6.Code.Path.Contains(EnumMagicElement.earth.ToString()) && blockcheck7 is BlockElementalCrystalRM && blockcheck7.Code.Path.Contains(EnumMagicElement.earth.ToString()) &&
                        blockcheck8 is BlockElementalCrystalRM && blockcheck8.Code.Path.Contains(EnumMagicElement.earth.ToString()))
                    {
                        // For earth, all eight paths must contain "earth". A ring that mixes earth
                        // and fire crystals passes neither the fire check nor the earth check, so
                        // runcheck stays false.
                        runephasecheck = blockcheck1.Code.Path;
                        // The element segment for earth, read from crystal 1 as for the others.
                        runephaseused = blockcheck1.FirstCodePart(1);
                        runcheck = true;
                    }

                    if (blockcheck1 is BlockElementalCrystalRM && blockcheck1.Code.Path.Contains(EnumMagicElement.lightning.ToString()) && blockcheck2 is BlockElementalCrystalRM && blockcheck2.Code.Path.Contains(EnumMagicElement.lightning.ToString()) && blockcheck3 is BlockElementalCrystalRM && blockcheck3.Code.Path.Contains(EnumMagicElement.lightning.ToString()) &&
                        blockcheck4 is BlockElementalCrystalRM && blockcheck4.Code.Path.Contains(EnumMagicElement.lightning.ToString()) && blockcheck5 is BlockElementalCrystalRM && blockcheck5.Code.Path.Contains(EnumMagicElement.lightning.ToString()) &&
                        blockcheck6 is BlockElementalCrystalRM && blockcheck6.Code.Path.Contains(EnumMagicElement.lightning.ToString()) && blockcheck7 is BlockElementalCrystalRM && blockcheck7.Code.Path.Contains(EnumMagicElement.lightning.ToString()) &&
                        blockcheck8 is BlockElementalCrystalRM && blockcheck8.Code.Path.Contains(EnumMagicElement.lightning.ToString()))
                    {
                        // For lightning, all eight paths need "lightning". Success leaves
                        // runephasecheck holding crystal 1's full path, which the branches below
                        // then search for a size segment.
                        runephasecheck = blockcheck1.Code.Path;
                        // The lightning segment is compared by exact equality later, so casing and
                        // spelling must match the enum name.
                        runephaseused = blockcheck1.FirstCodePart(1);
                        runcheck = true;
                    }

                    if (blockcheck1 is BlockElementalCrystalRM && blockcheck1.Code.Path.Contains(EnumMagicElement.frost.ToString()) && blockcheck2 is BlockElementalCrystalRM && blockcheck2.Code.Path.Contains(EnumMagicElement.frost.ToString()) && blockcheck3 is BlockElementalCrystalRM && blockcheck3.Code.Path.Contains(EnumMagicElement.frost.ToString()) &&
                        blockcheck4 is BlockElementalCrystalRM && blockcheck4.Code.Path.Contains(EnumMagicElement.frost.ToString()) && blockcheck5 is BlockElementalCrystalRM && blockcheck5.Code.Path.Contains(EnumMagicElement.frost.ToString()) &&
                        blockcheck6 is BlockElementalCrystalRM && blockcheck6.Code.Path.Contains(EnumMagicElement.frost.ToString()) && blockcheck7 is BlockElementalCrystalRM && blockcheck7.Code.Path.Contains(EnumMagicElement.frost.ToString()) &&
                        blockcheck8 is BlockElementalCrystalRM && blockcheck8.Code.Path.Contains(EnumMagicElement.frost.ToString()))
                    {
                        // For frost, the same all-eight rule applies. The previous values are
                        // overwritten only when every crystal passes.
                        runephasecheck = blockcheck1.Code.Path;
                        // The frost segment is taken from crystal 1, like every other element.
                        runephaseused = blockcheck1.FirstCodePart(1);
                        runcheck = true;
                    }


                    if (blockcheck1 is BlockElementalCrystalRM && blockcheck1.Code.Path.Contains(EnumMagicElement.nature.ToString()) && blockcheck2 is BlockElementalCrystalRM && blockcheck2.Code.Path.Contains(EnumMagicElement.nature.ToString()) && blockcheck3 is BlockElementalCrystalRM && blockcheck3.Code.Path.Contains(EnumMagicElement.nature.ToString()) &&
                        blockcheck4 is BlockElementalCrystalRM && blockcheck4.Code.Path.Contains(EnumMagicElement.nature.ToString()) && blockcheck5 is BlockElementalCrystalRM && blockcheck5.Code.Path.Contains(EnumMagicElement.nature.ToString()) &&
                        blockcheck6 is BlockElementalCrystalRM && blockcheck6.Code.Path.Contains(EnumMagicElement.nature.ToString()) && blockcheck7 is BlockElementalCrystalRM && blockcheck7.Code.Path.Contains(EnumMagicElement.nature.ToString()) &&
                        blockcheck8 is BlockElementalCrystalRM && blockcheck8.Code.Path.Contains(EnumMagicElement.nature.ToString()))
                    {
                        // For nature, all eight crystal paths must contain "nature" for these
                        // values to be taken.
                        runephasecheck = blockcheck1.Code.Path;
                        // Part 1 of crystal 1's code is used as the nature element name in the
                        // branches.
                        runephaseused = blockcheck1.FirstCodePart(1);
                        runcheck = true;
                    }


                    if (blockcheck1 is BlockElementalCrystalRM && blockcheck1.Code.Path.Contains(EnumMagicElement.arcane.ToString()) && blockcheck2 is BlockElementalCrystalRM && blockcheck2.Code.Path.Contains(EnumMagicElement.arcane.ToString()) && blockcheck3 is BlockElementalCrystalRM && blockcheck3.Code.Path.Contains(EnumMagicElement.arcane.ToString()) &&
                        blockcheck4 is BlockElementalCrystalRM && blockcheck4.Code.Path.Contains(EnumMagicElement.arcane.ToString()) && blockcheck5 is BlockElementalCrystalRM && blockcheck5.Code.Path.Contains(EnumMagicElement.arcane.ToString()) &&
                        blockcheck6 is BlockElementalCrystalRM && blockcheck6.Code.Path.Contains(EnumMagicElement.arcane.ToString()) && blockcheck7 is BlockElementalCrystalRM && blockcheck7.Code.Path.Contains(EnumMagicElement.arcane.ToString()) &&
                        blockcheck8 is BlockElementalCrystalRM && blockcheck8.Code.Path.Contains(EnumMagicElement.arcane.ToString()))
                    {
                        // Arcane is checked last. If more than one element check ever passed,
                        // arcane's values would be the ones kept.
                        runephasecheck = blockcheck1.Code.Path;
                        runephaseused = blockcheck1.FirstCodePart(1);
                        // After this block, runcheck stays false if no element matched all eight
                        // crystals. runephasecheck is then empty, so every size test below fails.
                        runcheck = true;
                    }

                    // Starts as an empty, non-null stack, so the storedspelltogive != null test in
                    // the final condition already holds before any scroll matches. The
                    // grimoirecheck flag is what actually gates the reward.
                    storedspelltogive = new ItemStack();

                    // Collects entities within 2 blocks horizontally and 2 blocks vertically of
                    // the altar block's center, which is posIn plus 0.5 on each axis. The filter
                    // keeps only EntityItem instances: the as-cast gives null for anything else,
                    // and null fails the is test. The removal pass reuses this array.
                    var pumpkins = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 2f, 2f, (e) => (e as EntityItem) is EntityItem);



                    // Dropped items are tried in array order. Every matching branch ends in break,
                    // which leaves this foreach. The first dropped item that matches therefore
                    // decides the spell and tier, and later items are never looked at.
                    foreach (Entity candyentity in pumpkins)
                    {
                        // The scan filter already admits only EntityItem, so this test always
                        // passes for entries of this array.
                        if (candyentity is EntityItem)
                        {
                            // The cast is needed to reach Itemstack, which Entity does not expose.
                            EntityItem item = (EntityItem)candyentity;

                            // LastCodePart(0) is the final hyphen segment of the item's code. Only
                            // items whose last segment is a key of FullSpellDictionary reach the
                            // infusion branches. Any other drop is skipped, and the scan moves to
                            // the next entity.
                            if (DravoLor.FullSpellDictionary.ContainsKey(item.Itemstack.Collectible.LastCodePart(0)))
                            {
                                //temporaltouch1 - TIER1 REQUIRED
                                if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.temporaltouch1.ToString()))
                                {
                                    // This is the only branch that accepts small crystals.
                                    // temporaltouch1 needs "-small-" in crystal 1's path, while
                                    // every scroll below needs "-large-", so a small ring can only
                                    // infuse this one scroll.
                                    if (runephasecheck.Contains("-small-"))
                                    {
                                        // Trace: eight fire crystals, the first with a "-small-"
                                        // segment, plus a dropped temporaltouch1 scroll, lead
                                        // here. The result is firetouch1 at tier 1.
                                        if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            // Keeps the dropped stack itself, so its Attributes
                                            // can be given to the output scroll at the end.
                                            storedspelltogive = item.Itemstack;
                                            // The output item's code is built later from this
                                            // name, as "dravolor:spellcipher-" followed by
                                            // the name.
                                            storeditemiden = ESpellNames.firetouch1.ToString();
                                            // Enables the reward path and suppresses the
                                            // missing-grimoire message.
                                            grimoirecheck = true;
                                            // Tier 1 here means the removal pass will only take
                                            // a scroll whose dictionary Tier is 1.
                                            itemtier = 1;
                                            // This break exits the foreach over dropped items, not
                                            // just this if, so the scan ends with this item
                                            // chosen.
                                            break;
                                        }

                                        // Each element test compares runephaseused with Equals, so
                                        // for a given ring at most one of these eight tests can
                                        // pass.
                                        if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.watertouch1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 1;
                                            break;
                                        }

                                        // A small wind ring with temporaltouch1 leads here and
                                        // produces windtouch1.
                                        if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.windtouch1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 1;
                                            break;
                                        }


                                        // A small earth ring turns temporaltouch1 into
                                        // earthtouch1, still at tier 1.
                                        if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.earthtouch1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 1;
                                            break;
                                        }

                                        // Lightning uses the same pattern. Only the output name
                                        // differs between the element tests of one branch.
                                        if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.lightningtouch1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 1;
                                            break;
                                        }

                                        // A small frost ring gives frosttouch1.
                                        if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.frosttouch1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 1;
                                            break;
                                        }

                                        // A small nature ring gives naturetouch1.
                                        if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.naturetouch1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 1;
                                            break;
                                        }


                                        // Arcane is the last element test. If runephaseused
                                        // matched none of the eight names, control falls out of
                                        // this branch, and the scan continues with the next
                                        // dropped item.
                                        if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.arcanetouch1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 1;
                                            // Like every other match, this ends the scan with the
                                            // arcane output chosen.
                                            break;
                                        }

                                    }

                                }




                                //TIER2 REQUIRED (TEMPORAL TOUCH x2)

                                if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.temporaltouch2.ToString()))
                                {

                                    // From here on, every scroll needs "-large-" in crystal 1's
                                    // path. With a small ring this branch is skipped. No other
                                    // name matches the same scroll, so the loop then moves on to
                                    // the next item.
                                    if (runephasecheck.Contains("-large-"))
                                    {
                                        // Trace: a large fire ring plus a dropped temporaltouch2
                                        // scroll gives firetouch2 at tier 2.
                                        if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.firetouch2.ToString();
                                            grimoirecheck = true;
                                            // Tier 2 limits the removal pass to scrolls whose
                                            // dictionary Tier is 2.
                                            itemtier = 2;
                                            // As in tier 1, break leaves the item loop once a
                                            // tier-2 output is chosen.
                                            break;
                                        }

                                        // A large water ring gives watertouch2.
                                        if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.watertouch2.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }

                                        if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.windtouch2.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        // A large earth ring gives earthtouch2.
                                        if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.earthtouch2.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }

                                        if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.lightningtouch2.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }

                                        if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.frosttouch2.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }

                                        if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.naturetouch2.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        // A large arcane ring gives arcanetouch2, the last option
                                        // of the temporaltouch2 branch.
                                        if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.arcanetouch2.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }

                                    }



                                }

                                //rustnova1                         TIER2 REQUIRED
                                if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.rustnova1.ToString()))
                                {
                                    // rustnova1 also needs large crystals. Unlike the touch
                                    // scrolls, each element gives a differently named spell rather
                                    // than an element-prefixed version. For example, water gives
                                    // tidalwave1 and earth gives rockslide1.
                                    if (runephasecheck.Contains("-large-"))
                                    {
                                        // Trace: a large fire ring with rustnova1 gives
                                        // incinerate1 at tier 2.
                                        if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.incinerate1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            // Ends the scan with the incinerate1 output.
                                            break;
                                        }


                                        if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.tidalwave1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        // A large wind ring turns rustnova1 into whirlwind1.
                                        if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.whirlwind1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.rockslide1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        // A large lightning ring turns rustnova1 into
                                        // electrocute1.
                                        if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.electrocute1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.icestrike1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        // A large nature ring gives verdantsurge1.
                                        if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.verdantsurge1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        // A large arcane ring gives arcaneexplosion1.
                                        if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.arcaneexplosion1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                    }
                                }

                                //rustorb1                    TIER2 REQUIRED
                                if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.rustorb1.ToString()))
                                {
                                    // rustorb1 also needs a large ring at tier 2. Trace: a large
                                    // lightning ring turns it into thunderbolt1, and a large water
                                    // ring into aquaburst1.
                                    if (runephasecheck.Contains("-large-"))
                                    {
                                        // A large fire ring gives fireball1.
                                        if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.fireball1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.aquaburst1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.aeroblast1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        // A large earth ring gives stonefist1.
                                        if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.stonefist1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.thunderbolt1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        // A large frost ring gives coldsnap1.
                                        if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.coldsnap1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.wealdburst1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        // A large arcane ring gives shadowbolt1.
                                        if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.shadowbolt1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                    }

                                }

                                //resistelements1                     TIER2 REQUIRED
                                if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.resistelements1.ToString()))
                                {

                                    // resistelements1 splits into one resistance per element, such
                                    // as resistfire1 or resistarcane1. It is tier 2 and needs a
                                    // large ring like the other tier-2 branches.
                                    if (runephasecheck.Contains("-large-"))
                                    {
                                        // A large fire ring gives resistfire1.
                                        if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.resistfire1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.resistwater1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.resistwind1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        // A large earth ring gives resistearth1.
                                        if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.resistearth1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.resistlightning1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.resistfrost1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.resistnature1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        // A large arcane ring gives resistarcane1, the last option
                                        // for resistelements1.
                                        if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.resistarcane1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                    }
                                }

                                //summonobjectweapon1                     TIER2 REQUIRED
                                if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.summonobjectweapon1.ToString()))
                                {

                                    // summonobjectweapon1 becomes an element-named weapon spell at
                                    // tier 2. For example, a large frost ring gives
                                    // summonobjectweaponfrost1.
                                    if (runephasecheck.Contains("-large-"))
                                    {
                                        // A large fire ring gives summonobjectweaponfire1.
                                        if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.summonobjectweaponfire1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.summonobjectweaponwater1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.summonobjectweaponwind1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.summonobjectweaponearth1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        // A large lightning ring gives
                                        // summonobjectweaponlightning1.
                                        if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.summonobjectweaponlightning1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.summonobjectweaponfrost1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }


                                        if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.summonobjectweaponnature1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                        // A large arcane ring gives summonobjectweaponarcane1.
                                        if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.summonobjectweaponarcane1.ToString();
                                            grimoirecheck = true;
                                            itemtier = 2;
                                            break;
                                        }
                                    }
                                }



                            //TIER3 REQUIRED (TEMPORAL TOUCH x3)
                            if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.temporaltouch3.ToString()))
                                {

                                    // Tier-3 branches need the same "-large-" size as tier 2. The
                                    // tier difference comes only from which base scroll was
                                    // dropped, not from the crystals.
                                    if (runephasecheck.Contains("-large-"))
                                    {
                                        // Trace: a large fire ring with temporaltouch3 gives
                                        // firetouch3 at tier 3.
                                        if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.firetouch3.ToString();
                                            grimoirecheck = true;
                                            // Tier 3 limits the removal pass to scrolls whose
                                            // dictionary Tier is 3.
                                            itemtier = 3;
                                            // Ends the scan with the tier-3 touch output.
                                            break;
                                        }

                                        if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.watertouch3.ToString();
                                            grimoirecheck = true;
                                            itemtier = 3;
                                            break;
                                        }

                                        if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.windtouch3.ToString();
                                            grimoirecheck = true;
                                            itemtier = 3;
                                            break;
                                        }


                                        if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.earthtouch3.ToString();
                                            grimoirecheck = true;
                                            itemtier = 3;
                                            break;
                                        }

                                        // A large lightning ring gives lightningtouch3.
                                        if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.lightningtouch3.ToString();
                                            grimoirecheck = true;
                                            itemtier = 3;
                                            break;
                                        }

                                        if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.frosttouch3.ToString();
                                            grimoirecheck = true;
                                            itemtier = 3;
                                            break;
                                        }

                                        if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.naturetouch3.ToString();
                                            grimoirecheck = true;
                                            itemtier = 3;
                                            break;
                                        }


                                        // A large arcane ring gives arcanetouch3.
                                        if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            storedspelltogive = item.Itemstack;
                                            storeditemiden = ESpellNames.arcanetouch3.ToString();
                                            grimoirecheck = true;
                                            itemtier = 3;
                                            break;
                                        }
                                    }


                                }


                            //TIER3 REQUIRED
                            if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.rustnova2.ToString()))
                            {
                                // Second-rank base scrolls map to second-rank outputs. For
                                // example, rustnova2 with a large frost ring gives icestrike2 at
                                // tier 3.
                                if (runephasecheck.Contains("-large-"))
                                {
                                    // A large fire ring turns rustnova2 into incinerate2.
                                    if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.incinerate2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.tidalwave2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.whirlwind2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.rockslide2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    // A large lightning ring gives electrocute2.
                                    if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.electrocute2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.icestrike2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.verdantsurge2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    // A large arcane ring gives arcaneexplosion2.
                                    if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.arcaneexplosion2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                }
                            }

                            //TIER3 REQUIRED
                            if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.rustorb2.ToString()))
                            {
                                // rustorb2 follows the rustorb1 mapping with second-rank outputs
                                // at tier 3. For example, a large wind ring gives aeroblast2.
                                if (runephasecheck.Contains("-large-"))
                                {
                                    // A large fire ring gives fireball2.
                                    if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.fireball2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.aquaburst2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.aeroblast2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.stonefist2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    // A large lightning ring gives thunderbolt2.
                                    if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.thunderbolt2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.coldsnap2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.wealdburst2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    // A large arcane ring gives shadowbolt2.
                                    if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.shadowbolt2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                }

                            }

                            //voidpulse1                        TIER3 REQUIRED
                            if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.voidpulse1.ToString()))
                            {
                                // voidpulse1 is a first-rank name but still produces tier-3
                                // outputs. For example, a large earth ring gives earthquake1 and a
                                // large water ring gives torrent1.
                                if (runephasecheck.Contains("-large-"))
                                {
                                    // A large fire ring gives inferno1.
                                    if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.inferno1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.torrent1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.cyclone1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.earthquake1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    // A large lightning ring gives staticshock1.
                                    if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.staticshock1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.frostbite1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.sylvanwrath1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    // A large arcane ring gives arcanesurge1.
                                    if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.arcanesurge1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                }
                            }

                            //resistelements2                     TIER3 REQUIRED
                            if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.resistelements2.ToString()))
                            {

                                // resistelements2 gives the second resistance rank at tier 3. For
                                // example, a large nature ring gives resistnature2.
                                if (runephasecheck.Contains("-large-"))
                                {
                                    // A large fire ring gives resistfire2.
                                    if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.resistfire2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.resistwater2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.resistwind2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.resistearth2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.resistlightning2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.resistfrost2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.resistnature2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    // A large arcane ring gives resistarcane2.
                                    if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.resistarcane2.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                }
                            }

                            //summonobjectweapon2                     TIER3 REQUIRED
                            if (item.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.summonobjectweapon2.ToString()))
                            {

                                // summonobjectweapon2 becomes an element-named ultimate weapon
                                // spell at tier 3. For example, a large earth ring gives
                                // summonobjectultimateweaponearth1.
                                if (runephasecheck.Contains("-large-"))
                                {
                                    // A large fire ring gives summonobjectultimateweaponfire1.
                                    if (runephaseused.Equals(EnumMagicElement.fire.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.summonobjectultimateweaponfire1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.water.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.summonobjectultimateweaponwater1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.wind.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.summonobjectultimateweaponwind1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.earth.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.summonobjectultimateweaponearth1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.lightning.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.summonobjectultimateweaponlightning1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    if (runephaseused.Equals(EnumMagicElement.frost.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.summonobjectultimateweaponfrost1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }


                                    if (runephaseused.Equals(EnumMagicElement.nature.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.summonobjectultimateweaponnature1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        break;
                                    }
                                    // A large arcane ring gives summonobjectultimateweaponarcane1,
                                    // the last option in the whole scan.
                                    if (runephaseused.Equals(EnumMagicElement.arcane.ToString()))
                                    {
                                        storedspelltogive = item.Itemstack;
                                        storeditemiden = ESpellNames.summonobjectultimateweaponarcane1.ToString();
                                        grimoirecheck = true;
                                        itemtier = 3;
                                        // This is the last break. If no branch matched any dropped
                                        // item, the foreach simply ends with grimoirecheck still
                                        // false.
                                        break;
                                    }
                                }
                            }

                            }



                        }

                    }

                    //ALERT NO BOOK RECEIVED
                    if (!grimoirecheck)
                    {
                        // Only a player entity can receive the message, so other callers are
                        // filtered out here.
                        var splr1 = playerIn as EntityPlayer;



                     // A non-player caller gets no message, but the method still runs on. The
                     // final condition then fails because grimoirecheck is false.
                     if (splr1 != null)
                        {
                            // grimoirecheck can only be set after a crystal ring matched. This
                            // "Valid Grimoire" message is therefore also what a player sees when
                            // the ring is incomplete or mixed, or when the ring's size does not
                            // suit the dropped scroll.
                            SendMissingRitualReagentError(worldIn, splr1, "Valid Grimoire", 1);
                        }
                           
                    }



                    // RunCheckForWorldMagicTypeElementalInfusion is evaluated first, on every call
                    // that reaches this point, before the flags are tested. All four conditions
                    // must hold before any block or scroll is consumed.
                    if (RunCheckForWorldMagicTypeElementalInfusion(worldIn, posIn) && runcheck && grimoirecheck && storedspelltogive != null)
                    {
                        //all another for loop of iteration of positions
                        foreach (Vec3i addpos in PatternForRitualOfElementalInfusion["crystals"].Positions)
                        {
                            // Each offset from the class's PatternForRitualOfElementalInfusion
                            // table is added to a copy of posIn. posIn itself stays in place for
                            // the effects and the spawn later.
                            BlockPos getoffsetpos = posIn.AddCopy(addpos.X, addpos.Y, addpos.Z);
                            // The block is read through the world accessor so the consumption
                            // helper receives both the block and its position.
                            Block checkoffsetblock = worldIn.BlockAccessor.GetBlock(getoffsetpos);


                            // Consumption goes through the caching accessor passed in by the
                            // caller. The groups are handled in order: crystals first, then runes,
                            // then mage candles.
                            AttemptBlockConsumption(playerIn, blockaccessorIn, checkoffsetblock, getoffsetpos);
                        }

                        // Rune positions come from the same pattern table under the "runes" key
                        // and are consumed the same way as the crystals.
                        foreach (Vec3i addpos in PatternForRitualOfElementalInfusion["runes"].Positions)
                        {
                            BlockPos getoffsetpos = posIn.AddCopy(addpos.X, addpos.Y, addpos.Z);
                            Block checkoffsetblock = worldIn.BlockAccessor.GetBlock(getoffsetpos);


                            AttemptBlockConsumption(playerIn, blockaccessorIn, checkoffsetblock, getoffsetpos);
                        }

                        // Mage candles are the last group of blocks consumed. This happens before
                        // any scroll is despawned or the output is spawned.
                        foreach (Vec3i addpos in PatternForRitualOfElementalInfusion["magecandles"].Positions)
                        {
                            BlockPos getoffsetpos = posIn.AddCopy(addpos.X, addpos.Y, addpos.Z);
                            Block checkoffsetblock = worldIn.BlockAccessor.GetBlock(getoffsetpos);


                            AttemptBlockConsumption(playerIn, blockaccessorIn, checkoffsetblock, getoffsetpos);
                        }


                        //do the entity iteration at the end
                        if (pumpkins != null)
                        {
                            // Resets the counter so the removal batch starts from zero.
                            checkamount = 0;

                            // calc becomes the number of array entries the removal loop visits.
                            int calc = 0;

                            // Example: with 5 scanned items and a cost of 1, left is 0 and calc is
                            // 5, so every index is visited. With a cost of 2, left would be 1 and
                            // calc 4, and the last array entry would be skipped.
                            int left = pumpkins.Count() % ritualperitemamounttiercost;

                            calc = (pumpkins.Count() - left);

                            // Walks indices from 0 up to calc - 1 of the array gathered before the
                            // scan, in the same order, including drops that are not scrolls.
                            for (var i = 0; i < calc; i++)
                            {
                                // The scan returned a plain array, so Array.GetValue fetches each
                                // entry as object, which is then cast back to Entity.
                                Entity candy = (Entity)pumpkins.GetValue(i);

                                if (candy is EntityItem)
                                {
                                    EntityItem item = (EntityItem)candy;

                                    // Stacks of any size are considered. A scroll stack of size
                                    // 2 or more is reduced by one instead of despawned.
                                    if (item.Itemstack.StackSize >= 1)
                                    {

                                        // Once one batch is complete, the next stack ends the
                                        // loop.
                                        if (originalstacksize >= 1)
                                        {
                                            break;
                                        }



                                        // Consumes one scroll of the stack the scan matched, if
                                        // its code also contains "spellcipher-", code part 1 is
                                        // a known spell whose Tier equals itemtier, and the
                                        // batch is still short of the cost.
                                        if (ReferenceEquals(item.Itemstack, storedspelltogive) && item.Itemstack.Collectible.Code.ToString().Contains("spellcipher-") && DravoLor.FullSpellDictionary.ContainsKey(item.Itemstack.Collectible.FirstCodePart(1)) && DravoLor.FullSpellDictionary[item.Itemstack.Collectible.FirstCodePart(1)].Tier == itemtier && checkamount < ritualperitemamounttiercost)
                                        {
                                            // Adds the single scroll consumed.
                                            checkamount += 1;

                                            // Takes one scroll off the stack; a stack of one
                                            // despawns with the Removed reason. The next test then
                                            // reads the same item again.
                                            ConsumeRitualEntityItem(item, 1);
                                        }



                                        // Runs on the same item right after the consumption above.
                                        // With a cost of 1, checkamount has just become 1, so this
                                        // same item completes the batch.
                                        if (ReferenceEquals(item.Itemstack, storedspelltogive) && item.Itemstack.Collectible.Code.ToString().Contains("spellcipher-") && DravoLor.FullSpellDictionary.ContainsKey(item.Itemstack.Collectible.FirstCodePart(1)) && DravoLor.FullSpellDictionary[item.Itemstack.Collectible.FirstCodePart(1)].Tier == itemtier && checkamount >= ritualperitemamounttiercost)
                                        {


                                            // Trace: the first matching single scroll sets
                                            // checkamount to 1 and is despawned. This line then
                                            // raises originalstacksize to 1 and checkamount
                                            // returns to 0. The next stack hits the break.
                                            originalstacksize++;
                                            // Clearing the count lets a further batch start, but
                                            // the break above stops the loop before another one
                                            // forms.
                                            checkamount = 0;

                                        }


                                    }

                                }

                            }


                        }


                        // Experience is granted only to players. A non-player caller still gets
                        // the effects and the output scroll.
                        if (playerIn != null && playerIn is EntityPlayer)
                        {
                            // The cast is needed because ApplyPlayerMagicExpGain takes an
                            // EntityPlayer.
                            EntityPlayer player = ((EntityPlayer)playerIn);


                            // exptierIn is used only here and is passed straight to
                            // ApplyPlayerMagicExpGain.
                            ApplyPlayerMagicExpGain(player, exptierIn);
                        }


                        // Plays the transmutation particle effect at the altar with the value 2f.
                        RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        // posIn.Add(0, 0, 0) adds nothing, so this second effect is also placed at
                        // the altar. The world here is taken from playerIn rather than from
                        // worldIn.
                        RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());
                        

                        //thunder sound
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);




                        // Example: a small fire ring with temporaltouch1 gives
                        // "dravolor:spellcipher-firetouch1". Exactly one output item is
                        // always created, whatever the size of the consumed stack.
                        ItemStack cipherStack = new ItemStack(worldIn.GetItem(new AssetLocation("dravolor:spellcipher-" + storeditemiden)), 1);
                        // The output takes a copy of the Attributes of the dropped scroll chosen
                        // by the scan. Whatever that stack carried in its attribute tree is copied
                        // onto the infused scroll.
                        cipherStack.Attributes = storedspelltogive.Attributes.Clone();
                        // The new scroll appears at the altar's X and Z center, 0.75 blocks above
                        // its base, with no initial velocity.
                        worldIn.SpawnItemEntity(cipherStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));

                    }

                }

            }







        }



    }
}
