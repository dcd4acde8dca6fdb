/*
 * Declares a spell forge recipe: fixed id and name, settable processing time and output.
 */
using Vintagestory.API.Common;

namespace dravolor.src.system.interfaces.wipdisabled;

public interface ISpellForgeRecipes
{
    string Id {get;}
    string Name {get;}
    int MaxProcessingTime {get;set;}
    string OutputItemBlockId {get;set;}
}
