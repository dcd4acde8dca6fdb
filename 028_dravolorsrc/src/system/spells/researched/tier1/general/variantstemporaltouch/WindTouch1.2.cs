/*
 * Builds a tier-one wind attack of dark essence, configured once from the WINDTOUCH1 config
 * entries. The cast runs with no work in OnCastStart or OnCastStep, which always returns false,
 * and everything happens in OnCastStop. There, an EntityPlayer caster's aim is traced to a target
 * point, and a null point gives a failure message and an early return. Otherwise it plays sounds
 * and applies modified damage in a 1.75 radius, up to a configured number of targets. It then
 * spawns particles slightly short of the target and finally consumes mana.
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
    public class WindTouch1 : SpellBase
    {
        /// <summary>
        /// Reads all tuning from DravoLor.configSpell at construction, so it will not pick up
        /// later config edits.
        /// </summary>
        public WindTouch1()
        : base(ESpellNames.windtouch1.ToString())
        {
            //spell specifications
            Tier = 1;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.general.ToString(); //used in vanillin overrides.
            Element = EnumMagicElement.wind.ToString();
            ManaCost = DravoLor.configSpell.WINDTOUCH1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WINDTOUCH1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.WINDTOUCH1_BASE_DAMAGE; //will act as a multiplier. manacost*multiplier = the actual damage.
            Range = DravoLor.configSpell.WINDTOUCH1_BASE_RANGE;
            MoveWhileCasting = true; //gets overriden in bool NeedsControl.
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackwind.ToString();
            // This must follow the School assignment because it reads School. With "general" the
            // path is castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }



        /// <summary>
        /// The hook is empty, so nothing is taken from the caster until the cast completes.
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

            // Casters that are not EntityPlayer are ignored and pay no mana.
            if ((byEntity is EntityPlayer) == true)
            {
                EntityPlayer modEntity = (EntityPlayer)byEntity;
                Vec3d targetPos = RayTraceDestination(modEntity, Range);

                // The particles use a trace two units shorter, so a Range of 6 traces 4 and shows
                // the effect before the hit point.
                Vec3d particlePos = RayTraceDestination(modEntity, Range - 2);

                // This returns ahead of sound, damage and mana, so a missed target costs the
                // player nothing.
                if (targetPos == null) { PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid"); return; }

                IPlayer player;
                player = modEntity.World.PlayerByUid(modEntity.PlayerUID);

                // The impact sound is not limited by side, and its range argument is 8.
                modEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), modEntity, player, false, 8);
                
                // The completion sound is played only when running on the server.
                if (modEntity.World.Side.IsServer()) modEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, modEntity.Pos.X, modEntity.Pos.Y, modEntity.Pos.Z, null, 1f, 16f, 0.5f);

                // The damage comes from GetModifiedDamage keyed by Id, not from Damage read
                // directly.
                float actualdamage = base.GetModifiedDamage(modEntity, Id);
                
                // The radius is 1.75, the cap comes from WINDTOUCH1_BASE_MAXTARGETS, and Element
                // is "wind".
                DamageEntitiesWithArea(modEntity, targetPos, 1.75f, DravoLor.configSpell.WINDTOUCH1_BASE_MAXTARGETS, actualdamage, Element);
                
                base.RunParticlesForSpellTypeGenericTimed(modEntity, particlePos.ToVec3f(), (float)modEntity.LocalEyePos.Y, 1.0f, Id, "");

                // Mana is charged last, so it is spent only after the damage has been applied.
                base.ConsumeManaForSpell(modEntity, Id, isspellscrollIn);
            }
        }



        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancellation is always allowed, and it needs no cleanup because no cost is taken
            // earlier.
            return true;
        }


    }//end class


}
