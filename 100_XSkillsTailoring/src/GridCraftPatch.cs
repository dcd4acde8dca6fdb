/*
 * Adds Tailoring experience and chance-based bonus items whenever a collectible is consumed by
 * crafting, on the server only. Prefix runs before each ingredient slot is consumed. It records
 * the ingredient code, whether the shared tracker flags this slot as first, and the tracker's
 * Inputs array, and Harmony passes that state to Postfix. Postfix adds XP on every call. For grid
 * recipes, only the flagged call goes on to roll each trained ability once: sewing kit, twine
 * refund, cloth refund, random ingredient refund and extra pattern cloth. Every reward goes
 * through GiveOrDrop.
 */
using System;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using XLib.XLeveling;

namespace XSkillsTailoring;

[HarmonyPatch(typeof(CollectibleObject), nameof(CollectibleObject.OnConsumedByCrafting))]
public static class GridCraftPatch
{
    /// <summary>
    /// Carries the ingredient's code, whether its slot is the first filled one, and a copy of the
    /// grid from prefix to postfix, because consumption may empty or replace the slots' itemstacks
    /// before the postfix runs.
    /// </summary>
    public class IngredientState
    {
        public string Domain;
        public string Path;
        public bool IsFirst;
        public ItemSlot[] Inputs;
    }
    /// <summary>
    /// One tracker instance serves every Prefix call of this patch, and RepairPatch holds a
    /// separate one, so the two patches never see each other's tracker state.
    /// </summary>
    private static readonly GridCraftTracker Tracker = new();

    [HarmonyPrefix]
    public static void Prefix(ItemSlot[] allInputSlots, ItemSlot stackInSlot, out IngredientState __state)
    {
        // A missing stack or code gives empty strings here, which later makes Postfix return at
        // the domain check before awarding anything.
        __state = new IngredientState
        {
            Domain = stackInSlot?.Itemstack?.Collectible?.Code?.Domain ?? "",
            Path = stackInSlot?.Itemstack?.Collectible?.Code?.Path ?? ""
        };
        // A null allInputSlots leaves IsFirst false without consulting the tracker, so that call
        // can never trigger the output-based abilities.
        __state.IsFirst = allInputSlots != null && Tracker.OnSlot(allInputSlots, stackInSlot);
        // This reference is taken before consumption, and the refund lookups use it in place of
        // the live allInputSlots.
        __state.Inputs = Tracker.Inputs;
    }

