/*
 * Defines the water tier-3 touch spell: neutral essence, water damage and blue particles, with
 * settings taken from the WATERTOUCH3 config values. Each OnCastStep tick traces the aim point and
 * shows two particle emissions there. On release, OnCastStop plays the bounce sound, damages
 * around a fresh trace of the aim point, plays the completion sound on the server, shows a burst
 * and then charges mana. Unlike its sibling touch spells, the stop handler casts byEntity to
 * EntityPlayer directly instead of pattern-matching it.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch
{
    public class WaterTouch3 : SpellBase
    {
        public WaterTouch3() : base(ESpellNames.watertouch3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.water.ToString();
            ManaCost = DravoLor.configSpell.WATERTOUCH3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WATERTOUCH3_BASE_CASTTIME;
            Damage = DravoLor.configSpell.WATERTOUCH3_BASE_DAMAGE;
            Range = DravoLor.configSpell.WATERTOUCH3_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackwater.ToString();
            // With School "general" this builds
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
                // When the trace returns null, for example when nothing valid lies within Range,
                // this tick draws nothing and still returns false.
                if (RayTraceDestination(byPlayer, Range) != null)
                {
                    Vec3d destination = RayTraceDestination(byPlayer, Range);
                    // Blue 0,80,210 at alpha 220, together with 15, 40, 45, 35, forms the water
                    // palette; the release burst uses the same numbers.
                    int colorRed = 0; int colorGreen = 80; int colorBlue = 210; int alpha = 220;
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 1, true, 25, destination, colorRed, colorGreen, colorBlue, alpha, 15, 40, 45, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    // Same palette and ranges as the call above; the leading settings become 1 + 2
                    // = 3, false and 0.
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 1 + 2, false, 0, destination, colorRed, colorGreen, colorBlue, alpha, 15, 40, 45, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // The world calls below go through byEntity, while the spell helpers take the cast
            // player.
            var player = (EntityPlayer)byEntity;
            IPlayer byPlayerAsIPlayer = byEntity.World.PlayerByUid(player.PlayerUID);
            // Naming the player as dualCallByPlayer stops the server from echoing this sound to
            // that player; range 8, fixed pitch.
            byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byEntity, byPlayerAsIPlayer, false, 8, 1);

            // Damage is taken from GetModifiedDamage for this spell's Id rather than from the
            // Damage field.
            float damage = GetModifiedDamage(player, Id);
            Vec3d destination = RayTraceDestination(player, Range);
            // Up to WATERTOUCH3_BASE_MAXTARGETS entities within 2.5 blocks of the aim point take
            // damage of Element "water".
            DamageEntitiesWithArea(player, destination, 2.5f, DravoLor.configSpell.WATERTOUCH3_BASE_MAXTARGETS, damage, Element, 0);
            if (byEntity.World.Side == EnumAppSide.Server)
            {
                // Played only on the server, with range 16 and no dual-call player, so every
                // nearby client including the caster hears it once, at the caster.
                byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1f, 16, 1);
            }
            if (destination != null)
            {
                int colorRed = 0; int colorGreen = 80; int colorBlue = 210; int alpha = 220;
                TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10, destination, colorRed, colorGreen, colorBlue, alpha, 15, 40, 45, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0, -1);
                // Matches the call above except for -1 instead of 10, 1.5f/0.15f instead of
                // 0.15f/0.2f, and 0.05f instead of 0.
                TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1, destination, colorRed, colorGreen, colorBlue, alpha, 15, 40, 45, 35, 1.5f, 0.35f, 0.05f, 0.15f, 0.05f, -1);
            }

            // Mana is charged after every effect step and only on release; isspellscrollIn is
            // passed through unchanged.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Any cancel reason is accepted and nothing is charged.
            return true;
        }
    }
}
