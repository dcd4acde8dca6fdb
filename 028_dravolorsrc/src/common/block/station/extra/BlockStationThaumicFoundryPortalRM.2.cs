/*
 * Implements the portal block of a synthesis station that takes ingredients dropped into it and
 * reacts to players standing in it. When a single dropped item enters, the portal's block entity
 * supplies the position of a linked core block entity. The core's current ingredient is the first
 * recipe slot, in enum order, that still has both an item and an amount entry. A matching item is
 * stored in the core inventory, its amount is reduced and the entry is removed at zero; the server
 * then kills the item entity and starts crafting once no entries remain. A wrong item is passed to
 * EjectIncorrectIngredient, and ForceUpdateForNextIngredient refreshes the core's next-ingredient
 * field after each consumption. On the client side, a particle system created in OnLoaded spawns
 * portal particles on every async tick.
 */
using Cairo;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.particle;
using dravolor.src.properties;
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using static System.Formats.Asn1.AsnWriter;

namespace dravolor.src.common.block.station.extra
{
    public class BlockStationThaumicFoundryPortalRM : Block
    {
        public static string NAME { get; } = "BlockStationThaumicFoundryPortalRM";

        /// <summary>
        /// Holds the client API; the as-cast in OnLoaded leaves it null on the server side.
        /// </summary>
        public ICoreClientAPI capi;
        /// <summary>
        /// Created in OnLoaded on both sides and used by OnAsyncClientParticleTick to spawn the
        /// portal effect.
        /// </summary>
        public ParticleSystemRM ParticlesRM;

        public BlockStationThaumicFoundryPortalRM()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            ParticlesRM = new ParticleSystemRM();
            // Entity particle setup must run before the first particle tick calls
            // SpawnParticleThaumicFoundryPortal.
            ParticlesRM.InitEntityParticles();
        }

