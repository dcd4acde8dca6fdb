/*
 * Defines a Thaumic Foundry tablet item whose tooltip lays out a foundry recipe and whose
 * durability follows a spell tier. OnLoaded caches the client API, which is null on the server,
 * and creates the particle and spellcasting-modifier helpers. GetHeldItemInfo builds a recipe key
 * from the item's second code part and looks it up in DravoLor.ThaumicFoundryRecipes. It then
 * lists the charge cost, ingredients and output between two divider lines. GetMaxDurability reads
 * the spell's tier from DravoLor.FullSpellDictionary and maps it to a configured maximum.
 */
namespace dravolor.src.common.item
{
  using System;
  using System.Text;
  using System.Text.RegularExpressions;

  using Vintagestory.API.MathTools;
  using Vintagestory.API.Config;
  using Vintagestory.GameContent;
  using Vintagestory.API.Client;
  using Vintagestory.API.Common.Entities;
  using Vintagestory.API.Common;
  using Vintagestory.API.Server;
  using Vintagestory.API.Util;
  using Vintagestory.API.Datastructures;

  using dravolor.src.common.particle;
  using dravolor.src.system.spells;
  using dravolor.src.system.interfaces;
  using dravolor.src.system.enums;
  using dravolor.src.system;

  public class ItemToolThaumicFoundryTabletRM : Item
  {
    private ICoreClientAPI capi;
    public ParticleSystemRM ParticlesRM;
    public SpellcastingModifierSystemRM SpellcastingModifiersRM;
    public static string NAME { get; } = "ItemToolThaumicFoundryTabletRM";
    protected string CurrentSpellCastTimerTextOnly { get; } = "entitybehavior-currentspellcasttimer_rm";
    protected string IsCastingSpellTextOnly { get; } = "entitybehavior-iscastingspell_rm";
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
    public ItemToolThaumicFoundryTabletRM()
    {
    }
    public override void OnLoaded(ICoreAPI api)
    {
      base.OnLoaded(api);
      // The as-cast leaves capi null on the server side, so any code that reads it has to handle
      // null.
      this.capi = (api as ICoreClientAPI);
      this.ParticlesRM = new ParticleSystemRM();
      this.ParticlesRM.InitEntityParticles();
      this.SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
    }
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
      string tabletTypeCodePart0 = inSlot.Itemstack.Collectible.FirstCodePart(0);
      string tabletTypeCodePart1 = inSlot.Itemstack.Collectible.FirstCodePart(1);

