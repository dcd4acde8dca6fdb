/*
 * Runs on the server when a player walks or stands on top of this block, and restores one
 * durability point to one damaged item the player carries. OnEntityCollide filters collisions by
 * side, face and vertical speed. TriggerForgeEffect then applies a cooldown that is kept per
 * player and per block position in the player's watched attributes. RepairPlayerItems searches the
 * character, hotbar and backpack inventories in that order and stops at the first damaged item.
 * The hammer sound and the four particle bursts play only when a repair actually happened.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;

namespace Esoterica
{
    public class BlockoEsotericaForge : Block
    {
        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
            
            // Only collisions with the top face are handled, and only on the server, so the
            // cooldown write and the durability change happen once rather than on both sides.
            if (world.Side == EnumAppSide.Server && facing == BlockFacing.UP)
            {
                EntityPlayer player = entity as EntityPlayer;
                // The cast yields null for non-player entities, so they are ignored. Any vertical
                // speed at or below 0.01 passes, which rules out only entities moving upward
                // faster than that.
                if (player != null && collideSpeed.Y <= 0.01)
                {
                    TriggerForgeEffect(world, player, pos);
                }
            }
        }

        private void TriggerForgeEffect(IWorldAccessor world, EntityPlayer player, BlockPos pos)
        {
            // The key embeds the block coordinates, so each forge position keeps its own cooldown
            // per player. For example, a block at (10, 64, -3) uses key
            // forgeblock_cooldown_10_64_-3. A player who has never triggered this block reads 0.
            long lastForge = player.WatchedAttributes.GetLong($"forgeblock_cooldown_{pos.X}_{pos.Y}_{pos.Z}", 0);
            long currentTime = world.ElapsedMilliseconds;
            
            // Five-second window in elapsed world milliseconds. With lastForge 12000, currentTime
            // 15000 gives a difference of 3000 and returns, while 17500 proceeds. A stored time
            // later than the current clock fails the first test, so the cooldown does not block.
            if (lastForge <= currentTime && currentTime - lastForge < 5000)
            {
                return;
            }
            
            // The timestamp is written before checking whether anything needs repair. A visit that
            // repairs nothing, or a dead player, still starts a new five-second cooldown.
            player.WatchedAttributes.SetLong($"forgeblock_cooldown_{pos.X}_{pos.Y}_{pos.Z}", currentTime);
            
            if (player.Alive)
            {
                bool repaired = RepairPlayerItems(player);
                
                // Feedback is tied to the repair result, so standing on the forge with fully
                // repaired gear is silent.
                if (repaired)
                {
                    world.Logger.Debug($"Forge block repaired item(s) for player at {pos}");
                    PlayHammerSound(world, pos);
                    SpawnForgeParticles(world, pos);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one item gains durability, so each trigger repairs at most one
        /// item. Search order is character, then hotbar, then backpack, each from slot index 0
        /// upward.
        /// </summary>
        private bool RepairPlayerItems(EntityPlayer player)
        {
            bool itemRepaired = false;
            // Points restored per trigger, shared by all three inventory loops.
            int repairAmount = 1;
            
            IPlayer playerObj = player.Player;
            // Without an IPlayer there is no inventory manager to search, so nothing is repaired.
            if (playerObj == null) return false;
            
            // Try character inventory first
            IInventory characterInv = playerObj.InventoryManager.GetOwnInventory("character");
            if (characterInv != null)
            {
                for (int i = 0; i < characterInv.Count; i++)
                {
                    ItemSlot slot = characterInv[i];
                    if (slot != null && !slot.Empty)
                    {
                        ItemStack stack = slot.Itemstack;
                        if (stack != null)
                        {
                            // Items reporting a maximum durability of zero or less have no
                            // durability to restore and are skipped.
                            int maxDur = stack.Collectible.GetMaxDurability(stack);
                            if (maxDur > 0)
                            {
                                int currentDur = stack.Collectible.GetRemainingDurability(stack);
                                if (currentDur < maxDur)
                                {
                                    // Clamped to the maximum. For example, 57 of 60 becomes 58,
                                    // and the cap only matters if repairAmount is raised above the
                                    // remaining gap.
                                    int newDur = Math.Min(currentDur + repairAmount, maxDur);
                                    // Durability is written straight into the stack's "durability"
                                    // attribute rather than through a collectible method.
                                    stack.Attributes.SetInt("durability", newDur);
                                    // Marks the slot changed so the new durability reaches the
                                    // client.
                                    slot.MarkDirty();
                                    itemRepaired = true;
                                    // The early return ends the whole method, so later inventories
                                    // are never searched once an item is repaired.
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            
            // Try hotbar if character didn't have items
            IInventory hotbarInv = playerObj.InventoryManager.GetOwnInventory("hotbar");
            // Because every repair returns immediately, itemRepaired is still false whenever this
            // point is reached. The hotbar is scanned only when no character slot needed repair.
            if (hotbarInv != null && !itemRepaired)
            {
                for (int i = 0; i < hotbarInv.Count; i++)
                {
                    ItemSlot slot = hotbarInv[i];
                    if (slot != null && !slot.Empty)
                    {
                        ItemStack stack = slot.Itemstack;
                        if (stack != null)
                        {
                            int maxDur = stack.Collectible.GetMaxDurability(stack);
                            if (maxDur > 0)
                            {
                                int currentDur = stack.Collectible.GetRemainingDurability(stack);
                                if (currentDur < maxDur)
                                {
                                    int newDur = Math.Min(currentDur + repairAmount, maxDur);
                                    stack.Attributes.SetInt("durability", newDur);
                                    slot.MarkDirty();
                                    itemRepaired = true;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            
            // Try backpack if hotbar and character didn't have items
            IInventory backpackInv = playerObj.InventoryManager.GetOwnInventory("backpack");
            // Same per-slot check as the character and hotbar loops, applied last to the backpack.
            if (backpackInv != null && !itemRepaired)
            {
                for (int i = 0; i < backpackInv.Count; i++)
                {
                    ItemSlot slot = backpackInv[i];
                    if (slot != null && !slot.Empty)
                    {
                        ItemStack stack = slot.Itemstack;
                        if (stack != null)
                        {
                            int maxDur = stack.Collectible.GetMaxDurability(stack);
                            if (maxDur > 0)
                            {
                                int currentDur = stack.Collectible.GetRemainingDurability(stack);
                                if (currentDur < maxDur)
                                {
                                    int newDur = Math.Min(currentDur + repairAmount, maxDur);
                                    stack.Attributes.SetInt("durability", newDur);
                                    slot.MarkDirty();
                                    itemRepaired = true;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            
            // Reached only when no slot in the three inventories held a damaged durable item, so
            // this returns false.
            return itemRepaired;
        }

        private void PlayHammerSound(IWorldAccessor world, BlockPos pos)
        {
            AssetLocation soundLoc = new AssetLocation("esoterica:sounds/hammer1");
            // Plays at the block centre with randomized pitch, a range of 16 blocks and full
            // volume. A null player means no player is excluded from hearing it.
            world.PlaySoundAt(soundLoc, pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5, null, true, 16, 1f);
        }

        private void SpawnForgeParticles(IWorldAccessor world, BlockPos pos)
        {
            Random rand = new Random();
            // Gives between 15 and 24 sparks, since Next(10) returns 0 to 9.
            int particleCount = 15 + rand.Next(10);
            
            // Top-face centre of the block, which is the base for the spark, heat and glow
            // emitters.
            Vec3d blockCenter = pos.ToVec3d().Add(0.5, 1.0, 0.5);
            
            // Hot sparks rising from the forge
            SimpleParticleProperties sparkParticles = new SimpleParticleProperties()
            {
                MinPos = blockCenter.AddCopy(-0.4, 0.1, -0.4),
                AddPos = new Vec3d(0.8, 0.3, 0.8),
                MinVelocity = new Vec3f(-0.05f, 0.3f, -0.05f),
                AddVelocity = new Vec3f(0.1f, 0.4f, 0.1f),
                GravityEffect = -0.05f, // Light gravity to let them float
                LifeLength = 2f,
                addLifeLength = 1.5f,
                MinSize = 0.15f,
                MaxSize = 0.35f,
                MinQuantity = particleCount,
                Color = ColorUtil.ToRgba(255, 255, 150, 0),
                ParticleModel = EnumParticleModel.Quad,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.15f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.6f),
                SelfPropelled = true
            };

            // Spawn positions fall between MinPos and MinPos plus AddPos, here an 0.8 by 0.3 by
            // 0.8 box centred over the top face.
            world.SpawnParticles(sparkParticles);
            
            // Yellow heat shimmer
            SimpleParticleProperties heatParticles = new SimpleParticleProperties()
            {
                MinPos = blockCenter.AddCopy(-0.3, 0.2, -0.3),
                AddPos = new Vec3d(0.6, 0.2, 0.6),
                MinVelocity = new Vec3f(-0.3f, 0.4f, -0.3f),
                AddVelocity = new Vec3f(0.6f, 0.5f, 0.6f),
                GravityEffect = 0.3f,
                LifeLength = 1f,
                addLifeLength = 0.8f,
                MinSize = 0.1f,
                MaxSize = 0.25f,
                MinQuantity = 8,
                Color = ColorUtil.ToRgba(255, 255, 255, 50),
                ParticleModel = EnumParticleModel.Cube,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.2f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f)
            };

            // Positive gravity makes these cubes arc back down, unlike the floating sparks and
            // glow.
            world.SpawnParticles(heatParticles);
            
            // Atmospheric fire glow effects
            SimpleParticleProperties atmosphericBurst = new SimpleParticleProperties()
            {
                MinPos = blockCenter.AddCopy(-0.5, 0.3, -0.5),
                AddPos = new Vec3d(1, 0.8, 1),
                MinVelocity = new Vec3f(-0.08f, 0.1f, -0.08f),
                AddVelocity = new Vec3f(0.16f, 0.15f, 0.16f),
                GravityEffect = -0.02f, // Very slow rise
                LifeLength = 3f,
                addLifeLength = 2f,
                MinSize = 0.2f,
                MaxSize = 0.4f,
                MinQuantity = 10,
                Color = ColorUtil.ToRgba(255, 255, 200, 0),
                ParticleModel = EnumParticleModel.Quad,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.SINUS, 0.25f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.3f),
                SelfPropelled = true
            };

            // The glow box is a full 1 by 0.8 by 1, so it spreads slightly beyond the block's
            // edges horizontally.
            world.SpawnParticles(atmosphericBurst);
            
            // Steam/smoke above forge
            SimpleParticleProperties steamParticles = new SimpleParticleProperties()
            {
                MinPos = pos.ToVec3d().Add(0.2, 0.05, 0.2),
                AddPos = new Vec3d(0.6, 0.1, 0.6),
                MinVelocity = new Vec3f(-0.05f, 0.1f, -0.05f),
                AddVelocity = new Vec3f(0.1f, 0.15f, 0.1f),
                GravityEffect = -0.03f,
                LifeLength = 1.2f,
                addLifeLength = 0.8f,
                MinSize = 0.3f,
                MaxSize = 0.6f,
                MinQuantity = 5,
                Color = ColorUtil.ToRgba(200, 255, 100, 0),
                ParticleModel = EnumParticleModel.Quad,
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.4f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -0.8f)
            };

            // Steam is positioned from the block origin rather than the top-face centre, so it
            // starts 0.05 to 0.15 above the block's base, inside the block's own space.
            world.SpawnParticles(steamParticles);
        }
    }
}
