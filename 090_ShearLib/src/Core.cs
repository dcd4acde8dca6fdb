/*
 * Registers the shearing behavior under the entity behavior class name "shearable" when the mod
 * starts.
 */
using Vintagestory.API.Common;

namespace ShearLib
{
    public class Core : ModSystem
    {

        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            api.RegisterEntityBehaviorClass("shearable", typeof(EntityBehaviorShearable));
        }
    }
}
