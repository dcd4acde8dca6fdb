/*
 * Defines a frost-element touch spell on SpellBase, with cost, cast time, damage and range taken
 * from the FROSTTOUCH1 config values. Each step of a held cast traces the player's aim and marks
 * the hit point with a glow. Releasing the cast damages up to a configured number of creatures
 * near that point, plays a bounce sound and a completion sound, shows an impact burst and charges
 * mana.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier1.general.variantstemporaltouch
{
    public class FrostTouch1 : SpellBase
    {
        /// <summary>
        /// The name given to SpellBase is the enum member's text, "frosttouch1".
        /// </summary>
        public FrostTouch1() : base(ESpellNames.frosttouch1.ToString())
        {
            Tier = 1;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.frost.ToString();
            // These config values are read once, when the spell object is built.
            ManaCost = DravoLor.configSpell.FROSTTOUCH1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FROSTTOUCH1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.FROSTTOUCH1_BASE_DAMAGE;
            Range = DravoLor.configSpell.FROSTTOUCH1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackfrost.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
        }

        /// <summary>
        /// Each step only draws aiming particles. No damage is dealt and no mana is spent until
        /// OnCastStop.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // A miss, or a caster that is not a player, draws nothing this step.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d castloc = (Vec3d)RayTraceDestination(player, Range);

                    var startRed = 20;
                    var startGreen = 190;
                    var startBlue = 225;
                    var startBrightness = 220;

                    // These color values feed both calls. The impact burst in OnCastStop repeats
                    // the same values, so the two match.
                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, (float)25, castloc, startRed, startGreen, startBlue, startBrightness, 20, 45, 31, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, (float)0, castloc, startRed, startGreen, startBlue, startBrightness, 20, 45, 31, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }
            return false; //Return false means stop casting
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // The IPlayer for this entity is needed for the dual-call argument of the sound
                // below.
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

                // Damage comes from GetModifiedDamage for this caster and spell Id, not straight
                // from Damage.
                float moddedDamage = GetModifiedDamage(player, Id);

                var castdestination = RayTraceDestination(player, Range);
                // Hits at most FROSTTOUCH1_BASE_MAXTARGETS creatures within 2.5 of the aimed
                // point, each with this spell's frost element.
                DamageEntitiesWithArea(player, castdestination, 2.5f, DravoLor.configSpell.FROSTTOUCH1_BASE_MAXTARGETS, moddedDamage, Element, 0);

                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1);
                }

                var targetRed = 20;
                var targetGreen = 190;
                var targetBlue = 225;
                var targetBrightness = 220;

                // When the trace found nothing, no impact particles are shown, but damage has
                // already been handled and mana is still charged.
                if (castdestination != null)
                {
                    // Two bursts at the impact point in the same color. Among other differences,
                    // they differ in the fourth argument (10 against -1) and in the first trailing
                    // float (0.15 against 1.50).
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, (float)10, castdestination, targetRed, targetGreen, targetBlue, targetBrightness, 20, 45, 31, 35, 0.15f, 0.35f, 0.05f, 0.20f, 0f, -1f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, (float)-1, castdestination, targetRed, targetGreen, targetBlue, targetBrightness, 20, 45, 31, 35, 1.50f, 0.35f, 0.05f, 0.15f, 0.05f, -1f);
                }
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
            return;
        }
        /// <summary>
        /// Cancelling runs none of OnCastStop, so an interrupted cast costs no mana.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; //Return true stops casting
        }
    }
}
