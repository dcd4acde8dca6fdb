// Stand-in for the host game's API.
using System.IO;

namespace Vintagestory.API.Datastructures
{
    public interface IAttribute
    {
        int GetAttributeId();
        object GetValue();
        void ToBytes(BinaryWriter stream);
        void FromBytes(BinaryReader stream);
        IAttribute Clone();
        string ToJsonToken();
    }
}
