/*
 * Defines the frost-element, dark-essence variant of the tier-two touch spell. It shares its flow
 * with the other touch spells and differs in config keys, essence and particle numbers. Held steps
 * trace a point within Range and draw aiming particles. Release traces anew, damages entities
 * around that point with the frost element, plays sounds, bursts particles if a point was found,
 * then spends mana. No state is kept between the hooks, OnCastStart is empty and every cancel is
 * accepted.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch
{
    public class FrostTouch2 : SpellBase
    {
        public FrostTouch2() : base(ESpellNames.frosttouch2.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.frost.ToString();
            ManaCost = DravoLor.configSpell.FROSTTOUCH2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FROSTTOUCH2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.FROSTTOUCH2_BASE_DAMAGE;
            Range = DravoLor.configSpell.FROSTTOUCH2_BASE_RANGE;

            MoveWhileCasting = true;
            // Marked not researchable by the spellforge, like the other variants.
            ResearchableBySpellforge = false;

            RunParticlesCasting = EParticleSpellEffects.castingdarkattackfrost.ToString();
            // School general gives dravolor:sounds/effects/castcomplete-general.ogg, which
            // the server-only success sound uses.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // Two separate traces feed the test and the value; a step with no point in Range
                // draws nothing.
                if (RayTraceDestination(player, Range) != null)
                {
                    var destination = RayTraceDestination(player, Range);

                    // hueEnd is above hueStart here, unlike the other touch spells; these values
                    // repeat in OnCastStop and must change together.
                    int hueStart = 20;
                    int hueEnd = 190;
                    int satStart = 225;
                    int satEnd = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25, destination!, hueStart, hueEnd, satStart, satEnd, 20, 45, 31, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0, destination!, hueStart, hueEnd, satStart, satEnd, 20, 45, 31, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);

                }
            }

            // Returns false on every path.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
                // No side check guards this bounce sound, unlike the success sound further down.
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

                // GetModifiedDamage supplies the value for this spell's Id instead of the Damage
                // field.
                float activeDamage = GetModifiedDamage(player, Id);

                var destination = RayTraceDestination(player, Range);

                // A null release trace is passed straight through; 2.5 and
                // FROSTTOUCH2_BASE_MAXTARGETS are fixed arguments.
                DamageEntitiesWithArea(player, destination, 2.5f, DravoLor.configSpell.FROSTTOUCH2_BASE_MAXTARGETS, activeDamage, Element, 0);

                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful!, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f);
                }

                if (destination != null)
                {
                    int hueStart = 20;
                    int hueEnd = 190;
                    int satStart = 225;
                    int satEnd = 220;

                    // Two bursts of 100 each, differing in 10 versus -1 and in a few trailing
                    // floats.
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10f, destination, hueStart, hueEnd, satStart, satEnd, 20, 45, 31, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0.00f, -1.00f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1f, destination, hueStart, hueEnd, satStart, satEnd, 20, 45, 31, 35, 1.50f, 0.35f, 0.05f, 0.15f, 0.05f, -1.00f);

                }

                // Runs last on each player release, even with no traced point, so mana is always
                // spent once the caster is a player.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Accepts any cancel; nothing from the held cast needs undoing.
            return true;
        }
    }
}
