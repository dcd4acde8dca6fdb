// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
namespace Vintagestory.GameContent
{
    /// <summary>The firepit dialog: fuel, input and output slots; Attributes carries the temperatures it shows.</summary>
    public class GuiDialogBlockEntityFirepit : GuiDialogBlockEntity
    {
        public SyncedTreeAttribute Attributes { get; }

        public GuiDialogBlockEntityFirepit(string dialogTitle, InventoryBase inventory, BlockPos blockEntityPos, SyncedTreeAttribute tree, ICoreClientAPI capi)
            : base(dialogTitle, inventory, blockEntityPos, capi)
        {
            Attributes = tree;
        }
    }
}
