/*
 * Moves loose entities near the spot the caster is looking at onto the caster's own position when
 * the cast completes. While casting, OnCastStep draws a grey sphere around a targeted creature and
 * a small one at the traced destination point. OnCastStop traces the destination again and, on the
 * server, gathers the entities within a configured reach of it. It then moves up to a configured
 * count of them to the player. Sound, completion particles and the mana charge follow in that
 * order.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.general
{
    public class Telekinesis2 : SpellBase
    {
        public Telekinesis2() : base(ESpellNames.telekinesis2.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.TELEKINESIS2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TELEKINESIS2_BASE_CASTTIME;
            Range = DravoLor.configSpell.TELEKINESIS2_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }


        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Both spheres can appear in the same step when a creature is targeted and a
                // destination point also resolves.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d sphereParticlePos = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int r = 150;
                    int g = 150;
                    int b = 150;
                    int a = 120;
                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250, sphereParticlePos, r, g, b, a, 55, 55, 55, 135, 0.75f); 
                }

                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d sphereParticlePos = RayTraceDestination(player, Range);
                    int r = 150;
                    int g = 150;
                    int b = 150;
                    int a = 120;
                    int minr = 55;
                    int ming = 55;
                    int minb = 55;
                    int mina = 35;
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100, sphereParticlePos, r, g, b, a, minr, ming, minb, mina, 0.15f);
                }
            }
            // Returns false on every step, whatever was targeted.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // May be null when nothing is in range; ApplyItemTeleport then moves nothing, yet
                // the sound, particles and mana charge below still follow.
                Vec3d blockSelected = this.RayTraceDestination(player, Range);

                if (player.World.Side == EnumAppSide.Server)
                {
                    this.ApplyItemTeleport(player, blockSelected);
                }

                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    // The sound plays at the caster, not at the destination.
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, true, 16, 1f);
                }


                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d sphereParticlePos = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int r = 150;
                    int g = 150;
                    int b = 150;
                    int a = 120;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 300, false, sphereParticlePos, r, g, b, a, 55, 55, 55, 35, 4.75f);
                }

                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d sphereParticlePos = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int r = 150;
                    int g = 150;
                    int b = 150;
                    int a = 120;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 300, false, sphereParticlePos, r, g, b, a, 55, 55, 55, 35, 4.75f);
                }

                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Moves entities one at a time to the caster's current position and stops at the
        /// configured maximum. With a maximum of 3 and five entities found, the first three in the
        /// array move and the other two stay. Only Pos is set on each entity.
        /// </summary>
        protected void ApplyItemTeleport(EntityPlayer playerIn, Vec3d blockSel)
        {
            int itemtown = 0;
            int maxitems = DravoLor.configSpell.TELEKINESIS2_BASE_MAXENTITIES;
            if (blockSel != null)
            {
                foreach (Entity entity in this.AOEGetAllEntityItems(playerIn, blockSel))
                {

                    if (itemtown < maxitems)
                    {
                        entity.Pos.SetPos(playerIn.Pos);
                        itemtown++;
                    }
                    else
                    {
                        break;
                    }

                }
            }
        }

        protected Entity[] AOEGetAllEntityItems(EntityAgent entityIn, Vec3d posIn)
        {
            float maxReach = DravoLor.configSpell.TELEKINESIS2_BASE_MAXREACH;
            // GetEntitiesAround uses maxReach for both the horizontal and the vertical range. The
            // filter reads as e is EntityItem || (e is EntityPlayer) == false, so it keeps every
            // entity that is not a player: dropped items and creatures alike.
            Entity[] entities = (from e in entityIn.World.GetEntitiesAround(posIn , maxReach, maxReach, (Entity e) => e is EntityItem || e is EntityPlayer == false)
                              select e).ToArray<Entity>();
            return entities;
        }
    }
}
