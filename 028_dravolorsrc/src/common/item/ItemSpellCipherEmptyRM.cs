/*
 * Builds the tooltip and the display name for empty spell ciphers, taken from the parts of the
 * item's code. The third and fourth code parts give the essence type and school shown in the
 * tooltip. The display name gets a translated school suffix found by searching the code path.
 */
using System.Text;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
namespace dravolor.src.common.item
{
    public class ItemSpellCipherEmptyRM: Item
    {
        public static string NAME { get; } = "ItemSpellCipherEmptyRM";

        public ItemSpellCipherEmptyRM()
        {
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string code = inSlot.Itemstack.Collectible.FirstCodePart();
            // Code parts 2 and 3 must exist. When they match no known value, the labels keep their
            // defaults of 'Light' and 'General'.
            string essenceType = inSlot.Itemstack.Collectible.FirstCodePart(2);
            string school = inSlot.Itemstack.Collectible.FirstCodePart(3);

            string essenceName = "'Light'";
            if (essenceType.Equals(ESpellEssenceType.light.ToString()))
            {
                essenceName = "'Light'";
            }
            if (essenceType.Equals(ESpellEssenceType.neutral.ToString()))
            {
                essenceName = "'Neutral'";
            }
            if (essenceType.Equals(ESpellEssenceType.dark.ToString()))
            {
                essenceName = "'Dark'";
            }

            string schoolName = "'General'";
            if (school.Equals(ESpellSchool.evocation.ToString()))
            {
                schoolName = "'Evocation'";
            }
            if (school.Equals(ESpellSchool.alteration.ToString()))
            {
                schoolName = "'Alteration'";
            }
            if (school.Equals(ESpellSchool.incantation.ToString()))
            {
                schoolName = "'Incantation'";
            }
            if (school.Equals(ESpellSchool.conjuration.ToString()))
            {
                schoolName = "'Conjuration'";
            }

            // The text key is the item's first code part plus "-1". The quoted essence and school
            // labels are its two arguments.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + code + "-1", essenceName, schoolName));

            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Each school check is an independent substring test on the code path. If more than one
        /// matches, the last one wins. If none match, the suffix stays empty and the base name is
        /// returned unchanged.
        /// </summary>
        public override string GetHeldItemName(ItemStack itemStack)
        {
            string text = "";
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

            return base.GetHeldItemName(itemStack) + text;
        }
    }
}
