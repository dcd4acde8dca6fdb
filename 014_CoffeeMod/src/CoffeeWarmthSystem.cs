using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace CoffeeMod;

/// <summary>
/// Runs the hot-drink buffs: registers the coffee and tea collectible behaviors, applies a buff (instant heal, lower
/// hunger rate for some game hours, a short warmth of the body temperature) and, on the server, removes each part when it runs out. Buff
/// state lives in the player's watched attributes so it survives relogs and other plug-ins can read it.
/// </summary>
public class CoffeeWarmthSystem : ModSystem
{
    private const string CoffeeUntilAttr = "coffeeandtea:coffeeBuffUntilHours";
    private const string TeaUntilAttr = "coffeeandtea:teaBuffUntilHours";
    private const string WarmUntilAttr = "coffeeandtea:warmUntilRealSec";
    public const string WarmingAttr = "coffeeandtea:warming";
    private const string CoffeeStatCode = "coffeeandtea-coffee";
    private const string TeaStatCode = "coffeeandtea-tea";

    private ICoreServerAPI sapi;

    public override void Start(ICoreAPI api)
    {
        api.RegisterCollectibleBehaviorClass("CoffeeBuff", typeof(CollectibleBehaviorCoffeeBuff));
        api.RegisterCollectibleBehaviorClass("TeaBuff", typeof(CollectibleBehaviorTeaBuff));
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        sapi = api;
        api.Event.RegisterGameTickListener(OnBuffTick, 1000);
    }

    private void OnBuffTick(float dt)
    {
        double hours = sapi.World.Calendar.TotalHours;
        double realSec = GetRealSecondsSafe(sapi.World);
        foreach (IPlayer player in sapi.World.AllOnlinePlayers)
        {
            EntityPlayer entity = player.Entity;
            if (entity == null) continue;
            var watched = entity.WatchedAttributes;
            if (watched.HasAttribute(CoffeeUntilAttr) && watched.GetDouble(CoffeeUntilAttr) <= hours)
            {
                watched.RemoveAttribute(CoffeeUntilAttr);
                entity.Stats.Remove("hungerrate", CoffeeStatCode);
            }
            if (watched.HasAttribute(TeaUntilAttr) && watched.GetDouble(TeaUntilAttr) <= hours)
            {
                watched.RemoveAttribute(TeaUntilAttr);
                entity.Stats.Remove("hungerrate", TeaStatCode);
            }
            if (watched.GetBool(WarmingAttr) && watched.GetDouble(WarmUntilAttr) <= realSec)
            {
                watched.SetBool(WarmingAttr, false);
            }
            else if (watched.GetBool(WarmingAttr))
            {
                // While the warmth lasts, a cooled body warms back up by a degree each real second, to its normal.
                var body = entity.GetBehavior<EntityBehaviorBodyTemperature>();
                if (body != null && body.CurBodyTemperature < body.NormalBodyTemperature)
                {
                    body.CurBodyTemperature = System.Math.Min(body.NormalBodyTemperature, body.CurBodyTemperature + dt);
                }
            }
        }
    }

    /// <summary>Real seconds since the world started running; 0 when the world can't tell.</summary>
    public static double GetRealSecondsSafe(IWorldAccessor world)
    {
        try { return world.ElapsedMilliseconds / 1000.0; }
        catch { return 0; }
    }

    public static bool IsCoffeeBuffActive(EntityPlayer player) => IsActive(player, CoffeeUntilAttr);

    public static bool IsTeaBuffActive(EntityPlayer player) => IsActive(player, TeaUntilAttr);

    private static bool IsActive(EntityPlayer player, string attr)
        => player?.WatchedAttributes.HasAttribute(attr) == true && player.WatchedAttributes.GetDouble(attr) > player.World.Calendar.TotalHours;

    /// <summary>Tells the player, in chat, the text of the lang key.</summary>
    public static void SendPlayerNotice(EntityPlayer player, string langKey)
    {
        (player?.Player as IServerPlayer)?.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get(langKey), EnumChatType.Notification);
    }

    public static void ApplyCoffeeBuff(EntityPlayer player, float healFlat, float hungerReductionFlat, float durationGameHours, float warmDurationRealSeconds)
        => Apply(player, CoffeeUntilAttr, CoffeeStatCode, healFlat, hungerReductionFlat, durationGameHours, warmDurationRealSeconds);

    public static void ApplyTeaBuff(EntityPlayer player, float healFlat, float hungerReductionFlat, float durationGameHours, float warmDurationRealSeconds)
        => Apply(player, TeaUntilAttr, TeaStatCode, healFlat, hungerReductionFlat, durationGameHours, warmDurationRealSeconds);

    private static void Apply(EntityPlayer player, string untilAttr, string statCode, float healFlat, float hungerReductionFlat, float durationGameHours, float warmDurationRealSeconds)
    {
        if (player == null) return;
        if (healFlat > 0)
        {
            player.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Internal, Type = EnumDamageType.Heal }, healFlat);
        }
        player.Stats.Set("hungerrate", statCode, -hungerReductionFlat, true);
        var watched = player.WatchedAttributes;
        watched.SetDouble(untilAttr, player.World.Calendar.TotalHours + durationGameHours);
        watched.SetDouble(WarmUntilAttr, GetRealSecondsSafe(player.World) + warmDurationRealSeconds);
        watched.SetBool(WarmingAttr, true);
    }
}