      // The description key uses only the first code part plus the suffix "-2", so every variant
      // sharing that first part shows the same text.
      dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + tabletTypeCodePart0 + "-2"));
      dsc.AppendLine(" ");

      dsc.AppendLine("===============================");
      // Hyphens are stripped from the second code part to form the recipe key, so a part such as
      // "a-b" would look up "ab".
      string totalItemStackRecipeCode = Regex.Replace(inSlot.Itemstack.Collectible.FirstCodePart(1), "-", "");
      if (DravoLor.ThaumicFoundryRecipes.TryGetValue(totalItemStackRecipeCode, out var spellWriteRecipe))
      {
        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-chargecost", spellWriteRecipe.ChargeCost));
        dsc.AppendLine("");
        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-ingredientlist"));
        // Slots are visited in the declared order of ESynthesisRecipeSlot, and that order sets the
        // order of the ingredient list. Slots the recipe does not name are skipped.
        foreach (ESynthesisRecipeSlot propertyName in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
        {
          if (spellWriteRecipe != null && spellWriteRecipe.IngredientItems.ContainsKey(propertyName.ToString())) {
            AssetLocation ingredientItem = spellWriteRecipe.IngredientItems[propertyName.ToString()];
            // IngredientAmounts must hold every key present in IngredientItems, because the
            // indexer throws on a missing key.
            int ingredientAmount = spellWriteRecipe.IngredientAmounts[propertyName.ToString()];
            // These checks are independent ifs, not else-ifs. A location that matches a wildcard
            // and also resolves to an item or block adds more than one line.
            if (ingredientItem.ToString().Equals("dravolor:wildcard-essenceashtier1")) {
              dsc.AppendLine("<font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anyessenceashtier", "1") + " x" + ingredientAmount + "</font>");
            }
            if (ingredientItem.ToString().Equals("dravolor:wildcard-elementalcrystalssmall")) {
              dsc.AppendLine("<font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anysmallmagicalcrystal") + " x" + ingredientAmount + "</font>");
            }
            if (ingredientItem.ToString().Equals("dravolor:wildcard-elementalcrystalsmedium")) {
              dsc.AppendLine("<font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anymediummagicalcrystal") + " x" + ingredientAmount + "</font>");
            }
            if (ingredientItem.ToString().Equals("dravolor:wildcard-elementalcrystalslarge")) {
              dsc.AppendLine("<font color=\"#99c9f9\">• " + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anylargemagicalcrystal") + " x" + ingredientAmount + "</font>");
            }
            // Resolving the location both as an item and as a block lets a recipe slot name either
            // kind. A location that resolves to neither adds no line.
            if (api.World.GetItem(ingredientItem) != null) {
              dsc.AppendLine("<font color=\"#99c9f9\">• " + new ItemStack(api.World.GetItem(ingredientItem), ingredientAmount).GetName() + " x" + new ItemStack(api.World.GetItem(ingredientItem), ingredientAmount).StackSize + "</font>");
            }
            if (api.World.GetBlock(ingredientItem) != null) {
              dsc.AppendLine("<font color=\"#99c9f9\">• " + new ItemStack(api.World.GetBlock(ingredientItem), ingredientAmount).GetName() + " x" + new ItemStack(api.World.GetBlock(ingredientItem), ingredientAmount).StackSize + "</font>");
            }
          }
        }
        dsc.AppendLine(" ");
        // Item and block outputs are printed separately. A recipe with both ids set shows two
        // Result lines, each using OutputAmount.
        if (spellWriteRecipe.OutputItemId != null) {
          dsc.AppendLine("Result:<font color=\"#99c9f9\">\n• " + new ItemStack(api.World.GetItem(spellWriteRecipe.OutputItemId), spellWriteRecipe.OutputAmount).GetName() + " x" + spellWriteRecipe.OutputAmount + "</font>");
        }
        if (spellWriteRecipe.OutputBlockId != null) {
          dsc.AppendLine("Result:<font color=\"#99c9f9\">\n• " + new ItemStack(api.World.GetBlock(spellWriteRecipe.OutputBlockId), spellWriteRecipe.OutputAmount).GetName() + " x" + spellWriteRecipe.OutputAmount + "</font>");
        }
      }
      else
      {
        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-norecipe"));
      }
      dsc.AppendLine("===============================");

      // The base info is appended after the recipe section, so it appears below the closing
      // divider.
      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    /// <summary>
    /// Looks the spell up by the item type's own second code part, not by the stack passed in.
    /// Tiers 1, 2 and 3 map to their configured maximum. Any other tier, or a code part missing
    /// from the dictionary, yields 1.
    /// </summary>
    public override int GetMaxDurability(ItemStack itemstack) {
      if (DravoLor.FullSpellDictionary.ContainsKey(FirstCodePart(1))) {
        if (DravoLor.FullSpellDictionary[FirstCodePart(1)].Tier == 1) {
          return DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1;
        } else if (DravoLor.FullSpellDictionary[FirstCodePart(1)].Tier == 2) {
          return DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2;
        } else if (DravoLor.FullSpellDictionary[FirstCodePart(1)].Tier == 3) {
          return DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3;
        }
        return 1;
      }
      return 1;
    }

    /// <summary>
    /// Only the server can send chat, so on the client this does nothing. The message key gets the
    /// "dravolor:" domain prefix.
    /// </summary>
    private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
    {
      if (byEntityIn.World.Side == EnumAppSide.Server)
      {
        IServerPlayer serverByEntityIn = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
        // The message goes to this one player in the general chat group, as a notification.
        serverByEntityIn.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
      }
    }
  }
}
