// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Client
{
    public interface IGuiAPI
    {
        List<GuiDialog> LoadedGuis { get; }
        List<GuiDialog> OpenedGuis { get; }
        void RegisterDialog(params GuiDialog[] dialogs);
        GuiComposer CreateCompo(string dialogName, ElementBounds bounds);
        double WindowBounds { get; }
        void OpenLink(string href);
        TextTextureUtil TextTexture { get; }
        IconUtil Icons { get; }
        void PlaySound(string soundname, bool randomizePitch = false, float volume = 1);
    }
}
