/*
 * The summoned light: keeps the colour chosen for it (ColorOfLight, set by the colour change
 * packet) and gives the block its light in that colour. The renderer reads the same colour.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using dravolor.src.common.block.spell;

namespace dravolor.src.common.blockentity.spell
{
    public class BlockEntitySpellSummonLightRM : BlockEntity
    {
        public static string NAME { get; } = "BlockEntitySpellSummonLightRM";

        /// <summary>
        /// The colour name (red, orange, yellow, green, teal, lightblue, blue, purple), or null for
        /// the block's own light.
        /// </summary>
        public string ColorOfLight { get; set; }

        /// <summary>
        /// The block's light (hue, saturation, brightness) with the hue and saturation of
        /// ColorOfLight; the block's own light for no or an unknown colour.
        /// </summary>
        public byte[] GetLightHsv()
        {
            byte[] hsv = (byte[])(Block?.LightHsv ?? new byte[3]).Clone();
            int[] rgb = ColorOfLight switch
            {
                "red" => new[] { 255, 0, 0 },
                "orange" => new[] { 255, 105, 0 },
                "yellow" => new[] { 255, 255, 0 },
                "green" => new[] { 0, 250, 0 },
                "teal" => new[] { 0, 255, 156 },
                "lightblue" => new[] { 0, 190, 190 },
                "blue" => new[] { 0, 50, 255 },
                "purple" => new[] { 200, 0, 255 },
                _ => null
            };
            if (rgb == null) return hsv;
            BlockSpellSummonLightRM.RGBtoHSV(rgb[0], rgb[1], rgb[2], out float hue, out float saturation, out _);
            // Light hue runs 0-63 and saturation 0-7.
            hsv[0] = (byte)((int)(hue / 360f * 64f) % 64);
            hsv[1] = (byte)(saturation * 7f);
            return hsv;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            if (ColorOfLight != null) tree.SetString("blockentity-spellsummonlight-color_rm", ColorOfLight);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            ColorOfLight = tree.GetString("blockentity-spellsummonlight-color_rm", null);
        }
    }
}
