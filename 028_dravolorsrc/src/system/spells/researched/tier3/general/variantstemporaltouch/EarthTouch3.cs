/*
 * Casts the earth variant of the tier-three touch spell. The constructor sets SpellBase fields
 * from enums and EARTHTOUCH3_ config keys, and the cast hooks share no state besides those fields.
 * OnCastStart is empty. OnCastStep traces up to Range on each call and draws an orange aim preview
 * at any point found. OnCastStop traces once more, deals earth damage to entities near that point,
 * plays the release and success sounds, bursts particles and finally charges mana.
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
    public class EarthTouch3 : SpellBase
    {
        /// <summary>
        /// ESpellNames.earthtouch3, as a string, names the spell; the fields below are set only
        /// after the base constructor returns.
        /// </summary>
        public EarthTouch3() : base(ESpellNames.earthtouch3.ToString()) 
        {
            //Define spell params.
            this.Tier = 3;
            // The essence stays "neutral" like the rust base, while the element below switches to
            // "earth".
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.general.ToString();
            // The element string also serves as the damage type handed to DamageEntitiesWithArea
            // in OnCastStop.
            this.Element = EnumMagicElement.earth.ToString();
            this.MoveWhileCasting = true;
            // The spell is marked not researchable by the spellforge; HasElementalVariants is left
            // unset here.
            this.ResearchableBySpellforge = false;

            //Load spell params from the config file.
            this.ManaCost = DravoLor.configSpell.EARTHTOUCH3_BASE_MANACOST;
			// Cast time, damage and range, like the mana cost above, come from EARTHTOUCH3_BASE_
			// config keys rather than constants.
			this.CastTime = DravoLor.configSpell.EARTHTOUCH3_BASE_CASTTIME;
			this.Damage = DravoLor.configSpell.EARTHTOUCH3_BASE_DAMAGE;
            // Both hooks trace with this Range, so the preview can never appear farther away than
            // the point that gets hit.
            this.Range = DravoLor.configSpell.EARTHTOUCH3_BASE_RANGE;
            // Only the effect name from EParticleSpellEffects is stored; this class itself never
            // reads RunParticlesCasting.
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralattackearth.ToString();
            // With the school "general" this resolves to a path ending
            // "/effects/castcomplete-general.ogg" in the mod's sounds folder.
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
            // Only player casters are handled; the pattern match gives the EntityPlayer used by
            // the trace and particle calls.
            if (byEntity is EntityPlayer byPlayer)
            {
				// When the trace is null, nothing is drawn this tick; otherwise it is called again
				// below to obtain the point.
				if(this.RayTraceDestination(byPlayer, this.Range) != null)
                {
                    Vec3d rayTraceDest = this.RayTraceDestination(byPlayer, this.Range);

                    // Red 240, green 105 and blue 15 at intensity 220, with spawn 15, colours 30
                    // and frames 10; OnCastStop repeats all of these for the impact.
                    int color_r = 240;
                    int color_g = 105;
                    int color_b = 15;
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
                        pMaxQuantitySpawn: 15, 
                        pQuantityColors: 30,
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
                        pMaxQuantitySpawn: 15, 
                        pQuantityColors: 30,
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

            // Always returns false, whether or not a point was found; drawing the preview is the
            // only effect.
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
            // Damage, sounds, particles and mana are all skipped for casters that are not players.
            if (byEntity is EntityPlayer byPlayer)
            {
                // The player is looked up only to pass as PlaySoundAt's dual-call player, so a
                // bounce sound raised on both sides is not doubled for the caster.
                IPlayer byIPlayer = byEntity.World.PlayerByUid(byPlayer.PlayerUID);

                //Event executed once per server/client, not per particle.
                byEntity.World.PlaySoundAt(
                        new AssetLocation(DravoLor.MODID + ":" + DravoLor.MOD_SOUNDS_FOLDER + "/energyball-bounce"), 
                        byEntity, 
                        byIPlayer, 
                        randomizePitch: false, 
                        range: 8f,
                        volume: 1f);

                // Damage is obtained at release from the player and the spell Id, so it reflects
                // the player at the end of the cast.
                float modifiedDamage = this.GetModifiedDamage(byPlayer, this.Id);
                string damageTypeString = this.Element;
                // The point is traced again instead of reusing the last preview point, so turning
                // mid-cast moves where the hit lands.
                Vec3d rayTraceDest = this.RayTraceDestination(byPlayer, this.Range);
                
                // Hits entities within radius 2.5 of the point, at most
                // EARTHTOUCH3_BASE_MAXTARGETS of them, passing "earth" as the type and 0 as the
                // last argument.
                this.DamageEntitiesWithArea(
                    byPlayer,
                    rayTraceDest, 
                    2.5f, 
                    DravoLor.configSpell.EARTHTOUCH3_BASE_MAXTARGETS, 
                    modifiedDamage, 
                    damageTypeString,
                    0f);

                // Only the client plays the success sound, at the caster's position and with no
                // dual-call player, so the server never emits it.
                if(byEntity.World.Side == EnumAppSide.Client)
                {
                    byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1.0F, GlobalConstants.DefaultSoundRange, 1.0F);
                }
                
                // Each impact burst spawns 100 particles and needs a point; the second differs by
                // offset -1, a sphere minimum of 1.5, a particle radius of 0.15 and gravity 0.05.
                if(rayTraceDest != null)
                {
                    int color_r = 240;
                    int color_g = 105;
                    int color_b = 15;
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
                        pMaxQuantitySpawn: 15, 
                        pQuantityColors: 30,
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
                        pMaxQuantitySpawn: 15, 
                        pQuantityColors: 30,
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
                
                // Mana is charged last on every player release, hit or miss, even when no point
                // was traced; isspellscrollIn is passed through unchanged.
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
            // Returns true for every cancel reason; nothing is charged before OnCastStop, so
            // cancelling needs no refund.
            return true;
        }
    }
}
