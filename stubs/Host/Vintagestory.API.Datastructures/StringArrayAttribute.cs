// Stand-in for the host game's API.
using System.IO;

namespace Vintagestory.API.Datastructures
{
    public class StringArrayAttribute : ScalarAttribute<string[]>
    {
        public StringArrayAttribute() { value = new string[0]; }
        public StringArrayAttribute(string[] value) { this.value = value; }
        public override int GetAttributeId() => 11;
        public override void ToBytes(BinaryWriter stream) { stream.Write(value.Length); foreach (var v in value) stream.Write(v ?? ""); }
        public override void FromBytes(BinaryReader stream)
        {
            value = new string[stream.ReadInt32()];
            for (int i = 0; i < value.Length; i++) value[i] = stream.ReadString();
        }
        public override IAttribute Clone() => new StringArrayAttribute((string[])value.Clone());
    }
}
