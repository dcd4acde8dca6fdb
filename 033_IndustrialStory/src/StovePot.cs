/*
 * Presents one stove station as a cooking pot by reading the stove inventory's slots for that
 * station index. Melting point, recipe checks and smelting all come from the BlockCookingContainer
 * in its input slot.
 */
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace IndustrialStory;

public class StovePot(IWorldAccessor world, InventoryStove inv, int station) : ISlotProvider
{
  public ItemSlot Input => inv.InputSlot(station);
  public ItemSlot Output => inv.OutputSlot(station);
  public ItemSlot[] Ingredients => inv.IngredientSlots(station);
  public ItemSlot[] Slots => Ingredients;

  public bool HasRawPot => Input.Itemstack?.Collectible is BlockCookingContainer;

  private BlockCookingContainer Pot => Input.Itemstack?.Collectible as BlockCookingContainer;

  public float MeltingPoint => Pot?.GetMeltingPoint(world, this, Input) ?? 0f;

  public bool HasValidRecipe => Pot?.CanSmelt(world, this, Input.Itemstack, Output.Itemstack) ?? false;

  public bool IsCooking(float stoveTemperature)
      => HasRawPot && Output.Empty && HasValidRecipe && stoveTemperature >= MeltingPoint;

  public string GetOutputText() => Pot?.GetOutputText(world, this, Input);

  public float BaseCookDuration => Pot?.GetMeltingDuration(world, this, Input) ?? 0f;

  public bool Tick(float dt, float stoveTemperature, float durationMultiplier, ref float cookTime)
  {
    // Any tick that stops cooking, such as a filled output or a temperature below the melting
    // point, resets the caller's progress to zero.
    if (!IsCooking(stoveTemperature))
    {
      cookTime = 0f;
      return false;
    }

    cookTime += dt;
    // For example, a 20 s base duration with a multiplier of 0.5 smelts once 10 s have built up,
    // and returns true on that tick.
    float effective = BaseCookDuration * durationMultiplier;
    if (cookTime < effective) return false;

    Pot.DoSmelt(world, this, Input, Output);
    cookTime = 0f;
    return true;
  }
}
