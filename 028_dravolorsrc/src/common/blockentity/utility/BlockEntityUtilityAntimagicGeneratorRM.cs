/*
 * Runs an anti-magic generator block built on the shared utility block entity. It finds a rune
 * stone next to the block in the direction set by the "position" variant and turns it into a tier,
 * which is stored only when it changes. While the block code contains "-active", each effect pass
 * gives a 5-second silence debuff to every living player in range who has magic unlocked. The
 * range grows with the tier, and tier 4 is capped at 3. Right-clicks with a magic tool in hand are
 * passed on without being handled here.
 */
using dravolor.src.common.block;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.blockentity.utility
{
    public class BlockEntityUtilityAntimagicGeneratorRM : BlockEntityUtilityGenericRM
    {
        public static string NAME { get; } = "BlockEntityUtilityAntimagicGeneratorRM";

        public BlockEntityUtilityAntimagicGeneratorRM() { }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            // A tier of 0 means no valid rune stone was found, so an extra tooltip line shows that
            // the generator is incomplete.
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
            //Activate/Deactivate generator
            if (//Ignore any item or block not a magic tool (wand/staff/resonator)
                !byPlayer.Entity.RightHandItemSlot.Empty && //Player is holding a item/block
                byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && //If an item, then ignore everything except a valid tool (item)
                byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null && //valid item
                (
                    (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM ||
                    byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM ||
                    byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM)
                    ||
                    byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolStaffRM
                )
                )
            {
                // Returning false without calling the base lets the held wand, staff or resonator
                // handle the click instead of this block.
                return false;
            }

            base.OnPlayerRightClick(byPlayer, blockSel);
            return true;
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
        }

        public override void OnBlockBroken(IPlayer? byPlayer = null)
        {
            base.OnBlockBroken(null);
        }

        public override void RunApplyActiveEffects(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            base.RunApplyActiveEffects(attachedrunestonetier, world, pos);
            // Silencing runs only for the active block variant; the base effects above run in
            // either state.
            if (this.Block.Code.Path.Contains("-active"))
            {
                int tierLevel = CurrentAttachedRunestoneTier;
                // Tier 4 from moonstone or bloodstone is capped at 3, so the largest radius is 19
                // rather than 25.
                if (CurrentAttachedRunestoneTier >= 4)
                {
                    tierLevel = 3;
                }
                RunApplyBuffToPlayers(tierLevel, this.Api.World, this.Pos);
            }
        }

        public void RunApplyBuffToPlayers(int attachedrunestonetier, IWorldAccessor world, BlockPos pos)
        {
            if (attachedrunestonetier == 0) { return; } //If runestone is incomplete, don't activate

            // The radius is tier × 6 + 1, so tier 1 gives 7, tier 2 gives 13 and tier 3 gives 19.
            float radius = (attachedrunestonetier * 6) + 1; //7 to 19

            //Get nearby living players with magic unlocked
            Entity[] entities = Api.World.GetEntitiesAround(Pos.AddCopy(0.5f, 0.5f, 0.5f).ToVec3d(), radius, radius,
                e => e is EntityPlayer && e.Alive && e.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false));
            // The filter has already kept only living players with the magic-unlocked flag; the
            // loop casts each one to EntityPlayer for the debuff call.
            if (entities != null)
            {
                for (int i = 0; i < entities.Count(); i++)
                {
                    Entity target = (Entity)entities.GetValue(i);
                    if (target is not EntityPlayer) { continue; }
                    EntityPlayer eplayer = (EntityPlayer)target;

                    // Applied again on every effect pass, so a player who stays in range keeps
                    // being silenced.
                    RMHelpers.ApplySpecificDebuff(ESpellNames.silence.ToString(), 5, eplayer); //Silence for 5 seconds

                }
            }
        }

        public override void CheckForAttachedRunestoneBlock(int yIn, IWorldAccessor world, BlockPos pos)
        {
            //Fail error checks
            if (pos == null || Block?.Code == null)
            {
                // If the position or the block code is missing, the tier is reset to 0, which
                // disables the effects and shows the incomplete tooltip.
                SetAttachedRunestoneTier(0);
                return;
            }

            // yIn is the distance from the generator to the rune stone along the attachment
            // direction.
            BlockPos runestonepos = GetRelativeRunestonePosition(pos, yIn);
            Block block = world.BlockAccessor.GetBlock(runestonepos);
            int runetierblock = GetRunestoneTier(block);

            SetAttachedRunestoneTier(runetierblock);
        }

        private BlockPos GetRelativeRunestonePosition(BlockPos pos, int yIn)
        {
            //Fail error checks
            if (pos == null)
            {
                return null;
            }

            //Check what direction the item was attached to
            var position = Block?.Variant?["position"];
            // Each facing maps to an offset. For example, "north" with yIn 1 checks the block one
            // step toward negative Z, while an unknown or missing variant falls back to the "up"
            // offset.
            switch (position)
            {
                case "up": return pos.AddCopy(0, yIn, 0);
                case "down": return pos.AddCopy(0, -yIn, 0);
                case "north": return pos.AddCopy(0, 0, -yIn);
                case "south": return pos.AddCopy(0, 0, yIn);
                case "east": return pos.AddCopy(yIn, 0, 0);
                case "west": return pos.AddCopy(-yIn, 0, 0);
                default: return pos.AddCopy(0, yIn, 0);
            }
        }

        private int GetRunestoneTier(Block block)
        {
            //Fail error checks
            if (block == null || block.Id == 0 || block.Code == null)
            {
                return 0;
            }
            // Air (id 0), missing blocks and blocks without a code all give tier 0 before any code
            // test.
            string superblockcode = block.Code.Path;

            //True Ender check
            if ((block is BlockMoonstoneRM || block is BlockBloodstoneRM) && 
                (superblockcode.Contains("-moonstone") || superblockcode.Contains("-bloodstone")))
            {
                // This check comes before the BlockRunestoneRM type test, so moonstone and
                // bloodstone blocks with a matching code reach tier 4 even if they are not that
                // type.
                return 4;
            }

            if (block is not BlockRunestoneRM)
            {
                return 0;
            }

            // Codes are tested from highest tier to lowest, so a code holding more than one tier
            // marker gets the highest tier.
            if (superblockcode.Contains("-mastercraft"))
            {
                return 3;
            }
            else if (superblockcode.Contains("-advanced"))
            {
                return 2;
            }
            else if (superblockcode.Contains("-basic"))
            {
                return 1;
            }
            else return 0;
        }

        private void SetAttachedRunestoneTier(int potencyTier)
        {
            // Writing only on change avoids marking the entity dirty on every check;
            // MarkDirty(false) sends the new state to clients without asking for a redraw.
            if (CurrentAttachedRunestoneTier == potencyTier) { return; }
            CurrentAttachedRunestoneTier = potencyTier;

            this.MarkDirty(false);
        }

    }
}
