/*
 * A flint-based item whose tooltip is always shown, that a player with the magic-unlocked flag can
 * eat by holding Ctrl+Shift, and that fires an achievement trigger when it is used in crafting or
 * picked up. Without the flag, held interaction only sends a refusal message, so the inherited
 * flint behaviour is blocked as well.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using dravolor.src.system;
using dravolor.src.system.enums;

namespace dravolor.src.common.item.resource.dark;

public class ItemNetheriteRM : ItemFlint
{
  /// <summary>
  /// Attribute key for the magic-unlocked flag; it is the same string the other items in this set
  /// read as a literal.
  /// </summary>
  protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
  public static string NAME { get; } = "ItemNetheriteRM";

  public ItemNetheriteRM() : base() { }

  #region world interaction

  public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
  {
    string code = inSlot.Itemstack.Collectible.FirstCodePart();

    if (api.World.Side.IsClient())
    {
      dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{code}-1"));
    }

    dsc.AppendLine(Lang.Get(" "));
    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
  }
  #endregion

  
  // ability to eat
  public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
  {
    // True when the flag is missing or false; returning here leaves handling exactly as the caller
    // passed it.
    if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)))
    {
      RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
      return;
    }

    if (byEntity.Controls.CtrlKey && byEntity.Controls.ShiftKey)
    {
      EnumHandHandling enumHandHandling = EnumHandHandling.NotHandled;
      bool preventDefault = false;
      // Each collectible behaviour gets first say. Any result other than pass-through takes over
      // handling and skips eating, and PreventSubsequent also stops the remaining behaviours.
      foreach (CollectibleBehavior cb in this.CollectibleBehaviors)
      {
        EnumHandling bhHandling = EnumHandling.PassThrough;
        cb.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref enumHandHandling, ref bhHandling);
        if (bhHandling != EnumHandling.PassThrough)
        {
          handling = enumHandHandling;
          preventDefault = true;
        }
        if (bhHandling == EnumHandling.PreventSubsequent)
          return;
      }
      if (preventDefault) return;
      
      // Reached only when every behaviour passed through; the result of the eat attempt becomes
      // the caller's handling.
      tryEatBegin(slot, byEntity, ref enumHandHandling, "eat", 1);
      handling = enumHandHandling;
    }
    else
    {
      base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
    }
  }
  
  public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
  {
    // Fires the netherite achievement trigger each time a recipe consumes this item.
    RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementnetherite.ToString(), true);
    return false;
  }
  
  public override void OnCollected(ItemStack stack, Entity entity)
  {
    // Pickup sends the same trigger through the server-side helper, aimed at the entity that
    // collected the stack.
    RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementnetherite.ToString(), true);
  }
}
