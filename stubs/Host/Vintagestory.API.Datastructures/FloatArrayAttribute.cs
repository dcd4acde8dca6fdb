// Stand-in for the host game's API.
using System.IO;

namespace Vintagestory.API.Datastructures
{
    public class FloatArrayAttribute : ScalarAttribute<float[]>
    {
        public FloatArrayAttribute() { value = new float[0]; }
        public FloatArrayAttribute(float[] value) { this.value = value; }
        public override int GetAttributeId() => 12;
        public override void ToBytes(BinaryWriter stream) { stream.Write(value.Length); foreach (var v in value) stream.Write(v); }
        public override void FromBytes(BinaryReader stream)
        {
            value = new float[stream.ReadInt32()];
            for (int i = 0; i < value.Length; i++) value[i] = stream.ReadSingle();
        }
        public override IAttribute Clone() => new FloatArrayAttribute((float[])value.Clone());
    }
}
