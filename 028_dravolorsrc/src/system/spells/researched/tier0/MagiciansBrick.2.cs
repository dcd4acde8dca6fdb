/*
 * Defines a tier-0 neutral evocation spell whose mana cost, cast time, damage and range are read
 * from the spell config when it is constructed. Its only effect happens when the cast stops. If
 * the caster is a player, it plays a throw sound and spawns a brick projectile that carries the
 * caster and the damage. The projectile starts at eye height and flies along the caster's look
 * direction, pushed off course by random pitch and yaw offsets that grow as aiming accuracy drops.
 * The start, step and cancel hooks only return fixed values.
 */
using dravolor.configs;
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier0
{
    public class MagiciansBrick : SpellBase
    {
        public MagiciansBrick() : base(ESpellNames.magiciansbrick0.ToString())
        {
            Tier = 0;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.rust.ToString();
            ManaCost = DravoLor.configSpell.MAGICIANSBRICK_BASE_MANACOST;
            CastTime = DravoLor.configSpell.MAGICIANSBRICK_BASE_CASTTIME;
            Damage = DravoLor.configSpell.MAGICIANSBRICK_BASE_DAMAGE;
            Range = DravoLor.configSpell.MAGICIANSBRICK_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = enums.EParticleSpellEffects.castingdarkattackwind.ToString();
            // The file name is built from the lowercased school, so this spell's sound is
            // castcomplete-evocation.ogg.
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
            // Casters that are not players produce no sound and no projectile. Inside this block,
            // the player lookup below always runs.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;
                // The projectile gets the configured Damage set in the constructor.
                float dmg = Damage;

                slot.MarkDirty();

                IPlayer dualCallByPlayer = null;
                if (byEntity is EntityPlayer)
                {
                    dualCallByPlayer = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);
                }

                // The sound plays at the caster with pitch randomization off, a range of 4 and a
                // volume of 0.7.
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/effects/yeet"), byEntity, dualCallByPlayer, false, 4, 0.7f);


                // Spawn projectile
                EntityProperties type = byEntity.World.GetEntityType(new AssetLocation("dravolor:thrownmagicstone-magiciansbrick"));
                // The entity type registered under this code must create an
                // EntityThrownMagiciansBrickRM, or the two casts below throw InvalidCastException.
                Entity entity = byEntity.World.ClassRegistry.CreateEntity(type);
                ((EntityThrownMagiciansBrickRM)entity).FiredBy = byEntity;
                ((EntityThrownMagiciansBrickRM)entity).Damage = dmg;

                // This is the aim error factor. For example, an aimingAccuracy of 0.6 gives 0.4,
                // and a stored aimingRandPitch of 0.5 then adds 0.5 × 0.4 × 0.75 = 0.15 to the
                // pitch. With no accuracy attribute the factor is 1, and missing random attributes
                // count as 1.0, which gives the widest spread.
                float num = 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0f);
                double num3 = byEntity.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * (double)num * 0.75;
                double num4 = byEntity.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * (double)num * 0.75;

                Vec3d aheadPos = byEntity.Pos.XYZ.Add(0.0, byEntity.LocalEyePos.Y, 0.0);
                // AheadCopy(1.0) minus the start point is a unit vector along the offset pitch and
                // yaw. Halving it gives a launch motion of length 0.5.
                Vec3d velocity = (aheadPos.AheadCopy(1.0, byEntity.Pos.Pitch + num3, byEntity.Pos.Yaw + num4) - aheadPos) * 0.5;
                // The spawn point is 0.21 behind the caster, lifted to eye height.
                entity.Pos.SetPosWithDimension(byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, byEntity.LocalEyePos.Y, 0.0));

                entity.Pos.Motion.Set(velocity);

                entity.Pos.SetFrom(entity.Pos);
                // The world is assigned before SpawnEntity so the projectile has it as soon as it
                // enters the world.
                entity.World = byEntity.World;
                byEntity.World.SpawnEntity(entity);


            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
