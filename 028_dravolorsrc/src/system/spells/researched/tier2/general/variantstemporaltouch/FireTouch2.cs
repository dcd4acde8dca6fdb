/*
 * Defines the fire-element, light-essence variant of the tier-two touch spell. The constructor
 * loads FIRETOUCH2 config values, and OnCastStep shows aiming particles at a point traced within
 * Range on each held step. OnCastStop handles release: a bounce sound, area damage at a fresh
 * trace, a server-only success sound, a particle burst when a point exists, and mana spending
 * last. OnCastStart does nothing and OnCastCancel always returns true.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch
{
    public class FireTouch2 : SpellBase
    {
        public FireTouch2() : base(ESpellNames.firetouch2.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.fire.ToString();
            ManaCost = DravoLor.configSpell.FIRETOUCH2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FIRETOUCH2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.FIRETOUCH2_BASE_DAMAGE;
            Range = DravoLor.configSpell.FIRETOUCH2_BASE_RANGE;

            MoveWhileCasting = true;
            // False for all four variants; only the base TemporalTouch2 sets HasElementalVariants.
            ResearchableBySpellforge = false;

            RunParticlesCasting = EParticleSpellEffects.castinglightattackfire.ToString();
            // With School set to general, this is
            // dravolor:sounds/effects/castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer player)
            {
                // The point is traced once to test and once more to use; no particles are drawn
                // when nothing lies within Range.
                if (RayTraceDestination(player, Range) != null)
                {
                    var destination = RayTraceDestination(player, Range);

                    // satStart is 0 here; the same four values are repeated in OnCastStop and must
                    // be kept equal for the particles to match.
                    int hueStart = 235;
                    int hueEnd = 80;
                    int satStart = 0;
                    int satEnd = 220;

                    // The ! relies on the null test above. The two spheres differ only in 1, true,
                    // 25 versus 3, false, 0.
                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25, destination!, hueStart, hueEnd, satStart, satEnd, 20, 60, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0, destination!, hueStart, hueEnd, satStart, satEnd, 20, 60, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);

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
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

                // Comes from GetModifiedDamage with this spell's Id, not from the Damage field.
                float activeDamage = GetModifiedDamage(player, Id);

                var destination = RayTraceDestination(player, Range);

                // The release trace is passed even if null; only the burst below checks it.
                DamageEntitiesWithArea(player, destination, 2.5f, DravoLor.configSpell.FIRETOUCH2_BASE_MAXTARGETS, activeDamage, Element, 0);

                // The success sound plays only on the server side.
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful!, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f);
                }

                if (destination != null)
                {
                    int hueStart = 235;
                    int hueEnd = 80;
                    int satStart = 0;
                    int satEnd = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10f, destination, hueStart, hueEnd, satStart, satEnd, 20, 60, 20, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0.00f, -1.00f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1f, destination, hueStart, hueEnd, satStart, satEnd, 20, 60, 20, 35, 1.50f, 0.35f, 0.05f, 0.15f, 0.05f, -1.00f);

                }

                // Always reached for a player caster, so mana is spent even when no point was
                // traced.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every cancel is accepted; the held cast changed no state that needs restoring.
            return true;
        }
    }
}
