/*
 * Defines a tier 3 evocation spell with the nature element and light essence that fires a moving
 * rust-orb projectile when the cast ends. The constructor copies its stats from the WEALDBURST2
 * config entries and sets the particles and completion sound. OnCastStart does nothing, and
 * OnCastStep returns false. OnCastStop, for players only, computes the damage and plays the
 * sounds. It then builds a velocity from the look direction and places the orb behind the caster
 * at eye height. Finally it spawns the orb, starts the throw animation and charges mana.
 * OnCastCancel accepts any cancel.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.evocation.variantsrustorb
{
    public class Wealdburst2 : SpellBase
    {

        /// <summary>
        /// Hands the name to the base, then loads the config-driven stats.
        /// </summary>
        public Wealdburst2()
        : base(ESpellNames.wealdburst2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.nature.ToString();

            ManaCost = DravoLor.configSpell.WEALDBURST2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WEALDBURST2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.WEALDBURST2_BASE_DAMAGE;
            Range = DravoLor.configSpell.WEALDBURST2_BASE_RANGE;

            MoveWhileCasting = true;
         
            ResearchableBySpellforge = false;

            RunParticlesCasting = EParticleSpellEffects.castinglightattacknature.ToString();
            // Built after School is set; evocation gives a path ending in
            // "castcomplete-evocation.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/castcomplete-" + School.ToLower() + ".ogg");

        }

        public override void OnCastStart(

            ItemSlot itemslot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            bool firstEvent,
            ref EnumHandHandling handling,

            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        { }

        /// <summary>
        /// Returns false on every step, with no work done.
        /// </summary>
        public override bool OnCastStep(

            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,

            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(

            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,

            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn,
            float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            //if not a player => do nothing
            if (byEntity is not EntityPlayer) return;

            // Cannot be null, because non-players returned above.
            EntityPlayer byPlayer = byEntity as EntityPlayer;

            // Per-player damage for this Id from the base; this, not the configured Damage, goes
            // on the orb.
            float modifiedDamage = GetModifiedDamage(byPlayer, Id);

            //sounds
            IPlayer dualCallByPlayer = byEntity.World.PlayerByUid(byPlayer.PlayerUID);
            // Bounce sound at the caster: range 8, volume 1, no pitch randomization, with the
            // caster as the dual-call player.
            byEntity.World.PlaySoundAt(new AssetLocation(DravoLor.MODID + ":sounds/energyball-bounce"), byEntity, dualCallByPlayer, false, 8, 1);

            // Server-only completion sound at the caster's coordinates, pitch 1, range 16, volume
            // 0.5.
            if (EnumAppSideExtensions.IsServer(byEntity.World.Side))
            {
                byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1f, 16, 0.5f);
            }

            // The type is picked from the lowercased element:
            // "<MODID>:spellprojectilerustorb-tier2-nature".
            EntityProperties entityType = byEntity.World.GetEntityType(new AssetLocation(DravoLor.MODID + ":spellprojectilerustorb-tier2-" + Element.ToLower()));
            // The registered class for that code must be EntityProjectileSpellRustOrbRM, because
            // the result is cast with as.
            EntityProjectileSpellRustOrbRM entity = byEntity.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustOrbRM;

            //set firer
            entity.FiredBy = byPlayer;

            //set damage
            entity.Damage = modifiedDamage;
            // Stack and element join the firer and damage before the spawn, so the orb holds all
            // four when it enters the world.
            entity.ProjectileStack = slot.Itemstack;
            entity.Element = Element;

            // Because inaccuracy is 0, both random offsets below come out as exactly 0, whatever
            // the aiming attributes hold.
            float inaccuracy = 0f;

            // The less accurate, the worse the shot
            float aimdevscale = Math.Max(0.001f, 1 - byEntity.Attributes.GetFloat("aimingAccuracy"));

            // The offset is aimingRandPitch (default 1) × aimdevscale × 0.75 × inaccuracy. For
            // example, aimingAccuracy 0.7 gives aimdevscale 0.3, and 1 × 0.3 × 0.75 × 0 = 0, so
            // the shot keeps the exact look pitch. aimdevscale never drops below 0.001.
            double rndpitch = byPlayer.WatchedAttributes.GetDouble("aimingRandPitch", 1) * aimdevscale * (0.75 * inaccuracy);
            // Same formula for yaw using aimingRandYaw, and likewise 0 here.
            double rndyaw = byPlayer.WatchedAttributes.GetDouble("aimingRandYaw", 1) * aimdevscale * (0.75 * inaccuracy);

            //player pos
            Vec3d pos = byEntity.Pos.XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);
            // AheadCopy(1, pitch, yaw) is one unit along the look direction, so subtracting pos
            // leaves a unit vector; scaling it by 0.42 gives the launch motion, with a length of
            // 0.42.
            Vec3d velocity = (pos.AheadCopy(1, byEntity.Pos.Pitch + rndpitch, byEntity.Pos.Yaw + rndyaw) - pos) * 0.42f;

            // The spawn point is 0.21 behind the caster at eye height minus 0.125, the same height
            // used to aim, so the orb starts level with the aim line.
            Vec3d spawnPos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);
            entity.Pos.SetPos(spawnPos);
            // Motion is set on Pos before ServerPos is copied from it, so both are final before
            // that copy and the spawn.
            entity.Pos.Motion.Set(velocity);

            entity.ServerPos.SetFrom(entity.Pos);
            // World must be assigned before SpawnEntity adds the orb to it.
            entity.World = byPlayer.World;
            byPlayer.World.SpawnEntity(entity);

            // The throw animation plays after the orb exists.
            byPlayer.StartAnimation("throw");

            // Mana is charged last, once the orb is spawned, with isspellscrollIn passed to the
            // base.
            ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);

        }

        /// <summary>
        /// Any cancelReason stops the cast; nothing needs rolling back, because only OnCastStop
        /// spawns or charges.
        /// </summary>
        public override bool OnCastCancel(

            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            EnumItemUseCancelReason cancelReason,

            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            return true; // yes, stop casting
        }

    }
}
