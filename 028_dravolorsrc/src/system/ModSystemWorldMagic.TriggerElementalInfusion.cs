/*
 * Runs a server-side crafting ritual that turns one dropped spell cipher into an element-specific
 * cipher. It first reads eight block slots in a ring two blocks around the given position. If
 * every slot holds a BlockElementalCrystalRM whose code path contains the same element name, it
 * records that element and the full code path of one reference crystal. It then scans dropped
 * items near the centre, and the first item whose spell name, crystal element and crystal size
 * form a recipe sets the result spell, the tier to consume and the stack to copy from. When that
 * search succeeds and RunCheckForWorldMagicTypeElementalInfusion agrees, it clears powered item
 * acceptors in the surrounding 5x5 layer, removes one cipher from the matched stack, gives
 * experience to a player caster, plays effects and spawns the new cipher. Each stage reads only
 * the locals written by the stage before it, so the ring checks must run before the item scan, and
 * the scan before the consume step.
 */
using dravolor.src.common.block.crystal;
using dravolor.src.common.blockentity;
using dravolor.src.system.enums.spells;
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.system.enums;

namespace dravolor.src.system
{
    //MAIN SYSTEM
    public partial class ModSystemWorldMagic : ModSystem
    {
        /// <summary>
        /// === Core Spell Trigger ===
        /// </summary>
        public void TriggerWorldMagicGrimoireElementalInfusion(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn)
        {
            // Holds the spell-name suffix of the infused cipher. It is only read once a recipe has
            // matched, and a match always sets it.
            string spellresult = null;
            // Set to true only when all eight crystals share one element.
            bool correctmodifier = false;
            // Set to true only when a dropped cipher has a recipe for the crystal element and
            // crystal size.
            bool correctmainingredient = false;
            // Running count of matching ciphers taken towards one infusion. It is reset after each
            // completed infusion.
            int mainingredientnumbercounter = 0;
            // Number of completed infusions. The consume loop stops once this reaches 1, so each
            // ritual removes at most one cipher.
            int outingredientcounter = 0;
            // Number of ciphers one infusion needs. At 1, the remainder trimming in the consume
            // loop is always 0 and every nearby entity is scanned.
            int mainingredientnumber = 1;
            // Replaced by the crystal's element code part when the ring matches. The default only
            // stands when no element matched, and then no recipe runs.
            string effectparticle = "fire";
            // Full code path of the reference crystal. The size checks below search it for
            // "-small-" or "-large-". It stays empty when no ring matched, so no size check can
            // pass.
            string newrecipetype = "";
            // The cipher tier the consume step must match. Each recipe branch sets it to the tier
            // of the cipher that recipe accepts.
            int castinglevelcap = 1;

            // Server side only
            if (worldIn.Api.Side == EnumAppSide.Server)
            {
                // A null position skips the whole ritual without doing anything.
                if (posIn != null)
                {


                    // Together with the corner on the next line, this spans the 5x5 square centred
                    // on the ritual spot. WalkBlocks below scans that square for powered item
                    // acceptors.
                    BlockPos topleftblock = posIn.AddCopy(-2, 0, -2);  //Center - Top - Left block
                    // Worked example: with the ritual centre at (100, 64, 100) the two corners are
                    // (98, 64, 98) and (102, 64, 102). Both keep the centre's Y, so the walk
                    // covers one layer of 25 positions and never looks above or below it.
                    BlockPos bottomtrightblock = posIn.AddCopy(2, 0, 2); //Center - Bottom - Right block
                    // The eight crystal slots form a ring two blocks out. Each sits one step off
                    // an axis, at (±1, ±2) or (±2, ±1). The centre and the diagonal corners are
                    // not checked. All slots share the centre's Y, so the crystals must be level
                    // with it.
                    BlockPos topupmidblock = posIn.AddCopy(1, 0, 2); //Top up mid block
                    // The (+2, +1) slot pairs with the (+1, +2) slot on the line above. Together
                    // they flank the diagonal corner (+2, +2), which is never read. With the
                    // centre at (100, 64, 100) this slot is (102, 64, 101).
                    BlockPos topuprightblock = posIn.AddCopy(2, 0, 1); //Top up right block
                    // This is the top-mid slot mirrored across the X axis, so only the Z offset
                    // changes sign. A centre at (100, 64, 100) gives (101, 64, 98).
                    BlockPos bottomdownmidblock = posIn.AddCopy(1, 0, -2); //Bottom down mid block
                    // Together with the slot above, this one flanks the (+2, -2) corner. Every
                    // slot has one offset of size 1 and one of size 2, so the ring looks the same
                    // when mirrored along either axis.
                    BlockPos bottomdownrightblock = posIn.AddCopy(2, 0, -1); //Bottom down right block
                    // The left-hand slots repeat the right-hand ones with the X offset negated, so
                    // a centre at (100, 64, 100) puts this slot at (99, 64, 102).
                    BlockPos topleftmidblock = posIn.AddCopy(-1, 0, 2); //Top left mid block 
                    // Flanks the (-2, +2) corner. The ring checks read nothing in the inner 3x3
                    // around the centre, so blocks placed there do not affect the element test.
                    BlockPos topleftleftblock = posIn.AddCopy(-2, 0, 1); //Top left left block
                    // Example: a centre at (100, 64, 100) gives (99, 64, 98) for this slot.
                    BlockPos bottomleftmidblock = posIn.AddCopy(-1, 0, -2); //Bottom left mid block
                    // This is the last of the eight slots and flanks the (-2, -2) corner. Every
                    // slot is an offset from posIn, so moving the ritual spot moves the whole ring
                    // with it.
                    BlockPos bottomleftleftblock = posIn.AddCopy(-2, 0, -1); //Bottom left left block

                    //Set data to neighboring blocks
                    Block topupmidblockdata = worldIn.BlockAccessor.GetBlock(new BlockPos(topupmidblock.X, topupmidblock.Y, topupmidblock.Z));
                    // Reads go through the world's own block accessor, not the caching accessor
                    // passed in. That accessor is only used for the later walk.
                    Block topuprightblockdata = worldIn.BlockAccessor.GetBlock(new BlockPos(topuprightblock.X, topuprightblock.Y, topuprightblock.Z));
                    // These eight Block values are read once and shared by all eight element
                    // checks below, so every check sees the same snapshot of the ring.
                    Block bottomdownmidblockdata = worldIn.BlockAccessor.GetBlock(new BlockPos(bottomdownmidblock.X, bottomdownmidblock.Y, bottomdownmidblock.Z));
                    // The order of these reads does not matter, because every element check tests
                    // all eight results again under its own conditions.
                    Block bottomdownrightblockdata = worldIn.BlockAccessor.GetBlock(new BlockPos(bottomdownrightblock.X, bottomdownrightblock.Y, bottomdownrightblock.Z));
                    // Whatever block stands here, an element check passes only if it is a
                    // BlockElementalCrystalRM. Any other block in any slot therefore stops the
                    // ritual at the element stage.
                    Block topleftmidblockdata = worldIn.BlockAccessor.GetBlock(new BlockPos(topleftmidblock.X, topleftmidblock.Y, topleftmidblock.Z));
                    // Each read builds a new BlockPos from the slot's coordinates, so the slot
                    // variables are not changed. The square corners and the slots are still intact
                    // for later use.
                    Block topleftleftblockdata = worldIn.BlockAccessor.GetBlock(new BlockPos(topleftleftblock.X, topleftleftblock.Y, topleftleftblock.Z));
                    // Each element check tests this slot against its own element string. A ring of
                    // mixed elements passes none of the checks, and correctmodifier stays false.
                    Block bottomleftmidblockdata = worldIn.BlockAccessor.GetBlock(new BlockPos(bottomleftmidblock.X, bottomleftmidblock.Y, bottomleftmidblock.Z));
                    Block bottomleftleftblockdata = worldIn.BlockAccessor.GetBlock(new BlockPos(bottomleftleftblock.X, bottomleftleftblock.Y, bottomleftleftblock.Z));

                    //Element Spell Recipes

                    //Fire
                    if (topleftmidblockdata is BlockElementalCrystalRM && topleftmidblockdata.Code.Path.Contains(EnumMagicElement.fire.ToString()) && topuprightblockdata is BlockElementalCrystalRM && topuprightblockdata.Code.Path.Contains(EnumMagicElement.fire.ToString()) && bottomleftmidblockdata is BlockElementalCrystalRM && bottomleftmidblockdata.Code.Path.Contains(EnumMagicElement.fire.ToString()) && bottomleftleftblockdata is BlockElementalCrystalRM && bottomleftleftblockdata.Code.Path.Contains(EnumMagicElement.fire.ToString()) && bottomdownrightblockdata is BlockElementalCrystalRM && bottomdownrightblockdata.Code.Path.Contains(EnumMagicElement.fire.ToString()) && bottomdownmidblockdata is BlockElementalCrystalRM && bottomdownmidblockdata.Code.Path.Contains(EnumMagicElement.fire.ToString()) && topleftleftblockdata is BlockElementalCrystalRM && topleftleftblockdata.Code.Path.Contains(EnumMagicElement.fire.ToString()) && topupmidblockdata is BlockElementalCrystalRM && topupmidblockdata.Code.Path.Contains(EnumMagicElement.fire.ToString()))
                    {
                        // Code part 1 of the top-up-mid crystal is taken as the element name. The
                        // recipe branches compare it against EnumMagicElement names, so that code
                        // part has to be exactly the element text.
                        effectparticle = topupmidblockdata.FirstCodePart(1);
                        // The whole path is kept so the recipe branches can read the crystal size
                        // from it.
                        newrecipetype = topupmidblockdata.Code.Path;
                        // All three assignments happen together in every element branch. So
                        // whenever correctmodifier is true, effectparticle and newrecipetype both
                        // come from the same reference crystal.
                        correctmodifier = true;
                    }
                    //Water
                    if (topleftmidblockdata is BlockElementalCrystalRM && topleftmidblockdata.Code.Path.Contains(EnumMagicElement.water.ToString()) && topuprightblockdata is BlockElementalCrystalRM && topuprightblockdata.Code.Path.Contains(EnumMagicElement.water.ToString()) && bottomleftmidblockdata is BlockElementalCrystalRM && bottomleftmidblockdata.Code.Path.Contains(EnumMagicElement.water.ToString()) && bottomleftleftblockdata is BlockElementalCrystalRM && bottomleftleftblockdata.Code.Path.Contains(EnumMagicElement.water.ToString()) && bottomdownrightblockdata is BlockElementalCrystalRM && bottomdownrightblockdata.Code.Path.Contains(EnumMagicElement.water.ToString()) && bottomdownmidblockdata is BlockElementalCrystalRM && bottomdownmidblockdata.Code.Path.Contains(EnumMagicElement.water.ToString()) && topleftleftblockdata is BlockElementalCrystalRM && topleftleftblockdata.Code.Path.Contains(EnumMagicElement.water.ToString()) && topupmidblockdata is BlockElementalCrystalRM && topupmidblockdata.Code.Path.Contains(EnumMagicElement.water.ToString()))
                    {
                        // The element checks are separate if statements, not an else-if chain.
                        // When more than one check passes, each later branch overwrites the values
                        // the earlier one wrote.
                        effectparticle = topupmidblockdata.FirstCodePart(1);
                        // Only the path of the top-up-mid crystal is stored, so only that
                        // crystal's size decides between the small and large recipes. The other
                        // seven crystals only need the element text in their paths, whatever their
                        // size.
                        newrecipetype = topupmidblockdata.Code.Path;
                        // A ring match alone produces nothing. correctmodifier is only one of the
                        // conditions in the final run check, and a recipe match from the item scan
                        // is still required.
                        correctmodifier = true;
                    }
                    //Wind
                    if (topleftmidblockdata is BlockElementalCrystalRM && topleftmidblockdata.Code.Path.Contains(EnumMagicElement.wind.ToString()) && topuprightblockdata is BlockElementalCrystalRM && topuprightblockdata.Code.Path.Contains(EnumMagicElement.wind.ToString()) && bottomleftmidblockdata is BlockElementalCrystalRM && bottomleftmidblockdata.Code.Path.Contains(EnumMagicElement.wind.ToString()) && bottomleftleftblockdata is BlockElementalCrystalRM && bottomleftleftblockdata.Code.Path.Contains(EnumMagicElement.wind.ToString()) && bottomdownrightblockdata is BlockElementalCrystalRM && bottomdownrightblockdata.Code.Path.Contains(EnumMagicElement.wind.ToString()) && bottomdownmidblockdata is BlockElementalCrystalRM && bottomdownmidblockdata.Code.Path.Contains(EnumMagicElement.wind.ToString()) && topleftleftblockdata is BlockElementalCrystalRM && topleftleftblockdata.Code.Path.Contains(EnumMagicElement.wind.ToString()) && topupmidblockdata is BlockElementalCrystalRM && topupmidblockdata.Code.Path.Contains(EnumMagicElement.wind.ToString()))
                    {
                        // Contains matches a substring anywhere in the path. A path holding two
                        // element names therefore passes both checks, and the check that comes
                        // later in this order wins.
                        effectparticle = topupmidblockdata.FirstCodePart(1);
                        newrecipetype = topupmidblockdata.Code.Path;
                        correctmodifier = true;
                    }
                    //Earth
                    if (topleftmidblockdata is BlockElementalCrystalRM && topleftmidblockdata.Code.Path.Contains(EnumMagicElement.earth.ToString()) && topuprightblockdata is BlockElementalCrystalRM && topuprightblockdata.Code.Path.Contains(EnumMagicElement.earth.ToString()) && bottomleftmidblockdata is BlockElementalCrystalRM && bottomleftmidblockdata.Code.Path.Contains(EnumMagicElement.earth.ToString()) && bottomleftleftblockdata is BlockElementalCrystalRM && bottomleftleftblockdata.Code.Path.Contains(EnumMagicElement.earth.ToString()) && bottomdownrightblockdata is BlockElementalCrystalRM && bottomdownrightblockdata.Code.Path.Contains(EnumMagicElement.earth.ToString()) && bottomdownmidblockdata is BlockElementalCrystalRM && bottomdownmidblockdata.Code.Path.Contains(EnumMagicElement.earth.ToString()) && topleftleftblockdata is BlockElementalCrystalRM && topleftleftblockdata.Code.Path.Contains(EnumMagicElement.earth.ToString()) && topupmidblockdata is BlockElementalCrystalRM && topupmidblockdata.Code.Path.Contains(EnumMagicElement.earth.ToString()))
                    {
                        // If code part 1 of the reference crystal is not exactly an element name,
                        // correctmodifier still becomes true. But effectparticle then matches no
                        // recipe arm, so correctmainingredient stays false and nothing is
                        // produced.
                        effectparticle = topupmidblockdata.FirstCodePart(1);
                        newrecipetype = topupmidblockdata.Code.Path;
                        correctmodifier = true;
                    }
                    //Lightning
                    if (topleftmidblockdata is BlockElementalCrystalRM && topleftmidblockdata.Code.Path.Contains(EnumMagicElement.lightning.ToString()) && topuprightblockdata is BlockElementalCrystalRM && topuprightblockdata.Code.Path.Contains(EnumMagicElement.lightning.ToString()) && bottomleftmidblockdata is BlockElementalCrystalRM && bottomleftmidblockdata.Code.Path.Contains(EnumMagicElement.lightning.ToString()) && bottomleftleftblockdata is BlockElementalCrystalRM && bottomleftleftblockdata.Code.Path.Contains(EnumMagicElement.lightning.ToString()) && bottomdownrightblockdata is BlockElementalCrystalRM && bottomdownrightblockdata.Code.Path.Contains(EnumMagicElement.lightning.ToString()) && bottomdownmidblockdata is BlockElementalCrystalRM && bottomdownmidblockdata.Code.Path.Contains(EnumMagicElement.lightning.ToString()) && topleftleftblockdata is BlockElementalCrystalRM && topleftleftblockdata.Code.Path.Contains(EnumMagicElement.lightning.ToString()) && topupmidblockdata is BlockElementalCrystalRM && topupmidblockdata.Code.Path.Contains(EnumMagicElement.lightning.ToString()))
                    {
                        // Example: if code part 1 reads "lightning" and the path contains
                        // "-large-", the tier-2 and tier-3 lightning recipes can be reached, but
                        // the small-crystal recipe cannot.
                        effectparticle = topupmidblockdata.FirstCodePart(1);
                        newrecipetype = topupmidblockdata.Code.Path;
                        correctmodifier = true;
                    }
                    //Frost
                    if (topleftmidblockdata is BlockElementalCrystalRM && topleftmidblockdata.Code.Path.Contains(EnumMagicElement.frost.ToString()) && topuprightblockdata is BlockElementalCrystalRM && topuprightblockdata.Code.Path.Contains(EnumMagicElement.frost.ToString()) && bottomleftmidblockdata is BlockElementalCrystalRM && bottomleftmidblockdata.Code.Path.Contains(EnumMagicElement.frost.ToString()) && bottomleftleftblockdata is BlockElementalCrystalRM && bottomleftleftblockdata.Code.Path.Contains(EnumMagicElement.frost.ToString()) && bottomdownrightblockdata is BlockElementalCrystalRM && bottomdownrightblockdata.Code.Path.Contains(EnumMagicElement.frost.ToString()) && bottomdownmidblockdata is BlockElementalCrystalRM && bottomdownmidblockdata.Code.Path.Contains(EnumMagicElement.frost.ToString()) && topleftleftblockdata is BlockElementalCrystalRM && topleftleftblockdata.Code.Path.Contains(EnumMagicElement.frost.ToString()) && topupmidblockdata is BlockElementalCrystalRM && topupmidblockdata.Code.Path.Contains(EnumMagicElement.frost.ToString()))
                    {
                        effectparticle = topupmidblockdata.FirstCodePart(1);
                        newrecipetype = topupmidblockdata.Code.Path;
                        correctmodifier = true;
                    }
                    //Nature
                    if (topleftmidblockdata is BlockElementalCrystalRM && topleftmidblockdata.Code.Path.Contains(EnumMagicElement.nature.ToString()) && topuprightblockdata is BlockElementalCrystalRM && topuprightblockdata.Code.Path.Contains(EnumMagicElement.nature.ToString()) && bottomleftmidblockdata is BlockElementalCrystalRM && bottomleftmidblockdata.Code.Path.Contains(EnumMagicElement.nature.ToString()) && bottomleftleftblockdata is BlockElementalCrystalRM && bottomleftleftblockdata.Code.Path.Contains(EnumMagicElement.nature.ToString()) && bottomdownrightblockdata is BlockElementalCrystalRM && bottomdownrightblockdata.Code.Path.Contains(EnumMagicElement.nature.ToString()) && bottomdownmidblockdata is BlockElementalCrystalRM && bottomdownmidblockdata.Code.Path.Contains(EnumMagicElement.nature.ToString()) && topleftleftblockdata is BlockElementalCrystalRM && topleftleftblockdata.Code.Path.Contains(EnumMagicElement.nature.ToString()) && topupmidblockdata is BlockElementalCrystalRM && topupmidblockdata.Code.Path.Contains(EnumMagicElement.nature.ToString()))
                    {
                        // No branch sets correctmodifier back to false, so once any element check
                        // passes it stays true for the rest of the call.
                        effectparticle = topupmidblockdata.FirstCodePart(1);
                        newrecipetype = topupmidblockdata.Code.Path;
                        correctmodifier = true;
                    }
                    //Arcane
                    if (topleftmidblockdata is BlockElementalCrystalRM && topleftmidblockdata.Code.Path.Contains(EnumMagicElement.arcane.ToString()) && topuprightblockdata is BlockElementalCrystalRM && topuprightblockdata.Code.Path.Contains(EnumMagicElement.arcane.ToString()) && bottomleftmidblockdata is BlockElementalCrystalRM && bottomleftmidblockdata.Code.Path.Contains(EnumMagicElement.arcane.ToString()) && bottomleftleftblockdata is BlockElementalCrystalRM && bottomleftleftblockdata.Code.Path.Contains(EnumMagicElement.arcane.ToString()) && bottomdownrightblockdata is BlockElementalCrystalRM && bottomdownrightblockdata.Code.Path.Contains(EnumMagicElement.arcane.ToString()) && bottomdownmidblockdata is BlockElementalCrystalRM && bottomdownmidblockdata.Code.Path.Contains(EnumMagicElement.arcane.ToString()) && topleftleftblockdata is BlockElementalCrystalRM && topleftleftblockdata.Code.Path.Contains(EnumMagicElement.arcane.ToString()) && topupmidblockdata is BlockElementalCrystalRM && topupmidblockdata.Code.Path.Contains(EnumMagicElement.arcane.ToString()))
                    {
                        // Arcane is tested last. Whenever its check passes together with another
                        // element's check, the arcane values are the ones that reach the recipe
                        // search.
                        effectparticle = topupmidblockdata.FirstCodePart(1);
                        newrecipetype = topupmidblockdata.Code.Path;
                        correctmodifier = true;
                    }

                    //End Element Spell Recipe

                    //Get items to infuse
                    ItemStack outitemstack = new ItemStack();
                    // Item entities are collected within 2 blocks horizontally and 2 vertically of
                    // the block centre. The consume step reuses this same array, so items that
                    // arrive later in the ritual are ignored.
                    Entity[] entitiesaround = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 2f, 2f);
                    // An empty array skips this loop and leaves correctmainingredient false. The
                    // run check below then fails, and nothing is consumed or spawned.
                    foreach (Entity entity in entitiesaround)
                    {
                        // Only dropped items take part in the ritual. Other entities in range are
                        // skipped.
                        if (entity is EntityItem)
                        {
                            // The is test on the line above ensures this cast succeeds.
                            EntityItem entitycastedrelic = (EntityItem)entity;

                            #region Modifier spell
                            // The last code part of the dropped item is treated as a spell name.
                            // Items whose last part is not in FullSpellDictionary are ignored.
                            if (DravoLor.FullSpellDictionary.ContainsKey(entitycastedrelic.Itemstack.Collectible.LastCodePart(0)))
                            {

                                #region T1 spells to modifier recipes
                                // Tier-1 recipe: a temporaltouch1 cipher combined with small
                                // crystals gives the matching element's touch1 spell. A large ring
                                // does not accept this cipher.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.temporaltouch1.ToString()))
                                {
                                    // "-small-" has to appear with both dashes in the crystal
                                    // path. A bare "small" elsewhere in the path does not count.
                                    if (newrecipetype.Contains("-small-"))
                                    {
                                        // Each arm compares effectparticle with an enum name by
                                        // exact, case-sensitive string equality, so at most one
                                        // arm of this else-if chain can run for a given element.
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            // The matched stack is kept so its attributes can be
                                            // copied onto the result later.
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a fire ring of small crystals and a dropped
                                            // temporaltouch1 cipher give spellresult "firetouch1".
                                            // That later becomes the item code
                                            // dravolor:spellcipher-firetouch1.
                                            spellresult = ESpellNames.firetouch1.ToString();
                                            // correctmainingredient is set only in an arm that
                                            // also sets outitemstack, spellresult and
                                            // castinglevelcap. When the run check sees it true,
                                            // all three have been filled from the same recipe.
                                            correctmainingredient = true;
                                            // The consume step compares this value with the input
                                            // cipher's Tier in FullSpellDictionary. It is not the
                                            // tier of the spell being produced.
                                            castinglevelcap = 1;
                                            // Break leaves the foreach, not just this if. The
                                            // first dropped item with a recipe decides the result,
                                            // and any later items are not looked at.
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            // outitemstack now refers to this entity's own stack,
                                            // not to a copy. The consume step later finds the same
                                            // entity again by comparing references.
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.watertouch1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 1;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.windtouch1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 1;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.earthtouch1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 1;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            // The remaining arms of the tier-1 group follow the
                                            // same pattern. Only the spell name changes, while the
                                            // tier of 1 and the break stay the same.
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.lightningtouch1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 1;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.frosttouch1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 1;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.naturetouch1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 1;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            // Arcane is the last arm. If effectparticle matches
                                            // none of the eight names, no arm runs and no break is
                                            // hit. The other recipe tests then run for this item,
                                            // and the loop moves on to the next entity.
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.arcanetouch1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 1;
                                            break;
                                        }

                                    }
                                }
                                #endregion
                                #region T2 spells to modifier recipes
                                // Tier-2 recipes from here on need large crystals, and each sets
                                // the consume tier to 2.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.temporaltouch2.ToString()))
                                {
                                    // A small ring with a temporaltouch2 cipher fails here, just
                                    // as a large ring with temporaltouch1 fails the small check
                                    // above. The cipher rank and the crystal size therefore have
                                    // to agree.
                                    if (newrecipetype.Contains("-large-"))
                                    {
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            // Example: a large fire ring and a temporaltouch2
                                            // cipher give firetouch2. The consume step then needs
                                            // that cipher's dictionary Tier to be 2.
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.firetouch2.ToString();
                                            correctmainingredient = true;
                                            // Every branch in the tier-2 groups writes 2 here.
                                            // This is the only value the consume step compares the
                                            // cipher's dictionary tier against.
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.watertouch2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.windtouch2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.earthtouch2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.lightningtouch2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.frosttouch2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.naturetouch2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.arcanetouch2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                    }
                                }
                                #endregion

                                #region T2 spells to modifier recipes
                                // A rustnova1 cipher becomes that element's area spell. The
                                // element-to-spell mapping is kept only in these branches.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.rustnova1.ToString()))
                                {
                                    // The rustnova1 recipes accept only a large ring. A small ring
                                    // with this cipher leaves correctmainingredient false, and the
                                    // loop continues with the next item.
                                    if (newrecipetype.Contains("-large-"))
                                    {
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large fire ring with a rustnova1 cipher
                                            // yields incinerate1 at consume tier 2. The same
                                            // cipher over a large water ring yields tidalwave1.
                                            spellresult = ESpellNames.incinerate1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.tidalwave1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.whirlwind1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large earth ring with rustnova1 gives
                                            // rockslide1, spawned as
                                            // dravolor:spellcipher-rockslide1.
                                            spellresult = ESpellNames.rockslide1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.electrocute1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.icestrike1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.verdantsurge1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.arcaneexplosion1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                    }
                                }
                                // A rustorb1 cipher becomes that element's projectile-style spell
                                // at tier 2.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.rustorb1.ToString()))
                                {
                                    // As with rustnova1, only a large ring is accepted here. The
                                    // ring element alone then picks which orb spell replaces the
                                    // cipher.
                                    if (newrecipetype.Contains("-large-"))
                                    {
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large fire ring plus rustorb1 gives
                                            // fireball1, while a large arcane ring gives
                                            // shadowbolt1 a few arms further down.
                                            spellresult = ESpellNames.fireball1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.aquaburst1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.aeroblast1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large earth ring with rustorb1 sets
                                            // spellresult to stonefist1 and castinglevelcap to 2.
                                            spellresult = ESpellNames.stonefist1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.thunderbolt1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.coldsnap1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.wealdburst1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.shadowbolt1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                    }
                                }
                                // A resistelements1 cipher becomes the single-element resistance
                                // spell for the crystal element.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.resistelements1.ToString()))
                                {
                                    // This group turns the general resistance cipher into a single
                                    // element's resistance. The element comes only from the ring,
                                    // never from the cipher.
                                    if (newrecipetype.Contains("-large-"))
                                    {
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large fire ring plus resistelements1
                                            // gives resistfire1, spawned as
                                            // dravolor:spellcipher-resistfire1.
                                            spellresult = ESpellNames.resistfire1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistwater1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistwind1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistearth1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistlightning1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistfrost1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistnature1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistarcane1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                    }
                                }
                                // A summonobjectweapon1 cipher becomes the elemental weapon summon
                                // for the crystal element.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.summonobjectweapon1.ToString()))
                                {
                                    // The element word in each result name here follows the ring
                                    // element. For example, a frost ring gives
                                    // summonobjectweaponfrost1.
                                    if (newrecipetype.Contains("-large-"))
                                    {
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectweaponfire1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectweaponwater1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectweaponwind1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectweaponearth1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large lightning ring with
                                            // summonobjectweapon1 gives
                                            // summonobjectweaponlightning1 at consume tier 2.
                                            spellresult = ESpellNames.summonobjectweaponlightning1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectweaponfrost1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectweaponnature1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectweaponarcane1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 2;
                                            break;
                                        }
                                    }
                                }
                                #endregion

                                #region T3 spells to modifier recipes
                                // Tier-3 recipes also use large crystals. Small and large is the
                                // only size distinction, so tiers 2 and 3 share the same ring and
                                // differ only by the input cipher.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.temporaltouch3.ToString()))
                                {
                                    // This is the same cipher family as the tier-1 and tier-2
                                    // temporaltouch recipes, but at rank 3. The ring is still
                                    // large, and castinglevelcap rises to 3.
                                    if (newrecipetype.Contains("-large-"))
                                    {
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large fire ring plus temporaltouch3 gives
                                            // firetouch3 with a consume tier of 3.
                                            spellresult = ESpellNames.firetouch3.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.watertouch3.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.windtouch3.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.earthtouch3.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.lightningtouch3.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.frosttouch3.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.naturetouch3.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.arcanetouch3.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                    }
                                }
                                // A rustnova2 cipher gives the second rank of the area spells, at
                                // tier 3.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.rustnova2.ToString()))
                                {
                                    // This is rank 2 of the nova cipher. Over a large ring it
                                    // yields the rank-2 form of the same area spell that rank 1
                                    // yields.
                                    if (newrecipetype.Contains("-large-"))
                                    {
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: incinerate1 comes from rustnova1 at tier 2,
                                            // and incinerate2 comes from rustnova2 at tier 3, both
                                            // over a large fire ring.
                                            spellresult = ESpellNames.incinerate2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.tidalwave2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large wind ring with rustnova2 gives
                                            // whirlwind2, and the consume step then needs a tier-3
                                            // cipher.
                                            spellresult = ESpellNames.whirlwind2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.rockslide2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.electrocute2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.icestrike2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.verdantsurge2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.arcaneexplosion2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                    }
                                }
                                // A rustorb2 cipher gives the second rank of the orb spells, at
                                // tier 3.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.rustorb2.ToString()))
                                {
                                    // This is rank 2 of the orb cipher. Each element maps to its
                                    // rank-2 orb spell with consume tier 3.
                                    if (newrecipetype.Contains("-large-"))
                                    {
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.fireball2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.aquaburst2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.aeroblast2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.stonefist2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large lightning ring with rustorb2 gives
                                            // thunderbolt2.
                                            spellresult = ESpellNames.thunderbolt2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.coldsnap2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.wealdburst2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.shadowbolt2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                    }
                                }
                                // A voidpulse1 cipher becomes each element's tier-3 spell.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.voidpulse1.ToString()))
                                {
                                    // The voidpulse1 branches give one spell per element, and all
                                    // of them use consume tier 3.
                                    if (newrecipetype.Contains("-large-"))
                                    {
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large fire ring plus voidpulse1 gives
                                            // inferno1, and a large earth ring gives earthquake1.
                                            spellresult = ESpellNames.inferno1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.torrent1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.cyclone1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.earthquake1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.staticshock1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large frost ring with voidpulse1 sets
                                            // spellresult to frostbite1.
                                            spellresult = ESpellNames.frostbite1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.sylvanwrath1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.arcanesurge1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                    }
                                }
                                // A resistelements2 cipher gives the second-rank single-element
                                // resistances.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.resistelements2.ToString()))
                                {
                                    // This is rank 2 of the resistance cipher. Each element arm
                                    // pairs the same element word with the suffix 2.
                                    if (newrecipetype.Contains("-large-"))
                                    {
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistfire2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistwater2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistwind2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistearth2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistlightning2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistfrost2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistnature2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.resistarcane2.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                    }
                                }
                                // A summonobjectweapon2 cipher maps to the ultimate weapon
                                // summons. These are numbered 1 even though the input is rank 2.
                                if (entitycastedrelic.Itemstack.Collectible.LastCodePart(0).Equals(ESpellNames.summonobjectweapon2.ToString()))
                                {
                                    // Like the other tier-3 recipes, this one needs the large
                                    // ring, and every arm below sets the consume tier to 3.
                                    if (newrecipetype.Contains("-large-"))
                                    {
                                        if (effectparticle.Equals(EnumMagicElement.fire.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large fire ring plus summonobjectweapon2
                                            // gives spellresult summonobjectultimateweaponfire1.
                                            // The spawned item code is then
                                            // dravolor:spellcipher-summonobjectultimateweaponfire1.
                                            spellresult = ESpellNames.summonobjectultimateweaponfire1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            // Like every break in the search, this one leaves the
                                            // foreach directly. It also skips any recipe tests
                                            // that remain for this item.
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.water.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectultimateweaponwater1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.wind.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectultimateweaponwind1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.earth.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectultimateweaponearth1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.lightning.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectultimateweaponlightning1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.frost.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectultimateweaponfrost1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.nature.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            // Example: a large nature ring with
                                            // summonobjectweapon2 gives
                                            // summonobjectultimateweaponnature1.
                                            spellresult = ESpellNames.summonobjectultimateweaponnature1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            break;
                                        }
                                        else if (effectparticle.Equals(EnumMagicElement.arcane.ToString()))
                                        {
                                            outitemstack = entitycastedrelic.Itemstack;
                                            spellresult = ESpellNames.summonobjectultimateweaponarcane1.ToString();
                                            correctmainingredient = true;
                                            castinglevelcap = 3;
                                            // No recipe group follows this one. An item with a
                                            // known spell name but no matching recipe is passed
                                            // over, and the loop goes on to the next entity.
                                            break;
                                        }
                                    }
                                }
                                #endregion


                            }
                            #endregion

                        }
                    }

                    //Correct recipe, run it
                    if (RunCheckForWorldMagicTypeElementalInfusion(worldIn, posIn) && correctmodifier && correctmainingredient && outitemstack != null)
                    {

                        // The caching accessor must be begun before WalkBlocks so it reads current
                        // chunk data.
                        blockaccessorIn.Begin();
                        // Scans the full 5x5x1 square, centre included. Only powered item
                        // acceptors here are reset. Unpowered ones and other blocks are left as
                        // they are.
                        blockaccessorIn.WalkBlocks(topleftblock, bottomtrightblock, delegate (Block block, int X, int Y, int Z)
                        {
                            // X, Y and Z come from the walk callback, so newPos is the position
                            // being visited. A new BlockPos is built for each visit.
                            BlockPos newPos = new BlockPos(X, Y, Z);
                            // This holds only when the block entity's block implements
                            // IBlockItemAcceptor. Positions without a block entity give null and
                            // are skipped.
                            bool willTick = blockaccessorIn.GetBlockEntity(newPos)?.Block is IBlockItemAcceptor;

                            // Only positions whose block entity's block is an item acceptor go on
                            // to the power test. Every other position in the square is skipped
                            // here.
                            if (willTick)
                            {
                                // An acceptor for which this call returns false is left exactly as
                                // it was.
                                if (blockaccessorIn.IsBlockIndirectlyPowered(newPos))
                                {
                                    // The as-cast result is null-checked next, so a block entity
                                    // without this behaviour changes nothing.
                                    BEBehaviorItemAcceptor blockEnt = (BEBehaviorItemAcceptor)blockaccessorIn.GetBlockEntity(newPos)?.GetBehavior(typeof(BEBehaviorItemAcceptor));
                                    // An acceptor that already has no builditem is skipped. It is
                                    // not marked dirty, and its block state is not changed.
                                    if (blockEnt is not null && blockEnt.builditem is not null)
                                    {
                                        //Remove block that received power
                                        blockEnt.builditem = null;
                                        // Both the item and its collectible are cleared together
                                        // so the acceptor does not keep a stale half.
                                        // MarkDirty(true) pushes the change to clients and redraws
                                        // it.
                                        blockEnt.builditemcollectible = null;
                                        blockEnt.Blockentity.MarkDirty(true);
                                        //Remove block powering block
                                        block.SetBlockState(blockaccessorIn, newPos, "active", false);
                                    }
                                }
                            }
                        }, false);

                        //Consume the spell cipher of the matching tier
                        if (entitiesaround != null)
                        {
                            // This is reset here because the detection loop never wrote to it. The
                            // count starts clean for each ritual.
                            mainingredientnumbercounter = 0;
                            // The array length is rounded down to a multiple of the cipher count.
                            // Example: with 7 entities and 1 cipher needed, 7 % 1 = 0, so all 7
                            // are scanned. With 2 needed, the 7th entity would be skipped.
                            int entityremainder = entitiesaround.Count() % mainingredientnumber;
                            // Count() is the LINQ count of the array and equals its Length, so
                            // entitycount is the Length minus the remainder.
                            int entitycount = entitiesaround.Count() - entityremainder;
                            // The indices run from 0 up to entitycount - 1 over the same snapshot
                            // and order as the recipe search, so the loop meets the recipe stack
                            // again.
                            for (int index = 0; index < entitycount; index++)
                            {
                                Entity entityaround = entitiesaround[index];
                                // Entities that are not dropped items are passed over without
                                // changing either counter.
                                if (entityaround is EntityItem)
                                {
                                    // The consume test reads code part 1, while the recipe search
                                    // read the last code part. For a code with exactly two
                                    // dash-separated parts, such as spellcipher- followed by a
                                    // spell name, both reads give the same spell.
                                    EntityItem entityingredient = (EntityItem)entityaround;
                                    // Stacks of any size can be consumed. A stack of two or more
                                    // matching ciphers gives up one cipher and keeps the rest.
                                    if (entityingredient.Itemstack.StackSize >= 1)
                                    {
                                        // One infusion has already consumed its cipher, so any
                                        // further ciphers are left on the ground.
                                        if (outingredientcounter >= 1)
                                        {
                                            // This break ends the whole for loop, so entities
                                            // after this point are never examined.
                                            break;
                                        }
                                        // A cipher qualifies only if it is the stack the recipe
                                        // matched above. Its code must also contain
                                        // "spellcipher-", code part 1 must be a known spell, and
                                        // that spell's Tier must equal castinglevelcap.
                                        bool matchingcipher = ReferenceEquals(entityingredient.Itemstack, outitemstack) && entityingredient.Itemstack.Collectible.Code.ToString().Contains("spellcipher-") && DravoLor.FullSpellDictionary.ContainsKey(entityingredient.Itemstack.Collectible.FirstCodePart(1)) && DravoLor.FullSpellDictionary[entityingredient.Itemstack.Collectible.FirstCodePart(1)].Tier == castinglevelcap;
                                        // The && chain in matchingcipher stops at the first false
                                        // test, so the dictionary indexer runs only after
                                        // ContainsKey has passed and cannot fail on a missing key.
                                        // With mainingredientnumber at 1, only the first
                                        // qualifying stack passes the counter test.
                                        if (matchingcipher && mainingredientnumbercounter < mainingredientnumber)
                                        {
                                            // Exactly one cipher is taken from the stack.
                                            mainingredientnumbercounter += 1;
                                            // A larger stack loses one cipher. A single cipher's
                                            // entity is despawned with reason Removed.
                                            if (entityingredient.Itemstack.StackSize > 1)
                                            {
                                                // Example: a matched stack of 3 ciphers drops to 2
                                                // and stays on the ground as the same entity.
                                                entityingredient.Itemstack.StackSize--;
                                                // The entity keeps its item stack in its watched
                                                // attributes under this path. Marking the path dirty
                                                // sends the smaller stack size to clients.
                                                entityingredient.WatchedAttributes.MarkPathDirty("itemstack");
                                            }
                                            else
                                            {
                                                // outitemstack still refers to this stack, so its
                                                // attributes can still be cloned for the spawned
                                                // cipher after the entity has died.
                                                entityingredient.Die(EnumDespawnReason.Removed);
                                            }
                                        }
                                        // Once enough ciphers are counted, one infusion is
                                        // recorded and the count resets. The check at the top of
                                        // the loop then stops any further consumption.
                                        if (matchingcipher && mainingredientnumbercounter >= mainingredientnumber)
                                        {
                                            // Example: one matching stack of 2 raises
                                            // mainingredientnumbercounter from 0 to 1, which
                                            // equals mainingredientnumber. outingredientcounter
                                            // becomes 1, and the next dropped item in the array
                                            // with a stack of one or more hits the break at the
                                            // top.
                                            outingredientcounter++;
                                            // Resetting to 0 lets the count start again for
                                            // another infusion, but the outingredientcounter check
                                            // ends the loop before that can happen.
                                            mainingredientnumbercounter = 0;
                                        }
                                    }
                                }
                            }
                        }

                        //If Entity Player check
                        if (playerIn != null && playerIn is EntityPlayer)
                        {
                            // The experience tier comes from the caller, not from castinglevelcap,
                            // so any caster entity that is not a player gains nothing.
                            ApplyPlayerMagicExpGain((EntityPlayer)playerIn, exptierIn);
                        }

                        //Entity Spell Particle Effect Hit - Server controls particles
                        RunSpellEffectBlockPos(worldIn, posIn, 2f, EParticleSpellEffects.transmutation.ToString());
                        //Summon entity spell particle effect center
                        RunSpellEffectBlockPos(playerIn != null ? playerIn.World : worldIn, posIn.Add(0, 0, 0), 3f, EParticleSpellEffects.worldmagicblockeffectcenter.ToString());

                        //Play sound effect
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32f, 0.5f);

                        //Spawn the infused spell cipher
                        ItemStack outItemStack = new ItemStack(worldIn.GetItem(new AssetLocation("dravolor:" + "spellcipher-" + spellresult.ToString())), 1);
                        // Attributes are copied from the recipe-matched stack, so the new cipher
                        // carries a copy of that stack's attribute tree.
                        outItemStack.Attributes = outitemstack.Attributes.Clone(); //Add Attributes
                        // The result spawns 0.75 blocks up at the block centre with zero velocity,
                        // so it stays on the ritual spot.
                        worldIn.SpawnItemEntity(outItemStack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0)); //spawn item on ritual
                    }

                }
            }

        }
    }
}
