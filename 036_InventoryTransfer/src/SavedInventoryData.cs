using System.Collections.Generic;

namespace InventoryTransfer
{
    /// <summary>
    /// The export manifest that /exportinv stores as a mod config file and /importinv loads back.
    /// </summary>
    public class SavedInventoryData
    {
        public List<TransferableItem> Items { get; set; } = new List<TransferableItem>();
    }
}
