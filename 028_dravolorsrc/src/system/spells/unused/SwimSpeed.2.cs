/*
 * Defines a tier 1 swim-speed buff spell whose effect is applied when casting stops. For players
 * only, OnCastStop reads the modified duration and stats through SpellBase. On the server it
 * clears the instance's dic, passes the duration and a new StatusEffects object to
 * ApplyChangesTypeBuff, and plays the success sound. Mana is then consumed on whichever side runs
 * the stop.
 */
using System;

namespace dravolor.src.system.spells.unused
{
    using dravolor.src.system.enums.spells;
    using dravolor.src.system.interfaces;
    using Vintagestory.API.Common;
    using Vintagestory.API.Common.Entities;


    public class SwimSpeed : SpellBase
    {
       
        public SwimSpeed() : base("swimspeed")
        {
            Tier = 1;
            School = ESpellSchool.none.ToString();
            ManaCost = 46;
            CastTime = 15.0f;
            Duration = 120.0f;
            // The sound path is built from the lowercased school, so with school none it points to
            // castcompletenone.ogg. School must be assigned before this line for the path to match
            // it.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
            
        }
        
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
 
            // Every cast step returns false; the buff itself is applied only in OnCastStop.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Non-player casters get no buff and spend no mana here.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;
                dravolor.src.system.effects.StatusEffects statuseffectsspell = new dravolor.src.system.effects.StatusEffects();
                float vi1_timeduration = base.GetModifiedDuration(entityPlayer, Id);
                float vi1_swimspeedmultiplier = base.GetModifiedStats(entityPlayer, Id);
                //server only running once
                if (entityPlayer.World.Side == EnumAppSide.Server)
                {
                    // dic belongs to the spell instance, so it is cleared to keep entries from an
                    // earlier cast from being passed on with this one.
                    this.dic.Clear();
                    base.ApplyChangesTypeBuff(vi1_timeduration, statuseffectsspell, this.dic, entityPlayer, isspellscrollIn);

                    entityPlayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, entityPlayer.Pos.X, entityPlayer.Pos.Y, entityPlayer.Pos.Z, null, 1f, 16f, 1f);
                }

                // This call sits outside the server check, so it runs on every side that calls
                // OnCastStop, not only the server.
                base.ConsumeManaForSpell(entityPlayer, Id, isspellscrollIn);



            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancellation is always accepted.
            return true;
        }
    }

}
