/*
 * Defines a tier-1 spell that clears the breeding cooldown of the creature a player is aiming at
 * when the cast finishes. The creature must be able to multiply and must not be pregnant, and a
 * spell-effect packet is then broadcast at its position. Only OnCastStop changes anything:
 * OnCastStart is empty, OnCastStep returns false and OnCastCancel returns true. Cost and cast time
 * are fixed in the constructor, not read from the spell configuration.
 */
using dravolor.src.config.profile.language;
using dravolor.src.system.configuration;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spell
{
    public class Breed : SpellBase
    {
        public Breed() : base("breed")
        {
            Tier = 1;
            School = ESpellSchool.none.ToString();
            ManaCost = 12;
            CastTime = 8f;
            // School is "none", so the success sound resolves to
            // dravolor:sounds/effects/castcompletenone.ogg. Changing School also changes which
            // sound file must exist.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete" + School.ToLower() + ".ogg");
        }//Breed

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Placeholder
        }//OnCastStart

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }//OnCastStep

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0f)
        {

            // Only players can apply the effect; any other EntityAgent leaves the method with
            // nothing changed.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerEntity = (EntityPlayer)byEntity;
                //Reset cooldown of targeted entity under crosshair.
                if (entitySel != null)
                {
                    if (entitySel.Entity != null)
                    {
                        // The creature under the crosshair must have the multiply behaviour, since
                        // that is what carries the breeding state. Pregnant creatures are skipped,
                        // so an ongoing pregnancy is left alone.
                        if (entitySel.Entity.HasBehavior<EntityBehaviorMultiply>())
                        {
                            if (!entitySel.Entity.GetBehavior<EntityBehaviorMultiply>().IsPregnant)
                            {
                                ITreeAttribute tree = ((TreeAttribute)entitySel.Entity.WatchedAttributes).GetTreeAttribute("multiply");
                                // totalDaysCooldownUntil holds the in-game day total before which
                                // the creature cannot breed again. Setting it to 0 puts that point
                                // in the past, so the cooldown no longer blocks breeding.
                                tree.SetDouble("totalDaysCooldownUntil", 0f);

                                // The effect packet goes out only after a reset has been made,
                                // carrying the target's id and position. The value 6f and the
                                // School string are handed to the helper as they are.
                                RMHelpers.SendPacketSpellEffectEntityPos(playerEntity.World, entitySel.Entity.Pos, entitySel.Entity.EntityId, 6f, School);
                            }
                        }
                    }//entitySel.Entity null: false|true
                }//else entitySel null: false|true

                
            }//byentity is entityplayer: false|true
        }//OnCastStop

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }//OnCastCancel

    }//Breed

}//namespace
