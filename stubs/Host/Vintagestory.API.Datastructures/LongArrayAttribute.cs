// Stand-in for the host game's API.
using System.IO;

namespace Vintagestory.API.Datastructures
{
    public class LongArrayAttribute : ScalarAttribute<long[]>
    {
        /// <summary>The values read as unsigned 32-bit numbers.</summary>
        public uint[] AsUint => System.Array.ConvertAll(value, v => (uint)v);
        public LongArrayAttribute() { value = new long[0]; }
        public LongArrayAttribute(long[] value) { this.value = value; }
        public override int GetAttributeId() => 14;
        public override void ToBytes(BinaryWriter stream) { stream.Write(value.Length); foreach (var v in value) stream.Write(v); }
        public override void FromBytes(BinaryReader stream)
        {
            value = new long[stream.ReadInt32()];
            for (int i = 0; i < value.Length; i++) value[i] = stream.ReadInt64();
        }
        public override IAttribute Clone() => new LongArrayAttribute((long[])value.Clone());
    }
}
