// Source file: dravolor/src/common/blockentity/utility/BlockEntityUtilityBotanicalMatrixRM.cs

using dravolor.src.common.network.packet;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.system.room;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Client.Tesselation;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;


namespace dravolor.src.common.blockentity.utility
{
    /// <summary>
    /// Fixed string equal to the class name, held in a static property so it can be read without an
    /// instance.
    /// </summary>
    public class BlockEntityUtilityBotanicalMatrixRM : BlockEntityUtilityGenericRM
    {
        public static string NAME { get; } = "BlockEntityUtilityBotanicalMatrixRM";

        public BlockEntityUtilityBotanicalMatrixRM() : base()
        {
            
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }

        #region Forgotten ReactorCore
        /// <summary>
        /// Adds the base block info first. When no runestone is attached (tier 0), it then adds a
        /// blank line and the localized "incomplete" note, so that note always comes last in the
        /// tooltip.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            if (CurrentAttachedRunestoneTier == 0)
            {
                dsc.AppendLine(" ");
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-utilityblock-incomplete1"));
            }
        }
        #endregion

        #region Forgotten ReactorCore
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
        }
        #endregion

        #region Forgotten ReactorCore
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
        }
        #endregion

        #region Forgotten ReactorCore
        /// <summary>
        /// Returns false without calling the base handler when the right hand holds a resonator,
        /// proto wand, basic wand or spellcasting tool. Otherwise it runs the base handler and
        /// returns true.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // The Empty test comes first so that Itemstack is never read from an empty slot. The
            // Class and null checks guard the type tests that follow.
            if (!byPlayer.Entity.RightHandItemSlot.Empty &&
               byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item &&
               byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null &&
               (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || 
               byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM ||
               byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || 
               byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
                return false;

            base.OnPlayerRightClick(byPlayer, blockSel);

            // The base handler's return value is ignored, so any other held item, or an empty
            // hand, reports the click as handled.
            return true;
        }
        #endregion

        #region Forgotten ReactorCore
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }
        #endregion

        #region Forgotten ReactorCore
        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken();
        }
        #endregion

        #region Forgotten ReactorCore
        /// <summary>
        /// Base effects always run first. The greenhouse pass runs only when the block code path
        /// contains "-active". That pass uses the entity's CurrentAttachedRunestoneTier, Api.World
        /// and Pos, not the arguments passed in.
        /// </summary>
        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier, world, pos);

            if(Block.Code.Path.Contains("-active"))
            {
                RunApplyBuffToPlayers(CurrentAttachedRunestoneTier, Api.World, Pos);
            }
        }
        #endregion

        #region Forgotten ReactorCore
        /// <summary>
        /// Converts the runestone tier into a horizontal radius and starts the greenhouse pass. A
        /// tier of 0 in the argument stops it before anything is touched.
        /// </summary>
        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0)
                return;

            // The radius is twice the current tier: tier 1 gives 2 and tier 2 gives 4. Tier 3
            // would give 6, and tier 4 or higher is set to 6, so the radius never exceeds 6.
            int radiusxzz = CurrentAttachedRunestoneTier * 2;
            if(CurrentAttachedRunestoneTier >= 4)
            {
                radiusxzz = 6;
            }


            RunGreenhouseBlockPlacement(radiusxzz, Api.World, Pos);

            return;
        }
        #endregion

        #region Forgotten ReactorCore
        /// <summary>
        /// The first parameter is used as the horizontal half-width of the area to scan, not as a
        /// tier. A value of 0 returns at once.
        /// </summary>
        public void RunGreenhouseBlockPlacement(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if(attachedrunestonetier == 0)
            {
                return;
            }

            Room room = Api.World.Api.ModLoader.GetModSystem<RoomRegistry>().GetRoomForPosition(Pos);
            BlockPos bposoffset = Pos.AddCopy(0, 0, 0);
            BlockPos bposoffset2 = Pos.AddCopy(0, 0, 0);

            // The scanned box runs from -r to +r on X and Z and from -1 to +1 on Y around the
            // block. For r = 6 that is 13 × 3 × 13 = 507 positions.
            bposoffset = Pos.AddCopy(-attachedrunestonetier, -1, -attachedrunestonetier);
            bposoffset2 = Pos.AddCopy(attachedrunestonetier, 1, attachedrunestonetier);
            BlockAccess.Begin();
            BlockAccess.WalkBlocks(bposoffset, bposoffset2, delegate (Block _block, int x, int y, int z)
            {
                BlockEntityDeadCrop bedc = Api.World.BlockAccessor.GetBlockEntity(new(x, y, z)) as BlockEntityDeadCrop;

                if(bedc != null)
                {
                    // Next(1, 101) returns 1 to 100, so the `<= 2` test passes for about 2% of
                    // dead-crop positions on each pass.
                    int vint = Api.World.Rand.Next(1, 101);
                    if (vint <= 2 && bedc.Inventory[0].Itemstack != null)
                    {
                        // Replaces the dead crop with the block whose id equals the id of the
                        // stack in its first inventory slot. Nothing is placed when that slot is
                        // empty.
                        Api.World.BlockAccessor.SetBlock(bedc.Inventory[0].Itemstack.Id, new(x, y, z));
                    }
                }

                if (_block is BlockFarmland)
                {
                    BlockEntityFarmland beq = world.BlockAccessor.GetBlockEntity(new(x, y, z)) as BlockEntityFarmland;

                    if (beq != null)
                    {
                        // The farmland's state is copied into a fresh tree, edited, and read back,
                        // so only the listed keys change.
                        TreeAttribute tree = new TreeAttribute();
                        beq.ToTreeAttributes(tree);

                        // Only the server changes the values. It sets roomness to 1 and clears the
                        // frost, heat-damage and salt flags before reloading the tree into the
                        // farmland.
                        if (world.Side.IsServer())
                        {
                            tree.SetInt("roomness", 1);
                            tree.SetBool("ripeCropExposedToFrost", false);
                            tree.SetBool("unripeCropExposedToFrost", false);
                            tree.SetBool("unripeHeatDamaged", false);
                            tree.SetBool("saltExposed", false);
                            beq.FromTreeAttributes(tree, world);
                        }
                        // Runs on both sides, even when the tree was not changed.
                        beq.MarkDirty(true);
                    }
                }
            });

            return;
        }
        #endregion

    }
}
