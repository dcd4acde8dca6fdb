/*
 * Launches a water orb on release. OnCastStop computes the caster's modified damage, plays a
 * bounce sound and the school's completion sound, and creates the orb entity matching the water
 * element. It places the orb behind the caster at eye height, aims it along pitch and yaw and
 * spawns it into the world. It finishes with the throw animation and the mana charge. The start
 * and step hooks do nothing, and a cancel is always accepted.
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
    public class Aquaburst1 : SpellBase
    {
        /// <summary>
        /// Water element with neutral essence, and ResearchableBySpellforge is off. Cost, cast
        /// time, damage and range are read from the spell config.
        /// </summary>
        public Aquaburst1() : base(ESpellNames.aquaburst1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.evocation.ToString();
            this.Element = EnumMagicElement.water.ToString();

            this.ManaCost = DravoLor.configSpell.AQUABURST1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.AQUABURST1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.AQUABURST1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.AQUABURST1_BASE_RANGE;

            this.MoveWhileCasting = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralattackwater.ToString();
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
                // The damage value is computed before the projectile exists and assigned to it
                // once the orb is created.
                float moddedDamageSpell = GetModifiedDamage(byPlayer, this.Id);

                IPlayer byIPlayer = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);
                // Passing the caster as dual-call player keeps this 8 block, full-volume,
                // unrandomized bounce from playing twice for them. The completion sound that
                // follows is server-only, at volume 0.5 and range 16.
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byEntity, byIPlayer, false, 8, 1f);

                if (byPlayer.World.Side.IsServer()) byPlayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16f, 0.5f);

                // For water the code resolves to
                // dravolor:spellprojectilerustorb-tier1-water, because the element is
                // lower-cased and appended.
                EntityProperties type = byEntity.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + this.Element.ToLower()));
                EntityProjectileSpellRustOrbRM? projectile = byEntity.World.ClassRegistry.CreateEntity(type) as EntityProjectileSpellRustOrbRM;

                projectile.FiredBy = byEntity;
                projectile.Damage = moddedDamageSpell;
                projectile.ProjectileStack = slot.Itemstack;
                projectile.Element = this.Element;

                // Because strength is 0, dx and dy are always 0 whatever the accuracy. For
                // example, aimingAccuracy 0.2 gives inaccuracy 0.8, yet 0.8 × 0.75 × 0 is still 0. inaccuracy
                // never drops below 0.001.
                float strength = 0f;
                float inaccuracy = (float)Math.Max(0.001, 1.0 - (double)byEntity.Attributes.GetFloat("aimingAccuracy", 0.0f));
                double dx = byPlayer.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * (double)inaccuracy * (double)(0.75f * strength);
                double dy = byPlayer.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * (double)inaccuracy * (double)(0.75f * strength);

                // The difference between a point 1 block ahead at the caster's pitch and yaw and
                // the eye point is a unit vector. Scaling it by 0.5 sets the orb's speed.
                Vec3d aheadPosition1 = byPlayer.Pos.XYZ.Add(0.0, (double)byPlayer.LocalEyePos.Y - 0.05, 0.0);
                Vec3d posBehindAdjustedFirst = aheadPosition1.AheadCopy(1.0, byPlayer.Pos.Pitch + dx, byPlayer.Pos.Yaw + dy) - aheadPosition1;
                Vec3d movementVec = posBehindAdjustedFirst * 0.5f;

                // The spawn point is 0.21 blocks behind the caster, raised to just under eye
                // height.
                Vec3d aheadPosition2 = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, (double)byEntity.LocalEyePos.Y - 0.05, 0.0);
                projectile.Pos.SetPos(aheadPosition2);
                projectile.Pos.Motion.Set(movementVec);

                projectile.Pos.SetFrom(projectile.Pos);
                projectile.World = byPlayer.World;
                byPlayer.World.SpawnEntity(projectile);

                byPlayer.StartAnimation("throw");

                // The charge follows a successful spawn and runs on every release, without
                // checking for a restored cast.
                ConsumeManaForSpell(byPlayer, this.Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
