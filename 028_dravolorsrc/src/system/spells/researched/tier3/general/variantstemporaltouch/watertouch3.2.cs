/*
 * Casts a short-range water strike at the point the caster's view ray reaches, using the same
 * steps as the other tier-3 touch variants. If the trace finds nothing, the cast fails with a
 * message before any cost. Otherwise the bounce sound plays on both sides and the school
 * cast-complete sound plays only on the server. Damage from GetModifiedDamage hits up to the
 * configured number of entities within 1.75 of the point. Timed particles play at a trace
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
    /// WaterTouch3 keeps no state; it differs from the other touch variants only in id, element,
    /// neutral essence, casting particles and config keys.
    /// </summary>
    public class WaterTouch3: SpellBase
    {
        public WaterTouch3() : base
        (
            Id: ESpellNames.watertouch3.ToString()
        )
        {
            Tier=3;
            EssenceType=ESpellEssenceType.neutral.ToString();
            School=ESpellSchool.general.ToString();
            Element=EnumMagicElement.water.ToString();
            
            ManaCost=DravoLor.configSpell.WATERTOUCH3_BASE_MANACOST;
            CastTime=DravoLor.configSpell.WATERTOUCH3_BASE_CASTTIME;
            Damage=DravoLor.configSpell.WATERTOUCH3_BASE_DAMAGE;
            Range=DravoLor.configSpell.WATERTOUCH3_BASE_RANGE;
            
            MoveWhileCasting=true;
            // Excluded from spellforge research, like the other touch variants.
            ResearchableBySpellforge=false;
            
            RunParticlesCasting=EParticleSpellEffects.castingneutralattackwater.ToString();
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
        /// Only EntityPlayer casters take effect; any other caster pays nothing.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn,float durationleftafterlogoutIn)
        {
            if(byEntity is EntityPlayer)
            {
                EntityPlayer player=(EntityPlayer)byEntity;
                Vec3d blockPos=RayTraceDestination(player,Range);
                // Particles use a trace at Range - 2 and damage uses the full Range, while only
                // the full-range result is null-checked.
                Vec3d blockPos2=RayTraceDestination(player,Range-2);
                
                if(blockPos==null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer,"-targetisinvalid");
                    return;
                }
                
                IPlayer byPlayer=null;
                    byPlayer=player.World.PlayerByUid(player.PlayerUID);
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"),player,byPlayer,false,8,1);
                
                // The server plays the cast-complete sound at the caster's coordinates with no
                // player argument, at range 16 and volume 0.5.
                if(player.World.Side.IsServer()) player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,player.Pos.X,player.Pos.Y,player.Pos.Z,null,1f,16,0.5f);
                
                // The caster-adjusted damage for this id hits up to WATERTOUCH3_BASE_MAXTARGETS
                // entities in a 1.75 radius with the water element.
                float modifiedDamage=GetModifiedDamage(player,Id);
                DamageEntitiesWithArea(player,blockPos,1.75f,DravoLor.configSpell.WATERTOUCH3_BASE_MAXTARGETS,modifiedDamage,Element,0);
                
                // Particles for this spell id play at the shortened point, with the caster's local
                // eye height passed in.
                RunParticlesForSpellTypeGenericTimed(player,blockPos2.ToVec3f(),(float)player.LocalEyePos.Y,1,Id,"");

                // Charging mana last means a failed target check never costs mana.
                ConsumeManaForSpell(player,Id,isspellscrollIn);
            }
        }
        
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason,bool isspellscrollIn,bool inprismofmagnificationIn,bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
