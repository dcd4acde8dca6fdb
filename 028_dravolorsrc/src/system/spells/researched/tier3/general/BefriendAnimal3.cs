/*
 * Raises the "generation" watched attribute of creatures around the point the caster looks at.
 * While the cast is held, OnCastStep draws a small particle sphere at the ray-traced point. When
 * the cast ends, OnCastStop traces again, plays an inward particle burst on clients and gathers
 * non-player entities within 2.5 of that point. It then adds Stats to the generation of up to five
 * of them. Mana is charged only when at least one entity was found; otherwise the caster gets a
 * failure message.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.general
{
    public class BefriendAnimal3 : SpellBase
    {

        /// <summary>
        /// Mana, cast time, strength (Stats) and trace distance (Range) are read from the spell
        /// configuration when the spell object is built.
        /// </summary>
        public BefriendAnimal3() : base(ESpellNames.befriendanimal3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.BEFRIENDANIMAL3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.BEFRIENDANIMAL3_BASE_CASTTIME;
            Stats = DravoLor.configSpell.BEFRIENDANIMAL3_BASE_STATS;
            Range = DravoLor.configSpell.BEFRIENDANIMAL3_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.MODID + ":sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }



        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }


        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {


            if (byEntity is EntityPlayer player)
            {
                // Runs on every held tick and traces up to Range; when the trace hits nothing, no
                // sphere is drawn for that tick.
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d tempdst = RayTraceDestination(player, Range);
                    int maxloop = 20;
                    int r = 250;
                    int g = 220;
                    int b = 220;
                    TrySpawnParticlesEntitySelectionSphere(player, 40, false, 250.0f, tempdst, maxloop, r, g, b, 115, 15, 15, 35, 2.75f);
                }

            }
            return false;
        }


        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {

            if (byEntity is EntityPlayer player)
            {
                Vec3d tempdst = RayTraceDestination(player, Range);

                if (RayTraceDestination(player, Range) != null)
                {
                    int maxloop = 120;
                    int r = 120;
                    int g = 120;
                    int b = 120;
                    // Arguments bind by position: 400 particles, finishedIn true and speed cap
                    // 500. The base colour is 120, 120, 120 with alpha 120, because the local
                    // maxloop lands in rIn. The random additions are 55, 155, 55 and 135, and the
                    // radius is 0.75.
                    TrySpawnParticlesEntitySelectionSphereBefriendAnimal(player, 400, true, 500.0f, tempdst, maxloop, r, g, b, 55, 155, 55, 135, 0.75f);
                }

                float satiety = 0f;
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);


                // The hit sound plays for every finished cast, whether or not any entity is found.
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, byPlayer, false, 16, 1f);
                Entity[] nearEntities = AOEGetAllNonPlayerEntities(player, tempdst, 2.5f);
                int limit = 5;
                int count = 0;
                bool somethingChanged = false;
                foreach (Entity entity in nearEntities)
                {
                    // Every entity in the area counts toward the five and marks the cast
                    // successful, even one already at the cap. With seven entities in range, only
                    // the first five in the returned order are touched.
                    if (count >= limit) break;
                    count++;
                    somethingChanged = true;
                    // The result is clamped to the cap: with a cap of 10, generation 9 and Stats 3,
                    // the entity ends at 10. An entity already at 10 or more is left alone, and a
                    // missing attribute counts as 0.
                    if (entity.WatchedAttributes.GetInt("generation", 0) < DravoLor.configSpell.BEFRIENDANIMAL3_BASE_MAXGENERATION)
                    {
                        // Stats is truncated to an int, so a value of 2.7 adds 2.
                        entity.WatchedAttributes.SetInt("generation", Math.Min(entity.WatchedAttributes.GetInt("generation", 0) + (int)Stats, DravoLor.configSpell.BEFRIENDANIMAL3_BASE_MAXGENERATION));
                    }

                }
                // Mana, the sound and the success message depend only on having found an entity,
                // not on any generation having changed.
                if (somethingChanged)
                {
                    PlayerMessageGeneric(player, "msg-world-startspelleffect-befriendanimal3");
                    if (player.World.Side.IsServer())
                    {
                        player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 0.5f);
                    }
                    //Consume mana for this spell.
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                    somethingChanged = false;
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                }

            }
        }



        /// <summary>
        /// Nothing has changed before OnCastStop, so every cancel is accepted with no rollback.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            return true;
        }


        /// <summary>
        /// Spawns maxloopIn single particles on a sphere of radiusIn around a point 0.5 above
        /// blockposIn, each with its own random colour. With finishedIn set, the particles fly
        /// toward the centre and live longer.
        /// </summary>
        protected void TrySpawnParticlesEntitySelectionSphereBefriendAnimal(EntityPlayer player, int maxloopIn, bool finishedIn, float velocityIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            // Returns on the server, so only each client spawns these particles.
            if (player.World.Side.IsServer()) return; //Only run on the client side

            Vec3d blockposition = blockposIn;
            AdvancedParticleProperties props = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[] { NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f), NatFloat.createUniform(-0.2f, 0.4f) },
                VelocityEvolve = new EvolvingNatFloat[] { EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f), EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f) },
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


            // Set quantity using the avg field
            props.Quantity.avg = 1.2f;
            // Set ultra-tight position variance
            props.PosOffset[0].var = 0f;
            props.PosOffset[1].var = 0f;
            props.PosOffset[2].var = 0f;

            for (int i = 0; i < maxloopIn; i++)
            {
                // Random.Next(n) adds 0 to n-1 to each base channel, so rIn 120 with randomrIn 55
                // gives red from 120 to 174. Next throws if a spread is negative.
                int mix = rIn + player.World.Rand.Next(randomrIn);
                int mig = gIn + player.World.Rand.Next(randomgIn);
                int mib = bIn + player.World.Rand.Next(randombIn);
                int mia = aIn + player.World.Rand.Next(randomaIn);
                // Particle colour is set as HSV plus alpha, so the RGB mix is converted first; a
                // variance of zero makes each particle exactly that colour.
                int[] hsv = ColorUtil.RgbToHsvInts(mix, mig, mib);

                props.HsvaColor = new NatFloat[]
                {
        NatFloat.createUniform(hsv[0], 0f),
        NatFloat.createUniform(hsv[1], 0f),
        NatFloat.createUniform(hsv[2], 0f),
        NatFloat.createUniform(mia, 0f)
                };
                Vec3d spawnPos = blockposition.AddCopy(0, 0.5, 0);
                // A normalised random direction times the radius places each particle on the
                // sphere's surface, 0.75 from the centre in the stop-time burst.
                Vec3f randomDir = new Vec3f(
                    (float)(player.Api.World.Rand.NextDouble() - 0.5),
                    (float)(player.Api.World.Rand.NextDouble() - 0.5),
                    (float)(player.Api.World.Rand.NextDouble() - 0.5)
                ).Normalize();
                float radius = radiusIn;

                Vec3d particlePos = spawnPos.AddCopy(randomDir.X * radius, randomDir.Y * radius, randomDir.Z * radius);
                props.basePos.Set(particlePos.X, particlePos.Y, particlePos.Z);
                Vec3f towardCenter = new Vec3f(
                    (float)(spawnPos.X - particlePos.X),
                    (float)(spawnPos.Y - particlePos.Y),
                    (float)(spawnPos.Z - particlePos.Z)
                ).Normalize();
                // Only a finished cast replaces the base velocity. The speed is a random fraction
                // of velocityIn along the vector to the centre, for example 500 × 0.4 = 200, the
                // lifetime becomes about 0.25 and terrain collision is turned off. Because props
                // is reused, these settings stay in place for the later iterations.
                if (finishedIn)
                {
                    float speed = velocityIn * (float)player.Api.World.Rand.NextDouble();
                    Vec3f velocity = towardCenter * speed;
                    props.Velocity[0].avg = velocity.X;
                    props.Velocity[1].avg = velocity.Y;
                    props.Velocity[2].avg = velocity.Z;
                    props.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    props.TerrainCollision = false;
                }

                player.World.SpawnParticles(props);
            }
        }
    }
}
