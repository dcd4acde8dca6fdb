/*
 * A timed dark-essence buff that raises animal loot drop rate and shortens animal harvesting time
 * by the same modified stat value. OnCastStop works out whether it is restoring a buff saved at
 * logout, and targets a selected companion only in that case. It fills dic with the two stat
 * changes and passes them with StatusEffects to ApplyChangesTypeBuff. Only fresh casts play the
 * success sound and spend mana.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using dravolor.src.common.entity;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier3.alteration;

public class Butcher2 : SpellBase
{
    public Butcher2() : base(ESpellNames.butcher2.ToString())
    {
        Tier = 3;
        EssenceType = ESpellEssenceType.dark.ToString();
        School = ESpellSchool.alteration.ToString();
        ManaCost = DravoLor.configSpell.BUTCHER2_BASE_MANACOST;
        CastTime = DravoLor.configSpell.BUTCHER2_BASE_CASTTIME;
        Duration = DravoLor.configSpell.BUTCHER2_BASE_DURATION;
        Stats = DravoLor.configSpell.BUTCHER2_BASE_STATS;
        BuffType = EnumBuffType.buff;
        BuffDurationType = EnumBuffDurationType.timed;
        EffectsOtherClosePlayers = true;
        RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{DravoLor.MODID}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) => false;

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer player)
        {
            bool restoring = IsRestoringExistingBuff(durationleftafterlogoutIn);
            EntityAgent buffTarget = player;
            // Only a restore can send the buff to a selected companion; otherwise the caster
            // receives it.
            if (restoring && entitySel?.Entity is EntityCompanionRM comp)
            {
                buffTarget = comp;
            }
            float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);
            // statValue comes from GetModifiedStats for this spell's Id rather than directly from
            // the Stats field.
            float statValue = GetModifiedStats(player, Id);
            // dic is reused between casts, so it is emptied before the two entries go in.
            dic.Clear();
            if (!dic.ContainsKey(EPlayerStats.animalLootDropRate.ToString()))
            {
                // The two changes mirror each other: a statValue of 0.3 gives +0.3 loot drop rate
                // and -0.3 harvesting time.
                dic.Add(EPlayerStats.animalLootDropRate.ToString(), statValue);
            }
            if (!dic.ContainsKey(EPlayerStats.animalHarvestingTime.ToString()))
            {
                dic.Add(EPlayerStats.animalHarvestingTime.ToString(), -statValue);
            }
            // !restoring tells the apply step whether this is a new buff or one rebuilt from saved
            // time.
            ApplyChangesTypeBuff(effectiveDuration, StatusEffects, dic, buffTarget, isspellscrollIn, applyAsInfiniteIn, !restoring);
            if (!restoring && player.World.Side.IsServer())
            {
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1.0f, 16.0f * 1);
            }
            if (!restoring)
            {
                // A restored buff never costs mana again; only a fresh cast reaches this line.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }
    }

    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
