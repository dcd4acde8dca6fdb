using dravolor.src.system;
using dravolor.src.system.enums;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.item.resource.neutral
{
	/// <summary>
	/// Derives from ItemFlint, keeping the flint behaviour for plain use while adding a gated eat
	/// action.
	/// </summary>
	public class ItemEnchantedStoneRM : ItemFlint
	{
		// The name of the item
		public static string NAME { get; } = "ItemEnchantedStoneRM";

        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

		// The constructor for this item.
		public ItemEnchantedStoneRM() : base()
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
			// The first code part picks the tooltip key, so the item code must match the language
			// file.
			string NameType = inSlot.Itemstack.Collectible.FirstCodePart();
			if (this.api.World.Side.IsClient())
			{
				dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + NameType + "-1"));
			}
			// Universal Text Second
			dsc.AppendLine(Lang.Get(" "));

			//Call at the end so it shows up after my extra line.
			base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
		}

        /// <summary>
		/// Uses the held item. Is currently used to eat this food.
		/// </summary>
		/// <param name="slot"></param>
		/// <param name="byEntity"></param>
		/// <param name="blockSel"></param>
		/// <param name="entitySel"></param>
		/// <param name="firstEvent"></param>
		/// <param name="handling"></param>
		public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
		{
			//If the player does not have the ismagicallyunlocked tag or doesn't have a value stored in that tag or doesn't have it stored as true in the tag, then don't let them consume
			if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly) == false)
			{
                // A missing magic attribute counts as locked, so nothing happens beyond the
                // message.
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
			}
			else
			{
				// Eating needs both Ctrl and Shift held; any other use falls to the base flint
				// handling.
				if (byEntity.Controls.CtrlKey && byEntity.Controls.ShiftKey)
				{
					EnumHandHandling handling2 = EnumHandHandling.NotHandled;
					bool handled = false;
					foreach (CollectibleBehavior behavior in this.CollectibleBehaviors)
					{
						EnumHandling handled2 = EnumHandling.PassThrough;

						// Collectible behaviours get first say, the same way the game's own items
						// let them override the default.
						behavior.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling2, ref handled2);
						if (handled2 != EnumHandling.PassThrough)
						{
							handling = handling2;
							handled = true;
						}

						// PreventSubsequent stops both later behaviours and the eat attempt.
						if (handled2 == EnumHandling.PreventSubsequent) return;
					}
					if (!handled)
					{
						// Only when no behaviour claimed the use does the item try to be eaten.
						this.tryEatBegin(slot, byEntity, ref handling2, "eat", 1);
						handling = handling2;
					}
				}
				else
				{
					base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
				}
			}
		}

	} //end ItemEnchantedStoneRM
} //end namespace
