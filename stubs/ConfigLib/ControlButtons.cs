// Replaces the outside settings library ConfigLib: the buttons of a settings page pressed in this frame.
namespace ConfigLib
{
    public class ControlButtons
    {
        public bool Save;
        public bool Restore;
        public bool Defaults;
    }
}
