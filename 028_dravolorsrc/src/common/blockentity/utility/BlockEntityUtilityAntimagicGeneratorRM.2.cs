/*
 * Puts a silence debuff on magic-using players near an active antimagic generator, built on the
 * shared generic utility block entity. Each time the base runs its active-effects pass and the
 * block code path contains "-active", the runestone tier is capped at 3. That tier sets the search
 * radius, and every living player flagged as magic-unlocked within it is sent a silence packet.
 * Right clicks made while holding one of four magic tool types are refused before the base handler
 * runs.
 */
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.system;
using System;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.blockentity.utility
{
    public class BlockEntityUtilityAntimagicGeneratorRM : BlockEntityUtilityGenericRM
    {
        public static string NAME { get; } = "BlockEntityUtilityAntimagicGeneratorRM";

        public BlockEntityUtilityAntimagicGeneratorRM()
        {
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);


        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            // A tier of 0 adds the incomplete notice after whatever the base info wrote.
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

        #region Events

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            // Holding a resonator, proto wand, basic wand or spellcasting tool returns false
            // without calling the base handler.
            if (!byPlayer.Entity.RightHandItemSlot.Empty
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null
                && byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM or ItemToolProtoWandRM or ItemToolBasicWandRM or ItemToolSpellcastingRM)
            {
                return false;
            }

            base.OnPlayerRightClick(byPlayer, blockSel);

            // True is returned regardless of what the base handler returns.
            return true;
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken();
        }

        #endregion

        #region BaseMethods
        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier, world, pos);

            if (Block.Code.Path.Contains("-active"))
            {
                int _Tier = CurrentAttachedRunestoneTier;

                // Tiers of 4 and above are clamped to 3, so the radius never exceeds 19.
                if (CurrentAttachedRunestoneTier >= 4) { _Tier = 3; }

                RunApplyBuffToPlayers(_Tier, Api.World, Pos);
            }
        }
        #endregion


        #region Events
        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0) { return; }

            // The radius covers both horizontal and vertical extent: tier 1 gives 7, tier 2 gives
            // 13 and tier 3 gives 19.
            float range = ((attachedrunestonetier * 6) + 1);

            // The watched flag defaults to false, so players who never had it set are excluded.
            Entity[] entities = Api.World.GetEntitiesAround(Pos.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), range, range, e => e is EntityPlayer && e.Alive && e.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false));
            if (entities != null)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    var ent = (Entity)entities.GetValue(i);

                    if (ent is EntityPlayer)
                    {
                        EntityPlayer _player = (EntityPlayer)ent;

                        // Each matching player gets the silence packet on every active-effects
                        // pass while they stay in range.
                        RMHelpers.SendPacketApplyDebuffSilence(6, _player);
                    }
                }
            }
        }
        #endregion
    }
}
