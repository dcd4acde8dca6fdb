/*
 * Poses the items a companion holds in its hands and saves accessory changes for its owner. On
 * each tessellation, the category code of slot 0 (right hand) and slot 1 (left hand), plus the
 * right-hand item code, select a rotation, offset and scale for each hand. The hand elements'
 * child counts are recorded, the base behavior tessellates, and any children found past those
 * counts are moved into one wrapper element that carries the chosen transform. Slot changes are
 * watched from Initialize until despawn, and on the server each change saves the companion's
 * accessories through CompanionManagerRM.
 */
using dravolor.src.common.entity;
using dravolor.src.common.entity.companion;
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
namespace dravolor.src.common.entitybehavior.companion
{
	public class EntityBehaviorCompanionRideableAccessoriesRM : EntityBehaviorRideableAccessories
	{
		public EntityBehaviorCompanionRideableAccessoriesRM(Entity entity) : base(entity)
		{
		}
		public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
		{
			base.Initialize(properties, typeAttributes);

			if (Inventory != null)
			{
				// The matching unsubscribe is in OnEntityDespawn; a null inventory leaves nothing
				// to watch, so no slot change is ever saved for this companion.
				Inventory.SlotModified += OnCompanionRideableAccessorySlotModified;
			}
		}
		public override void OnTesselation(
			ref Shape entityShape,
			string shapePathForLogging,
			ref bool shapeIsCloned,
			ref string[] willDeleteElements)
		{
			// Slot 0 feeds the right hand and slot 1 the left; an empty or missing slot yields an
			// empty code and falls through to the default pose.
			RightHandCategoryCode = GetAccessoryCategoryCode(0);
			LeftHandCategoryCode = GetAccessoryCategoryCode(1);
			var rightHandAccessoryCode = Inventory?[0]?.Itemstack?.Collectible?.Code?.ToString() ?? string.Empty;
			// Substring checks run from most to least specific: a code containing "club-generic-"
			// or "club-scrap-scrap" also contains "club-", so moving the plain "club-" test above
			// them would hide their poses.
			if (RightHandCategoryCode == "toolholding" && rightHandAccessoryCode.Contains("club-generic-"))
			{
				RightHandRotationX = -90f; RightHandRotationY = 0f; RightHandRotationZ = -90f;
				RightHandOffsetX = -7.25f; RightHandOffsetY = -8f; RightHandOffsetZ = -2f;
				RightHandScaleX = 1f; RightHandScaleY = 1f; RightHandScaleZ = 1f;
			}
			else if (RightHandCategoryCode == "toolholding" && rightHandAccessoryCode.Contains("club-scrap-scrap"))
			{
				RightHandRotationX = -90f; RightHandRotationY = 0f; RightHandRotationZ = -90f;
				RightHandOffsetX = 1.25f; RightHandOffsetY = -7f; RightHandOffsetZ = -2.5f;
				RightHandScaleX = 1f; RightHandScaleY = 1f; RightHandScaleZ = 1f;
			}
			else if (RightHandCategoryCode == "toolholding" && rightHandAccessoryCode.Contains("club-"))
			{
				RightHandRotationX = -90f; RightHandRotationY = 0f; RightHandRotationZ = -90f;
				RightHandOffsetX = 1.25f; RightHandOffsetY = -7f; RightHandOffsetZ = -4f;
				RightHandScaleX = 1f; RightHandScaleY = 1f; RightHandScaleZ = 1f;
			}
			else if (RightHandCategoryCode == "toolholding" && rightHandAccessoryCode.Contains("axe-scrap-"))
			{
				RightHandRotationX = -90f; RightHandRotationY = 0f; RightHandRotationZ = -90f;
				RightHandOffsetX = 1.25f; RightHandOffsetY = -7f; RightHandOffsetZ = -4f;
				RightHandScaleX = 1f; RightHandScaleY = 1f; RightHandScaleZ = 1f;
			}
			else if (RightHandCategoryCode == "toolholding" && rightHandAccessoryCode.Contains("blade-scrap-"))
			{
				RightHandRotationX = -90f; RightHandRotationY = 0f; RightHandRotationZ = -90f;
				RightHandOffsetX = 1.25f; RightHandOffsetY = -7f; RightHandOffsetZ = -4f;
				RightHandScaleX = 1f; RightHandScaleY = 1f; RightHandScaleZ = 1f;
			}
			else if (RightHandCategoryCode == "toolholding")
			{
				RightHandRotationX = -90f; RightHandRotationY = 0f; RightHandRotationZ = -90f;
				RightHandOffsetX = 0.5f; RightHandOffsetY = -7f; RightHandOffsetZ = -3f;
				RightHandScaleX = 1f; RightHandScaleY = 1f; RightHandScaleZ = 1f;
			}
			else if (RightHandCategoryCode == "companiontrainingweapon")
			{
				RightHandRotationX = -90f; RightHandRotationY = 0f; RightHandRotationZ = -90f;
				RightHandOffsetX = 0.75f; RightHandOffsetY = -7f; RightHandOffsetZ = -7f;
				RightHandScaleX = 1f; RightHandScaleY = 1f; RightHandScaleZ = 1f;
			}
			else if (RightHandCategoryCode == "companionmageweapon")
			{
				RightHandRotationX = -90f; RightHandRotationY = 0f; RightHandRotationZ = -90f;
				RightHandOffsetX = 0.75f; RightHandOffsetY = -7f; RightHandOffsetZ = -7f;
				RightHandScaleX = 1f; RightHandScaleY = 1f; RightHandScaleZ = 1f;
			}
			else if (RightHandCategoryCode == "weaponmagical")
			{
				RightHandRotationX = -90f; RightHandRotationY = 0f; RightHandRotationZ = -90f;
				RightHandOffsetX = 0.75f; RightHandOffsetY = -7f; RightHandOffsetZ = -7f;
				RightHandScaleX = 1f; RightHandScaleY = 1f; RightHandScaleZ = 1f;
			}
			else
			{
				// Any other category, including an empty hand, gets this default pose.
				RightHandRotationX = -90f; RightHandRotationY = 0f; RightHandRotationZ = -90f;
				RightHandOffsetX = 0.25f; RightHandOffsetY = -7f; RightHandOffsetZ = -1f;
				RightHandScaleX = 1f; RightHandScaleY = 1f; RightHandScaleZ = 1f;
			}
			// Lanterns of either kind are rotated +90 about X, where all other poses use -90, and
			// are drawn at half size.
			if (LeftHandCategoryCode == "lantern")
			{
				LeftHandRotationX = 90f; LeftHandRotationY = 0f; LeftHandRotationZ = 0f;
				LeftHandOffsetX = -2.75f; LeftHandOffsetY = 5f; LeftHandOffsetZ = -5.5f;
				LeftHandScaleX = 0.5f; LeftHandScaleY = 0.5f; LeftHandScaleZ = 0.5f;
			}
			else if (LeftHandCategoryCode == "manalantern")
			{
				LeftHandRotationX = 90f; LeftHandRotationY = 0f; LeftHandRotationZ = 0f;
				LeftHandOffsetX = -2.75f; LeftHandOffsetY = 5f; LeftHandOffsetZ = -5.5f;
				LeftHandScaleX = 0.5f; LeftHandScaleY = 0.5f; LeftHandScaleZ = 0.5f;
			}
			else if (LeftHandCategoryCode == "shield")
			{
				LeftHandRotationX = -90f; LeftHandRotationY = 0f; LeftHandRotationZ = 90f;
				LeftHandOffsetX = -0.25f; LeftHandOffsetY = -7f; LeftHandOffsetZ = -1f;
				LeftHandScaleX = 1f; LeftHandScaleY = 1f; LeftHandScaleZ = 1f;
			}
			else if (LeftHandCategoryCode == "toolholding" && rightHandAccessoryCode.Contains("club-generic-"))
			{
				LeftHandRotationX = -90f; LeftHandRotationY = 0f; LeftHandRotationZ = -90f;
				LeftHandOffsetX = -7.25f; LeftHandOffsetY = -8f; LeftHandOffsetZ = -2f;
				LeftHandScaleX = 1f; LeftHandScaleY = 1f; LeftHandScaleZ = 1f;
			}
			else if (LeftHandCategoryCode == "toolholding" && rightHandAccessoryCode.Contains("club-scrap-scrap"))
			{
				LeftHandRotationX = -90f; LeftHandRotationY = 0f; LeftHandRotationZ = -90f;
				LeftHandOffsetX = 1.25f; LeftHandOffsetY = -7f; LeftHandOffsetZ = -2.5f;
				LeftHandScaleX = 1f; LeftHandScaleY = 1f; LeftHandScaleZ = 1f;
			}
			else if (LeftHandCategoryCode == "toolholding" && rightHandAccessoryCode.Contains("club-"))
			{
				LeftHandRotationX = -90f; LeftHandRotationY = 0f; LeftHandRotationZ = -90f;
				LeftHandOffsetX = 1.25f; LeftHandOffsetY = -7f; LeftHandOffsetZ = -4f;
				LeftHandScaleX = 1f; LeftHandScaleY = 1f; LeftHandScaleZ = 1f;
			}
			else if (LeftHandCategoryCode == "toolholding" && rightHandAccessoryCode.Contains("axe-scrap-"))
			{
				LeftHandRotationX = -90f; LeftHandRotationY = 0f; LeftHandRotationZ = -90f;
				LeftHandOffsetX = 1.25f; LeftHandOffsetY = -7f; LeftHandOffsetZ = -4f;
				LeftHandScaleX = 1f; LeftHandScaleY = 1f; LeftHandScaleZ = 1f;
			}
			else if (LeftHandCategoryCode == "toolholding" && rightHandAccessoryCode.Contains("blade-scrap-"))
			{
				LeftHandRotationX = -90f; LeftHandRotationY = 0f; LeftHandRotationZ = -90f;
				LeftHandOffsetX = 1.25f; LeftHandOffsetY = -7f; LeftHandOffsetZ = -4f;
				LeftHandScaleX = 1f; LeftHandScaleY = 1f; LeftHandScaleZ = 1f;
			}
			else if (LeftHandCategoryCode == "toolholding")
			{
				LeftHandRotationX = -90f; LeftHandRotationY = 0f; LeftHandRotationZ = -90f;
				LeftHandOffsetX = 0.5f; LeftHandOffsetY = -7f; LeftHandOffsetZ = -3f;
				LeftHandScaleX = 1f; LeftHandScaleY = 1f; LeftHandScaleZ = 1f;
			}
			else if (LeftHandCategoryCode == "weaponmagical")
			{
				LeftHandRotationX = -90f; LeftHandRotationY = 0f; LeftHandRotationZ = -90f;
				LeftHandOffsetX = 0.75f; LeftHandOffsetY = -7f; LeftHandOffsetZ = -7f;
				LeftHandScaleX = 1f; LeftHandScaleY = 1f; LeftHandScaleZ = 1f;
			}
			else
			{
				// The default left pose uses Z rotation 270 and otherwise matches the default
				// right pose.
				LeftHandRotationX = -90f; LeftHandRotationY = 0f; LeftHandRotationZ = 270f;
				LeftHandOffsetX = 0.25f; LeftHandOffsetY = -7f; LeftHandOffsetZ = -1f;
				LeftHandScaleX = 1f; LeftHandScaleY = 1f; LeftHandScaleZ = 1f;
			}
			// Child counts must be read before the base call, because afterwards the hands may
			// also hold accessory elements; ApplyHandTransform relies on these counts to tell the
			// shape's own children from the added ones.
			int rightHandOriginalChildCount = GetElementChildCount(entityShape, "RightHand");
			int leftHandOriginalChildCount = GetElementChildCount(entityShape, "LeftHand");
			base.OnTesselation(ref entityShape, shapePathForLogging, ref shapeIsCloned, ref willDeleteElements);
			// Each hand is wrapped only after the base call; a hand that gained no children is
			// left untouched.
			ApplyHandTransform(
				entityShape,
				"RightHand",
				"CompanionRightHandAttachmentTransform",
				rightHandOriginalChildCount,
				RightHandRotationX,
				RightHandRotationY,
				RightHandRotationZ,
				RightHandOffsetX,
				RightHandOffsetY,
				RightHandOffsetZ,
				RightHandScaleX,
				RightHandScaleY,
				RightHandScaleZ
			);
			ApplyHandTransform(
				entityShape,
				"LeftHand",
				"CompanionLeftHandAttachmentTransform",
				leftHandOriginalChildCount,
				LeftHandRotationX,
				LeftHandRotationY,
				LeftHandRotationZ,
				LeftHandOffsetX,
				LeftHandOffsetY,
				LeftHandOffsetZ,
				LeftHandScaleX,
				LeftHandScaleY,
				LeftHandScaleZ
			);
		}

