/*
 * Entity behavior that changes stats according to the traits of the entity's character class. On
 * first initialize it sets max saturation from the maxsaturation stat. Each tick adds elapsed time
 * to three counters, and every 10 seconds it updates the alcohol counter and saturation again; the
 * 2-second and 10-minute hooks are empty. For classes with "alcohol-addiction", a counter in
 * watched attributes tracks time since drinking, and its value selects a tier of walk speed,
 * mining speed, armor and hunger modifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

public class RacialEqualityAttributes : EntityBehavior
{
    private ICoreClientAPI capi;
    /// <summary>
    /// Seconds gathered toward each cadence; each counter is reset to 0 when its threshold is
    /// reached, so time past the threshold is dropped.
    /// </summary>
    private float TickTime = 0;
    private float LongTickTime = 0;
    private float VeryLongTickTime = 0;
    private const int SearchRadius = 30; // максимальное удаление от игрока

    private bool _initialized = false;
    public RacialEqualityAttributes(Entity entity) : base(entity)
    {

    }

    public override void Initialize(EntityProperties properties, JsonObject attributes)
    {
        base.Initialize(properties, attributes);

        // Keeps OnStartup to one run per behavior instance, even if Initialize is called again.
        if (!_initialized)
        {
            _initialized = true;
            OnStartup();
        }
    }
    private void OnStartup()
    {
        HungerAttribut();
    }

    public override void OnGameTick(float deltaTime)
    {
        base.OnGameTick(deltaTime);

        TickTime += deltaTime;
        if (TickTime >= 2f)
        {
            TikeTime(); // бут выполняется каждые 2 реальные секунды
            TickTime = 0;
        }
        LongTickTime += deltaTime;
        if (LongTickTime >= 10f)
        {
            LongTikeTime(); // бут выполняется каждые 10 реальные секунды
            LongTickTime = 0;
        }
        VeryLongTickTime += deltaTime;
        if (VeryLongTickTime >= 600f)
        {
            VeryLongTikeTime(); // раз в 10 минут
            VeryLongTickTime = 0;
        }

    }
    private void TikeTime()
    {

    }
    private void VeryLongTikeTime()
    {

    }
    private void LongTikeTime()
    {
        Alkotimer();
        HungerAttribut();
    }
    private void Alkotimer()
    {
        if (entity == null) { return; }
        string classcode = entity.WatchedAttributes.GetString("characterClass");
        // Finds the class whose code matches the entity's characterClass; with no match, traits is
        // null and nothing changes.
        List<string> traits = entity.Api.ModLoader.GetModSystem<CharacterSystem>().characterClasses.FirstOrDefault(c => c.Code == classcode)?.Traits;
        if (traits == null) return;
        string targetTrait = "alcohol-addiction";
        if (traits.Contains(targetTrait))
        {
            int lastalcoholtime = entity.WatchedAttributes.GetInt("lastAlcoholTime");
            // The counter grows by one per call only while intoxication is exactly 0 and the
            // counter is at most 2880, so it stops at 2881. Any intoxication lowers it by 100,
            // with a floor of 0; for example, 500 drops to 400.
            if (entity.WatchedAttributes.GetFloat("intoxication") == 0)
            {
                if (lastalcoholtime <= 48 * 60)
                {
                    lastalcoholtime++;
                }
            }
            else
            {
                lastalcoholtime = lastalcoholtime - 100; 
                lastalcoholtime = Math.Max(lastalcoholtime, 0);
            }
            entity.WatchedAttributes.SetInt("lastAlcoholTime", lastalcoholtime);
            if (lastalcoholtime >= 1440)
            {
                Beerwithdrawal(lastalcoholtime);
            }
            else
            {
                Beerwithdrawal(lastalcoholtime);
            }
        }
    }
    /// <summary>
    /// For arboreal-bond classes, a tree in range adds 180 to lastWoodTime while it is at most 720,
    /// so the most it can reach is 900. No tree subtracts 100, with a floor of 0. Returns false
    /// only when the class lookup fails.
    /// </summary>
    private bool ElfLoveWood()
    {
        string classcode = entity.WatchedAttributes.GetString("characterClass");
        List<string> traits = entity.Api.ModLoader.GetModSystem<CharacterSystem>().characterClasses.FirstOrDefault(c => c.Code == classcode)?.Traits;
        if (traits == null) return false;
        string targetTrait = "arboreal-bond";
        if (traits.Contains(targetTrait))
        {
            BlockPos center = entity.Pos.AsBlockPos;
            BlockPos treePos = FindFirstTreeBlock(center, SearchRadius);

            int lastwoodtime = entity.WatchedAttributes.GetInt("lastWoodTime");
            if (treePos != null)
            {
                if (lastwoodtime <= 12 * 60)
                {
                    lastwoodtime=lastwoodtime + 18 * 10;
                }
            }
            else
            {
                lastwoodtime = lastwoodtime - 100;
                lastwoodtime = Math.Max(lastwoodtime, 0);
            }
            entity.WatchedAttributes.SetInt("lastWoodTime", lastwoodtime);
            WoodBreaking(lastwoodtime);
        }
        return true;
    }

    /// <summary>
    /// Scans square rings of growing distance from the center, checking nine heights per column,
    /// and returns the first tree block found; at radius 30 a search that finds nothing checks 61 ×
    /// 61 × 9 = 33489 positions.
    /// </summary>
    private BlockPos FindFirstTreeBlock(BlockPos center, int radius)
    {
        IBlockAccessor accessor = entity.Api.World.BlockAccessor;

        // Идём волнами от центра наружу
        for (int dist = 0; dist <= radius; dist++)
        {
            // Проверяем все позиции на границе квадрата
            for (int x = -dist; x <= dist; x++)
            {
                for (int z = -dist; z <= dist; z++)
                {
                    // Учитываем только периметр текущего квадрата
                    if (x != -dist && x != dist && z != -dist && z != dist)
                        continue;

                    // Проверяем несколько слоёв по высоте
                    for (int yOffset = -3; yOffset <= 5; yOffset++)
                    {
                        BlockPos pos = center.AddCopy(x, yOffset, z);
                        Block block = accessor.GetBlock(pos);

                        if (IsTreeBlock(block))
                        {
                            return pos;
                        }
                    }
                }
            }
        }

        return null; // ничего не нашли
    }

    private bool IsTreeBlock(Block block)
    {
        if (block == null) return false;

        // A block counts as part of a tree when its attributes contain a treeFellingGroupCode key.
        if (block?.Attributes?["treeFellingGroupCode"].Exists == true)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tiers: at least 1440 gives the largest penalties, 360 to 1439 gives milder ones, 30 to 359
    /// sets everything to zero, and below 30 gives small bonuses. For example, 400 gives -0.05 walk
    /// speed and -0.2 mining speed.
    /// </summary>
    private void Beerwithdrawal(int lasttime)
    {
        if (lasttime >= 1440)
        {
            entity.Stats.Set("walkspeed", "beerwithdrawal", -0.1f, true);
            entity.Stats.Set("miningSpeedMul", "beerwithdrawal", -0.4f, true);
            entity.Stats.Set("armorWalkSpeedAffectedness", "beerwithdrawal", 0.55f, true);
            // The hunger modifier is stored under the "woodbreaking" key that WoodBreaking also
            // writes, so whichever runs last wins; the middle tiers reset it to 0.
            entity.Stats.Set("hungerrate", "woodbreaking", 0.2f, true);
        }
        else if (lasttime >= 360)
        {
            entity.Stats.Set("walkspeed", "beerwithdrawal", -0.05f, true);
            entity.Stats.Set("miningSpeedMul", "beerwithdrawal", -0.2f, true);
            entity.Stats.Set("armorWalkSpeedAffectedness", "beerwithdrawal", 0.55f, true);
            entity.Stats.Set("hungerrate", "woodbreaking", 0f, true);
        }
        else if (lasttime >= 30)
        {
            entity.Stats.Set("walkspeed", "beerwithdrawal", 0f, true);
            entity.Stats.Set("miningSpeedMul", "beerwithdrawal", 0f, true);
            entity.Stats.Set("armorWalkSpeedAffectedness", "beerwithdrawal", 0f, true);
            entity.Stats.Set("hungerrate", "woodbreaking", 0f, true);
        }
        else
        {
            entity.Stats.Set("walkspeed", "beerwithdrawal", 0.05f, true);
            entity.Stats.Set("miningSpeedMul", "beerwithdrawal", 0.2f, true);
            entity.Stats.Set("armorWalkSpeedAffectedness", "beerwithdrawal", -0.15f, true);
            entity.Stats.Set("hungerrate", "woodbreaking", -0.1f, true);
        }
    }
    private void WoodBreaking(int lasttime)
    {
        // Below 60, applies -0.05 walk speed and +0.5 hunger rate under its own key; 60 or more
        // resets both to 0.
        if (lasttime >= 60)
        {
            entity.Stats.Set("walkspeed", "woodbreaking", 0f, true);
            entity.Stats.Set("hungerrate", "woodbreaking", 0f, true);
        }
        else
        {
            entity.Stats.Set("walkspeed", "woodbreaking", -0.05f, true);
            entity.Stats.Set("hungerrate", "woodbreaking", 0.5f, true);
        }
    }
    private void HungerAttribut() 
    {
        var health = entity.GetBehavior<EntityBehaviorHunger>();
        if (health != null)
        {
            // Max saturation is 1999 plus the blended maxsaturation stat, so a blended value of 1
            // gives 2000; the nutrient health boost is then recalculated for the new cap.
            health.MaxSaturation = 2000 + entity.Stats.GetBlended("maxsaturation") - 1;
            health.UpdateNutrientHealthBoost();
        }
    }
    /// <summary>
    /// Property name of this behavior; it differs from the code "REAttributes" used at
    /// registration.
    /// </summary>
    public override string PropertyName()
    {
        return "racialequality";
    }

}
