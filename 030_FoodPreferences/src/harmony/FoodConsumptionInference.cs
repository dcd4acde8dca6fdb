/*
 * Works out which food stack an entity just ate and records that consumption once. It first reads
 * the stack from ConsumptionSatietyContext, then falls back to what the player holds or is looking
 * at. Recording happens only on the server and for a player. A per-entity signature of the stack,
 * built from its code, recipe and sorted ingredients, drops repeats of the same food within a
 * short window. That window state is shared across threads under a lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace FoodPreferences.harmony;

internal static class FoodConsumptionInference
{
    /// <summary>
    /// Window in milliseconds, compared against Environment.TickCount64 differences.
    /// </summary>
    private const long RecordCooldownMs = 250;
    private static readonly object RecentConsumptionLock = new();
    private static readonly Dictionary<long, RecentConsumption> RecentConsumptions = new();

    /// <summary>
    /// Checks in order: the context stack, then the held hotbar stack if it looks edible, then a
    /// targeted meal block, then a meal in the targeted ground-storage slot. Returns null if none
    /// of them applies.
    /// </summary>
    public static ItemStack? ResolveConsumedStack(EntityAgent entity)
    {
        if (ConsumptionSatietyContext.TryGet(entity, out ItemStack? contextStack) && contextStack != null)
        {
            return contextStack;
        }

        IPlayer? player = FoodPreferenceUtility.PlayerFromEntity(entity);
        IWorldAccessor world = entity.World;
        ItemStack? heldStack = player?.InventoryManager?.ActiveHotbarSlot?.Itemstack;
        if (heldStack != null && LooksConsumable(heldStack, world, entity))
        {
            return heldStack;
        }

        BlockSelection? selection = player?.CurrentBlockSelection;
        if (selection == null)
        {
            return null;
        }

        // For a placed meal block, OnPickBlock builds the stack that stands for it.
        if (world.BlockAccessor.GetBlock(selection.Position) is BlockMeal meal)
        {
            return meal.OnPickBlock(world, selection.Position);
        }

        if (world.BlockAccessor.GetBlockEntity(selection.Position) is BlockEntityGroundStorage groundStorage)
        {
            ItemSlot? slot = groundStorage.GetSlotAt(selection);
            if (slot?.Itemstack?.Collectible is BlockMeal)
            {
                return slot.Itemstack;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns false only when the same entity recorded the same signature less than 250 ms
    /// earlier. For example, a record at 1000, a repeat at 1200 (200 ms) is rejected, and a repeat
    /// at 1300 succeeds.
    /// </summary>
    public static bool TryMarkConsumption(EntityAgent entity, ItemStack stack, IWorldAccessor world)
    {
        long now = System.Environment.TickCount64;
        string signature = BuildSignature(stack, world);
        lock (RecentConsumptionLock)
        {
            if (RecentConsumptions.TryGetValue(entity.EntityId, out RecentConsumption recent) &&
                recent.Signature == signature &&
                now - recent.RecordedAtMs < RecordCooldownMs)
            {
                return false;
            }

            // A rejected call does not refresh the timestamp, and a different signature replaces
            // the entity's single entry outright.
            RecentConsumptions[entity.EntityId] = new RecentConsumption(signature, now);
            return true;
        }
    }

    public static bool TryRecordConsumption(EntityAgent entity, ItemStack stack, IWorldAccessor world, FoodPreferenceService service, string source)
    {
        // Client worlds never record, so the preference service sees each meal only from the
        // server side.
        if (world is not IServerWorldAccessor)
        {
            return false;
        }

        IPlayer? player = FoodPreferenceUtility.PlayerFromEntity(entity);
        if (player == null || !TryMarkConsumption(entity, stack, world))
        {
            return false;
        }

        // A clone is passed so the service's copy does not change along with the caller's stack.
        service.RecordConsumption(player, stack.Clone(), world);
        FoodPreferenceDebug.Log(world, "[Food Preferences] Recorded consumption from {0}: entity={1}, stack={2}",
            source,
            entity.EntityId,
            stack.Collectible?.Code);
        return true;
    }

    /// <summary>
    /// Stacks excluded by the hydration compatibility check never count as food, even when they
    /// have ingredients or nutrition.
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

        // Any exception while reading nutrition makes the stack count as not consumable instead of
        // propagating.
        try
        {
            return stack.Collectible.GetNutritionProperties(world, stack, entity) != null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Builds a '|'-separated key: collectible short code, then recipeCode if it isn't blank, then
    /// each non-blank ingredient code in ordinal order. A null code contributes nothing.
    /// </summary>
    private static string BuildSignature(ItemStack stack, IWorldAccessor world)
    {
        StringBuilder signature = new();
        signature.Append(stack.Collectible.Code?.ToShortString());

        string? recipeCode = stack.Attributes?.GetString("recipeCode");
        if (!string.IsNullOrWhiteSpace(recipeCode))
        {
            signature.Append('|').Append(recipeCode);
        }

        if (FoodPreferenceUtility.HasIngredients(stack))
        {
            // Keep ordering deterministic when different mods/clients walk NBT ingredients differently.
            foreach (string code in FoodPreferenceUtility.ReadIngredients(stack, world)
                         .Select(FoodPreferenceUtility.IngredientCode)
                         .Where(code => !string.IsNullOrWhiteSpace(code))
                         .OrderBy(code => code, System.StringComparer.Ordinal))
            {
                signature.Append('|').Append(code);
            }
        }

        return signature.ToString();
    }

    private readonly record struct RecentConsumption(string Signature, long RecordedAtMs);
}
