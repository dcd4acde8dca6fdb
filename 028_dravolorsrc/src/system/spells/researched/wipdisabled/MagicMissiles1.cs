/*
 * A rust-element missile spell. When the cast ends, it checks for a living entity by ray trace
 * within Range. It then spawns one projectile entity that carries the caster, the damage, the held
 * stack, the element and the target, and sends it along the caster's view direction. Cost, cast
 * time, damage and range come from the RUSTORB1 config entries. The projectile's entity type is
 * looked up by a code built from Element, so each elemental variant needs a matching
 * spellprojectilemagicmissiles-tier1 entity type.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.wipdisabled
{
    public class MagicMissiles1 : SpellBase
    {
        public MagicMissiles1() : base(ESpellNames.magicmissiles1.ToString())
        {
            Tier = 1;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.rust.ToString();
            ManaCost = DravoLor.configSpell.RUSTORB1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RUSTORB1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.RUSTORB1_BASE_DAMAGE;
            Range = DravoLor.configSpell.RUSTORB1_BASE_RANGE;
            MoveWhileCasting = true;
            HasElementalVariants = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { return false; }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn,
            float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is not EntityPlayer) { return; }
            EntityPlayer byPlayer = (EntityPlayer)byEntity;

            float finalDamage = GetModifiedDamage(byPlayer, Id);

            var target = RayTraceDestinationSelectedEntityAgent(byPlayer, Range);

            // Both a ray-traced entity and a non-null entitySel are required.
            if (target == null || entitySel == null) { return; }
            // A dead target ends the cast with no sound, no projectile and no mana spent.
            if (!target.Alive) { return; }

            IPlayer byPlayerPlayer = byPlayer.World.PlayerByUid(byPlayer.PlayerUID);
            // The bounce sound plays at the caster with a range of 8 on whichever side runs this
            // code.
            byPlayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byPlayer, byPlayerPlayer, 
                false, 8);

            // The completion sound plays only on the server, at half volume.
            if (byPlayer.World.Side.IsServer())
            {
                byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, 
                    byPlayer.Pos.Z, null, 1, 16, 0.5f);
            }

            // For the default rust element the code is
            // dravolor:spellprojectilemagicmissiles-tier1-rust.
            EntityProperties entityTypeProjectileSpell 
                = byPlayer.World.GetEntityType(new AssetLocation("dravolor:spellprojectilemagicmissiles-tier1-" 
                    + Element.ToLower()));
            // The projectile is created through the class registry and cast to the missile type,
            // so its fields can be set before it is spawned.
            EntityProjectileSpellMagicMissilesRM entityProjectileSpellMagicMissiles =
                byPlayer.World.ClassRegistry.CreateEntity(entityTypeProjectileSpell) as EntityProjectileSpellMagicMissilesRM;
            entityProjectileSpellMagicMissiles.FiredBy = byPlayer;
            entityProjectileSpellMagicMissiles.Damage = finalDamage;
            entityProjectileSpellMagicMissiles.ProjectileStack = slot.Itemstack;
            entityProjectileSpellMagicMissiles.Element = Element;
            // The homing target is the ray-traced living entity.
            entityProjectileSpellMagicMissiles.targetEntity = target;

            // inaccuraccyness is 0, so inaccuraccyModifier is 0 and the random pitch and yaw drop
            // out; the missile follows the caster's exact pitch and yaw.
            float inaccuraccyness = 0f;
            // Only matters if the spread is raised, e.g. aimingAccuracy 0.4 gives 0.6; the 0.001
            // floor keeps it above zero at full accuracy.
            float pitchModifier = MathF.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0));
            double rndpitch = byPlayer.WatchedAttributes.GetDouble("aimingRandPitch", 1) * pitchModifier;
            double rndyaw = byPlayer.WatchedAttributes.GetDouble("aimingRandYaw", 1) * pitchModifier;
            double inaccuraccyModifier = 0.75 * inaccuraccyness;
            // The aim origin is the caster's eye height lowered by 0.125.
            Vec3d origin = byPlayer.Pos.XYZ.Add(0, byPlayer.LocalEyePos.Y - 0.125, 0);
            // A point one block ahead minus the origin leaves a unit-length direction vector.
            Vec3d aheadPos = origin.AheadCopy(1, byPlayer.Pos.Pitch + rndpitch * inaccuraccyModifier, 
                byPlayer.Pos.Yaw + rndyaw * inaccuraccyModifier) - origin;
            // The direction is scaled to 0.1 for the starting motion.
            Vec3d motionYN = aheadPos * 0.1f;
            // The projectile spawns 0.21 behind the caster at the same eye-height offset, so it
            // starts just behind the aim origin.
            Vec3d spawnPos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);
            entityProjectileSpellMagicMissiles.ServerPos.SetPos(spawnPos);
            entityProjectileSpellMagicMissiles.ServerPos.Motion.Set(motionYN);
            entityProjectileSpellMagicMissiles.Pos.SetFrom(entityProjectileSpellMagicMissiles.ServerPos);
            // World is set on the projectile before SpawnEntity is called.
            entityProjectileSpellMagicMissiles.World = byPlayer.World;
            byPlayer.World.SpawnEntity(entityProjectileSpellMagicMissiles);
            byPlayer.StartAnimation("throw");
            // Mana is spent only after the projectile has been spawned.
            ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, EnumItemUseCancelReason cancelReason, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) 
            => true;
    }
}
