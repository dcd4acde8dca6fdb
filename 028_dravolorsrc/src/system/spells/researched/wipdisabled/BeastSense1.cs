/*
 * A buff spell that, when the cast ends, applies StatusEffects for a duration scaled to the
 * caster, plays the completion sound on the server and spends mana. The start and step handlers do
 * nothing, so all the work happens in OnCastStop. The constructor sets no mana cost, cast time or
 * range, so those are left to whatever SpellBase holds.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.wipdisabled
{
    public class BeastSense1 : SpellBase
    {
        public BeastSense1() : base("beastsense1")
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.incantation.ToString();
            RunParticlesCasting = dravolor.src.system.enums.EParticleSpellEffects.castingneutralbuff.ToString();
            // The sound path is built from the lowercased School, e.g. "incantation" gives
            // castcomplete-incantation.ogg.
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
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, 
            float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is not EntityPlayer) { return; }
            EntityPlayer byPlayer = (EntityPlayer)byEntity;

            // The duration is scaled per caster by the base class before the buff is applied.
            float finalDuration = GetModifiedDuration(byPlayer, Id);
            float finalStats = GetModifiedStats(byPlayer, Id);
            // dic is base-class state reused from cast to cast, so it is cleared first; it stays
            // empty here, so the buff carries only StatusEffects.
            dic.Clear();

            // The scroll and infinite flags are passed through to the base-class buff routine
            // unchanged.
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
