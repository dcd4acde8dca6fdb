/*
 * Defines a tier 2 rust evocation spell that fires an orb projectile along the caster's view
 * direction. Only OnCastStop does work, and only for a player caster. It plays sounds and creates
 * the rust orb entity with scaled damage, the held stack and the element. It then turns pitch and
 * yaw into a launch velocity, spawns the orb behind the caster near eye height and charges mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using System.Xml.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier2.evocation
{
    public class RustOrb1 : SpellBase
    {
        public RustOrb1() : base(ESpellNames.rustorb1.ToString())
        {
            Tier = 2;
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

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return;
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer entityPlayer)
            {
                float modifiedDamage = GetModifiedDamage(entityPlayer, Id);
                IPlayer byPlayer = entityPlayer.World.PlayerByUid(entityPlayer.PlayerUID);
                entityPlayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityPlayer, byPlayer, false, 8, 1.0f);
                if (entityPlayer.World.Side.IsServer())
                {
                    entityPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1f, 16, 0.5f);
                }
                // The lowercased element completes the entity code, so rust gives
                // dravolor:spellprojectilerustorb-tier1-rust.
                var itemEntityProjectileType = entityPlayer.World.GetEntityType(new AssetLocation("dravolor:" + "spellprojectilerustorb-" + "tier1" + "-" + Element.ToLower()));
                var itemEntityProjectile = entityPlayer.World.ClassRegistry.CreateEntity(itemEntityProjectileType) as EntityProjectileSpellRustOrbRM;
                itemEntityProjectile.FiredBy = entityPlayer;
                itemEntityProjectile.Damage = modifiedDamage;
                itemEntityProjectile.ProjectileStack = slot.Itemstack;
                itemEntityProjectile.Element = Element;
                // With accuracy at 0, the deviation is Math.Max(0.001, 1 - aimingAccuracy) * 0 =
                // 0. So rndpitch and rndyaw are 0 and the orb flies exactly along the view,
                // whatever the aiming attributes hold.
                float accuracy = 0.0f;
                float accuracyDeviation = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0f)) * (0.75f * accuracy);
                double rndpitch = entityPlayer.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * (double)accuracyDeviation;
                double rndyaw = entityPlayer.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * (double)accuracyDeviation;
                // The aim starts at the player's own position, 0.125 below eye height.
                Vec3d vec3d = entityPlayer.Pos.XYZ.Add(0.0, (double)entityPlayer.LocalEyePos.Y - 0.125, 0.0);
                // Taking the point one block ahead at the current pitch and yaw and subtracting
                // the start point leaves a unit-length direction vector.
                Vec3d aheadCopy = vec3d.AheadCopy(1.0, entityPlayer.Pos.Pitch + rndpitch, entityPlayer.Pos.Yaw + rndyaw) - vec3d;
                // Scaling by 0.42 sets the launch speed. For example, looking level along +X gives
                // motion (0.42, 0, 0).
                Vec3d velocity = aheadCopy * 0.42f;
                // The spawn point is 0.21 behind the player at the same height as the aim start.
                // The direction itself was computed from the player's own position, not from this
                // point.
                Vec3d spawnPosition = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, (double)byEntity.LocalEyePos.Y - 0.125, 0.0);
                itemEntityProjectile.Pos.SetPos(spawnPosition);
                itemEntityProjectile.Pos.Motion.Set(velocity);
                itemEntityProjectile.Pos.SetFrom(itemEntityProjectile.Pos);
                itemEntityProjectile.World = entityPlayer.World;
                entityPlayer.World.SpawnEntity(itemEntityProjectile);
                entityPlayer.StartAnimation("throw");
                // Mana is charged only after the orb has been spawned; non-player casters never
                // reach this.
                ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason.
            return true;
        }
    }
}
