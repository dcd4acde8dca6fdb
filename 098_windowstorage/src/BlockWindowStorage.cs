/*
 * Handles player interaction with the window storage block. A sneaking interaction toggles the
 * open state of whichever of the three window block entities is present, and plays a swoosh sound.
 * Otherwise the held item is put in, or, with an empty hand, an item is taken out. After a
 * successful put or take, the block is swapped between its "lit" and "unlit" state variants,
 * depending on whether any stored item emits light. The entity's serialized state is carried
 * across the swap, and on the client the open or closed animation is restarted from private fields
 * read by reflection.
 */
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Client;
using Cairo;
using Vintagestory.API.Server;
using Vintagestory.API.Config;

namespace windowstorage
{
    public class BlockWindowStorage : BlockMoldRack
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockEntity be = world.BlockAccessor.GetBlockEntity(blockSel.Position);

            // 处理潜行交互（开关）
            if (byPlayer.Entity.Controls.Sneak)
            {
                // Sneaking always returns true and so consumes the interaction, even when the
                // entity is none of the three types and nothing toggles. Item interaction
                // therefore never happens while sneaking.
                bool toggled = false;
                if (be is BEWindowStorageSliding sliding)
                {
                    sliding.ToggleOpen();
                    toggled = true;
                }
                else if (be is BEWindowStorageHopper hopper)
                {
                    hopper.ToggleOpen();
                    toggled = true;
                }
                else if (be is BEWindowStorageAwning awning)
                {
                    awning.ToggleOpen();
                    toggled = true;
                }

                if (toggled)
                {
                    PlayToggleSound(world, byPlayer);
                }
                return true;
            }

            // 处理物品交互
            bool itemInteracted = false;

            if (be is BEWindowStorageSliding slidingBE)
                itemInteracted = HandleItemInteraction(slidingBE, byPlayer, blockSel);
            else if (be is BEWindowStorageHopper hopperBE)
                itemInteracted = HandleItemInteraction(hopperBE, byPlayer, blockSel);
            else if (be is BEWindowStorageAwning awningBE)
                itemInteracted = HandleItemInteraction(awningBE, byPlayer, blockSel);

            // 如果物品交互成功，检测并更新灯光状态
            if (itemInteracted)
            {
                // The `as` cast gives null when the entity is not a BlockEntityMoldRack, and
                // UpdateLightVariant then returns without changing anything.
                UpdateLightVariant(world, blockSel.Position, be as BlockEntityMoldRack);
            }

