// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>Three bytes, such as a light's hue, saturation and brightness.</summary>
    public struct ThreeBytes
    {
        readonly byte[] bytes;
        public ThreeBytes(byte[] bytes) { this.bytes = bytes ?? new byte[3]; }
        public byte this[int index] => bytes == null ? (byte)0 : bytes[index];
        public static implicit operator ThreeBytes(byte[] bytes) => new ThreeBytes(bytes);
    }
}
