/*
 * Builds a tier-one nature attack of light essence, with every tuning value taken from the
 * NATURETOUCH1 config keys. OnCastStart is empty and OnCastStep always returns false, so the cast
 * runs until it ends. On completion by an EntityPlayer, a ray trace along the caster's aim gives
 * the hit point, and an impact sound plays, plus a completion sound on the server. Modified damage
 * then goes to DamageEntitiesWithArea with radius 1.75, and particles appear at a shorter traced
 * point. Mana is charged only at the end, and it is never charged when the trace returns null.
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
    public class NatureTouch1 : SpellBase
    {
        /// <summary>
        /// Values are taken from DravoLor.configSpell once, when this instance is built.
        /// </summary>
        public NatureTouch1()
        : base(ESpellNames.naturetouch1.ToString())
        {
            //spell specifications
            Tier = 1;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString(); //used in vanillin overrides.
            Element = EnumMagicElement.nature.ToString();
            ManaCost = DravoLor.configSpell.NATURETOUCH1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.NATURETOUCH1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.NATURETOUCH1_BASE_DAMAGE; //will act as a multiplier. manacost*multiplier = the actual damage.
            Range = DravoLor.configSpell.NATURETOUCH1_BASE_RANGE;
            MoveWhileCasting = true; //gets overriden in bool NeedsControl.
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglightattacknature.ToString();
            // This reads School, so its position after the School assignment matters. "general"
            // makes the file castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }



        /// <summary>
        /// No work is done at cast start, so OnCastStop rebuilds all its inputs from the caster's
        /// state at release.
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

            // Non-player casters get nothing: no damage, no particles and no mana cost.
            if ((byEntity is EntityPlayer) == true)
            {
                EntityPlayer modEntity = (EntityPlayer)byEntity;
                Vec3d targetPos = RayTraceDestination(modEntity, Range);

                // Particles are traced two units short of Range, so a Range of 5 places them at 3,
                // in front of the hit point.
                Vec3d particlePos = RayTraceDestination(modEntity, Range - 2);

                // This early return comes before every side effect, so a failed target costs the
                // player no mana.
                if (targetPos == null) { PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid"); return; }

                IPlayer player;
                player = modEntity.World.PlayerByUid(modEntity.PlayerUID);

                // The impact sound is not limited to one side, unlike the server-only completion
                // sound that follows.
                modEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), modEntity, player, false, 8);
                
                if (modEntity.World.Side.IsServer()) modEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, modEntity.Pos.X, modEntity.Pos.Y, modEntity.Pos.Z, null, 1f, 16f, 0.5f);

                // GetModifiedDamage takes the spell Id, so the Damage field is not used directly
                // here.
                float actualdamage = base.GetModifiedDamage(modEntity, Id);
                
                // The radius is 1.75 around targetPos, the hit cap comes from
                // NATURETOUCH1_BASE_MAXTARGETS, and Element is "nature".
                DamageEntitiesWithArea(modEntity, targetPos, 1.75f, DravoLor.configSpell.NATURETOUCH1_BASE_MAXTARGETS, actualdamage, Element);
                
                // The particles are placed at the shortened point and given the caster's local eye
                // height and a 1.0 duration.
                base.RunParticlesForSpellTypeGenericTimed(modEntity, particlePos.ToVec3f(), (float)modEntity.LocalEyePos.Y, 1.0f, Id, "");

                // ConsumeManaForSpell runs last, so it is reached only when the target was valid.
                base.ConsumeManaForSpell(modEntity, Id, isspellscrollIn);
            }
        }



        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancellation is always allowed, whatever cancelReason says. Nothing was spent before
            // OnCastStop, so there is nothing to undo.
            return true;
        }


    }//end class


}