		/// <summary>
		/// Keeps the first originalChildCount children of the named hand as they are and moves
		/// every later child into a new wrapper that carries the given rotation and scale and is
		/// shifted by the offset. For example, with 2 original children and 3 after tessellation,
		/// the hand ends up with the 2 originals followed by one wrapper holding the third.
		/// </summary>
		private void ApplyHandTransform(
			Shape entityShape,
			string handElementName,
			string wrapperElementName,
			int originalChildCount,
			float rotationX,
			float rotationY,
			float rotationZ,
			float offsetX,
			float offsetY,
			float offsetZ,
			float scaleX,
			float scaleY,
			float scaleZ
		)
		{
			ShapeElement handElement = FindElement(entityShape?.Elements, handElementName);
			// Nothing to wrap when the hand is absent or has no children past the recorded count.
			if (handElement?.Children == null || handElement.Children.Length <= originalChildCount)
			{
				return;
			}
			ShapeElement[] originalChildren = handElement.Children.Take(originalChildCount).ToArray();
			ShapeElement[] rideableAccessoryChildren = handElement.Children.Skip(originalChildCount).ToArray();
			if (rideableAccessoryChildren.Length == 0)
			{
				return;
			}
			// The wrapper has zero size and all its coordinate arrays start at zero, so after the
			// offset its From, To and RotationOrigin all equal the offset, which becomes the point
			// its rotation and scale pivot on.
			ShapeElement wrappedAccessory = new ShapeElement
			{
				Name = wrapperElementName,
				From = new double[3],
				To = new double[3],
				RotationOrigin = new double[3],
				RotationX = rotationX,
				RotationY = rotationY,
				RotationZ = rotationZ,
				ScaleX = scaleX,
				ScaleY = scaleY,
				ScaleZ = scaleZ,
				Children = rideableAccessoryChildren
			};
			// Only the wrapper's own coordinates are shifted; the accessory children keep theirs
			// and are placed relative to the wrapper. With offsets (-7.25, -8, -2), each of the
			// wrapper's three arrays becomes (-7.25, -8, -2).
			OffsetElementTree(wrappedAccessory, offsetX, offsetY, offsetZ);
			// The wrapper goes after the original children, so their order and indexes are
			// unchanged.
			handElement.Children = originalChildren
				.Concat(new[] { wrappedAccessory })
				.ToArray();
		}
		/// <summary>
		/// Reads attachableToEntity.categoryCode from the item in the given slot. Returns an empty
		/// string for a missing inventory, an out-of-range or empty slot, an item without
		/// attributes, or an item without that key.
		/// </summary>
		private string GetAccessoryCategoryCode(int slotId)
		{
			if (Inventory == null || slotId < 0 || Inventory.Count <= slotId)
			{
				return string.Empty;
			}
			ItemSlot slot = Inventory[slotId];
			if (slot == null || slot.Empty || slot.Itemstack?.Collectible?.Attributes == null)
			{
				return string.Empty;
			}
			return slot.Itemstack.Collectible.Attributes["attachableToEntity"]["categoryCode"].AsString(string.Empty);
		}
		/// <summary>
		/// Adds the offset to the first three entries of From, To and RotationOrigin of the given
		/// element only; arrays that are null or shorter than three are left alone, and children
		/// are not visited.
		/// </summary>
		private void OffsetElementTree(
			ShapeElement element,
			double offsetX,
			double offsetY,
			double offsetZ
		)
		{
			if (element == null)
			{
				return;
			}
			if (element.From != null && element.From.Length >= 3)
			{
				element.From[0] += offsetX;
				element.From[1] += offsetY;
				element.From[2] += offsetZ;
			}
			if (element.To != null && element.To.Length >= 3)
			{
				element.To[0] += offsetX;
				element.To[1] += offsetY;
				element.To[2] += offsetZ;
			}
			if (element.RotationOrigin != null && element.RotationOrigin.Length >= 3)
			{
				element.RotationOrigin[0] += offsetX;
				element.RotationOrigin[1] += offsetY;
				element.RotationOrigin[2] += offsetZ;
			}
		}
		private int GetElementChildCount(Shape shape, string elementName)
		{
			ShapeElement element = FindElement(shape?.Elements, elementName);
			return element?.Children?.Length ?? 0;
		}

