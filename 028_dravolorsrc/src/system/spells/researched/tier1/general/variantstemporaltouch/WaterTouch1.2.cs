/*
 * Builds a tier-one water attack of neutral essence, and its constructor copies the WATERTOUCH1
 * config values in. Only OnCastStop does any work, since the start hook is empty and the step hook
 * always returns false. For an EntityPlayer caster it traces an aimed point, and a null result
 * sends a failure message and ends the cast. On success it plays sounds and applies modified
 * damage through DamageEntitiesWithArea with radius 1.75 and a configured target cap. It then
 * spawns particles and, last of all, consumes mana.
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
    public class WaterTouch1 : SpellBase
    {
        /// <summary>
        /// Config values from DravoLor.configSpell are copied in here, so they are fixed for
        /// the life of this instance.
        /// </summary>
        public WaterTouch1()
        : base(ESpellNames.watertouch1.ToString())
        {
            //spell specifications
            Tier = 1;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString(); //used in vanillin overrides.
            Element = EnumMagicElement.water.ToString();
            ManaCost = DravoLor.configSpell.WATERTOUCH1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WATERTOUCH1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.WATERTOUCH1_BASE_DAMAGE; //will act as a multiplier. manacost*multiplier = the actual damage.
            Range = DravoLor.configSpell.WATERTOUCH1_BASE_RANGE;
            MoveWhileCasting = true; //gets overriden in bool NeedsControl.
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackwater.ToString();
            // This line depends on School already being set, because it builds the path from
            // School. "general" gives castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }



        /// <summary>
        /// Nothing is charged or prepared when the cast begins, so cancelling before the end costs
        /// nothing.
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

            // When the caster is not a player, OnCastStop does nothing at all.
            if ((byEntity is EntityPlayer) == true)
            {
                EntityPlayer modEntity = (EntityPlayer)byEntity;
                Vec3d targetPos = RayTraceDestination(modEntity, Range);

                // The particle ray is two units shorter than the damage ray, so Range 7 puts the
                // particles at 5.
                Vec3d particlePos = RayTraceDestination(modEntity, Range - 2);

                // This is tested before any sound, damage or mana step, so an invalid target
                // aborts the cast at no cost.
                if (targetPos == null) { PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid"); return; }

                IPlayer player;
                player = modEntity.World.PlayerByUid(modEntity.PlayerUID);

                // The impact sound plays at the caster wherever this runs, with pitch randomizing
                // off.
                modEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), modEntity, player, false, 8);
                
                // The completion sound plays at the caster's position on the server only.
                if (modEntity.World.Side.IsServer()) modEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, modEntity.Pos.X, modEntity.Pos.Y, modEntity.Pos.Z, null, 1f, 16f, 0.5f);

                // The damage comes from GetModifiedDamage with Id, not from the Damage property.
                float actualdamage = base.GetModifiedDamage(modEntity, Id);
                
                // This applies radius 1.75, a cap from WATERTOUCH1_BASE_MAXTARGETS and the "water"
                // element.
                DamageEntitiesWithArea(modEntity, targetPos, 1.75f, DravoLor.configSpell.WATERTOUCH1_BASE_MAXTARGETS, actualdamage, Element);
                
                base.RunParticlesForSpellTypeGenericTimed(modEntity, particlePos.ToVec3f(), (float)modEntity.LocalEyePos.Y, 1.0f, Id, "");

                // Mana is charged at the very end, after damage and particles, and the scroll flag
                // is passed through unchanged.
                base.ConsumeManaForSpell(modEntity, Id, isspellscrollIn);
            }
        }



        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Any cancel is accepted. With no cost taken earlier, the cast needs no cleanup.
            return true;
        }


    }//end class


}
