/*
 * Casts a tier 2 evocation spell of neutral essence and earth element, configured from the spell
 * config, that throws a rust-orb projectile when casting ends. Start and step do nothing. All
 * behaviour lives in OnCastStop and applies to players only: it computes damage, plays two sounds
 * (one server-only), creates the projectile from a type code built from Element, aims it where the
 * player looks, spawns it behind the caster, starts the throw animation and then consumes mana.
 * Cancelling returns true.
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
    public class Stonefist1 : SpellBase
    {
        public Stonefist1() : base($"{ESpellNames.stonefist1}")
        {
            Tier = 2;
            EssenceType = $"{ESpellEssenceType.neutral}";
            School = $"{ESpellSchool.evocation}";
            Element = $"{EnumMagicElement.earth}";
            ManaCost = DravoLor.configSpell.STONEFIST1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.STONEFIST1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.STONEFIST1_BASE_DAMAGE;
            Range = DravoLor.configSpell.STONEFIST1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = $"{EParticleSpellEffects.castingneutralattackearth}";
            // Depends on School being set on the line above; evocation yields
            // dravolor:sounds/effects/castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// No body, so nothing is prepared or validated when the cast starts.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Always returns false and does nothing else, whatever the elapsed time.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Only an EntityPlayer gets the projectile; other agents cause no sound, no entity and
            // no mana use.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                // The base class derives the damage from the player and this spell's Id, and the
                // projectile receives it.
                float damage = GetModifiedDamage(byPlayer, Id);

                IPlayer splayer = byPlayer.World.PlayerByUid(byPlayer.PlayerUID);
                // Plays the bounce sound on the player with no pitch randomization, range 8 and
                // volume 1, on either side, since no side check guards it.
                byPlayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byPlayer, splayer, false, 8, 1);
                // Limits the cast-complete sound to the server; it plays at the player's
                // coordinates with pitch 1, range 16 and volume 0.5.
                if (byPlayer.World.Side.IsServer())
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16, 0.5f);
                }

                // The code becomes dravolor:spellprojectilerustorb-tier1-earth from the lowercased
                // Element. Its entity class has to be EntityProjectileSpellRustOrbRM, since
                // otherwise the as-cast gives null and the lines below throw.
                EntityProperties pType = byPlayer.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + $"{Element.ToLower()}"));
                EntityProjectileSpellRustOrbRM pModel = byPlayer.World.ClassRegistry.CreateEntity(pType) as EntityProjectileSpellRustOrbRM;

                pModel.FiredBy = byPlayer;
                pModel.Damage = damage;
                pModel.ProjectileStack = slot.Itemstack;
                pModel.Element = Element;
                // Because acc is 0, the pitch and yaw offsets are always 0 and aim is exact. For
                // example, aimingAccuracy 0 gives a factor of 1, and 1 times 0.75 times 0 is 0.
                // The floor of 0.001 only matters once accuracy reaches 1.
                float acc = 0;
                float dualAccuracyDamage = Math.Max(0.001f, 1 - byEntity.Attributes.GetFloat("aimingAccuracy", 0));
                double rndpitch = byPlayer.WatchedAttributes.GetDouble("aimingRandPitch", 1) * dualAccuracyDamage * (0.75 * acc);
                double rndyaw = byPlayer.WatchedAttributes.GetDouble("aimingRandYaw", 1) * dualAccuracyDamage * (0.75 * acc);

                // The origin sits 0.125 below eye height. The point one block ahead, minus the
                // origin, is a unit direction, so the motion has length 0.42.
                Vec3d pos = byPlayer.Pos.XYZ.Add(0, byPlayer.LocalEyePos.Y - 0.125, 0);
                Vec3d aheadPos = pos.AheadCopy(1, byPlayer.Pos.Pitch + rndpitch, byPlayer.Pos.Yaw + rndyaw) - pos;
                Vec3d velocity = aheadPos * 0.42f;
                // Spawning uses a point 0.21 behind the caster rather than pos, while the
                // direction still comes from pos.
                Vec3d SpawnPosition = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);
                pModel.Pos.SetPos(SpawnPosition);
                pModel.Pos.Motion.Set(velocity);
                pModel.Pos.SetFrom(pModel.Pos);
                // The entity's world, position and motion are set before SpawnEntity, so it is
                // complete when added.
                pModel.World = byPlayer.World;
                byPlayer.World.SpawnEntity(pModel);

                byPlayer.StartAnimation("throw");

                // Mana is taken only at the very end, after the projectile exists; the
                // spell-scroll flag goes to the base class.
                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason; there is nothing to undo, as no resources are
            // taken before OnCastStop.
            return true;
        }
    }
}
