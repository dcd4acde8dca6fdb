// Replaces the outside plug-in Attribute Rendering Library: the material choices (e.g. wood: oak) that decide a block's look, kept in a stack's or block entity's "types" tree.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace AttributeRenderingLibrary
{
    public class Variants
    {
        public readonly SortedDictionary<string, string> Elements = new SortedDictionary<string, string>();

        public static Variants FromTree(ITreeAttribute tree)
        {
            var variants = new Variants();
            var types = tree?.GetTreeAttribute("types");
            if (types != null) foreach (var entry in types) variants.Elements[entry.Key] = (entry.Value as StringAttribute)?.value;
            return variants;
        }

        public void ToTree(ITreeAttribute tree)
        {
            var types = new TreeAttribute();
            foreach (var entry in Elements) types.SetString(entry.Key, entry.Value);
            tree["types"] = types;
        }

        /// <summary>Writes the choices onto the stack, so a dropped block keeps its look.</summary>
        public void ToStack(ItemStack stack) => ToTree(stack.Attributes);

        /// <summary>A key of the choices, e.g. "metal-iron|wood-oak".</summary>
        public override string ToString() => string.Join("|", Elements.Select(e => e.Key + "-" + e.Value));
    }
}
