/*
 * Defines a nature-element touch spell on SpellBase, with its numbers taken from the NATURETOUCH1
 * config values. OnCastStep shows a glow at the player's aimed point for as long as the cast is
 * held. OnCastStop does all the work on release: it plays sounds, damages creatures near the aimed
 * point, shows an impact burst and charges mana.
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
    public class NatureTouch1 : SpellBase
    {
        /// <summary>
        /// SpellBase receives the enum member's text, "naturetouch1", as this spell's name.
        /// </summary>
        public NatureTouch1() : base(ESpellNames.naturetouch1.ToString())
        {
            Tier = 1;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.nature.ToString();
            // All four values are copied from the config when the spell object is constructed.
            ManaCost = DravoLor.configSpell.NATURETOUCH1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.NATURETOUCH1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.NATURETOUCH1_BASE_DAMAGE;
            Range = DravoLor.configSpell.NATURETOUCH1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacknature.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Starting a cast does nothing here.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
        }

        /// <summary>
        /// Draws feedback only while the cast is held. Damage and mana wait for the release in
        /// OnCastStop.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // A null trace means nothing was found within Range, so no glow is drawn this
                // step.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d castloc = (Vec3d)RayTraceDestination(player, Range);

                    var startRed = 20;
                    var startGreen = 170;
                    var startBlue = 20;
                    var startBrightness = 220;

                    // Two glow calls at the traced point. Apart from the second to fourth
                    // arguments (1, true, 25 against 3, false, 0), they are identical.
                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, (float)25, castloc, startRed, startGreen, startBlue, startBrightness, 20, 60, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false,  (float)0, castloc, startRed, startGreen, startBlue, startBrightness, 20, 60, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }
            return false; //Return false means stop casting
        }

        /// <summary>
        /// Handles release, but only for player casters; any other caster gets no effect and no
        /// mana charge.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

                // Played at the caster within 8, without pitch variation. byPlayer as the
                // dual-call player prevents a double play for the caster when both sides run this.
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

                float moddedDamage = GetModifiedDamage(player, Id);

                var castdestination = RayTraceDestination(player, Range);
                // moddedDamage is applied as nature damage to at most NATURETOUCH1_BASE_MAXTARGETS
                // creatures within 2.5 of the traced point. castdestination may be null here.
                DamageEntitiesWithArea(player, castdestination, 2.5f, DravoLor.configSpell.NATURETOUCH1_BASE_MAXTARGETS, moddedDamage, Element, 0);

                if (player.World.Side == EnumAppSide.Server)
                {
                    // The server alone plays this, at the caster's position, within 16.
                    player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1);
                }

                // These colors match the casting glow above.
                var targetRed = 20;
                var targetGreen = 170;
                var targetBlue = 20;
                var targetBrightness = 220;

                // Guards only the particles. Damage and the mana charge below run even on a miss.
                if (castdestination != null)
                {
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, (float)10, castdestination, targetRed, targetGreen, targetBlue, targetBrightness, 20, 60, 20, 35, 0.15f, 0.35f, 0.05f, 0.20f, 0f, -1f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, (float)-1, castdestination, targetRed, targetGreen, targetBlue, targetBrightness, 20, 60, 20, 35, 1.50f, 0.35f, 0.05f, 0.15f, 0.05f, -1f);
                }
                // Mana is spent on every player release, after damage and effects.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
            return;
        }
        /// <summary>
        /// Any cancel reason stops the cast with no cost.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; //Return true stops casting
        }
    }
}