        /// <summary>
        /// The body is empty and base is not called, so no held-item info lines are added.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {

        }



        /// <summary>
        /// Runs for any entity inside the block. Players and items are handled independently, and
        /// every consuming or rejecting branch ends the slot loop after one slot, so one call
        /// handles at most one ingredient.
        /// </summary>
        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            if (entity == null)
            {
                return;
            }

            // An entity carrying this watched flag is ignored completely: no debuff, no matching.
            if (entity.WatchedAttributes.GetBool("entityitem-ignoresynthesisportal_rm", false))
            {
                return;
            }

            if (entity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)entity;

                // A debuff packet with 6 is sent when the timer attribute is missing or is at most
                // 4. Example: timer 4 sends it, timer 5 does not, so a player standing inside
                // keeps being re-applied once the timer drops low enough.
                if (!player.WatchedAttributes.HasAttribute("entitybehavior-debuff-rustsickness-timer_rm") || (player.WatchedAttributes.HasAttribute("entitybehavior-debuff-rustsickness-timer_rm") && player.WatchedAttributes.GetInt("entitybehavior-debuff-rustsickness-timer_rm", 0) <= 4))
                {
                    RMHelpers.SendPacketApplyDebuffRustSickness(6, player);
                }
            }

            if (entity is EntityItem)
            {
                EntityItem?ei = (EntityItem)entity;

                // Needs a stack and a living entity; a dead item entity already consumed earlier
                // in the same tick is skipped.
                if (!(ei.Itemstack == null) && entity.Alive)
                {
                    // Only single-item stacks are accepted. A larger stack is neither consumed nor
                    // ejected, which keeps each amount subtraction below at exactly 1.
                    if (ei.Itemstack.StackSize != 1)
                    {
                        return;
                    }

                    BlockEntityStationThaumicFoundryPortalRM bstfp = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationThaumicFoundryPortalRM;

                    if (bstfp != null)
                    {
                        // Without a linked core position, the portal does nothing with items.
                        if(bstfp.ThaumicFoundryCorePos != null)
                        {
                            // The stored core position is converted to a BlockPos for the lookup;
                            // a missing or different block entity stops processing.
                            BlockEntityStationThaumicFoundryCoreRM becc = world.BlockAccessor.GetBlockEntity(bstfp.ThaumicFoundryCorePos.AsBlockPos) as BlockEntityStationThaumicFoundryCoreRM;

                            if (becc != null)
                            {
                                // Processing needs a tablet in the tablet slot, a recipe that is
                                // not paused, and an existing ingredient map.
                                if (!becc.Inventory[becc.SlotTablet].Empty && !becc.CraftingRecipePaused && becc.IngredientItems != null)
                                {
                                    // PowerStatus is stored as a string and compared with the enum
                                    // name, so it must hold exactly "synthesis".
                                    if (becc.PowerStatus.Equals(EThaumicFoundryCorePowerStatus.synthesis.ToString()))
                                    {
                                        // When the charge cost exceeds stored charge, the item is
                                        // left in the world untouched. Example: cost 100 with 80
                                        // stored returns here.
                                        if (becc.ChargeCost > becc.CurrentStoredCharge)
                                        {
                                            return;
                                        }

                                        // Enum order decides which ingredient is current: the
                                        // first slot present in both maps is handled and every
                                        // branch breaks after it.
                                        foreach (ESynthesisRecipeSlot recipeSlot in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                                        {
                                            if (becc.IngredientItems.ContainsKey(recipeSlot.ToString()) && becc.IngredientAmounts.ContainsKey(recipeSlot.ToString()))
                                            {
                                                if (entity.Alive)
                                                {
                                                    // The wildcard entries match a family of items by
                                                    // substring of the code path instead of one exact
                                                    // code.
                                                    if (becc.IngredientItems[recipeSlot.ToString()].ToString().Equals("dravolor:wildcard-essenceashtier1"))
                                                    {
                                                        if (ei.Itemstack.Collectible.Code.Path.Contains("essenceashtier1-"))
                                                        {
                                                            // Recipe slot N is stored in core inventory index
                                                            // N+1.
                                                            if (becc.Inventory[(int)recipeSlot + 1].Empty)
                                                            {
                                                                // The entity's own stack object is placed into the
                                                                // slot; with a stack size of 1, the slot starts
                                                                // holding one item.
                                                                becc.Inventory[(int)recipeSlot + 1].Itemstack = ei.Itemstack;
                                                                becc.Inventory.MarkSlotDirty((int)recipeSlot + 1);
                                                            }
                                                            else
                                                            {
                                                                // If the slot already holds a different item code,
                                                                // the item is handled as a wrong ingredient and
                                                                // nothing is consumed.
                                                                if (becc.Inventory[(int)recipeSlot + 1].Itemstack.Collectible.Code.Equals(ei.Itemstack.Collectible.Code))
                                                                {
                                                                    // Same code already in the slot, so its stack grows
                                                                    // by one.
                                                                    becc.Inventory[(int)recipeSlot + 1].Itemstack.StackSize += ei.Itemstack.StackSize;
                                                                    becc.Inventory.MarkSlotDirty((int)recipeSlot + 1);
                                                                }
                                                                else
                                                                {
                                                                    EjectIncorrectIngredient(world, becc, ei);
                                                                    break;
                                                                }

                                                            }

                                                            // Plays a sizzle sound at the portal position for
                                                            // every consumed item.
                                                            world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"),
                                                                pos.X, pos.Y, pos.Z, null, false, 10, 0.15f
                                                            );

                                                            // Each accepted item lowers the outstanding amount
                                                            // by one. Example: an amount of 3 needs three
                                                            // separate items, going 3 → 2 → 1 → 0.
                                                            becc.IngredientAmounts[recipeSlot.ToString()] -= ei.Itemstack.StackSize;

                                                            // At zero, both map entries are removed, so the next
                                                            // call moves on to the next slot in enum order.
                                                            if (becc.IngredientAmounts[recipeSlot.ToString()] <= 0)
                                                            {
                                                                becc.MarkDirty(true);
                                                                becc.IngredientItems.Remove(recipeSlot.ToString());
                                                                becc.IngredientAmounts.Remove(recipeSlot.ToString());
                                                                becc.MarkDirty(true);
                                                            }

                                                            becc.MarkDirty(true);
                                                            bstfp.MarkDirty(true);

                                                            // Killing the item entity, the over-consumption
                                                            // check and crafting run only on the server; the
                                                            // inventory and amount changes above run on
                                                            // whichever side calls this.
                                                            if (api.World.Side.IsServer())
                                                            {
                                                                ei.Die(EnumDespawnReason.PickedUp);
                                                                becc.RunCheckToSeeIfTooManyItemsWereConsumed();
                                                            }

                                                            // Crafting starts only after every ingredient entry
                                                            // has been removed and the inventory slot at index
                                                            // slot0 is not empty.
                                                            if (becc.IngredientItems.Count == 0 && !becc.Inventory[(int)ESynthesisRecipeSlot.slot0].Empty)
                                                            {
                                                                if (world.Side.IsServer())
                                                                {
                                                                    becc.RunThaumicFoundryCreateItem(world);
                                                                }
                                                            }

                                                            // Called after every consumption, including one that
                                                            // finished the recipe, so the core's next-ingredient
                                                            // field tracks the map.
                                                            ForceUpdateForNextIngredient(becc);

                                                            // The item was used for this slot, so later slots
                                                            // are not examined.
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            // The current slot expects a wildcard this item's
                                                            // path does not match; the item is rejected without
                                                            // consuming anything.
                                                            EjectIncorrectIngredient(world, becc, ei);
                                                            break;
                                                        }
                                                    }
                                                    else if (becc.IngredientItems[recipeSlot.ToString()].ToString().Equals("dravolor:wildcard-elementalcrystalssmall"))
                                                    {
                                                        // Same flow as the essence-ash wildcard, except that
                                                        // the path must contain both "elementalcrystals-"
                                                        // and "-small-".
                                                        if (ei.Itemstack.Collectible.Code.Path.Contains("elementalcrystals-") && ei.Itemstack.Collectible.Code.Path.Contains("-small-"))
                                                        {
                                                            if (becc.Inventory[(int)recipeSlot + 1].Empty)
                                                            {
                                                                becc.Inventory[(int)recipeSlot + 1].Itemstack = ei.Itemstack;
                                                                becc.Inventory.MarkSlotDirty((int)recipeSlot + 1);
                                                            }
                                                            else
                                                            {
                                                                if (becc.Inventory[(int)recipeSlot + 1].Itemstack.Collectible.Code.Equals(ei.Itemstack.Collectible.Code))
                                                                {
                                                                    becc.Inventory[(int)recipeSlot + 1].Itemstack.StackSize += ei.Itemstack.StackSize;
                                                                    becc.Inventory.MarkSlotDirty((int)recipeSlot + 1);
                                                                }
                                                                else
                                                                {
                                                                    EjectIncorrectIngredient(world, becc, ei);
                                                                    break;
                                                                }

                                                            }

                                                            world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"),
                                                                pos.X, pos.Y, pos.Z, null, false, 10, 0.15f
                                                            );

                                                            // Same single-item decrement and entry removal as in
                                                            // the first wildcard branch.
                                                            becc.IngredientAmounts[recipeSlot.ToString()] -= ei.Itemstack.StackSize;

                                                            if (becc.IngredientAmounts[recipeSlot.ToString()] <= 0)
                                                            {
                                                                becc.MarkDirty(true);
                                                                becc.IngredientItems.Remove(recipeSlot.ToString());
                                                                becc.IngredientAmounts.Remove(recipeSlot.ToString());
                                                                becc.MarkDirty(true);
                                                            }

                                                            becc.MarkDirty(true);
                                                            bstfp.MarkDirty(true);

                                                            if (api.World.Side.IsServer())
                                                            {
                                                                ei.Die(EnumDespawnReason.PickedUp);
                                                                becc.RunCheckToSeeIfTooManyItemsWereConsumed();
                                                            }

                                                            // Same crafting trigger: no entries left and the
                                                            // slot at index slot0 occupied, server only.
                                                            if (becc.IngredientItems.Count == 0 && !becc.Inventory[(int)ESynthesisRecipeSlot.slot0].Empty)
                                                            {
                                                                if (world.Side.IsServer())
                                                                {
                                                                    becc.RunThaumicFoundryCreateItem(world);
                                                                }
                                                            }

                                                            ForceUpdateForNextIngredient(becc);

                                                            break;
                                                        }
                                                        else
                                                        {
                                                            EjectIncorrectIngredient(world, becc, ei);
                                                            break;
                                                        }
                                                    }
                                                    else if (becc.IngredientItems[recipeSlot.ToString()].ToString().Equals("dravolor:wildcard-elementalcrystalslarge"))
                                                    {
                                                        // Same flow, except that the path must contain
                                                        // "elementalcrystals-" and "-large-".
                                                        if (ei.Itemstack.Collectible.Code.Path.Contains("elementalcrystals-") && ei.Itemstack.Collectible.Code.Path.Contains("-large-"))
                                                        {
                                                            if (becc.Inventory[(int)recipeSlot + 1].Empty)
                                                            {
                                                                becc.Inventory[(int)recipeSlot + 1].Itemstack = ei.Itemstack;
                                                                becc.Inventory.MarkSlotDirty((int)recipeSlot + 1);
                                                            }
                                                            else
                                                            {
                                                                if (becc.Inventory[(int)recipeSlot + 1].Itemstack.Collectible.Code.Equals(ei.Itemstack.Collectible.Code))
                                                                {
                                                                    becc.Inventory[(int)recipeSlot + 1].Itemstack.StackSize += ei.Itemstack.StackSize;
                                                                    becc.Inventory.MarkSlotDirty((int)recipeSlot + 1);
                                                                }
                                                                else
                                                                {
                                                                    EjectIncorrectIngredient(world, becc, ei);
                                                                    break;
                                                                }

                                                            }

                                                            world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"),
                                                                pos.X, pos.Y, pos.Z, null, false, 10, 0.15f
                                                            );

                                                            // Same decrement: one accepted item lowers the
                                                            // outstanding amount by one.
                                                            becc.IngredientAmounts[recipeSlot.ToString()] -= ei.Itemstack.StackSize;

                                                            if (becc.IngredientAmounts[recipeSlot.ToString()] <= 0)
                                                            {
                                                                becc.MarkDirty(true);
                                                                becc.IngredientItems.Remove(recipeSlot.ToString());
                                                                becc.IngredientAmounts.Remove(recipeSlot.ToString());
                                                                becc.MarkDirty(true);
                                                            }

                                                            becc.MarkDirty(true);
                                                            bstfp.MarkDirty(true);

                                                            if (api.World.Side.IsServer())
                                                            {
                                                                ei.Die(EnumDespawnReason.PickedUp);
                                                                becc.RunCheckToSeeIfTooManyItemsWereConsumed();
                                                            }

                                                            if (becc.IngredientItems.Count == 0 && !becc.Inventory[(int)ESynthesisRecipeSlot.slot0].Empty)
                                                            {
                                                                if (world.Side.IsServer())
                                                                {
                                                                    becc.RunThaumicFoundryCreateItem(world);
                                                                }
                                                            }

                                                            ForceUpdateForNextIngredient(becc);

                                                            break;
                                                        }
                                                        else
                                                        {
                                                            EjectIncorrectIngredient(world, becc, ei);

                                                            break;
                                                        }
                                                    }
                                                    else if (becc.IngredientItems[recipeSlot.ToString()].Equals(ei.Itemstack.Collectible.Code))
                                                    {

                                                        // Same storage rule as the wildcard branches: recipe
                                                        // slot N goes to inventory index N+1.
                                                        if (becc.Inventory[(int)recipeSlot + 1].Empty)
                                                        {
                                                            becc.Inventory[(int)recipeSlot + 1].Itemstack = ei.Itemstack;
                                                            becc.Inventory.MarkSlotDirty((int)recipeSlot + 1);
                                                        }
                                                        else
                                                        {
                                                            if (becc.Inventory[(int)recipeSlot + 1].Itemstack.Collectible.Code.Equals(ei.Itemstack.Collectible.Code))
                                                            {
                                                                becc.Inventory[(int)recipeSlot + 1].Itemstack.StackSize += ei.Itemstack.StackSize;
                                                                becc.Inventory.MarkSlotDirty((int)recipeSlot + 1);
                                                            }
                                                           
                                                        }

                                                        world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"),
                                                            pos.X, pos.Y, pos.Z, null, false, 10, 0.15f
                                                        );

                                                        // Same decrement and removal sequence as the
                                                        // wildcard branches.
                                                        becc.IngredientAmounts[recipeSlot.ToString()] -= ei.Itemstack.StackSize;

                                                        if (becc.IngredientAmounts[recipeSlot.ToString()] <= 0)
                                                        {
                                                            becc.MarkDirty(true);
                                                            becc.IngredientItems.Remove(recipeSlot.ToString());
                                                            becc.IngredientAmounts.Remove(recipeSlot.ToString());
                                                            becc.MarkDirty(true);
                                                        }

                                                        becc.MarkDirty(true);
                                                        bstfp.MarkDirty(true);

                                                        // Item removal and the over-consumption check run on
                                                        // the server only.
                                                        if (api.World.Side.IsServer())
                                                        {
                                                            ei.Die(EnumDespawnReason.PickedUp);
                                                            becc.RunCheckToSeeIfTooManyItemsWereConsumed();
                                                        }

                                                        if (becc.IngredientItems.Count == 0 && !becc.Inventory[(int)ESynthesisRecipeSlot.slot0].Empty)
                                                        {
                                                            if (world.Side.IsServer())
                                                            {
                                                                becc.RunThaumicFoundryCreateItem(world);
                                                            }
                                                        }

                                                        ForceUpdateForNextIngredient(becc);

                                                        break;
                                                    }
                                                    else
                                                    {
                                                        // The current slot expects a different exact code,
                                                        // so the item is rejected and nothing is consumed.
                                                        EjectIncorrectIngredient(world, becc, ei);
                                                        break;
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

        /// <summary>
        /// Empty and does not call base, so looking at the portal triggers nothing.
        /// </summary>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {

        }

        /// <summary>
        /// A null drop array means breaking the portal yields no items.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return null;
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            Vec4f outline = new Vec4f(0F, 1F, 1F, 0F);       
            return outline;
        }

        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        /// <summary>
        /// The name shown is the name of the block directly below. That block's GetPlacedBlockName
        /// is called with the position of that block.
        /// </summary>
        public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
        {
            StringBuilder sb = new StringBuilder();

            // AddCopy returns a new position, so pos is unchanged. Example: a portal at (5, 64, 5)
            // reads the block at (5, 63, 5).
            BlockPos belowPos = pos.AddCopy(0,-1,0);
            Block?b = world.BlockAccessor.GetBlock(belowPos);

            sb.Append(b.GetPlacedBlockName(world, belowPos));

            // TrimEnd removes any trailing whitespace from the name returned by the block below.
            return sb.ToString().TrimEnd();
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // The base result is discarded; particle ticks are requested at every position and
            // wind never applies.
            bool ret = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;

            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {     
            // Spawns particles with the synthesis status on every tick, whatever the linked core's
            // actual state is.
            ParticlesRM.SpawnParticleThaumicFoundryPortal(manager, api.World, pos, true, EThaumicFoundryCorePowerStatus.synthesis.ToString());

            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }

        /// <summary>
        /// Runs on the server only. It marks a rejected item with a watched flag and marks the core
        /// dirty; the item entity itself is not killed here.
        /// </summary>
        private void EjectIncorrectIngredient(IWorldAccessor world, BlockEntityStationThaumicFoundryCoreRM becc, EntityItem ingredient)
        {
            if (world.Side.IsClient())
            {
                return;
            }

            // A flagged item returns at once, so repeated contact by the same wrong item only
            // takes effect the first time.
            if (ingredient.WatchedAttributes.GetBool("entityitem-stoptriggeringrustsicknessinsynthesisportal_rm", false))
            {
                return;
            }

            // Starts from the core's block position and shifts by one block along the axis given
            // by the facing in the core block code's last part. Example: a core at (10, 5, 20)
            // ending in "north" gives (10, 5, 21); with no matching facing, the core position is
            // kept.
            Vec3f vec3f = becc.Pos.AddCopy(0,0,0).ToVec3f();

            if (becc.Block.LastCodePart().Equals("north"))
            {
                vec3f = vec3f.AddCopy(0.0f, 0.0f, 1.0f);
            }

            if (becc.Block.LastCodePart().Equals("south"))
            {
                vec3f = vec3f.AddCopy(0.0f, 0.0f, -1.0f);
            }

            if (becc.Block.LastCodePart().Equals("east"))
            {
                vec3f = vec3f.AddCopy(-1.0f, 0.0f, 0.0f);
            }

            if (becc.Block.LastCodePart().Equals("west"))
            {
                vec3f = vec3f.AddCopy(1.0f, 0.0f, 0.0f);
            }

            // Setting and marking the path dirty syncs the flag as a watched attribute, so the
            // check above sees it on later contact.
            if (api.World.Side.IsServer() && !ingredient.WatchedAttributes.GetBool("entityitem-stoptriggeringrustsicknessinsynthesisportal_rm", false))
            {
                ingredient.WatchedAttributes.SetBool("entityitem-stoptriggeringrustsicknessinsynthesisportal_rm", true);
                ingredient.WatchedAttributes.MarkPathDirty("entityitem-stoptriggeringrustsicknessinsynthesisportal_rm");
            }

            becc.MarkDirty(true);
        }

        /// <summary>
        /// Looks for living players within 3.5 blocks, horizontally and vertically, of a point half
        /// a block into x and z and 1.5 blocks below the core's origin.
        /// </summary>
        private void ApplyDebuffsForWrongItem(BlockEntityStationThaumicFoundryCoreRM betfc)
        {
            Vec3d centerPos = betfc.Pos.ToVec3d().AddCopy(0.5f, -1.5f, 0.5f);
            Entity[] entitys = api.World.GetEntitiesAround(
                                        centerPos, 3.5f, 3.5f,
                                        e => (e is EntityPlayer && e.Alive)
                                    );

            // Returns early when no player is in range.
            if (entitys.Length == 0)
            {
                return;
            }

            if (entitys != null)
            {
                for (int j = 0; j < entitys.Count(); ++j)
                {
                    Entity entity = (Entity)entitys.GetValue(j);

                    if (entity is EntityPlayer)
                    {
                        EntityPlayer player = (EntityPlayer)entity;

                        // Next(1, 101) returns 1 to 100 inclusive.
                        int randomNumberDebuff = api.World.Rand.Next(1, 101);

                        // Values 90 to 100 pass, which is 11 of 100 outcomes, so each nearby
                        // player gets about an 11% chance of a debuff packet with 5.
                        if (randomNumberDebuff >= 90)
                        {
                            RMHelpers.SendPacketApplyDebuffRustSickness(5, player);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the core's NextIngredientInRecipe equal to the first remaining ingredient in enum
        /// order, then rechecks the tablet and fuel slots.
        /// </summary>
        private void ForceUpdateForNextIngredient(BlockEntityStationThaumicFoundryCoreRM becc)
        {
            // Only the server updates the field; a client call skips straight to the slot check.
            if ((api.World.Side == EnumAppSide.Server))
            {
                if (becc.IngredientItems != null)
                {
                    foreach (ESynthesisRecipeSlot recipeSlot in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                    {
                        if (becc.IngredientItems.ContainsKey(recipeSlot.ToString()))
                        {
                            // The field is marked dirty only when it actually changes, so repeated
                            // calls with the same ingredient send no update. When no entries
                            // remain, the field keeps its last value.
                            if (becc.NextIngredientInRecipe == null || !becc.NextIngredientInRecipe.Equals(becc.IngredientItems[recipeSlot.ToString()].ToString()))
                            {
                                becc.NextIngredientInRecipe = becc.IngredientItems[recipeSlot.ToString()].ToString();
                                becc.MarkDirty(true);
                            }

                            // Stops at the first remaining slot; only a key in IngredientItems is
                            // needed here, not an amount entry.
                            break;
                        }
                    }
                }
            }

            // Runs on both sides after every call, whether or not the next-ingredient field
            // changed.
            becc.RunChecksForTabletAndFuelSlots(api.World, becc.Pos);            
        }

    }
}
