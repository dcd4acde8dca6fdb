/*
 * Estimates a food perish rate multiplier at a block position, returning 1 when there is no world.
 * Temperature comes from the climate at sea level for the current day. Small rooms raise
 * airTightness, which pulls the perish temperature toward 5 but never above the effective
 * temperature. Sunlight above level 11 adds heat scaled by lightHeatMul, which depends on room
 * type and sky exposure. The result is 3^(T/19 − 1.2) − 0.1, clamped to [0.1, 2.4].
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Shared.Util
{
    public static class VanillaContainerPerishRateUtil
    {
        public static float GetPerishRate(ICoreAPI api, BlockPos pos)
        {
            if (api?.World == null)
            {
                return 1f;
            }

            var localPos = pos.Copy();
            var climatePos = localPos.Copy();
            // Climate is sampled at sea level, so the block's own height does not change the
            // temperature.
            climatePos.Y = api.World.SeaLevel;

            var temperature = api.World.BlockAccessor.GetClimateAt(
                climatePos,
                EnumGetClimateMode.ForSuppliedDate_TemperatureOnly,
                api.World.Calendar.TotalDays).Temperature;
            var room = api.ModLoader.GetModSystem<RoomRegistry>(true)?.GetRoomForPosition(localPos);
            // Share of skylight blocks, e.g. 2 skylight and 6 non-skylight blocks give 0.25;
            // without a room the exposure is 1.
            var roomExposure = room == null ? 1f : room.SkylightCount / (float)Math.Max(1, room.SkylightCount + room.NonSkylightCount);
            var airTightness = 0f;
            if (room != null && room.IsSmallRoom)
            {
                airTightness = 1f;
                airTightness -= 0.4f * roomExposure;
                airTightness -= 0.5f * GameMath.Clamp(room.NonCoolingWallCount / (float)Math.Max(1, room.CoolingWallCount), 0f, 1f);
            }

            var sunBrightness = api.World.BlockAccessor.GetLightLevel(localPos, EnumLightLevelType.OnlySunLight);
            var lightHeatMul = 0.1f;
            if (room != null && room.IsSmallRoom)
            {
                lightHeatMul += 0.3f * airTightness + 1.75f * roomExposure;
            }
            else if (room != null && room.ExitCount <= 0.1f * (room.CoolingWallCount + room.NonCoolingWallCount))
            {
                lightHeatMul += 1.25f * roomExposure;
            }
            else
            {
                lightHeatMul += 0.5f * roomExposure;
            }

            lightHeatMul = GameMath.Clamp(lightHeatMul, 0f, 1.5f);

            // Example: sunlight 15 adds (15 − 11) × lightHeatMul degrees, and at most 10 × 1.5 =
            // 15.
            var effectiveTemperature = temperature + GameMath.Clamp(sunBrightness - 11, 0, 10) * lightHeatMul;
            var perishTemperature = GameMath.Lerp(effectiveTemperature, 5f, airTightness);
            perishTemperature = Math.Min(perishTemperature, effectiveTemperature);

            // Worked values: T = 20 gives about 3^−0.147 − 0.1 ≈ 0.75, and T = 5 gives about 0.26.
            return Math.Max(0.1f, Math.Min(2.4f, (float)Math.Pow(3d, perishTemperature / 19f - 1.2f) - 0.1f));
        }
    }
}
