/*
 * Defines the planchet item, named with a localized size taken from its last code part. When
 * crafted for real, the output is replaced by the recipe whose output metal matches and whose
 * punch ingredient requires the tool mode set on the punch in the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using static System.String;

// ReSharper disable HeapView.BoxingAllocation

namespace Coinage.Items;

internal sealed class ItemPlanchet : Item
{
    public const string Identifier = "planchet";
    
    private List<GridRecipe> Recipes { get; set; }

    public override string GetHeldItemName(ItemStack itemStack) =>
        $"{base.GetHeldItemName(itemStack)} ({Lang.Get($"coinage:size-{LastCodePart()}")})";

    public override void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, GridRecipe byRecipe)
    {
        if (outputSlot is DummySlot) return; // They're just looking at it

        // Assumes a punch is among the inputs; a missing `toolMode` attribute reads as mode 0.
        var punchSlot = allInputslots.FirstOrDefault(i => i.Itemstack?.Collectible is ItemPunch);
        int punchMode = punchSlot.Itemstack.Attributes.GetInt("toolMode");
        string outputMaterial = byRecipe.Output.ResolvedItemstack.Item.LastCodePart(2);

        // Modes index `Constants.CoinVariants`, so any value past its last entry is rejected.
        if (punchMode > Constants.CoinVariants.Length - 1)
            throw new ArgumentException($"Invalid punch mode {punchMode}");

        // Filled once, on the first real craft, with every grid recipe named after this mod's
        // planchet identifier.
        Recipes ??=
        [
            ..api.World.GridRecipes.Where(rec => rec.Name.Equals(new AssetLocation(Constants.ModId, Identifier)))
        ];

        // Matches the metal as the second-to-last code part of each output; `First` throws if no
        // recipe fits both metal and mode.
        var selectedRecipe = Recipes.First(recipe =>
            recipe.Output.ResolvedItemstack.Item.LastCodePart(2).Equals(outputMaterial) &&
            recipe.resolvedIngredients.First(ingredient => ingredient.RecipeAttributes?.KeyExists("toolMode") ?? false)
                .RecipeAttributes.Token.Value<int>("toolMode").Equals(punchMode));

        // Ensure planchet crafts as the correct metal
        outputSlot.Itemstack = selectedRecipe.Output.ResolvedItemstack.Clone();

        base.OnCreatedByCrafting(allInputslots, outputSlot, selectedRecipe);
    }
}
