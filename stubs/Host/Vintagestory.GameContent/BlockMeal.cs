// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A bowl (or other dish) holding a meal: the stack keeps the ingredients ("contents"), the recipe's code and the servings.</summary>
    public class BlockMeal : BlockContainer, IBlockMealContainer
    {
        public string GetRecipeCode(IWorldAccessor world, ItemStack containerStack) => containerStack?.Attributes?.GetString("recipeCode");
        public float GetQuantityServings(IWorldAccessor world, ItemStack containerStack) => containerStack?.Attributes?.GetFloat("quantityServings") ?? 0;
        public virtual void SetContents(string recipeCode, ItemStack containerStack, ItemStack[] stacks, float quantityServings = 1)
        {
            SetContents(containerStack, stacks);
            if (recipeCode != null) containerStack.Attributes.SetString("recipeCode", recipeCode); else containerStack.Attributes.RemoveAttribute("recipeCode");
            containerStack.Attributes.SetFloat("quantityServings", quantityServings);
        }
        /// <summary>The stand-in draws nothing: an empty mesh.</summary>
        public virtual Vintagestory.API.Client.MeshData GenMesh(ItemSlot slot, Vintagestory.API.Client.ITextureAtlasAPI targetAtlas, BlockPos forBlockPos = null) => new Vintagestory.API.Client.MeshData();
        /// <summary>"name, N servings" of a bowl in a container slot.</summary>
        public virtual string GetContainedInfo(ItemSlot inSlot) => inSlot?.Itemstack == null ? null : GetHeldItemName(inSlot.Itemstack) + ", " + GetQuantityServings(api?.World, inSlot.Itemstack).ToString("0.#") + " servings";
        public void SetQuantityServings(IWorldAccessor world, ItemStack containerStack, float quantityServings) => containerStack.Attributes.SetFloat("quantityServings", quantityServings);

        /// <summary>Nutrition and health multipliers for the eater; the stand-in applies none.</summary>
        public virtual float[] GetNutritionHealthMul(BlockPos pos, ItemSlot slot, EntityAgent forEntity) => new float[] { 1f, 1f };

        /// <summary>What one ingredient stack gives inside a meal: its collectible's nutrition.</summary>
        public static FoodNutritionProperties GetIngredientStackNutritionProperties(IWorldAccessor world, ItemStack stack, EntityAgent forEntity)
            => stack?.Collectible?.GetNutritionProperties(world, stack, forEntity);

        /// <summary>The nutrition of the slot's meal contents.</summary>
        public FoodNutritionProperties[] GetContentNutritionProperties(IWorldAccessor world, ItemSlot inSlot, EntityAgent forEntity)
            => GetContentNutritionProperties(world, inSlot, GetNonEmptyContents(world, inSlot?.Itemstack), forEntity, GetRecipeCode(world, inSlot?.Itemstack) == null);
        /// <summary>The registered cooking recipe of the stack's recipe code, or null.</summary>
        public CookingRecipe GetCookingRecipe(IWorldAccessor world, ItemStack containerStack)
        {
            string code = GetRecipeCode(world, containerStack);
            return code == null ? null : world.Api.GetCookingRecipes().Find(r => r.Code == code);
        }

        /// <summary>The nutrition of each content stack (scaled by its size when asked), times nutritionMul.</summary>
        public static FoodNutritionProperties[] GetContentNutritionProperties(IWorldAccessor world, ItemSlot inSlot, ItemStack[] contentStacks, EntityAgent forEntity, bool mulWithStacksize = false, float nutritionMul = 1, float healthMul = 1)
        {
            var list = new List<FoodNutritionProperties>();
            foreach (var stack in contentStacks ?? new ItemStack[0])
            {
                var props = GetIngredientStackNutritionProperties(world, stack, forEntity);
                if (props == null) continue;
                float mul = (mulWithStacksize ? stack.StackSize : 1) * nutritionMul;
                list.Add(new FoodNutritionProperties { FoodCategory = props.FoodCategory, Satiety = props.Satiety * mul, Health = props.Health * healthMul * (mulWithStacksize ? stack.StackSize : 1) });
            }
            return list.ToArray();
        }

        /// <summary>Eats up to remainingServings, as many as the eater's hunger takes; returns the servings left.</summary>
        public virtual float Consume(IWorldAccessor world, IPlayer eatingPlayer, ItemSlot inSlot, ItemStack[] contentStacks, float remainingServings, bool mulwithStackSize)
        {
            var entity = eatingPlayer?.Entity;
            if (entity == null) return remainingServings;
            var props = GetContentNutritionProperties(world, inSlot, contentStacks, entity, mulwithStackSize);
            float perServing = props.Sum(p => p.Satiety);
            var hunger = entity.GetBehavior<EntityBehaviorHunger>();
            float servings = remainingServings;
            if (hunger != null && perServing > 0) servings = System.Math.Min(remainingServings, System.Math.Max(0, hunger.MaxSaturation - hunger.Saturation) / perServing);
            foreach (var p in props) entity.ReceiveSaturation(p.Satiety * servings, p.FoodCategory);
            return System.Math.Max(0, remainingServings - servings);
        }

        /// <summary>Eating from a held bowl: after long enough, its servings are consumed and the contents emptied when none are left.</summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (secondsUsed < 1.45f || slot?.Itemstack == null || byEntity?.World?.Side != EnumAppSide.Server) return;
            var player = byEntity.World.PlayerByUid((byEntity as EntityPlayer)?.PlayerUID);
            TryFinishEat(byEntity.World, player, slot);
        }

        /// <summary>Eating from a bowl placed in the world; the stand-in keeps no block entity for it, so nothing is eaten.</summary>
        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) { }

        /// <summary>Eating from a bowl that sits in a container slot.</summary>
        public virtual void OnContainedInteractStop(float secondsUsed, BlockEntityContainer be, ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (secondsUsed < 1.45f || slot?.Itemstack == null || byPlayer?.Entity?.World?.Side != EnumAppSide.Server) return;
            TryFinishEat(byPlayer.Entity.World, byPlayer, slot);
        }

        void TryFinishEat(IWorldAccessor world, IPlayer player, ItemSlot slot)
        {
            if (player == null) return;
            float servings = GetQuantityServings(world, slot.Itemstack);
            float left = Consume(world, player, slot, GetNonEmptyContents(world, slot.Itemstack), servings, GetRecipeCode(world, slot.Itemstack) == null);
            SetQuantityServings(world, slot.Itemstack, left);
            if (left <= 0) SetContents(slot.Itemstack, new ItemStack[0]);
            slot.MarkDirty();
        }
    }
}
