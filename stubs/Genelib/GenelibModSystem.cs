// Replaces the outside genetics library Genelib: its start, which registers the genetics entity behavior.
using Vintagestory.API.Common;

namespace Genelib
{
    public class GenelibModSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            api.RegisterEntityBehaviorClass("genelib.genetics", typeof(EntityBehaviorGenetics));
        }
    }
}
