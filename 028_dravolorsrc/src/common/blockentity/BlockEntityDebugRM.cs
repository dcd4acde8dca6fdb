/*
 * Shows a debug readout of the world's calendar, climate and light at the block's position, and on
 * the client keeps spawning a ritual completion effect. Nothing of its own is saved; the text is
 * rebuilt from live world values each time the info is requested.
 */
using System;
using System.Text;

using dravolor.src.common.particle;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace dravolor.src.common.blockentity
{
    public class BlockEntityDebugRM : BlockEntityTransient
    {
        public static string NAME { get; } = "BlockEntityDebugRM";
        protected ICoreClientAPI? capi;

        public long lastOwnPlayerCollideMs { get; private set; }
        public long lastEntityCollideMs { get; private set; }

        /// <summary>
        /// Prepared by InitEntityParticles in Initialize, before the first tick can use it.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        public BlockEntityDebugRM()
        {
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            capi = api as ICoreClientAPI;
            ParticleSystem.InitEntityParticles();

            if (api.Side == EnumAppSide.Client)
            {
                // The listener exists only on the client and asks for a 10 ms interval, so the
                // effect repeats for as long as the entity stays loaded.
                RegisterGameTickListener(OnInfusionTick, 10);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-info-1", new object[]{1}));
            dsc.AppendLine(Lang.Get("")); //New Line
            string[] debugInfoLine = new string[]
            {
                Lang.Get("dravolor:blockinfo-debug-1"),
                Lang.Get("dravolor:blockinfo-debug-2"),
                Lang.Get("dravolor:blockinfo-debug-3")
            };
            // Whole seconds modulo 3 cycle through the three lines, changing once per second; at
            // 7400 ms the index is 7 % 3 = 1, which is the second line.
            dsc.AppendLine(debugInfoLine[(int)(Api.World.ElapsedMilliseconds / 1000f) % 3]);
            dsc.AppendLine(Lang.Get("")); //New Line

            float time = Api.World.Calendar.HourOfDay;
            int hour = (int)time;
            // The fractional hour becomes minutes: an HourOfDay of 13.75 gives hour 13 and minutes
            // 45.
            int minutes = (int)((time - hour) * 60);
            // The day of the month is the remainder of TotalDays over DaysPerMonth, cut to an
            // integer, plus one. TotalDays 45.3 with 9 days per month gives a remainder of 0.3, so
            // day 1.
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentdateseason-1", Api.World.Calendar.MonthName, ((int)(Api.World.Calendar.TotalDays % Api.World.Calendar.DaysPerMonth)) + 1, Api.World.Calendar.Year, Api.World.Calendar.GetSeason(Pos)));

            //Timer ticker to 12 in the morning is midnight so 12:00 AM = 0:00
            //Time at noon is 12PM = 12:00
            //Hours after noon are shown on a 12-hour clock
            int forHourTime = hour;
            String AMPM = "";

            if (hour < 12)
            {
                AMPM = "AM";
            }
            else
            {
                AMPM = "PM";
            }

            // Only hours past 12 are shifted. So 13.75 shows as 1:45 PM, noon as 12:xx PM and
            // midnight as 0:xx AM.
            if (forHourTime > 12)
            {
                forHourTime = hour - 12;
            }

            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currenttime-1", forHourTime, minutes.ToString("00"), AMPM));

            dsc.AppendLine(Lang.Get("")); //New Line

            // Temperature is read for the current TotalDays and printed to one decimal with a
            // Celsius sign. The rainfall line and the last line read the present values instead.
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currenttemp-1", Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.ForSuppliedDate_TemperatureOnly, Api.World.Calendar.TotalDays).Temperature.ToString("0.0") + "°C"));
            ClimateCondition climateRain = Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues);
            // This line and the Climate at line pass English text where the other lines pass a mod
            // language key.
            dsc.AppendLine(Lang.Get("Current rainfall: {0}", climateRain.Rainfall));

            dsc.AppendLine(Lang.Get("")); //New Line

            // Five light readings are taken at the same position, each using the light type named
            // in its call.
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentlight-1", Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.OnlyBlockLight)));
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentlight-2", Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.OnlySunLight)));
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentlight-3", Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.MaxLight)));
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentlight-4", Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.MaxTimeOfDayLight)));
            dsc.AppendLine(Lang.Get("dravolor:blockinfo-currentlight-5", Api.World.BlockAccessor.GetLightLevel(Pos, EnumLightLevelType.TimeOfDaySunLight)));

            dsc.AppendLine(Lang.Get("Climate at: {0}", Api.World.BlockAccessor.GetClimateAt(Pos, EnumGetClimateMode.NowValues).Temperature));
        }

        /// <summary>
        /// Only base data is stored, because this entity keeps no state of its own that needs
        /// saving.
        /// </summary>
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
            // Called from the client-only tick, so the effect is only ever built on the client.
            ParticleSystem.SpawnParticleRitualSpellCompletionEffects(Api.World, Pos, "test", true, 3.5f, false);
        }
    }
}
