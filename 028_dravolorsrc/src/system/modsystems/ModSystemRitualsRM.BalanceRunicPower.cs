/*
 * Runs three server-side rune rituals triggered from a pedestal block. Each ritual first counts
 * matching dropped reagent items within 3.5 blocks of the pedestal and turns that count into a
 * number of batches. It then checks the surrounding block pattern and, only if both pass, consumes
 * the pedestal, the pattern blocks and the reagents. Next it grants magic experience, plays
 * particle and sound effects, and spawns the output item at the pedestal. The two Runic Power
 * rituals also need a chiseled enchanted stone two blocks in front of the pedestal, which they
 * remove last.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.ServerMods;
using dravolor.src.system.enums;
using dravolor.src.system.particles;
using dravolor.src.system.rituals;
using dravolor.src.system.modsystems;

namespace dravolor.src.system.modsystems
{
    public partial class ModSystemRitualsRM : ModSystem
    {
        /// <summary>
        /// Returns true only when the ritual fully runs and spawns its output. Returns false on the
        /// client, for a null position, when no full batch of reagent is present, or when the
        /// pattern check fails. The output code is built by appending a subtype, picked from the
        /// first reagent entity found, to outputIn. The spawned stack size equals the number of
        /// batches.
        /// </summary>
        public bool TriggerRitualOfBalance1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            // Set only when at least one full batch of reagent lies nearby, and required alongside
            // the pattern check before anything is consumed.
            bool boolisvalid = false;
            // Stays empty unless the first reagent entity matches one of the known code fragments
            // below, in which case the output code is outputIn unchanged.
            string outputsubtypeIn = "";
            // Decides whether the output is looked up with GetBlock (true) or GetItem (false);
            // only a reagent whose code contains "clay-" switches it to the item lookup.
            bool boolIsStoneProduct = true;
            int countbatches = 0;
            // Block removal, item consumption and item spawning all happen in this branch, so a
            // client-side call does nothing and returns false.
            if (worldIn.Api.Side == EnumAppSide.Server)   // server side api
            {
                if (posIn != null)
                {
                    // get reagent item amount
                    Entity[] entities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (e) => (e.Code.Path.Contains(reagentIn)));
                    // The entity search above matches by substring on the code path, so any entity
                    // whose code contains reagentIn is returned, and only EntityItem instances add
                    // their stack sizes here. Several separate stacks on the ground add together,
                    // for example 3 + 5 + 2 gives 10.
                    int totalReagentAmount = 0;
                    foreach (Entity ent in entities)
                    {
                        if (ent is EntityItem entityItemIn)
                        {
                            totalReagentAmount += entityItemIn.Itemstack.StackSize;
                        }
                    }
                    // finally check how many batches of output we can make with the items we found
                    int actualbatches = (reagentamountIn > 0) ? Math.Min(totalReagentAmount / reagentamountIn, batchamountIn) : 0;
                    // The batch count is the number of whole reagent sets found, capped at
                    // batchamountIn. For example, reagentamountIn 4, 10 items found and
                    // batchamountIn 8 gives min(10 / 4, 8) = min(2, 8) = 2. A non-positive
                    // reagentamountIn or batchamountIn leaves it at 0 or below, which counts as
                    // invalid.
                    if (actualbatches > 0)
                    {
                        boolisvalid = true;
                    }
                    else
                    {
                        // The shortfall message is sent whenever no batch can be made, before the
                        // pattern is checked. For example, needing 4 with 1 on the ground reports
                        // 3. With a reagentamountIn of zero or less, the reported difference can
                        // be zero or negative.
                        if (playerIn is EntityPlayer plr)
                        {
                            SendMissingRitualReagentError(worldIn, plr, reagentIn, reagentamountIn - totalReagentAmount);
                        }
                    }

                    // first time ritual was changed, rune patterns are checked and are split in a couple of methods
                    if (RunPatternCheckForRitualOfBalance1(worldIn, posIn) && boolisvalid == true)
                    {
                        // Reached only when the pattern check and the reagent check both pass. The
                        // pattern check is written first in the condition, so it is evaluated even
                        // when the reagents are insufficient. Pattern offsets are added to posIn
                        // exactly as stored; no rotation is applied in this method.
                        Block blockataltar = worldIn.BlockAccessor.GetBlock(posIn);   // block that ritual was invoked upon
                        RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, blockataltar, posIn);  // consume ritual rune pedestal block
                        // Each rune position is read fresh through worldIn.BlockAccessor and then
                        // handed to AttemptBlockConsumption with the caching accessor. The
                        // pedestal is already passed to its own consumer before this loop runs.
                        foreach (Vec3i vec in PatternForRitualOfBalance1["runes"].Positions)    // using the rune stone dictionary flat as planes method (each y is a plane)
                        {
                            BlockPos newposindictionaryrune = posIn.AddCopy(vec.X, vec.Y, vec.Z);     // get positions for each pos in pattern dictionary for each direction from pedestal based on it's orientation
                            Block blockatplaneset = worldIn.BlockAccessor.GetBlock(newposindictionaryrune);     // check CURRENT block on plane center
                            AttemptBlockConsumption(playerIn, blockaccessorIn, blockatplaneset, newposindictionaryrune);  // consume valid blocks
                        }
                        // Same read-then-consume step for the mana torch positions. It runs after
                        // the runes, so these blocks are consumed last among the pattern blocks.
                        foreach (Vec3i vec in PatternForRitualOfBalance1["manatorches"].Positions)    // using the mana torch dictionary flat as planes method (each y is a plane)
                        {
                            BlockPos newposindictionaryrune = posIn.AddCopy(vec.X, vec.Y, vec.Z);     // get positions for each pos in pattern dictionary for each direction from pedestal based on it's orientation
                            Block blockatplaneset = worldIn.BlockAccessor.GetBlock(newposindictionaryrune);     // check CURRENT block on plane center
                            AttemptBlockConsumption(playerIn, blockaccessorIn, blockatplaneset, newposindictionaryrune);  // consume valid blocks
                        }
                        // take the first found reagent entity for subbing in the new output
                        EntityItem targetedEntityItem = entities.FirstOrDefault() as EntityItem;
                        // Only the first entity returned is examined, and only when it is an
                        // EntityItem. If the first match is some other entity type, no subtype is
                        // chosen and the output code stays outputIn as given.
                        if (targetedEntityItem != null)
                        {
                            // For sand or gravel, the subtype is the second dash-separated part of
                            // the reagent code. For example, a path "sand-abc" yields "abc", so
                            // the output keeps the reagent's variant.
                            if (targetedEntityItem.Itemstack.Collectible.Code.Path.Contains("sand-") || targetedEntityItem.Itemstack.Collectible.Code.Path.Contains("gravel-"))
                            {
                                outputsubtypeIn = targetedEntityItem.Itemstack.Collectible.FirstCodePart(1);
                            }
                            // Ten cases cover every value of Next(0, 10), which returns 0 through
                            // 9. Each name therefore has a 1 in 10 chance.
                            if (targetedEntityItem.Itemstack.Collectible.Code.Path.Contains("flowerpot-"))
                            {
                                int randomsubtyping = worldIn.Rand.Next(0, 10);
                                switch (randomsubtyping)
                                {
                                    case 0:
                                        outputsubtypeIn = "amber";
                                        break;
                                    case 1:
                                        outputsubtypeIn = "boneash";
                                        break;
                                    case 2:
                                        outputsubtypeIn = "celadon";
                                        break;
                                    case 3:
                                        outputsubtypeIn = "copper";
                                        break;
                                    case 4:
                                        outputsubtypeIn = "earthern";
                                        break;
                                    case 5:
                                        outputsubtypeIn = "moss";
                                        break;
                                    case 6:
                                        outputsubtypeIn = "ochre";
                                        break;
                                    case 7:
                                        outputsubtypeIn = "rutile";
                                        break;
                                    case 8:
                                        outputsubtypeIn = "seasalt";
                                        break;
                                    case 9:
                                        outputsubtypeIn = "tenmoku";
                                        break;
                                }
                            }
                            // Next(0, 11) returns 0 through 10, matching the eleven cases, so each
                            // name has a 1 in 11 chance. The checks are separate ifs rather than
                            // else-ifs, so if a code matched more than one fragment, the later
                            // assignment would overwrite the earlier one.
                            if (targetedEntityItem.Itemstack.Collectible.Code.Path.Contains("clayplanter-"))
                            {
                                int randomsubtyping = worldIn.Rand.Next(0, 11);
                                switch (randomsubtyping)
                                {
                                    case 0:
                                        outputsubtypeIn = "amber";
                                        break;
                                    case 1:
                                        outputsubtypeIn = "ashforest";
                                        break;
                                    case 2:
                                        outputsubtypeIn = "copper";
                                        break;
                                    case 3:
                                        outputsubtypeIn = "cthonic";
                                        break;
                                    case 4:
                                        outputsubtypeIn = "earthern";
                                        break;
                                    case 5:
                                        outputsubtypeIn = "loam";
                                        break;
                                    case 6:
                                        outputsubtypeIn = "ochre";
                                        break;
                                    case 7:
                                        outputsubtypeIn = "rime";
                                        break;
                                    case 8:
                                        outputsubtypeIn = "seasalt";
                                        break;
                                    case 9:
                                        outputsubtypeIn = "tenmoku";
                                        break;
                                    case 10:
                                        outputsubtypeIn = "undergrowth";
                                        break;
                                }
                            }
                            // Next(0, 17) returns 0 through 16 across seventeen cases, giving each
                            // name a 1 in 17 chance.
                            if (targetedEntityItem.Itemstack.Collectible.Code.Path.Contains("storagevessel-"))
                            {
                                int randomsubtyping = worldIn.Rand.Next(0, 17);
                                switch (randomsubtyping)
                                {
                                    case 0:
                                        outputsubtypeIn = "ashforest";
                                        break;
                                    case 1:
                                        outputsubtypeIn = "chthonic";
                                        break;
                                    case 2:
                                        outputsubtypeIn = "copper";
                                        break;
                                    case 3:
                                        outputsubtypeIn = "earthen";
                                        break;
                                    case 4:
                                        outputsubtypeIn = "rain";
                                        break;
                                    case 5:
                                        outputsubtypeIn = "cowrie";
                                        break;
                                    case 6:
                                        outputsubtypeIn = "rime";
                                        break;
                                    case 7:
                                        outputsubtypeIn = "oxblood";
                                        break;
                                    case 8:
                                        outputsubtypeIn = "loam";
                                        break;
                                    case 9:
                                        outputsubtypeIn = "undergrowth";
                                        break;
                                    case 10:
                                        outputsubtypeIn = "beehive";
                                        break;
                                    case 11:
                                        outputsubtypeIn = "harvest";
                                        break;
                                    case 12:
                                        outputsubtypeIn = "honeydew";
                                        break;
                                    case 13:
                                        outputsubtypeIn = "rutile";
                                        break;
                                    case 14:
                                        outputsubtypeIn = "seasalt";
                                        break;
                                    case 15:
                                        outputsubtypeIn = "springflowers";
                                        break;
                                    case 16:
                                        outputsubtypeIn = "volcanic";
                                        break;
                                }
                            }
                            // Next(0, 19) returns 0 through 18 across nineteen cases. "larch"
                            // appears at both 7 and 12, so it is picked with chance 2 in 19 while
                            // every other name has 1 in 19.
                            if (targetedEntityItem.Itemstack.Collectible.Code.Path.Contains("sapling-") || targetedEntityItem.Itemstack.Collectible.Code.Path.Contains("treeseed-"))
                            {
                                int randomsubtyping = worldIn.Rand.Next(0, 19);
                                switch (randomsubtyping)
                                {
                                    case 0:
                                        outputsubtypeIn = "birch";
                                        break;
                                    case 1:
                                        outputsubtypeIn = "oak";
                                        break;
                                    case 2:
                                        outputsubtypeIn = "maple";
                                        break;
                                    case 3:
                                        outputsubtypeIn = "pine";
                                        break;
                                    case 4:
                                        outputsubtypeIn = "acacia";
                                        break;
                                    case 5:
                                        outputsubtypeIn = "kapok";
                                        break;
                                    case 6:
                                        outputsubtypeIn = "baldcypress";
                                        break;
                                    case 7:
                                        outputsubtypeIn = "larch";
                                        break;
                                    case 8:
                                        outputsubtypeIn = "redwood";
                                        break;
                                    case 9:
                                        outputsubtypeIn = "ebony";
                                        break;
                                    case 10:
                                        outputsubtypeIn = "walnut";
                                        break;
                                    case 11:
                                        outputsubtypeIn = "purpleheart";
                                        break;
                                    case 12:
                                        outputsubtypeIn = "larch";
                                        break;
                                    case 13:
                                        outputsubtypeIn = "greenbamboo";
                                        break;
                                    case 14:
                                        outputsubtypeIn = "brownbamboo";
                                        break;
                                    case 15:
                                        outputsubtypeIn = "greenbambooshoots";
                                        break;
                                    case 16:
                                        outputsubtypeIn = "brownbambooshoots";
                                        break;
                                    case 17:
                                        outputsubtypeIn = "crimsonkingmaple";
                                        break;
                                    case 18:
                                        outputsubtypeIn = "greenspirecypress";
                                        break;
                                }
                                // Appended after the switch, so every sapling or tree seed subtype
                                // ends in "-free". For example, a roll of 1 gives "oak-free", and
                                // the output code becomes outputIn followed by "oak-free".
                                outputsubtypeIn = outputsubtypeIn + "-free";
                            }
                            // Only this fragment sends the output through GetItem instead of
                            // GetBlock; the subtype is left as whatever an earlier check set,
                            // usually empty.
                            if (targetedEntityItem.Itemstack.Collectible.Code.Path.Contains("clay-"))
                            {
                                boolIsStoneProduct = false;
                            }
                        }
                        // now batch size is calculated, computing exp, applying FX, calculating materials, removing from global inventory
                        // and then making results
                        countbatches = actualbatches;
                        // The total to remove is the full amount for the batches being made, not
                        // everything found. For example, 4 per batch × 2 batches = 8, so two
                        // leftover reagents from a pile of 10 stay on the ground.
                        int leftoveramount = reagentamountIn * countbatches;

                        // loop through nearby items, consume them until we have enough to remove
                        foreach (Entity ent in entities)
                        {
                            // Stacks are drained in the order the entity search returned them.
                            // With stacks of 5 and 5 and 8 to remove, the first loses 5 (3 left to
                            // take) and the second loses 3, after which the loop breaks. Non-item
                            // entities are skipped and never count toward the removal.
                            if (ent is EntityItem entityItemIn)
                            {
                                int removecount = Math.Min(entityItemIn.Itemstack.StackSize, leftoveramount);
                                ConsumeRitualEntityItem(entityItemIn, removecount);
                                leftoveramount -= removecount;

                                if (leftoveramount <= 0)
                                {
                                    break;
                                }
                            }
                        }

                        if (playerIn is not null && playerIn is EntityPlayer plr)
                        {
                            // Experience is granted once per ritual at the given tier, no matter
                            // how many batches were made.
                            ApplyPlayerMagicExpGain(plr, exptierIn);
                        }

                        // Both particle effects are centered on the pedestal position.
                        // posIn.Add(0, 0, 0) modifies posIn in place, but adding zero leaves it
                        // unchanged, so the sound and spawn positions below are unaffected.
                        RunSpellEffectBlockPos(worldIn, posIn, 2.0f, Enum.GetName(EParticleSpellEffects.transmutation));
                        RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3.00f, Enum.GetName(EParticleSpellEffects.worldmagicblockeffectcenter));
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32, 0.5f);

                        // The output code is outputIn joined directly to the subtype with no
                        // separator, so any dash between them must already end outputIn. The stack
                        // size is countbatches and the stack is spawned 0.75 above the pedestal's
                        // base, centered on the block, with zero velocity.
                        if (boolIsStoneProduct == true)
                        {
                            ItemStack stack = new ItemStack(worldIn.GetBlock(new AssetLocation(outputIn + outputsubtypeIn)), countbatches);
                            worldIn.SpawnItemEntity(stack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                        }
                        else
                        {
                            ItemStack stack = new ItemStack(worldIn.GetItem(new AssetLocation(outputIn + outputsubtypeIn)), countbatches);
                            worldIn.SpawnItemEntity(stack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                        }
                        // The only path that returns true; every other path falls through to
                        // false.
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Follows the same reagent-count, pattern-check, consume and spawn flow as the Balance
        /// ritual, with two differences. It also needs a chiseled enchanted stone two blocks out
        /// from the pedestal, on the side named by the pedestal's facing, and it always spawns
        /// exactly one outputIn block. It ends by sending an achievement unlock and returns
        /// nothing, so callers cannot tell whether it ran.
        /// </summary>
        public void TriggerRitualOfRunicPower1(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            // Set when the block two positions in front of the pedestal has a code containing
            // "enchantedstone-chiseled-"; the ritual is blocked without it.
            bool boolIsValidBlockConsumptionForRitual = false;
            bool boolisvalid = false;
            int countbatches = 0;
            if (worldIn.Api.Side == EnumAppSide.Server)   // server side api
            {
                if (posIn != null)
                {
                    // determine which way casting block is facing so extra sigils are found in right direction
                    string facedf = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart(0);
                    // The facing is taken from the last dash-separated part of the pedestal's
                    // code. The default of +2 on Z is the same as "south", so any last part other
                    // than the four directions looks two blocks south.
                    BlockPos extraposin = posIn.AddCopy(0, 0, 2);
                    if (facedf.Equals("north"))
                    {
                        extraposin = posIn.AddCopy(0, 0, -2);
                    }
                    if (facedf.Equals("south"))
                    {
                        extraposin = posIn.AddCopy(0, 0, 2);
                    }
                    if (facedf.Equals("east"))
                    {
                        extraposin = posIn.AddCopy(2, 0, 0);
                    }
                    if (facedf.Equals("west"))
                    {
                        extraposin = posIn.AddCopy(-2, 0, 0);
                    }
                    // The extra block is read now and kept for later removal, but it is only
                    // removed after every pattern block has been consumed.
                    Block extraBlockToConsumeDelay = worldIn.BlockAccessor.GetBlock(extraposin);
                    if (extraBlockToConsumeDelay.Code.Path.Contains("enchantedstone-chiseled-"))
                    {
                        boolIsValidBlockConsumptionForRitual = true;
                    }

                    // get reagent item amount
                    Entity[] entities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (e) => (e.Code.Path.Contains(reagentIn)));
                    // Reagents are summed exactly as in the Balance ritual: substring match on the
                    // code path within 3.5 blocks, with only dropped item stacks counted.
                    int totalReagentAmount = 0;
                    foreach (Entity ent in entities)
                    {
                        if (ent is EntityItem entityItemIn)
                        {
                            totalReagentAmount += entityItemIn.Itemstack.StackSize;
                        }
                    }
                    // finally check how many batches of output we can make with the items we found
                    int actualbatches = (reagentamountIn > 0) ? Math.Min(totalReagentAmount / reagentamountIn, batchamountIn) : 0;
                    // Batches are min(found / reagentamountIn, batchamountIn). For example, 7
                    // found, 3 per batch and a cap of 1 gives min(2, 1) = 1, so only 3 of the 7
                    // are later consumed.
                    if (actualbatches > 0)
                    {
                        boolisvalid = true;
                    }
                    else
                    {
                        if (playerIn is EntityPlayer plr)
                        {
                            SendMissingRitualReagentError(worldIn, plr, reagentIn, reagentamountIn - totalReagentAmount);
                        }
                    }

                    // first time ritual was changed, rune patterns are checked and are split in a couple of methods
                    if (RunPatternCheckForRitualOfRunicPower1(worldIn, posIn) && boolisvalid == true && boolIsValidBlockConsumptionForRitual == true)
                    {
                        // Runs only when all three checks pass: pattern, at least one batch, and
                        // the chiseled stone in front. The pattern check takes no facing argument
                        // here, so offsets are applied to posIn as stored.
                        Block blockataltar = worldIn.BlockAccessor.GetBlock(posIn);   // block that ritual was invoked upon
                        RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, blockataltar, posIn);  // consume ritual rune pedestal block
                        // Rune positions come first, then mana torches, then mage candles. Each
                        // block is read through worldIn.BlockAccessor before being passed to
                        // AttemptBlockConsumption.
                        foreach (Vec3i vec in PatternForRitualOfRunicPower1["runes"].Positions)    // using the rune stone dictionary flat as planes method (each y is a plane)
                        {
                            BlockPos newposindictionaryrune = posIn.AddCopy(vec.X, vec.Y, vec.Z);     // get positions for each pos in pattern dictionary for each direction from pedestal based on it's orientation
                            Block blockatplaneset = worldIn.BlockAccessor.GetBlock(newposindictionaryrune);     // check CURRENT block on plane center
                            AttemptBlockConsumption(playerIn, blockaccessorIn, blockatplaneset, newposindictionaryrune);  // consume valid blocks
                        }
                        foreach (Vec3i vec in PatternForRitualOfRunicPower1["manatorches"].Positions)    // using the mana torch dictionary flat as planes method (each y is a plane)
                        {
                            BlockPos newposindictionaryrune = posIn.AddCopy(vec.X, vec.Y, vec.Z);     // get positions for each pos in pattern dictionary for each direction from pedestal based on it's orientation
                            Block blockatplaneset = worldIn.BlockAccessor.GetBlock(newposindictionaryrune);     // check CURRENT block on plane center
                            AttemptBlockConsumption(playerIn, blockaccessorIn, blockatplaneset, newposindictionaryrune);  // consume valid blocks
                        }
                        // The mage candle positions are a third group that the Balance ritual does
                        // not have.
                        foreach (Vec3i vec in PatternForRitualOfRunicPower1["magecandles"].Positions)    // using the mage candle dictionary flat as planes method (each y is a plane)
                        {
                            BlockPos newposindictionaryrune = posIn.AddCopy(vec.X, vec.Y, vec.Z);     // get positions for each pos in pattern dictionary for each direction from pedestal based on it's orientation
                            Block blockatplaneset = worldIn.BlockAccessor.GetBlock(newposindictionaryrune);     // check CURRENT block on plane center
                            AttemptBlockConsumption(playerIn, blockaccessorIn, blockatplaneset, newposindictionaryrune);  // consume valid blocks
                        }
                        // The chiseled stone, captured before the pattern was consumed, is removed
                        // through its own erase call after every pattern group.
                        RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, extraBlockToConsumeDelay, extraposin);  // delay consumption of enchanted stone block to avoid issues
                        // now batch size is calculated, computing exp, applying FX, calculating materials, removing from global inventory
                        // and then making results
                        countbatches = actualbatches;
                        // As in the Balance ritual, the total removed is reagentamountIn ×
                        // batches, drained stack by stack until it reaches zero.
                        int leftoveramount = reagentamountIn * countbatches;

                        // loop through nearby items, consume them until we have enough to remove
                        foreach (Entity ent in entities)
                        {
                            if (ent is EntityItem entityItemIn)
                            {
                                int removecount = Math.Min(entityItemIn.Itemstack.StackSize, leftoveramount);
                                ConsumeRitualEntityItem(entityItemIn, removecount);
                                leftoveramount -= removecount;

                                if (leftoveramount <= 0)
                                {
                                    break;
                                }
                            }
                        }

                        // Experience is applied once at exptierIn only when the caller is a player
                        // entity.
                        if (playerIn is not null && playerIn is EntityPlayer plr)
                        {
                            ApplyPlayerMagicExpGain(plr, exptierIn);
                        }

                        // These are the same transmutation particles, center effect and lightning
                        // sound as the Balance ritual, all at the pedestal.
                        RunSpellEffectBlockPos(worldIn, posIn, 2.0f, Enum.GetName(EParticleSpellEffects.transmutation));
                        RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3.00f, Enum.GetName(EParticleSpellEffects.worldmagicblockeffectcenter));
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32, 0.5f);

                        // finally distribute the output
                        Block blockout = worldIn.GetBlock(new AssetLocation(outputIn));
                        // The stack size is fixed at 1 and does not depend on countbatches. No
                        // subtype is appended, so outputIn must be a complete block code.
                        ItemStack stack = new ItemStack(blockout, 1);
                        worldIn.SpawnItemEntity(stack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                        // When playerIn is not an EntityPlayer, the "as" cast passes null to the
                        // achievement call.
                        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(worldIn, playerIn as EntityPlayer, Enum.GetName(EAchievementTriggers.achievementcreaterunestone), true);
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as Runic Power 1, but the pattern check receives the pedestal's facing. Two
        /// more position groups, light and dark mana torches, are looked up under keys that end in
        /// that facing. Like Runic Power 1 it spawns a single outputIn block, but it sends no
        /// achievement.
        /// </summary>
        public void TriggerRitualOfRunicPower2(int exptierIn, Entity playerIn, IWorldAccessor worldIn, BlockPos posIn, ICachingBlockAccessor blockaccessorIn, string reagentIn, int reagentamountIn, string outputIn, int batchamountIn)
        {
            bool boolIsValidBlockConsumptionForRitual = false;
            bool boolisvalid = false;
            int countbatches = 0;
            if (worldIn.Api.Side == EnumAppSide.Server)   // server side api
            {
                if (posIn != null)
                {
                    // determine which way casting block is facing so extra sigils are found in right direction
                    string facedf = worldIn.BlockAccessor.GetBlock(posIn).LastCodePart(0);
                    // The facing rule matches Runic Power 1: the chiseled stone is two blocks
                    // north, south, east or west. Any other last code part falls back to south (+2
                    // on Z).
                    BlockPos extraposin = posIn.AddCopy(0, 0, 2);
                    if (facedf.Equals("north"))
                    {
                        extraposin = posIn.AddCopy(0, 0, -2);
                    }
                    if (facedf.Equals("south"))
                    {
                        extraposin = posIn.AddCopy(0, 0, 2);
                    }
                    if (facedf.Equals("east"))
                    {
                        extraposin = posIn.AddCopy(2, 0, 0);
                    }
                    if (facedf.Equals("west"))
                    {
                        extraposin = posIn.AddCopy(-2, 0, 0);
                    }
                    Block extraBlockToConsumeDelay = worldIn.BlockAccessor.GetBlock(extraposin);
                    // The chiseled stone requirement is the same as in Runic Power 1; without it
                    // nothing is consumed even if the pattern and reagents are present.
                    if (extraBlockToConsumeDelay.Code.Path.Contains("enchantedstone-chiseled-"))
                    {
                        boolIsValidBlockConsumptionForRitual = true;
                    }

                    // get reagent item amount
                    Entity[] entities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), 3.5f, 3.5f, (e) => (e.Code.Path.Contains(reagentIn)));
                    int totalReagentAmount = 0;
                    foreach (Entity ent in entities)
                    {
                        if (ent is EntityItem entityItemIn)
                        {
                            totalReagentAmount += entityItemIn.Itemstack.StackSize;
                        }
                    }
                    // finally check how many batches of output we can make with the items we found
                    int actualbatches = (reagentamountIn > 0) ? Math.Min(totalReagentAmount / reagentamountIn, batchamountIn) : 0;
                    // Batch count and the shortfall message follow the same rules as the other
                    // rituals. For example, 2 per batch with 5 found and a cap of 4 gives min(2,
                    // 4) = 2.
                    if (actualbatches > 0)
                    {
                        boolisvalid = true;
                    }
                    else
                    {
                        if (playerIn is EntityPlayer plr)
                        {
                            SendMissingRitualReagentError(worldIn, plr, reagentIn, reagentamountIn - totalReagentAmount);
                        }
                    }

                    // first time ritual was changed, rune patterns are checked and are split in a couple of methods
                    if (RunPatternCheckForRitualOfRunicPower2(worldIn, posIn, facedf) && boolisvalid == true && boolIsValidBlockConsumptionForRitual == true)
                    {
                        // The facing string is passed into the pattern check as well as used for
                        // the key names below, so both steps see the same orientation.
                        Block blockataltar = worldIn.BlockAccessor.GetBlock(posIn);   // block that ritual was invoked upon
                        RunBlockConsumptionRitualSigil(playerIn, blockaccessorIn, blockataltar, posIn);  // consume ritual rune pedestal block
                        // The keys are built from the facing. For example, a pedestal ending in
                        // "east" looks up "lightmanatorches-east" and "darkmanatorches-east", so
                        // each orientation has its own torch layout.
                        string newpaternname0 = "lightmanatorches-" + facedf;
                        string newpaternname1 = "darkmanatorches-" + facedf;

                        foreach (Vec3i vec in PatternForRitualOfRunicPower2["runes"].Positions)    // using the rune stone dictionary flat as planes method (each y is a plane)
                        {
                            BlockPos newposindictionaryrune = posIn.AddCopy(vec.X, vec.Y, vec.Z);     // get positions for each pos in pattern dictionary for each direction from pedestal based on it's orientation
                            Block blockatplaneset = worldIn.BlockAccessor.GetBlock(newposindictionaryrune);     // check CURRENT block on plane center
                            AttemptBlockConsumption(playerIn, blockaccessorIn, blockatplaneset, newposindictionaryrune);  // consume valid blocks
                        }
                        foreach (Vec3i vec in PatternForRitualOfRunicPower2["manatorches"].Positions)    // using the mana torch dictionary flat as planes method (each y is a plane)
                        {
                            BlockPos newposindictionaryrune = posIn.AddCopy(vec.X, vec.Y, vec.Z);     // get positions for each pos in pattern dictionary for each direction from pedestal based on it's orientation
                            Block blockatplaneset = worldIn.BlockAccessor.GetBlock(newposindictionaryrune);     // check CURRENT block on plane center
                            AttemptBlockConsumption(playerIn, blockaccessorIn, blockatplaneset, newposindictionaryrune);  // consume valid blocks
                        }
                        foreach (Vec3i vec in PatternForRitualOfRunicPower2["magecandles"].Positions)    // using the mage candle dictionary flat as planes method (each y is a plane)
                        {
                            BlockPos newposindictionaryrune = posIn.AddCopy(vec.X, vec.Y, vec.Z);     // get positions for each pos in pattern dictionary for each direction from pedestal based on it's orientation
                            Block blockatplaneset = worldIn.BlockAccessor.GetBlock(newposindictionaryrune);     // check CURRENT block on plane center
                            AttemptBlockConsumption(playerIn, blockaccessorIn, blockatplaneset, newposindictionaryrune);  // consume valid blocks
                        }
                        // Light mana torch positions are consumed after the runes, the shared mana
                        // torches and the mage candles, and dark mana torch positions follow them.
                        foreach (Vec3i vec in PatternForRitualOfRunicPower2[newpaternname0].Positions)    // using the light mana torch dictionary flat as planes method (each y is a plane)
                        {
                            BlockPos newposindictionaryrune = posIn.AddCopy(vec.X, vec.Y, vec.Z);     // get positions for each pos in pattern dictionary for each direction from pedestal based on it's orientation
                            Block blockatplaneset = worldIn.BlockAccessor.GetBlock(newposindictionaryrune);     // check CURRENT block on plane center
                            AttemptBlockConsumption(playerIn, blockaccessorIn, blockatplaneset, newposindictionaryrune);  // consume valid blocks
                        }
                        foreach (Vec3i vec in PatternForRitualOfRunicPower2[newpaternname1].Positions)    // using the dark mana torch dictionary flat as planes method (each y is a plane)
                        {
                            BlockPos newposindictionaryrune = posIn.AddCopy(vec.X, vec.Y, vec.Z);     // get positions for each pos in pattern dictionary for each direction from pedestal based on it's orientation
                            Block blockatplaneset = worldIn.BlockAccessor.GetBlock(newposindictionaryrune);     // check CURRENT block on plane center
                            AttemptBlockConsumption(playerIn, blockaccessorIn, blockatplaneset, newposindictionaryrune);  // consume valid blocks
                        }
                        // The chiseled stone is removed last, after both facing-specific torch
                        // groups.
                        RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, extraBlockToConsumeDelay, extraposin);  // delay consumption of enchanted stone block to avoid issues
                        // now batch size is calculated, computing exp, applying FX, calculating materials, removing from global inventory
                        // and then making results
                        countbatches = actualbatches;
                        // The reagent removal amount is batches × reagentamountIn, taken from the
                        // stacks in search order until it is used up.
                        int leftoveramount = reagentamountIn * countbatches;

                        // loop through nearby items, consume them until we have enough to remove
                        foreach (Entity ent in entities)
                        {
                            if (ent is EntityItem entityItemIn)
                            {
                                int removecount = Math.Min(entityItemIn.Itemstack.StackSize, leftoveramount);
                                ConsumeRitualEntityItem(entityItemIn, removecount);
                                leftoveramount -= removecount;

                                if (leftoveramount <= 0)
                                {
                                    break;
                                }
                            }
                        }

                        if (playerIn is not null && playerIn is EntityPlayer plr)
                        {
                            ApplyPlayerMagicExpGain(plr, exptierIn);
                        }

                        RunSpellEffectBlockPos(worldIn, posIn, 2.0f, Enum.GetName(EParticleSpellEffects.transmutation));
                        RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 3.00f, Enum.GetName(EParticleSpellEffects.worldmagicblockeffectcenter));
                        worldIn.PlaySoundAt(new AssetLocation("sounds/weather/lightning-verynear.ogg"), posIn.X, posIn.Y, posIn.Z, null, EnumSoundType.Weather, 1f, 32, 0.5f);

                        // finally distribute the output
                        Block blockout = worldIn.GetBlock(new AssetLocation(outputIn));
                        // Like Runic Power 1, only one outputIn block is spawned regardless of the
                        // batch count, 0.75 above the pedestal's base with zero velocity.
                        ItemStack stack = new ItemStack(blockout, 1);
                        worldIn.SpawnItemEntity(stack, posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                    }
                }
            }
        }
    }
}
