/*
 * Runs a summoned object as a gravity-bound entity that lives a fixed 300 seconds and then removes
 * itself. A player with an empty right hand can pick it up to get a matching item stack.
 * Explosion-rune variants hit nearby non-player entities with rust damage instead. Initialize sets
 * the start of the lifetime, OnGameTick counts seconds and enforces the limit, and GetInfoText
 * shows the remaining time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using dravolor.src.system.effects;

using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.ModLoader;
using cairo;
using ProtoBuf;
using Newtonsoft.Json;
using dravolor.src.system.ext;
using dravolor.src.system.enums.ui.hud;
using dravolor.src.client.ui.hud;
using dravolor.src.system.enums.spells;

namespace dravolor.src.common.entity.projectile;

/// <summary>
/// Summoned object entity; its kind (tool, food, rune and so on) is read from substrings of its
/// code path.
/// </summary>
public class EntitySpellSummonedObjectRM : EntityAgent
{
    public static string NAME { get; } = "EntitySpellSummonedObjectRM";
    protected ICoreClientAPI capi = null;


    public override float MaterialDensity
    {
        get { return 100; }
    }
    /// <summary>
    /// Written and read by ToBytes/FromBytes, so it travels with the entity's saved and synced
    /// state.
    /// </summary>
    public float ModifiedTimeToLive { get; set; }
    /// <summary>
    /// Whole seconds of life counted by OnGameTick; GetInfoText subtracts it from
    /// TotalTimeToLiveCollided to show time left.
    /// </summary>
    public int TimeLived { get; set; }

    /// <summary>
    /// Returns the base value unchanged; Initialize assigns the ultimate-weapon light through it.
    /// </summary>
    public override byte[] LightHsv => base.LightHsv;

    public override bool ApplyGravity
    {
        get { return true;}
    }
    /// <summary>
    /// Lifetime in seconds; Initialize sets it to 300 and TimeLapseLivedCollided multiplies it by
    /// 1000 to compare in milliseconds.
    /// </summary>
    private long TotalTimeToLiveCollided { get; set; }
    /// <summary>
    /// Kept in the entity's Attributes tree under "modifiedDamage" and read as the damage amount
    /// for the explosion runes.
    /// </summary>
    public float ModifiedDamage
    {
        get { return Attributes.GetFloat("modifiedDamage"); }
        set { Attributes.SetFloat("modifiedDamage", value); }
    }


    public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
    {
        base.Initialize(properties, api, InChunkIndex3d);
        // Stays null on the server, because the cast only succeeds for a client API.
        capi = api as ICoreClientAPI;

        // Any code path containing "ultimateweapon" gets a light with value 22 and zero hue and
        // saturation.
        if (this.Code.Path.Contains("ultimateweapon")){ this.LightHsv = new byte[] { 0, 0, 22 }; }
        this.TotalTimeToLiveCollided = 300L;
        // Marks the start of the lifetime window that TimeLapseLivedCollided measures; without it
        // the window would start at 0 ms world time.
        this.lastCollidedTotalMs = this.World.ElapsedMilliseconds;

    }

    public override string GetInfoText()
    {
        StringBuilder b = new StringBuilder();
        b.AppendLine("================================");
        // Remaining seconds are 300 minus TimeLived, e.g. 175 seconds lived gives 125, shown as
        // "2m 05s"; this uses capi, which is only set on the client.
        b.AppendLine(Lang.Get("Time remaining: {0}", GetRemainingTime(capi.World.Player.Entity, (TotalTimeToLiveCollided - TimeLived))));
        // Runes get no pickup hint, since OnInteract gives no matching special case for them.
        if (!this.Code.Path.Contains("-runeofexplosion"))
        {
            b.AppendLine("");
            b.AppendLine(Lang.Get("Main hand must be free to pick this up."));
        }
        b.AppendLine("================================");
        return b.ToString();
    }

    public override void ToBytes(BinaryWriter writer, bool forClient)
    {
        // Base data goes first, then ModifiedTimeToLive and TimeLived; FromBytes must read them in
        // the same order.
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

    public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
    {
        base.OnInteract(byEntity, itemslot, hitPosition, mode);

        // Pickup needs both a player and an empty right-hand slot; other interactions only get the
        // base behavior.
        if (byEntity is EntityPlayer)
        {
            EntityPlayer player = byEntity as EntityPlayer;
            ItemSlot slot = player.RightHandItemSlot;
            if (slot.Empty)
            {

                // Default item code is built from the second code part, e.g.
                // "dravolor:summonedobject-<part>-unstable".
                Item item = this.World.GetItem(new AssetLocation("dravolor:summonedobject-" + this.FirstCodePart(1) + "-unstable"));
                // Tool names take a different item code: the last character is dropped and "game:"
                // is used, e.g. a part "pickaxe2" gives
                // "game:pickaxe-summonedobject-pickaxe2-unstable".
                string str = this.FirstCodePart(1);
                if (str.Contains("axe") || str.Contains("hoe") || str.Contains("knife") || str.Contains("pickaxe") || str.Contains("saw") || str.Contains("shovel"))
                {
                    item = this.World.GetItem(new AssetLocation("game:" + str.Substring(0, str.Length - 1) + "-summonedobject-" + this.FirstCodePart(1) + "-unstable"));
                }
                // No item matches this code, so nothing is given and the entity stays in the
                // world.
                if (item == null) { return; }
                // Stack size depends on the code path, and later checks override earlier ones:
                // food1 and food2 give 16, food3 gives 8, summonerssoul gives 3, anything else
                // gives 1.
                int q = 1;
                if (this.Code.Path.Contains("-food1")) { q = 16; }
                if (this.Code.Path.Contains("-food2")) { q = 16; }
                if (this.Code.Path.Contains("-food3")) { q = 8; }
                if (this.Code.Path.Contains("-summonerssoul")) { q = 3; }




                slot.Itemstack = new ItemStack(item, q);
                // Marks the slot changed so the new stack gets synced, and then the entity
                // despawns as picked up.
                slot.MarkDirty();
                this.Die(EnumDespawnReason.PickedUp);
            }
        }

    }


    public override void OnGameTick(float dt)
    {
        base.OnGameTick(dt);

        // Restarts the "fall" loop whenever it is not active; ease speeds of 1000 make it start
        // and stop almost at once.
        if (!this.AnimManager.ActiveAnimationsByAnimCode.ContainsKey("fall"))
        {
            AnimationMetaData data = new AnimationMetaData { Code = "fall", Animation = "fall", AnimationSpeed = 3f }.Init();
            data.EaseInSpeed = 1000f;
            data.EaseOutSpeed = 1000f;
            this.AnimManager.StartAnimation(data);
        }

        //////////---------------TIMELEFT--------------
 
            oneSecAccum += dt;
            // Counts one second each time more than 1 s of tick time builds up; resetting to zero
            // drops the surplus, so each count covers at least one second.
            if (oneSecAccum > 1f)
            {
                oneSecAccum = 0f;
                TimeLived++;
            }


                        // The first rune variant pulses every 0.25 s within radius 2; the second
                        // variant below does the same within radius 4.
                        if (this.Code.Path.Contains("-runeofexplosion1"))
        {
            oneSecAccum2 += dt;
            if (oneSecAccum2 > 0.25f)
            {

                foreach (Entity entity in AOEGetAllEntities(this.Api.World, Pos.XYZ, 2))
                {
                    if (entity.Alive)
                    {
                        // Damage, particles and death run only on the server; the client still
                        // ticks the timer but changes nothing here.
                        if(this.Api.World.Side.IsServer())
                        {
                            if (entity.HasBehavior<EntityBehaviorHealth>())
                            {
                                Entity en = entity;
                                // Each alive non-player with a health behavior takes
                                // ModifiedDamage as injury; parsing the name of rust back into the
                                // enum yields rust itself.
                                en.ReceiveDamage(new ElementalDamageSource
                                {
                                    Source = EnumDamageSource.Internal,
                                    Type = EnumDamageType.Injury,
                                    ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), EnumMagicElement.rust.ToString())
                                }, ModifiedDamage);
                                                
                                                ////////----------VFX------------
                                                    SimpleParticleProperties simpleParticleProperties = ExplosionParticles.ExplosionFireParticles;
                                                // baseVel is 15 / 3 = 5, so MinQuantity is 500 and
                                                // AddQuantity is (int)(20 × 15^0.75) ≈ (int)152.4 =
                                                // 152.
                                                int num2 = 15; float baseVel = (float)num2 / 3f;
                                                simpleParticleProperties.MinPos.Set(this.Pos.X,this.Pos.Y,this.Pos.Z);
                                                simpleParticleProperties.MinQuantity = 100f * baseVel;
                                                simpleParticleProperties.AddQuantity = (int)(20.0 * Math.Pow((double)num2, 0.75));
                                                AdvancedParticleProperties advancedParticleProperties = ExplosionParticles.ExplosionFireTrailCubicles;
                                                // Velocity per axis with baseVel 5: X and Z average
                                                // 0 with spread 7.25, and Y averages 5.2 with spread
                                                // 6.45, so the burst goes mainly upward.
                                                advancedParticleProperties.Velocity = new NatFloat[]
                                                {
                                                    NatFloat.createUniform(0f, 1f + baseVel * 1.25f),
                                                    NatFloat.createUniform(0.2f + baseVel, 0.2f + baseVel * 1.25f),
                                                    NatFloat.createUniform(0f, 1f + baseVel * 1.25f)
                                                };
                                                advancedParticleProperties.basePos.Set(this.Pos.X, this.Pos.Y, this.Pos.Z);
                                                advancedParticleProperties.GravityEffect = NatFloat.createUniform(1.5f, 0.25f);
                                                // Life length is 7.5 ± 0.5 and quantity is 125 ± 25,
                                                // both scaled from baseVel 5.
                                                advancedParticleProperties.LifeLength = NatFloat.createUniform(1.5f * baseVel, 0.5f);
                                                advancedParticleProperties.Quantity = NatFloat.createUniform(25f * baseVel, 25f);
                                                // num3 is 5^0.75 ≈ 3.34, so the main particle size
                                                // is about 1.17 ± 0.40, and the secondary size is
                                                // 0.15 × 5^0.15 ≈ 0.19.
                                                float num3 = (float)Math.Pow((double)baseVel, 0.75);
                                                advancedParticleProperties.Size = NatFloat.createUniform(0.35f * num3, 0.12f * num3);
                                                advancedParticleProperties.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow((double)baseVel, 0.15), 0.015f * num3);
                                                this.Api.World.SpawnParticles(simpleParticleProperties, null);
                                                this.Api.World.SpawnParticles(advancedParticleProperties, null);

                                                // Dies inside the loop, so the rune is spent once it
                                                // hits something; any further entities in the same
                                                // scan are still processed.
                                                this.Die();
                            }
                        }
                    }
                }
                // The rune timer resets after every scan, whether or not anything was hit.
                oneSecAccum2 = 0f;
            }
        }


        if (this.Code.Path.Contains("-runeofexplosion2"))
        {
            oneSecAccum2 += dt;
            if (oneSecAccum2 > 0.25f)
            {

                foreach (Entity entity in AOEGetAllEntities(this.Api.World, Pos.XYZ, 4))
                {
                    if (entity.Alive)
                    {
                        if(this.Api.World.Side.IsServer())
                        {
                            if (entity.HasBehavior<EntityBehaviorHealth>())
                            {
                                Entity en = entity;
                                en.ReceiveDamage(new ElementalDamageSource
                                {
                                    Source = EnumDamageSource.Internal,
                                    Type = EnumDamageType.Injury,
                                    ElementalType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), EnumMagicElement.rust.ToString())
                                }, ModifiedDamage);
                                                
                                                ////////----------VFX------------
                                                    SimpleParticleProperties simpleParticleProperties = ExplosionParticles.ExplosionFireParticles;
                                                int num2 = 15; float baseVel = (float)num2 / 3f;
                                                simpleParticleProperties.MinPos.Set(this.Pos.X,this.Pos.Y,this.Pos.Z);
                                                simpleParticleProperties.MinQuantity = 100f * baseVel;
                                                simpleParticleProperties.AddQuantity = (int)(20.0 * Math.Pow((double)num2, 0.75));
                                                AdvancedParticleProperties advancedParticleProperties = ExplosionParticles.ExplosionFireTrailCubicles;
                                                advancedParticleProperties.Velocity = new NatFloat[]
                                                {
                                                    NatFloat.createUniform(0f, 1f + baseVel * 1.25f),
                                                    NatFloat.createUniform(0.2f + baseVel, 0.2f + baseVel * 1.25f),
                                                    NatFloat.createUniform(0f, 1f + baseVel * 1.25f)
                                                };
                                                advancedParticleProperties.basePos.Set(this.Pos.X, this.Pos.Y, this.Pos.Z);
                                                advancedParticleProperties.GravityEffect = NatFloat.createUniform(1.5f, 0.25f);
                                                advancedParticleProperties.LifeLength = NatFloat.createUniform(1.5f * baseVel, 0.5f);
                                                advancedParticleProperties.Quantity = NatFloat.createUniform(25f * baseVel, 25f);
                                                float num3 = (float)Math.Pow((double)baseVel, 0.75);
                                                advancedParticleProperties.Size = NatFloat.createUniform(0.35f * num3, 0.12f * num3);
                                                advancedParticleProperties.SecondaryParticles[0].Size = NatFloat.createUniform(0.15f * (float)Math.Pow((double)baseVel, 0.15), 0.015f * num3);
                                                this.Api.World.SpawnParticles(simpleParticleProperties, null);
                                                this.Api.World.SpawnParticles(advancedParticleProperties, null);

                                                this.Die();
                            }
                        }
                    }
                }
                oneSecAccum2 = 0f;
            }
        }

            // Keeps the entity alive while less than 300 s have passed since lastCollidedTotalMs;
            // after that it is removed and the timestamp is moved to now.
            if (this.TimeLapseLivedCollided())
            {
                return;
            }
            this.Die(EnumDespawnReason.Removed);
            this.lastCollidedTotalMs = this.World.ElapsedMilliseconds;


    }

    /// <summary>
    /// Looks for entities within distance horizontally and vertically around a point offset by half
    /// a block on each axis, and leaves players out.
    /// </summary>
    protected Entity[] AOEGetAllEntities(IWorldAccessor worldIn, Vec3d posIn,float distance) 
    { 
        float Espurch = distance;
    	Entity[] entities = worldIn.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), Espurch, Espurch, (Entity e) => !(e is EntityPlayer));
        return entities;
	}

    public bool TimeLapseLivedCollided()
    {
        // Start time plus lifetime in milliseconds, e.g. a start at 10 000 ms gives a deadline of
        // 310 000 ms.
        long num = this.lastCollidedTotalMs + this.TotalTimeToLiveCollided * 1000L;
        if (num > this.World.ElapsedMilliseconds)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Second accumulator for TimeLived.
    /// </summary>
    private float oneSecAccum;
    /// <summary>
    /// Quarter-second accumulator shared by both rune variants.
    /// </summary>
    private float oneSecAccum2;
    /// <summary>
    /// World time in milliseconds when the lifetime window began.
    /// </summary>
    private long lastCollidedTotalMs;

    /// <summary>
    /// Formats a number of seconds as a short text; the player argument is not read.
    /// </summary>
    public static string GetRemainingTime(EntityPlayer player, float maxduration)
    {
        float adjustedMaxDuration = maxduration;


        float totalMilliseconds = adjustedMaxDuration * 1000f;

        // Zero or negative input, e.g. once TimeLived reaches 300, gives "0s".
        if (totalMilliseconds <= 0)
            return "0s";


        TimeSpan timeSpan = TimeSpan.FromMilliseconds(totalMilliseconds);


        // Hours show with minutes and seconds, e.g. 3725 s gives "1h 02m 05s".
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

            // Whole minutes leave out seconds: 600 s gives "10m", and 605 s gives "10m 05s".
            if (timeSpan.Seconds > 0)
                return $"{timeSpan.Minutes:D1}m {timeSpan.Seconds:D2}s";
            else
                return $"{timeSpan.Minutes:D1}m";
        }
        else if (timeSpan.Minutes > 0)
        {

            // The same rule applies under ten minutes: 300 s gives "5m", and 125 s gives "2m 05s".
            if (timeSpan.Seconds > 0)
                return $"{timeSpan.Minutes:D1}m {timeSpan.Seconds:D2}s";
            else
                return $"{timeSpan.Minutes:D1}m";
        }
        else if (timeSpan.Seconds > 9)
        {
            // Under a minute, only seconds show: 42 s gives "42s" and 7 s gives "7s".
            return $"{timeSpan.Seconds:D2}s";
        }
        else
        {
            return $"{timeSpan.Seconds:D1}s";
        }
    }
}
