/*
 * Slows one creature. While the cast is held, OnCastStep marks the point where the caster's view
 * ray hits with rust-coloured particles. On release, OnCastStop ray-traces again for an entity and
 * applies a timed walk-speed penalty to it. On a fresh cast it also charges mana. The shared dic
 * field carries the stat change into ApplyChangesTypeBuffSingleTarget, so it is rebuilt on every
 * release.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.evocation
{
    public class Slow1 : SpellBase
    {
        /// <summary>
        /// Base cost, cast time, duration and stats are read from the spell config. The success
        /// sound path is built from the lower-cased school, which gives castcomplete-evocation.ogg.
        /// </summary>
        public Slow1() : base(ESpellNames.slow1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.evocation.ToString();

            this.ManaCost = DravoLor.configSpell.SLOW1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SLOW1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.SLOW1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.SLOW1_BASE_STATS;

            this.MoveWhileCasting = true;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }


        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                // No particles appear when the ray finds no destination within Range. Both bursts
                // use a brown RGB of 85, 50, 22 at opacity 220.
                if (RayTraceDestination(byPlayer, this.Range) != null)
                {
                    Vec3d vecDestination = RayTraceDestination(byPlayer, this.Range);

                    int particleScaleRed = 85;
                    int particleScaleGreen = 50;
                    int particleScaleBlue = 22;
                    int particleScaleOpacity = 220;

                    // The two bursts share position, colour and motion settings and differ only in
                    // their second, third and fourth arguments.
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 1, true, 25f, vecDestination, particleScaleRed, particleScaleGreen, particleScaleBlue, particleScaleOpacity, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 3, false, 0f, vecDestination, particleScaleRed, particleScaleGreen, particleScaleBlue, particleScaleOpacity, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }

            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;
                // A positive durationleftafterlogoutIn marks a buff being restored rather than
                // freshly cast, and the mana charge further down is skipped in that case.
                float durationNew = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);

                // The penalty is stored as a negative fraction, so the walkspeed entry becomes
                // -0.95.
                float percentage = 0.95f;
                Entity? entityTarget = RayTraceDestinationSelectedEntityAgent(byPlayer, this.Range);

                if (entityTarget != null)
                {
                    // dic is instance state shared between casts, so it is cleared to keep an
                    // earlier cast's entries out of this one. After the clear, the ContainsKey
                    // check always passes.
                    this.dic.Clear();

                    if (!this.dic.ContainsKey(EPlayerStats.walkspeed.ToString())) this.dic.Add(EPlayerStats.walkspeed.ToString(), -percentage);

                    ApplyChangesTypeBuffSingleTarget(durationNew, StatusEffects, dic, (EntityAgent)entityTarget, isspellscrollIn);

                    // The success sound plays only on the server side, at pitch 1 and full volume,
                    // over a 16 block range.
                    if (byPlayer.World.Side.IsServer()) byPlayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16f, 1f);

                    if (durationleftafterlogoutIn <= 0f) ConsumeManaForSpell(byPlayer, this.Id, isspellscrollIn);
                }
                else
                {
                    // With no entity under the ray, nothing is applied and no mana is spent; the
                    // player only gets the failure message.
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisdead");
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
