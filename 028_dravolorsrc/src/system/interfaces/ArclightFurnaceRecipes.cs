/*
 * Holds one essence-infusion recipe: an id fixed at construction, plus a settable name, total
 * time, required essence type and amount, and output item id and amount. Only the id is set, so
 * the numbers start at 0 and the other strings at null.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.interfaces
{
    public abstract class ArclightFurnaceRecipes : IArclightFurnaceRecipes
    {

        public string Id { get; }

        public string Name { get; set; }

        public int EssenceInfusionTotalTimeToCompleteRecipe { get; set; }

        public string EssenceInfusionRequiredEssenceType { get; set; }

        public int EssenceInfusionRequiredEssenceAmount { get; set; }

        public string EssenceInfusionOutputItemId { get; set; }

        public int EssenceInfusionOutputAmount { get; set; }

        protected ArclightFurnaceRecipes(string id)
        {
            Id = id;
        }



    }
}
