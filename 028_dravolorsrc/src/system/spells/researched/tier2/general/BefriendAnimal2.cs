/*
 * Raises the "generation" watched attribute of up to three non-player entities near the point the
 * casting player looks at, and draws particle spheres while casting and after. The constructor
 * copies cost, cast time, range and the per-cast increase (Stats) from the spell config.
 * OnCastStep only draws a small sphere at the ray-traced point. OnCastStop draws the larger inward
 * burst through the local helper, plays sounds and edits the entities, then either messages the
 * player and consumes mana or reports that no target was found. The helper returns at once on the
 * server, so its particles are made only on the client.
 */
using ProtoBuf;
using dravolor.src.common;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using SpellBase = dravolor.src.system.abstracts.SpellBase;
using System;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.researched.tier2.general;
public class BefriendAnimal2 : SpellBase {

    public BefriendAnimal2()
        : base(ESpellNames.befriendanimal2.ToString()) {
        //Necessary to set these in the base class.
        //Use the config to set these values instead of hard coding them when possible.

        Tier = 2;
        // Essence type and school are stored as enum names; School also builds the success sound
        // path, so "general" gives castcomplete-general.ogg.
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.general.ToString();

        //Set Base Values which can be modified by other features
        ManaCost = DravoLor.configSpell.BEFRIENDANIMAL2_BASE_MANACOST;
        CastTime = DravoLor.configSpell.BEFRIENDANIMAL2_BASE_CASTTIME;
        // Stats is used later as the generation increase and is cast to int, so a config value of
        // 1.9 adds 1.
        Stats = DravoLor.configSpell.BEFRIENDANIMAL2_BASE_STATS;
        Range = DravoLor.configSpell.BEFRIENDANIMAL2_BASE_RANGE;

        //Utility For Client
        RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();

        //Utility
        //STANDARD: Has to be like this because several spells have the same school
        //AssetLocation need to be .ogg Files - Sound Format
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");

    }

