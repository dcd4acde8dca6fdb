using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.JavaScript;
using System.Xml.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.conjuration
{
    /// <summary>
    /// List of Required Spell Properties and Methods: <br/>
    /// - ESpellNames <br/>
    /// - ESpellSchool <br/>
    /// - ESpellTiers <br/>
    /// - Constructor() <br/>
    /// - OnCastStart() <br/>
    /// - OnCastStep() <br/>
    /// - OnCastStop() <br/>
    /// - OnCastCancel() <br/>
    /// </summary>
    public class SummonLight2 : SpellBase
    {
        //4+ attribute system constructor
        #region spell not required properties and methods
        public SummonLight2() : base(nameof(ESpellNames.summonlight2))
        {
            // No Range is set; the orb is thrown from the caster and does not use a ray-traced
            // spot.
            Tier = 3;
            EssenceType = nameof(ESpellEssenceType.light);
            School = nameof(ESpellSchool.conjuration);
            Element = nameof(EnumMagicElement.none);
            ManaCost = DravoLor.configSpell.SUMMONLIGHT2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONLIGHT2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SUMMONLIGHT2_BASE_DURATION;
            Stats = DravoLor.configSpell.SUMMONLIGHT2_BASE_STATS;
            // The orb gives light only, with damage fixed at zero.
            Damage = 0;

            RunParticlesCasting = nameof(EParticleSpellEffects.castinglight);
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
        }
        #endregion

        #region Core Spell Methods
        /// <summary>
        /// this method is called once when the player starts casting the spell. can use to initialize the spell casting visual circle.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling,
            bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
        }

        /// <summary>
        /// this method is called when the player is casting the spell.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
            bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // There is no preview; returning false keeps the cast running until the cast time is
            // up.
            return false;
        }

        /// <summary>
        /// this method is called once when the player stop casting the spell (spell is finished).
        /// this is where the actual spell is performed.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
            bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer playershadcastedthespell)
            {
                IPlayer casterasiplayer = playershadcastedthespell.World.PlayerByUid(playershadcastedthespell.PlayerUID);
                // Played on both sides, with the caster as the dualCall player so they hear it
                // once.
                playershadcastedthespell.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), playershadcastedthespell, casterasiplayer, randomizePitch: false, range: 8.0f, volume: 1f);

                if (playershadcastedthespell.World.Side.IsServer())
                {
                    playershadcastedthespell.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,
                        playershadcastedthespell.Pos.X, playershadcastedthespell.Pos.Y, playershadcastedthespell.Pos.Z,
                        null, 1.0f, 16, 0.5f);
                }//end if

                // The entity code is built from the tier and the element in lower case, here
                // "tier3-none"; it must match an entity asset.
                EntityProperties entityType = playershadcastedthespell.World.GetEntityType(new AssetLocation($"dravolor:spellsummonlightorb-tier{Tier.ToString() + "-" + Element.ToLower()}"));
                EntityProjectileSpellSummonLightRM entity = playershadcastedthespell.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellSummonLightRM;
                entity.FiredBy = playershadcastedthespell;
                entity.Damage = Damage;
                // The orb keeps a reference to the item stack in the casting slot.
                entity.ProjectileStack = slot.Itemstack;
                entity.Element = Element;
                entity.Tier = Tier.ToString();

                // Spread is 0, so the pitch and yaw jitter below is always zero; the aiming
                // factors only matter if spread changes.
                float spread = 0;

                // The lowest value is 0.001, so full aiming accuracy does not give a factor of
                // zero.
                float inaccuracy = Math.Max(0.001f, 1 - byEntity.Attributes.GetFloat("aimingAccuracy"));
                double pitch = byEntity.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * inaccuracy * (0.75 * (double)spread);
                double yaw = byEntity.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * inaccuracy * (0.75 * (double)spread);
                // This is a point 1 block ahead of a spot 0.125 below eye height, along the look
                // direction.
                Vec3d aheadPos = playershadcastedthespell.Pos.XYZ.Add(0.0, playershadcastedthespell.LocalEyePos.Y - 0.125, 0.0).AheadCopy(1.0, playershadcastedthespell.Pos.Pitch + pitch, playershadcastedthespell.Pos.Yaw + yaw);
                // Aim direction times 0.15, so the orb leaves at 0.15 blocks per tick in the
                // direction the caster looks.
                Vec3d velocity = (aheadPos - playershadcastedthespell.Pos.XYZ.Add(0.0, playershadcastedthespell.LocalEyePos.Y - 0.125, 0.0)) * 0.15f;
                // The spawn point is 0.21 behind the caster at the same height, so the orb starts
                // inside the caster and moves forward.
                Vec3d pos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, byEntity.LocalEyePos.Y - 0.125, 0.0);

                entity.Pos.SetPos(pos);
                entity.Pos.Motion.Set(velocity);
                // Syncs the previous position with the current one before the spawn, so there is
                // no visual jump.
                entity.Pos.SetFrom(entity.Pos);
                entity.World = playershadcastedthespell.World;
                playershadcastedthespell.World.SpawnEntity(entity);

                //animation
                playershadcastedthespell.StartAnimation("throw");

                //mana consumption
                base.ConsumeManaForSpell(playershadcastedthespell, Id, isspellscrollIn);
            }//end if
        }

        /// <summary>
        /// this method is called when the player cancels the spell.
        /// this is where all spell effects should be removed/undone/stopped.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason,
            bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Always lets the cancel go through; nothing has been spawned or charged yet.
            return true;
        }
        #endregion

    }//end spell class
}//end namespace
