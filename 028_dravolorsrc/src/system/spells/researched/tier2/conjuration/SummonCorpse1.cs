/*
 * Pulls a dead creature the caster has selected over to the caster's own position. OnCastStop
 * checks, in order, that an entity is selected, that it is not alive, and that hasDirectContact
 * passes within Range. Each failed check sends its own spell-failed message instead of acting. On
 * success the body is moved to the caster's position and keeps its facing, the success sound plays
 * at the new spot on the server, and mana is charged only when the caster is a player.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using dravolor.src.system.particles;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
	public class SummonCorpse1 : SpellBase
	{
        /// <summary>
        /// No Damage is set for this spell; only mana cost, cast time and range are taken from the
        /// spell config.
        /// </summary>
        public SummonCorpse1()
            : base(ESpellNames.summoncorpse1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONCORPSE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONCORPSE1_BASE_CASTTIME;
            Range = DravoLor.configSpell.SUMMONCORPSE1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(
            ItemSlot itemslot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            bool firstEvent,
            ref EnumHandHandling handling,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            //Nothing for now
        }

        /// <summary>
        /// Draws no aiming marker; each step just returns false.
        /// </summary>
        public override bool OnCastStep(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            return false; //This is always false otherwise this will continue forever
        }
        public override void OnCastStop(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn,
            float durationleftafterlogoutIn, bool applyAsInfiniteIn = false
        )
        {
            // The nested checks mean exactly one outcome per cast: no target, target still alive,
            // target too far, or a successful pull.
            if (entitySel is not null)
            {
                if (!entitySel.Entity.Alive)
                {
                    //Checks if dead
                    if (this.hasDirectContact(entitySel.Entity, byEntity, Range, Range))
                    {


                        EntityAgent getEntityAgent = entitySel.Entity as EntityAgent;

                        //Retrieve position and yaw before teleportation for usage below
                        float oldyaw = getEntityAgent.Pos.Yaw;
                        float oldpitch = getEntityAgent.Pos.Pitch;

                        // Only Pos is moved onto the caster's position. The yaw and pitch read
                        // beforehand are written back, so the body keeps facing the way it did.
                        getEntityAgent.Pos.SetPos(byEntity.Pos);



                        getEntityAgent.Pos.Yaw = oldyaw;
                        getEntityAgent.Pos.Pitch = oldpitch;

                        // This runs after the move, so the sound plays where the body now lies,
                        // beside the caster, and only on the server.
                        if (entitySel.Entity.World.Side == EnumAppSide.Server)
                        {
                            entitySel.Entity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entitySel.Entity.Pos.X, entitySel.Entity.Pos.Y, entitySel.Entity.Pos.Z, null, 1, 16f, 1f);

                        }
                        // Mana is charged only after a successful pull and only for player
                        // casters, so failed attempts cost nothing.
                        if (byEntity is EntityPlayer)
                        {
                            EntityPlayer entityplayer = (EntityPlayer)byEntity;
                            this.ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targettoofar");
                    }
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisalive");
                }       
            }  
            else
            {
                PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
            }

        }

        /// <summary>
        /// Returns true for any cancel reason, since nothing is spent before OnCastStop.
        /// </summary>
        public override bool OnCastCancel(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            EnumItemUseCancelReason cancelReason,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
