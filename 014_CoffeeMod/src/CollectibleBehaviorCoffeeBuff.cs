/*
 * Grants the coffee buff after a held interaction by comparing the coffee in the held stack before
 * and after the base handler runs. Only a drop in the coffee's stack size counts as drinking. The
 * drink must then pass a real-time wait, a temperature test on the coffee as it was before use, a
 * block while either buff runs, and a per-game-day counter kept in watched attributes. After that,
 * CoffeeWarmthSystem applies the chosen tier.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace CoffeeMod;

/// <summary>
/// Server-side coffee effect, the coffee counterpart of <see cref="CollectibleBehaviorTeaBuff"/>: granted only after a
/// held interaction has actually drained hot coffee (50 °C or more), at most twice a game day, not while a coffee or
/// tea buff runs. The first coffee of the day heals 4 and lowers hunger by 0.4, the second 2 and 0.2, for 4 game hours.
/// </summary>
public class CollectibleBehaviorCoffeeBuff : CollectibleBehavior
{
    private static readonly float[] HealAmounts = new float[] { 4f, 2f };
    private static readonly float[] HungerReductions = new float[] { 0.4f, 0.2f };
    private const float RequiredTemperature = 50f;
    private const int MaxUsesPerDay = 2;
    private const float DurationGameHours = 4f;
    private const float WarmDurationRealSeconds = 5f;
    private const string DailyDayAttr = "coffeeDailyBuffDay";
    private const string DailyCountAttr = "coffeeDailyBuffCount";
    private const string LastAttemptRealSecAttr = "coffeeLastBuffAttemptRealSec";

    public CollectibleBehaviorCoffeeBuff(CollectibleObject coll) : base(coll)
    {
    }

    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling)
    {
        // The snapshot is taken before the base handler runs, so the later comparison sees the
        // stack as it was before any drinking.
        ItemStack beforeUse = slot?.Itemstack?.Clone();
        base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel, ref handling);
        TryApplyHotCoffeeBuff(byEntity, beforeUse, slot?.Itemstack, secondsUsed, blockSel, entitySel);
    }

    public static bool TryApplyHotCoffeeBuff(EntityAgent byEntity, ItemStack beforeUse, ItemStack afterUse, float secondsUsed, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity.World.Side != EnumAppSide.Server) return false;
        if (byEntity is not EntityPlayer player) return false;

        ItemStack before = GetCoffee(byEntity.World, beforeUse);
        ItemStack after = GetCoffee(byEntity.World, afterUse);
        // A missing portion counts as 0 on either side. Draining the last portion (before 1, after
        // null) still counts, while having no coffee before, or an unchanged amount, does not.
        if ((before?.StackSize ?? 0) <= (after?.StackSize ?? 0)) return false;

        var watched = player.WatchedAttributes;
        double nowRealSec = CoffeeWarmthSystem.GetRealSecondsSafe(byEntity.World);
        // Attempts within 1.25 real seconds of the last one are ignored, and the -9999 default
        // lets a first attempt through. The stamp is written before the temperature and buff
        // checks, so a failed attempt also restarts the wait.
        if (nowRealSec - watched.GetDouble(LastAttemptRealSecAttr, -9999.0) < 1.25) return false;
        watched.SetDouble(LastAttemptRealSecAttr, nowRealSec);

        // The pre-use stack is read because after the last portion is drained there is no coffee
        // left to measure.
        if (before.Collectible.GetTemperature(byEntity.World, before) < RequiredTemperature) return false;

        if (CoffeeWarmthSystem.IsCoffeeBuffActive(player) || CoffeeWarmthSystem.IsTeaBuffActive(player))
        {
            CoffeeWarmthSystem.SendPlayerNotice(player, "coffeeandtea:buff-chat-blocked");
            return false;
        }

        // A game day is a whole 24-hour span of total hours, so 50.5 hours falls in day 2.
        int dayIndex = (int)Math.Floor(byEntity.World.Calendar.TotalHours / 24.0);
        // A stored day other than today restarts the count at 0, and int.MinValue matches no real
        // day for a player who has never had the attribute set.
        int count = watched.GetInt(DailyDayAttr, int.MinValue) == dayIndex ? watched.GetInt(DailyCountAttr, 0) : 0;
        if (count >= MaxUsesPerDay) return false;

        // Count 0 picks tier 0 (heal 4, hunger 0.4) and count 1 picks tier 1 (heal 2, hunger 0.2);
        // Min keeps the index inside the arrays.
        int tier = Math.Min(count, HealAmounts.Length - 1);
        watched.SetInt(DailyDayAttr, dayIndex);
        watched.SetInt(DailyCountAttr, count + 1);
        CoffeeWarmthSystem.ApplyCoffeeBuff(player, HealAmounts[tier], HungerReductions[tier], DurationGameHours, WarmDurationRealSeconds);
        byEntity.World.Logger.Notification($"[CoffeeDebug] Coffee applied: use#{count + 1}, heal={HealAmounts[tier]:0.##}");
        return true;
    }

    /// <summary>The coffee portion the stack is, or holds as its liquid; null when there is none.</summary>
    private static ItemStack GetCoffee(IWorldAccessor world, ItemStack stack)
    {
        if (IsCoffeePortion(stack)) return stack;
        if (stack?.Collectible is not BlockLiquidContainerBase container) return null;
        foreach (ItemStack content in container.GetContents(world, stack) ?? Array.Empty<ItemStack>())
        {
            if (IsCoffeePortion(content)) return content;
        }
        return null;
    }

    private static bool IsCoffeePortion(ItemStack stack)
    {
        var code = stack?.Collectible?.Code;
        return code != null && code.Domain == "coffeeandtea" && code.Path == "coffeeportion";
    }
}
