// Stand-in for the host game's API.
using System.IO;
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    public class ItemStack
    {
        public EnumItemClass Class;
        public int Id;
        public int StackSize;
        public CollectibleObject Collectible;
        public ITreeAttribute Attributes = new TreeAttribute();
        public ITreeAttribute TempAttributes = new TreeAttribute();

        public ItemStack() { }
        public ItemStack(CollectibleObject collectible, int stacksize = 1)
        {
            Collectible = collectible; Class = collectible.ItemClass; Id = collectible.Id; StackSize = stacksize;
        }
        public ItemStack(Block block, int stacksize = 1) : this((CollectibleObject)block, stacksize) { }
        public ItemStack(Item item, int stacksize = 1) : this((CollectibleObject)item, stacksize) { }
        public ItemStack(int id, EnumItemClass itemClass, int stacksize, TreeAttribute stackAttributes, IWorldAccessor resolveWorld)
        {
            Id = id; Class = itemClass; StackSize = stacksize; Attributes = stackAttributes ?? new TreeAttribute();
            if (resolveWorld != null) ResolveBlockOrItem(resolveWorld);
        }
        public ItemStack(BinaryReader reader) { FromBytes(reader); }
        public ItemStack(byte[] data) { using var ms = new MemoryStream(data); using var r = new BinaryReader(ms); FromBytes(r); }

        public Block Block => Collectible as Block;
        public Item Item => Collectible as Item;
        public int ItemAttributesHash => 0;
        /// <summary>The collectible's attributes (from its asset).</summary>
        public JsonObject ItemAttributes => Collectible?.Attributes;
        public string GetName() => Collectible?.GetHeldItemName(this);

        public bool ResolveBlockOrItem(IWorldAccessor resolver)
        {
            Collectible = Class == EnumItemClass.Block ? resolver.GetBlock(Id) : resolver.GetItem(Id);
            return Collectible != null;
        }

        /// <summary>The code of the stack's block or item.</summary>
        public AssetLocation Code => Collectible?.Code;

        /// <summary>After an import: finds the stack's block or item by the code its old id had, and takes this world's id; false when that fails.</summary>
        public bool FixMapping(System.Collections.Generic.Dictionary<int, AssetLocation> oldBlockIdMapping, System.Collections.Generic.Dictionary<int, AssetLocation> oldItemIdMapping, IWorldAccessor worldForNewMapping)
        {
            var map = Class == EnumItemClass.Block ? oldBlockIdMapping : oldItemIdMapping;
            if (map == null || !map.TryGetValue(Id, out var code)) return false;
            Collectible = Class == EnumItemClass.Block ? worldForNewMapping.GetBlock(code) : worldForNewMapping.GetItem(code);
            if (Collectible == null) return false;
            Id = Collectible.Id;
            return true;
        }

        public ItemStack Clone()
        {
            var c = (ItemStack)MemberwiseClone();
            c.Attributes = Attributes.Clone();
            c.TempAttributes = TempAttributes.Clone();
            return c;
        }

        /// <summary>Becomes a copy of the other stack: its collectible, size and attributes.</summary>
        public void SetFrom(ItemStack stack)
        {
            Class = stack.Class;
            Id = stack.Id;
            Collectible = stack.Collectible;
            StackSize = stack.StackSize;
            Attributes = stack.Attributes.Clone();
            TempAttributes = stack.TempAttributes.Clone();
        }

        public ItemStack GetEmptyClone() { var c = Clone(); c.StackSize = 0; return c; }

        /// <summary>
        /// This stub compares only class, id and code, and ignores attributes and
        /// ignoreAttributeSubTrees. The game's ItemStack also compares attributes. Here, two stacks
        /// that differ only in attributes count as equal, so TryPutInto will merge them.
        /// </summary>
        public bool Equals(IWorldAccessor worldForResolve, ItemStack sourceStack, params string[] ignoreAttributeSubTrees)
            => sourceStack != null && sourceStack.Class == Class && sourceStack.Id == Id && sourceStack.Collectible?.Code == Collectible?.Code;

        public bool Satisfies(ItemStack sourceStack) => Equals(null, sourceStack);

        public void ToBytes(BinaryWriter stream)
        {
            stream.Write((int)Class);
            stream.Write(Id);
            stream.Write(StackSize);
            stream.Write(Collectible?.Code?.ToString() ?? "");
            ((TreeAttribute)Attributes).ToBytes(stream);
        }

        public byte[] ToBytes()
        {
            using var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms)) ToBytes(w);
            return ms.ToArray();
        }

        public void FromBytes(BinaryReader stream)
        {
            Class = (EnumItemClass)stream.ReadInt32();
            Id = stream.ReadInt32();
            StackSize = stream.ReadInt32();
            stream.ReadString();
            var t = new TreeAttribute();
            t.FromBytes(stream);
            Attributes = t;
        }

        public override string ToString() => StackSize + "x " + (Collectible?.Code?.ToString() ?? (Class + " " + Id));
    }
}
