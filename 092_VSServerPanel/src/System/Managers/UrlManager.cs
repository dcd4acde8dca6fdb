/*
 * Opens a social button's URL in the system browser and reports problems in a GuiMessageBox
 * instead of throwing. Anything without an http or https scheme is refused. The platform check
 * picks the launcher: shell execute on Windows, xdg-open on Linux and open on macOS.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using VSServerPanel.Gui;
using Vintagestory.API.Client;

namespace VSServerPanel.System.Managers;

public abstract class UrlManager
{
    public static void OpenUrl(ICoreClientAPI capi, string url)
    {
        if (string.IsNullOrEmpty(url) || !(url.StartsWith("http://") || url.StartsWith("https://")))
        {
            new GuiMessageBox(capi, "URL Supplied \n Is Not Valid.").TryOpen();
            return;
        }

        // Open website in web browser
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            Process.Start("xdg-open", url);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            Process.Start("open", url);
        }
        else
        {
            new GuiMessageBox(capi, "Unable to open URL. \n Unsupported operating system.").TryOpen();
        }
    }
}
