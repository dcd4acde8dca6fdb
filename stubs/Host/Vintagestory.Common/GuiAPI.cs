// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;

namespace Vintagestory.Common
{
    /// <summary>Keeps registered and opened dialogs; links asked to open are recorded, never opened in a browser.</summary>
    public class GuiAPI : IGuiAPI, IGuiAPIHost
    {
        readonly ICoreClientAPI capi;
        public GuiAPI(ICoreClientAPI capi) { this.capi = capi; }
        public List<GuiDialog> LoadedGuis { get; } = new List<GuiDialog>();
        public List<GuiDialog> OpenedGuis { get; } = new List<GuiDialog>();
        public readonly List<string> OpenedLinks = new List<string>();
        public ElementBounds WindowBounds { get; } = ElementBounds.Fixed(0, 0, 1280, 800);

        public void RegisterDialog(params GuiDialog[] dialogs) { foreach (var d in dialogs) if (!LoadedGuis.Contains(d)) LoadedGuis.Add(d); }
        public GuiComposer CreateCompo(string dialogName, ElementBounds bounds) => new GuiComposer(capi, bounds, dialogName);
        public void OpenLink(string href) => OpenedLinks.Add(href);
        TextTextureUtil textTexture;
        public TextTextureUtil TextTexture => textTexture ??= new TextTextureUtil(capi);
        public IconUtil Icons { get; } = new IconUtil();
        /// <summary>The GUI sounds played, by name.</summary>
        public readonly List<string> PlayedSounds = new List<string>();
        public void PlaySound(string soundname, bool randomizePitch = false, float volume = 1) => PlayedSounds.Add(soundname);
        int nextSvgTextureId = 1000;
        /// <summary>The stand-in draws no svg: an existing asset gives a texture id of the size, a missing one id 0.</summary>
        public LoadedTexture LoadSvgWithPadding(Vintagestory.API.Common.AssetLocation loc, int textureWidth, int textureHeight, int padding = 0, int? color = 0)
            => new LoadedTexture(capi, capi.Assets.Exists(loc) ? nextSvgTextureId++ : 0, textureWidth, textureHeight);
        public void LoadOrUpdateCairoTexture(Cairo.ImageSurface surface, bool linearMag, ref LoadedTexture intoTexture)
        {
            intoTexture ??= new LoadedTexture(capi);
            if (intoTexture.TextureId == 0) intoTexture.TextureId = nextSvgTextureId++;
            intoTexture.Width = surface.Width;
            intoTexture.Height = surface.Height;
        }
        public void DialogOpened(GuiDialog dialog) { if (!LoadedGuis.Contains(dialog)) LoadedGuis.Add(dialog); if (!OpenedGuis.Contains(dialog)) OpenedGuis.Add(dialog); }
        public void DialogClosed(GuiDialog dialog) => OpenedGuis.Remove(dialog);

        /// <summary>Toggles the registered dialogs whose toggle hotkey is the given code; true when one was toggled.</summary>
        public bool ToggleByHotkey(string code)
        {
            bool any = false;
            foreach (var d in LoadedGuis.Where(d => d.ToggleKeyCombinationCode == code).ToList()) any |= d.Toggle();
            return any;
        }
    }
}
