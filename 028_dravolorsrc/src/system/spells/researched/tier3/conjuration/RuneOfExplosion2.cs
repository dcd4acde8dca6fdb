/*
 * Defines a tier-3 conjuration spell that marks a ray-traced point while it charges and, when
 * cast, puts a summoned object there. The constructor takes cost, cast time, damage and range from
 * the spell config. Each OnCastStep draws two particle spheres at the point found by tracing along
 * the caster's view up to Range. OnCastStop traces that point again and does the real work: on the
 * server it spawns a fire burst there, then it plays sounds and spawns the object with the
 * caster's modified damage, and finally charges mana. OnCastStart and OnCastCancel do nothing.
 */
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
    public class RuneOfExplosion2 : SpellBase
    {
        //default constructor/4+ stat system constructor
        #region spell not required properties and methods
        public RuneOfExplosion2() : base(nameof(ESpellNames.runeofexplosion2))
        {
            // Tier, essence and school are fixed here; the tunable numbers below come from the
            // config, so balancing happens there.
            Tier = 3;
            EssenceType = nameof(ESpellEssenceType.neutral);
            School = nameof(ESpellSchool.conjuration);
            ManaCost = DravoLor.configSpell.RUNEOFEXPLOSION2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RUNEOFEXPLOSION2_BASE_CASTTIME;
            Damage = DravoLor.configSpell.RUNEOFEXPLOSION2_BASE_DAMAGE;
            Range = DravoLor.configSpell.RUNEOFEXPLOSION2_BASE_RANGE;
            // Lets the caster keep walking during the cast, which matters because the aim point is
            // re-traced on every step.
            MoveWhileCasting = true;

            RunParticlesCasting = nameof(EParticleSpellEffects.castingneutralbuff);
            // The sound path is built from School, so "conjuration" gives
            // castcomplete-conjuration.ogg; renaming the school changes which file is loaded.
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
                // The sphere is only drawn when the trace gives a point, so an empty trace just
                // skips the visual for that step.
                if (RayTraceDestination(playeriscastingthespell, Range) != null)
                {
                    Vec3d selectedPos = RayTraceDestination(playeriscastingthespell, Range);

                    //call the casting visual effect methods
                    int red = 90;
                    // The RGBA values for the first sphere give a translucent brown (90, 55, 30,
                    // alpha 120).
                    int green = 55;
                    int blue = 30;
                    int alpha = 120;
                    //client
                    TrySpawnParticlesEntitySelectionSphere(playeriscastingthespell, 1, true, 50, selectedPos, red, green, blue, alpha, 20, 20, 20, 135, 0.25f);
                    // Draws a second sphere at the same point, with its colour arguments given as
                    // literals instead of the named values above.
                    TrySpawnParticlesEntitySelectionSphere(playeriscastingthespell, 1, true, 50, selectedPos, 210, 210, 000, 20, 20, 20, 100, 135, 0.25f);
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
                // The target is traced with Range, the same reach used while casting.
                Vec3d selectedPos = RayTraceDestination(playershadcastedthespell, Range);

                // The fire burst is spawned only on the server, while the sound calls after this
                // block run on whichever side calls OnCastStop.
                if (playershadcastedthespell.World.Side.IsServer())
                {
                    WeatherSystemServer weatherSystem = (playershadcastedthespell.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);

                    //portabke fire effect on explosion

                    SimpleParticleProperties explosionfireparticles = ExplosionParticles.ExplosionFireParticles;
                    // The radius is used only to scale the particles; nothing in this method
                    // damages blocks or entities.
                    float explosionradius = 15;
                    // With a radius of 15 this gives 5, the factor used in the scaling below.
                    float explosionradiusffect = explosionradius / 3f;

                    // Moves the burst origin to the traced point instead of the template's default
                    // position.
                    explosionfireparticles.MinPos.Set(selectedPos.X, selectedPos.Y, selectedPos.Z);

                    // 100 × 5 gives a base of 500 fire particles.
                    explosionfireparticles.MinQuantity = 100 * explosionradiusffect;
                    // 20 × 15^0.75 ≈ 20 × 7.62 = 152.4, which is cut to 152 extra particles.
                    explosionfireparticles.AddQuantity = (int)(20 * Math.Pow(explosionradius, 0.75));

                    // The fire trail template is shared as well and gets overwritten here.
                    AdvancedParticleProperties explosionfiretrailparticles = ExplosionParticles.ExplosionFireTrailCubicles;
                    // With factor 5 the horizontal speeds are uniform(0, 1.25) and the vertical
                    // one is uniform(5.02, 0.45), so the trail mostly rises.
                    explosionfiretrailparticles.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1f + explosionradiusffect * 0.05f),
                        NatFloat.createUniform(0.02f + explosionradiusffect, 0.2f + explosionradiusffect * 0.05f),
                        NatFloat.createUniform(0, 1f + explosionradiusffect * 0.05f)
                    };
                    // The trail starts from the same traced point as the fire burst.
                    explosionfiretrailparticles.basePos.Set(selectedPos.X, selectedPos.Y, selectedPos.Z);
                    explosionfiretrailparticles.GravityEffect = NatFloat.createUniform(0.5f, 0);
                    // 1.5 × 5 gives trail particles a life of about 7.5 with a spread of 0.5.
                    explosionfiretrailparticles.LifeLength = NatFloat.createUniform(1.5f * explosionradiusffect, 0.5f);
                    // About 25 trail particles, with a spread of 10.
                    explosionfiretrailparticles.Quantity = NatFloat.createUniform(5 * explosionradiusffect, 10);

                    // 5^0.75 ≈ 3.34, which sets the trail size to about uniform(1.17, 0.40).
                    float sizeffectexplosionfiretrail = (float)Math.Pow(explosionradiusffect, 0.75);
                    explosionfiretrailparticles.Size = NatFloat.createUniform(0.35f * sizeffectexplosionfiretrail, 0.12f * sizeffectexplosionfiretrail);
                    // 0.15 × 5^0.15 ≈ 0.19 with spread 0.015 × 3.34 ≈ 0.05 for the first secondary
                    // particle type.
                    explosionfiretrailparticles.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow(explosionradiusffect, 0.15), 0.015f * sizeffectexplosionfiretrail);

                    playershadcastedthespell.World.SpawnParticles(explosionfireparticles);
                    playershadcastedthespell.World.SpawnParticles(explosionfiretrailparticles);
                }//end if on sever

                // Looks up the caster as an IPlayer so the two sound calls below can be tied to
                // that player.
                IPlayer casterasiplayer = playershadcastedthespell.World.PlayerByUid(playershadcastedthespell.PlayerUID);

                //standard launch effects
                playershadcastedthespell.World.PlaySoundAt(new AssetLocation($"game:sounds/effect/smallexplosion"), playershadcastedthespell, casterasiplayer,
                    randomizePitch: false, range: 16, volume: 0.1f);
                playershadcastedthespell.World.PlaySoundAt(new AssetLocation($"game:sounds/block/heavymetal-hit"), playershadcastedthespell, casterasiplayer,
                    randomizePitch: false, range: 16, volume: 1f);

                // The cast-complete sound is played at the caster's own position with no player
                // argument, and only from the server.
                if (playershadcastedthespell.World.Side.IsServer())
                {
                    playershadcastedthespell.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,
                        playershadcastedthespell.Pos.X, playershadcastedthespell.Pos.Y, playershadcastedthespell.Pos.Z,
                        null, 1.0f, 16, 0.5f);
                }//end if

                // Finds the entity type of the summoned object by its asset code; the object is
                // created from that type.
                EntityProperties entityTypeBroken = playershadcastedthespell.World.GetEntityType(new AssetLocation($"dravolor:summonedobject-runeofexplosion2-unstable"));
                // The `as` cast gives access to ModifiedDamage, which the plain entity type lacks.
                EntitySpellSummonedObjectRM summonedObject = playershadcastedthespell.World.ClassRegistry.CreateEntity(entityTypeBroken) as EntitySpellSummonedObjectRM;

                // Starts from the config damage, so that value is used when the dictionary entry
                // is null.
                float prevspelldamage = Damage;
                SpellBase spelldict = DravoLor.FullSpellDictionary[Id];
                if (spelldict != null)
                {
                    SpellcastingModifierSystemRM smrm = new SpellcastingModifierSystemRM();
                    // Replaces the base damage with the modifier system's result for this caster
                    // and spell Id.
                    prevspelldamage = smrm.CalculateModifiedSpellAttributeDamage(playershadcastedthespell, Id);
                }//end if
                // The damage is stored on the object before it spawns, so the object uses the
                // value worked out at cast time.
                summonedObject.ModifiedDamage = prevspelldamage;
                // Puts the object at the point traced when the cast ended, not at the caster.
                summonedObject.Pos.SetPos(selectedPos);
                // Copies the new position into ServerPos so both positions agree before spawning.
                summonedObject.ServerPos.SetFrom(summonedObject.Pos);
                summonedObject.World = playershadcastedthespell.World;
                // The object faces the same yaw as the caster.
                summonedObject.Pos.Yaw = playershadcastedthespell.Pos.Yaw;
                // The object is built on both sides but only spawned into the world on the server.
                if (playershadcastedthespell.World.Side.IsServer()) playershadcastedthespell.World.SpawnEntity(summonedObject);

                //animation
                playershadcastedthespell.StartAnimation("throw");

                //consume mana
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
            // Returning true lets the cancel go through; nothing needs undoing, since the steps
            // before OnCastStop only draw particles and store no state.
            return true;
        }
        #endregion

    }//end spell class
}//end namespace
