/*
 * Defines a wearable that can be soulbound, with magic stat modifiers, a path-and-type suffix on
 * its name, and repair by crafting. OnLoaded sets fixed mana costs and parses optional
 * magicStatModifiers from the item's attributes. The soulbinding hint shows until the stack
 * carries either soulbound attribute. Picking the item up fires a magic-armor achievement, and
 * repair recipes add RepairCost durability up to the maximum.
 */
namespace dravolor.src.common.item.wearable
{
  using Vintagestory.API.Common;
  using Vintagestory.GameContent;
  using Vintagestory.API.Common.Entities;
  using Vintagestory.API.Client;
  using Vintagestory.API.Util;
  using Vintagestory.API.Config;

  using dravolor.src.system.effects;
  using dravolor.src.common.particle;
  using dravolor.src.system.enums;
  using dravolor.src.system;

  public class ItemWearableSoulboundRM : Item
  {
    private ICoreClientAPI capi { get; set; }
    private int SoulboundManaCostTier1 { get; set; }
    private int SoulboundManaCostTier2 { get; set; }
    private int SoulboundManaCostTier3 { get; set; }
    private int SoulboundManaCostTier4 { get; set; }
    private int SoulboundManaCostAttunementCore { get; set; }
    private int RepairCost { get; set; }
    private int MaxDurabilityAmount { get; set; }
    public ParticleSystemRM ParticlesRM;
    public static string NAME { get; } = "ItemWearableSoulboundRM";
    public MagicStatModifiers MagicStatModifers;
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
    protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
    protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
    protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";
    /// <summary>
    /// Each repair craft adds 50 durability.
    /// </summary>
    public ItemWearableSoulboundRM() {
      RepairCost = 50;
      MaxDurabilityAmount = 100;
    }

    public override void OnLoaded(ICoreAPI api)
    {
      base.OnLoaded(api);
      this.capi = (api as ICoreClientAPI);
      SoulboundManaCostTier1 = 25;
      SoulboundManaCostTier2 = 100;
      SoulboundManaCostTier3 = 200;
      SoulboundManaCostTier4 = 160;
      SoulboundManaCostAttunementCore = 50;

      ParticlesRM = new ParticleSystemRM();
      ParticlesRM.InitEntityParticles();

      // The null-conditional chain leaves MagicStatModifers null when the item has no attributes
      // or no magicStatModifiers entry.
      var magicStatAttrs = this.Attributes?["magicStatModifiers"];
      if (magicStatAttrs?.Exists == true)
      {
        try {
          MagicStatModifers = magicStatAttrs.AsObject<MagicStatModifiers>(null);
        } catch (System.Exception e) {
          api.World.Logger.Error("Failed loading magicStatModifiers for item/block {0}. Will ignore. Exception: {1}", Code, e);
          MagicStatModifers = null;
        }
      }
    }
    public override string GetHeldItemName(ItemStack itemStack)
    {
      // Later matches overwrite earlier ones, so a path containing both "evocation" and
      // "conjuration" gets the conjuration suffix. The type checks need hyphens on both sides of
      // the word; the path checks do not.
      string magicPath = "";
      if (itemStack.Collectible.Code.Path.Contains("evocation")) { magicPath = Lang.Get("dravolor:gui-ofevocation"); }
      if (itemStack.Collectible.Code.Path.Contains("alteration")) { magicPath = Lang.Get("dravolor:gui-ofalteration"); }
      if (itemStack.Collectible.Code.Path.Contains("incantation")) { magicPath = Lang.Get("dravolor:gui-ofincantation"); }
      if (itemStack.Collectible.Code.Path.Contains("conjuration")) { magicPath = Lang.Get("dravolor:gui-ofconjuration"); }

      string magicType = "";
      if (itemStack.Collectible.Code.Path.Contains("-rustyjonas-")) { magicType = Lang.Get("dravolor:gui-rustyjonas"); }
      if (itemStack.Collectible.Code.Path.Contains("-temporaljonas-")) { magicType = Lang.Get("dravolor:gui-temporaljonas"); }
      if (itemStack.Collectible.Code.Path.Contains("-wanderer-")) { magicType = Lang.Get("dravolor:gui-wanderer"); }
      if (itemStack.Collectible.Code.Path.Contains("-necromancer-")) { magicType = Lang.Get("dravolor:gui-necromancer"); }

      return base.GetHeldItemName(itemStack) + magicPath + magicType;
    }

    public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
    {
      // The soulbind hint (sneak plus right click) appears only while the stack has neither
      // soulbound attribute. Once either is set, only the base hints remain.
      if (!inSlot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly) && !inSlot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly)) {
        return new WorldInteraction[]{
          new WorldInteraction()
          {
            ActionLangCode = "dravolor:heldinteraction-world-soulbinditem",
            HotKeyCode = "sneak",
            MouseButton = EnumMouseButton.Right,
          },
        }.Append(base.GetHeldInteractionHelp(inSlot));
      }
      return new WorldInteraction[]{}.Append(base.GetHeldInteractionHelp(inSlot));
    }
    public override void OnCollected(ItemStack stack, Entity entity)
    {
      // Each pickup asks the helper to unlock the magic-armor achievement for the collecting
      // entity.
      RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(this.api.World, entity, EAchievementTriggers.achievementmagearmor.ToString(), true);
    }
    public override void OnCreatedByCrafting(ItemSlot[] inSlots, ItemSlot outputSlot, IRecipeBase byRecipe)
    {
      // An output slot that is a DummySlot is left untouched.
      if (outputSlot is DummySlot) {
        return;
      }
      // Only recipes whose name path contains "repair" change durability. Other crafts leave the
      // output as produced.
      if (byRecipe.Name.Path.Contains("repair")) {
        int remainingDurability = outputSlot.Itemstack.Collectible.GetRemainingDurability(outputSlot.Itemstack);
        int maxDurability = GetMaxDurability(outputSlot.Itemstack);
        if (remainingDurability < maxDurability) {
          // With a maximum of 100, a stored durability of 30 becomes 80. A stored durability of 70
          // would reach 120, above the maximum, so it is set to 100. Stacks already at full
          // durability are skipped.
          if (!(remainingDurability + RepairCost > maxDurability)) {
            outputSlot.Itemstack.Attributes.SetInt("durability", RepairCost + outputSlot.Itemstack.Attributes.GetInt("durability", 0));
          } else {
            outputSlot.Itemstack.Attributes.SetInt("durability", maxDurability);
          }
        }
      }
    }
  }
}
