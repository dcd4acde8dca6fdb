/*
 * Defines an essence infusion recipe: an id and name, the essence type and amount consumed over a
 * total time in seconds, and the output item id and amount.
 */
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Util;

namespace dravolor.src.system.interfaces
{
    public interface IArclightFurnaceRecipes
    {

        string Id { get; }// unique id for the recipe
        string Name { get; }



        // required crafting materials

        //ingredients - essence infusiom
        int EssenceInfusionTotalTimeToCompleteRecipe { get; set; } // seconds
        string EssenceInfusionRequiredEssenceType { get; set; }
        int EssenceInfusionRequiredEssenceAmount { get; set; }   // amount of pure essence required

       

        // output info
        string EssenceInfusionOutputItemId { get; set; }
        int EssenceInfusionOutputAmount { get; set; }
    }
}
