// Source file: dravolor/src/common/blockentity/utility/BlockEntityUtilityEternalForgeRM.cs

using dravolor.src.common.network.packet;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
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


namespace dravolor.src.common.blockentity.utility
{
    public class BlockEntityUtilityEternalForgeRM : BlockEntityUtilityGenericRM
    {
        /// <summary>
        /// Fixed string equal to the class name, held in a static property so it can be read
        /// without an instance.
        /// </summary>
        public static string NAME { get; } = "BlockEntityUtilityEternalForgeRM";

        public BlockEntityUtilityEternalForgeRM() : base()
        {
            
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }

        #region Forgotten ReactorCore
        /// <summary>
        /// Appends the localized "incomplete" note after the base info, preceded by a blank line,
        /// only while no runestone is attached (tier 0).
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
        /// Returns false without calling the base handler when the right hand holds any of the four
        /// listed tool types. Any other held item, or an empty hand, runs the base handler and
        /// returns true, whatever the base handler returned.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Empty is checked first so that Itemstack is not read from an empty slot.
            if (!byPlayer.Entity.RightHandItemSlot.Empty &&
               byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item &&
               byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null &&
               (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM ||
               byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM ||
               byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM ||
               byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
                return false;

            base.OnPlayerRightClick(byPlayer, blockSel);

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
        /// Base effects always run first. The forge's own step is called only when the block code
        /// path contains "-active". It is passed CurrentAttachedRunestoneTier rather than the tier
        /// argument.
        /// </summary>
        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier, world, pos);

            if (Block.Code.Path.Contains("-active"))
            {
                RunApplyBuffToPlayers(CurrentAttachedRunestoneTier, Api.World, Pos);
            }
        }
        #endregion

        #region Forgotten ReactorCore
        /// <summary>
        /// Both the tier-0 guard and the normal path return without changing any state.
        /// </summary>
        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0)
                return;

            return;
        }
        #endregion
    }
}
