/*
 * Decides which stacks the burner counts as cooking containers. Vanilla BlockCookingContainer
 * stacks always count. Any other collectible counts only when a true marker attribute and all four
 * cooking attributes are present. The burner input accepts exactly one such item, and a stack size
 * above 1 is rejected.
 */
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace AlteVik.Features.ChefsCounter;

internal static class ChefsCounterCookingContainerUtil
{
	private const string CompatAttribute = "altevikChefBurnerCookingContainer";

	public static bool CanPlaceInBurnerInput(ItemStack? stack)
	{
		return stack?.StackSize == 1 && IsBurnerCookingContainer(stack);
	}

	public static bool IsBurnerCookingContainer(ItemStack? stack)
	{
		if (stack?.Collectible == null)
		{
			return false;
		}

		if (stack.Collectible is BlockCookingContainer)
		{
			return true;
		}

		// The marker alone is not enough: without every cooking attribute, the stack is not
		// treated as a container.
		return HasCompatMarker(stack) && HasCookingContainerAttributes(stack);
	}

	public static bool IsVanillaCookingContainer(ItemStack? stack)
	{
		return stack?.Collectible is BlockCookingContainer;
	}

	private static bool HasCompatMarker(ItemStack stack)
	{
		return (stack.ItemAttributes?[CompatAttribute].AsBool(false) ?? false)
			|| (stack.Collectible.Attributes?[CompatAttribute].AsBool(false) ?? false);
	}

	private static bool HasCookingContainerAttributes(ItemStack stack)
	{
		return HasAttribute(stack, "cookingContainerSlots")
			&& HasAttribute(stack, "cookingSlotCapacityLitres")
			&& HasAttribute(stack, "maxContainerSlotStackSize")
			&& HasAttribute(stack, "storageType");
	}

	private static bool HasAttribute(ItemStack stack, string attribute)
	{
		// An attribute counts when either the item attributes or the collectible's own attributes
		// define it, whatever its value.
		return (stack.ItemAttributes?[attribute].Exists ?? false)
			|| (stack.Collectible.Attributes?[attribute].Exists ?? false);
	}
}
