namespace medievalexpansion.src.interfaces
{
    /// <summary>A block entity of a multiblock's model block that reacts to a player's interaction with any of its blocks.</summary>
    public interface IMultiBlockInteractable
    {
        void OnBlockInteract();
    }
}