		/// <summary>
		/// Depth-first search in array order that returns the first element whose name matches
		/// exactly and case-sensitively, checking each element before its children. Null entries
		/// are skipped, and a blank name finds nothing.
		/// </summary>
		private ShapeElement FindElement(ShapeElement[] elements, string elementName)
		{
			if (elements == null || string.IsNullOrWhiteSpace(elementName))
			{
				return null;
			}
			foreach (ShapeElement element in elements)
			{
				if (element == null)
				{
					continue;
				}
				if (string.Equals(element.Name, elementName, StringComparison.Ordinal))
				{
					return element;
				}
				ShapeElement childElement = FindElement(element.Children, elementName);
				if (childElement != null)
				{
					return childElement;
				}
			}
			return null;
		}
		/// <summary>
		/// Removes the handler added in Initialize before the base despawn runs.
		/// </summary>
		public override void OnEntityDespawn(EntityDespawnData despawn)
		{
			if (Inventory != null)
			{
				Inventory.SlotModified -= OnCompanionRideableAccessorySlotModified;
			}
			base.OnEntityDespawn(despawn);
		}
		public override string PropertyName()
		{
			return NAME;
		}
		/// <summary>
		/// Runs on every slot change but saves only on the server, and only for an
		/// EntityCompanionRM whose GetOwner returns a player; clients and ownerless companions do
		/// nothing.
		/// </summary>
		private void OnCompanionRideableAccessorySlotModified(int slotId)
		{
			if (entity.Api.Side != EnumAppSide.Server || entity is not EntityCompanionRM companion)
			{
				return;
			}
			Vintagestory.API.Server.IServerPlayer owner = companion.GetOwner();
			if (owner == null)
			{
				return;
			}
			CompanionManagerRM.SaveCompanionRideableAccessories(owner, companion);
		}
		public static string NAME { get; } = "EntityBehaviorCompanionRideableAccessoriesRM";
		/// <summary>
		/// Category codes from the most recent tessellation; every pose field below is overwritten
		/// on each OnTesselation call before it is read.
		/// </summary>
		private string RightHandCategoryCode = string.Empty;
		private string LeftHandCategoryCode = string.Empty;
		private float RightHandRotationX;
		private float RightHandRotationY;
		private float RightHandRotationZ;
		private float RightHandOffsetX;
		private float RightHandOffsetY;
		private float RightHandOffsetZ;
		private float RightHandScaleX = 1f;
		private float RightHandScaleY = 1f;
		private float RightHandScaleZ = 1f;
		private float LeftHandRotationX;
		private float LeftHandRotationY;
		private float LeftHandRotationZ;
		private float LeftHandOffsetX;
		private float LeftHandOffsetY;
		private float LeftHandOffsetZ;
		private float LeftHandScaleX = 1f;
		private float LeftHandScaleY = 1f;
		private float LeftHandScaleZ = 1f;
	}
}
