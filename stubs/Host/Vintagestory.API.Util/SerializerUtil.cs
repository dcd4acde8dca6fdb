// Stand-in for the host game's API.
using System.IO;
using ProtoBuf;

namespace Vintagestory.API.Util
{
    public static class SerializerUtil
    {
        /// <summary>The bytes the writer action writes.</summary>
        public static byte[] ToBytes(System.Action<System.IO.BinaryWriter> toWrite)
        {
            using var ms = new System.IO.MemoryStream();
            using (var w = new System.IO.BinaryWriter(ms)) toWrite(w);
            return ms.ToArray();
        }
        /// <summary>Hands a reader over the bytes to the reader action.</summary>
        public static void FromBytes(byte[] data, System.Action<System.IO.BinaryReader> toRead)
        {
            using var ms = new System.IO.MemoryStream(data);
            using var r = new System.IO.BinaryReader(ms);
            toRead(r);
        }
        public static byte[] Serialize<T>(T data)
        {
            using var ms = new MemoryStream();
            Serializer.Serialize(ms, data);
            return ms.ToArray();
        }

        public static T Deserialize<T>(byte[] data)
        {
            using var ms = new MemoryStream(data);
            return Serializer.Deserialize<T>(ms);
        }

        public static T Deserialize<T>(byte[] data, T defaultValue) => data == null ? defaultValue : Deserialize<T>(data);
    }
}
