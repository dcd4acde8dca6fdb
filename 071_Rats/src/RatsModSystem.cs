/*
 * Registers the rat gene interpreter with Genelib when the mod starts.
 */
using Vintagestory.API.Common;
using Genelib;
using Rats.Interpreter;

namespace Rats;

public class RatsModSystem : ModSystem
{
    public override void Start(ICoreAPI api)
    {
        GenomeType.RegisterInterpreter(new RatGenetics());
    }
}
