/*
 * Tier-2 conjuration spell that, when a cast ends, spawns an entity of type
 * summonedobject-axe1-unstable at the point the caster's view ray reaches within Range. The
 * constructor copies cost, cast time, damage and range from the spell config. While the cast is
 * held, OnCastStep traces that ray and draws a gray particle sphere at the hit as a preview.
 * OnCastStop traces again and emits explosion particles there on the server. It then plays sounds,
 * spawns the entity, starts the throw animation and charges mana.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;


namespace dravolor.src.system.spells.researched.tier2.conjuration
{
    /// <summary>
    /// Spell that summons an axe at the targeted position.
    /// </summary>
    public class SummonObjectAxe1 : SpellBase
    {

        /// <summary>
        /// Create the Spell
        /// Basically sets the Attributes for the Spell.
        /// </summary>
        public SummonObjectAxe1() : base(ESpellNames.summonobjectaxe1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.conjuration.ToString();
            // These four values are read from the spell config once, when the spell object is
            // built.
            this.ManaCost = DravoLor.configSpell.SUMMONOBJECTAXE1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SUMMONOBJECTAXE1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.SUMMONOBJECTAXE1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.SUMMONOBJECTAXE1_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // School is lowercased into the file name, giving
            // sounds/effects/castcomplete-conjuration.ogg in the mod's domain; OnCastStop plays
            // it.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.ModId + ":" + "sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");

        }



        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }


        /// <summary>
        /// Only previews the target while the cast is held; nothing is spawned or charged here, and
        /// it returns false in every case.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer pla = byEntity as EntityPlayer;

                // The first trace only tests for a hit, so looking at nothing within Range shows
                // no preview.
                if (RayTraceDestination(pla, this.Range) != null)
                {

                    Vec3d rtd = RayTraceDestination(pla, this.Range);

                    int particleColorR = 150;
                    int particleColorG = 150;
                    int particleColorB = 150;
                    int particleColorAlpha = 120;

                    TrySpawnParticlesEntitySelectionSphere(pla, 2, true, 50f, rtd, particleColorR, particleColorG, particleColorB, particleColorAlpha, 0, 0, 0, 135, 0.25f);

                }

            }


            return false;
        }


        /// <summary>
        /// Traces the ray again, so the object lands where the caster looks on release, not where
        /// the last preview was drawn.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer pla = byEntity as EntityPlayer;

                Vec3d rtd = RayTraceDestination(pla, this.Range);

                //only runs on the server!
                if (pla.World.Side.IsServer())
                {
                    WeatherSystemServer mod = (pla.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>(true);
                    // Both particle objects are the library's static explosion presets; their
                    // position, counts, velocity, life and size are set afresh on each cast before
                    // spawning.
                    SimpleParticleProperties particle = ExplosionParticles.ExplosionFireParticles;
                    int size = 15;
                    // With size 15 this gives radiusScale = 5, which scales every value below.
                    float radiusScale = (float)size / 3f;
                    particle.MinPos.Set(rtd.X, rtd.Y, rtd.Z);
                    // With radiusScale 5, MinQuantity is 500 and AddQuantity is (int)(20 ×
                    // 15^0.75) = (int)(20 × 7.62) = 152.
                    particle.MinQuantity = 100f * radiusScale;
                    particle.AddQuantity = (int)(20.0 * System.Math.Pow(size, 0.75));
                    AdvancedParticleProperties particle2 = ExplosionParticles.ExplosionFireTrailCubicles;
                    // createUniform takes an average and a variance, so the cubicles move sideways
                    // at 0 ± 1.25 and upward at 5.02 ± 0.45.
                    particle2.Velocity = new NatFloat[]
                    {
            NatFloat.createUniform(0f, 1f + radiusScale * 0.05f),
            NatFloat.createUniform(0.02f + radiusScale, 0.2f + radiusScale * 0.05f),
            NatFloat.createUniform(0f, 1f + radiusScale * 0.05f)
                    };
                    particle2.basePos.Set(rtd.X, rtd.Y, rtd.Z);
                    particle2.GravityEffect = NatFloat.createUniform(0.5f, 0f);
                    // Life is 7.5 ± 0.5 and quantity 25 ± 10 with radiusScale 5; gravity stays
                    // fixed at 0.5.
                    particle2.LifeLength = NatFloat.createUniform(1.5f * radiusScale, 0.5f);
                    particle2.Quantity = NatFloat.createUniform(5f * radiusScale, 10f);
                    float sizeScale = (float)System.Math.Pow(radiusScale, 0.75);
                    // sizeScale = 5^0.75 ≈ 3.34, so size averages about 1.17 with variance about 0.40.
                    particle2.Size = NatFloat.createUniform(0.35f * sizeScale, 0.12f * sizeScale);
                    // Secondary size is 0.15 × 5^0.15 ≈ 0.19 with variance ≈ 0.05; this needs the
                    // preset to have at least one secondary entry.
                    particle2.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)System.Math.Pow(radiusScale, 0.15), 0.015f * sizeScale);
                    // Passing null excludes no player, so everyone nearby receives both bursts.
                    pla.World.SpawnParticles(particle, null);
                    pla.World.SpawnParticles(particle2, null);
                }

                IPlayer player = pla.World.PlayerByUid(pla.PlayerUID);

                //SMALL LITTLE SOUND FOR THE CASTER, SOMETIMES STACKS ON TOP OF THE ORIGINAL CASTING SOUND.
                pla.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), pla, player, false, 16f, 0.1f);
                // Both caster sounds use range 16 and no pitch randomization. Naming the caster as
                // dual-call player keeps them from playing twice for the caster if client and
                // server both run this.
                pla.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), pla, player, false, 16f, 1f);

                if (pla.World.Side.IsServer())
                {
                    // Sent only by the server with no excluded player, at pitch 1, range 16 and
                    // volume 0.5, so nearby players hear it once.
                    pla.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, pla.Pos.X, pla.Pos.Y, pla.Pos.Z, null, 1.0f, 16f, 0.5f);
                }

                #region cast preparations  
                //Create an Summoned Object entity with the entityType:summonedobject
                EntityProperties entityType = pla.World.GetEntityType(new AssetLocation(DravoLor.ModId + ":" + "summonedobject-axe1-unstable"));
                //Summoned Object
                EntitySpellSummonedObjectRM entitySpellSummonedObjectRM = pla.World.ClassRegistry.CreateEntity(entityType) as EntitySpellSummonedObjectRM;
                //Set the spawn position to the targeted position
                entitySpellSummonedObjectRM.Pos.SetPos(rtd);
                // ServerPos is copied from Pos so the server-side position also starts at the
                // target.
                entitySpellSummonedObjectRM.ServerPos.SetFrom(entitySpellSummonedObjectRM.Pos);
                //Set the appropriate variable values for the Summoned Object:
                //   - The world
                entitySpellSummonedObjectRM.World = pla.World;
                //Match the Summoned Object's rotation to the player's view
                entitySpellSummonedObjectRM.Pos.Yaw = pla.Pos.Yaw;
                #endregion
                // The entity is added only after its position, world and yaw are set.
                pla.World.SpawnEntity(entitySpellSummonedObjectRM);

                pla.StartAnimation("throw");

                // Mana is charged last, with the scroll flag passed to the base helper.
                ConsumeManaForSpell(pla, this.Id, isspellscrollIn);
            }
        }



        /// <summary>
        /// Any cancel is accepted; nothing needs undoing, since spawning and the mana cost happen
        /// only in OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
