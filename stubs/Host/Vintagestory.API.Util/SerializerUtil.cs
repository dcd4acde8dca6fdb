// Stand-in for the host game's API.
using System.IO;
using ProtoBuf;

namespace Vintagestory.API.Util
{
    public static class SerializerUtil
    {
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
