using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace VSRoofing
{
    public partial class AutoRoofEntity : BlockEntityChisel, IRotatable
    {
        /// <summary>
        /// The roof variant the collectible makes as the next material layer: one whose layers so
        /// far match the applied materials and whose next layer takes this collectible, preferring
        /// one that supports the frame's slope; "none" when there is none.
        /// </summary>
        protected string CollectibleRecipeIdentifier(CollectibleObject collectible)
        {
            var materials = Materials;
            var candidates = RoofBlock.AutoRoofVariants
                .Where(kv => kv.Value.MatchesMaterialsCollectionBase(materials))
                .Where(kv => kv.Value.Materials[materials.Count].Primary?.Code?.Any(code => code != null && WildcardUtil.Match(code, collectible.Code)) == true)
                .Select(kv => kv.Key)
                .ToList();

            return candidates.FirstOrDefault(HasSlopeSupport) ?? candidates.FirstOrDefault() ?? "none";
        }

        /// <summary>
        /// Fills the empty frame with the held block as chiselled voxels in the roof's shape; one
        /// block is used up in survival. False when the frame is already filled or the block can't
        /// be chiselled.
        /// </summary>
        public bool OnAddFillInteraction(IPlayer byPlayer, Block block)
        {
            if (block == null || VoxelCuboids.Count > 0 || !IsValidFillMaterial(block)) return false;
            if (!Api.World.Claims.TryAccess(byPlayer, Pos, EnumBlockAccessFlags.BuildOrBreak)) return false;

            EnableChisel(block);

            if (byPlayer.WorldData.CurrentGameMode == EnumGameMode.Survival)
            {
                byPlayer.InventoryManager.ActiveHotbarSlot?.TakeOut(1);
                byPlayer.InventoryManager.ActiveHotbarSlot?.MarkDirty();
            }

            GenerateCollisionBoxes();
            UpdateLightAbsorption();
            if (Api.Side == EnumAppSide.Client)
            {
                GenerateSelectionBoxes();
                ClearMeshData();
            }
            MarkDirty(true, byPlayer);
            return true;
        }

        /// <summary>The boxes (block units) the fill takes: the roof's shape as it is selected.</summary>
        protected Cuboidf[] GenerateChiselBoxes() => CreateSelectionBoxesFromInfo();
    }
}
