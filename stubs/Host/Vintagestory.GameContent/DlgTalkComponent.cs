// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Config;

namespace Vintagestory.GameContent
{
    /// <summary>A dialogue step that shows the NPC's lines; each line is a language key or text, a line in &lt;a&gt; tags a link the player may choose.</summary>
    public class DlgTalkComponent : DialogueComponent
    {
        public string[] Text;
        readonly ICoreClientAPI capi;

        public DlgTalkComponent(DialogueController controller, ICoreClientAPI capi, params string[] text) : base(controller)
        {
            this.capi = capi;
            Text = text;
        }

        /// <summary>The lines as text components: plain lines as rich text, linked lines as links.</summary>
        public RichTextComponentBase[] genText(bool selectRandom)
        {
            var comps = new List<RichTextComponentBase>();
            var font = CairoFont.WhiteSmallText();
            foreach (var line in Text ?? new string[0])
            {
                if (line.StartsWith("<a") && line.EndsWith("</a>"))
                {
                    int start = line.IndexOf('>') + 1;
                    comps.Add(new LinkTextComponent(capi, Lang.Get(line.Substring(start, line.Length - start - 4)), font, null));
                }
                else comps.Add(new RichTextComponent(capi, Lang.Get(line), font));
            }
            return comps.ToArray();
        }
    }
}
