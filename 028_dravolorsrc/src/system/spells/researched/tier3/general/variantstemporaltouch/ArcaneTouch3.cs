/*
 * Casts the arcane variant of the tier-three touch spell and is built the same way as the rust
 * base. The constructor fills SpellBase fields from enums and ARCANETOUCH3_ config keys, and the
 * hooks keep no state between calls. OnCastStart is empty. OnCastStep traces up to Range and draws
 * a purple aim preview wherever a point is found. OnCastStop traces again, hits entities near the
 * point with arcane damage, plays sounds, bursts particles and charges mana as its final step.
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
    public class ArcaneTouch3 : SpellBase
    {
        /// <summary>
        /// The base constructor receives the string form of ESpellNames.arcanetouch3; all fields
        /// below are assigned after it returns.
        /// </summary>
        public ArcaneTouch3() : base(ESpellNames.arcanetouch3.ToString()) 
        {
            //Define spell params.
            this.Tier = 3;
            // Unlike the neutral rust base, this variant's essence is "dark", the lowercase enum
            // name, alongside the school "general".
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.general.ToString();
            // "arcane" is both the element and, in OnCastStop, the damage type string given to
            // DamageEntitiesWithArea.
            this.Element = EnumMagicElement.arcane.ToString();
            this.MoveWhileCasting = true;
            // The variants set ResearchableBySpellforge to false and leave HasElementalVariants
            // unset; only the rust base spell sets it.
            this.ResearchableBySpellforge = false;

            //Load spell params from the config file.
            this.ManaCost = DravoLor.configSpell.ARCANETOUCH3_BASE_MANACOST;
			// These values are read from ARCANETOUCH3_BASE_ keys, so tuning this variant means
			// editing the config, not this constructor.
			this.CastTime = DravoLor.configSpell.ARCANETOUCH3_BASE_CASTTIME;
			this.Damage = DravoLor.configSpell.ARCANETOUCH3_BASE_DAMAGE;
            // Range bounds the trace in both OnCastStep and OnCastStop, so the preview and the
            // impact share one reach.
            this.Range = DravoLor.configSpell.ARCANETOUCH3_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkattackarcane.ToString();
            // The school "general" yields a path ending "/effects/castcomplete-general.ogg", the
            // same file the other general-school touch spells use.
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
            // Only player casters get a preview; the pattern match supplies the EntityPlayer that
            // the trace and particle calls take.
            if (byEntity is EntityPlayer byPlayer)
            {
                // A null trace skips drawing for this tick; a non-null one is traced a second time
                // on the next line to get the point.
                if(this.RayTraceDestination(byPlayer, this.Range) != null)
                {
                    Vec3d rayTraceDest = this.RayTraceDestination(byPlayer, this.Range);

                    // Red 135, green 20 and blue 215 at intensity 220; these values, and the
                    // spawn, colour and frame counts of 45, 30 and 40, are repeated in OnCastStop
                    // and must change together.
                    int color_r = 135;
                    int color_g = 20;
                    int color_b = 215;
                    int color_intensity = 220;
		
                    //ARCANETOUCH PARTICLES STEP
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
                        pMaxQuantitySpawn: 45, 
                        pQuantityColors: 30,
                        pMaxQuantityFrames: 40,
                        pResolution: 35,
                        pSphereMinRadius: 0.25f,
                        pSphereMaxRadius: 0.14f,
                        pSparkLength: 0.12f,
                        pParticleRadius: 0.25f,
                        pGravityStrength: 0.05f,
                        pSpeedStrengthIn: -0.2f
                    );
                    
                    //ARCANETOUCH SKULK PARTICLES STEP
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
                        pMaxQuantitySpawn: 45, 
                        pQuantityColors: 30,
                        pMaxQuantityFrames: 40,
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

            // False is returned on every path, whether or not a point was found; the spawned
            // preview is the only effect.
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
            // A caster that is not a player skips everything below, damage and mana alike.
            if (byEntity is EntityPlayer byPlayer)
            {
                // This lookup exists only to pass the caster as the dual-call player to
                // PlaySoundAt, so a bounce sound triggered on client and server plays once for
                // them.
                IPlayer byIPlayer = byEntity.World.PlayerByUid(byPlayer.PlayerUID);

                //Event executed once per server/client, not per particle.
                byEntity.World.PlaySoundAt(
                        new AssetLocation(DravoLor.MODID + ":" + DravoLor.MOD_SOUNDS_FOLDER + "/energyball-bounce"), 
                        byEntity, 
                        byIPlayer, 
                        randomizePitch: false, 
                        range: 8f,
                        volume: 1f);

                // Damage is computed at release from the player and the spell Id; the Damage field
                // is not read directly in this method.
                float modifiedDamage = this.GetModifiedDamage(byPlayer, this.Id);
                string damageTypeString = this.Element;
                // The point is traced again rather than reused from the preview, so the hit
                // follows the caster's aim at release, not at the last tick drawn.
                Vec3d rayTraceDest = this.RayTraceDestination(byPlayer, this.Range);
                
                // Hits entities within 2.5 of the point, capped by ARCANETOUCH3_BASE_MAXTARGETS,
                // with 0 passed as the last argument.
                this.DamageEntitiesWithArea(
                    byPlayer,
                    rayTraceDest, 
                    2.5f, 
                    DravoLor.configSpell.ARCANETOUCH3_BASE_MAXTARGETS, 
                    modifiedDamage, 
                    damageTypeString,
                    0f);

                // The sound is client-only and has no dual-call player, so the server never plays
                // or sends it.
                if(byEntity.World.Side == EnumAppSide.Client)
                {
                    byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1.0F, GlobalConstants.DefaultSoundRange, 1.0F);
                }
                
                // The two 100-particle bursts run only when a point was traced; the first uses
                // offset 10 and zero gravity, the second offset -1, a minimum sphere radius of 1.5
                // and gravity 0.05.
                if(rayTraceDest != null)
                {
                    int color_r = 135;
                    int color_g = 20;
                    int color_b = 215;
                    int color_intensity = 220;

                    //ARCANETOUCH SKULK AMBIENT PARTICLES STEP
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
                        pMaxQuantitySpawn: 45, 
                        pQuantityColors: 30,
                        pMaxQuantityFrames: 40,
                        pResolution: 35,
                        pSphereMinRadius: 0.15f,
                        pSphereMaxRadius: 0.35f,
                        pSparkLength: 0.05f,
                        pParticleRadius: 0.2f,
                        pGravityStrength: 0f,
                        pSpeedStrengthIn: -1f
                    );

                    //ARCANETOUCH SKULK AMBIENT PARTICLES STEP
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
                        pMaxQuantitySpawn: 45, 
                        pQuantityColors: 30,
                        pMaxQuantityFrames: 40,
                        pResolution: 35,
                        pSphereMinRadius: 1.5f,
                        pSphereMaxRadius: 0.35f,
                        pSparkLength: 0.05f,
                        pParticleRadius: 0.15f,
                        pGravityStrength: 0.05f,
                        pSpeedStrengthIn: -1f
                    );
                }
                
                // Mana is charged last on every player release, even if no point was found or
                // nothing was in range; isspellscrollIn is forwarded unchanged.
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
            // Returns true for any reason or hold time; because mana is only charged in
            // OnCastStop, a cancelled cast owes nothing back.
            return true;
        }
    }
}
