/*
 * Builds a tier 3 lightning evocation spell of light essence that fires one rust orb projectile
 * from a player when the cast is released. The constructor pulls the spell's stats from the
 * config. OnCastStop runs the whole cast: it rejects non-players, computes damage, plays sounds,
 * builds and aims the projectile, spawns it, starts the throw animation and then consumes mana.
 * The other handlers do no work, and cancelling is always allowed.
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
    // Thunderbolt 2 :: fighting form
    // -------------------------------------------------------------------------
    public class Thunderbolt2 : SpellBase
    {
        /// <summary>
        /// Names the spell "thunderbolt2" for the base class and sets its stats. Mana cost, cast
        /// time, damage and range come from DravoLor.configSpell at construction.
        /// </summary>
        public Thunderbolt2()
            : base
                  (
                    ESpellNames.thunderbolt2.ToString()
                  )
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.lightning.ToString();
            ManaCost = DravoLor.configSpell.THUNDERBOLT2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.THUNDERBOLT2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.THUNDERBOLT2_BASE_DAMAGE;
            Range = DravoLor.configSpell.THUNDERBOLT2_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacklightning.ToString();
            // School "evocation" makes this sound
            // "dravolor:sounds/effects/castcomplete-evocation.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }

        /// <summary>
        /// Returns false on every step and does nothing else.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return false;
        }

        /// <summary>
        /// A non-player caster ends the method before anything is played, spawned or paid.
        /// Otherwise mana is consumed only after the orb has spawned, as the final step.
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

            // Bounce sound at the caster with range 8 and volume 1, played on the running side,
            // with byPlayer looked up from the caster's UID.
            playerEligible.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), playerEligible, byPlayer, false, 8, 1);

            // The cast-complete sound is played only on the server, at the caster's position.
            if (playerEligible.World.Side.IsServer())
            {
                playerEligible.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerEligible.Pos.X, playerEligible.Pos.Y, playerEligible.Pos.Z, null, 1f, 16f, 0.5f);
            }

            // Startcode: Create Projectile
            EntityProperties entity = playerEligible.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier2-" + Element.ToLower()));

            // Element "lightning" gives the type code
            // "dravolor:spellprojectilerustorb-tier2-lightning". The entity is cast to
            // EntityProjectileSpellRustOrbRM and carries the caster, the modified damage, the
            // slot's item stack and the element.
            EntityProjectileSpellRustOrbRM bgh = playerEligible.World.ClassRegistry.CreateEntity(entity) as EntityProjectileSpellRustOrbRM;
            bgh.FiredBy = playerEligible;
            bgh.Damage = dmg;
            bgh.ProjectileStack = slot.Itemstack;
            bgh.Element = Element;

            // Calculate aim vector
            float projectileSpeed = 0f;

            // Accuracy 0.5 gives inaccuracy 0.5, and an absent attribute reads as 0 and gives 1.
            // The 0.001 floor applies when accuracy reaches 1 or more.
            float inaccuracy = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0f));
            // Multiplying by projectileSpeed, which is 0, makes both offsets 0, so the aim is the
            // caster's own pitch and yaw.
            double pitchOffset = (playerEligible.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * (double)inaccuracy * ((double)0.75f * projectileSpeed));
            double yawOffset = (playerEligible.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * (double)inaccuracy * ((double)0.75f * projectileSpeed));

            // The aim origin is the caster's position raised to eye height less 0.125.
            Vec3d aimOrigin = playerEligible.Pos.XYZ.Add(0, playerEligible.LocalEyePos.Y - 0.125, 0);

            Vec3d aheadPos = aimOrigin.AheadCopy(1, playerEligible.Pos.Pitch + pitchOffset, playerEligible.Pos.Yaw + yawOffset);

            // One unit ahead minus the origin gives a unit direction, and the 0.42 factor sets the
            // orb's motion length.
            Vec3d velocity = (aheadPos - aimOrigin) * 0.42f;

            // The spawn point is 0.21 behind the caster at aim height, so the orb starts just
            // behind the aim origin and flies forward from there.
            Vec3d pos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);

            bgh.Pos.SetPos(pos);
            bgh.Pos.Motion.Set(velocity);
            // ServerPos copies Pos so the server-side position starts at the spawn point too.
            bgh.ServerPos.SetFrom(bgh.Pos);
            bgh.World = playerEligible.World;

            // The entity is spawned only after its position, motion and World are set.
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
            // Returns true for every cancel reason; nothing is charged or refunded.
            return true;
        } // Endcode: OnCastCancel
    } // Endclass: Thunderbolt2
} // Endnamespace: dravolor.src.system.spells.researched.tier3.evocation.variantsrustorb
