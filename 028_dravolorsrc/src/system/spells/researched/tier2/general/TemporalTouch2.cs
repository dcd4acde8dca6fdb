/*
 * Defines the neutral, rust-element tier-two touch spell on SpellBase, with its cost, cast time,
 * damage and range read from the spell config at construction. While the cast is held, OnCastStep
 * traces a point within Range and draws small particle spheres there. On release, OnCastStop
 * traces again, damages entities around that point, plays sounds, bursts particles and spends
 * mana. OnCastStart is empty and OnCastCancel always accepts. Nothing is stored between calls, so
 * the released point can differ from the one shown while aiming.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier2.general
{
    public class TemporalTouch2 : SpellBase
    {
        public TemporalTouch2() : base(ESpellNames.temporaltouch2.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.rust.ToString();
            ManaCost = DravoLor.configSpell.TEMPORALTOUCH2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TEMPORALTOUCH2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.TEMPORALTOUCH2_BASE_DAMAGE;
            Range = DravoLor.configSpell.TEMPORALTOUCH2_BASE_RANGE;

            MoveWhileCasting = true;
            // Only this base spell sets HasElementalVariants; the four variant classes set
            // ResearchableBySpellforge to false instead.
            HasElementalVariants = true;

            RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
            // School is general, so this becomes
            // dravolor:sounds/effects/castcomplete-general.ogg, which only the server side
            // plays at release.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // The point is traced twice, once for this null test and once for use; with no hit
                // inside Range, this step draws nothing.
                if (RayTraceDestination(player, Range) != null)
                {
                    var destination = RayTraceDestination(player, Range);

                    // These four values are repeated in OnCastStop and must be changed in both
                    // places for the aiming and release particles to match.
                    int hueStart = 85;
                    int hueEnd = 50;
                    int satStart = 22;
                    int satEnd = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25, destination!, hueStart, hueEnd, satStart, satEnd, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0, destination!, hueStart, hueEnd, satStart, satEnd, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);

                }
            }

            // Returns false on every path, whether or not a point was traced.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
                // No side check guards this sound, so it plays on whichever side runs OnCastStop,
                // unlike the success sound below.
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

                float activeDamage = GetModifiedDamage(player, Id);

                var destination = RayTraceDestination(player, Range);

                // The release trace is passed on even when null, with 2.5, the configured
                // max-target count and the element string as fixed arguments.
                DamageEntitiesWithArea(player, destination, 2.5f, DravoLor.configSpell.TEMPORALTOUCH2_BASE_MAXTARGETS, activeDamage, Element, 0);

                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful!, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f);
                }

                if (destination != null)
                {
                    int hueStart = 85;
                    int hueEnd = 50;
                    int satStart = 22;
                    int satEnd = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10f, destination, hueStart, hueEnd, satStart, satEnd, 20, 20, 10, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0.00f, -1.00f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1f, destination, hueStart, hueEnd, satStart, satEnd, 20, 20, 10, 35, 1.50f, 0.35f, 0.05f, 0.15f, 0.05f, -1.00f);

                }

                // Called last on every player release, even with no traced point, so mana is spent
                // whether or not anything was hit.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
