/*
 * Plain data for one armor placement stage: element names to add and remove, an action text code,
 * and a required ingredient.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace HazmatSuit
{
    public class ArmorPlacementStage
    {
        public string[] AddElements;
        public string[] RemoveElements;
        public string ActionLangCode = "hazmatsuit:place-armor";
        public CraftingRecipeIngredient RequiredItem;
    }
}
