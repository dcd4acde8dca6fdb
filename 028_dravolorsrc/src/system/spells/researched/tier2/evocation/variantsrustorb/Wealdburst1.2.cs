/*
 * Defines a tier-two nature evocation spell that, when a player's cast stops, fires a rust-orb
 * projectile along the caster's pitch and yaw. The constructor loads cost, cast time, damage and
 * range from DravoLor.configSpell. Cast start and each step do nothing, and cancel returns true
 * for every reason. OnCastStop computes damage and plays sounds. It then derives a motion vector
 * from the caster's view angles plus a spread term and spawns the projectile just behind the
 * caster at eye height. Last, it plays the throw animation and charges mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
namespace dravolor.src.system.spells.researched.tier2.evocation.variantsrustorb
{
    public class Wealdburst1 : SpellBase
    {
        public Wealdburst1() : base(ESpellNames.wealdburst1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.nature.ToString();
            ManaCost = DravoLor.configSpell.WEALDBURST1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WEALDBURST1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.WEALDBURST1_BASE_DAMAGE;
            Range = DravoLor.configSpell.WEALDBURST1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacknature.ToString();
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
            if (byEntity is EntityPlayer)
            {
                EntityPlayer? entityplayer = byEntity as EntityPlayer;
                float damage = GetModifiedDamage(entityplayer, Id);
                IPlayer? player = byEntity.World.PlayerByUid(entityplayer.PlayerUID);
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityplayer, player, false, 8, 1);
                if (byEntity.World.Side.IsServer())
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1.0f, 16, 0.5f);
                }
                // Element "nature" gives "dravolor:spellprojectilerustorb-tier1-nature", which has
                // to produce an EntityProjectileSpellRustOrbRM.
                EntityProperties entityType = byEntity.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + Element.ToLower()));
                EntityProjectileSpellRustOrbRM? entity = byEntity.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustOrbRM;
                entity.FiredBy = entityplayer;
                entity.Damage = damage;
                entity.ProjectileStack = slot.Itemstack;
                entity.Element = Element;
                // Spread factor. At 0 both random offsets below come out as 0, whatever the aiming
                // attributes hold.
                float num = 0.0f;
                // Inaccuracy, clamped to at least 0.001: an aimingAccuracy of 0.8 gives 0.2, and 1
                // or more gives 0.001.
                float num2 = System.Math.Max(0.001f, 1f - entityplayer.Attributes.GetFloat("aimingAccuracy", 0f));
                // Pitch offset = stored random pitch (1.0 if absent) × inaccuracy × 0.75 × num;
                // for example 1.0 × 0.2 × 0.75 × 0 = 0. The yaw offset below follows the same
                // formula.
                double num3 = entityplayer.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * ((double)num2 * (0.75 * (double)num));
                double num4 = entityplayer.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * ((double)num2 * (0.75 * (double)num));
                // The aim origin is the caster's eye height less 0.125.
                Vec3d pos = entityplayer.Pos.XYZ.Add(0.0, entityplayer.LocalEyePos.Y - 0.125, 0.0);
                // The point one block ahead along pitch and yaw, minus the origin, is a unit
                // direction vector; scaling it by 0.42 gives a motion vector of length 0.42.
                Vec3d val = (pos.AheadCopy(1.0, entityplayer.Pos.Pitch + num3, entityplayer.Pos.Yaw + num4) - pos) * 0.42f;
                // The spawn point is 0.21 behind the caster at that same height. The direction was
                // taken as a difference of two points, so this shift does not change the aim.
                Vec3d pos2 = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, byEntity.LocalEyePos.Y - 0.125, 0.0);
                entity.Pos.SetPos(pos2);
                // Motion is set before spawning, so the orb enters the world already moving along
                // the aim.
                entity.Pos.Motion.Set(val);
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = entityplayer.World;
                entityplayer.World.SpawnEntity(entity);
                entityplayer.StartAnimation("throw");
                ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
            }
        }
        /// <summary>
        /// Accepts every cancellation without checking cancelReason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
