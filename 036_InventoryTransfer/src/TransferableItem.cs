namespace InventoryTransfer
{
    /// <summary>
    /// One manifest entry: a stack's code, whether it is a block or an item, its size, where it was
    /// exported from, and its attribute tree as Base64.
    /// </summary>
    public class TransferableItem
    {
        public string ItemCode { get; set; }
        public string ItemType { get; set; }
        public int Quantity { get; set; }
        public string Source { get; set; }
        public string AttributesBase64 { get; set; }
    }
}
