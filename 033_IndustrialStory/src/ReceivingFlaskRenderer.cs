/*
 * Draws a receiving flask's water and its product as two liquid boxes, with the product stacked on
 * the water, using ReactionVesselVisual's shared box and drawing routine. Each box fills its
 * litres divided by 20 of the full box height. The mesh is uploaded once in the constructor and
 * freed in Dispose.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public class ReceivingFlaskRenderer : IRenderer
    {
        public double RenderOrder => 0.5;
        public int RenderRange => 24;

        private readonly ICoreClientAPI capi;
        private readonly ApparatusReceivingFlaskEntity be;
        private readonly BlockPos pos;
        private readonly Matrixf mat = new Matrixf();

        private MeshRef fluidBoxRef;

        public ReceivingFlaskRenderer(ApparatusReceivingFlaskEntity be, ICoreClientAPI capi)
        {
            this.be = be;
            this.capi = capi;
            this.pos = be.Pos;
            this.fluidBoxRef = ReactionVesselVisual.BuildFluidBox(capi);
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            float waterLitres = GetLitres(be.WaterSlot);
            float productLitres = GetLitres(be.ProductSlot);

            // A slot with no liquid is skipped, so an empty flask draws nothing.
            if (waterLitres > 0)
            {
                float yOffset = 0f;
                RenderFlaskFluid(be.WaterSlot.Itemstack, yOffset, waterLitres / 20f);
            }

            if (productLitres > 0)
            {
                // 0.25265625 matches the fluid box height (IY2 - IY1), so the product starts where
                // the water's top ends. For example, 4 litres of water scale to 0.2, which lifts
                // the product's base by about 0.0505.
                float yOffset = (waterLitres / 20f) * 0.25265625f;
                RenderFlaskFluid(be.ProductSlot.Itemstack, yOffset, productLitres / 20f);
            }
        }

        private void RenderFlaskFluid(ItemStack stack, float yOffset, float heightScale)
        {
            ReactionVesselVisual.RenderFluid(
                capi, fluidBoxRef, pos,
                capi.World.Player.Entity.CameraPos,
                yOffset, stack, mat,
                heightScale
            );
        }

        /// <summary>
        /// Litres are not capped here, so more than 20 litres draws the box taller than its full
        /// height. A stack without liquid properties counts one item as one litre.
        /// </summary>
        private float GetLitres(ItemSlot slot)
        {
            if (slot.Empty) return 0f;
            float perLitre = BlockLiquidContainerBase.GetContainableProps(slot.Itemstack)?.ItemsPerLitre ?? 1f;
            return slot.Itemstack.StackSize / perLitre;
        }

        public void Dispose()
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
            fluidBoxRef?.Dispose();
        }
    }
}
