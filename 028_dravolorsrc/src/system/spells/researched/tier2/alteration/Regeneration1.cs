/*
 * Defines a tier 2 light alteration timed buff. It goes to a living creature the caster targets,
 * or to the caster when no agent is selected. While the cast is held, OnCastStep marks the
 * ray-traced entity with a particle sphere each tick. OnCastStop then picks the final target and
 * applies the inherited stat map through ApplyChangesTypeBuff with a timed particle effect. It
 * plays the sound on the server and particles on the client, and charges mana unless a buff is
 * being restored. A dead target ends the cast with a failure message and no cost.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Regeneration1 : SpellBase
    {
        public Regeneration1() : base(ESpellNames.regeneration1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.REGENERATION1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.REGENERATION1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.REGENERATION1_BASE_DURATION;
            Stats = DravoLor.configSpell.REGENERATION1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            // Unlike the other buffs in this group, the caster may move while casting, and this
            // spell does not set the flag for nearby players.
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                // When the ray trace within Range finds an entity, a particle sphere is drawn at
                // its position each step to show what will be targeted.
                if (RayTraceDestinationSelectedEntityAgent(byPlayer, Range) != null)
                {
                    Vec3d target = RayTraceDestinationSelectedEntityAgent(byPlayer, Range).Pos.XYZ;
                    // The particle colour is passed as these four values; the completion spheres
                    // below reuse the same numbers.
                    int newR = 20, newG = 210, newB = 20, newA = 220;
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 10, false, 250f, target, newR, newG, newB, newA, 155, 25, 155, 35, 0.75f);
                }
            }
            // Always false, whether or not a target was marked.
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent buffTarget = byPlayer;
                // When restoring, a selected EntityCompanionRM becomes the restore target instead
                // of the caster.
                if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM companion)
                {
                    buffTarget = companion;
                }
                float durationToUse = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);
                float modifiedStats = GetModifiedStats(byPlayer, Id);
                // Target priority: while restoring, the restore target; on a fresh cast, the
                // selected entity if there is one, else the ray trace within Range.
                Entity forAppliedChanges = RayTraceDestinationSelectedEntityAgent(byPlayer, Range);
                if (isRestoringExistingBuff)
                {
                    forAppliedChanges = buffTarget;
                }
                else
                {
                    // A non-null selection wins even when its entity is not an agent; the check
                    // below then falls back to the caster.
                    if (entitySel != null)
                    {
                        forAppliedChanges = entitySel.Entity;
                    }
                    else
                    {
                        forAppliedChanges = RayTraceDestinationSelectedEntityAgent(byPlayer, Range);
                    }
                }
                // Anything that is not an EntityAgent, including a ray trace that found nothing,
                // sends the spell to the caster in the else branch.
                if (forAppliedChanges != null && forAppliedChanges is EntityAgent)
                {
                    EntityAgent eaTarget = forAppliedChanges as EntityAgent;
                    if (eaTarget.Alive)
                    {
                        // A positive stored time replaces the computed duration, so a buff saved
                        // with 30 seconds left resumes with exactly 30.
                        if (durationleftafterlogoutIn > 0)
                        {
                            durationToUse = durationleftafterlogoutIn;

                        }
                        // The last flag is false here even on a fresh cast, unlike the stat buffs.
                        ApplyChangesTypeBuff(durationToUse, StatusEffects, dic, eaTarget, isspellscrollIn, applyAsInfiniteIn, false);
                        // The visual effect is keyed by the spell Id and runs for the same
                        // duration as the buff.
                        StatusEffects.StartTemporaryParticleEffect(eaTarget, Id, durationToUse);
                        // The server plays the sound and the client spawns the completion sphere,
                        // so each side does only its own part.
                        if (byPlayer.World.Side.IsServer())
                        {
                            byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16, 1);
                        }
                        if (byPlayer.World.Side.IsClient())
                        {
                            int newR = 20, newG = 210, newB = 20, newA = 220;
                            TrySpawnParticlesEntityCompletionSphere(byPlayer, 100, true, eaTarget.Pos.XYZ, newR, newG, newB, newA, 155, 25, 155, 35, 0.75f);
                        }
                        // Mana is taken only after a successful fresh cast; restores and dead
                        // targets cost nothing.
                        if (!isRestoringExistingBuff)
                        {
                            ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
                        }
                    }
                    else
                    {
                        // A dead target ends the cast with the -targetisdead failure key; no buff,
                        // sound or mana is spent.
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                        return;
                    }
                }
                else
                {
                    // Self-cast fallback: it repeats the targeted branch with the caster as the
                    // target.
                    if (byPlayer.Alive)
                    {
                        if (durationleftafterlogoutIn > 0)
                        {
                            durationToUse = durationleftafterlogoutIn;

                        }
                        ApplyChangesTypeBuff(durationToUse, StatusEffects, dic, byPlayer, isspellscrollIn, applyAsInfiniteIn, false);
                        StatusEffects.StartTemporaryParticleEffect(byPlayer, Id, durationToUse);
                        if (byPlayer.World.Side.IsServer())
                        {
                            byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16, 1);
                        }
                        if (byPlayer.World.Side.IsClient())
                        {
                            int newR = 20, newG = 210, newB = 20, newA = 220;
                            TrySpawnParticlesEntityCompletionSphere(byPlayer, 100, true, byPlayer.Pos.XYZ, newR, newG, newB, newA, 155, 25, 155, 35, 0.75f);
                        }
                        if (!isRestoringExistingBuff)
                        {
                            ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
                        }
                    }
                    else
                    {
                        // The same failure key is used when the caster is dead.
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                        return;
                    }
                }
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Always true; nothing is stored before OnCastStop, so a cancel has nothing to undo.
            return true;
        }
    }
}
