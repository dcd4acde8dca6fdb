/*
 * Casts the base rust-element touch spell. The constructor fills SpellBase fields from enums and
 * DravoLor.configSpell, and the hooks keep no state between calls. OnCastStart does nothing.
 * OnCastStep traces from the player up to Range and, at any point found, draws two small particle
 * spheres as an aim preview. OnCastStop traces again, damages entities near that point, plays
 * sounds, bursts particles and charges mana last.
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

namespace dravolor.src.system.spells.researched.tier3.general
{
    public class TemporalTouch3 : SpellBase
    {
        /// <summary>
        /// Every field below is assigned after the base constructor runs, with the name taken from
        /// ESpellNames.temporaltouch3.
        /// </summary>
        public TemporalTouch3() : base(ESpellNames.temporaltouch3.ToString()) 
        {
            //Define spell params.
            this.Tier = 3;
            // Essence and school are stored as lowercase enum names, "neutral" and "general", so
            // code comparing them must use that spelling.
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.general.ToString();
            // Element doubles as the damage type: OnCastStop hands this string, "rust", unchanged
            // to DamageEntitiesWithArea.
            this.Element = EnumMagicElement.rust.ToString();
            this.MoveWhileCasting = true;
            // Only this base spell sets HasElementalVariants; the arcane, earth, fire and frost
            // touch spells instead set ResearchableBySpellforge to false.
            this.HasElementalVariants = true;

            //Load spell params from the config file.
            this.ManaCost = DravoLor.configSpell.TEMPORALTOUCH3_BASE_MANACOST;
			// Cost, cast time, damage and range come from config keys prefixed
			// TEMPORALTOUCH3_BASE_, so balance changes belong in the config, not here.
			this.CastTime = DravoLor.configSpell.TEMPORALTOUCH3_BASE_CASTTIME;
			this.Damage = DravoLor.configSpell.TEMPORALTOUCH3_BASE_DAMAGE;
            // Range limits the trace in both OnCastStep and OnCastStop, so the preview and the
            // damaged point share one maximum reach.
            this.Range = DravoLor.configSpell.TEMPORALTOUCH3_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
            // With School "general" the path ends in "/effects/castcomplete-general.ogg" under the
            // mod's sound folder, so each school needs its own sound file.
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
            // Casters that are not players get no preview; the match also yields the EntityPlayer
            // that the trace and particle calls need.
            if (byEntity is EntityPlayer byPlayer)
            {
                // Nothing is drawn on a tick where the trace returns null; otherwise the next line
                // traces again to take the point.
                if(this.RayTraceDestination(byPlayer, this.Range) != null)
                {
                    Vec3d rayTraceDest = this.RayTraceDestination(byPlayer, this.Range);

                    // Red 85, green 50 and blue 22 at intensity 220; OnCastStop declares the same
                    // values separately, so recolouring means editing both places.
                    int color_r = 85;
                    int color_g = 50;
                    int color_b = 22;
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
                        pQuantityColors: 20,
                        pMaxQuantityFrames: 10,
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
                        pQuantityColors: 20,
                        pMaxQuantityFrames: 10,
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

            // Returns false on every path, whether or not a point was found, so drawing the
            // preview is the method's only effect.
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
            // Casters that are not players skip the whole release, damage and mana included.
            if (byEntity is EntityPlayer byPlayer)
            {
                // The IPlayer serves only as the dual-call player for PlaySoundAt, so a bounce
                // sound triggered on both client and server plays once for the caster.
                IPlayer byIPlayer = byEntity.World.PlayerByUid(byPlayer.PlayerUID);

                //Event executed once per server/client, not per particle.
                byEntity.World.PlaySoundAt(
                        new AssetLocation(DravoLor.MODID + ":" + DravoLor.MOD_SOUNDS_FOLDER + "/energyball-bounce"), 
                        byEntity, 
                        byIPlayer, 
                        randomizePitch: false, 
                        range: 8f,
                        volume: 1f);

                // Damage is computed at release from the player and the spell Id; it is not taken
                // from the Damage field here.
                float modifiedDamage = this.GetModifiedDamage(byPlayer, this.Id);
                string damageTypeString = this.Element;
                // The point is traced anew rather than reused from OnCastStep, so a caster who
                // turned mid-cast hits where they aim now.
                Vec3d rayTraceDest = this.RayTraceDestination(byPlayer, this.Range);
                
                // Entities within radius 2.5 of the point are hit, at most
                // TEMPORALTOUCH3_BASE_MAXTARGETS of them; the final argument is passed as 0.
                this.DamageEntitiesWithArea(
                    byPlayer,
                    rayTraceDest, 
                    2.5f, 
                    DravoLor.configSpell.TEMPORALTOUCH3_BASE_MAXTARGETS, 
                    modifiedDamage, 
                    damageTypeString,
                    0f);

                // The success sound plays only on the client side and with no dual-call player, so
                // the server neither plays nor sends it.
                if(byEntity.World.Side == EnumAppSide.Client)
                {
                    byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1.0F, GlobalConstants.DefaultSoundRange, 1.0F);
                }
                
                // Both 100-particle bursts need a traced point; the second differs by offset -1, a
                // minimum sphere radius of 1.5, a particle radius of 0.15 and gravity 0.05.
                if(rayTraceDest != null)
                {
                    int color_r = 85;
                    int color_g = 50;
                    int color_b = 22;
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
                        pQuantityColors: 20,
                        pMaxQuantityFrames: 10,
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
                        pQuantityColors: 20,
                        pMaxQuantityFrames: 10,
                        pResolution: 35,
                        pSphereMinRadius: 1.5f,
                        pSphereMaxRadius: 0.35f,
                        pSparkLength: 0.05f,
                        pParticleRadius: 0.15f,
                        pGravityStrength: 0.05f,
                        pSpeedStrengthIn: -1f
                    );
                }
                
                // Mana is charged last on every player release, whether or not a point was found
                // or anything was hit; isspellscrollIn is passed through unchanged.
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
            // Returns true for any cancel reason or hold time; no mana is charged before
            // OnCastStop, so a cancel has nothing to refund.
            return true;
        }
    }
}
