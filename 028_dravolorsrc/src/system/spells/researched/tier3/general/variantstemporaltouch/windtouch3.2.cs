/*
 * Casts a short-range wind strike at the point the caster's view ray reaches, using the same steps
 * as the nature and water touch variants. A trace that finds nothing sends a failure message and
 * ends the cast without cost. Otherwise the bounce sound plays on both sides and the school sound
 * plays on the server only. Damage from GetModifiedDamage hits up to the configured number of
 * entities within 1.75 of the point. Timed particles play at a trace shortened by 2, and mana is
 * consumed last.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch
{
    /// <summary>
    /// WindTouch3 keeps no state; it uses dark essence and the wind element, and has its own config
    /// keys.
    /// </summary>
    public class WindTouch3: SpellBase
    {
        public WindTouch3() : base
        (
            Id: ESpellNames.windtouch3.ToString()
        )
        {
            Tier=3;
            EssenceType=ESpellEssenceType.dark.ToString();
            School=ESpellSchool.general.ToString();
            Element=EnumMagicElement.wind.ToString();
            
            ManaCost=DravoLor.configSpell.WINDTOUCH3_BASE_MANACOST;
            CastTime=DravoLor.configSpell.WINDTOUCH3_BASE_CASTTIME;
            Damage=DravoLor.configSpell.WINDTOUCH3_BASE_DAMAGE;
            Range=DravoLor.configSpell.WINDTOUCH3_BASE_RANGE;
            
            MoveWhileCasting=true;
            // Not offered for spellforge research.
            ResearchableBySpellforge=false;
            
            RunParticlesCasting=EParticleSpellEffects.castingdarkattackwind.ToString();
            SoundAssetLocationSpellCastingSuccessful=new AssetLocation("dravolor:sounds/effects/castcomplete-"+School.ToLower()+".ogg");
        }

        //METHODS
        
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn)
        {
            
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn)
        {
            return false;
        }
    
        /// <summary>
        /// Only EntityPlayer casters are handled; anything else ends the cast with no effect or
        /// cost.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn,float durationleftafterlogoutIn)
        {
            if(byEntity is EntityPlayer)
            {
                EntityPlayer player=(EntityPlayer)byEntity;
                Vec3d blockPos=RayTraceDestination(player,Range);
                // The second trace, at Range - 2, only places the particles; damage and the null
                // check use the full-range point.
                Vec3d blockPos2=RayTraceDestination(player,Range-2);
                
                if(blockPos==null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer,"-targetisinvalid");
                    return;
                }
                
                IPlayer byPlayer=null;
                    byPlayer=player.World.PlayerByUid(player.PlayerUID);
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"),player,byPlayer,false,8,1);
                
                // Server-only world sound at the caster's position, range 16 and volume 0.5; the
                // bounce sound above is played on both sides.
                if(player.World.Side.IsServer()) player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,player.Pos.X,player.Pos.Y,player.Pos.Z,null,1f,16,0.5f);
                
                // The caster-adjusted damage hits up to WINDTOUCH3_BASE_MAXTARGETS entities within
                // 1.75 with the wind element.
                float modifiedDamage=GetModifiedDamage(player,Id);
                DamageEntitiesWithArea(player,blockPos,1.75f,DravoLor.configSpell.WINDTOUCH3_BASE_MAXTARGETS,modifiedDamage,Element,0);

                RunParticlesForSpellTypeGenericTimed(player,blockPos2.ToVec3f(),(float)player.LocalEyePos.Y,1,Id,"");
                
                // Mana is consumed only after the target check passes, as the final step.
                ConsumeManaForSpell(player,Id,isspellscrollIn);
            }
        }
        
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
