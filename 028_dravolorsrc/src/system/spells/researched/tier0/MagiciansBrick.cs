/*
 * Defines a tier-zero rust spell that throws a brick projectile along the caster's line of sight.
 * Start and step do nothing, so all the work happens on release. For a player caster it plays a
 * throw sound and creates a thrownmagicstone-magiciansbrick entity. It then sets the entity's
 * thrower and damage, aims it with a random offset scaled by aiming accuracy and spawns it in the
 * world.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.attributes.spells;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier0
{
    /// <summary>
    /// The attribute lists only name, tier, school, element and essence type; cost, cast time,
    /// damage and range are set from the spell config in the constructor.
    /// </summary>
    [SpellInfo(
        name: nameof(ESpellNames.magiciansbrick0),
        tier: 0,
        school: nameof(ESpellSchool.evocation),
        element: nameof(EnumMagicElement.rust),
        essencetype: nameof(ESpellEssenceType.neutral)
        )]
	public class MagiciansBrick : SpellBase
    {
        public MagiciansBrick() : base(ESpellNames.magiciansbrick0.ToString())
        {
            this.Tier = 0;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.evocation.ToString();
            this.Element = EnumMagicElement.rust.ToString();
            
            this.ManaCost = DravoLor.configSpell.MAGICIANSBRICK_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.MAGICIANSBRICK_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.MAGICIANSBRICK_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.MAGICIANSBRICK_BASE_RANGE; 
            
            this.MoveWhileCasting = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkattackwind.ToString();
            // For the evocation school this resolves to castcomplete-evocation.ogg; the path
            // depends on School being set above.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{this.School.ToLower()}.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {            

        }

        /// <summary>
        /// Draws nothing and returns false on every step.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            return false;
        }


        /// <summary>
        /// Runs the throw once on release; non-player casters get nothing.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if(byEntity is EntityPlayer){
              
                EntityPlayer epl = (EntityPlayer)byEntity;

                // The projectile's damage is the spell's configured damage, set on the entity before
                // spawning.
                float damage = this.Damage;

                slot.MarkDirty();

                IPlayer byPlayer = null;
                if (byEntity is EntityPlayer)
                {
                    byPlayer = byEntity.World.PlayerByUid((byEntity as EntityPlayer).PlayerUID);
                }

                // The throw sound plays at the caster with range 4 and volume 0.7.
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/effects/yeet"), byEntity, byPlayer, false, 4f, 0.7f);

                // Looks up the projectile type by its code and builds an instance. The casts below
                // need the class registered for that type to be EntityThrownMagiciansBrickRM,
                // since FiredBy and Damage are set through it.
                var entityTypeMagiciansBrickProjectile = byEntity.World.GetEntityType(new AssetLocation("dravolor:thrownmagicstone-magiciansbrick"));
                Entity entityMagiciansBrickProjectile = byEntity.World.ClassRegistry.CreateEntity(entityTypeMagiciansBrickProjectile);
                
                (entityMagiciansBrickProjectile as EntityThrownMagiciansBrickRM).FiredBy = byEntity;
                (entityMagiciansBrickProjectile as EntityThrownMagiciansBrickRM).Damage = damage;
                


                // Aim spread: acc is one minus the caster's aiming accuracy, and each random pitch
                // and yaw value is scaled by acc and 0.75. For example, accuracy 0.6 and a stored
                // random pitch of 0.5 give 0.5 × 0.4 × 0.75 = 0.15 radians of pitch offset; full
                // accuracy gives none.
                float acc = 1 - byEntity.Attributes.GetFloat("aimingAccuracy", 0);
                double rndpitch = byEntity.WatchedAttributes.GetDouble("aimingRandPitch", 1) * acc * 0.75;
                double rndyaw = byEntity.WatchedAttributes.GetDouble("aimingRandYaw", 1) * acc * 0.75;

                // Starts at eye height and takes a point one block ahead along the offset aim.
                // Their difference is a unit direction, which is halved to a motion vector of
                // length 0.5.
                Vintagestory.API.MathTools.Vec3d pos = byEntity.Pos.XYZ.Add(0, byEntity.LocalEyePos.Y, 0);
                Vintagestory.API.MathTools.Vec3d aheadPos = pos.AheadCopy(1, byEntity.Pos.Pitch + rndpitch, byEntity.Pos.Yaw + rndyaw);
                Vintagestory.API.MathTools.Vec3d velocity = (aheadPos - pos) * 0.5;

                // The brick spawns 0.21 blocks behind the caster's position at eye height, then
                // moves with the computed motion.
                entityMagiciansBrickProjectile.Pos.SetPosWithDimension(byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y, 0));
                entityMagiciansBrickProjectile.Pos.Motion.Set(velocity);

                entityMagiciansBrickProjectile.Pos.SetFrom(entityMagiciansBrickProjectile.Pos);
                
                entityMagiciansBrickProjectile.World = byEntity.World;
                
                // Spawning comes last, after position, motion and world are set on the entity.
                byEntity.World.SpawnEntity(entityMagiciansBrickProjectile);
            }
        }

        /// <summary>
        /// Cancelling is always allowed, since nothing was started that needs undoing.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
