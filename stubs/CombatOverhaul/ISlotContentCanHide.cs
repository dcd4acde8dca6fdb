// Replaces the outside combat plug-in Combat Overhaul: a slot that can hide what it stands for.
namespace CombatOverhaul.Utils
{
    public interface ISlotContentCanHide
    {
        bool Hide { get; set; }
    }
}
