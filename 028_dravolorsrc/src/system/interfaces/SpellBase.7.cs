using System;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.interfaces
{
    /// <summary>
    /// Base for spells. UseSpell does nothing by default, so a subclass that does not override it
    /// gives a spell with no effect.
    /// </summary>
    public abstract class SpellBase : ISpell
    {
        // ========== INSTANCE METHODS ==========

        /// <summary>
        /// Gets the direction blocks in the range should target.
        /// Default uses the original vanilla targeting, intended for findblock to replicate the vanilla effect.
        /// </summary>
        protected virtual Vec3i GetNewBuildDirection(Block block, ItemSlot slot, IWorldAccessor world, EntityPlayer player, float radius)
        {
            BlockSelection bs = player.BlockSelection;
            Vec3i direction;
            // The axis of the clicked face picks which components may be non-zero.
            // rotateYByDefault moves the Y component into X or Z. For example, a Y-face click on a
            // block with rotateYByDefault gives (1, 0, 1) before the facing is applied.
            switch (bs.Face.Axis)
            {
                case EnumAxis.X:
                    direction = new Vec3i(0, block.shape.rotateYByDefault ? 1 : 0, block.shape.rotateYByDefault ? 0 : 1);
                    break;
                case EnumAxis.Y:
                    direction = new Vec3i(1, 0, block.shape.rotateYByDefault ? 1 : 0);
                    break;
                default:
                    direction = new Vec3i(1, block.shape.rotateYByDefault ? 0 : 1, 0);
                    break;
            }

            // Only the first letter of the facing code is passed to Cardinal.FromInitial, so the
            // facing is a unit horizontal vector.
            Vec3i facing = Cardinal.FromInitial(player.Pos.GetFacing().Code[0]).Normali;
            // Y is kept as it is while X and Z are multiplied by the facing. Facing along X
            // therefore clears Z, and facing along Z clears X. A (1, 0, 1) direction with facing
            // (0, 0, -1) becomes (0, 0, -1).
            direction = new Vec3i(direction.X * facing.X, direction.Y, direction.Z * facing.Z);
            return direction;
        }

        public virtual void UseSpell(ItemSlot slot, IWorldAccessor world, EntityPlayer player, IMagicPlayerManager magicmanager)
        { }

        /// <summary>
        /// Helper method to compute the build direction based on the block's shape properties and the player's facing direction.
        /// This replicates some vanilla logic for determining the direction to place blocks after they are picked.
        /// <br></br><br></br>
        /// This is a static helper method that can be used by both the SpellBase class and the external helper classes (SpellHelper) its based on.
        /// </summary>
        public static Vec3i GetBuildDirectionStatic(BlockSelection bs, IWorldAccessor world, BlockPos pos, Block block, EntityPlayer player)
        {
            // The caller hands in the caster, whose facing sets the direction; the server has no
            // selected player of its own to take it from.
            Vec3i diray;
            // Same per-axis table and facing multiply as GetNewBuildDirection, so the two methods
            // must be changed together.
            switch (bs.Face.Axis)
            {
                case EnumAxis.X:
                    diray = new Vec3i(0, block.shape.rotateYByDefault ? 1 : 0, block.shape.rotateYByDefault ? 0 : 1);
                    break;
                case EnumAxis.Y:
                    diray = new Vec3i(1, 0, block.shape.rotateYByDefault ? 1 : 0);
                    break;
                default:
                    diray = new Vec3i(1, block.shape.rotateYByDefault ? 0 : 1, 0);
                    break;
            }

            Vec3i facing = Cardinal.FromInitial(player.Pos.GetFacing().Code[0]).Normali;
            diray = new Vec3i(diray.X * facing.X, diray.Y, diray.Z * facing.Z);
            return diray;

        }
        /// <summary>
        /// A helper method to handle the logic for breaking blocks in the specified radius, 
        /// including checking for claims, handling special blocks, and spawning drops for special cases.
        /// <br></br>
        /// To allow more mods to harvest their own blocks, we do a waterfall of checks of the block before opting to call world.GetBlock and then BreakBlock.
        /// </summary>
        protected virtual void BreakSpecificBlocks(int radius, ItemSlot slot, IWorldAccessor world, Block block, EntityPlayer player, BlockPos pos, bool silkTouch)
        {
            // This checks the block passed in. The lambda's parameter below hides it, so every
            // block in the walk is tested again on its own.
            if (block.Id == 0) return;

            IPlayer player1 = player.Player;
            // Caching accessor with both flags false. Breaks in the listed branches go through it,
            // not through world.BlockAccessor.
            ICachingBlockAccessor BlockAccess = world.GetCachingBlockAccessor(false, false);

            // Walks the cube from pos minus radius to pos plus radius on each axis, corners
            // included. Radius 1 visits 27 positions, radius 2 visits 125, and radius 0 visits
            // only pos.
            world.BlockAccessor.WalkBlocks(pos.AddCopy(-radius, -radius, -radius), pos.AddCopy(radius, radius, radius), (block, x, y, z) =>
            {
                // Exit if the block is air
                if (block.Id == 0) return;

                // Claims are checked for every position, not once at the centre. A claim edge
                // inside the cube leaves those blocks untouched, and on the client nothing is
                // broken at all.
                if (player.World.Side != EnumAppSide.Server
                    || !player.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z, 0), EnumBlockAccessFlags.BuildOrBreak))
                {
                    return; // not on the server, or no permission
                }

                BlockPos foundPos = new BlockPos(x, y, z, 0);

                // ======================= SPECIAL BLOCK LOGIC  =======================
                // For certain blocks, we break the block directly through the caching accessor,
                // or break it and drop a specific item
                if (block is BlockForestFloor)
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block is BlockSoil)
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block is BlockSoilDeposit)
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block is BlockTermiteMound)
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block is BlockStalagSection)
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("packeddirt"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("drypackeddirt"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("muddygravel"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("soil-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("rock-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }

                // ======================= GAME DOMAIN BLOCKS =======================
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("bonysoil"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("rammed-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("sludgygravel"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("strawbedding"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("sand-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("sandwavy-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("gravel-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("stonepath"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("drystone"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("daub-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("cobbleskull-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("cobblestone-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("cobblestonestairs-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("cobblestoneslab-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("cobblestonefan-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("rockslab-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("rockpolished-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("polishedrockold-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("diamond-stone-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("stonebricks-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("stonebrickslab-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("stonebrickstairs-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("packedglacierice"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("snowlayer-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("snowblock"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("lakeice"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }
                else if (block.Code.Domain.Equals("game")
                    && block.Code.Path.Contains("glacierice"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                }

                // ======================= DRAVOLOR DOMAIN BLOCKS =======================
                else if (block.Code.Domain.Equals("dravolor")
                     && block.Code.Path.Contains("magicstationcelestialprism-normal-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                    // Fetch block & drop
                    var dbp = player.World.GetBlock(new AssetLocation("dravolor:magicstationcelestialprism-normal-north"));
                    // The item spawns at the centre of the broken block with zero velocity.
                    player.World.SpawnItemEntity(new ItemStack(dbp), new Vec3d(x + 0.5, y + 0.5, z + 0.5), new Vec3d(0, 0, 0));
                }
                else if (block.Code.Domain.Equals("dravolor")
                     && block.Code.Path.Contains("magicstationdevouringvoid-normal-"))
                {
                    BlockAccess.BreakBlock(foundPos, player1, 1f);
                    // Fetch block & drop
                    var dc = player.World.GetBlock(new AssetLocation("dravolor:magicstationdevouringvoid-normal-north"));
                    player.World.SpawnItemEntity(new ItemStack(dc), new Vec3d(x + 0.5, y + 0.5, z + 0.5), new Vec3d(0, 0, 0));
                }
            });
        }

        /// <summary>
        /// Special helper method that let you breaks blocks like the vanilla game when you use the /blockinfo command with item code.
        /// Use this when at all possible for breaking blocks.
        /// <br></br><br></br>
        /// This is a non-static version of the BreakBlockLegacy method, which can be called directly from the SpellBase class.
        /// It just invokes the static method with the relevant parameters.
        /// </summary>
        protected virtual void BreakBlockLegacy(BlockSelection bs, Block block, EntityPlayer player, IWorldAccessor world, Vec3d initialPos, bool addinitialPosToDrops = false)
        {
            BreakBlockLegacyStatic(bs, block, player, world, initialPos, addinitialPosToDrops);
        }
        /// <summary>
        ///  Special helper method that let you breaks blocks like the vanilla game when you use the /blockinfo command with item code.
        ///  Use this when at all possible for breaking blocks.
        ///  <br></br><br></br>
        ///  This is effectively an overload of the Block.OnBlockBreaking method, but with more control over the drop position and additional logic for certain blocks.
        ///  <br></br><br></br>
        ///  The bs is where you want the blocke broken from, block is the block to break (or block place block at), player is the player breaking the block (or placing block), world is the world, initialPos is the position to break the block at, and addinitialPosToDrops is a flag to indicate whether to add the initialPos to the drops (in the case of blockpick you may not necessarily always pick from a certain spot).
        /// </summary>
        public static void BreakBlockLegacyStatic(BlockSelection bs, Block block, EntityPlayer player, IWorldAccessor world, Vec3d initialPos, bool addinitialPosToDrops = false)
        {
            ItemSlot slot;
            slot = player.LeftHandItemSlot;

            // Only acts when the left hand holds an ItemMagicStaff. Otherwise it returns before
            // claims, drops or world changes.
            if (slot.Itemstack?.Collectible is ItemMagicStaff magicstaffobj)
            {
                // Determine if we should drop the block when broken
                bool droppickup = false;

                // Per-staff-type toggle stored as "<type>SpellDoesMine". If it is missing or
                // false, nothing is broken.
                if (slot.Itemstack.Attributes.HasAttribute(magicstaffobj.Variant["type"] + "SpellDoesMine"))
                {
                    droppickup = slot.Itemstack.Attributes.GetBool(magicstaffobj.Variant["type"] + "SpellDoesMine");
                }

                if (droppickup == false)
                {
                    return;
                }
            }
            else
            {
                return; 
            }

            // Without claim access, the block is marked dirty. This makes clients redraw the
            // unchanged block rather than keep a local break.
            if (!world.Claims.TryAccess(player.Player, bs.Position, EnumBlockAccessFlags.BuildOrBreak))
            {
                world.BlockAccessor.MarkBlockDirty(bs.Position.Copy());
                return;
            }

            // The client stops after the claim check, so only the server changes blocks and spawns
            // drops.
            if (world.Side == EnumAppSide.Client)
            {
                return;
            }

            int parentBlockId = 0;
            if (block is BlockCrop blockCrop)
            {
                // Counts as failed when CropProps is null or the roll is above BreakDropChance.
                // For example, with BreakDropChance 0.3, a roll of 0.5 fails.
                bool failed = (blockCrop.CropProps == null || world.Rand.NextDouble() > blockCrop.CropProps.BreakDropChance);

                if (!failed)
                {
                    // On success the crop is replaced with its parent block: the crock content
                    // block when the soil variant is "kettle", otherwise the infertile crockless
                    // block. It is placed after the break below, since the break clears this position.
                    parentBlockId = (ushort)(blockCrop.Variant["soil"].Equals("kettle") ? blockCrop.parentCrockContentBlock.Id : blockCrop.parentInfertileCrocklessBlock.Id);
                }
            }

            // Holding Ctrl passes 0.1 instead of 1 as the breaking amount. A result at or below
            // zero counts as fully broken.
            if (block.OnBlockBreaking(world, bs.Position, bs, player.Controls.CtrlKey ? 0.1f : 1f) <= 0f)
            {
                // The block entity's OnBlockBroken is called only when the block drops. It runs
                // before SetBlock(0), so the block entity is still present at that
                // point.
                if (block.DropBlocks)
                {
                    BlockEntity blockEntity = world.BlockAccessor.GetBlockEntity(bs.Position);
                    blockEntity?.OnBlockBroken();
                }
                world.BlockAccessor.SetBlock(0, bs.Position);
                block.OnBlockBroken(world, bs.Position, player.Player);
            }
            else
            {
                // If it is not fully broken, the block is still removed, and the inventory manager
                // handles the break. Silktouch comes from the held stack's
                // MagicCollectibleBehavior toggle and is false without that behavior.
                world.BlockAccessor.SetBlock(0, bs.Position);
                player.Player.InventoryManager.OnHandleBlockBroken(player.Player, slot,
                                                                   player.LeftHandItemSlot.Itemstack is ItemStack stackInHand && stackInHand.Collectible.HasBehavior<MagicCollectibleBehavior>()
                                                                   ? MagicCollectibleBehavior.GetToggleValues(stackInHand, "silktouch")
                                                                   : false);
            }

            if (parentBlockId != 0)
            {
                world.BlockAccessor.SetBlock(parentBlockId, bs.Position);
            }

            // Drops a picked stack at initialPos only when it differs from the broken position, so
            // a pick at the same spot is not dropped twice.
            if (addinitialPosToDrops)
            {
                if (!(bs.Position.X == initialPos.X && bs.Position.Y == initialPos.Y && bs.Position.Z == initialPos.Z))
                {
                    world.SpawnItemEntity(block.OnPickBlock(world, initialPos.AsBlockPos), initialPos, null);
                }
            }

            // block.Drops is spawned at the block centre on both paths above, in addition to any
            // drops those calls make themselves. A null entry, or a roll that gives nothing, spawns
            // nothing.
            var harvestedDrops = block.Drops;
            var droppos = new Vec3d(bs.Position.X + 0.5, bs.Position.Y + 0.5, bs.Position.Z + 0.5);

            if (harvestedDrops != null)
            {
                harvestedDrops.Foreach(harvestedStack => { ItemStack next = harvestedStack?.GetNextItemStack(1f); if (next != null) world.SpawnItemEntity(next, droppos, null); });
            }
        }
        #region Deprecated
        /// <summary>
        /// A helper method to handle the logic for breaking blocks in the specified radius, 
        /// including checking for claims, handling special blocks, and spawning drops for special cases.
        /// <br></br>
        /// To allow more mods to harvest their own blocks, we do a waterfall of checks of the block before opting to call world.GetBlock and then BreakBlock.
        /// <br></br>
        /// <br></br>
        /// This is deprecated as it doesn't really allow mods to create their own custom handling for specific blocks.
        /// Use the instance version, BreakSpecifcBlocks, unless you need to call this from a static context.
        /// </summary>
        [Obsolete("Use the instance version, BreakSpecifcBlocks")]
        public virtual void BreakSpecificBlocksStatic(int radius, ItemSlot slot, IWorldAccessor world, Block block, EntityPlayer player, BlockPos pos, bool silkTouch)
        {
            BreakSpecificBlocks(radius, slot, world, block, player, pos, silkTouch);
        }
        #endregion
    }
}
