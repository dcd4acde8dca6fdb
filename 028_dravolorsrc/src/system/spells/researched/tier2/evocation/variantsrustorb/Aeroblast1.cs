/*
 * Fires a wind orb when the cast is released. OnCastStop plays the throw sounds and builds an orb
 * entity whose type is chosen by the spell's element. It gives the orb the caster's modified
 * damage, places it just behind the caster at eye height and sets its motion along the view
 * direction. It then spawns the orb, starts the throw animation and charges mana. No state carries
 * over between releases.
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
    public class Aeroblast1 : SpellBase
    {
        /// <summary>
        /// Wind element with dark essence, and not researchable by the spellforge. Cost, cast time,
        /// damage and range come from the spell config.
        /// </summary>
        public Aeroblast1() : base(ESpellNames.aeroblast1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.evocation.ToString();
            this.Element = EnumMagicElement.wind.ToString();

            this.ManaCost = DravoLor.configSpell.AEROBLAST1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.AEROBLAST1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.AEROBLAST1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.AEROBLAST1_BASE_RANGE;

            this.MoveWhileCasting = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkattackwind.ToString();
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
                // Damage is resolved once through GetModifiedDamage and copied onto the projectile
                // below.
                float moddedDamageSpell = GetModifiedDamage(byPlayer, this.Id);

                IPlayer byIPlayer = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);
                // The caster is passed as the dual-call player, so the bounce is not doubled for
                // them; it plays at full volume and fixed pitch within 8 blocks. The completion
                // sound then plays from the server at half volume over 16 blocks.
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byEntity, byIPlayer, false, 8, 1f);

                if (byPlayer.World.Side.IsServer()) byPlayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16f, 0.5f);

                // The entity type code is built from the lower-cased element, so wind resolves to
                // dravolor:spellprojectilerustorb-tier1-wind.
                EntityProperties type = byEntity.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + this.Element.ToLower()));
                EntityProjectileSpellRustOrbRM? projectile = byEntity.World.ClassRegistry.CreateEntity(type) as EntityProjectileSpellRustOrbRM;

                projectile.FiredBy = byEntity;
                projectile.Damage = moddedDamageSpell;
                projectile.ProjectileStack = slot.Itemstack;
                projectile.Element = this.Element;

                // With strength fixed at 0, the aim scatter is always zero. For example,
                // aimingAccuracy 0.7 gives inaccuracy 0.3, and dx = aimingRandPitch × 0.3 × 0.75 × 0 = 0,
                // so the orb follows the view exactly. inaccuracy is floored at 0.001.
                float strength = 0f;
                float inaccuracy = (float)Math.Max(0.001, 1.0 - (double)byEntity.Attributes.GetFloat("aimingAccuracy", 0.0f));
                double dx = byPlayer.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * (double)inaccuracy * (double)(0.75f * strength);
                double dy = byPlayer.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * (double)inaccuracy * (double)(0.75f * strength);

                // Subtracting the eye point from a point 1 block ahead along pitch and yaw leaves
                // a unit direction. Halving it gives a motion vector of length 0.5.
                Vec3d aheadPosition1 = byPlayer.Pos.XYZ.Add(0.0, (double)byPlayer.LocalEyePos.Y - 0.05, 0.0);
                Vec3d posBehindAdjustedFirst = aheadPosition1.AheadCopy(1.0, byPlayer.Pos.Pitch + dx, byPlayer.Pos.Yaw + dy) - aheadPosition1;
                Vec3d movementVec = posBehindAdjustedFirst * 0.5f;

                // The orb starts 0.21 blocks behind the caster, at 0.05 below eye height, while
                // its motion still follows the view direction computed above.
                Vec3d aheadPosition2 = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, (double)byEntity.LocalEyePos.Y - 0.05, 0.0);
                projectile.Pos.SetPos(aheadPosition2);
                projectile.Pos.Motion.Set(movementVec);

                projectile.Pos.SetFrom(projectile.Pos);
                projectile.World = byPlayer.World;
                byPlayer.World.SpawnEntity(projectile);

                byPlayer.StartAnimation("throw");

                // Mana is charged on every release that reaches this point, with no check for a
                // restored cast.
                ConsumeManaForSpell(byPlayer, this.Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }


    }
}
