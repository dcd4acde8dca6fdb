// Stand-in for the host game's API.
using System.IO;
using Vintagestory.API.Common;

namespace Vintagestory.API.Datastructures
{
    public class ItemstackAttribute : ScalarAttribute<ItemStack>
    {
        public ItemstackAttribute() { }
        public ItemstackAttribute(ItemStack value) { this.value = value; }
        public override int GetAttributeId() => 7;
        public override void ToBytes(BinaryWriter stream)
        {
            stream.Write(value == null);
            if (value != null) value.ToBytes(stream);
        }
        public override void FromBytes(BinaryReader stream)
        {
            value = stream.ReadBoolean() ? null : new ItemStack(stream);
        }
        public override IAttribute Clone() => new ItemstackAttribute(value?.Clone());
    }
}
