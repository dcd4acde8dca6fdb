/*
 * Applies a timed wind resistance buff once the cast is released; nothing happens while it starts
 * or is held. OnCastStop separates a fresh cast from the restore of a buff whose remaining time is
 * passed in. It then lets the base class apply the buff to the chosen target through the shared
 * dic. Only a fresh cast plays the completion sound and consumes mana.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.tier3.incantation.variantsresistelements
{
    public class ResistWind2 : SpellBase
    {
        public ResistWind2() : base(ESpellNames.resistwind2.ToString())
        {
            Tier = 3;
            // Dark essence and the castingdarkbuffwind effect set this variant apart; the rest
            // matches the other resist variants.
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.incantation.ToString();
            Element = EnumMagicElement.wind.ToString();
            ManaCost = DravoLor.configSpell.RESISTWIND2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RESISTWIND2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.RESISTWIND2_BASE_DURATION;
            Stats = DravoLor.configSpell.RESISTWIND2_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuffwind.ToString();
            // Derived from School, so it points at castcomplete-incantation.ogg under the mod's
            // sounds/effects folder.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }


        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }


        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }


        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer player)
            {
                bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent buffTarget = player;

                // Only a restore can redirect the buff to a selected companion; a fresh cast with
                // a companion selected still buffs the caster.
                if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM targetCompanion)
                {
                    buffTarget = targetCompanion;
                }

                float effectiveDurationIn = GetEffectiveDuration(player, durationleftafterlogoutIn);
                dic.Clear();
                // Passes the fresh-cast flag to the base call, matching the sound and mana checks
                // below.
                ApplyChangesTypeBuff(effectiveDurationIn, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

                if (!isRestoringExistingBuff && player.World.Side.IsServer())
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                }

                // Restores pay no mana, so bringing a buff back never charges twice; for fresh
                // casts the charge comes after the buff is applied.
                if (!isRestoringExistingBuff)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }

        /// <summary>
        /// Always accepts the cancel; there is no applied buff or spent mana to undo before
        /// OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
