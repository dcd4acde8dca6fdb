/*
 * Defines a botanical matrix block that adds tier-scaled client particles on top of the shared
 * BlockUtilityGenericRM behaviour. The particle tick fires only when the block entity is a
 * BlockEntityUtilityBotanicalMatrixRM that is not paused and the block is an active variant. It
 * then spawns a base effect, a burst at a point pushed toward the block's facing, and outer-area
 * particles whose count grows with the attached runestone tier. GetParticleCenter derives that
 * burst point from the last part of the block code. Other overrides defer to the base class.
 */
using dravolor.src.common.blockentity.utility;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.utility
{
    public class BlockUtilityBotanicalMatrixRM : BlockUtilityGenericRM
    {
        public static string NAME { get; } = "BlockUtilityBotanicalMatrixRM";
        public BlockUtilityBotanicalMatrixRM()
        {
        }
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            base.OnBeingLookedAt(byPlayer, blockSel, firstTick);
        }
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityUtilityBotanicalMatrixRM blockEntity)
            {
                // Burst origin, shifted toward the facing named in the block code; see
                // GetParticleCenter.
                Vec3d particleCenter = GetParticleCenter(pos);

                if (!blockEntity.IsUtilityBlockPaused)
                {
                    if (Code.Path.Contains("-active"))
                    {
                        ParticleSystem.SpawnParticleBotanicalMatrix(manager, api.World, pos, true, "onrequiresessenceneutral");
                        // Ten burst spawns per tick normally, cut to one when the
                        // REDUCEDPARTICLES_MODE config flag is set.
                        int particlesToSpawn = 10;
                        if (DravoLor.config.REDUCEDPARTICLES_MODE) { particlesToSpawn = 1; }
                        for (int i = 0; i < particlesToSpawn; i++)
                        {
                            ParticleSystem.SpawnParticleBotanicalMatrixBurst(manager, api.World, particleCenter, true, "onrequiresessenceanything");
                        }

                        // One outer-area spawn always happens and the tier checks below add more:
                        // tier 1 gives 2 spawns, tier 2 gives 3, tier 3 gives 4 and tier 4 gives
                        // 5, while tier 0 or any other value gives 1. Each spawn receives the
                        // tier.
                        ParticleSystem.SpawnParticleBotanicalMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", blockEntity.CurrentAttachedRunestoneTier);
                        if (blockEntity.CurrentAttachedRunestoneTier == 1) { ParticleSystem.SpawnParticleBotanicalMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", blockEntity.CurrentAttachedRunestoneTier); }
                        if (blockEntity.CurrentAttachedRunestoneTier == 2)
                        {
                            ParticleSystem.SpawnParticleBotanicalMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", blockEntity.CurrentAttachedRunestoneTier);
                            ParticleSystem.SpawnParticleBotanicalMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", blockEntity.CurrentAttachedRunestoneTier);
                        }
                        if (blockEntity.CurrentAttachedRunestoneTier == 3)
                        {
                            ParticleSystem.SpawnParticleBotanicalMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", blockEntity.CurrentAttachedRunestoneTier);
                            ParticleSystem.SpawnParticleBotanicalMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", blockEntity.CurrentAttachedRunestoneTier);
                            ParticleSystem.SpawnParticleBotanicalMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", blockEntity.CurrentAttachedRunestoneTier);

                        }
                        if (blockEntity.CurrentAttachedRunestoneTier == 4)
                        {
                            ParticleSystem.SpawnParticleBotanicalMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", blockEntity.CurrentAttachedRunestoneTier);
                            ParticleSystem.SpawnParticleBotanicalMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", blockEntity.CurrentAttachedRunestoneTier);
                            ParticleSystem.SpawnParticleBotanicalMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", blockEntity.CurrentAttachedRunestoneTier);
                            ParticleSystem.SpawnParticleBotanicalMatrixOuterArea(manager, api.World, pos, true, "onrequiresessenceneutral", blockEntity.CurrentAttachedRunestoneTier);

                        }
                    }
                }
                
            }
        }
        /// <summary>
        /// Starts at the block centre (pos plus 0.5 on each axis) and moves 0.33 blocks toward the
        /// side named by the last code part. For example, pos (10, 64, -3) facing "north" gives
        /// (10.5, 64.5, -2.83). Any other last code part leaves the centre unchanged.
        /// </summary>
        private Vec3d GetParticleCenter(BlockPos pos)
        {
            double yOffset = 0.33;

            string facing = LastCodePart(0);
            Vec3d particleCenter = pos.ToVec3d().Add(0.5, 0.5, 0.5);

            switch (facing)
            {
                case "up":
                    particleCenter.Y += yOffset;
                    break;

                case "down":
                    particleCenter.Y -= yOffset;
                    break;

                case "north":
                    particleCenter.Z -= yOffset;
                    break;

                case "south":
                    particleCenter.Z += yOffset;
                    break;

                case "east":
                    particleCenter.X += yOffset;
                    break;

                case "west":
                    particleCenter.X -= yOffset;
                    break;


            }
            return particleCenter;
        }
    }
}
