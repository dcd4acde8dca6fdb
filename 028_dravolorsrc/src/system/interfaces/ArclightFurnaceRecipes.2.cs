/*
 * Abstract essence infusion recipe in which a set amount of one essence type, over a total time,
 * yields a set amount of one output item.
 */
namespace dravolor.src.system.interfaces
{
    public abstract class ArclightFurnaceRecipes: IArclightFurnaceRecipes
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
            // Only Id is fixed at construction and cannot change later; the other properties stay
            // null or 0 until assigned.
            Id = id;
        }
    }
}
