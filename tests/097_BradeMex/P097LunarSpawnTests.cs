/*
 * Checks that a lunar spawn behavior removes creatures spawned outside their configured moon
 * phases and leaves all others alone. Each test sets the server calendar's total hours, builds a
 * wolf whose properties carry the behavior's JSON attributes, spawns it and runs 50 ticks before
 * reading `Alive`. The behavior only judges the phase at spawn time, so later calendar changes do
 * not remove a creature that was already accepted.
 */
using BradeMex;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Xunit;

namespace Tests.P097
{
    public class P097LunarSpawnTests
    {
        // The stand-in calendar has 9-day months: day 0 is new moon (phase 1), day 4.5 full moon (phase 5).
        const double NewMoonHours = 0, FullMoonHours = 4.5 * 24;

        /// <summary>
        /// The calendar is set before spawning so the behavior sees that moon phase when the entity
        /// enters the world. The 50 ticks give the behavior time to act before the caller checks
        /// `Alive`.
        /// </summary>
        static Entity Spawn(GameHost host, string behaviorJson, double atHours)
        {
            host.Server.WorldImpl.CalendarImpl.TotalHoursValue = atHours;
            var entity = new EntityAgent { Code = new AssetLocation("game:wolf") };
            entity.Properties = new EntityProperties { Code = entity.Code, Attributes = new JsonObject(JToken.Parse(behaviorJson)) };
            entity.AddBehavior(host.Server.ClassRegistry.CreateEntityBehavior(entity, "lunarspawn"));
            host.Server.World.SpawnEntity(entity);
            host.Tick(50);
            return entity;
        }

        static GameHost Start() => TestHost.Start(typeof(ModSystemBradeMex), "097_BradeMex");

        [Fact]
        public void CreatureOutsideItsMoonPhasesIsRemoved()
        {
            using var host = Start();
            Assert.Equal(EnumMoonPhase.Empty, host.Server.World.Calendar.MoonPhase);
            var wolf = Spawn(host, "{\"lunarSpawnPhases\":[5]}", NewMoonHours);
            // Phase 5 is the full moon, but the calendar reads `Empty` here, so the wolf is
            // despawned with reason `Removed`.
            Assert.False(wolf.Alive);
            Assert.Equal(EnumDespawnReason.Removed, wolf.DespawnReason.Reason);
        }

        [Fact]
        public void CreatureSpawnedInItsPhaseSurvivesLaterPhases()
        {
            using var host = Start();
            var wolf = Spawn(host, "{\"lunarSpawnPhases\":[5]}", FullMoonHours);
            Assert.Equal(EnumMoonPhase.Full, host.Server.World.Calendar.MoonPhase);
            Assert.True(wolf.Alive);

            host.Server.WorldImpl.CalendarImpl.TotalHoursValue = NewMoonHours;
            host.Tick(50);
            Assert.True(wolf.Alive);
            // A wolf with no phase list is never removed.
            Assert.True(Spawn(host, "{}", NewMoonHours).Alive);
        }

        [Fact]
        public void LunarSpawnPhasesWinOverAllowedPhasesAndOutOfRangeIsClamped()
        {
            using var host = Start();
            // When both lists are present, `lunarSpawnPhases` decides the outcome, and
            // `allowedPhases` is ignored.
            Assert.False(Spawn(host, "{\"lunarSpawnPhases\":[5],\"allowedPhases\":[1]}", NewMoonHours).Alive);
            Assert.True(Spawn(host, "{\"allowedPhases\":[1]}", NewMoonHours).Alive);
            // Phase 0 is below the range and is treated as phase 1, the new moon.
            Assert.True(Spawn(host, "{\"lunarSpawnPhases\":[0]}", NewMoonHours).Alive);
            // At 7.875 days the calendar reports `Shrink3`, the last phase, so phase 9 is clamped
            // to it and the wolf survives.
            Assert.True(Spawn(host, "{\"lunarSpawnPhases\":[9]}", 7.875 * 24).Alive);
            Assert.Equal(EnumMoonPhase.Shrink3, host.Server.World.Calendar.MoonPhase);
        }
    }
}
