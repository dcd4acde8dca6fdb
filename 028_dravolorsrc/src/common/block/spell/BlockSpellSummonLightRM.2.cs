/*
 * Defines a block whose emitted light comes from the block entity at its position, falling back to
 * the block's base light when there is none. Breaking it yields no items, it uses a fixed
 * selection outline, and it always asks for client particle ticks without wind. A static helper
 * converts 0–255 RGB channels to hue in degrees and saturation and value in 0..1.
 */
using dravolor.src.common.blockentity.spell;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.spell
{
    public class BlockSpellSummonLightRM : Block
    {
        public static string NAME { get; } = "BlockSpellSummonLightRM";

        public BlockSpellSummonLightRM()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // A null drop array means breaking this block yields no items.
            return null;
        }

        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            Vec4f outline = new Vec4f(255F, 255F, 255F, 0F);
            return outline;
        }

        public override byte[] GetLightHsv(IBlockAccessor blockAccessor, BlockPos pos, ItemStack stack = null)
        {
            // A null position skips the block-entity lookup, so the base light is returned.
            if (pos != null)
            {
                // The as-cast gives null when no block entity is there or it is of another type,
                // which also leads to the base light.
                BlockEntitySpellSummonLightRM besslfw = blockAccessor.GetBlockEntity(pos) as BlockEntitySpellSummonLightRM;

                if (besslfw != null)
                {
                    return besslfw.GetLightHsv();
                }
            }            

            return base.GetLightHsv(blockAccessor, pos, stack);
        }

        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // The base result is ignored: particle ticks are requested at every position and wind
            // is never applied.
            bool ret = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;

            return true;
        }

        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }

        public static void RGBtoHSV(int r, int g, int b, out float hue, out float saturation, out float value)
        {
            // Channels are first scaled to 0..1, so saturation and value come out in 0..1 and hue
            // in degrees.
            float rn = r / 255f, gn = g / 255f, bn = b / 255f;
            float max = Math.Max(rn, Math.Max(gn, bn));
            float min = Math.Min(rn, Math.Min(gn, bn));
            float delta = max - min;

            // Equal channels (greys, black, white) have no defined hue, so 0 is used.
            if (delta == 0)
                hue = 0;
            else if (max == rn)
                hue = 60 * (((gn - bn) / delta) % 6);
            else if (max == gn)
                hue = 60 * (((bn - rn) / delta) + 2);
            else
                hue = 60 * (((rn - gn) / delta) + 4);

            // C# % keeps the sign of the dividend, so red-dominant colours with blue above green
            // come out negative. Example: r=255, g=0, b=128 gives 60 * -0.502 ≈ -30.1, which wraps
            // to about 329.9.
            if (hue < 0) hue += 360;

            // Black has max 0, so saturation is set to 0 instead of dividing by zero.
            saturation = max == 0 ? 0 : delta / max;
            value = max;
        }
    }
}
