/*
 * Casts the frost variant of the tier-three touch spell. The constructor loads FROSTTOUCH3_ config
 * values and enum names into SpellBase fields, the only state the hooks share. OnCastStart does
 * nothing. OnCastStep traces up to Range and draws a pale blue preview at any point found.
 * OnCastStop traces again, deals frost damage around that point, plays the release and success
 * sounds, spawns impact particles and charges mana as the last step.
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
    public class FrostTouch3 : SpellBase
    {
        /// <summary>
        /// ESpellNames.frosttouch3 supplies the name; the fields below are set after the base
        /// constructor completes.
        /// </summary>
        public FrostTouch3() : base(ESpellNames.frosttouch3.ToString()) 
        {
            //Define spell params.
            this.Tier = 3;
            // The essence is "dark", shared with the arcane variant and stored as the lowercase
            // enum name.
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.general.ToString();
            // "frost" also becomes the damage type passed to DamageEntitiesWithArea when the cast
            // is released.
            this.Element = EnumMagicElement.frost.ToString();
            this.MoveWhileCasting = true;
            // Like the other variants, this spell is not researchable by the spellforge;
            // HasElementalVariants is set only on the rust base.
            this.ResearchableBySpellforge = false;

            //Load spell params from the config file.
            this.ManaCost = DravoLor.configSpell.FROSTTOUCH3_BASE_MANACOST;
			// Cast time, damage and range are read from FROSTTOUCH3_BASE_ keys, so this variant is
			// tuned in the config, not here.
			this.CastTime = DravoLor.configSpell.FROSTTOUCH3_BASE_CASTTIME;
			this.Damage = DravoLor.configSpell.FROSTTOUCH3_BASE_DAMAGE;
            // Both traces use this Range, so the preview and the release reach the same maximum
            // distance.
            this.Range = DravoLor.configSpell.FROSTTOUCH3_BASE_RANGE;
            // Only the effect name is stored; no method of this class reads RunParticlesCasting.
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkattackfrost.ToString();
            // With the school "general" the path ends "/effects/castcomplete-general.ogg" in the
            // mod's sounds folder, shared with the other touch spells.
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
            // Only players get a preview; the match gives the EntityPlayer needed by the trace and
            // particle calls.
            if (byEntity is EntityPlayer byPlayer)
            {
				// On a null trace nothing is drawn this tick; otherwise the trace is repeated on
				// the next line to read the point.
				if(this.RayTraceDestination(byPlayer, this.Range) != null)
                {
                    Vec3d rayTraceDest = this.RayTraceDestination(byPlayer, this.Range);

                    // Red 20, green 190 and blue 225 at intensity 220, with spawn 20, colours 45
                    // and frames 31; OnCastStop repeats every one, so change both together.
                    int color_r = 20;
                    int color_g = 190;
                    int color_b = 225;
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
                        pQuantityColors: 45,
                        pMaxQuantityFrames: 31,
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
                        pQuantityColors: 45,
                        pMaxQuantityFrames: 31,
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

            // Returns false whether or not a point was found; the preview is the only effect.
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
            // Casters that are not players skip the release entirely: no damage, sounds, particles
            // or mana charge.
            if (byEntity is EntityPlayer byPlayer)
            {
                // The player is used only as PlaySoundAt's dual-call player, so a bounce sound
                // raised on both client and server is heard once by the caster.
                IPlayer byIPlayer = byEntity.World.PlayerByUid(byPlayer.PlayerUID);

                //Event executed once per server/client, not per particle.
                byEntity.World.PlaySoundAt(
                        new AssetLocation(DravoLor.MODID + ":" + DravoLor.MOD_SOUNDS_FOLDER + "/energyball-bounce"), 
                        byEntity, 
                        byIPlayer, 
                        randomizePitch: false, 
                        range: 8f,
                        volume: 1f);

                // Damage is computed from the player and the spell Id when the cast ends; the
                // Damage field is not passed directly.
                float modifiedDamage = this.GetModifiedDamage(byPlayer, this.Id);
                string damageTypeString = this.Element;
                // The point is traced again rather than taken from the preview, so the hit lands
                // where the caster aims at release.
                Vec3d rayTraceDest = this.RayTraceDestination(byPlayer, this.Range);
                
                // Entities within radius 2.5 are hit, at most FROSTTOUCH3_BASE_MAXTARGETS of them,
                // with "frost" as the type and 0 as the final argument.
                this.DamageEntitiesWithArea(
                    byPlayer,
                    rayTraceDest, 
                    2.5f, 
                    DravoLor.configSpell.FROSTTOUCH3_BASE_MAXTARGETS, 
                    modifiedDamage, 
                    damageTypeString,
                    0f);

                // Only the client plays this sound, with no dual-call player, so the server
                // neither plays nor sends it.
                if(byEntity.World.Side == EnumAppSide.Client)
                {
                    byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1.0F, GlobalConstants.DefaultSoundRange, 1.0F);
                }
                
                // The two 100-particle bursts need a point; the first uses offset 10 and no
                // gravity, the second offset -1, a sphere minimum of 1.5, a particle radius of
                // 0.15 and gravity 0.05.
                if(rayTraceDest != null)
                {
                    int color_r = 20;
                    int color_g = 190;
                    int color_b = 225;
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
                        pQuantityColors: 45,
                        pMaxQuantityFrames: 31,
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
                        pQuantityColors: 45,
                        pMaxQuantityFrames: 31,
                        pResolution: 35,
                        pSphereMinRadius: 1.5f,
                        pSphereMaxRadius: 0.35f,
                        pSparkLength: 0.05f,
                        pParticleRadius: 0.15f,
                        pGravityStrength: 0.05f,
                        pSpeedStrengthIn: -1f
                    );
                }
                
                // Mana is charged last on every player release, hit or miss, even with no traced
                // point; isspellscrollIn passes through unchanged.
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
            // Returns true for every cancel reason; nothing is spent before OnCastStop, so a
            // cancelled cast needs no refund.
            return true;
        }
    }
}
