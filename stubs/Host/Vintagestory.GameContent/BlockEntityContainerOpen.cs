// Stand-in for the host game's API.
using System.IO;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>The packet a server sends to open a container's dialog on the client: dialog class, title, columns and the inventory.</summary>
    public static class BlockEntityContainerOpen
    {
        public static byte[] ToBytes(string dialogClassName, string dialogTitle, byte columns, InventoryBase inventory)
        {
            using var ms = new MemoryStream();
            using (var writer = new BinaryWriter(ms))
            {
                writer.Write(dialogClassName);
                writer.Write(dialogTitle);
                writer.Write(columns);
                var tree = new TreeAttribute();
                inventory.ToTreeAttributes(tree);
                tree.ToBytes(writer);
            }
            return ms.ToArray();
        }
    }
}
