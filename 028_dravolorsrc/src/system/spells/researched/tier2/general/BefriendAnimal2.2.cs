/*
 * Defines a tier 2 neutral general spell that raises the watched "generation" attribute of up to
 * three non-player entities near the point the caster aims at. While the spell is being cast,
 * OnCastStep draws a small particle sphere at the ray-trace point on each step. On release,
 * OnCastStop plays sounds, draws a converging particle burst and updates the entities, and it
 * charges mana only if any entity was found in the area. Cost, cast time, range, the step size
 * (Stats) and the generation ceiling all come from DravoLor.configSpell. The burst uses a particle
 * helper defined here that returns at once on the server and rebuilds one shared particle
 * prototype on every loop pass.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.general
{
    public class BefriendAnimal2 : SpellBase
    {
        public BefriendAnimal2() : base(ESpellNames.befriendanimal2.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.BEFRIENDANIMAL2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.BEFRIENDANIMAL2_BASE_CASTTIME;
            Stats = DravoLor.configSpell.BEFRIENDANIMAL2_BASE_STATS;
            Range = DravoLor.configSpell.BEFRIENDANIMAL2_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // The success sound path is built from School, so with School "general" it resolves to
            // dravolor:sounds/effects/castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor" + ":" + "sounds/effects/castcomplete" + "-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Nothing happens at cast start, because targeting and effects are handled per step and on
        /// stop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
           
        }

        /// <summary>
        /// Only players get the aiming effect, and the method returns false on every step. The
        /// particle sphere is skipped when the ray trace yields null.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                if (RayTraceDestination(player, Range) != null)
                {
                    Vec3d blockpos = RayTraceDestination(player, Range);
                    int r = 20;
                    int g = 250;
                    int b = 220;
                    int a = 220;
                    TrySpawnParticlesEntitySelectionSphere(player, 25, false, 250, blockpos, r, g, b, a, 115, 15, 15, 35, 1.75f);
                }
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {   
                EntityPlayer player = (EntityPlayer)byEntity;
                // pos is the aim point, used below both as the centre of the burst and as the
                // centre of the entity search.
                Vec3d pos = RayTraceDestination(player, Range);
                if (RayTraceDestination(player, Range) != null)
                {
                    //spawn accent particles at radius around block on completion
                    int r = 120;
                    int g = 120;
                    int b = 120;
                    int a = 120;
                    // Gives 400 particles placed 0.75 from a centre 0.5 above pos, each moving
                    // toward that centre at a speed from 0 to 500. The base grey is 120 per
                    // channel, so red ends in 120 to 174 (120 plus Rand.Next(55)).
                    TrySpawnParticlesEntitySelectionSphereBefriendAnimal(player, 400, true, 500, pos, r, g, b, a, 55, 155, 55, 135, 0.75f);
                }
                IPlayer byPlayer = player.World.PlayerByUid(player.PlayerUID);
                // This release sound plays whether or not any entity is affected, within a range
                // of 16 and with no random pitch.
                player.World.PlaySoundAt(new AssetLocation("game:sounds/block/heavymetal-hit"), player, byPlayer, false, 16, 1);
                // Entities are searched within radius 1.5 of pos.
                Entity[] entities = AOEGetAllNonPlayerEntities(player, pos, 1.5f);
                int maxLimit = 3;
                int currentCount = 0;
                bool flag = false;
                foreach (Entity entity in entities)
                {
                    // The cap counts each visited entity, not each raised one. With five entities
                    // found, only the first three are examined, and an entity already at the
                    // ceiling still uses a slot and still sets flag.
                    if (currentCount >= maxLimit) break;
                    currentCount = currentCount + 1;
                    flag = true;
                    // Only entities below the configured maximum generation are raised. The
                    // increment is Stats cast to int, clamped to the maximum. For example, with a
                    // maximum of 2, Stats of 3 and a current value of 1, the new value is 2.
                    if (entity.WatchedAttributes.GetInt("generation", 0) < DravoLor.configSpell.BEFRIENDANIMAL2_BASE_MAXGENERATION)
                    {
                        entity.WatchedAttributes.SetInt("generation", System.Math.Min(entity.WatchedAttributes.GetInt("generation", 0) + (int)Stats, DravoLor.configSpell.BEFRIENDANIMAL2_BASE_MAXGENERATION));
                        RunParticlesForSpellTypeBuff(entity as EntityAgent, EParticleSpellEffects.lightbuffeffect.ToString(), player.PlayerUID, Id.ToString());
                    }
                }
                // flag means at least one entity was found, so mana is charged even if none could
                // be raised. With an empty area the spell reports a failure and costs nothing.
                if (flag)
                {
                    PlayerMessageGeneric(player, "msg-world-startspelleffect-befriendanimal2");
                    // The success sound is played only when this runs on the server side.
                    if (player.World.Side.IsServer())
                    {
                        player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 0.5f);
                    }
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                    flag = false;
                }
                else
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-notargetselected");
                }
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Returns at once on the server. Each of the maxloopIn passes picks a random unit
        /// direction and sets the spawn point radiusIn away from a centre 0.5 above blockposIn. It
        /// then spawns one batch from the single shared prototype, whose colour and position, and
        /// with finishedIn also its velocity and lifetime, are overwritten on every pass.
        /// </summary>
        protected void TrySpawnParticlesEntitySelectionSphereBefriendAnimal(EntityPlayer player, int maxloopIn, bool finishedIn, float velocityIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            if (player.World.Side.IsServer()) { return; }
            Vec3d finalpos = blockposIn;
            var particlesPrototype = new AdvancedParticleProperties
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[]
                    {
                        NatFloat.createUniform(-0.2f, 0.4f),
                        NatFloat.createUniform(-0.2f, 0.4f),
                        NatFloat.createUniform(-0.2f, 0.4f),
                    },
                VelocityEvolve = new EvolvingNatFloat[]
                    {
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                        EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    },
                Size = NatFloat.createUniform(0.44f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.04f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 150,
                GravityEffect = NatFloat.createUniform(0, 0),
                LifeLength = NatFloat.createUniform(0.05f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false                
            };

            // The average quantity is raised to 1.2 after construction. Position offsets get zero
            // variance, so each batch starts exactly at basePos.
            particlesPrototype.Quantity.avg = 1.2f;
            particlesPrototype.PosOffset[0].var = 0.0f;
            particlesPrototype.PosOffset[1].var = 0.0f;
            particlesPrototype.PosOffset[2].var = 0.0f;
            for (int i = 0; i < maxloopIn; i++)
            {
                // Rand.Next(n) adds 0 to n-1, so red with rIn 120 and randomrIn 55 lands in
                // 120..174. RGB is converted to HSV, while alpha stays separate and becomes the
                // fourth HSVA entry.
                int r = rIn + player.World.Rand.Next(randomrIn);
                int g = gIn + player.World.Rand.Next(randomgIn);
                int b = bIn + player.World.Rand.Next(randombIn);
                int a = aIn + player.World.Rand.Next(randomaIn);
                int[] hsv = ColorUtil.RgbToHsvInts(r, g, b);

                particlesPrototype.HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(hsv[0], 0),
                    NatFloat.createUniform(hsv[1], 0),
                    NatFloat.createUniform(hsv[2], 0),
                    NatFloat.createUniform(a, 0),
                };

                Vec3d somepos = finalpos.AddCopy(0.0f, 0.5f, 0.0f);
                // Each component is uniform in -0.5..0.5 before normalizing, which gives a unit
                // direction.
                Vec3f direction = (new Vec3f((float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5), (float)(player.Api.World.Rand.NextDouble() - 0.5))).Normalize(); ;
                float rad = radiusIn; // Change multiplier to change radius
                Vec3d shpawnpos = somepos.AddCopy(direction.X * rad, direction.Y * rad, direction.Z * rad);
                particlesPrototype.basePos.Set(shpawnpos.X, shpawnpos.Y, shpawnpos.Z); // recommended to use set() instead constructor new Vec3d()
                // This unit vector points from the spawn point back to the centre, so finished
                // bursts move inward.
                Vec3f motiondirection = (new Vec3f((float)(somepos.X - shpawnpos.X), (float)(somepos.Y - shpawnpos.Y), (float)(somepos.Z - shpawnpos.Z))).Normalize(); ;
                // Without finishedIn, the prototype keeps its initial velocity ranges and its 0.05
                // average lifetime.
                if (finishedIn)
                {
                    // Speed is uniform in 0..velocityIn, so with 500 a particle may get anything
                    // up to 500 along motiondirection.
                    float travelvelocity = velocityIn * (float)player.Api.World.Rand.NextDouble(); // change velocity multiplier
                    Vec3f vel = motiondirection * travelvelocity;
                    particlesPrototype.Velocity[0].avg = vel.X;
                    particlesPrototype.Velocity[1].avg = vel.Y;
                    particlesPrototype.Velocity[2].avg = vel.Z;
                    particlesPrototype.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    particlesPrototype.TerrainCollision = false;
                }
                player.World.SpawnParticles(particlesPrototype);
            }
        }
    }
}
