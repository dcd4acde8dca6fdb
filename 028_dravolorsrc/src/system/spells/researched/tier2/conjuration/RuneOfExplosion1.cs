/*
 * Casts a neutral conjuration rune at the point the caster is looking at. While the cast is held,
 * OnCastStep traces the view ray out to Range on every tick and draws two coloured particle
 * spheres at the hit point as an aiming marker. OnCastStop traces the ray again and plays the
 * explosion particles and sounds. It then spawns a summoned rune entity at that point, carrying
 * the damage value after caster modifiers, and finally charges mana. Base stats come from the
 * spell config in the constructor, and nothing is spent before OnCastStop runs.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using dravolor.src.system.particles;
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.conjuration
{
	public class RuneOfExplosion1 : SpellBase
	{
        /// <summary>
        /// The base receives the enum name as the spell id, and that same Id is used later both to
        /// look up damage modifiers and to charge mana.
        /// </summary>
        public RuneOfExplosion1()
            : base(ESpellNames.runeofexplosion1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.RUNEOFEXPLOSION1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.RUNEOFEXPLOSION1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.RUNEOFEXPLOSION1_BASE_DAMAGE;
            Range = DravoLor.configSpell.RUNEOFEXPLOSION1_BASE_RANGE;
            MoveWhileCasting = true; //neutral spells can have this set to true
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // The success sound path is built from the lower-cased school name, so this spell gets
            // the conjuration variant of castcomplete.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Empty, so no checks or costs apply when the cast begins; the marker is drawn per step
        /// and all effects happen on stop.
        /// </summary>
        public override void OnCastStart(
            ItemSlot itemslot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            bool firstEvent,
            ref EnumHandHandling handling,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            //Nothing for now
        }

        /// <summary>
        /// Runs on each tick while the cast is held, and only for players with a ray trace hit; it
        /// only draws particles and changes no game state.
        /// </summary>
        public override bool OnCastStep(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            // Casters that are not players get no marker, because the ray trace works on an
            // EntityPlayer.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                //Check if raytrace is null before running any particle method
                if (RayTraceDestination(entityplayer, Range) != null)
                {
                    //Get the ray trace destination
                    Vec3d raytracedestination = RayTraceDestination(entityplayer, Range);

                    //Send the neutral particles
                    int redPrimary = 90;
                    int minRedRangePrimary = 55;
                    int baseGreenPrimary = 30;
                    int baseBluePrimary = 120;

                    //Spawn burst of particles
                    TrySpawnParticlesEntitySelectionSphere(
                        entityplayer,
                        1,
                        true,
                        50,
                        raytracedestination,
                        redPrimary,
                        minRedRangePrimary,
                        baseGreenPrimary,
                        baseBluePrimary,
                        20, 
                        20,
                        20,
                        135,
                        0.25f
                    );

                    //Send the utility particles
                    int redSecondary = 210;
                    // The red, green and blue values 210, 210 and 0 give a yellow second layer,
                    // drawn at the same traced point as the first sphere.
                    int greenSecondary = 210;
                    int blueSecondary = 0;

                    //Spawn burst of particles
                    TrySpawnParticlesEntitySelectionSphere(
                        entityplayer,
                        1,
                        true,
                        50,
                        raytracedestination,
                        redSecondary,
                        greenSecondary,
                        blueSecondary,
                        20,
                        20,
                        20,
                        100,
                        135,
                        0.25f
                    );
                }
            }

            return false; //This is always false otherwise this will continue forever
        }

        /// <summary>
        /// Fires when the cast completes. The destination is traced once here and used for both the
        /// particles and the spawned rune, so they sit at the same point.
        /// </summary>
        public override void OnCastStop(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn,
            float durationleftafterlogoutIn, bool applyAsInfiniteIn = false
        )
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                //Get the ray trace destination
                Vec3d raytracedestination = RayTraceDestination(entityplayer, Range);

                // Particle setup and spawning happen only on the server. The two impact sounds
                // below run on whichever side executes this.
                if (entityplayer.World.Side.IsServer())
                {
                    WeatherSystemServer weatherservermanager = (entityplayer.Api as ICoreServerAPI).ModLoader.GetModSystem<WeatherSystemServer>();
                    SimpleParticleProperties burst = ExplosionParticles.ExplosionFireParticles;
                    int size = 15;
                    // A size of 15 gives relativeSize = 15 / 3 = 5, and every particle figure
                    // below is derived from these two numbers.
                    float relativeSize = size / 3f;

                    burst.MinPos.Set(raytracedestination.X, raytracedestination.Y, raytracedestination.Z);

                    // Worked through: MinQuantity = 100 × 5 = 500, and AddQuantity = (int)(20 ×
                    // 15^0.75) = (int)(20 × 7.62) = 152.
                    burst.MinQuantity = 100f * relativeSize;
                    burst.AddQuantity = (int)(20 * Math.Pow(size, 0.75));
                    
                    AdvancedParticleProperties blast = ExplosionParticles.ExplosionFireTrailCubicles;


                    // With relativeSize 5, the X and Z entries are createUniform(0, 1.25) and the
                    // Y entry is createUniform(5.02, 0.45), so the Y term is far larger than the
                    // other two.
                    blast.Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(0, 1f + (relativeSize * 0.05f)),
                        NatFloat.createUniform(0.02f + relativeSize, 0.2f + (relativeSize * 0.05f)),
                        NatFloat.createUniform(0, 1f + (relativeSize * 0.05f))
                    };
                    blast.basePos.Set(raytracedestination.X, raytracedestination.Y, raytracedestination.Z);
                    blast.GravityEffect = NatFloat.createUniform(0.5f, 0);
                    // Lifetime works out to createUniform(7.5, 0.5), and the quantity set next
                    // works out to createUniform(25, 10).
                    blast.LifeLength = NatFloat.createUniform(1.5f * relativeSize, 0.5f);

                    blast.Quantity = NatFloat.createUniform(5f * relativeSize, 10f);
                    // numberToUse is 5^0.75, about 3.34. This gives a main size of
                    // createUniform(1.17, 0.40) and a secondary size of createUniform(0.15 ×
                    // 5^0.15 ≈ 0.19, ≈ 0.05).
                    float numberToUse = (float)Math.Pow(relativeSize, 0.75);

                    blast.Size = NatFloat.createUniform(0.35f * numberToUse, 0.12f * numberToUse);
                    // Index 0 requires the trail properties to carry at least one secondary
                    // particle definition.
                    blast.SecondaryParticles[0].Size = NatFloat.createUniform(
                        0.15f * (float)Math.Pow(relativeSize, 0.15),
                        0.015f * numberToUse
                    );

                    // Burst is spawned before blast; both were positioned at the traced
                    // destination above.
                    entityplayer.World.SpawnParticles(burst);
                    entityplayer.World.SpawnParticles(blast);
                }

                // Both impact sounds play at the caster's entity rather than at the rune's point,
                // with range 16, no pitch randomisation, and volumes of 0.1 and 1.
                IPlayer byPlayer = entityplayer.World.PlayerByUid(entityplayer.PlayerUID);
                entityplayer.World.PlaySoundAt(new AssetLocation("game:sounds/effect/smallexplosion"), entityplayer, byPlayer, false, 16f , 0.1f);
                entityplayer.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), entityplayer, byPlayer, false, 16f, 1f);
                if (entityplayer.World.Side.IsServer())
                {
                    // The school success sound plays only on the server, at the caster's
                    // coordinates, with range 16 and volume 0.5.
                    entityplayer.World.PlaySoundAt(
                        SoundAssetLocationSpellCastingSuccessful,
                        entityplayer.Pos.X,
                        entityplayer.Pos.Y,
                        entityplayer.Pos.Z,
                        null,
                        1,
                        16f,
                        0.5f);
                }
                //Send out the rune of explosion spell
                EntityProperties spellProjectile = entityplayer.World.GetEntityType(new AssetLocation("dravolor:summonedobject-runeofexplosion1-unstable"));
                // The type code selects the unstable rune variant. The created entity is cast to
                // EntitySpellSummonedObjectRM so that its ModifiedDamage can be set.
                EntitySpellSummonedObjectRM spell = entityplayer.World.ClassRegistry.CreateEntity(spellProjectile) as EntitySpellSummonedObjectRM;

                // Starts from the base Damage. When the spell has an entry in the full spell
                // dictionary, the value is replaced by what the modifier system computes for this
                // caster and spell Id.
                float spellstatbasedDamage = Damage;
                if (DravoLor.FullSpellDictionary[this.Id] is not null)
                {
                    SpellcastingModifierSystemRM spellcastingmodifiersystem = new();
                    spellstatbasedDamage = spellcastingmodifiersystem.CalculateModifiedSpellAttributeDamage(entityplayer, Id);
                }

                spell!.ModifiedDamage = spellstatbasedDamage;

                // Pos is set to the traced point and then copied into ServerPos, so both positions
                // agree before spawning. The rune takes the caster's yaw.
                spell.Pos.SetPos(raytracedestination);
                spell.ServerPos.SetFrom(spell.Pos);
                spell.World = entityplayer.World;
                spell.Pos.Yaw = entityplayer.Pos.Yaw;
                // The rune is spawned before the throw animation and the mana charge, so those two
                // steps run only after SpawnEntity returns.
                entityplayer.World.SpawnEntity(spell);

                //This is the animation shown in third person 
                entityplayer.StartAnimation("throw");

                //Consume mana from the playerattributes
                this.ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Returns true for every cancel reason. No mana is charged and no entity is spawned before
        /// OnCastStop, so a cancelled cast leaves nothing to undo.
        /// </summary>
        public override bool OnCastCancel(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            EnumItemUseCancelReason cancelReason,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
