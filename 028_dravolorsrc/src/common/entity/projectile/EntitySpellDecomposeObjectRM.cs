/*
 * Implements a short-lived spell entity whose whole life runs through OnGameTick. Each tick picks
 * particle colours by whether the entity code path contains a giftofthemage1 or giftofthemage2
 * segment, emits pulse particles on the client, and adds frame time toward whole seconds. When the
 * second count reaches its limit, the server scans a small area for dead non-player agents with a
 * health behaviour, drops one rot item at each with positive max health, marks them despawnable,
 * and the entity dies. ToBytes and FromBytes carry the counters in a fixed order, and GetInfoText
 * formats the remaining time.
 */
using System;
using System.IO;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.system.enums.spells;

namespace dravolor.src.common.entity.projectile;

/// <summary>
/// Spell Code
/// </summary>
public class EntitySpellDecomposeObjectRM : EntityAgent
{
    /// <summary>
    /// Holds the client API; it is null on the server. GetInfoText dereferences it without a check,
    /// so that method relies on running client side.
    /// </summary>
    protected ICoreClientAPI? capi;
    /// <summary>
    /// Collects tick durations; once it passes one second it is reset to zero, which drops the
    /// leftover fraction.
    /// </summary>
    private float oneSecAccum = 0;
    private long lastCollidedTotalMs;
    public new static string NAME => nameof(EntitySpellDecomposeObjectRM);
    /// <summary>
    /// Measured in seconds; TimeLapseLivedCollided multiplies it by 1000 to compare against
    /// milliseconds.
    /// </summary>
    private long TotalTimeToLiveCollided { get; set; }
    public int ManaCost { get; set; }
    /// <summary>
    /// The tick kills the entity once this reaches 2, and the info text shows 10 minus its value as
    /// charges left.
    /// </summary>
    public float ModifiedTimeToLive { get; set; }
    public int TimeLived { get; set; }
    public int SecondsAlive { get; set; }
    public override byte[] LightHsv => base.LightHsv;
    public override float MaterialDensity => 1000;
    public override bool ApplyGravity => true;
    public long Duration { get; set; }
    /// <summary>
    /// Initialize sets this to 1, so the area scan and despawn happen on the first whole second.
    /// </summary>
    public int MaxSecondsToBeAlive { get; set; }
    public EntitySpellDecomposeObjectRM() { }

