/*
 * Shoots a frost orb once the cast ends. OnCastStop takes the caster's modified damage, plays the
 * bounce and completion sounds, and instantiates the orb entity named after the frost element. It
 * sets the orb's start point behind the caster and its velocity along the view, then spawns it. It
 * ends by playing the throw animation and charging mana. Nothing runs while the cast is held, and
 * OnCastCancel always returns true.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier2.evocation.variantsrustorb
{
    public class Coldsnap1 : SpellBase
    {
        /// <summary>
        /// Frost element with dark essence, and not researchable by the spellforge. Mana cost, cast
        /// time, damage and range come from the spell config.
        /// </summary>
        public Coldsnap1() : base(ESpellNames.coldsnap1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.evocation.ToString();
            this.Element = EnumMagicElement.frost.ToString();

            this.ManaCost = DravoLor.configSpell.COLDSNAP1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.COLDSNAP1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.COLDSNAP1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.COLDSNAP1_BASE_RANGE;

            this.MoveWhileCasting = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkattackfrost.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                // GetModifiedDamage runs once per release, and its result becomes the orb's
                // Damage.
                float moddedDamageSpell = GetModifiedDamage(byPlayer, this.Id);

                IPlayer byIPlayer = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);
                // The bounce is heard within 8 blocks at full volume without pitch variation, and
                // the caster is passed as dual-call player so it is not doubled for them. The
                // completion sound then plays only on the server at half volume and 16 block
                // range.
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byEntity, byIPlayer, false, 8, 1f);

                if (byPlayer.World.Side.IsServer()) byPlayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16f, 0.5f);

                // Appending the lower-cased element gives
                // dravolor:spellprojectilerustorb-tier1-frost as the entity type code.
                EntityProperties type = byEntity.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + this.Element.ToLower()));
                EntityProjectileSpellRustOrbRM? projectile = byEntity.World.ClassRegistry.CreateEntity(type) as EntityProjectileSpellRustOrbRM;

                projectile.FiredBy = byEntity;
                projectile.Damage = moddedDamageSpell;
                projectile.ProjectileStack = slot.Itemstack;
                projectile.Element = this.Element;

                // strength is 0, so the pitch and yaw offsets always come out as 0. With
                // aimingAccuracy 0.5, inaccuracy is 0.5, and 1.0 × 0.5 × 0.75 × 0 = 0. The Math.Max keeps
                // inaccuracy at least 0.001.
                float strength = 0f;
                float inaccuracy = (float)Math.Max(0.001, 1.0 - (double)byEntity.Attributes.GetFloat("aimingAccuracy", 0.0f));
                double dx = byPlayer.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * (double)inaccuracy * (double)(0.75f * strength);
                double dy = byPlayer.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * (double)inaccuracy * (double)(0.75f * strength);

                // The vector from the eye point to a point 1 block ahead along pitch and yaw has
                // length 1. Halving it gives the orb a starting motion of length 0.5.
                Vec3d aheadPosition1 = byPlayer.Pos.XYZ.Add(0.0, (double)byPlayer.LocalEyePos.Y - 0.05, 0.0);
                Vec3d posBehindAdjustedFirst = aheadPosition1.AheadCopy(1.0, byPlayer.Pos.Pitch + dx, byPlayer.Pos.Yaw + dy) - aheadPosition1;
                Vec3d movementVec = posBehindAdjustedFirst * 0.5f;

                // The orb appears 0.21 blocks behind the caster, 0.05 below eye height, and moves
                // along the view direction computed above.
                Vec3d aheadPosition2 = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, (double)byEntity.LocalEyePos.Y - 0.05, 0.0);
                projectile.Pos.SetPos(aheadPosition2);
                projectile.Pos.Motion.Set(movementVec);

                projectile.Pos.SetFrom(projectile.Pos);
                projectile.World = byPlayer.World;
                byPlayer.World.SpawnEntity(projectile);

                byPlayer.StartAnimation("throw");

                // Mana is charged on each release that spawns an orb; this spell makes no restore
                // check.
                ConsumeManaForSpell(byPlayer, this.Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
