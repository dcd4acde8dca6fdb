/*
 * Casts a tier 2 evocation spell of light essence and fire element, with cost, cast time, damage
 * and range read from the spell config, by launching a rust-orb projectile when casting ends.
 * Casting does nothing at start or on each step. OnCastStop does all the work, and only for player
 * casters: it computes damage, plays sounds, builds the projectile from a type code derived from
 * Element, aims it along the player's view, spawns it, starts the throw animation and then charges
 * mana. A cancel is accepted for any reason.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.config;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.evocation.variantsrustorb
{
    public class Fireball1 : SpellBase
    {
        public Fireball1() : base($"{ESpellNames.fireball1}")
        {
            Tier = 2;
            EssenceType = $"{ESpellEssenceType.light}";
            School = $"{ESpellSchool.evocation}";
            Element = $"{EnumMagicElement.fire}";
            ManaCost = DravoLor.configSpell.FIREBALL1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FIREBALL1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.FIREBALL1_BASE_DAMAGE;
            Range = DravoLor.configSpell.FIREBALL1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = $"{EParticleSpellEffects.castinglightattackfire}";
            // Must come after the School assignment, since School is read here; for evocation the
            // path becomes dravolor:sounds/effects/castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Empty, so no setup or check happens when casting begins.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Returns false for every step, whatever the elapsed time, and runs no per-step logic.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Only players get a projectile; any other EntityAgent falls through with no sound, no
            // projectile and no mana charge.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                // The base class computes damage from the player and this spell's Id, and it is
                // handed to the projectile below.
                float damage = GetModifiedDamage(byPlayer, Id);

                IPlayer splayer = byPlayer.World.PlayerByUid(byPlayer.PlayerUID);
                // Plays the bounce sound at the player without pitch randomization, with range 8
                // and volume 1. It sits outside the server check, so it runs on whichever side
                // calls this.
                byPlayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byPlayer, splayer, false, 8, 1);
                // The cast-complete sound plays only on the server, at the player's coordinates,
                // with pitch 1, range 16 and volume 0.5.
                if (byPlayer.World.Side.IsServer())
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16, 0.5f);
                }

                // The entity code comes from the lowercased Element, here
                // dravolor:spellprojectilerustorb-tier1-fire. That code's class must be
                // EntityProjectileSpellRustOrbRM, otherwise the as-cast yields null and the
                // assignments below throw.
                EntityProperties pType = byPlayer.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + $"{Element.ToLower()}"));
                EntityProjectileSpellRustOrbRM pModel = byPlayer.World.ClassRegistry.CreateEntity(pType) as EntityProjectileSpellRustOrbRM;

                pModel.FiredBy = byPlayer;
                pModel.Damage = damage;
                pModel.ProjectileStack = slot.Itemstack;
                pModel.Element = Element;
                // Because acc is 0, both random offsets come out 0 and the shot follows the exact
                // look direction. For example, aimingAccuracy 0.3 gives a factor of 0.7, and 0.7
                // times 0.75 times 0 is 0. The 0.001 floor keeps the factor positive when accuracy
                // is 1 or more.
                float acc = 0;
                float dualAccuracyDamage = Math.Max(0.001f, 1 - byEntity.Attributes.GetFloat("aimingAccuracy", 0));
                double rndpitch = byPlayer.WatchedAttributes.GetDouble("aimingRandPitch", 1) * dualAccuracyDamage * (0.75 * acc);
                double rndyaw = byPlayer.WatchedAttributes.GetDouble("aimingRandYaw", 1) * dualAccuracyDamage * (0.75 * acc);

                // The eye point sits 0.125 below eye height. The point one block ahead along pitch
                // and yaw, minus this point, is a unit direction, which is scaled to length 0.42
                // for the motion.
                Vec3d pos = byPlayer.Pos.XYZ.Add(0, byPlayer.LocalEyePos.Y - 0.125, 0);
                Vec3d aheadPos = pos.AheadCopy(1, byPlayer.Pos.Pitch + rndpitch, byPlayer.Pos.Yaw + rndyaw) - pos;
                Vec3d velocity = aheadPos * 0.42f;
                // The spawn point is 0.21 behind the caster at the same eye offset, not at pos,
                // but the projectile still moves along the direction taken from pos.
                Vec3d SpawnPosition = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);
                pModel.Pos.SetPos(SpawnPosition);
                pModel.Pos.Motion.Set(velocity);
                pModel.Pos.SetFrom(pModel.Pos);
                // World, position and motion are all set before SpawnEntity, so the entity is
                // fully configured when it enters the world.
                pModel.World = byPlayer.World;
                byPlayer.World.SpawnEntity(pModel);

                byPlayer.StartAnimation("throw");

                // Mana is charged last, after the spawn, with the spell-scroll flag passed through
                // to the base class.
                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason and elapsed time; nothing is held here that
            // needs undoing.
            return true;
        }
    }
}
