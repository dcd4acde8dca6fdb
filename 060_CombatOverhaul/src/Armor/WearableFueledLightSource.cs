using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace CombatOverhaul.Armor;

/// <summary>
/// A wearable item that gives light while it is switched on and has fuel left. Its stack keeps the switch
/// ("turnedOn"), the fuel left in game hours ("fuelHours") and the temporal gears in its fuel slots ("fuelGears").
/// A temporal gear put onto it goes into its fuel slots (item attribute "fuelSlots", default 1, each a stack of
/// gears); one gear gives "fuelHoursPerGear" hours (default 24).
/// </summary>
public class WearableFueledLightSource : Item
{
    public const string TurnedOnAttribute = "turnedOn";
    public const string FuelHoursAttribute = "fuelHours";
    public const string FuelGearsAttribute = "fuelGears";

    public static double FuelHours(ItemStack? stack) => stack?.Attributes.GetDouble(FuelHoursAttribute) ?? 0;

    public static int FuelGears(ItemStack? stack) => stack?.Attributes.GetInt(FuelGearsAttribute) ?? 0;

    public double HoursPerGear => Attributes?["fuelHoursPerGear"].AsDouble(24) ?? 24;

    /// <summary>On only while switched on and fueled.</summary>
    public virtual bool TurnedOn(IPlayer player, ItemSlot slot) => Shines(slot?.Itemstack);

    static bool Shines(ItemStack? stack) => stack?.Attributes.GetBool(TurnedOnAttribute) == true && FuelHours(stack) > 0;

    public override byte[] GetLightHsv(IBlockAccessor blockAccessor, BlockPos pos, ItemStack stack = null)
        => stack == null || Shines(stack) ? base.GetLightHsv(blockAccessor, pos, stack) : new byte[3];

    static bool IsFuel(ItemStack? stack) => stack?.Collectible?.Code?.Path == "gear-temporal";

    public override int GetMergableQuantity(ItemStack sinkStack, ItemStack sourceStack, EnumMergePriority priority)
    {
        if (priority != EnumMergePriority.DirectMerge || !IsFuel(sourceStack)) return base.GetMergableQuantity(sinkStack, sourceStack, priority);
        int room = (Attributes?["fuelSlots"].AsInt(1) ?? 1) * sourceStack.Collectible.MaxStackSize - FuelGears(sinkStack);
        return System.Math.Max(0, System.Math.Min(room, sourceStack.StackSize));
    }

    /// <summary>A temporal gear put onto it (a direct merge) goes into its fuel slots.</summary>
    public override void TryMergeStacks(ItemStackMergeOperation op)
    {
        ItemStack sink = op.SinkSlot?.Itemstack;
        if (op.CurrentPriority != EnumMergePriority.DirectMerge || sink == null || !IsFuel(op.SourceSlot?.Itemstack))
        {
            base.TryMergeStacks(op);
            return;
        }
        op.MovableQuantity = GetMergableQuantity(sink, op.SourceSlot.Itemstack, op.CurrentPriority);
        op.MovedQuantity = System.Math.Min(op.MovableQuantity, op.RequestedQuantity);
        if (op.MovedQuantity <= 0) return;
        sink.Attributes.SetInt(FuelGearsAttribute, FuelGears(sink) + op.MovedQuantity);
        op.SourceSlot.TakeOut(op.MovedQuantity);
        op.SinkSlot.MarkDirty();
        op.SourceSlot.MarkDirty();
    }

    /// <summary>Switches it on or off; switched on without fuel left, it takes a gear from its fuel slots.</summary>
    public virtual void Switch(ItemSlot slot)
    {
        bool on = !slot.Itemstack.Attributes.GetBool(TurnedOnAttribute);
        slot.Itemstack.Attributes.SetBool(TurnedOnAttribute, on);
        if (on) Refuel(slot.Itemstack, slot.Itemstack);
        slot.MarkDirty();
    }

