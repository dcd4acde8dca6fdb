/*
 * Defines the lightning tier-3 touch spell. The constructor fills the inherited spell settings
 * from the spell config. OnCastStep redraws yellow particles at the ray-traced aim point on each
 * tick, and OnCastStop does the whole effect on release. On release the order is: bounce sound,
 * damage at the aim point, a server-only completion sound, a particle burst if an aim point
 * exists, then the mana charge. Start does nothing and cancel always succeeds, so mana is spent
 * only through the stop path.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch
{
    public class LightningTouch3 : SpellBase
    {
        public LightningTouch3() : base(ESpellNames.lightningtouch3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.lightning.ToString();
            ManaCost = DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_CASTTIME;
            Damage = DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_DAMAGE;
            Range = DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacklightning.ToString();
            // School is "general", so this resolves to
            // dravolor:sounds/effects/castcomplete-general.ogg, which all four touch spells
            // share.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer byPlayer)
            {
                // Particles are drawn only on ticks where the trace finds a point within Range; on
                // other ticks nothing is shown.
                if (RayTraceDestination(byPlayer, Range) != null)
                {
                    Vec3d destination = RayTraceDestination(byPlayer, Range);
                    // The colour is 230,185,0 at alpha 220, and the four ints after it in each
                    // call belong with it; the release burst repeats these exact values, so change
                    // both places together.
                    int colorRed = 230; int colorGreen = 185; int colorBlue = 0; int alpha = 220;
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 1, true, 25, destination, colorRed, colorGreen, colorBlue, alpha, 26, 45, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    // Uses the same colours and ranges as the call above; only the first three
                    // settings differ (1 + 2 = 3, false, 0 instead of 1, true, 25).
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 1 + 2, false, 0, destination, colorRed, colorGreen, colorBlue, alpha, 26, 45, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer byPlayer)
            {
                IPlayer byPlayerAsIPlayer = byPlayer.World.PlayerByUid(byPlayer.PlayerUID);
                // Passing the caster as dualCallByPlayer tells the engine that this player already
                // hears the sound locally, so the server does not send them a second copy; it
                // plays at range 8 with no pitch randomisation.
                byPlayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byPlayer, byPlayerAsIPlayer, false, 8, 1);

                // Damage comes from GetModifiedDamage with this spell's Id, not directly from the
                // Damage field set in the constructor.
                float damage = GetModifiedDamage(byPlayer, Id);
                Vec3d destination = RayTraceDestination(byPlayer, Range);
                // Hits at most the configured number of targets within 2.5 blocks of the aim
                // point, tagged with Element ("lightning").
                DamageEntitiesWithArea(byPlayer, destination, 2.5f, DravoLor.configSpell.LIGHTNINGTOUCH3_BASE_MAXTARGETS, damage, Element, 0);
                if (byPlayer.World.Side == EnumAppSide.Server)
                {
                    // Played only on the server with no dual-call player and range 16, so every
                    // nearby client, the caster included, hears it once; it is centred on the
                    // caster, not on the aim point.
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16, 1);
                }

                if (destination != null)
                {
                    int colorRed = 230; int colorGreen = 185; int colorBlue = 0; int alpha = 220;
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 100, true, 10, destination, colorRed, colorGreen, colorBlue, alpha, 26, 45, 20, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0, -1);
                    // Both burst emissions use 100 and the casting colours; this one differs from
                    // the first only in -1 for 10, 1.5f for 0.15f, 0.15f for 0.2f and 0.05f for 0.
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 100, true, -1, destination, colorRed, colorGreen, colorBlue, alpha, 26, 45, 20, 35, 1.5f, 0.35f, 0.05f, 0.15f, 0.05f, -1);
                }

                // Mana is charged last and only here, with isspellscrollIn passed through
                // unchanged.
                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is allowed whatever cancelReason is; nothing needs undoing because the
            // spell keeps no per-cast state.
            return true;
        }
    }
}
