/*
 * Defines a spell registered as "imbueelement" with zero Damage. Starting and stepping do nothing,
 * the step hook always returns false, and cancelling is always allowed. When a player releases the
 * cast, it plays the bounce sound at the caster, looks up the
 * dravolor:spellprojectiletransmutation-none entity type and charges mana; no entity is spawned.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;

namespace dravolor.src.system.spells.innate.wipdisabled {

    public class ImbueElement : SpellBase
    {
        /// <summary>
        /// No mana cost, cast time or School is set here, so those come from SpellBase, including
        /// the School used in the sound path.
        /// </summary>
        public ImbueElement() : base("imbueelement") {

            Tier = 0;
            Acquired = ESpellAcquired.innate.ToString();
            Damage = 0.0f;
        
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation( "dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg" );
        }
        
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false) {

            if (byEntity is EntityPlayer) {

                EntityPlayer byentityplayer = (EntityPlayer)byEntity;
                
                float nutrition = 0.0f;
                float saturation = 0.0f;

                IPlayer byplayer = byentityplayer.World.PlayerByUid(byentityplayer.PlayerUID);

                // Passes the caster's player along with the caster entity, with no pitch
                // randomization, range 8 and volume 1.
                byentityplayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byentityplayer, byplayer, false, 8, 1);

                EntityProperties projectiletype = byentityplayer.World.GetEntityType(new AssetLocation("dravolor:spellprojectiletransmutation-none"));

                // Mana is charged on every player release, since nothing above can end the method
                // early.
                ConsumeManaForSpell(byentityplayer, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
            return true;
        }
    }
}
