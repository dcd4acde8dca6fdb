/*
 * Reads and updates companion training progress, which lives on the item in the first slot of the
 * companion's rideable accessory inventory. Every method goes through GetTrainingItemSlot.
 * HasTrainingItem decides whether the item counts by checking its attachable category and its
 * calling attribute. Experience is an int attribute on the item stack itself, while the cap comes
 * from the item type's attributes and defaults to 100. AddTrainingExperience runs only on the
 * server, clamps the value to the cap and stores the inventory afterwards.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;
using dravolor.src.common.entitybehavior.companion;
using dravolor.src.system.enums.companions;

namespace dravolor.src.common.entity.companion;

public static class CompanionTrainingManagerRM {
  public const string TRAINING_CALLING_ATTRIBUTE = "companiontrainingcalling";
  public const string TRAINING_EXPERIENCE_ATTRIBUTE = "companiontrainingexperience";
  public const string TRAINING_EXPERIENCE_MAXIMUM_ATTRIBUTE = "companiontrainingexperiencemaximum";

  public const int DEFAULT_TRAINING_EXPERIENCE_MAXIMUM = 100;

  /// <summary>
  /// Returns null for a null companion, a missing accessories behavior or an empty inventory;
  /// otherwise slot 0 is always the training slot.
  /// </summary>
  public static ItemSlot? GetTrainingItemSlot(EntityCompanionRM companion) {
    if (companion is null) {
      return null;
    }

    EntityBehaviorRideableAccessories? accessories = companion.GetBehavior<EntityBehaviorCompanionRideableAccessoriesRM>();
    if(accessories?.Inventory is null || accessories.Inventory.Count <= 0) {
      return null;
    }

    return accessories.Inventory[0];
  }

  public static bool HasTrainingItem(EntityCompanionRM companion, ECompanionCallingRM callingIn) {
    ItemSlot? slot = GetTrainingItemSlot(companion);
    if (slot is null || slot.Empty || slot.Itemstack?.Collectible is null) {
      return false;
    }

    // Two checks must both pass: the category code must equal "companiontrainingweapon", ignoring
    // case, and the calling attribute must equal the enum name, so "warrior" matches Warrior.
    string categoryCode = slot.Itemstack.Collectible.Attributes?["attachableToEntity"]?["categoryCode"].AsString(string.Empty) ?? string.Empty;
    if (!categoryCode.Equals("companiontrainingweapon", StringComparison.OrdinalIgnoreCase)) {
      return false;
    }

    string requiredCalling = slot.Itemstack.Collectible.Attributes?[TRAINING_CALLING_ATTRIBUTE].AsString(string.Empty) ?? string.Empty;
    return requiredCalling.Equals(callingIn.ToString(), StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// A missing item and a missing attribute both read as 0.
  /// </summary>
  public static int GetTrainingExperience(EntityCompanionRM companion) {
    ItemSlot? slot = GetTrainingItemSlot(companion);
    if (slot is null || slot.Empty || slot.Itemstack is null) {
      return 0;
    }

    return slot.Itemstack.Attributes.GetAsInt(TRAINING_EXPERIENCE_ATTRIBUTE, 0);
  }

  /// <summary>
  /// The cap is read from the item type, not the stack, so every stack of one item shares it; any
  /// missing step gives 100.
  /// </summary>
  public static int GetTrainingExperienceMaximum(EntityCompanionRM companion) {
    ItemSlot? slot = GetTrainingItemSlot(companion);
    if (slot is null || slot.Empty || slot.Itemstack?.Collectible is null) {
      return DEFAULT_TRAINING_EXPERIENCE_MAXIMUM;
    }

    return slot.Itemstack.Collectible.Attributes?[TRAINING_EXPERIENCE_MAXIMUM_ATTRIBUTE].AsInt(DEFAULT_TRAINING_EXPERIENCE_MAXIMUM)
      ?? DEFAULT_TRAINING_EXPERIENCE_MAXIMUM;
  }

  /// <summary>
  /// With no training item this compares 0 against 100, so a companion without a weapon is not
  /// complete.
  /// </summary>
  public static bool IsTrainingComplete(EntityCompanionRM companion) {
    return GetTrainingExperience(companion) >= GetTrainingExperienceMaximum(companion);
  }

  public static bool AddTrainingExperience(EntityCompanionRM companion, ECompanionCallingRM callingIn, int amountIn) {
    // Experience changes only on the server, and zero or negative amounts are refused.
    if (companion is null || companion.World.Side != EnumAppSide.Server || amountIn <= 0) {
      return false;
    }

    if (!HasTrainingItem(companion, callingIn)) {
      return false;
    }

    EntityBehaviorRideableAccessories? accessories = companion.GetBehavior<EntityBehaviorCompanionRideableAccessoriesRM>();
    if(accessories?.Inventory is null || accessories.Inventory.Count <= 0) {
      return false;
    }

    ItemSlot? slot = accessories.Inventory[0];
    if (slot is null || slot.Empty || slot.Itemstack is null) {
      return false;
    }

    int currentExperience = slot.Itemstack.Attributes.GetAsInt(TRAINING_EXPERIENCE_ATTRIBUTE, 0);
    int maximumExperience = GetTrainingExperienceMaximum(companion);
    // Example: current 95, cap 100, amount 10 gives min(105, 100) = 100; the next call then
    // returns false without writing.
    if (currentExperience >= maximumExperience) {
      return false;
    }

    int newExperience = Math.Min(currentExperience + amountIn, maximumExperience);
    slot.Itemstack.Attributes.SetInt(TRAINING_EXPERIENCE_ATTRIBUTE, newExperience);
    // Marks the slot changed, then asks the accessories behavior to store its inventory.
    slot.MarkDirty();
    accessories.storeInv();
    return true;
  }
}
