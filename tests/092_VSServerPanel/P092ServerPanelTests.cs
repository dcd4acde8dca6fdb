/*
 * Tests a server info panel mod inside a test host that runs client and server together. Start
 * writes the server config JSON, and optionally a client config, under the host's data path before
 * the mod loads. Each test then joins a player, finds the open panel among the client's GUIs and
 * drives its composer elements: tab buttons, links, the startup toggle, the hotkey and the social
 * buttons. Assertions read the rendered text, the links recorded by the GUI API, message boxes,
 * and config files saved back to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.Common;
using VSServerPanel;
using VSServerPanel.Gui;
using Xunit;

namespace Tests.P092
{
    public class P092ServerPanelTests
    {
        /// <summary>
        /// Setup writes config files to this path and assertions read them back from it, so both
        /// stay in step.
        /// </summary>
        static string ConfigFile(GameHost host, string name) => Path.Combine(host.DataPath, "ModConfig", "VsServerPanel", name);

        static void Write(GameHost host, string name, object config)
        {
            // File.WriteAllText does not create missing folders, so the ModConfig subfolder is
            // made first.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile(host, name)));
            File.WriteAllText(ConfigFile(host, name), JsonConvert.SerializeObject(config));
        }

        // The config's default socials stay merged in on load, so they are pointed at this machine and switched off.
        static readonly string[] Defaults = { "Homepage", "Discord", "Guilded", "Facebook", "Twitter", "Instagram", "Patreon" };

        // Every link of the server config points at this machine only.
        static GameHost Start(object serverConfig = null, object clientConfig = null) => TestHost.Start(typeof(VsServerPanelMod), "092_VSServerPanel", host =>
        {
            // Each default social maps to a localhost URL and false; Concat then ToDictionary adds
            // two enabled entries. "Home" is an http link and "Bad" is a file URL, so both the
            // launcher path and the non-http path can be reached.
            Write(host, "VSServerPanelServerConfig.json", serverConfig ?? new
            {
                ServerName = "Test Realm",
                ServerDescription = new[] { "Hello", "World" },
                Rules = new[] { "Be kind", "No griefing" },
                Socials = Defaults.ToDictionary(d => d, d => "http://localhost/" + d).Concat(new Dictionary<string, string> { ["Home"] = "http://localhost/home", ["Bad"] = "file:///etc/passwd" }).ToDictionary(),
                ActiveSocials = Defaults.ToDictionary(d => d, d => false).Concat(new Dictionary<string, bool> { ["Home"] = true, ["Bad"] = true }).ToDictionary(),
            });
            // With no client config given, no client file exists before the mod starts.
            if (clientConfig != null) Write(host, "VSServerPanelClientConfig.json", clientConfig);
        });

        /// <summary>
        /// SingleOrDefault gives null when the panel is closed, which the toggle and startup tests
        /// check for.
        /// </summary>
        static GuiServerPanel Panel(GameHost host) => host.Client.Gui.OpenedGuis.OfType<GuiServerPanel>().SingleOrDefault();
        static GuiElementRichtext Text(GuiServerPanel panel) => panel.SingleComposer.GetRichtext("textPanel");
        static GuiElementContainer Socials(GuiServerPanel panel) => (GuiElementContainer)panel.SingleComposer.GetElement("SocialButtonBounds");

        [Fact]
        public void JoiningPlayerGetsTheServerConfigAndThePanelOpensOnItsDescription()
        {
            using var host = Start();
            host.Join("Ann");
            Assert.Equal("Test Realm", host.Client.ModLoader.GetModSystem<VsServerPanelMod>().ServerConfig.ServerName);
            var panel = Panel(host);
            Assert.True(panel.SingleComposer.Composed);
            // Description lines are joined with a <br> separator, so two lines render as
            // "Hello<br>World".
            Assert.Equal("Hello<br>World", Text(panel).GetText());
            // The written config never set NoSocialsText, so its presence shows the file was
            // rewritten with the missing fields filled in.
            Assert.Contains("NoSocialsText", File.ReadAllText(ConfigFile(host, "VSServerPanelServerConfig.json")));
        }

        [Fact]
        public void TabsShowRulesAndModListWhoseLinksGoThroughTheGuiApi()
        {
            using var host = Start();
            host.Join("Ann");
            var panel = Panel(host);
            panel.SingleComposer.GetButton("rulesListButton").Click();
            Assert.Equal("Be kind<br>No griefing", Text(panel).GetText());

            panel.SingleComposer.GetButton("modsListButton").Click();
            // The mod list shows each mod's name in bold inside a link, followed by its version in
            // brackets.
            Assert.Contains("<strong>VSServerPanel</strong></a>(v1.0.0)", Text(panel).GetText());
            // Triggering the link goes through the GUI API, which only records the URL in
            // OpenedLinks.
            Text(panel).Links.Single(l => l.Href.EndsWith("/092_vsserverpanel")).Trigger();
            Assert.Equal(new[] { "https://mods.vintagestory.at/092_vsserverpanel" }, host.Client.GuiImpl.OpenedLinks);
        }

        [Fact]
        public void HomeKeyTogglesThePanel()
        {
            using var host = Start();
            host.Join("Ann");
            // The panel is already open after the join, so the first press closes it and the
            // second reopens it. Press returns true both times.
            Assert.True(host.Client.InputImpl.Press("VSServerPanel"));
            Assert.Null(Panel(host));
            Assert.True(host.Client.InputImpl.Press("VSServerPanel"));
            Assert.NotNull(Panel(host));
        }

        [Fact]
        public void ShowOnStartupToggleIsSavedAndHonouredOnJoin()
        {
            using (var host = Start())
            {
                host.Join("Ann");
                var panel = Panel(host);
                // Toggling from the shown-on-startup default changes the label and saves false to
                // the client config at once.
                panel.SingleComposer.GetToggleButton("showOnLoadButton").Toggle();
                Assert.Equal("Hide On Startup", panel.SingleComposer.GetDynamicText("showOnLoadButtonText").GetText());
                Assert.Contains("false", File.ReadAllText(ConfigFile(host, "VSServerPanelClientConfig.json")));
            }
            // A second host starts with ShowOnLoad false already on disk, so joining opens no
            // panel.
            using (var host = Start(clientConfig: new { ShowOnLoad = false }))
            {
                host.Join("Ann");
                Assert.Null(Panel(host));
            }
        }

        [Fact]
        public void ActiveSocialButtonOpensItsUrlWithTheSystemLauncher()
        {
            using var host = Start();
            host.Join("Ann");
            var buttons = Socials(Panel(host)).Elements.OfType<GuiElementTextButton>().ToList();
            // Only the two enabled socials get buttons; the seven defaults are switched off.
            Assert.Equal(new[] { "Home", "Bad" }, buttons.Select(b => b.GetText()));

            // A launcher of our own stands first on the PATH and records what it was asked to open.
            var bin = Path.Combine(host.DataPath, "bin");
            Directory.CreateDirectory(bin);
            var record = Path.Combine(bin, "opened.txt");
            var launcher = Path.Combine(bin, "xdg-open");
            // The script writes a temporary file and then moves it into place, so the polling loop
            // never reads a half-written record.
            File.WriteAllText(launcher, "#!/bin/sh\necho \"$1\" > \"" + record + ".tmp\" && mv \"" + record + ".tmp\" \"" + record + "\"\n");
            // Without the execute bit the shell could not run the script from PATH.
            File.SetUnixFileMode(launcher, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // The PATH change lasts only for the click; the finally block restores it so other
                // tests see the original value.
                Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
                Assert.False(buttons[0].Click());
            }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
            // The launcher runs separately from the test, so the test polls up to 200 × 50 ms = 10
            // seconds for the record.
            for (int i = 0; i < 200 && !File.Exists(record); i++) Thread.Sleep(50);
            Assert.Equal("http://localhost/home", File.ReadAllText(record).Trim());
        }

        [Fact]
        public void NonHttpSocialShowsAnErrorBoxAndDisabledSocialsShowTheirText()
        {
            using (var host = Start())
            {
                host.Join("Ann");
                var bad = Socials(Panel(host)).Elements.OfType<GuiElementTextButton>().Single(b => b.GetText() == "Bad");
                bad.Click();
                // Clicking the file URL opens exactly one message box instead of launching
                // anything.
                Assert.Single(host.Client.Gui.OpenedGuis.OfType<GuiMessageBox>());
            }
            // The first argument replaces the whole server config, so this run has no socials of
            // its own.
            using (var host = Start(new { DisableAllSocials = true, NoSocialsText = "Nothing here" }))
            {
                host.Join("Ann");
                // With all socials disabled, the container holds one static text carrying
                // NoSocialsText.
                var only = Assert.Single(Socials(Panel(host)).Elements);
                Assert.Equal("Nothing here", ((GuiElementStaticText)only).GetText());
            }
        }
    }
}
