using System.Text;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

using dravolor.src.common.block.utility;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.system;

namespace dravolor.src.common.blockentity.utility
{
    /// <summary>
    /// Utility block that, while active with a runestone, tends every farmland block in the room
    /// that holds it and sometimes restores dead crops there.
    /// </summary>
    public class BlockEntityUtilityPermafrostMatrixRM : BlockEntityUtilityGenericRM
    {
        public static string? NAME { get; } = "BlockEntityUtilityPermafrostMatrixRM";



        // Constructor
        public BlockEntityUtilityPermafrostMatrixRM() : base()
        {
        }

        // Initialization
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);



        }

        // Block Hover Text
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);



            // A tier of 0 means no runestone is attached, so the block shows the incomplete hint
            // instead of working.
            if (CurrentAttachedRunestoneTier == 0)
            {
                dsc.AppendLine(" ");      // spacer
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-incomplete1"));
            }
        }



        // Block Serialization
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);


        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);


        }

        // Block Right Click
        public override bool OnPlayerRightClick(IPlayer? byPlayer, BlockSelection? blockSel)
        {
            // byPlayer is dereferenced without a null check, so callers must pass a player.
            if (!byPlayer.Entity.RightHandItemSlot.Empty)
            {
                if (byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item)
                {
                    if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null)
                    {
                        // Holding any of these four tools makes the click return false without
                        // calling the base handler, leaving the interaction to the tool.
                        if ( byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM) 
                        {
                            return false;
                        } 
                    }
                }    
            }
            base.OnPlayerRightClick(byPlayer, blockSel);
            return true;
        }



        // Block Break and Destroyed
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer? byPlayer = null)
        {
            base.OnBlockBroken();
        }



        // Block Apply effects
        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier, world, pos);    // Base function check if active.

            // The base call only checks activation; the effect runs only when the block code path
            // carries "-active".
            if (Block.Code.Path.Contains("-active"))
            {
                RunApplyBuffToPlayers(CurrentAttachedRunestoneTier, Api.World, Pos);
            }
        }



        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0) return;

    
            

            // The tier is doubled and capped at 6: tier 1 gives 2, tier 3 gives 6, and tier 4 or
            // higher also gives 6.
            int? attachedrunestonetierampedmax = CurrentAttachedRunestoneTier * 2;
            if (CurrentAttachedRunestoneTier >= 4)
            {
                attachedrunestonetierampedmax = 6;
            }
            // The amped value is passed on, but RunGreenhouseBlockPlacement never reads its tier
            // argument.
            RunGreenhouseBlockPlacement((int)attachedrunestonetierampedmax, Api.World, Pos);
        }




        public void RunGreenhouseBlockPlacement(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            // Without a registered room at this position nothing is tended, so the block must sit
            // inside a room.
            Room? room = Api.ModLoader.GetModSystem<RoomRegistry>().GetRoomForPosition(pos);
            if (room != null)
            {
                BlockPos minPos = new BlockPos(room.Location.X1, room.Location.Y1, room.Location.Z1, 0);
                BlockPos maxPos = new BlockPos(room.Location.X2, room.Location.Y2, room.Location.Z2, 0);
                // Walks every block in the room's bounding box on each call, so cost grows with
                // the room volume.
                Api.World.BlockAccessor.WalkBlocks(minPos, maxPos, delegate (Block block, int x, int y, int z)
                {
                    
                    BlockEntityDeadCrop? deadCrop = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityDeadCrop;
                    if (deadCrop != null)
                    {
                        int chance = Api.World.Rand.Next(1, 101);
                        // Rand.Next(1, 101) yields 1 to 100, so each dead crop has a 2 in 100
                        // chance per call to be restored.
                        if (chance <= 2 && deadCrop.Inventory[0].Itemstack != null)
                        {
                            // Restoring places the block whose id is stored in the dead crop's
                            // first inventory slot, which must hold a stack.
                            Api.World.BlockAccessor.SetBlock(deadCrop.Inventory[0].Itemstack.Id, new BlockPos(x, y, z, 0));
                        }
                    }

                    BlockEntityContainer? containerInventoryId = Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityContainer;
                    if (containerInventoryId != null)
                    {
                        RMReferences.Logger("--------------1 container found!");
                    }

                    if (block is BlockFarmland)
                    {
                        BlockEntityFarmland? bef = world.BlockAccessor.GetBlockEntity(new BlockPos(x,y,z,0)) as BlockEntityFarmland;
                        if (bef != null)
                        {
                            // The farmland is written out to a tree, edited, and read back, so
                            // only the listed keys change and all other state is kept.
                            TreeAttribute tree = new TreeAttribute();
                            bef.ToTreeAttributes(tree);

                      

                            // The flag edits are applied only on the server; the client just marks
                            // the block dirty.
                            if (world.Side.IsServer())
                            {
                                tree.SetInt("roomness", 1);
                                tree.SetBool("ripeCropExposedToFrost", false);
                                tree.SetBool("unripeCropExposedToFrost", false);
                                tree.SetBool("unripeHeatDamaged", false);
                                tree.SetBool("saltExposed", false);
                                bef.FromTreeAttributes(tree, world);
                            }
                            bef.MarkDirty();
                        }
                    }

                }, true);

                // Setting ExitCount to 0 makes the room count as fully enclosed afterwards.
                room.ExitCount = 0;  // this sets the room as an enclosed room for greenhouse brick.
            }
        }
    }
}
