/*
 * A tier-3 neutral-essence alteration buff; its constructor sets EffectsOtherClosePlayers.
 * OnCastStart and OnCastStep do no work. OnCastStop works out a duration and fills the shared
 * modifier dictionary with Stats under two keys. It passes both to ApplyChangesTypeBuff, plays the
 * completion sound on the server and runs the buff particles. A positive leftover duration
 * replaces the computed one, and in that case no mana is charged.
 */
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.runeforge;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums.runeforge;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Intellect2 : SpellBase
    {
        public Intellect2() : base(ESpellNames.intellect2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.INTELLECT2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.INTELLECT2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.INTELLECT2_BASE_DURATION;
            Stats = DravoLor.configSpell.INTELLECT2_BASE_STATS;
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
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                StatusEffects statuseffects = new StatusEffects();

                // The modified duration is computed first. A positive durationleftafterlogoutIn
                // then overrides it: a value of 30 replaces whatever the modifiers produced.
                float duration = GetModifiedDuration(player, Id);

                if (durationleftafterlogoutIn > 0f)
                {
                    duration = durationleftafterlogoutIn;
                }

                // dic is not declared in this class and is reused across casts. Clearing it first
                // keeps entries from an earlier cast out of this buff, and after the clear both
                // ContainsKey checks always pass.
                dic.Clear();
                if (!dic.ContainsKey("genericmodifierdamage"))
                {
                    // The damage modifier and the duration modifier both receive the same Stats
                    // value.
                    dic.Add("genericmodifierdamage", Stats);
                }

                if (!dic.ContainsKey("genericmodifierduration"))
                {
                    dic.Add("genericmodifierduration", Stats);
                }

                // The scroll flag is forwarded along with the duration and the modifier
                // dictionary.
                ApplyChangesTypeBuff(duration, statuseffects, dic, player, isspellscrollIn);

                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                }

                // The particle call is keyed by the caster's UID and this spell's Id.
                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.lightbuffeffect.ToString(), player.PlayerUID, Id.ToString());

                // Mana is charged only when no leftover duration was passed, so reapplying a
                // remaining buff costs nothing.
                if (durationleftafterlogoutIn <= 0f)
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
