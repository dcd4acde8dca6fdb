/*
 * Swaps one walking-stick item between a sheathed stick and a drawn blade held in the main hand,
 * with a sheath in hotbar slot 11. A received BladeDrawSheathePacket is routed, by the item code
 * in the player's right hand, to Draw, Sheathe or SheatheFromSheath. Each of these replaces the
 * contents of both slots with new stacks, marks both slots dirty and plays a sound. Blade wear
 * survives the round trip because the value moves between the blade's "durability" attribute and
 * the stick's hiddenBladeDurability attribute. The held-interact overrides pass through to the
 * base item, and while Ctrl is held they return right after the base call.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace WalkingStick
{
	public class ItemWalkingStickHidden : Item
	{
		/// <summary>
		/// These item code paths are compared against Collectible.Code.Path, and the same names are
		/// resolved in this item's own domain when new stacks are built.
		/// </summary>
		private const string CodeSheathed = "walkingstick-sheathed";
		private const string CodeBlade = "hidden-blade";
		private const string CodeSheath = "walkingstick-sheath";
		/// <summary>
		/// While the blade is inside the stick, its remaining durability is stored under this key
		/// rather than under "durability".
		/// </summary>
		private const string AttrDurability = "hiddenBladeDurability";

		/// <summary>
		/// Returns true while the Ctrl key is held; each interact override then takes the base path
		/// and returns at once.
		/// </summary>
		private static bool ShouldUseGroundStorage(EntityAgent byEntity) => byEntity.Controls.CtrlKey;

		public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity,
			BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
		{
			if (ShouldUseGroundStorage(byEntity))
			{
				base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
				return;
			}

			// Without Ctrl, a result the base marked Handled is kept; any other result is replaced
			// by PreventDefaultAnimation.
			base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
			if (handling == EnumHandHandling.Handled) return;

			handling = EnumHandHandling.PreventDefaultAnimation;
		}

		public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
			BlockSelection blockSel, EntitySelection entitySel)
		{
			if (ShouldUseGroundStorage(byEntity))
				return base.OnHeldInteractStep(secondsUsed, slot, byEntity, blockSel, entitySel);

			return base.OnHeldInteractStep(secondsUsed, slot, byEntity, blockSel, entitySel);
		}

		public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
			BlockSelection blockSel, EntitySelection entitySel)
		{
			if (ShouldUseGroundStorage(byEntity))
			{
				base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);
				return;
			}
			base.OnHeldInteractStop(secondsUsed, slot, byEntity, blockSel, entitySel);
		}

		public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
			BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
		{
			if (ShouldUseGroundStorage(byEntity))
				return base.OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason);

			return base.OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason);
		}

		/// <summary>
		/// Server handler for the draw/sheathe packet. The packet carries no data, so the action is
		/// chosen only from what the right hand holds, and nothing happens when the player has no
		/// entity or right-hand slot.
		/// </summary>
		public static void OnDrawSheathePacketReceived(IServerPlayer fromPlayer, BladeDrawSheathePacket packet)
		{
			ItemSlot activeSlot = fromPlayer.Entity?.RightHandItemSlot;
			if (activeSlot == null) return;

			if (activeSlot.Itemstack?.Collectible?.Code?.Path == CodeSheath)
			{
				// Sheath is active — find blade in offhand and sheathe it
				var hotbar = fromPlayer.InventoryManager.GetOwnInventory("hotbar");
				// The private method needs an ItemWalkingStickHidden instance for its api and
				// Code.Domain, so that instance is taken from the item in slot 11; if that item is
				// not one, nothing happens.
				ItemSlot offhandSlot = hotbar?[11];
				var stick = offhandSlot?.Itemstack?.Collectible as ItemWalkingStickHidden;
				if (stick != null)
				{
					stick.SheatheFromSheath(fromPlayer, activeSlot, fromPlayer.Entity);
				}
				return;
			}

			var activeStick = activeSlot.Itemstack?.Collectible as ItemWalkingStickHidden;
			if (activeStick == null) return;

			// Any other code held by this class matches neither branch, and nothing happens.
			string currentCode = activeSlot.Itemstack?.Collectible?.Code?.Path ?? "";

			if (currentCode == CodeSheathed)
			{
				// Sheathed — draw blade
				activeStick.Draw(fromPlayer, activeSlot, fromPlayer.Entity);
			}
			else if (currentCode == CodeBlade)
			{
				// Blade drawn — sheathe it
				activeStick.Sheathe(fromPlayer, activeSlot, fromPlayer.Entity);
			}
		}

		/// <summary>
		/// Finds the offhand slot from a player.
		/// </summary>
		private ItemSlot GetOffhandSlot(IPlayer player)
		{
			// Index 11 of the player's own hotbar inventory serves as the offhand in every method;
			// the result is null if that inventory is not found.
			var hotbar = player.InventoryManager.GetOwnInventory("hotbar");
			return hotbar?[11];
		}

		/// <summary>
		/// Walking stick (sheathed) -> blade in mainhand, sheath in offhand.
		/// </summary>
		private void Draw(IPlayer player, ItemSlot activeSlot, EntityAgent byEntity)
		{
			ItemSlot offhandSlot = GetOffhandSlot(player);
			if (offhandSlot == null) return;
			// Draw stops here instead of overwriting the offhand, because the sheath will be
			// placed in that slot.
			if (!offhandSlot.Empty)
			{
				(player as IServerPlayer)?.SendMessage(GlobalConstants.GeneralChatGroup,
					"Your offhand is occupied.", EnumChatType.Notification);
				return;
			}

			var bladeItem = api.World.GetItem(
				new AssetLocation(Code.Domain, CodeBlade));
			var sheathItem = api.World.GetItem(
				new AssetLocation(Code.Domain, CodeSheath));
			// Both items must resolve in this item's domain; if either lookup fails, the draw ends
			// before any slot changes.
			if (bladeItem == null || sheathItem == null) return;

			// Create blade with durability preserved
			var bladeStack = new ItemStack(bladeItem, 1);
			if (activeSlot.Itemstack?.Attributes != null)
				bladeStack.Attributes = activeSlot.Itemstack.Attributes.Clone();
			// Transfer walking stick durability to the blade
			if (!bladeStack.Attributes.HasAttribute("durability"))
			{
				int durability = bladeStack.Attributes.GetInt(AttrDurability, -1);
				if (durability < 0)
					durability = activeSlot.Itemstack?.Attributes?.GetInt(AttrDurability, -1) ?? -1;
				if (durability >= 0)
					bladeStack.Attributes.SetInt("durability", durability);
				else
					bladeStack.Attributes.SetInt("durability",
						bladeItem.GetMaxDurability(bladeStack));
				bladeStack.Attributes.RemoveAttribute(AttrDurability);
			}

			// The slot's stack is replaced outright rather than edited, and each changed slot is
			// marked dirty.
			activeSlot.Itemstack = bladeStack;
			activeSlot.MarkDirty();

			offhandSlot.Itemstack = new ItemStack(sheathItem, 1);
			offhandSlot.MarkDirty();

			api.World.PlaySoundAt(new AssetLocation(Code.Domain, "sounds/unsheath"),
				byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, true, 16, 1);
		}

		/// <summary>
		/// Sheath the blade: blade in mainhand, sheath in offhand -> walking stick back in mainhand.
		/// </summary>
		private void Sheathe(IPlayer player, ItemSlot activeSlot, EntityAgent byEntity)
		{
			ItemSlot offhandSlot = GetOffhandSlot(player);
			if (offhandSlot == null) return;

			string offhandCode = offhandSlot.Itemstack?.Collectible?.Code?.Path ?? "";
			// Sheathing needs a sheath in slot 11; otherwise the blade stays in hand and the
			// player is told why.
			if (offhandCode != CodeSheath)
			{
				// Not a sheath — do nothing
				(player as IServerPlayer)?.SendMessage(GlobalConstants.GeneralChatGroup,
					"The sheath is missing.", EnumChatType.Notification);
				return;
			}

			// Restore walking stick in mainhand
			var stickItem = api.World.GetItem(
				new AssetLocation(Code.Domain, CodeSheathed));
			if (stickItem == null) return;

			var stickStack = new ItemStack(stickItem, 1);
			if (activeSlot.Itemstack?.Attributes != null)
				stickStack.Attributes = activeSlot.Itemstack.Attributes.Clone();

			// Transfer blade durability to the walking stick (if from draw)
			int durability = stickStack.Attributes.GetInt("durability", -1);
			if (durability >= 0)
			{
				stickStack.Attributes.SetInt(AttrDurability, durability);
				stickStack.Attributes.RemoveAttribute("durability");
			}

			activeSlot.Itemstack = stickStack;

			// Clear the offhand
			offhandSlot.Itemstack = null;

			activeSlot.MarkDirty();
			offhandSlot.MarkDirty();

			api.World.PlaySoundAt(new AssetLocation(Code.Domain, "sounds/sheath"),
				byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, true, 16, 1);
		}

		/// <summary>
		/// Sheathe from sheath item: sheath is in mainhand, blade is in offhand.
		/// </summary>
		private void SheatheFromSheath(IPlayer player, ItemSlot activeSlot, EntityAgent byEntity)
		{
			// This works like Sheathe with the hands swapped. Durability is read from the blade in
			// slot 11, the rebuilt stick replaces the sheath in the main hand, and slot 11 is
			// emptied.
			ItemSlot offhandSlot = GetOffhandSlot(player);
			if (offhandSlot == null) return;

			string offhandCode = offhandSlot.Itemstack?.Collectible?.Code?.Path ?? "";
			if (offhandCode != CodeBlade)
			{
				(player as IServerPlayer)?.SendMessage(GlobalConstants.GeneralChatGroup,
					"No blade in offhand.", EnumChatType.Notification);
				return;
			}

			var stickItem = api.World.GetItem(
				new AssetLocation(Code.Domain, CodeSheathed));
			if (stickItem == null) return;

			var stickStack = new ItemStack(stickItem, 1);
			// Transfer blade's durability to the walking stick
			if (offhandSlot.Itemstack?.Attributes != null)
				stickStack.Attributes = offhandSlot.Itemstack.Attributes.Clone();
			int durability = stickStack.Attributes.GetInt("durability", -1);
			if (durability >= 0)
			{
				stickStack.Attributes.SetInt(AttrDurability, durability);
				stickStack.Attributes.RemoveAttribute("durability");
			}

			activeSlot.Itemstack = stickStack;
			offhandSlot.Itemstack = null;

			activeSlot.MarkDirty();
			offhandSlot.MarkDirty();

			api.World.PlaySoundAt(new AssetLocation(Code.Domain, "sounds/sheath"),
				byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, true, 16, 1);
		}
	}
}
