// Stand-in for the host game's API.
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    public abstract class CollectibleBehavior
    {
        public CollectibleObject collObj;
        public string propertiesAtString;

        protected CollectibleBehavior(CollectibleObject collObj) { this.collObj = collObj; }

        public virtual void Initialize(JsonObject properties) { propertiesAtString = properties?.ToString(); }
        public virtual void OnLoaded(ICoreAPI api) { }
        public virtual void OnUnloaded(ICoreAPI api) { }
        public virtual void GetHeldItemInfo(ItemSlot inSlot, System.Text.StringBuilder dsc, IWorldAccessor world, bool withDebugInfo) { }
        public virtual Vintagestory.API.Common.WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot, ref EnumHandling handling) => new Vintagestory.API.Common.WorldInteraction[0];
        public virtual void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling, ref EnumHandling handling) { }
        /// <summary>The tool modes the behaviour offers (null: none; the collectible then offers its own).</summary>
        public virtual SkillItem[] GetToolModes(ItemSlot slot, Vintagestory.API.Client.IClientPlayer forPlayer, BlockSelection blockSel) => null;
        public virtual void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handHandling, ref EnumHandling handling) { }
        public virtual int GetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel) => 0;
        public virtual void SetToolMode(ItemSlot slot, IPlayer byPlayer, BlockSelection blockSel, int toolMode) { }
        public virtual bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling) => true;
        /// <summary>The base call does a liquid container's pending drink (see BlockLiquidContainerBase.OnHeldInteractStop).</summary>
        public virtual void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling)
            => (collObj as Vintagestory.GameContent.BlockLiquidContainerBase)?.DrinkNow();
        /// <summary>Whether the held interaction may be cancelled.</summary>
        public virtual bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, ref EnumHandling handled) => true;
        /// <summary>A stack of its collectible was crafted in a grid.</summary>
        public virtual void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, IRecipeBase byRecipe, ref EnumHandling bhHandling) { }
    }
}
