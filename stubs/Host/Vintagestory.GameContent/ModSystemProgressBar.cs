// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The client's progress bars on the HUD: kept while added (nothing is drawn).</summary>
    public class ModSystemProgressBar : ModSystem
    {
        public readonly List<IProgressBar> Bars = new List<IProgressBar>();
        public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Client;
        public IProgressBar AddProgressbar() { var bar = new ProgressBar(); Bars.Add(bar); return bar; }
        public void RemoveProgressbar(IProgressBar bar) => Bars.Remove(bar);

        class ProgressBar : IProgressBar { public float Progress { get; set; } }
    }

    public interface IProgressBar
    {
        float Progress { get; set; }
    }
}
