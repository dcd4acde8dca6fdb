// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public class Item : CollectibleObject
    {
        public int ItemId;
        public CompositeShape Shape;
        public System.Collections.Generic.Dictionary<string, Vintagestory.API.Client.CompositeTexture> Textures = new System.Collections.Generic.Dictionary<string, Vintagestory.API.Client.CompositeTexture>();
        public Vintagestory.API.Client.CompositeTexture FirstTexture { get { foreach (var t in Textures.Values) return t; return null; } }
        public override int Id => ItemId;
        /// <summary>A copy of the item type (its textures and attributes shared by reference).</summary>
        public Item Clone() => (Item)MemberwiseClone();
        public override EnumItemClass ItemClass => EnumItemClass.Item;

        /// <summary>Called on the output's item once a grid recipe has been crafted, as older items override it; hands on to the general form.</summary>
        public virtual void OnCreatedByCrafting(ItemSlot[] allInputSlots, ItemSlot outputSlot, GridRecipe byRecipe) => OnCreatedByCrafting(allInputSlots, outputSlot, (IRecipeBase)byRecipe);
    }
}
