/*
 * Opens a gravity well at the spot the caster aims at. While the cast is held, OnCastStep draws a
 * small dark sphere at the ray-traced destination. OnCastStop traces again; a miss changes nothing.
 * Otherwise it builds an EntitySpellGravityWellRM from the entity type named after the spell Id,
 * places it at the hit point, makes the caster its owner (the well dies with its caster), gives it
 * the spell's duration, spawns it and charges mana. The well itself pulls the creatures around it.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.evocation
{
    public class GravityWell1 : SpellBase
    {
        public GravityWell1() : base(ESpellNames.gravitywell1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.evocation.ToString();

            ManaCost = DravoLor.configSpell.GRAVITYWELL1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.GRAVITYWELL1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.GRAVITYWELL1_BASE_DURATION;
            Damage = DravoLor.configSpell.GRAVITYWELL1_BASE_DAMAGE;
            Stats = DravoLor.configSpell.GRAVITYWELL1_BASE_STATS;
            Range = DravoLor.configSpell.GRAVITYWELL1_BASE_RANGE;

            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            // With School set to evocation, the sound path ends in castcomplete-evocation.ogg, so
            // the file name follows the school's enum name.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Only player casters get the marker; other entities pass through and the step still
            // returns false.
            if (byEntity is EntityPlayer player)
            {
                // Tracing again on every step makes the marker follow the caster's aim while the
                // cast is held.
                Vec3d destination = RayTraceDestination(player, Range);
                if (destination != null)
                {
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100, destination, 40, 10, 60, 200, 20, 5, 30, 35, 0.15f);
                }
            }
            // The step returns false on every path, whether or not a destination was found.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                Vec3d destination = RayTraceDestination(player, Range);
                // Returning here skips the sound, the spawn, the animation and the mana charge, so
                // a miss costs nothing.
                if (destination == null) return;

                if (player.World.Side.IsServer())
                {
                    // The completion sound plays at the caster, not at the well, at volume 1.0 and
                    // range 16.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1.0f, 16, 1.0f);
                }

                // The entity code is built from Id, so each spell using this class needs an entity
                // type registered under "spellgravitywell-" plus its Id.
                EntityProperties type = player.World.GetEntityType(new AssetLocation("dravolor:spellgravitywell-" + Id));
                // The registered type must create an EntitySpellGravityWellRM, since the as-cast
                // yields null otherwise and the lines below dereference the result.
                EntitySpellGravityWellRM well = player.World.ClassRegistry.CreateEntity(type) as EntitySpellGravityWellRM;
                well.Pos.SetPos(destination);
                well.Pos.Yaw = player.Pos.Yaw;
                well.World = player.World;
                // Position, yaw, world, owner and lifetime are all set before SpawnEntity, so the
                // well starts with them.
                well.FiredBy = player;
                // The well's lifetime is the value GetEffectiveDuration derives from the caster
                // and the duration left over after logout.
                well.GravityWellDurationSeconds = GetEffectiveDuration(player, durationleftafterlogoutIn);
                player.World.SpawnEntity(well);
                player.StartAnimation("throw");

                // A scroll cast passes the scroll flag to ConsumeManaForSpell, while a normal cast
                // passes this spell's configured ManaCost.
                if (isspellscrollIn)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
                else
                {
                    ConsumeManaForSpell(player, Id, ManaCost);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is always allowed and nothing is spawned or charged, since only
            // OnCastStop does that.
            return true;
        }
    }
}
