/*
 * Adds a catalyst line to an item's tooltip, but only when the local client player's entity
 * carries the magic-unlocked watched attribute set to true. OnLoaded keeps the client API, and
 * GetHeldItemInfo reads the player's entity through it, so the catalyst text comes before whatever
 * the base behavior appends.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.collectiblebehavior;

public class CollectibleBehaviorCatalystRM : CollectibleBehavior
{
    public static string NAME { get; } = "CollectibleBehaviorCatalystRM";
    public CollectibleBehaviorCatalystRM(CollectibleObject collObj) : base(collObj)
    {
        this.collObj = collObj;
    }

    public override void Initialize(JsonObject properties)
    {
        base.Initialize(properties);
    }

    private ICoreClientAPI capi;
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // The as-cast leaves capi null when the API passed in is not a client API.
        capi = api as ICoreClientAPI;
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string type = inSlot.Itemstack.Collectible.FirstCodePart(0);
        // HasAttribute is checked first, so a player whose entity never had the flag written gets
        // no catalyst line.
        if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
        {
            if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get("dravolor:collectibleinfo-catalyst"));
                dsc.AppendLine("");
            }
        }
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
}
