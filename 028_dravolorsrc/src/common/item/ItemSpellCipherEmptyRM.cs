using System.Text;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
namespace dravolor.src.common.item
{
    /// <summary>
    /// A blank cipher whose tooltip and name reflect the essence and school parts of its code.
    /// </summary>
    public class ItemSpellCipherEmptyRM: Item
    {
        public static string NAME { get; } = "ItemSpellCipherEmptyRM";

        public ItemSpellCipherEmptyRM()
        {
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string code = inSlot.Itemstack.Collectible.FirstCodePart();
            // The third code part is read as the essence type and the fourth as the school. A code
            // with fewer parts gives values that match none of the checks below, so the defaults
            // are kept.
            string text3 = inSlot.Itemstack.Collectible.FirstCodePart(2);
            string text4 = inSlot.Itemstack.Collectible.FirstCodePart(3);

            // Anything other than neutral or dark shows as 'Light'.
            string text5 = "'Light'";
            if (text3.Equals(ESpellEssenceType.light.ToString()))
            {
                text5 = "'Light'";
            }
            if (text3.Equals(ESpellEssenceType.neutral.ToString()))
            {
                text5 = "'Neutral'";
            }
            if (text3.Equals(ESpellEssenceType.dark.ToString()))
            {
                text5 = "'Dark'";
            }

            // A school not listed below, or a missing one, shows as 'General'.
            string text6 = "'General'";
            if (text4.Equals(ESpellSchool.evocation.ToString()))
            {
                text6 = "'Evocation'";
            }
            if (text4.Equals(ESpellSchool.alteration.ToString()))
            {
                text6 = "'Alteration'";
            }
            if (text4.Equals(ESpellSchool.incantation.ToString()))
            {
                text6 = "'Incantation'";
            }
            if (text4.Equals(ESpellSchool.conjuration.ToString()))
            {
                text6 = "'Conjuration'";
            }

            // The localized key is built from the first code part. Each cipher code family
            // therefore needs its own "-1" entry, taking the essence and school as arguments.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + code + "-1", text5, text6));

            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override string GetHeldItemName(ItemStack itemStack)
        {
            string text = "";
            // The school suffix is found by a substring match on the whole code path. If several
            // school names matched, the last check would win.
            if (itemStack.Collectible.Code.Path.Contains("evocation"))
            {
                text = Lang.Get("dravolor:gui-ofevocation");
            }
            if (itemStack.Collectible.Code.Path.Contains("alteration"))
            {
                text = Lang.Get("dravolor:gui-ofalteration");
            }
            if (itemStack.Collectible.Code.Path.Contains("incantation"))
            {
                text = Lang.Get("dravolor:gui-ofincantation");
            }
            if (itemStack.Collectible.Code.Path.Contains("conjuration"))
            {
                text = Lang.Get("dravolor:gui-ofconjuration");
            }

            // With no school in the path, the suffix is empty and the base name is shown
            // unchanged.
            return base.GetHeldItemName(itemStack) + text;
        }
    }
}
