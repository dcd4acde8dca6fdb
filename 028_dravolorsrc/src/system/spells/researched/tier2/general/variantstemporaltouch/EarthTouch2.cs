/*
 * Defines the earth-element, neutral-essence variant of the tier-two touch spell. Apart from its
 * element, essence, config keys and particle numbers, it follows the same flow as the other touch
 * spells. Each held step traces a point within Range and draws particles there. Release traces
 * again, hits entities around the point, plays sounds, bursts particles and finally spends mana.
 * The hooks share no fields, so aiming and release may land on different points, and every cancel
 * is accepted.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch
{
    public class EarthTouch2 : SpellBase
    {
        public EarthTouch2() : base(ESpellNames.earthtouch2.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.earth.ToString();
            ManaCost = DravoLor.configSpell.EARTHTOUCH2_BASE_MANACOST;
            // Cost, cast time, damage, range and max targets all come from EARTHTOUCH2 config
            // keys; the constructor reads the first four, and OnCastStop reads max targets at each
            // release.
            CastTime = DravoLor.configSpell.EARTHTOUCH2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.EARTHTOUCH2_BASE_DAMAGE;
            Range = DravoLor.configSpell.EARTHTOUCH2_BASE_RANGE;

            MoveWhileCasting = true;
            // Set to false here as in every variant; only TemporalTouch2 sets
            // HasElementalVariants.
            ResearchableBySpellforge = false;

            RunParticlesCasting = EParticleSpellEffects.castingneutralattackearth.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // The null test and the value come from separate traces; a step with no point in
                // Range draws no particles.
                if (RayTraceDestination(player, Range) != null)
                {
                    var destination = RayTraceDestination(player, Range);

                    // These values are duplicated in OnCastStop; change both sets together.
                    int hueStart = 240;
                    int hueEnd = 105;
                    int satStart = 15;
                    int satEnd = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25, destination!, hueStart, hueEnd, satStart, satEnd, 15, 30, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0, destination!, hueStart, hueEnd, satStart, satEnd, 15, 30, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);

                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
                // Played at the caster without a side check, unlike the success sound below.
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

                float activeDamage = GetModifiedDamage(player, Id);

                var destination = RayTraceDestination(player, Range);

                // A null destination is not filtered here; 2.5 and the max-target count are passed
                // as given, along with the element string.
                DamageEntitiesWithArea(player, destination, 2.5f, DravoLor.configSpell.EARTHTOUCH2_BASE_MAXTARGETS, activeDamage, Element, 0);

                // Only the server plays the general-school success sound, at the caster's
                // position.
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful!, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f);
                }

                if (destination != null)
                {
                    int hueStart = 240;
                    int hueEnd = 105;
                    int satStart = 15;
                    int satEnd = 220;

                    // Each burst spawns 100; the two bursts differ in 10 versus -1 and in a few
                    // trailing floats.
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10f, destination, hueStart, hueEnd, satStart, satEnd, 15, 30, 10, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0.00f, -1.00f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1f, destination, hueStart, hueEnd, satStart, satEnd, 15, 30, 10, 35, 1.50f, 0.35f, 0.05f, 0.15f, 0.05f, -1.00f);

                }

                // Reached on every player release, so mana is spent even if nothing was traced or
                // hit.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Accepts every cancel; nothing set during the held cast needs undoing.
            return true;
        }
    }
}
