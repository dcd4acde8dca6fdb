/*
 * Starts the part on a test host and checks its foundry recipe table. The three mana lacrima tool
 * tiers must form a chain, and every recipe must give an amount for exactly the ingredient slots
 * it names.
 */
using System.Linq;
using dravolor.src;
using Xunit;

namespace Tests.P028
{
    public class P028RecipeTests
    {
        [Fact]
        public void StartedFoundryTableChainsTheManaLacrimaTiersAndGivesEveryIngredientAnAmount()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var table = DravoLor.ThaumicFoundryRecipes;
            var tiers = new[] { "toolmanalacrimatier1", "toolmanalacrimatier2", "toolmanalacrimatier3" }.Select(k => table[k]).ToArray();
            Assert.Equal("dravolor:toolmanalacrima-tier1", tiers[0].OutputItemId);
            for (int i = 1; i < tiers.Length; i++)
            {
                // The loop starts at i = 1, so tier 2's slot-1 ingredient must equal tier 1's
                // output, and tier 3's must equal tier 2's.
                Assert.Equal(tiers[i - 1].OutputItemId, tiers[i].IngredientItems["ingredientslot1"].ToString());
            }
            foreach (var recipe in table.Values)
            {
                // The key collections are compared in order, so both dictionaries must list the
                // same slots in the same sequence.
                Assert.Equal(recipe.IngredientItems.Keys, recipe.IngredientAmounts.Keys);
            }
        }
    }
}
