/*
 * While its block code marks it active and a runestone is attached, each effect pass turns the
 * runestone tier into a depth and walks the column from this block down that many blocks. In that
 * column, each dead crop has a small chance to be turned back into a block. Any farmland has its
 * roomness forced to 1 and its frost, heat and salt flags cleared on the server. Farmland state is
 * changed by writing its block entity to a tree, editing the tree and reading it back in.
 */
using System;
using System.Text;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using ProtoBuf;

namespace dravolor.src.common.blockentity.utility
{
  public class BlockEntityUtilityPermafrostMatrixRM: BlockEntityUtilityGenericRM
  {
    public static string NAME { get; } = "BlockEntityUtilityPermafrostMatrixRM";
    public BlockEntityUtilityPermafrostMatrixRM()
    {

    }


        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            // Tier 0 means no runestone is attached, and RunApplyBuffToPlayers then does nothing,
            // so the tooltip marks the block as incomplete.
            if (CurrentAttachedRunestoneTier == 0)
            {
                dsc.AppendLine(" ");
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-incomplete1"));
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
        }

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // The four spellcasting tools leave the click unhandled here and skip the base
            // handler; anything else reaches the base and reports the click as handled.
            if (!byPlayer.Entity.RightHandItemSlot.Empty
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null
                && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM|| byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM))
                return false;

            // call "base class" OnPlayerRightdClick
            base.OnPlayerRightClick(byPlayer, blockSel);

            return true;
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(null);
        }

        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier, world, pos);
            // The base effects always run; the column work happens only for a block code
            // containing "-active".
            if (Block.Code.Path.Contains("-active"))
            {
                RunApplyBuffToPlayers(CurrentAttachedRunestoneTier, Api.World, Pos);
            }
        }

        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0)
                return;

            // The depth grows by two blocks per tier and is capped at six: tier 1 gives 2, tier 2
            // gives 4, and tier 3 or higher gives 6. The zero check uses the argument, but the
            // depth is taken from CurrentAttachedRunestoneTier.
            int range = (CurrentAttachedRunestoneTier) * 2;

            if (CurrentAttachedRunestoneTier >= 4)
                range = 6;

            RunGreenhouseBlockPlacement(range, Api.World, Pos);
        }

        /// <summary>
        /// The first parameter is used as a depth, not a tier. The walk covers the single column
        /// from pos itself down to pos minus that value.
        /// </summary>
        public void RunGreenhouseBlockPlacement(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            BlockAccess.Begin();
            Room room = Api.ModLoader.GetModSystem<RoomRegistry>().GetRoomForPosition(pos.UpCopy());
            bool isroomed = room.Location.ContainsOrTouches(pos.X, pos.Y+1, pos.Z);


            BlockAccess.WalkBlocks(pos.AddCopy(0,0,0), pos.AddCopy(0,-attachedrunestonetier,0), delegate (Block block, int x, int y, int z)
            {
              BlockEntityDeadCrop bedc = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, pos.dimension)) as BlockEntityDeadCrop;
              if (bedc != null)
              {
                // Next(1, 101) returns 1 to 100, and only r of 1 or 2 revives the crop, a 2%
                // chance for each dead crop on each pass.
                int r = Api.World.Rand.Next(1, 100 + 1);
                  if (2 >= r && bedc.Inventory[0].Itemstack != null)
                  {
                      // The dead crop is replaced by the block whose id is that of the stack in
                      // its first inventory slot.
                      Api.World.BlockAccessor.SetBlock(bedc.Inventory[0].Itemstack.Id, new BlockPos(x, y, z, pos.dimension));
                  }
              }

                BlockEntityContainer bec = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, pos.dimension)) as BlockEntityContainer;
                if (bec != null)
                {
                  RMReferences.Logger("--------------1 container found!");
                }

                //farmland fixed roomeness
                if (block is BlockFarmland)
                {
                    BlockEntityFarmland entityrb = world.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, pos.dimension)) as BlockEntityFarmland;
                    if (entityrb != null)
                    {
                        // The current farmland state is written to a fresh tree, the keys below
                        // overwrite their values, and FromTreeAttributes loads them back, so every
                        // other stored value is kept.
                        TreeAttribute tree = new TreeAttribute();
                        entityrb.ToTreeAttributes(tree);
                        // Only call this on server
                        if (world.Side.IsServer())
                        {
                            // These values are forced on every pass, so any exposure or damage
                            // flag the farmland set since the last pass is reset.
                            tree.SetInt("roomness", 1);
                            tree.SetBool("ripeCropExposedToFrost", false);
                            tree.SetBool("unripeCropExposedToFrost", false);
                            tree.SetBool("unripeHeatDamaged", false);
                            tree.SetBool("saltExposed", false);
                            entityrb.FromTreeAttributes(tree, world);
                        }

                        // The farmland is marked dirty on both sides, although only the server
                        // changes its state above.
                        entityrb.MarkDirty(true);
                    }
                }
            });

            MarkDirty(true);
        }
  }
}