    public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d) {
        // Base initialization runs first so that Code and World are available to the steps below.
        base.Initialize(properties, api, InChunkIndex3d);
        capi = api as ICoreClientAPI;

        if (this.Code.Path.Contains(ESpellNames.giftofthemage1.ToString())) {
            LightHsv = new byte[] { 36, 7, 4 };
        }

        if (this.Code.Path.Contains(ESpellNames.giftofthemage2.ToString())) {
            LightHsv = new byte[] { 36, 7, 4 };
        }

        // Set to 3 × 60 = 180 seconds.
        this.TotalTimeToLiveCollided = 3 * 60;
        // Starts the TimeLapseLivedCollided window at the moment of initialization.
        this.lastCollidedTotalMs = this.World.ElapsedMilliseconds;
        MaxSecondsToBeAlive = 1;
    }

    public override string GetInfoText() {
        StringBuilder infotext = new StringBuilder();

        infotext.AppendLine("================================");

        // Remaining seconds are MaxSecondsToBeAlive minus SecondsAlive, for example 1 − 0 = 1
        // gives "1s". Once the count reaches the limit the value is zero or less and shows "0s".
        infotext.AppendLine(Lang.Get("Time Remaining: {0}", GetRemainingTime(capi.World.Player.Entity, MaxSecondsToBeAlive - SecondsAlive)));
        infotext.AppendLine("");
        infotext.AppendLine(Lang.Get("Charges Left: {0}", 10f - ModifiedTimeToLive));
        infotext.AppendLine("================================");
        return infotext.ToString();
    }

    // Call base.ToBytes when overriding
    public override void ToBytes(BinaryWriter writer, bool forClient) {
        base.ToBytes(writer, forClient);
        // The field order after the base data must match FromBytes exactly: int, float, int, int.
        // Duration and MaxSecondsToBeAlive are not written.
        writer.Write(ManaCost);
        writer.Write((float)ModifiedTimeToLive);
        writer.Write(TimeLived);
        writer.Write(SecondsAlive);
    }

    // Call base.FromBytes when overriding
    public override void FromBytes(BinaryReader reader, bool fromServer) {
        base.FromBytes(reader, fromServer);
        ManaCost = reader.ReadInt32();
        ModifiedTimeToLive = reader.ReadSingle();
        TimeLived = reader.ReadInt32();
        SecondsAlive = reader.ReadInt32();
    }

    public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode) {
        base.OnInteract(byEntity, itemslot, hitPosition, mode);
    }

    public override void OnGameTick(float dt) {
        base.OnGameTick(dt);
        var targetedPos = this.Pos.XYZ;

        // These are default colour and spread values that each giftofthemage branch overrides. The
        // four radii are passed positionally as the random ranges for R, G, B and alpha.
        int r = 100;
        int g = 50;
        int b = 180;
        int a = 120;
        int randomradii = 25;
        int decreaemntradii = 5;
        int randomzraddii = 150;
        int decreasezradii = 135;
        string colorType = EnumMagicElement.rust.ToString();

        if (this.Code.Path.Contains($"-giftofthemage1-")) {
            // Worked example for this branch: R = 50 + Next(25) gives 50–74, G = 100 + Next(30)
            // gives 100–129, and alpha = 120 + Next(135) gives 120–254.
            r = 50;
            g = 100;
            b = 180;
            a = 120;
            randomradii = 25;
            decreaemntradii = 30;
            randomzraddii = 150;
            decreasezradii = 135;
            colorType = EnumMagicElement.fire.ToString();
        }

        // This branch uses the same colour numbers as giftofthemage1; only the element name
        // differs.
        if (this.Code.Path.Contains($"-giftofthemage2-")) {
            r = 50;
            g = 100;
            b = 180;
            a = 120;
            randomradii = 25;
            decreaemntradii = 30;
            randomzraddii = 150;
            decreasezradii = 135;
            colorType = EnumMagicElement.water.ToString();
        }

        //Stops if its basically dead, this is what runs its despawn
        //This gives you a perfect second inbetween the Sphereparticles below
        oneSecAccum += dt;
        // The check is strictly greater than one second. At about 60 ticks per second (dt ≈
        // 0.0167), roughly 60 ticks pass before the counter crosses 1.
        if (oneSecAccum > 1f) {
            this.SecondsAlive++;
            if (this.SecondsAlive >= this.MaxSecondsToBeAlive) {
                // Only the server spawns rot items and flags corpses; on the client this block is
                // skipped and the entity just dies.
                if (Api.World.Side.IsServer()) {
                    var entities = AOEGetAllEntities(Api.World, base.Pos.XYZ, 2);
                    foreach (Entity entity in entities) {
                        if (entity is EntityAgent entityagent) {
                            // Only agents that are already dead are handled; living ones in range
                            // are untouched.
                            if (!entity.Alive) {
                                if (entity.HasBehavior<EntityBehaviorHealth>()) {
                                    EntityBehaviorHealth? entityBehaviorHealth = entityagent.GetBehavior<EntityBehaviorHealth>();
                                    // The check uses the maximum health, not the current health,
                                    // so any dead agent with a positive max health drops one rot
                                    // item.
                                    float? health = entityBehaviorHealth.MaxHealth;
                                    EntityPos entityPos = entityagent.Pos;

                                    if (health > 0) {
                                        var item = entityagent.World.GetItem(new AssetLocation($"game:rot"));
                                        // The rot item is placed half a block offset on each axis
                                        // from the corpse position.
                                        entityagent.World.SpawnItemEntity(new ItemStack(item, 1), new Vec3d(entityPos.X + 0.5, entityPos.Y + 0.5, entityPos.Z + 0.5));
                                    }

                                    // This flag is set for every dead agent with a health
                                    // behaviour, even when no rot item was spawned.
                                    entityagent.AllowDespawn = true;
                                }
                            }
                        }
                    }
                }

                // Die does not return from the method. The particle burst and the
                // ModifiedTimeToLive check below still run in this same tick.
                this.Die(EnumDespawnReason.Removed);
            }

            // These once-per-second bursts pass finished as false, so they keep the shared random
            // velocity. giftofthemage1 spawns one batch at radius 0.5 with size 0.1;
            // giftofthemage2 spawns two batches at radius 0.75 with size 0.2.
            if (this.Code.Path.Contains($"-giftofthemage1-")) {
                TrySpawnParticlesEntityCompletionSphere(Api.World, 1, false, targetedPos, r, g, b, a, randomradii, decreaemntradii, randomzraddii, decreasezradii, 0.5f, 0.1f);
            }
            if (this.Code.Path.Contains($"-giftofthemage2-")) {
                TrySpawnParticlesEntityCompletionSphere(Api.World, 2, false, targetedPos, r, g, b, a, randomradii, decreaemntradii, randomzraddii, decreasezradii, 0.75f, 0.2f);
            }

            if (this.ModifiedTimeToLive >= 2) {
                Die(EnumDespawnReason.Removed);
                // Returning here skips the accumulator reset and the TimeLived increment.
                return;
            }

            // Resetting to zero discards any overshoot; for example, an accumulated 1.03 becomes 0
            // rather than 0.03.
            oneSecAccum = 0;
            this.TimeLived++;
        }

        //Particle Spawning
        //Pulsating spawners
        if (this.Code.Path.Contains($"-giftofthemage1-")) {
            // Pulse particles are emitted on every tick rather than once per second. Passing
            // finished as true gives them an inward speed; the radius is 0.25 for giftofthemage1
            // and 0.5 for giftofthemage2.
            TrySpawnParticlesEntityCompletionSpherePulse(Api.World, 1, true, targetedPos, r, g, b, a, randomradii, decreaemntradii, randomzraddii, decreasezradii, 0.25f);
        }
        if (this.Code.Path.Contains($"-giftofthemage2-")) {
            TrySpawnParticlesEntityCompletionSpherePulse(Api.World, 2, true, targetedPos, r, g, b, a, randomradii, decreaemntradii, randomzraddii, decreasezradii, 0.5f);
        }

        //Animation
        if (!AnimManager.ActiveAnimationsByAnimCode.ContainsKey("spin")) {
            AnimationMetaData animdata = new AnimationMetaData() { Code = "spin", Animation = "spin", AnimationSpeed = 2f, }.Init();
            animdata.EaseInSpeed = 1000f;
            animdata.EaseOutSpeed = 1000f;
            this.AnimManager.StartAnimation(animdata);
        }
    }

    /// <summary>
    /// The search is centred half a block above the position on each axis and uses the same
    /// horizontal and vertical range. The filter keeps only non-player agents and excludes both
    /// spell object types, so spell entities are never treated as corpses.
    /// </summary>
    protected Entity[] AOEGetAllEntities(IWorldAccessor worldIn, Vec3d posIn, float distance) {
        var distanceFloat = distance;
        var entities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), distanceFloat, distanceFloat, (Entity e) => {
            return e is not EntityPlayer && e is EntityAgent && e is not EntitySpellManaRegenObjectRM && e is not EntitySpellDecomposeObjectRM;
        });
        return entities;
    }

    /// <summary>
    /// Returns true while still inside the window. For example, starting at 10 000 ms with 180 s,
    /// it is true until the elapsed time reaches 190 000 ms and false from then on.
    /// </summary>
    public bool TimeLapseLivedCollided() {
        if (lastCollidedTotalMs + TotalTimeToLiveCollided * 1000L <= World.ElapsedMilliseconds) return false;
        else return true;
    }

    /// <summary>
    /// Takes seconds and converts them to milliseconds. Worked examples: 75 gives "1m 15s", 60
    /// gives "1m", 12 gives "12s", 5 gives "5s", and 7200 gives "2h 00m 00s". Zero or a negative
    /// value gives "0s".
    /// </summary>
    public static string GetRemainingTime(EntityPlayer player, float maxduration) {
        var durationseconds = maxduration;

        // convert to millseconds
        float durationMs = durationseconds * 1000f;

        if (durationMs <= 0)
            return "0s";

        var t = TimeSpan.FromMilliseconds(durationMs);

        if (t.Hours > 9)
            return $"{t.Hours:D2}h {t.Minutes:D2}m {t.Seconds:D2}s";

        if (t.Hours > 0)
            return $"{t.Hours:D1}h {t.Minutes:D2}m {t.Seconds:D2}s";

        if (t.Minutes > 9) {
            if (t.Seconds > 0)
                return $"{t.Minutes:D1}m {t.Seconds:D2}s";
            else
                return $"{t.Minutes:D1}m";
        }

        if (t.Minutes > 0) {
            if (t.Seconds > 0)
                return $"{t.Minutes:D1}m {t.Seconds:D2}s";
            else
                return $"{t.Minutes:D1}m";
        }

        if (t.Seconds > 9)
            return $"{t.Seconds:D2}s";

        return $"{t.Seconds:D1}s";
    }

    /// <summary>
    /// Runs on the client only. It builds one shared particle template, then for each loop picks a
    /// random colour and a random point on a sphere of radiusIn around a spot half a block above
    /// blockposIn. When finishedIn is true, the particles are pushed away from the centre at up to
    /// 250 units.
    /// </summary>
    protected void TrySpawnParticlesEntityCompletionSphere(IWorldAccessor worldIn, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn, float sizeIn) {
        if (worldIn.Side.IsServer()) {
            return;
        }

        var blockpos = blockposIn;
        var particleProperties = new AdvancedParticleProperties() {
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[3] {
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f),
                NatFloat.createUniform(-0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[3] {
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
            EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(sizeIn, 0.1f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.0f),
            VertexFlags = 100,
            GravityEffect = NatFloat.createUniform(0, 0),
            LifeLength = NatFloat.createUniform(0.35f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false
        };
        particleProperties.Quantity.avg = 1.2f;
        particleProperties.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
        particleProperties.Velocity[1].avg = (float)(0.3 + 0.3 * worldIn.Rand.NextDouble()) * 2f;
        particleProperties.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4f;
        // This replaces the whole Velocity array, so the three averages set just above do not
        // reach the spawned particles.
        particleProperties.Velocity = new NatFloat[3] {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        // Zero position spread makes each particle appear exactly at basePos.
        particleProperties.PosOffset[0].var = 0f;
        particleProperties.PosOffset[1].var = 0f;
        particleProperties.PosOffset[2].var = 0f;
        for (int i = 0; i < maxloopIn; i++) {
            int finalR = rIn + worldIn.Rand.Next(randomrIn);
            int finalG = gIn + worldIn.Rand.Next(randomgIn);
            int finalB = bIn + worldIn.Rand.Next(randombIn);
            int finalA = aIn + worldIn.Rand.Next(randomaIn);
            // The random RGB is converted to HSV for HsvaColor, while alpha is used directly. Each
            // value gets zero variance, so every particle in a spawn shares the picked colour.
            int[] hsv = ColorUtil.RgbToHsvInts(finalR, finalG, finalB);

            particleProperties.HsvaColor = new NatFloat[]  {
                NatFloat.createUniform(hsv[0], 0f),
                NatFloat.createUniform(hsv[1], 0f),
                NatFloat.createUniform(hsv[2], 0),
                NatFloat.createUniform(finalA, 0f)
            };

                var newPos = blockpos.AddCopy(0, 0.5, 0);
                // A random direction is made from three components in −0.5..0.5 and normalized to
                // unit length.
                Vec3f directionVector = (new Vec3f(
                    (float)(worldIn.Rand.NextDouble() - 0.5),
                    (float)(worldIn.Rand.NextDouble() - 0.5),
                    (float)(worldIn.Rand.NextDouble() - 0.5)
                )).Normalize();
                float radius = radiusIn;
                // Places the particle on the sphere surface. For example, radius 0.5 with
                // direction (1,0,0) puts it at the position plus (0.5, 0.5, 0).
                Vec3d finalpos = newPos.AddCopy(directionVector.X * radius, directionVector.Y * radius, directionVector.Z * radius);
                particleProperties.basePos.Set(finalpos.X, finalpos.Y, finalpos.Z);
                // This vector points from the surface back toward the centre.
                Vec3f directionOutward = (new Vec3f(
                (float)(newPos.X - finalpos.X),
                    (float)(newPos.Y - finalpos.Y),
                    (float)(newPos.Z - finalpos.Z)
                )).Normalize();

                if (finishedIn == true) {
                    float scale = (250 * (float)worldIn.Rand.NextDouble());
                    Vec3f velocityVec3f = directionOutward * scale;
                    // Negating the inward vector makes the particle velocity point outward from
                    // the centre.
                    particleProperties.Velocity[0].avg = -velocityVec3f.X;
                    particleProperties.Velocity[1].avg = -velocityVec3f.Y;
                    particleProperties.Velocity[2].avg = -velocityVec3f.Z;
                    particleProperties.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    particleProperties.TerrainCollision = false;
                }

                // The same properties object is mutated and spawned on each loop, so values set in
                // one iteration carry into the next.
                worldIn.SpawnParticles(particleProperties);
            }
        }

    /// <summary>
    /// Works the same way as the sphere method but uses a fixed size of 0.15. When finishedIn is
    /// true it does not negate the vector, so particles move toward the centre at up to 50 units.
    /// </summary>
    protected void TrySpawnParticlesEntityCompletionSpherePulse(IWorldAccessor worldIn,int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn,int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn) {
        if (worldIn.Side.IsServer()) return;

        var blockpos = blockposIn;
        var particleProperties = new AdvancedParticleProperties() {
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[] {
                NatFloat.createUniform(0.2f, 0.4f),
                NatFloat.createUniform(0.2f, 0.4f),
                NatFloat.createUniform(0.2f, 0.4f)
            },
            VelocityEvolve = new EvolvingNatFloat[]{
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
            },
            Size = NatFloat.createUniform(0.15f, 0.1f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1.0f),
            VertexFlags = 100,
            GravityEffect = NatFloat.createUniform(0, 0),
            LifeLength = NatFloat.createUniform(0.35f, 0.05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false,
        };

        particleProperties.Quantity.avg = 1.2f;
        particleProperties.Velocity = new NatFloat[3] {
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f),
            NatFloat.createUniform(-0.4f, 0.8f)
        };
        particleProperties.PosOffset[0].var = 0f;
        particleProperties.PosOffset[1].var = 0f;
        particleProperties.PosOffset[2].var = 0f;
        for (var i = 0; i < maxloopIn; i++) {
            int finalR = rIn + worldIn.Rand.Next(randomrIn);
            int finalG = gIn + worldIn.Rand.Next(randomgIn);
            int finalB = bIn + worldIn.Rand.Next(randombIn);
            int finalA = aIn + worldIn.Rand.Next(randomaIn);
            int[] hsv = ColorUtil.RgbToHsvInts(finalR, finalG, finalB);

            particleProperties.HsvaColor = new NatFloat[]  {
                NatFloat.createUniform(hsv[0], 0f),
                NatFloat.createUniform(hsv[1], 0f),
                NatFloat.createUniform(hsv[2], 0),
                NatFloat.createUniform(finalA, 0f)
            };

                var newPos = blockpos.AddCopy(0, 0.5, 0);
                Vec3f directionVector = (new Vec3f(
                    (float)(worldIn.Rand.NextDouble() - 0.5),
                    (float)(worldIn.Rand.NextDouble() - 0.5),
                    (float)(worldIn.Rand.NextDouble() - 0.5)
                )).Normalize();
                float radius = radiusIn;
                Vec3d finalpos = newPos.AddCopy(directionVector.X * radius, directionVector.Y * radius, directionVector.Z * radius);
                particleProperties.basePos.Set(finalpos.X, finalpos.Y, finalpos.Z);
                Vec3f directionOutward = (new Vec3f(
                (float)(newPos.X - finalpos.X),
                    (float)(newPos.Y - finalpos.Y),
                    (float)(newPos.Z - finalpos.Z)
                )).Normalize();

                // Without the negation used in the sphere method, the velocity here keeps the
                // inward direction from the sphere surface to its centre.
                if (finishedIn == true) {
                    float scale = (50 * (float)worldIn.Rand.NextDouble());
                    Vec3f velocityVec3f = directionOutward * scale;
                    particleProperties.Velocity[0].avg = velocityVec3f.X;
                    particleProperties.Velocity[1].avg = velocityVec3f.Y;
                    particleProperties.Velocity[2].avg = velocityVec3f.Z;
                    particleProperties.LifeLength = NatFloat.createUniform(0.25f, 0.05f);
                    particleProperties.TerrainCollision = false;
                }

                worldIn.SpawnParticles(particleProperties);
            }
        }
    }
