/*
 * Teleports the casting player to the point a fixed distance ahead of their eyes, along their
 * view, when the cast is released. OnCastStop builds a picking ray from the eye position and moves
 * the player to the ray's end point on the client. It then re-centres the player on that block in
 * X and Z, and applies rustsickness when the destination block has collision boxes. Mana is
 * charged on every release by a player, whether or not a move happened. OnCastStart and OnCastStep
 * do no work.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    public class Riftwalker1 : SpellBase
    {
        /// <summary>
        /// Filled by the ray trace in OnCastStop; they are fields because RayTraceForSelection
        /// takes them by ref.
        /// </summary>
        protected EntitySelection entitySel1 = new();
        protected BlockSelection blockSel1 = new();
        /// <summary>
        /// Rebuilt on every release. Its dir holds the end point of the cast, not a direction (see
        /// GetPickingRay).
        /// </summary>
        protected Ray RayMax { set; get; }
        protected Ray RayCollision { set; get; }
        protected Ray RayCollisionAdjusted { set; get; }

        public Riftwalker1() : base(nameof(ESpellNames.riftwalker1))
        {
            Tier = 3;
            EssenceType = nameof(ESpellEssenceType.dark);
            School = nameof(ESpellSchool.incantation);

            ManaCost = DravoLor.configSpell.RIFTWALKER1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RIFTWALKER1_BASE_CASTTIME;
            // Range is the teleport distance in blocks: the destination is always exactly this far
            // from the eye, not the first solid block hit.
            Range = DravoLor.configSpell.RIFTWALKER1_BASE_RANGE;

            MoveWhileCasting = true;

            RunParticlesCasting = nameof(EParticleSpellEffects.castingdark);

            RayMax = new Ray();
            RayCollision = new Ray();
            RayCollisionAdjusted = new Ray();

            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer playerEntity)
            {
                // The ray origin is the entity position plus the local eye offset, i.e. the eye in
                // world space.
                Vec3d vec1 = playerEntity.Pos.XYZ;
                Vec3d vec2 = playerEntity.LocalEyePos;
                Vec3d pos = vec1.Add(vec2);

                Vec3d teleportpos = null;

                // The destination is computed and applied only on the client. On the server,
                // teleportpos stays null, so only the mana charge runs there.
                if (playerEntity.World.Side == EnumAppSide.Client)
                {
                    // Blocks count as hits only when they have collision boxes, and any non-null
                    // entity counts.
                    BlockFilter bfilter = delegate (BlockPos pos, Block block)
                    {
                        return block.CollisionBoxes != null;
                    };

                    EntityFilter filter = delegate (Entity entity)
                    {
                        return entity != null;
                    };

                    // With Range 20, dir lies 20 blocks from the eye along the current pitch and
                    // yaw.
                    RayMax = GetPickingRay(pos, playerEntity.Pos.Pitch, playerEntity.Pos.Yaw, Range);
                    playerEntity.World.RayTraceForSelection(pos, playerEntity.Pos.Pitch, playerEntity.Pos.Yaw, Range, ref blockSel1, ref entitySel1, bfilter, filter);

                    if (RayMax != null)
                    {
                        // Y comes from the end point's block position, so it is floored, while X
                        // and Z keep their fractions. For example, an end point of (120.3, 70.8,
                        // 200.6) teleports to (120.3, 70, 200.6).
                        playerEntity.TeleportToDouble(RayMax.dir.X, RayMax.dir.AsBlockPos.Y, RayMax.dir.Z);
                        // The final position centres X and Z on the end point's block but keeps
                        // the raw Y. The same example gives (120.5, 70.8, 200.5).
                        teleportpos = new Vec3d(RayMax.dir.AsBlockPos.X + 0.5, RayMax.dir.Y, RayMax.dir.AsBlockPos.Z + 0.5);
                        // Resets the fall reference to the current X and Z at the rain-map height
                        // of that column.
                        playerEntity.PositionBeforeFalling = new Vec3d(playerEntity.Pos.XYZ.X, playerEntity.World.BlockAccessor.GetRainMapHeightAt(playerEntity.Pos.AsBlockPos), playerEntity.Pos.XYZ.Z);

                        playerEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerEntity.Pos.X, playerEntity.Pos.Y, playerEntity.Pos.Z, null, 1f, 16);

                        // If the end point is inside a block with collision boxes, the caster
                        // still moves there but also gets rustsickness for 5.
                        BlockPos collisionpos = RayMax.dir.AsBlockPos;
                        Block block1 = playerEntity.World.BlockAccessor.GetBlock(collisionpos);

                        if (block1.CollisionBoxes != null)
                        {
                            RMHelpers.ApplySpecificDebuff(nameof(ESpellNames.rustsickness), 5, playerEntity);
                        }
                    }
                }

                // Runs after the client block and replaces the position set by TeleportToDouble
                // with the centred point.
                if (teleportpos != null)
                {
                    playerEntity.Pos.SetPos(teleportpos);
                }
                
                // Charged on whichever side runs this, on every release by a player, including
                // when no teleport happened.
                ConsumeManaForSpell(playerEntity, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// dir is the absolute point pickingRange ahead of pos, not a unit or relative direction.
        /// OnCastStop uses it directly as the destination.
        /// </summary>
        public Ray GetPickingRay(Vec3d pos, float pitch, float yaw, float pickingRange)
        {
            return new Ray()
            {
                origin = pos,
                dir = pos.AheadCopy(pickingRange, pitch, yaw)
            };
        }

        /// <summary>
        /// Unlike the other overload, dir here is the offset from fromPos to toPos, so results of
        /// the two overloads can't be used the same way.
        /// </summary>
        public Ray GetPickingRay(Vec3d fromPos, Vec3d toPos)
        {
            return new Ray()
            {
                origin = fromPos,
                dir = toPos.SubCopy(fromPos)
            };
        }
    }
}
