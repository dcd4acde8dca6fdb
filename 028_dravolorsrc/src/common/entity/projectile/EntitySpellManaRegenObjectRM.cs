/*
 * Implements a spell entity that sits where it lands and restores mana to nearby players. Its tick
 * counts whole seconds through an accumulator. Once per second the server refills the mana of
 * qualifying players in range and counts each refill. The entity despawns once refills reach ten
 * or SecondsAlive reaches MaxSecondsToBeAlive. On the client the same tick emits a particle sphere
 * once per second and an inward pulse every tick, sized and colored by which gift variant the
 * entity code path names. The counters are synced through ToBytes and FromBytes in a fixed order,
 * and the hover text shows the remaining lifetime formatted by GetRemainingTime.
 */
using dravolor.src.system.enums.spells;
using System;
using System.IO;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entity.projectile
{
    public class EntitySpellManaRegenObjectRM : EntityAgent
    {
        /// <summary>
        /// Client API taken in Initialize. It stays null on the server because the as-cast fails
        /// there, and GetInfoText reads the local player through it.
        /// </summary>
        protected ICoreClientAPI capi;

        public static string NAME { get; } = "EntitySpellManaRegenObjectRM";
        /// <summary>
        /// Mana value the heal is scaled from: each refill adds 10% of it rounded up, so 25 gives
        /// ceil(2.5) = 3 mana per player per second.
        /// </summary>
        public int ManaCost { get; set; }
        /// <summary>
        /// Despite its name, this counts mana refills given to players, and OnGameTick despawns the
        /// entity once it reaches 10. It is a float but is only ever incremented by one.
        /// </summary>
        public float ModifiedTimeToLive { get; set; }
        /// <summary>
        /// Seconds survived, incremented at the end of each one-second step that did not despawn
        /// the entity.
        /// </summary>
        public int TimeLived { get; set; }
        /// <summary>
        /// Seconds counted toward MaxSecondsToBeAlive. The remaining time shown in GetInfoText is
        /// derived from it.
        /// </summary>
        public int SecondsAlive { get; set; }
        /// <summary>
        /// Only the getter is overridden, and it defers to the base, so the values assigned in
        /// Initialize go through the inherited base setter.
        /// </summary>
        public override byte[] LightHsv
        {
            get
            {
                return base.LightHsv;
            }
        }

        public override float MaterialDensity
        {
            get { return 1000; }
        }
        /// <summary>
        /// Lets the entity fall under gravity instead of hovering where it was spawned.
        /// </summary>
        public override bool ApplyGravity => true;

        /// <summary>
        /// Lifetime in seconds for TimeLapseLivedCollided, set to 180 in Initialize and multiplied
        /// by 1000 there to compare against milliseconds.
        /// </summary>
        long TotalTimeToLiveCollided { get; set; }
        public long Duration { get; set; }
        /// <summary>
        /// Cap on SecondsAlive, set to 180 in Initialize. ToBytes does not write it, so each side
        /// sets it on its own.
        /// </summary>
        public int MaxSecondsToBeAlive { get; set; }

        /// <summary>
        /// Sums tick deltas in seconds until the total passes 1, then is reset to 0 so the next
        /// second starts fresh. Any fraction over 1 is dropped.
        /// </summary>
        float oneSecAccum = 0;
        /// <summary>
        /// World time in milliseconds when Initialize ran, used as the start point by
        /// TimeLapseLivedCollided.
        /// </summary>
        long lastCollidedTotalMs;

        public EntitySpellManaRegenObjectRM() : base() { }

        /// <summary>
        /// Runs base setup first so Code and World are available, then picks the light by variant
        /// and records the start time and limits.
        /// </summary>
        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            capi = api as ICoreClientAPI;

            // Both gift variants get the same light values, and any other code keeps the base
            // light.
            if (Code.Path.Contains(ESpellNames.giftofthemage1.ToString())) LightHsv = new byte[] { 36, 7, 4 };
            if (Code.Path.Contains(ESpellNames.giftofthemage2.ToString())) LightHsv = new byte[] { 36, 7, 4 };

            TotalTimeToLiveCollided = 180;
            lastCollidedTotalMs = World.ElapsedMilliseconds;

            MaxSecondsToBeAlive = 180;
        }

        /// <summary>
        /// Builds the hover text between two separator lines. The remaining seconds are
        /// MaxSecondsToBeAlive - SecondsAlive, so 180 - 45 = 135 is shown as "2m 15s".
        /// </summary>
        public override string GetInfoText()
        {
            StringBuilder infotext = new StringBuilder();
            infotext.AppendLine("================================");
            infotext.AppendLine(Lang.Get("Time Remaining: {0}", GetRemainingTime(capi.World.Player.Entity, MaxSecondsToBeAlive - SecondsAlive)));
            infotext.AppendLine("================================");

            return infotext.ToString();
        }

        /// <summary>
        /// Writes the four counters after the base data. FromBytes must read them in this exact
        /// order and with the same types (int, float, int, int), or every later value is misread.
        /// </summary>
        public override void ToBytes(BinaryWriter writer, bool forClient)
        {
            base.ToBytes(writer, forClient);
            writer.Write(ManaCost);
            writer.Write(ModifiedTimeToLive);
            writer.Write(TimeLived);
            writer.Write(SecondsAlive);
        }

        /// <summary>
        /// Reads back what ToBytes wrote, in the same order, after the base data.
        /// </summary>
        public override void FromBytes(BinaryReader reader, bool fromServer)
        {
            base.FromBytes(reader, fromServer);
            ManaCost = reader.ReadInt32();
            ModifiedTimeToLive = reader.ReadSingle();
            TimeLived = reader.ReadInt32();
            SecondsAlive = reader.ReadInt32();
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            base.OnInteract(byEntity, itemslot, hitPosition, mode);
        }

        /// <summary>
        /// Runs on both sides every tick. Once a full second has built up, it advances the lifetime
        /// counters, heals players on the server and emits the burst sphere. Every tick, it emits
        /// the pulse and keeps the spin animation playing.
        /// </summary>
        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);

            Vec3d pos = Pos.XYZ;

            // Defaults used for a code naming neither gift variant. The two blocks below replace
            // them, and particles are only spawned for those two variants.
            int maxloopspell = 100;
            int r = 50;
            int g = 180;
            int b = 120;
            int a = 25;
            int randomr = 5;
            int randomg = 150;
            int randomb = 135;
            string element = EnumMagicElement.rust.ToString();

            // Both variants share the same count and color ranges here. They differ in element and
            // in the radius, size and alpha spread passed to the spawn calls below.
            if (Code.Path.Contains("-giftofthemage1-"))
            {
                maxloopspell = 50;
                r = 100;
                g = 180;
                b = 120;
                a = 25;
                randomr = 30;
                randomg = 150;
                randomb = 135;
                element = EnumMagicElement.fire.ToString();
            }

            if (Code.Path.Contains("-giftofthemage2-"))
            {
                maxloopspell = 50;
                r = 100;
                g = 180;
                b = 120;
                a = 25;
                randomr = 30;
                randomg = 150;
                randomb = 135;
                element = EnumMagicElement.water.ToString();
            }

            oneSecAccum += dt;

            // The test is strictly greater than 1. With 0.25 s ticks the sum is exactly 1.0 after
            // four ticks, so the step first fires on the fifth tick, at 1.25.
            if (oneSecAccum > 1)
            {
                SecondsAlive++;

                // Die is called here, but the rest of this step still runs on the same tick.
                if(SecondsAlive >= MaxSecondsToBeAlive)
                {
                    Die(EnumDespawnReason.Removed);
                }

                // Mana is only changed on the server, and clients see the new value through the
                // watched attribute sync.
                if (Api.World.Side.IsServer())
                {
                    // AOEGetAllEntities returns only players within 1.75 blocks of the raised
                    // center.
                    foreach (var e in AOEGetAllEntities(Api.World, Pos.XYZ, 1.75f))
                    {
                        if (e.Alive == false) continue;
                        if (e is EntityPlayer ep)
                        {
                            // Players without the magic unlock flag are skipped and do not count
                            // toward the refill limit.
                            if (ep.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") == false) continue;

                            int currentmana = ep.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm");
                            int totalmaxmana = ep.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm");

                            // Players already at full mana are skipped, so charges are only spent
                            // on players who actually gain mana.
                            if (currentmana >= totalmaxmana) continue;

                            // Adds one charge per player per second. With two players in range it
                            // rises by 2 each second, so the limit of 10 is reached in 5 seconds.
                            ModifiedTimeToLive++;

                            int regenmana = (int)Math.Ceiling(ManaCost * 0.10f);

                            // The new value is clamped to the maximum, so 98 current, 100 max and
                            // 3 regen gives 100, not 101. MarkPathDirty below makes the change
                            // sync to clients.
                            ep.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", Math.Min(currentmana + regenmana, totalmaxmana));
                            ep.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentmana_rm");
                        }
                    }
                }

                // Burst sphere once per second, and the call returns at once on the server. Gift 1
                // uses radius 0.5, size 0.1 and alpha spread 1. Gift 2 uses radius 0.75, size 0.2
                // and alpha spread 2.
                if (Code.Path.Contains("-giftofthemage1-"))
                {
                    TrySpawnParticlesEntityCompletionSphere(Api.World, maxloopspell, false, pos, r, g, b, a, randomr, randomg, randomb, 1, 0.5f, 0.1f);
                }

                if (Code.Path.Contains("-giftofthemage2-"))
                {
                    TrySpawnParticlesEntityCompletionSphere(Api.World, maxloopspell, false, pos, r, g, b, a, randomr, randomg, randomb, 2, 0.75f, 0.2f);
                }

                // Checked after healing, so the last refill still lands. Returning here skips
                // resetting oneSecAccum and incrementing TimeLived.
                if(ModifiedTimeToLive >= 10)
                {
                    Die(EnumDespawnReason.Removed);
                    return;
                }

                oneSecAccum = 0;
                TimeLived += 1;
            }

            // The pulse runs every tick, not once per second. finishedIn is true, so particles
            // move toward the center, with radius 0.25 or 0.5 by variant.
            if (Code.Path.Contains("-giftofthemage1-"))
            {
                TrySpawnParticlesEntityCompletionSpherePulse(Api.World, maxloopspell, true, pos, r, g, b, a, randomr, randomg, randomb, 1, 0.25f);
            }

            if (Code.Path.Contains("-giftofthemage2-"))
            {
                TrySpawnParticlesEntityCompletionSpherePulse(Api.World, maxloopspell, true, pos, r, g, b, a, randomr, randomg, randomb, 2, 0.50f);
            }

            // Starts spin only when it is not already active, so the animation is not restarted on
            // every tick.
            if (!AnimManager.ActiveAnimationsByAnimCode.ContainsKey("spin"))
            {
                AnimationMetaData animationMetaData = new AnimationMetaData()
                {
                    Code = "spin",
                    Animation = "spin",
                    AnimationSpeed = 2f,
                }.Init();

                animationMetaData.EaseInSpeed = 1000f;
                animationMetaData.EaseOutSpeed = 1000f;

                AnimManager.StartAnimation(animationMetaData);
            }
        }

        /// <summary>
        /// Queries around the position raised 0.5 on each axis, using distance as both the
        /// horizontal and vertical range, and keeps only EntityPlayer instances.
        /// </summary>
        protected Entity[] AOEGetAllEntities(IWorldAccessor worldIn, Vec3d posIn, float distance)
        {
            float min = distance;
            Entity[] entities = worldIn.GetEntitiesAround(posIn.AddCopy(0.50, 0.50, 0.50), min, min, (e) =>
            {
                if (e is EntityPlayer && (e is not EntitySpellManaRegenObjectRM) && (e is not EntitySpellDecomposeObjectRM)) return true;
                return false;
            });
            return entities;
        }

        /// <summary>
        /// Returns true until TotalTimeToLiveCollided seconds have passed since Initialize. A start
        /// at 10000 ms with 180 s gives true while elapsed time is below 190000 ms.
        /// </summary>
        public bool TimeLapseLivedCollided()
        {
            if (lastCollidedTotalMs + (TotalTimeToLiveCollided * 1000) > World.ElapsedMilliseconds) return true;
            else return false;
        }

        /// <summary>
        /// Takes seconds, turns them into a TimeSpan and picks the shortest fitting form. Zero or
        /// less gives "0s", 7265 gives "2h 01m 05s", 600 gives "10m", 135 gives "2m 15s" and 5
        /// gives "5s".
        /// </summary>
        public static string GetRemainingTime(EntityPlayer player, float maxduration)
        {
            float maxduration2 = maxduration;

            float remainingTimeMs = maxduration2 * 1000f; // seconds turned into ms

            if (remainingTimeMs <= 0)
            {
                return "0s";
            }

            TimeSpan time = TimeSpan.FromMilliseconds(remainingTimeMs);

            if (time.Hours > 9)
                return $"{time.Hours:D2}h {time.Minutes:D2}m {time.Seconds:D2}s";

            if (time.Hours > 0)
                return $"{time.Hours:D1}h {time.Minutes:D2}m {time.Seconds:D2}s";

            // The 10+ minute branch and the 1-9 minute branch produce the same text, since D1
            // still prints both digits of a two-digit value.
            if (time.Minutes > 9)
            {
                if (time.Seconds > 0)
                    return $"{time.Minutes:D1}m {time.Seconds:D2}s";

                return $"{time.Minutes:D1}m";
            }

            if (time.Minutes > 0)
            {
                if (time.Seconds > 0)
                    return $"{time.Minutes:D1}m {time.Seconds:D2}s";

                return $"{time.Minutes:D1}m";
            }

            if (time.Seconds > 9)
                return $"{time.Seconds:D2}s";

            return $"{time.Seconds:D1}s";
        }

        /// <summary>
        /// Client-only, returning at once on the server. Spawns maxloopIn particles, each placed on
        /// a sphere of radiusIn around a point 0.5 above blockposIn, with its own color drawn from
        /// the base and spread values.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSphere(IWorldAccessor worldIn, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn, float sizeIn)
        {
            if (worldIn.Side.IsServer()) return;

            Vec3d blockpos = blockposIn;

            AdvancedParticleProperties advancedParticleProperties = new AdvancedParticleProperties()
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
                Size = NatFloat.createUniform(sizeIn, 0.1f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                VertexFlags = 100,
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.35f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            advancedParticleProperties.Quantity.avg = 1.2f;
            advancedParticleProperties.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5f) / 4;
            advancedParticleProperties.Velocity[1].avg = (float)(0.3 + 0.3 * worldIn.Rand.NextDouble()) * 2;
            advancedParticleProperties.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5f) / 4;

            // Final velocity per axis is uniform around -0.4 with spread 0.8. Only the finishedIn
            // branch changes these averages.
            advancedParticleProperties.Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(-0.4f, 0.8f),
                    NatFloat.createUniform(-0.4f, 0.8f),
                    NatFloat.createUniform(-0.4f, 0.8f),
                };

            // Zero position spread, so each particle starts exactly at the basePos computed in the
            // loop.
            advancedParticleProperties.PosOffset[0].var = 0f;
            advancedParticleProperties.PosOffset[1].var = 0f;
            advancedParticleProperties.PosOffset[2].var = 0f;
            

            for (int i = 0; i < maxloopIn; i++)
            {
                // Rand.Next(n) yields 0 to n-1, so gift 1 red falls in 100 to 129. An alpha spread
                // of 1 always adds 0, while 2 adds 0 or 1.
                int randomr = rIn + worldIn.Rand.Next(randomrIn);
                int randomg = gIn + worldIn.Rand.Next(randomgIn);
                int randomb = bIn + worldIn.Rand.Next(randombIn);
                int randoma = aIn + worldIn.Rand.Next(randomaIn);

                // The color is converted to HSV because the particle takes HsvaColor, and alpha
                // goes in unchanged as the fourth entry.
                int[] randomcolor = ColorUtil.RgbToHsvInts(randomr, randomg, randomb);

                advancedParticleProperties.HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(randomcolor[0], 0),
                    NatFloat.createUniform(randomcolor[1], 0),
                    NatFloat.createUniform(randomcolor[2], 0),
                    NatFloat.createUniform(randoma, 0),
                };

                // Random point on the spheres surface
                Vec3d center = blockpos.AddCopy(0.0, 0.50, 0.0);
                // Random direction built from three values in -0.5..0.5 and normalized to length
                // 1, so scaling by the radius puts the particle on the sphere surface.
                Vec3f offset = new Vec3f(
                    (float)(worldIn.Rand.NextDouble() - 0.5f),
                    (float)(worldIn.Rand.NextDouble() - 0.5f),
                    (float)(worldIn.Rand.NextDouble() - 0.5f)
                ).Normalize();
                float spheresize = radiusIn;

                // Scale the offset by the desired random radius
                Vec3d ringPos = center.AddCopy(offset.X * spheresize, offset.Y * spheresize, offset.Z * spheresize);
                advancedParticleProperties.basePos.Set(ringPos.X, ringPos.Y, ringPos.Z);

                // Direction vector from particle position toward the center
                Vec3f dirToCenter = new Vec3f(
                    (float)(center.X - ringPos.X),
                    (float)(center.Y - ringPos.Y),
                    (float)(center.Z - ringPos.Z)
                ).Normalize();

                // Pushes the particle outward, opposite dirToCenter, at up to 250 units of speed,
                // with a shorter life and no terrain collision. OnGameTick passes false, so its
                // calls keep the random velocities.
                if (finishedIn)
                {
                    float v = 250.0f * (float)(worldIn.Rand.NextDouble());
                    Vec3f vel = dirToCenter * v;
                    advancedParticleProperties.Velocity[0].avg = -vel.X;
                    advancedParticleProperties.Velocity[1].avg = -vel.Y;
                    advancedParticleProperties.Velocity[2].avg = -vel.Z;

                    advancedParticleProperties.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    advancedParticleProperties.TerrainCollision = false;
                }

                // The same properties object is changed and passed again on each pass of the loop.
                worldIn.SpawnParticles(advancedParticleProperties);
            }
        }

        /// <summary>
        /// Same placement and coloring as the sphere method, but with a fixed size around 0.15.
        /// When finishedIn is set, velocity points toward the center at up to 50.
        /// </summary>
        protected void TrySpawnParticlesEntityCompletionSpherePulse(IWorldAccessor worldIn, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
        {
            if (worldIn.Side.IsServer()) return;

            Vec3d blockpos = blockposIn;

            AdvancedParticleProperties advancedParticleProperties = new AdvancedParticleProperties()
            {
                Quantity = NatFloat.createUniform(0.8f, 0.1f),
                Velocity = new NatFloat[]
                                {
                                    NatFloat.createUniform(0.2f, 0.4f),
                                    NatFloat.createUniform(0.2f, 0.4f),
                                    NatFloat.createUniform(0.2f, 0.4f),
                                },
                VelocityEvolve = new EvolvingNatFloat[]
                                {
                                   EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                                   EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                                   EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                                },
                Size = NatFloat.createUniform(0.15f, 0.1f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
                VertexFlags = 100,
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.35f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };


            advancedParticleProperties.Quantity.avg = 1.2f;

            advancedParticleProperties.Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(-0.4f, 0.8f),
                    NatFloat.createUniform(-0.4f, 0.8f),
                    NatFloat.createUniform(-0.4f, 0.8f),
                };

            advancedParticleProperties.PosOffset[0].var = 0f;
            advancedParticleProperties.PosOffset[1].var = 0f;
            advancedParticleProperties.PosOffset[2].var = 0f;


            for (int i = 0; i < maxloopIn; i++)
            {
                int randomr = rIn + worldIn.Rand.Next(randomrIn);
                int randomg = gIn + worldIn.Rand.Next(randomgIn);
                int randomb = bIn + worldIn.Rand.Next(randombIn);
                int randoma = aIn + worldIn.Rand.Next(randomaIn);

                int[] randomcolor = ColorUtil.RgbToHsvInts(randomr, randomg, randomb);

                advancedParticleProperties.HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(randomcolor[0], 0),
                    NatFloat.createUniform(randomcolor[1], 0),
                    NatFloat.createUniform(randomcolor[2], 0),
                    NatFloat.createUniform(randoma, 0),
                };

                // Random point on the spheres surface
                Vec3d center = blockpos.AddCopy(0.0, 0.50, 0.0);
                Vec3f offset = new Vec3f(
                    (float)(worldIn.Rand.NextDouble() - 0.5f),
                    (float)(worldIn.Rand.NextDouble() - 0.5f),
                    (float)(worldIn.Rand.NextDouble() - 0.5f)
                ).Normalize();
                float spheresize = radiusIn;

                // Scale the offset by the desired random radius
                Vec3d ringPos = center.AddCopy(offset.X * spheresize, offset.Y * spheresize, offset.Z * spheresize);
                advancedParticleProperties.basePos.Set(ringPos.X, ringPos.Y, ringPos.Z);

                // Direction vector from particle position toward the center
                Vec3f dirToCenter = new Vec3f(
                    (float)(center.X - ringPos.X),
                    (float)(center.Y - ringPos.Y),
                    (float)(center.Z - ringPos.Z)
                ).Normalize();

                if (finishedIn)
                {
                    // Unlike the sphere method, the velocity is not negated, so particles move
                    // inward. A random draw of 0.4 gives speed 20 toward the center.
                    float v = 50.0f * (float)(worldIn.Rand.NextDouble());
                    Vec3f vel = dirToCenter * v;
                    advancedParticleProperties.Velocity[0].avg = vel.X;
                    advancedParticleProperties.Velocity[1].avg = vel.Y;
                    advancedParticleProperties.Velocity[2].avg = vel.Z;

                    advancedParticleProperties.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    advancedParticleProperties.TerrainCollision = false;
                }

                worldIn.SpawnParticles(advancedParticleProperties);
            }
        }
    }
}
