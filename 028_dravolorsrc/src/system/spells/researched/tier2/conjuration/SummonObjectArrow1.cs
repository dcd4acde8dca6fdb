/*
 * Conjuration spell that places a summoned arrow bundle where the caster's aim ray ends, in the way
 * the other summon-object spells place their tools. While the cast is held a grey sphere marks the
 * spot; on release, a hit within Range spawns the summoned object (its time to live from the spell
 * config), plays the completion sound on the server and charges mana. A miss changes nothing.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    /// <summary>
    /// A player's aim ray, traced up to Range, drives both phases: OnCastStep redraws the marker on
    /// each tick, and OnCastStop traces again at release. The spawn point therefore follows the aim
    /// at the moment of release, not the spot last marked. Sound, spawn, animation and mana all sit
    /// behind that second trace and behind the EntityPlayer check, so non-player casters and misses
    /// spend nothing. Cancelling is always allowed.
    /// </summary>
    public class SummonObjectArrow1 : SpellBase
    {
        /// <summary>
        /// Every stat is read from the spell config once, here at construction.
        /// </summary>
        public SummonObjectArrow1() : base(ESpellNames.summonobjectarrow1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_DURATION;
            Damage = DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_DAMAGE;
            Range = DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // The school is lower-cased into the file name, giving castcomplete-conjuration.ogg
            // for this spell.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer byPlayer)
            {
                // A null destination means nothing was hit within Range, and the marker is then
                // skipped for this tick only.
                Vec3d rayEnd = RayTraceDestination(byPlayer, Range);
                if (rayEnd != null)
                {
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 2, true, 50, rayEnd, 150, 150, 150, 120, 0, 0, 0, 135, 0.25f);
                }
            }
            // False is returned on every tick, whether or not anything was hit.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer byPlayer)
            {
                Vec3d rayEnd = RayTraceDestination(byPlayer, Range);
                // Returning here, before the sound and the mana charge, is what makes a miss free.
                if (rayEnd == null) return;

                // Only the sound is limited to the server; the spawn below runs on whichever side
                // calls this method.
                if (byPlayer.World.Side.IsServer())
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1, 16, 0.5f);
                }

                EntityProperties entityType = byPlayer.World.GetEntityType(new AssetLocation("dravolor:summonedobject-arrow1-unstable"));
                // The registered type must create an EntitySpellSummonedObjectRM; otherwise the
                // as-cast yields null and the next line throws.
                EntitySpellSummonedObjectRM summoned = byPlayer.World.ClassRegistry.CreateEntity(entityType) as EntitySpellSummonedObjectRM;
                summoned.Pos.SetPos(rayEnd);
                summoned.World = byPlayer.World;
                summoned.Pos.Yaw = byPlayer.Pos.Yaw;
                // The lifetime comes from the collided time-to-live config value, not from
                // Duration.
                summoned.ModifiedTimeToLive = DravoLor.configSpell.SUMMONOBJECTARROW1_BASE_TIMETOLIVECOLLIDED;
                byPlayer.World.SpawnEntity(summoned);

                byPlayer.StartAnimation("throw");
                // Mana is charged last, only once the spawn has gone through, with the scroll flag
                // passed on to the charge.
                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // The cancel is accepted at any point of the cast.
            return true;
        }
    }
}
