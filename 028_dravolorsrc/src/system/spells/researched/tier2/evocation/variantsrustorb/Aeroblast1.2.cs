/*
 * Defines a tier 2 dark evocation spell of the wind element that fires a rust-orb projectile; its
 * base mana, cast time, damage and range come from config, with MoveWhileCasting on and
 * ResearchableBySpellforge off. Only OnCastStop does any work. For a player caster it computes the
 * modified damage, plays the throw and completion sounds, creates the projectile entity chosen by
 * the element, and aims it along the player's view. It then spawns the projectile, starts the
 * throw animation and deducts mana last.
 */
using System;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.evocation.variantsrustorb
{
    public class Aeroblast1 : SpellBase
    {
        /// <summary>
        /// OnCastStop lowercases Element to pick the projectile entity type, so Element must stay a
        /// valid element name.
        /// </summary>
        public Aeroblast1() : base(ESpellNames.aeroblast1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.wind.ToString();
            ManaCost = DravoLor.configSpell.AEROBLAST1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.AEROBLAST1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.AEROBLAST1_BASE_DAMAGE;
            Range = DravoLor.configSpell.AEROBLAST1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackwind.ToString();
			// The sound path uses the lowercased school, giving
			// dravolor:sounds/effects/castcomplete-evocation.ogg here.
			SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        #region ALWAYS ON THESE VOIDS    

        /// <summary>
        /// Nothing happens at cast start; the projectile is fired only from OnCastStop.
        /// </summary>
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
        /// Returns false on every step without looking at secondsUsed.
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

        #endregion

        public override void OnCastStop(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn,
            float durationleftafterlogoutIn)
        {
            // A caster that is not a player falls through, so no projectile is spawned and no mana
            // is taken.
            if (byEntity is EntityPlayer byPlayer)
            {
                // Damage is resolved once per cast and copied onto the projectile as a float, so
                // later modifier changes do not alter an orb already in flight.
                float damage = GetModifiedDamage(byPlayer, Id);

                //for casting sound
                IPlayer byPlayerReal = byEntity.World.PlayerByUid(byPlayer.PlayerUID);

                // Plays the bounce sound at the caster within range 8 at volume 1, with pitch
                // randomisation off.
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byPlayer, byPlayerReal, false, 8.0f, 1.0f);

                // Only the server plays the completion sound, at range 16 and half volume.
                if (byEntity.World.Side.IsServer())
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1f, 16, 0.5f);
                }

                // With Element set to wind, the lookup key becomes
                // dravolor:spellprojectilerustorb-tier1-wind.
                var entityType = byEntity.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + Element.ToLower()));
                var entitySpell = byEntity.World.ClassRegistry.CreateEntity(entityType) as dravolor.src.common.entity.projectile.EntityProjectileSpellRustOrbRM;

                // The owner, damage, casting item stack and element are all set on the projectile
                // before it is spawned.
                entitySpell.FiredBy = byPlayer;
                entitySpell.Damage = damage;
                entitySpell.ProjectileStack = slot.Itemstack;
                entitySpell.Element = Element;
                // With inaccuracy fixed at 0, both random offsets below multiply out to 0, so the
                // aim follows the player's exact pitch and yaw whatever the aiming attributes
                // hold.
                float inaccuracy = 0f;
                // Accuracy is 1 minus aimingAccuracy, floored at 0.001: an aimingAccuracy of 0.3
                // gives 0.7, and one of 1 or more gives 0.001.
                float accuracy = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0));
                double rndpitch = byPlayer.WatchedAttributes.GetDouble("aimingRandPitch", 1) * accuracy * (0.75f * inaccuracy);
                double rndyaw = byPlayer.WatchedAttributes.GetDouble("aimingRandYaw", 1) * accuracy * (0.75f * inaccuracy);
                // The aim origin is the player's position raised to eye height less 0.125.
                Vec3d origin = byPlayer.Pos.XYZ.Add(0, byPlayer.LocalEyePos.Y - 0.125, 0);
                // Subtracting the origin from a point one unit ahead along pitch and yaw leaves a
                // direction vector of length 1.
                Vec3d forward = origin.AheadCopy(1, byPlayer.Pos.Pitch + rndpitch, byPlayer.Pos.Yaw + rndyaw) - origin;
                // Scaling by 0.42 sets the launch speed, so a level shot along one axis starts
                // with motion 0.42 on that axis and 0 on the others.
                Vec3d velocity = forward * 0.42f;
                // The spawn point is 0.21 behind the caster, at the same height as the aim origin.
                Vec3d position = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);
                entitySpell.Pos.SetPos(position);
                entitySpell.Pos.Motion.Set(velocity);
                entitySpell.Pos.SetFrom(entitySpell.Pos);
                entitySpell.World = byPlayer.World;
                // The projectile is spawned only after its position, motion and world are set.
                byPlayer.World.SpawnEntity(entitySpell);

                byPlayer.StartAnimation("throw");

                // Mana is deducted after the projectile is in the world, on every player cast,
                // with the scroll flag passed through.
                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Cancelling returns true for every cancel reason.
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
            return true;
        }
    }
}
