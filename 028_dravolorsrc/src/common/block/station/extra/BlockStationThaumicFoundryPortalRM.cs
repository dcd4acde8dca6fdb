/*
 * Runs a thaumic foundry portal block that does two things on the server each time an entity is
 * inside it. It keeps a rust sickness debuff topped up on any player standing in it. It also pulls
 * dropped item entities into the portal block entity's inventory, but only when that block entity
 * is linked to a foundry core that still exists. Absorbed items are merged into matching slots
 * first and then into empty slots, and the item entity is removed only if its whole stack fit. On
 * the client the block spawns foundry particles on every particle tick and takes its displayed
 * name from the block beneath it. Private helpers flag an item entity once, roll random rust
 * sickness for players near the core, and push the core's next needed ingredient.
 */
using dravolor.src.common.blockentity.station;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.station.extra
{
    /// <summary>
    /// Represents the BlockStationThaumicFoundryPortalRM class.
    /// </summary>
    public class BlockStationThaumicFoundryPortalRM : Block
    {
        /// <summary>
        /// Represents the name of the BlockStationThaumicFoundryPortalRM class.
        /// </summary>
        public static string NAME { get; } = "BlockStationThaumicFoundryPortalRM";

        /// <summary>
        /// The client API, set when the block is loaded on the client side.
        /// </summary>
        public ICoreClientAPI capi;

        /// <summary>
        /// Variable name: ParticleSystem
        /// Type: ParticleSystemRM
        /// 
        /// This variable is used for rendering particle effects in the game. It provides a system for creating, managing, and updating particles such as fire, smoke, or other visual effects. The ParticleSystemRM class is responsible for handling the rendering of these particle effects.
        /// 
        /// Example usage:
        /// ```
        /// blockStationThaumicFoundry.ParticleSystem.InitEntityParticles();
        /// ```
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        /// <summary>
        /// Status effect helper, used on the server to ask whether rust sickness is active on a
        /// player and how many milliseconds of it remain.
        /// </summary>
        private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();

        /// <summary>
        /// Indicates the time when the corresponding code was last executed.
        /// </summary>
        private double lastRunTime = 0;

        /// <summary>
        /// Called when the game is loaded.
        /// </summary>
        /// <param name="api">The ICoreAPI instance.</param>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // The as-cast leaves capi null on the server, so anything that reads it has to run on
            // the client only.
            capi = api as ICoreClientAPI;
            // Particle templates are prepared here, on both sides, before
            // OnAsyncClientParticleTick starts spawning from them.
            this.ParticleSystem.InitEntityParticles();
        }

        /// <summary>
        /// Retrieves the held item info.
        /// </summary>
        /// <param name="inSlot">The item slot.</param>
        /// <param name="dsc">The string builder.</param>
        /// <param name="world">The world accessor.</param>
        /// <param name="withDebugInfo">Whether to include debug info.</param>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
        }

        /// <summary>
        /// Called when the block interaction starts.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="byPlayer">The player who triggered the interaction.</param>
        /// <param name="blockSel">The block selection.</param>
        /// <returns>Whether the interaction was handled.</returns>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        /// <summary>
        /// Method called when an entity is inside this block.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="entity">The entity inside the block.</param>
        /// <param name="pos">The block position.</param>
        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            if (entity == null)
            {
                return;
            }

            // Handling player debuff
            if (world.Side.IsServer() && entity is EntityPlayer player)
            {
                string spellString = ESpellNames.rustsickness.ToString();
                bool activeEffect = this.StatusEffects.IsEffectActive(player, spellString);
                long remaining = this.StatusEffects.GetEffectRemainingMilliseconds(player, spellString);
                // OnEntityInside fires again and again while the player stays in the block, so the
                // debuff is only reapplied when it is missing or has 5000 ms or less left. For
                // example, with 7000 ms remaining nothing happens, while at 4000 ms
                // ApplySpecificDebuff is called again with a duration argument of 5.
                if (activeEffect == false || remaining <= 5000)
                {
                    RMHelpers.ApplySpecificDebuff(ESpellNames.rustsickness.ToString(), 5, player);
                }
            }

            // Player debuff implementation ended

            // Entity item ejection related
            if (entity.WatchedAttributes.GetBool("entityitem-ignoresynthesisportal_rm", false))
            {
                // Entities flagged with this attribute stop here. For players this changes
                // nothing, since everything below handles item entities only.
                return;
            }

            // Only item entities are absorbed. Any other non-player entity reaches the end of the
            // method with no effect.
            if (entity is EntityItem entityItem)
            {
                // No need for client
                if (world.Side.IsClient())
                {
                    return;
                }

                // Dead or empty item entities are skipped. An entity already removed by Die on an
                // earlier tick is therefore not absorbed a second time.
                if (entityItem.Itemstack == null || !entityItem.Alive || entityItem.Itemstack.StackSize <= 0) {
                    return;
                }

                // The portal's block entity holds both the inventory and the link to its core.
                // Without a stored core position the portal counts as unlinked and absorbs
                // nothing.
                BlockEntityStationThaumicFoundryPortalRM beeb = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationThaumicFoundryPortalRM;
                if (beeb == null || beeb.ThaumicFoundryCorePos == null)
                {
                    return;
                }

                // The core must still exist at the stored position. If a different block entity is
                // there, or none, the cast yields null and the item stays in the world.
                BlockEntityStationThaumicFoundryCoreRM becc = world.BlockAccessor.GetBlockEntity(beeb.ThaumicFoundryCorePos.AsBlockPos) as BlockEntityStationThaumicFoundryCoreRM;
                if (becc == null)
                {
                    return;
                }

                // Items go into the portal's own inventory, not the core's. The core is marked
                // dirty afterwards whether or not anything moved, so its state is resent either
                // way.
                bool addedToInventory = TryAddItemStackToInventory(beeb.Inventory, entityItem.Itemstack);
                becc.MarkDirty(true);

                if (addedToInventory)
                {
                    // Only a fully absorbed stack removes the entity, and the removal is reported
                    // as a pickup.
                    entityItem.Die(EnumDespawnReason.PickedUp);
                }
                else
                {
                    // On partial or failed absorption the entity stays in the world.
                    // TryAddItemStackToInventory may have lowered the passed stack's size, so
                    // every watched attribute is marked dirty to send the item's state out again.
                    entityItem.WatchedAttributes.MarkAllDirty();
                }
            }
        }

        /// <summary>
        /// Override this method to perform custom actions when the block is being looked at.
        /// </summary>
        /// <param name="byPlayer">The player looking at the block.</param>
        /// <param name="blockSel">The block selection.</param>
        /// <param name="firstTick">Indicates whether it is the first tick.</param>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
        }

        /// <summary>
        /// Gets the drops.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="pos">The block position.</param>
        /// <param name="byPlayer">The player who broke the block.</param>
        /// <param name="dropQuantityMultiplier">The drop quantity multiplier.</param>
        /// <returns>The drops.</returns>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Breaking the portal yields no drops at all.
            return null;
        }

        /// <summary>
        /// Retrieves the selection color of the given block.
        /// </summary>
        /// <param name="capi">The client API.</param>
        /// <param name="pos">The position of the block.</param>
        /// <returns>The selection color of the block.</returns>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            Vec4f selectionColor = new Vec4f(0, 1f, 1f, 1f);
            return selectionColor;
        }

        /// <summary>
        /// Called when a neighbouring block changes.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="pos">The position of the block.</param>
        /// <param name="neibpos">The position of the neighbouring block.</param>
        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        /// <summary>
        /// Called when an entity collides with this block.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="entity">The entity that collided with this block.</param>
        /// <param name="pos">The position of the block.</param>
        /// <param name="facing">The direction of the collision.</param>
        /// <param name="collideSpeed">The speed of the collision.</param>
        /// <param name="isImpact">Whether the collision was an impact or a regular collision.</param>
        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        /// <summary>
        /// Get the placed block name for a given block position.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="pos">The block position.</param>
        /// <returns>The placed block name.</returns>
        public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The shown name comes from the block one step below, called with that block's own
            // position. TrimEnd strips any trailing whitespace that name carries.
            BlockPos belowPos = pos.AddCopy(0, -1, 0);
            Block nblock = world.BlockAccessor.GetBlock(belowPos);
            stringBuilder.Append(nblock.GetPlacedBlockName(world, belowPos));
            return stringBuilder.ToString().TrimEnd();
        }

        /// <summary>
        /// Determines whether the block should receive client particle ticks.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="player">The player on whom to update the particles.</param>
        /// <param name="pos">The block position.</param>
        /// <param name="isWindAffected">Returns whether the particles are wind affected.</param>
        /// <returns>True if the block should receive client particle ticks, otherwise false.</returns>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // Always returns true, so particle ticks are requested whatever the base class
            // decides, and they are marked as not wind affected.
            bool test = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;
            return true;
        }

        /// <summary>
        /// Method called on each async client particle tick.
        /// </summary>
        /// <param name="manager">The async particle manager.</param>
        /// <param name="pos">The block position.</param>
        /// <param name="windAffectednessAtPos">The wind affectedness at the block position.</param>
        /// <param name="secondsTicking">The number of seconds ticking.</param>
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            // Runs on every client particle tick and always passes the synthesis power status. No
            // core is looked up here, so the portal shows this same effect regardless of the
            // core's state.
            this.ParticleSystem.SpawnParticleThaumicFoundryPortal(manager, api.World, pos, true, EThaumicFoundryCorePowerStatus.synthesis.ToString());
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }

        /// <summary>
        /// Method that ejects the incorrect synthesizer ingredient.
        /// </summary>
        /// <param name="world">The world accessor object.</param>
        /// <param name="becc">The block entity thaumic foundry core object.</param>
        /// <param name="ingredient">The entity item ingredient.</param>
        private void EjectIncorrectIngredient(IWorldAccessor world, BlockEntityStationThaumicFoundryCoreRM becc, EntityItem ingredient)
        {
            // Server only. The first full run sets a flag that makes every later call for the same
            // item return at the next check, so the flagging happens once per item entity.
            if (world.Side.IsClient())
            {
                return;
            }

            if (ingredient.WatchedAttributes.GetBool("entityitem-stoptriggeringrustsicknessinsynthesisportal_rm", false))
            {
                return;
            }

            // Starts from the core position and shifts one block according to the core's facing
            // suffix: north adds 1 to z, south subtracts 1 from z, east subtracts 1 from x, and
            // west adds 1 to x. Any other suffix leaves the core position as it is. For example, a
            // north-facing core at (10, 5, 20) gives (10, 5, 21).
            Vec3f orientation = becc.Pos.AddCopy(0, 0, 0).ToVec3f();
            if (becc.Block.LastCodePart().Equals("north"))
            {
                orientation = orientation.AddCopy(0, 0, 1);
            }

            if (becc.Block.LastCodePart().Equals("south"))
            {
                orientation = orientation.AddCopy(0, 0, -1);
            }

            if (becc.Block.LastCodePart().Equals("east"))
            {
                orientation = orientation.AddCopy(-1, 0, 0);
            }

            if (becc.Block.LastCodePart().Equals("west"))
            {
                orientation = orientation.AddCopy(1, 0, 0);
            }

            // Ejection only happens once
            if (api.World.Side.IsServer())
            {
                // Setting the flag and marking only that attribute path dirty sends the change to
                // clients, so they also see the item as already handled.
                if (!ingredient.WatchedAttributes.GetBool("entityitem-stoptriggeringrustsicknessinsynthesisportal_rm", false))
                {
                    ingredient.WatchedAttributes.SetBool("entityitem-stoptriggeringrustsicknessinsynthesisportal_rm", true);
                    ingredient.WatchedAttributes.MarkPathDirty("entityitem-stoptriggeringrustsicknessinsynthesisportal_rm");
                }
            }

            // The core is marked dirty even when nothing in it changed, so its block entity data
            // is resent.
            becc.MarkDirty(true);
            return;
        }

        /// <summary>
        /// Applies debuffs for the wrong item used in the synthesis portal.
        /// </summary>
        /// <param name="becc">The BlockEntityStationThaumicFoundryCoreRM object.</param>
        private void ApplyDebuffsForWrongItem(BlockEntityStationThaumicFoundryCoreRM becc)
        {
            // The search centre is the middle of the block one and a half blocks below the core
            // position; a core at (10, 5, 20) gives (10.5, 3.5, 20.5). The search box reaches 3.5
            // blocks from that centre both horizontally and vertically and keeps only living
            // players.
            Vec3d center = becc.Pos.ToVec3d().AddCopy(0.5f, -1.5f, 0.5f);
            var entities = api.World.GetEntitiesAround(center, 3.5f, 3.5f, (e) => e is EntityPlayer && e.Alive);
            if (entities.Length == 0) {
                return;
            }

            if (entities != null)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    var entity = entities.GetValue(i);
                    if (entity is EntityPlayer)
                    {
                        EntityPlayer entityPlayer = (EntityPlayer)entity;
                        // Random chance to apply the rust sickness debuff

                        int random = this.api.World.Rand.Next(1, 101);
                        // Rand.Next(1, 101) returns 1 to 100, and the values 90 to 100 pass. Each
                        // player found therefore has an 11 in 100 chance per call of getting rust
                        // sickness with a duration argument of 15.
                        if (random >= 90)
                        {
                            RMHelpers.ApplySpecificDebuff(ESpellNames.rustsickness.ToString(), 15, entityPlayer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forces the synthesizer core to display the next needed ingredient,
        /// if no other ingredients are already accepted by the synthesizer core.
        /// This also checks the items within the tablet and fuel slot,
        /// as they must be valid.
        /// </summary>
        /// <param name="becc">The block entity station thaumic foundry core RM.</param>
        private void ForceUpdateForNextIngredient(BlockEntityStationThaumicFoundryCoreRM becc)
        {
            // Only the server picks the next ingredient, and only when the core has an ingredient
            // map. The tablet and fuel slot checks after this block run in every case.
            if (api.World.Side == EnumAppSide.Server && becc.IngredientItems != null)
            {
                // Slots are visited in enum declaration order, and the loop stops at the first
                // slot the core has an ingredient for, so that earliest slot decides what is
                // shown. The core is marked dirty only when the stored value actually changes,
                // which avoids a resend on every call.
                foreach (ESynthesisRecipeSlot slot in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                {
                    if (becc.IngredientItems.ContainsKey(slot.ToString()))
                    {
                        if (becc.NextIngredientInRecipe == null || !becc.NextIngredientInRecipe.Equals(becc.IngredientItems[slot.ToString()].ToString()))
                        {
                            becc.NextIngredientInRecipe = becc.IngredientItems[slot.ToString()].ToString();
                            becc.MarkDirty(true);
                        }
                        break;
                    }
                }
            }

            // Runs even on the client or when IngredientItems is null, so validating the tablet
            // and fuel slots does not depend on the ingredient update above.
            becc.RunChecksForTabletAndFuelSlots(api.World, becc.Pos);
        }

        /// <summary>
        /// Attempts to add an ItemStack to the specified inventory.
        /// This function first tries to merge the itemStack into existing slots,
        /// and then places any remaining quantity into empty slots if possible.
        /// It checks if there is any remaining portion of the given itemStack after
        /// these operations and returns whether the whole stack was successfully added
        /// to the inventory.
        /// </summary>
        /// <param name="inventory">The InventoryBase object to which the ItemStack will be added.</param>
        /// <param name="itemStack">The ItemStack to be added to the inventory.</param>
        /// <returns>A boolean indicating whether the entire given itemStack was successfully added to the inventory.</returns>
        private bool TryAddItemStackToInventory(InventoryBase inventory, ItemStack itemStack)
        {
            // A null inventory, a null stack or a stack size of zero or less returns false without
            // touching anything.
            if (inventory == null || itemStack == null || itemStack.StackSize <= 0)
            {
                return false;
            }

            // First pass tops up existing stacks that share the incoming stack's collectible code
            // and attributes. Empty slots wait for the second pass, and full slots are
            // skipped.
            foreach (ItemSlot slot in inventory)
            {
                if (slot.Empty)
                {
                    continue;
                }

                if (!slot.Itemstack.Equals(api.World, itemStack))
                {
                    continue;
                }

                int maxStackSize = slot.Itemstack.Collectible.MaxStackSize;
                int spaceLeftInStack = maxStackSize - slot.Itemstack.StackSize;
                if (spaceLeftInStack <= 0)
                {
                    continue;
                }

                // Moves as much as fits. For example, with a maximum of 64, 60 already in the slot
                // and 10 incoming, it moves 4 and leaves 6. The passed stack is decremented in
                // place, so afterwards it holds only what is left over.
                int amountToAdd = Math.Min(spaceLeftInStack, itemStack.StackSize);
                slot.Itemstack.StackSize += amountToAdd;
                itemStack.StackSize -= amountToAdd;
                slot.MarkDirty();

                if (itemStack.StackSize <= 0)
                {
                    return true;
                }
            }

            // Second pass puts the remainder into empty slots, each getting a clone capped at one
            // maximum stack. With a maximum of 64, a remainder of 150 fills three empty slots with
            // 64, 64 and 22, and a remainder of 6 fills one slot with 6.
            foreach (ItemSlot slot in inventory)
            {
                if (!slot.Empty)
                {
                    continue;
                }

                int maxStackSize = itemStack.Collectible.MaxStackSize;
                int amountToAdd = Math.Min(maxStackSize, itemStack.StackSize);

                ItemStack quantityStack = itemStack.Clone();
                quantityStack.StackSize = amountToAdd;

                slot.Itemstack = quantityStack;
                itemStack.StackSize -= amountToAdd;
                slot.MarkDirty();

                if (itemStack.StackSize <= 0)
                {
                    return true;
                }
            }

            // False means part of the stack is left over. Whatever was already merged or placed
            // stays in the inventory, since nothing is rolled back.
            return false;
        }
    }
}
