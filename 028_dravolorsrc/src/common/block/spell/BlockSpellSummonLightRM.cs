/*
 * Runs a light-giving spell block whose light colour is read from the block entity at its
 * position. When there is no position or no matching block entity, it falls back to the block's
 * own light values. It drops nothing when broken and always requests client particle ticks, though
 * its particle tick only runs the base behaviour. A static helper converts an RGB colour into hue,
 * saturation and value.
 */
using dravolor.src.common.blockentity.spell;
using dravolor.src.common.particle;
using dravolor.src.system.effects;
using System;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.spell
{
    /// <summary>
    /// Represents the BlockSpellSummonLightRM class.
    /// </summary>
    public class BlockSpellSummonLightRM : Block
    {
        /// <summary>
        /// Represents the name of the BlockSpellSummonLightRM class.
        /// </summary>
        public static string NAME { get; } = "BlockSpellSummonLightRM";

        /// <summary>
        /// Represents the block spell summon light RM class.
        /// </summary>
        public BlockSpellSummonLightRM()
        {
        }

        /// <summary>
        /// Called when the game has loaded.
        /// </summary>
        /// <param name="api">The ICoreAPI instance.</param>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }

        /// <summary>
        /// Retrieves information about the item held in the specified inventory slot.
        /// </summary>
        /// <param name="inSlot">The inventory slot containing the item.</param>
        /// <param name="dsc">The StringBuilder to append the information to.</param>
        /// <param name="world">The world accessor.</param>
        /// <param name="withDebugInfo">Indicates whether to include debug information.</param>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Method called when player interacts with a block.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="byPlayer">The player who interacted with the block.</param>
        /// <param name="blockSel">The block selection.</param>
        /// <returns>True if the interaction was successful, false otherwise.</returns>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        /// <summary>
        /// Gets the drops from a block when it is broken.
        /// </summary>
        /// <param name="world">The world where the block is located.</param>
        /// <param name="pos">The block position.</param>
        /// <param name="byPlayer">The player who triggered the drop.</param>
        /// <param name="dropQuantityMultiplier">The multiplier for the quantity of drops.</param>
        /// <returns>The drops that were obtained.</returns>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            // Nothing drops when this block is broken.
            return null;
        }

        /// <summary>
        /// Retrieves the selection color of the Vec4f object.
        /// </summary>
        /// <param name="capi">The ICoreClientAPI interface.</param>
        /// <param name="pos">The position of the block.</param>
        /// <returns>The selection color of the Vec4f object.</returns>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            return new Vec4f(255f, 255f, 255f, 0);
        }

        /// <summary>
        /// Gets the light color of a block.
        /// </summary>
        /// <param name="blockAccessor">The block accessor.</param>
        /// <param name="pos">The position of the block.</param>
        /// <param name="stack">The item stack.</param>
        /// <returns>The light color in HSV format.</returns>
        public override byte[] GetLightHsv(IBlockAccessor blockAccessor, BlockPos pos, ItemStack stack = null)
        {
            // Access the block entity at the specified position
            if (pos != null)
            {
                // The light is read from each position's block entity, so two placed blocks can
                // glow in different colours. A block entity of another type fails the as-cast and
                // falls through to the base values, just as a missing one does.
                BlockEntitySpellSummonLightRM be = blockAccessor.GetBlockEntity(pos) as BlockEntitySpellSummonLightRM;
                if (be != null)
                {
                    // Return the light hsv values from the block entity
                    return be.GetLightHsv();
                }
            }

            // Fallback: Return the default light hsv if no block entity is found
            return base.GetLightHsv(blockAccessor, pos, stack);
        }

        /// <summary>
        /// Check if the block should receive client particle ticks.
        /// </summary>
        /// <param name="world">The world accessor.</param>
        /// <param name="player">The player to update particles for.</param>
        /// <param name="pos">The position of the block.</param>
        /// <param name="isWindAffected">Whether the particles are affected by wind.</param>
        /// <returns>True if the block should receive client particle ticks; otherwise, false.</returns>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // Always returns true, so particle ticks are requested whatever the base class
            // decides, and they are marked as not wind affected.
            bool test = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;
            return true;
        }

        /// <summary>
        /// Called when the async client particle tick is triggered.
        /// </summary>
        /// <param name="manager">The async particle manager.</param>
        /// <param name="pos">The position of the block.</param>
        /// <param name="windAffectednessAtPos">The wind affectedness at the block position.</param>
        /// <param name="secondsTicking">The number of seconds since the start of the tick.</param>
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }

        /// <summary>
        /// Converts an RGB color value to an HSV color value.
        /// </summary>
        /// <param name="r">The red component of the RGB color (0-255).</param>
        /// <param name="g">The green component of the RGB color (0-255).</param>
        /// <param name="b">The blue component of the RGB color (0-255).</param>
        /// <param name="hue">The hue component of the HSV color (0-360).</param>
        /// <param name="saturation">The saturation component of the HSV color (0-1).</param>
        /// <param name="value">The value component of the HSV color (0-1).</param>
        public static void RGBtoHSV(int r, int g, int b, out float hue, out float saturation, out float value)
        {
            // Each channel is scaled from 0 to 255 down to 0 to 1 before the largest and smallest
            // are found. Their difference, delta, drives both hue and saturation.
            float rf = r / 255f;
            float gf = g / 255f;
            float bf = b / 255f;

            // Worked example for r=255, g=128, b=0: max is 1, min is 0 and delta is 1. Red is the
            // maximum, so hue = 60 * (0.502 % 6), about 30.1, with saturation 1 and value 1.
            float max = Math.Max(rf, Math.Max(gf, bf));
            float min = Math.Min(rf, Math.Min(gf, bf));
            // A delta of 0 means a grey, and hue stays 0. A max of 0 means black, and saturation
            // is set to 0 instead of dividing by zero.
            float delta = max - min;

            // Hue Calculation
            if (delta == 0)
                hue = 0; // No hue (gray)
            else if (max == rf)
                hue = 60 * (((gf - bf) / delta) % 6);
            else if (max == gf)
                hue = 60 * (((bf - rf) / delta) + 2);
            else
                hue = 60 * (((rf - gf) / delta) + 4);

            // In C# the % operator keeps the sign of the left operand, so the red branch can
            // produce a negative hue. For r=255, g=0, b=128, the term (0 - 0.502) % 6 is -0.502,
            // which gives a hue of about -30.1; adding 360 here makes it about 329.9.
            if (hue < 0)
                hue += 360; // Ensure hue is in the 0-360 range

            // Saturation Calculation
            saturation = (max == 0) ? 0 : delta / max;

            // Value Calculation
            value = max;
        }
    }
}
