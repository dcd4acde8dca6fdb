// Stand-in for the host game's API.
using System.IO;
using Newtonsoft.Json;

namespace Vintagestory.API.Datastructures
{
    public abstract class ScalarAttribute<T> : IAttribute
    {
        public T value;
        public virtual T Value { get => value; set => this.value = value; }
        public abstract int GetAttributeId();
        public object GetValue() => value;
        public abstract void ToBytes(BinaryWriter stream);
        public abstract void FromBytes(BinaryReader stream);
        public virtual IAttribute Clone() => (IAttribute)MemberwiseClone();
        public virtual string ToJsonToken() => JsonConvert.SerializeObject(value);
        public override string ToString() => value?.ToString();
        public override bool Equals(object obj) => obj is ScalarAttribute<T> o && Equals(o.value, value);
        public override int GetHashCode() => value?.GetHashCode() ?? 0;
    }

    public class IntAttribute : ScalarAttribute<int>
    {
        public IntAttribute() { }
        public IntAttribute(int value) { this.value = value; }
        public override int GetAttributeId() => 1;
        public override void ToBytes(BinaryWriter stream) => stream.Write(value);
        public override void FromBytes(BinaryReader stream) => value = stream.ReadInt32();
    }

    public class LongAttribute : ScalarAttribute<long>
    {
        public LongAttribute() { }
        public LongAttribute(long value) { this.value = value; }
        public override int GetAttributeId() => 2;
        public override void ToBytes(BinaryWriter stream) => stream.Write(value);
        public override void FromBytes(BinaryReader stream) => value = stream.ReadInt64();
    }

    public class DoubleAttribute : ScalarAttribute<double>
    {
        public DoubleAttribute() { }
        public DoubleAttribute(double value) { this.value = value; }
        public override int GetAttributeId() => 3;
        public override void ToBytes(BinaryWriter stream) => stream.Write(value);
        public override void FromBytes(BinaryReader stream) => value = stream.ReadDouble();
    }

    public class FloatAttribute : ScalarAttribute<float>
    {
        public FloatAttribute() { }
        public FloatAttribute(float value) { this.value = value; }
        public override int GetAttributeId() => 4;
        public override void ToBytes(BinaryWriter stream) => stream.Write(value);
        public override void FromBytes(BinaryReader stream) => value = stream.ReadSingle();
    }

    public class StringAttribute : ScalarAttribute<string>
    {
        public StringAttribute() { }
        public StringAttribute(string value) { this.value = value; }
        public override int GetAttributeId() => 5;
        public override void ToBytes(BinaryWriter stream) => stream.Write(value ?? "");
        public override void FromBytes(BinaryReader stream) => value = stream.ReadString();
    }

    public class BoolAttribute : ScalarAttribute<bool>
    {
        public BoolAttribute() { }
        public BoolAttribute(bool value) { this.value = value; }
        public override int GetAttributeId() => 9;
        public override void ToBytes(BinaryWriter stream) => stream.Write(value);
        public override void FromBytes(BinaryReader stream) => value = stream.ReadBoolean();
    }

    public class ByteArrayAttribute : ScalarAttribute<byte[]>
    {
        public ByteArrayAttribute() { }
        public ByteArrayAttribute(byte[] value) { this.value = value; }
        public override int GetAttributeId() => 8;
        public override void ToBytes(BinaryWriter stream) { stream.Write(value?.Length ?? 0); if (value != null) stream.Write(value); }
        public override void FromBytes(BinaryReader stream) => value = stream.ReadBytes(stream.ReadInt32());
        public override IAttribute Clone() => new ByteArrayAttribute((byte[])value?.Clone());
    }
}
