/*
 * Drives a short-lived, spinning spell object that carries an element and repeatedly damages
 * living entities close to it. Initialize picks a light colour from the entity code path and
 * starts a fixed 300-second lifetime clock. OnGameTick picks particle colours and an element from
 * hyphen-delimited spell names in the code path, then spawns an outward particle burst every tick.
 * About once per second it damages living entities within range on the server, spawns a second,
 * tighter burst, and counts that second toward removal if any living target was present. The
 * entity removes itself after ten such counted seconds or when the 300-second window has passed.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace dravolor.src.common.entity.projectile;

/// <summary>
/// Note is shortter lived and wont drop any explosion stuff
/// attacking effect to attack passing entities
/// </summary>
public class EntitySpellAttackingObjectRM : EntityAgent
{
    #region "Public Props"
    public static string NAME { get; } = "EntitySpellAttackingObjectRM";
    /// <summary>
    /// Increases by one for each one-second cycle in which a living target was in range; once it
    /// reaches 10 the entity removes itself.
    /// </summary>
    public float ModifiedTimeToLive { get; set; }
    /// <summary>
    /// Counts every completed one-second cycle, whether or not any target was present.
    /// </summary>
    public int TimeLived { get; set; }
    public override byte[] LightHsv
    {
        get
        {
            return base.LightHsv;
        }

    }
    public override float MaterialDensity => 1000;

    public override bool ApplyGravity => true;
    #endregion

    #region "private props"
    /// <summary>
    /// Holds the client API on the client; on the server the `as` cast leaves it null.
    /// </summary>
    protected ICoreClientAPI capi;

    /// <summary>
    /// Sums tick deltas and is set back to zero after passing one second, so any overshoot is
    /// dropped: 1.05 becomes 0, not 0.05.
    /// </summary>
    private float oneSecAccum = 0;
    /// <summary>
    /// Lifetime in seconds; TimeLapseLivedCollided multiplies it by 1000 to compare against world
    /// milliseconds.
    /// </summary>
    private long TotalTimeToLiveCollided { get; set; }
    private long lastCollidedTotalMs = 0;
    #endregion
    public EntitySpellAttackingObjectRM()
    {
    }

    public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
    {
        base.Initialize(properties, api, InChunkIndex3d);
        capi = api as ICoreClientAPI;

        // Each check is independent, so if a path contains several names the last match wins; a
        // path with none keeps the base light. These tests look for the bare name, without the
        // hyphens used in OnGameTick.
        if (Code.Path.Contains(ESpellNames.voidpulse1.ToString())) LightHsv = new byte[] { 1, 4, 5 };
        if (Code.Path.Contains(ESpellNames.inferno1.ToString())) LightHsv = new byte[] { 0, 7, 5 };
        if (Code.Path.Contains(ESpellNames.torrent1.ToString())) LightHsv = new byte[] { 41, 7, 5 };
        if (Code.Path.Contains(ESpellNames.cyclone1.ToString())) LightHsv = new byte[] { 0, 0, 5 };
        if (Code.Path.Contains(ESpellNames.earthquake1.ToString())) LightHsv = new byte[] { 4, 7, 5 };
        if (Code.Path.Contains(ESpellNames.staticshock1.ToString())) LightHsv = new byte[] { 10, 7, 5 };
        if (Code.Path.Contains(ESpellNames.frostbite1.ToString())) LightHsv = new byte[] { 39, 7, 5 };
        if (Code.Path.Contains(ESpellNames.sylvanwrath1.ToString())) LightHsv = new byte[] { 19, 7, 5 };
        if (Code.Path.Contains(ESpellNames.arcanesurge1.ToString())) LightHsv = new byte[] { 52, 7, 5 };
        // 300 seconds from the timestamp below, meaning removal after 300,000 ms even if no target
        // is ever hit.
        TotalTimeToLiveCollided = 300;
        lastCollidedTotalMs = World.ElapsedMilliseconds;
    }



    /// <summary>
    /// Return info text for the block. This will be shown when the player is targeting this entity and pressing the "ctrl" key. Return null or an empty string to show nothing.
    /// </summary>
    /// <returns></returns>
    public override string GetInfoText()
    {
        // Returns an empty string on every call, so targeting this entity shows no info text.
        StringBuilder sb = new StringBuilder();
        return sb.ToString();
    }

    #region "IO overrides"
    /// <summary>
    /// The write order must match FromBytes exactly: base data, then the float, then the int.
    /// </summary>
    public override void ToBytes(BinaryWriter writer, bool forClient)
    {
        base.ToBytes(writer, forClient);
        writer.Write(ModifiedTimeToLive);
        writer.Write(TimeLived);
    }

    public override void FromBytes(BinaryReader reader, bool fromServer)
    {
        base.FromBytes(reader, fromServer);
        ModifiedTimeToLive = reader.ReadSingle();
        TimeLived = reader.ReadInt32();
    }
    #endregion
    #region "Interactions"  
    public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
    {
        base.OnInteract(byEntity, itemslot, hitPosition, mode);
    }
    #endregion

    /// <summary>
    /// On Tick
    /// </summary>
    /// <param name="dt"></param>
    public override void OnGameTick(float dt)
    {
        base.OnGameTick(dt);
        Vec3d spinPos = Pos.XYZ;
        // Default colours and element used when no spell segment matches. For example, red is 58
        // plus Rand.Next(5), giving 58 to 62.
        int r = 58, g = 34, b = 10, a = 120, rr = 5, rg = 5, rb = 5, ra = 135;
        string element = EnumMagicElement.rust.ToString();

        // Every block is checked in turn, so a later match overwrites an earlier one.
        if (Code.Path.Contains("-inferno1-"))
        {
            r = 150; g = 0; b = 0; a = 220; rr = 155; rg = 105; rb = 15; ra = 35;
            element = EnumMagicElement.fire.ToString();
        }
        if (Code.Path.Contains("-torrent1-"))
        {
            r = 0; g = 0; b = 150; a = 220; rr = 0; rg = 100; rb = 150; ra = 35;
            element = EnumMagicElement.water.ToString();
        }
        if (Code.Path.Contains("-cyclone1-"))
        {
            r = 150; g = 150; b = 150; a = 220; rr = 15; rg = 15; rb = 15; ra = 35;
            element = EnumMagicElement.wind.ToString();
        }
        if (Code.Path.Contains("-earthquake1-"))
        {
            r = 110; g = 70; b = 40; a = 220; rr = 15; rg = 15; rb = 0; ra = 35;
            element = EnumMagicElement.earth.ToString();
        }
        if (Code.Path.Contains("-staticshock1-"))
        {
            r = 150; g = 150; b = 0; a = 220; rr = 35; rg = 35; rb = 0; ra = 35;
            element = EnumMagicElement.lightning.ToString();
        }
        if (Code.Path.Contains("-frostbite1-"))
        {
            r = 0; g = 150; b = 180; a = 220; rr = 0; rg = 10; rb = 20; ra = 35;
            element = EnumMagicElement.frost.ToString();
        }
        if (Code.Path.Contains("-sylvanwrath1-"))
        {
            r = 0; g = 100; b = 0; a = 220; rr = 30; rg = 100; rb = 30; ra = 35;
            element = EnumMagicElement.nature.ToString();
        }
        if (Code.Path.Contains("-arcanesurge1-"))
        {
            r = 100; g = 0; b = 100; a = 220; rr = 50; rg = 20; rb = 50; ra = 35;
            element = EnumMagicElement.arcane.ToString();
        }
        // first spawn
        TrySpawnParticlesEntityCompletionSphere(Api.World, 2, true, spinPos, r, g, b, a, rr, rg, rb, ra, 2.75f);

        // Becomes true only when the second area query below finds a living entity.
        bool attacked = false;
        oneSecAccum += dt;
        // The cycle runs on the first tick after the accumulated time passes one second.
        if (oneSecAccum > 1)
        {

            // Damage is dealt only on the server. Every element uses the same base damage value,
            // and the element string is parsed back into its enum value.
            foreach (Entity entityIn in AOEGetAllEntities(Api.World, Pos.XYZ, 3f))
            {
                if (entityIn.Alive)
                {
                    if (Api.World.Side.IsServer())
                    {
                        entityIn.ReceiveDamage(
                            new ElementalDamageSource()
                            {
                                Source = EnumDamageSource.Entity,
                                Type = EnumDamageType.Injury,
                                ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), element)
                            }, DravoLor.configSpell.VOIDPULSE1_BASE_DAMAGE
                            );
                    }

                }
            }
            // second spawn
            TrySpawnParticlesEntityCompletionSphere(Api.World, 10, false, spinPos, r, g, b, a, rr, rg, rb, ra, .5F);
            // Queried again after the damage pass, so only entities still alive at this point mark
            // the cycle as attacked.
            foreach (Entity entityIn in AOEGetAllEntities(Api.World, Pos.XYZ, 3f))
            {
                if (entityIn.Alive)
                {
                    attacked = true;
                }
            }
            // Ten attacked cycles bring ModifiedTimeToLive to 10, which triggers removal below.
            if (attacked == true)
            {
                ModifiedTimeToLive += 1;
            }
            oneSecAccum = 0;
            TimeLived += 1;
        }


        //spin
        if (!AnimManager.ActiveAnimationsByAnimCode.ContainsKey("spin"))
        {
            // Started only when "spin" is not already active, so the animation is not restarted on
            // every tick.
            var animMeta = new AnimationMetaData() { Code = "spin", Animation = "spin", AnimationSpeed = 15.0f }.Init();
            animMeta.EaseInSpeed = 1000;
            animMeta.EaseOutSpeed = 1000;
            AnimManager.StartAnimation(animMeta);
        }


        // The target-count limit is checked before the lifetime window, so it can end the entity
        // early.
        if (ModifiedTimeToLive >= 10)
        {
            this.Die(EnumDespawnReason.Removed);
            return;
        }
        // While still inside the lifetime window the tick ends here and the entity stays alive.
        if (TimeLapseLivedCollided() == true)
        {
            return;
        }

        // Reached only after the lifetime window has expired.
        this.Die(EnumDespawnReason.Removed);
        lastCollidedTotalMs = World.ElapsedMilliseconds;
    }

    /// <summary>
    /// Spawns maxloopIn particles on the surface of a sphere around the position, each with its own
    /// randomized colour; finishedIn switches them to a fast outward burst.
    /// </summary>
    protected void TrySpawnParticlesEntityCompletionSphere(IWorldAccessor worldIn, int maxloopIn, bool finishedIn, Vec3d blockposIn, int rIn, int gIn, int bIn, int aIn, int randomrIn, int randomgIn, int randombIn, int randomaIn, float radiusIn)
    {
        // Particles are visual only, so the server skips this work entirely.
        if (worldIn.Side.IsServer())
        {
            return;
        }

        Vec3d blockPos = blockposIn;


        AdvancedParticleProperties particle1;
        particle1 = new AdvancedParticleProperties
        {
            Quantity = NatFloat.createUniform(0.8f, 0.1f),
            Velocity = new NatFloat[]
                {
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f),
                    NatFloat.createUniform(-0.2f, 0.4f)
                },
            VelocityEvolve = new EvolvingNatFloat[] // This particle will smooth down significantly and end up nice and slow.
                {
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f),
                    EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.2f)
                },
            Size = NatFloat.createUniform(.35f, .12f),
            SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.4f),
            OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -1),
            VertexFlags = 100,
            GravityEffect = NatFloat.createUniform(0.0f, 0.0f),
            LifeLength = NatFloat.createUniform(.35f, .05f),
            ParticleModel = EnumParticleModel.Quad,
            SelfPropelled = true,
            DieInLiquid = false,
            DieInAir = false,
        };

        particle1.Quantity.avg = 1.2f;
        particle1.Velocity[0].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4;
        particle1.Velocity[1].avg = (float)(0.30f + 0.30f * worldIn.Rand.NextDouble()) * 2;
        particle1.Velocity[2].avg = (float)(worldIn.Rand.NextDouble() - 0.5) / 4;
        particle1.Velocity = new NatFloat[]
        {
                    NatFloat.createUniform(-0.4f, 0.8f),
                    NatFloat.createUniform(-0.4f, 0.8f),
                    NatFloat.createUniform(-0.4f, 0.8f)
        };
        // With zero position variance, each particle starts exactly at the basePos set inside the
        // loop.
        particle1.PosOffset[0].var = 0;
        particle1.PosOffset[1].var = 0;
        particle1.PosOffset[2].var = 0;


        for (int i = 0; i < maxloopIn; i++)
        {

            int r;
            int g;
            int b;
            int a;
            // Rand.Next(n) yields 0 to n-1, so each channel ranges from its base to base + random
            // - 1, with red, green and blue capped at 255. For example, red 150 with random 155
            // gives 150 to 255.
            r = Math.Min(255, (int)(int)(rIn + (worldIn.Rand.Next(randomrIn))));
            g = Math.Min(255, (int)(int)(gIn + (worldIn.Rand.Next(randomgIn))));
            b = Math.Min(255, (int)(int)(bIn + (worldIn.Rand.Next(randombIn))));
            a = (int)(int)(aIn + (worldIn.Rand.Next(randomaIn)));
            var hsv = ColorUtil.RgbToHsvInts(r, g, b);

            particle1.HsvaColor = new NatFloat[]
            {
                        NatFloat.createUniform(hsv[0], 0),
                        NatFloat.createUniform(hsv[1], 0),
                        NatFloat.createUniform(hsv[2], 0),
                        NatFloat.createUniform(a, 0)
            };

            // The sphere is centred half a block above the given position.
            Vec3d pos = blockPos.AddCopy(0, 0.5, 0);

            // A random vector inside a cube is normalized to unit length, so scaling it by the
            // radius places the particle on the sphere surface. With radiusIn 2.75, every particle
            // starts 2.75 blocks from the centre.
            Vec3f spawnDir = new Vec3f(
                (float)(worldIn.Rand.NextDouble() - 0.5),
                (float)(worldIn.Rand.NextDouble() - 0.5),
                (float)(worldIn.Rand.NextDouble() - 0.5)
            ).Normalize();

            float radius = radiusIn;

            Vec3d spawnPos = pos.AddCopy(
                spawnDir.X * radius,
                spawnDir.Y * radius,
                spawnDir.Z * radius
            );
            particle1.basePos.Set(spawnPos.X, spawnPos.Y, spawnPos.Z);

            // A unit vector pointing from the spawn point back toward the centre.
            Vec3f inward = new Vec3f(
            (float)(pos.X - spawnPos.X),
             (float)(pos.Y - spawnPos.Y),
            (float)(pos.Z - spawnPos.Z)
           ).Normalize();
            // Negating inward times a random speed from 0 to 250 makes the particles fly outward.
            // Because particle1 is reused across the loop, these settings carry into later
            // iterations.
            if (finishedIn == true)
            {
                float desiredSpeed = 250f * (float)worldIn.Rand.NextDouble();
                Vec3f velocity = inward * desiredSpeed;

                particle1.Velocity[0].avg = -velocity.X;
                particle1.Velocity[1].avg = -velocity.Y;
                particle1.Velocity[2].avg = -velocity.Z;
                particle1.LifeLength = NatFloat.createUniform(.25f, .05f);
                particle1.TerrainCollision = false;
            }
            // Spawns one batch per iteration, using the colour and position set in this pass.
            worldIn.SpawnParticles(particle1);
        }
    }

    /// <summary>
    /// The search centre is shifted 0.5 on each axis, and distance serves as both the horizontal
    /// and vertical range.
    /// </summary>
    protected Entity[] AOEGetAllEntities(IWorldAccessor worldIn, Vec3d posIn, float distance)
    {
        float eval = distance;
        Entity[] targets = worldIn.GetEntitiesAround(
                    posIn.AddCopy(0.5f, 0.5f, 0.5f),
                    eval,
                    eval,
                    iv);
        return targets;
    }
    /// <summary>
    /// Filters out players, this entity itself, other spell attacking objects and mana regen
    /// objects, so the area effect only reaches other entities.
    /// </summary>
    bool iv(Entity e) {
        EntityItem et = e as EntityItem;
        return ((et == null || e != null) && !(e is EntityPlayer) && e != this && !e.Code.Path.Contains("spellattackingobject-") && !(e.Code.Path.Contains("spellmanaregenobject-")));
    }
    /// <summary>
    /// Returns true while fewer than TotalTimeToLiveCollided seconds have passed since
    /// lastCollidedTotalMs. With 300, that is until 300,000 ms have elapsed.
    /// </summary>
    public bool TimeLapseLivedCollided()
    {
        if (lastCollidedTotalMs + (TotalTimeToLiveCollided * 1000) > World.ElapsedMilliseconds)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Formats maxduration, in seconds, as text. For example, 3725 gives "1h 02m 05s", 75 gives "1m
    /// 15s" and 120 gives "2m".
    /// </summary>
    public static string GetRemainingTime(EntityPlayer player, float maxduration)
    {
        float nowms = maxduration;

        float remainingDurationMs = (float)(nowms * 1000);


        // Zero or negative durations return "0s" before any formatting.
        if (remainingDurationMs <= 0) return "0s";

        TimeSpan t = TimeSpan.FromMilliseconds(remainingDurationMs);


        // Hours past nine are padded to two digits, and minutes and seconds are always two digits
        // once hours are shown.
        if (t.Hours > 9)
            return $"{t.Hours:D2}h {t.Minutes:D2}m {t.Seconds:D2}s";

        if (t.Hours > 0)
            return $"{t.Hours:D1}h {t.Minutes:D2}m {t.Seconds:D2}s";

        if (t.Minutes > 9)
           if (t.Seconds > 0)
                return $"{t.Minutes:D1}m {t.Seconds:D2}s";
           else
                return $"{t.Minutes:D1}m";

        // A whole number of minutes omits the seconds part, e.g. 180 seconds gives "3m".
        if (t.Minutes > 0)
            if (t.Seconds > 0)
                return $"{t.Minutes:D1}m {t.Seconds:D2}s";
            else
                return $"{t.Minutes:D1}m";

        if (t.Seconds > 9)
            return $"{t.Seconds:D2}s";

        // Under ten seconds shows a single digit, and fractions are cut off by TimeSpan.Seconds,
        // so 0.4 gives "0s" and 1.9 gives "1s".
        return $"{t.Seconds:D1}s";
    }
}
