/*
 * Server-side panel content, loaded from and saved to a JSON mod config; these defaults fill the
 * file when none exists yet. Clients rebuild the same class from the network packet in an object
 * initializer, which is why most properties are init-only.
 */
using System.Collections.Generic;

namespace VSServerPanel.System.LoadedConfigs;

public class LoadedServerConfig
{
    public bool DisableAllSocials { get; init; } = false;

    public string ServerName { get; init; } = "Your Server Name";

    /// <summary>
    /// Each entry is one VTML line. The panel joins entries with &lt;br&gt;, so an entry holding a
    /// single space makes a blank line.
    /// </summary>
    public string[] ServerDescription { get; init; } =
    {
        "<font size=\"28\"><strong>Welcome to the Server!</strong></font>",
        " ",
        "VTML supports <strong>Bold</strong>, <i>Italic</i>, <u>Underlined</u>, and <s>Strikethrough</s> text.",
        "Text can be any hexcolor value <font color=\"#FF5555\">Red</font>, <font color=\"#55FF55\">Green</font>, <font color=\"#5555FF\">Blue</font>.",
        "You can even have <font opacity=\"0.6\">faded ghost text</font>.",
        " ",
        "<strong>Status:</strong> Online <icon name=\"check\" color=\"#55FF55\"/>",
        "<strong>Warning:</strong> PvP is Active <icon name=\"wpGear\" color=\"#FF5555\"/>",
        "<strong>Info:</strong> <icon name=\"wpStar1\"/> Read the guides below.",
        " ",
        "<font size=\"28\" align=\"centre\"> Join our community: <a href=\"https://discord.gg/vintagestory\">Click to Open Discord</a></font>"
    };

    public string[] Rules { get; init; } =
    {
        "<font size=\"24\"><strong>Server Rules</strong></font>",
        " ",
        "1. <strong>Respect others.</strong>",
        "<font color=\"#FF9999\">2. <strong>NO GRIEFING.</strong></font> <icon name=\"wp/high\" color=\"red\"/>",
        "3. <icon name=\"select\"/>  <strong>Protect your claims.</strong> <font size=\"14\"><i>(Use /land claim)</i></font>",
        "4. Do not spam chat  <icon name=\"none\"/>.",
        "5. Looting rules:",
        "    - Dungeon chests: <font color=\"#55FF55\">Allowed</font>  <icon name=\"wpStar2\" color=\"green\"/>",
        "    - Player chests: <font color=\"#FF5555\">Forbidden</font>  <icon name=\"wpCross\" color=\"red\"/>"
    };

    /// <summary>
    /// Shown in place of the social buttons when DisableAllSocials is true.
    /// </summary>
    public string NoSocialsText { get; set; } = "No Social Buttons Active";

    public Dictionary<string, string> Socials { get; init; } = new()
    {
        { "Homepage", "http://Google.com" },
        { "Discord", "http://Discord.com" },
        { "Guilded", "http://guilded.com" },
        { "Facebook", "http://facebook.com" },
        { "Twitter", "http://twitter.com" },
        { "Instagram", "http://instagram.com" },
        { "Patreon", "http://patreon.com" },
    };

    /// <summary>
    /// Turns each social on or off by the same key. Every key in Socials needs an entry here, and
    /// DisableAllSocials overrides them all.
    /// </summary>
    public Dictionary<string, bool> ActiveSocials { get; init; } = new()
    {
        { "Homepage", true },
        { "Discord", true },
        { "Guilded", true },
        { "Facebook", true },
        { "Twitter", true },
        { "Instagram", true },
        { "Patreon", true },
    };
}
