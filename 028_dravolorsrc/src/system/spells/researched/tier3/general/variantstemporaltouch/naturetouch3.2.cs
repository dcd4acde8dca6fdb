/*
 * Casts a short-range nature strike at the point the caster's view ray reaches. If the trace finds
 * nothing, the cast fails with a message and costs no mana. Otherwise a bounce sound plays on both
 * sides, and the server alone plays the school's cast-complete sound at the caster. Entities
 * within 1.75 of the point then take damage, up to a configured target count, using
 * GetModifiedDamage rather than the base value. Generic timed particles play at a second trace
 * shortened by 2, and mana is charged last.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch
{
    /// <summary>
    /// NatureTouch3 has no state of its own; the forge flag below keeps it from being researched
    /// there.
    /// </summary>
    public class NatureTouch3: SpellBase
    {
        public NatureTouch3() : base
        (
            Id: ESpellNames.naturetouch3.ToString()
        )
        {
            Tier=3;
            EssenceType=ESpellEssenceType.light.ToString();
            School=ESpellSchool.general.ToString();
            Element=EnumMagicElement.nature.ToString();
            
            ManaCost=DravoLor.configSpell.NATURETOUCH3_BASE_MANACOST;
            CastTime=DravoLor.configSpell.NATURETOUCH3_BASE_CASTTIME;
            Damage=DravoLor.configSpell.NATURETOUCH3_BASE_DAMAGE;
            Range=DravoLor.configSpell.NATURETOUCH3_BASE_RANGE;
            
            MoveWhileCasting=true;
            // Marks the spell as not researchable at the spellforge.
            ResearchableBySpellforge=false;
            
            RunParticlesCasting=EParticleSpellEffects.castinglightattacknature.ToString();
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
        /// Only EntityPlayer casters are handled; any other caster gets no effect and pays no cost.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn,float durationleftafterlogoutIn)
        {
            if(byEntity is EntityPlayer)
            {
                EntityPlayer player=(EntityPlayer)byEntity;
                Vec3d blockPos=RayTraceDestination(player,Range);
                // The particle anchor comes from a second trace with the range reduced by 2, while
                // damage uses the full-range point; only blockPos is checked for null.
                Vec3d blockPos2=RayTraceDestination(player,Range-2);
                
                if(blockPos==null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer,"-targetisinvalid");
                    return;
                }
                
                IPlayer byPlayer=null;
                    byPlayer=player.World.PlayerByUid(player.PlayerUID);
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"),player,byPlayer,false,8,1);
                
                // A null player and position-based playback make this server sound a world sound
                // at the caster's position, with range 16 and volume 0.5.
                if(player.World.Side.IsServer()) player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,player.Pos.X,player.Pos.Y,player.Pos.Z,null,1f,16,0.5f);
                
                // Damage is the caster-adjusted value for this spell id, passed to
                // DamageEntitiesWithArea with radius 1.75, the configured
                // NATURETOUCH3_BASE_MAXTARGETS and the nature element.
                float modifiedDamage=GetModifiedDamage(player,Id);
                DamageEntitiesWithArea(player,blockPos,1.75f,DravoLor.configSpell.NATURETOUCH3_BASE_MAXTARGETS,modifiedDamage,Element,0);

                // The shortened point is converted to Vec3f and paired with the caster's local eye
                // height for the timed particles.
                RunParticlesForSpellTypeGenericTimed(player,blockPos2.ToVec3f(),(float)player.LocalEyePos.Y,1,Id,"");
                
                // Mana is charged only after a valid target, as the final step.
                ConsumeManaForSpell(player,Id,isspellscrollIn);
            }
        }
        
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
