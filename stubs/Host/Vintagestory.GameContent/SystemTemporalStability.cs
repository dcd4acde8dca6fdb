// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// Temporal storms: the server checks the storm every 2 s against the calendar, tells the players
    /// in chat (at most stormDayNotify days ahead, counting down; a negative value tells nothing),
    /// starts and ends the storm, and sends its state to the clients on each change.
    /// </summary>
    public class SystemTemporalStability : ModSystem
    {
        /// <summary>The strength of the running temporal storm (0 when none).</summary>
        public float StormStrength => StormData.nowStormActive ? 0.5f * ((int)StormData.nextStormStrength + 1) : 0f;
        /// <summary>The temporal stability at a position: 1 (stable) in this stand-in's world.</summary>
        public float GetTemporalStability(Vintagestory.API.MathTools.BlockPos pos) => 1f;
        public TemporalStormRunTimeData StormData = new TemporalStormRunTimeData();
        ICoreAPI api;
        ICoreServerAPI sapi;
        IServerNetworkChannel serverChannel;
        GearRenderer gearRenderer;

        public override void Start(ICoreAPI api)
        {
            this.api = api;
            api.Network.RegisterChannel("temporalstability").RegisterMessageType(typeof(TemporalStormRunTimeData));
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;
            serverChannel = api.Network.GetChannel("temporalstability");
            api.Event.RegisterGameTickListener(onTempStormTick, 2000);
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            api.Network.GetChannel("temporalstability").SetMessageHandler<TemporalStormRunTimeData>(onServerData);
            gearRenderer = new GearRenderer(api, this);
            api.Event.RegisterRenderer(gearRenderer, EnumRenderStage.Opaque, "gearrenderer");
            api.Event.LevelFinalize += gearRenderer.Init;
        }

        protected void onTempStormTick(float dt)
        {
            var data = StormData;
            double now = api.World.Calendar.TotalDays;
            bool changed = false;
            if (!data.nowStormActive && data.stormDayNotify >= 0 && data.nextStormTotalDays - now <= data.stormDayNotify)
            {
                sapi.BroadcastMessageToAllGroups(data.stormDayNotify > 0 ? "A temporal storm is approaching" : "A temporal storm is imminent", EnumChatType.Notification);
                data.stormDayNotify--;
                changed = true;
            }
            if (!data.nowStormActive && now >= data.nextStormTotalDays)
            {
                data.nowStormActive = true;
                data.stormActiveTotalDays = now + 0.25;
                changed = true;
            }
            else if (data.nowStormActive && now >= data.stormActiveTotalDays)
            {
                data.nowStormActive = false;
                data.nextStormTotalDays = now + 12;
                data.stormDayNotify = 1;
                changed = true;
            }
            if (changed) serverChannel?.BroadcastPacket(data);
        }

        protected void onServerData(TemporalStormRunTimeData data)
        {
            StormData = data;
        }
    }
}
