// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A liquid container open at the top (bowls, pots, jugs).</summary>
    public class BlockLiquidContainerTopOpened : BlockLiquidContainerBase
    {
        /// <summary>The object cache key of this block's mesh refs by content hash.</summary>
        protected string meshRefsCacheKey => Code + "meshRefs";
        /// <summary>Shapes of the empty container and of its opaque or liquid content (attributes "emptyShape", "opaqueContentShape", "liquidContentShape").</summary>
        protected AssetLocation emptyShapeLoc, contentShapeLoc, liquidContentShapeLoc;
        /// <summary>How far the content's surface rises per litre, and at most.</summary>
        protected float liquidYTranslatePerLitre = 0.05f;
        protected float liquidMaxYTranslate = 0.4f;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            emptyShapeLoc = new AssetLocation(Attributes?["emptyShape"].AsString() ?? Shape?.Base?.ToString() ?? "block/clay/bowl-empty");
            contentShapeLoc = new AssetLocation(Attributes?["opaqueContentShape"].AsString() ?? "block/basic/nothing");
            liquidContentShapeLoc = new AssetLocation(Attributes?["liquidContentShape"].AsString() ?? "block/basic/nothing");
        }

        /// <summary>A hash of the content stack (code, size, attributes) to cache its mesh by.</summary>
        protected int GetStackCacheHashCode(ItemStack contentStack)
            => (contentStack.StackSize + "x" + contentStack.Collectible.Code + contentStack.Attributes?.ToJsonToken()).GetHashCode();
    }
}
