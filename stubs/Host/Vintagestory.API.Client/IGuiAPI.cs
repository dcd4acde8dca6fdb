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
        ElementBounds WindowBounds { get; }
        void OpenLink(string href);
        TextTextureUtil TextTexture { get; }
        IconUtil Icons { get; }
        void PlaySound(string soundname, bool randomizePitch = false, float volume = 1);
        /// <summary>Loads an svg asset as a texture of the size (less the padding on each side), tinted by color.</summary>
        /// <summary>Uploads the Cairo surface into the texture (a new id when it has none).</summary>
        void LoadOrUpdateCairoTexture(Cairo.ImageSurface surface, bool linearMag, ref LoadedTexture intoTexture);
        LoadedTexture LoadSvgWithPadding(Vintagestory.API.Common.AssetLocation loc, int textureWidth, int textureHeight, int padding = 0, int? color = 0);
    }
}
