/*
 * Builds a tier-one lightning attack of light essence, tuned by the LIGHTNINGTOUCH1 config entries
 * that the constructor copies in. The start and step hooks only keep the cast alive, and all the
 * gameplay happens in OnCastStop. For an EntityPlayer caster, OnCastStop traces an aimed point and
 * plays an impact sound, plus a completion sound on the server. It then applies the modified
 * damage in a 1.75 radius up to a configured number of targets, spawns particles, and finally
 * calls ConsumeManaForSpell. If the target trace fails, the player gets a failure message and none
 * of these later steps run.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using System;
using Vintagestory.API.Common.Entities;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using System.ComponentModel.Design;




namespace dravolor.src.system.spells.researched.tier1.general.variantstemporaltouch
{
    public class LightningTouch1 : SpellBase
    {
        /// <summary>
        /// All tuning values come from DravoLor.configSpell at construction time. Later
        /// config changes need a new instance before they take effect.
        /// </summary>
        public LightningTouch1()
        : base(ESpellNames.lightningtouch1.ToString())
        {
            //spell specifications
            Tier = 1;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString(); //used in vanillin overrides.
            Element = EnumMagicElement.lightning.ToString();
            ManaCost = DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_DAMAGE; //will act as a multiplier. manacost*multiplier = the actual damage.
            Range = DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_RANGE;
            MoveWhileCasting = true; //gets overriden in bool NeedsControl.
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacklightning.ToString();
            // This reads School, so it depends on School being set first. For "general" the path
            // ends in castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }



        /// <summary>
        /// This hook is empty, so nothing is spent or prepared at cast start, and a cast cancelled
        /// early leaves the caster untouched.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {  //when spell begins - after this exec step.

        }



        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        { //during spell, false means it will continue running and true means it stop, and onCastCancel is then called.

            return false;
        }



        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn,
        bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        { //when spell ends successfully.

            // Only players cast this spell. Any other EntityAgent skips the whole block, and no
            // mana is taken.
            if ((byEntity is EntityPlayer) == true)
            {
                EntityPlayer modEntity = (EntityPlayer)byEntity;
                Vec3d targetPos = RayTraceDestination(modEntity, Range);

                // This second, shorter trace places the particles two units closer than the hit
                // point; for example, Range 8 traces 6.
                Vec3d particlePos = RayTraceDestination(modEntity, Range - 2);

                // A null target stops the cast before sounds, damage and mana. The player is told,
                // and the cast costs nothing.
                if (targetPos == null) { PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid"); return; }

                IPlayer player;
                player = modEntity.World.PlayerByUid(modEntity.PlayerUID);

                // This impact sound is played with pitch randomizing turned off and the value 8 as
                // its range argument.
                modEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), modEntity, player, false, 8);
                
                // The completion sound is limited to the server side.
                if (modEntity.World.Side.IsServer()) modEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, modEntity.Pos.X, modEntity.Pos.Y, modEntity.Pos.Z, null, 1f, 16f, 0.5f);

                // The damage is taken from GetModifiedDamage using Id, not straight from the
                // Damage property.
                float actualdamage = base.GetModifiedDamage(modEntity, Id);
                
                // The radius is 1.75 around targetPos, the cap comes from
                // LIGHTNINGTOUCH1_BASE_MAXTARGETS, and Element is "lightning".
                DamageEntitiesWithArea(modEntity, targetPos, 1.75f, DravoLor.configSpell.LIGHTNINGTOUCH1_BASE_MAXTARGETS, actualdamage, Element);
                
                // The particles use the shortened point, the caster's local eye height and a
                // duration argument of 1.0.
                base.RunParticlesForSpellTypeGenericTimed(modEntity, particlePos.ToVec3f(), (float)modEntity.LocalEyePos.Y, 1.0f, Id, "");

                // Mana is consumed only after the damage and effects have gone out, and the scroll
                // flag is passed through unchanged.
                base.ConsumeManaForSpell(modEntity, Id, isspellscrollIn);
            }
        }



        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every cancellation is accepted, whatever the reason. No cleanup is needed because
            // nothing is charged before OnCastStop.
            return true;
        }


    }//end class


}
