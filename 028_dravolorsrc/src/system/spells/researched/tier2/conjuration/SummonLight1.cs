/*
 * Throws a light orb forward from the caster's eye height when the cast completes. OnCastStep does
 * nothing. For players only, OnCastStop plays a bounce sound, plays the school success sound on
 * the server, and builds the orb entity from a type code made of the tier and element. It then
 * fills in the shooter, damage, item stack, element and tier, sets the start position and motion,
 * spawns the orb, plays the throw animation and charges mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using dravolor.src.system.particles;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
	/// <summary>
	/// Summon a light orb that is shot forward from the caster
	/// </summary>
	public class SummonLight1 : SpellBase
	{
        /// <summary>
        /// Damage is fixed at 0 and Element at none. The element name later becomes part of the
        /// orb's entity type code.
        /// </summary>
        public SummonLight1()
            : base(ESpellNames.summonlight1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.conjuration.ToString();
            Element = EnumMagicElement.none.ToString();
            ManaCost = DravoLor.configSpell.SUMMONLIGHT1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONLIGHT1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SUMMONLIGHT1_BASE_DURATION;
            Stats = DravoLor.configSpell.SUMMONLIGHT1_BASE_STATS;
            Damage = 0;
            RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(
            ItemSlot itemslot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection? entitySel,
            bool firstEvent,
            ref EnumHandHandling handling,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            //Nothing for now
        }

        public override bool OnCastStep(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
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
            BlockSelection blockSel,
            EntitySelection? entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn,
            float durationleftafterlogoutIn, bool applyAsInfiniteIn = false
        )
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;
                IPlayer byPlayer = entityplayer.World.PlayerByUid(entityplayer.PlayerUID);
                // The bounce sound plays at the caster with range 8 and full volume, on whichever
                // side runs this.
                entityplayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityplayer, byPlayer, false, 8 , 1f);
                if (entityplayer.World.Side.IsServer())
                {
                    entityplayer.World.PlaySoundAt(
                        SoundAssetLocationSpellCastingSuccessful,
                        entityplayer.Pos.X,
                        entityplayer.Pos.Y,
                        entityplayer.Pos.Z,
                        null,
                        1,
                        16f,
                        0.5f
                    );
                }

                //Spawn the entity
                EntityProperties spellprojectile = entityplayer.World.GetEntityType(new AssetLocation("dravolor:spellsummonlightorb-tier" + Tier.ToString() + "-" + Element.ToLower()));
                // With Tier 2 and Element none, the type code is
                // dravolor:spellsummonlightorb-tier2-none. The created entity is cast to
                // EntityProjectileSpellSummonLightRM so its fields can be set.
                EntityProjectileSpellSummonLightRM spell = entityplayer.World.ClassRegistry.CreateEntity(spellprojectile) as EntityProjectileSpellSummonLightRM;
                spell.FiredBy = entityplayer;
                spell.Damage = Damage;
                
                //Set the projectile item stack that was used to lauch the projectile
                spell.ProjectileStack = slot.Itemstack;

                //Set the element conferred by staff
                spell.Element = Element;

                //Set the tier
                spell.Tier = Tier.ToString();

                // projectilesize is 0, so both spread values below multiply out to 0. The orb
                // therefore follows the caster's pitch and yaw exactly, whatever the aiming
                // attributes hold.
                float projectilesize = 0;

                // accuracy is 1 minus the aimingAccuracy attribute, floored at 0.001. For example,
                // aimingAccuracy 0.3 gives 0.7, and 1.2 gives 0.001.
                float accuracy = Math.Max(0.001f, 1 - byEntity.Attributes.GetFloat("aimingAccuracy", 0));
                double pitchspread = (entityplayer.WatchedAttributes.GetDouble("aimingRandPitch", 1.0)) * accuracy * (0.75 * projectilesize);
                double yawspread = entityplayer.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * accuracy * (0.75 * projectilesize);

                // The start point is the feet position raised to eye height minus 0.125. Stepping
                // one block ahead along pitch and yaw and subtracting that start leaves a
                // direction of length 1, and scaling it by 0.15 gives the launch motion.
                Vec3d pos = entityplayer.Pos.XYZ.Add(0, entityplayer.LocalEyePos.Y - 0.125, 0);
                Vec3d aheadPos = pos.AheadCopy(1, entityplayer.Pos.Pitch + pitchspread, entityplayer.Pos.Yaw + yawspread) - pos;
                Vec3d motion = aheadPos * 0.15f;
                // The orb is placed 0.21 blocks behind the caster at the same lowered eye height,
                // while its motion still points along the view.
                Vec3d spawnPos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);

                spell.Pos.SetPos(spawnPos);
                spell.Pos.Motion.Set(motion);
                // ServerPos is copied from Pos only after both position and motion are set, so
                // both carry the same start state.
                spell.ServerPos.SetFrom(spell.Pos);
                    
                spell.World = entityplayer.World;
                    
                // The orb is spawned before the throw animation and the mana charge.
                entityplayer.World.SpawnEntity(spell);

                //This is the animation shown in third person 
                entityplayer.StartAnimation("throw");

                //Consume mana from the playerattributes
                this.ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Always allows cancelling, since nothing is spent before OnCastStop.
        /// </summary>
        public override bool OnCastCancel(
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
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
