/*
 * Defines the arcane-element, dark-essence variant of the tier-two touch spell, with its own
 * config values and particle settings. While the cast is held, OnCastStep draws aiming particles
 * at the point traced within Range. On release, OnCastStop traces again, damages entities around
 * that point, plays a bounce sound and a server-side success sound, bursts particles and spends
 * mana, in that order. OnCastStart is empty, OnCastCancel always returns true, and no state passes
 * between the hooks.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch
{
    public class ArcaneTouch2 : SpellBase
    {
        public ArcaneTouch2() : base(ESpellNames.arcanetouch2.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.arcane.ToString();
            ManaCost = DravoLor.configSpell.ARCANETOUCH2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ARCANETOUCH2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ARCANETOUCH2_BASE_DAMAGE;
            Range = DravoLor.configSpell.ARCANETOUCH2_BASE_RANGE;

            MoveWhileCasting = true;
            // Unlike TemporalTouch2, this variant is marked as not researchable by the spellforge.
            ResearchableBySpellforge = false;

            RunParticlesCasting = EParticleSpellEffects.castingdarkattackarcane.ToString();
            // Resolves to dravolor:sounds/effects/castcomplete-general.ogg, since School is
            // general.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // Each step runs two traces, one for the test and one for the value; nothing is
                // drawn when no point is found within Range.
                if (RayTraceDestination(player, Range) != null)
                {
                    var destination = RayTraceDestination(player, Range);

                    int hueStart = 135;
                    int hueEnd = 20;
                    int satStart = 215;
                    int satEnd = 220;

                    // The ! rests on the null test above. This sphere passes 1, true and 25; the
                    // next passes 3, false and 0, and all other arguments are shared.
                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25, destination!, hueStart, hueEnd, satStart, satEnd, 45, 30, 40, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0, destination!, hueStart, hueEnd, satStart, satEnd, 45, 30, 40, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);

                }
            }

            // Always false, with or without a player caster or a traced point.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

                // Taken from GetModifiedDamage for this spell's Id, not from the Damage field set
                // in the constructor.
                float activeDamage = GetModifiedDamage(player, Id);

                var destination = RayTraceDestination(player, Range);

                // The destination goes in unchecked; only the particles below test it for null.
                DamageEntitiesWithArea(player, destination, 2.5f, DravoLor.configSpell.ARCANETOUCH2_BASE_MAXTARGETS, activeDamage, Element, 0);

                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful!, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f);
                }

                if (destination != null)
                {
                    // These hue and saturation values repeat those in OnCastStep; keep both sets
                    // equal when changing either.
                    int hueStart = 135;
                    int hueEnd = 20;
                    int satStart = 215;
                    int satEnd = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10f, destination, hueStart, hueEnd, satStart, satEnd, 45, 30, 40, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0.00f, -1.00f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1f, destination, hueStart, hueEnd, satStart, satEnd, 45, 30, 40, 35, 1.50f, 0.35f, 0.05f, 0.15f, 0.05f, -1.00f);

                }

                // Runs on every release by a player, so mana is spent even when the trace found
                // nothing.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
