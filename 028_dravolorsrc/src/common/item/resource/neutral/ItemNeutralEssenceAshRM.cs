using dravolor.src.common.block;
using dravolor.src.system;
using dravolor.src.system.enums;
using System.Data.Common;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.common.entity;

namespace dravolor.src.common.item.resource.neutral
{
	/// <summary>
	/// Tooltip-only item whose text depends on both the item code and its variant and on whether
	/// magic is unlocked.
	/// </summary>
	public class ItemNeutralEssenceAshRM : Item
	{
		// The name of the item
		public static string NAME { get; } = "ItemNeutralEssenceAshRM";

		#region Attributes
		#endregion

		// The constructor for this item.
		public ItemNeutralEssenceAshRM() : base()
		{
		}

		/// <summary>
		/// Method to get the string to display in the hover over text in game.
		/// This is overriden to provide detailed information about this item.
		/// </summary>
		/// <param name="inSlot"></param>
		/// <param name="dsc"></param>
		/// <param name="world"></param>
		/// <param name="withDebugInfo"></param>
		public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
		{
			string NameType = inSlot.Itemstack.Collectible.FirstCodePart();
			// The second code part is the variant, so each variant needs its own key, for example
			// tooltip-item-name-variant-1.
			string VariantType = inSlot.Itemstack.Collectible.FirstCodePart(1);
			if (this.api.World.Side.IsClient())
			{
				ICoreClientAPI capi = this.api as ICoreClientAPI;
				//Player only text first
				if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") == true)
				{
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + NameType + "-" + VariantType + "-1"));
                }
				else
				{
					// Locked players see only a generic message instead of the real description.
					dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
				}
			}
			// Universal Text Second
			dsc.AppendLine(Lang.Get(" "));
			//Call at the end so it shows up after my extra line.
			base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
		}
	} //end ItemNeutralEssenceAshRM
} //end namespace
