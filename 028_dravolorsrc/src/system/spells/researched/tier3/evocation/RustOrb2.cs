/*
 * Casts a tier-3 rust orb that flies along the caster's view direction. Like the nova spell, it
 * reads its stats from config, does nothing on start or step, and does all its work in OnCastStop.
 * OnCastStop builds a projectile entity chosen by element, places it behind the caster at eye
 * height, and gives it a launch velocity from the caster's pitch and yaw. It then spawns the orb
 * and charges mana. The aiming-jitter terms are multiplied by zero, so the flight direction
 * follows the view exactly.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.evocation
{
    public class RustOrb2 : SpellBase
    {
        public RustOrb2() : base(ESpellNames.rustorb2.ToString())
        {
            Tier = (int)ESpellTier.Tier3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.rust.ToString();
            ManaCost = DravoLor.configSpell.RUSTORB2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RUSTORB2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.RUSTORB2_BASE_DAMAGE;
            Range = DravoLor.configSpell.RUSTORB2_BASE_RANGE;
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

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                // Damage is the modified value for this spell Id, not the raw base Damage.
                float dmgModified = GetModifiedDamage(player, Id);
                IPlayer iplayer = player.World.PlayerByUid(player.PlayerUID);
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, iplayer, false, 8, 1);
                if (player.World.Side.IsServer())
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, pitch: 1, range: 16, volume: 0.5f);
                }
                // With Element "rust", this looks up "dravolor:spellprojectilerustorb-tier2-rust".
                EntityProperties eprop = player.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier2-" + Element.ToLower()));
                EntityProjectileSpellRustOrbRM spawnDmg = player.World.ClassRegistry.CreateEntity(eprop) as EntityProjectileSpellRustOrbRM;
                spawnDmg.FiredBy = player;
                spawnDmg.Damage = dmgModified;
                spawnDmg.ProjectileStack = slot.Itemstack;
                spawnDmg.Element = Element;
                // Accuracy is clamped to at least 0.001. With aimingAccuracy 0.8 it is 0.2, and
                // with aimingAccuracy 1 or more it is 0.001.
                float accuracy = Math.Max(0.001f, 1 - byEntity.Attributes.GetFloat("aimingAccuracy"));
                // The factor (0.75 * 0) equals 0, so rndpitch and rndyaw are always 0 whatever the
                // accuracy or the watched random values.
                double rndpitch = player.WatchedAttributes.GetDouble("aimingRandPitch", 1) * accuracy * (0.75 * 0);
                double rndyaw = player.WatchedAttributes.GetDouble("aimingRandYaw", 1) * accuracy * (0.75 * 0);
                // This takes the point one block ahead of eye height minus 0.125 along pitch and
                // yaw, then subtracts the start point. The result is a direction vector of length
                // 1.
                Vec3d pos = (player.Pos.XYZ.Add(0, player.LocalEyePos.Y - 0.125, 0)).AheadCopy(1, player.Pos.Pitch + rndpitch, player.Pos.Yaw + rndyaw) - player.Pos.XYZ.Add(0, player.LocalEyePos.Y - 0.125, 0);
                // The orb starts 0.21 blocks behind the caster, at eye height minus 0.125.
                Vec3d aheadPos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.125, 0);
                spawnDmg.Pos.SetPos(aheadPos);
                // The velocity is the unit direction scaled to length 0.42. A caster looking level
                // gives horizontal motion of 0.42 and vertical motion of 0.
                spawnDmg.Pos.Motion.Set(pos * 0.42f);
                // The server position is copied only after position and motion are set, so both
                // stored positions start out the same.
                spawnDmg.ServerPos.SetFrom(spawnDmg.Pos);
                spawnDmg.World = player.World;
                player.World.SpawnEntity(spawnDmg);
                player.StartAnimation("throw");
                // Mana is charged once per cast, after the orb has been spawned.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
