// Stand-in for the host game's API.
using System.IO;
using System.Linq;

namespace Vintagestory.API.Datastructures
{
    public class IntArrayAttribute : ScalarAttribute<int[]>
    {
        public IntArrayAttribute() { value = new int[0]; }
        public IntArrayAttribute(int[] value) { this.value = value; }
        /// <summary>The values read as unsigned.</summary>
        public uint[] AsUint => value.Select(v => (uint)v).ToArray();
        public override int GetAttributeId() => 13;
        public override void ToBytes(BinaryWriter stream) { stream.Write(value.Length); foreach (var v in value) stream.Write(v); }
        public override void FromBytes(BinaryReader stream)
        {
            value = new int[stream.ReadInt32()];
            for (int i = 0; i < value.Length; i++) value[i] = stream.ReadInt32();
        }
        public override IAttribute Clone() => new IntArrayAttribute((int[])value.Clone());
    }
}
