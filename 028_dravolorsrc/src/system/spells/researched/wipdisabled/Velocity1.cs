/*
 * A dark-essence alteration buff that, when the cast ends, applies StatusEffects plus a walk-speed
 * stat change for a duration scaled to the caster. It then plays the completion sound on the
 * server and spends mana. The stat change reaches the base-class buff routine through the shared
 * dic, keyed by the walkspeed stat name.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.wipdisabled
{
    public class Velocity1 : SpellBase
    {
        public Velocity1() : base(ESpellNames.velocity1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        /// <summary>
        /// Returns false and has no effect while the cast is held.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { return false; }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn,
            float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is not EntityPlayer) { return; }
            EntityPlayer byPlayer = (EntityPlayer)byEntity;

            // The duration is scaled per caster by the base class before the buff is applied.
            float finalDuration = GetModifiedDuration(byPlayer, Id);
            float finalStats = GetModifiedStats(byPlayer, Id);
            // Clearing dic keeps entries from an earlier cast out of this buff; right after the
            // clear the key is absent, so the add below runs on every cast.
            dic.Clear();
            if (!dic.ContainsKey(EPlayerStats.walkspeed.ToString()))
            {
                // The walk-speed value added is the spell's Stats field, scaled per caster.
                dic.Add(EPlayerStats.walkspeed.ToString(), finalStats);
            }

            // The scroll and infinite flags are passed through unchanged; the buff holds both
            // StatusEffects and the walk-speed entry.
            ApplyChangesTypeBuff(finalDuration, StatusEffects, dic, byPlayer, isspellscrollIn, applyAsInfiniteIn, true);

            // The sound plays only on the server, at the caster's position, with a range argument
            // of 16.
            if (byPlayer.World.Side == EnumAppSide.Server)
            {
                byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, 
                    byPlayer.Pos.Z, null, 1, 16, 1);
            }
            // Runs on whichever side called OnCastStop, after the buff has been applied.
            ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, 
            EntitySelection entitySel, EnumItemUseCancelReason cancelReason, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) 
            => true;
    }
}
