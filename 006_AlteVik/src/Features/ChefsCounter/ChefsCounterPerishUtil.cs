/*
 * Works out the perish speed for things kept on a chef's counter, using rates from the server
 * config. A small room, such as a cellar, gets the cellar rate and any other place gets the normal
 * rate, and both are scaled by a configured multiplier. The transition multiplier is derived so
 * that the game's base multiplier ends up at that target rate.
 */
using System;
using AlteVik.Core;
using AlteVik.Shared.Config;
using AlteVik.Shared.Util;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.ChefsCounter;

public static class ChefsCounterPerishUtil
{
	public const float DefaultPerishRate = 0.1f;
	public const float CellarPerishRate = 0.05f;

	/// <summary>
	/// Returns the factor that turns baseMul into the target rate. For example, a target of 0.1
	/// with baseMul 0.5 gives 0.2. Other transition types, stacks without perishable content, and a
	/// null api return 1, and a baseMul of 0 or less returns the target itself.
	/// </summary>
	public static float GetTransitionSpeedMultiplier(ICoreAPI? api, BlockPos pos, EnumTransitionType transType, ItemStack stack, float baseMul)
	{
		if (api == null || transType != EnumTransitionType.Perish || !HasPerishableContent(api, stack))
		{
			return 1f;
		}

		var targetRate = GetTargetPerishRate(api, pos);
		return baseMul > 0f ? targetRate / baseMul : targetRate;
	}

	public static float GetTargetPerishRate(ICoreAPI? api, BlockPos pos)
	{
		var serverConfig = CoreModSystem.ServerConfig;
		if (api?.World == null)
		{
			return ApplyConfiguredMultiplier(serverConfig.ChefsCounterPerishRate, serverConfig.ChefsCounterPerishMultiplier);
		}

		// A copy of the position is passed to the room lookup; without a RoomRegistry, the room is
		// null and the normal rate is used.
		var room = api.ModLoader.GetModSystem<RoomRegistry>(true)?.GetRoomForPosition(pos.Copy());
		var isSmallRoom = room?.IsSmallRoom == true;
		return ApplyConfiguredMultiplier(
			isSmallRoom ? serverConfig.ChefsCounterCellarPerishRate : serverConfig.ChefsCounterPerishRate,
			serverConfig.ChefsCounterPerishMultiplier);
	}

	private static float ApplyConfiguredMultiplier(float baseRate, float multiplier)
	{
		// Negative rates are clamped to 0, and a multiplier of 0 or less counts as 1. For example,
		// 0.05 with 2 gives 0.1, and 0.05 with 0 gives 0.05.
		return Math.Max(0f, baseRate) * (multiplier > 0f ? multiplier : 1f);
	}

	private static bool HasPerishableContent(ICoreAPI api, ItemStack? stack)
	{
		if (stack?.Collectible == null)
		{
			return false;
		}

		if (FoodStorageUtil.HasPerishTransition(api, stack))
		{
			return true;
		}

		if (ChefsCounterCookingContainerUtil.IsBurnerCookingContainer(stack))
		{
			return true;
		}

		if (stack.Collectible.Attributes?["mealContainer"].AsBool(false) == true)
		{
			return true;
		}

		// The last check: anything with nutrition properties counts as perishable content.
		return stack.Collectible.GetNutritionProperties(api.World, stack, null) != null;
	}
}
