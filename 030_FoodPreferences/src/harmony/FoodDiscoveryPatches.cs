/*
 * Detects when a player actually finishes eating or drinking something and hands that item to the
 * food-preference service. Each prefix on an interact-stop method checks the server side, how long
 * the use was held and whether the stack looks consumable, and then opens a
 * ConsumptionSatietyContext scope. Harmony passes that scope through __state to the matching
 * postfix, which records the consumption and clears the context. Held collectibles, held meals,
 * meals placed as blocks and meals inside containers each have their own prefix and postfix pair.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using VintagestoryBlockMeal = global::Vintagestory.GameContent.BlockMeal;
using VintagestoryCollectibleObject = global::Vintagestory.API.Common.CollectibleObject;

namespace FoodPreferences.harmony;

[HarmonyPatch]
public static class FoodDiscoveryPatches
{
    /// <summary>
    /// Ordinary held items count as consumed after 0.95 seconds of use, so a 1.2 second use passes
    /// here but fails the meal threshold below.
    /// </summary>
    private const float MinimumConsumedSeconds = 0.95f;
    /// <summary>
    /// Meals need a longer use before they count, applied to every BlockMeal path.
    /// </summary>
    private const float BlockMealMinimumConsumedSeconds = 1.45f;

    [HarmonyPrefix]
    [HarmonyPatch(typeof(VintagestoryCollectibleObject), "OnHeldInteractStop")]
    public static void CollectibleOnHeldInteractStopPrefix(float secondsUsed, ItemSlot slot, EntityAgent byEntity, ref ConsumptionSatietyContext.Scope __state)
    {
        // A null slot gives a null stack, which TryEnterConsumptionScope turns into an inactive
        // scope.
        __state = TryEnterConsumptionScope(secondsUsed, slot?.Itemstack, byEntity, MinimumConsumedSeconds);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(VintagestoryCollectibleObject), "OnHeldInteractStop")]
    public static void CollectibleOnHeldInteractStopPostfix(EntityAgent byEntity, ConsumptionSatietyContext.Scope __state)
    {
        RecordAndClear(byEntity, __state, "CollectibleObject.OnHeldInteractStop");
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(VintagestoryBlockMeal), "OnHeldInteractStop")]
    public static void BlockMealOnHeldInteractStopPrefix(float secondsUsed, ItemSlot slot, EntityAgent byEntity, ref ConsumptionSatietyContext.Scope __state)
    {
        __state = TryEnterConsumptionScope(secondsUsed, slot?.Itemstack, byEntity, BlockMealMinimumConsumedSeconds);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(VintagestoryBlockMeal), "OnHeldInteractStop")]
    public static void BlockMealOnHeldInteractStopPostfix(EntityAgent byEntity, ConsumptionSatietyContext.Scope __state)
    {
        RecordAndClear(byEntity, __state, "BlockMeal.OnHeldInteractStop");
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(VintagestoryBlockMeal), "OnBlockInteractStop")]
    public static void BlockMealOnBlockInteractStopPrefix(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref ConsumptionSatietyContext.Scope __state)
    {
        // __state is reset first so that every early return hands the postfix an inactive scope,
        // which it ignores.
        __state = default;
        // Only server-side, non-sneaking interactions by a player entity are considered.
        if (world is not IServerWorldAccessor || byPlayer?.Entity == null || byPlayer.Entity.Controls.ShiftKey)
        {
            return;
        }

        // The meal is on the ground rather than in a slot, so its stack is rebuilt from the block
        // at the selected position.
        ItemStack stack = blockSel == null ? null : world.BlockAccessor.GetBlock(blockSel.Position)?.OnPickBlock(world, blockSel.Position);
        __state = TryEnterConsumptionScope(secondsUsed, stack, byPlayer.Entity, BlockMealMinimumConsumedSeconds);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(VintagestoryBlockMeal), "OnBlockInteractStop")]
    public static void BlockMealOnBlockInteractStopPostfix(IPlayer byPlayer, ConsumptionSatietyContext.Scope __state)
    {
        // Without an entity there is no context to record or clear, so nothing is done.
        if (byPlayer?.Entity == null)
        {
            return;
        }

        RecordAndClear(byPlayer.Entity, __state, "BlockMeal.OnBlockInteractStop");
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(VintagestoryBlockMeal), "OnContainedInteractStop")]
    public static void BlockMealOnContainedInteractStopPrefix(float secondsUsed, ItemSlot slot, IPlayer byPlayer, ref ConsumptionSatietyContext.Scope __state)
    {
        __state = byPlayer?.Entity == null
            ? default
            : TryEnterConsumptionScope(secondsUsed, slot?.Itemstack, byPlayer.Entity, BlockMealMinimumConsumedSeconds);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(VintagestoryBlockMeal), "OnContainedInteractStop")]
    public static void BlockMealOnContainedInteractStopPostfix(IPlayer byPlayer, ConsumptionSatietyContext.Scope __state)
    {
        if (byPlayer?.Entity == null)
        {
            return;
        }

        RecordAndClear(byPlayer.Entity, __state, "BlockMeal.OnContainedInteractStop");
    }

    /// <summary>
    /// Returns an active scope only when every gate passes; any failure yields a default scope,
    /// whose Active flag the postfix checks.
    /// </summary>
    private static ConsumptionSatietyContext.Scope TryEnterConsumptionScope(float secondsUsed, ItemStack stack, EntityAgent entity, float minimumSecondsUsed)
    {
        // A use shorter than the threshold means the interaction was cancelled before finishing,
        // so nothing is entered.
        if (entity?.World is not IServerWorldAccessor || stack == null || secondsUsed < minimumSecondsUsed)
        {
            return default;
        }

        if (!LooksConsumable(stack, entity.World, entity))
        {
            return default;
        }
        return ConsumptionSatietyContext.Enter(entity, stack);
    }

    /// <summary>
    /// source is a label that identifies which patched method produced the record.
    /// </summary>
    private static void RecordAndClear(EntityAgent entity, ConsumptionSatietyContext.Scope scope, string source)
    {
        if (!scope.Active)
        {
            return;
        }

        try
        {
            // The stack is read back from the context for the entity, not from the scope, and
            // recording needs a service to be available for this world.
            if (FoodPreferencesModSystem.TryGetService(entity.World, out FoodPreferenceService service)
                && ConsumptionSatietyContext.TryGet(entity, out ItemStack stack)
                && stack != null)
            {
                FoodConsumptionInference.TryRecordConsumption(entity, stack, entity.World, service, source);
            }
        }
        finally
        {
            // The context is cleared even if recording throws, so a failed record does not carry
            // over into the next interaction.
            ConsumptionSatietyContext.Clear(entity);
        }
    }

    /// <summary>
    /// The hydration exclusion is checked first, so an excluded item is rejected even if it has
    /// ingredients or nutrition.
    /// </summary>
    private static bool LooksConsumable(ItemStack stack, IWorldAccessor world, EntityAgent entity)
    {
        if (HydrateOrDiedrateCompatibility.ShouldExcludeFromFoodPreferences(stack, world))
        {
            return false;
        }

        if (FoodPreferenceUtility.HasIngredients(stack))
        {
            return true;
        }

        // Any exception from the nutrition lookup is treated as not consumable rather than
        // interrupting the interaction.
        try
        {
            return stack.Collectible.GetNutritionProperties(world, stack, entity) != null;
        }
        catch
        {
            return false;
        }
    }
}
