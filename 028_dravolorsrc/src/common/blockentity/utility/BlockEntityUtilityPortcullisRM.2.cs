using System.Text;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.Client;
using dravolor.src.common.block.utility;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using Vintagestory.API.Server.Network;

namespace dravolor.src.common.blockentity.utility
{
    /// <summary>
    /// Utility block sharing the runestone, hover hint and right-click handling of its siblings;
    /// while active it applies no effect.
    /// </summary>
    public class BlockEntityUtilityPortcullisRM : BlockEntityUtilityGenericRM
    {
        public static string? NAME { get; } = "BlockEntityUtilityPortcullisRM";






        // Constructor
        public BlockEntityUtilityPortcullisRM() : base()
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



            // A tier of 0 means no runestone, so the incomplete hint is appended below a spacer
            // line.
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
            // byPlayer is dereferenced directly, so a null player would throw here.
            if (!byPlayer.Entity.RightHandItemSlot.Empty)
            {
                if (byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item)
                {
                    if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null)
                    {
                        // Any of these four tools makes the click return false and skip the base
                        // handler, so the tool handles the interaction.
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

            // The effect runs only when the block code path contains "-active"; the base call only
            // checks activation.
            if (Block.Code.Path.Contains("-active"))
            {
                RunApplyBuffToPlayers(CurrentAttachedRunestoneTier, Api.World, Pos);
            }
        }



        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            // Returns early when no runestone is attached and does nothing otherwise.
            if (attachedrunestonetier == 0) return;

        }
    }
}
