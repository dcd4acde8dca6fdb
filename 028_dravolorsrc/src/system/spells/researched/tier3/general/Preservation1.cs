/*
 * Resets spoilage and hardening progress for every item stored in the container block the player
 * has selected, and shows neutral-coloured particles on the target while casting. On stop, the
 * player's current block selection is visited as a single block; only blocks from the game domain
 * are handled. Each non-empty slot has its Perish and Harden transition state set to zero and is
 * marked dirty, the effect packet is sent, and the failure flag is cleared. The sound plays on the
 * server, and mana is spent only if a container entity sits at the selected position.
 */
using System;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.system.spells.researched.tier3.general
{
    public class Preservation1 : SpellBase
    {
        public Preservation1() : base(ESpellNames.preservation1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.PRESERVATION1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.PRESERVATION1_BASE_CASTTIME;
            Stats = DravoLor.configSpell.PRESERVATION1_BASE_STATS;
            Range = DravoLor.configSpell.PRESERVATION1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Draws particles on the ray-traced target each tick while casting and always returns
        /// false; the actual effect uses the player's block selection at stop time.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                var blockposrt = RayTraceDestinationSelectedBlockPosition(player, Range);
                if (blockposrt != null)
                {
                    var targetvec = blockposrt.ToVec3d();

                    int minr = 120;
                    int ming = 120;
                    int minb = 120;

                    int maxr = 220;
                    
                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, targetvec.AsBlockPos, minr, ming, minb, maxr, 115, 115, 115, 35, 0.75f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                bool errormessage = true;

                // The stop handler relies on the player's BlockSelection, not on a ray trace over
                // Range.
                if (player.BlockSelection == null)
                {
                    this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                }
                else
                {
                    ICachingBlockAccessor blockAccessor = player.World.GetCachingBlockAccessor(false, false);

                    // Both corners are copies of the same position, so WalkBlocks visits only the
                    // selected block.
                    BlockPos pos1 = player.BlockSelection.Position.AddCopy(0, 0, 0);
                    BlockPos pos2 = player.BlockSelection.Position.AddCopy(0, 0, 0);

                    blockAccessor.Begin();
                    blockAccessor.WalkBlocks(pos1, pos2, delegate (Block block, int x, int y, int z)
                    {
                        // Blocks whose code domain is not "game" are skipped entirely, leaving the
                        // failure flag set so the player sees a wrong-block message.
                        if (!block.Code.Domain.Equals("game")) return;

                        BlockEntityContainer container = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityContainer;
                        if (container != null)
                        {
                            foreach (ItemSlot stackslot in container.Inventory)
                            {
                                // Only occupied slots are reset and marked dirty so the change is
                                // synced.
                                if (!stackslot.Empty)
                                {
                                    ResetPreservationTransitions(stackslot.Itemstack);
                                    stackslot.MarkDirty();
                                }
                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0), 4, this.Id);

                            errormessage = false;
                        }
                    }, false);
                    blockAccessor.Dispose();

                    if (errormessage)
                    {
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");
                    }

                    if ((byEntity.World.Side).IsServer())
                    {
                        byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.BlockSelection.Position.X, player.BlockSelection.Position.Y, player.BlockSelection.Position.Z, null, 1f, 16f, 1f);
                    }

                    // Mana is charged from a separate lookup of the selected position: present
                    // container means charge, otherwise no cost.
                    BlockEntityContainer beccss = player.World.BlockAccessor.GetBlockEntity(new BlockPos((int)player.BlockSelection.Position.X, (int)player.BlockSelection.Position.Y, (int)player.BlockSelection.Position.Z, 0)) as BlockEntityContainer;
                    if (beccss != null)
                    {
                        ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling is always allowed and does nothing else.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
        /// <summary>
        /// Walks the collectible's transition definitions and sets the stack's state to 0 for each
        /// Perish or Harden entry; other transition types are kept. A null stack, collectible or
        /// transition list leaves the stack unchanged.
        /// </summary>
        private void ResetPreservationTransitions(ItemStack? stack)
        {
            if (stack == null) return;
            if (stack.Collectible == null) return;

            var transitions = stack.Collectible.TransitionableProps;
            if (transitions == null) return;

            foreach (var t in transitions)
            {
                if (t.Type == EnumTransitionType.Perish)
                {
                    stack.Collectible.SetTransitionState(stack, EnumTransitionType.Perish, 0);
                }

                if (t.Type == EnumTransitionType.Harden)
                {
                    stack.Collectible.SetTransitionState(stack, EnumTransitionType.Harden, 0);
                }
            }
        }
        /// <summary>
        /// Moves perish progress back by the given hours by editing the first transitionedHours
        /// value, clamped at zero: 10 minus 4 gives 6, and 3 minus 5 gives 0. Returns without
        /// change if the stack, state tree or that attribute is absent, or the array is empty.
        /// </summary>
        private void ExtendPerishTransition(ItemStack? stack, float hours)
        {
            if (stack == null) return;

            var state = stack.Attributes.GetTreeAttribute("transitionstate");
            if (state == null) return;
            if (!state.HasAttribute("transitionedHours")) return;

            if (state["transitionedHours"] is FloatArrayAttribute arr &&
                arr?.value != null && arr.value.Length > 0)
            {
                arr.value[0] = Math.Max(0, arr.value[0] - hours);
            }
        }
    }
}
