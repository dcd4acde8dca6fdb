// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    public delegate void LightningImpactDelegate(ref Vec3d impactPos, ref EnumHandling handling);

    /// <summary>The server's weather: no simulation here; the host or a test strikes lightning with TriggerLightningImpactEnd.</summary>
    public class WeatherSystemServer : WeatherSystemBase
    {
        public event LightningImpactDelegate OnLightningImpactEnd;

        public int LightningImpactEndHandlerCount => OnLightningImpactEnd?.GetInvocationList().Length ?? 0;

        public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Server;

        /// <summary>A lightning strike has ended at pos: its subscribers run in order until one prevents the subsequent ones.</summary>
        public void TriggerLightningImpactEnd(Vec3d pos)
        {
            var handling = EnumHandling.PassThrough;
            if (OnLightningImpactEnd == null) return;
            foreach (LightningImpactDelegate d in OnLightningImpactEnd.GetInvocationList())
            {
                d(ref pos, ref handling);
                if (handling == EnumHandling.PreventSubsequent) break;
            }
        }
    }
}
