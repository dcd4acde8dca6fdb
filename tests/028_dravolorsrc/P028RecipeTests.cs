using dravolor.src.system.interfaces;
using dravolor.src.system.recipes.thaumicfoundry.astralith;
using Xunit;

namespace Tests.P028
{
    public class P028RecipeTests
    {
        [Fact]
        public void ManaLacrimaTiersChainAndEveryIngredientHasAnAmount()
        {
            ThaumicFoundryRecipes[] tiers = { new RecipeThaumicFoundryManaLacrimaTier1RM(), new RecipeThaumicFoundryManaLacrimaTier2RM(), new RecipeThaumicFoundryManaLacrimaTier3RM() };
            Assert.Equal("dravolor:toolmanalacrima-tier1", tiers[0].OutputItemId);
            for (int i = 1; i < tiers.Length; i++)
            {
                Assert.Equal(tiers[i - 1].OutputItemId, tiers[i].IngredientItems["ingredientslot1"].ToString());
            }
            foreach (var recipe in tiers)
            {
                Assert.Equal(recipe.IngredientItems.Keys, recipe.IngredientAmounts.Keys);
            }
            Assert.Equal("dravolor:elementalcrystals-water-small-up", tiers[0].IngredientItems["ingredientslot1"].ToString());
            Assert.Equal("dravolor:runicscroll-tier3", tiers[2].IngredientItems["ingredientslot10"].ToString());
        }
    }
}
