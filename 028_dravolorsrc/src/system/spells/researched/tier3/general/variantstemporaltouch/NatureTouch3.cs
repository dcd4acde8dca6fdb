/*
 * Defines the nature tier-3 touch spell, which has the same cast flow as the other touch variants
 * but uses green particles and nature damage. Spell settings come from the NATURETOUCH3 config
 * values when the spell is constructed. While the spell is held, OnCastStep shows particles at the
 * aim point. On release, OnCastStop traces the aim point again, damages around it, plays sounds,
 * shows a burst and finally charges mana. Start and cancel carry no logic, so no state survives
 * between ticks.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch
{
    public class NatureTouch3 : SpellBase
    {
        public NatureTouch3() : base(ESpellNames.naturetouch3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.nature.ToString();
            ManaCost = DravoLor.configSpell.NATURETOUCH3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.NATURETOUCH3_BASE_CASTTIME;
            Damage = DravoLor.configSpell.NATURETOUCH3_BASE_DAMAGE;
            Range = DravoLor.configSpell.NATURETOUCH3_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacknature.ToString();
            // ESpellSchool.general.ToString() gives "general", so the path is
            // dravolor:sounds/effects/castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer byPlayer)
            {
                // The aim point is re-traced on every tick, so the particles follow the caster's
                // view as they move, which MoveWhileCasting allows.
                if (RayTraceDestination(byPlayer, Range) != null)
                {
                    Vec3d destination = RayTraceDestination(byPlayer, Range);
                    // The green 20,170,20 at alpha 220 and the ints 20, 60, 20, 35 that follow it
                    // are repeated in the release burst; keep the two in step when retuning.
                    int colorRed = 20; int colorGreen = 170; int colorBlue = 20; int alpha = 220;
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 1, true, 25, destination, colorRed, colorGreen, colorBlue, alpha, 20, 60, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    // A second emission at the same point: count 1 + 2 = 3 with false and 0,
                    // against 1, true and 25 in the first.
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 1 + 2, false, 0, destination, colorRed, colorGreen, colorBlue, alpha, 20, 60, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer byPlayer)
            {
                IPlayer byPlayerAsIPlayer = byPlayer.World.PlayerByUid(byPlayer.PlayerUID);
                // The caster is given as dualCallByPlayer so the server skips sending this sound
                // back to the client that already plays it; range 8, volume 1, no random pitch.
                byPlayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byPlayer, byPlayerAsIPlayer, false, 8, 1);

                // The damage value is taken from GetModifiedDamage for this Id before any mana is
                // spent in this call.
                float damage = GetModifiedDamage(byPlayer, Id);
                Vec3d destination = RayTraceDestination(byPlayer, Range);
                // The area is 2.5 blocks around the aim point, the target cap is
                // NATURETOUCH3_BASE_MAXTARGETS, and Element passes "nature" through to the damage.
                DamageEntitiesWithArea(byPlayer, destination, 2.5f, DravoLor.configSpell.NATURETOUCH3_BASE_MAXTARGETS, damage, Element, 0);
                // Gated to the server because the call names no dual-call player; that way each
                // client hears the completion sound exactly once, at the caster's position.
                if (byPlayer.World.Side == EnumAppSide.Server)
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16, 1);
                }

                if (destination != null)
                {
                    int colorRed = 20; int colorGreen = 170; int colorBlue = 20; int alpha = 220;
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 100, true, 10, destination, colorRed, colorGreen, colorBlue, alpha, 20, 60, 20, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0, -1);
                    // The second burst emission swaps 10 for -1 and 0.15f for 1.5f, and ends with
                    // 0.05f instead of 0; the colours stay the same.
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 100, true, -1, destination, colorRed, colorGreen, colorBlue, alpha, 20, 60, 20, 35, 1.5f, 0.35f, 0.05f, 0.15f, 0.05f, -1);

                }

                // The mana charge is the final step of release and is never reached from step or
                // cancel.
                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Always returns true, whatever the cancel reason, and charges nothing.
            return true;
        }
    }
}
