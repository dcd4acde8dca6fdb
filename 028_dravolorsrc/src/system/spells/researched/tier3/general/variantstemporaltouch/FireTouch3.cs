/*
 * Casts the fire variant of the tier-three touch spell. Its constructor copies FIRETOUCH3_ config
 * values and enum names into SpellBase fields, which are the only state the hooks share.
 * OnCastStart does nothing. OnCastStep traces from the player up to Range and, when a point is
 * found, draws a small orange preview there. OnCastStop traces again, deals fire damage to
 * entities around the point, plays sounds, spawns two impact bursts and charges mana at the very
 * end.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using SpellBase = dravolor.src.system.abstracts.SpellBase;

namespace dravolor.src.system.spells.researched.tier3.general.variantstemporaltouch
{
    public class FireTouch3 : SpellBase
    {
        /// <summary>
        /// The spell name is ESpellNames.firetouch3 as a string; each field below is assigned once
        /// the base constructor has run.
        /// </summary>
        public FireTouch3() : base(ESpellNames.firetouch3.ToString()) 
        {
            //Define spell params.
            this.Tier = 3;
            // Among the touch spells, only this one uses "light" essence, stored as the lowercase
            // enum name.
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.general.ToString();
            // "fire" is reused unchanged as the damage type string in OnCastStop's area damage
            // call.
            this.Element = EnumMagicElement.fire.ToString();
            this.MoveWhileCasting = true;
            // This is set to false in every variant; only the rust base sets HasElementalVariants.
            this.ResearchableBySpellforge = false;
            
            //Load spell params from the config file.
            this.ManaCost = DravoLor.configSpell.FIRETOUCH3_BASE_MANACOST;
			// Cast time, damage and range come from FIRETOUCH3_BASE_ keys, so this variant is
			// balanced in the config.
			this.CastTime = DravoLor.configSpell.FIRETOUCH3_BASE_CASTTIME;
			this.Damage = DravoLor.configSpell.FIRETOUCH3_BASE_DAMAGE;
            // The same Range bounds the preview trace and the release trace, so both stop at one
            // maximum distance.
            this.Range = DravoLor.configSpell.FIRETOUCH3_BASE_RANGE;
            // Only the effect name is kept; nothing in this class reads RunParticlesCasting.
            this.RunParticlesCasting = EParticleSpellEffects.castinglightattackfire.ToString();
            // With the school "general" this resolves to "/effects/castcomplete-general.ogg" under
            // the mod's sounds folder.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":" + DravoLor.MOD_SOUNDS_FOLDER + "/effects/castcomplete-" + this.School.ToLower() + ".ogg");
		}

        //=========================================================================
        public override void OnCastStart
        (
            ItemSlot itemslot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel, 
            bool firstEvent, 
            ref EnumHandHandling handling,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn
        )
        {
        }
        
        //=========================================================================
        public override bool OnCastStep
        (
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn
        )   
        {
            // Casters that are not players are ignored; the match yields the EntityPlayer that the
            // trace and particle helpers take.
            if (byEntity is EntityPlayer byPlayer)
            {
                // A null trace means no preview this tick; a non-null result is traced again on
                // the next line to get the point.
                if(this.RayTraceDestination(byPlayer, this.Range) != null)
                {
                    Vec3d rayTraceDest = this.RayTraceDestination(byPlayer, this.Range);

                    // Red 235, green 80 and blue 0 at intensity 220, with spawn 20, colours 60 and
                    // frames 20; OnCastStop restates all of these, so edit both to keep the
                    // preview and the impact alike.
                    int color_r = 235;
                    int color_g = 80;
                    int color_b = 0;
                    int color_intensity = 220;
		
                    //TEMPORALTOUCH PARTICLES STEP
                    this.TrySpawnParticlesEntitySelectionSphere
                    (
                        pplayerIn: byPlayer, 
                        pParticleCount: 1,
                        pBackwards: true,
                        pForwardOffset: 25f,
                        pCoords: rayTraceDest,
                        pColorR: color_r,
                        pColorG: color_g,
                        pColorB: color_b,
                        pColorIntensity: color_intensity,
                        pMaxQuantitySpawn: 20, 
                        pQuantityColors: 60,
                        pMaxQuantityFrames: 20,
                        pResolution: 35,
                        pSphereMinRadius: 0.25f,
                        pSphereMaxRadius: 0.14f,
                        pSparkLength: 0.12f,
                        pParticleRadius: 0.25f,
                        pGravityStrength: 0.05f,
                        pSpeedStrengthIn: -0.2f
                    );
                    
                    //TEMPORALTOUCH SKULK PARTICLES STEP
                    this.TrySpawnParticlesEntitySelectionSphere
                    (
                        pplayerIn: byPlayer, 
                        pParticleCount: 3,
                        pBackwards: false,
                        pForwardOffset: 0f,
                        pCoords: rayTraceDest,
                        pColorR: color_r,
                        pColorG: color_g,
                        pColorB: color_b,
                        pColorIntensity: color_intensity,
                        pMaxQuantitySpawn: 20, 
                        pQuantityColors: 60,
                        pMaxQuantityFrames: 20,
                        pResolution: 35,
                        pSphereMinRadius: 0.25f,
                        pSphereMaxRadius: 0.14f,
                        pSparkLength: 0.12f,
                        pParticleRadius: 0.25f,
                        pGravityStrength: 0.05f,
                        pSpeedStrengthIn: -0.2f
                    );
                }
            }

            // Returns false on every path; the preview particles are the only effect, whether or
            // not a point was found.
            return false;
        }

        //=========================================================================
        public override void OnCastStop
        (
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn,
            float durationleftafterlogoutIn,
            bool applyAsInfiniteIn = false
        )
        {
            // Everything in the release, mana included, happens only for player casters.
            if (byEntity is EntityPlayer byPlayer)
            {
                // The player is fetched only so the caster can be PlaySoundAt's dual-call player,
                // which stops the bounce sound from playing twice for them when both sides raise
                // it.
                IPlayer byIPlayer = byEntity.World.PlayerByUid(byPlayer.PlayerUID);

                //Event executed once per server/client, not per particle.
                byEntity.World.PlaySoundAt(
                        new AssetLocation(DravoLor.MODID + ":" + DravoLor.MOD_SOUNDS_FOLDER + "/energyball-bounce"), 
                        byEntity, 
                        byIPlayer, 
                        randomizePitch: false, 
                        range: 8f,
                        volume: 1f);

                // Damage is taken at release from the player and the spell Id; the Damage field is
                // not passed directly.
                float modifiedDamage = this.GetModifiedDamage(byPlayer, this.Id);
                string damageTypeString = this.Element;
                // A fresh trace is used, not the last preview point, so the hit follows the
                // caster's aim at the moment of release.
                Vec3d rayTraceDest = this.RayTraceDestination(byPlayer, this.Range);
                
                // Entities within 2.5 of the point are hit, no more than
                // FIRETOUCH3_BASE_MAXTARGETS of them, with "fire" as the type and 0 as the final
                // argument.
                this.DamageEntitiesWithArea(
                    byPlayer,
                    rayTraceDest, 
                    2.5f, 
                    DravoLor.configSpell.FIRETOUCH3_BASE_MAXTARGETS, 
                    modifiedDamage, 
                    damageTypeString,
                    0f);

                // The sound is client-only and has no dual-call player, so the server never plays
                // or relays it.
                if(byEntity.World.Side == EnumAppSide.Client)
                {
                    byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1.0F, GlobalConstants.DefaultSoundRange, 1.0F);
                }
                
                // Both impact bursts of 100 particles require a point; the first uses offset 10
                // and zero gravity, the second offset -1, a sphere minimum of 1.5 and gravity
                // 0.05.
                if(rayTraceDest != null)
                {
                    int color_r = 235;
                    int color_g = 80;
                    int color_b = 0;
                    int color_intensity = 220;

                    //TEMPORALTOUCH SKULK AMBIENT PARTICLES STEP
                    this.TrySpawnParticlesEntitySelectionSphere
                    (
                        pplayerIn: byPlayer, 
                        pParticleCount: 100,
                        pBackwards: true,
                        pForwardOffset: 10f,
                        pCoords: rayTraceDest,
                        pColorR: color_r,
                        pColorG: color_g,
                        pColorB: color_b,
                        pColorIntensity: color_intensity,
                        pMaxQuantitySpawn: 20, 
                        pQuantityColors: 60,
                        pMaxQuantityFrames: 20,
                        pResolution: 35,
                        pSphereMinRadius: 0.15f,
                        pSphereMaxRadius: 0.35f,
                        pSparkLength: 0.05f,
                        pParticleRadius: 0.2f,
                        pGravityStrength: 0f,
                        pSpeedStrengthIn: -1f
                    );

                    //TEMPORALTOUCH SKULK AMBIENT PARTICLES STEP
                    this.TrySpawnParticlesEntitySelectionSphere
                    (
                        pplayerIn: byPlayer, 
                        pParticleCount: 100,
                        pBackwards: true,
                        pForwardOffset: -1f,
                        pCoords: rayTraceDest,
                        pColorR: color_r,
                        pColorG: color_g,
                        pColorB: color_b,
                        pColorIntensity: color_intensity,
                        pMaxQuantitySpawn: 20, 
                        pQuantityColors: 60,
                        pMaxQuantityFrames: 20,
                        pResolution: 35,
                        pSphereMinRadius: 1.5f,
                        pSphereMaxRadius: 0.35f,
                        pSparkLength: 0.05f,
                        pParticleRadius: 0.15f,
                        pGravityStrength: 0.05f,
                        pSpeedStrengthIn: -1f
                    );
                }
                
                // Mana is charged last on every player release, even when no point was traced or
                // nothing was hit; isspellscrollIn is forwarded unchanged.
                this.ConsumeManaForSpell(byPlayer, this.Id, isspellscrollIn);
            }
        }

        //=========================================================================
        public override bool OnCastCancel
        (
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel,
            EnumItemUseCancelReason cancelReason,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn
        )
        {
            // Returns true for any cancel reason or hold time; because mana is spent only in
            // OnCastStop, a cancel leaves nothing to give back.
            return true;
        }
    }
}
