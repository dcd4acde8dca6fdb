/*
 * Adds chemistry recipe sections to an item's handbook page. Recipes that produce the shown stack
 * come first, then recipes that consume it. Each group sits under a bold heading for its
 * apparatus.
 */
using System.Collections.Generic;
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace IndustrialStory;

public class CollectibleBehaviorChemistryHandbook : CollectibleBehavior, ICustomHandbookPageContent
{
  public CollectibleBehaviorChemistryHandbook(CollectibleObject collObj) : base(collObj) { }

  public void OnHandbookPageComposed(List<RichTextComponentBase> components, ItemSlot inSlot,
      ICoreClientAPI capi, ItemStack[] allStacks, ActionConsumable<string> openDetailPageFor)
  {
    var stack = inSlot?.Itemstack;
    // Nothing is added for an empty slot or a missing stack.
    if (stack == null) return;

    AddSection(components, capi, ApparatusRecipeSystem.GetRecipesProducing(capi.Side, stack), produced: true, openDetailPageFor);
    AddSection(components, capi, ApparatusRecipeSystem.GetRecipesConsuming(capi.Side, stack), produced: false, openDetailPageFor);

  }
  static void AddSection(List<RichTextComponentBase> components, ICoreClientAPI capi, List<ApparatusRecipe> recipes, bool produced, ActionConsumable<string> openDetailPageFor)
  {
    if (recipes == null || recipes.Count == 0) return;

    // Sections follow this fixed order, and recipes whose device is neither of these are not
    // shown.
    string[] inOrder = ["reactionvessel", "receivingflask"];

    for (int i = 0; i < inOrder.Length; i++)
    {
      string device = inOrder[i];
      var forDevice = recipes.FindAll(r => r.device == device);
      if (forDevice.Count == 0) continue;

      // For example, a consumed stack in a receiving flask recipe gets the heading key
      // industrialstory:handbook-usedin-receivingflask.
      string code = (produced ? "industrialstory:handbook-createdby-" : "industrialstory:handbook-usedin-") + device;
      components.Add(new ClearFloatTextComponent(capi, 14));
      components.Add(new RichTextComponent(capi, Lang.Get(code) + "\n", CairoFont.WhiteSmallText().WithWeight(FontWeight.Bold)));
      components.Add(new ClearFloatTextComponent(capi, 2));

      foreach (var recipe in forDevice)
      {
        components.Add(new ReactionRecipeTextComponent(capi, recipe, 40, cs =>
        {
          // Clicking an ingredient or product opens that stack's handbook page; a null stack does
          // nothing.
          if (cs != null) openDetailPageFor(GuiHandbookItemStackPage.PageCodeForStack(cs));
        }));
        components.Add(new ClearFloatTextComponent(capi, 8));
      }
    }
  }
}
