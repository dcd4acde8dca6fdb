using dravolor.src.system;
using dravolor.src.system.enums;
using System.Data.Common;
using System.Text;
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
	/// Edible once magic is unlocked, and unlocks its achievement when crafted or picked up.
	/// </summary>
	public class ItemXegoniteRM : Item
	{
		// The name of the item
		public static string NAME { get; } = "ItemXegoniteRM";

		#region Attributes
		protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
		#endregion

		// The constructor for this item.
		public ItemXegoniteRM() : base()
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
				// A missing magic attribute counts as locked, so eating is refused with only the
				// message.
				RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
			}
			else
			{
				// Eating needs both Ctrl and Shift held; other uses go to the base handling.
				if (byEntity.Controls.CtrlKey && byEntity.Controls.ShiftKey)
				{
					EnumHandHandling handling2 = EnumHandHandling.NotHandled;
					bool handled = false;
					foreach (CollectibleBehavior behavior in this.CollectibleBehaviors)
					{
						EnumHandling handled2 = EnumHandling.PassThrough;

						behavior.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling2, ref handled2);
						if (handled2 != EnumHandling.PassThrough)
						{
							handling = handling2;
							handled = true;
						}

						// PreventSubsequent skips both the remaining behaviours and the eat
						// attempt.
						if (handled2 == EnumHandling.PreventSubsequent) return;
					}
					if (!handled)
					{
						// Eating is tried only when no behaviour took over the use.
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

        /// <summary>
        /// Is called when crafting in a crafting grid. 
        /// </summary>
        /// <param name="slots"></param>
        /// <param name="outputSlot"></param>
        /// <param name="matchingRecipe"></param>
        /// <returns></returns>
        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            // The achievement is sent before returning; returning false means this override itself
            // consumes nothing.
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(this.api.World, EAchievementTriggers.achievementxegonite.ToString(), true);
            return false;
        }

        /// <summary>
        /// This Method gets called when an entity collects this item. It unlocks an achievement for the player which should have an effect on the player.
        /// </summary>
        /// <param name="stack"></param>
        /// <param name="entity"></param>
        public override void OnCollected(ItemStack stack, Entity entity)
        {
            // Picking the item up grants the same achievement as crafting it, and repeat pickups
            // call this again.
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(this.api.World, entity, EAchievementTriggers.achievementxegonite.ToString(), true);

        }
    } //end ItemXegoniteRM
} //end namespace
