/*
 * Defines a tier-three neutral spell that pulls nearby entities to the caster. Each cast step
 * draws particles on an aimed entity and at the aimed point. On release, the server gathers
 * non-player entities around the aimed point and moves up to a configured number of them onto the
 * caster's position. It then plays the success sound at the caster, draws completion particles and
 * spends mana on every release by a player, even when nothing was aimed at.
 */
using dravolor.src.common.entity;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.helpers;
using dravolor.src.system.interfaces;
using System;
using System.Runtime.ConstrainedExecution;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.researched.tier3.general
{
    public class Telekinesis3 : SpellBase
    {
        /// <summary>
        /// Cost, cast time and range come from the spell config at construction. The sound path is
        /// built from the lower-cased school, just as in the other general spells.
        /// </summary>
        public Telekinesis3() : base(ESpellNames.telekinesis3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.TELEKINESIS3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TELEKINESIS3_BASE_CASTTIME;
            Range = DravoLor.configSpell.TELEKINESIS3_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(
            "dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Preview only: nothing in the world changes, and the method always returns false. Each
        /// ray trace runs twice, once for the null test and once for the value, so both calls must
        /// agree for the particles to appear.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d selection1 = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int r = 150;
                    int g = 150;
                    int b = 150;
                    int a = 120;
                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250, selection1, r, g, b, a, 55, 55, 55, 135, 0.75f);
                }
                if (RayTraceDestination(player, Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d selection2 = RayTraceDestination(player, Range);
                    int r = 150;
                    int g = 150;
                    int b = 150;
                    int a = 120;
                    int r2 = 55;
                    int g2 = 55;
                    int b2 = 55;
                    int a2 = 35;
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100, selection2, r, g, b, a, r2, g2, b2, a2, 0.15f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // The aimed point may be null, in which case ApplyItemTeleport moves nothing.
                var selected = RayTraceDestination(player, Range);
                if (byEntity.World.Side.IsServer())
                {
                    ApplyItemTeleport(player, selected);
                }
                // The sound plays at the caster, where the pulled entities arrive, rather than at
                // the aimed point.
                if (byEntity.World.Side.IsServer())
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d selection1 = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int r = 150;
                    int g = 150;
                    int b = 150;
                    int a = 120;

                    TrySpawnParticlesBlockPosCompletionSphere(player, 400, false, selection1, r, g, b, a, 55, 55, 55, 35, 6.75f);
                }

                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d selection3 = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    int r = 150;
                    int g = 150;
                    int b = 150;
                    int a = 120;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 400, false, selection3, r, g, b, a, 55, 55, 55, 35, 6.75f);
                }

                // There is no early return, so mana is spent even when neither trace found
                // anything.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Moves the gathered entities in order until the configured cap is reached, so a cap of 0
        /// or less moves none. Only Pos is set, and it is set to the caster's current position.
        /// </summary>
        protected void ApplyItemTeleport(EntityPlayer playerIn, Vec3d blockSel)
        {
            int itemcount = 0;
            int itemcountcap = DravoLor.configSpell.TELEKINESIS3_BASE_MAXENTITIES;
            if (blockSel != null)
            {
                foreach (var item in AOEGetAllEntityItems(playerIn, blockSel))
                {
                    if (itemcount < itemcountcap)
                    {
                        item.Pos.SetPos(playerIn.Pos);
                        itemcount++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Searches around posIn using the configured max reach as both the horizontal and the
        /// vertical range. Because &amp;&amp; binds tighter than ||, the predicate accepts item
        /// entities and any other non-null entity that is not a player, such as creatures.
        /// </summary>
        protected Entity[] AOEGetAllEntityItems(EntityAgent entityIn, Vec3d posIn)
        {
            float range = DravoLor.configSpell.TELEKINESIS3_BASE_MAXREACH;
            var entities = entityIn.World.GetEntitiesAround(posIn, range, range, (Entity e) =>
            {
                if (e is EntityItem || e != null && !(e is EntityPlayer))
                {
                    return true;
                }
                return false;
            });
            return entities;
        }
    }
}
