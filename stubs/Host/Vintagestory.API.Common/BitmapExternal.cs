// Stand-in for the host game's API.
using System;
using System.IO;
using Cairo;

namespace Vintagestory.API.Common
{
    /// <summary>A bitmap decoded from png bytes (through Cairo's png reader).</summary>
    public class BitmapExternal : BitmapRef
    {
        readonly int width, height;
        readonly int[] pixels;
        public BitmapExternal(int width, int height, int[] pixels) { this.width = width; this.height = height; this.pixels = pixels; }
        public override int Width => width;
        public override int Height => height;
        public override int[] Pixels => pixels;
        public override int GetPixel(int x, int y) => pixels[y * width + x];

        public static BitmapExternal FromPng(byte[] png)
        {
            string tmp = System.IO.Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(tmp, png);
                using var surface = new ImageSurface(tmp);
                if (surface.Status != Status.Success || surface.Width <= 0) throw new ArgumentException("Not a png image");
                surface.Flush();
                int w = surface.Width, h = surface.Height, stride = surface.Stride;
                byte[] data = surface.Data;
                var px = new int[w * h];
                for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) px[y * w + x] = BitConverter.ToInt32(data, y * stride + x * 4);
                return new BitmapExternal(w, h, px);
            }
            finally { File.Delete(tmp); }
        }
    }
}
