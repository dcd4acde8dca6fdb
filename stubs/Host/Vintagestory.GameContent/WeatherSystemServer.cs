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

        /// <summary>When set, the precipitation everywhere (0..1) instead of the simulated one.</summary>
        public float? OverridePrecipitation;
        /// <summary>Shifts the rain clouds' pattern in time.</summary>
        public double RainCloudDaysOffset;
        /// <summary>The channel on which weather settings go to the clients.</summary>
        public Vintagestory.API.Server.IServerNetworkChannel serverChannel;
        /// <summary>The weather simulation of each map region that has one, by region index.</summary>
        public System.Collections.Generic.Dictionary<long, WeatherSimulationRegion> weatherSimByMapRegion = new System.Collections.Generic.Dictionary<long, WeatherSimulationRegion>();
        /// <summary>The lightning flashes spawned, in order (nothing is drawn).</summary>
        public readonly System.Collections.Generic.List<Vec3d> LightningFlashes = new System.Collections.Generic.List<Vec3d>();

        public override void StartServerSide(Vintagestory.API.Server.ICoreServerAPI api)
        {
            serverChannel = api.Network.RegisterChannel("weather").RegisterMessageType<WeatherConfigPacket>();
        }

        public long MapRegionIndex2D(int regionX, int regionZ) => ((long)regionZ << 32) | (uint)regionX;

        /// <summary>A lightning strike at pos: it is recorded, and the impact handlers run.</summary>
        public void SpawnLightningFlash(Vec3d pos)
        {
            LightningFlashes.Add(pos);
            TriggerLightningImpactEnd(pos);
        }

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
