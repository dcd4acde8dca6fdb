/*
 * Runs a stationary spell zone whose element is chosen by matching spell names in the entity's
 * code path. Initialize sets the glow and starts a 300-second lifetime clock. Each tick,
 * OnGameTick removes the zone on the server once its caster is gone and sprays element-coloured
 * particles on the client through TrySpawnParticlesEntityCompletionSphere. About once a second it
 * also damages the entities found by AOEGetAllEntities that CanDamageTarget allows.
 * ModifiedTimeToLive and TimeLived travel with the entity through ToBytes and FromBytes, and the
 * zone is removed when ModifiedTimeToLive reaches 10 or the clock runs out. GetRemainingTime is a
 * standalone duration formatter.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entity.projectile
{
    /// <summary>
    /// Non-collidable entity with update for tps
    /// </summary>
    public class EntitySpellAttackingObjectRM : EntityAgent
    {
        // Entity info
        public static string NAME { get; } = "EntitySpellAttackingObjectRM";
        // Server Side!
        public Entity FiredBy;


        // Client side!
        protected ICoreClientAPI capi;

        /// <summary>
        /// Counts the seconds in which at least one live entity other than the zone stood within 3
        /// blocks, the caster included. OnGameTick removes the zone once this reaches 10, so a zone
        /// occupied the whole time lasts about ten seconds.
        /// </summary>
        public float ModifiedTimeToLive { get; set; }
        /// <summary>
        /// Incremented once per one-second pulse and carried through ToBytes and FromBytes.
        /// </summary>
        public int TimeLived { get; set; }
        public override byte[] LightHsv => base.LightHsv;
        public override float MaterialDensity => 1000;
        /// <summary>
        /// Gravity is off, so the zone stays at the height where it was placed.
        /// </summary>
        public override bool ApplyGravity => false;
        /// <summary>
        /// Lifetime limit in seconds; TimeLapseLivedCollided multiplies it by 1000 to compare it
        /// with World.ElapsedMilliseconds.
        /// </summary>
        private long TotalTimeToLiveCollided { get; set; }


        /// <summary>
        /// Sums tick durations. When the total passes one second the pulse runs and the total is
        /// reset to zero, which drops any overshoot, so pulses come slightly later than once per
        /// second.
        /// </summary>
        private float oneSecAccum;

        /// <summary>
        /// World time in milliseconds from which the lifetime limit is measured; Initialize sets it
        /// to the creation time.
        /// </summary>
        private long lastCollidedTotalMs;

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            // The cast yields null on the server, so capi is only set on the client.
            capi = api as ICoreClientAPI;

            // Each matching name overwrites LightHsv, so if a path held several names the last
            // check below wins; a path matching none keeps the base light.
            if (this.Code.Path.Contains(ESpellNames.voidpulse1.ToString()))
            {
                LightHsv = new byte[] { 1, 4, 5 }; // heatable and glows
            }

            if (this.Code.Path.Contains(ESpellNames.inferno1.ToString()))
            {
                LightHsv = new byte[] { 0, 7, 5 }; // heatable and glows
            }

            if (this.Code.Path.Contains(ESpellNames.torrent1.ToString()))
            {
                LightHsv = new byte[] { 41, 7, 5 }; // heatable and glows
            }

            if (this.Code.Path.Contains(ESpellNames.cyclone1.ToString()))
            {
                LightHsv = new byte[] { 0, 0, 5 }; // heatable and glows
            }

            // sand is 246 7 5
            if (this.Code.Path.Contains(ESpellNames.earthquake1.ToString()))
            {
                LightHsv = new byte[] { 4, 7, 5 }; // heatable and glows
            }

            if (this.Code.Path.Contains(ESpellNames.staticshock1.ToString()))
            {
                LightHsv = new byte[] { 10, 7, 5 }; // heatable and glows
            }

            if (this.Code.Path.Contains(ESpellNames.frostbite1.ToString()))
            {
                LightHsv = new byte[] { 39, 7, 5 }; // heatable and glows
            }

            if (this.Code.Path.Contains(ESpellNames.sylvanwrath1.ToString()))
            {
                LightHsv = new byte[] { 19, 7, 5 }; // heatable and glows
            }

            if (this.Code.Path.Contains(ESpellNames.arcanesurge1.ToString()))
            {
                // imbue
                LightHsv = new byte[] { 52, 7, 5 }; // heatable and glows
            }

            // Together with lastCollidedTotalMs set to the current time, TimeLapseLivedCollided
            // turns false 300 seconds after Initialize.
            TotalTimeToLiveCollided = 300;
            lastCollidedTotalMs = World.ElapsedMilliseconds;
        }

        public override string GetInfoText()
        {
            // Nothing is appended, so the info text is always an empty string.
            StringBuilder infotext = new StringBuilder();

            return infotext.ToString();
        }

        public override void ToBytes(BinaryWriter writer, bool forClient)
        {
            // The two extra values follow the base data, and FromBytes must read them back in the
            // same order and types (float, then int) or every later read shifts. FiredBy is not
            // part of this data.
            base.ToBytes(writer, forClient);
            writer.Write(ModifiedTimeToLive); // Override TTL defaults
            writer.Write(TimeLived);
        }

        public override void FromBytes(BinaryReader reader, bool fromServer)
        {
            base.FromBytes(reader, fromServer);
            ModifiedTimeToLive = reader.ReadSingle();
            TimeLived = reader.ReadInt32();
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            base.OnInteract(byEntity, itemslot, hitPosition, mode);
        }

        public override void OnGameTick(float dt)
        {

            base.OnGameTick(dt);
            // check owner
            if (World.Side == EnumAppSide.Server)
            {
                // On the server, a zone whose caster is null or dead is removed at once, before
                // any particles or damage. The client skips this check because FiredBy is not sent
                // by ToBytes.
                if (FiredBy == null || !FiredBy.Alive)
                {
                    this.Die(EnumDespawnReason.Removed);
                    return;
                }
            }


            // init for all
            Vec3d BlockPos = base.Pos.XYZ;
            // These are the colour, per-channel random spread and element used when the path
            // matches none of the spells below. Each channel ends up as base plus a random value
            // from 0 to spread−1; for example, alpha is 120 plus 0..134.
            int R = 58;
            int G = 34;
            int B = 10;
            int A = 120;
            int randomR = 5;
            int randomG = 5;
            int randomB = 5;
            int randomA = 135;
            // Kept as a string and parsed back to EnumMagicElement when damage is dealt; it always
            // parses because it comes from the enum's own ToString.
            string elType = EnumMagicElement.rust.ToString();

            // Here the names are matched with hyphens around them, unlike the bare names in
            // Initialize. As there, a later match overrides an earlier one.
            if (this.Code.Path.Contains("-inferno1-"))
            {
                R = 150;
                G = 0;
                B = 0;
                A = 220;
                randomR = 155; //Yellow
                randomG = 105;
                randomB = 15;
                randomA = 35;
                elType = EnumMagicElement.fire.ToString();
            }

            if (this.Code.Path.Contains("-torrent1-"))
            {
                R = 0;
                G = 0;
                B = 150;
                A = 220;
                randomR = 0;
                randomG = 100;
                randomB = 150;
                randomA = 35;
                elType = EnumMagicElement.water.ToString();
            }

            if (this.Code.Path.Contains("-cyclone1-"))
            {
                R = 150;
                G = 150;
                B = 150;
                A = 220;
                randomR = 15;
                randomG = 15;
                randomB = 15;
                randomA = 35;
                elType = EnumMagicElement.wind.ToString();
            }

            if (this.Code.Path.Contains("-earthquake1-"))
            {
                R = 110;
                G = 70;
                B = 40;
                A = 220;
                randomR = 15;
                randomG = 15;
                randomB = 0;
                randomA = 35;
                elType = EnumMagicElement.earth.ToString();
            }

            // static shock = altaanian yellow
            if (this.Code.Path.Contains("-staticshock1-"))
            {
                R = 150;
                G = 150;
                B = 0;
                A = 220;
                randomR = 35; //Yellow
                randomG = 35;
                randomB = 0;
                randomA = 35;
                elType = EnumMagicElement.lightning.ToString();
            }

            if (this.Code.Path.Contains("-frostbite1-"))
            {
                R = 0;
                G = 150;
                B = 180;
                A = 220;
                randomR = 0;
                randomG = 10;
                randomB = 20;
                randomA = 35;
                elType = EnumMagicElement.frost.ToString();
            }

            if (this.Code.Path.Contains("-sylvanwrath1-"))
            {
                R = 0;
                G = 100;
                B = 0;
                A = 220;
                randomR = 30;
                randomG = 100;
                randomB = 30;
                randomA = 35;
                elType = EnumMagicElement.nature.ToString();
            }

            if (this.Code.Path.Contains("-arcanesurge1-"))
            {
                R = 100;
                G = 0;
                B = 100;
                A = 220;
                randomR = 50;
                randomG = 20;
                randomB = 50;
                randomA = 35;
                elType = EnumMagicElement.arcane.ToString();
            }

            // Called every tick on both sides, but the method returns at once on the server. It
            // spawns two particles per tick on a sphere of radius 2.75, which finishedIn = true
            // sends outward.
            TrySpawnParticlesEntityCompletionSphere(Api.World, 2, true, BlockPos, R, G, B, A, randomR, randomG, randomB, randomA, 2.75f);

            oneSecAccum += dt;
            // The check is strictly greater than one second, and the reset below discards whatever
            // the total exceeded it by.
            if (oneSecAccum > 1.0)
            {

                // the spell is same size always, so 10 TTL is the max duration, even if we are in a TL field
                // Do Damage
                foreach (Entity entity in AOEGetAllEntities(this.Api.World, this.Pos.XYZ, 3f))
                {
                    // The caster is never hit by its own zone. When FiredBy is null, as on the
                    // client, no entity is skipped here.
                    if (FiredBy != null && entity.EntityId == FiredBy.EntityId) continue;
                    // If FiredBy is null or not an EntityAgent, the cast passes null, and
                    // CanDamageTarget then lets player targets through regardless of the PVP
                    // setting.
                    if (!this.CanDamageTarget(FiredBy as EntityAgent, entity)) continue;


                    if (entity.Alive)
                    {
                        // Damage is dealt only on the server; the client walks the same loop
                        // without effect.
                        if (Api.World.Side.IsServer())
                        {
                            // Every element deals the same flat amount from the
                            // VOIDPULSE1_BASE_DAMAGE config value. The hit is tagged with the
                            // zone's element and credited to the caster.
                            entity.ReceiveDamage(new ElementalDamageSource
                            {
                                Source = Vintagestory.API.Common.EnumDamageSource.Entity,
                                SourceEntity = FiredBy,
                                Type = Vintagestory.API.Common.EnumDamageType.Injury,
                                ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), elType)
                            },
                            DravoLor.configSpell.VOIDPULSE1_BASE_DAMAGE
                            );
                        }

                    }
                }

                // Particles, 1 extra 0.5 every round
                TrySpawnParticlesEntityCompletionSphere(Api.World, 10, false, BlockPos, R, G, B, A, randomR, randomG, randomB, randomA, 0.5f);

                // increase TTL if there is a player in it, including self
                bool isLive = false;
                // This loop has no owner or PVP filter, so any live entity within 3 blocks, the
                // caster included, marks the second as occupied.
                foreach (Entity entity in AOEGetAllEntities(this.Api.World, this.Pos.XYZ, 3f))
                {
                    if (entity.Alive)
                    {
                        isLive = true;
                    }
                }

                if (isLive)
                {
                    // Only occupied seconds count toward the limit of 10 checked below. An empty
                    // zone therefore ends only through the 300-second limit or the owner check.
                    ModifiedTimeToLive++;
                }

                // The reset happens after the pulse, so the next pulse needs another full second
                // of ticks.
                oneSecAccum = 0;

                // track lived
                TimeLived++;
            }

            // Start animation if not started
            if (!this.AnimManager.ActiveAnimationsByAnimCode.ContainsKey("spin"))
            {
                // Started whenever "spin" is not active, so it is restarted if it ever stops. Ease
                // speeds of 1000 make it start and stop almost at once.
                AnimationMetaData animationMetaData = new AnimationMetaData()
                {
                    Code = "spin",
                    Animation = "spin",
                    AnimationSpeed = 15f
                }.Init();
                animationMetaData.EaseInSpeed = 1000;
                animationMetaData.EaseOutSpeed = 1000;
                this.AnimManager.StartAnimation(animationMetaData);
            }

            // Remove animation on collision or TTL (self)

            if (ModifiedTimeToLive >= 10)
            {
                // Both sides run the pulse that increments this value and both check it here, so
                // either side can remove the zone.
                this.Die(EnumDespawnReason.Removed); //  die server and client
            }
            else
            {
                // dont see a reason to collapse, it would still do collision check
                if (TimeLapseLivedCollided())
                {
                    // Still within 300 seconds of lastCollidedTotalMs, so the zone lives on.
                    return;
                }
                else
                {
                    // tick server & client
                    this.Die(EnumDespawnReason.Removed);
                    lastCollidedTotalMs = World.ElapsedMilliseconds;
                }
            }
        }

        /// <summary>
        /// Spawns a sphere of particles around a blockpos and moved inward.
        /// </summary>
        /// <param name="worldIn"></param>
        /// <param name="maxloopIn"></param>
        /// <param name="finishedIn"></param>
        /// <param name="blockposIn"></param>
        /// <param name="rIn"></param>
        /// <param name="gIn"></param>
        /// <param name="bIn"></param>
        /// <param name="aIn"></param>
        /// <param name="randomrIn"></param>
        /// <param name="randomgIn"></param>
        /// <param name="randombIn"></param>
        /// <param name="randomaIn"></param>
        /// <param name="radiusIn"></param>
        protected void TrySpawnParticlesEntityCompletionSphere(IWorldAccessor worldIn, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn,
            int randomgIn,
            int randombIn,
            int randomaIn,
            float radiusIn
            )
        {
            // Particles are visual only, and nothing is spawned on the server.
            if (worldIn.Side.IsServer()) return;

            Vec3d vec = blockposIn;

            // One properties object is reused for every particle in the loop. Each pass overwrites
            // the colour and position, plus velocity and life length when finishedIn is set, so
            // anything not overwritten carries over from the previous particle.
            AdvancedParticleProperties advancedParticleProperties = new AdvancedParticleProperties()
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
                Size = NatFloat.createUniform(0.35f, 0.12f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1f),
                VertexFlags = 250,
                GravityEffect = NatFloat.createUniform(0f, 0f),
                LifeLength = NatFloat.createUniform(0.35f, 0.05f),
                ParticleModel = EnumParticleModel.Quad,
                SelfPropelled = true,
                DieInLiquid = false,
                DieInAir = false
            };

            advancedParticleProperties.Quantity.avg = 1.2f;
            advancedParticleProperties.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4;
            advancedParticleProperties.Velocity[1].avg = (float)(0.3 + 0.3 * worldIn.Rand.NextDouble()) * 2;
            advancedParticleProperties.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4;
            // These uniform ranges, centred on -0.4 with variance 0.8 on each axis, are the
            // velocities particles keep when finishedIn is false.
            advancedParticleProperties.Velocity = new NatFloat[]
            {
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f),
                NatFloat.createUniform(-0.4f, 0.8f)
            };
            // Zero positional spread, so each particle starts exactly at basePos.
            advancedParticleProperties.PosOffset[0].var = 0f;
            advancedParticleProperties.PosOffset[1].var = 0f;
            advancedParticleProperties.PosOffset[2].var = 0f;

            // for particles
            for (int i = 0; i < maxloopIn; i++)
            {

                // https://stackoverflow.com/questions/5837572/generate-a-random-point-within-a-circle-uniformly
                // generate from center
                int r = Math.Min(255, rIn + worldIn.Rand.Next(randomrIn));
                // Random.Next(spread) yields 0 to spread−1, and a spread of 0 adds nothing. For
                // example, cyclone red is 150 + 0..14, giving 150 to 164. Red, green and blue are
                // capped at 255, so inferno red 150 + 0..154 gives 150 to 255.
                int g = Math.Min(255, gIn + worldIn.Rand.Next(randomgIn));
                int b = Math.Min(255, bIn + worldIn.Rand.Next(randombIn));
                int a = aIn + worldIn.Rand.Next(randomaIn);

                // need hsv for vs
                int[] col = ColorUtil.RgbToHsvInts((int)r, (int)g, (int)b);

                // Zero variance pins each particle to exactly the drawn colour. Alpha is passed
                // through unconverted, since only red, green and blue go through RgbToHsvInts.
                advancedParticleProperties.HsvaColor = new NatFloat[]
                {
                    NatFloat.createUniform(col[0], 0),
                    NatFloat.createUniform(col[1], 0),
                    NatFloat.createUniform(col[2], 0),
                    NatFloat.createUniform(a, 0)
                };

                // The sphere's centre sits half a block above the given position.
                Vec3d newPosition = vec.AddCopy(0, 0.5, 0);

                //generate from radius
                var dir = new Vec3f(
                    (float)(worldIn.Rand.NextDouble() - 0.5),
                    (float)(worldIn.Rand.NextDouble() - 0.5),
                    (float)(worldIn.Rand.NextDouble() - 0.5)).Normalize();

                float radius = (float)radiusIn;
                // A normalised random direction times the radius puts the spawn point on the
                // sphere's surface; with radius 2.75 every point lies 2.75 blocks from the centre.
                Vec3d generated1 = newPosition.AddCopy(dir.X * radius, dir.Y * radius, dir.Z * radius);

                advancedParticleProperties.basePos.Set(
                    generated1.X, generated1.Y, generated1.Z);

                // Unit vector pointing from the spawn point back toward the centre.
                var dir2 = new Vec3f(
                   (float)(newPosition.X - generated1.X),
                   (float)(newPosition.Y - generated1.Y),
                   (float)(newPosition.Z - generated1.Z)).Normalize();

                if (finishedIn)
                {
                    // randomize speed a little for more interesting effect
                    float speed = 250 * (float)worldIn.Rand.NextDouble();

                    var particleVelocity = dir2 * speed;

                    // Negating dir2 makes the average velocity point away from the centre, at a
                    // speed drawn between 0 and 250.
                    advancedParticleProperties.Velocity[0].avg = -particleVelocity.X;
                    advancedParticleProperties.Velocity[1].avg = -particleVelocity.Y;
                    advancedParticleProperties.Velocity[2].avg = -particleVelocity.Z;

                    // Particles that fly outward get a shorter life than the 0.35 set above.
                    advancedParticleProperties.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    advancedParticleProperties.TerrainCollision = false;
                }

                // One spawn call per pass, so maxloopIn sets how many calls are made: 2 per tick
                // and 10 per pulse.
                worldIn.SpawnParticles(advancedParticleProperties);
            }
        }

        protected Entity[] AOEGetAllEntities(IWorldAccessor worldIn, Vec3d posIn, float distance)
        {
            float f = distance;
            // Searches a range of distance blocks, both horizontally and vertically, around posIn
            // offset by 0.5 on each axis.
            Entity[] entities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), f, f,
            delegate (Entity e)
            {
                // Excludes this zone and every spell attacking object or mana-regen object by code
                // path. Overlapping zones therefore neither damage each other nor count as
                // occupants.
                return e != this && !e.Code.Path.Contains("spellattackingobject-") && !e.Code.Path.Contains("spellmanaregenobject-");
            });

            return entities;
        }

        /// <summary>
        /// Checks if total ms since last collided is greater than the threshhold
        /// </summary>
        /// <returns>True if still lived recently collided, false if not</returns>
        public bool TimeLapseLivedCollided()
        {
            // For example, with lastCollidedTotalMs at 10,000, the check stays true until
            // ElapsedMilliseconds reaches 310,000.
            if (this.lastCollidedTotalMs + this.TotalTimeToLiveCollided * 1000 > this.World.ElapsedMilliseconds)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get remaining time as formatted string
        /// </summary>
        /// <param name="player"></param>
        /// <param name="maxduration">Total max duration in seconds</param>
        /// <returns>time remaining formatted (4.5s 1m 20s , 1h 3s, etc..)</returns>
        public static string GetRemainingTime(EntityPlayer player, float maxduration)
        {
            float totalDurationInSeconds = maxduration;
            float totalDurationInMilliseconds = totalDurationInSeconds * 1000;

            // Zero or negative durations give "0s".
            if (totalDurationInMilliseconds <= 0)
            {
                return "0s";
            }

            // Only whole units are shown, and fractions of a second are dropped, so 4.5 gives
            // "4s".
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(totalDurationInMilliseconds);

            // More than 9 hours are shown with two digits and 1 to 9 hours with one; for example,
            // 3723 seconds gives "1h 02m 03s".
            if (timeSpan.Hours > 9)
            {
                return $"{timeSpan.Hours:D2}h {timeSpan.Minutes:D2}m {timeSpan.Seconds:D2}s";
            }
            else if (timeSpan.Hours > 0)
            {
                return $"{timeSpan.Hours:D1}h {timeSpan.Minutes:D2}m {timeSpan.Seconds:D2}s";
            }
            else if (timeSpan.Minutes > 9)
            {
                // The minute branches drop the seconds when they are zero: 600 seconds gives
                // "10m", and 75 seconds gives "1m 15s".
                if (timeSpan.Seconds > 0)
                {
                    return $"{timeSpan.Minutes:D1}m {timeSpan.Seconds:D2}s";
                }
                else
                {
                    return $"{timeSpan.Minutes:D1}m";
                }
            }
            else if (timeSpan.Minutes > 0)
            {
                if (timeSpan.Seconds > 0)
                {
                    return $"{timeSpan.Minutes:D1}m {timeSpan.Seconds:D2}s";
                }
                else
                {
                    return $"{timeSpan.Minutes:D1}m";
                }
            }
            else if (timeSpan.Seconds > 9)
            {
                return $"{timeSpan.Seconds:D2}s";
            }
            else
            {
                return $"{timeSpan.Seconds:D1}s";
            }
        }

        protected bool CanDamageTarget(EntityAgent attacker, Entity target)
        {
            // Null or dead targets are never damaged.
            if (target == null || !target.Alive)
            {
                return false;
            }

            if (!(target is EntityPlayer))
            {
                // Any non-player target can be damaged, whoever the attacker is.
                return true;
            }

            if (attacker is EntityPlayer)
            {
                // One player hurts another only when the MAGICSYSTEM_PVP_ENABLED config flag is
                // on.
                return DravoLor.config.MAGICSYSTEM_PVP_ENABLED;
            }

            // A player target with a null or non-player attacker can always be damaged.
            return true;
        }
    }
}
