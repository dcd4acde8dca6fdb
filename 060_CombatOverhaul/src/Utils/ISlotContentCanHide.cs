namespace CombatOverhaul.Utils
{
    /// <summary>A slot that can hide what it stands for.</summary>
    public interface ISlotContentCanHide
    {
        bool Hide { get; set; }
    }
}
