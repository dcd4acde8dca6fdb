/*
 * Registers the Exoskeleton and LightSourceExoskeleton classes under their item-class codes when
 * the mod system starts, so item definitions can use them.
 */
using Vintagestory.API.Common;


namespace Exoskeleton;

/// <summary>
/// Registers the exoskeleton item classes.
/// </summary>
public sealed class ExoskeletonSystem : ModSystem
{
    public override void Start(ICoreAPI api)
    {
        api.RegisterItemClass("Exoskeleton:Exoskeleton", typeof(Exoskeleton));
        api.RegisterItemClass("Exoskeleton:LightSourceExoskeleton", typeof(LightSourceExoskeleton));
    }
}
