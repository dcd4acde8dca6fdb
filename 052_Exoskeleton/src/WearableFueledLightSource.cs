using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Exoskeleton;

/// <summary>
/// A wearable item that gives light while it is switched on and has fuel left. The switch
/// ("turnedOn") and the fuel left in hours ("fuelHours") are kept in the item stack's attributes.
/// </summary>
public class WearableFueledLightSource : Item
{
    public const string TurnedOnAttribute = "turnedOn";
    public const string FuelHoursAttribute = "fuelHours";

    public static double FuelHours(ItemStack? stack) => stack?.Attributes.GetDouble(FuelHoursAttribute) ?? 0;

    /// <summary>On only while switched on and fueled.</summary>
    public virtual bool TurnedOn(IPlayer player, ItemSlot slot)
        => slot?.Itemstack?.Attributes.GetBool(TurnedOnAttribute) == true && FuelHours(slot.Itemstack) > 0;

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        dsc.AppendLine(Lang.Get("exoskeletons:fuel-hours-left", FuelHours(inSlot.Itemstack).ToString("0.#")));
    }
}
