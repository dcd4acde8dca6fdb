/*
 * Builds a tier 3 earth evocation spell of neutral essence that throws one rust orb projectile
 * from the player's eye line when casting stops. The constructor sets tier, essence, school,
 * element and config-driven stats. All casting happens in OnCastStop, in this order: player check,
 * damage lookup, sounds, projectile creation and aim, spawn, throw animation, mana cost.
 * OnCastStart is empty, OnCastStep always returns false, and OnCastCancel always returns true.
 */
using System;
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.evocation.variantsrustorb
{
    // -------------------------------------------------------------------------
    // Stonefist 2 :: fighting form
    // -------------------------------------------------------------------------
    public class Stonefist2 : SpellBase
    {
        /// <summary>
        /// Hands "stonefist2" to the base class as the spell name and fills the spell's stats. Mana
        /// cost, cast time, damage and range are read from DravoLor.configSpell when the spell is
        /// constructed.
        /// </summary>
        public Stonefist2()
            : base
                  (
                    ESpellNames.stonefist2.ToString()
                  )
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.earth.ToString();
            ManaCost = DravoLor.configSpell.STONEFIST2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.STONEFIST2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.STONEFIST2_BASE_DAMAGE;
            Range = DravoLor.configSpell.STONEFIST2_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            // The casting particle effect name comes from EParticleSpellEffects, here the neutral
            // earth attack entry.
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackearth.ToString();
            // School "evocation" makes this "dravolor:sounds/effects/castcomplete-evocation.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        // -------------------------------------
        // Startcode: OnCastStart
        // -------------------------------------
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        } // Endcode: OnCastStart

        // -------------------------------------
        // Startcode: OnCastStep
        // -------------------------------------
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Always false, and nothing is done while the cast is held.
            return false;
        } // Endcode: OnCastStep

        // -------------------------------------
        // Startcode: OnCastStop
        // -------------------------------------
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0f, bool applyAsInfiniteIn = false)
        {
            // Startcode: Check if Player is eligible to cast it
            if (byEntity is not EntityPlayer playerEligible) return;

            // Only EntityPlayer casters get here; any other caster has already returned with no
            // sound, projectile or mana use. Damage comes from GetModifiedDamage for this player
            // and spell Id and is given to the projectile unchanged.
            float dmg;

            // Startcode: Calculate Damage for the Spell
            dmg = GetModifiedDamage(playerEligible, Id);


            // Startcode: Actual Casting
            var byPlayer = playerEligible.World.PlayerByUid(playerEligible.PlayerUID);

            // Plays the bounce sound at the caster on the running side with range 8 and volume 1,
            // passing the player found by UID.
            playerEligible.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), playerEligible, byPlayer, false, 8, 1);

            // The completion sound is played only on the server, at the caster's position.
            if (playerEligible.World.Side.IsServer())
            {
                playerEligible.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerEligible.Pos.X, playerEligible.Pos.Y, playerEligible.Pos.Z, null, 1f, 16f, 0.5f);
            }

            // Startcode: Create Projectile
            EntityProperties entity = playerEligible.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier2-" + Element.ToLower()));

            // The type code joins the lower-case element, so "earth" gives
            // "dravolor:spellprojectilerustorb-tier2-earth". The entity is cast to
            // EntityProjectileSpellRustOrbRM and receives the caster, the damage, the slot's item
            // stack and the element.
            EntityProjectileSpellRustOrbRM bgh = playerEligible.World.ClassRegistry.CreateEntity(entity) as EntityProjectileSpellRustOrbRM;
            bgh.FiredBy = playerEligible;
            bgh.Damage = dmg;
            bgh.ProjectileStack = slot.Itemstack;
            bgh.Element = Element;

            // Calculate aim vector
            float projectileSpeed = 0f;

            // The caster's aimingAccuracy sets inaccuracy as one minus its value, never below
            // 0.001: 0.9 gives 0.1 and 1.2 gives 0.001.
            float inaccuracy = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0f));
            // projectileSpeed is 0, so both this and the yaw offset are 0 whatever the random aim
            // attributes or inaccuracy hold, and the orb keeps the caster's exact pitch and yaw.
            double pitchOffset = (playerEligible.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * (double)inaccuracy * ((double)0.75f * projectileSpeed));
            double yawOffset = (playerEligible.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * (double)inaccuracy * ((double)0.75f * projectileSpeed));

            // The aim origin sits 0.125 below the caster's eye height above their position.
            Vec3d aimOrigin = playerEligible.Pos.XYZ.Add(0, playerEligible.LocalEyePos.Y - 0.125, 0);

            Vec3d aheadPos = aimOrigin.AheadCopy(1, playerEligible.Pos.Pitch + pitchOffset, playerEligible.Pos.Yaw + yawOffset);

            // The direction to a point one unit ahead has length 1, so the motion set on the orb
            // has length 0.42 along the view.
            Vec3d velocity = (aheadPos - aimOrigin) * 0.42f;

            // The spawn point is 0.21 behind the caster, at the same height as the aim origin.
            Vec3d pos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);

            bgh.Pos.SetPos(pos);
            bgh.Pos.Motion.Set(velocity);
            // ServerPos takes its values from Pos so both hold the spawn position before spawning.
            bgh.ServerPos.SetFrom(bgh.Pos);
            bgh.World = playerEligible.World;

            // Spawns after position, motion and World are set, then the caster plays the throw
            // animation and pays mana.
            playerEligible.World.SpawnEntity(bgh);

            // Using the spell
            playerEligible.StartAnimation("throw");

            // Consume mana
            ConsumeManaForSpell(playerEligible, Id, isspellscrollIn);
        } // Endcode: OnCastStop
        // --------------------------------------
        // Startcode: OnCastCancel
        // --------------------------------------
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Every cancel is accepted, and no mana is spent or returned.
            return true;
        } // Endcode: OnCastCancel
    } // Endclass: Stonefist2
} // Endnamespace: dravolor.src.system.spells.researched.tier3.evocation.variantsrustorb
