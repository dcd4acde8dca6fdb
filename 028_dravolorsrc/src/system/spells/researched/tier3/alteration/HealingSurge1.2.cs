/*
 * A tier-3 light-essence alteration spell that acts on a point rather than on an entity, using the
 * position returned by RayTraceDestination. Each cast step draws two particle spheres at that
 * point. The stop handler bursts an inward-rushing sphere there, plays an impact sound, works out
 * a modified damage value and passes it, with the point, to the base class's area method. Base
 * values, including Damage and Duration, are read from the spell config in the constructor. The
 * file also holds its own client-only particle routine, which reuses a single particle-properties
 * object and re-aims it for every particle it spawns.
 */
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.runeforge;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums.runeforge;
using dravolor.src.system.interfaces;
using dravolor.src.system.particles;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class HealingSurge1 : SpellBase
    {
        public HealingSurge1() : base(ESpellNames.healingsurge1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.HEALINGSURGE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.HEALINGSURGE1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.HEALINGSURGE1_BASE_DURATION;
            Damage = DravoLor.configSpell.HEALINGSURGE1_BASE_DAMAGE;
            Stats = DravoLor.configSpell.HEALINGSURGE1_BASE_STATS;
            Range = DravoLor.configSpell.HEALINGSURGE1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Each step traces again, and nothing is drawn when the trace returns null. Both bursts
        /// use the same colour ranges.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                if (RayTraceDestination(player, Range) != null)
                {
                    // The trace runs again to get the point. The earlier call served only as the
                    // null check.
                    Vec3d blockPos = RayTraceDestination(player, Range);
                    int rIn = 120;
                    int gIn = 120;
                    int bIn = 120;
                    int aIn = 120;
                    int randomrIn = 55;
                    int randomgIn = 155;
                    int randombIn = 55;
                    int randomaIn = 135;
                    float radiusIn = 0.25f;
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 50f, blockPos, rIn, gIn, bIn, aIn, randomrIn, randomgIn, randombIn, randomaIn, radiusIn);

                    rIn = 120;
                    gIn = 120;
                    bIn = 120;
                    aIn = 120;
                    randomrIn = 55;
                    randomgIn = 155;
                    randombIn = 55;
                    randomaIn = 135;
                    // The second sphere is wider than the first, with a radius of 2.25 against
                    // 0.25. It is passed 20 and 0f where the first call got 2 and 50f.
                    radiusIn = 2.25f;
                    TrySpawnParticlesEntitySelectionSphere(player, 20, true, 0f, blockPos, rIn, gIn, bIn, aIn, randomrIn, randomgIn, randombIn, randomaIn, radiusIn);
                }

                return false;
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // blockpos comes from this first trace and is used for both the burst and the area
                // effect. The second trace only decides whether particles are drawn.
                Vec3d blockpos = RayTraceDestination(player, Range);
                
                if (RayTraceDestination(player, Range) != null)
                {
                    int rIn = 120;
                    int gIn = 120;
                    int bIn = 120;
                    int aIn = 120;
                    int randomrIn = 55;
                    int randomgIn = 155;
                    int randombIn = 55;
                    int randomaIn = 135;
                    float radiusIn = 0.75f;
                    // The burst spawns 400 particles at radius 0.75 with finishedIn true, so each
                    // particle is given a speed toward the centre of up to 500.
                    TrySpawnParticlesEntitySelectionSphereCataclysm1(player, 400, true, 500f, blockpos, rIn, gIn, bIn, aIn, randomrIn, randomgIn, randombIn, randomaIn, radiusIn);
                }

                // The impact sound plays whether or not the trace hit anything.
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, byPlayer, false, 16);

                // The config Damage is the fallback. When the spell dictionary holds a non-null
                // entry for Id, the modifier system's result for this player replaces it.
                float damage = Damage;

                SpellBase spell = DravoLor.FullSpellDictionary[Id];
                if (spell != null)
                {
                    SpellcastingModifierSystemRM spellcastingmodifiersystemrm = new SpellcastingModifierSystemRM();
                    damage = spellcastingmodifiersystemrm.CalculateModifiedSpellAttributeDamage(player, Id);
                }

                // This call runs even when the trace returned null, in which case blockpos is
                // passed as null. The element is passed by the name of EnumMagicElement.rust.
                DamageEntitiesAndHealPlayersWithArea(player, blockpos, 3.5f, 6, damage, EnumMagicElement.rust.ToString(), 2f);
                // Mana is charged on every completed cast, with no check on whether the area
                // effect reached anything.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Spawns maxloopIn particles on a sphere of radius radiusIn, centred half a block above
        /// blockposIn, each with its own random colour. With finishedIn set, each particle flies
        /// toward the centre at a random speed up to velocityIn and lives about 0.25 seconds.
        /// </summary>
        protected void TrySpawnParticlesEntitySelectionSphereCataclysm1(EntityPlayer player, int maxloopIn, bool finishedIn, float velocityIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // The particles are visual only, so the server side returns at once and the work runs
            // on the client.
            if (player.World.Side.IsServer())
            {
                return;
            }

            Vec3d blockpos = blockposIn;

            AdvancedParticleProperties BasicParticles;
            BasicParticles = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f)
                },
                VelocityEvolve = new EvolvingNatFloat[]
                {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                },
                Size = NatFloat.createUniform(0.44f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 150,
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            // The average quantity is overridden to 1.2 after the initializer. The position
            // variance is zeroed so every particle starts exactly at the basePos set in the loop.
            BasicParticles.Quantity.avg = 1.2f;
            BasicParticles.PosOffset[0].var = 0.0f;
            BasicParticles.PosOffset[1].var = 0.0f;
            BasicParticles.PosOffset[2].var = 0.0f;

            // The same properties object is changed and spawned in every iteration, so each
            // SpawnParticles call uses the colour, position and velocity set just before it.
            for (int i = 0; i < maxloopIn; i++)
            {
                // Each channel adds a random amount below its range. For red, 120 + Next(55) gives
                // 120 to 174. For alpha, 120 + Next(135) gives 120 to 254.
                int r = rIn + player.World.Rand.Next(randomrIn);
                int g = gIn + player.World.Rand.Next(randomgIn);
                int b = bIn + player.World.Rand.Next(randombIn);
                int a = aIn + player.World.Rand.Next(randomaIn);

                // HsvaColor takes hue, saturation and value, hence the conversion. A variance of 0
                // keeps the rolled colour exact.
                int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);
                BasicParticles.HsvaColor = new NatFloat[]
                {
                        NatFloat.createUniform(hsv[0], 0),
                        NatFloat.createUniform(hsv[1], 0),
                        NatFloat.createUniform(hsv[2], 0),
                        NatFloat.createUniform(a, 0)
                };

                Vec3d origin = blockpos.AddCopy(0d, 0.5, 0d);
                // Each component lies in [-0.5, 0.5) before normalising, which gives a unit
                // direction spread over all octants.
                Vec3f randomDir = new Vec3f(
                    (float)(player.Api.World.Rand.NextDouble() - 0.5),
                    (float)(player.Api.World.Rand.NextDouble() - 0.5),
                    (float)(player.Api.World.Rand.NextDouble() - 0.5)
                ).Normalize();

                float spawnRadius = radiusIn;
                // With radius 0.75, a direction of (1,0,0) places the particle 0.75 blocks along
                // +X from the origin.
                Vec3d spawnPos = origin.AddCopy(randomDir.X * spawnRadius, randomDir.Y * spawnRadius, randomDir.Z * spawnRadius);

                BasicParticles.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);

                // This direction points from the spawn point back to the origin, which is
                // randomDir reversed.
                Vec3f dirToCenter = new Vec3f(
                    (float)(origin.X - spawnPos.X),
                    (float)(origin.Y - spawnPos.Y),
                    (float)(origin.Z - spawnPos.Z)
                ).Normalize();

                // When finishedIn is false, velocity and life keep the initializer values: a
                // random drift and a LifeLength of 0.05 with variance 0.05.
                if (finishedIn)
                {
                    // The speed is velocityIn times a random fraction. For example, velocityIn 500
                    // and a roll of 0.4 give a speed of 200 toward the centre.
                    float eval = velocityIn * (float)player.Api.World.Rand.NextDouble();
                    Vec3f vel = dirToCenter * eval;

                    BasicParticles.Velocity[0].avg = vel.X;
                    BasicParticles.Velocity[1].avg = vel.Y;
                    BasicParticles.Velocity[2].avg = vel.Z;

                    // The replaced LifeLength and TerrainCollision stay set on the shared object
                    // for all later iterations.
                    BasicParticles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    BasicParticles.TerrainCollision = false;
                }


                player.World.SpawnParticles(BasicParticles);
            }

        }
    }
}
