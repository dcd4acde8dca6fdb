// Stand-in for the host game's API.
using System.IO;
using System.Linq;

namespace Vintagestory.API.Datastructures
{
    /// <summary>An array of trees (e.g. a list of item stacks kept as trees).</summary>
    public class TreeArrayAttribute : ScalarAttribute<TreeAttribute[]>
    {
        public TreeArrayAttribute() { value = new TreeAttribute[0]; }
        public TreeArrayAttribute(TreeAttribute[] value) { this.value = value; }
        public override int GetAttributeId() => 15;
        public override void ToBytes(BinaryWriter stream) { stream.Write(value.Length); foreach (var v in value) v.ToBytes(stream); }
        public override void FromBytes(BinaryReader stream)
        {
            value = new TreeAttribute[stream.ReadInt32()];
            for (int i = 0; i < value.Length; i++) { value[i] = new TreeAttribute(); value[i].FromBytes(stream); }
        }
        public override IAttribute Clone() => new TreeArrayAttribute(value.Select(t => (TreeAttribute)t.Clone()).ToArray());
    }
}
