/*
 * Client-side diagnostic block entity that reports world state in its block info and spawns ritual
 * completion particles on a fast tick. Initialize builds the particle helper and, on the client
 * only, registers the tick. GetBlockInfo writes a rotating line, the calendar date and season, a
 * 12-hour clock, temperature, rainfall and several light levels. Saving and loading only defer to
 * the base.
 */
using dravolor.src.common.particle;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity
{
    public class BlockEntityDebugRM : BlockEntityTransient
    {
        public static string NAME { get; } = "BlockEntityDebugRM";

        protected ICoreClientAPI capi;

        public ParticleSystemRM ParticlesRM;

        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }

        public BlockEntityDebugRM()
        {
           
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // The cast yields null on the server.
            capi = api as ICoreClientAPI;

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            // The listener interval is 10 milliseconds, so the particle call runs many times a
            // second while the block is loaded on a client.
            if (Api.Side.IsClient()) { this.RegisterGameTickListener(OnInfusionTick, 10); }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-info-1", 1));
            dsc.AppendLine(Lang.Get(""));
            string[] myList = { Lang.Get("dravolor:blockinfo-debug-1"), Lang.Get("dravolor:blockinfo-debug-2"), Lang.Get("dravolor:blockinfo-debug-3") };
            // Whole elapsed seconds modulo 3 pick the line, so the message changes once per second
            // and cycles every three seconds.
            dsc.AppendLine(myList[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
            dsc.AppendLine(Lang.Get(""));
            float hour = Api.World.Calendar.HourOfDay;

            int hours = (int)hour;
            // The fractional hour becomes minutes; for example, 13.5 gives hours 13 and minute 30.
            int minute = (int)((hour - hours) * 60);

            // Day of month is total days modulo days per month plus one, so the first day reads 1
            // rather than 0.
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentdateseason-1", Api.World.Calendar.MonthName, (int)(Api.World.Calendar.TotalDays % Api.World.Calendar.DaysPerMonth) + 1, Api.World.Calendar.Year, Api.World.Calendar.GetSeason(Pos)));

            int displayHours = hours;
            string timeType = "";
            if (hours < 12)
            {
                timeType = "AM";
            }
            else 
            {     
                timeType = "PM";
            }

            // Only hours past 12 are shifted, so 13.5 shows 1:30 PM, 12 shows 12 PM and 0.25 shows
            // 0:15 AM.
            if (displayHours > 12)
            {
                displayHours = hours - 12;
            }

            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currenttime-1", displayHours, minute.ToString("00"), timeType));
            dsc.AppendLine(Lang.Get(""));
            // Temperature is taken for the current total days and printed with one decimal place.
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currenttemp-1", Api.World.BlockAccessor.GetClimateAt(this.Pos, EnumGetClimateMode.ForSuppliedDate_TemperatureOnly, Api.World.Calendar.TotalDays).Temperature.ToString("0.0") + "°C"));
            ClimateCondition climateRain = Api.World.BlockAccessor.GetClimateAt(this.Pos, EnumGetClimateMode.NowValues, 0);
            dsc.AppendLine(Lang.Get("Current rainfall: {0}", climateRain.Rainfall));
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentlight-1", Api.World.BlockAccessor.GetLightLevel(this.Pos, EnumLightLevelType.OnlyBlockLight)));
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentlight-2", Api.World.BlockAccessor.GetLightLevel(this.Pos, EnumLightLevelType.OnlySunLight)));
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentlight-3", Api.World.BlockAccessor.GetLightLevel(this.Pos, EnumLightLevelType.MaxLight)));
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentlight-4", Api.World.BlockAccessor.GetLightLevel(this.Pos, EnumLightLevelType.MaxTimeOfDayLight)));
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentlight-5", Api.World.BlockAccessor.GetLightLevel(this.Pos, EnumLightLevelType.TimeOfDaySunLight)));
            dsc.AppendLine(Lang.Get("Climate at: {0}", Api.World.BlockAccessor.GetClimateAt(this.Pos, EnumGetClimateMode.NowValues, 0).Temperature));
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
        }

        private void OnInfusionTick(float dt)
        {
            // Passes a fixed test label and 3.5 to the ritual completion effect at this block.
            ParticlesRM.SpawnParticleRitualSpellCompletionEffects(Api.World, this.Pos, "test", true, 3.5f, false);
        }
    }
}
