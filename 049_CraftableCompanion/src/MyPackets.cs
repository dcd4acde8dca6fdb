namespace CraftableCompanion
{
    /// <summary>
    /// Ids of the companion's entity packets. They start at 1000 because lower ids go to the
    /// inventory's own network handling; StorageConnected is the 9000 that
    /// EntityCraftableCompanion.OnReceivedServerPacket checks.
    /// </summary>
    public enum MyPackets
    {
        OpenInventory = 1000,
        CloseInventory = 1001,
        WantInvetory = 1002,
        StorageConnected = 9000
    }
}
