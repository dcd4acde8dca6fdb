/*
 * Applies a timed self-buff when casting stops. The duration comes from the caster's modifiers for
 * this spell. A positive durationleftafterlogoutIn replaces that duration and skips the mana
 * charge, so the same method can restore a remaining buff without charging again. The shared dic
 * collection is cleared and passed to ApplyChangesTypeBuff together with a new StatusEffects
 * instance. Buff particles run, and the server plays the success sound.
 */
using Newtonsoft.Json.Linq;
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.evocation
{
    public class SpikeShield2 : SpellBase
    {
        /// <summary>
        /// The constructor sets Duration and Damage from config and flags EffectsOtherClosePlayers.
        /// </summary>
        public SpikeShield2() : base(ESpellNames.spikeshield2.ToString())
        {
            Tier = (int)ESpellTier.Tier3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.evocation.ToString();
            ManaCost = DravoLor.configSpell.SPIKESHIELD2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SPIKESHIELD2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SPIKESHIELD2_BASE_DURATION;
            Damage = DravoLor.configSpell.SPIKESHIELD2_BASE_DAMAGE;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Callers that are not players get no buff and pay no mana.
            if (byEntity is EntityPlayer player)
            {
                StatusEffects statuseffect = new StatusEffects();
                float dur = GetModifiedDuration(player, Id);
                float stats = GetModifiedStats(player, Id);
                // This handles restoring a buff. With 30 seconds left, dur becomes 30. With 0
                // left, the modified duration is kept.
                if(durationleftafterlogoutIn > 0)
                {
                    dur = durationleftafterlogoutIn;
                }
                // The collection is emptied before it is passed on, so ApplyChangesTypeBuff starts
                // from an empty collection on every cast.
                dic.Clear();
                ApplyChangesTypeBuff(dur, statuseffect, dic, player, isspellscrollIn);
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, pitch: 1, range: 16, volume: 1);
                }
                // Particles are requested for every application, both fresh casts and restores.
                RunParticlesForSpellTypeBuff(player, Id, player.PlayerUID, Id);
                // Mana is charged only for a fresh cast, meaning durationleftafterlogoutIn is 0 or
                // less. A restore is free.
                if(durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
