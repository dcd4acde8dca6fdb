/*
 * Minimal spell forge recipe contract: an id and name, a maximum processing time and one output
 * item or block id.
 */
using Vintagestory.API.Common;

namespace dravolor.src.system.interfaces.wipdisabled
{
    public interface ISpellForgeRecipes
    {

        string Id { get; }// unique id for the recipe
        string Name { get; }

        int MaxProcessingTime { get; set; }

        // output info - spell scroll
        string OutputItemBlockId { get; set; }
      



    }


}
