// Replaces the outside plug-in Player Model Lib: its start, which registers its player entity behaviors.
using Vintagestory.API.Common;

namespace PlayerModelLib
{
    public class PlayerModelLibModSystem : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            api.RegisterEntityBehaviorClass("playermodellib:skin", typeof(PlayerSkinBehavior));
            api.RegisterEntityBehaviorClass("playermodellib:wearablestesselator", typeof(WearablesTesselatorBehavior));
        }
    }
}
