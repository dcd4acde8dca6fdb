/*
 * Adds a catalyst line and a blank line to an item's tooltip, but only on a client whose own
 * player entity has the watched attribute entitybehavior-player-ismagicunlocked_rm present and
 * true. The client API is captured in OnLoaded or from the world and stays null on the server, where
 * GetHeldItemInfo returns before adding anything.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace dravolor.src.common.collectiblebehavior
{
	public class CollectibleBehaviorCatalystRM : CollectibleBehavior
	{
		public CollectibleBehaviorCatalystRM(CollectibleObject collObj) : base(collObj)
		{
			this.collObj = collObj;
		}

		public static string NAME { get; } = "CollectibleBehaviorCatalystRM";
		private ICoreClientAPI capi;

		public override void Initialize(Vintagestory.API.Datastructures.JsonObject properties)
		{
			base.Initialize(properties);
		}
		public override void OnLoaded(ICoreAPI api)
		{
			base.OnLoaded(api);
			this.capi = api as ICoreClientAPI;
		}
		public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
		{
			string codePart = inSlot.Itemstack.Collectible.FirstCodePart(0);
			// Attached at AssetsFinalize, after loading, so OnLoaded may never have run.
			capi ??= world.Api as ICoreClientAPI;
			if (capi == null)
			{
				return;
			}
			// Both checks must pass, so a missing attribute and a false one both hide the line.
			if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
			&& capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
			{
				dsc.AppendLine(Lang.Get("dravolor:collectibleinfo-catalyst"));
				dsc.AppendLine("");
			}
			base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
		}
	}
}
