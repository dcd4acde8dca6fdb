/*
 * Burns entities, checks land claims and fills the interaction help for the baking top block. A
 * collision on the DOWN facing hurts only while the block entity's sheet is above 55 degrees. The
 * help lists every item and block that has baking properties, found by scanning the whole registry
 * each time the help is built.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace ObteLix
{
    /// <summary>
    /// Block for the baking top. Player use and burning both go to the BlockEntityObteLixBakingtop
    /// at this position, so the block does little without one.
    /// </summary>
    public class BlockObteLixBakingSurface : Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection bs)
        {
            // Refusing here returns false before the block entity is looked up, so nothing on the
            // sheet changes for a player without use rights.
            if (!world.Claims.TryAccess(byPlayer, bs.Position, EnumBlockAccessFlags.Use))
            {
                return false;
            }
            if (world.BlockAccessor.GetBlockEntity(bs.Position) is BlockEntityObteLixBakingtop be)
            {
                return be.OnPlayerInteract(byPlayer, bs);
            }
            // Falls back to the base block only when no baking-top block entity exists at this
            // position.
            return base.OnBlockInteractStart(world, byPlayer, bs);
        }

        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing,
            Vec3d collideSpeed, bool isImpact)
        {
            // Lower threshold and weaker hit than the stovetop: above 55 degrees each collision
            // deals 0.45 fire damage from the block centre.
            if (facing == BlockFacing.DOWN)
            {
                if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityObteLixBakingtop be &&
                    be.SheetTemperature > 55)
                {
                    entity.ReceiveDamage(new DamageSource
                    {
                        Source = EnumDamageSource.Block,
                        SourceBlock = this,
                        Type = EnumDamageType.Fire,
                        SourcePos = pos.ToVec3d().Add(0.5, 0.5, 0.5)
                    }, 0.45f);
                }
            }
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        /// <summary>
        /// Three hints. Plain right-click places a bakeable, ctrl plus right-click fills the sheet,
        /// and the pickup hint carries no item stacks. The first two each call GetBakeableStacks,
        /// so the registry is scanned twice per call.
        /// </summary>
        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world,
            BlockSelection selection, IPlayer forPlayer)
        {
            return new[]
            {
                new WorldInteraction()
                {
                    ActionLangCode = "obtelix:interaction-placebakeable",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = GetBakeableStacks(world)
                },
                new WorldInteraction()
                {
                    ActionLangCode = "obtelix:interaction-fillbakingsheet",
                    HotKeyCode = "ctrl",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = GetBakeableStacks(world)
                },
                new WorldInteraction()
                {
                    ActionLangCode = "obtelix:interaction-pickup-baked",
                    MouseButton = EnumMouseButton.Right
                }
            };
        }

        /// <summary>
        /// Walks all registered items, then all blocks, and adds one stack of size one for each
        /// whose attributes contain "bakingProperties". Null entries are skipped, and if nothing
        /// matches the result is an empty array.
        /// </summary>
        ItemStack[] GetBakeableStacks(IWorldAccessor world)
        {
            List<ItemStack> list = new List<ItemStack>();
            foreach (Item item in world.Items)
            {
                if (item?.Attributes?["bakingProperties"] != null)
                {
                    list.Add(new ItemStack(item));
                }
            }
            foreach (Block block in world.Blocks)
            {
                if (block?.Attributes?["bakingProperties"] != null)
                {
                    list.Add(new ItemStack(block));
                }
            }
            return list.ToArray();
        }
    }
}
