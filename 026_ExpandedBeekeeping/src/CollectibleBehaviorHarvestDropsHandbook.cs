/*
 * Adds handbook sections to a collectible from its "handbook" JSON attributes. On load it reads an
 * optional drops list, a list of places it can be put into, their headings, and a description key.
 * When the client builds the handbook page, each code list becomes a row of item or block icons.
 * The description becomes a bold "used for" heading followed by translated text. Sections with
 * nothing to show are left out.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping
{
    public class CollectibleBehaviorHarvestDropsHandbook : CollectibleBehavior, ICustomHandbookPageContent
    {
        string heading;
        string[] codes;       
        string description;
        string canPlaceHeading;
        string[] canPlaceCodes;
        public CollectibleBehaviorHarvestDropsHandbook(CollectibleObject collObj) : base(collObj) { }

        public override void OnLoaded(ICoreAPI api)
        {
            // Collectibles without a "handbook" attribute leave every field null, so page
            // composition adds nothing.
            JsonObject handbook = collObj.Attributes?["handbook"];
            if (handbook == null || !handbook.Exists) return;

            heading         = handbook["dropsWhenHarvestedHeading"]?.AsString(null);
            codes           = handbook["dropsWhenHarvestedCodes"]?.AsArray<string>(null, "game");
            description     = handbook["description"]?.AsString(null);
            // The can-place heading falls back to a built-in language key when not configured.
            canPlaceHeading = handbook["canBePlacedIntoHeading"]?.AsString("expandedbeekeeping:handbook-can-be-placed-into");
            canPlaceCodes   = handbook["canBePlacedIntoCodes"]?.AsArray<string>(null, "game");
        }


        /// <summary>
        /// Turns codes into one-item stacks. Codes without a domain take this collectible's domain.
        /// Items are looked up before blocks, and blank or unresolvable codes are skipped silently.
        /// </summary>
        List<ItemStack> ResolveStacks(ICoreClientAPI capi, string[] codeList)
        {
            List<ItemStack> list = new();
            if (codeList == null) return list;

            foreach (string code in codeList)
            {
                if (string.IsNullOrWhiteSpace(code)) continue;

                AssetLocation loc = AssetLocation.Create(code, collObj.Code.Domain);
                CollectibleObject collectible = capi.World.GetItem(loc)
                                                           ?? (CollectibleObject)capi.World.GetBlock(loc);
                if (collectible != null) list.Add(new ItemStack(collectible, 1));
            }
            return list;
        }




        /// <summary>
        /// Writes a bold translated heading, a small gap, then the icons inline, each followed by a
        /// space so neighbours do not touch. An empty list adds nothing at all, not even the
        /// heading.
        /// </summary>
        void AddIconRow(List<RichTextComponentBase> components, ICoreClientAPI capi,
                        string headingText, List<ItemStack> stacks,
                        ActionConsumable<string> openDetailPageFor, float iconSize = 40f)
        {
            if (stacks == null || stacks.Count == 0) return;

            // The larger gap is added only when content already exists, so the first section does
            // not start with empty space.
            if (components.Count > 0)
                components.Add(new ClearFloatTextComponent(capi, 14f));

            // ----- New line: heading label (e.g. "Produces:") -----
            components.AddRange(VtmlUtil.Richtextify(capi,
                "<font weight=\"bold\">" + Lang.Get(headingText) + "</font>\n",
                CairoFont.WhiteSmallText(), null));

            // Small gap between heading and the first icon.
            components.Add(new ClearFloatTextComponent(capi, 2f));

            // ----- New line: the row of item/block icons -----
            // Each icon is padded with a space so consecutive icons aren't touching.
            foreach (ItemStack stack in stacks)
            {
                components.Add(new ItemstackTextComponent(capi, stack, iconSize,
                    0.0, EnumFloat.Inline, null));

                components.Add(new RichTextComponent(capi, " ", CairoFont.WhiteSmallText()));
            }

            // Small gap before whatever you add after this (another section, or nothing).
            components.Add(new ClearFloatTextComponent(capi, 6f));
        }

        /// <summary>
        /// Sections are always added in the same order: drops, placement targets, then description.
        /// Each is skipped when its source is empty.
        /// </summary>
        public void OnHandbookPageComposed(List<RichTextComponentBase> components,
                                           ItemSlot inSlot, ICoreClientAPI capi,
                                           ItemStack[] allStacks,
                                           ActionConsumable<string> openDetailPageFor)
        {           
                // -------- Section 1: drops when harvested ----------------------------
                if (codes != null && codes.Length > 0)
                {
                    List<ItemStack> dropStacks = ResolveStacks(capi, codes);
                    // A null heading falls back to the built-in "drops when harvested" language
                    // key.
                    AddIconRow(components, capi, heading ?? "expandedbeekeeping:handbook-drops-when-harvested",
                               dropStacks, openDetailPageFor);
                }

                // -------- Section 2: can be placed into -------------------------------
                if (canPlaceCodes != null && canPlaceCodes.Length > 0)
                {
                    List<ItemStack> placeStacks = ResolveStacks(capi, canPlaceCodes);
                    AddIconRow(components, capi, canPlaceHeading ?? "expandedbeekeeping:handbook-can-be-placed-into",
                               placeStacks, openDetailPageFor);
                }
            

            // -------- Section 3 (optional): free-form description at the bottom ------------
            // "<font bold>Heading</font>\n" on its own line, a clear-float in between,
            // then the body text on the next line(s).
            if (!string.IsNullOrWhiteSpace(description))
            {
                // As with the icon rows, the separating gap is added only after earlier content.
                if (components.Count > 0)
                    components.Add(new ClearFloatTextComponent(capi, 14f));

                components.AddRange(VtmlUtil.Richtextify(capi,
                    "<font weight=\"bold\">" + Lang.Get("expandedbeekeeping:handbook-used-for") + "</font>\n",
                    CairoFont.WhiteSmallText(), null));

                components.Add(new ClearFloatTextComponent(capi, 2f));
                // The description is stored as a language key and is translated at page build
                // time.
                components.AddRange(VtmlUtil.Richtextify(capi,
                    Lang.Get(description) + "\n",
                    CairoFont.WhiteSmallText(), null));

                components.Add(new ClearFloatTextComponent(capi, 6f));
            }
        }
    }
}
