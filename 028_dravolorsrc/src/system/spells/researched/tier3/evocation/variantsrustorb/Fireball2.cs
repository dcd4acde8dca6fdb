/*
 * Builds a tier 3 fire evocation spell that, when the cast is released, fires one rust orb
 * projectile from a player along their view. The constructor fills the spell's stats from the
 * spell config. OnCastStop does all the casting work in a fixed order: player check, damage,
 * sounds, projectile build and aim, spawn, throw animation, then mana. OnCastStart does nothing
 * and OnCastStep returns false, so nothing happens while the cast is held, and OnCastCancel
 * accepts any cancel.
 */
using System;
using Vintagestory.API.Common;
using dravolor.src.system.enums.spells;
using dravolor.src.common.entity.projectile;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;

namespace dravolor.src.system.spells.researched.tier3.evocation.variantsrustorb
{
    // -------------------------------------------------------------------------
    // Fireball 2 :: fighting form
    // -------------------------------------------------------------------------
    public class Fireball2 : SpellBase
    {
        /// <summary>
        /// Registers the spell under the name "fireball2" and sets the stats the base class works
        /// with. Mana cost, cast time, damage and range are read from DravoLor.configSpell when the
        /// spell object is built.
        /// </summary>
        public Fireball2()
            : base
                  (
                    ESpellNames.fireball2.ToString()
                  )
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.fire.ToString();
            ManaCost = DravoLor.configSpell.FIREBALL2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FIREBALL2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.FIREBALL2_BASE_DAMAGE;
            Range = DravoLor.configSpell.FIREBALL2_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattackfire.ToString();
            // School is "evocation", so this resolves to
            // "dravolor:sounds/effects/castcomplete-evocation.ogg", the sound that OnCastStop
            // plays on the server.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }

        /// <summary>
        /// Does nothing and returns false on every step; the projectile is made only in OnCastStop.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return false;
        }

        /// <summary>
        /// A caster that is not an EntityPlayer returns at once, before any sound, projectile or
        /// mana use. Mana is taken last, after the projectile has spawned, and there is no other
        /// early return, so every cast that passes the player check pays once.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0f, bool applyAsInfiniteIn = false)
        {
            // Startcode: Check if Player is eligible to cast it
            if (byEntity is not EntityPlayer playerEligible) return;

            float dmg;

            // Startcode: Calculate Damage for the Spell
            dmg = GetModifiedDamage(playerEligible, Id);


            // Startcode: Actual Casting
            var byPlayer = playerEligible.World.PlayerByUid(playerEligible.PlayerUID);

            // Plays the bounce sound at the caster with range 8 and volume 1 on whichever side
            // runs this; byPlayer is the caster looked up by UID just above.
            playerEligible.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), playerEligible, byPlayer, false, 8, 1);

            // The cast-complete sound plays only on the server side, at the caster's position.
            if (playerEligible.World.Side.IsServer())
            {
                playerEligible.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerEligible.Pos.X, playerEligible.Pos.Y, playerEligible.Pos.Z, null, 1f, 16f, 0.5f);
            }

            // Startcode: Create Projectile
            EntityProperties entity = playerEligible.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier2-" + Element.ToLower()));

            // The entity type code is built from Element, so "fire" gives
            // "dravolor:spellprojectilerustorb-tier2-fire". The new entity is cast to
            // EntityProjectileSpellRustOrbRM and given the caster, the damage from
            // GetModifiedDamage, the slot's item stack and the element.
            EntityProjectileSpellRustOrbRM bgh = playerEligible.World.ClassRegistry.CreateEntity(entity) as EntityProjectileSpellRustOrbRM;
            bgh.FiredBy = playerEligible;
            bgh.Damage = dmg;
            bgh.ProjectileStack = slot.Itemstack;
            bgh.Element = Element;

            // Calculate aim vector
            float projectileSpeed = 0f;

            // Inaccuracy is one minus the caster's aimingAccuracy, floored at 0.001: accuracy 0.7
            // gives 0.3, a missing attribute gives 1, and accuracy 1 or more gives 0.001.
            float inaccuracy = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0f));
            // Each offset is a random aim attribute times inaccuracy times 0.75 times
            // projectileSpeed; with projectileSpeed at 0 both offsets are 0, so the shot follows
            // the caster's pitch and yaw exactly.
            double pitchOffset = (playerEligible.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * (double)inaccuracy * ((double)0.75f * projectileSpeed));
            double yawOffset = (playerEligible.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * (double)inaccuracy * ((double)0.75f * projectileSpeed));

            // The aim line starts 0.125 below eye height; with an eye height of 1.7 that is 1.575
            // above the caster's position.
            Vec3d aimOrigin = playerEligible.Pos.XYZ.Add(0, playerEligible.LocalEyePos.Y - 0.125, 0);

            Vec3d aheadPos = aimOrigin.AheadCopy(1, playerEligible.Pos.Pitch + pitchOffset, playerEligible.Pos.Yaw + yawOffset);

            // AheadCopy at distance 1 gives the point one unit along the view, so the difference
            // is a unit direction and the velocity has length 0.42 along it.
            Vec3d velocity = (aheadPos - aimOrigin) * 0.42f;

            // The spawn point uses the same height but is moved 0.21 behind the caster, so the orb
            // starts just behind the aim origin and moves forward past it.
            Vec3d pos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);

            bgh.Pos.SetPos(pos);
            bgh.Pos.Motion.Set(velocity);
            // ServerPos is set from Pos so both positions agree on the spawn point before the
            // entity enters the world.
            bgh.ServerPos.SetFrom(bgh.Pos);
            bgh.World = playerEligible.World;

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
            // Returns true for any cancel reason and any time held, without spending or refunding
            // mana.
            return true;
        } // Endcode: OnCastCancel
    } // Endclass: Fireball2
} // Endnamespace: dravolor.src.system.spells.researched.tier3.evocation.variantsrustorb