    [HarmonyPostfix]
    public static void Postfix(
        ItemSlot[] allInputSlots,
        ItemSlot stackInSlot,
        IRecipeBase recipe,
        IRecipeIngredient fromIngredient,
        IPlayer byPlayer,
        int quantity,
        IngredientState __state)
    {
        // A non-grid recipe leaves this null; XP is still awarded below, but the output-based
        // abilities stop at the ResolvedItemStack check.
        var gridRecipe = recipe as GridRecipe;
        // This also returns when the player, entity or Api is null, so nothing here runs on the
        // client.
        if (byPlayer?.Entity?.Api?.Side != EnumAppSide.Server) return;
        if (string.IsNullOrEmpty(__state.Domain)) return;

        // Without a skill record the player gets neither XP nor ability rolls.
        var playerSkill = TailoringXp.GetSkill(byPlayer);
        if (playerSkill is null) return;

        // Per-consumption XP from ingredient
        float xpPerItem = TailoringXp.GetIngredientXp(__state.Domain, __state.Path);
        if (xpPerItem > 0f)
        {
            // The XP scales with the consumed amount; for example, 0.05 XP per item with quantity
            // 4 gives 0.2 XP.
            float totalXp = xpPerItem * quantity;
            playerSkill.AddExperience(totalXp, true);
            byPlayer.Entity.Api.Logger.Debug(
                "[XSkillsTailoring] Grid XP: +{0:F3} ({1}:{2} x{3}) to {4}",
                totalXp, __state.Domain, __state.Path, quantity, byPlayer.PlayerName);
        }

        // Output-based abilities — only fire once per recipe, on first matching input slot
        if (gridRecipe?.Output?.ResolvedItemStack is null) return;
        // Postfix runs for each consumed ingredient, so stopping every call not flagged first
        // makes each ability roll at most once per craft.
        if (!__state.IsFirst) return;
        // From here on the slots are read from the copy taken in Prefix, not from the grid after
        // consumption.
        allInputSlots = __state.Inputs;

        var tailoring = XSkillsTailoringModSystem.Tailoring;
        if (tailoring == null) return;

        var collectible = gridRecipe.Output.ResolvedItemStack.Collectible;
        var outputDomain = collectible.Code.Domain;
        var outputPath = collectible.Code.Path;
        if (TailoringXp.IsSewingConsumable(outputDomain, outputPath))
        {
            var sewingAbility = playerSkill[tailoring.SoSewMeId];
            if (sewingAbility is not null && sewingAbility.Tier > 0)
            {
                double roll = byPlayer.Entity.World.Rand.NextDouble();
                // The ability value is treated as a probability against a roll in [0, 1); with
                // chance 0.15, a roll of 0.07 hits and a roll of 0.15 or higher misses.
                double chance = sewingAbility.SkillDependentFValue(0);
                if (roll < chance)
                {
                    // A hit always grants exactly one game:sewingkit, whatever the recipe's own
                    // ingredients.
                    var sewingKit = new ItemStack(byPlayer.Entity.World.GetItem(new AssetLocation("game:sewingkit")), 1);
                    if (sewingKit is not null) GiveOrDrop(byPlayer, sewingKit);
                }
            }
        }

        // SwiftFingers: linen/cloth recipes crafted in the grid refund one twine input.
        if (TailoringXp.IsLinen(outputDomain, outputPath) ||
            TailoringXp.IsPlainCloth(outputDomain, outputPath) ||
            TailoringXp.IsDyedCloth(outputDomain, outputPath))
        {
            var swiftFingers = playerSkill[tailoring.SwiftFingersId];
            if (swiftFingers is not null && swiftFingers.Tier > 0)
            {
                double roll = byPlayer.Entity.World.Rand.NextDouble();
                double chance = swiftFingers.SkillDependentFValue(0);
                if (roll < chance)
                {
                    // Find first twine input slot and refund 1
                    var twineStack = FindTwineInput(allInputSlots);
                    // When no twine sits in the recorded grid, a successful roll refunds nothing.
                    if (twineStack is not null)
                    {
                        GiveOrDrop(byPlayer, twineStack);
                        byPlayer.Entity.Api.Logger.Debug(
                            "[XSkillsTailoring] SwiftFingers triggered (roll {0:F3} < chance {1:F3}) refund {2}:{3} to {4}",
                            roll, chance, twineStack.Collectible.Code.Domain, twineStack.Collectible.Code.Path, byPlayer.PlayerName);
                    }
                }
                else
                {
                    byPlayer.Entity.Api.Logger.Debug(
                        "[XSkillsTailoring] SwiftFingers missed (roll {0:F3} >= chance {1:F3}) for {2}",
                        roll, chance, byPlayer.PlayerName);
                }
            }
        }

        // ThreadKeeper (clothing/backpacks): chance per craft to refund 1 cloth.
        // Refunds the first cloth input found, or game:cloth-plain if no cloth input is in the grid.
        if (TailoringXp.IsClothingOrBackpack(collectible))
        {
            var threadKeeper = playerSkill[tailoring.ThreadkeeperId];
            if (threadKeeper is not null && threadKeeper.Tier > 0)
            {
                double roll = byPlayer.Entity.World.Rand.NextDouble();
                double chance = threadKeeper.SkillDependentFValue(0);
                if (roll < chance)
                {
                    // When the grid holds no plain, dyed or linen cloth, a plain cloth is refunded
                    // instead.
                    var clothStack = FindClothInput(allInputSlots)
                        ?? new ItemStack(byPlayer.Entity.World.GetItem(new AssetLocation("game:cloth-plain")), 1);
                    if (clothStack is not null)
                    {
                        GiveOrDrop(byPlayer, clothStack);
                        byPlayer.Entity.Api.Logger.Debug(
                            "[XSkillsTailoring] ThreadKeeper triggered (roll {0:F3} < chance {1:F3}) refund cloth to {2}",
                            roll, chance, byPlayer.PlayerName);
                    }
                }
                else
                {
                    byPlayer.Entity.Api.Logger.Debug(
                        "[XSkillsTailoring] ThreadKeeper missed (roll {0:F3} >= chance {1:F3}) for {2}",
                        roll, chance, byPlayer.PlayerName);
                }
            }
        }

        // Scraps (clothing/backpacks): chance per craft to refund 1 recipe ingredient at random.
        if (TailoringXp.IsClothingOrBackpack(collectible))
        {
            // This roll is independent of ThreadKeeper's, so one clothing craft can yield both a
            // cloth refund and a scrap refund.
            var scraps = playerSkill[tailoring.ScrapsId];
            if (scraps is not null && scraps.Tier > 0)
            {
                double roll = byPlayer.Entity.World.Rand.NextDouble();
                double chance = scraps.SkillDependentFValue(0);
                if (roll < chance)
                {
                    // The world's Rand drives both the hit roll and the choice of which input to
                    // refund.
                    var scrapStack = PickRandomInput(allInputSlots, byPlayer.Entity.World.Rand);
                    if (scrapStack is not null)
                    {
                        GiveOrDrop(byPlayer, scrapStack);
                        byPlayer.Entity.Api.Logger.Debug(
                            "[XSkillsTailoring] Scraps triggered (roll {0:F3} < chance {1:F3}) refund {2} to {3}",
                            roll, chance, scrapStack.Collectible.Code, byPlayer.PlayerName);
                    }
                }
                else
                {
                    byPlayer.Entity.Api.Logger.Debug(
                        "[XSkillsTailoring] Scraps missed (roll {0:F3} >= chance {1:F3}) for {2}",
                        roll, chance, byPlayer.PlayerName);
                }
            }
        }

        // Pattern-cutter: chance to give an extra pattern cloth output.
        if (TailoringXp.IsPatternCloth(outputDomain, outputPath))
            ApplyChanceBonus(byPlayer, playerSkill, tailoring.PatternCutterId,
                gridRecipe.Output.ResolvedItemStack, "PatternCutter");
    }

