/*
 * Applies a timed wind-element buff, with dark essence, to the casting player through the
 * inherited buff helper. The held step does nothing. On stop, the duration is chosen, the shared
 * dic map is cleared, and the buff is applied. The server then plays the success sound, buff
 * particles run, and mana is taken only when no positive leftover duration was passed in.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.items;
using dravolor.src.system.enums.spells;
using dravolor.src.system.effects;
using dravolor.src.system.interfaces;
using dravolor.src.system.robes;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.incantation.variantsresistelements
{
    public class ResistWind2 : SpellBase
    {
        /// <summary>
        /// Fixed tier, dark essence, incantation school and wind element, with cost, cast time,
        /// duration and Stats read from the spell config.
        /// </summary>
        public ResistWind2() : base(ESpellNames.resistwind2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.incantation.ToString();
            Element = EnumMagicElement.wind.ToString();
            ManaCost = DravoLor.configSpell.RESISTWIND2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RESISTWIND2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RESISTWIND2_BASE_DURATION;
            Stats = DravoLor.configSpell.RESISTWIND2_BASE_STATS;
            // This variant is flagged to affect other nearby players and cannot be researched at a
            // spellforge.
            EffectsOtherClosePlayers = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuffwind.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Nothing happens per step; returns false.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;
                // A new StatusEffects instance is created for each cast.
                StatusEffects statuseffects = new StatusEffects();

                // A positive leftover duration overrides the modified one; a leftover of 30 gives
                // 30 whatever the modifier would have produced.
                float modifiedduration = GetModifiedDuration(entityplayer, Id);
                if (durationleftafterlogoutIn > 0)
                {
                    modifiedduration = durationleftafterlogoutIn;
                }

                // dic is an inherited member reused across casts; clearing it keeps entries from
                // an earlier cast out of this one.
                dic.Clear();
                
                ApplyChangesTypeBuff(modifiedduration, statuseffects, dic, entityplayer, isspellscrollIn);

                //play cast successful sound
                if(entityplayer.World.Side == EnumAppSide.Server)
                {
                    entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 16f, 1f);
                }

                //run particles
                RunParticlesForSpellTypeBuff(entityplayer, Id, entityplayer.PlayerUID, Id);

                // Mana is charged only for a fresh cast: a leftover of 30 skips the charge, while
                // 0 or less charges it.
                if(durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for any cancel reason.
            return true;
        }

    }
}
