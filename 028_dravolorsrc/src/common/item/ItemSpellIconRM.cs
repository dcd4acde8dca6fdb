/*
 * Builds the hover tooltip for spell icon items out of translation keys taken from the item code,
 * adds a mana cost line when the item type defines one, and then lets the base item append its own
 * text.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace dravolor.src.common.item
{
  public class ItemSpellIconRM : Item
  {
    public ItemSpellIconRM() { }
    
    public static string NAME { get; } = "ItemSpellIconRM";
    
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
      // FirstCodePart splits the code path on hyphens, so a path "icon-fire" gives "icon" here and
      // "fire" on the next line, and the key "dravolor:tooltip-item-icon-fire".
      string collectiblecode = inSlot.Itemstack.Collectible.FirstCodePart();
      string spelltype = inSlot.Itemstack.Collectible.FirstCodePart(1);
      dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + collectiblecode + "-" + spelltype));
      JsonObject attributes = inSlot.Itemstack.Collectible.Attributes;
      // Attributes belong to the item type, so every stack of it shows the same cost; a value that
      // is not an integer reads as 0.
      if (attributes != null && attributes["manacost"].Exists)
      {
        int manaCost = attributes["manacost"].AsInt(0);
        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + collectiblecode + "-manacost", manaCost));
      }
      // Spacer line between the mod's lines and the base text.
      dsc.AppendLine(Lang.Get(" "));
      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
  }
}
