/*
 * Fires a homing rust-element projectile at a living entity the caster is looking at. Mana cost,
 * cast time, damage and range come from the RUSTORB1 config values. OnCastStart does nothing and
 * OnCastStep returns false. OnCastStop does the work for a player caster: it computes the damage
 * and ray-traces for an entity within Range. Only when that entity is alive and entitySel is
 * non-null does it play sounds, build and spawn the projectile, start the throw animation and
 * charge mana. When no living target is found, nothing is spawned and no mana is consumed.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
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
            // These four values are read from config entries named for the rust orb spell, so
            // changing those entries also changes this spell.
            ManaCost = DravoLor.configSpell.RUSTORB1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RUSTORB1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.RUSTORB1_BASE_DAMAGE;
            Range = DravoLor.configSpell.RUSTORB1_BASE_RANGE;
            MoveWhileCasting = true;
            HasElementalVariants = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer && byEntity is EntityPlayer playerr)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                float calcdmg = GetModifiedDamage(player, Id);
                // Looks for an entity along the caster's view up to Range; a null result means
                // nothing was hit.
                Entity targetEntity = RayTraceDestinationSelectedEntityAgent(player, Range);

                // Both the ray-traced entity and the entitySel passed in by the caller must be
                // present; either one being null skips the whole cast.
                if (targetEntity != null && entitySel != null)
                {
                    if (targetEntity.Alive)
                    {
                        IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
                        // This bounce sound has no side check and is tied to the caster entity.
                        // The completion sound below is played only by the server.
                        player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

                        if (player.World.Side.IsServer())
                        {
                            player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1.00f, 16, 0.50f);
                        }

                        // The entity type code is built from the lowercased Element, so "rust"
                        // gives "dravolor:spellprojectilemagicmissiles-tier1-rust"; that type must
                        // be registered.
                        EntityProperties entityprop = player.World.GetEntityType(new AssetLocation("dravolor:spellprojectilemagicmissiles-tier1-" + Element.ToLower()));
                        // The as-cast yields null unless the registered class for that type is
                        // EntityProjectileSpellMagicMissilesRM, and the lines below then set its
                        // fields.
                        EntityProjectileSpellMagicMissilesRM entityspellproj = player.World.ClassRegistry.CreateEntity(entityprop) as EntityProjectileSpellMagicMissilesRM;
                        entityspellproj.FiredBy = player;
                        entityspellproj.Damage = calcdmg;// damage from spell
                        entityspellproj.ProjectileStack = slot.Itemstack;
                        entityspellproj.Element = Element;
                        // The homing target is the ray-traced living entity.
                        entityspellproj.targetEntity = targetEntity;

                        // With curvature 0 both modifiers below are 0 whatever the aiming values
                        // are. For example, 1.0 * damp * (0.75 * 0) = 0, so the projectile leaves
                        // exactly along the caster's pitch and yaw.
                        float curvature = 0f;
                        // damp is clamped to at least 0.001. An aimingAccuracy of 0.4 gives 0.6,
                        // and an accuracy of 1 or more gives 0.001.
                        float damp = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0f));
                        double pitchModifier =
                            player.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * 
                            (double)damp * 
                            (0.75 * (double)curvature);
                        double yawModifier = 
                            player.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * 
                            (double)damp * 
                            (0.75 * (double)curvature);
                        
                        // This eye-level point, 0.125 below the eye, is used only to derive the
                        // direction; the spawn point is set separately below.
                        Vec3d pos = 
                            player.Pos.XYZ.Add(0.0, (double)player.LocalEyePos.Y - 0.125, 0.0);
                        // Subtracting pos from the point 1.0 ahead leaves a unit direction vector;
                        // scaling by 0.1 gives the projectile's starting motion.
                        Vec3d velocity = 
                            (pos.AheadCopy(1.0, player.Pos.Pitch + pitchModifier, player.Pos.Yaw + yawModifier) - pos) * 0.1f;
                        // The projectile starts 0.21 behind the caster's position at the same eye
                        // height minus 0.125.
                        Vec3d plposition = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, (double)byEntity.LocalEyePos.Y - 0.125, 0.0);
                        entityspellproj.ServerPos.SetPos(plposition);
                        entityspellproj.ServerPos.Motion.Set(velocity);
                        // Pos is copied from ServerPos so that both positions agree when the
                        // entity is spawned.
                        entityspellproj.Pos.SetFrom(entityspellproj.ServerPos);
                        entityspellproj.World = player.World;
                        player.World.SpawnEntity(entityspellproj);

                        player.StartAnimation("throw");
                        // Mana is only charged on the path where a projectile was spawned.
                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                    }
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
