/*
 * Describes a foundry recipe as plain data: required and optional ingredients held as string-keyed
 * maps of asset locations and of amounts, plus tier, time, charge cost and output.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace dravolor.src.system.interfaces;

public interface IThaumicFoundryRecipes
{
    string Id {get;}
    string Name {get;}
    int TotalTimeToCompleteRecipe {get;set;}
    Dictionary<string, AssetLocation?> IngredientItems {get;set;}
    Dictionary<string, int> IngredientAmounts {get;set;}
    Dictionary<string, AssetLocation?> OptionalIngredientItems {get;set;}
    Dictionary<string , int> OptionalIngredientAmounts {get;set;}
    int RunestoneTier {get;set;}
    string OutputItemId {get;set;}
    string OutputBlockId {get;set;}
    int OutputAmount {get;set;}
    int ChargeCost {get;set;}

}
