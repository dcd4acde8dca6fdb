/*
 * Grants a heal and hunger buff when a player drinks hot tea, either a tea portion held directly
 * or tea inside a liquid container. The held-interact hook snapshots the stack before the base
 * handler runs, then compares the tea amounts before and after to detect that tea was actually
 * drunk. The public static entry then checks, in order, server side, a real-time duplicate window,
 * drink temperature, any active coffee or tea buff from CoffeeWarmthSystem, and a per-game-day use
 * counter kept in the player's watched attributes, before handing the amounts to
 * CoffeeWarmthSystem.ApplyTeaBuff.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace CoffeeMod;

public class CollectibleBehaviorTeaBuff : CollectibleBehavior
{
    /// <summary>
    /// Indexed by the number of earlier drinks today, so the first drink of a day heals 4 and the
    /// second heals 2; any higher count clamps to the last entry.
    /// </summary>
    private static readonly float[] HealAmounts = new float[] { 4f, 2f };
    private static readonly float[] HungerReductions = new float[] { 0.4f, 0.2f };
    private const float RequiredTemperature = 50f;
    private const int MaxUsesPerDay = 2;
    private const float DurationGameHours = 4f;
    private const float WarmDurationRealSeconds = 5f;
    private const string DailyDayAttr = "teaDailyBuffDay";
    private const string DailyCountAttr = "teaDailyBuffCount";
    private const string LastAttemptRealSecAttr = "teaLastBuffAttemptRealSec";

    public CollectibleBehaviorTeaBuff(CollectibleObject coll) : base(coll)
    {
    }

    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling)
    {
        // Cloned before the base call, which may change the slot's stack, so the pre-drink tea
        // amount can still be read afterwards.
        ItemStack beforeUse = slot?.Itemstack?.Clone();
        base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel, ref handling);

        TryApplyHotTeaBuff(
            byEntity,
            beforeUse,
            slot?.Itemstack,
            secondsUsed,
            blockSel,
            entitySel
        );
    }

    public static bool TryApplyHotTeaBuff(
        EntityAgent byEntity,
        ItemStack beforeUse,
        ItemStack afterUse,
        float secondsUsed,
        BlockSelection blockSel,
        EntitySelection entitySel
    )
    {
        // Only the server applies the buff, and clients return false; byEntity must be non-null
        // because it is dereferenced here.
        if (byEntity.World.Side != EnumAppSide.Server) return false;
        EntityPlayer player = byEntity as EntityPlayer;
        if (player == null) return false;

        float beforeTeaAmount = GetTeaAmount(byEntity.World, beforeUse);
        float afterTeaAmount = GetTeaAmount(byEntity.World, afterUse);
        // Neither stack holds tea, so this was not a tea drink and the method returns without
        // logging.
        if (beforeTeaAmount <= 0f && afterTeaAmount <= 0f) return false;

        // The 0.0001 tolerance ignores float noise: before=1.0 and after=0.9 counts as consumed,
        // while equal amounts do not.
        bool consumedTea = afterTeaAmount < beforeTeaAmount - 0.0001f;
        if (!consumedTea)
        {
            DebugLog(byEntity, $"Tea skipped: no tea consumed (before={beforeTeaAmount:0.###}, after={afterTeaAmount:0.###}, seconds={secondsUsed:0.000}, target={blockSel != null || entitySel != null})");
            return false;
        }

        var watched = player.WatchedAttributes;
        double nowRealSec = CoffeeWarmthSystem.GetRealSecondsSafe(byEntity.World);
        // The -9999 default lets the very first attempt pass the window check.
        double lastAttemptRealSec = watched.GetDouble(LastAttemptRealSecAttr, -9999.0);
        // Events closer than 1.25 real seconds count as one, so a second call 0.4 s later is
        // rejected. The timestamp is stored before the later gates, so a drink refused for
        // temperature or the daily limit still opens a new window.
        if (nowRealSec - lastAttemptRealSec < 1.25)
        {
            DebugLog(byEntity, $"Tea skipped: duplicate event ({nowRealSec - lastAttemptRealSec:0.000}s)");
            return false;
        }
        watched.SetDouble(LastAttemptRealSecAttr, nowRealSec);

        // The pre-drink stack is tried first because the after stack may hold no tea once the last
        // of it is drunk.
        float drankTemperature = ResolveDrinkTemperature(byEntity.World, beforeUse, afterUse);
        if (drankTemperature < RequiredTemperature)
        {
            DebugLog(byEntity, $"Tea skipped: drink too cold ({drankTemperature:0.0} C < {RequiredTemperature:0.0} C)");
            return false;
        }

        // Coffee and tea buffs exclude each other, and a running tea buff is not refreshed; in
        // both cases the player gets the same notice.
        if (CoffeeWarmthSystem.IsCoffeeBuffActive(player))
        {
            CoffeeWarmthSystem.SendPlayerNotice(player, "coffeeandtea:buff-chat-blocked");
            DebugLog(byEntity, "Tea skipped: coffee buff is active");
            return false;
        }
        if (CoffeeWarmthSystem.IsTeaBuffActive(player))
        {
            CoffeeWarmthSystem.SendPlayerNotice(player, "coffeeandtea:buff-chat-blocked");
            DebugLog(byEntity, "Tea skipped: tea buff is already active");
            return false;
        }

        // Game day index taken from total in-game hours, so 50.5 hours gives day 2.
        int dayIndex = (int)Math.Floor(byEntity.World.Calendar.TotalHours / 24.0);
        int storedDay = watched.GetInt(DailyDayAttr, int.MinValue);
        // A stored day other than today, including the int.MinValue default on first use, resets
        // the count to 0.
        int count = storedDay == dayIndex ? watched.GetInt(DailyCountAttr, 0) : 0;
        if (count >= MaxUsesPerDay)
        {
            DebugLog(byEntity, $"Tea skipped: daily limit reached ({count}/{MaxUsesPerDay})");
            return false;
        }

        // The daily limit keeps count at 0 or 1 here, so the first drink gets heal 4 and hunger
        // 0.4 and the second gets 2 and 0.2.
        int tier = Math.Min(count, HealAmounts.Length - 1);
        float healFlat = HealAmounts[tier];
        float hungerReductionFlat = HungerReductions[Math.Min(count, HungerReductions.Length - 1)];

        watched.SetInt(DailyDayAttr, dayIndex);
        watched.SetInt(DailyCountAttr, count + 1);
        CoffeeWarmthSystem.ApplyTeaBuff(player, healFlat, hungerReductionFlat, DurationGameHours, WarmDurationRealSeconds);
        DebugLog(byEntity, $"Tea applied: temp={drankTemperature:0.0} C, use#{count + 1}, heal={healFlat:0.##}, hungerReduction={hungerReductionFlat:0.##}");
        return true;
    }

    /// <summary>
    /// Returns the tea's stack size whether the stack is itself a tea portion or a container whose
    /// liquid is tea; anything else yields 0.
    /// </summary>
    private static float GetTeaAmount(IWorldAccessor world, ItemStack stack)
    {
        if (stack?.Collectible == null) return 0f;
        if (IsTeaPortion(stack)) return stack.StackSize;

        ItemStack inner = TryGetContainedLiquid(stack, world);
        return IsTeaPortion(inner) ? inner.StackSize : 0f;
    }

    private static float ResolveDrinkTemperature(IWorldAccessor world, ItemStack beforeUse, ItemStack afterUse)
    {
        if (TryGetTeaTemperatureFromStack(world, beforeUse, out float beforeTemp))
        {
            return beforeTemp;
        }
        if (TryGetTeaTemperatureFromStack(world, afterUse, out float afterTemp))
        {
            return afterTemp;
        }

        // When no tea temperature is found the result is 0, which falls below the 50-degree
        // requirement and blocks the buff.
        return 0f;
    }

    private static bool TryGetTeaTemperatureFromStack(IWorldAccessor world, ItemStack stack, out float temperature)
    {
        temperature = 0f;
        if (stack?.Collectible == null) return false;

        if (IsTeaPortion(stack))
        {
            temperature = stack.Collectible.GetTemperature(world, stack);
            return true;
        }

        ItemStack inner = TryGetContainedLiquid(stack, world);
        if (inner?.Collectible == null || !IsTeaPortion(inner)) return false;

        temperature = inner.Collectible.GetTemperature(world, inner);
        return true;
    }

    /// <summary>
    /// Tries the single-content accessor first, then scans the full contents and returns the first
    /// liquid. Returns null for non-containers and for containers without liquid.
    /// </summary>
    private static ItemStack TryGetContainedLiquid(ItemStack containerStack, IWorldAccessor world)
    {
        BlockLiquidContainerBase container = containerStack?.Collectible as BlockLiquidContainerBase;
        if (container == null) return null;

        ItemStack singleContent = container.GetContent(containerStack);
        if (singleContent?.Collectible?.IsLiquid() == true)
        {
            return singleContent;
        }

        ItemStack[] contents = container.GetContents(world, containerStack);
        if (contents == null) return null;

        for (int i = 0; i < contents.Length; i++)
        {
            if (contents[i]?.Collectible?.IsLiquid() == true)
            {
                return contents[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Only the exact coffeeandtea:teaportion code matches, so any other path does not count as
    /// tea.
    /// </summary>
    private static bool IsTeaPortion(ItemStack stack)
    {
        var code = stack?.Collectible?.Code;
        return code != null
               && code.Domain == "coffeeandtea"
               && code.Path == "teaportion";
    }

    /// <summary>
    /// Logs every skip and apply with a [TeaDebug] prefix; a null entity, world or logger silently
    /// drops the message.
    /// </summary>
    private static void DebugLog(EntityAgent byEntity, string msg)
    {
        if (byEntity == null) return;
        byEntity.World?.Logger?.Notification("[TeaDebug] " + msg);
    }
}
