/*
 * Defines a fire-element touch spell on SpellBase. The constructor pulls cost, cast time, damage
 * and range from the spell config. While the cast is held, OnCastStep traces the player's aim and
 * spawns a small glow where the trace lands. On release, OnCastStop plays two sounds, damages a
 * few creatures within 2.5 of the aimed point, bursts particles there and charges mana. Cancelling
 * does none of this.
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
    public class FireTouch1 : SpellBase
    {
        /// <summary>
        /// The name handed to SpellBase is the enum member's text, "firetouch1".
        /// </summary>
        public FireTouch1() : base(ESpellNames.firetouch1.ToString())
        {
            Tier = 1;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();
            Element = EnumMagicElement.fire.ToString();
            ManaCost = DravoLor.configSpell.FIRETOUCH1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FIRETOUCH1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.FIRETOUCH1_BASE_DAMAGE;
            Range = DravoLor.configSpell.FIRETOUCH1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattackfire.ToString();
            // This reads School, so it must come after that assignment. With School set to
            // "general", the path becomes dravolor:sounds/effects/castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Empty: casting feedback comes from OnCastStep and the effect comes from OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // This trace only tests for a hit within Range. The point used for the particles
                // comes from the second trace below.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d castloc = (Vec3d)RayTraceDestination(player, Range);

                    var startRed = 235;
                    var startGreen = 80;
                    var startBlue = 0;
                    var startBrightness = 220;

                    // Both calls use the same point, color and shared settings. They differ only
                    // in the second to fourth arguments (1, true, 25 against 3, false, 0).
                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, (float)25, castloc, startRed, startGreen, startBlue, startBrightness, 20, 60, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, (float)0, castloc, startRed, startGreen, startBlue, startBrightness, 20, 60, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }
            return false; //Return false means stop casting
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // A caster that is not an EntityPlayer returns with no sound, no damage and no mana
            // spent.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);

                // The sound is heard within 8 of the caster, with no pitch variation. Passing
                // byPlayer as the dual-call player stops the caster from hearing it twice when
                // both sides run this code.
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, byPlayer, false, 8, 1);

                float moddedDamage = GetModifiedDamage(player, Id);

                // The aim is traced again at release, so the hit follows where the player looks
                // now. A null result still goes to DamageEntitiesWithArea; only the particle step
                // checks for it.
                var castdestination = RayTraceDestination(player, Range);
                DamageEntitiesWithArea(player, castdestination, 2.5f, DravoLor.configSpell.FIRETOUCH1_BASE_MAXTARGETS, moddedDamage, Element, 0);

                // Only the server plays the completion sound, so it plays once, at the caster's
                // position rather than at the target.
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1);
                }

                var targetRed = 235;
                var targetGreen = 80;
                var targetBlue = 0;
                var targetBrightness = 220;

                if (castdestination != null)
                {
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, (float)10, castdestination, targetRed, targetGreen, targetBlue, targetBrightness, 20, 60, 20, 35, 0.15f, 0.35f, 0.05f, 0.20f, 0f, -1f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, (float)-1, castdestination, targetRed, targetGreen, targetBlue, targetBrightness, 20, 60, 20, 35, 1.50f, 0.35f, 0.05f, 0.15f, 0.05f, -1f);
                }
                // Mana is charged last, on every player release, whether or not the trace found a
                // point.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
            return;
        }

        /// <summary>
        /// Any cancel reason ends the cast with no damage, no sound and no mana charge, because
        /// those only happen in OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; //Return true stops casting
        }
    }
}
