/*
 * Defines a nature attack spell that does all its work when the cast finishes: it fires an aimed
 * orb projectile along the player's look direction. The constructor copies tier, element and the
 * configured cost, cast time, damage and range into the SpellBase fields. The start, step and
 * cancel hooks do nothing, so OnCastStop carries the whole effect, and only for player casters. In
 * order, that hook scales the damage, plays two sounds, spawns the projectile with a velocity,
 * starts the throw animation and then spends mana.
 */
using System;
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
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
            // Cost, cast time, damage and range are read from the spell config when the instance
            // is built.
            ManaCost = DravoLor.configSpell.WEALDBURST1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WEALDBURST1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.WEALDBURST1_BASE_DAMAGE;
            Range = DravoLor.configSpell.WEALDBURST1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacknature.ToString();
            // School must already be set here: with "evocation" this resolves to
            // dravolor:sounds/effects/castcomplete-evocation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns false on every step and does no per-tick work.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            //runs on completion of OnCastStart, OnCastStep
            if (byEntity is EntityPlayer player)
            {
                //uses the difficulty config values to modify damage.
                float modifiedDamage = GetModifiedDamage(player, Id);

                //plays the cast sound
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byEntity, byPlayer, false, 8f, 1f);


                //plays the successful cast sound
                if (player.World.Side.IsServer())
                {
                    // Only the server plays this sound, at the caster's coordinates, with no
                    // dual-call player, pitch 1, range 16 and volume 0.5.
                    player.World.PlaySoundAt(
                        SoundAssetLocationSpellCastingSuccessful,
                        player.Pos.X,
                        player.Pos.Y,
                        player.Pos.Z,
                        null,
                        1f,
                        16f,
                        0.5f
                        );
                }

                // Element "nature" gives the code
                // dravolor:spellprojectilerustorb-tier1-nature. That type must be registered
                // with the EntityProjectileSpellRustOrbRM class, because the as cast below yields
                // null otherwise and every assignment after it needs the entity.
                EntityProperties entityType = player.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + Element.ToLower()));
                EntityProjectileSpellRustOrbRM entity = player.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustOrbRM;

                // Basic attributes
                entity.FiredBy = player; // The shooter 
                entity.Damage = modifiedDamage; // How much health to substract when it hits an unarmored entity
                entity.ProjectileStack = slot.Itemstack; // used for calculating armor penetration           
                entity.Element = Element;

                // Calculate inaccuracy
                float gravityBasedMaxpitch = 0;
                // Inaccuracy never drops below 0.001: an aimingAccuracy of 0.3 gives 0.7, and a
                // missing attribute gives 1.
                float inaccuracy = Math.Max(0.001f, 1 - byEntity.Attributes.GetFloat("aimingAccuracy", 0));
                // Both offsets are multiplied by 0.75 times gravityBasedMaxpitch, which is 0, so
                // they come out 0 and the shot follows the caster's pitch and yaw exactly.
                double rndpitch = (byEntity.WatchedAttributes.GetDouble("aimingRandPitch", 1) * inaccuracy) * (0.75 * gravityBasedMaxpitch);
                double rndyaw = (byEntity.WatchedAttributes.GetDouble("aimingRandYaw", 1) * inaccuracy) * (0.75 * gravityBasedMaxpitch);

                Vec3d origin = player.Pos.XYZ.Add(0, player.LocalEyePos.Y - 0.05, 0);
                Vec3d aheadPos = origin.AheadCopy(1, player.Pos.Pitch + rndpitch, player.Pos.Yaw + rndyaw);
                // aheadPos lies one block from origin along the look direction, so the difference
                // is a unit vector and the motion has length 0.5.
                Vec3d velocity = (aheadPos - origin) * 0.5f;

                // The projectile appears 0.21 behind the caster along its facing, at eye height
                // less 0.05, the same height the aim origin uses.
                Vec3d spawnPositionVec = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y - 0.05, 0);

                entity.ServerPos.SetPos(spawnPositionVec);
                entity.ServerPos.Motion.Set(velocity);
                entity.Pos.SetFrom(entity.ServerPos);

                entity.World = player.World;
                player.World.SpawnEntity(entity);

                // Mana is spent last, after the projectile is in the world and the animation has
                // started.
                player.StartAnimation("throw");

                //handles mana drain of casting when it has completed.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Answers true for every cancellation, whatever cancelReason is.
            return true;
        }
    }
}