    /// <summary>
    /// Only the first non-empty slot in array order is examined; it returns true when that slot is
    /// stackInSlot itself with the recorded code, and it returns whether stackInSlot holds a stack
    /// when every slot is empty.
    /// </summary>
    private static bool IsFirstConsumedSlot(ItemSlot[] allInputSlots, ItemSlot stackInSlot, IngredientState state)
    {
        foreach (var slot in allInputSlots)
        {
            if (slot?.Itemstack is null) continue;
            var domain = slot.Itemstack.Collectible?.Code?.Domain ?? "";
            var path   = slot.Itemstack.Collectible?.Code?.Path ?? "";
            return domain == state.Domain && path == state.Path && ReferenceEquals(slot, stackInSlot);
        }
        return stackInSlot.Itemstack != null;
    }

    // Shared logic for ability-rolls that can give an extra copy of a recipe output.
    // Returns silently if the ability is missing, untrained, or the roll misses; gives one
    // extra item of the resolved output on a hit.
    private static void ApplyChanceBonus(IPlayer byPlayer, PlayerSkill playerSkill, int abilityId, ItemStack outputStack, string abilityName)
    {
        // A negative id returns before the skill is indexed.
        if (abilityId < 0) return;
        var ability = playerSkill[abilityId];
        if (ability is null || ability.Tier <= 0) return;
        double roll = byPlayer.Entity.World.Rand.NextDouble();
        double chance = ability.SkillDependentFValue(0);
        if (roll >= chance)
        {
            byPlayer.Entity.Api.Logger.Debug(
                "[XSkillsTailoring] {0} missed (roll {1:F3} >= chance {2:F3}) for {3}",
                abilityName, roll, chance, byPlayer.PlayerName);
            return;
        }
        // The clone keeps the output's attributes, but its size is forced to 1 whatever quantity
        // the recipe outputs.
        var bonus = outputStack.Clone();
        bonus.StackSize = 1;
        GiveOrDrop(byPlayer, bonus);
        byPlayer.Entity.Api.Logger.Debug(
            "[XSkillsTailoring] {0} triggered (roll {1:F3} < chance {2:F3}) for {3}",
            abilityName, roll, chance, byPlayer.PlayerName);
    }

    /// <summary>
    /// Returns a one-item clone of the first twine stack in slot order and leaves the slot itself
    /// unchanged.
    /// </summary>
    private static ItemStack FindTwineInput(ItemSlot[] slots)
    {
        foreach (var s in slots)
        {
            if (s?.Itemstack is null) continue;
            var domain = s.Itemstack.Collectible?.Code?.Domain;
            var path = s.Itemstack.Collectible?.Code?.Path;
            if (path is not null && TailoringXp.IsAnyTwine(domain, path))
            {
                var stack = s.Itemstack.Clone();
                stack.StackSize = 1;
                return stack;
            }
        }
        return null;
    }

    // Finds plain, dyed, or linen cloth to refund (for ThreadKeeper, when cloth is an input).
    private static ItemStack FindClothInput(ItemSlot[] slots)
    {
        foreach (var s in slots)
        {
            if (s?.Itemstack is null) continue;
            var domain = s.Itemstack.Collectible?.Code?.Domain;
            var path = s.Itemstack.Collectible?.Code?.Path;
            if (path is not null &&
                (TailoringXp.IsPlainCloth(domain, path) || TailoringXp.IsDyedCloth(domain, path) || TailoringXp.IsLinen(domain, path)))
            {
                // Plain cloth is checked first in the condition, but the result is simply the
                // first matching slot in array order.
                var stack = s.Itemstack.Clone();
                stack.StackSize = 1;
                return stack;
            }
        }
        return null;
    }

    // Picks a random non-tool input from the grid for the Scraps refund.
    private static ItemStack PickRandomInput(ItemSlot[] slots, Random rng)
    {
        var candidates = new System.Collections.Generic.List<ItemSlot>();
        foreach (var s in slots)
        {
            if (s?.Itemstack is null) continue;
            // Tool inputs are skipped, so the Scraps refund never duplicates a tool.
            if (s.Itemstack.Collectible.Tool != null) continue; // skip tools
            candidates.Add(s);
        }
        if (candidates.Count == 0) return null;
        // Each candidate slot is equally likely regardless of stack size; with three non-tool
        // inputs, each has a one-in-three chance.
        var chosen = candidates[rng.Next(candidates.Count)].Itemstack.Clone();
        chosen.StackSize = 1;
        return chosen;
    }

    // Adds an extra item to the player's inventory, or drops it at their feet if there's no room.
    private static void GiveOrDrop(IPlayer player, ItemStack stack)
    {
        if (stack is null) return;
        // If the inventory cannot take the stack, it is spawned as an item entity at the player's
        // position.
        if (!player.InventoryManager.TryGiveItemstack(stack))
            player.Entity.World.SpawnItemEntity(stack, player.Entity.Pos.XYZ);
    }
}
