/*
 * Describes a furnace recipe that infuses essence into an item. Its id and name are read-only,
 * while the run time, the required essence type and amount, and the output item id and amount can
 * be set.
 */
namespace dravolor.src.system.interfaces
{
    public interface IArclightFurnaceRecipes
    {
        public string Id { get; }
        public string Name { get; }

        public int EssenceInfusionTotalTimeToCompleteRecipe { get; set; }
        public string EssenceInfusionRequiredEssenceType { get; set; }
        public int EssenceInfusionRequiredEssenceAmount { get; set; }
        public string EssenceInfusionOutputItemId { get; set; }
        public int EssenceInfusionOutputAmount { get; set; }
    }
}