            return itemInteracted;
        }

        /// <summary>
        /// The parameter is dynamic, so TryTake and TryPut are bound at run time against the
        /// concrete entity type. A type lacking either method throws a runtime binder exception
        /// rather than failing to compile.
        /// </summary>
        private bool HandleItemInteraction(dynamic be, IPlayer byPlayer, BlockSelection blockSel)
        {
            var activeSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

            if (activeSlot.Empty)
                return be.TryTake(byPlayer, blockSel);
            else
                return be.TryPut(activeSlot, blockSel);
        }

        private void PlayToggleSound(IWorldAccessor world, IPlayer byPlayer)
        {
            // The sound plays one block above the player's position, with a range of 16 blocks and
            // volume 0.8.
            world.PlaySoundAt(new AssetLocation("game", "sounds/effect/swoosh.ogg"),
                byPlayer.Entity.Pos.X,
                byPlayer.Entity.Pos.Y + 1,
                byPlayer.Entity.Pos.Z,
                byPlayer,
                false,
                16,
                0.8f);
        }

        private void UpdateLightVariant(IWorldAccessor world, BlockPos pos, BlockEntityMoldRack be)
        {
            if (be == null) return;

            // 检查BE内部是否有亮的物品
            bool hasLightItem = false;
            // A slot counts as lit when the third HSV component (brightness) of its item's light
            // is above zero. For example, LightHsv [4, 2, 14] passes while [4, 2, 0] does not. The
            // scan stops at the first match.
            for (int i = 0; i < be.Inventory.Count; i++)
            {
                var itemStack = be.Inventory[i].Itemstack;
                if (itemStack?.Collectible?.LightHsv != null && itemStack.Collectible.LightHsv[2] > 0)
                {
                    hasLightItem = true;
                    break;
                }
            }

            // 获取当前方块
            var currentBlock = world.BlockAccessor.GetBlock(pos);
            
            // 根据状态获取新方块
            string newState = hasLightItem ? "lit" : "unlit";
            var newBlockCode = currentBlock.CodeWithVariant("state", newState);
            var newBlock = world.GetBlock(newBlockCode);

            // Null means no block is registered under the derived code. Equality means the block
            // is already in the wanted state, so the costly swap is skipped.
            if (newBlock == null || newBlock == currentBlock) return;

            // 保存BE的完整状态
            ITreeAttribute beTree = new TreeAttribute();
            // The snapshot is taken before SetBlock so that items and open state can be written
            // into whatever entity exists at this position after the replacement.
            be.ToTreeAttributes(beTree);

            // 替换方块
            world.BlockAccessor.SetBlock(newBlock.Id, pos);

            // 获取新的BE并恢复完整状态
            BlockEntity newBe = world.BlockAccessor.GetBlockEntity(pos);
            // If the new block has no entity, the snapshot is discarded and the stored contents
            // are not restored anywhere.
            if (newBe != null)
            {
                // 恢复完整状态（包括物品、动画状态等）
                newBe.FromTreeAttributes(beTree, world);
                
                // 强制标记为需要更新
                newBe.MarkDirty(true);
            }

            // 标记方块需要更新
            world.BlockAccessor.MarkBlockDirty(pos);
            world.BlockAccessor.MarkBlockEntityDirty(pos);
            
            // 额外通知周围方块更新光照
            for (int dx = -1; dx <= 1; dx++)
            {
                // The loop covers a 3×3×3 cube, 27 positions including the block itself, which was
                // already marked above.
                for (int dy = -1; dy <= 1; dy++)
                {
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        world.BlockAccessor.MarkBlockDirty(pos.AddCopy(dx, dy, dz));
                    }
                }
            }
            
            // 客户端专门处理动画恢复
            if (world.Side == EnumAppSide.Client)
            {
                // newBe may be null here, which RestoreAnimation checks.
                RestoreAnimation(newBe);
            }
        }
        
        private void RestoreAnimation(BlockEntity be)
        {
            if (be == null) return;

            // 获取BE的动画工具
            var animUtilField = be.GetType().GetField("animUtil", BindingFlags.NonPublic | BindingFlags.Instance);
            if (animUtilField == null) return;
            
            var animUtil = animUtilField.GetValue(be) as BlockEntityAnimationUtil;
            if (animUtil == null) return;
            
            // 获取当前状态
            var isOpenField = be.GetType().GetField("isOpen", BindingFlags.NonPublic | BindingFlags.Instance);
            if (isOpenField == null) return;
            
            // The field value is unboxed, so the cast throws if "isOpen" is declared with a type
            // other than bool.
            bool isOpen = (bool)isOpenField.GetValue(be);
            
            // 动画名称
            string openAnim = "swingopen";
            string closedAnim = "swingclosed";
            
            // Any entity that is neither sliding nor hopper, including the awning, keeps the
            // "swing" animation names.
            if (be is BEWindowStorageSliding)
            {
                openAnim = "slideopen";
                closedAnim = "slideclosed";
            }
            else if (be is BEWindowStorageHopper)
            {
                openAnim = "open";
                closedAnim = "closed";
            }
            
            // 强制重置动画状态
            animUtil.StopAnimation(openAnim);
            animUtil.StopAnimation(closedAnim);
            
            // 设置新的动画状态，使用配置的动画速度
            animUtil.StartAnimation(new AnimationMetaData() 
            { 
                Animation = isOpen ? openAnim : closedAnim, 
                Code = isOpen ? openAnim : closedAnim, 
                AnimationSpeed = WindowStorageConfig.Current.AnimationSpeed 
            });
        }
    }
}
