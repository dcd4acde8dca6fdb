/*
 * Defines a water-element touch spell on SpellBase, with its numbers taken from the WATERTOUCH1
 * config values. While the cast is held, OnCastStep traces the player's aim and draws a glow
 * there. On release, OnCastStop plays sounds, damages creatures near the aimed point, shows an
 * impact burst and charges mana.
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
    public class WaterTouch1 : SpellBase
    {
        /// <summary>
        /// The spell is named with the enum member's text, "watertouch1".
        /// </summary>
        public WaterTouch1() : base(ESpellNames.watertouch1.ToString())
        {
            Tier = 1;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.water.ToString();
            ManaCost = DravoLor.configSpell.WATERTOUCH1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WATERTOUCH1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.WATERTOUCH1_BASE_DAMAGE;
            Range = DravoLor.configSpell.WATERTOUCH1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackwater.ToString();
            // This relies on School already being set: "general" gives
            // dravolor:sounds/effects/castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
        }

        /// <summary>
        /// Runs each step of a held cast and only draws particles.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // The first trace is used only as a null test; the point itself comes from the
                // second trace on the next line.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d castloc = (Vec3d)RayTraceDestination(player, Range);

                    var startRed = 0;
                    var startGreen = 80;
                    var startBlue = 210;
                    var startBrightness = 220;

                    // Both calls share the point, color and settings, except the second to fourth
                    // arguments.
                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, (float)25, castloc, startRed, startGreen, startBlue, startBrightness, 15, 40, 45, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, (float)0, castloc, startRed, startGreen, startBlue, startBrightness, 15, 40, 45, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }
            // Returned whether or not a point was found.
            return false; //Return false means stop casting
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // This method has no player check: byEntity must be an EntityPlayer, or this cast
            // throws InvalidCastException before anything runs.
            EntityPlayer player = (EntityPlayer)byEntity;
            IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

            // Played at the caster within 8, no random pitch, with byPlayer as the dual-call
            // player so the caster does not hear it twice.
            player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

            // The damage value comes from GetModifiedDamage for this caster and spell Id.
            float moddedDamage = GetModifiedDamage(player, Id);

            var castdestination = RayTraceDestination(player, Range);
            // Damages up to WATERTOUCH1_BASE_MAXTARGETS creatures within 2.5 of the traced point
            // with the water element. This call is reached even when the trace is null.
            DamageEntitiesWithArea(player, castdestination, 2.5f, DravoLor.configSpell.WATERTOUCH1_BASE_MAXTARGETS, moddedDamage, Element, 0);

            // Server side only, so the completion sound plays once, at the caster.
            if (player.World.Side == EnumAppSide.Server)
            {
                player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1);
            }

            // These colors repeat the casting glow's values.
            var targetRed = 0;
            var targetGreen = 80;
            var targetBlue = 210;
            var targetBrightness = 220;

            // A miss shows no impact burst, but mana below is still charged.
            if (castdestination != null)
            {
                // Two bursts at the impact point, differing in the fourth argument (10 against -1)
                // and in several trailing floats.
                TrySpawnParticlesEntitySelectionSphere(player, 100, true, (float)10, castdestination, targetRed, targetGreen, targetBlue, targetBrightness, 15, 40, 45, 35, 0.15f, 0.35f, 0.05f, 0.20f, 0f, -1f);
                TrySpawnParticlesEntitySelectionSphere(player, 100, true, (float)-1, castdestination, targetRed, targetGreen, targetBlue, targetBrightness, 15, 40, 45, 35, 1.50f, 0.35f, 0.05f, 0.15f, 0.05f, -1f);
            }

            // Mana is charged last, on every release.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
            return;
        }
        /// <summary>
        /// Cancelling stops the cast for any reason and costs nothing.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; //Return true stops casting
        }
    }
}
