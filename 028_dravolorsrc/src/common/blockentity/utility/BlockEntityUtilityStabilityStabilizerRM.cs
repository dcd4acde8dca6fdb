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
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.system;

namespace dravolor.src.common.blockentity.utility
{
    /// <summary>
    /// Utility block that, while active, sends a stabilize buff to every living player within a
    /// range that grows with runestone tier.
    /// </summary>
    public class BlockEntityUtilityStabilityStabilizerRM : BlockEntityUtilityGenericRM
    {
        public static string? NAME { get; } = "BlockEntityUtilityStabilityStabilizerRM";



        // Constructor
        public BlockEntityUtilityStabilityStabilizerRM() : base()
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



            // Tier 0 means no runestone is attached, so the incomplete hint is shown.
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
            // byPlayer is not null-checked before use, so it must be a real player.
            if (!byPlayer.Entity.RightHandItemSlot.Empty)
            {
                if (byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item)
                {
                    if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null)
                    {
                        // These four tools make the click return false without reaching the base
                        // handler.
                        if (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)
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

            if (Block.Code.Path.Contains("-active"))
            {
                int tier = CurrentAttachedRunestoneTier;
                // The tier is capped at 3, so the range stops growing after tier 3.
                if (tier >= 4)
                {
                    tier = 3;
                }
                RunApplyBuffToPlayers(tier, Api.World, Pos);
            }
        }



        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0) return;

            // Range is tier * 6 + 1 blocks, used both horizontally and vertically: tier 1 gives 7,
            // tier 3 gives 19.
            var scale = attachedrunestonetier * 6f + 1f;
            Entity[]? entities = null;
            // The search is centred on the middle of the block, and the filter keeps only living
            // players.
            entities = Api.World.GetEntitiesAround(Pos.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), scale, scale, (Entity e) => e is EntityPlayer && e.Alive);
            if (entities != null)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    Entity? entity = entities.GetValue(i) as Entity;
                    if (entity is EntityPlayer)
                    {
                        EntityPlayer? player = (EntityPlayer)entity;
                        // Every player in range gets the same value 6, whatever the tier; tier
                        // only changes the range.
                        RMHelpers.SendPacketApplyBuffStabilize(6, player);
                    }
                }
            }

        }
    }
}
