// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>One step of a dialogue, run by its controller.</summary>
    public abstract class DialogueComponent
    {
        protected DialogueController controller;
        public string Code;

        protected DialogueComponent(DialogueController controller) { this.controller = controller; }
    }
}
