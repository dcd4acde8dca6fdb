/*
 * Holds the data of one forge recipe: an id fixed at construction, and a settable name, processing
 * time, unlock tier, and input and output ids. Subclasses must pass the id, and the constructor
 * starts every recipe at unlock tier 1.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using dravolor.src.system.interfaces.wipdisabled;

namespace dravolor.src.system.abstracts.wipdisabled
{
    public abstract class SpellForgeRecipes : ISpellForgeRecipes
    {

        public string Id { get; }

        public string Name { get; set; }

        public int MaxProcessingTime { get; set; }

        public int UnlockTier { get; set; }

        public string InputItemBlockId { get; set; }

        public string OutputItemBlockId { get; set; }

        protected SpellForgeRecipes(string id)
        {
            Id = id;
            UnlockTier = 1;
        }



    }
}
