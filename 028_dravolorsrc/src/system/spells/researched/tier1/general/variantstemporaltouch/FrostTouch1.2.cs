/*
 * Builds a tier-one frost attack from the FROSTTOUCH1 config values, and all of its effect happens
 * when a player finishes the cast. OnCastStart does nothing and OnCastStep always returns false,
 * so the cast keeps running until it stops or is cancelled. OnCastStop traces a target point along
 * the caster's aim and plays sounds. It then passes the damage from GetModifiedDamage to
 * DamageEntitiesWithArea with radius 1.75 and a configured target cap. Particles spawn after that,
 * and ConsumeManaForSpell charges mana as the very last step. A caster that is not an EntityPlayer
 * gets no effect at all.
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
    public class FrostTouch1 : SpellBase
    {
        /// <summary>
        /// Every tuning value is read from DravoLor.configSpell when the spell is
        /// constructed, so config changes only apply to instances created afterwards.
        /// </summary>
        public FrostTouch1()
        : base(ESpellNames.frosttouch1.ToString())
        {
            //spell specifications
            Tier = 1;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString(); //used in vanillin overrides.
            Element = EnumMagicElement.frost.ToString();
            ManaCost = DravoLor.configSpell.FROSTTOUCH1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FROSTTOUCH1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.FROSTTOUCH1_BASE_DAMAGE; //will act as a multiplier. manacost*multiplier = the actual damage.
            Range = DravoLor.configSpell.FROSTTOUCH1_BASE_RANGE;
            MoveWhileCasting = true; //gets overriden in bool NeedsControl.
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackfrost.ToString();
            // This must stay after the School assignment because it reads School. With School
            // "general" it gives dravolor:sounds/effects/castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }



        /// <summary>
        /// Nothing is reserved or charged when the cast begins, so OnCastStop reads every input
        /// fresh from the caster at release.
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

            // A non-player caster drops through here with no sound, no damage and no mana cost.
            if ((byEntity is EntityPlayer) == true)
            {
                EntityPlayer modEntity = (EntityPlayer)byEntity;
                Vec3d targetPos = RayTraceDestination(modEntity, Range);

                // The particle point is traced two units shorter than the damage ray, so it sits
                // nearer the caster: Range 6 traces 4.
                Vec3d particlePos = RayTraceDestination(modEntity, Range - 2);

                // This check runs before any sound, damage or mana step, so an invalid target ends
                // the cast at no cost once the player has been told.
                if (targetPos == null) { PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid"); return; }

                IPlayer player;
                player = modEntity.World.PlayerByUid(modEntity.PlayerUID);

                // Nothing limits this impact sound to one side, unlike the completion sound below.
                modEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), modEntity, player, false, 8);
                
                // The completion sound plays only when this code runs on the server.
                if (modEntity.World.Side.IsServer()) modEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, modEntity.Pos.X, modEntity.Pos.Y, modEntity.Pos.Z, null, 1f, 16f, 0.5f);

                // The damage comes from GetModifiedDamage keyed by the spell Id, not from the
                // Damage field read directly.
                float actualdamage = base.GetModifiedDamage(modEntity, Id);
                
                // This passes a 1.75 radius around the traced point, a hit cap from
                // FROSTTOUCH1_BASE_MAXTARGETS, and Element, which is "frost".
                DamageEntitiesWithArea(modEntity, targetPos, 1.75f, DravoLor.configSpell.FROSTTOUCH1_BASE_MAXTARGETS, actualdamage, Element);
                
                base.RunParticlesForSpellTypeGenericTimed(modEntity, particlePos.ToVec3f(), (float)modEntity.LocalEyePos.Y, 1.0f, Id, "");

                // Mana is charged last, after damage and particles. isspellscrollIn is passed on
                // unchanged.
                base.ConsumeManaForSpell(modEntity, Id, isspellscrollIn);
            }
        }



        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Any cancel is allowed whatever the cancelReason. Nothing needs undoing, because no
            // cost is taken before OnCastStop.
            return true;
        }


    }//end class


}
