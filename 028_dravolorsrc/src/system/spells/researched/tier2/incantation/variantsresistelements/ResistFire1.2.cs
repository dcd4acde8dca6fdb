/*
 * Sets up a tier 2 incantation spell for the fire element with light essence, whose cost, cast
 * time, duration and stats come from the spell configuration. Casting starts and steps without
 * side effects. When the cast stops on a player, it applies a timed buff through an inherited
 * collection that it empties first. It then plays a completion sound on the server, triggers buff
 * particles, and last charges mana unless a positive carried duration was supplied.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.effects;
using dravolor.src.system.interfaces;
using Vintagestory.API.MathTools;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.incantation.variantsresistelements
{
    public class ResistFire1 : SpellBase
    {
        public ResistFire1() : base(ESpellNames.resistfire1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.incantation.ToString();
            Element = EnumMagicElement.fire.ToString();
            ManaCost = DravoLor.configSpell.RESISTFIRE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RESISTFIRE1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RESISTFIRE1_BASE_DURATION;
            Stats = DravoLor.configSpell.RESISTFIRE1_BASE_STATS;
            EffectsOtherClosePlayers = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightbufffire.ToString();
            // School is incantation, so the sound asset is
            // dravolor:sounds/effects/castcomplete-incantation.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every step returns false, with no per-step work.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Only player casters get the buff; any other entity is ignored.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)(byEntity);
                StatusEffects statuseffects = new StatusEffects();

                float durationtapplyIn = GetModifiedDuration(byPlayer, this.Id);
                // The carried value wins only when positive. For example, a computed 120 with 30
                // carried applies 30, and 120 stands when 0 is carried.
                if (durationleftafterlogoutIn > 0)
                {
                    durationtapplyIn = durationleftafterlogoutIn;
                }

                // dic is shared across calls on this object, so it is emptied before the buff is
                // built from it.
                dic.Clear();

                this.ApplyChangesTypeBuff(durationtapplyIn, statuseffects, dic, byPlayer, isspellscrollIn);

                if (byPlayer.World.Side == EnumAppSide.Server)
                {
                    // The trailing arguments are pitch 1, range 16 and volume 1 at the caster's
                    // position.
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16f, 1f);
                }

                this.RunParticlesForSpellTypeBuff(byPlayer, this.Id, byPlayer.PlayerUID, this.Id);

                // Actual consumption of mana
                if (durationleftafterlogoutIn <= 0)
                {
                    // A positive carried duration skips this charge, so re-applying the buff does
                    // not cost mana a second time.
                    this.ConsumeManaForSpell(byPlayer, this.Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancel always returns true and leaves nothing to clean up.
            return true;
        }
    }
}
