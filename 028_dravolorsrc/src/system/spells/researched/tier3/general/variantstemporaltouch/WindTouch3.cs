/*
 * Defines the wind tier-3 touch spell: dark essence, wind damage and grey particles, tuned by the
 * WINDTOUCH3 config values. While casting, OnCastStep traces the caster's aim on every tick and,
 * when a point is found, shows a small particle pair there. Release through OnCastStop gives the
 * bounce sound, area damage at a new trace, the server-side completion sound, a burst and the mana
 * charge, in that order. The start and cancel handlers are empty or always return true, so the
 * stop handler alone consumes resources.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;


namespace dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch
{
    public class WindTouch3 : SpellBase
    {
        public WindTouch3() : base(ESpellNames.windtouch3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.wind.ToString();
            ManaCost = DravoLor.configSpell.WINDTOUCH3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WINDTOUCH3_BASE_CASTTIME;
            Damage = DravoLor.configSpell.WINDTOUCH3_BASE_DAMAGE;
            Range = DravoLor.configSpell.WINDTOUCH3_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackwind.ToString();
            // "general".ToLower() leaves the path as
            // dravolor:sounds/effects/castcomplete-general.ogg, the same completion sound as
            // the other touch spells.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer byPlayer)
            {
                // Drawing is skipped on any tick where no point is found within Range.
                if (RayTraceDestination(byPlayer, Range) != null)
                {
                    Vec3d destination = RayTraceDestination(byPlayer, Range);
                    // The even grey 185,185,185 at alpha 220 and 55, 55, 55, 35 make the wind
                    // palette, and the release burst uses the same values; edit both together.
                    int colorRed = 185; int colorGreen = 185; int colorBlue = 185; int alpha = 220;
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 1, true, 25, destination, colorRed, colorGreen, colorBlue, alpha, 55, 55, 55, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    // The follow-up emission keeps the palette and ranges but uses 3 (1 + 2),
                    // false and 0 for the first three settings.
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 1 + 2, false, 0, destination, colorRed, colorGreen, colorBlue, alpha, 55, 55, 55, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer byPlayer)
            {
                IPlayer byPlayerAsIPlayer = byPlayer.World.PlayerByUid(byPlayer.PlayerUID);
                // The caster is passed as dualCallByPlayer so the server does not resend this
                // sound to them; range 8, volume 1.
                byPlayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byPlayer, byPlayerAsIPlayer, false, 8, 1);

                // The damage value is read through GetModifiedDamage for Id before mana is
                // consumed in this call.
                float damage = GetModifiedDamage(byPlayer, Id);
                Vec3d destination = RayTraceDestination(byPlayer, Range);
                // Up to WINDTOUCH3_BASE_MAXTARGETS entities within 2.5 blocks of the aim point are
                // hit, with Element "wind".
                DamageEntitiesWithArea(byPlayer, destination, 2.5f, DravoLor.configSpell.WINDTOUCH3_BASE_MAXTARGETS, damage, Element, 0);
                // Server-only, because with a null dual-call player the server's broadcast already
                // reaches every nearby client, including the caster, once.
                if (byPlayer.World.Side == EnumAppSide.Server)
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16, 1);
                }

                if (destination != null)
                {
                    int colorRed = 185; int colorGreen = 185; int colorBlue = 185; int alpha = 220;
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 100, true, 10, destination, colorRed, colorGreen, colorBlue, alpha, 55, 55, 55, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0, -1);
                    // This second burst emission differs from the first by -1 for 10, 1.5f and
                    // 0.15f for 0.15f and 0.2f, and 0.05f for 0.
                    TrySpawnParticlesEntitySelectionSphere(byPlayer, 100, true, -1, destination, colorRed, colorGreen, colorBlue, alpha, 55, 55, 55, 35, 1.5f, 0.35f, 0.05f, 0.15f, 0.05f, -1);
                }

                // Mana is spent only here, as the last step of release.
                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling always succeeds and costs nothing, whatever cancelReason is.
            return true;
        }
    }
}