    #region CAST - METHOD(S) TO OVERRIDE
    //Necessary for FirstEvent which can prevent double casting.
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
        bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
    //May be unnecessary to check for interrupts on the server side. Since the client does it.
    //Can be used to spawn particles or play sounds to ALL Players around
    //Example: byEntity.World.PlaySoundAt(SoundStartPath, byEntity, byplayer);
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
        BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {

        if (byEntity is EntityPlayer) {
            EntityPlayer entplayer = (EntityPlayer)byEntity;

            //Spawn particles or sounds client and server side.
            //The Client spawns sounds and particles, the Server will play the sounds.
            if (RayTraceDestination(entplayer, Range) != null) {
                // The point is traced again here rather than reused from the null check; both
                // calls use the same Range.
                Vec3d blockpos = RayTraceDestination(entplayer, Range);

                int maxloop = 20;
                int r = 250;
                int g = 220;
                int b = 220;

                TrySpawnParticlesEntitySelectionSphere(entplayer, (int)25, false, 250f, blockpos, maxloop, r, g, b, 115, 15, 15, 35, 1.75f);
            }
        }
        return false;
    }
    //When the cast has finished -> called on server side then clientoptions.
    //Spell logic executed only once server side as client has been validated
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
        BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false) {

        if (byEntity is EntityPlayer) {
            EntityPlayer entplayer = (EntityPlayer)byEntity;
            Vec3d blockpos = RayTraceDestination(entplayer, Range);

            //Spawn particles or sounds client and server side.
            //The Client spawns sounds and particles, the Server will play the sounds.
            if (RayTraceDestination(entplayer, Range) != null) {
                int maxloop = 120;
                int r = 120;
                int g = 120;
                int b = 120;

                // By position, 400 is the loop count, true selects the inward burst and 500 the
                // top speed. The four ints after blockpos become base red, green, blue and alpha,
                // all 120. The next four, 55, 155, 55 and 135, are the random spans, and 0.75 is
                // the sphere radius.
                TrySpawnParticlesEntitySelectionSphereBefriendAnimal(entplayer, 400, true, 500f, blockpos, maxloop, r, g, b, 55, 155, 55, 135, 0.75f);
            }

            //Simulates Hitting a Hard Block Sound Client - for ALL Players!
            IPlayer byPlayer = entplayer.World.PlayerByUid(entplayer.PlayerUID);
            // This impact sound plays for every player within 16 blocks, whether or not any entity
            // is found.
            byEntity.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), byEntity, byPlayer, false, 16);

            //Unique Server Side Logic
            Entity[] entitiesInBlockPos = AOEGetAllNonPlayerEntities(entplayer, blockpos, 1.5f);

            int maximumEntitiesToChangeGenerationTo = 3;
            int currentMaxReached = 0;
            bool anyValid = false;
            //To support multiple entities!
            foreach (Entity entity in entitiesInBlockPos) {
                // The cap counts every entity visited, including ones already at the generation
                // limit, so with five animals nearby only the first three are looked at even if
                // none of them changes.
                if (currentMaxReached >= maximumEntitiesToChangeGenerationTo) {
                    break; // Stop processing further entities
                }
                currentMaxReached++;
                // anyValid only records that an entity was found, not that its generation changed,
                // so the success branch runs even when all visited entities were at the limit.
                anyValid = true;

                int currentGeneration = entity.WatchedAttributes.GetInt("generation");
                // GetInt returns 0 when the attribute is missing, so such an entity goes from 0 to
                // Stats.
                if (currentGeneration < DravoLor.configSpell.BEFRIENDANIMAL2_BASE_MAXGENERATION) {
                    //Stat used to increase/decrease list generation
                    entity.WatchedAttributes.SetInt("generation", Math.Min(currentGeneration + (int)Stats, DravoLor.configSpell.BEFRIENDANIMAL2_BASE_MAXGENERATION));
                }
            }

            if (anyValid) {

                //Send local message to player
                PlayerMessageGeneric((EntityPlayer)byEntity, "msg-world-startspelleffect-befriendanimal2");

                //Try to play casting done Sound - server side
                if (byEntity.World.Side.IsServer()) {
                    // The success sound is server only and plays at the caster's position with a
                    // range of 16 and volume 0.5.
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1, 16f, 0.5f);
                }

                //Consume Mana as an entity was found.
                ConsumeManaForSpell(entplayer, Id, isspellscrollIn);

            }
            else {
                //Send message to player as no entities are in range
                PlayerMessageSpellFailed((EntityPlayer)byEntity, "-notargetselected");
            }
        }

    }
    //Interrupted spell
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
        // Cancelling is always allowed; nothing in the world changes before OnCastStop, so nothing
        // has to be undone.
        return true;
    }
    #endregion

    #region SPECIFIC HELPER METHODS
    /// <summary>
    /// Builds one particle template and spawns maxloopIn small batches from it. Each batch sits on
    /// a sphere of radius radiusIn centred half a block above blockposIn and gets its own random
    /// colour.
    /// </summary>
    protected void TrySpawnParticlesEntitySelectionSphereBefriendAnimal(EntityPlayer player, int maxloopIn, bool finishedIn, float velocityIn, Vec3d blockposIn,
    int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn) {
        //On the Server, we only create an EntityParticleSystem, which is synched to the clients, who then create their personal particle system.

        if (player.World.Side.IsServer()) {
            // The server returns here, so these particles exist only on clients that run this
            // call.
            return;
        }

        //GOOD - Makes an sphere effect!
        Vec3d pos = blockposIn;

        // Define particle properties (particles not yet generated though)
        AdvancedParticleProperties particles = new() {
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[] {
    NatFloat.createUniform(-0.2f, 0.4f),
    NatFloat.createUniform(-0.2f, 0.4f),
    NatFloat.createUniform(-0.2f, 0.4f)
},
            VelocityEvolve = new EvolvingNatFloat[] {
        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
},
            Size = NatFloat.createUniform(0.44f, 0.12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
            //Glow is 128 as default, yet I use 150
            VertexFlags = 150,
            GravityEffect = NatFloat.createUniform(0f, 0f),
            LifeLength = NatFloat.createUniform(0.05f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false,
        };
        // This raises the average from the 0.8 set above and keeps the 0.1 spread.
        particles.Quantity.avg = 1.2f;

        // With zero offset spread, every particle in a batch starts exactly at basePos on the
        // sphere.
        particles.PosOffset[0].var = 0f;
        particles.PosOffset[1].var = 0f;
        particles.PosOffset[2].var = 0f;

        //Particle Effect as Construct:
        for (int i = 0; i < maxloopIn; i++) {
            // Rand.Next(n) returns 0 to n-1, so base 120 with span 55 gives red from 120 to 174; a
            // span of 0 adds nothing.
            int r = (rIn + player.World.Rand.Next(randomrIn));
            int g = (gIn + player.World.Rand.Next(randomgIn));
            int b = (bIn + player.World.Rand.Next(randombIn));
            int a = (aIn + player.World.Rand.Next(randomaIn));
            // The colour is converted because HsvaColor takes hue, saturation, value and alpha;
            // each channel has zero spread, so a batch has one fixed colour.
            int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

            particles.HsvaColor = new NatFloat[]{
            NatFloat.createUniform(hsv[0], 0),
            NatFloat.createUniform(hsv[1], 0),
            NatFloat.createUniform(hsv[2], 0),
            NatFloat.createUniform(a, 0)
            };

            // The sphere centre is half a block above the traced point.
            Vec3d offsetpos = pos.AddCopy(0, 0.5, 0);

            //Create a random unit direction vector
            Vec3f randomOffsetDir = new((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5)); // Random offset direction
            // Normalizing the random cube vector puts every point exactly radiusIn from the
            // centre, for example 0.75 blocks, so the particles outline a shell rather than
            // filling a ball.
            randomOffsetDir = randomOffsetDir.Normalize(); // Keep original normalization for unit vector

            float randomRadius = radiusIn; // Gives a fixed radius
            Vec3d spawnPos = offsetpos.AddCopy(randomOffsetDir.X * randomRadius, randomOffsetDir.Y * randomRadius, randomOffsetDir.Z * randomRadius);

            // Set the spawn position
            particles.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);

            //Rotating part
            Vec3f directionToCenter = new Vec3f((float)(offsetpos.X - spawnPos.X), (float)(offsetpos.Y - spawnPos.Y), (float)(offsetpos.Z - spawnPos.Z))
                                        .Normalize();

            // Only the burst aims particles at the centre, at speed velocityIn times a random 0 to
            // 1 (up to 500 for the cast-stop call), and gives them a longer life. The template is
            // shared across iterations, so these settings stay in place for later batches.
            if (finishedIn == true) {
                float speedMag = velocityIn * (float)player.Api.World.Rand.NextDouble(); // slower, smoother travel
                Vec3f burstVelocity = directionToCenter * speedMag;

                particles.Velocity[0].avg = burstVelocity.X;
                particles.Velocity[1].avg = burstVelocity.Y;
                particles.Velocity[2].avg = burstVelocity.Z;
                particles.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                particles.TerrainCollision = false;
            }

            // Spawn the particle
            player.World.SpawnParticles(particles);
        }
    }

    #endregion

}
