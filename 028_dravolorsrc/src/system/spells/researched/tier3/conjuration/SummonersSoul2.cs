using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices.JavaScript;
using System.Xml.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.conjuration
{
    /// <summary>
    /// List of Required Spell Properties and Methods: <br/>
    /// - ESpellNames <br/>
    /// - ESpellSchool <br/>
    /// - ESpellTiers <br/>
    /// - Constructor() <br/>
    /// - OnCastStart() <br/>
    /// - OnCastStep() <br/>
    /// - OnCastStop() <br/>
    /// - OnCastCancel() <br/>
    /// </summary>
    public class SummonersSoul2 : SpellBase
    {
        //4+ attribute system constructor
        #region spell not required properties and methods
        public SummonersSoul2() : base(nameof(ESpellNames.summonerssoul2))
        {
            Tier = 3;
            EssenceType = nameof(ESpellEssenceType.neutral);
            School = nameof(ESpellSchool.conjuration);
            ManaCost = DravoLor.configSpell.SUMMONERSSOUL2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONERSSOUL2_BASE_CASTTIME;
            // This spell uses Stats in place of Damage; no damage value is set or handed to the
            // summoned object.
            Stats = DravoLor.configSpell.SUMMONERSSOUL2_BASE_STATS;
            // The same Range is used both for the casting preview and for the final placement.
            Range = DravoLor.configSpell.SUMMONERSSOUL2_BASE_RANGE;

            RunParticlesCasting = nameof(EParticleSpellEffects.castingneutralbuff);
            // The success sound follows the school name, shared with other conjuration spells.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
        }
        #endregion

        #region Core Spell Methods
        /// <summary>
        /// this method is called once when the player starts casting the spell. can use to initialize the spell casting visual circle.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling,
            bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
        }

        /// <summary>
        /// this method is called when the player is casting the spell.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
            bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            //check on client side
            if (byEntity is EntityPlayer playeriscastingthespell)
            {
                // The preview is drawn only while a destination lies within Range.
                if (RayTraceDestination(playeriscastingthespell, Range) != null)
                {
                    // The destination is traced a second time; it is the same call as the check
                    // above.
                    Vec3d selectedPos = RayTraceDestination(playeriscastingthespell, Range);

                    //call the casting visual effect methods
                    int red = 0;
                    // Green sphere for the preview, tinted through the second colour set.
                    int green = 150;
                    int blue = 0;
                    int alpha = 120;
                    //client
                    TrySpawnParticlesEntitySelectionSphere(playeriscastingthespell, 2, true, 50, selectedPos, red, green, blue, alpha, 155, 155, 185, 135, 0.25f); 
                }
            }

            //maintain casting time
            return false;
        }

        /// <summary>
        /// this method is called once when the player stop casting the spell (spell is finished).
        /// this is where the actual spell is performed.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
            bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0, bool applyAsInfiniteIn = false)
        {
            //server-side
            if (byEntity is EntityPlayer playershadcastedthespell)
            {
                // Here Range is used, as in the rune spell. With nothing in range the result is
                // the point Range ahead.
                Vec3d selectedPos = RayTraceDestination(playershadcastedthespell, Range);

                // The side is checked through byEntity, which is the same object as the pattern
                // variable above.
                if (byEntity.World.Side.IsServer())
                {
                    // The weather system is fetched but not used.
                    WeatherSystemServer weatherSystem = (playershadcastedthespell.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);


                    //portabke fire effect on explosion

                    SimpleParticleProperties explosionfireparticles = ExplosionParticles.ExplosionFireParticles;
                    // The explosion visuals match the rune spell's: radius 15 gives a scale of 5.
                    float explosionradius = 15;
                    float explosionradiusffect = explosionradius / 3f;

                    // The shared fire template is changed in place and spawned with the trail
                    // below.
                    explosionfireparticles.MinPos.Set(selectedPos.X, selectedPos.Y, selectedPos.Z);

                    explosionfireparticles.MinQuantity = 100 * explosionradiusffect;
                    // (int)(20 * 15^0.75) comes to about 152 extra particles.
                    explosionfireparticles.AddQuantity = (int)(20 * Math.Pow(explosionradius, 0.75));

                    // The shared trail template is overwritten each cast; every value is set here
                    // before the spawn.
                    AdvancedParticleProperties explosionfiretrailparticles = ExplosionParticles.ExplosionFireTrailCubicles;
                    explosionfiretrailparticles.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1f + explosionradiusffect * 0.05f),
                        NatFloat.createUniform(0.02f + explosionradiusffect, 0.2f + explosionradiusffect * 0.05f),
                        NatFloat.createUniform(0, 1f + explosionradiusffect * 0.05f)
                    };
                    explosionfiretrailparticles.basePos.Set(selectedPos.X, selectedPos.Y, selectedPos.Z);
                    // Each createUniform is a centre plus or minus a variance.
                    explosionfiretrailparticles.GravityEffect = NatFloat.createUniform(0.5f, 0);
                    explosionfiretrailparticles.LifeLength = NatFloat.createUniform(1.5f * explosionradiusffect, 0.5f);
                    // Gives 25 ± 10 trail particles.
                    explosionfiretrailparticles.Quantity = NatFloat.createUniform(5 * explosionradiusffect, 10);

                    // 5^0.75 is about 3.34, the scale for the size lines below.
                    float sizeffectexplosionfiretrail = (float)Math.Pow(explosionradiusffect, 0.75);
                    explosionfiretrailparticles.Size = NatFloat.createUniform(0.35f * sizeffectexplosionfiretrail, 0.12f * sizeffectexplosionfiretrail);
                    // This needs the template to hold a secondary particle at index 0.
                    explosionfiretrailparticles.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(explosionradiusffect, 0.15), 0.015f * sizeffectexplosionfiretrail);

                    // Spawned only on the server, so clients see it once.
                    playershadcastedthespell.World.SpawnParticles(explosionfireparticles);
                    playershadcastedthespell.World.SpawnParticles(explosionfiretrailparticles);
                }//end if on sever

                // Used as the dualCall player so the caster's client does not play these sounds
                // twice.
                IPlayer casterasiplayer = playershadcastedthespell.World.PlayerByUid(playershadcastedthespell.PlayerUID);

                //standard launch effects
                playershadcastedthespell.World.PlaySoundAt(new AssetLocation($"game:sounds/effect/smallexplosion"), playershadcastedthespell, casterasiplayer,
                    randomizePitch: false, range: 16, volume: 0.1f);
                playershadcastedthespell.World.PlaySoundAt(new AssetLocation($"game:sounds/block/heavymetal-hit"), playershadcastedthespell, casterasiplayer,
                    randomizePitch: false, range: 16, volume: 1f);

                if (playershadcastedthespell.World.Side.IsServer())
                {
                    // The success chime is played only by the server, so nearby players hear it
                    // just once.
                    playershadcastedthespell.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,
                        playershadcastedthespell.Pos.X, playershadcastedthespell.Pos.Y, playershadcastedthespell.Pos.Z,
                        null, 1.0f, 16, 0.5f);
                }//end if

                // The entity code is fixed; if the asset is missing, summonedObjectBroken is null
                // and the lines below throw.
                EntityProperties entityTypeBroken = playershadcastedthespell.World.GetEntityType(new AssetLocation($"dravolor:summonedobject-summonerssoul2-unstable"));
                EntitySpellSummonedObjectRM summonedObjectBroken = playershadcastedthespell.World.ClassRegistry.CreateEntity(entityTypeBroken) as EntitySpellSummonedObjectRM;

                summonedObjectBroken.Pos.SetPos(selectedPos);
                // Sets the server position equal to the current one so the entity does not slide
                // in from the origin.
                summonedObjectBroken.ServerPos.SetFrom(summonedObjectBroken.Pos);
                summonedObjectBroken.World = playershadcastedthespell.World;
                summonedObjectBroken.Pos.Yaw = playershadcastedthespell.Pos.Yaw;
                playershadcastedthespell.World.SpawnEntity(summonedObjectBroken);

                //animation
                playershadcastedthespell.StartAnimation("throw");

                // Mana is charged only after the object has spawned, and only on a completed cast.
                base.ConsumeManaForSpell(playershadcastedthespell, Id, isspellscrollIn);
            }//end if
        }

        /// <summary>
        /// this method is called when the player cancels the spell.
        /// this is where all spell effects should be removed/undone/stopped.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason,
            bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            // Cancelling is always allowed; no state has been set up before OnCastStop.
            return true;
        }
        #endregion

    }//end spell class
}//end namespace
