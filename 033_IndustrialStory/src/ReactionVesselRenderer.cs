/*
 * Draws the liquid in the reaction vessel's first inventory slot as a box whose height follows the
 * amount, using ReactionVesselVisual's shared box mesh and drawing routine. The box is uploaded
 * once in the constructor and freed in Dispose.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public class ReactionVesselRenderer : IRenderer
    {
        public double RenderOrder => 0.5;
        public int RenderRange => 24;

        private readonly ICoreClientAPI capi;
        private readonly ApparatusReactionVesselEntity be;
        private readonly BlockPos pos;
        private readonly Matrixf mat = new Matrixf();

        private MeshRef fluidBoxRef;

        public ReactionVesselRenderer(ApparatusReactionVesselEntity be, ICoreClientAPI capi)
        {
            this.be = be;
            this.capi = capi;
            this.pos = be.Pos;
            this.fluidBoxRef = ReactionVesselVisual.BuildFluidBox(capi);
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            ItemStack stack = be.Inventory[0]?.Itemstack;
            if (stack == null) return;

            // Litres are capped at 10 and then divided by 20, so the fluid box is drawn at most
            // half its full height.
            float litres = GetLitres(be.Inventory[0]);
            ReactionVesselVisual.RenderFluid(
                capi, fluidBoxRef, pos,
                capi.World.Player.Entity.CameraPos,
                0f, stack, mat,
                litres / 20f
            );
        }

        /// <summary>
        /// Converts stack size to litres using the liquid's items-per-litre, falling back to 1 when
        /// the stack has no liquid properties. For example, 500 items at 100 per litre give 5
        /// litres, which draws at height scale 0.25.
        /// </summary>
        private float GetLitres(ItemSlot slot)
        {
            if (slot.Empty) return 0f;
            float perLitre = BlockLiquidContainerBase.GetContainableProps(slot.Itemstack)?.ItemsPerLitre ?? 1f;
            return GameMath.Min(10f, slot.Itemstack.StackSize / perLitre);
        }

        public void Dispose()
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
            fluidBoxRef?.Dispose();
        }
    }
}
