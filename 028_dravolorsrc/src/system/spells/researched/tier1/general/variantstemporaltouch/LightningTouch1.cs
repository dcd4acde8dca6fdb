/*
 * Defines a lightning-element touch spell on SpellBase, configured from the LIGHTNINGTOUCH1
 * settings. Holding the cast makes OnCastStep trace the player's aim and spawn a glow there. On
 * release, OnCastStop repeats the trace and damages up to the configured number of creatures
 * within 2.5 of that point. It also plays sounds, bursts particles and spends mana. OnCastStart
 * and OnCastCancel do no work.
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
    public class LightningTouch1 : SpellBase
    {
        public LightningTouch1() : base(ESpellNames.lightningtouch1.ToString())
        {
            Tier = 1;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.lightning.ToString();
            ManaCost = DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_DAMAGE;
            Range = DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacklightning.ToString();
            // This is built after School is set because it uses School. Here it resolves to
            // castcomplete-general.ogg under the mod's effects sounds.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                if (RayTraceDestination(player, Range) != null)
                {
                    // The trace runs twice per step: once for the null test above, and once here,
                    // where the nullable result is cast to Vec3d.
                    Vec3d castloc = (Vec3d)RayTraceDestination(player, Range);

                    var startRed = 230;
                    var startGreen = 185;
                    var startBlue = 0;
                    var startBrightness = 220;

                    // The two glow calls share every argument except the second to fourth.
                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, (float)25, castloc, startRed, startGreen, startBlue, startBrightness, 26, 45, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, (float)0, castloc, startRed, startGreen, startBlue, startBrightness, 26, 45, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }
            // Returned on every path, whether the trace hit or missed.
            return false; //Return false means stop casting
        }

        /// <summary>
        /// This is the release effect. A caster that is not an EntityPlayer skips the whole body.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

                // Played on the caster entity within 8 and without random pitch. byPlayer is
                // passed so that a sound played on both sides is not sent a second time to that
                // player.
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

                // Worked out before the trace, so the value does not depend on whether anything is
                // hit.
                float moddedDamage = GetModifiedDamage(player, Id);

                var castdestination = RayTraceDestination(player, Range);
                // Up to LIGHTNINGTOUCH1_BASE_MAXTARGETS creatures within 2.5 of the aimed point
                // take moddedDamage as lightning.
                DamageEntitiesWithArea(player, castdestination, 2.5f, DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_MAXTARGETS, moddedDamage, Element, 0);

                // This runs on the server side only and names no dual-call player, so everyone
                // nearby, the caster included, hears the completion sound once.
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1);
                }

                var targetRed = 230;
                var targetGreen = 185;
                var targetBlue = 0;
                var targetBrightness = 220;

                // The impact burst needs a real point, so a miss shows none.
                if (castdestination != null)
                {
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, (float)10, castdestination, targetRed, targetGreen, targetBlue, targetBrightness, 26, 45, 20, 35, 0.15f, 0.35f, 0.05f, 0.20f, 0f, -1f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, (float)-1, castdestination, targetRed, targetGreen, targetBlue, targetBrightness, 26, 45, 20, 35, 1.50f, 0.35f, 0.05f, 0.15f, 0.05f, -1f);
                }
                // Mana is charged after all effects have run, even when the trace missed.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
            return;
        }
        /// <summary>
        /// Returns true for any cancel reason and charges nothing.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; //Return true stops casting
        }
    }
}
