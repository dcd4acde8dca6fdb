/*
 * Gives a summoned pickaxe its tooltip: a description keyed by the second part of its code, a
 * notice when the item is not permanent, and a countdown of its lifetime replacing the usual
 * perish text. Items with "-permanent" in their code path show neither the notice nor the
 * countdown.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.item
{
  /// <summary>
  /// Derives from ItemAxe and inherits its use behaviour; this class overrides only tooltip and
  /// idle handling.
  /// </summary>
  public class ItemSummonedObjectPickaxeRM : ItemAxe
  {
    public ItemSummonedObjectPickaxeRM() { }
    
    public static string NAME { get; } = "ItemSummonedObjectPickaxeRM";
    
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
      string spelltype = inSlot.Itemstack.Collectible.FirstCodePart(1);
      // A code path "summon-pickaxe" gives the key "dravolor:tooltip-item-pickaxe-1".
      dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + spelltype + "-1"));
      if (!inSlot.Empty && inSlot.Itemstack.Collectible.Code.Path.Contains("-permanent") == false) 
        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-summoneditem"));
      // Spacer line between these lines and the base text.
      dsc.AppendLine(Lang.Get(" "));
      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    /// <summary>
    /// Empty override, so no idle behaviour inherited from the axe runs while this item is held.
    /// </summary>
    public override void OnHeldIdle(ItemSlot slot, EntityAgent byEntity)
    {
    }

    public override float AppendPerishableInfoText(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, TransitionState state, bool nowSpoiling)
    {
      // Everything below runs only for an occupied slot whose path lacks "-permanent".
      if (!inSlot.Empty && inSlot.Itemstack.Collectible.Code.Path.Contains("-permanent") == false) 
      {
        TransitionableProperties transitionableProperties = state.Props;
        float transitionRateMul = this.GetTransitionRateMul(world, inSlot, transitionableProperties.Type);
        // A creative tab resets the multiplier to 1.
        if (inSlot.Inventory is CreativeInventoryTab)
          transitionRateMul = 1f;
        float transitionLevel = state.TransitionLevel;
        // This scaled value is read only by the condition below; 10 fresh hours at a multiplier of
        // 0.5 become 20.
        float freshHoursLeft = state.FreshHoursLeft / transitionRateMul;
        switch (transitionableProperties.Type)
        {
          case EnumTransitionType.Perish:
            // Lifetime lines appear after spoiling begins or when fresh time is used up, but not
            // while nowSpoiling is set; only Perish is handled.
            if (!nowSpoiling && ((double) transitionLevel > 0.0 || (double) freshHoursLeft <= 0.0))
            {
              dsc.AppendLine(Lang.Get("dravolor:tooltip-item-summoneditemtotaltime", state.TransitionHours));
              // Remaining hours are total minus elapsed, so 36 and 30 print "6.0".
              dsc.AppendLine(Lang.Get("dravolor:tooltip-item-summoneditemtimeleft", (state.TransitionHours - state.TransitionedHours).ToString("0.0")));
            }
            break;
        }
      }
    // Returns 0 on every path.
    return 0.0f;
    }
  }
}