    /// <summary>
    /// The game hours passed while worn: switched on, it burns its fuel and takes the next gear when it runs out. The
    /// other worn items of its own mod that keep fuel (its other exoskeletons, which give stats) burn theirs and
    /// refuel from its fuel slots.
    /// </summary>
    public virtual void OnWornTick(ItemSlot slot, IEnumerable<ItemSlot> worn, double hours)
    {
        ItemStack stack = slot.Itemstack;
        if (stack.Attributes.GetBool(TurnedOnAttribute))
        {
            stack.Attributes.SetDouble(FuelHoursAttribute, System.Math.Max(0, FuelHours(stack) - hours));
            Refuel(stack, stack);
        }
        foreach (ItemSlot other in worn)
        {
            CollectibleObject collectible = other.Itemstack?.Collectible;
            if (other == slot || collectible is WearableFueledLightSource || collectible is not IAffectsPlayerStats || collectible.Code?.Domain != Code?.Domain) continue;
            other.Itemstack.Attributes.SetDouble(FuelHoursAttribute, System.Math.Max(0, FuelHours(other.Itemstack) - hours));
            if (Refuel(stack, other.Itemstack)) other.MarkDirty();
        }
        slot.MarkDirty();
    }

    /// <summary>Gives a target out of fuel one gear's hours from the source's fuel slots; false when nothing was taken.</summary>
    bool Refuel(ItemStack source, ItemStack target)
    {
        if (FuelHours(target) > 0 || FuelGears(source) <= 0) return false;
        source.Attributes.SetInt(FuelGearsAttribute, FuelGears(source) - 1);
        target.Attributes.SetDouble(FuelHoursAttribute, HoursPerGear);
        return true;
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        dsc.AppendLine(Lang.Get("exoskeletons:fuel-hours-left", FuelHours(inSlot.Itemstack).ToString("0.#")));
    }
}

/// <summary>
/// Runs the worn light sources: the hotkey (L) asks the server to switch the player's worn ones; each second the
/// server burns their fuel by the game hours passed and gives the wearer their light.
/// </summary>
public class WearableFueledLightSourceSystem : ModSystem
{
    public const string ChannelName = "combatoverhaul:wearablelight";
    public const string HotkeyCode = "combatoverhaul:togglelight";

    [ProtoContract]
    public class SwitchLightPacket { }

    ICoreServerAPI? sapi;
    double lastHours;

    public override void Start(ICoreAPI api) => api.Network.RegisterChannel(ChannelName).RegisterMessageType<SwitchLightPacket>();

    public override void StartClientSide(ICoreClientAPI api)
    {
        api.Input.RegisterHotKey(HotkeyCode, "Switch the worn light on or off", GlKeys.L, HotkeyType.CharacterControls);
        api.Input.SetHotKeyHandler(HotkeyCode, _ =>
        {
            api.Network.GetChannel(ChannelName).SendPacket(new SwitchLightPacket());
            return true;
        });
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        sapi = api;
        lastHours = api.World.Calendar.TotalHours;
        api.Network.GetChannel(ChannelName).SetMessageHandler<SwitchLightPacket>((player, _) =>
        {
            foreach (ItemSlot slot in Worn(player)) (slot.Itemstack.Collectible as WearableFueledLightSource)?.Switch(slot);
        });
        api.Event.RegisterGameTickListener(OnTick, 1000);
    }

    static List<ItemSlot> Worn(IPlayer player)
        => player?.InventoryManager?.GetOwnInventory(GlobalConstants.characterInvClassName)?.Where(slot => !slot.Empty).ToList() ?? new List<ItemSlot>();

    void OnTick(float dt)
    {
        double hours = sapi!.World.Calendar.TotalHours - lastHours;
        lastHours += hours;
        foreach (IPlayer player in sapi.World.AllOnlinePlayers)
        {
            List<ItemSlot> worn = Worn(player);
            List<ItemSlot> lights = worn.Where(slot => slot.Itemstack.Collectible is WearableFueledLightSource).ToList();
            if (lights.Count == 0 || player.Entity == null) continue;
            byte[]? light = null;
            foreach (ItemSlot slot in lights)
            {
                var source = (WearableFueledLightSource)slot.Itemstack.Collectible;
                source.OnWornTick(slot, worn, hours);
                if (source.TurnedOn(player, slot)) light = source.GetLightHsv(sapi.World.BlockAccessor, null, slot.Itemstack);
            }
            player.Entity.LightHsv = light;
        }
    }
}
